/*
 * Active state of a tow job: it turns hook, position and game mode events into the mission's
 * semaphores and handles delivery when the player enters the garage. On entry it marks the mission
 * accepted, and on mechanic jobs it saves the damaged car so that state persists. On exit it
 * destroys the marker. On mechanic jobs, component changes to the delivered car re-check the
 * repair and complete the state once the mission reports DONE.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using JALVIVIK.Vehicle;


namespace JALVIVIK.DirtyRace
{
    public class TowMissionMain : MissionState
    {
        public TowMissionMain(Mission mission, int id) : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode mode)
        {            
            TowMission towMission = (TowMission)mission;
            if (towMission != null)
            {
                towMission.SetAccepted();

                if (towMission.mechanic && !towMission.autoAccept && towMission.car != null)
                {
                    VFactory.Instance.Save(towMission.car);
                    Profile.Instance.Save();
                }
            }
            
            return true;
        }

        public override void OnUpdate(GameController.Mode mode)
        {
        }

        /// <summary>
        /// The marker is not needed once the main state ends.
        /// </summary>
        public override void OnExit(GameController.Mode mode)
        {
            base.OnExit(mode);
            TowMission towMission = (TowMission)mission;
            if (towMission != null && towMission.towPlace != null)
            {
                MonoBehaviour.Destroy(towMission.towPlace.gameObject);
            }
        }

        public override bool HasHelp()
        {
            return true;
        }

        /// <summary>
        /// Gives the hint for the first unfinished step: hook, then tow, then repair.
        /// </summary>
        public override void Help()
        {
            TowMission towMission = (TowMission)mission;
            if (towMission == null)
            {
                return;
            }
            if (!towMission.Hooked)
            {
                mission.Dialog("mission.help.hook_car".i18n(), false, 0, "charlie");
                return;
            }
            else if (towMission.GetSemaphoreValue("missioncar_towed") != Mission.TaskState.DONE)
            {
                mission.Dialog("mission.help.tow_car".i18n(), false, 0, "charlie");
                return;
            }
            else
            {
                mission.Dialog("mission.help.fix_towed_car".i18n(), false, 0, "charlie");
                return;
            }
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            TowMission towMission = (TowMission)mission;
            if (towMission == null)
            {
                return;
            }
            if (type == GameEventType.GAME)
            {
                // A new hook resets the towed flag, so only the latest drop counts as a delivery.
                if (eventName == "hook_attached")
                {
                    towMission.Hooked = true;
                    towMission.IsValidPosition = false;
                }
                else if (eventName == "hook_detached")
                {
                    towMission.UpdateCarPosition();
                }
                else if (eventName == "towed_position")
                {
                    // Only the data value "in" counts as a valid drop; any other value clears the
                    // flag.
                    towMission.IsValidPosition = data == "in";
                }
                else if (eventName == "ChangeGameMode")
                {
                    // Entering drive mode rebuilds the job only in the Redland scene; in any other
                    // scene the marker is hidden.
                    if (data == GameController.Mode.DRIVE.ToString())
                    {
                        if (SceneManager.GetActiveScene().name == "Redland")
                        {
                            towMission.Restore();
                        }
                        else
                        {
                            DisableTowPlace(towMission);
                        }
                    }                    
                    else
                    {
                        DisableTowPlace(towMission);

                        if (data == GameController.Mode.GARAGE.ToString() && 
                            player.car != null &&
                            towMission.car != null)
                        {
                            
                            // Arriving at the garage while towing this car counts as delivery: the
                            // car is released and the counter is incremented.
                            if (player.car.tow != null &&
                                player.car.tow.othercar == towMission.car && 
                                player.car.towing)
                            {
                                towMission.IsValidPosition = true;
                                player.car.tow.ReleaseCar();
                                Profile.Instance.yellowAngel++;
                            }
                                
                            // Mechanic jobs move the car into the player's garage and make it
                            // active for repair. Other jobs drop it from its NPC and complete
                            // here.
                            if (towMission.mechanic && towMission.IsValidPosition)
                            {
                                player.AddCar(towMission.missionCar, GM.Instance.gameController.garageMode.carPosition.position, GM.Instance.gameController.garageMode.carPosition.rotation, true);
                                player.SetActiveCar(towMission.missionCar);
                                Profile.Instance.Save();
                                towMission.Dialog("charlie_tow_parked");
                            }
                            else if (towMission.IsValidPosition)
                            {
                                towMission.car.Driver.RemoveCar(towMission.missionCar);
                                isComplete = true;
                            }
                        }
                    }
                }
            }
            // Only mechanic jobs react to component events, and only when the player's active car
            // is the mission car.
            if (towMission.mechanic && type == GameEventType.UI)
            {
                if (eventName == "ComponentChanged" || eventName == "ComponentInstalled")
                {
                    if (player.car != null && player.car.Name == towMission.missionCar)
                    {
                        towMission.CheckMechanicProgress();
                        if (towMission.IsMissionComplete() == Mission.TaskState.DONE)
                        {
                            isComplete = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unity's bool conversion also skips a marker that has already been destroyed.
        /// </summary>
        private void DisableTowPlace(TowMission tm)
        {
            if((bool)tm.towPlace)
                tm.towPlace.gameObject.SetActive(false);
        }
    }
}
