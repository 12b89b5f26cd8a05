/*
 * Acts as the one shared hub of the game. It holds the player and the cached non-player drivers,
 * the live cars keyed by name, the game clock, the pause state and the open UI windows and popups.
 * Other code reaches it through Instance and talks back through five static events. Event either
 * fires a channel at once or queues a GMEvent that Update releases once gameTime reaches its due
 * time. Pause, Play, MenuRefCount and ChangeSpeed switch Unity's time scale between zero and the
 * stored timeScale. LoadLevel saves the profile, tears down cars and drivers, and then hands the
 * scene change to a Loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using JALVIVIK.Vehicle;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using UnityEngine.EventSystems;
using System.Globalization;

namespace JALVIVIK.DirtyRace {
public sealed class GM {
    /// <summary>
    /// Car model ids available to this class; only one model is listed here.
    /// </summary>
    public string[] carModels = new string[] { "Wanja_SE_4x4" };
    /// <summary>
    /// Pool that GetDriverNames and GetDriver shuffle and draw from; the constructor appends the
    /// drivers supplied by DLCManager, so the list can be longer than this literal.
    /// </summary>
    public List<string> driverNames = new List<string> {
	    "keith","ruby","kai","zara","hunter","jordan","lucy",
		"connor","uwan","bega","grace","jack","joe","hannah","dave","oliver","noah","gelar","apari",
		"miki","logan","mason","harry","maya","cooper",
		"mia","chloe","sonja","tim","max",
	    "weeksy","henry",
	    "barbara","takada","yuki","jay",
	    "chris","austin","billy","frankie",
	    "eva","jackson","flynn","hudson",
	    "violet","savannah","isabella","layla",
	    "archer","riley",
	    "jerry",
	    "forest","jennifer",
	    "jacob","paige",
	    "bryce","daryl",
	    "dalob",
		"colton","greg",
        "pancake","tony","vee","will",
		"brent","isla","lucas","ethan","amelia",
	    "docold"};

    /// <summary>
    /// Drivers the player must have beaten (player.IsBeatenUp) before IsBeatenAllBosses returns
    /// true, which gates the REVHEAD promotion.
    /// </summary>
    public string[] bosses = {
        "keith", "kai", "ruby", "zara",	"hunter", "lucy",
		"connor",
		"maya", "chloe",
		"weeksy", "henry",
        "yuki", "jay",
		"paige",
		"docold"
	};

    public List<string> trackBosses = new List<string>
    {
        "hunter",
        "henry",
        "weeksy",
        "jay",
        "yuki",
        "paige"
    };

    /// <summary>
    /// Promotion thresholds per tier; UpdatePlayerProgress multiplies each one by skillFactor and
    /// rounds it before comparing with the player's points.
    /// </summary>
    public int racingPointsAmateur = 20;
    public int mechanicPointsAmateur = 100;
    public int racingPointsPro = 50;
    public int mechanicPointsPro = 250;
    public int racingPointsRevhead = 100;
    public int mechanicPointsRevhead = 500;

	public static Transform lastMechanicRoot;
	public static Transform lastMechanicSub;

    /// <summary>
    /// Eager singleton. The explicit static constructor below keeps C# from marking the type
    /// beforefieldinit, so this instance is built on the first access to a static member.
    /// </summary>
    private static readonly GM instance = new GM();
    /// <summary>
    /// Scales every promotion threshold in UpdatePlayerProgress; with 1.5 the amateur tier needs
    /// Mathf.RoundToInt(100*1.5)=150 mechanic points and 30 racing points.
    /// </summary>
    public static float skillFactor = 1.0f;

    /// <summary>
    /// A positive value makes Installing report true.
    /// </summary>
    public static int installParent = 0;
    public static string installMountPoint = "";

    /// <summary>
    /// Delayed events waiting for their due gameTime; ProcessEvents copies them into tempEventList
    /// so it can remove sent entries from this list while it iterates.
    /// </summary>
    List<GMEvent> eventList = new List<GMEvent> ();
    List<GMEvent> tempEventList = new List<GMEvent> ();

    /// <summary>
    /// Builds a plain-text mail with a fixed sender and sends it synchronously over SMTP on port
    /// 587 with SSL enabled; any send failure surfaces as an exception to the caller.
    /// </summary>
    private void SendMail(string addr, string subject, string text)
    {
        System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();

        string fromEmail = "noreply@mailer.example";
        mail.From = new System.Net.Mail.MailAddress(fromEmail);
        mail.To.Add(addr);
        mail.Subject = subject;
        mail.Body = text;

        System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient("smtp.gmail.com");

        client.Port = 587;
        client.Credentials = new System.Net.NetworkCredential(fromEmail, "<SMTP_PASSWORD>");
        client.EnableSsl = true;

        client.Send(mail);
    }

    /// <summary>
    /// Travel targets for other code to read, defaulting to drive mode and no track or car
    /// position.
    /// </summary>
    public GameController.Mode travelToGameMode = GameController.Mode.DRIVE;
    public string travelToCarPosition = null;
    public string travelToTrack = null;

    public static GM Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Takes the text after the last dot of Application.version as an integer: "1.4.212" gives 212,
    /// and "1.4.beta" or a version without digits there gives 0.
    /// </summary>
    public static int CurrentRevision
    {
        get
        {
            int revision;
            string[] parts = Application.version.Split('.');
            string lastPart = parts.Last();

            if (Int32.TryParse(lastPart, out revision))
            {
                return revision;
            }
            else
            {
                return 0;
            }
        }
    }

    public static string VersionNumber
    {
        get
        {
            return Application.version;
        }
    }

    static GM()
    { 
    }

    /// <summary>
    /// Runs once, when the singleton is built. It registers the player under its name so later
    /// driver lookups and StartNewGame find it, and it sets the factory resource paths. It also
    /// saves the current Unity time scale and then freezes the game at 0 until Start or Play
    /// restores it. It creates the Main object and reads the DLC driver names at this point, so
    /// those must be reachable when GM is first touched.
    /// </summary>
    GM()
    {
		player = new Driver( "Player", true, Driver.CarType.RACE );
		driverList.Add( player.Name, player );

        JALVIVIK.Vehicle.VFactory.vcompPrefabPath = "Prefabs/CarComponents/";
        JALVIVIK.Vehicle.VFactory.blueprintsPath = "Configs/Blueprints/";
		gameTime = 0;
        timeScale = UnityEngine.Time.timeScale;
        UnityEngine.Time.timeScale = 0;
		CreateMain ();
        generatedCarID = 0;
        newspaper = new Newspaper("newspaper");
        shop = new Shop();
		messageBox = null;
        notepadStoreUI = null;
        notepadItemUI = null;
        // initialize
        JALVIVIK.Vehicle.VComp.getLocalizedVCompLabel += GetLocalizedVCompLabel;
        
        driverNames.AddRange(DLCManager.Instance.GetDrivers());
    }

    /// <summary>
    /// Detaches the label localizer from VComp when the collector finalizes this object, balancing
    /// the subscription made in the constructor.
    /// </summary>
    ~GM()
    {
        // Clean up
        JALVIVIK.Vehicle.VComp.getLocalizedVCompLabel -= GetLocalizedVCompLabel;
    }

    /// <summary>
    /// Maps a component label such as "engine" to the translation key "vcomp.engine".
    /// </summary>
    public string GetLocalizedVCompLabel(string label)
    {
        return String.Format("vcomp.{0}", label).i18n();
    }

    /// <summary>
    /// Creates the persistent Main object and a hidden ProgressUI at sort order 1000 only when no
    /// object named Main exists, so repeated calls do not duplicate them; the UI is handed to
    /// VFactory for load progress.
    /// </summary>
    void CreateMain()
    {
        GameObject mainObject = GameObject.Find("Main");
        
        if (mainObject == null)
        {
            if (new GameObject("Main").AddComponent<Main>() != null)
            {
                GameObject ui = CreateUI("ProgressUI", 1000);

                ui.SetActive(false);
                VFactory.progressUI = ui;
            }
        }
    }
    public delegate void GameEvent(string eventName, string data);
    
    public static event GameEvent OnErrorEvent;

    public static event GameEvent OnGameEvent;

    public static event GameEvent OnRaceEvent;

    public static event GameEvent OnCarEvent;
    
    public static event GameEvent OnUIEvent;

    /// <summary>
    /// Shortcut that raises an immediate ERROR-channel event on the singleton.
    /// </summary>
    public static void Error(string error, string data = "")
    {
        Instance.Event(GameEventType.ERROR, error, data);
    }
    
    public static bool Installing
    {
        get
        {
            return installParent > 0;
        }
    }

    /// <summary>
    /// False while the pointer is over a UI element of the current EventSystem, so world clicks
    /// under menus can be ignored.
    /// </summary>
    public bool IsValidClick
    {
        get
        {
            return !EventSystem.current.IsPointerOverGameObject();
        }
    }

    float gameTime;
    public float Time
    {
        get
        {
            return gameTime;
        }

        set
        {
            gameTime = value;
        }
    }

    /// <summary>
    /// Converts Profile.time to an hour of day. One OneDay (3600) of Profile.time times 24 gives
    /// 86400 seconds, so one game day wraps the clock once. The 28800 offset shifts the clock by 8
    /// hours, so Profile.time 0 reads 8.0. StartNewGame's 1080 reads (25920+28800)/3600 = 15.2.
    /// </summary>
    public float Clock
    {
        get { return (float)(((Profile.time * 24) + 28800) / 60 / 60 % 24); }
    }

    public enum TimeOfDayEnum
    {
        DAY,
        NIGHT,
        DAWN,
        SUNSET
    }
    TimeOfDayEnum timeOfDay;
    public TimeOfDayEnum TimeOfDay
    {
        get
        {
            return timeOfDay;
        }
        // Raises the GAME "TimeOfDay" event only on an actual change, so setting the same value
        // every frame stays silent.
        set
        {
            if (value != timeOfDay)
            {
                timeOfDay = value;
                Instance.Event(GameEventType.GAME, "TimeOfDay", timeOfDay.ToString());
            }
        }
    }

    float timeScale;
    /// <summary>
    /// Reads the stored game speed, not Unity's current scale, so a pause does not make it false;
    /// only ChangeSpeed(0) or a zero saved at startup does.
    /// </summary>
    public bool IsRunning
    {
        get
        {
            return timeScale > 0;
        }
    }

    ControllerMode controllerMode;

    int menuRefCount;
    /// <summary>
    /// Acts as an open-menu counter. Reaching 0 resumes play through Play, and any positive value
    /// pauses through Pause only while Unity time still runs, which keeps nested menus from pausing
    /// twice. Negative values change nothing else.
    /// </summary>
    public int MenuRefCount {
        get {
            return menuRefCount;
        }

        set {
            menuRefCount = value;

            if (menuRefCount >= 0)
            {
                if (menuRefCount == 0)
                {
                    Play();
                }
                else
                {
                    if (UnityEngine.Time.timeScale != 0)
                        Pause();
                }
            }
        }
    }

    uint generatedCarID;
    /// <summary>
    /// The getter has a side effect: each read increments the counter before returning, so the
    /// first read after construction yields 1 and no value is handed out twice.
    /// </summary>
    public uint GeneratedCarID
    {
        get
        {
            generatedCarID++;
            return generatedCarID;
        }
    }

    Newspaper newspaper;
    public Newspaper Newspaper
    {
        get
        {
            return newspaper;
        }
    }

    Shop shop;
    public Shop Shop
    {
        get
        {
            return shop;
        }
    }

    Driver player;
    /// <summary>
    /// Live cars keyed by car name; an entry can hold a destroyed Unity object, which GetCar
    /// detects by its null comparison.
    /// </summary>
    public Dictionary<string,JALVIVIK.Vehicle.CarLogic> loadedCars = new Dictionary<string, JALVIVIK.Vehicle.CarLogic>();
    private Dictionary<string, Driver> driverList = new Dictionary<string, Driver>();
    public string uiPrefabs = "Prefabs/UI/";
    public string hudsPrefabs = "Prefabs/UI/HUD/";
    public string componentsPrefabs = "Prefabs/Cars/Components/";
    GameObject currentOpenWindow = null;
    GameObject currentPopup = null;
    
    // Main objects
    public GameController gameController;

    public Driver Player
    {
        get { return player; }
    }

    /*
     * Components
     */
    public GameObject LoadComponent(string prefabName)
    {
        try
        {
            GameObject componentObject = (GameObject)MonoBehaviour.Instantiate(Resources.Load(componentsPrefabs + prefabName));
            if (componentObject == null)
                return null;
            
            componentObject.name = prefabName;
            return componentObject;
        }
        catch
        {
            return null;
        }
    }

    /*
     * Messages
     */

    public void Update(float deltaTime)
    {
        gameTime += deltaTime;
        Profile.time += deltaTime;
        
        ProcessEvents();
    }

    /// <summary>
    /// Iterates a snapshot so removing sent events from eventList is safe. A handler that queues a
    /// new delayed event during Send adds it to eventList only, so that event waits at least until
    /// the next Update. An event is sent in the first Update whose gameTime has reached its due
    /// time.
    /// </summary>
    private void ProcessEvents()
    {
        tempEventList.AddRange(eventList);

        for (int i = 0; i < tempEventList.Count; i++)
        {
            GMEvent evt = tempEventList[i];
            if (evt.time <= gameTime)
            {
                evt.Send();
                eventList.Remove(evt);
            }
        }

        tempEventList.Clear();
    }

    /// <summary>
    /// A nonzero delay (negative included) queues the event for gameTime+delay instead of firing
    /// it; a zero delay fires the channel at once. Null checks skip channels with no subscribers,
    /// and an unknown type is ignored.
    /// </summary>
    public void Event(GameEventType eType, string eventName, string data = "", float delay = 0)
    {
        if (delay != 0)
        {
            GMEvent evt = new GMEvent(eType, eventName, data, gameTime + delay);
            eventList.Add(evt);
        }
        else switch (eType)
        {
            case GameEventType.ERROR:
                if (OnErrorEvent != null)
                {
                    OnErrorEvent(eventName, data);

                }
                break;
            case GameEventType.GAME:
                if (OnGameEvent != null)
                    OnGameEvent(eventName, data);
                break;
            case GameEventType.RACE:
                if (OnRaceEvent != null)
                    OnRaceEvent(eventName, data);
                break;
            case GameEventType.CAR:
                if (OnCarEvent != null)
                    OnCarEvent(eventName, data);
                break;
            case GameEventType.UI:
                if (OnUIEvent != null)
                    OnUIEvent(eventName, data);
                break;
            default:
                break;
        }
    }

    /*
     * Time management
     */
    public static double OneDay = 3600; // set to any time you want to represent one day
    public static double OneHour = OneDay / 24; 
    public static double OneMinute = OneHour / 60;
    public static double OneSecond = OneMinute / 60;

    /// <summary>
    /// Resets the session clock and restores the saved time scale that the constructor replaced
    /// with 0.
    /// </summary>
    public void Start()
    {
        gameTime = 0;
        UnityEngine.Time.timeScale = timeScale;
        Event(GameEventType.GAME, "Start");
    }

    /// <summary>
    /// Announces the pause at once, but queues StopTime 0.01 game seconds later, so listeners get a
    /// moment of running time before the freeze. The player's controller mode is stored here and
    /// then switched to UI so that Play can restore it.
    /// </summary>
    public void Pause()
    {
        AudioManager.Instance.ToggleMuteSFX(true);
        Event(GameEventType.GAME, "Pause");
        Event(GameEventType.GAME, "StopTime", null, 0.01f);
        
        if (gameController != null && gameController.player != null)
        {
            controllerMode = gameController.player.GetControllerMode();
            gameController.player.SetControllerMode(ControllerMode.UI);
        }
    }

    public void StopTime()
    {
        UnityEngine.Time.timeScale = 0;
    }
    
    /// <summary>
    /// Restores the mode saved by the last Pause; if Pause never ran, controllerMode still holds
    /// the enum's default value.
    /// </summary>
    public void Play()
    {
        UnityEngine.Time.timeScale = timeScale;
        Event(GameEventType.GAME, "Play");
        AudioManager.Instance.ToggleMuteSFX(false);

		if ( gameController != null && gameController.player != null )
			gameController.player.SetControllerMode(controllerMode);
    }

    public void Logout()
    {
        LoadLevel("Start");
        MissionControl.Instance.Reset();
    }

    /// <summary>
    /// Stores the new speed as the value Play restores later, so a speed change survives a pause
    /// and resume.
    /// </summary>
    public void ChangeSpeed(float scale)
    {
        timeScale = scale;
        UnityEngine.Time.timeScale = scale;
        Event(GameEventType.GAME, "ChangeSpeed");
    }
    
    /*
     * Level Management
     */
    public void LoadLevel(string levelName)
    {
        try
        {
            Profile.Instance.AddAction(String.Format("Loading scene {0}", levelName));

            
            if (player.Busy || player.car == null)
            {
                if (levelName != "Redland" && levelName != "Start")
                {
                    Message("message.player_busy_cannot_leave");
                    return;
                }
            }

            if (Instance.Player != null && Instance.Player.car != null)
                Instance.Player.car.Ignition = false;

            Profile.Instance.Save();
            

            Instance.Pause();
            loadedCars.Clear();


            VFactory.Instance.Clear(false);

            if (Instance.gameController != null)
            {
                GameController gctrl = Instance.gameController;
                GameController.Mode mode = gctrl.ActiveMode;
            
                if (mode == GameController.Mode.MENU)
                {
                    mode = gctrl.PreviousMode;
                }
                gctrl.ActiveGameExit(mode);
            }
        
            if (driverList != null)
            {
                foreach (KeyValuePair<String, Driver> item in driverList)
                {
                    Driver driver = item.Value;
                    driver.car = null;
                    driver.Busy = false;
                }
            }
            VFactory.Loading = 0;
                
            Loader l = Loader.CreateUI();
            l.LoadLevel(levelName);

            FocusManager.Instance.Cleanup();
        }
        catch (Exception)
        {
        }
    }

    /*
     * Cars
     */
     public JALVIVIK.Vehicle.CarLogic GetCar(string carName, string model="", Vector3? position = default, Quaternion? rotation = default)
     {
         JALVIVIK.Vehicle.CarLogic car = null;

         if (loadedCars.ContainsKey(carName))
         {
             car = loadedCars[carName];
             if (car == null)
             {
                 loadedCars.Remove(carName);
             }
         }
         if (car==null)
         {
             car = AddCar(carName, model, position, rotation);
         }
         else
         {
             car.Inited = true;
         }

         return car;
     }

     /// <summary>
     /// Places the new car under the root object "/Vehicles" when that exists. With both position
     /// and rotation it uses the car's own SetPosition, with only one it sets that transform value
     /// alone, and with neither it leaves the factory's placement. The car is cached under its
     /// name, replacing any earlier entry.
     /// </summary>
     JALVIVIK.Vehicle.CarLogic AddCar(string carName, string carType, Vector3? position = default, Quaternion? rotation = default)
     {
		 GameObject vehiclesRoot = GameObject.Find("/Vehicles");
         JALVIVIK.Vehicle.CarLogic car = VFactory.Instance.CreateCar(carName, carType);
         if (car != null)
         {
             if (vehiclesRoot != null)
             {
                 car.transform.parent = vehiclesRoot.transform;
             }
             if (position != null && rotation != null)
             {
                 car.SetPosition(position.Value, rotation.Value);
             }
             else if (position != null)
             {
                 car.transform.position = position.Value;
             }
             else if (rotation != null)
             {
                 car.transform.rotation = rotation.Value;
             }

             car.Name = carName;
             
             loadedCars[carName] = car;
             return car;
         }
         return null;
     }

    /// <summary>
    /// Null or empty names are ignored. A live car is detached from its driver, and its factory
    /// record is either destroyed or, with keepInFactory, only has its parts invalidated before the
    /// GameObject is destroyed. The cache entry is removed even when it held a dead car.
    /// </summary>
    public void RemoveCar(string carName, bool keepInFactory = false)
    {
        if (carName == null || carName.Length == 0)
            return;

        JALVIVIK.Vehicle.CarLogic car = null;
        if (loadedCars.ContainsKey(carName))
        {
            car = loadedCars[carName];
            if (car != null)
            {
                car.Driver = null;
                if (!keepInFactory)
                    VFactory.Instance.DestroyCar(car);
                else
                    VFactory.Instance.InvalidateParts(car);

                GameObject.Destroy(car.gameObject);
            }
            loadedCars.Remove(carName);
        }
    }

     /*
      * Drivers
      */

    public string[] GetDriverNames(int count, Race.Skill skill)
    {
        List<string> shuffledNames = new List<string>(driverNames);
        Randomize(shuffledNames);

        List<string> names = new List<string>();

        foreach (string driverName in shuffledNames)
        {
            Driver.Skills driverSkill = Driver.GetSkill(("drivers." + driverName + ".skill").i18n());
            if (skill == Race.Skill.ALL ||
                (skill == Race.Skill.AMATEUR && driverSkill == Driver.Skills.AMATEUR) ||
                (skill == Race.Skill.AMATEUR_AND_PRO && (driverSkill == Driver.Skills.PRO || driverSkill == Driver.Skills.AMATEUR)) ||
			    (skill == Race.Skill.PRO && driverSkill == Driver.Skills.PRO) ||
                (skill == Race.Skill.PRO_AND_REVHEAD && (driverSkill == Driver.Skills.PRO || driverSkill == Driver.Skills.REVHEAD)) ||
                (skill == Race.Skill.REVHEAD && driverSkill == Driver.Skills.REVHEAD))
            {
                names.Add(driverName);
            }
        }

        if (count == -1)
            return names.ToArray();

        return names.Take(count).ToArray();
    }

    /// <summary>
    /// With no name it picks a random one. A cached driver with another car type is replaced by a
    /// fresh one of the requested type. A cached driver of the right type whose DefaultCar the
    /// player owns is rejected unless allowAllCars is set, and the method then retries with a
    /// random name up to 50 times before returning null. Unknown names are created and cached.
    /// </summary>
    public Driver GetDriver(Driver.CarType carType = Driver.CarType.RACE, string driverName = null, bool allowAllCars = false, int counter = 0)
    {
        Driver driver = null;

        if (driverName == null || driverName.Length == 0)
        {
            List<string> shuffledNames = new List<string>(driverNames);
            Randomize(shuffledNames);
            driverName = shuffledNames[0];
        }

		if ( driverList.ContainsKey( driverName ) )
        {
            driver = driverList[driverName];
            if (driver.carType != carType)
            {
                RemoveDriver(driver);
                driver = new Driver(driverName, false, carType);
                driverList.Add(driverName, driver);

                return driver;
            }
            else
            {
                if (!allowAllCars)
                {
                    if (player.HasCar(driver.DefaultCar))
                    {
                        if (counter < 50)
                            return GetDriver(carType, null, allowAllCars, counter + 1);

                        return null;
                    }
                }
            }
        }

        if (driver == null)
        {
			driver = new Driver( driverName, false, carType );
			driverList.Add( driverName, driver );
        }
        return driver;
    }

    /// <summary>
    /// Resolves ownership in order: the car's Owner string ("player" or an NPC id), then its
    /// current driver, then whether the profile's car list holds the car's name; null when none of
    /// these applies.
    /// </summary>
    public Person GetOwner(JALVIVIK.Vehicle.CarLogic car)
    {
        if (car == null)
            return null;

        string owner = car.Owner;
        
        if (!String.IsNullOrEmpty(owner))
        {
            if (owner == "player")
            {
                return new Person(PersonType.PLAYER, "player");
            }
            else
            {
                return new Person(PersonType.NPC, owner);
            }
        }

        if (car.Driver != null)
        {
            if (car.Driver.isPlayer)
            {
                return new Person(PersonType.PLAYER, "player");
            }
            else
            {
                return new Person(PersonType.NPC, car.Driver.Id);
            }
        }

        if (Profile.Instance.CarList.Contains(car.Name))
        {
            return new Person(PersonType.PLAYER, "player");
        }

        return null;
    }
    
    /// <summary>
    /// Drops the driver from the cache by Id and clears its data through RemoveAll.
    /// </summary>
    public void RemoveDriver(Driver driver)
    {
        if (driver == null)
            return;
        
        driverList.Remove(driver.Id);
        driver.RemoveAll();
        driver = null;
    }

    /*
     * UI
     */
    public GameObject GetHud(string hudName)
    {
        return GameObject.Find("/Game/Canvas/" + hudName);
    }

    /// <summary>
    /// Instantiates from hudsPrefabs only when no HUD of that name exists, names it so GetHud finds
    /// it next time, and parents it with worldPositionStays false so it keeps its own layout.
    /// </summary>
    public GameObject AddHud(string prefabName)
    {
        GameObject hud = GetHud(prefabName);
        if (hud == null)
        {
            hud = (GameObject)MonoBehaviour.Instantiate(Resources.Load(hudsPrefabs + prefabName));
            hud.name = prefabName;

            GameObject canvas = GameObject.Find("/Game/Canvas");
            if (canvas != null)
            {
                hud.transform.SetParent(canvas.transform, false);
            }
        }
        return hud;
    }

    GameObject messageBox;
    /// <summary>
    /// Keeps one message box: the same prefab name returns early, while a different one destroys
    /// the old box before loading the new one. A failed load leaves no box.
    /// </summary>
    public void SetMessageBox(string prefabName)
    {
        if (messageBox != null)
        {
            if (messageBox.name == prefabName)
            {
                return;
            }
            else
            {
                UnityEngine.Object.Destroy(messageBox);
                messageBox = null;
            }
        }
        try
        {
            messageBox = (GameObject)MonoBehaviour.Instantiate(Resources.Load(uiPrefabs + prefabName));
        }
        catch
        {
            messageBox = null;
        }

        if (messageBox != null)
        {
            messageBox.name = prefabName;
        }
    }

    public void RegisterMenuButtonHandler(PlayerController.MenuButtonHandler handler)
    {
        if (gameController != null && gameController.player != null)
        {
            gameController.player.RegisterMenuButtonHandler(handler);
        }
    }

    public void UnregisterMenuButtonHandler(PlayerController.MenuButtonHandler handler)
    {
        if (gameController != null && gameController.player != null)
        {
            gameController.player.UnregisterMenuButtonHandler(handler);
        }
    }

    public bool IsCurrentMenuButtonHandler(PlayerController.MenuButtonHandler handler)
    {
        return gameController != null && gameController.player != null && gameController.player.IsCurrentMenuButtonHandler(handler);
    }

    /// <summary>
    /// The key is translated when the call is made, not when a delayed message is delivered.
    /// </summary>
    public void Message(string key, float delay = 0)
    {
        Event(GameEventType.UI, "Message", key.i18n(), delay);
    }

    public void MessageWithParam<T>(string key, T param, float delay = 0)
    {
        Event(GameEventType.UI, "Message", key.i18n(param), delay);
    }

    /// <summary>
    /// Creates the MessageBoxUnlocked UI at sort order 280 before firing the event, so it exists to
    /// receive "unlocked_race".
    /// </summary>
    public void UnlockMessage(string message)
    {
        if (Instance.GetUI("MessageBoxUnlocked") == null)
        {
            Instance.CreateUI("MessageBoxUnlocked", 280);
        }

        Instance.Event(GameEventType.UI, "unlocked_race", message);
    }

    /// <summary>
    /// Sends speaker and dialog id as one comma-joined string, such as "Charlie,skill_upgrade1";
    /// the event name tells receivers whether the id still needs translating.
    /// </summary>
    public void Dialog(string speaker, string dialogId, bool translate = true, float delay = 0)
    {
        if (translate)
        {
            Event(GameEventType.UI, "Dialog", speaker + "," + dialogId, delay);
        }
        else
        {
            Event(GameEventType.UI, "DialogNoTranslate", speaker + "," + dialogId, delay);
        }
    }

    public void DialogClear(float delay = 0)
    {
        Event(GameEventType.UI, "DialogClear", "", delay);
    }

    public void DialogWithParam<T>(string speaker, string dialogId, T param, float delay = 0)
    {
        string paramString = param.ToString();
        Event(GameEventType.UI, "Dialog", speaker + "," + dialogId + "," + paramString, delay);
    }

    /// <summary>
    /// Translates the id here and sends it through the untranslated path, so the receiver shows the
    /// text as given.
    /// </summary>
    public void Job(string speaker, string dialogId)
    {
        Dialog(speaker, dialogId.i18n(), false);
    }

    /*
     * UI barebones functions
     */

    public GameObject GetUI(string name)
    {
        return GameObject.Find("/" + name);
    }

    public GameObject CreateUIObject(string name, GameObject parent)
    {
        GameObject uiObject = new GameObject(name);
        uiObject.AddComponent<RectTransform>();

        uiObject.transform.SetParent(parent.transform, false);

        return uiObject;
    }

    /// <summary>
    /// Reuses an existing root object of that name, otherwise instantiates the prefab from
    /// uiPrefabs. The sort order goes to a Canvas on the root or, failing that, on the first direct
    /// child that has one; deeper canvases are not searched. Visibility is applied in both cases,
    /// and a failed load returns null.
    /// </summary>
    public GameObject CreateUI(string name, int order = 200, bool visible = true)
    {
        GameObject uiObject = GetUI(name);
        if (uiObject == null)
        {

            try
            {
                uiObject = (GameObject)MonoBehaviour.Instantiate(Resources.Load(uiPrefabs + name));

                if (uiObject != null)
                {
                    uiObject.name = name;

                    Canvas can = uiObject.GetComponent<Canvas>();
                    if (can == null)
                    {
                        foreach (Transform t in uiObject.transform)
                        {
                            can = t.gameObject.GetComponent<Canvas>();
                            if (can != null)
                                break;
                        }
                    }

                    if (can != null)
                    {
                        can.sortingOrder = order;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        if (uiObject != null)
        {
            uiObject.SetActive(visible);
        }
        return uiObject;
    }

    public void DestroyUI(string name)
    {
        DestroyObject(GetUI(name));
    }

    public void DestroyObject(GameObject obj)
    {
        if (obj != null)
        {
            UnityEngine.Object.Destroy(obj);
        }
    }

    /// <summary>
    /// The four main menus are refused while the active mission disallows them. Opening a different
    /// window destroys the current one first, so only one tracked window stays open.
    /// </summary>
    public GameObject ShowWindow(string name, bool hasPlatformVariant = false)
    {
        if(name == "MainMenu" || name == "FreerideMenu" || name == "RaceMenu" || name == "ChallengeMenu")
        {
            if(MissionControl.Instance.Mission != null && !MissionControl.Instance.Mission.AllowMainMenus())
            {
                return null;
            }
        }
        GameObject window = CreateUI(name, 300);
        if (window != null)
        {
            if (currentOpenWindow != null && currentOpenWindow != window)
            {
                HideWindow();
            }

            currentOpenWindow = window;
        }
        return window;
    }

    /// <summary>
    /// An empty name targets the tracked window; a named window that is also the tracked one clears
    /// the tracking before it is destroyed.
    /// </summary>
    public void HideWindow(string name = "", bool hasPlatformVariant = false)
    {
        GameObject window = null;
        if (name.Length == 0)
        {
            window = currentOpenWindow;
        }
        else
        {
            window = GameObject.Find("/" + name);
        }

        if (window != null)
        {
            if (window == currentOpenWindow)
            {
                currentOpenWindow = null;
            }
            DestroyObject(window);
        }
    }

    public string GetCurrentWindowName()
    {
        if (currentOpenWindow != null)
        {
            return currentOpenWindow.name;
        }
        return null;
    }

    /// <summary>
    /// Only one popup exists at a time; while one is shown, further calls do nothing. The ids are
    /// passed on for the Popup to resolve, unlike ShowPopupLocalized, which passes ready text.
    /// </summary>
    public void ShowPopup(string title_id, string text_id, string answer1_id, string answer2_id = null)
    {
        if (currentPopup == null)
        {
            currentPopup = (GameObject)MonoBehaviour.Instantiate(Resources.Load(uiPrefabs + "Popup"));
            currentPopup.name = "Popup";

            Popup ctrl = currentPopup.GetComponent<Popup>();
            if (ctrl != null)
            {
                ctrl.Init(title_id, text_id, answer1_id, answer2_id);
            }

            currentPopup.SetActive(true);
        }
    }

    public void ShowPopupLocalized(string title, string text, string answer1, string answer2 = null)
    {
        if (currentPopup == null)
        {
            currentPopup = (GameObject)MonoBehaviour.Instantiate(Resources.Load(uiPrefabs + "Popup"));
            currentPopup.name = "Popup";

            Popup ctrl = currentPopup.GetComponent<Popup>();
            if (ctrl != null)
            {
                ctrl.InitLocalized(title, text, answer1, answer2);
            }

            currentPopup.SetActive(true);
        }
    }

    public void HidePopup()
    {
        if (currentPopup != null)
        {
            UnityEngine.Object.Destroy(currentPopup);
            currentPopup = null;
        }
    }

    GameObject notepadStoreUI;
    GameObject notepadItemUI;
    public bool NotepadItemInfoExists
    {
        get
        {
            return (notepadItemUI != null && notepadItemUI.activeInHierarchy);
        }
    }

    /// <summary>
    /// Serial 0 opens the store page and first unregisters and destroys any open item-info page.
    /// Any other serial opens item info for that serial, one sort level above the store canvas when
    /// it exists: a store at 210 puts item info at 211.
    /// </summary>
    public GameObject ShowItem(int serial)
    {
        GameObject pageUI = null;
        int order = 210;
        if (serial == 0)
        {
	        if ( notepadItemUI != null )
			{
				IFocusHandler oldScreen = notepadItemUI.GetComponent<IFocusHandler>();
				FocusManager.Instance.UnregisterActiveCanvasGroupLayer( oldScreen, notepadItemUI );

				DestroyObject( notepadItemUI );
			}

            pageUI = CreateUI("NotepadStore", order);

            notepadStoreUI = pageUI;
            NotepadStore ctrl = pageUI.gameObject.GetComponent<NotepadStore>();

            if (ctrl != null)
            {
                ctrl.Init();
            }
        }
        else
        {
            if (notepadStoreUI != null)
            {
                Canvas canvas = notepadStoreUI.GetComponent<Canvas>();
                if (canvas != null)
                {
                    order = canvas.sortingOrder + 1;
                }
            }
            pageUI = CreateUI("NotepadIteminfo", order);
            NotepadIteminfo ctrl = pageUI.GetComponent<NotepadIteminfo>();

            if (ctrl != null)
            {
                ctrl.Serial = serial;
            }

            if (pageUI != null)
                notepadItemUI = pageUI;
        }
        return pageUI;
    }

    /// <summary>
    /// Matches the object by name against the two tracked notepad pages and deactivates and
    /// destroys whichever matches, the store page first.
    /// </summary>
    public void HideItemsPage(GameObject obj)
    {
        if (notepadStoreUI != null && notepadStoreUI.name == obj.name)
        {
            notepadStoreUI.SetActive(false);
            DestroyObject(notepadStoreUI);
        }
        else if(notepadItemUI != null && notepadItemUI.name == obj.name)
        {
            notepadItemUI.SetActive(false);
            DestroyObject(notepadItemUI);
        }
    }

    /*
     * 
     * Other business stuff
     * 
     */

    public void StartNewGame()
    {
        driverList.Clear();
        driverList.Add(player.Name, player);
        Profile.time = OneHour*7.2f;
    }

    public bool IsGameOver()
    {
        return false;
    }

    /// <summary>
    /// Promotes at most one tier per call: NOVICE to AMATEUR after winning the Imalona race lap,
    /// AMATEUR to PRO after winning the Gutta race lap, each also needing the scaled point
    /// thresholds. PRO to REVHEAD needs a Gutta challenge win plus all bosses beaten and the
    /// REVHEAD points, or DebugMode on. REVHEAD players return at once.
    /// </summary>
    public void UpdatePlayerProgress()
    {
        if (player.Skill == Driver.Skills.REVHEAD) return;

        RaceResult resultInOut = player.GetRaceResult(player.Name + ".Imalona.RaceLap");
        RaceResult resultIn = player.GetRaceResult(player.Name + ".Gutta.RaceLap");
        RaceResult resultInOutChallenge = player.GetRaceResult(player.Name + ".Gutta.Challenge");

        if (resultInOut != null && resultInOut.position == 1 && player.Skill == Driver.Skills.NOVICE
		    && player.MechanicPoints >= Mathf.RoundToInt(mechanicPointsAmateur * skillFactor) && player.RacePoints >= Mathf.RoundToInt(racingPointsAmateur * skillFactor))
        {
            player.Skill = Driver.Skills.AMATEUR;
            this.UnlockMessage("common.playerinfo.amateur");
            player.SkillPoints += 100;
            player.Balance += 1000;
            this.Dialog("Charlie", "skill_upgrade1");
            return;
        }
        else if (resultIn != null && resultIn.position == 1 && player.Skill == Driver.Skills.AMATEUR
		    && player.MechanicPoints >= Mathf.RoundToInt(mechanicPointsPro * skillFactor) && player.RacePoints >= Mathf.RoundToInt(racingPointsPro * skillFactor))
        {
            player.Skill = Driver.Skills.PRO;
            this.UnlockMessage("common.playerinfo.pro");
            player.SkillPoints += 200;
            player.Balance += 5000;
            this.Dialog("Charlie", "skill_upgrade2");
            return;
        }
        else if (resultInOutChallenge != null && resultInOutChallenge.position == 1 && player.Skill == Driver.Skills.PRO)
		{
            if ((IsBeatenAllBosses() && player.MechanicPoints >= Mathf.RoundToInt(mechanicPointsRevhead * skillFactor) && player.RacePoints >= Mathf.RoundToInt(racingPointsRevhead * skillFactor)) || Profile.Instance.DebugMode)
            {
                player.Skill = Driver.Skills.REVHEAD;
                this.UnlockMessage("common.playerinfo.revhead");
                player.SkillPoints += 1000;
                Instance.Dialog("Charlie", "revhead");
            }    
        }
    }

    /// <summary>
    /// An empty bosses array yields true; a null one yields false.
    /// </summary>
    public bool IsBeatenAllBosses()
    {
        if (bosses == null)
        {
            return false;
        }

        foreach (string driver in bosses)
        {
            if (!player.IsBeatenUp(driver))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Formats a component field for display. "status", for example, gives the localized condition
    /// with Modifier as a rounded percent, so 0.756 shows as 76%. Unknown types and a null
    /// component give an empty string.
    /// </summary>
    public string GetVCompData(string dataType, VComp comp)
    {
        if (comp == null)
            return "";

        switch (dataType)
        {
            case "id":
                return ("vcomp.id." + comp.Id.ToString()).i18n();
            case "id_title":
                return ("vcomp.id_title." + comp.Id.ToString()).i18n();
            case "name":
                return ("vcomp.name." + comp.name).i18n();
            case "brand":
                return ("vcomp.brand." + comp.Brand.ToString()).i18n();
            case "status":
                VComp.Condition condition = comp.GetCondition();
                return String.Format("{0} ({1:F0}%)", ("common.status."+condition.ToString()).i18n(), comp.Modifier * 100);
            case "price":
                return I18n.Currency(comp.CurrentPrice, true);
            case "sellprice":
                return I18n.Currency(comp.SellPrice, true);
            case "repaircost":
                return I18n.Currency(comp.RepairCost, true);
            case "repairtime":
                return String.Format("{0:0.0}h", comp.RepairTime);
            case "weight":
                return String.Format("{0:0.0}kg", comp.mass);
        }

        return "";
    }

    public string GetCompatibilityResult(Compatibility reason)
    {
        // Lower-cases the enum name with the invariant culture so the key stays stable under any
        // locale.
        return I18n.Instance.Get(String.Format("vcomp.compatibility.{0}", reason.ToString().ToLower(CultureInfo.InvariantCulture)));
    }

    // StaticFunctions
    public static void Randomize(List<string> list)
    {
        // Knuth shuffle algorithm
        int n = list.Count;
        // Each pass picks an index in [0, n), since Random.Range excludes the upper bound for
        // ints, then swaps it with the last unshuffled slot.
        while (n > 1)
        {
            int k = UnityEngine.Random.Range(0, n);

            n--;
            string temp = list[k];
            list[k] = list[n];
            list[n] = temp;
        }
    }

    /// <summary>
    /// Returns a multi-line key:value report of build and hardware details, or an empty string if
    /// reading any value throws.
    /// </summary>
    public static string GetSystemInfo()
    {
        String info = "";

        try
        {
            String cpu = SystemInfo.processorType;
            String gpu = SystemInfo.graphicsDeviceName;
            String os = SystemInfo.operatingSystem;

            info = String.Format("SystemInfo:\nbuild:{0}\nos:{1}\ndevice:{2}\ndevice.name:{3}\nsys.mem:{4}\ngfx.name:{5}\ngfx.devtype:{6}\ngfx.mem:{7}\ngfx.resolution:{8}\nshadow:{9}\nproc.freq:{10}\nproc.type:{11}\nproc.count:{12}\n",
                VersionNumber, os, SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.systemMemorySize, gpu, SystemInfo.graphicsDeviceType, SystemInfo.graphicsMemorySize, Screen.currentResolution, SystemInfo.supportsShadows,
                                        SystemInfo.processorFrequency, SystemInfo.processorType, SystemInfo.processorCount);
        }
        catch (Exception)
        {
        }
        return info;
    }

    /// <summary>
    /// On macOS, when persistentDataPath lies under the user's Library/Caches or Application
    /// Support/&lt;identifier&gt;, it writes instead to Application Support/&lt;company with dots
    /// replaced by underscores&gt;/&lt;product&gt;. It creates the folder if needed and writes
    /// systeminfo.txt; errors are swallowed.
    /// </summary>
    public static void GenerateSystemInfoFile()
    {
		string info = GetSystemInfo();

		try
		{
			string path = Application.persistentDataPath;

		    if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
			{
				String lib = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
				lib = System.IO.Path.Combine(lib, "Library/Caches");

				string support = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
				support = System.IO.Path.Combine(support, "Library/Application Support");
				support = System.IO.Path.Combine(support, Application.identifier);
				if (path.StartsWith(lib) || path.StartsWith(support))
				{
					path = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Library/Application Support"), Application.companyName.Replace('.', '_')), Application.productName);
				}
			}

		    if (!System.IO.Directory.Exists(path))
				System.IO.Directory.CreateDirectory(path);
			
			path += "/systeminfo.txt";
			
			System.IO.File.WriteAllText(path, info);
		}
		catch (Exception)
		{
		}
    }

	/// <summary>
	/// Applies the profile's target frame rate, caps a frame's delta at 1 second, and fixes the
	/// physics step at 1/50 = 0.02 s.
	/// </summary>
	public void ResetFPS()
	{
        float lps = 50; // 50fps
	    Application.targetFrameRate = Profile.Instance.targetFPS;
	    UnityEngine.Time.maximumDeltaTime = 1.0f;    
	    UnityEngine.Time.maximumParticleDeltaTime = 1.0f;    
		UnityEngine.Time.fixedDeltaTime = 1.0f / lps;
	}

    /// <summary>
    /// Reports 0 when no game controller is attached, as LPS below does.
    /// </summary>
    public float FPS
    {
		get
		{
		    if (gameController != null)
		    {
		        return gameController.FPS;
		    }
		    else
				return 0f;
		}
		    
    }
            
    public float LPS
    {
		get
		{
            if (gameController != null)
            {
                return gameController.LPS;
            }
            else
                return 0f;
		}

    }
}
}
