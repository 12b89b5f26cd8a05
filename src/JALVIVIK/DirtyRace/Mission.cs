/*
 * Runs a mission as a persistent component that steps through a list of MissionState steps one at
 * a time from Update, and forwards UI, game, race and car events from GM to whichever step is
 * active. Accept credits the start money and sets the start time, which in turn derives the expiry
 * and cooldown from localized keys. Finish decides the outcome, pays the finish money and reports
 * a Result to MissionControl. Save and Load round-trip progress through a VProp, packing
 * semaphores and opponents into comma-separated strings. Derived classes supply IsMissionComplete
 * and the steps, and Init must move stateId off -1 before Update runs any step.
 */
namespace JALVIVIK.DirtyRace
{
using System;
using System.Collections.Generic;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;

public abstract class Mission : MonoBehaviour
{
	public enum TaskState
	{
		UNFINISHED,
		DONE,
		FAILED,
	}

	public enum Result
	{
		UNFINISHED,
		COMPLETED,
		FAILED,
		SKIPPED,
		TIMEOUT
	}

	/// <summary>
	/// Outcome counters plus the last begin and end times and last result; the constructor takes
	/// the times as floats, stores them in double fields, and defaults lastResult to FAILED.
	/// </summary>
	public class SaveData
	{
		public int successes;
		public int fails;
		public int skips;
		public int timeouts;
		public double lastBegin;
		public double lastEnd;
		public Result lastResult;

		public SaveData(int scs = 0, int fl = 0, int sk = 0, int to = 0, float lbegin = 0f, float lend = 0f, Result res = Result.FAILED)
		{
			successes = scs;
			fails = fl;
			skips = sk;
			timeouts = to;
			lastBegin = lbegin;
			lastEnd = lend;
			lastResult = res;
		}
	}

	/// <summary>
	/// Named entry with a TaskState, used as the element type returned by GetTasklist.
	/// </summary>
	public class Task
	{
		public string name;
		public TaskState state;

		public Task(string tn, TaskState st)
		{
			name = tn;
			state = st;
		}
	}

	public static float payoutFactor = 1f;

	public float requestedRacePoints = 0f;
	public string[] requiredCars;
	public string[] requiredParts;
	public float startMoney;
	public float finishMoney;
	public float timeLimitInDays;
	public float coolDown;
	private string[] limitations;
	private double startTime;
	private double endTime;
	/// <summary>
	/// A value of 0 means not yet computed, and the ExpirationTime getter then calls SetExpiry.
	/// </summary>
	private double expirartionTime;
	private bool accepted;
	[HideInInspector]
	public string activeCarLicense;
	private bool infoShown;
	protected GameController gameController;
	/// <summary>
	/// lastStateId trails stateId, and Update compares the two to notice a step change; both start
	/// at -1, meaning no step.
	/// </summary>
	protected int lastStateId;
	protected int stateId;
	protected List<MissionState> states;
	protected MissionControl mc;
	protected Driver player;
	public Driver[] opponents;
	public bool skipLobby;
	private bool paid;
	private Dictionary<int, VProp> tempSave;

	public string client = "";
	public string requestedBrand = "";
	public bool infoAtEnd = true;
	[HideInInspector]
	public string missionCar = "";
	public string deliverPoi = "";
	public Driver.CarType carTypeForEvent = Driver.CarType.OFFROAD;
	/// <summary>
	/// Update does nothing on any frame where this timer's Tick returns true.
	/// </summary>
	private VTimer timer = new VTimer(20);
	/// <summary>
	/// Keyed progress flags that are saved as "key:value" pairs and restored by Load.
	/// </summary>
	protected Dictionary<string, TaskState> semaphores = new Dictionary<string, TaskState>();

	public abstract TaskState IsMissionComplete();

	public string[] Limitations
	{
		get { return limitations; }
		set { limitations = value; }
	}

	/// <summary>
	/// Setting the start time also rereads the time limit and cooldown; with a start of 1000 and a
	/// limit of 2, the expiry becomes 1000 + 2 × GM.OneDay.
	/// </summary>
	public double StartTime
	{
		get { return startTime; }
		set
		{
			startTime = value;
			SetExpiry();
		}
	}

