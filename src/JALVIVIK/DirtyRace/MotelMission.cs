/*
 * Tutorial mission played at home in which the player sleeps, leaves and reaches the garage. On
 * start it saves the profile and seeds three task semaphores if none exist. It finishes at once if
 * the garage was already reached; otherwise it sets up the intro, main and finish states in that
 * order.
 */
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
  public class MotelMission : Mission
  {
    private enum State {Intro, Main, Finish}
    protected override void Start()
    {
        base.Start();

        Profile.Instance.Save();
        // Seeded only when empty, so task states that already exist are kept.
        if (semaphores.Count == 0) {
            semaphores.Add("motel_slept", TaskState.UNFINISHED);
            semaphores.Add("motel_left", TaskState.UNFINISHED);
            semaphores.Add("garage_reached", TaskState.UNFINISHED);
        }

        if(IsMissionComplete() == TaskState.DONE) {
            Finish(false);
            return;
        }

        states.Clear();
        // Each state's id equals its position in the list, through the State enum.
        states.Add(new MotelMissionIntro(this, (int)State.Intro));
        states.Add(new MotelMissionMain(this, (int)State.Main));
        states.Add(new MotelMissionFinish(this, (int)State.Finish));
    }

    public override TaskState IsMissionComplete()
    {
        // Only garage_reached decides completion.
        if (GetSemaphoreValue("garage_reached") == TaskState.DONE) {
            return TaskState.DONE;
        }
        return TaskState.UNFINISHED;
    }
  } // class
}
