/*
 * Free-driving game mode: it sets up the world and hooks race, UI and car events for as long as
 * the mode is active. StartGame prepares missions, tow places, treasures, the garage door and
 * possibly a random street race, then puts the player in a car or on foot. ExitGame undoes that
 * setup, and OnDisable removes the event handlers. The handlers route street-race and discovery
 * dialogs, tow-mission flow, race creation and cancelling, and motor notifications for the
 * player's car.
 */
using UnityEngine;
using JALVIVIK.Vehicle;
using UnityEngine.SceneManagement;

namespace JALVIVIK.DirtyRace
{
    public class Drive : Game
    {
        public GameObject garageDoor;
        public string[] streetRaces;
        public Transform[] alternativeCarPositions;

        StreetRace streetRace = null;
        TowPlaceManager towPlaceManager;

        public override void StartGame()
        {
            base.StartGame();

            // Until the tutorials are completed, MissionControl is initialised and a mission
            // started here.
            if (!MissionControl.Instance.IsTutorialsCompleted())
            {
                MissionControl.Instance.Init(true);
                MissionControl.Instance.InitMission();
            }

            // During "ArriveMission" the rest of the setup, including the event subscriptions, is
            // skipped. Removing those handlers in OnDisable is still harmless, because C# ignores
            // removal of a handler that was never added.
            if (MissionControl.Instance.MissionName == "ArriveMission") return;

            streetRace = null;
            towPlaceManager = TowPlaceManager.Instance;
            towPlaceManager.Init();

            GM.OnRaceEvent += ProcessRaceEvent;
            GM.OnUIEvent += ProcessUIEvent;
            CarLogic.OnUpdateEvent += ProcessCarUpdateEvent;

            if (garageDoor != null)
            {
                // The garage door is hidden when the garage mechanic slot is free and shown when
                // it is taken.
                if (ParkingManager.Instance.IsMechanicSlotFree("garage"))
                {
                    garageDoor.SetActive(false);
                }
                else
                {
                    garageDoor.SetActive(true);
                }
            }

            GM.Instance.SetMessageBox("MessageBoxDrive");
            // Tow places are managed only in the "Redland" scene.
            if(SceneManager.GetActiveScene().name == "Redland")
            {
                towPlaceManager.ManageTowPlaces();
            }

            TreasureManager.Instance.ManageTreasures();

            if (player.car != null)
            {
                player.car.UseOutline = false;
                if (streetRaces != null && streetRaces.Length > 0)
                {
                    string currentMapPlace = null;
                    if (MissionControl.Instance.Mission != null)
                    {
                        currentMapPlace = MissionControl.Instance.Mission.GetMapPlace();
                    }
                    // If every street race starts at the current mission map place, no street race
                    // is started. Otherwise races are drawn at random until one starts elsewhere.
                    // For example, with A at place X, B at place Y and the mission at X, draws of
                    // A are skipped until B is drawn and "InitStreetRace" is sent for it. The
                    // place is null when there is no mission.
                    bool allowed = System.Array.TrueForAll(streetRaces, r => RaceManager.Instance.GetStartingPlaceOfStreetRace(r) == currentMapPlace);
                    while (!allowed)
                    {
                        int id = UnityEngine.Random.Range(0, streetRaces.Length);
                        if (RaceManager.Instance.GetStartingPlaceOfStreetRace(streetRaces[id]) != currentMapPlace)
                        {
                            GM.Instance.Event(GameEventType.RACE, "InitStreetRace", streetRaces[id], 0.5f);
                            allowed = true;
                        }

                        // With a single entry, the loop stops after one draw whether or not a race
                        // was started.
                        if (streetRaces.Length == 1)  // avoid condition when racer refuse and restart race resulting in infinite loop
                        {
                            allowed = true;
                        }
                    }
                }

                CameraManager.Instance.SetCamera(Profile.driveCamera);

                // The data "Name,," is the player name followed by two empty fields.
                GM.Instance.Event(GameEventType.CAR, "GetInCar", player.Name + ",,");
            }
            else
            {
                player.VisibleAvatar = true;
                CameraManager.Instance.SetCamera("Walk");
            }
            player.AI = AIMode.Player;

            playerCtrl.SetControllerMode(ControllerMode.Drive);
            // This triggers the re-check of clock-dependent scene content, such as the
            // AirStripToggle handler.
            GM.Instance.Event(GameEventType.GAME, "check_timed_contents", "", 0.1f);
        }

