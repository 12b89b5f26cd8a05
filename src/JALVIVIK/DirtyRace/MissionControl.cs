/*
 * Keeps one shared mission manager that picks which mission to spawn, loads its prefab, records
 * how it ended and clears it again. SelectMission first resumes a mission saved by name. Otherwise
 * it offers the tutorial missions by game mode, then the untriggered mission with the highest
 * frequency, then a repeatable mission whose cooldown has passed and whose trigger count per
 * frequency is lowest. Mission lists, frequencies, cooldowns and limitations are read from
 * localisation keys. Init loads a mission and InitMission starts it; CompleteMission stores the
 * result in completedMissions, and RemoveMission destroys the object and saves the profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALVIVIK.Vehicle;
using UnityEngine;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
    public sealed class MissionControl
  {
    /// <summary>
    /// Created once when the class is first used; the private constructor makes this the only
    /// instance, which callers reach through Instance.
    /// </summary>
    private static readonly MissionControl instance = new MissionControl();
    /// <summary>
    /// Profile time when the last mission was completed; HasAvailableMission adds minCooldown days
    /// to it before it allows a non-tutorial mission.
    /// </summary>
    public double LastMissionTime;
    /// <summary>
    /// Days to wait after LastMissionTime, converted with GM.OneDay.
    /// </summary>
    private double minCooldown = 0f;
    /// <summary>
    /// Resources folder searched by Load; a mission named X comes from Prefabs/Missions/X.
    /// </summary>
    private const string missionPrefabPath = "Prefabs/Missions";
    /// <summary>
    /// Counts each mission started by SelectMission; direct calls to Load from elsewhere do not add
    /// to it.
    /// </summary>
    public int triggeredMissions;
    /// <summary>
    /// History keyed by mission name. Any entry counts as the mission having been triggered before,
    /// and an entry for FirstRaceMission marks the tutorials as done.
    /// </summary>
    public Dictionary<string, Mission.SaveData> completedMissions = new Dictionary<string, Mission.SaveData>();
    /// <summary>
    /// Raised by one for each completed race mission and lowered by one for any other result.
    /// </summary>
    public int raceMissionPoints;
    /// <summary>
    /// Raised by one for each completed dealer mission and lowered by one for any other result.
    /// </summary>
    public int dealerMissionPoints;

    /// <summary>
    /// Name of the mission that is loaded or should be resumed; empty means none. It is kept apart
    /// from activeMission so that SelectMission can load a saved name later.
    /// </summary>
    private string activeMissionName = "";
    /// <summary>
    /// Serialized mission state from the profile; Load uses it only when fromZero is false.
    /// </summary>
    private byte[] activeMissionData;
    private Mission activeMission;

    public static MissionControl Instance {
        get {
            return instance;
        }
    }

    private MissionControl() {
       //Load the mission from an empty state

      activeMission = null;
      activeMissionName = "";
      activeMissionData = null;
      // Game and UI events reach this object for as long as the singleton lives.
      GM.OnGameEvent += ProcessGameEvent;
      GM.OnUIEvent += ProcessUIEvent;
    }

    // Destructor
    ~MissionControl() {
        GM.OnGameEvent -= ProcessGameEvent;
        GM.OnUIEvent -= ProcessUIEvent;
    }

    /// <summary>
    /// With triggerNew false, only a mission name that is already stored is resumed, and no new
    /// mission is picked.
    /// </summary>
    public void Init(bool triggerNew = true) {
        SelectMission(triggerNew);
    }

    /// <summary>
    /// Destroys the loaded object but keeps activeMissionName and the saved bytes, so a later Init
    /// resumes the same mission through Load with fromZero false.
    /// </summary>
    public void Reset() {
      if(activeMission != null) {
            UnityEngine.Object.Destroy(activeMission.gameObject);
            activeMission = null;
      }
    }

    private void SelectMission(bool triggerNew = true) {
        // Nothing to do while a mission is already loaded.
        if(Mission != null) {
            return;
        }

        // A stored name with no loaded object means a mission saved in the profile should be
        // resumed with its saved data.
        if (activeMission != null || !string.IsNullOrEmpty(activeMissionName)) {
            // Load mission from the previously saved state
            if (activeMission != null) {
                return;
            }
            bool suc = Load(activeMissionName, false);
            if (!suc) {
                activeMissionName = "";
            }

            return;
        }

        // Load a new mission
        if(!triggerNew) {
            return;
        }

        // Stops while the cooldown since the last mission runs or no mission qualifies; before the
        // tutorials are done this check always passes.
        if (!HasAvailableMission()) {
            return;
        }

        //Load tutorial missions first
        if (!IsTutorialsCompleted()) {
              // Tutorials follow the current mode: ArriveMission while driving, MotelMission at
              // home, FirstRaceMission in the garage, each until it has an entry in
              // completedMissions. In any other mode nothing starts until the tutorials are done.
              if (!completedMissions.ContainsKey("ArriveMission") && GM.Instance.gameController.ActiveMode == GameController.Mode.DRIVE) {
                  Load("ArriveMission", true);
                  triggeredMissions++;
                  return;
              } else if(!completedMissions.ContainsKey("MotelMission") && GM.Instance.gameController.ActiveMode == GameController.Mode.HOME) {
                  Load("MotelMission", true);
                  triggeredMissions++;
                  return;
              } else if(!completedMissions.ContainsKey("FirstRaceMission") && GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE) {
                  Load("FirstRaceMission", true);
                  triggeredMissions++;
                  return;
              }
              return;
        }

        // Comma-separated list of candidate mission names, stored as a localisation string.
        string missionsString = I18nExtension.i18n("common.mission.missions");
        string[] missions = missionsString.Split(',');

        // Check out untriggered missions
        if(HasUntriggeredMission()) {
            List<string> loadableMissions = new List<string>();
            foreach (string mname in missions) {
                if (!completedMissions.ContainsKey(mname) &&  ValidateMission(mname)) {
                    loadableMissions.Add(mname);
                }
            }

            //find the mission with the highest frequency
            string selectedMission = "";
            int selectedMissionFrequency = 0;
            foreach (string mname in loadableMissions) {
                // Each frequency must be an integer string, because int.Parse throws on anything
                // else.
                int frequency = int.Parse(I18nExtension.i18n("mission." + mname + ".frequency"));
                // The strict greater-than keeps the earliest listed mission on ties; with
                // frequencies 3, 5, 5 the first 5 wins.
                if (frequency > selectedMissionFrequency) {
                    selectedMissionFrequency = frequency;
                    selectedMission = mname;
                }
            }

            //try to load a new mission
            if (!string.IsNullOrEmpty(selectedMission)) {
                Load(selectedMission, true);
                triggeredMissions++;
            }

            return;
        }

        // Check out triggerables
        if(HasRetriggerableMission()) {
            Dictionary<string, Mission.SaveData> loadableMissions = new Dictionary<string, Mission.SaveData>();

            foreach (string mname in missions) {
              if(completedMissions.ContainsKey(mname)) {
                  Mission.SaveData data = completedMissions[mname];

                  // Cooldown is in days and is parsed with the invariant culture, so a decimal
                  // point works under any locale; a value of -1 excludes the mission from
                  // repeating.
                  float cooldown = float.Parse(I18nExtension.i18n("mission."+mname+".cooldown"), CultureInfo.InvariantCulture);
                  if (cooldown == -1) {
                      continue;
                  }

                  // Skipped until cooldown days have passed since the last end; with cooldown 2
                  // and lastEnd T, the mission becomes eligible at T + 2*GM.OneDay.
                  if(cooldown*GM.OneDay + data.lastEnd > Profile.time) {
                      continue;
                  }

                  if (!ValidateMission(mname)) {
                    continue;
                  }

                  loadableMissions.Add(mname, data);
              }
            }
            
            //find the mission with the fewest triggers relative to its frequency
            string selectedMission = null;
            int selectedMissionFrequency = int.MaxValue;
            foreach (KeyValuePair<string, Mission.SaveData> pair in loadableMissions) {
                Mission.SaveData data = pair.Value;
                // Every recorded ending counts as a trigger, whatever its result.
                int triggers = data.successes + data.fails + data.timeouts + data.skips;
                int frequency = int.Parse(I18nExtension.i18n("mission."+pair.Key+".frequency"));

                // Integer division. With frequency 2, a mission with 5 triggers scores 2: it beats
                // one with 6 (score 3) and ties with one that has 4. On a tie the mission
                // enumerated first stays selected.
                if((triggers/frequency) < selectedMissionFrequency) {
                    selectedMissionFrequency = triggers/frequency;
                    selectedMission = pair.Key;
                }
            }

            //try to load a new mission
            if (!string.IsNullOrEmpty(selectedMission)) {
                Load(selectedMission, true);
                triggeredMissions++;
            }
            
        } 
    }

    /// <summary>
    /// Checks a mission's optional comma-separated limitations, each written as type:arg. A listed
    /// track that RaceManager reports as locked, or a skill above the profile's, makes the mission
    /// invalid. Unknown types, track names not listed here and entries without exactly one colon
    /// are ignored. A mission with no limitations key is always valid.
    /// </summary>
    private bool ValidateMission(string mission) {
        if(I18n.Instance.ContainsKey("mission."+mission+".limitations")) {

            string[] limitations = I18nExtension.i18n("mission."+mission+".limitations").Split(',');
            foreach(var limitation in limitations) {
                var res = limitation.Split(':');
                if(res.Length == 2) {
                    string type = res[0];
                    string arg = res[1];

                    switch(type) {
                        case "track":
                            switch(arg) {
                                case "BoodjaLake400":
                                case "Yanagin":
                                case "MountYanagin":
                                case "DoogaMine":
                                case "BulletRun":
                                case "Redland":
                                case "Gutta":
                                case "Imalona":
                                case "BoodjaLake800":
                                case "BoodjaLake1600":
                                    if(RaceManager.Instance.IsLocked(arg)) {
                                        return false;
                                    }
                                    break;
                            }
                            break;
                        case "skill":
                            // Unknown skill names fall back to level 1; amateur, pro and revhead
                            // map to 2, 3 and 4 and are compared with the profile skill cast to
                            // int.
                            int s = 1;
                            switch(arg) {
                                case "amateur":
                                    s = 2;
                                    break;
                                case "pro":
                                    s = 3;
                                    break;
                                case "revhead":
                                    s = 4;
                                    break;
                            }
                            if((int)Profile.Instance.skill < s) {
                                return false;
                            }
                            break;
                    }   
                }
            }


        }
        return true;
    }

    /// <summary>
    /// Starts the loaded mission and tells the UI to refresh; it has no effect when Init loaded
    /// nothing.
    /// </summary>
    public void InitMission() {
      if(activeMission != null) {
          activeMission.Init();
          GM.Instance.Event(GameEventType.UI, "mission_updated");
      }
    }

    /// <summary>
    /// Records a finished mission under its name, creating a zeroed record on the first finish. It
    /// then updates the point counters and either opens the info panel or removes the mission.
    /// </summary>
    public void CompleteMission(String mission, Mission.Result result) {
        Mission.SaveData data = completedMissions.ContainsKey(mission) ? completedMissions[mission] : new Mission.SaveData(
            0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED
        );

        data.lastResult = result;

        data.lastEnd = Profile.time;
        // Reads the start time from activeMission, so the mission must still be loaded when this
        // runs.
        data.lastBegin = activeMission.StartTime;

        // Only COMPLETED sets points to 1; every other result keeps -1, so a failed race mission
        // lowers raceMissionPoints by one.
        int points = -1;
        switch(result) {
            case Mission.Result.COMPLETED:
                data.successes++;
                points = 1;
            break;
            case Mission.Result.FAILED:
                data.fails++;
            break;
            case Mission.Result.SKIPPED:
                data.skips++;
            break;
            case Mission.Result.TIMEOUT:
                data.timeouts++;
            break;
        }

        completedMissions[mission] = data;

        if (activeMission != null) {
            Type t = activeMission.GetType();
            // Exact type match, so subclasses of RaceMission or DealerMission earn no points.
            if (t == typeof(RaceMission)) {
                raceMissionPoints += points;
            } else if (t == typeof(DealerMission)) {
                dealerMissionPoints += points;
            }
        }

        GM.Instance.Event(GameEventType.UI, "carlift_down");

        // When the mission shows its info at the end and the panel is not open, the panel is
        // opened; its OnDisable later calls RemoveMission once it sees the mission ended.
        // Otherwise the mission is removed below right away.
        if(missionInfo == null && this.Mission.infoAtEnd) {
            GM.Instance.Event(GameEventType.UI, "Show", "MissionInfo");
        }

        LastMissionTime = Profile.time;
        if (!this.Mission.infoAtEnd) {
            RemoveMission();
        }
    }

    /// <summary>
    /// Clears all active mission state and saves the profile so the cleared state is stored. While
    /// the tutorials are unfinished, it immediately picks and starts the next tutorial for the
    /// current mode.
    /// </summary>
    public void RemoveMission() {
      if(activeMission != null) {
          UnityEngine.Object.Destroy(activeMission.gameObject);
      }

      activeMission = null;
      activeMissionName = "";
      activeMissionData = null;

      Profile.Instance.Save();

      GM.Instance.Event(GameEventType.UI, "mission_updated", "", 1);

      if(!IsTutorialsCompleted()) {
          Init(true);
          InitMission();
      }
    }

    public string MissionName {
        get {
            return activeMissionName;
        }
        set {
            // A new non-empty name is ignored while a different name is set; an empty value always
            // clears the name.
            if(value.Length > 0 && activeMissionName.Length > 0 && activeMissionName != value) {
                return; // Only one mission at a time
            }

            activeMissionName = value;
        }
    }
    public byte[] MissionData {
        get {
            // With a loaded mission, its live state is serialized on every read; otherwise the
            // stored profile bytes are returned as they are.
            if(Instance.Mission != null) {
                return Instance.Mission.Save().Serialize();
            }
            return activeMissionData;
        }
        set {
            activeMissionData = value;
        }
    }
    public Mission Mission {
        get {
            return activeMission;
        }
    }

  public bool HasAvailableMission() {
    if (!IsTutorialsCompleted()) return true;
    if (LastMissionTime + minCooldown* GM.OneDay > Profile.time)
      return false;

    if (HasUntriggeredMission()) {
        return true;
    }
    if (HasRetriggerableMission()) {
        return true;
    }
    return false;
  }

  /// <summary>
  /// The tutorials count as done once FirstRaceMission has any record, whatever its result.
  /// </summary>
  public bool IsTutorialsCompleted() {
        return completedMissions.ContainsKey("FirstRaceMission");
  }

  private bool HasUntriggeredMission() {
      string missionsString = I18nExtension.i18n("common.mission.missions");
      string[] missions = missionsString.Split(',');
      foreach (string mname in missions) {
            if(!completedMissions.ContainsKey(mname) && ValidateMission(mname)) {
                return true;
            }
      }
      return false;
  }

  /// <summary>
  /// Uses the same cooldown and limitation checks as the repeat branch of SelectMission; keep the
  /// two in step, or SelectMission may find nothing after this returns true.
  /// </summary>
  private bool HasRetriggerableMission() {
      string missionsString = I18nExtension.i18n("common.mission.missions");
      string[] missions = missionsString.Split(',');

      foreach (string mname in missions) {
          if(completedMissions.ContainsKey(mname)) {


              Mission.SaveData data = completedMissions[mname];

              float cooldown = float.Parse(I18nExtension.i18n("mission."+mname+".cooldown"), CultureInfo.InvariantCulture);
              if(cooldown == -1) {
                  continue;
              }

              if(cooldown*GM.OneDay + data.lastEnd > Profile.time) {
                  continue;
              }

              if(!ValidateMission(mname)) {
                  continue;
              }

              return true;
          }
      }
      return false;
  }

  /// <summary>
  /// Instantiates Prefabs/Missions/name and makes its Mission component active. With fromZero false
  /// and saved bytes present, the bytes are deserialized into a VProp and passed to the mission's
  /// Load. Every failure clears the active mission and name and returns false, and destroys the new
  /// object when one was created.
  /// </summary>
  public bool Load(String name, bool fromZero = true) {
    if(name == null || name.Length == 0)
      return false;

    Mission m = null;
    // Looks at the first Mission found in the scene, only while playing, and destroys it unless it
    // is both named name and the active mission.
    Mission[] aobj = UnityEngine.Object.FindObjectsOfType<Mission>();
    if(aobj != null && aobj.Length > 0) {
      if(Application.isPlaying)
        m = aobj[0];
      if(m != null) {
        if(m.name != name || m != activeMission) {
          UnityEngine.Object.Destroy(m.gameObject);
        }
      }
    }
    string prefab = missionPrefabPath + "/" + name;
    GameObject mobj = null;

    try {
      // A missing prefab ends either in the null check below or in the outer catch.
      mobj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefab));
      if(mobj == null) {
        activeMission = null;
        activeMissionName = "";
        return false;
      }
      // Naming the object after the mission makes m.name match the key used in completedMissions
      // and MissionName.
      mobj.name = name;
      m = mobj.GetComponent<Mission>();
      if(m == null) {
        UnityEngine.Object.Destroy(mobj);
        activeMission = null;
        activeMissionName = "";
        return false;
      }
      if(fromZero)
        activeMissionData = null;
      
      if(activeMissionData != null && activeMissionData.Length > 0 && !fromZero) {
        try {
          VProp p = new VProp();
          p.Deserialize(activeMissionData);
          if(!m.Load(p)) {
            UnityEngine.Object.Destroy(mobj);
            activeMission = null;
            activeMissionName = "";
            return false;
          }
        }
        catch(Exception) {
          UnityEngine.Object.Destroy(mobj);
          activeMission = null;
          activeMissionName = "";
          return false;
        }
      }
      activeMission = m;
      activeMissionName = m.name;
      return true;
    }
    catch(Exception) {
      activeMission = null;
      activeMissionName = "";
      return false;
    }
  }

  /// <summary>
  /// Exact type comparison, so a subclass of the given type does not match.
  /// </summary>
  public static bool ActiveMissionTypeIs(Type type) {
    if(Instance.Mission == null)
      return false;
    return type == Instance.Mission.GetType();
  }

    /// <summary>
    /// Works only in the garage. An accepted mission gets its info panel; FirstRaceMission gets it
    /// only after its info was shown once. With no mission, the dialog is cleared and a mission is
    /// picked and started.
    /// </summary>
    public void MissionInfoPressed() {
      if(GM.Instance.gameController.ActiveMode != GameController.Mode.GARAGE) {
          return;
      }
      if(Mission != null) {
          if(Mission.Accepted && (Mission.name != "FirstRaceMission" || (Mission.name == "FirstRaceMission" && Mission.InfoShown))) {
            GM.Instance.Event(GameEventType.UI, "Show", "MissionInfo");
          }
      }
      else {
        GM.Instance.DialogClear();
        this.Init();
        this.InitMission();
      }
    }

    /// <summary>
    /// Set by the MissionInfo panel in Awake and cleared in its OnDisable; null means the panel is
    /// not open.
    /// </summary>
    public MissionInfo missionInfo = null;

    private void ProcessUIEvent(string eventName, string data) {
        if(eventName == "mission_info") {
            MissionInfoPressed();
        } else {
            // Every UI event other than mission_info is passed on to Job.
            Job.ProcessUIEvent(eventName, data);
        }
    }

    /// <summary>
    /// Buying petrol stores a PetrolMission record that ends now, so the mission counts as
    /// triggered before and its cooldown runs from this moment.
    /// </summary>
    private void ProcessGameEvent(string eventName, string data) { 
        if(eventName == "petrol_purchased") {
            Mission.SaveData petrolData = new Mission.SaveData(
                0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED
            );
            petrolData.lastEnd = Profile.time;
            completedMissions["PetrolMission"] = petrolData;
        } 
    }

    } // class
}