	public double EndTime
	{
		get { return endTime; }
		set { endTime = value; }
	}

	public double ExpirationTime
	{
		get
		{
			// The getter calls SetExpiry again on every read while the value is still 0, such as
			// when there is no time limit.
			if (expirartionTime == 0d)
			{
				SetExpiry();
			}
			return expirartionTime;
		}
		set { expirartionTime = value; }
	}

	public bool Accepted
	{
		get { return accepted; }
	}

	public double TotalTime
	{
		get
		{
			// An endTime of 0 means the mission is still running, so the elapsed time is measured
			// up to the current Profile.time.
			if (endTime == 0d)
			{
				return Profile.time - startTime;
			}
			return endTime - startTime;
		}
	}

	public bool InfoShown
	{
		get { return infoShown; }
		set { infoShown = value; }
	}

	private bool HasActiveState
	{
		// Guards every states[stateId] access against the -1 sentinel used before Init and against
		// an index past the end of the list.
		get { return states != null && stateId >= 0 && stateId < states.Count; }
	}

	protected virtual void Awake()
	{
		// The mission object survives scene loads, so its state and event subscriptions persist
		// between the garage and races.
		DontDestroyOnLoad(transform.gameObject);
		states = new List<MissionState>();
		stateId = -1;
		lastStateId = -1;
		player = GM.Instance.Player;
		mc = MissionControl.Instance;
		gameController = GM.Instance.gameController;
		string limitationsKey = string.Format("mission.{0}.limitations", name);
		// Limitations are read only when the localized key exists, and are split on commas;
		// otherwise the field stays unset.
		if (I18n.Instance.ContainsKey(limitationsKey))
		{
			Limitations = I18nExtension.i18n(limitationsKey).Split(',');
		}
		SetClient();
	}

	protected virtual void Start()
	{
	}

	protected virtual void OnEnable()
	{
		// These subscriptions are paired with the removals in OnDisable, so a disabled mission
		// gets no events and re-enabling it does not double the handlers.
		GM.OnUIEvent += ProcessUIEvent;
		GM.OnGameEvent += ProcessGameEvent;
		GM.OnRaceEvent += ProcessRaceEvent;
		GM.OnCarEvent += ProcessCarEvent;
	}

	protected virtual void OnDisable()
	{
		GM.OnUIEvent -= ProcessUIEvent;
		GM.OnGameEvent -= ProcessGameEvent;
		GM.OnRaceEvent -= ProcessRaceEvent;
		GM.OnCarEvent -= ProcessCarEvent;
	}

	protected virtual void Update()
	{
		// Zero delta time, as when the game is paused, skips all step processing for the frame.
		if (Time.deltaTime == 0f)
		{
			return;
		}
		if (timer.Tick())
		{
			return;
		}
		if (!HasActiveState)
		{
			return;
		}
		MissionState state = states[stateId];
		// If the step is unchanged, it either advances, finishes or updates; if the step changed,
		// the previous step is exited and the new one entered.
		if (lastStateId == stateId)
		{
			if (state.IsComplete)
			{
				// Compares the step's own Id with the last index; with 3 steps, Ids 0 and 1
				// advance and Id 2 calls Finish. Finish sets paid only on DONE, so otherwise it is
				// retried on later ticks.
				if (state.Id < states.Count - 1)
				{
					// The incremented id differs from lastStateId, so on the next processed frame
					// the branch below runs OnEnter for the new step.
					stateId++;
					Profile.Instance.Save();
				}
				else if (!paid)
				{
					Finish(false);
				}
			}
			else
			{
				state.OnUpdate(gameController.ActiveMode);
			}
		}
		else
		{
			if (lastStateId >= 0 && lastStateId < states.Count)
			{
				MissionState lastState = states[lastStateId];
				// A step that reports itself finished is not exited again; otherwise it gets
				// OnExit and any open dialog is cleared before the next step's OnEnter.
				if (lastState != null && !lastState.IsFinished)
				{
					lastState.OnExit(gameController.ActiveMode);
					DialogClear(0f);
				}
			}
			state.OnEnter(gameController.ActiveMode);
			lastStateId = stateId;
		}
	}

