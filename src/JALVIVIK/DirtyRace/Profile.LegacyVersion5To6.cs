using System;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
	public sealed partial class Profile
	{
		private Dictionary<string, string> PropsFromString(string props)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			string[] array = props.Split('\n');
			string[] array2 = array;
			foreach (string text in array2)
			{
				if (text.Length == 0 || text.StartsWith("//") || text.StartsWith(";"))
				{
					continue;
				}
				string[] array3 = text.Split('=');
				string text2 = "";
				string text3 = "";
				if (array3.Length != 0)
				{
					if (array3.Length > 1)
					{
						text2 = array3[0].Trim();
						text3 = array3[1].Trim();
					}
					if (dictionary.ContainsKey(text2))
					{
						dictionary[text2] = text3;
					}
					else if (text2.Length > 0)
					{
						dictionary.Add(text2, text3);
					}
				}
			}
			return dictionary;
		}

		public void ConvertRaceResults(string data, string key)
		{
			string[] array = data.Split(',');
			if (array.Length == 12)
			{
				RaceResult raceResult = new RaceResult();
				int num = 0;
				raceResult.trackID = array[num++];
				raceResult.driver = array[num++];
				raceResult.race = array[num++];
				raceResult.mode = array[num++].ToEnum<Race.Mode>();
				raceResult.date = Convert.ToSingle(array[num++], CultureInfo.InvariantCulture);
				raceResult.time = Convert.ToSingle(array[num++], CultureInfo.InvariantCulture);
				raceResult.position = Convert.ToInt32(array[num++]);
				raceResult.money = Convert.ToSingle(array[num++], CultureInfo.InvariantCulture);
				raceResult.carName = array[num++];
				raceResult.otherCar = array[num++];
				raceResult.otherDriver = array[num++];
				raceResult.numberOfLaps = Convert.ToInt32(array[num++]);
				bestResults.Add(raceResult.Key, raceResult);
				saveManager.SetByteArray(key, raceResult.GetProp().Serialize());
			}
			else if (array.Length == 11)
			{
				ConvertOldRaceResults(array, key);
			}
		}

		public void ConvertOldRaceResults(string[] list, string key)
		{
			RaceResult raceResult = new RaceResult();
			int num = 0;
			raceResult.trackID = list[num++];
			raceResult.driver = list[num++];
			raceResult.race = "";
			if (list[num] == "TIME")
			{
				raceResult.race = "TimeLap";
			}
			else if (list[num] == "RACE")
			{
				raceResult.race = "RaceLap";
			}
			else if (list[num] == "CHALLENGE")
			{
				raceResult.race = "Challenge";
			}
			raceResult.mode = list[num++].ToEnum<Race.Mode>();
			raceResult.date = Convert.ToSingle(list[num++], CultureInfo.InvariantCulture);
			raceResult.time = Convert.ToSingle(list[num++], CultureInfo.InvariantCulture);
			raceResult.position = Convert.ToInt32(list[num++]);
			raceResult.money = Convert.ToSingle(list[num++], CultureInfo.InvariantCulture);
			raceResult.carName = list[num++];
			raceResult.otherCar = list[num++];
			raceResult.otherDriver = list[num++];
			raceResult.numberOfLaps = Convert.ToInt32(list[num++]);
			bestResults.Add(raceResult.Key, raceResult);
			saveManager.SetByteArray(key, raceResult.GetProp().Serialize());
		}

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
			autoShifter = saveManager.GetInt(id + ".shifter") == 1;
			showedRevision = saveManager.GetInt(id + ".showedRevision");
			VisualQualitySettings.fullscreenToggle = saveManager.GetInt(id + ".fullscreen", 1);
			playerCargoSerial = saveManager.GetInt(id + ".playerCargoSerial");
			playerPetrolCanSerial = saveManager.GetInt(id + ".playerPetrolCanSerial");
			lastMode = saveManager.GetString(id + ".lastMode");
			friends.Clear();
			string @string = saveManager.GetString(id + ".friends");
			if (!string.IsNullOrEmpty(@string))
			{
				friends = new List<string>(@string.Split(','));
			}
			beatenUpRacers.Clear();
			string string2 = saveManager.GetString(id + ".beatenUpRacers");
			if (!string.IsNullOrEmpty(string2))
			{
				beatenUpRacers = new List<string>(string2.Split(','));
			}
			prizeCars.Clear();
			string string3 = saveManager.GetString(id + ".prizeCars");
			if (!string.IsNullOrEmpty(string3))
			{
				prizeCars = new List<string>(string3.Split(','));
			}
			places.Clear();
			string string4 = saveManager.GetString(id + ".places");
			if (!string.IsNullOrEmpty(string4))
			{
				places = new List<string>(string4.Split(','));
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
			string string5 = saveManager.GetString(id + ".carlist");
			if (string5 != null && string5.Length > 0)
			{
				carList = new List<string>(string5.Split(','));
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
			string string6 = saveManager.GetString(id + ".results");
			if (string6 != null && string6.Length > 0)
			{
				raceList = string6.Split(',');
			}
			bestResults.Clear();
			if (raceList == null)
			{
				return;
			}
			string[] array = raceList;
			string[] array2 = array;
			foreach (string text in array2)
			{
				byte[] byteArray = saveManager.GetByteArray(id + "." + text);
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

		private void UpdateVersion5(string id)
		{
			string text = saveManager.GetString(id + ".carlist");
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			string[] array = text.Split(',');
			string[] array2 = array;
			foreach (string text2 in array2)
			{
				string text3 = $"{id}.{text2}";
				string text4 = saveManager.GetString(text3);
				if (string.IsNullOrEmpty(text4))
				{
					continue;
				}
				string[] array3 = text4.Split(',');
				if (array3.Length == 0)
				{
					continue;
				}
				int num = 0;
				string text5 = "";
				bool flag = false;
				string[] array4 = array3;
				foreach (string text6 in array4)
				{
					if (text6 == array3[0])
					{
						continue;
					}
					string text7 = $"{id}.{text6}";
					byte[] byteArray = saveManager.GetByteArray(text7);
					if (byteArray == null || byteArray.Length == 0)
					{
						break;
					}
					VProp vProp = new VProp();
					vProp.Deserialize(byteArray);
					if (vProp.GetString("id") == "Steering")
					{
						text5 = vProp.GetString("brand");
					}
					else if (vProp.GetString("id") == "Body")
					{
						num = int.Parse(text6);
					}
					else if (vProp.GetString("id") == "SteeringWheel")
					{
						flag = true;
					}
				}
				if (flag || text5.Length == 0 || num == 0)
				{
					continue;
				}
				SteeringWheel steeringWheel = (SteeringWheel)VFactory.Instance.CreatePart("SteeringWheel", "SteeringWheel", text5);
				if (!(steeringWheel == null))
				{
					steeringWheel.parentSerial = num;
					VProp prop = steeringWheel.GetProp();
					saveManager.SetByteArray($"{id}.{steeringWheel.serial.ToString()}", prop.Serialize());
					text4 = $"{text4},{steeringWheel.serial.ToString()}";
					saveManager.SetString(text3, text4);
					UnityEngine.Object.Destroy(steeringWheel.gameObject);
				}
			}
		}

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
			string @string = saveManager.GetString(id + ".friends");
			if (!string.IsNullOrEmpty(@string))
			{
				friends = new List<string>(@string.Split(','));
			}
			beatenUpRacers.Clear();
			string string2 = saveManager.GetString(id + ".beatenUpRacers");
			if (!string.IsNullOrEmpty(string2))
			{
				beatenUpRacers = new List<string>(string2.Split(','));
			}
			prizeCars.Clear();
			string string3 = saveManager.GetString(id + ".prizeCars");
			if (!string.IsNullOrEmpty(string3))
			{
				prizeCars = new List<string>(string3.Split(','));
			}
			places.Clear();
			string string4 = saveManager.GetString(id + ".places");
			if (!string.IsNullOrEmpty(string4))
			{
				places = new List<string>(string4.Split(','));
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
			string string5 = saveManager.GetString(id + ".carlist");
			if (string5 != null && string5.Length > 0)
			{
				carList = new List<string>(string5.Split(','));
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
			string string6 = saveManager.GetString(id + ".results");
			if (string6 != null && string6.Length > 0)
			{
				raceList = string6.Split(',');
			}
			bestResults.Clear();
			if (raceList == null)
			{
				return;
			}
			string[] array = raceList;
			string[] array2 = array;
			foreach (string text in array2)
			{
				byte[] byteArray = saveManager.GetByteArray(id + "." + text);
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
