/*
 * Holds one player's profile (settings, progress counters, car list, storage boxes) and moves it
 * between its fields, static tuning values on other classes, and a SaveManager. LoadProfile resets
 * everything to defaults, loads the slot file, and reads it only when it has a non-empty name,
 * choosing a loader by the stored version. Apply then pushes the loaded values into player input,
 * visual quality, audio, the active car and the race unlocks. Many properties wrap static settings
 * elsewhere (Steering, VFactory, the Rewired input behavior with id 0), so setting them changes
 * global state, not only this object. CleanupSerials deletes numbered save keys that no car,
 * garage item, tow, mission or player item references.
 */
using System;
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;

namespace JALVIVIK.DirtyRace
{
	public sealed partial class Profile
	{
		/// <summary>
		/// The constructor and the DebugMode setter both store false here, so the !debugMode
		/// branches in EnableSave and Apply run.
		/// </summary>
		private bool debugMode = false;

		public bool DebugMode
		{
			get
			{
				return debugMode;
			}
			// The incoming value is ignored; the setter writes false whatever is passed.
			set
			{
				debugMode = false;
			}
		}

		public bool EnableSave
		{
			// Write-only switch: true enables both loading and saving on saveManager, false
			// disables both; nothing happens while debugMode is set or saveManager is null.
			set
			{
				if (!debugMode && saveManager != null)
				{
					saveManager.disableLoad = !value;
					saveManager.disableSave = !value;
				}
			}
		}

		private const int saveVersion = 17;

		public SaveManager saveManager;

		public int Index
		{
			get
			{
				return profileIndex;
			}
			set
			{
				profileIndex = value;
			}
		}

