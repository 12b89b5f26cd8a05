/*
 * Runs a service step in which the player must change the oil, fill the water and wash the car. On
 * entry it reads the car's Body, Water and Oil parts to set three semaphores, then sends itself a
 * UI event that flashes the buttons of unfinished tasks. UI events move focus to the first
 * unfinished task. CAR events mark a task DONE, disable its button and call CheckProgress, which
 * closes the service panels and sets isComplete once all three semaphores are DONE.
 */
using System.Globalization;

using UnityEngine;
using JALVIVIK.Vehicle;
using Mode = JALVIVIK.DirtyRace.GameController.Mode;

namespace JALVIVIK.DirtyRace
{
    public class FirstRaceMissionService : MissionState
    {
        public FirstRaceMissionService(Mission mission, int id) : base(mission, id)
        {
        }        
 
        public override bool OnEnter(Mode mode)
        {
            mission.InfoShown = true;
            GM.Instance.Event(GameEventType.UI, "switch_to_service");
            isComplete = false;
            // Semaphores are set from the car's real state before the buttons are set up, so tasks
            // the car already meets start out DONE.
            CheckSemaphores();
            mission.Dialog("firstrace_service", true, 0, "charlie");
            // Button setup is sent as an event and runs in the firstrace_init_buttons case of
            // OnEvent, not inline here.
            GM.Instance.Event(GameEventType.UI, "firstrace_init_buttons", "", 0.1f);
            return true;
        }

        private void CheckSemaphores()
        {
            Mission.TaskState ts = Mission.TaskState.UNFINISHED;
            if (Washed())
                ts = Mission.TaskState.DONE;
            mission.SetSemaphoreValue("washed", ts);
            
	    // ts is reset before each task so that a DONE from the previous check does not carry over.
	    ts = Mission.TaskState.UNFINISHED;
            if (WaterFilled())
                ts = Mission.TaskState.DONE;
            mission.SetSemaphoreValue("waterfilled", ts);
            
	    ts = Mission.TaskState.UNFINISHED;
            if (OilChanged())
                ts = Mission.TaskState.DONE;
            mission.SetSemaphoreValue("oilchanged", ts);
        }

        private bool Washed()
        {
            // Dirt below 0.05 counts as washed.
            return ((Body)player.car.Get("Body", "Root")).Dirt < 0.05f;
        }

        private bool WaterFilled()
        {
            Water w = (Water)player.car.Get("Water", "Root");
            // A 1% tolerance: with maxAmount 5, an Amount of 4.95 or more counts as filled.
            return w.Amount >= w.maxAmount * 0.99f;
        }

        private bool OilChanged()
        {
            Oil oil = (Oil)player.car.Get("Oil", "Root");
            // Both the level and Modifier must be nearly full: Amount within 1% of MaxAmount and
            // Modifier above 0.98.
            return oil.Amount >= oil.MaxAmount * 0.99f && oil.Modifier > 0.98f;
        }

        private void SetFocus()
        {
            // Focus goes to the first unfinished task in the order oil, water, wash; if all three
            // are met, focus is left unchanged.
            if (!OilChanged())
                FocusManager.Instance.SetFocus("ServiceIconOil");
            else
            if (!WaterFilled())
                FocusManager.Instance.SetFocus("ServiceIconWater");
            else
            if (!Washed())
                FocusManager.Instance.SetFocus("ServiceIconWash");
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.UI)
            {
                switch (eventName)
                {                    
                    case "firstrace_init_buttons":
                    mission.DisableGarageButtons();
                    mission.FlashButton("ServiceIconWater", 0, !WaterFilled());
                    mission.FlashButton("ServiceIconOil", 0, !OilChanged());
                    mission.FlashButton("ServiceIconWash", 0, !Washed());
                    SetFocus();
                    break;

                    case "firstrace_service_start":
                    SetFocus();
                    break;

                    case "servicepanel_closed":
                    SetFocus();
                    break;

                    default:
                    break;
                }
            }

            if (type == GameEventType.CAR)
            {
                switch (eventName)
                {
                    // Topping up oil only shows a dialog and leaves the semaphore as it is.
                    case "add_oil_car":
                    mission.DialogClear();
                    mission.Dialog("firstrace_donotaddoil", true, 0, "charlie");
                    break;

                    case "full_oil_car":
                        // Counts only while the semaphore reads 0, and only when data parses, in
                        // invariant format, to exactly 5.0: "5" passes, "4.9" does not.
                        if (mission.GetSemaphoreValue("oilchanged") == 0 && float.Parse(data, CultureInfo.InvariantCulture) == 5.0f)
                        {
                            mission.DialogClear();
                            mission.SetSemaphoreValue("oilchanged", Mission.TaskState.DONE);
                            mission.Dialog("firstrace_oilgood", true, 0, "charlie");
                            mission.EnableButton("ServiceIconOil", 0, false);
                            CheckProgress();
                        }
                        break;

                    case "add_water_car":
                        // Same test as for oil: semaphore at 0 and data equal to exactly 5.0.
                        if (mission.GetSemaphoreValue("waterfilled") == 0 && float.Parse(data, CultureInfo.InvariantCulture) == 5.0f)
                        {
                            mission.DialogClear();
                            mission.SetSemaphoreValue("waterfilled", Mission.TaskState.DONE);
                            mission.Dialog("firstrace_watergood", true, 0, "charlie");
                            mission.EnableButton("ServiceIconWater", 0, false);
                            CheckProgress();
                        }
                        break;

                    case "wash_car":
                        // Washing checks for not DONE rather than for 0, and it ignores data.
                        if (mission.GetSemaphoreValue("washed") != Mission.TaskState.DONE)
                        {
                            mission.DialogClear();
                            mission.SetSemaphoreValue("washed", Mission.TaskState.DONE);
                            mission.Dialog("firstrace_clean", true, 0, "charlie");
                            mission.EnableButton("ServiceIconWash", 0, false);
                            CheckProgress();
                        }
                        break;

                    default:
                    break;
                }
            }
        }

        /// <summary>
        /// Called after each task is marked DONE, so the last of the three to finish completes the
        /// step, in any order.
        /// </summary>
        private void CheckProgress()
        {
            if (mission.GetSemaphoreValue("oilchanged") == Mission.TaskState.DONE &&
                mission.GetSemaphoreValue("waterfilled") == Mission.TaskState.DONE &&
                mission.GetSemaphoreValue("washed") == Mission.TaskState.DONE)
            {
                GM.Instance.Event(GameEventType.UI, "close_all_servicepanels");
                isComplete = true;
            }
        }

        public override void Help()
        {
            // The chain below still runs, but isComplete is set only when all three semaphores are
            // DONE, so it shows nothing more.
            if (isComplete)
                mission.Dialog("mission_nohelp", true, 0, "charlie");

            if (mission.GetSemaphoreValue("oilchanged") != Mission.TaskState.DONE)
                mission.Dialog("firstrace_changeoil", true, 0, "charlie");
            else
            if (mission.GetSemaphoreValue("waterfilled") != Mission.TaskState.DONE)
                mission.Dialog("firstrace_fillwater", true, 0, "charlie");
            else
            if (mission.GetSemaphoreValue("washed") != Mission.TaskState.DONE)
                mission.Dialog("firstrace_washcar", true, 0, "charlie");
        }

        /// <summary>
        /// Overrides the base class, which reports no help.
        /// </summary>
        public override bool HasHelp()
        {
            return true;
        }
    }
}