        public override void ExitGame()
        {
            base.ExitGame();
            ShowDash(false);
            if (garageDoor != null)
            {
                garageDoor.SetActive(false);
            }
            if (towPlaceManager!= null)
            {
                towPlaceManager.CleanupTowPlace();
            }

            TreasureManager.Instance.RemoveTreasures();

            if (streetRace != null)
            {
                // A street race created through "InitStreetRace" is removed through RaceManager on
                // exit.
                RaceManager.Instance.RemoveRace();
            }

            player.AI = AIMode.Stop;
            GM.Instance.Event(GameEventType.UI, "Hide", "CarMap");

            // Removes the tow dialog that the HookCanBeAttached notification may have created.
            TowUI ui = GameObject.FindObjectOfType<TowUI>();
            if (ui != null)
            {
                Destroy(ui.gameObject);
            }
        }

        void OnDisable()
        {
            CarLogic.OnUpdateEvent -= ProcessCarUpdateEvent;
            GM.OnRaceEvent -= ProcessRaceEvent;
            GM.OnUIEvent -= ProcessUIEvent;
        }


        protected void ShowDash(bool flag)
        {
            if (player.car != null)
            {
                player.car.DashCanvas = flag;
            }
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "StreetRaceFriend":
                    // Data must be exactly "speaker,dialogKey"; any other shape is ignored.
                    string[] words = data.Split(',');
                    if (words.Length == 2)
                    {
                        GM.Instance.Dialog(words[0], words[1], true);
                    }
                    break;
                case "DiscoverPlace":
                    // The discovery dialog plays only the first time a place is discovered.
                    if (!Profile.Instance.IsDiscovered(data))
                    {
                        Profile.Instance.Discover(data);
                        GM.Instance.Dialog(player.Name, "discover" + data, true);
                    }
                    break;
                case "tow_mission_rejected":
                    if (player != null && player.car != null)
                    {
                        player.AI = AIMode.Player;
                    }
                    break;
                // Both answers to the tow offer give control back to the player, which was stopped
                // when the hookable car was reached; only acceptance starts the tow mission.
                case "tow_mission_accepted":
                    if (player != null && player.car != null)
                    {
                        player.AI = AIMode.Player;
                    }
                    towPlaceManager.StartMission();
                    break;
            }
        }

        public void ProcessRaceEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Freeride":
                    RaceManager.Instance.AddRace("Freeride");
                    break;
                case "Cancel":
                case "LeaveTrack":
                    gameCtrl.SwitchMode(GameController.Mode.DRIVE);
                    break;
                case "InitStreetRace":
                    // Only one street race exists at a time; a new one destroys the previous
                    // object.
                    if (streetRace != null)
                    {
                        Destroy(streetRace.gameObject);
                    }
                    Scene scene = SceneManager.GetActiveScene();
                    // The track ID is set to the active scene name before the race is added.
                    RaceManager.Instance.TrackID = scene.name;
                    streetRace = (StreetRace)RaceManager.Instance.AddRace(data, false);
                    break;
            }
        }

        public override void ProcessGameEvent(string eventName, string data)
        {
            base.ProcessGameEvent(eventName, data);
            // The tow offer is shown only when no mission is active. The car is halted and the
            // customer dialog is given the tow budget as its parameter.
            if (MissionControl.Instance.Mission == null && eventName == "hookable_car_reached")
            {
                if (player != null && player.car != null)
                {
                    player.car.RemoveForces();
                    player.AI = AIMode.Stop;
                }

                GM.Instance.DialogWithParam<float>(towPlaceManager.Customer, towPlaceManager.IsMechanic ? "towplace_mechanic" : "towplace", towPlaceManager.Budget);
            }
        }

		public void ProcessCarUpdateEvent(int carId, Vehicle.UpdateCommand command, float value, Vehicle.VComponent component, Vehicle.SubSystem subsystem)
        {
			// Notifications from other cars are dropped, and so is everything while the player has
			// no car.
			if (player.car == null || player.car.Id != carId)
			{
				return;
			}
            switch(command)
            {
                case Vehicle.UpdateCommand.Notify:
                    // For Notify commands, the float value carries an UpdateValue enum member.
                    switch ((UpdateValue)value)
                    {
						case Vehicle.UpdateValue.MotorStart:
							GM.Instance.Message("message.car_started");
                             break;						 
						 case Vehicle.UpdateValue.MotorStop:
							GM.Instance.Message("message.car_stoped");
                             break;
                         case Vehicle.UpdateValue.MotorNotStart:
                             GM.Instance.Message("message.car_not_start");
                             break;
						 case Vehicle.UpdateValue.HookCanBeAttached:
                             GM.Instance.CreateUI("TowUI", 200, true);
                             break;
						 case Vehicle.UpdateValue.MotorStarted:
                             break;
                    }
                    break;
            }
        }
    }
}
