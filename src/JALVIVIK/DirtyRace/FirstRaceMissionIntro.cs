/*
 * Opening tutorial state. In garage mode it hands over the tutorial car through a CAR event and
 * wears down its oil filter, oil and coolant so the service steps have work. It then saves and
 * leaves only the mission button enabled. OnEnter returns false outside garage mode. The state
 * completes when the mission info window closes.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace {

    public class FirstRaceMissionIntro : MissionState
    {
        public FirstRaceMissionIntro(Mission mission, int id) : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            GM.Instance.Newspaper.activePage = 0;
            if (mode == GameController.Mode.GARAGE)
            {
                mission.client = "charlie";
                mission.Dialog("firstrace_intro", true, 1, "charlie");
                FirstRaceMission m = (FirstRaceMission)mission;
                // The handler for this event in OnEvent adds and activates the car, but only when
                // the player has no car yet.
                GM.Instance.Event(GameEventType.CAR, "firstrace_getcar", m.startCar);

                if (player.car != null)
                {
                    OilFilter filter = (OilFilter)player.car.Get("OilFilter", "Root");
                    if (filter != null)
                        filter.Modifier = 0.1f;
                    Oil oil = (Oil)player.car.Get("Oil", "Root");
                    if (oil != null)
                    {
                        // Oil is topped up to full but left at a 0.68 modifier.
                        oil.Amount = oil.MaxAmount;
                        oil.Modifier = 0.68f;
                    }

                    JALVIVIK.Vehicle.Water water = (JALVIVIK.Vehicle.Water)player.car.Get("Water", "Root");
                    if (water != null)
                    {

                        // Coolant is left at 82 percent; for example, a maxAmount of 10 gives 8.2.
                        water.Amount = water.maxAmount * 0.82f;
                    }
                }


                Profile.Instance.Save();
                mission.DisableGarageButtons();
                mission.EnableButton("Button_Mission");

                // The flash and focus are skipped once the mechanicmode step is recorded.
                if (mission.GetSemaphoreValue("mechanicmode") != Mission.TaskState.DONE)
                {
                    mission.FlashButton("Button_Mission");
                    FocusManager.Instance.SetFocus("Button_Mission");
                }
                return true;
            }
            return false;
        }

        void InitButtons()
        {
            mission.DisableGarageButtons();
            mission.EnableButton("Button_Mission");
            mission.FlashButton("Button_Mission");
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.CAR && eventName == "firstrace_getcar" && player.car == null)
            {
                player.AddCar(data);
                player.SetActiveCar(data);
                return;
            }
            if (type == GameEventType.UI)
            {
                if (eventName == "firstrace_initbuttons")
                {
                    InitButtons();
                    return;
                }
                if (eventName == "mission_info")
                {
                    mission.DialogClear();
                    mission.FlashButton("Button_Mission", 0f, false);
                    mission.Dialog("firstrace_accept", true, 0, "charlie");
                }

                // Opens the MissionInfo window; its missioninfo_close event completes this state.
                if (eventName == "mission_start")
                {
                    GM.Instance.Event(GameEventType.UI, "Show", "MissionInfo");
                    return;
                }

                if (eventName == "missioninfo_close")
                {
                    isComplete = true;
                    return;
                }
            }
        }
    }

}