	public virtual void Init()
	{
		// Only a negative id is reset, so a stateId restored by Load is kept.
		if (stateId < 0)
		{
			stateId = 0;
		}
	}

	public virtual void Accept()
	{
		Profile.Instance.AddAction(string.Format("Accepted mission {0}", name), null);
		// Goes through the StartTime property so that the expiry is recomputed from the new start.
		StartTime = Profile.time;
		// Clearing endTime makes TotalTime count live time again.
		endTime = 0d;
		player.Balance += startMoney;
		SetAccepted();
	}

	public void SetAccepted()
	{
		accepted = true;
	}

	private void SetClient()
	{
		string customerKey = string.Format("mission.{0}.customer", name);
		// Without a localized customer list, the client falls back to "charlie".
		if (!I18n.Instance.ContainsKey(customerKey))
		{
			client = "charlie";
			return;
		}
		string[] customers = I18nExtension.i18n(customerKey).Split(',');
		if (customers.Length == 0)
		{
			client = "charlie";
		}
		else if (customers.Length == 1)
		{
			client = customers[0];
		}
		else
		{
			// Random.Range with integer bounds excludes the upper bound, so for "a,b,c" it picks
			// index 0, 1 or 2.
			client = customers[UnityEngine.Random.Range(0, customers.Length)];
		}
	}

	private void SetExpiry()
	{
		// Parsed with the invariant culture, so "1.5" reads the same in every locale; a missing or
		// unparsable value gives a 1-day limit.
		if (!float.TryParse(I18nExtension.i18n(string.Format("mission.{0}.timelimit", name)), NumberStyles.Float, CultureInfo.InvariantCulture, out timeLimitInDays))
		{
			timeLimitInDays = 1f;
		}
		// A limit of 0 and the mission named PetrolMission leave the expiry unchanged; a limit of
		// 0.5 gives startTime + 0.5 × GM.OneDay.
		if (name != "PetrolMission" && timeLimitInDays != 0f)
		{
			expirartionTime = startTime + GM.OneDay * timeLimitInDays;
		}
		// The cooldown falls back to 1 when the key is missing or unparsable.
		if (!float.TryParse(I18nExtension.i18n(string.Format("mission.{0}.cooldown", name)), NumberStyles.Float, CultureInfo.InvariantCulture, out coolDown))
		{
			coolDown = 1f;
		}
	}

	/// <summary>
	/// Checks run in a fixed order: DONE wins over cancel, cancel over expiry, and expiry over
	/// FAILED. An UNFINISHED mission that is neither cancelled nor expired reports nothing and
	/// returns false. Only DONE pays finishMoney and sets paid.
	/// </summary>
	public virtual bool Finish(bool cancel = false)
	{
		bool completed = false;
		// The reported name is that of MissionControl's current mission, not this object's name.
		string missionName = mc.Mission.name;
		TaskState state = IsMissionComplete();
		if (state == TaskState.DONE)
		{
			paid = true;
			Profile.Instance.AddAction(string.Format("Completed mission {0} ", missionName), null);
			MissionControl.Instance.CompleteMission(missionName, Result.COMPLETED);
			player.Balance += finishMoney;
			completed = true;
		}
		else if (cancel)
		{
			// The log says "Cancelled" for an accepted mission and "Rejected" for one never
			// accepted.
			Profile.Instance.AddAction(string.Format("{0} mission {1} ", accepted ? "Cancelled" : "Rejected", missionName), null);
			MissionControl.Instance.CompleteMission(missionName, Result.SKIPPED);
		}
		else if (Profile.time >= ExpirationTime)
		{
			Profile.Instance.AddAction(string.Format("Expired mission {0} ", missionName), null);
			MissionControl.Instance.CompleteMission(missionName, Result.TIMEOUT);
		}
		else if (state == TaskState.FAILED)
		{
			Profile.Instance.AddAction(string.Format("Failed mission {0} ", missionName), null);
			MissionControl.Instance.CompleteMission(missionName, Result.FAILED);
		}
		return completed;
	}

