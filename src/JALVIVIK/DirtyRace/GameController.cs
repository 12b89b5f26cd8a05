/*
 * Switches the scene between game modes, each a Game component held in a field, and keeps the
 * player state, car, camera and missions in step. Awake deactivates every mode and links it back
 * to this controller. Start picks the first mode, from GM's pending travel mode or startMode, and
 * forces a switch into it; later GM events and Game subclasses call SwitchMode. SwitchMode exits
 * the current Game, sets up player, car and camera for the new mode, then activates and starts its
 * Game. Update also samples frame and physics-step rates into a ring buffer that GetCalculatedFPS
 * trims and averages.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace{
	public class GameController : MonoBehaviour{
        public enum Mode{
            NONE = 0,
            MENU = 1,
            GARAGE = 2,
            DRIVE = 3,
            RACE = 4,
            PARKING = 5,
            INTRO = 6,
            PHOTO = 7,
            SHOP = 8,
            HOME = 9
        }
        
        public Mode startMode;

        private Mode activeMode;
        /// <summary>
        /// Setting this has two side effects: the mode name is saved as Profile.lastMode, and a
        /// GAME "ChangeGameMode" event carrying the name is raised. SwitchMode and SetActiveGame
        /// both rely on this.
        /// </summary>
        public Mode ActiveMode{
            get { return activeMode; }
            set { 
                activeMode = value;
                Profile.lastMode = activeMode.ToString();
                GM.Instance.Event(GameEventType.GAME, "ChangeGameMode", value.ToString());
            }
        }
        
        private Mode previousMode;
        public Mode PreviousMode{
            get{ return previousMode; }
        }

        [Header("Mode")]
        public Garage garageMode;
        public Drive driveMode;
        public Racing raceMode;
        public ParkingLot parkingMode;
        public ShopMode shopMode;
        public HomeMode homeMode;
        public PhotoMode photoMode;
        
        [Header("Player")]
        public PlayerController player;
        
        [Header("Camera")]
        public Cams cams;

        private CameraManager CM;
        private Game activeGame;
        
        private string currectScene;
        
        // FPS Counter
        static int FPS_MAX_ITEMS = 100;
        /// <summary>
        /// fpsList is a ring buffer of the last FPS_MAX_ITEMS window results, and lpsFrames counts
        /// FixedUpdate steps in the current window.
        /// </summary>
        private float fpsUpdateInterval = 0.01f;
        private float fpsTimeleft = 0f;
        private float fpsAccum = 0f;
        private int fpsFrames = 0;
        private int lpsFrames = 0;
        private float fps = 0f;
        private float lps = 0f;
        private float[] fpsList;
        private int fpsListIndex = 0;

        public float FPS{
            get{ return fps; }
        }
        
        public float LPS{
            get{ return lps; }
        }

        void Awake(){
            
            // Reset Time Scale
            Time.timeScale = 1f;
            // Awake runs these two resets even in a scene whose startMode is NONE.
            AudioManager.Instance.ToggleMuteSFX(false);
            
            // Return on empty mode
            if (startMode == Mode.NONE){
                // With NONE the controller stops here: CM, the mode links and the FPS buffer are
                // left unset, and GM is not given this controller.
                return;
            }
            
            CM = CameraManager.Instance;

            // Deactivate modes
            if (driveMode != null){
                // Every mode starts inactive, and only SwitchMode turns one on, so at most the
                // chosen mode's object is running after Start.
                driveMode.gameObject.SetActive(false);
                driveMode.gameCtrl = this;
            }
            
            if (raceMode != null){
                raceMode.gameObject.SetActive(false);
                raceMode.gameCtrl = this;
            }
            
            if (garageMode != null){
                garageMode.gameObject.SetActive(false);
                garageMode.gameCtrl = this;
            }
            
            if (parkingMode != null){
                parkingMode.gameObject.SetActive(false);
                parkingMode.gameCtrl = this;
            }
            
            if (photoMode != null){
                photoMode.gameObject.SetActive(false);
                photoMode.gameCtrl = this;
            }
            
            if (shopMode != null){
                shopMode.gameObject.SetActive(false);
                shopMode.gameCtrl = this;
            }
            
            if (homeMode != null){
                homeMode.gameObject.SetActive(false);
                homeMode.gameCtrl = this;
            }

            // Register game
            GM.Instance.gameController = this;
            
            // Setup Camera Controller
            CM.SceneCameraSets = cams;
            
            // No Active game
            activeGame = null;

            // FPS Init
            fpsUpdateInterval = 0.01f;
            fpsTimeleft = 0f;
            fpsAccum = 0f;
            fpsFrames = 0;
            lpsFrames = 0;
            fps = 0f;
            lps = 0f;
            
            fpsListIndex = 0;
            // The buffer starts full of zeros, and GetCalculatedFPS skips zero entries, so
            // unfilled slots do not count.
            fpsList  = new float[FPS_MAX_ITEMS];
        }
        
        public void OnEnable(){
            GM.OnGameEvent += ProcessGameEvent;
        }
        
        public void OnDisable(){
            GM.OnGameEvent -= ProcessGameEvent;
        }

		void Start () {
            // A mode requested by GM overrides the startMode set in the scene and is used only
            // once: it is reset to NONE here.
            if (GM.Instance.travelToGameMode != Mode.NONE){
                startMode = GM.Instance.travelToGameMode;
                GM.Instance.travelToGameMode = Mode.NONE;
            }
            
            if (raceMode != null){
                RaceManager.Instance.LoadTrack(raceMode.currentTrackID);
            }
            
            Scene scene = SceneManager.GetActiveScene();
            currectScene = scene.name;
            
            // Activate start Game
            activeGame = null;
            // This sets activeGame only so its carPosition can be used below; the real switch
            // happens in the forced SwitchMode.
            SetActiveGame(startMode);
            
            if (activeGame != null){
                // Parking for the player
                GM.Instance.Player.SetActiveCar(
                    Profile.Instance.ActiveCar, 
                    true, 
                    activeGame.carPosition.position, 
                    activeGame.carPosition.rotation,
                    true
                );
            
                // Mode Start
                string data = null;
                // Only shop mode needs a payload; SwitchMode refuses SHOP when data is null, so
                // the scene's current shopID is reused.
                if (startMode == Mode.SHOP){
                    data = shopMode.shopID;
                }
                
                // force is true because SetActiveGame may already have made activeMode equal
                // startMode, which would otherwise make SwitchMode return early.
                SwitchMode(startMode, true, data, true);
            }
            
            // Check for tutorial
            if (!MissionControl.Instance.IsTutorialsCompleted()){
                // Missions are set up in tutorial mode until every tutorial is done.
                MissionControl.Instance.Init(true);
                MissionControl.Instance.InitMission();
            }
		}
        
        void Update(){
            FpsUpdate();
        }
        
        /// <summary>
        /// Counts physics steps so FpsUpdate can report them per second as LPS.
        /// </summary>
        void FixedUpdate(){
            lpsFrames += 1;
        }
        
        /// <summary>
        /// Maps a mode to its Game without activating it. INTRO leaves activeGame unchanged, and
        /// MENU, NONE or any unmatched value clears it and sets ActiveMode back to startMode, which
        /// also raises the mode-change event. Each call ends by sending a GAME "Time" event with
        /// the current clock.
        /// </summary>
        private void SetActiveGame(Mode mode){
            switch(mode){
                case Mode.GARAGE:
                    activeGame = garageMode;
                    break;
                case Mode.DRIVE:
                    activeGame = driveMode;
                    break;
                case Mode.RACE:
                    activeGame = raceMode;
                    break;
                case Mode.PARKING:
                    activeGame = parkingMode;
                    break;
                case Mode.PHOTO:
                    activeGame = photoMode;
                    break;
                case Mode.SHOP:
                    activeGame = shopMode;
                    break;
                case Mode.HOME:
                    activeGame = homeMode;
                    break;
                case Mode.INTRO:
                    break;
                default:
                    activeGame = null;
                    ActiveMode = startMode;
                    break;
            }
            
            GM.Instance.Event(
                GameEventType.GAME, 
                "Time", 
                GM.Instance.Clock.ToString()
            );
        }
        
        /// <summary>
        /// The check on activeSelf means only objects that are currently on are switched off.
        /// </summary>
        private void DisableAll(){
            if (garageMode && garageMode.gameObject.activeSelf){
                garageMode.gameObject.SetActive(false);
            }
            
            if (driveMode && driveMode.gameObject.activeSelf){
                driveMode.gameObject.SetActive(false);
            }
            
            if (raceMode && raceMode.gameObject.activeSelf){
                raceMode.gameObject.SetActive(false);
            }
            
            if (parkingMode && parkingMode.gameObject.activeSelf){
                parkingMode.gameObject.SetActive(false);
            }
            
            if (photoMode && photoMode.gameObject.activeSelf){
                photoMode.gameObject.SetActive(false);
            }
            
            if (shopMode && shopMode.gameObject.activeSelf){
                shopMode.gameObject.SetActive(false);
            }
            
            if (homeMode && homeMode.gameObject.activeSelf){
                homeMode.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Switches to a mode unless it is already active and force is false. Steps: shop checks,
        /// exit the old Game, turn off the ignition, set player state, car position and camera for
        /// the new mode, then activate and start the new Game, refresh missions and reset the FPS
        /// counter. repositionCar only matters for the modes that move the car.
        /// </summary>
        public void SwitchMode(Mode mode, bool repositionCar = true, string data = null, bool force = false){
            // Check if mode already active
            if (mode == activeMode && !force){
                return;
            }
            
            // A shop switch is refused, with no change at all, when the player's car is towing,
            // when there is no shop mode, or when no shop ID is given.
            if (mode == GameController.Mode.SHOP){
                if (
                    GM.Instance.Player != null 
                    && GM.Instance.Player.car != null 
                    && GM.Instance.Player.car.towing
                ){
                    return;
                }
                
                if (shopMode == null || data == null){
                    return;
                }
                
                // openTimes[0] is the opening and openTimes[1] the closing clock value. For
                // example, with times 8 and 20 the shop can be entered from clock 8 up to but not
                // including 20, so at clock 20 the call returns.
                float[] openTimes = shopMode.OpenTimeOfShop(data);
                if (
                    GM.Instance.Clock < openTimes[0]
                    || GM.Instance.Clock >= openTimes[1]
                ){
                    return;
                }
            }
            
            // Loading stays above zero for the rest of the switch, so FpsUpdate stops storing
            // samples while scene setup slows frames down.
            VFactory.Loading++;
            
            // Set Modes
            previousMode = ActiveMode;
            // ActiveMode is set before the switch body runs, so mode-change listeners fire even
            // when the matching mode object is missing.
            ActiveMode = mode;
            
            // activeGame still refers to the outgoing Game here. MENU and NONE skip the exit, so
            // the Game under a menu keeps running.
            ActiveGameExit(mode);

            // Switch off player car
            if (GM.Instance.Player != null && GM.Instance.Player.car != null){
                GM.Instance.Player.car.Ignition = false;
            }
            
            Profile.Instance.AddAction($"Switching game mode to {mode}");
            
            // Switch Mode
            switch(mode){
                case Mode.MENU:
                    player.SetState(PlayerController.State.MENU);
                    // Menu only changes player state and stops GM time; its Game is never
                    // activated at the end.
                    GM.Instance.StopTime();
                    break;
                case Mode.GARAGE:
                
                    Scene scene = SceneManager.GetActiveScene();
                    currectScene = scene.name;
                    
                    // The garage exists only in the Redland scene. From any other scene this only
                    // asks GM to load Redland and skips the rest of the garage setup.
                    if (currectScene != "Redland"){
                        GM.Instance.LoadLevel("Redland");
                        break;
                    }
            
                    if (garageMode != null){
                        activeGame = garageMode;
                        
                        player.SetState(PlayerController.State.GARAGE);
                        
                        if (repositionCar){
                            SetCarPosition(garageMode.carPosition, true);
                        }
                        
                        // Garage, walking and both driving paths clear the player's Midline.
                        GM.Instance.Player.Midline = null;
                        
                        CM.Init("Garage", CameraManager.CMMode.Normal, GM.Instance.Player.car);
                    }
                    break;
                case Mode.DRIVE:
                    if (driveMode != null){
                        activeGame = driveMode;
                        
                        // Without a car or a taxi the player walks, and the avatar is put on the
                        // ground at the exit point of the mode just left. Modes other than the
                        // four checked leave the avatar where it is.
                        if (GM.Instance.Player.car == null && GM.Instance.Player.taxi == null){
                            player.SetState(PlayerController.State.WALK);
                            
                            if (GM.Instance.Player.Avatar != null){
                                if (previousMode == Mode.GARAGE || previousMode == Mode.NONE){
                                    GM.Instance.Player.SetAvatarPosition(
                                        TerrainTools.GetGroundPosition(driveMode.carPosition.position),
                                        driveMode.carPosition.rotation
                                    );
                                } else if (previousMode == Mode.PARKING){
                                    GM.Instance.Player.SetAvatarPosition(
                                        TerrainTools.GetGroundPosition(parkingMode.driveExitPosition.position),
                                        parkingMode.driveExitPosition.rotation
                                    );
                                } else if (previousMode == Mode.SHOP){
                                    GM.Instance.Player.SetAvatarPosition(
                                        TerrainTools.GetGroundPosition(shopMode.carPosition.position),
                                        shopMode.carPosition.rotation
                                    );
                                } else if (previousMode == Mode.HOME){
                                    GM.Instance.Player.SetAvatarPosition(
                                        TerrainTools.GetGroundPosition(homeMode.carPosition.position),
                                        homeMode.carPosition.rotation
                                    );
                                }
                            }
                            
                            GM.Instance.Player.AI = AIMode.Player;
                            GM.Instance.Player.Midline = null;
                            
                            CM.Init("Walk", CameraManager.CMMode.Walk);
                        } else {
                            // Riding in a taxi makes the player a passenger. The taxi's AI mode is
                            // used and the camera follows the taxi instead of the player's car.
                            bool isTaxi = (GM.Instance.Player.taxi != null);
                            
                            player.SetState(isTaxi ? PlayerController.State.PASSENGER : PlayerController.State.DRIVE);
                            
                            // The car is moved only when the player drives it; a taxi is never
                            // moved here.
                            if (repositionCar && !isTaxi){
                                // Disable outlines if active
                                GM.Instance.Player.car.DisableAllOutlines(false);
                                // A pending travel position is matched by transform name among the
                                // drive mode's alternative positions. The value is cleared even if
                                // no name matches, and the car then stays where it is.
                                if (!string.IsNullOrEmpty(GM.Instance.travelToCarPosition)){
                                    foreach (Transform tPos in driveMode.alternativeCarPositions){
                                        if (GM.Instance.travelToCarPosition == tPos.name){
                                            SetCarPosition(tPos);
                                            break;
                                        }
                                    }
                                    
                                    GM.Instance.travelToCarPosition = null;
                                } else if (previousMode == GameController.Mode.GARAGE){
                                    // Parking the Active Car Complete
                                    SetCarPosition(driveMode.carPosition);
                                }
                            }
                            
                            GM.Instance.Player.AI = isTaxi ? AIMode.Taxi : AIMode.Player;
                            GM.Instance.Player.Midline = null;
                            
                            if (isTaxi){
                                CM.Init("Race", CameraManager.CMMode.Drive, GM.Instance.Player.taxi);
                                if (GM.Instance.Player.car != null){
                                    // The player's own car, if any, keeps its dashboard hidden
                                    // while they ride in a taxi.
                                    GM.Instance.Player.car.DashCanvas = false;
                                }
                            } else {
                                CM.Init("Race", CameraManager.CMMode.Drive, GM.Instance.Player.car);
                                GM.Instance.Player.car.DashCanvas = true;
                            }
                        }
                    }
                    break;
                case Mode.RACE:
                    if (raceMode != null){
                        // The track is loaded again from raceMode.currentTrackID every time race
                        // mode is entered.
                        RaceManager.Instance.LoadTrack(raceMode.currentTrackID);
                        
                        activeGame = raceMode;
                        
                        player.SetState(PlayerController.State.DRIVE);
                        
                        if (repositionCar){
                            SetCarPosition(raceMode.carPosition);
                            // Disable outlines if active
                            GM.Instance.Player.car.DisableAllOutlines(false);
                        }
                        
                        CM.Init(raceMode.lobbyCamera, CameraManager.CMMode.Normal, GM.Instance.Player.car);
                    }
                    break;
                case Mode.PARKING:
                    if (parkingMode != null){
                        activeGame = parkingMode;
                        
                        player.SetState(PlayerController.State.PARKING);
                        
                        // Parking moves and brake-locks the car only when coming straight from
                        // drive mode.
                        if (previousMode == Mode.DRIVE && repositionCar){
                            SetCarPosition(parkingMode.carPosition, true);
                        }
                        
                        CM.Init("Parking", CameraManager.CMMode.Normal, GM.Instance.Player.car);
                    }
                    break;
                case Mode.PHOTO:
                    if (photoMode != null){
                        activeGame = photoMode;
                        
                        CM.Init("Photo", CameraManager.CMMode.Normal, GM.Instance.Player.car);
                    }
                    break;
                case Mode.SHOP:
                    if (shopMode != null){
                        // A null payload keeps the shop ID that shop mode already has.
                        if (data != null){
                            shopMode.shopID = data;
                        }
                        
                        activeGame = shopMode;
                        
                        player.SetState(PlayerController.State.SHOP);
                        
                        CM.Init("Shop", CameraManager.CMMode.Normal, GM.Instance.Player.car);
                    }
                    break;
                case Mode.HOME:
                    if (homeMode != null){
                        activeGame = homeMode;
                        
                        player.SetState(PlayerController.State.HOME);
                        
                        CM.Init("Home", CameraManager.CMMode.Normal, GM.Instance.Player.car);
                    }
                    break;
                // Any mode without a case, such as INTRO, clears activeGame and resets ActiveMode
                // to NONE, which raises a second mode-change event.
                default:
                    activeGame = null;
                    ActiveMode = Mode.NONE;
                    break;
            }

            // GameModeChanged is raised after setup, whether or not the new mode's object existed.
            GM.Instance.Event(GameEventType.GAME, "GameModeChanged", "");
            
            // Activate game if exists
            if (
                    activeGame != null 
                    && mode != Mode.MENU 
                    && mode != Mode.NONE
            ){
                // StartGame runs only if the Game is not already Active. A Game left running under
                // the menu is re-shown without a second start, so it is not subscribed twice.
                activeGame.gameObject.SetActive(true);

                if (!activeGame.Active) {
                    activeGame.StartGame();
                }
            }
            
            // Missions are set up again after every successful switch, not only at Start.
            MissionControl.Instance.InitMission();
            
            VFactory.Loading--;
            
            // Reset FPS Counter
            GM.Instance.ResetFPS();
        }
        
        /// <summary>
        /// Calls ExitGame and hides the current Game, but only when it is running and the target is
        /// neither MENU nor NONE. It is public so other code can run the same exit step.
        /// </summary>
        public void ActiveGameExit(Mode mode){
            // Deactivate current game
            if (
                    activeGame != null 
                    && mode != Mode.MENU 
                    && mode != Mode.NONE
                    && activeGame.Active
            ){
                activeGame.ExitGame();
                activeGame.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Moves the player's car to the transform's position and rotation and does nothing when
        /// there is no car. With stopFlag the ignition goes off and the brakes stay locked; without
        /// it any brake lock is released.
        /// </summary>
        public void SetCarPosition(Transform newPosition, bool stopFlag = false){
            if (GM.Instance.Player.car != null){
                
                if (stopFlag){ 
                    GM.Instance.Player.car.Ignition = false; 
                    GM.Instance.Player.car.brakeLock = true;
                } else {
                    GM.Instance.Player.car.brakeLock = false;
                }
                
                GM.Instance.Player.car.SetPosition(
                    newPosition.position,
                    newPosition.rotation,
                    0f
                );
            }
        }
        
        public void ProcessGameEvent(string eventName, string data){
            switch(eventName){
                case "StopTime":
                    GM.Instance.StopTime();
                    break;
            }
        }
        
        /// <summary>
        /// Closes a timing window once fpsUpdateInterval has passed. At 60 frames per second each
        /// frame takes about 0.0167 s, more than the 0.01 s interval, so in practice every frame
        /// closes a window and gives fps = 1 / 0.0167 = 60.
        /// </summary>
        private void FpsUpdate(){
            fpsTimeleft -= Time.deltaTime;
            fpsAccum += Time.deltaTime;
            fpsFrames++;
            
            if (fpsTimeleft <= 0.0){
                float _fps = fpsFrames / fpsAccum;
                fps = _fps;
                // lps uses the FixedUpdate steps counted during the same window, so it reports
                // physics steps per second.
                lps = lpsFrames / fpsAccum;
                
                // The index wraps before writing, so slot 0 is reused after slot 99 and the buffer
                // always holds the latest 100 stored samples.
                if (fpsListIndex >= FPS_MAX_ITEMS){
                    fpsListIndex = 0;
                }
                
                // Samples taken while a mode switch or other loading is in progress are dropped,
                // and the index does not advance.
                if (VFactory.Loading == 0){
                    fpsList[fpsListIndex++] = _fps;
                }
                
                fpsTimeleft = fpsUpdateInterval;
                fpsAccum = 0f;
                fpsFrames = 0;
                lpsFrames = 0;
            }
        }
        
        /// <summary>
        /// Gives a trimmed average of the stored samples: one maximum and one minimum entry are
        /// found, set to zero in the buffer and left out, and the rest are averaged. Because the
        /// removed entries stay zero, each call trims the buffer further.
        /// </summary>
        public float GetCalculatedFPS(){
            float max = 0f;
            // min starts at 60, so a sample can only become the minimum if it is 60 or lower.
            float min = 60f;
            float value = 0f;
            int denom = 0;
            float rough = 0f;
            int maxIndex = -1;
            int minIndex = -1;
            
            for (int i = 0; i < FPS_MAX_ITEMS; i++){
                value = fpsList[i];
                if (value > 0){
                    rough += value;
                    denom += 1;
                    // The else-if means a sample that sets a new maximum is never also taken as
                    // the minimum. For samples 50, 40, 55: 50 becomes the maximum, 40 the minimum,
                    // then 55 the maximum, so 40 and 55 are zeroed.
                    if (value >= max){
                        max = value;
                        maxIndex = i;
                    } else if (value <= min){
                        min = value;
                        minIndex = i;
                    }
                }
            }
            
            if (maxIndex >= 0){
                fpsList[maxIndex] = 0f;
            }
            if (minIndex >= 0){
                fpsList[minIndex] = 0f;
            }
            
            // If no sample falls below 60, min keeps its start value, so this branch only runs
            // when the largest sample is exactly 60.
            if (min == max){
                value = max;
            } else {
                value = 0;
                denom = 0;
                // Continuing the example, only 50 remains, so the average is 50. An empty buffer
                // gives 0.
                for (int i = 0; i < FPS_MAX_ITEMS; i++){
                    if (fpsList[i] != 0){
                        value += fpsList[i];
                        denom += 1;
                    }
                }
                if (denom > 0){
                    value = value / denom;
                } else {
                    value = 0;
                }
            }
            
            // Averages between 13 and 60 are reduced by 15%: 50 becomes 50 - 7.5 = 42.5. Values
            // outside that range are returned as they are.
            if (value < 60f && value > 13f){
                value -= (value * 0.15f);
            }
            
            return value;
        }
	}
}
