/*
 * Loads player profiles saved in older formats from the key-value save store and rewrites some
 * stored records so later code can read them. Every key is the profile id plus a suffix, and each
 * load method fills instance fields, static Profile settings, the VFactory serial state and
 * MissionControl mission progress from those keys. Lists are stored as comma-separated strings,
 * and completed missions use a nested comma, colon and semicolon format that is parsed field by
 * field. The update methods find component records through each car's component list and through
 * the garage storage list, then rename certain component names in place. UpdateVersion10 rewrites
 * the stored balance from a float to a double.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public sealed partial class Profile
	{
		/// <summary>
		/// Reads a version 8 profile. Before reading the time and last-mission-time keys, it
		/// converts them in the store to doubles, so the change is written back to the save data
		/// and is not only held in memory.
		/// </summary>
		private void LoadVersion8(string id)
		{
			// The factory is reset before its free serials, serial counter and version are
			// assigned near the end of this method, so those assignments are the state that
			// remains.
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id +".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			// A version 8 save may hold time as a float. Rewriting it as a double lets the
			// GetDouble call below read it instead of falling back to 0.0.
			if (this.saveManager.GetTypeOfKey(id + ".time") == BinaryTypes.Float)
			{
				float t = this.saveManager.GetFloat(id + ".time", 0f);
				this.saveManager.SetDouble(id + ".time", t);
			}
			Profile.time = this.saveManager.GetDouble(id + ".time", 0.0);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			this.autoShifter = this.saveManager.GetInt(id + ".shifter", 0) == 1;
			this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			// Fullscreen is one of the few integer settings whose default is 1 rather than 0 when
			// the key is missing.
			Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
			this.lastStorageBox = this.saveManager.GetString(id + ".lastStorageBox", "");
			// Each list is cleared first and is replaced only when text is stored, so a missing
			// key leaves an empty list rather than entries from an earlier profile. Split keeps
			// empty entries, so "a,,b" gives three items, one of them empty.
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText))
			{
				this.friends = new List<string>(friendsText.Split(new char[] { ',' }));
			}
			this.gifts.Clear();
			string giftsText = this.saveManager.GetString(id + ".gifts", "");
			if (!string.IsNullOrEmpty(giftsText))
			{
				this.gifts = new List<string>(giftsText.Split(new char[] { ',' }));
			}
			this.beatenUpRacers.Clear();
			string beatenText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenText))
			{
				this.beatenUpRacers = new List<string>(beatenText.Split(new char[] { ',' }));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText))
			{
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[] { ',' }));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText))
			{
				this.places = new List<string>(placesText.Split(new char[] { ',' }));
			}
			// The whole keymap string is handed over unparsed; any parsing happens in
			// PlayerController.
			PlayerController.KeymapSettings = (this.saveManager.GetString(id + ".keymaps", ""));
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
			Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
			// Joystick steering values fall back to the keyboard values just read when their own
			// keys are missing, so the keyboard lines must come first.
			Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
			Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardGamma);
			// The active steering values always start from the keyboard settings here, whatever
			// the joystick values are.
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			// Unlike the lists above, carList is always replaced, with an empty list when no text
			// is stored.
			if (carListText != null && carListText.Length > 0)
			{
				this.carList = new List<string>(carListText.Split(new char[] { ',' }));
			}
			else
			{
				this.carList = new List<string>();
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);
			Profile.UseHShift = this.saveManager.GetInt(id + ".useHShift", 0) == 1;
			Profile.DirectSteering = this.saveManager.GetInt(id + ".directSteering", 0) == 1;
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			// Each name in the results list is also the suffix of its own key, which holds a
			// serialized VProp for one race result.
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0)
			{
				this.raceList = resultsText.Split(new char[] { ',' });
			}
			else
			{
				// A null raceList makes the loop below skip entirely.
				this.raceList = null;
			}
			this.bestResults.Clear();
			if (this.raceList != null)
			{
				foreach (string race in this.raceList)
				{
					byte[] byteArray = this.saveManager.GetByteArray(id + "." + race, null);
					// Race names whose record is missing or empty are skipped without an entry in
					// bestResults.
					if (byteArray != null && byteArray.Length != 0)
					{
						VProp prop = new VProp();
						prop.Deserialize(byteArray);
						RaceResult raceResult = new RaceResult();
						raceResult.SetProp(prop);
						// Results are keyed by the RaceResult's own Key, not by the race name used
						// to find the record.
						this.bestResults.Add(raceResult.Key, raceResult);
					}
				}
			}
			// Each mission counter defaults to its current MissionControl value, so a missing key
			// leaves that counter unchanged.
			MissionControl.Instance.raceMissionPoints = this.saveManager.GetInt(id + ".raceMissionPoints", MissionControl.Instance.raceMissionPoints);
			MissionControl.Instance.dealerMissionPoints = this.saveManager.GetInt(id + ".dealerMissionPoints",MissionControl.Instance.dealerMissionPoints);
			MissionControl.Instance.triggeredMissions = this.saveManager.GetInt(id + ".triggeredMissions", MissionControl.Instance.triggeredMissions);
			// lastMissionTime may be stored as a float or a string. Both are turned into a double
			// in the store; a string that does not parse is deleted, so the read below falls back
			// to Profile.time.
			if (this.saveManager.GetTypeOfKey(id + ".lastMissionTime") == BinaryTypes.Float)
			{
				float t2 = this.saveManager.GetFloat(id + ".lastMissionTime", 0f);
				this.saveManager.SetDouble(id + ".lastMissionTime", t2);
			}
			else if (this.saveManager.GetTypeOfKey(id + ".lastMissionTime") == BinaryTypes.String)
			{
				float parsedTime;
				// Parsing uses the invariant culture, so "12.5" reads as 12.5 whatever the system
				// locale.
				if (float.TryParse(this.saveManager.GetString(id + ".lastMissionTime", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out parsedTime))
				{
					this.saveManager.SetDouble(id + ".lastMissionTime", (double)parsedTime);
				}
				else
				{
					this.saveManager.DeleteKey(id + ".lastMissionTime");
				}
			}
			// The fallback is the profile time loaded above, so this read must stay after
			// Profile.time is set.
			MissionControl.Instance.LastMissionTime = this.saveManager.GetDouble(id + ".lastMissionTime", Profile.time);
			// Completed missions are stored as comma-separated entries of the form key:fields,
			// with seven semicolon-separated fields: successes, fails, skips, timeouts, lastBegin,
			// lastEnd and lastResult. For "m1:2;1;0;0;10.5;20.25;1" the entry gets 2 successes, 1
			// fail, lastBegin 10.5, lastEnd 20.25 and result 1.
			string completedText = this.saveManager.GetString(id + ".completedMissions", "");
			string[] entries = null;
			if (!string.IsNullOrEmpty(completedText))
			{
				entries = completedText.Split(new char[] { ',' });
			}
			MissionControl.Instance.completedMissions.Clear();
			if (entries != null)
			{
				foreach (string entry in entries)
				{
					// Entries that do not split into exactly two parts on ':' are ignored, which
					// includes entries with no colon or with more than one.
					string[] parts = entry.Split(new char[] { ':' });
					int parsedCount = 0;
					int fieldCount = 0;
					if (parts.Length == 2)
					{
						string key = parts[0];
						string[] fields = parts[1].Split(new char[] { ';' });
						// The starting value has zero counters and a FAILED result. Only the
						// missing-field branch below changes it without parsing.
						Mission.SaveData value = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
						if (fields.Length == 7)
						{
							// fieldCount goes up once per field, so it reaches 7, and parsedCount
							// reaches 7 only when every field parses.
							fieldCount++;
							int intValue;
							if (int.TryParse(fields[0], out intValue))
							{
								value.successes = intValue;
								parsedCount++;
							}
							fieldCount++;
							if (int.TryParse(fields[1], out intValue))
							{
								value.fails = intValue;
								parsedCount++;
							}
							fieldCount++;
							if (int.TryParse(fields[2], out intValue))
							{
								value.skips = intValue;
								parsedCount++;
							}
							fieldCount++;
							if (int.TryParse(fields[3], out intValue))
							{
								value.timeouts = intValue;
								parsedCount++;
							}
							fieldCount++;
							float floatValue;
							if (float.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
							{
								value.lastBegin = floatValue;
								parsedCount++;
							}
							fieldCount++;
							if (float.TryParse(fields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
							{
								value.lastEnd = floatValue;
								parsedCount++;
							}
							fieldCount++;
							// The result field is accepted only in the range 0 to 4, so "5" or
							// "-1" counts as a failed field.
							if (int.TryParse(fields[6], out intValue) && intValue >= 0 && intValue <= 4)
							{
								parsedCount++;
								value.lastResult = (Mission.Result)intValue;
							}
							// The entry is stored all or nothing. If any one of the seven fields
							// fails, the mission is left out entirely rather than stored with
							// partial data.
							if (parsedCount == fieldCount)
							{
								MissionControl.Instance.completedMissions[key] = value;
							}
						}
						else
						{
							// A field count other than seven, such as "m2:3;1", still records the
							// mission, as SKIPPED with one skip.
							value.lastResult = Mission.Result.SKIPPED;
							value.skips = 1;
							MissionControl.Instance.completedMissions[key] = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks every stored component of a version 8 profile and passes each one to the updater.
		/// Components are found through each car's comma-separated list stored under id.carId and
		/// through the garage's storage list.
		/// </summary>
		private void UpdateVersion8(string id)
		{
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (!string.IsNullOrEmpty(carListText))
			{
				string[] cars = carListText.Split(new char[] { ',' });
				foreach (string compid in cars)
				{
					string carKey = string.Format("{0}.{1}", id, compid);
					string compList = this.saveManager.GetString(carKey, "");
					if (!string.IsNullOrEmpty(compList))
					{
						string[] comps = compList.Split(new char[] { ',' });
						if (comps.Length != 0)
						{
							foreach (string comp in comps)
							{
								// The first entry of a car's list is not updated. Because the
								// check compares values, any later entry equal to the first is
								// skipped as well.
								if (!(comp == comps[0]))
								{
									string compid2 = string.Format("{0}.{1}", id, comp);
									this.UpdateVersion8_VCompUpdater(compid2);
								}
							}
						}
					}
				}
			}
			// The garage is a serialized VProp under id.parking.garage. Its "storage" string lists
			// the component ids held there, and each one is updated like the car components.
			string garageKey = string.Format("{0}.parking.garage", id);
			byte[] byteArray = this.saveManager.GetByteArray(garageKey, null);
			VProp garage = new VProp();
			garage.Deserialize(byteArray);
			string storage = garage.GetString("storage", "");
			if (!string.IsNullOrEmpty(storage))
			{
				List<string> list = new List<string>(storage.Split(new char[] { ',' }));
				foreach (string item in list)
				{
					string compid3 = string.Format("{0}.{1}", id, item);
					this.UpdateVersion8_VCompUpdater(compid3);
				}
			}
		}

		/// <summary>
		/// Loads one component record and renames two version 8 part names: DragTire405x24R20
		/// becomes DragTire405x47R15, and Rim405R20 becomes RimSlotsMag405R15. The record is
		/// written back only when one of these renames applies.
		/// </summary>
		private void UpdateVersion8_VCompUpdater(string compid)
		{
			byte[] byteArray = this.saveManager.GetByteArray(compid, null);
			// A missing or empty record means there is nothing to update, and nothing is written.
			if (byteArray == null || byteArray.Length == 0)
			{
				return;
			}
			VProp prop = new VProp();
			prop.Deserialize(byteArray);
			bool changed = false;
			string compName = prop.GetString("name", "");
			if (compName == "DragTire405x24R20")
			{
				prop.SetString("name", "DragTire405x47R15");
				changed = true;
			}
			else if (compName == "Rim405R20")
			{
				prop.SetString("name", "RimSlotsMag405R15");
				changed = true;
			}
			if (changed)
			{
				this.saveManager.SetByteArray(compid, prop.Serialize());
			}
		}

		/// <summary>
		/// Reads a version 9 or 10 profile with the same keys and parsing as LoadVersion8. The
		/// difference is that time and lastMissionTime are read directly as doubles, with no float
		/// or string conversion.
		/// </summary>
		private void LoadVersion_9_to_10(string id)
		{
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");

			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);

			// Time is read as a double directly. A float still stored under this key is not
			// converted here.
			Profile.time = this.saveManager.GetDouble(id + ".time", 0.0);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			this.autoShifter = this.saveManager.GetInt(id + ".shifter", 0) == 1;
			this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
			this.lastStorageBox = this.saveManager.GetString(id + ".lastStorageBox", "");

			// As in the version 8 loader, each list is cleared and replaced only when text is
			// stored.
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText))
			{
				this.friends = new List<string>(friendsText.Split(new char[] { ',' }));
			}
			this.gifts.Clear();
			string giftsText = this.saveManager.GetString(id + ".gifts", "");
			if (!string.IsNullOrEmpty(giftsText))
			{
				this.gifts = new List<string>(giftsText.Split(new char[] { ',' }));
			}
			this.beatenUpRacers.Clear();
			string beatenText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenText))
			{
				this.beatenUpRacers = new List<string>(beatenText.Split(new char[] { ',' }));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText))
			{
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[] { ',' }));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText))
			{
				this.places = new List<string>(placesText.Split(new char[] { ',' }));
			}

			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);

			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
			Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
			// Joystick values default to the keyboard values just read, and the active steering
			// values copy the keyboard ones.
			Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
			Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardGamma);
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;

			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0)
			{
				this.carList = new List<string>(carListText.Split(new char[] { ',' }));
			}
			else
			{
				this.carList = new List<string>();
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");

			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);

			Profile.UseHShift = this.saveManager.GetInt(id + ".useHShift", 0) == 1;
			Profile.DirectSteering = this.saveManager.GetInt(id + ".directSteering", 0) == 1;
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);

			string resultsText = this.saveManager.GetString(id + ".results", "");
			// When no results text is stored, raceList is not reassigned here.
			if (resultsText != null && resultsText.Length > 0)
			{
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
			if (this.raceList != null)
			{
				foreach (string race in this.raceList)
				{
					byte[] byteArray = this.saveManager.GetByteArray(id + "." + race, null);
					if (byteArray != null && byteArray.Length != 0)
					{
						VProp prop = new VProp();
						prop.Deserialize(byteArray);
						RaceResult rr = new RaceResult();
						rr.SetProp(prop);
						this.bestResults.Add(rr.Key, rr);
					}
				}
			}

			MissionControl.Instance.raceMissionPoints = this.saveManager.GetInt(id + ".raceMissionPoints", MissionControl.Instance.raceMissionPoints);
			MissionControl.Instance.dealerMissionPoints = this.saveManager.GetInt(id + ".dealerMissionPoints", MissionControl.Instance.dealerMissionPoints);
			MissionControl.Instance.triggeredMissions = this.saveManager.GetInt(id + ".triggeredMissions", MissionControl.Instance.triggeredMissions);
			// Defaults to Profile.time, loaded above, when the key is missing.
			MissionControl.Instance.LastMissionTime = this.saveManager.GetDouble(id + ".lastMissionTime", Profile.time);

			// Same format and all-or-nothing rule as in LoadVersion8: seven semicolon fields per
			// key, otherwise a SKIPPED entry with one skip.
			string completedText = this.saveManager.GetString(id + ".completedMissions", "");

			string[] entries = null;
			if (!string.IsNullOrEmpty(completedText))
			{
				entries = completedText.Split(new char[] { ',' });
			}
			MissionControl.Instance.completedMissions.Clear();
			if (entries != null)
			{
				foreach (string entry in entries)
				{
					string[] parts = entry.Split(new char[] { ':' });
					int parsedCount = 0;
					int fieldCount = 0;
					if (parts.Length == 2)
					{
						string key = parts[0];
						string[] fields = parts[1].Split(new char[] { ';' });
						Mission.SaveData value = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
						// A field count other than seven falls to the else branch, which records a
						// skip.
						if (fields.Length == 7)
						{
							fieldCount++;
							int intValue;
							if (int.TryParse(fields[0], out intValue))
							{
								value.successes = intValue;
								parsedCount++;
							}
							fieldCount++;
							if (int.TryParse(fields[1], out intValue))
							{
								value.fails = intValue;
								parsedCount++;
							}
							fieldCount++;
							if (int.TryParse(fields[2], out intValue))
							{
								value.skips = intValue;
								parsedCount++;
							}
							fieldCount++;
							if (int.TryParse(fields[3], out intValue))
							{
								value.timeouts = intValue;
								parsedCount++;
							}
							fieldCount++;
							float floatValue;
							if (float.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
							{
								value.lastBegin = floatValue;
								parsedCount++;
							}
							fieldCount++;
							if (float.TryParse(fields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
							{
								value.lastEnd = floatValue;
								parsedCount++;
							}
							fieldCount++;
							if (int.TryParse(fields[6], out intValue) && intValue >= 0 && intValue <= 4)
							{
								parsedCount++;
								value.lastResult = (Mission.Result)intValue;
							}
							// The mission is stored only if all seven fields parsed.
							if (parsedCount == fieldCount)
							{
								MissionControl.Instance.completedMissions[key] = value;
							}
						}
						else
						{
							value.lastResult = Mission.Result.SKIPPED;
							value.skips = 1;
							MissionControl.Instance.completedMissions[key] = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same traversal as UpdateVersion8, over each car's component list (skipping
		/// entries equal to the first) and then the garage storage, but applies the version 9
		/// rename.
		/// </summary>
		private void UpdateVersion9(string id)
		{
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (!string.IsNullOrEmpty(carListText))
			{
				string[] cars = carListText.Split(new char[] { ',' });
				foreach (string compid in cars)
				{
					string carKey = string.Format("{0}.{1}", id, compid);
					string compList = this.saveManager.GetString(carKey, "");
					if (!string.IsNullOrEmpty(compList))
					{
						string[] comps = compList.Split(new char[] { ',' });
						if (comps.Length != 0)
						{
							foreach (string comp in comps)
							{
								// Entries equal to the list's first value are skipped, the same as
								// in the version 8 traversal.
								if (!(comp == comps[0]))
								{
									string compid2 = string.Format("{0}.{1}", id, comp);
									this.UpdateVersion9_VCompUpdater(compid2);
								}
							}
						}
					}
				}
			}
			string garageKey = string.Format("{0}.parking.garage", id);
			byte[] byteArray = this.saveManager.GetByteArray(garageKey, null);
			VProp garage = new VProp();
			garage.Deserialize(byteArray);
			string storage = garage.GetString("storage", "");
			if (!string.IsNullOrEmpty(storage))
			{
				List<string> list = new List<string>(storage.Split(new char[] { ',' }));
				foreach (string item in list)
				{
					string compid3 = string.Format("{0}.{1}", id, item);
					this.UpdateVersion9_VCompUpdater(compid3);
				}
			}
		}

		/// <summary>
		/// Renames DragTire340x29R20 to SlickTire340x29R20 in one component record and writes it
		/// back only if that rename happened.
		/// </summary>
		private void UpdateVersion9_VCompUpdater(string compid)
		{
			byte[] byteArray = this.saveManager.GetByteArray(compid, null);
			// A missing or empty record is left alone.
			if (byteArray == null || byteArray.Length == 0)
			{
				return;
			}
			VProp prop = new VProp();
			prop.Deserialize(byteArray);
			bool changed = false;
			if (prop.GetString("name", "") == "DragTire340x29R20")
			{
				prop.SetString("name", "SlickTire340x29R20");
				changed = true;
			}
			if (changed)
			{
				this.saveManager.SetByteArray(compid, prop.Serialize());
			}
		}

		/// <summary>
		/// Rewrites the profile balance from a float to a double under the same key. The value is
		/// read as a float, then the key is deleted and written again as a double, so afterwards
		/// the stored type is double. A float such as 1234.5 keeps its value exactly, while a value
		/// like 0.1f becomes the double nearest that float, not 0.1.
		/// </summary>
		private void UpdateVersion10(string id)
		{
			string key = id + ".balance";
			Profile.balance = (double)this.saveManager.GetFloat(key, 0f);
			this.saveManager.DeleteKey(key);
			this.saveManager.SetDouble(key, Profile.balance);
		}
	}
}
