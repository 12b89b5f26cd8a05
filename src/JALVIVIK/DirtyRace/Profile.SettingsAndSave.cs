/*
 * Holds settings shared across the game as static fields on the partial Profile class, and writes
 * the profile out through saveManager together with state held by MissionControl, VFactory,
 * ParkingManager and TreasureManager. Save copies statics and instance fields into named keys,
 * flattening collections into separator-joined strings. It makes one final saveManager.Save() call
 * after all keys are written and three keys are deleted. UpdateLegacySave reads up to three legacy
 * profile slots, loads each according to its stored version and passes it through LegacyUpdater,
 * whose upgrade steps run in ascending order. The nested VisualQualitySettings builds a cached
 * list of resolutions, one per size, and pushes the stored display values to Unity in Apply.
 */
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using Rewired;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public sealed partial class Profile
	{
		private static readonly Profile instance = new Profile();

		/// <summary>
		/// Default camera name; Save writes it unchanged under the "driveCamera" key.
		/// </summary>
		public static string driveCamera = "Hood";		
		public static string lastMode = "";
		
		/// <summary>
		/// Save writes these three under the lower-case keys "volume", "sfxvolume" and
		/// "menumusicvolume", which do not match the field names.
		/// </summary>
		public static float volume    = 1.0f;
		public static float sfxVolume = 1.0f;
		public static float menuMusicVolume = 1.0f;
		/// <summary>
		/// Static-only holder for display settings. A width or height of 0 means no resolution was
		/// chosen, and Apply then leaves the screen resolution alone.
		/// </summary>
		public class VisualQualitySettings
		{
			public static int currentAntialiasLevel;
			public static int currentQualityLevel;
			public static int currentScreenWidth = 0;
			public static int currentScreenHeight = 0;
			public static bool atmosphere;
			/// <summary>
			/// The spelling is also used as the save key "performaceMode", so renaming the key
			/// would separate it from values already stored.
			/// </summary>
			public static bool performaceMode = true;
			public static int vSyncToggle;
			public static int fullscreenToggle;
			public static float drawDistance;

			/// <summary>
			/// Filled once, on the first read of Resolutions, and never cleared, so later reads
			/// return the same list.
			/// </summary>
			private static List<Resolution> resolutions = new List<Resolution>();

			public static List<Resolution> Resolutions
			{
				get
				{
					// Only the highest refresh rate is kept for each width×height. With
					// 1920x1080@60 then @144, the 60 entry is added, then removed when 144 is
					// seen, and 144 is added. In the reverse order, 60 finds the existing 144
					// entry, sets foundMatch and is skipped. An equal refresh rate is also
					// skipped.
					if (resolutions.Count == 0)
					{
						// get resolutions from Unity, which contains duplicates
						// for each refresh rate
						// we are only interested in the highest refresh rate
						// for our valid resolutions
						foreach (Resolution unityRes in Screen.resolutions)
						{
							if (IsValidResolution(unityRes))
							{
								// check to see if this resolution has already been added
								bool foundMatch = false;
								// The loop walks backwards so that RemoveAt(i) only shifts entries
								// that have already been checked.
								for (int i = resolutions.Count - 1; i >= 0; --i)
								{
									if (resolutions[i].width == unityRes.width &&
										resolutions[i].height == unityRes.height)
									{
										if (resolutions[i].refreshRate < unityRes.refreshRate)
										{
											// remove the lower refresh rate resolution
											// since we found a higher possible refresh rate
											resolutions.RemoveAt(i);
										}
										else
										{
											// we found an existing entry with this resolution and refresh rate
											foundMatch = true;
										}
									}
								}

								// if this resolution was not in our list already, add it
								if (foundMatch == false)
									resolutions.Add(unityRes);
							}
						}
					}
					return resolutions;
				}
			}

			/// <summary>
			/// Pushes only fullscreen, resolution, vSync and quality level to Unity, then refreshes
			/// camera post-processing. Fullscreen is assigned both before and after the other
			/// steps.
			/// </summary>
			public static void Apply()
			{
				Screen.fullScreen = fullscreenToggle > 0;

				int w = currentScreenWidth;
				int h = currentScreenHeight;
				int level = currentQualityLevel;

				// Both dimensions must be non-zero. If no entry matches the saved size, for
				// example a size the current display does not list, the resolution stays as it is.
				if (w != 0 && h != 0)
				{
					foreach (Resolution res in Resolutions)
					{
						if (IsValidResolution(res))
						{
							// Resolutions holds one entry per size, so this call runs at most
							// once.
							if (w == res.width && h == res.height) {
								Screen.SetResolution(res.width, res.height, fullscreenToggle > 0);
							}
						}
					}
				}

				QualitySettings.vSyncCount = vSyncToggle;
				// The second argument, true, applies expensive changes such as antialiasing
				// immediately, not on a later level change.
				QualitySettings.SetQualityLevel(level, true);
				CameraManager.Instance.UpdatePostProcessingStack();
				Screen.fullScreen = fullscreenToggle > 0;
			}
		}

		/// <summary>
		/// Save stores this as its integer value under "gender".
		/// </summary>
		public static Gender gender = Gender.Male;

		public static int gold;
		public static int silver;
		public static int bronze;
		
		public static float normalOilPrice = 6.0f; 
		public static float sportOilPrice = 15.0f;
		public static float racingOilPrice = 25.0f;
		
		public static double time;

		/// <summary>
		/// Saved under "steering_sensitivity", "steering_gamma", "joystick_steering_sensitivity"
		/// and "joystick_steering_gamma"; the keys differ from the field names.
		/// </summary>
		private static float keyboardSensitivity = 1.4f;
		private static float keyboardGamma = 0.5f;
		private static float joystickSensitivity = 1.4f;
		private static float joystickGamma = 0.5f;

		/// <summary>
		/// Save writes through the UseHShift property, not through this field directly.
		/// </summary>
		private static bool useHShift = false;
		
		/// <summary>
		/// Returns without writing anything, global keys included, while the player is busy or
		/// saveManager is null. Otherwise it writes global keys to both stores, then profile keys,
		/// then data from other managers and the lists built here. It then deletes three keys and
		/// ends with saveManager.Save().
		/// </summary>
		public void Save()
		{
			if(GM.Instance.Player.Busy) //we do not save for the busy mode
				return;

			if (saveManager == null)
			{
				return;
			}

			// Reset before it is written below, so the stored camera index and the in-memory field
			// are both 0 after a save.
			cameraIndex = 0;
			// Language and selected slot are stored both as saveManager globals and in Unity
			// PlayerPrefs under the same key names that UpdateLegacySave copies into PlayerPrefs.
			saveManager.SetGlobalString("language",currentLang.ToString());
			saveManager.SetGlobalInt("selectedIndex",profileIndex);			
			PlayerPrefs.SetString("language", currentLang.ToString());
			PlayerPrefs.SetInt("selectedIndex",profileIndex);			
			

			saveManager.SetString("build.version", GM.VersionNumber);
			// This "selectedIndex" is the per-profile key and holds this.Index. The global key of
			// the same name written above holds profileIndex.
			saveManager.SetInt("selectedIndex", this.Index);
			saveManager.SetInt("showedRevision", this.showedRevision);
			saveManager.SetInt("version", Profile.saveVersion);
			saveManager.SetString("name", this.name);
			saveManager.SetString("driveCamera", Profile.driveCamera);
			saveManager.SetInt("gender", (int)Profile.gender);
			saveManager.SetInt("gameMode", (int)this.GameMode);
			saveManager.SetInt("skill", (int)this.skill);
			saveManager.SetInt("skillpoints", this.skillpoints);
			saveManager.SetInt("racepoints", this.racepoints);
			saveManager.SetInt("mechanicpoints", this.mechanicpoints);
			saveManager.SetInt("dealerpoints", this.dealerpoints);
			saveManager.SetInt("gold", Profile.gold);
			saveManager.SetInt("silver", Profile.silver);
			saveManager.SetInt("bronze", Profile.bronze);
			saveManager.SetDouble("time", Profile.time);
			saveManager.SetDouble("lastMissionTime", MissionControl.Instance.LastMissionTime);
			saveManager.SetInt("raceMissionPoints", MissionControl.Instance.raceMissionPoints);
			saveManager.SetInt("dealerMissionPoints", MissionControl.Instance.dealerMissionPoints);
			saveManager.SetInt("triggeredMissions", MissionControl.Instance.triggeredMissions);
			saveManager.SetInt("cameraIndex", this.cameraIndex);
			saveManager.SetFloat("volume", Profile.volume);
			saveManager.SetFloat("sfxvolume", Profile.sfxVolume);
			saveManager.SetFloat("menumusicvolume", Profile.menuMusicVolume);
			saveManager.SetFloat("drawDistance", VisualQualitySettings.drawDistance);
			saveManager.SetDouble("balance", Profile.balance);
			saveManager.SetFloat("petrolInCan", this.petrolInCan);
			// A comma is the only separator, so an entry containing a comma cannot be told apart
			// from two entries. An empty collection is stored as "".
			saveManager.SetString("friends", string.Join(",", this.friends.ToArray()));
			saveManager.SetString("lastActions", string.Join(",", this.lastActions));
			saveManager.SetString("achievements", string.Join(",", this.achievements.ToArray()));			
			saveManager.SetString("gifts", string.Join(",", this.gifts.ToArray()));
			saveManager.SetString("beatenUpRacers", string.Join(",", this.beatenUpRacers.ToArray()));
			saveManager.SetString("places", string.Join(",", this.places.ToArray()));
			saveManager.SetInt("shifter", this.autoShifter ? 1 : 0);
			saveManager.SetFloat("k_deadzone", Profile.KeyboardDeadzone);
			saveManager.SetFloat("j_deadzone", Profile.JoystickDeadzone);
			saveManager.SetFloat("j_sensitivity", Profile.JoystickAxisSensitivity);
			saveManager.SetFloat("steering_sensitivity", Profile.keyboardSensitivity);
			saveManager.SetFloat("steering_gamma", Profile.keyboardGamma);
			saveManager.SetFloat("joystick_steering_sensitivity", Profile.joystickSensitivity);
			saveManager.SetFloat("joystick_steering_gamma", Profile.joystickGamma);
			saveManager.SetFloat("joystick_steering_maxrotation", this.joyMaxSteeringWheelRotation);
			saveManager.SetString("missionName", MissionControl.Instance.MissionName);
			saveManager.SetByteArray("missionData", MissionControl.Instance.MissionData);
			saveManager.SetString("freeSerials", VFactory.Instance.FreeSerials);
			saveManager.SetInt("serialCounter", VFactory.Instance.SerialCounter);
			saveManager.SetInt("factoryVersion", VFactory.Instance.Version);
			saveManager.SetInt("garageCounter", garageCounter);
			saveManager.SetInt("currentQualityLevel", VisualQualitySettings.currentQualityLevel);
			saveManager.SetInt("currentResolutionWidth", VisualQualitySettings.currentScreenWidth);
			saveManager.SetInt("currentResolutionHeight", VisualQualitySettings.currentScreenHeight);
			saveManager.SetInt("currentAntialiasLevel", VisualQualitySettings.currentAntialiasLevel);
			saveManager.SetInt("vSyncToggle", VisualQualitySettings.vSyncToggle);
			saveManager.SetInt("fullscreen", VisualQualitySettings.fullscreenToggle);
			saveManager.SetInt("atmosphere", VisualQualitySettings.atmosphere ? 1 : 0);
			saveManager.SetInt("performaceMode", VisualQualitySettings.performaceMode ? 1 : 0);
			saveManager.SetFloat("cockpitCameraFoV", this.cockpitCameraFoV);
			saveManager.SetInt("targetFPS", this.targetFPS);			
			// Input bindings are serialized by PlayerController and stored as one string.
			saveManager.SetString("keymaps", PlayerController.CreateSaveData());
			saveManager.SetInt("useHShift", Profile.UseHShift ? 1 : 0);
			saveManager.SetInt("directSteering", Profile.DirectSteering ? 1 : 0);
			saveManager.SetInt("playerCargoSerial", this.playerCargoSerial);
			saveManager.SetInt("playerPetrolCanSerial", this.playerPetrolCanSerial);
			saveManager.SetString("lastMode", Profile.lastMode);
			saveManager.SetString("lastStorageBox", this.lastStorageBox);	

			saveManager.SetInt("newspaperCars", this.newspaperCars);	
			saveManager.SetInt("numberOfTreasures", this.numberOfTreasures);	
			saveManager.SetDouble("jobIncome", this.jobIncome);	
			saveManager.SetInt("restorationCount", this.restorationCount);
			saveManager.SetInt("yellowAngel", this.yellowAngel);
			saveManager.SetInt("numberOfRefuels", this.numberOfRefuels);
			saveManager.SetDouble("highestCartValue", this.highestCartValue);
			saveManager.SetDouble("mostExpensiveCar", this.mostExpensiveCar);
            saveManager.SetInt("smokeyRaces", this.smokeyRaces);
            saveManager.SetInt("fanaticRaces", this.fanaticRaces);
			
		    // Built by hand in the same format string.Join would give: ["a","b"] becomes "a,b". A
		    // null prizeCars stores "".
		    string prizes = "";
            if (this.prizeCars != null)
            {
                foreach (string str in prizeCars)
                {
                    prizes += (prizes.Length == 0 ? str : ","+str);
                }
            }
            saveManager.SetString("prizeCars", prizes);
            
			string list = "";
			// Same comma format as prizeCars; a null carList stores "".
			if (carList != null) {
				foreach (var c in carList) {
					list += (list.Length == 0 ? c : ","+c);
				}				
			}

			// ActiveCar is updated in memory as a side effect: it takes the player car's name, or
			// "" when there is no car.
			ActiveCar = (GM.Instance.Player.car != null)? GM.Instance.Player.car.Name : "";
			saveManager.SetString("carlist", list);
			saveManager.SetString("activecar", ActiveCar);
			
			// Vehicle data goes to VFactory only when the player has a car.
			if (GM.Instance.Player.car != null) {
				VFactory.Instance.Save(GM.Instance.Player.car);
			}
			
			ParkingManager.Instance.Save();
			TreasureManager.Instance.Save();

			string bestResultsList = "";
			// Each best result is stored as serialized bytes under a key equal to its track ID.
			// "results" lists those IDs with commas so they can be looked up again. A track ID
			// equal to another key name would overwrite that key.
			foreach (var r in this.bestResults) {
				var trackID = r.Key;
				var prop = r.Value.GetProp();
				saveManager.SetByteArray(trackID, prop.Serialize());
				if (bestResultsList.Length > 0) {
					bestResultsList += ",";
				}
				bestResultsList += trackID;
			}
			saveManager.SetString("results", bestResultsList);
			
			string missionList = "";
			foreach (var m in MissionControl.Instance.completedMissions) {
				var missionID = m.Key;
				var saveData = m.Value;
				if (missionList.Length > 0) {
					missionList += ",";
				}
				// '{' plus the verbatim string gives the format "{0};{1};…;{6}". InvariantCulture
				// keeps number formatting the same on every locale. lastResult is stored as its
				// integer value.
				string missionData = string.Format(System.Globalization.CultureInfo.InvariantCulture, '{'+@"0};{1};{2};{3};{4};{5};{6}", saveData.successes, saveData.fails, saveData.skips, saveData.timeouts, saveData.lastBegin, saveData.lastEnd, (int) saveData.lastResult);
				// Each entry is "id:fields" and entries are joined with commas, for example
				// "m1:3;1;0;0;100;160;2,m2:…".
				missionList += string.Format("{0}:{1}", missionID, missionData);
			}
			saveManager.SetString("completedMissions", missionList);
			
			string customBoxData = "";
			foreach(var box in customBoxes)
			{
				if(customBoxData.Length > 0) customBoxData += ";";
				// Unlike the mission list, each entry here is "key,value" and entries are joined
				// with ";", for example "boxA,3;boxB,7".
				string dataEntry = string.Format('{'+@"0},{1}", box.Key, box.Value);
				customBoxData += dataEntry;
			}
			saveManager.SetString("customBoxes", customBoxData);
			saveManager.SetInt("customBoxId", this.customBoxId);
			saveManager.DeleteKey("items");
			saveManager.DeleteKey("petrolInCan");
			saveManager.DeleteKey("racemusicvolume");			
			// The single persist call. It comes after every key write, the manager saves and the
			// deletions above.
			saveManager.Save();
		}

		/// <summary>
		/// Does nothing unless a legacy save exists. After loading it, it copies the global
		/// language (default "") and selected slot (default 1) into Unity PlayerPrefs, then
		/// upgrades each of slots p1 to p3 whose name is non-empty. Its version key defaults to 1
		/// when missing.
		/// </summary>
		public void UpdateLegacySave()
		{			
			if(!PreviewLabs.PlayerPrefs.HasLegacySave()) return;
			
			PreviewLabs.PlayerPrefs.LoadLegacySave();
			
			PlayerPrefs.SetString("language", saveManager.GetString("language", ""));
			PlayerPrefs.SetInt("selectedIndex",saveManager.GetInt("selectedIndex",1));

			for (int i = 1; i <= 3; i++)
			{
				// Slot tags are "p1", "p2" and "p3", and each slot's keys are prefixed with the
				// tag, as in "p1.name".
				string legacy_tag = string.Format("p{0}", i);
				if (!string.IsNullOrEmpty(saveManager.GetString(legacy_tag + ".name", "")))
				{					
					int version = saveManager.GetInt(legacy_tag + ".version", 1);

					switch (version)
					{
						// Versions 1 to 10 are not converted. The previous save file is renamed to
						// ".unsupported", all prefs are deleted, and the unsupported flag is set
						// so the split below is skipped.
						case 1:
						case 2:
						case 3:
						case 4:
						case 5:
						case 6:
						case 7:
						case 8:
						case 9:
						case 10:
							// saves older than version 11 are not upgraded,
							// the old save is only preserved
							var filePath = Application.persistentDataPath + "/AdvancedPlayerPrefs.sav.prev";
							var newFilePath = Application.persistentDataPath + "/AdvancedPlayerPrefs.unsupported";
							PreviewLabs.PlayerPrefs.RenameFile(filePath, newFilePath);
							PreviewLabs.PlayerPrefs.DeleteAll();
							PreviewLabs.PlayerPrefs.unsupported_save = true;						
							break;
						// Version 11 has its own loader. Versions 12 to 14 share
						// LoadVersion_12_to_15, and LegacyUpdater then runs from the stored
						// version. Version 15 is only loaded. Any version above 15, or 0 and
						// below, reaches default and is left untouched.
						case 11:
							this.LoadVersion_11_to_12(legacy_tag);
							this.LegacyUpdater(11, legacy_tag);
							break;
						case 12:
							this.LoadVersion_12_to_15(legacy_tag);
							this.LegacyUpdater(12, legacy_tag);
							break;
						case 13:
							this.LoadVersion_12_to_15(legacy_tag);
							this.LegacyUpdater(13, legacy_tag);
							break;
						case 14:		
							this.LoadVersion_12_to_15(legacy_tag);
							this.LegacyUpdater(14, legacy_tag);
							break;
						case 15:
							this.LoadVersion_12_to_15(legacy_tag);
							break;
						default:							
							break;
					}					
				}				
			}			
			
			// The split runs only while the unsupported flag is unset.
			if(!PreviewLabs.PlayerPrefs.unsupported_save)
			{
				PreviewLabs.PlayerPrefs.SplitLegacySave();			
			}						
		}	
		
		/// <summary>
		/// Clears VFactory.Instance.Profile, then runs every step whose threshold is at least from,
		/// in ascending order. For example, from = 13 runs UpdateVersion14 and then
		/// UpdateVersion15. UpdateLegacySave passes only 11 to 14, so from there only the last four
		/// steps run.
		/// </summary>
		private void LegacyUpdater(int from, string id) 
		{
			VFactory.Instance.Profile = "";
			if (from <= 1)
				this.UpdateVersion1(id);
			
			if (from <= 2)
				this.UpdateVersion2(id);
			
			if (from <= 3)
				this.UpdateVersion3(id);
			
			if (from <= 4)
				this.UpdateVersion4(id);
			
			if (from <= 5)
				this.UpdateVersion5(id);

			if (from <= 6)
				this.UpdateVersion6(id);
			
			if (from <= 7)
				this.UpdateVersion7(id);

			if (from <= 8)
				this.UpdateVersion8(id);

			if (from <= 9)
				this.UpdateVersion9(id);

			if (from <= 10)
				this.UpdateVersion10(id);

			// No UpdateVersion11 is called; from ≤ 11 goes on to UpdateVersion12.
			if (from <= 11)
				this.UpdateVersion12(id);
			
			if (from <= 12)
				this.UpdateVersion13(id);

			if (from <= 13)
				this.UpdateVersion14(id);

			if (from <= 14)
				this.UpdateVersion15(id);
		}				
		
	} // class
} // ns