	public virtual void Cancel()
	{
		Finish(true);
	}

	private void ProcessUIEvent(string eventName, string data)
	{
		// The built-in help and cancel handling runs first, and every UI event is still forwarded
		// to the active step afterwards; cancel needs an accepted mission.
		if (eventName == "mission_help")
		{
			Help();
		}
		else if (eventName == "mission_cancel" && accepted)
		{
			Cancel();
		}
		if (HasActiveState)
		{
			states[stateId].OnEvent(GameEventType.UI, eventName, data);
		}
	}

	private void ProcessGameEvent(string eventName, string data)
	{
		switch (eventName)
		{
			case "EnteredToGarage":
				// Entering the garage triggers a progress check for accepted missions except
				// PetrolMission, while the explicit check request is ignored once the mission has
				// been paid.
				if (accepted && name != "PetrolMission")
				{
					CheckProgress();
				}
				break;
			case "CheckMissionProgress":
				if (accepted && !paid)
				{
					CheckProgress();
				}
				break;
		}
		if (HasActiveState)
		{
			states[stateId].OnEvent(GameEventType.GAME, eventName, data);
		}
	}

	private void CheckProgress()
	{
		// Progress is settled only while the game is in GARAGE mode.
		if (GM.Instance.gameController.ActiveMode != GameController.Mode.GARAGE)
		{
			return;
		}
		// Finishes once the mission reports DONE or FAILED, or on timeout; the timeout counts only
		// with a positive limit and outside debug mode.
		if (IsMissionComplete() != TaskState.UNFINISHED || (timeLimitInDays > 0f && !Profile.Instance.DebugMode && Profile.time >= ExpirationTime))
		{
			Finish(false);
		}
	}

	private void ProcessRaceEvent(string eventName, string data)
	{
		if (HasActiveState)
		{
			states[stateId].OnEvent(GameEventType.RACE, eventName, data);
		}
	}

	private void ProcessCarEvent(string eventName, string data)
	{
		if (HasActiveState)
		{
			states[stateId].OnEvent(GameEventType.CAR, eventName, data);
		}
	}

	public void Dialog(string dialogId, bool translate = true, float delay = 0f, string speeker = "charlie")
	{
		// Untranslated text is escaped before it is passed on; the speaker key resolves to a
		// localized driver name.
		if (!translate)
		{
			dialogId = I18nExtension.escape(dialogId);
		}
		GM.Instance.Dialog(I18nExtension.i18n(string.Format("drivers.{0}.name", speeker)), dialogId, translate, delay);
	}

	public void SpeechBubble(string text, float delay = 0f, string speeker = "charlie")
	{
		string data = string.Format("{0},{1}", I18nExtension.i18n(string.Format("drivers.{0}.name", speeker)), I18nExtension.escape(text));
		GM.Instance.Event(GameEventType.UI, "Mission", data, delay);
	}

	public void Dialog(string text, string answer, string answer_event, float delay = 0f, string speeker = "charlie")
	{
		// The "Mission" UI event payload is comma-separated: speaker name, escaped text, then
		// answer label and event name, inserted as given.
		string data = string.Format("{0},{1},{2},{3}", I18nExtension.i18n(string.Format("drivers.{0}.name", speeker)), I18nExtension.escape(text), answer, answer_event);
		GM.Instance.Event(GameEventType.UI, "Mission", data, delay);
	}

	public void Dialog(string text, string answerA, string answerA_event, string answerB, string answerB_event, float delay = 0f, string speeker = "charlie")
	{
		// Same layout as the single-answer form, with a second label and event pair appended.
		string data = string.Format("{0},{1},{2},{3},{4},{5}", I18nExtension.i18n(string.Format("drivers.{0}.name", speeker)), I18nExtension.escape(text), answerA, answerA_event, answerB, answerB_event);
		GM.Instance.Event(GameEventType.UI, "Mission", data, delay);
	}

