using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Avatar;
using JALVIVIK.Vehicle;
using Rewired;
using UnityEngine.SceneManagement;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Player Controller.
    /// Access via GM.Instance.Player.controller
    /// </summary>
    public sealed class PlayerController : MonoBehaviour
    {
        /// <summary>
        /// SetState turns each State into an input Mode. PARKING shares the Garage controls, and
        /// SHOP and PASSENGER share the Shop controls.
        /// </summary>
        public enum State { MENU, GARAGE, DRIVE, PARKING, WALK, HOME, SHOP, PASSENGER }
        /// <summary>
        /// Mode picks which IControl reads input. Menu keeps whatever control object was set
        /// before.
        /// </summary>
        public enum Mode { None, Menu, Car, Garage, Avatar, Home, Shop }
        public string playerName = "N/A";
        public GameObject vehicle;   // player car
        public InfoPanel infoPanel;  // sidebar stat HUD
        public LocoAvatar avatar;    // player man on foot
        private Driver driver;       // player character
        public State state;

        /// <summary>
        /// Replaced on every SetController call except Menu. Update and FixedUpdate do nothing
        /// while it is null.
        /// </summary>
        private IControl control;        // creates input bindings for defined control mode
        /// <summary>
        /// Set true in OnEnable and false in OnDisable. FixedUpdate checks it but Update does not,
        /// so UI keys are still read while inactive.
        /// </summary>
        private bool isActive;           // whether this script should translate input or not
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        private int playerId = 0;
        private List<MenuButtonHandler> menuButtonHandlers = new List<MenuButtonHandler>();

        /// <summary>
        /// Rewired player id used for every input lookup. It is also passed as the category id when
        /// listing user-assignable actions.
        /// </summary>
        public static int defaultId = 0;
        /// <summary>
        /// Static, so once a walk binding has been found the scan is skipped for the rest of the
        /// session, across instances.
        /// </summary>
        private static bool walkBindingsAlreadySet = false;

        public bool autoAcceleration;

        // User Mappings

        public static List<Controller> controllers;  // all connected controllers
        /// <summary>
        /// Index into controllers for the controller the editor is working on. It is -1 until
        /// SetActiveController runs.
        /// </summary>
        private static int controllerIdx = -1;
        /// <summary>
        /// Hardware identifier recorded by InitActiveController. SetActiveController(0) tries to
        /// reselect the controller with this identifier.
        /// </summary>
        private static string lastControllerIdentifier = "";
        public static Controller currentController;  // the selected directional controller for this player
        public static ControllerMap currentControllerMap; // the controller map for the selected controller
        /// <summary>
        /// Filled by BindingForAction and keyed by the UI's action string. InitActiveController
        /// resets it. ValidatePoll and DeleteAemForAction read an entry to delete the old binding.
        /// </summary>
        public static Dictionary<string, ActionElementMap> currentMaps; // active maps for the current controller, limited to things we are changing
        /// <summary>
        /// Comma-separated triples "id,xml,type", in the format CreateSaveData writes.
        /// </summary>
        private static string keymapSettings = "";
        private StatCanvas statCanvas;

        private string menuAction = "Menu";
        private string toggleFPSAction = "ToggleFPS";

        /// <summary>
        /// Shared by all instances. Wherever it is found null, it is created from defaultId.
        /// </summary>
        public static Rewired.Player playerInput = null;

        /// <summary>
        /// Assigning this reparses the whole string and reloads every saved map, so assign only
        /// complete data.
        /// </summary>
        public static string KeymapSettings
        {
            get { return keymapSettings; }
            set
            {
                keymapSettings = value;
                PlayerController.ApplySaveData();
            }
        }
        /// <summary>
        /// Maps parsed from keymapSettings, at most one per guid and type. CreateSaveData writes
        /// them back for controllers that are not connected now.
        /// </summary>
        private static List<ControllerData> savedControllerMaps = new List<ControllerData>();

        /// <summary>
        /// Static, so the mode survives across instances. SetControllerMode returns early while the
        /// requested mode equals it.
        /// </summary>
        private static ControllerMode currentControllerMode = ControllerMode.Drive;

        /// <summary>
        /// Labels for the key editor. On a keyboard, each pole whose descriptive name differs from
        /// the generated default is listed on its own. The plain action name is listed only when
        /// both poles keep their defaults. Joysticks list action names only.
        /// </summary>
        public static string[] KeymapActions
        {
            get
            {
                List<string> actions = new List<string>();

                // All UIKeyCodes have either a positiveDescriptiveName or negativeDescriptiveName
                IEnumerable<InputAction> acts = ReInput.mapping.UserAssignableActionsInCategory(PlayerController.defaultId, true);
                // Returns an empty array when no controller is selected or the category has no
                // actions.
                if (acts != null  && PlayerController.currentController != null)
                {
                    foreach (InputAction action in acts)
                    {
                        // keyboard
                        if (PlayerController.currentController.type == ControllerType.Keyboard)
                        {
                            // For example, an action named "Steering" has the default pole names
                            // "Steering +" and "Steering -".
                            string positiveName = action.descriptiveName + " +";
                            string negativeName = action.descriptiveName + " -";
                            if (action.positiveDescriptiveName != positiveName)
                            {
                                actions.Add(action.positiveDescriptiveName);
                            }
                            if (action.negativeDescriptiveName != negativeName)
                            {
                                actions.Add(action.negativeDescriptiveName);
                            }
                            if (action.positiveDescriptiveName == positiveName && action.negativeDescriptiveName == negativeName)
                            {
                                actions.Add(action.name);
                            }
                        }
                        else
                        {
                            // joystick
                            actions.Add(action.name);
                        }
                    }
                }
                return actions.ToArray();
            }
        }

        #region Properties
        /// <summary>
        /// Forwards to the player's car, so the player must have a car when this is read or set.
        /// </summary>
        public bool shiftAllowed
        {
            get { return GM.Instance.Player.car.ShiftAllowed; }
            set { GM.Instance.Player.car.ShiftAllowed = value; }
        }
        #endregion

        public delegate void MenuButtonHandler();

        private void Awake()
        {
            // The driver must be set before SetState, because Car mode passes it to CarControl.
            this.driver = GM.Instance.Player;
            playerName = this.driver.Name;
            this.driver.controller = this;
            Screen.sleepTimeout = SleepTimeout.NeverSleep; // keeps screen from going dark on mobile devices if player is idle

            // Another instance or one of the static helpers may already have created the player.
            if (PlayerController.playerInput == null)
            {
                PlayerController.playerInput = ReInput.players.GetPlayer(PlayerController.defaultId);
            }

            // On connect, saved maps and deadzones are reapplied. On pre-disconnect, the map is
            // stored before the controller goes away.
            ReInput.ControllerConnectedEvent += OnControllerConnected;
            ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
            ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;

            // Builds the control for the state set on the component.
            SetState(state);

            // Optional. Without a StatCanvas object the FPS toggle does nothing.
            GameObject canvas = GameObject.Find("StatCanvas");
            if (canvas)
            {
                statCanvas = canvas.GetComponent<StatCanvas>();
            }
        }

        private void OnApplicationQuit()
        {
            if (Profile.Instance != null)
            {
                Profile.Instance.Save();
            }
        }

        /// <summary>
        /// Stores the state and swaps the control set. A state not listed in the switch keeps the
        /// previous control.
        /// </summary>
        public void SetState(State newState)
        {
            state = newState;

            switch (state)
            {
                case State.MENU:
                    SetController(Mode.Menu);
                    break;
                case State.GARAGE:
                    SetController(Mode.Garage);
                    break;
                case State.WALK:
                    SetController(Mode.Avatar);
                    break;
                case State.DRIVE:
                    SetController(Mode.Car);
                    break;
                case State.PARKING:
                    SetController(Mode.Garage);
                    break;
                case State.HOME:
                    SetController(Mode.Home);
                    break;
                case State.SHOP:
                case State.PASSENGER:
                    SetController(Mode.Shop);
                    break;
            }
        }

        private Mode mode;
        /// <summary>
        /// Menu and any unlisted mode leave the existing control object in place.
        /// </summary>
        public void SetController(Mode m)
        {
            mode = m;
            switch (mode)
            {
                case Mode.Garage:
                    control = new GarageControl(PlayerController.playerInput);
                    break;
                case Mode.Avatar:
                    // Re-reads the avatar from the player every time walk mode starts.
                    avatar = GM.Instance.Player.Avatar;
                    control = new AvatarControl(PlayerController.playerInput, avatar);
                    // Must run after control is assigned, since it sets the profile on the new
                    // control.
                    CheckWalkBindingsAlreadySet();
                    break;
                case Mode.Car:
                    control = new CarControl(PlayerController.playerInput, driver);
                    break;
                case Mode.Home:
                    control = new HomeControl(PlayerController.playerInput);
                    break;
                case Mode.Shop:
                    control = new ShopControl(PlayerController.playerInput);
                    break;
                case Mode.Menu:
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the "walk" profile if any connected keyboard or joystick map binds a walking
        /// action, and "steering" otherwise. It acts only in Avatar mode. If controllers has not
        /// been collected and no walk binding was found earlier, no profile is set.
        /// </summary>
        private void CheckWalkBindingsAlreadySet()
        {
            if (mode == Mode.Avatar)
            {
                if(walkBindingsAlreadySet)
                {
                    control.SetProfile("walk");
                }
                else
                {
                    if(controllers != null)
                    {
                        foreach (Controller item in controllers)
                        {
                            ControllerMap map = null;

                            if (item.type == ControllerType.Keyboard)
                            {
                                map = PlayerController.FindKeyboardControllerMap(item);
                            }
                            else if(item.type == ControllerType.Joystick)
                            {
                                map = PlayerController.FindJoystickControllerMap(item);
                            }

                            if (map != null)
                            {
                                // One walking action is enough; the scan stops at the first
                                // controller that has one.
                                if(map.ContainsAction("TurnLeft") || 
                                   map.ContainsAction("TurnRight") || 
                                   map.ContainsAction("WalkForward") || 
                                   map.ContainsAction("WalkBack") || 
                                   map.ContainsAction("Run")
                                  )
                                {
                                    walkBindingsAlreadySet = true;
                                    break;
                                }
                            }
                        }

                        if (walkBindingsAlreadySet)
                        {
                            control.SetProfile("walk");
                        }
                        else
                        {
                            control.SetProfile("steering");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handlers form a stack: the most recently registered one receives the Menu button.
        /// </summary>
        public void RegisterMenuButtonHandler(MenuButtonHandler handler)
        {
            menuButtonHandlers.Add(handler);
        }

        public void UnregisterMenuButtonHandler(MenuButtonHandler handler)
        {
            // Removes only the first matching entry, so a handler registered twice needs two
            // calls.
            menuButtonHandlers.Remove(handler);
        }

        /// <summary>
        /// True only for the top of the stack, and false when the stack is empty.
        /// </summary>
        public bool IsCurrentMenuButtonHandler(MenuButtonHandler handler)
        {
            if (menuButtonHandlers.Count > 0 && menuButtonHandlers[menuButtonHandlers.Count - 1] == handler)
            {
                return true;
            }

            return false;
        }

        private void OnEnable()
        {
            // Reapplies the driver's profile on each enable. After Awake the control already
            // exists, unless the starting state was MENU.
            if (control != null && driver != null)
            {
                control.SetProfile(driver.controlProfile);
            }
            // Paired with the removals in OnDisable, so a disabled controller receives no game
            // events.
            GM.OnUIEvent += ProcessUIEvent;
            GM.OnCarEvent += ProcessCarEvent;
            isActive = true;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.OnCarEvent -= ProcessCarEvent;
            isActive = false;
        }

        /// <summary>
        /// Gameloop. Most of the processing happens here.
        /// </summary>
        private void Update()
        {
            // UI keys are also skipped while no control exists.
            if (PlayerController.playerInput == null || control == null)
                return;
            
            // Only an axis change of more than 0.1 within one frame counts as UI navigation.
            if (Mathf.Abs(PlayerController.playerInput.GetAxisDelta(UIKeyCodes.UIVertical.GetString())) > 0.1f)
            {
                FocusManager.Instance.UIMovementDetected();
            }
            if (Mathf.Abs(PlayerController.playerInput.GetAxisDelta(UIKeyCodes.UIHorizontal.GetString())) > 0.1f)
            {
                FocusManager.Instance.UIMovementDetected();
            }

            // Each UI button press is forwarded as a UI event carrying its action name. Several
            // can fire in the same frame.
            if (PlayerController.playerInput.GetButtonDown(UIKeyCodes.UICancel.GetString()))
            {
                GM.Instance.Event(GameEventType.UI, "UIKeyCode", UIKeyCodes.UICancel.GetString());
            }
            if (PlayerController.playerInput.GetButtonDown(UIKeyCodes.UISubmit.GetString()))
            {
                GM.Instance.Event(GameEventType.UI, "UIKeyCode", UIKeyCodes.UISubmit.GetString());
            }
            if (PlayerController.playerInput.GetButtonDown(UIKeyCodes.UIPageNext.GetString()))
            {
                GM.Instance.Event(GameEventType.UI, "UIKeyCode", UIKeyCodes.UIPageNext.GetString());
            }
            if (PlayerController.playerInput.GetButtonDown(UIKeyCodes.UIPagePrev.GetString()))
            {
                GM.Instance.Event(GameEventType.UI, "UIKeyCode", UIKeyCodes.UIPagePrev.GetString());
            }
            if (PlayerController.playerInput.GetButtonDown(UIKeyCodes.UINext.GetString()))
            {
                GM.Instance.Event(GameEventType.UI, "UIKeyCode", UIKeyCodes.UINext.GetString());
            }
            if (PlayerController.playerInput.GetButtonDown(UIKeyCodes.UIPrev.GetString()))
            {
                GM.Instance.Event(GameEventType.UI, "UIKeyCode", UIKeyCodes.UIPrev.GetString());
            }
            if (PlayerController.playerInput.GetButtonDown(UIKeyCodes.UISubmitSecondary.GetString()))
            {
                GM.Instance.Event(GameEventType.UI, "UIKeyCode", UIKeyCodes.UISubmitSecondary.GetString());
            } 
            if (PlayerController.playerInput.GetButtonDown(UIKeyCodes.UISubmitThird.GetString()))
            {
                GM.Instance.Event(GameEventType.UI, "UIKeyCode", UIKeyCodes.UISubmitThird.GetString());
            }

            // The top registered handler takes the Menu button. With no handler and no race
            // running, it opens the freeride menu, or the main menu in GARAGE state. During a race
            // with no handler, the press does nothing.
            if (PlayerController.playerInput.GetButtonDown(menuAction))
            {
                if(menuButtonHandlers.Count > 0)
                {
                    menuButtonHandlers[menuButtonHandlers.Count - 1]();
                }
                else if(!RaceManager.Instance.IsRacing)
                {
                    if(state != State.GARAGE)
                    {
                        GM.Instance.Event(GameEventType.UI, "Show", "FreerideMenu");
                    }
                    else
                    {
                        GM.Instance.Event(GameEventType.UI, "Show", "MainMenu");
                    }
                }
            }
        }

        /// <summary>
        /// interpret user input
        /// </summary>
        private void FixedUpdate()
        {
            // Unlike Update, this also stops while IsActive is false.
            if (PlayerController.playerInput == null || control == null || !this.isActive)
                return;

            // On a step where the FPS toggle is pressed, the control's input is not processed.
            if (toggleFPSAction != null && PlayerController.playerInput.GetButtonDown(toggleFPSAction))
            {
                if (statCanvas != null)
                {
                    statCanvas.Toggle();
                }
            }
            else
            {
                if (this.control != null)
                    this.control.ProcessInput();
            }

            // follow the player vehicle

            if (this.vehicle != null)
            {
                // Copies position, rotation and scale so this object rides with the car.
                this.gameObject.transform.position = this.vehicle.transform.position;
                this.gameObject.transform.rotation = this.vehicle.transform.rotation;
                this.gameObject.transform.localScale = this.vehicle.transform.localScale;
            }
            else {
                // Retries on every fixed step until the player has a car.
                SetVehicle();
            }
        }

        /// <summary>
        /// Leaves vehicle unchanged while the player has no car.
        /// </summary>
        private void SetVehicle()
        {
            CarLogic car = GM.Instance.Player.car;
            if (car != null)
            {
                vehicle = car.gameObject;
            }
        }

        /// <summary>
        /// Handle UI input events.
        /// </summary>
        private void ProcessUIEvent(string eventName, string data)
        {
            // Events are matched by exact string. Unknown names or data are ignored.
            switch (eventName)
            {
                // MENU UI EVENTS

                case "Show":
                    switch (data)
                    {
                        // SHOW MENU

                        // shows menu windows

                        case "RaceMenu":
                        case "ChallengeMenu":
                        case "Help":
                        case "Legal":
                        case "CheatMenu":
                        case "Store":
                            // These windows are shown with the flag false and the next group with
                            // true. The Hide branch keeps the same grouping.
                            GM.Instance.ShowWindow(data, false);
                            break;
                        case "About":
                        case "Options":
                        case "FreerideMenu":
                        case "MainMenu":
                            GM.Instance.ShowWindow(data, true);
                            break;
                        case "ProfileInfo":
                        case "Playerinfo":
                        case "ProgressCard":
                        case "Carinfo":
                        case "Newspaper":
                            GM.Instance.CreateUI(data);
                            break;
                        case "MissionInfo":
                            // Removes any existing "NotepadIteminfo" UI before the mission info is
                            // created.
                            GameObject go = GM.Instance.GetUI("NotepadIteminfo");
                            if (go != null)
                            {
                                GM.Instance.DestroyObject(go);
                            }
                            GM.Instance.CreateUI(data);
                            break;
                    }
                    break;
                case "Hide":
                    switch (data)
                    {
                        // HIDE MENU

                        // hides menu windows

                        case "RaceMenu":
                        case "ChallengeMenu":
                        case "Help":
                        case "Legal":
                        case "CheatMenu":
                        case "Store":
                            GM.Instance.HideWindow(data);
                            break;
                        case "About":
                        case "Options":
                        case "FreerideMenu":
                        case "MainMenu":
                            GM.Instance.HideWindow(data, true);
                            break;
                        case "ProfileInfo":
                            // Closing the profile view reapplies the profile's active car before
                            // the UI is destroyed.
                            GM.Instance.Player.SetActiveCar(Profile.Instance.ActiveCar, false);
                            GM.Instance.DestroyUI(data);
                            break;
                        case "Playerinfo":
                        case "ProgressCard":
                        case "Carinfo":
                        case "Newspaper":
                            GM.Instance.DestroyUI(data);
                            break;
                    }
                    break;
                case "Popup":
                    if(data == "Quit")
                    {
                        GM.Instance.ShowPopup("common.quit.title", "common.quit.text", "common.quit.no", "common.quit.yes");
                    }
                    break;
                // GAME UI EVENTS

                case "GoGarage":
                    // Inside Redland, going to the garage is an in-scene event and is refused
                    // while the car is towing. From any other scene, Redland is loaded.
                    if(SceneManager.GetActiveScene().name == "Redland")
                    {
                        if(GM.Instance.Player.car != null && GM.Instance.Player.car.towing == true)
                        {
                            GM.Instance.Dialog(GM.Instance.Player.Name, "no_jump_to_garage_while_towing", true, 1f);
                        }
                        else
                        {
                            GM.Instance.Event(GameEventType.GAME, "Garage", "");
                        }
                    }
                    else
                    {
                        GM.Instance.LoadLevel("Redland");
                    }
                    break;
                case "Go":
                    switch (data)
                    {
                        case "Garage":
                            GM.Instance.LoadLevel("Redland");
                            break;
                    }
                    break;
                case "Cheat":
                    switch(data)
                    {
                        case "DeleteAll":
                            Profile.Instance.DeleteAll();
                            break;
                    }
                    break;
                case "refuel_5" :
                    BuyPetrol(5, true);
                    break;
                case "refuel_10":
                    BuyPetrol(10, true);
                    break;
                case "refuel_full" :
                    // Passes the whole balance as the amount to spend. BuyPetrol caps the litres
                    // at the tank's free capacity.
                    BuyPetrol(GM.Instance.Player.Balance, true);
                    break;
                case "refuel_can":
                    // The on-foot branch of BuyPetrol ignores the amount; the full can is always
                    // priced.
                    BuyPetrol(GM.Instance.Player.Balance, true);
                    break;
                case "Refuel_pit":
                    // Empty data falls back to a default attendant name. The pit price is fixed at
                    // 2 per litre.
                    PlayerController.petrolMan = data.Length == 0 ? "Charlie" : data;
                    pricePerLiter = 2;
                    GM.Instance.Dialog(PlayerController.petrolMan, "refuel_pit", true, 0f);
                    break;
                case "refuel_5_pit":
                    // Pit purchases pass false, so controls stay stopped and the pitstop dialog
                    // reopens.
                    BuyPetrol(5, false);
                    GM.Instance.Dialog(PlayerController.petrolMan, "pitstop", true, 0.1f);
                    break;
                case "refuel_10_pit":
                    BuyPetrol(10, false);
                    GM.Instance.Dialog(PlayerController.petrolMan, "pitstop", true, 0.1f);
                    break;
                case "refuel_full_pit":
                    BuyPetrol(GM.Instance.Player.Balance, false);
                    GM.Instance.Dialog(PlayerController.petrolMan, "pitstop", true, 0.1f);
                    break;
                case "refuel_beer_pit":
                    GM.Instance.Dialog(PlayerController.petrolMan, "pitstop", true, 0.1f);
                    break;
                case "refuel_beer":
                    // Returns control to the player without buying anything.
                    driver.AI = AIMode.Player;
                    break;
                case "options_closed":
                    // Bindings may have changed in the options screen, so the walk or steering
                    // profile is picked again. This has an effect only in Avatar mode.
                    CheckWalkBindingsAlreadySet();
                    break;

            }
        }

        /// <summary>
        /// Handle car event.
        /// </summary>
        private void ProcessCarEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Select":

                    break;
                case "Changed":
                    SetVehicle();
                    break;
            }
        }

        /// <summary>
        /// Called when a controller connects
        /// </summary>
        /// <param name="args"></param>
        private void OnControllerConnected(ControllerStatusChangedEventArgs args)
        {
            // The saved map is added before deadzones are set and before the UI is told about the
            // new controller.
            ApplySaveData(args.controllerType, args.controllerId);

            SetJoystickDeadzone();

            GM.Instance.Event(GameEventType.UI, "controller_connected", "");
        }

        /// <summary>
        /// Called when a controller disconnects
        /// </summary>
        /// <param name="args"></param>
        private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
        {
            GM.Instance.Event(GameEventType.UI, "controller_disconnected", "");
        }

        /// <summary>
        /// Called when a controller is about to disconnect - on Editor/Standalone this is right before disconnect
        /// </summary>
        /// <param name="args"></param>
        private void OnControllerPreDisconnect(ControllerStatusChangedEventArgs args)
        {
            // Runs while the controller's map can still be read, so its current bindings go into
            // the saved data.
            RefreshSaveData(args.controllerType, args.controllerId);
        }

        private void PrintKeybinding()
        {
            bool skipDisabledManChecks = true;
            foreach (var map in PlayerController.playerInput.controllers.maps.ElementMapsWithAction("GearUP", skipDisabledManChecks)) { }
            foreach (var map in PlayerController.playerInput.controllers.maps.ButtonMapsWithAction("Brake", skipDisabledManChecks)) { }
            foreach (var map in PlayerController.playerInput.controllers.maps.AxisMapsWithAction("Brake", skipDisabledManChecks)) { }

            foreach (var joystick in PlayerController.playerInput.controllers.Joysticks)
            {
                // Get all of the player's maps for this joystick
                foreach (JoystickMap map in PlayerController.playerInput.controllers.maps.GetMaps<JoystickMap>(joystick.id))
                {
                    // you can enumerate all of the element maps for a joystick like this:
                    foreach (var elementMap in map.ButtonMaps)
                    {

                    }
                    foreach (var elementMap in map.AxisMaps)
                    {

                    }
                    foreach (var elementMap in map.AllMaps)
                    {
                        switch (elementMap.elementType)
                        {
                            case ControllerElementType.Axis:
                            case ControllerElementType.Button:
                            {
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set by StartBuyingPetrol or the "Refuel_pit" event, and read by BuyPetrol and the pit
        /// dialogs. Shared across instances.
        /// </summary>
        private static string petrolMan;
        private static double pricePerLiter;
        /// <summary>
        /// Stops player control and opens the refuel dialog. The petrol-can dialog is used when the
        /// player has no car. Control is given back by BuyPetrol or by the "refuel_beer" event.
        /// </summary>
        public static void StartBuyingPetrol(string petrolMan, float pricePerLiter)
        {
            PlayerController.petrolMan = petrolMan;
            PlayerController.pricePerLiter = pricePerLiter;
            // Remove controls
            GM.Instance.Player.AI = AIMode.Stop;
            if (GM.Instance.Player.car != null)
            {
                GM.Instance.Dialog(petrolMan, "refuel", true, 0f);
            }
            else
            {
                GM.Instance.Dialog(petrolMan, "refuel_petrolCan", true, 0f);
            }
        }

        /// <summary>
        /// cash is the money to spend, not litres. With a car, litres = cash / pricePerLiter,
        /// capped at the free tank space. For example, cash 10 at price 2 is 5 litres; with 3
        /// litres free it buys 3 and charges 6.
        /// </summary>
        private void BuyPetrol(double cash, bool exitafteraction)
        {
            Driver driver = GM.Instance.Player;
            if (driver.car)
            {
                driver.AI = AIMode.Stop;
                // Compares against the requested cash, not the capped cost. Asking for more than
                // the balance fails even when little fuel fits. When cash equals the balance, as
                // in the full-tank events, this check passes.
                if (driver.Balance < cash)
                {
                    GM.Instance.Message("message.refuel_nomoney");
                    if (exitafteraction)
                    {
                        driver.AI = AIMode.Player;
                    }
                    return;
                }
                Fuel fuel = (Fuel)driver.car.Get("Fuel", "Root");
                if (fuel != null)
                {
                    // Despite its name, this holds litres, not a price.
                    double literPrice = cash/pricePerLiter;
                    float literCapacity = fuel.maxAmount-fuel.Amount;
                  if (literPrice >= literCapacity ) 
                  {
                      literPrice = literCapacity;
                  }
                  // Formatted after capping, so the message shows the litres actually added, to
                  // one decimal.
                  string bought = String.Format("{0:F1}", literPrice);



                    // Less than one litre buys nothing and charges nothing.
                    if (literPrice < 1)
                    {
                        GM.Instance.Message("message.refuel_nothing");
                        if (exitafteraction)
                        {
                            driver.AI = AIMode.Player;
                        }
                        return;
                    }

                    fuel.Amount += (float)literPrice;
                    driver.Balance -= literPrice * pricePerLiter;
                    Profile.Instance.numberOfRefuels += 1;
                    // Exact equality holds when the cap above was applied.
                    if(literPrice == literCapacity)
                    {
                        GM.Instance.MessageWithParam<string>("message.refuel_full", bought);
                    }
                    else if(driver.Balance == 0 && literPrice<literCapacity)
                    {
                        GM.Instance.MessageWithParam<string>("message.refuel_notfull", bought);
                    }
                    else {
                    GM.Instance.MessageWithParam<string>("message.refuel_done", bought);
                    }
                    Profile.Instance.Save();
                    // Pit purchases leave controls stopped, since the pit dialog continues
                    // afterwards.
                    if (exitafteraction)
                    {
                        driver.AI = AIMode.Player;
                    }
                }
            }
            else
            {
                // On-foot branch: fills an empty petrol can carried in the avatar's cargo, always
                // at the full-can price.
                Cargo cargo = (Cargo)VFactory.FindComponentDown("Cargo", driver.Avatar.transform);
                if (cargo == null) {
                    return;
                }
                Fuel fuel = (Fuel)VFactory.FindComponentDown("Fuel", driver.Avatar.transform);
                if (fuel == null)
                {
                    return;
                }

                // Only an empty can is filled. Any fuel left in it refuses the purchase.
                if (fuel.Amount != 0)
                {
                    GM.Instance.Message("message.refuel_petrolcan_nothing");
                    driver.AI = AIMode.Player;
                    return;
                }

                // Free cargo mass must be at least the can's maxAmount. For example, capacity 50
                // with 45 carried refuses a can of 10.
                if (fuel.Amount == 0 && cargo.cargoMassCapacity - cargo.cargoMass < fuel.maxAmount)
                {
                    GM.Instance.Message("message.refuel_weightlimit");
                    driver.AI = AIMode.Player;
                    return;
                }

                // Needs strictly more money than the full can costs. At price 2 with a can of 10,
                // the balance must exceed 20.
                if (driver.Balance <= pricePerLiter * fuel.maxAmount)
                {
                    GM.Instance.Message("message.refuel_nomoney");
                    driver.AI = AIMode.Player;
                    return;
                }
                fuel.Amount = fuel.maxAmount;
                fuel.Init();
                // The cargo's mass and space grow by the filled can, and the cargo is saved with
                // the driver.
                cargo.cargoMass += fuel.mass;
                cargo.cargoSpaceUsed += fuel.requiredSpace;

                driver.SaveCargo();
                Profile.Instance.Save();
                Profile.Instance.numberOfRefuels += 1;
                driver.Balance -= pricePerLiter *fuel.maxAmount;
                driver.AI = AIMode.Player;
                GM.Instance.Event(GameEventType.GAME, "petrol_purchased", "");

                // The price is shown with two decimals: 2 × 10 shows "20.00".
                GM.Instance.MessageWithParam<string>("message.refuel_petrolcan_done", String.Format("{0:F2}", pricePerLiter * fuel.maxAmount));
            }
        }

        // **************
        // CONTROLLER MAPS
        // **************

        /// <summary>
        /// Returns the name of the binding for the current controller editor
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public static string BindingForAction(string action)
        {
            // gets button maps for the current controller
            ActionElementMap aem = PlayerController.ActionElementMapForAction(action);

            // Caches the map under the UI's action string so a later poll can delete the old
            // binding first. currentMaps must already exist, which InitActiveController ensures.
            if (aem != null)
            {
                currentMaps[action] = aem;
                return aem.elementIdentifierName;
            }

            return null;
        }

        /// <summary>
        /// Returns the ActionElementMap with the specified action for the current controller editor
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public static ActionElementMap ActionElementMapForAction(string action)
        {
            // Returns null until the editor has selected a controller and found its map.
            if (playerInput == null || currentControllerMap == null || currentController == null)
            {
                return null;
            }

            AxisRange? axisRange = null;
            // The UI may pass a pole label instead of an action name. The action is then found by
            // its descriptive pole name, and that pole is kept in axisRange.
            InputAction inpAct = ReInput.mapping.GetAction(action);
            if (inpAct == null)
            {
                // action name is different on Profile page
                foreach (InputAction act in ReInput.mapping.Actions)
                {
                    if(act.positiveDescriptiveName == action)
                    {
                        inpAct = act;
                        axisRange = AxisRange.Positive;
                        break;
                    }
                    if(act.negativeDescriptiveName == action)
                    {
                        inpAct = act;
                        axisRange = AxisRange.Negative;
                        break;
                    }
                }
            }

            if (inpAct != null)
            {
                if (currentController.type == ControllerType.Keyboard)
                {
                    // we are checking buttons and axes because the inpAct.type can be either ButtonInput or AxisInput, but device bindings are discrete keys
                    foreach (ActionElementMap em in currentControllerMap.ButtonMapsWithAction(inpAct.id)) // Returns all of the element maps with the specified action
                    {
                        // On a keyboard, a plain action name accepts any key for the action. A
                        // pole label only matches a key that contributes to that pole.
                        if (em.actionId == inpAct.id)
                        {
                            // action name or alternate profile -- if we received an axis type binding from UI, check it - otherwise assume it is ok
                            if (action == inpAct.name || (em.axisContribution == Pole.Positive && axisRange == AxisRange.Positive) || (em.axisContribution == Pole.Negative && axisRange == AxisRange.Negative))
                            {
                                return em;
                            }
                        }
                    }
                }
                else if (currentController.type == ControllerType.Joystick)
                {
                    // we are checking buttons and axes because the inpAct.type can be either ButtonInput or AxisInput, but analog input types can bind together
                    if(inpAct.type == InputActionType.ButtonInput)
                    {
                        // For a button action, the first binding of the action is returned.
                        foreach (ActionElementMap em in currentControllerMap.ButtonMapsWithAction(inpAct.id)) // Returns all of the element maps with the specified action
                        {
                            if (em.actionId == inpAct.id)
                            {
                                return em;
                            }
                        }
                    }
                    else if(inpAct.type == InputActionType.Axis)
                    {
                        // For an axis action, only a binding with positive contribution is
                        // returned.
                        foreach (ActionElementMap em in ((JoystickMap)currentControllerMap).AxisMapsWithAction(inpAct.id)) // Returns all of the element maps with the specified action
                        {
                            if (em.actionId == inpAct.id)
                            {
                                if(em.axisContribution == Pole.Positive)
                                {
                                    return em;
                                }
                            }
                        }
                        // if we did not find an axis, not the best case, but maybe the player has mapped a button to this action?
                        if (action == "TurnLeft" || action == "TurnRight" || action == "WalkForward" || action == "WalkBack" || action == "LookBack" || action == "LookLeft" || action == "LookRight" || action == "Clutch")
                        {
                            // For these actions a button binding is accepted as a fallback. The
                            // same list appears in ValidatePollJoystick, and the two must stay in
                            // step.
                            foreach (ActionElementMap em in currentControllerMap.ButtonMapsWithAction(inpAct.id)) // Returns all of the element maps with the specified action
                            {
                                if (em.actionId == inpAct.id)
                                {
                                    return em;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        // returns the first ControllerMap for the specified keyboard controller
        // kb controllers will only have one map per layout, no need to check layout
        public static ControllerMap FindKeyboardControllerMap(Controller ctrl)
        {
            // Returns the player's first keyboard map, whichever keyboard was passed. It returns
            // null for other controller types. playerInput must be set.
            if (ctrl.type == ControllerType.Keyboard)
            {
                // keyboard requires 2 maps, one for the layouts, since it is the player with bindings, we still get the first map even if from default layout
                foreach (ControllerMap map in playerInput.controllers.maps.GetAllMaps(ControllerType.Keyboard))
                {
                    if(map != null)
                    {
                        return map;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first map the player has for this joystick id, or null if there is none.
        /// playerInput must be set.
        /// </summary>
        public static JoystickMap FindJoystickControllerMap(Controller ctrl)
        {
            foreach (JoystickMap map in playerInput.controllers.maps.GetMaps<JoystickMap>(ctrl.id))
            {
                if (map != null)
                {
                    return map;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a localisation key for the "press" prompt. It is empty for other controller
        /// types or an unknown action. A controller must be selected.
        /// </summary>
        public static string PollingLabelForAction(string action)
        {
            string polling = "";
            
            if (PlayerController.currentController.type == ControllerType.Keyboard)
            {
                polling = "options.presskey";
            }
            else if (PlayerController.currentController.type == ControllerType.Joystick)
            {
                InputAction act = ReInput.mapping.GetAction(action);
                if (act != null)
                {
                    polling = act.type == InputActionType.ButtonInput ? "options.pressbutton" : "options.pressaxis";
                }
                else
                {
                    // action name is different on Profile page
                    foreach (InputAction actDefault in ReInput.mapping.UserAssignableActionsInCategory(PlayerController.defaultId))
                    {
                        if (actDefault.positiveDescriptiveName == action || actDefault.negativeDescriptiveName == action)
                        {
                            polling = actDefault.type == InputActionType.ButtonInput ? "options.pressbutton" : "options.pressaxis";
                            break;
                        }
                    }
                }
            }

            return polling;
        }

        /// <summary>
        /// Returns a ControllerPollingInfo
        /// ControllerPollingInfo will tell us the first button or axis pressed
        /// </summary>
        /// <returns></returns>
        public static ControllerPollingInfo RequestPollingInfo()
        {
            // A controller must be selected, and only that controller is polled.
            return ReInput.controllers.polling.PollControllerForFirstElement(currentController.type, currentController.id);
        }

        /// <summary>
        /// Validates polling on UI editor.
        /// If valid, deletes the mapping for that UI action and creates a new one.
        /// </summary>
        /// <param name="action"></param>
        public static bool ValidatePoll(string action, ControllerPollingInfo info)
        {
            // act is null when the UI passed a pole label. The keyboard path resolves the label
            // itself; the joystick path then maps nothing.
            InputAction act = ReInput.mapping.GetAction(action);
            ActionElementMap aem = null;
            if(currentMaps != null)
            {
                if (currentMaps.ContainsKey(action))
                {
                    aem = currentMaps[action];
                }
            }

            // Other controller types are rejected.
            switch (PlayerController.currentController.type)
            {
                case ControllerType.Keyboard:
                    return ValidatePollKeyboard(action, info, act, aem);

                case ControllerType.Joystick:
                    return ValidatePollJoystick(action, info, act, aem);
            }

            return false;
        }

        /// <summary>
        /// Handle keyboard editor poll
        /// </summary>
        /// <param name="action"></param>
        /// <param name="info"></param>
        /// <param name="act"></param>
        /// <param name="aem"></param>
        /// <returns></returns>
        public static bool ValidatePollKeyboard(string action, ControllerPollingInfo info, InputAction act, ActionElementMap aem)
        {
            bool isMapped = false;
            int actionId = -1;
            Pole pole = Pole.Positive;
            bool split = false;

            // The old binding is deleted before the new one is created, so the action is left
            // unbound if creation fails.
            if (aem != null)
            {
                currentControllerMap.DeleteElementMap(aem.id);
            }
            if (act != null)
            {
                // The pole comes from the poll, so a key held for the negative side binds the
                // negative pole.
                isMapped = currentControllerMap.CreateElementMap(act.id, info.axisPole, info.keyboardKey, ModifierKeyFlags.None);
                actionId = act.id;
                pole = info.axisPole;
            }
            else
            {
                // hacky fix... action name is different on Profile page -- modify profiles as users only have 1 or 2 actual bindings for them, not 4
                foreach (InputAction actDefault in ReInput.mapping.UserAssignableActionsInCategory(PlayerController.defaultId))
                {
                    if (actDefault.positiveDescriptiveName == action)
                    {
                        // split marks a binding made through a pole label. Conflict removal then
                        // also clears the same action's other pole on this key.
                        isMapped = currentControllerMap.CreateElementMap(actDefault.id, Pole.Positive, info.keyboardKey, ModifierKeyFlags.None);
                        actionId = actDefault.id;
                        pole = Pole.Positive;
                        split = true;
                        break;
                    }
                    if (actDefault.negativeDescriptiveName == action)
                    {
                        isMapped = currentControllerMap.CreateElementMap(actDefault.id, Pole.Negative, info.keyboardKey, ModifierKeyFlags.None);
                        actionId = actDefault.id;
                        pole = Pole.Negative;
                        split = true;
                        break;
                    }
                }
            }

            // Resolve Conflicts
            if (isMapped && actionId != -1)
            {
                // Skipped when nothing was mapped, because actionId stays -1.
                RemoveElementAssignmentConflictsKeyboard(actionId, info.keyboardKey, pole, split);
            }

            return isMapped;
        }

        /// <summary>
        /// Handle joystick editor poll
        /// </summary>
        /// <param name="action"></param>
        /// <param name="info"></param>
        /// <param name="act"></param>
        /// <param name="aem"></param>
        /// <returns></returns>
        public static bool ValidatePollJoystick(string action, ControllerPollingInfo info, InputAction act, ActionElementMap aem)
        {
            bool isMapped = false;

            if (aem != null)
            {
                currentControllerMap.DeleteElementMap(aem.id);
            }

            if (act != null)
            {
                // The element type must match the action type, except for the listed actions,
                // which also accept the other kind.
                if (IsSameElementType(info.elementType, act.type) || action == "TurnLeft" || action == "TurnRight" || action == "WalkForward" || action == "WalkBack" || action == "LookBack" || action == "LookLeft" || action == "LookRight" || action == "Clutch")
                {                    
                    AxisRange axisRange = GetAxisRangeByAction(action, info);

                    // The pole is always Positive; the direction comes from axisRange instead.
                    if (currentControllerMap.CreateElementMap(act.id, Pole.Positive, info.elementIdentifierId, info.elementType, axisRange, false))
                    {
                        // Runs only after a successful create. It also trims the action down to
                        // one binding.
                        RemoveElementAssignmentConflictsJoystick(act.id);
                        isMapped = true;
                    }
                }
            }
                
            return isMapped;
        }


        /// <summary>
        /// True means both bindings stay. A UI action as B is always kept. A driving action and a
        /// walking action may share an element.
        /// </summary>
        private static bool AllowedConflict(int actionIdA, int actionIdB)
        {
            string actionNameA = "";
            string actionNameB = "";

            // do not delete conflicts if the conflict is a UI action
            IEnumerable<InputAction> acts = ReInput.mapping.UserAssignableActionsInCategory("UI");
            if (acts != null)
            {
                foreach (InputAction action in acts)
                {
                    // Only actionIdB is tested here. Binding a UI action as A can still remove
                    // other bindings.
                    if (action.id == actionIdB)
                    {
                        return true;
                    }
                }
            }

            acts = ReInput.mapping.UserAssignableActionsInCategory(PlayerController.defaultId);
            if (acts != null)
            {
                foreach (InputAction action in acts)
                {
                    if (action.id == actionIdA)
                    {
                        actionNameA = action.name;
                    }
                    if (action.id == actionIdB)
                    {
                        actionNameB = action.name;
                    }
                }
            }

            // An action outside the default category gives false, so the other binding is removed.
            if (string.IsNullOrEmpty(actionNameA) || string.IsNullOrEmpty(actionNameB))
            {
                return false;
            }

            List<string> steeringActions = new List<string>(new string[] { "Steering", "Brake", "Accelerate", "GearUP", "GearDown", "Handbrake", "Clutch", "Ignition", "Lights", "Horn" });
            List<string> walkActions = new List<string>(new string[] { "TurnLeft", "TurnRight", "WalkForward", "WalkBack", "Run" });

            // 0 means neither list, 1 driving and 2 walking. Two actions in the same group, or any
            // ungrouped action, conflict.
            int typeA = 0;
            int typeB = 0;

            if (steeringActions.IndexOf(actionNameA) != -1)
            {
                typeA = 1;
            }
            else if (walkActions.IndexOf(actionNameA) != -1)
            {
                typeA = 2;
            }

            if (steeringActions.IndexOf(actionNameB) != -1)
            {
                typeB = 1;
            }
            else if (walkActions.IndexOf(actionNameB) != -1)
            {
                typeB = 2;
            }

            if (typeA != 0 && typeB != 0 && typeA != typeB)
            {
                // mapping a steering action to a walking action, conflict allowed
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes other actions bound to the same KeyboardKeyCode if they conflict.
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="keyCode"></param>
        /// <param name="pole"></param>
        /// <param name="split"></param>
        private static void RemoveElementAssignmentConflictsKeyboard(int actionId, KeyboardKeyCode keyCode, Pole pole, bool split)
        {
            // Make a copy of the list and iterate the copy so we can modify the original safely
            foreach (ActionElementMap aem in new List<ActionElementMap>(currentControllerMap.AllMaps))
            {
                // Check against conditions that result in a conflict

                // The Key Code matches
                // Any flagged modifier keys match
                if (aem.keyboardKeyCode != keyCode) continue;
                // A binding that uses any modifier never conflicts with the plain key just bound,
                // since new keys are always created without modifiers.
                if (aem.modifierKey1 != ModifierKey.None) continue;
                if (aem.modifierKey2 != ModifierKey.None) continue;
                if (aem.modifierKey3 != ModifierKey.None) continue;
                // The action is different and it's either not split axis or it is split axis with the same pole

                if (aem.actionId != actionId)
                {
                    // Another action on the same plain key is removed unless AllowedConflict keeps
                    // it.
                    if (!AllowedConflict(actionId, aem.actionId))
                    {
                        currentControllerMap.DeleteElementMap(aem.id);                    
                    }
                }
                else
                {
                    // With a split binding, the same action's opposite pole on this key is
                    // removed, so one key does not drive both directions.
                    if (split && aem.actionId == actionId && aem.axisContribution != pole)
                    {
                        if (!AllowedConflict(actionId, aem.actionId))
                        {
                            currentControllerMap.DeleteElementMap(aem.id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes other actions bound to the same joystick element if they conflict.
        /// </summary>
        /// <param name="actionId"></param>
        private static void RemoveElementAssignmentConflictsJoystick(int actionId)
        {
            // Get all the ElementMaps assigned to the specified action
            List<ActionElementMap> list = new List<ActionElementMap>(currentControllerMap.ElementMapsWithAction(actionId));

            // Nothing to check when the action has no binding.
            if (list.Count == 0)
            {
                return;
            }

            // Delete all but the first ElementMap assigned to this action
            for (int i = 1; i < list.Count; i++)
            {
                // Leaves the action with a single binding. For example, three bindings leave only
                // list[0].
                currentControllerMap.DeleteElementMap(list[i].id);
            }

            // use the one mapping now for conflict checking
            ActionElementMap mapping = list[0];

            // Get a copy of the AllMaps which allows us to modify the original list while inside the loop without breaking the iterator
            List<ActionElementMap> allMaps = new List<ActionElementMap>(currentControllerMap.AllMaps);
            foreach (ActionElementMap aem in allMaps)
            {
                // Check against conditions that result in a conflict

                if (aem.actionId == mapping.actionId) continue; // ignore ElementMaps assigned to the same action
                if (aem.elementIdentifierId != mapping.elementIdentifierId) continue; // The ElementIdentifier is different
                if (aem.elementType != mapping.elementType) continue; // The ElementType is different
                // axis elements only conflict if their ranges overlap
                if (aem.elementType == ControllerElementType.Axis)
                {
                    // neither is a full axis
                    if (mapping.axisRange != AxisRange.Full)
                    {
                        // A Full range overlaps everything. Two partial ranges conflict only if
                        // range and contribution both match, so the two halves of one stick can
                        // serve different actions.
                        if (aem.axisRange != AxisRange.Full)
                        {
                            // The axis range or contribution is different
                            if (aem.axisRange != mapping.axisRange) continue;
                            if (aem.axisContribution != mapping.axisContribution) continue;
                        }
                    }                                           
                }

                if (!AllowedConflict(actionId, aem.actionId))
                {
                    currentControllerMap.DeleteElementMap(aem.id);
                }
            }
        }

        /// <summary>
        /// Returns true if the controller element type is compatible with the input action type
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static bool IsSameElementType(ControllerElementType a, InputActionType b)
        {
            if (a == ControllerElementType.Axis && b == InputActionType.Axis)
            {
                return true;
            }

            if (a == ControllerElementType.Button && b == InputActionType.ButtonInput)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the AxisRange to use for Element Map assignment based on the events detected on the poll
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private static AxisRange GetAxisRangeByAction(string action, ControllerPollingInfo info)
        {
            // The way ReWired element mapping works, poll returns Pole.Positive, which is what ReInputUtilities are set to, but it seems that we can't always assume Pole.Positive.. i.e. Nitro on Brake

            if (action == "Steering")
            {
                return AxisRange.Full;
            }

            // Steering always takes the whole axis. Other actions take the half reported by the
            // poll's pole.
            if (info.axisPole == Pole.Positive)
            {
                return AxisRange.Positive;
            }
            
            return AxisRange.Negative;
        }

        /// <summary>
        /// Removes a UI binding from the current polling Dictionary if exists
        /// Used when a user rebinds a UI key
        /// </summary>
        /// <param name="action"></param>
        public static void DeleteAemForAction(string action)
        {
            // currentMaps must be initialised. The entry stays in the dictionary after its binding
            // is deleted.
            if (!currentMaps.ContainsKey(action))
            {
                return;
            }

            ActionElementMap aem = currentMaps[action];

            if (aem != null)
            {
                currentControllerMap.DeleteElementMap(aem.id);
            }
        }

        // **************
        // CONTROLLERS
        // **************

        /// <summary>
        /// Resets the polling maps and remembers the current controller
        /// Called every time the editor is opened
        /// </summary>
        public static void InitActiveController()
        {
            // Drops cached bindings, since entries from the previous controller refer to its map.
            currentMaps = new Dictionary<string, ActionElementMap>();
            // SetActiveController calls this after selecting, so this records the newly selected
            // controller.
            lastControllerIdentifier = currentController != null ? currentController.hardwareIdentifier : "";
        }

        /// <summary>
        /// Get all connected controllers (all but the mouse)
        /// </summary>
        public static void CollectControllers()
        {
            // Any exception leaves controllers as far as the loop got.
            try
            {
                if (PlayerController.playerInput == null)
                {
                    PlayerController.playerInput = ReInput.players.GetPlayer(PlayerController.defaultId);
                }

                // Rebuilt on every call, so a stored controllerIdx may now point at a different
                // controller.
                controllers = new List<Controller>();

                foreach (Controller ctrl in ReInput.controllers.Controllers)
                {
                    if (ctrl.isConnected && ctrl.type != ControllerType.Mouse /*mouse counts as keyboard for reading type, but we want to only gather it once*/)
                    {
                        controllers.Add(ctrl);
                        // Rewired's second argument also removes the controller from any other
                        // player.
                        PlayerController.playerInput.controllers.AddController(ctrl, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the number of connected Joystick and Keyboard type controllers
        /// </summary>
        /// <returns></returns>
        public static int GetControllersCount()
        {
            if (controllers != null)
            {
                return controllers.Count;
            }

            return 0;
        }

        /// <summary>
        /// Returns the number of layouts the currentController has
        /// Only used to reset controllers to default
        /// </summary>
        /// <returns></returns>
        public static int CurrentControllerNumberOfLayouts()
        {
            int n = 0;

            // Counts the joystick layouts whose default map for this controller has any element.
            // Keyboards always give 0.
            if (currentController != null && currentController.type == ControllerType.Joystick)
            {
                foreach (InputLayout layout in ReInput.mapping.MapLayouts(ControllerType.Joystick))
                {
                    ControllerMap defaultMap = ReInput.mapping.GetControllerMapInstance(currentController, "Default", layout.name);
                    if (defaultMap.elementMapCount > 0)
                    {
                        n++;
                    }
                }
            }

            return n;
        }

        /// <summary>
        /// Reset a controller to defaults
        /// </summary>
        /// <param name="layoutNumber"></param>
        public static void ResetControllerToDefault(int layoutNumber, bool steering)
        {
            if (currentController == null)
            {
                return;
            }

            if (currentController.type == ControllerType.Keyboard)
            {
                Profile.Instance.ResetKeyboardControlsToDefault();

                // if we are assigning Keyboard map instances, instanceIndex is 0 always since Keyboard 1 can not exist without Keyboard 2, this situation could only occur if user creates these controller instances
                PlayerController.playerInput.controllers.maps.LoadMap(ControllerType.Keyboard, currentController.id, 0, 0);
                return;
            }

            if (steering)
            {
                Profile.Instance.ResetSteeringWheelControlsToDefault();
            }
            else
            {
                Profile.Instance.ResetJoystickControlsToDefault();
            }

            // layoutNumber 1 selects instance index 2; every other value uses 0.
            int instanceIndex = 0;
            if (layoutNumber == 1)
            {
                instanceIndex = 2;
            }

            // if we are assigning Joystick2 map instances, instanceIndex is 2
            PlayerController.playerInput.controllers.maps.ClearMapsForController(currentController.type, currentController.id, true);
            PlayerController.playerInput.controllers.maps.LoadMap(ControllerType.Joystick, currentController.id, 0, instanceIndex);
            PlayerController.playerInput.controllers.maps.SetMapsEnabled(true, currentController, 0, instanceIndex);
        }

        /// <summary>
        /// Returns the names of the connected controllers
        /// Used by the UI to display the controllers
        /// </summary>
        /// <returns></returns>
        public static string GetControllersName()
        {
            // Comma-joined names in list order, for example "A,B".
            string names = "";

            if (controllers != null)
            {
                foreach (Controller ctrl in controllers)
                {
                    if (names.Length > 0)
                    {
                        names += ",";
                    }
                    names += ctrl.name;
                }
            }

            return names;
        }

        /// <summary>
        /// Selects a new active controller for the UI to edit
        /// 0 - restores the last selected controller or the first joystick or first controller / 1 - next controller / -1 - previous controller
        /// </summary>
        /// <param name="direction"></param>
        public static int SetActiveController(int direction)
        {
            // Returns -1 and leaves the selection unchanged when there are no controllers.
            if (controllers == null || controllers.Count == 0)
            {
                return -1;
            }

            switch (direction)
            {
                case 0:

                    controllerIdx = -1; // so that we respect the last selected controller or choose the first available joystick

                    if (controllers != null)
                    {
                        // try to restore the last selected controller
                        if (!string.IsNullOrEmpty(lastControllerIdentifier))
                        {
                            for (int i = 0; i < controllers.Count; i++)
                            {
                                if (controllers[i].hardwareIdentifier == lastControllerIdentifier)
                                {
                                    controllerIdx = i;
                                    break;
                                }
                            }
                        }

                        // try to default the controller UI with the first joystick
                        if (controllerIdx == -1)
                        {
                            for (int i = 0; i < controllers.Count; i++)
                            {
                                if (controllers[i].type == ControllerType.Joystick)
                                {
                                    controllerIdx = i;
                                    break;
                                }
                            }
                        }

                        // use the first controller available
                        if (controllerIdx == -1)
                        {
                            controllerIdx = 0;
                        }
                    }
                    break;

                case 1:

                    // Wraps forward: with 3 controllers, index 2 goes to 0.
                    controllerIdx = (controllerIdx == controllers.Count - 1) ? 0 : controllerIdx + 1;

                    break;

                case -1:

                    // Wraps backward: with 3 controllers, index 0 goes to 2.
                    controllerIdx = (controllerIdx == 0) ? controllers.Count - 1 : controllerIdx - 1;

                    break;
            }

            currentController = controllers[controllerIdx];

            // Resets the editor cache and records the new controller's identifier as the last one.
            InitActiveController();

            if (currentController == null)
            {
                currentControllerMap = null;
            }
            else if (currentController.type == ControllerType.Keyboard)
            {
                currentControllerMap = PlayerController.FindKeyboardControllerMap(currentController);
            }
            else if (currentController.type == ControllerType.Joystick)
            {
                currentControllerMap = PlayerController.FindJoystickControllerMap(currentController);
            }
            return controllerIdx;
        }

        /// <summary>
        /// Sets deadzone for Joysticks based on user preference
        /// </summary>
        public static void SetJoystickDeadzone()
        {
            // Set Joystick mismatch on Deadzone to match Steering Deadzone
            if (ReInput.controllers == null || ReInput.controllers.Controllers == null)
            {
                return;
            }

            // Applies the profile deadzone to every axis of every joystick Rewired lists.
            foreach (Controller c in ReInput.controllers.Controllers)
            {
                if (c.type == ControllerType.Joystick)
                {
                    CalibrationMap map = ((Joystick)c).calibrationMap;
                    for (int i = 0; i < map.Axes.Count; i++)
                    {
                        map.Axes[i].deadZone = Profile.JoystickDeadzone;
                    }
                }
            }
        }

        public void SetControllerMode(ControllerMode mode)
        {
            // Returns early when the mode is unchanged, so repeated UI calls do not overwrite the
            // stored deadzone with 0.5.
            if (currentControllerMode == mode) return;

            if (PlayerController.playerInput != null && PlayerController.playerInput.controllers != null && PlayerController.playerInput.controllers.maps != null)
            {
                InputBehavior b = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);

                // button deadzone for user
                if (b != null)
                {
                    // Entering UI mode stores the user's button deadzone and uses 0.5, so light
                    // presses do not count. Leaving restores the stored value, or 0.03 if none was
                    // stored.
                    if (mode == ControllerMode.UI)
                    {
                        Profile.Instance.saveManager.SetFloat("k_deadzone", b.buttonDeadZone);
                        b.buttonDeadZone = 0.5f;
                    }
                    else
                    {
                        // restore the value stored on entering menu mode
                        b.buttonDeadZone = Profile.Instance.saveManager.GetFloat("k_deadzone", 0.03f);
                    }

                    // The mode is recorded only when the input behavior exists, so a later call
                    // retries.
                    currentControllerMode = mode;
                }
            }
        }

        public ControllerMode GetControllerMode()
        {
            return currentControllerMode;
        }

        /// <summary>
        /// Creates a ControllerData record based on the current controllerMaps.
        /// </summary>
        public static string CreateSaveData()
        {
            // Result format: triples "id,xml,type" joined by commas, for example "0,<map
            // xml>,1,3,<map xml>,2".
            string result = "";

            HashSet<string> currentControllerList = new HashSet<string>();
            
            // we want to merge current controllers with existing ones
            // this way we can preserve data that we may or may not have connected depending on how the same user played
            PlayerController.CollectControllers();

            List<ControllerData> merge = new List<ControllerData>(PlayerController.savedControllerMaps);


            // new save data
            if (PlayerController.controllers != null)
            {
                foreach (Controller ctrl in PlayerController.controllers)
                {
                    ControllerMap map = null;

                    if (ctrl.type == ControllerType.Keyboard)
                    {
                        map = PlayerController.FindKeyboardControllerMap(ctrl);
                    }
                    else if (ctrl.type == ControllerType.Joystick)
                    {
                        map = PlayerController.FindJoystickControllerMap(ctrl);
                    }

                    // don't save duplicate maps or no maps
                    string key = string.Format("{0}_{1}", ctrl.hardwareTypeGuid, (int)ctrl.type);
                    // The key is the hardware type guid plus the type number, so only one map per
                    // controller model is written.
                    if (map != null && !currentControllerList.Contains(key))
                    {
                        // save data
                        int indx = ctrl.id; // data is saved in order that controllers are connected, not in controller index order

                        int type = (int)ctrl.type;
                        if (result.Length > 0)
                        {
                            result += ",";
                        }
                        result += string.Format("{0},{1},{2}", indx.ToString(), map.ToXmlString(), type.ToString());

                        currentControllerList.Add(key);

                        // Removes at most one stored entry per written controller.
                        for (int i = 0; i < merge.Count; i++)
                        {
                            // remove data that has been updated from a currently connected controller so that we do not append old save data to the result
                            if (PlayerController.IsSameController(merge[i].type, merge[i].guid, merge[i].hardwareName, ctrl.type, map.hardwareGuid.ToString(), ctrl.name))
                            {
                                merge.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }

            // save data for controllers we haven't reconnected since application launch
            int index = 100;
            // Stored entries for absent controllers get ids from 100 upward. Loading ignores the
            // id field and reads only the xml and type.
            foreach (ControllerData data in merge)
            {
                string key = string.Format("{0}_{1}", data.guid, (int)data.type);
                // Entries whose key was already written are skipped.
                if (!currentControllerList.Contains(key))
                {
                    // save data
                    if (result.Length > 0)
                    {
                        result += ",";
                    }
                    result += string.Format("{0},{1},{2}", index++, data.xml, ((int)data.type).ToString());
                    currentControllerList.Add(key);
                }
            }

            return result;
        }

        /// <summary>
        /// Refreshes controller data
        /// Called before a controller disconnects to update the saved map
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        private void RefreshSaveData(ControllerType type, int id)
        {
            foreach (Controller ctrl in ReInput.controllers.Controllers)
            {
                if (ctrl.type == type)
                {
                    ControllerMap map = null;

                    if (ctrl.type == ControllerType.Keyboard)
                    {
                        map = PlayerController.FindKeyboardControllerMap(ctrl);
                    }
                    else if (ctrl.type == ControllerType.Joystick)
                    {
                        map = PlayerController.FindJoystickControllerMap(ctrl);
                    }

                    // Only updates an existing stored entry; a controller with no entry is not
                    // added here.
                    if (map != null && type == map.controllerType && id == ctrl.id)
                    {
                        // update save data
                        for (int i = 0; i < savedControllerMaps.Count; i++)
                        {
                            ControllerData data = savedControllerMaps[i];

                            // must double check that we are comparing the hardwareName between the saved data and the controller
                            // in some cases, the controller id can result in a conflict where two controllers are connected
                            // but only one has data saved for it (perhaps the one saved is a seldom used controller)
                            if (PlayerController.IsSameController(type, map.hardwareGuid.ToString(), ctrl.name, data.type, data.guid,
                                    data.hardwareName))
                            {
                                data.xml = map.ToXmlString();
                                // ControllerData is a struct, so the changed copy must be written
                                // back into the list.
                                savedControllerMaps[i] = data;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets map for KeyboardController and Joysticks based on ControllerData
        /// ControllerData is read from the keymap settings CSV data
        /// </summary>
        public static void ApplySaveData()
        {
            List<string> keys = new List<string>();

            // Cleared before parsing, so the stored list reflects only the current keymapSettings.
            savedControllerMaps.Clear();

            if (PlayerController.playerInput == null)
            {
                PlayerController.playerInput = ReInput.players.GetPlayer(PlayerController.defaultId);
            }

            // Empty settings load Rewired's default maps for keyboard, joystick and mouse instead.
            if (PlayerController.keymapSettings.Length == 0 || PlayerController.playerInput == null)
            {
                PlayerController.playerInput.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
                PlayerController.playerInput.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
                PlayerController.playerInput.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
                return;
            }

            string[] settings = PlayerController.keymapSettings.Split(',');
            // Data whose field count is not a multiple of three is ignored, leaving the current
            // maps in place and the stored list empty.
            if (settings.Length == 0 || (settings.Length % 3 != 0))
            {
                return;
            }

            for (int i = 0; i < settings.Length; i += 3)
            {
                string xml = settings[i + 1];
                // int.Parse throws if the type field is not numeric.
                int type = int.Parse(settings[i + 2]);

                // define a controller save data so we can iterate a list of these data
                ControllerData ctrl = new ControllerData((ControllerType)type, xml);

                // don't allow duplicates
                if (!keys.Contains($"{ctrl.guid}_{ctrl.type}"))
                {
                    // Only the first entry per guid and type is stored and loaded.
                    keys.Add(string.Format("{0}_{1}", ctrl.guid, ctrl.type));
                    PlayerController.savedControllerMaps.Add(ctrl);

                    // load the saved data
                    PlayerController.ApplySaveData(ctrl.type, ctrl.guid, ctrl.hardwareName, ctrl.xml);
                }
            }
        }

        /// <summary>
        /// Sets Map from save data based on controller index matching
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        public static void ApplySaveData(ControllerType type, int id)
        {
            foreach (Controller c in ReInput.controllers.Controllers)
            {
                ControllerMap map = null;

                if (c.type == ControllerType.Keyboard)
                {
                    map = PlayerController.FindKeyboardControllerMap(c);
                }
                else if (c.type == ControllerType.Joystick)
                {
                    map = PlayerController.FindJoystickControllerMap(c);
                }

                // Loads the first stored map that matches the connecting controller by guid. When
                // the guid equals ControllerData.emptyGUID, the name must match as well.
                if (c.id == id && map != null && type == map.controllerType)
                {
                    // guid and hardwareName are derived from the data in the XML itself
                    foreach (ControllerData data in PlayerController.savedControllerMaps)
                    {
                        string guid = data.guid;
                        string hwName = data.hardwareName;

                        if (PlayerController.IsSameController(map.controllerType, map.hardwareGuid.ToString(), c.name, type, guid, hwName))
                        {
                            PlayerController.playerInput.controllers.maps.AddMapFromXml(type, id, data.xml);
                            PlayerController.ForceUIBindings(c); // guarantees a working menu at all times
                            return;
                        }
                    }
                }
            }
        }

        // guarantees that all controllers can always access the menu
        private static void ForceUIBindings(Controller c)
        {
            ControllerMap map = null;

            if (c.type == ControllerType.Keyboard)
            {
                map = PlayerController.FindKeyboardControllerMap(c);
            }
            else if (c.type == ControllerType.Joystick)
            {
                map = PlayerController.FindJoystickControllerMap(c);
            }

            // The UI actions are copied from the controller's default map, replacing the player's
            // bindings for them, so loaded data cannot leave the menu unreachable.
            ControllerMap defaultMap = ReInput.mapping.GetControllerMapInstance(c, "Default", "Default");
            if (defaultMap != null)
            {
                // add default UI mappings if the current map does not have them, while respecting axis direction
                foreach (InputAction act in ReInput.mapping.UserAssignableActionsInCategory("UI"))
                {
                    // get a snapshot of the default mappings
                    IEnumerable<ActionElementMap> defaultMapping = defaultMap.ElementMapsWithAction(act.id);        

                    // copy the mappings to whatever map the player is currently editing

                    // clear the current mappings for this action if any
                    map.DeleteElementMapsWithAction(act.id);

                    // now set it back
                    foreach(ActionElementMap aem in defaultMapping)
                    {
                        map.CreateElementMap(act.id, aem.axisContribution, aem.elementIdentifierId, aem.elementType, aem.axisRange, aem.invert);
                    }
                }
            }
        }

        /// <summary>
        /// Sets Map from save data based on controller hardware name matching
        /// </summary>
        /// <param name="type"></param>
        /// <param name="guid"></param>
        /// <param name="hwName"></param>
        /// <param name="xml"></param>
        public static void ApplySaveData(ControllerType type, string guid, string hwName, string xml)
        {
            if (PlayerController.playerInput == null)
            {
                PlayerController.playerInput = ReInput.players.GetPlayer(PlayerController.defaultId);
            }

            // Only the first matching connected controller receives the map.
            foreach (Controller c in ReInput.controllers.Controllers)
            {
                ControllerMap map = null;

                if (c.type == ControllerType.Keyboard)
                {
                    map = PlayerController.FindKeyboardControllerMap(c);
                }
                else if (c.type == ControllerType.Joystick)
                {
                    map = PlayerController.FindJoystickControllerMap(c);
                }

                if (map != null)
                {
                    if (PlayerController.IsSameController(type, guid, hwName, c.type, map.hardwareGuid.ToString(), c.name))
                    {
                        PlayerController.playerInput.controllers.maps.AddMapFromXml(c.type, c.id, xml);
                        PlayerController.ForceUIBindings(c); // guarantees a working menu at all times
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if controller A and controller B have the same type and guid
        /// If the guids are empty, the names must match as well
        /// </summary>
        /// <returns></returns>
        public static bool IsSameController(Rewired.ControllerType typeA, string guidA, string nameA, Rewired.ControllerType typeB, string guidB, string nameB)
        {
            // types must be the same as well as guids
            if (typeA != typeB || guidA != guidB)
            {
                return false;
            }

            // special case
            // in some cases, Windows isn't able to resolve if multiple joysticks are connected even though they are different devices, hence guid and name are the same
            // thus there are cases where we still need to make sure names match

            // so as a reasonable check, if the guids we have are empty, we will still verify if names are the same
            // if guids are not empty and match, that is all the confirmation we need for the same type of device

            if (guidA != PlayerController.ControllerData.emptyGUID || (guidA == PlayerController.ControllerData.emptyGUID && nameA == nameB))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// local data in this classs used for save data
        /// </summary>
        private struct ControllerData
        {
            /// <summary>
            /// Stored in a List, so a copy changed in place must be written back.
            /// </summary>
            public static string emptyGUID = "00000000-0000-0000-0000-000000000000";
            public ControllerType type;
            public string xml;

            public ControllerData(ControllerType type, string xml)
            {
                this.type = type;
                this.xml = xml;
            }

            // hwName and guid are read from the xml
            public string guid
            {
                get
                {
                    // Uses the text of the first hardwareGuid element. A missing or empty element
                    // gives emptyGUID.
                    int idx = xml.IndexOf("<hardwareGuid>");
                    if (idx != -1)
                    {
                        idx = idx + "<hardwareGuid>".Length;
                        int end = xml.IndexOf("</hardwareGuid>");
                        if (end != -1 && idx < end)
                        {
                            return xml.Substring(idx, end - idx);
                        }
                    }

                    return PlayerController.ControllerData.emptyGUID;
                }
            }

            public string hardwareName
            {
                get
                {
                    // Uses the value of the first hardwareName attribute. A missing attribute
                    // gives "Keyboard" for keyboards and an empty string otherwise.
                    int idx = xml.IndexOf("hardwareName=");
                    if (idx != -1)
                    {
                        int end = -1;

                        // Skips the attribute name plus its opening quote, so a quote must follow
                        // the equals sign.
                        idx = idx + "hardwareName=\"".Length;
                        end = xml.IndexOf('"', idx);
                        if (end != -1 && idx < end)
                        {
                            return xml.Substring(idx, end - idx);
                        }
                    }

                    if (type == ControllerType.Keyboard)
                    {
                        return "Keyboard";
                    }

                    return "";
                }
            }
        }
    }
}
