/*
 * Reads player profiles saved in the version 5 and 6 layouts from saveManager, whose keys are the
 * profile id joined with a dotted field name, such as id + ".name". LoadVersion5 and LoadVersion6
 * read the same keys into the same profile fields, game settings, MissionControl and VFactory.
 * UpdateVersion5 rewrites version 5 car part lists in the store itself. ConvertRaceResults turns a
 * comma-separated race result into a RaceResult prop written back under its key, and
 * PropsFromString parses key=value text.
 */
using System;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
	public sealed partial class Profile
	{
		/// <summary>
		/// Parses newline-separated key=value text into a dictionary. Only the piece before the
		/// first = and the piece after it (up to any second =) are kept, both trimmed, so "a = b=c"
		/// gives a → "b"; a repeated key keeps its last value.
		/// </summary>
		private Dictionary<string, string> PropsFromString(string props)
		{
			Dictionary<string, string> keyValues = new Dictionary<string, string>();
			string[] lines = props.Split('\n');
			string[] propLines = lines;
			foreach (string line in propLines)
			{
				// This test runs before any trimming, so a comment line indented with spaces is
				// not skipped here.
				if (line.Length == 0 || line.StartsWith("//") || line.StartsWith(";"))
				{
					continue;
				}
				string[] keyAndValue = line.Split('=');
				string propKey = "";
				string propValue = "";
				if (keyAndValue.Length != 0)
				{
					if (keyAndValue.Length > 1)
					{
						// Trim also strips a trailing \r left when the text uses CRLF line ends.
						propKey = keyAndValue[0].Trim();
						propValue = keyAndValue[1].Trim();
					}
					// A line without = leaves the key empty, and an empty key never enters the
					// dictionary, so such lines are dropped.
					if (keyValues.ContainsKey(propKey))
					{
						keyValues[propKey] = propValue;
					}
					else if (propKey.Length > 0)
					{
						keyValues.Add(propKey, propValue);
					}
				}
			}
			return keyValues;
		}

		/// <summary>
		/// Converts one legacy race result from comma-separated text. Twelve fields are read in
		/// order: track, driver, race, mode, date, time, position, money, car, other car, other
		/// driver, laps. Eleven fields are the layout without a race name; any other count stores
		/// nothing.
		/// </summary>
		public void ConvertRaceResults(string data, string key)
		{
			string[] fields = data.Split(',');
			if (fields.Length == 12)
			{
				RaceResult raceResult = new RaceResult();
				int fieldIndex = 0;
				raceResult.trackID = fields[fieldIndex++];
				raceResult.driver = fields[fieldIndex++];
				raceResult.race = fields[fieldIndex++];
				raceResult.mode = fields[fieldIndex++].ToEnum<Race.Mode>();
				// Floats are parsed with the invariant culture, so a saved "12.5" reads the same
				// under any system locale.
				raceResult.date = Convert.ToSingle(fields[fieldIndex++], CultureInfo.InvariantCulture);
				raceResult.time = Convert.ToSingle(fields[fieldIndex++], CultureInfo.InvariantCulture);
				raceResult.position = Convert.ToInt32(fields[fieldIndex++]);
				raceResult.money = Convert.ToSingle(fields[fieldIndex++], CultureInfo.InvariantCulture);
				raceResult.carName = fields[fieldIndex++];
				raceResult.otherCar = fields[fieldIndex++];
				raceResult.otherDriver = fields[fieldIndex++];
				raceResult.numberOfLaps = Convert.ToInt32(fields[fieldIndex++]);
				// The result goes into bestResults under its own Key and is written back as a
				// serialized prop under the key it came from.
				bestResults.Add(raceResult.Key, raceResult);
				saveManager.SetByteArray(key, raceResult.GetProp().Serialize());
			}
			else if (fields.Length == 11)
			{
				// The eleven-field layout has no race name; ConvertOldRaceResults derives it from
				// the mode field.
				ConvertOldRaceResults(fields, key);
			}
		}

		/// <summary>
		/// Reads the eleven-field layout: the third field both chooses the race name and, parsed as
		/// Race.Mode, gives the mode, so every later field sits one place earlier than in the
		/// twelve-field layout.
		/// </summary>
		public void ConvertOldRaceResults(string[] fields, string key)
		{
			RaceResult raceResult = new RaceResult();
			int fieldIndex = 0;
			raceResult.trackID = fields[fieldIndex++];
			raceResult.driver = fields[fieldIndex++];
			raceResult.race = "";
			// These tests do not advance fieldIndex: TIME gives TimeLap, RACE gives RaceLap,
			// CHALLENGE gives Challenge, and any other mode leaves the race name empty.
			if (fields[fieldIndex] == "TIME")
			{
				raceResult.race = "TimeLap";
			}
			else if (fields[fieldIndex] == "RACE")
			{
				raceResult.race = "RaceLap";
			}
			else if (fields[fieldIndex] == "CHALLENGE")
			{
				raceResult.race = "Challenge";
			}
			raceResult.mode = fields[fieldIndex++].ToEnum<Race.Mode>();
			raceResult.date = Convert.ToSingle(fields[fieldIndex++], CultureInfo.InvariantCulture);
			raceResult.time = Convert.ToSingle(fields[fieldIndex++], CultureInfo.InvariantCulture);
			raceResult.position = Convert.ToInt32(fields[fieldIndex++]);
			raceResult.money = Convert.ToSingle(fields[fieldIndex++], CultureInfo.InvariantCulture);
			raceResult.carName = fields[fieldIndex++];
			raceResult.otherCar = fields[fieldIndex++];
			raceResult.otherDriver = fields[fieldIndex++];
			raceResult.numberOfLaps = Convert.ToInt32(fields[fieldIndex++]);
			bestResults.Add(raceResult.Key, raceResult);
			saveManager.SetByteArray(key, raceResult.GetProp().Serialize());
		}

		/// <summary>
		/// Loads a version 5 profile. VFactory is reset first, so the serial state set near the end
		/// starts from a reset factory.
		/// </summary>
		private void LoadVersion5(string id)
		{
			VFactory.Instance.Reset();
			Name = saveManager.GetString(id + ".name");
			driveCamera = saveManager.GetString(id + ".driveCamera");
			gender = (Gender)saveManager.GetInt(id + ".gender");
			skill = (Driver.Skills)saveManager.GetInt(id + ".skill");
			skillpoints = saveManager.GetInt(id + ".skillpoints");
			racepoints = saveManager.GetInt(id + ".racepoints");
			mechanicpoints = saveManager.GetInt(id + ".mechanicpoints");
			dealerpoints = saveManager.GetInt(id + ".dealerpoints");
			gold = saveManager.GetInt(id + ".gold");
			silver = saveManager.GetInt(id + ".silver");
			bronze = saveManager.GetInt(id + ".bronze");
			time = saveManager.GetFloat(id + ".time");
			cameraIndex = saveManager.GetInt(id + ".cameraIndex");
			volume = saveManager.GetFloat(id + ".volume");
			sfxVolume = saveManager.GetFloat(id + ".sfxvolume");
			menuMusicVolume = saveManager.GetFloat(id + ".menumusicvolume");
			// Flags are stored as ints and only 1 reads as true; 0 or any other value reads as
			// false.
			autoShifter = saveManager.GetInt(id + ".shifter") == 1;
			showedRevision = saveManager.GetInt(id + ".showedRevision");
			// A save without a fullscreen entry gets the fallback 1.
			VisualQualitySettings.fullscreenToggle = saveManager.GetInt(id + ".fullscreen", 1);
			playerCargoSerial = saveManager.GetInt(id + ".playerCargoSerial");
			playerPetrolCanSerial = saveManager.GetInt(id + ".playerPetrolCanSerial");
			lastMode = saveManager.GetString(id + ".lastMode");
			// Each list is emptied first and replaced only when its saved text is non-empty, so a
			// missing entry leaves it empty; "a,b" becomes [a, b].
			friends.Clear();
			string friendsValue = saveManager.GetString(id + ".friends");
			if (!string.IsNullOrEmpty(friendsValue))
			{
				friends = new List<string>(friendsValue.Split(','));
			}
			beatenUpRacers.Clear();
			string beatenUpRacersValue = saveManager.GetString(id + ".beatenUpRacers");
			if (!string.IsNullOrEmpty(beatenUpRacersValue))
			{
				beatenUpRacers = new List<string>(beatenUpRacersValue.Split(','));
			}
			prizeCars.Clear();
			string prizeCarsValue = saveManager.GetString(id + ".prizeCars");
			if (!string.IsNullOrEmpty(prizeCarsValue))
			{
				prizeCars = new List<string>(prizeCarsValue.Split(','));
			}
			places.Clear();
			string placesValue = saveManager.GetString(id + ".places");
			if (!string.IsNullOrEmpty(placesValue))
			{
				places = new List<string>(placesValue.Split(','));
			}
			PlayerController.KeymapSettings = saveManager.GetString(id + ".keymaps");
			VisualQualitySettings.currentQualityLevel = saveManager.GetInt(id + ".currentQualityLevel");
			VisualQualitySettings.currentScreenWidth = saveManager.GetInt(id + ".currentResolutionWidth");
			VisualQualitySettings.currentScreenHeight = saveManager.GetInt(id + ".currentResolutionHeight");
			VisualQualitySettings.currentAntialiasLevel = saveManager.GetInt(id + ".currentAntialiasLevel");
			VisualQualitySettings.vSyncToggle = saveManager.GetInt(id + ".vSyncToggle");
			VisualQualitySettings.drawDistance = saveManager.GetFloat(id + ".drawDistance");
			KeyboardDeadzone = saveManager.GetFloat(id + ".k_deadzone");
			JoystickDeadzone = saveManager.GetFloat(id + ".j_deadzone");
			JoystickAxisSensitivity = saveManager.GetFloat(id + ".j_sensitivity");
			keyboardSensitivity = saveManager.GetFloat(id + ".steering_sensitivity");
			keyboardGamma = saveManager.GetFloat(id + ".steering_gamma");
			// The joystick values fall back to the keyboard values just read, which is why those
			// lines come first; the active steering values then take the keyboard settings.
			joystickSensitivity = saveManager.GetFloat(id + ".joystick_steering_sensitivity", keyboardSensitivity);
			joystickGamma = saveManager.GetFloat(id + ".joystick_steering_gamma", keyboardGamma);
			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;
			string carListValue = saveManager.GetString(id + ".carlist");
			// Unlike the lists above, carList is not cleared: with no saved car list it keeps
			// whatever it held before.
			if (carListValue != null && carListValue.Length > 0)
			{
				carList = new List<string>(carListValue.Split(','));
			}
			ActiveCar = saveManager.GetString(id + ".activecar");
			MissionControl.Instance.MissionName = saveManager.GetString(id + ".missionName");
			MissionControl.Instance.MissionData = saveManager.GetByteArray(id + ".missionData");
			UseHShift = saveManager.GetInt(id + ".useHShift") == 1;
			DirectSteering = saveManager.GetInt(id + ".directSteering") == 1;
			VFactory.Instance.FreeSerials = saveManager.GetString(id + ".freeSerials");
			VFactory.Instance.SerialCounter = saveManager.GetInt(id + ".serialCounter");
			VFactory.Instance.Version = saveManager.GetInt(id + ".factoryVersion");
			garageCounter = saveManager.GetInt(id + ".garageCounter");
			// raceList likewise keeps its earlier contents when the save has no results entry.
			string resultsValue = saveManager.GetString(id + ".results");
			if (resultsValue != null && resultsValue.Length > 0)
			{
				raceList = resultsValue.Split(',');
			}
			bestResults.Clear();
			if (raceList == null)
			{
				return;
			}
			string[] raceKeys = raceList;
			string[] raceKeysToLoad = raceKeys;
			foreach (string raceKey in raceKeysToLoad)
			{
				// Each best result is a serialized prop stored under id.raceKey; missing or empty
				// data is skipped.
				byte[] byteArray = saveManager.GetByteArray(id + "." + raceKey);
				if (byteArray != null && byteArray.Length != 0)
				{
					VProp vProp = new VProp();
					vProp.Deserialize(byteArray);
					RaceResult raceResult = new RaceResult();
					raceResult.SetProp(vProp);
					bestResults.Add(raceResult.Key, raceResult);
				}
			}
		}

		/// <summary>
		/// Adds a steering wheel to version 5 cars that lack one. For each serial in id.carlist it
		/// reads the part list stored under id.serial; if the parts hold a Steering with a brand
		/// and a Body but no SteeringWheel, it creates a wheel of that brand under the body.
		/// Example: list "7,8,9", where 8 is the Body and 9 a Steering of brand B, becomes
		/// "7,8,9,N", N being the new wheel's serial.
		/// </summary>
		private void UpdateVersion5(string id)
		{
			string carListValue = saveManager.GetString(id + ".carlist");
			if (string.IsNullOrEmpty(carListValue))
			{
				return;
			}
			string[] carSerials = carListValue.Split(',');
			string[] carSerialsToUpdate = carSerials;
			foreach (string carSerial in carSerialsToUpdate)
			{
				string carKey = $"{id}.{carSerial}";
				string partListValue = saveManager.GetString(carKey);
				if (string.IsNullOrEmpty(partListValue))
				{
					continue;
				}
				string[] partSerials = partListValue.Split(',');
				if (partSerials.Length == 0)
				{
					continue;
				}
				int bodySerial = 0;
				string steeringBrand = "";
				bool hasSteeringWheel = false;
				string[] partSerialsToCheck = partSerials;
				foreach (string partSerial in partSerialsToCheck)
				{
					// The first entry is not read as a part; the test compares text, so a later
					// entry equal to it is skipped as well.
					if (partSerial == partSerials[0])
					{
						continue;
					}
					string partKey = $"{id}.{partSerial}";
					byte[] byteArray = saveManager.GetByteArray(partKey);
					// A part with no saved data ends the scan of this car, so parts listed after
					// it are not checked.
					if (byteArray == null || byteArray.Length == 0)
					{
						break;
					}
					VProp vProp = new VProp();
					vProp.Deserialize(byteArray);
					if (vProp.GetString("id") == "Steering")
					{
						steeringBrand = vProp.GetString("brand");
					}
					else if (vProp.GetString("id") == "Body")
					{
						bodySerial = int.Parse(partSerial);
					}
					else if (vProp.GetString("id") == "SteeringWheel")
					{
						hasSteeringWheel = true;
					}
				}
				// A car is left unchanged if it already has a wheel, has no Steering brand, or has
				// no Body (serial 0).
				if (hasSteeringWheel || steeringBrand.Length == 0 || bodySerial == 0)
				{
					continue;
				}
				// Only the wheel's serial, parent and prop are needed, so its game object is
				// destroyed once the prop is saved.
				SteeringWheel steeringWheel = (SteeringWheel)VFactory.Instance.CreatePart("SteeringWheel", "SteeringWheel", steeringBrand);
				if (!(steeringWheel == null))
				{
					steeringWheel.parentSerial = bodySerial;
					VProp prop = steeringWheel.GetProp();
					saveManager.SetByteArray($"{id}.{steeringWheel.serial.ToString()}", prop.Serialize());
					// The new serial is appended to the car's stored part list, so a later load
					// finds the wheel.
					partListValue = $"{partListValue},{steeringWheel.serial.ToString()}";
					saveManager.SetString(carKey, partListValue);
					UnityEngine.Object.Destroy(steeringWheel.gameObject);
				}
			}
		}

		/// <summary>
		/// Loads a version 6 profile with the same keys, fallbacks and list handling as
		/// LoadVersion5.
		/// </summary>
		private void LoadVersion6(string id)
		{
			VFactory.Instance.Reset();
			Name = saveManager.GetString(id + ".name");
			driveCamera = saveManager.GetString(id + ".driveCamera");
			gender = (Gender)saveManager.GetInt(id + ".gender");
			skill = (Driver.Skills)saveManager.GetInt(id + ".skill");
			skillpoints = saveManager.GetInt(id + ".skillpoints");
			racepoints = saveManager.GetInt(id + ".racepoints");
			mechanicpoints = saveManager.GetInt(id + ".mechanicpoints");
			dealerpoints = saveManager.GetInt(id + ".dealerpoints");
			gold = saveManager.GetInt(id + ".gold");
			silver = saveManager.GetInt(id + ".silver");
			bronze = saveManager.GetInt(id + ".bronze");
			time = saveManager.GetFloat(id + ".time");
			cameraIndex = saveManager.GetInt(id + ".cameraIndex");
			volume = saveManager.GetFloat(id + ".volume");
			sfxVolume = saveManager.GetFloat(id + ".sfxvolume");
			menuMusicVolume = saveManager.GetFloat(id + ".menumusicvolume");
			autoShifter = saveManager.GetInt(id + ".shifter") == 1;
			showedRevision = saveManager.GetInt(id + ".showedRevision");
			VisualQualitySettings.fullscreenToggle = saveManager.GetInt(id + ".fullscreen", 1);
			playerCargoSerial = saveManager.GetInt(id + ".playerCargoSerial");
			playerPetrolCanSerial = saveManager.GetInt(id + ".playerPetrolCanSerial");
			lastMode = saveManager.GetString(id + ".lastMode");
			friends.Clear();
			string friendsValue = saveManager.GetString(id + ".friends");
			if (!string.IsNullOrEmpty(friendsValue))
			{
				friends = new List<string>(friendsValue.Split(','));
			}
			beatenUpRacers.Clear();
			string beatenUpRacersValue = saveManager.GetString(id + ".beatenUpRacers");
			if (!string.IsNullOrEmpty(beatenUpRacersValue))
			{
				beatenUpRacers = new List<string>(beatenUpRacersValue.Split(','));
			}
			prizeCars.Clear();
			string prizeCarsValue = saveManager.GetString(id + ".prizeCars");
			if (!string.IsNullOrEmpty(prizeCarsValue))
			{
				prizeCars = new List<string>(prizeCarsValue.Split(','));
			}
			places.Clear();
			string placesValue = saveManager.GetString(id + ".places");
			if (!string.IsNullOrEmpty(placesValue))
			{
				places = new List<string>(placesValue.Split(','));
			}
			PlayerController.KeymapSettings = saveManager.GetString(id + ".keymaps");
			VisualQualitySettings.currentQualityLevel = saveManager.GetInt(id + ".currentQualityLevel");
			VisualQualitySettings.currentScreenWidth = saveManager.GetInt(id + ".currentResolutionWidth");
			VisualQualitySettings.currentScreenHeight = saveManager.GetInt(id + ".currentResolutionHeight");
			VisualQualitySettings.currentAntialiasLevel = saveManager.GetInt(id + ".currentAntialiasLevel");
			VisualQualitySettings.vSyncToggle = saveManager.GetInt(id + ".vSyncToggle");
			VisualQualitySettings.drawDistance = saveManager.GetFloat(id + ".drawDistance");
			KeyboardDeadzone = saveManager.GetFloat(id + ".k_deadzone");
			JoystickDeadzone = saveManager.GetFloat(id + ".j_deadzone");
			JoystickAxisSensitivity = saveManager.GetFloat(id + ".j_sensitivity");
			keyboardSensitivity = saveManager.GetFloat(id + ".steering_sensitivity");
			keyboardGamma = saveManager.GetFloat(id + ".steering_gamma");
			joystickSensitivity = saveManager.GetFloat(id + ".joystick_steering_sensitivity", keyboardSensitivity);
			joystickGamma = saveManager.GetFloat(id + ".joystick_steering_gamma", keyboardGamma);
			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;
			// As in LoadVersion5, carList and raceList keep earlier contents when their entries
			// are absent.
			string carListValue = saveManager.GetString(id + ".carlist");
			if (carListValue != null && carListValue.Length > 0)
			{
				carList = new List<string>(carListValue.Split(','));
			}
			ActiveCar = saveManager.GetString(id + ".activecar");
			MissionControl.Instance.MissionName = saveManager.GetString(id + ".missionName");
			MissionControl.Instance.MissionData = saveManager.GetByteArray(id + ".missionData");
			UseHShift = saveManager.GetInt(id + ".useHShift") == 1;
			DirectSteering = saveManager.GetInt(id + ".directSteering") == 1;
			VFactory.Instance.FreeSerials = saveManager.GetString(id + ".freeSerials");
			VFactory.Instance.SerialCounter = saveManager.GetInt(id + ".serialCounter");
			VFactory.Instance.Version = saveManager.GetInt(id + ".factoryVersion");
			garageCounter = saveManager.GetInt(id + ".garageCounter");
			string resultsValue = saveManager.GetString(id + ".results");
			if (resultsValue != null && resultsValue.Length > 0)
			{
				raceList = resultsValue.Split(',');
			}
			bestResults.Clear();
			if (raceList == null)
			{
				return;
			}
			string[] raceKeys = raceList;
			string[] raceKeysToLoad = raceKeys;
			foreach (string raceKey in raceKeysToLoad)
			{
				byte[] byteArray = saveManager.GetByteArray(id + "." + raceKey);
				if (byteArray != null && byteArray.Length != 0)
				{
					VProp vProp = new VProp();
					vProp.Deserialize(byteArray);
					RaceResult raceResult = new RaceResult();
					raceResult.SetProp(vProp);
					bestResults.Add(raceResult.Key, raceResult);
				}
			}
		}
	}
}
