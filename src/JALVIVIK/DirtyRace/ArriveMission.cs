/*
 * Sets up a scripted arrival mission: it starts music, turns saving off, makes sure the
 * "motel_reached" semaphore exists, and spawns a TowPlace prefab under this object. The TowPlace
 * gets an NPC driver, and a random good-preset car is placed at its car position. If the semaphore
 * is already DONE, the mission re-enables saving and finishes at once. Otherwise it queues three
 * states, Intro, Main and Finish, which drive the rest of the flow. Finishing also removes the
 * spawned car.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class ArriveMission : Mission
    {
        private TowPlace tp;
        /// <summary>
        /// One name serves both as the driver lookup key and as the spawned car's Owner.
        /// </summary>
        private string npcName = "vee";
        public Transform cameras;

        private CarLogic car;

        enum State
        {
            Intro,
            Main,
            Finish
        }
        
        
        protected override void Start()
        {
            base.Start();
            AudioManager.Instance.PlayMusic(new AudioManager.Sound("music.music10", 0.5f));
            Profile.Instance.EnableSave = false;
            
            // The semaphore is seeded only when none exist, so a value already present, such as a
            // stored DONE, is not overwritten.
            if (semaphores.Count == 0)
            {
                semaphores.Add("motel_reached", Mission.TaskState.UNFINISHED);
            }
            
            GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/TowPlace"));
            go.transform.SetParent(transform);
            go.name = "TowPlace";
            tp = go.GetComponent<TowPlace>();
            Driver npc = GM.Instance.GetDriver(Driver.CarType.RACE, npcName);
            car = TowMission.CreateRandomCar(PresetCar.GOOD);
            tp.Init("WATERTOWER_3", npc, car.name);

            car.SetPosition(tp.carposition.position, tp.carposition.rotation);
            car.Owner = npcName;
            

            // A mission already completed skips all states and finishes straight away, turning
            // saving back on first.
            if (IsMissionComplete() == Mission.TaskState.DONE)
            {
                Profile.Instance.EnableSave = true;
                Finish(false);
            }
            else
            {
                // Each state gets its enum value as id: Intro 0, Main 1, Finish 2.
                states.Clear();
                states.Add(new ArriveMissionIntro(this, (int)State.Intro));
                states.Add(new ArriveMissionMain(this, (int)State.Main));
                states.Add(new ArriveMissionFinish(this, (int)State.Finish));
            }
        }
        
        /// <summary>
        /// Only a DONE semaphore counts as complete; any other value gives UNFINISHED.
        /// </summary>
        public override Mission.TaskState IsMissionComplete()
        {
            if (GetSemaphoreValue("motel_reached") == Mission.TaskState.DONE)
            {
                return Mission.TaskState.DONE;
            }
            return Mission.TaskState.UNFINISHED;
        }



        public override bool Finish(bool cancel = false)
        {
            // The base finish runs before the car is removed, and its result is returned
            // unchanged.
            bool ret = base.Finish(cancel);
            if (car != null)
            {
                GM.Instance.RemoveCar(car.Name, false);
            }

            return ret;
        }
    }
}