	public void DialogClear(float delay = 0f)
	{
		GM.Instance.DialogClear(delay);
	}

	public void Subtitle(string key, float time)
	{
		// The payload is "key,time", for example "intro,3" for key intro shown for 3.
		GM.Instance.Event(GameEventType.UI, "Subtitle", string.Format("{0},{1}", key, time), 0f);
	}

	/// <summary>
	/// Permission hooks from here on allow everything by default, and the dialog flags are unused
	/// at this level; derived missions override them.
	/// </summary>
	public virtual bool AllowButtons()
	{
		return true;
	}

	public virtual bool AllowPartToRemove(VComp comp, bool dialog = false)
	{
		return true;
	}

	public virtual bool AllowPartToFix(VComp comp, bool dialog = false)
	{
		return true;
	}

	public virtual bool AllowToBuy(Ad ad, bool dialog = false)
	{
		return true;
	}

	public virtual bool AllowToSell(CarLogic car, bool dialog = false)
	{
		return true;
	}

	public virtual bool AllowToSell(VComp comp, bool dialog = false)
	{
		return true;
	}

	public virtual string GetRaceEvent()
	{
		return null;
	}

	public virtual bool IsPractice()
	{
		return false;
	}

	public virtual void Help()
	{
		if (HasActiveState)
		{
			states[stateId].Help();
		}
	}

	public virtual bool Load(VProp newProp)
	{
		// Props belonging to another mission, matched by game object name, are rejected; for each
		// key below, a missing key keeps the current value.
		if (newProp.GetString("name", "") != gameObject.name)
		{
			return false;
		}
		accepted = newProp.GetBool("accepted", accepted);
		// startTime may be stored as a Float or a Double, so the stored type is checked; going
		// through StartTime recomputes the expiry from the loaded start.
		if (newProp.GetTypeOfProp("startTime") == BinaryTypes.Float)
		{
			StartTime = newProp.GetFloat("startTime", (float)startTime);
		}
		else
		{
			StartTime = newProp.GetDouble("startTime", startTime);
		}
		if (newProp.GetTypeOfProp("endTime") == BinaryTypes.Float)
		{
			endTime = newProp.GetFloat("endTime", (float)endTime);
		}
		else
		{
			endTime = newProp.GetDouble("endTime", endTime);
		}
		stateId = newProp.GetInt("stateId", stateId);
		missionCar = newProp.GetString("missionCar", missionCar);
		client = newProp.GetString("client", client);
		finishMoney = newProp.GetFloat("finishmoney", finishMoney);
		deliverPoi = newProp.GetString("deliverPoi", deliverPoi);
		requestedBrand = newProp.GetString("requestedBrand", requestedBrand);
		requestedRacePoints = newProp.GetFloat("requestedRacePoints", requestedRacePoints);

		string semaphoreData = newProp.GetString("semaphores", "");
		// Semaphores are replaced only when saved data is present. The format is "key:int,…"; Add
		// throws on a repeated key and int.Parse throws on a malformed value.
		if (!string.IsNullOrEmpty(semaphoreData))
		{
			semaphores.Clear();
			foreach (string entry in semaphoreData.Split(','))
			{
				string[] pair = entry.Split(':');
				semaphores.Add(pair[0], (TaskState)int.Parse(pair[1]));
			}
		}

		string opponentData = newProp.GetString("opponents", "");
		List<Driver> loadedOpponents = new List<Driver>();
		// Opponents are rebuilt as new Driver objects from their ids; with no saved list, the
		// existing opponents stay.
		if (!string.IsNullOrEmpty(opponentData))
		{
			string[] ids = opponentData.Split(',');
			if (ids.Length != 0)
			{
				foreach (string id in ids)
				{
					loadedOpponents.Add(new Driver(id, false, carTypeForEvent));
				}
				opponents = loadedOpponents.ToArray();
			}
		}
		carTypeForEvent = (Driver.CarType)newProp.GetInt("cartype", (int)carTypeForEvent);
		return true;
	}

