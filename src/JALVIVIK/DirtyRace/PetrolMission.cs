/*
 * Runs a petrol-fetching mission as three states (intro, main, finish), each a MissionState that
 * reacts to game and UI events. The states share the mission's semaphores left_garage, has_fuel
 * and garage_reached, which feed both the task list and the completion check. The intro waits for
 * the UI "mission_start" event to accept the mission. The main state sets has_fuel on
 * "petrol_purchased", swaps the outbound waypoints for the return ones, and sets garage_reached
 * when garage mode is entered with fuel. The finish state shows a closing dialog and calls Finish
 * on "mission_end".
 */
using System.Collections.Generic;
using UnityEngine;
using static JALVIVIK.DirtyRace.I18nExtension;

// petrol mission: get petrol and return to garage

namespace JALVIVIK.DirtyRace
{
    public class PetrolMission : Mission
    {
        public GameObject waypoints;                         // container with parking place nodes
        public GameObject waypoints_back;                    // container with references to destination garage

        protected override void Start()
        {
            base.Start();
            // Semaphores are seeded only when none exist, so values already present are kept
            // rather than reset.
            if (semaphores.Count == 0)
            {
                semaphores.Add("left_garage", Mission.TaskState.UNFINISHED);
                semaphores.Add("has_fuel", Mission.TaskState.UNFINISHED);
                semaphores.Add("garage_reached", Mission.TaskState.UNFINISHED);
            }
            // Clearing first keeps a repeated Start from stacking duplicate states; adding them in
            // enum order makes each state's position in the list equal its id.
            states.Clear();
            states.Add(new PetrolMissionIntro(this,(int)State.Intro));
            states.Add(new PetrolMissionMain(this, (int)State.Main));
            states.Add(new PetrolMissionFinish(this, (int)State.Finish));
        }

        /// <summary>
        /// Values must match the order in which Start adds the states: Intro=0, Main=1, Finish=2.
        /// </summary>
        enum State { Intro=0, Main=1, Finish=2};

        /// <summary>
        /// Only has_fuel and garage_reached are shown to the player; left_garage is tracked but
        /// never listed.
        /// </summary>
        public override Task[] GetTasklist()
        {
            List<Task> tasks = new List<Task>();
            Task task;

            task = new Task(I18nExtension.i18n("mission.task.get_petrol_onfoot"), GetSemaphoreValue("has_fuel"));
            tasks.Add(task);

            task = new Task(I18nExtension.i18n("mission.task.garage"), GetSemaphoreValue("garage_reached"));
            tasks.Add(task);
            return tasks.ToArray();
        }

        public override Mission.TaskState IsMissionComplete()
        {
            // Completion depends on garage_reached alone. The main state sets it only after
            // has_fuel is DONE, but the finish state also sets it on "mission_end".
            if (GetSemaphoreValue("garage_reached") == Mission.TaskState.DONE)
            {
                return Mission.TaskState.DONE;
            }
            return Mission.TaskState.UNFINISHED;
        }

    }

    public class PetrolMissionFinish : MissionState
    {
        public PetrolMissionFinish(Mission mission,int id) : base(mission,id)
        {
        }
        public override bool OnEnter(GameController.Mode mode)
        {
            mission.Dialog("petrol_finish", true);
            return true;
        }

        public override bool HasHelp()
        {
            return false;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if ((type == GameEventType.UI) && (eventName == "mission_end"))
            {
                // Marks the goal done before Finish, so IsMissionComplete already reports DONE
                // while the mission closes.
                mission.SetSemaphoreValue("garage_reached", Mission.TaskState.DONE);
                this.isComplete = true;
                mission.EnableGarageButtons();
                mission.Finish();
            }
        }
    }

    public class PetrolMissionIntro : MissionState
    {
        public PetrolMissionIntro(Mission mission, int id) : base(mission, id)
        {
        }
        public override bool HasHelp()
        {
            return false;
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            GM.Instance.Event(GameEventType.UI, "garage_no_service");         // only retrieval service should be available
            mission.Dialog("petrol_intro", true);
            return true;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if ((type == GameEventType.UI) && (eventName == "mission_start"))
            {
                mission.Accept();
                this.isComplete = true;
            }
        }
    }

    public class PetrolMissionMain : MissionState
    {
        public PetrolMissionMain(Mission mission,int id) : base(mission,id)
        {
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            mission.DisableGarageButtons();
            mission.EnableButton("MainIcon_Walk",0.0f,true);              // notify and ready to switch back to walk mode
            mission.FlashButton("MainIcon_Walk", 0.0f, true);
            return true;
        }

        public override bool HasHelp()
        {
            return false;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.GAME)
            {
                // A direct cast, so pm is null only when mission itself is null.
                PetrolMission pm = (PetrolMission)mission;
                if (eventName == "petrol_purchased")
                {
                    mission.SetSemaphoreValue("has_fuel", Mission.TaskState.DONE);
                    if (pm != null)
                    {
                        // After buying fuel, the parking-place markers are hidden and the markers
                        // to the destination garage are shown.
                        pm.waypoints.SetActive(false);
                        pm.waypoints_back.SetActive(true);
                    }
                    mission.Dialog("petrol_return", true);
                }
                else if (eventName == "GameModeChanged")
                {
                    // Entering DRIVE mode from this state counts as leaving the garage; it sets
                    // left_garage and starts the walk dialog.
                    if (GM.Instance.gameController.ActiveMode == GameController.Mode.DRIVE )       // driver left garage --> start walk
                    {
                        mission.SetSemaphoreValue("left_garage", Mission.TaskState.DONE);
                        mission.Dialog("petrol_walk", true);
                    }
                    else if (GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE) 
                    {
                        mission.DisableGarageButtons();
                        // Coming back without fuel keeps the state incomplete and re-enables the
                        // walk button so the player can go out again.
                        if (mission.GetSemaphoreValue("has_fuel") != Mission.TaskState.DONE)                               // did not get petrol
                        {
                            mission.Dialog("petrol_nofuel", true);
                            mission.EnableButton("MainIcon_Walk", 0.0f, true);
                        }
                        else                                                                                               // returned with petrol
                        {
                            if (pm != null)
                            {
                                // Both marker containers are hidden once the player is back with
                                // fuel, so no markers remain during the finish state.
                                pm.waypoints.SetActive(false);
                                pm.waypoints_back.SetActive(false);
                            }
                            mission.SetSemaphoreValue("garage_reached", Mission.TaskState.DONE);
                            // Unlike the other paths in this method, only this one sets
                            // isComplete. Entering the garage without fuel leaves the main state
                            // running.
                            this.isComplete = true;
                        }
                    }
                }
            }
        }
    }
}
