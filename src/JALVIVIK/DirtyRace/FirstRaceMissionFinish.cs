/*
 * Final tutorial state. On entry it shows a closing dialog that depends on difficulty. On
 * mission_end it gives a starter car outside HARD mode, deletes the tutorial car and marks
 * removedcar. It then completes, finishes the mission and saves the profile.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace {

    public class FirstRaceMissionFinish : MissionState
    {
        public FirstRaceMissionFinish(Mission mission, int id) : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode newMode)
        {
            if (Profile.Instance.GameMode != GameModes.HARD)
            {
                mission.Dialog("firstrace_finish_getcar", true, 0, "charlie");
                return true;
            }

            mission.Dialog("firstrace_finish", true, 0, "charlie");


            return true;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.UI)
            {
                if (eventName == "mission_end")
                {
                    if (Profile.Instance.GameMode != GameModes.HARD)
                    {
                        // EASY gets its own starter car; any other non-HARD mode gets the medium
                        // one.
                        string carName = (Profile.Instance.GameMode == GameModes.EASY ? "Walea_startercar_easy" : "Walea_startercar_medium");
                        player.AddCar(carName);
                        ParkingManager.Instance.MoveCarToNextFreeParkingPlace(carName);
                    }

                    FirstRaceMission m = (FirstRaceMission)mission;
                    player.DeleteCar(m.startCar);
                    // Setting removedcar lets the mission report completion once its state is Race
                    // or later.
                    m.SetSemaphoreValue("removedcar", Mission.TaskState.DONE);

                    isComplete = true;
                    mission.Finish();
                    Profile.Instance.Save();

                }
            }
        }
    }

}
