/*
 * Race is the abstract base for every race type: it loads track data, builds a distance-measured
 * centre line, tracks each driver's checkpoints and splits, and drives the race flow through
 * string events. Awake instantiates the race prefabs, builds the start grid, parking grid and
 * checkpoint list, then computes the Midline and each checkpoint's position along it. While
 * enabled, the race is subscribed to GM race and UI events. A typical flow is accept_race, then
 * Ready (which calls the derived InitRace), then the countdown, then Start, then Checkpoint
 * events, and finally Stop, Cancel or Restart. The drivers list, mode, bet and the start and stop
 * times are shared by every handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Text;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
  /// <summary>
  /// Derived classes fill the field in InitRace, normally through InitDriver or AddDriver. They
  /// also handle lap completion in NewLap, which Checkpoint calls whenever a driver crosses the
  /// start line.
  /// </summary>
  public abstract class Race : MonoBehaviour
  {
    /// <summary>
    /// The current mode is set through InitResult. StartRace leaves the clock stopped for PRACTICE
    /// and TIME, and StopRace picks the result window from the mode.
    /// </summary>
    public enum Mode
    {
      NONE,
      PRACTICE,
      TIME,
      RACE,
      CHALLENGE,
      STREETRACE,
      SPEED,
      TAXI,
    }

    public enum Skill
    {
      PLAYER,
      AMATEUR,
      AMATEUR_AND_PRO,
      PRO,
      PRO_AND_REVHEAD,
      REVHEAD,
      ALL,
    }

    public enum CarTypeListMode
    {
        PRIORITY,
        RANDOM
    }

    /// <summary>
    /// This static multiplier is shared by all races. AddDriver applies it to every NPC's skill
    /// factor, but never to the player's. For example, a PRO driver with aiSkillFactor 1.2 gets 0.9
    /// × 1.2 = 1.08.
    /// </summary>
    public static float aiSkillFactor = 1;

    protected Mode mode;
    public CarTypeListMode carTypeListMode;
    public Driver.CarType[] carTypes = new Driver.CarType[1];   // Need to add cartype to driver to enable new cartype
    public Skill driverSkill = Skill.ALL;
    public bool playerResetAllowed = true;
    public TrackType trackType;
    /// <summary>
    /// Awake forces this to true. The stop_race UI event only applies the player's last result
    /// while it is true.
    /// </summary>
    public bool updateResults;
    public bool missionRace = false;

    /// <summary>
    /// Each of these names is a prefab under the race's RaceData resource folder. A null or empty
    /// name makes LoadPrefab skip it, so that piece of track data stays null.
    /// </summary>
    public string centerLineName;
    public string waypointsName;
    public string waypoints2Name;
    public string checkpointsName;
    public string startGridName;
    public string parkingGridName;
    /// <summary>
    /// This is a comma-separated list of extra prefabs that Awake instantiates. A StreetRace also
    /// keeps references to them in its objects list.
    /// </summary>
    public string objectsName;

    /// <summary>
    /// AcceptRace sets this value, and StartCountDown and InitResult copy it into each driver's
    /// result. A negative value (the prize race) passes the balance check without deducting money.
    /// </summary>
    protected float bet = 0;

    [Header("Props")]
    protected GameObject centerLine;
    protected Minimap minimap;
    protected GameObject waypoints;
    protected GameObject waypoints2;
    protected GameObject raceHUD;
    /// <summary>
    /// Ordered points along the track, each holding its cumulative horizontal (XZ) distance from
    /// the start. CalcMidlinePoints builds the list, and InitDriver copies it into every driver.
    /// </summary>
    protected List<Midpoint> Midline = new List<Midpoint>();
    /// <summary>
    /// This is only set for circuits, where it holds the full lap length measured back around to
    /// the start point.
    /// </summary>
    private float maxPositionOnTrack = 0;

    public int numberOfLaps;

    public float trackWidth;

    /// <summary>
    /// Only children that carry a Checkpoint component are kept, in hierarchy order. On a circuit
    /// the last entry is the start/finish line, and on a stage the first one is (see GetStartLine).
    /// </summary>
    protected List<Checkpoint> checkpoints;

    /// <summary>
    /// Grid positions are 1-based, so position n uses startGrid[n - 1].
    /// </summary>
    protected List<Transform> startGrid;
    protected List<Transform> parkingGrid;
    public List<Driver> drivers;

    protected bool running;

    /// <summary>
    /// Both times come from the GM clock, and 0 means the race has not started or stopped.
    /// RestartRace zeroes them both.
    /// </summary>
    protected float startTime = 0f;
    protected float stopTime = 0f;

    public string minimapName;

    public string[] limitedRaceNpcList;

    /// <summary>
    /// Destruction is deferred to the next Update, so Kill and CancelRace can be called from event
    /// handlers without destroying the object mid-dispatch.
    /// </summary>
    private bool destroyThis;

    /// <summary>
    /// This is the pit dialogue speaker, taken from the Pitstop event data. The later pitstop UI
    /// events reuse it for their dialogs.
    /// </summary>
    private string pitMan;

    /// <summary>
    /// With a value above 0, StartCountDown shows the countdown HUD and sends this number. With 0
    /// it sends Start immediately.
    /// </summary>
    public int countdown = 3;
    protected Driver player;
    private string racesPath = "Prefabs/Races/";
    [Header("FILENAMES TO LOAD")]
    public string folderName = "";
    protected Transform avatars;

    /// <summary>
    /// CheckpointTime and TimeDiff2String share this one buffer. Each caller takes ToString before
    /// the next Clear, because any later use overwrites the text.
    /// </summary>
    protected StringBuilder stringBuilder = new StringBuilder(16);
    /// <summary>
    /// The hint_timeout event, scheduled 15 s after each countdown starts, sets this flag. It
    /// blocks ShowHints until StartCountDown clears it again.
    /// </summary>
    private bool hintTimedOut;

    // Override these methods in derived classes to implement the race functionality
    protected abstract void InitRace();
    /// <summary>
    /// Checkpoint calls this before it resets the driver's nextCheckpoint and before CheckpointTime
    /// records the split.
    /// </summary>
    protected abstract void NewLap(Driver driver);

    public Mode RaceMode
    {
        get
        {
            return mode;
        }
    }

    public float MaxPositionOnTrack 
    {
        get 
        {
            return maxPositionOnTrack;
        }
    }

    /// <summary>
    /// While the race is running, this returns the live elapsed time. After StopRace it returns the
    /// frozen duration, e.g. a start at 100 and a stop at 160 gives 60. Otherwise, including after
    /// RestartRace zeroes both times, it returns 0.
    /// </summary>
    public float RaceTime
    {
        get
        {
            if (running && startTime > 0)
            {
                return GM.Instance.Time - startTime;
            }
            else if (stopTime > startTime)
            {
                return stopTime - startTime;
            }
            return 0;
        }
    }

    public bool Running
    {
      get
      {
        return running;
      }
    }

    /// <summary>
    /// Sends a GetInCar car event for each driver, passing the driver's name followed by two empty
    /// fields, then starts the countdown. The accept_race UI event calls this after broadcasting
    /// Ready.
    /// </summary>
    protected virtual void RaceReady()
    {
        foreach (Driver d in drivers)
        {
            GM.Instance.Event(GameEventType.CAR, "GetInCar", d.Name + ",,");
        }
        StartCountDown();
    }

    protected virtual void RaceCleanup()
    {
    }

    /// <summary>
    /// The order here matters. Waypoints, the centre line and the checkpoints must all be loaded
    /// before CalcMidlinePoints reads them, and the checkpoint positions can only be computed once
    /// the Midline exists.
    /// </summary>
    protected virtual void Awake()
    {
        destroyThis = false;

        updateResults = true;

        // For example, a folderName of "Hills" gives the path Prefabs/Races/Hills/RaceData.
        string path = string.Format( "{0}{1}/RaceData", racesPath, folderName );
        waypoints = LoadPrefab(path, waypointsName);
        waypoints2 = LoadPrefab(path, waypoints2Name);
        centerLine = LoadPrefab(path, centerLineName);
        GameObject startGridData = LoadPrefab(path, startGridName);
        if (startGridData != null)
        {
            startGrid = new List<Transform>();
            // Children become grid slots in hierarchy order, so the first child is position 1.
            foreach (Transform t in startGridData.transform)
            {
                startGrid.Add(t);
            }
        }
        GameObject parkingGridData = LoadPrefab(path, parkingGridName);
        if (parkingGridData != null)
        {
            parkingGrid = new List<Transform>();
            foreach (Transform t in parkingGridData.transform)
            {
                t.parent = parkingGridData.transform;
                if (t.parent)
                {
                    parkingGrid.Add(t);
                }
            }
        }
        GameObject checkpointData = LoadPrefab(path, checkpointsName);
        if (checkpointData != null)
        {
            checkpoints = new List<Checkpoint>();
            // Children without a Checkpoint component are skipped, so checkpoint indexes count
            // only real checkpoints.
            foreach (Transform t in checkpointData.transform)
            {
                Checkpoint c = t.gameObject.GetComponent<Checkpoint>();
                if (c != null)
                {
                    checkpoints.Add(c);
                }
            }
        }

        // For a StreetRace the objects list is cleared first, so loading again does not leave
        // stale entries. The loaded instances are then stored in that list. Other race types only
        // instantiate the objects.
        if (objectsName.Length > 0)
        {
            string[] objectListTmp = objectsName.Split(new char[] { ',' });
            StreetRace sr = null;
            if (this is StreetRace)
            {
                sr = (StreetRace)this;
            }
            if (sr != null)
            {
                sr.objects.Clear();
            }
            foreach (string o in objectListTmp)
            {
                if (sr != null)
                {
                    sr.objects.Add(LoadPrefab(path, o));
                }
                else
                {
                    LoadPrefab(path, o);
                }
            }
        }
        // The player is cached here and refreshed again in OnEnable, because several handlers
        // compare drivers against it.
        player = GM.Instance.Player;
        drivers = new List<Driver>();
        CalcMidlinePoints();

        // Set position on track for each checkpoint
        for (int i = 0; i < checkpoints.Count - 1; i++)
        {
            // Every checkpoint except the last is projected onto the Midline. The indexing below
            // requires checkpointsName to resolve to at least one Checkpoint child and the Midline
            // to hold points.
            checkpoints[i].positionOnTrack = GetPositionOnTrack(checkpoints[i].transform.position);
        }
        checkpoints[checkpoints.Count - 1].positionOnTrack = Midline[Midline.Count - 1].distance; // Do not call GetPositionOnTrack, because the vector from midline[0] to checkpoints[n-1] is not computed correctly

        // The container is parented without keeping its world position, so its local pose stays at
        // the origin of the race object.
        avatars = new GameObject("Avatars").transform;
        avatars.SetParent(this.transform, false );
    }

    /// <summary>
    /// The prefab is looked up in Resources first and then in the DLC cache. A copy is
    /// instantiated, renamed to the bare filename, and parented to the race, so destroying the race
    /// also removes it. A null or empty filename, or a prefab missing from both sources, returns
    /// null.
    /// </summary>
    private GameObject LoadPrefab( string path, string filename)
    {
        if( !String.IsNullOrEmpty( filename ))
        {
            string prefabPath = string.Format("{0}/{1}", path, filename);
            GameObject prefab = Resources.Load(prefabPath) as GameObject;
            if (prefab == null) // Try load from DLC Cache
            {
                prefab = DLCManager.Instance.LoadPrefab(prefabPath);
                if (prefab == null)
                {
                    return null;
                }
            }
            prefab = (GameObject)Instantiate(prefab);
            prefab.name = filename;
            prefab.transform.SetParent( this.transform);  // Make the custom player car a child of this object
            return prefab;
        }
        return null;
    }

    /// <summary>
    /// The subscriptions here are paired with the unsubscriptions in OnDisable, so a disabled race
    /// stops receiving GM events. RemoveDrivers discards any drivers left over from an earlier
    /// activation.
    /// </summary>
    protected virtual void OnEnable()
    {
        GM.OnRaceEvent += ProcessEvent;
        GM.OnUIEvent += ProcessUIEvent;
        GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
        player = GM.Instance.Player;
        RemoveDrivers();
    }

    /// <summary>
    /// Tears down the minimap and HUD, announces LeaveTrack to the UI, then runs Clear, which
    /// removes the NPC drivers.
    /// </summary>
    protected virtual void OnDisable()
    {
        GM.Instance.UnregisterMenuButtonHandler( this.OnMenuButtonDown);
        GM.OnRaceEvent -= ProcessEvent;
        GM.OnUIEvent -= ProcessUIEvent;

        if ( minimap != null)
        {
            minimap.Clear();
            Destroy(minimap);
            minimap = null;
        }

        if ( raceHUD != null)
        {
            Destroy(raceHUD);
            raceHUD = null;
        }
        GM.Instance.Event(GameEventType.UI, "LeaveTrack");
        Clear();
    }

    /// <summary>
    /// Does nothing once the player has finished. A street race that is not currently racing opens
    /// the freeride menu. Street races and challenges open ChallengeMenu, an ArriveMission opens
    /// Options, and everything else opens RaceMenu.
    /// </summary>
    private void OnMenuButtonDown()
    {
        if (player != null && player.car != null && player.car.AiMode == AIMode.Finish) { return; };
        if (mode != Mode.STREETRACE || (mode == Mode.STREETRACE && RaceManager.Instance.IsRacing))
        {
            if (mode == Mode.STREETRACE || mode == Mode.CHALLENGE)
            {
                GM.Instance.Event(GameEventType.UI, "Show", "ChallengeMenu");
            }
            else
            {
                Mission m = MissionControl.Instance.Mission;
                if (m != null && m.name == "ArriveMission")
                {
                    GM.Instance.Event(GameEventType.UI, "Show", "Options");
                }
                else
                {
                    GM.Instance.Event(GameEventType.UI, "Show", "RaceMenu");
                }
            }
        }
        else
        {
            GM.Instance.Event(GameEventType.UI, "Show", "FreerideMenu");
        }
    }

    /// <summary>
    /// This also sets the race-wide mode, so the last call wins. For an NPC in a street race or
    /// challenge it records that NPC's id as the player's opponent, which means player must already
    /// be set.
    /// </summary>
    protected void InitResult(Driver driver, string raceName, Mode newMode)
    {
        mode = newMode;
        driver.result.Reset(raceName, mode);
        driver.result.trackID = RaceManager.Instance.TrackID;
        driver.result.driver = driver.Name;
        driver.result.carName = driver.car.Name;
        driver.result.date = GM.Instance.Time;
        driver.result.money = 0;
        driver.result.bet = bet;
        driver.result.position = 0;
        driver.laptimeStart = 0;
        if (!driver.isPlayer && (mode == Mode.STREETRACE || mode == Mode.CHALLENGE))
        {
            player.result.otherDriver = driver.Id;
        }
    }

    /// <summary>
    /// The player is added first. NPCs then take parking slots 1, 2 and so on in list order. The
    /// loop stops early at the first name GM cannot supply, or once the names outnumber the slots.
    /// For example, 3 slots and 5 names place only 3 NPCs.
    /// </summary>
    protected virtual void InitParkingMode(string[] racers)
    {
        AddDriver(player);

        int c = 0;
        foreach (string npcName in racers)
        {
            c++;
            if (c > parkingGrid.Count)
            {
                return;
            }
            Driver.CarType carType = this.carTypes[0];
            if (limitedRaceNpcList.Length > 0)
            {
                carType = GetLimitedCarType(npcName, carType);
            }
            Driver npc = GM.Instance.GetDriver(carType, npcName, true, 0);
            if (npc == null)
            {
                return;
            }

            npc.SetActiveCar(null, false); // Spawn, without parking prev car spot
            npc.AddAvatar(avatars);

            if (parkingGrid.Count > 0)
            {
                SetParkingPosition(c, npc);
            }
            AddDriver(npc);
            npc.AI = AIMode.Parking;
        }
    }


    /// <summary>
    /// Each entry has the form "name" or "name,type". The first entry whose name matches wins. The
    /// type is upper-cased and parsed with Enum.Parse, which throws if it does not name a
    /// Driver.CarType. An entry that is only a name, or no matching entry at all, gives the
    /// default.
    /// </summary>
    public Driver.CarType GetLimitedCarType(string npcName, Driver.CarType defaultCarType)
    {
        // Use limited car type if set
        foreach (string npcLimit in limitedRaceNpcList)
        {
            if (npcLimit.Split(new char[] { ',' })[0] == npcName)
            {
                if (npcLimit.Split(new char[] { ',' }).Length > 1)
                {
                    return (Driver.CarType)Enum.Parse(typeof(Driver.CarType), npcLimit.Split(new char[] { ',' })[1].ToUpper());
                }
                else
                {
                    return defaultCarType;
                }
            }
        }
        return defaultCarType;
    }


        /// <summary>
        /// Spawns the car if needed and points the driver at the start line, so the first crossing
        /// counts as a lap start. It then gives the driver a copy of the Midline and places the car
        /// on start-grid slot position. InitResult runs before AddDriver, which resets the result
        /// again and overwrites carName with car.Model.
        /// </summary>
        public virtual Driver InitDriver(int position, Driver npc)
    {
        if (npc == null)
        {
            return null;
        }
        if (!npc.car)
        {
            npc.SetActiveCar(null, false);
        }
        npc.VisibleAvatar = false;
        npc.nextCheckpoint = GetStartLine();
        npc.checkpointCount = 0;
        npc.Midline = Midline.ToArray();
        npc.trackType = trackType;
        SetRacePosition(position, npc);
        InitResult(npc, gameObject.name, mode);
        AddDriver(npc);
        InitCar(npc);
        return npc;
    }

    /// <summary>
    /// NPC fuel depends on the lap count: 1 lap gets 5, up to 4 laps get 15, up to 9 get 25, up to
    /// 14 get 35, and 15 or more pass 0. For example, 7 laps gives Refuel(25), and 0 laps falls
    /// into the 15 branch. Every car, the player's included, gets its motor warmed to 80 and its
    /// brakes to 65, and on STAGE tracks the tires as well.
    /// </summary>
    protected void InitCar(Driver driver)
    {
        if (driver != null && driver.car != null)
        {
            CarLogic cl = driver.car;
            if (!driver.isPlayer)
            {
                if (numberOfLaps == 1)
                {
                    cl.Refuel(5);
                }
                else if (numberOfLaps < 5)
                {
                    cl.Refuel(15);
                }
                else if (numberOfLaps < 10)
                {
                    cl.Refuel(25);
                }
                else if (numberOfLaps < 15)
                {
                    cl.Refuel(35);
                }
                else
                {
                    cl.Refuel(0);
                }
            }
            if (trackType == TrackType.STAGE)
            {
                cl.WarmpupTire(0);
            }
            cl.WarmupMotor(80f);
            cl.WarmupBrakes(65f);
        }
    }

    /// <summary>
    /// Returns false for a null driver, or when the player already owns that driver's default car.
    /// </summary>
    protected bool ValidateCar(Driver driver)
    {
        if (driver == null)
        {
            return false;
        }
        string carname = driver.DefaultCar;
        if (player.HasCar(carname))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// eventData is expected to be "carName,checkpointEvent". A hit only counts when its event
    /// matches the driver's expected nextCheckpoint, and a wrong checkpoint shows a missed message
    /// to the player while running. On a circuit with 4 checkpoints, the start line is index 3:
    /// crossing it starts a lap, then 0, 1 and 2 are expected, then 3 again. On a stage with 4, the
    /// start is 0, then 1 and 2, and the last one, index 3, triggers NewLap.
    /// </summary>
    protected virtual void Checkpoint(string eventData)
    {
        if (this.checkpoints == null)
        {
            return;
        }
        string[] messageParams = eventData.Split(new char[] { ',' });
        Driver driver = null;
        for (int i = 0; i < drivers.Count; i++)
        {
            // The scan does not stop at a match, so if two cars share a name the later driver in
            // the list is used.
            if (drivers[i].car != null && drivers[i].car.Name == messageParams[0])
            {
                driver = drivers[i];
            }
        }
        if (driver == null)
        {
            return;
        }
        if (driver.AI == AIMode.Finish)
        {
            return;
        }
        if ( (checkpoints.Count > driver.nextCheckpoint ) && messageParams[1] == checkpoints[driver.nextCheckpoint].Event )
        {
            if (driver.AI == AIMode.Player)
            {
                AudioManager.Instance.PlaySound("sfx.race.checkPoint");
            }
            driver.checkpointCount++;

            if (driver.nextCheckpoint != GetStartLine() && driver.nextCheckpoint != checkpoints.Count - 1)
            {
                driver.nextCheckpoint++;
            }
            else
            {
                NewLap(driver);
                driver.nextCheckpoint = GetFirstCheckpoint();
                GM.Instance.Event(GameEventType.RACE, "NewLap", driver.Name);
            }
            CheckpointTime(driver);
        }
        else
        {
            if (running && driver.AI == AIMode.Player)
            {
                GM.Instance.Message("message.checkpoint_missed");
            }
        }
    }

    /// <summary>
    /// In lap 0 the split is measured from startTime, and in later laps from laptimeStart. The
    /// stored value adds result.time, making it cumulative. Finished drivers and the first split of
    /// lap 0 (the start-line crossing) record their time but show nothing.
    /// </summary>
    protected virtual void CheckpointTime(Driver driver)
    {
        float cpTime;
        if (driver.result.laps.Count == 0)
        {
            cpTime = GM.Instance.Time - startTime;
        }
        else
        {
            cpTime = GM.Instance.Time - driver.laptimeStart;
        }
        driver.result.checkpoints.Add(driver.result.time + cpTime);
    
        if (driver.AI == AIMode.Finish)
        {
            return;
        }
        if ( driver.result.laps.Count == 0 && driver.result.checkpoints.Count == 1 )
        {
            return;
        }

        if (player == driver)
        {
            // A split of exactly 0, meaning the clock has not advanced since its reference time,
            // shows the last lap time instead.
            if (cpTime == 0)
            {
                stringBuilder.Clear();
                stringBuilder.AppendTime( driver.result.LastLaptime, true);
                GM.Instance.Event(GameEventType.UI, "checkpoint_time", stringBuilder.ToString() );
            }
            else
            {
                stringBuilder.Clear();
                stringBuilder.AppendTime( cpTime, true);
                GM.Instance.Event(GameEventType.UI, "checkpoint_time", stringBuilder.ToString() );
            }
            // Compare times to the driver on the previous position
            if (player.result.position > 1)
            {
                // The gap is compared against the driver one place ahead, at the same split index,
                // but only if that driver has recorded at least as many splits. For example, if
                // their split is 42.0 and the player's is 43.5, the display shows -1.5.
                foreach(Driver d in drivers) 
                {
                    if (d.result.position == player.result.position - 1 && d.result.checkpoints.Count >= player.result.checkpoints.Count)
                    { 
                        float diff = d.result.checkpoints[player.result.checkpoints.Count - 1] - player.result.LastCPTime;
                        GM.Instance.Event(GameEventType.UI, "checkpoint_time_diff", TimeDiff2String(diff));
                    }
                }
            }
        }
        else
        {
            // When the player leads and this NPC runs second, the NPC's split is compared with the
            // player's split at the same index. For example, 45.2 against 44.0 shows +1.2.
            if (player.result.position == 1 && driver.result.position == 2 && player.result.checkpoints.Count >= driver.result.checkpoints.Count)
            {
                float diff = driver.result.LastCPTime  - player.result.checkpoints[driver.result.checkpoints.Count - 1];
                GM.Instance.Event(GameEventType.UI, "checkpoint_time_diff", TimeDiff2String(diff));
            }
        }
    }

    protected void SaveResult()
    {
        // This reads the player from GM rather than the cached field, and stores the result only
        // when IsNewRecord reports one.
        Driver player = GM.Instance.Player;
        if (player.IsNewRecord())
        {
            player.AddRaceResult(player.result);
        }
    }

    public virtual void Update()
    {
        // Performs the destruction requested by Kill or CancelRace. Destroying the object later
        // triggers OnDisable, which unsubscribes from the events.
        if (destroyThis)
        {
            if (minimap != null)
            {
                minimap.Clear();
                Destroy(minimap);
                minimap = null;
            }
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// PRACTICE and TIME leave running false and startTime unchanged, so RaceTime stays 0 for them.
    /// Every driver needs a car here, because shifting is enabled and brakes are unlocked on each
    /// car.
    /// </summary>
    protected virtual void StartRace()
    {
        if (mode != Mode.PRACTICE && mode != Mode.TIME )
        {
            running = true;
            startTime = GM.Instance.Time;
        }
        SetAIMode(AIMode.Player, AIMode.Race);
        foreach (Driver d in drivers)
        {
            d.car.ShiftAllowed = true;
            d.car.brakeLock = false;

            d.laptimeStart = 0;
            if (d.isPlayer)
            {
                d.AI = AIMode.Player;
            }
            else
            {
                d.AI = AIMode.Race;
            }
        }
        GM.Instance.Message("message.race_start");
    }

    private void ShowHints()
    {
        // Hints are skipped in taxi mode, when no race is active, or after the 15-second timeout.
        if (mode == Mode.TAXI || !RaceManager.Instance.IsRacing || hintTimedOut) { return; }
        if (CameraManager.Instance.ActiveCamera != null && CameraManager.Instance.ActiveCamera.name == "Cockpit")
        {
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Vertical, HintID.Race,
                new Hint("common.hint.reset_car", "Reset"),
                new Hint("common.hint.look", "Look"),
                new Hint("common.hint.shift", "GearUP", "GearDown"),
                new Hint("common.hint.steer", "SteerCar"),
                new Hint("common.hint.brake", "Brake"),
                new Hint("common.hint.accelerate", "Accelerate")
                );
        }
        else
        {
            // Outside the cockpit camera, the hints are raised above the dashboard. The offset is
            // the camera car's dashHeight, or 330 when there is no camera car.
            float dashHeight = CameraManager.Instance.Car != null ? CameraManager.Instance.Car.dashHeight : 330;
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Vertical, HintID.RaceDash, new Vector2( 0, dashHeight),
                new Hint("common.hint.reset_car", "Reset"),
                new Hint("common.hint.look", "Look"),
                new Hint("common.hint.shift", "GearUP", "GearDown"),
                new Hint("common.hint.steer", "SteerCar"),
                new Hint("common.hint.brake", "Brake"),
                new Hint("common.hint.accelerate", "Accelerate")
                );
        }
    }

    /// <summary>
    /// Every NPC who took part becomes the player's friend, and the stop time is frozen for
    /// RaceTime. The result window depends on the mode: PRACTICE, NONE and TAXI open none, and a
    /// street race does not reopen a window that is already showing.
    /// </summary>
    protected virtual void StopRace()
    {
        if (drivers != null)
        {
            foreach( Driver d in drivers)
            {
                if (!d.isPlayer)
                {
                    player.AddFriend(d.Id);
                }
            }
        }
        stopTime = GM.Instance.Time;
        switch (mode)
        {
            case Mode.TIME:
                GM.Instance.ShowWindow("TimeTrialOver");
                break;
            case Mode.RACE:
                GM.Instance.ShowWindow("RaceOver");
                break;
            case Mode.CHALLENGE:
                GM.Instance.ShowWindow("ChallengeOver");
                break;
            case Mode.SPEED:
                GM.Instance.ShowWindow("SpeedRaceOver");
                break;
            case Mode.STREETRACE:
                if (GM.Instance.GetCurrentWindowName() != "StreetRaceOver")
                {
                    GM.Instance.ShowWindow("StreetRaceOver");
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Stops every AI and forwards the cancel data to the UI. It then removes the drivers through
    /// Clear and schedules its own destruction for the next Update.
    /// </summary>
    public virtual void CancelRace(string data)
    {
        foreach (Driver d in drivers)
        {
            d.AI = AIMode.Stop; 
        }
        GM.Instance.Event(GameEventType.UI, "Cancel", data);
        Clear();
        this.destroyThis = true;
    }

    public virtual void LeaveTrack()
    {
        GM.Instance.Player.AI = AIMode.Player;
    }

    /// <summary>
    /// Clears results and checkpoint progress, and puts every car back on the grid slot stored in
    /// StartPosition. running stays false until the countdown sends Start again.
    /// </summary>
    protected virtual void RestartRace()
    {
        startTime = 0;
        stopTime = 0;
        if (drivers != null)
        {
            foreach (Driver d in drivers)
            {
                d.ResetResult();
                d.AI = AIMode.Ready; 
                d.activeWaypoint = 0;
                d.nextCheckpoint = this.GetStartLine();
                d.checkpointCount = 0;
                d.result.restarted = true;
                if (d.car != null)
                {
                    d.car.Reset();
                }
                SetRacePosition(d.StartPosition, d);
                InitCar(d);
            }
        }
        // In debug mode the player's car is fully repaired on every restart.
        if (Profile.Instance.DebugMode && GM.Instance.Player.car != null)
        {
            GM.Instance.Player.car.FixComponent(VComponent.All);
        }
        running = false;
        StartCountDown();
    }

    protected virtual void StartDialog()
    {
    }

    /// <summary>
    /// The base version handles no mode names and returns false. Derived races override it to
    /// adjust the mode or the bet for the accept_* UI events.
    /// </summary>
    protected virtual bool SetMode(string mode)
    {
        return false;
    }

    /// <summary>
    /// Dispatches race events by name. eventData carries the payload for Cancel, Checkpoint and
    /// Pitstop.
    /// </summary>
    public void ProcessEvent(string eventName, string eventData = "")
  {
    switch (eventName)
    {
        case "hint_timeout":
            hintTimedOut = true;
            FocusManager.Instance.RemoveHints();
            break;
        case "Ready":
            // The derived InitRace is expected to populate drivers here, because the minimap and
            // brake setup below iterate over that list.
            InitRace();
            minimap = RaceManager.Instance.GetMinimap();
            if (minimap != null && Midline.Count > 0)
            {
                foreach (Driver d in drivers)
                {
                    minimap.AddCar(d.car);
                }

                // In the scene view, blue and red markers are drawn for 50 seconds over the first
                // two Midline points. The minimap's finish line is drawn between those same two
                // points.
                Debug.DrawLine(Midline[0].position, Midline[0].position + Vector3.up * 200, Color.blue, 50);
                Debug.DrawLine(Midline[1].position, Midline[1].position + Vector3.up * 200, Color.red, 50);

                minimap.AddFinishLine(Midline[0].position, Midline[1].position);
            }
            foreach (Driver d in drivers)
            {
                if (d.car != null)
                {
                    d.car.ShiftAllowed = true;
                    // Brakes stay locked through the countdown, and StartRace releases them.
                    d.car.brakeLock = true;
                    if (d.isPlayer)
                    {
                        RaceManager.Instance.ActiveCar = d.car;
                    }
                }
            }
            this.StartCountDown();
            Profile.Instance.AddAction(string.Format("Started race {0}", this.name ));
            break;
        case "Start":
            StartRace();
            break;
        case "Stop":
            FocusManager.Instance.RemoveHints();
            StopRace();
            break;
        case "PlayerGaveUpRace":
            GM.Instance.Player.AI = AIMode.Finish;
            break;
        case "Cancel":
            FocusManager.Instance.RemoveHints();
            CancelRace(eventData);
            break;
        case "LeaveTrack":
            LeaveTrack();
            GM.Instance.HideWindow();
            break;
        case "Checkpoint":
            Checkpoint(eventData);
            break;
        case "Restart":
            GM.Instance.HideWindow();
            RestartRace();
            break;
        case "Pitstop":
            GM.Instance.Player.AI = AIMode.Stop;
            // Non-empty event data names the pit dialogue speaker; otherwise a default name is
            // used.
            pitMan = (eventData.Length > 0) ? eventData : "Charlie";
            GM.Instance.Dialog(pitMan, "pitstop", true);
            break;
        case "StartDialog":
            StartDialog();
            break;
        case "LockTheBrake":
            GM.Instance.Player.car.brakeLock = true;
            break;
        default:
            break;
        }
  }

    protected void StartCountDown()
    {
        // Every driver needs a car here. NPC dash canvases are hidden, everyone is set to Ready,
        // and the current bet is copied into each result with its money cleared.
        foreach (Driver d in drivers)
        {
            if (d != GM.Instance.Player)
            {
                d.car.DashCanvas = false;
            }
            d.AI = AIMode.Ready;
            d.result.bet = bet;
            d.result.money = 0;
        }
        if (countdown > 0)
        {
            GM.Instance.AddHud("Countdown");
            string msg = Convert.ToString(countdown);
            GM.Instance.Event(GameEventType.RACE, "Countdown", msg);
        }
        else
        {
            GM.Instance.Event(GameEventType.RACE, "Start");
        }
        hintTimedOut = false;
        ShowHints();
        // The fourth argument is a 15-second delay. When it fires, the resulting hint_timeout sets
        // hintTimedOut and removes the hints.
        GM.Instance.Event(GameEventType.RACE, "hint_timeout", "", 15f);
    }

    private void ProcessUIEvent(string eventName, string data)
    {
        // The player's car is read once before the switch and may be null. The pitstop_done and
        // pitstop_tire branches check it for null.
        CarLogic playerCar = GM.Instance.Player.car;

    switch (eventName)
    {
        case "Camera":
            ShowHints();
            break;
        case "accept_race":
            // Accepted and Ready are broadcast first. Ready reaches ProcessEvent, which runs
            // InitRace before RaceReady sends the GetInCar events.
            GM.Instance.Event(GameEventType.RACE, "Accepted");
            GM.Instance.Event(GameEventType.RACE, "Ready");
            RaceReady();
            break;
        case "stop_race":
            GM.Instance.Event(GameEventType.RACE, "Stop");
            // The player's position is cleared before ApplyLastResult, and then every driver is
            // set to Finish.
            GM.Instance.Player.result.position = 0;
            if (updateResults)
            {
                GM.Instance.Player.ApplyLastResult(true);
            }
            SetAIMode(AIMode.Finish, AIMode.Finish);
            break;
        case "cancel_race":
            GM.Instance.Event(GameEventType.RACE, "Cancel");
            break;
        case "cancel_streetrace":
            GM.Instance.Player.AI = AIMode.Player;
            break;

        // playmode event for instantly start race with different bet
        case "accept_gold":
            // These three events only forward to SetMode and do not call AcceptRace.
            SetMode("gold");
            break;
        case "accept_silver":
            SetMode("silver");
            break;
        case "accept_bronze":
            SetMode("bronze");
            break;

        case "accept_practice":
            SetMode("practice");
            AcceptRace(0);
            break;
        //extended menu can send bet to Race
        case "accept_bet_high":
        case "accept_bet_med":
        case "accept_bet_low":
            // The event name itself is passed to SetMode so a derived class can set bet first,
            // because AcceptRace reads bet right after.
            SetMode(eventName);
            AcceptRace(bet);
            break;
        case "accept_race_prize":
            // A bet of -1 passes the balance check for any non-negative balance and is never
            // deducted.
            AcceptRace(-1);
            break;
        case "accept_bet":
            AcceptRace(bet);
            break;
        case "abort_to_lobby":
            GM.Instance.Event(GameEventType.RACE, "Lobby");
            break;

        case "pitstop_done":
            if( playerCar != null )
            {
                playerCar.ResetTireTemperature();
                // 80 matches the motor warm-up value that InitCar uses.
                playerCar.motor.temperature = 80;
            }
            GM.Instance.Player.AI = AIMode.Player;
            break;
        case "pitstop_refuel":
            GM.Instance.Event(GameEventType.UI, "Refuel_pit", pitMan);
            break;
        case "pitstop_tire":
            if (playerCar != null)
            {
                string[] tireIds = { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" };
                bool refilled = false;
                // A tire counts as refilled when its pressure differs from the default. The
                // message is sent once for each tire found, and because refilled never resets,
                // every tire after the first refill reports message.tire_set.
                foreach (string id in tireIds)
                {
                    Tire t = (Tire)playerCar.Get("Tire", id);
                    if (t != null)
                    {
                        if (t.CurrentPressure != t.DefaultPressure)
                        {
                            t.Refill();
                            refilled = true;
                        }
                        if (refilled)
                        {
                            GM.Instance.Message("message.tire_set");
                        }
                        else
                        {
                            GM.Instance.Message("message.tire_nothing");
                        }
                    }
                }
            }
            GM.Instance.Dialog(pitMan, "pitstop", true, 0.1f);
            break;
        case "pitstop_oil":
            // The missing oil is priced at its unit price. For example, with a maximum of 5, a
            // current amount of 3.5 and a price of 10, it fills 1.5 and costs 15, shown as "15.0".
            // If the balance is too low, the method returns right after reopening the pitstop
            // dialog.
            Oil oil = (Oil)GM.Instance.Player.car.Get("Oil", "Root");
            if (oil != null)
            {
                if (oil.Amount < oil.MaxAmount)
                {
                    float fillAmt = oil.MaxAmount - oil.Amount;
                    float cost = oil.price * fillAmt;
                    if (GM.Instance.Player.Balance < cost)
                    {
                        GM.Instance.Message("message.pitstop_nomoney");
                        GM.Instance.Dialog(pitMan, "pitstop", true, 0.1f);
                        return;
                    }
                    GM.Instance.Message("message.oil_filled");
                    oil.Amount += fillAmt;
                    GM.Instance.Player.Balance -= cost;
                    GM.Instance.DialogWithParam(pitMan, "pitstop_paidservice", string.Format("{0:F1}", cost) );
                }
                else
                {
                    GM.Instance.Message("message.oil_is_good");
                }
            }
            GM.Instance.Dialog(pitMan, "pitstop", true, 0.1f);
            break;
    }
  }

  /// <summary>
  /// If the balance covers newBet, the bet is stored, deducted when it is not negative, and
  /// accept_race is raised so the UI handler starts the race. Otherwise the bet is zeroed and a
  /// no-money dialog is shown, with a separate variant for street races.
  /// </summary>
  protected void AcceptRace( float newBet )
  {
        if (GM.Instance.Player.Balance >= newBet)
        {
            bet = newBet;
            if (bet >= 0)
            {
                GM.Instance.Player.Balance -= bet;
            }
            GM.Instance.Event(GameEventType.UI, "accept_race");
        }
        else
        {
            bet = 0;
            if (this.mode == Mode.STREETRACE)
            {
                GM.Instance.Dialog(GM.Instance.Player.Name, "player_nomoney_streetrace", true );
            }
            else
            {
                GM.Instance.Dialog(GM.Instance.Player.Name, "player_nomoney", true );
            }
        }
  }

  /// <summary>
  /// Drivers that are null or have no car are ignored. Because of the Contains check at the end, a
  /// repeated call refreshes the driver's settings without adding the driver twice to the list.
  /// </summary>
  public void AddDriver(Driver driver)
  {
     if (driver == null)
    {
        return;
    }
    if (driver.car == null)
    {
      return;
    }
    if ( driver != player )
    {
        // Only NPC cars are refueled here; the player's fuel is left as it is.
        driver.car.Refuel(0);
    }
    driver.car.SaveTemp();
    driver.result.Reset(this.name,mode);
    driver.result.numberOfLaps = numberOfLaps;
    driver.result.position = 0;
    if (driver.car != null)
    {
        driver.result.carName = driver.car.Model;
    }

    CarAI ai = driver.car.GetAI();
    // Streetraces are a special case for player's race.
    if (!(this.GetType() == typeof( StreetRace)) || !driver.isPlayer)
    {
      // The car is stopped until StartRace assigns Race or Player mode.
      driver.AI = AIMode.Stop;
    }

    // Skill maps to a speed factor: NONE and NOVICE give 0.6, AMATEUR 0.8, PRO 0.9 and REVHEAD 1,
    // while any other value keeps 1. The player always gets 1. For example, an AMATEUR with
    // aiSkillFactor 0.5 gets 0.4.
    float skillFactor = 1;
    switch (driver.Skill)
    {
    case DirtyRace.Driver.Skills.NONE:
    case DirtyRace.Driver.Skills.NOVICE:
        skillFactor = 0.6f;
        break;
    case DirtyRace.Driver.Skills.AMATEUR:
        skillFactor = 0.8f;
        break;
    case DirtyRace.Driver.Skills.PRO:
        skillFactor = 0.9f;
        break;
    case DirtyRace.Driver.Skills.REVHEAD:
        skillFactor = 1f;
        break;
    }

    if (driver.isPlayer)
    {
        skillFactor = 1;
    }
    else
    {
        skillFactor *= aiSkillFactor;
    }

    ai.npcSkill = skillFactor;

    // NPCs always follow waypoints, while the player follows waypoints2 when it exists.
    if (!driver.isPlayer)
    {
        ai.SetWaypoints(waypoints);
    }
    else if (waypoints2 != null)
    {
        ai.SetWaypoints(waypoints2);
    }
    else
    {
        ai.SetWaypoints(waypoints);
    }
    if (driver.car != null)
    {
        driver.car.gameObject.SetActive(true);
    }

    if (drivers != null && !drivers.Contains(driver))
    {
        drivers.Add(driver);
    }
  }

    /// <summary>
    /// Null entries in drivers are skipped.
    /// </summary>
    protected void SetAIMode(AIMode playerMode, AIMode npcMode)
    {
        for (int i = 0; i < drivers.Count; i++)
        {
            if (drivers[i] != null)
            {
                if (drivers[i].isPlayer)
                {
                    drivers[i].AI = playerMode;
                }
                else
                {
                    drivers[i].AI = npcMode;
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the current mission is exactly a RaceMission whose race equals the
    /// folder name and this object's name, cut at the first '(', joined by an underscore. For
    /// example, folder "Hills" and name "Sprint(Clone)" match "Hills_Sprint".
    /// </summary>
    protected bool IsRaceMission()
    {
        Mission mission = MissionControl.Instance.Mission;
        if (mission == null || mission.GetType() != typeof(RaceMission))
            return false;
        RaceMission rm = (RaceMission)mission;
        if (rm == null || (rm != null && rm.race != string.Format("{0}_{1}", this.folderName, this.name.Split('(')[0])))
        {
            return false;
        }
        return true;
    }

    public virtual Driver[] GetRaceResult()
    {
        // Save the player result, and get the results for the rest of the field
        List<Driver> result = new List<Driver>(drivers);
        // Only the copy is sorted, so drivers keeps its order. The driver objects are shared,
        // however, so the 1-based positions written below update every driver's result.
        result.Sort(new PositionComparer());
        for (int i = 0; i < result.Count; i++)
        {
            result[i].result.position = i + 1;
        }
        return result.ToArray();
    }

    /// <summary>
    /// Projects p0 onto the segment l1–l2 in the XZ plane and returns the point with y set to 0.
    /// perp lies on the perpendicular through p0, and u is where that perpendicular crosses the
    /// segment. A u outside 0..1 clamps to the nearer endpoint and returns false, and a zero-length
    /// segment also returns l1. Example: l1=(0,0,0), l2=(10,0,0), p0=(4,0,3) gives a denominator of
    /// 100, u=0.4 and p=(4,0,0).
    /// </summary>
    private bool getMidlinePosition(Vector3 l1, Vector3 l2, Vector3 p0, out Vector3 p)
    {
        bool b = false;

        Vector3 d1 = l1 - l2;
        Vector3 perp = p0 - new Vector3(-d1.z, 0f, d1.x);

        float m1 = l2.x - l1.x;
        float m2 = l2.z - l1.z;
        float n1 = perp.x - p0.x;
        float n2 = perp.z - p0.z;
        float denominator = n2 * m1 - n1 * m2;
        if (denominator == 0.0F)
        {
            p = l1;
            return b;
        }
        float u = ((perp.x - p0.x) * (l1.z - p0.z) - (perp.z - p0.z) * (l1.x - p0.x)) / denominator;
        if (u < 0.0F)
        {
            p = l1;
        }
        else if (u > 1.0F)
        {
            p = l2;
        }
        else
        {
            b = true;
            p = new Vector3(l1.x + (l2.x - l1.x) * u, 0f, l1.z + (l2.z - l1.z) * u);
        }
        return b;
    }

    /// <summary>
    /// Returns the squared distance from (x,y) to the segment (x1,y1)–(x2,y2), and callers pass X
    /// and Z. A zero-length segment measures to its first endpoint. Example: the segment
    /// (0,0)–(10,0) and the point (12,3) give param 1.2, which clamps to (10,0), so the result is 4
    /// + 9 = 13.
    /// </summary>
    private float dist3(float x1, float y1, float x2, float y2, float x, float y)
    {
        float A = x - x1;
        float B = y - y1;
        float C = x2 - x1;
        float D = y2 - y1;

        float dot = A * C + B * D;
        float len_sq = C * C + D * D;
        float param = -1;

        if (len_sq != 0.0f)
        {
            param = dot / len_sq;
        }

        float xx, yy;
        if (param < 0.0f)
        {
            xx = x1;
            yy = y1;
        }
        else if (param > 1.0f)
        {
            xx = x2;
            yy = y2;
        }
        else
        {
            xx = x1 + param * C;
            yy = y1 + param * D;
        }

        float dx = x - xx;
        float dy = y - yy;
        return dx * dx + dy * dy;
    }

    public void RemoveDrivers()
    {
		if (drivers != null && drivers.Count > 0)
        {
            foreach (Driver d in drivers)
            {
                // NPCs are handed back to GM, while the player stays in the world with checkpoint
                // progress reset.
                if (!d.isPlayer)
                {
                    GM.Instance.RemoveDriver(d);
                }
                else
                {
                    d.checkpointCount = 0;
                    // As AddDriver: a street race waiting in free drive does not take the player's car.
                    if (!(this.GetType() == typeof(StreetRace)))
                    {
                        d.AI = AIMode.Stop;
                    }
                }
            }
            drivers.Clear();
        }
    }

    public void Clear()
    {
        // The RaceCleanup hook runs first, while drivers is still populated. Unlike OnDisable,
        // this destroys the minimap's whole GameObject.
        RaceCleanup();
        if (minimap != null)
        {
            minimap.Clear();
            Destroy(minimap.gameObject);
            minimap = null;
        }
        RemoveDrivers();

        running = false;
    }

    public void SetRacePosition(int position, Driver driver)
    {
        // Positions are 1-based, and anything outside 1..startGrid.Count is ignored, so
        // StartPosition stays unchanged. The start grid must have been loaded.
        if (startGrid.Count < position || position < 1)
        {
            return;
        }

        driver.car.SetPosition(startGrid[position - 1].position, startGrid[position - 1].rotation, 0);
        driver.StartPosition = position;
    }

    public void SetParkingPosition(int position, Driver driver)
    {
        if( parkingGrid.Count < position || position < 1)
        {
            return;
        }
        // Only NPCs are moved to parking slots; the player's position is never changed here.
        if( !driver.isPlayer)
        {
            driver.SetPosition(parkingGrid[position - 1].position, parkingGrid[position - 1].rotation, 0);
        }
    }

    public void Kill()
    {
        destroyThis = true;
    }

    protected string TimeDiff2String(float d)
    {
        // Formats the absolute value and prefixes a sign, so -1.5 gives "-" followed by the
        // formatted 1.5, and 0 gets no sign. The text uses the shared stringBuilder.
        stringBuilder.Clear();
        stringBuilder.AppendTime( Mathf.Abs(d), true);
        if (d!= 0)
        {
            stringBuilder.Insert(0, d < 0 ? "-" : "+");
        }
        return stringBuilder.ToString();
    }

    public int GetStartLine()
    {
        // On a circuit the last checkpoint is the start/finish line, and on a stage it is the
        // first.
        if (this.trackType == TrackType.CIRCUIT)
        {
            return checkpoints.Count - 1;
        }
        return 0;
    }

    public int GetFirstCheckpoint()
    {
        // This is the checkpoint expected right after crossing the start line.
        if (this.trackType == TrackType.CIRCUIT)
        {
            return 0;
        }
        return 1;
    }

    public GameObject GetWaypoints()
    {
        return waypoints;
    }

    private float GetPositionOnTrack(Vector3 pos)
    {
        // Find the nearest segment
        float dist = float.MaxValue;
        // If Midline has fewer than two points, line stays -1.
        int line = -1;
        for (int i = 0; i < Midline.Count - 1; i++)
        {
            Vector3 p1 = Midline[i].position;
            Vector3 p2 = Midline[i + 1].position;
            float compDist = dist3(p1.x, p1.z, p2.x, p2.z, pos.x, pos.z);
            if (compDist < dist)
            {
                dist = compDist;
                line = i;
            }
        }
        // Circuits also test the closing segment from the last Midline point back to the first.
        if (this.trackType == TrackType.CIRCUIT)
        {
            Vector3 p1 = Midline[Midline.Count - 1].position;
            Vector3 p2 = Midline[0].position;
            float compDist = dist3(p1.x, p1.z, p2.x, p2.z, pos.x, pos.z);
            if (compDist < dist)
            {
                dist = compDist;
                line = Midline.Count - 1;
            }
        }
        Vector3 point = Vector3.zero;
        // Find nearest point on segment
        Vector3 l1 = Midline[line].position;
        Vector3 l2;
        if (line == Midline.Count - 1)
        {
            l2 = Midline[0].position;
        }
        else
        {
            l2 = Midline[line + 1].position;
        }
        getMidlinePosition(l1, l2, pos, out point);

        // The result adds the segment start's distance to the horizontal offset of the projected
        // point. For example, with Midline points at (0,0) at distance 0 and (10,0) at distance
        // 10, the position (4,3) gives 0 + 4 = 4.
        return Midline[line].distance + Vector2.Distance(new Vector2(l1.x, l1.z), new Vector2(point.x, point.z));
    }

    private void CalcMidlinePoints()
    {
        if (centerLine == null)
        {
            return;
        }
        List<Vector3> points = new List<Vector3>();
        foreach (Transform child in centerLine.transform)
        {
            points.Add(child.position);
        }

        // This sum of (x2 - x1)(z2 + z1) over the edges gives the winding direction of the centre
        // line; circuits include the closing edge. The same sum over the waypoints follows below,
        // and if the two signs differ the centre line is reversed to run in the waypoints'
        // direction. With no waypoints the second sum is 0, so a negative centre-line sum causes a
        // reversal.
        float averageTurnValue = 0;
        for (int i = 0; i < (this.trackType == TrackType.CIRCUIT ? points.Count : points.Count - 1); i++)
        {
            int j = (i + 1) % points.Count;
            averageTurnValue += (points[j].x - points[i].x) * (points[j].z + points[i].z);
        }
        bool isLeftTurnTrack = averageTurnValue >= 0;
        
        averageTurnValue = 0;
        List<Vector3> waypointPoints = new List<Vector3>();
        if (waypoints != null)
        {

            foreach (Transform child in waypoints.transform)
            {
                waypointPoints.Add(child.position);
            }
        }
        for (int i = 0; i < (this.trackType == TrackType.CIRCUIT ? waypointPoints.Count : waypointPoints.Count - 1); i++)
        {
            int j = (i + 1) % waypointPoints.Count;
            averageTurnValue += (waypointPoints[j].x - waypointPoints[i].x) * (waypointPoints[j].z + waypointPoints[i].z);
        }
        if ( (averageTurnValue >= 0) != isLeftTurnTrack)
        {
            points.Reverse();
        }
        

        // Midline is cleared before the size check, so fewer than two centre points leave it
        // empty.
        Midline.Clear();

        if (points == null || points.Count < 2)
        {
            return;
        }

        // A circuit starts at the last checkpoint projected onto its nearest centre segment, at
        // distance 0, and walks every centre point from there, wrapping around. It closes back on
        // the start point at maxPositionOnTrack. Four centre points therefore produce six
        // midpoints, with the first and last at the same place.
        if (this.trackType == TrackType.CIRCUIT)
        {
            Vector3 lastCheckpoint = checkpoints[checkpoints.Count-1].transform.position;
            int line = FindNearestLine(ref points, lastCheckpoint);
            Vector3 p1 = points[line];
            Vector3 p2;
            if (line == points.Count - 1)
            {
                p2 = points[0];
            }
            else
            {
                p2 = points[line + 1];
            }

            Vector3 point = Vector3.zero;
            getMidlinePosition(p1, p2, lastCheckpoint, out point);

            Midline.Add(new Midpoint(point, 0f));
            for (int i = 0; i < points.Count; i++)
            {
                Midpoint mp1 = Midline[i];
                Vector3 c1 = mp1.position;
                Vector3 c2 = points[(line + i + 1) % points.Count];
                float dist = mp1.distance + Vector2.Distance(new Vector2(c1.x, c1.z), new Vector2(c2.x, c2.z));
                Midline.Add(new Midpoint(c2, dist));
            }
            Midpoint lastp = Midline[Midline.Count - 1];
            Vector2 v1 = new Vector2(lastp.position.x, lastp.position.z);
            maxPositionOnTrack = (lastp.distance + Vector2.Distance(v1, new Vector2(point.x, point.z)));
            Midline.Add(new Midpoint(point, maxPositionOnTrack));
        }
        else
        {
            // A stage measures from the first centre point. The first and last checkpoints are
            // then inserted as extra midpoints, each carrying its own projected distance.
            Midline.Add(new Midpoint(points[0], 0f));
            for (int i = 0; i < points.Count-1; i++)
            {
                Midpoint lp = Midline[i];
                Vector3 c1 = lp.position;
                Vector3 c2 = points[(i + 1) % points.Count];
                float dist = lp.distance + Vector2.Distance(new Vector2(c1.x, c1.z), new Vector2(c2.x, c2.z));
                Midline.Add(new Midpoint(c2, dist));
            }

            // First Checkpoint
            Vector3 firstCheckpoint = checkpoints[0].transform.position;
            int line = FindNearestLine(ref points, firstCheckpoint);
            line += 1;
            Midline.Insert(line, new Midpoint(firstCheckpoint, GetPositionOnTrack(firstCheckpoint)));

            // Last Checkpoint
            Vector3 lastCheckpoint = checkpoints[checkpoints.Count - 1].transform.position;
            line = FindNearestLine(ref points, lastCheckpoint);
            // line+2 is one more than the index used above, to allow for the midpoint just
            // inserted.
            line += 2;
            Midline.Insert(line, new Midpoint(lastCheckpoint, GetPositionOnTrack(lastCheckpoint)));
        }
    }

    /// <summary>
    /// Returns i for the nearest segment points[i]–points[i+1]. Circuits include the segment from
    /// the last point back to the first, and if there are no segments the result is -1.
    /// </summary>
    private int FindNearestLine(ref List<Vector3> points, Vector3 point)
    {
        float dist = float.MaxValue;
        int line = -1;
        for (int i = 0; i < (this.trackType == TrackType.CIRCUIT ? points.Count : points.Count - 1); i++)
        {
            Vector3 l1 = points[i];
            Vector3 l2;
            if (i == points.Count - 1)
            {
                l2 = points[0];
            }
            else
            {
                l2 = points[i + 1];
            }
            float compDist = dist3(l1.x, l1.z, l2.x, l2.z, point.x, point.z);
            if (compDist < dist)
            {
                dist = compDist;
                line = i;
            }
        }
        return line;
    }

    //Draw the midline with gizmos for debugging
    private void OnDrawGizmos()
    {
        // In the editor, this draws a red sphere at the Midline start and green lines joining
        // consecutive points.
        if( Midline.Count == 0)
        {
            return;
        }
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(Midline[0].position, 0.5f);
        Gizmos.color = Color.green;
        for( int i = 0; i < Midline.Count - 1; i++)
        {
            Gizmos.DrawLine( Midline[i].position, Midline[i+1].position);
        }
    }
  }

}