	public virtual VProp Save()
	{
		VProp prop = new VProp();
		prop.SetBool("accepted", accepted);
		// Times are always written as Double, which Load accepts through its type check.
		prop.SetDouble("startTime", startTime);
		prop.SetDouble("endTime", endTime);
		prop.SetString("client", client);
		prop.SetString("name", gameObject.name);
		prop.SetFloat("finishmoney", finishMoney);
		prop.SetString("deliverPoi", deliverPoi);
		prop.SetString("requestedBrand", requestedBrand);
		prop.SetFloat("requestedRacePoints", requestedRacePoints);
		prop.SetInt("stateId", stateId);
		prop.SetString("missionCar", missionCar);

		string semaphoreData = "";
		foreach (string key in semaphores.Keys)
		{
			// Joins pairs with commas; with gate DONE and fuel UNFINISHED this gives
			// "gate:1,fuel:0", following the enum order.
			string format = string.IsNullOrEmpty(semaphoreData) ? "{0}:{1}" : ",{0}:{1}";
			semaphoreData += string.Format(format, key, ((int)semaphores[key]).ToString());
		}
		prop.SetString("semaphores", semaphoreData);

		// The opponents key is written only when there is at least one opponent, giving a string
		// of ids joined by commas.
		if (opponents != null && opponents.Length != 0)
		{
			string opponentData = "";
			foreach (Driver opponent in opponents)
			{
				opponentData += opponentData.Length == 0 ? "" : ",";
				opponentData += opponent.Id;
			}
			prop.SetString("opponents", opponentData);
		}
		prop.SetInt("cartype", (int)carTypeForEvent);
		return prop;
	}

	public void EnableGarageButtons(float delay)
	{
		// Invoke by name calls the parameterless overload after the delay; the same applies to the
		// disable version below.
		Invoke("EnableGarageButtons", delay);
	}

	public void DisableGarageButtons(float delay)
	{
		Invoke("DisableGarageButtons", delay);
	}

	public void EnableGarageButtons()
	{
		// Everything is enabled first, and five buttons are then disabled again with the newspaper
		// flashing, so the order of these calls sets the final state.
		SetGarageButtons(true);
		string action = "button_disable";
		SetButton(action, "MainIcon_Parking", 0f);
		SetButton(action, "MainIcon_Repair", 0f);
		SetButton(action, "MainIcon_Map", 0f);
		SetButton(action, "MainIcon_ExitGarage", 0f);
		SetButton(action, "Button_Car", 0f);
		FlashButton("MainIcon_Newspaper", 0f, true);
	}

	public void DisableGarageButtons()
	{
		SetGarageButtons(false);
	}

	public void SetGarageButtons(bool enable)
	{
		string action = enable ? "button_enable" : "button_disable";
		SetButton(action, "MainIcon_Newspaper", 0f);
		SetButton(action, "MainIcon_Storage", 0f);
		SetButton(action, "MainIcon_Parking", 0f);
		SetButton(action, "MainIcon_Repair", 0f);
		SetButton(action, "MainIcon_Map", 0f);
		SetButton(action, "MainIcon_Walk", 0f);
		SetButton(action, "MainIcon_ExitGarage", 0f);
		SetButton(action, "Button_Car", 0f);
		SetButton(action, "ServiceIconBack", 0f);
		SetButton(action, "ServiceIconLift", 0f);
		SetButton(action, "ServiceIconIgnition", 0f);
		SetButton(action, "ServiceIconLight", 0f);
		SetButton(action, "ServiceIconNewspaper", 0f);
		SetButton(action, "ServiceIconStorage", 0f);
		SetButton(action, "ServiceIconFuel", 0f);
		SetButton(action, "ServiceIconAir", 0f);
		SetButton(action, "ServiceIconOil", 0f);
		SetButton(action, "ServiceIconWater", 0f);
		SetButton(action, "ServiceIconWash", 0f);
		SetButton(action, "ServiceIconHammer", 0f);
		SetButton(action, "ServiceIconBattery", 0f);
		SetButton(action, "ServiceIconSpark", 0f);
		SetButton(action, "ServiceIconPaint", 0f);
	}

