/*
 * Race tutorial state. It prompts the player to race and loads Gutta on request. When the race
 * stops it marks racedone, and it completes once the game is back in garage mode.
 */
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class FirstRaceMissionRace : MissionState
    {
        public FirstRaceMissionRace(Mission mission, int id) : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode newMode)
        {
            mission.InfoShown = true;
            mission.DisableGarageButtons();
            mission.Dialog("firstrace_gorace", true, 0, "charlie");
            Profile.Instance.Save();
            return true;
        }

        /// <summary>
        /// In Gutta the lobby is skipped for this mission's race; other scenes return null.
        /// </summary>
        public override string SkipLobbyWithMissionRace(string scene)
        {
            if (scene == "Gutta")
            {
                return "Mission_RaceLap_FirstRaceMisson";
            }
            return null;
        }


        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.GAME)
            {
                if (eventName == "GameModeChanged")
                {
                    // Completion waits for the return to the garage, whether or not the race has
                    // stopped.
                    if (GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE)
                        isComplete = true;
                }
            }

            if (type == GameEventType.UI)
            {
                if (eventName == "firstrace_startrace")
                {
                    GM.Instance.LoadLevel("Gutta");
                    return;
                }
            }
            else
            if (type == GameEventType.RACE)
            {
                // A Stop race event records the race as done.
                if (eventName == "Stop")
                {
                    mission.SetSemaphoreValue("racedone", Mission.TaskState.DONE);
                }
            }

        }

    }

}
