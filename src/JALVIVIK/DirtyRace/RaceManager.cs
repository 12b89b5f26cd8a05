/*
 * Runs the race lifecycle as one process-wide singleton: it reacts to race events raised through
 * GM, maps track IDs to scenes and loads them, instantiates race prefabs and picks NPC opponents.
 * It also unlocks follow-up races from localized "events.*" keys. The fields race, trackID,
 * player, driverIdx and isRacing are shared by all of these paths. Init must set the player before
 * Disqualify, Next, unlocking or opponent selection read it. LoadTrack must set a track ID before
 * AddRace can build a race, because AddRace returns null while trackID is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using JALVIVIK.Vehicle;
using Random = UnityEngine.Random;

namespace JALVIVIK.DirtyRace
{
	public sealed class RaceManager
	{

		#region Singleton and init

		/// <summary>
		/// Built eagerly with the type, so the constructor's subscription to GM.OnRaceEvent happens
		/// once for the whole process.
		/// </summary>
		private static readonly RaceManager instance = new RaceManager ();
		public static RaceManager Instance {
			get { 
				return instance; 
			}
		}

		/// <summary>
		/// AddRace appends "&lt;trackID&gt;/&lt;prefabName&gt;"; for track "Gutta" and prefab
		/// "Sprint" the path becomes "Prefabs/Races/Gutta/Sprint".
		/// </summary>
		public string racePrefabs = "Prefabs/Races/";
		public Dictionary<string, string> raceLobbyCard = new Dictionary<string, string> ();
		public Dictionary<string, int> raceLobbyGroup = new Dictionary<string, int> ();
		/// <summary>
		/// Init clears it; when it is set, the "Next" event moves the player's car back to it.
		/// </summary>
		public Transform defCarPosition; // default start position for player car 

		RaceManager ()
		{	
			GM.OnRaceEvent += ProcessRaceEvent;		
		}

		~RaceManager()
		{
			GM.OnRaceEvent -= ProcessRaceEvent;
		}

		/// <summary>
		/// Resets per-session state and stores the player. If a race is still attached, driverIdx
		/// is pointed at the player's slot so the camera and ActiveCar start on the player.
		/// </summary>
		public void Init(Driver newPlayer)
		{
			isRacing = false;
			trackID = "";
			player = newPlayer;
			defCarPosition = null;
			driverIdx = 0;

			if (race != null && race.drivers != null)
				for (int i = 0; i < race.drivers.Count; i++)
					if (race.drivers[i].isPlayer) {
						driverIdx = i;
						break;
					}

			// On a revision change, each stored best result is run through Unlock again so races
			// unlocked by newer config rules become available. showedRevision is not updated here.
			if (Profile.Instance.showedRevision != GM.CurrentRevision)
			{
				// Enumerating a copy keeps the loop valid even if the unlock calls add to the
				// profile's results.
				Dictionary<string, RaceResult> results = new Dictionary<string, RaceResult>(Profile.Instance.bestResults);
				foreach (KeyValuePair<string,RaceResult> key in results)
				{
					Instance.Unlock (key.Value.trackID, key.Value.race, key.Value.position);
				}
			}
		}

		/// <summary>
		/// Every mode except TAXI plays the start horn.
		/// </summary>
		private bool HornAtRaceStart()
		{
			return race.RaceMode != Race.Mode.TAXI;
		}

		/// <summary>
		/// Central dispatcher for race events; eventData only matters for "Countdown" (a number)
		/// and "Cancel" ("nolobby" suppresses the lobby UI).
		/// </summary>
		public void ProcessRaceEvent (string eventName, string eventData = "")
		{
			var mission = MissionControl.Instance.Mission;
			string sceneName = SceneManager.GetActiveScene().name;
			switch (eventName) {
			case "Lobby":
				RemoveRace ();
				// A mission may skip the lobby: the race is added at once and "Ready" is fired.
				// The break leaves before the isRacing reset, and "Ready" sets it to true.
				if (mission != null && !string.IsNullOrEmpty (mission.SkipLobbyWithMissionRace (sceneName))) {
					// startDialogEvent is false, so AddRace raises the UI event "accept_bet_high"
					// instead of "StartDialog".
					AddRace (mission.SkipLobbyWithMissionRace (sceneName), false, "accept_bet_high");
					GM.Instance.Event (GameEventType.RACE, "Ready");
					break;
				} else
					GM.Instance.CreateUI ("RaceLobby");
				isRacing = false;
				break;
			case "Ready":
				isRacing = true;
				GM.Instance.ResetFPS ();
				break;
			case "Start":
				isRacing = true;
				if (HornAtRaceStart())
				{
					AudioManager.Instance.PlaySound("sfx.race.start", 0.0f);
				}
				break;
			case "Stop":
				GM.Instance.Message ("message.race_finished");
				isRacing = false;
				break;
			case "Cancel":
				GM.Instance.Message ("message.race_canceled");
				isRacing = false;
				if (eventData != "nolobby")
					GM.Instance.CreateUI ("RaceLobby");
				break;
			case "LeaveTrack":
				GM.Instance.Message ("message.race_left");
                RemoveRace();
                isRacing = false;
                Profile.Instance.Save();
                break;
            case "Checkpoint":
                {
                    break;
                }
            // The Finish check makes disqualification one-shot, so a repeated event cannot stop
            // the race or apply the result twice.
            case "Disqualify":
				if (player.AI == AIMode.Finish)
					break;
				player.AI = AIMode.Finish;
				player.result.disqualified = true;
				// The result is applied with false right after the stop event, so the disqualified
				// run is recorded.
				GM.Instance.Event (GameEventType.RACE, "Stop", null);
				player.ApplyLastResult (false);
				break;
			case "Countdown":
				isRacing = true;
				int countdownTime = 0;
				// A non-numeric value leaves 0, so Countdown(-1) starts the race at once.
				int.TryParse (eventData, out countdownTime);
				// Each step decrements before firing again. If the fired "Countdown" event comes
				// back here, data "3" produces "2", "1", "0" and then "Start".
				this.Countdown (countdownTime - 1);
				break;
			case "Next":

				// Only a finished result can unlock follow-up races; Unlock itself also ignores
				// positions of zero or less.
				if (player.result.finished && race != null) {
					Unlock (trackID, race.name, player.result.position);
				}
				if (GM.Instance.Player.car != null && defCarPosition != null)
					GM.Instance.Player.car.SetPosition (defCarPosition.position, defCarPosition.rotation);

				if (race != null) {
					var key = String.Format ("events.{0}_{1}.updateresults", trackID, race.name);
					
					// A localized override wins when present: value "1" applies the result and any
					// other value suppresses it. Without the key, race.updateResults decides.
					if ((I18n.Instance.ContainsKey (key) && key.i18n () == "1") 
						|| (!I18n.Instance.ContainsKey (key) && race.updateResults)) {
						player.ApplyLastResult (false);
					}
				}
				Profile.Instance.Save ();

				// Mission races that skip the lobby return the player to the Redland scene; every
				// other race reopens the lobby.
				if (race != null && race.missionRace && mission != null && !string.IsNullOrEmpty (mission.SkipLobbyWithMissionRace (sceneName))) {
					RemoveRace ();
					GM.Instance.LoadLevel ("Redland");
				} else {
					RemoveRace ();
					GM.Instance.CreateUI ("RaceLobby");			
				}
				break;
			}
		}

        /// <summary>
        /// Tears down the current race and hides the dashboard canvas of the camera's car; calling
        /// it with no race only clears the flags.
        /// </summary>
        public void RemoveRace()
        {
            if (CameraManager.Instance.Car != null)
                CameraManager.Instance.Car.DashCanvas = false;
            if (race != null)
            {
                
				race.Clear ();
                race.Kill();
				race = null;
            }
			isRacing = false;

		}

        /// <summary>
        /// A count below zero ends the countdown with "Start"; otherwise the number is fired as the
        /// next "Countdown" event with 1.0f as its extra argument.
        /// </summary>
        private void Countdown (int count)
		{
			if (count < 0) {
				GM.Instance.Event (GameEventType.RACE, "Start");		
			} else {
				string countdown = Convert.ToString (count);
				GM.Instance.Event (GameEventType.RACE, "Countdown", countdown, 1.0f);
			}
		}

		/// <summary>
		/// Cycles the camera to the next driver's car; it does nothing outside a race or in the
		/// Free and TV camera modes.
		/// </summary>
		public void NextDriverCamera ()
		{
			if (!isRacing)
				return;
			CameraManager cameraManager = CameraManager.Instance;

			if (player == null || race == null || cameraManager.Cmmode == CameraManager.CMMode.Free || cameraManager.Cmmode == CameraManager.CMMode.TV) {
				return;
			}
			driverIdx++;
			// Wraps to the first driver after the last one, and also falls back to index 0 if the
			// slot holds null.
			if (driverIdx >= race.drivers.Count) {
				driverIdx = 0;
			}
			if (race.drivers [driverIdx] == null) {
				driverIdx = 0;
			}
			var d = race.drivers [driverIdx];
			if (d.car != null)
				cameraManager.ChangeCar (d.car);
		}

		#endregion

		#region Track and races
		private bool isRacing = false;
		public bool IsRacing { get { return isRacing; } }

		private Race race;
		public Race Race { get { return race; } }
		private int driverIdx = 0;
		private Driver player = null;

		private string trackID = "";
		public string TrackID { get { return trackID; } set { trackID = value; } }

		/// <summary>
		/// During a race the getter returns the car of the driver at driverIdx, otherwise the GM
		/// player's car. The count check keeps a stale index from going out of range.
		/// </summary>
		public CarLogic ActiveCar { get {
				if (isRacing && race != null && race.drivers != null && race.drivers.Count > driverIdx) {
					return race.drivers [driverIdx].car;
				} else
					return GM.Instance.Player.car;
			}
			// The setter moves driverIdx to the driver owning the given car; if no driver owns it,
			// the index stays unchanged.
			set {
				if (race != null && race.drivers != null && race.drivers.Count > 0) {
					for (int i = 0; i < race.drivers.Count; i++) {
						if (race.drivers [i].car == value) {
							driverIdx = i;
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads the track
		/// </summary>
		/// <returns><c>true</c>, if track was loaded, <c>false</c> otherwise.</returns>
		/// <param name="track">Track ID, not scene name (AirStrip != Redland, because mode differs)</param>
		public bool LoadTrack (string track)
		{
			// Asking for the current track returns at once. Otherwise trackID is updated before
			// the scene check, so it changes even when no scene has to load.
			if (trackID == track)
				return true;
			Scene activeScene = SceneManager.GetActiveScene ();
			string sceneName = activeScene.name;
			var previousTrack = trackID;

            trackID = track;
            // Several track IDs share one scene (Redland, Boodja or Yanagin); the travelTo* fields
            // are set before LoadLevel to tell the loaded scene which mode and track or car
            // position to use.
            if (track == "Redland")
            {
                if (sceneName == "Redland")
                    return true;
                GM.Instance.travelToTrack = "";
                GM.Instance.LoadLevel("Redland");
            } else
            if (track == "AirStrip")
            {
				// Already being in Redland returns true without setting the RACE mode or the
				// AirStrip travel target.
				if (sceneName == "Redland")
					return true;
                GM.Instance.travelToGameMode = GameController.Mode.RACE;
                GM.Instance.travelToTrack = "AirStrip";
                GM.Instance.LoadLevel("Redland");
            }
			else if (track == "YanaginCounty") {
				if (sceneName == "Yanagin")
					return true;
				GM.Instance.travelToTrack = "";
				GM.Instance.LoadLevel("Yanagin");
			} else 
			if (track == "NoorduYanagin")
            {
				// These cross-county tracks ignore the active scene: they load Redland with a car
				// position unless the previous track ID was Redland, and still return true.
				if (previousTrack != "Redland")
				{
					GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
					GM.Instance.travelToCarPosition = "Yanagin";
					GM.Instance.travelToTrack = "";
					GM.Instance.LoadLevel("Redland");
				}
            } else if (track == "DoogaCounty") {
				if (sceneName == "Boodja")
					return true;
				GM.Instance.travelToTrack = "";
				GM.Instance.LoadLevel("Boodja");
			} else if (track == "NoorduBoodja")
            {
				if (previousTrack != "Redland")
				{
					GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
					GM.Instance.travelToCarPosition = "Boodja";
					GM.Instance.travelToTrack = "";
					GM.Instance.LoadLevel("Redland");
				}
            }
            else if (track == "DoogaMine")
            {
                if (sceneName == "Boodja")
                    return true;
                GM.Instance.travelToGameMode = GameController.Mode.RACE;
                GM.Instance.travelToTrack = "DoogaMine";
                GM.Instance.LoadLevel("Boodja");
            }
            else if (track == "BoodjaLake")
            {
                if (sceneName == "Boodja")
                    return true;
                GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
				GM.Instance.travelToCarPosition = "BoodjaLake";
				GM.Instance.travelToTrack = "";
                GM.Instance.LoadLevel("Boodja");
            } else
            if (track == "BulletRun")
            {
                if (sceneName == "Boodja")
                    return true;
                GM.Instance.travelToGameMode = GameController.Mode.RACE;
                GM.Instance.travelToTrack = "BulletRun";
                GM.Instance.LoadLevel("Boodja");
            } 

			else
			if (track == "BoodjaLake400")
			{
				if (sceneName == "Boodja")
					return true;
				GM.Instance.travelToGameMode = GameController.Mode.RACE;
				GM.Instance.travelToTrack = "BoodjaLake400";
				GM.Instance.LoadLevel("Boodja");
			} else
			if (track == "BoodjaLake800")
			{
				if (sceneName == "Boodja")
					return true;
				GM.Instance.travelToGameMode = GameController.Mode.RACE;
				GM.Instance.travelToTrack = "BoodjaLake800";
				GM.Instance.LoadLevel("Boodja");
			} else
			if (track == "BoodjaLake1600")
			{
				if (sceneName == "Boodja")
					return true;
				GM.Instance.travelToGameMode = GameController.Mode.RACE;
				GM.Instance.travelToTrack = "BoodjaLake1600";
				GM.Instance.LoadLevel("Boodja");
			} else
			if (track == "Imalona")
			{
				if (sceneName == "Imalona")
					return true;
                GM.Instance.travelToTrack = "";
                GM.Instance.LoadLevel("Imalona");
			} else
			if (track == "Gutta")
			{
				if (sceneName == "Gutta")
					return true;
                GM.Instance.travelToTrack = "";
                GM.Instance.LoadLevel("Gutta");
			} else 
			if (track == "Yanagin")
			{
				if (sceneName == "Yanagin")
					return true;
                GM.Instance.travelToGameMode = GameController.Mode.RACE;
                GM.Instance.travelToTrack = "Yanagin";
                GM.Instance.LoadLevel("Yanagin");
			} else 
			if (track == "MountYanagin")
			{
				if (sceneName == "Yanagin")
					return true;
                GM.Instance.travelToGameMode = GameController.Mode.RACE;
                GM.Instance.travelToTrack = "MountYanagin";
				GM.Instance.LoadLevel("Yanagin");
			} else {
				// An unknown ID clears trackID, so AddRace refuses to build races until a valid
				// track is loaded.
				trackID = "";
				return false;
			}
			return true;
		}

		/// <summary>
		/// Unlocks the races listed in "events.&lt;track&gt;_&lt;race&gt;.unlock" when the position
		/// is within the numeric limit in ".position". With limit "3" and list
		/// "Gutta_Hill,Imalona_Drift", a 2nd place unlocks both, while 4th, 0 or a non-numeric
		/// limit unlocks nothing.
		/// </summary>
		public void Unlock (string trackID, string race, int position )
		{
			var key = string.Format("events.{0}_{1}.position", trackID, race);
			var unlockKey = string.Format("events.{0}_{1}.unlock", trackID, race);
			if (position > 0 
				&& I18n.Instance.ContainsKey (key)
				&& I18n.Instance.ContainsKey (unlockKey)) {
				int max;
				if (int.TryParse (key.i18n (), out max)) {
					string[] unlockRaces = unlockKey.i18n ().Split (',');
					if (position <= max) {
						foreach (var unlock in unlockRaces) {
							// Each entry is split at its first underscore into track ID and race
							// name, and its mode is read from "events.<entry>.mode".
							int indexOfApos = unlock.IndexOf ('_');
							string raceTrack = unlock.Substring (0, indexOfApos);
							string raceName = unlock.Substring (indexOfApos + 1);
							Race.Mode mode = string.Format ("events.{0}.mode", unlock).i18n ().ToEnum<Race.Mode> ();
							UnlockRace (mode, raceTrack, raceName);
						}
					}
				}
			
			}
		}

		/// <summary>
		/// Records an unlocked race as a finished result with no position under the player's name;
		/// this needs Init to have set the player. An empty track ID does nothing, not even the
		/// GAME event.
		/// </summary>
		public void UnlockRace (Race.Mode mode, string trackID, string race)
		{
			if (trackID == null || trackID.Length == 0)
				return;

			GM.Instance.Event (GameEventType.GAME, "UnlockRace", trackID);
			RaceResult rr 	= new RaceResult ();
			rr.mode 		= mode;
			rr.trackID 		= trackID;
			rr.race 		= race;
			rr.driver 		= player.Name;
			rr.finished 	= true;
			player.AddRaceResult (rr);
		}

		/// <summary>
		/// Returns null while no track is loaded or when the prefab cannot be found.
		/// </summary>
		public Race AddRace (string prefabName, bool startDialogEvent = true, string startEvent = null)
		{
			if (trackID == null || trackID.Length == 0)
				return null;

			if (race != null) {
				// Instances are renamed to their prefab name below, so asking again for the same
				// prefab returns the live race instead of rebuilding it.
				if (race.gameObject.name == prefabName)
					return race;
				GameObject.Destroy (race.gameObject);
				race = null;
			}

			string raceDescVarible = racePrefabs + trackID + "/" + prefabName;
			GameObject raceObject = null;
			try {
				raceObject = Resources.Load<GameObject> (raceDescVarible);
				// Load race from DLC
				if (raceObject == null) {
					// Resources is tried first; the DLC manager is only asked when no built-in
					// prefab matches the path.
					raceObject = DLCManager.Instance.LoadPrefab (raceDescVarible);
				}
				if (raceObject != null) {			
					raceObject = UnityEngine.Object.Instantiate (raceObject);
					raceObject.name = prefabName;
				} else
					throw new Exception ();
			} catch {
				return null;
			}

            // Parenting under the root "/Game" object is optional; without it the race stays at
            // scene root.
            GameObject gameObject = GameObject.Find("/Game");
            if (gameObject != null)
                raceObject.transform.parent = gameObject.transform;
			race = raceObject.GetComponent<Race> ();
			// Exactly one start event is raised: "StartDialog" by default, or the caller's UI
			// event after 0.01f when the dialog is skipped.
			if (startDialogEvent) {
				GM.Instance.Event (GameEventType.RACE, "StartDialog");
			} else if (!String.IsNullOrEmpty (startEvent)) {
				GM.Instance.Event (GameEventType.UI, startEvent, null, 0.01f);
			}
			return race;
		}

		/// <summary>
		/// Checks the race at the track is finished or not.
		/// <para>If one of it is finished returns false, if none of it finished returns true.</para>
		/// </summary>
		/// <returns><c>false</c>, if locked was ised, <c>true</c> otherwise.</returns>
		/// <param name="track">Track ID</param>
		public bool IsLocked (string track)
		{
			// A track counts as unlocked as soon as the player has any result there whose mode is
			// not STREETRACE; with no player it is always locked.
			RaceResult[] raceResults = new RaceResult [] {};
			if (player != null) {
				raceResults = player.GetRaceResults (track);
			}
			bool raceNotFinished = true;
			foreach (var result in raceResults) {
				if (result.mode == Race.Mode.STREETRACE)
					continue;
				raceNotFinished = false;
				break;
			}
			return raceNotFinished;
		}

		/// <summary>
		/// Gets the available races.
		/// </summary>
		/// <returns>The available races.</returns>
		/// <param name="currentTrackOnly">If set to <c>true</c> current-selected track only.</param>
		public RaceResult[] GetAvailableRaces (bool currentTrackOnly = true)
		{
			if (player == null) {
				return new RaceResult[]{};
			}
			if (currentTrackOnly) {
				return player.GetRaceResults (trackID);
			} else {
				return player.GetRaceResults ("");
			}
		}

		/// <summary>
		/// Gets the race points for given race and position. Position is from 1 to 3, for gold, silver, bronze medals.
		/// <remarks>returns 0 if not found, or position is not valid number</remarks>
		/// </summary>
		/// <returns>The race point.</returns>
		/// <param name="trackID">TrackID</param>
		/// <param name="race">Race name</param>
		/// <param name="position">Position (1 - 3)</param>
		public int GetRacePoint (string trackID, string race, int position)
		{
			// Positions 1, 2 and 3 read the keys point_high, point_med and point_low; position 2
			// on track "Gutta", race "Sprint" reads "events.Gutta_Sprint.point_med". An empty
			// translation gives 0, and a non-numeric one makes int.Parse throw.
			var key = string.Format ("events.{0}_{1}", trackID, race);
			string point = "";
			switch (position) {
			case 1:
				point = (key + ".point_high").i18n ();
				break;
			case 2:
				point = (key + ".point_med").i18n ();
				break;
			case 3:
				point = (key + ".point_low").i18n ();
				break;
			default:
				return 0;
			}
			if (point.Length == 0)
				return 0;
			return int.Parse (point);
		}

        public int GetRaceBonusPoint(string trackID, string race)
        {
            var key = string.Format("events.{0}_{1}.bonus_points", trackID, race);
            // Defaults to 1 point when no bonus key exists.
            string point = "1";
            if (I18n.Instance.ContainsKey (key))
                point = key.i18n ();
            return int.Parse (point);
        }

		/// <summary>
		/// Gets the race minimap. If no minimap specified - returns null.
		/// </summary>
		/// <returns>The race minimap.</returns>
		public Minimap GetMinimap() {
            // Each call adds a new minimap HUD through GM; it returns null when the race names no
            // minimap or the HUD has no Minimap component.
            if (race != null && !string.IsNullOrEmpty(race.minimapName))
            {
                GameObject hud = GM.Instance.AddHud("Minimaps/" + race.minimapName);
                if (hud != null)
                    return hud.GetComponent<Minimap>();
            }
            return null;
        }

		#endregion

		#region NPC selection

		/// <summary>
		/// NOVICE and AMATEUR both map to the AMATEUR race skill; any unlisted driver skill gets
		/// ALL.
		/// </summary>
		private Race.Skill GetSkillForPlayer ()
		{
			switch (player.Skill) {
			case Driver.Skills.NOVICE:
			case Driver.Skills.AMATEUR:
				return Race.Skill.AMATEUR;
			case Driver.Skills.PRO:
				return Race.Skill.PRO;
			case Driver.Skills.REVHEAD:
				return Race.Skill.REVHEAD;
			default:
				return Race.Skill.ALL;
			}
		}

		/// <summary>
		/// Gets the opponent driver for given Race and/or RaceMission
		/// </summary>
		/// <returns>The opponent.</returns>
		/// <param name="race">Race.</param>
		/// <param name="rm">Rm.</param>
		public Driver[] GetOpponent (Race race, RaceMission rm = null)
		{
			// A race takes precedence over the mission. Only RACE and CHALLENGE races and the four
			// listed mission kinds produce opponents; every other case returns null.
			if (race != null) {
				switch (race.RaceMode) {
				case Race.Mode.RACE:
					RaceLap r = (RaceLap)race;
					return GetRacelapOpponents (r);
				case Race.Mode.CHALLENGE:
					Challenge ch = (Challenge)race;
					return GetChallengeOpponent (ch);
				}
			} else if (rm != null) {
				switch (rm.kind) {
				case RaceMission.Kind.Challenge:
				case RaceMission.Kind.TeamChallenge:
					return GetMissionChallengeOpponent (rm);
				case RaceMission.Kind.Quicky:
				case RaceMission.Kind.Sponsored:
					return GetMissionRaceOpponents (rm);
				}
			}
			return null;
		}

		/// <summary>
		/// Walks all NPC names for the player's skill and keeps drivers whose default car the
		/// player does not own. It stops at 4 opponents, or at 1 for DRAG events, and may return
		/// fewer.
		/// </summary>
		private Driver[] GetMissionRaceOpponents (RaceMission rm)
		{
			List<Driver> opponents = new List<Driver> ();

			List<string> randList = new List<string> ();
			foreach (string npc in GM.Instance.GetDriverNames(-1, GetSkillForPlayer())) {
				randList.Add (npc);
			}
			foreach (var key in randList) {
				Driver choiceShallowCopy = null;
				var carType = rm.carTypeForEvent;
				int limitedNumOfDriversWithThisCar = (rm.carTypeForEvent != Driver.CarType.DRAG) ? 4 : 1;
				choiceShallowCopy = GM.Instance.GetDriver (carType, key);
				if (ValidateCar (choiceShallowCopy)) {
					opponents.Add (choiceShallowCopy);
				}
				if (opponents.Count == limitedNumOfDriversWithThisCar)
				        break;
			}
			return opponents.ToArray ();
			}

			/// <summary>
			/// Gets the racelap opponent driver list for given RaceLap event
			/// </summary>
			/// <returns>The racelap opponents.</returns>
			/// <param name="r">RaceLap event</param>
			private Driver[] GetRacelapOpponents (RaceLap r)
			{
				List<Driver> opponents = new List<Driver> ();

				List<string> randList = new List<string> ();
				// Entries of a limited NPC list may carry extra comma-separated fields; only the
				// first field is used as the driver name.
				if (r.limitedRaceNpcList.Length != 0) {
					List<string> npcList = new List<string>(r.limitedRaceNpcList);
					// The shuffled order decides which eligible drivers fill the grid first.
					GM.Randomize (npcList);
					if (r.driverSkill == Race.Skill.ALL) {
						foreach (var npc in npcList) {
							randList.Add (npc.Split (',') [0]);
						}
					} else {
						// Race.Skill.PLAYER means the opponent skill follows the player's own
						// skill.
						var skill = (r.driverSkill != Race.Skill.PLAYER) ? r.driverSkill : GetSkillForPlayer();
						randList = GetLimitedOpponentForSkills (npcList, GetSkillPriorityForSkill (skill), r.numberOfRacers -1);
					}
				} else {
					var skill = (r.driverSkill != Race.Skill.PLAYER) ? r.driverSkill : GetSkillForPlayer();
					foreach (string npc in GM.Instance.GetDriverNames(-1, skill)) {
						randList.Add (npc);
					}
				}
				foreach (var key in randList) {
					Driver choiceShallowCopy = null;
					var carType = r.carTypes[0];
					if (r.limitedRaceNpcList.Length != 0)
						carType = r.GetLimitedCarType(key, carType);

					choiceShallowCopy = GM.Instance.GetDriver (carType, key);
					if (ValidateCar (choiceShallowCopy)) {
						opponents.Add (choiceShallowCopy);
					}
					if (opponents.Count == r.numberOfRacers - 1)
						break;
				}
				return opponents.ToArray ();
		}



		/// <summary>
		/// Joins the names for the three priority skills in priority order, keeping the shuffled
		/// order inside each group.
		/// </summary>
		private List<string> GetLimitedOpponentForSkills (List<string> randList, Race.Skill[] skillPriority, int numberOfOpponents)
		{
			List<string> result = GetNameForSkill (randList, skillPriority[0]);
			result.AddRange (GetNameForSkill (randList, skillPriority[1]));
			result.AddRange (GetNameForSkill (randList, skillPriority[2]));
			return result;
		}

		/// <summary>
		/// Orders skills by closeness to the requested one: PRO_AND_REVHEAD gives PRO, AMATEUR,
		/// REVHEAD. Combined and unknown skills fall back to a table that starts with their lower
		/// or amateur end.
		/// </summary>
		private Race.Skill[] GetSkillPriorityForSkill (Race.Skill skill)
		{
			switch (skill) {
			case Race.Skill.AMATEUR:
			case Race.Skill.AMATEUR_AND_PRO:
				return new Race.Skill[]
				{
					Race.Skill.AMATEUR,
					Race.Skill.PRO,
					Race.Skill.REVHEAD,
				};
			case Race.Skill.PRO:
			case Race.Skill.PRO_AND_REVHEAD:
				return new Race.Skill[]
				{
					Race.Skill.PRO,
					Race.Skill.AMATEUR,
					Race.Skill.REVHEAD,
				};
			case Race.Skill.REVHEAD: 
				return new Race.Skill[]
				{
					Race.Skill.REVHEAD,
					Race.Skill.PRO,
					Race.Skill.AMATEUR,
				};

			default:
				return new Race.Skill[]
					{
						Race.Skill.AMATEUR,
						Race.Skill.PRO,
						Race.Skill.REVHEAD,
					};
			}
		}



		private List<string> GetNameForSkill (List<string> names, Race.Skill skill)
		{
			List<string> result = new List<string> ();
			foreach (var d in names)
			{
				var driverName = d.Split (",") [0];
				// Names whose localized skill text matches none of the three skills are dropped
				// entirely.
				if (string.Format ("drivers.{0}.skill", driverName).i18n () == skill.ToString())
					result.Add (driverName);
			}
			return result;
		}

		/// <summary>
		/// Tries up to 50 random single drivers one skill step above the player's (skill++ moves to
		/// the next enum value). Drivers whose car the player owns or that is a prize car are
		/// rejected. After 50 misses it returns an empty array.
		/// </summary>
		private Driver[] GetMissionChallengeOpponent (RaceMission rm)
		{
			Driver driver = null;
			int attempts = 0;
			while (driver == null && attempts++ < 50) {
				Race.Skill skill = GetSkillForPlayer();
				if (skill < Race.Skill.ALL)
					skill++;
				var keys = GM.Instance.GetDriverNames(1, skill);
				driver = GM.Instance.GetDriver (
					rm.carTypeForEvent,
					keys [0]);
				if (!ValidateCar (driver) || Profile.Instance.prizeCars.Contains(driver.DefaultCar)) {
					driver = null;
				}
			}
			if (driver == null)
				return new Driver[0];
			if (rm.kind == RaceMission.Kind.Challenge || rm.kind == RaceMission.Kind.TeamChallenge) {
				rm.client = driver.Id;

				if (rm.kind == RaceMission.Kind.TeamChallenge) {
					rm.finishMoney = 0;
				} else {
					CarLogic car = GM.Instance.GetCar (driver.DefaultCar);
					// The payout is truncated to an int and rounded down to the hundred: a sell
					// price of 12345 with factor 1 gives 16048.5, then 16048, then 16000.
					rm.finishMoney = ((int)(car.RawSellPrice * 1.3f * Mission.payoutFactor) / 100) * 100;
					GM.Instance.RemoveCar (driver.DefaultCar);
				}
			}
			return new Driver[] { driver };
		}

		/// <summary>
		/// Sets the challenge mode as a side effect. CAR means racing for the opponent's car and
		/// CASH means racing for money; when the opponent's car is already a prize car, the mode is
		/// CASH.
		/// </summary>
		private Driver[] GetChallengeOpponent (Challenge ch)
		{
			Driver driver = null;

			RaceResult result = player.GetRaceResult (player.result.Key);

			if (ch.bossList.Length != 0) {
				// Until the player holds first place for the current result key, the first boss is
				// always the opponent, in CAR mode.
				if (result == null || (result != null && result.position != 1)) {
					driver = GM.Instance.GetDriver (
						ch.carTypes [0],
						ch.bossList [0], true);
					ch.ActiveChallengeMode =  Challenge.ChallengeMode.CAR;
					return new Driver[] { driver };
				}
			}

			// Random.Range with int bounds excludes the upper one, so this is a 50% roll between 0
			// and 1.
			if (UnityEngine.Random.Range (0, 2) == 0 && ch.bossList.Length != 0) {
				List<string> npcList = new List<string>(ch.bossList);
				GM.Randomize (npcList);
				foreach (var npc in npcList) {
					// Track boss
					if (!GM.Instance.trackBosses.Contains(npc) || (GM.Instance.trackBosses.Contains(npc) && Profile.Instance.beatenUpRacers.Contains(string.Format("drivers.{0}.name", npc)))) {
						driver = GM.Instance.GetDriver (
							ch.carTypes [0],
							npc, true);
						if (driver != null && ValidateCar (driver)) {
							ch.ActiveChallengeMode = Profile.Instance.prizeCars.Contains(driver.DefaultCar) ? Challenge.ChallengeMode.CASH :  Challenge.ChallengeMode.CAR;
							return new Driver[] { driver };
						}
					}
				}
			}
			ch.ActiveChallengeMode = Challenge.ChallengeMode.CASH;
			driver = null;
			int attempts = 0;
			while (driver == null && attempts++ < 50) {
				var keys = GM.Instance.GetDriverNames(1, ch.driverSkill);
				driver = GM.Instance.GetDriver (
					ch.carTypes [0],
					keys [0]);
				if (ValidateCar (driver)) {
					// The continue keeps a valid driver and leaves the loop, because driver is no
					// longer null. Valid REVHEAD drivers are kept only if already beaten. After 50
					// misses the returned array holds a single null.
					if (driver.Skill != Driver.Skills.REVHEAD || (Profile.Instance.beatenUpRacers.Contains(string.Format("drivers.{0}.name", keys[0]))))
						continue;
				}
				driver = null;
			}
			return new Driver[] { driver }; 
		}

		/// <summary>
		/// Determines if driver car is not owned by the player yet
		/// </summary>
		/// <returns><c>true</c> if driver's car is not owned; otherwice <c>false</c>.</returns>
		/// <param name="driver">Driver</param>
		private bool ValidateCar (Driver driver)
		{
			if (driver == null)
				return false; 
			string c = driver.DefaultCar;
			if (player.HasCar (c))
				return false;
			return true;
		}

        public string GetStartingPlaceOfStreetRace(string prefabName)
        {
            // Reads the start place from "streetrace.<prefab>.place", or returns null when the key
            // is missing.
            string key = string.Format("streetrace.{0}.place", prefabName);
            if (I18n.Instance.ContainsKey(key))
                return key.i18n ();
            return null;
        }

        #endregion
    }
}