	public void SetButton(string action, string buttonName, float delay = 0f)
	{
		// Each button change is posted as a UI event whose name is the action and whose data is
		// the button name.
		GM.Instance.Event(GameEventType.UI, action, buttonName, delay);
	}

	public void EnableButton(string name, float delay = 0f, bool enable = true)
	{
		SetButton(enable ? "button_enable" : "button_disable", name, delay);
	}

	public void FlashButton(string name, float delay = 0f, bool flash = true)
	{
		SetButton(flash ? "button_flash" : "button_no_flash", name, delay);
	}

	public void SetSemaphoreValue(string key, TaskState state)
	{
		semaphores[key] = state;
	}

	public TaskState GetSemaphoreValue(string key)
	{
		// A missing key reads as FAILED, not UNFINISHED.
		if (semaphores.ContainsKey(key))
		{
			return semaphores[key];
		}
		return TaskState.FAILED;
	}

	public void ShowButton(string name, float delay = 0f, bool show = true)
	{
		SetButton(show ? "button_show" : "button_hide", name, delay);
	}

	protected bool CheckPlayerCars()
	{
		if (requiredCars == null || requiredCars.Length == 0)
		{
			return true;
		}
		foreach (string requiredCar in requiredCars)
		{
			string carName = "";
			// Each entry is dot-separated and its second segment is the car name, so "x.rally"
			// checks "rally"; an entry without a dot checks an empty name. Owning any one listed
			// car is enough.
			string[] parts = requiredCar.Split('.');
			if (parts != null && parts.Length > 1)
			{
				carName = parts[1];
			}
			if (player.HasCar(carName))
			{
				return true;
			}
		}
		return false;
	}

	public virtual Task[] GetTasklist()
	{
		return null;
	}

	public string GetDescriptionTitle()
	{
		return I18nExtension.i18n(string.Format("mission.{0}.descriptiontitle", GetTemplateKey()));
	}

	public virtual string GetDescription()
	{
		return I18nExtension.i18n(string.Format("mission.{0}.description", GetTemplateKey()));
	}

	public virtual string GetClient()
	{
		return client;
	}

	public virtual string GetPrize(bool withCurrency = false)
	{
		if (withCurrency)
		{
			return I18n.Currency(finishMoney, false);
		}
		return I18n.Number(finishMoney, false);
	}

	public virtual string GetNumberplate()
	{
		return activeCarLicense;
	}

	public virtual string GetTimeLimit()
	{
		// A limit of 0 or -1 shows no deadline.
		if (timeLimitInDays == 0f || timeLimitInDays == -1f)
		{
			return "--";
		}
		if (expirartionTime < Profile.time)
		{
			return I18nExtension.i18n("mission.info.expired");
		}
		// Below one day left, the text shows whole hours, and below one hour it shows last-minutes
		// text; 5.7 hours left shows 5, and 30 hours left falls through to floor(30/24) = 1 day.
		if (expirartionTime - GM.OneDay < Profile.time)
		{
			if (ExpirationTime - GM.OneHour < Profile.time)
			{
				return I18nExtension.i18n("mission.info.timelimitlastminutes");
			}
			double hours = Math.Floor((expirartionTime - Profile.time) / GM.OneHour);
			return I18nExtension.i18n("mission.info.timelimithours").Replace("[limit]", hours.ToString());
		}
		double days = Math.Floor((expirartionTime - Profile.time) / GM.OneDay);
		return I18nExtension.i18n("mission.info.timelimit").Replace("[limit]", days.ToString());
	}

	public bool HasHelp()
	{
		// Bounds-checked by hand, because help is requested from UI code that may run before Init.
		if (stateId == -1 || states.Count <= stateId)
		{
			return false;
		}
		return states[stateId].HasHelp();
	}

	public virtual bool IsCancellable()
	{
		return true;
	}