		/// <summary>
		/// Reads the global key "selectedIndex", not profileIndex, so the two can differ; an absent
		/// key yields 1.
		/// </summary>
		public int savedIndex
		{
			get
			{
				return saveManager.GetGlobalInt("selectedIndex", 1);
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		private GameModes gameMode;
		public int showedRevision;

		public GameModes GameMode
		{
			get
			{
				return gameMode;
			}
			set
			{
				// Besides storing the mode, the setter writes difficulty multipliers into static
				// fields of other classes, so every reader of those fields sees the change at
				// once.
				gameMode = value;
				switch (value)
				{
				case GameModes.EASY:
					Mission.payoutFactor = 1.3f;
					TimeLap.timeFactor = 1.2f;
					Race.aiSkillFactor = 0.85f;
					VFactory.damageFactor = 0.25f;
					GM.skillFactor = 0.5f;
					break;
				case GameModes.MEDIUM:
					Mission.payoutFactor = 1.15f;
					TimeLap.timeFactor = 1.1f;
					Race.aiSkillFactor = 0.95f;
					VFactory.damageFactor = 0.425f;
					GM.skillFactor = 1f;
					break;
				// Any mode other than EASY and MEDIUM gets the neutral factors of 1, with
				// damageFactor 0.5.
				default:
					Mission.payoutFactor = 1f;
					TimeLap.timeFactor = 1f;
					Race.aiSkillFactor = 1f;
					VFactory.damageFactor = 0.5f;
					GM.skillFactor = 1f;
					break;
				}
			}
		}

		/// <summary>
		/// Static, so it is shared rather than held per instance; ResetToDefaults sets it to 5000.
		/// </summary>
		public static double balance = 0.0;

		/// <summary>
		/// Kept locally; the JoystickDeadzone setter forwards it through
		/// PlayerController.SetJoystickDeadzone, so writing this field directly skips that step.
		/// </summary>
		private static float joystickDeadzone = 0.02f;

		/// <summary>
		/// Reads and writes input behavior 0 of PlayerController.playerInput; when the input, its
		/// controllers, its maps or the behavior is missing, the getter returns 1 and the setter
		/// does nothing.
		/// </summary>
		public static float DigitalAxisSensitivity
		{
			get
			{
				Rewired.InputBehavior inputBehavior = null;
				if (JALVIVIK.DirtyRace.PlayerController.playerInput != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps != null)
				{
					inputBehavior = JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
				}
				if (inputBehavior == null)
				{
					return 1f;
				}
				return inputBehavior.digitalAxisSensitivity;
			}
			set
			{
				if (JALVIVIK.DirtyRace.PlayerController.playerInput != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps != null)
				{
					Rewired.InputBehavior inputBehavior = JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (inputBehavior != null)
					{
						inputBehavior.digitalAxisSensitivity = value;
						// Gravity is tied to twice the sensitivity, e.g. 4 gives gravity 8, so any
						// separate DigitalAxisGravity value must be set after this property.
						inputBehavior.digitalAxisGravity = value * 2f;
					}
				}
			}
		}

		/// <summary>
		/// Maps to the behavior's buttonDeadZone, with the same fallback of 1 when no behavior is
		/// reachable.
		/// </summary>
		public static float KeyboardDeadzone
		{
			get
			{
				Rewired.InputBehavior inputBehavior = null;
				if (JALVIVIK.DirtyRace.PlayerController.playerInput != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps != null)
				{
					inputBehavior = JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
				}
				if (inputBehavior == null)
				{
					return 1f;
				}
				return inputBehavior.buttonDeadZone;
			}
			set
			{
				if (JALVIVIK.DirtyRace.PlayerController.playerInput != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps != null)
				{
					Rewired.InputBehavior inputBehavior = JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (inputBehavior != null)
					{
						inputBehavior.buttonDeadZone = value;
					}
				}
			}
		}

		/// <summary>
		/// Unlike the neighbouring input properties, this one keeps its own copy, so the getter
		/// works even when no player input exists.
		/// </summary>
		public static float JoystickDeadzone
		{
			get
			{
				return joystickDeadzone;
			}
			set
			{
				joystickDeadzone = value;
				JALVIVIK.DirtyRace.PlayerController.SetJoystickDeadzone();
			}
		}

		/// <summary>
		/// Independent setter, but any later DigitalAxisSensitivity assignment overwrites this
		/// value with twice the sensitivity.
		/// </summary>
		public static float DigitalAxisGravity
		{
			get
			{
				Rewired.InputBehavior inputBehavior = null;
				if (JALVIVIK.DirtyRace.PlayerController.playerInput != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps != null)
				{
					inputBehavior = JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
				}
				if (inputBehavior == null)
				{
					return 1f;
				}
				return inputBehavior.digitalAxisGravity;
			}
			set
			{
				if (JALVIVIK.DirtyRace.PlayerController.playerInput != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps != null)
				{
					Rewired.InputBehavior inputBehavior = JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (inputBehavior != null)
					{
						inputBehavior.digitalAxisGravity = value;
					}
				}
			}
		}

		public static float JoystickAxisSensitivity
		{
			get
			{
				Rewired.InputBehavior inputBehavior = null;
				if (JALVIVIK.DirtyRace.PlayerController.playerInput != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps != null)
				{
					inputBehavior = JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
				}
				if (inputBehavior == null)
				{
					return 1f;
				}
				return inputBehavior.joystickAxisSensitivity;
			}
			set
			{
				if (JALVIVIK.DirtyRace.PlayerController.playerInput != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers != null && JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps != null)
				{
					Rewired.InputBehavior inputBehavior = JALVIVIK.DirtyRace.PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (inputBehavior != null)
					{
						inputBehavior.joystickAxisSensitivity = value;
					}
				}
			}
		}

		/// <summary>
		/// No range check here, unlike SteeringGamma below.
		/// </summary>
		public static float SteeringSensitivity
		{
			get
			{
				return Steering.globalSensitivity;
			}
			set
			{
				Steering.globalSensitivity = value;
			}
		}

		public static float SteeringGamma
		{
			get
			{
				return Steering.globalGamma;
			}
			set
			{
				// Clamped to 0..1, e.g. 1.5 is stored as 1 and -0.2 as 0.
				Steering.globalGamma = Mathf.Clamp01(value);
			}
		}

		/// <summary>
		/// These keyboard and joystick values do not touch Steering themselves;
		/// ResetKeyboardControlsToDefault copies the keyboard pair into SteeringSensitivity and
		/// SteeringGamma.
		/// </summary>
		public static float KeyboardSensitivity
		{
			get
			{
				return keyboardSensitivity;
			}
			set
			{
				keyboardSensitivity = value;
			}
		}

		public static float KeyboardGamma
		{
			get
			{
				return keyboardGamma;
			}
			set
			{
				keyboardGamma = value;
			}
		}

		public static float JoystickSensitivity
		{
			get
			{
				return joystickSensitivity;
			}
			set
			{
				joystickSensitivity = value;
			}
		}

		public static float JoystickGamma
		{
			get
			{
				return joystickGamma;
			}
			set
			{
				joystickGamma = value;
			}
		}

		public static bool DirectSteering
		{
			get
			{
				return Steering.directSteering;
			}
			set
			{
				Steering.directSteering = value;
			}
		}

		public static bool UseHShift
		{
			get
			{
				return useHShift;
			}
			set
			{
				useHShift = value;
				// The auto clutch is on exactly when H-pattern shifting is off.
				VFactory.useAutoClutch = !useHShift;
			}
		}

		public bool AllowMouseInput
		{
			get
			{
				// Constant true; no setting changes it.
				return true;
			}
		}

		public Driver.Skills skill = Driver.Skills.NOVICE;

		/// <summary>
		/// Degrees; ResetJoystickControlsToDefault sets 180 and ResetSteeringWheelControlsToDefault
		/// 270.
		/// </summary>
		public float joyMaxSteeringWheelRotation = 270f;

		public float cockpitCameraFoV = 60f;

		public float canVolume = 20f;

		public List<string> friends = new List<string>();

		public List<string> prizeCars = new List<string>();

		public List<string> beatenUpRacers = new List<string>();

		public List<string> places = new List<string>();

		public List<string> achievements = new List<string>();

		/// <summary>
		/// Bounded to the 20 most recent entries by AddAction.
		/// </summary>
		private Queue<string> lastActions = new Queue<string>();

		public Dictionary<string, RaceResult> bestResults = new Dictionary<string, RaceResult>();

		public List<string> gifts = new List<string>();

		/// <summary>
		/// Keys have the form "customBox.N" from CreateStorageBox; values are the user-given
		/// titles.
		/// </summary>
		public Dictionary<string, string> customBoxes = new Dictionary<string, string>();

		public static Profile Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// saveManager must exist before UpdateLegacySave runs and before VFactory.Instance.Init
		/// receives it; both flags are then set from debugMode (false), which leaves loading and
		/// saving enabled.
		/// </summary>
		private Profile()
		{
			saveManager = new SaveManager();
			UpdateLegacySave();
			debugMode = false;
			saveManager.disableLoad = debugMode;
			saveManager.disableSave = debugMode;
			VFactory.Instance.Init(saveManager);
			// Goes through the property so VFactory.useAutoClutch is set to true as well.
			UseHShift = false;
		}

		/// <summary>
		/// Restores a fresh profile, but also resets shared singletons and statics (VFactory,
		/// ParkingManager, MissionControl, VisualQualitySettings, balance), so calling it affects
		/// global game state.
		/// </summary>
		private void ResetToDefaults()
		{
			ResetControlsToDefault();
			showedRevision = GM.CurrentRevision;
			GameMode = GameModes.MEDIUM;
			gender = Gender.Male;
			garageCounter = 0;
			Name = "";
			driveCamera = "Cockpit";
			skill = Driver.Skills.NOVICE;
			skillpoints = 0;
			racepoints = 0;
			mechanicpoints = 0;
			dealerpoints = 0;
			gold = 0;
			silver = 0;
			bronze = 0;
			cameraIndex = 0;
			balance = 5000.0;
			time = 0.0;
			MissionControl.Instance.MissionName = "";
			MissionControl.Instance.MissionData = null;
			volume = 0.5f;
			sfxVolume = 0.75f;
			menuMusicVolume = 0.25f;
			VisualQualitySettings.drawDistance = -1f;
			petrolInCan = 10f;
			friends.Clear();
			achievements.Clear();
			beatenUpRacers.Clear();
			places.Clear();
			targetFPS = 60;
			// Display defaults come from the current Unity screen and quality level rather than
			// fixed numbers.
			VisualQualitySettings.currentScreenWidth = Screen.width;
			VisualQualitySettings.currentScreenHeight = Screen.height;
			VisualQualitySettings.currentQualityLevel = QualitySettings.GetQualityLevel();
			// Collapses any positive antiAliasing, e.g. 4, to level 1; zero or below gives 0.
			VisualQualitySettings.currentAntialiasLevel = ((QualitySettings.antiAliasing <= 0) ? 0 : 1);
			VisualQualitySettings.vSyncToggle = 1;
			VisualQualitySettings.fullscreenToggle = 1;
			// Atmosphere is enabled only above quality level 1, e.g. level 2 on, level 1 off.
			VisualQualitySettings.atmosphere = VisualQualitySettings.currentQualityLevel > 1;
			VisualQualitySettings.performaceMode = true;
			cockpitCameraFoV = 60f;
			VFactory.Instance.Reset();
			VFactory.Instance.Profile = "";
			// New lists replace the old ones rather than clearing them, so a reference obtained
			// earlier through CarList keeps the previous contents.
			carList = new List<string>();
			prizeCars = new List<string>();
			lastStorageBox = "";
			newspaperCars = 0;
			numberOfTreasures = 0;
			jobIncome = 0.0;
			restorationCount = 0;
			yellowAngel = 0;
			numberOfRefuels = 0;
			highestCartValue = 0.0;
			mostExpensiveCar = 0.0;
			smokeyRaces = 0;
			fanaticRaces = 0;
			playerCargoSerial = 0;
			playerPetrolCanSerial = 0;
			lastMode = "";
			ParkingManager.Instance.Reset();
			raceList = null;
			bestResults.Clear();
			gifts.Clear();
			customBoxes.Clear();
			customBoxId = 0;
			MissionControl.Instance.completedMissions.Clear();
			lastActions.Clear();
		}

		/// <summary>
		/// Keyboard defaults run last, so the global Steering sensitivity and gamma end up at the
		/// keyboard values 0.425 and 0.5.
		/// </summary>
		public void ResetControlsToDefault()
		{
			JALVIVIK.DirtyRace.PlayerController.KeymapSettings = "";
			autoShifter = false;
			DirectSteering = true;
			UseHShift = false;
			ResetJoystickControlsToDefault();
			ResetKeyboardControlsToDefault();
		}

		/// <summary>
		/// Writes the joystickDeadzone field directly, so SetJoystickDeadzone is not called;
		/// ResetControlsToDefault does not call this method.
		/// </summary>
		public void ResetSteeringWheelControlsToDefault()
		{
			joystickSensitivity = 3f;
			joystickGamma = 0.5f;
			joystickDeadzone = 0.02f;
			joyMaxSteeringWheelRotation = 270f;
		}

		public void ResetJoystickControlsToDefault()
		{
			// Uses the property so the 0.07 deadzone is forwarded to PlayerController.
			JoystickDeadzone = 0.07f;
			JoystickAxisSensitivity = 1f;
			joystickSensitivity = 1.41f;
			joystickGamma = 0f;
			joyMaxSteeringWheelRotation = 180f;
		}

		public void ResetKeyboardControlsToDefault()
		{
			// Also sets digital axis gravity to 8 through the sensitivity setter.
			DigitalAxisSensitivity = 4f;
			KeyboardDeadzone = 0.03f;
			keyboardSensitivity = 0.425f;
			keyboardGamma = 0.5f;
			// Copies the just-set keyboard values into the global Steering settings via the
			// properties, so the gamma passes through the 0..1 clamp.
			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;
		}

		/// <summary>
		/// Side effect: loads "profile{index}.sav" (e.g. index 2 gives "profile2.sav") into
		/// saveManager, replacing what it held, so LoadProfile's later reads come from that file. A
		/// slot counts as existing only when its "name" is non-empty.
		/// </summary>
		public bool IsProfileExists(int index)
		{
			saveManager.Load($"profile{index}.sav");
			return !string.IsNullOrEmpty(saveManager.GetString("name", ""));
		}

		/// <summary>
		/// Defaults are applied first so an empty or unreadable slot still leaves a complete
		/// profile; Apply must be called afterwards to push the values into the game.
		/// </summary>
		public void LoadProfile(int index)
		{
			try
			{
				ResetToDefaults();
				if (IsProfileExists(index))
				{
					// Version 16 is read with the same loader as 17 and then upgraded; a missing
					// version reads as 0 and, like any other value, falls into the delete branch.
					switch (saveManager.GetInt("version", 0))
					{
					case 16:
						LoadVersionFrom_16_to_17();
						UpdateFrom_16_to_17();
						break;
					case 17:
						LoadVersionFrom_16_to_17();
						break;
					default:
						Delete(index);
						break;
					}
					// Runs after every version branch, including after Delete, which has just
					// reset the profile.
					ValidateCarlist();
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// Runs on success, failure and empty slot alike, so profileIndex always ends up as
				// the requested index.
				VFactory.Instance.Profile = null;
				profileIndex = index;
			}
		}

		/// <summary>
		/// Order matters: input and visuals first, then audio, the active car, RaceManager
		/// initialisation with the player, achievements, and finally the race unlocks.
		/// </summary>
		public void Apply()
		{
			JALVIVIK.DirtyRace.PlayerController.ApplySaveData();
			VisualQualitySettings.Apply();
			// With N quality names, headlight shadows turn on for the top two levels and the
			// optimisation for every level except the top, e.g. N = 6 gives shadows at levels 4
			// and 5 and optimisation at levels 0 to 4.
			VFactory.Instance.headLightShadows = VisualQualitySettings.currentQualityLevel >= QualitySettings.names.Length - 2;
			VFactory.Instance.headLightOptim = VisualQualitySettings.currentQualityLevel < QualitySettings.names.Length - 1;
			AudioManager.Instance.Volume = volume;
			AudioManager.Instance.SFXVolume = sfxVolume;
			AudioManager.Instance.MenuMusicVolume = menuMusicVolume;
			GM.Instance.Player.RemoveCar("");
			// The active car is set only when the car list has at least one entry; a null list
			// skips it.
			if (carList != null && carList.Count > 0)
			{
				GM.Instance.Player.SetActiveCar(ActiveCar, false, null, null, true);
			}
			RaceManager.Instance.Init(GM.Instance.Player);
			AchievementManager.Init();
			if (!debugMode)
			{
				// Each Apply unlocks the same six races.
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "Redland", "TimeLap");
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "BoodjaLake400", "TimeLap_Drag");
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "BoodjaLake800", "TimeLap_Drag");
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "BoodjaLake1600", "TimeLap_Drag");
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "AirStrip", "TimeLap_Drag");
				RaceManager.Instance.UnlockRace(Race.Mode.SPEED, "BulletRun", "HitTheSpeed");
			}
		}

		/// <summary>
		/// Name stays empty after the reset, so IsProfileExists reports this slot as missing until
		/// a name is set and saved.
		/// </summary>
		public void CreateProfile(int index)
		{
			ResetToDefaults();
			Index = index;
			Save();
		}

		/// <summary>
		/// The index argument is not used; the call acts on whatever file saveManager currently
		/// holds, which inside LoadProfile is the file IsProfileExists just loaded. Writing an
		/// empty name makes the slot read as missing afterwards.
		/// </summary>
		public void Delete(int index)
		{
			saveManager.DeleteAll();
			saveManager.SetString("name", "");
			saveManager.Save();
			ResetToDefaults();
		}

		/// <summary>
		/// Does not save; the profile index returns to 1 and the name becomes "EMPTY" after the
		/// reset.
		/// </summary>
		public void DeleteAll()
		{
			saveManager.DeleteAll();
			profileIndex = 1;
			ResetToDefaults();
			Name = "EMPTY";
		}

		public void Load()
		{
			LoadProfile(profileIndex);
		}

		/// <summary>
		/// Backs up the current data under a suffix such as ".v16" for from = 16 before clearing
		/// VFactory.Instance.Profile and saving.
		/// </summary>
		private void Updater(int from)
		{
			saveManager.Backup($".v{from}", from);
			VFactory.Instance.Profile = "";
			Save();
		}

		/// <summary>
		/// The car list is rebuilt from the stored "carlist" string, not kept from memory; an empty
		/// string leaves carList null and the loop is skipped.
		/// </summary>
		private void RemoveSavedCars()
		{
			carList = null;
			string savedCars = saveManager.GetString("carlist", "");
			if (savedCars != null && savedCars.Length > 0)
			{
				carList = new List<string>(savedCars.Split(','));
			}
			if (carList != null)
			{
				// Iterates backwards because DeleteCar removes entries from carList during the
				// loop.
				for (int i = carList.Count - 1; i >= 0; i--)
				{
					string car = carList[i];
					DeleteCar(car);
					GM.Instance.RemoveCar(car, false);
				}
			}
			saveManager.DeleteKey("carlist");
			saveManager.DeleteKey("activecar");
		}

		/// <summary>
		/// The value under name is a comma list of other keys; each is deleted, then the list key
		/// itself, e.g. "a,b" deletes a, b and name. An empty value deletes only name.
		/// </summary>
		private void RemoveSavedItems(string name)
		{
			string items = saveManager.GetString(name, "");
			if (items.Length > 0)
			{
				string[] keys = items.Split(',');
				if (keys != null && keys.Length > 0)
				{
					foreach (string key in keys)
					{
						saveManager.DeleteKey(key);
					}
				}
			}
			saveManager.DeleteKey(name);
		}

		private string[] raceList;

		private string activeCar;

		private int garageCounter;

		/// <summary>
		/// May be null (see RemoveSavedCars and NumberOfCars); AddCar, DeleteCar and
		/// ValidateCarlist expect it to be set.
		/// </summary>
		private List<string> carList;

		private string name = "";

		private int profileIndex = 1;

		public bool AddCar(string name)
		{
			// Prevents duplicates; returns false when the name is already listed.
			if (!carList.Contains(name))
			{
				carList.Add(name);
				return true;
			}
			return false;
		}

		public void Discover(string place)
		{
			// Achievements are re-evaluated only on a first discovery, not on repeats.
			if (!places.Contains(place))
			{
				places.Add(place);
				AchievementManager.Instance.UpdateAchievements();
			}
		}

		public bool IsDiscovered(string place)
		{
			return places.Contains(place);
		}

		public void DeleteCar(string name)
		{
			if (carList.Contains(name))
			{
				try
				{
					VFactory.Instance.DeleteCar(name);
				}
				finally
				{
					carList.Remove(name);
					if (ActiveCar == name)
					{
						ActiveCar = "";
					}
				}
			}
		}

		public List<string> CarList
		{
			get
			{
				// Returns the live list, which may be null; changes made through it affect the
				// profile directly.
				return carList;
			}
		}

		public string ActiveCar
		{
			get
			{
				return activeCar;
			}
			set
			{
				activeCar = value;
			}
		}

		public int NumberOfCars
		{
			get
			{
				if (carList != null)
				{
					return carList.Count;
				}
				return 0;
			}
		}

		public int GarageCounter
		{
			get
			{
				return garageCounter;
			}
			set
			{
				garageCounter = value;
			}
		}

		public static bool IsValidResolution(Resolution r)
		{
			// Two exact sizes are rejected first, then any aspect above 2.4 (3440x1440 is about
			// 2.39 and passes, 3840x1080 is about 3.56 and fails), then width must be at least
			// 1280 or the size exactly 1024x768, e.g. 1280x720 passes and 1152x864 fails.
			if (r.width == 2048 && r.height == 1152)
			{
				return false;
			}
			if (r.width == 1344 && r.height == 756)
			{
				return false;
			}
			if (r.width / (float)r.height > 2.4f)
			{
				return false;
			}
			if (r.width >= 1280 || (r.width == 1024 && r.height == 768))
			{
				return true;
			}
			return false;
		}

		public string lastStorageBox;

		public int newspaperCars;

		public int numberOfTreasures;

		public double jobIncome;

		public int restorationCount;

		public int yellowAngel;

		public int numberOfRefuels;

		public double highestCartValue;

		public double mostExpensiveCar;

		public int smokeyRaces;

		public int fanaticRaces;

		public int targetFPS;

		private int cameraIndex;

		public int skillpoints = 0;

		public int racepoints = 0;

		public int dealerpoints = 0;

		public int mechanicpoints = 0;

		public bool autoShifter = false;

		public float petrolInCan = 0f;

		public int playerCargoSerial = 0;

		public int playerPetrolCanSerial = 0;

		private int customBoxId = 0;

		/// <summary>
		/// Stored globally rather than per profile; an empty value gives AUS, and a value
		/// Enum.Parse rejects is logged and also gives AUS. The setter stores the enum name.
		/// </summary>
		public Language currentLang
		{
			get
			{
				Language result = Language.AUS;
				string language = saveManager.GetGlobalString("language", "");
				try
				{
					if (!string.IsNullOrEmpty(language))
					{
						result = (Language)Enum.Parse(typeof(Language), language);
					}
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
					result = Language.AUS;
				}
				return result;
			}
			set
			{
				saveManager.SetGlobalString("language", value.ToString());
			}
		}

		/// <summary>
		/// Collects every serial still referenced by cars, garage storage, the tow target, the
		/// mission car and the player's cargo and petrol can, then deletes any numbered key below
		/// serialCounter that is not in those sets, plus free-listed serials that still have keys.
		/// </summary>
		public void CleanupSerials()
		{
			HashSet<int> orphanSerials = new HashSet<int>();
			List<int> playerSerials = new List<int>();
			List<string> storedItems = new List<string>();
			HashSet<string> missingKeys = new HashSet<string>();
			List<int> carSerials = new List<int>();
			List<int> towSerials = new List<int>();
			List<int> missionSerials = new List<int>();
			// Only keys "0" up to serialCounter - 1 are scanned for orphans, e.g. counter 5 scans
			// "0" to "4".
			int serialCounter = saveManager.GetInt("serialCounter", 0);
			string freeSerialList = saveManager.GetString("freeSerials", "");
			if (!string.IsNullOrEmpty(freeSerialList))
			{
				string[] freeSerials = freeSerialList.Split(',');
				foreach (string serial in freeSerials)
				{
					// int.Parse throws on any non-numeric entry, which aborts the whole cleanup.
					int serialNumber = int.Parse(serial);
					// A serial listed as free but still holding data is scheduled for deletion.
					if (saveManager.HasKey(serial))
					{
						orphanSerials.Add(serialNumber);
					}
				}
			}
			byte[] garageData = saveManager.GetByteArray("parking.garage", null);
			if (garageData != null && garageData.Length > 0)
			{
				VProp garageProp = new VProp();
				if (garageProp.Deserialize(garageData))
				{
					// Garage storage is a comma list of keys; entries without a key are dropped
					// and the list is written back, e.g. "a,b" with b missing becomes "a".
					string storage = garageProp.GetString("storage", "");
					if (!string.IsNullOrEmpty(storage))
					{
						string[] storageItems = storage.Split(',');
						foreach (string storedItem in storageItems)
						{
							if (saveManager.HasKey(storedItem))
							{
								storedItems.Add(storedItem);
							}
							else
							{
								missingKeys.Add(storedItem);
							}
						}
						if (missingKeys.Count > 0)
						{
							foreach (string missingKey in missingKeys)
							{
								if (storedItems.Contains(missingKey))
								{
									storedItems.Remove(missingKey);
								}
							}
							missingKeys.Clear();
							garageProp.SetString("storage", string.Join(",", storedItems.ToArray()));
							saveManager.SetByteArray("parking.garage", garageProp.Serialize());
						}
					}
				}
			}
			byte[] towData = saveManager.GetByteArray("towPlaceToFind", null);
			if (towData != null && towData.Length > 0)
			{
				VProp towProp = new VProp();
				towProp.Deserialize(towData);
				// Tow parts are counted only when the tow record is flagged isMechanic; otherwise
				// the tow car's serials are treated like any other unreferenced keys.
				if (towProp.GetBool("isMechanic", false))
				{
					string towCar = towProp.GetString("car", "");
					string towCarParts = saveManager.GetString(towCar, "");
					if (!string.IsNullOrEmpty(towCarParts))
					{
						string[] parts = towCarParts.Split(',');
						foreach (string part in parts)
						{
							// A car's stored value lists its parts and may include the car's own
							// name, which is skipped here.
							if (!(part == towCar))
							{
								int partSerial = int.Parse(part);
								if (!saveManager.HasKey(part) && partSerial != 0)
								{
									missingKeys.Add(part);
								}
								else
								{
									towSerials.Add(partSerial);
								}
							}
						}
					}
				}
			}
			string[] cars = saveManager.GetString("carlist", "").Split(',');
			foreach (string car in cars)
			{
				string carParts = saveManager.GetString(car, "");
				if (!string.IsNullOrEmpty(carParts))
				{
					string[] parts = carParts.Split(',');
					bool isComplete = true;
					foreach (string part in parts)
					{
						if (!(part == car))
						{
							int partSerial = int.Parse(part);
							// Serial 0 is skipped as a part reference, so it is neither required
							// nor protected by cars.
							if (partSerial != 0)
							{
								if (!saveManager.HasKey(part))
								{
									isComplete = false;
									missingKeys.Add(part);
								}
								else
								{
									carSerials.Add(partSerial);
								}
							}
						}
					}
					// A car with any missing non-zero part is backed up under "_BrokenCar_{car}"
					// and its key deleted; its serials are taken out of carSerials so they become
					// orphans and are removed below.
					if (!isComplete)
					{
						saveManager.Backup($"_BrokenCar_{car}", (int)Time.time);
						saveManager.DeleteKey(car);
						foreach (string part in parts)
						{
							if (!(part == car))
							{
								int partSerial = int.Parse(part);
								if (!saveManager.HasKey(part))
								{
									saveManager.DeleteKey(part);
								}
								int index = carSerials.IndexOf(partSerial);
								if (index != -1)
								{
									carSerials.RemoveAt(index);
								}
								if (missingKeys.Contains(part))
								{
									missingKeys.Remove(part);
								}
							}
						}
					}
				}
			}
			byte[] missionData = saveManager.GetByteArray("missionData", null);
			if (missionData != null && missionData.Length > 0)
			{
				VProp missionProp = new VProp();
				missionProp.Deserialize(missionData);
				string missionCar = missionProp.GetString("missionCar", "");
				// The mission car is counted only when it is not already in the car list.
				if (missionCar.Length > 0 && Array.IndexOf(cars, missionCar) == -1)
				{
					string missionCarParts = saveManager.GetString(missionCar, "");
					if (!string.IsNullOrEmpty(missionCarParts))
					{
						string[] parts = missionCarParts.Split(',');
						foreach (string part in parts)
						{
							if (!(part == missionCar))
							{
								int partSerial = int.Parse(part);
								if (!saveManager.HasKey(part) && partSerial != 0)
								{
									missingKeys.Add(part);
								}
								else
								{
									missionSerials.Add(partSerial);
								}
							}
						}
					}
				}
			}
			// Zero means no item, so only non-zero player serials are protected.
			if (saveManager.GetInt("playerCargoSerial", 0) != 0)
			{
				playerSerials.Add(saveManager.GetInt("playerCargoSerial", 0));
			}
			if (saveManager.GetInt("playerPetrolCanSerial", 0) != 0)
			{
				playerSerials.Add(saveManager.GetInt("playerPetrolCanSerial", 0));
			}
			for (int i = 0; i < serialCounter; i++)
			{
				string key = i.ToString();
				// A numbered key survives only if some reference list contains it; garage items
				// are compared as strings, the others as integers.
				if (saveManager.HasKey(key) && !carSerials.Contains(i) && !storedItems.Contains(key) && !playerSerials.Contains(i) && !towSerials.Contains(i) && !missionSerials.Contains(i))
				{
					orphanSerials.Add(i);
				}
			}
			foreach (int orphanSerial in orphanSerials)
			{
				string key = $"{orphanSerial}";
				if (saveManager.HasKey(key))
				{
					saveManager.DeleteKey(key);
				}
			}
		}

		/// <summary>
		/// A non-empty param is appended after a space, e.g. ("buy", "car1") gives "buy car1".
		/// </summary>
		public void AddAction(string newAction, string param = null)
		{
			if (!string.IsNullOrEmpty(param))
			{
				newAction = $"{newAction} {param}";
			}
			// Trims to 19 before adding, so the queue holds at most 20 and drops the oldest first.
			while (lastActions.Count > 19)
			{
				lastActions.Dequeue();
			}
			lastActions.Enqueue(newAction);
		}

		private void ValidateCarlist()
		{
			// Backwards so RemoveAt does not shift unvisited entries; names failing
			// VFactory.IsValidCarName are kept only if they start with "tow_", otherwise also
			// removed from ParkingManager.
			for (int i = carList.Count - 1; i >= 0; i--)
			{
				if (!VFactory.IsValidCarName(carList[i]) && !carList[i].StartsWith("tow_"))
				{
					ParkingManager.Instance.RemoveCar(carList[i]);
					carList.RemoveAt(i);
				}
			}
		}

		public void CreateStorageBox(string title)
		{
			// Post-increment: with customBoxId 0 the key is "customBox.0" and the counter becomes
			// 1; titles may repeat.
			customBoxes[$"customBox.{customBoxId++}"] = title;
		}

		public void DeleteStorageBox(string boxId)
		{
			// Ids without the "customBox." prefix are ignored, and unknown ids are skipped
			// silently.
			if (boxId.StartsWith("customBox."))
			{
				if (customBoxes.ContainsKey(boxId))
				{
					customBoxes.Remove(boxId);
				}
			}
		}

		public string GetCustomBoxTitle(string boxId)
		{
			if (customBoxes != null && customBoxes.ContainsKey(boxId))
			{
				return customBoxes[boxId];
			}
			// Unknown ids, and a null dictionary, fall back to the localised "notepad.box.new"
			// text.
			return I18nExtension.i18n("notepad.box.new");
		}

		public bool IsAchievementCompleted(string id)
		{
			return achievements.Contains(id);
		}

		public void AchievementComplete(string id)
		{
			// Adds each id at most once; unlike Discover, it does not trigger an achievement
			// update.
			if (!IsAchievementCompleted(id))
			{
				achievements.Add(id);
			}
		}

		/// <summary>
		/// Reads keys formed as id + "." + field, e.g. id "p" reads "p.name". Missing keys give 0
		/// or empty values, not the ResetToDefaults values, e.g. volume 0 instead of 0.5.
		/// </summary>
		private void LoadVersion1(string id)
		{
			VFactory.Instance.Reset();
			Name = saveManager.GetString(id + ".name", "");
			driveCamera = saveManager.GetString(id + ".driveCamera", "");
			gender = (Gender)saveManager.GetInt(id + ".gender", 0);
			skill = (Driver.Skills)saveManager.GetInt(id + ".skill", 0);
			skillpoints = saveManager.GetInt(id + ".skillpoints", 0);
			racepoints = saveManager.GetInt(id + ".racepoints", 0);
			mechanicpoints = saveManager.GetInt(id + ".mechanicpoints", 0);
			dealerpoints = saveManager.GetInt(id + ".dealerpoints", 0);
			gold = saveManager.GetInt(id + ".gold", 0);
			silver = saveManager.GetInt(id + ".silver", 0);
			bronze = saveManager.GetInt(id + ".bronze", 0);
			cameraIndex = saveManager.GetInt(id + ".cameraIndex", 0);
			volume = saveManager.GetFloat(id + ".volume", 0f);
			sfxVolume = saveManager.GetFloat(id + ".sfxvolume", 0f);
			menuMusicVolume = saveManager.GetFloat(id + ".menumusicvolume", 0f);
			// Booleans are stored as integers; only 1 reads as true.
			autoShifter = ((saveManager.GetInt(id + ".shifter", 0) == 1) ? true : false);
			petrolInCan = saveManager.GetFloat(id + ".petrolInCan", 0f);
			friends.Clear();
			string savedFriends = saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(savedFriends))
			{
				// Lists are replaced by new lists when a value exists, so earlier references keep
				// the cleared contents.
				friends = new List<string>(savedFriends.Split(','));
			}
			beatenUpRacers.Clear();
			string savedRacers = saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(savedRacers))
			{
				beatenUpRacers = new List<string>(savedRacers.Split(','));
			}
			places.Clear();
			string savedPlaces = saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(savedPlaces))
			{
				places = new List<string>(savedPlaces.Split(','));
			}
			JALVIVIK.DirtyRace.PlayerController.KeymapSettings = saveManager.GetString(id + ".keymaps", "");
			VisualQualitySettings.currentQualityLevel = saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentAntialiasLevel = saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = saveManager.GetFloat(id + ".drawDistance", 0f);
			// Input values go through the properties, so they reach the Rewired behavior and
			// SetJoystickDeadzone.
			KeyboardDeadzone = saveManager.GetFloat(id + ".k_deadzone", 0f);
			JoystickDeadzone = saveManager.GetFloat(id + ".j_deadzone", 0f);
			JoystickAxisSensitivity = saveManager.GetFloat(id + ".j_sensitivity", 0f);
			string savedCars = saveManager.GetString(id + ".carlist", "");
			if (savedCars != null && savedCars.Length > 0)
			{
				carList = new List<string>(savedCars.Split(','));
			}
			ActiveCar = saveManager.GetString(id + ".activecar", "");
			saveManager.GetString(id + ".items", "");
			MissionControl.Instance.MissionName = saveManager.GetString(id + ".missionName", "");
			UseHShift = ((saveManager.GetInt(id + ".useHShift", 0) == 1) ? true : false);
			DirectSteering = ((saveManager.GetInt(id + ".directSteering", 0) == 1) ? true : false);
			VFactory.Instance.FreeSerials = saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = saveManager.GetInt(id + ".factoryVersion", 0);
			garageCounter = saveManager.GetInt(id + ".garageCounter", 0);
			string results = saveManager.GetString(id + ".results", "");
			// raceList is replaced only when results are present, so otherwise it keeps its
			// previous value.
			if (results != null && results.Length > 0)
			{
				raceList = results.Split(',');
			}
			// Best results are cleared, not read, by this loader.
			bestResults.Clear();
		}
	}
}