	public virtual bool IsJobEnabled()
	{
		return true;
	}

	public virtual bool BlocksRaceEvents()
	{
		return false;
	}

	public virtual bool isCarSuitable(string carname, string carbrand, BodyClass bodyclass, BodyVariant bodyvariant)
	{
		return true;
	}

	public virtual string GetMapPlace()
	{
		return null;
	}

	public void SaveCarState(CarLogic car)
	{
		if (car == null)
		{
			tempSave = null;
			return;
		}
		tempSave = new Dictionary<int, VProp>();
		// Snapshots each part that has a non-zero serial, keyed by serial; a part whose snapshot
		// throws, including a repeated serial, is skipped, and a null car clears the snapshot.
		foreach (VComp part in car.parts)
		{
			if (part.serial != 0)
			{
				try
				{
					tempSave.Add(part.serial, part.GetProp());
				}
				catch (Exception)
				{
				}
			}
		}
	}

	public virtual string GetTemplateKey()
	{
		return name;
	}

	public string SkipLobbyWithMissionRace(string scene)
	{
		if (!skipLobby)
		{
			return null;
		}
		// Requires a valid stateId when skipLobby is set, as does AllowMainMenus; with no active
		// step, the list indexer throws.
		return states[stateId].SkipLobbyWithMissionRace(scene);
	}

	public bool AllowMainMenus()
	{
		return states[stateId].AllowMainMenus();
	}

	public void LoadCarState(CarLogic car, bool keepCargoContent)
	{
		if (car == null || tempSave == null)
		{
			return;
		}
		foreach (VComp part in car.parts)
		{
			if (part.serial == 0 || !tempSave.ContainsKey(part.serial))
			{
				continue;
			}
			try
			{
				VProp prop = tempSave[part.serial];
				// When cargo is kept, the body's current cargo is copied into the stored prop
				// before restoring, so the restore does not roll the cargo back; this also changes
				// the stored snapshot for later restores.
				if (part.Id == VComponent.Body && keepCargoContent)
				{
					Body body = (Body)part;
					prop.SetString("cargoContent", string.Join(",", body.GetContent()));
					prop.SetFloat("cargoMass", body.cargoMass);
					prop.SetFloat("cargoSpaceUsed", body.cargoSpaceUsed);
				}
				part.SetProp(prop);
				// After the props are restored, damage is reinitialized and the engine, water, oil
				// and radiator temperatures are set to 40; any exception skips the rest of that
				// part.
				part.InitDamage();
				if (part.Id == VComponent.Motor)
				{
					((Motor)part).temperature = 40f;
				}
				else if (part.Id == VComponent.Water)
				{
					((Water)part).temperature = 40f;
				}
				else if (part.Id == VComponent.Oil)
				{
					((Oil)part).temperature = 40f;
				}
				else if (part.Id == VComponent.Radiator)
				{
					((Radiator)part).temperature = 40f;
				}
			}
			catch (Exception)
			{
			}
		}
	}

	public void MarkNewspaperAd(string selectedAdId, bool mark = true)
	{
		// An unknown ad id does nothing; otherwise the favorite flag is set and that ad's
		// newspaper category is refreshed.
		Ad ad = GM.Instance.Newspaper.Get(selectedAdId);
		if (ad != null)
		{
			ad.favorite = mark;
			GM.Instance.Event(GameEventType.UI, "refresh_newspapercategory", ad.category.ToString(), 0f);
		}
	}

	public virtual string InfoString()
	{
		if (!HasActiveState)
		{
			return "";
		}
		MissionState state = states[stateId];
		// Debug text showing the step as 1-based, so stateId 1 of 5 prints "2 / 5".
		return "-------INFO------"
			+ string.Format("\nActive state:{0} / {1}", stateId + 1, states.Count)
			+ string.Format("\nisComplete:{0}", state.IsComplete)
			+ string.Format("\nIsFinished:{0}", state.IsFinished)
			+ string.Format("\nMissionCar:{0}", string.IsNullOrEmpty(missionCar) ? "N/A" : missionCar);
	}
}
}
