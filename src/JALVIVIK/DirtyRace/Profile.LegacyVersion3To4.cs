/*
 * Reads and migrates player profile data kept in a key-value save store, where every key starts
 * with the profile id. LoadVersion3 and LoadVersion4 read settings, progress counters,
 * comma-separated lists and vehicle factory state into this profile and into static settings; the
 * version 4 loader differs only by also reading lastMode. UpdateVersion3 moves loose petrol and
 * item keys into the garage record, and uses LoadFromShop to replace shop product ids in garage
 * storage and cargo contents with serials of newly built parts. UpdateVersion4 rewrites text
 * records of parts, parkings, places and mission data as binary VProp byte arrays, and converts
 * race results through raceList, which only the loaders fill.
 */
namespace JALVIVIK.DirtyRace
{
	using Rewired;
	using JALVIVIK.Vehicle;
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public sealed partial class Profile
	{
		/// <summary>
		/// Resets the vehicle factory first, then sets its FreeSerials, SerialCounter and Version
		/// from this profile's keys further down. Every missing key falls back to the default
		/// passed to the getter: zero, 0.0f or an empty string, except fullscreen, which defaults
		/// to 1.
		/// </summary>
		void LoadVersion3(string id)
		{
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");

			driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			skill = (Driver.Skills)saveManager.GetInt(id + ".skill", 0);
			skillpoints = saveManager.GetInt(id + ".skillpoints", 0);
			racepoints = saveManager.GetInt(id + ".racepoints", 0);
			mechanicpoints = saveManager.GetInt(id + ".mechanicpoints", 0);
			dealerpoints = saveManager.GetInt(id + ".dealerpoints", 0);
			gold = saveManager.GetInt(id + ".gold", 0);
			silver = saveManager.GetInt(id + ".silver", 0);
			bronze = saveManager.GetInt(id + ".bronze", 0);
			time = saveManager.GetFloat(id + ".time", 0.0f);
			this.cameraIndex = saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = saveManager.GetFloat(id + ".volume", 0.0f);
			Profile.sfxVolume = saveManager.GetFloat(id + ".sfxvolume", 0.0f);
			Profile.menuMusicVolume = saveManager.GetFloat(id + ".menumusicvolume", 0.0f);
			// The shifter flag is stored as an int, and only exactly 1 gives true; a missing key
			// or any other value gives false. The same rule holds for useHShift and directSteering
			// below.
			this.autoShifter = saveManager.GetInt(id + ".shifter", 0) == 1;
			this.showedRevision = saveManager.GetInt(id + ".showedRevision", 0);
			VisualQualitySettings.fullscreenToggle = saveManager.GetInt(id + ".fullscreen", 1);
			playerCargoSerial = saveManager.GetInt(id + ".playerCargoSerial", 0);
			playerPetrolCanSerial = saveManager.GetInt(id + ".playerPetrolCanSerial", 0);

			// Each list is cleared first, so an empty or missing key leaves it empty. A non-empty
			// string replaces the list with its comma-split parts: "a,b" gives two entries, and
			// "a,,b" gives three, the middle one empty.
			friends.Clear();
			string str = saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(str))
			{
				friends = new List<string>(str.Split(','));
			}

			beatenUpRacers.Clear();
			str = saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(str))
			{
				beatenUpRacers = new List<string>(str.Split(','));
			}

			prizeCars.Clear();
			str = saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(str))
			{
				prizeCars = new List<string>(str.Split(','));
			}

			places.Clear();
			str = saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(str))
			{
				places = new List<string>(str.Split(','));
			}

			PlayerController.KeymapSettings = saveManager.GetString(id + ".keymaps", "");
			VisualQualitySettings.currentQualityLevel = saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentScreenWidth = saveManager.GetInt(id + ".currentResolutionWidth", 0);
			VisualQualitySettings.currentScreenHeight = saveManager.GetInt(id + ".currentResolutionHeight", 0);
			VisualQualitySettings.currentAntialiasLevel = saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = saveManager.GetFloat(id + ".drawDistance", 0.0f);

			KeyboardDeadzone = saveManager.GetFloat(id + ".k_deadzone", 0.0f);
			JoystickDeadzone = saveManager.GetFloat(id + ".j_deadzone", 0.0f);
			JoystickAxisSensitivity = saveManager.GetFloat(id + ".j_sensitivity", 0.0f);

			keyboardSensitivity = saveManager.GetFloat(id + ".steering_sensitivity", 0.0f);
			keyboardGamma = saveManager.GetFloat(id + ".steering_gamma", 0.0f);

			// The keyboard values just read are the defaults, so a profile without joystick
			// steering keys ends up with the same sensitivity and gamma for both devices.
			joystickSensitivity = saveManager.GetFloat(id + ".joystick_steering_sensitivity", keyboardSensitivity);
			joystickGamma = saveManager.GetFloat(id + ".joystick_steering_gamma", keyboardGamma);

			// The active steering values always start from the keyboard curve, whatever joystick
			// values were stored.
			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;

			// Unlike the lists above, carList is not cleared here. An empty or missing carlist key
			// leaves whatever list the profile already held, and raceList below follows the same
			// rule.
			string cars = saveManager.GetString(id + ".carlist", "");
			if (null != cars && 0 < cars.Length)
			{
				carList = new List<string>(cars.Split(','));
			}

			ActiveCar = saveManager.GetString(id + ".activecar", "");
			DirtyRace.MissionControl.Instance.MissionName = saveManager.GetString(id + ".missionName", "");
			
			Profile.UseHShift          = saveManager.GetInt(id + ".useHShift", 0)    == 1;
			Profile.DirectSteering     = saveManager.GetInt(id + ".directSteering", 0) == 1;

			VFactory.Instance.FreeSerials = saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = saveManager.GetInt(id + ".factoryVersion", 0);
		
			garageCounter = saveManager.GetInt(id + ".garageCounter", 0);

			string results = saveManager.GetString(id + ".results", "");
			if (null != results && 0 < results.Length)
			{
				raceList = results.Split(',');
			}

			// bestResults is only emptied here and not filled from the store.
			bestResults.Clear();
		}

		/// <summary>
		/// The steps run in a fixed order. Pending storage is read from the old garage record
		/// before that record is overwritten. Petrol and item keys are then merged into the garage,
		/// pending product ids become part serials, and the player cargo and each car's body cargo
		/// get the same product-to-serial conversion.
		/// </summary>
		void UpdateVersion3(string id)
		{
			// Later steps read and write this parking house directly, so a garage named "garage"
			// has to exist in the ParkingManager.
			ParkingHouse parking = DirtyRace.ParkingManager.Instance.GetParkingHouse("garage");
			bool update = false;
			string storagePending = "";

			// Only storagePending is taken from the stored garage text. The other values written
			// back at the end come from the live parking house object.
			if(saveManager.HasKey(id + ".parking.garage"))
			{
				string tmp = saveManager.GetString(id + ".parking.garage", "");
				if(tmp.Length > 0)
				{
					Dictionary<string, string> props = PropsFromString(tmp);
					if(props.ContainsKey("storagePending"))
						storagePending = props["storagePending"];
				}
			}

			// The petrol amount moves into the parking house and the old key is deleted, so
			// running this again does not apply it a second time.
			if(saveManager.HasKey(id + ".petrolInCan"))
			{
				parking.petrolInCan = saveManager.GetFloat(id + ".petrolInCan", 0.0f);
				update = true;
				saveManager.DeleteKey(id + ".petrolInCan");
			}

			// Items are appended to existing storage with a comma: storage "12,13" plus items "20"
			// gives "12,13,20". The key is then deleted for the same reason as the petrol key.
			if(saveManager.HasKey(id + ".items"))
			{
				string items = saveManager.GetString(id + ".items", "");
				if(string.IsNullOrEmpty(parking.storage))
				{
					parking.storage = items;
				}
				else
				{
					parking.storage += "," + items;
				}
				update = true;
				saveManager.DeleteKey(id + ".items");
			}

			// Each pending product id is replaced by whatever LoadFromShop returns, which can be
			// several comma-joined serials for one product.
			if(!string.IsNullOrEmpty(storagePending))
			{
				foreach(string productId in storagePending.Split(','))
				{
					string serial = LoadFromShop(productId);

					if(string.IsNullOrEmpty(parking.storage))
					{
						parking.storage = serial;
					}
					else
					{
						parking.storage += "," + serial;
					}
				}
				update = true;
			}

			// The garage record is rewritten from the parking house's current prop only when one
			// of the three merges above changed it.
			if(update)
			{
				VProp prop = parking.GetProp();
				saveManager.SetString(id + ".parking.garage", prop.ToString());
			}

			// The player cargo record is stored under the profile id plus the cargo serial. Only
			// its cargoContent entry is rewritten, with each product id replaced by serials, and
			// every other property is kept as parsed.
			if(playerCargoSerial != 0)
			{
				string key = id + "." + playerCargoSerial.ToString();
				if(saveManager.HasKey(key))
				{
					string str = saveManager.GetString(key, "");
					Dictionary<string, string> props = PropsFromString(str);
					string content = "";
					if(props.ContainsKey("cargoContent"))
						content = props["cargoContent"];

					if(!string.IsNullOrEmpty(content))
					{
						string[] serials = content.Split(',');
						content = "";
						foreach(string s in serials)
						{
							string serial = LoadFromShop(s);

							if(string.IsNullOrEmpty(content))
							{
								content = serial;
							}
							else
							{
								content += "," + serial;
							}
						}

						props["cargoContent"] = content;
						// The dictionary is written back as key=value lines, so the record stays
						// in the text form that PropsFromString reads.
						string cargoData = ConvertDictionaryToVPropString(ref props); 
						saveManager.SetString(key, cargoData);
					}
				}
			}

			// Each car name in the stored carlist maps to a key holding a comma list of part
			// serials. The scan looks for the first record whose id is Body and converts its cargo
			// the same way as the player cargo.
			string carList = saveManager.GetString(id + ".carlist", "");
			if(!string.IsNullOrEmpty(carList))
			{
				foreach(string car in carList.Split(','))
				{
					string key = string.Format("{0}.{1}", id, car);
					string serials = saveManager.GetString(key, "");
					if(!string.IsNullOrEmpty(serials))
					{
						bool breaked = false;
						string[] serialList = serials.Split(',');
						// The scan starts at index 1, so the first serial in the list is never
						// examined. It stops once a body has been handled.
						for(int i = 1; i < serialList.Length && !breaked; i++)
						{
							string s = serialList[i];

							// A serial of "0" is skipped without ending the scan.
							if(s == "0")
								continue;

							string bodyKey = string.Format("{0}.{1}", id, s);
							string data = saveManager.GetString(bodyKey, "");
							// A serial with no stored record ends the scan for this car, so any
							// later serials in the list are not examined.
							if(data.Length == 0)
								break;

							Dictionary<string, string> props = PropsFromString(data);
							if(props.ContainsKey("id") && props["id"] == "Body")
							{
								breaked = true;

								string content = "";
								if(props.ContainsKey("cargoContent"))
									content = props["cargoContent"];

								if(!string.IsNullOrEmpty(content))
								{
									string[] serialz = content.Split(',');
									content = "";
									foreach(string s2 in serialz)
									{
										string serial = LoadFromShop(s2);
										if(string.IsNullOrEmpty(content))
										{
											content = serial;
										}
										else
										{
											content += "," + serial;
										}
									}

									props["cargoContent"] = content;
									string bodyData = ConvertDictionaryToVPropString(ref props); 
									saveManager.SetString(bodyKey, bodyData);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Values that are not exactly 8 characters, or that start with a digit, are returned
		/// unchanged as serials: "42" returns "42". Otherwise the value is looked up in the shop
		/// and a component is built, from a blueprint or from type, name and brand. The result is
		/// the comma-joined serials of its non-null parts, for example "101,102". If the factory
		/// returns null, the result is an empty string.
		/// </summary>
		private string LoadFromShop(string productId)
		{
			string serial = "";

			if(productId.Length != 8 || char.IsDigit(productId[0]))
				return productId; // part item serial or productId for body


			ShopItem item = DirtyRace.GM.Instance.Shop.GetItem(productId);
			VComp vComp = null;
			string name = item.name;
			if(item.blueprint)
				vComp = VFactory.Instance.LoadFromBlueprint(name);
			else
			{
				string brand = item.brand.ToString();
				string type = item.type.ToString();
				vComp = VFactory.Instance.CreatePart(type, name, brand);
			}
			
			if(vComp != null)
			{
				foreach(VComp part in vComp.Parts)
				{
					if(part != null)
					{
						if(serial.Length == 0)
							serial = part.serial.ToString();
						else
							serial += "," + part.serial.ToString();
					}
				}

				// The component is saved through the factory before its game object is destroyed,
				// so the serials returned above still have stored records.
				VFactory.Instance.Save(vComp, true);
				GameObject.Destroy(vComp.gameObject);
			}

			return serial;
		}

		/// <summary>
		/// Each pair becomes "key=value\n" in dictionary enumeration order: {id=Body,
		/// cargoContent=5,6} gives "id=Body\ncargoContent=5,6\n". Values are not escaped, so a
		/// value with a newline or '=' would be written as is.
		/// </summary>
		private string ConvertDictionaryToVPropString(ref Dictionary<string, string> props)
		{
			string toRet = "";
			foreach(var key in props)
			{
				toRet += key.Key + "=" + key.Value + "\n";
			}
			return toRet;
		}

		/// <summary>
		/// Reads the same keys with the same defaults as LoadVersion3, plus lastMode.
		/// </summary>
		void LoadVersion4(string id)
		{
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");

			driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			skill = (Driver.Skills)saveManager.GetInt(id + ".skill", 0);
			skillpoints = saveManager.GetInt(id + ".skillpoints", 0);
			racepoints = saveManager.GetInt(id + ".racepoints", 0);
			mechanicpoints = saveManager.GetInt(id + ".mechanicpoints", 0);
			dealerpoints = saveManager.GetInt(id + ".dealerpoints", 0);
			gold = saveManager.GetInt(id + ".gold", 0);
			silver = saveManager.GetInt(id + ".silver", 0);
			bronze = saveManager.GetInt(id + ".bronze", 0);
			time = saveManager.GetFloat(id + ".time", 0.0f);
			this.cameraIndex = saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = saveManager.GetFloat(id + ".volume", 0.0f);
			Profile.sfxVolume = saveManager.GetFloat(id + ".sfxvolume", 0.0f);
			Profile.menuMusicVolume = saveManager.GetFloat(id + ".menumusicvolume", 0.0f);
			this.autoShifter = saveManager.GetInt(id + ".shifter", 0) == 1;
			this.showedRevision = saveManager.GetInt(id + ".showedRevision", 0);
			VisualQualitySettings.fullscreenToggle = saveManager.GetInt(id + ".fullscreen", 1);
			playerCargoSerial = saveManager.GetInt(id + ".playerCargoSerial", 0);
			playerPetrolCanSerial = saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			// This is the only key read here that LoadVersion3 does not read.
			lastMode = saveManager.GetString(id + ".lastMode", "");

			friends.Clear();
			string str = saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(str))
			{
				friends = new List<string>(str.Split(','));
			}

			beatenUpRacers.Clear();
			str = saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(str))
			{
				beatenUpRacers = new List<string>(str.Split(','));
			}

			prizeCars.Clear();
			str = saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(str))
			{
				prizeCars = new List<string>(str.Split(','));
			}

			places.Clear();
			str = saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(str))
			{
				places = new List<string>(str.Split(','));
			}

			PlayerController.KeymapSettings = saveManager.GetString(id + ".keymaps", "");
			VisualQualitySettings.currentQualityLevel = saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentScreenWidth = saveManager.GetInt(id + ".currentResolutionWidth", 0);
			VisualQualitySettings.currentScreenHeight = saveManager.GetInt(id + ".currentResolutionHeight", 0);
			VisualQualitySettings.currentAntialiasLevel = saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = saveManager.GetFloat(id + ".drawDistance", 0.0f);

			KeyboardDeadzone = saveManager.GetFloat(id + ".k_deadzone", 0.0f);
			JoystickDeadzone = saveManager.GetFloat(id + ".j_deadzone", 0.0f);
			JoystickAxisSensitivity = saveManager.GetFloat(id + ".j_sensitivity", 0.0f);

			keyboardSensitivity = saveManager.GetFloat(id + ".steering_sensitivity", 0.0f);
			keyboardGamma = saveManager.GetFloat(id + ".steering_gamma", 0.0f);

			joystickSensitivity = saveManager.GetFloat(id + ".joystick_steering_sensitivity", keyboardSensitivity);
			joystickGamma = saveManager.GetFloat(id + ".joystick_steering_gamma", keyboardGamma);

			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;

			string cars = saveManager.GetString(id + ".carlist", "");
			if (null != cars && 0 < cars.Length)
			{
				carList = new List<string>(cars.Split(','));
			}

			ActiveCar = saveManager.GetString(id + ".activecar", "");
			DirtyRace.MissionControl.Instance.MissionName = saveManager.GetString(id + ".missionName", "");
			
			Profile.UseHShift          = saveManager.GetInt(id + ".useHShift", 0)    == 1;
			Profile.DirectSteering     = saveManager.GetInt(id + ".directSteering", 0) == 1;

			VFactory.Instance.FreeSerials = saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = saveManager.GetInt(id + ".factoryVersion", 0);
		
			garageCounter = saveManager.GetInt(id + ".garageCounter", 0);

			string results = saveManager.GetString(id + ".results", "");
			if (null != results && 0 < results.Length)
			{
				raceList = results.Split(',');
			}

			bestResults.Clear();
		}

		/// <summary>
		/// Converts text records to binary in four passes: numbered part records, parkings and
		/// their places, mission data, and race results. Each record is replaced under the same
		/// key.
		/// </summary>
		void UpdateVersion4(string profileId)
		{
			string key;
			if(saveManager.HasKey(profileId + ".serialCounter"))
			{
				int serialCounter = saveManager.GetInt(profileId + ".serialCounter", 0);
				// Serials run from 1 up to and including the stored counter: a counter of 3 checks
				// keys "p.1", "p.2" and "p.3" for profile id "p".
				for(int i = 1; i <= serialCounter; i++)
				{
					key = string.Format("{0}.{1}", profileId, i.ToString());
					if(saveManager.HasKey(key))
					{
						// Records already stored as a byte array are skipped, so a second run does
						// not parse binary data as text.
						BinaryTypes type = saveManager.GetTypeOfKey(key);
						if(type == BinaryTypes.ByteArray)
							continue; // already converted

						string str = saveManager.GetString(key, "");
						Dictionary<string, string> props = PropsFromString(str);
						if(props.ContainsKey("id"))
						{
							string id = props["id"];
							byte[] bin = null;
							// The part type comes from the record's own id property. An id not
							// listed below leaves bin null, and that record stays as text.
							switch(id)
							{
							case "Frame":
							case "AirFilter":
							case "AntiRollBar":
							case "Brake":
							case "Bumper":
							case "Clutch":
							case "DifferentialBox":
							case "DriveShaft":
							case "Exhaust":
							case "Fan":
							case "GearBox":
							case "Generator":
							case "Hub":
							case "Mirror":
							case "Motor":
							case "Numberplate":
							case "OilFilter":
							case "Radiator":
							case "Starter":
							case "Steering":
							case "Suspension":
							case "Thermostat":
							case "WaterPump":
							case "Wing":
							case "HeadLight":
							case "TailLight":
							case "Horn":
							case "DriveBelt":
							case "Sparks":
							case "SwayBar":
							case "Dashboard":
							case "RpmGauge":
							case "Speedometer":
							case "WaterTempGauge":
							case "OilTempGauge":
							case "FuelLevelGauge":
							case "BatteryChargeGauge":
							case "BatteryLevelGauge":
							case "Supercharger":
							case "HalfAxle":
								// These types carry only the common properties that every part
								// shares.
								bin = ConvertSimpleVComp(ref props);
								break;
							// Each of these types keeps the common properties plus one float named
							// by the second argument.
							case "Battery":
								bin = ConvertSimpleVCompWithOneFloat(ref props, "chargeLevel");
								break;
							case "Body":
								bin = ConvertBody(ref props);
								break;
							case "Carburetor":
								bin = ConvertSimpleVCompWithOneFloat(ref props, "sensitivity");
								break;
							case "Ignition":
								bin = ConvertSimpleVCompWithOneFloat(ref props, "timing");
								break;
							case "Oil":
								bin = ConvertSimpleVCompWithOneFloat(ref props, "amount");
								break;
							case "Tire":
								bin = ConvertSimpleVCompWithOneFloat(ref props, "pressure");
								break;
							case "Water":
								bin = ConvertSimpleVCompWithOneFloat(ref props, "amount");
								break;
							case "Rim":
								bin = ConvertRim(ref props);
								break;
							case "Window":
								bin = ConvertWindow(ref props);
								break;
							case "Fusebox":
								bin = ConvertFusebox(ref props);
								break;
							case "Fuel":
								bin = ConvertFuel(ref props);
								break;
							case "Cover":
								bin = ConvertCover(ref props);
								break;
							case "Stats":
								bin = ConvertStats(ref props);
								break;
							case "Cargo":
								bin = ConvertCargo(ref props);
								break;
							}

							// A record is overwritten only when serialization returned bytes.
							if(bin != null)
							{
								saveManager.SetByteArray(key, bin);
							}
						}
					}
				}
			}

			// The two arrays are parallel: places[i] is how many place slots are tried for
			// parkings[i]. For example, garage has 11 slots, so keys "p.place.garage_0" to
			// "p.place.garage_10" are checked.
			string[] parkings = new string[] { "garage", "medium_a", "large_a", "small_a", "medium_b", "small_b", "large_b" , "motel" };
			int[] places = new int[] { 11, 4, 6, 2, 4, 2, 6, 1 };

			for(int i = 0; i < parkings.Length; i++)
			{
				string parkingName = parkings[i];
				key = string.Format("{0}.parking.{1}", profileId, parkingName);
				// Each parking record keeps only id, price, available, petrolInCan, canVolume and
				// storage. Any other property in its text is dropped.
				if(saveManager.HasKey(key))
				{
					string str = saveManager.GetString(key, "");
					Dictionary<string, string> props = PropsFromString(str);
					VProp propParking = new VProp();
					ConvertString(ref propParking, ref props, "id");
					ConvertFloat(ref propParking, ref props, "price");
					ConvertBool(ref propParking, ref props, "available");
					ConvertFloat(ref propParking, ref props, "petrolInCan");
					ConvertFloat(ref propParking, ref props, "canVolume");
					ConvertString(ref propParking, ref props, "storage");

					byte[] bin = propParking.Serialize();
					if(bin != null)
					{
						saveManager.SetByteArray(key, bin);
					}
				}

				// place
				for(int j = 0; j < places[i]; j++)
				{
					// Place slot keys join the parking name and the slot index with an underscore,
					// for example "p.place.medium_a_3".
					key = string.Format("{0}.place.{1}_{2}", profileId, parkingName, j);
					if(saveManager.HasKey(key))
					{
						string str = saveManager.GetString(key, "");
						Dictionary<string, string> props = PropsFromString(str);
						VProp propPlace = new VProp();
						ConvertString(ref propPlace, ref props, "id");

						if(props.ContainsKey("placeType"))
						{
							// The number is parsed as a float and truncated, then stored as the
							// PlaceType name instead of a number: "2" becomes the name of
							// PlaceType value 2. A value with no named member is written as its
							// digits.
							int placeType = (int)Convert.ToSingle(props["placeType"]);
							propPlace.SetString("placeType", ((PlaceType)placeType).ToString());
						}
						ConvertBool(ref propPlace, ref props, "available");
						ConvertString(ref propPlace, ref props, "car");
						ConvertString(ref propPlace, ref props, "lastCar");

						byte[] bin = propPlace.Serialize();
						if(bin != null)
						{
							saveManager.SetByteArray(key, bin);
						}
					}
				}
			}

			// mission data
			key = profileId + ".missionData";
			// The mission record is converted to a binary VProp with its name, times, last dialog
			// and UI fields, and stateId.
			if(saveManager.HasKey(key))
			{
				string str = saveManager.GetString(key, "");
				Dictionary<string, string> props = PropsFromString(str);
				VProp propMission = new VProp();
				ConvertString(ref propMission, ref props, "name");
				ConvertFloat(ref propMission, ref props, "startTime");
				ConvertFloat(ref propMission, ref props, "endTime");
				ConvertString(ref propMission, ref props, "lastDialogId");
				ConvertString(ref propMission, ref props, "lastUIButton");
				ConvertString(ref propMission, ref props, "lastUIButtonAction");
				// stateId is parsed directly as an integer, unlike the float-then-truncate parsing
				// used for other integer fields here.
				ConvertInt(ref propMission, ref props, "stateId");

				byte[] bin = propMission.Serialize();
				if(bin != null)
				{
					saveManager.SetByteArray(key, bin);
				}
			}

			// race results
			if(raceList != null)
			{
				// Race keys come from raceList as filled by a loader. Missing or empty records are
				// skipped, and non-empty ones are passed to ConvertRaceResults together with their
				// key.
				foreach(string race in raceList)
				{
					key = profileId + "." + race;
					string str = saveManager.GetString(key, "");
					if(str.Length > 0)
					{
						ConvertRaceResults(str, key);
					}
				}
			}
		}

		/// <summary>
		/// Builds a VProp from the common part properties only and returns its serialized bytes.
		/// </summary>
		private byte[] ConvertSimpleVComp(ref Dictionary<string, string> props)
		{
			VProp vProp = new VProp();
			ConvertCommonProps(ref props, ref vProp);
			return vProp.Serialize();
		}

		/// <summary>
		/// Same as ConvertSimpleVComp, plus the single float named by param, if the record has it.
		/// </summary>
		private byte[] ConvertSimpleVCompWithOneFloat(ref Dictionary<string, string> props, string param)
		{
			VProp vProp = new VProp();
			ConvertCommonProps(ref props, ref vProp);
			ConvertFloat(ref vProp, ref props, param);
			return vProp.Serialize();
		}

		/// <summary>
		/// Converts a body record: common properties, paint, stripe and dirt colors, stripe type,
		/// random seed, surface floats and cargo fields.
		/// </summary>
		private byte[] ConvertBody(ref Dictionary<string, string> props)
		{
			VProp vProp = new VProp();
			ConvertCommonProps(ref props, ref vProp);
			ConvertColor(ref vProp, ref props, "Paintcolor");
			ConvertColor(ref vProp, ref props, "Stripecolor");
			ConvertColor(ref vProp, ref props, "Dirtcolor");
			if(props.ContainsKey("Stripetype"))
			{
				// Integer fields are parsed as a float and cast, which truncates toward zero:
				// "3.9" gives 3 and "-1.5" gives -1. Seed and modelYear use the same rule.
				int stripType = (int)Convert.ToSingle(props["Stripetype"]);
				vProp.SetInt("Stripetype", stripType);
			}
			if(props.ContainsKey("Randomseed"))
			{
				int seed = (int)Convert.ToSingle(props["Randomseed"]);
				vProp.SetInt("Randomseed", seed);
			}
			ConvertFloat(ref vProp, ref props, "ChromeMetallic");
			ConvertFloat(ref vProp, ref props, "ChromeRoughness");
			ConvertFloat(ref vProp, ref props, "Wear");
			ConvertFloat(ref vProp, ref props, "Dirt");
			ConvertFloat(ref vProp, ref props, "Rust");
			ConvertString(ref vProp, ref props, "cargoContent");
			ConvertFloat(ref vProp, ref props, "cargoMass");
			ConvertFloat(ref vProp, ref props, "cargoSpaceUsed");
			return vProp.Serialize();
		}

		private byte[] ConvertRim(ref Dictionary<string, string> props)
		{
			VProp vProp = new VProp();
			ConvertCommonProps(ref props, ref vProp);
			ConvertColor(ref vProp, ref props, "Rimcolor");
			ConvertFloat(ref vProp, ref props, "Metallic");
			ConvertFloat(ref vProp, ref props, "Roughness");
			ConvertColor(ref vProp, ref props, "Dirtcolor");
			ConvertFloat(ref vProp, ref props, "Dirt");
			ConvertFloat(ref vProp, ref props, "Rust");
			return vProp.Serialize();
		}

		private byte[] ConvertWindow(ref Dictionary<string, string> props)
		{
			VProp vProp = new VProp();
			ConvertCommonProps(ref props, ref vProp);
			ConvertColor(ref vProp, ref props, "Windowcolor");
			ConvertFloat(ref vProp, ref props, "Metallic");
			ConvertFloat(ref vProp, ref props, "Damage");
			return vProp.Serialize();
		}

		private byte[] ConvertFusebox(ref Dictionary<string, string> props)
		{
			VProp vProp = new VProp();
			ConvertCommonProps(ref props, ref vProp);
			ConvertBool(ref vProp, ref props, "headLightFuse");
			ConvertBool(ref vProp, ref props, "tailLightFuse");
			ConvertBool(ref vProp, ref props, "brakeLightFuse");
			ConvertBool(ref vProp, ref props, "reverseLightFuse");
			ConvertBool(ref vProp, ref props, "hornFuse");
			ConvertBool(ref vProp, ref props, "fanFuse");
			ConvertBool(ref vProp, ref props, "dashFuse");
			return vProp.Serialize();
		}

		private byte[] ConvertFuel(ref Dictionary<string, string> props)
		{
			VProp vProp = new VProp();
			ConvertCommonProps(ref props, ref vProp);
			ConvertFloat(ref vProp, ref props, "amount");
			ConvertFloat(ref vProp, ref props, "maxAmount");
			return vProp.Serialize();
		}

		private byte[] ConvertCover(ref Dictionary<string, string> props)
		{
			VProp vProp = new VProp();
			ConvertCommonProps(ref props, ref vProp);
			ConvertColor(ref vProp, ref props, "Paintcolor");
			ConvertColor(ref vProp, ref props, "Dirtcolor");
			ConvertFloat(ref vProp, ref props, "Dirt");
			ConvertFloat(ref vProp, ref props, "Wear");
			return vProp.Serialize();
		}

		private byte[] ConvertStats(ref Dictionary<string, string> props)
		{
			VProp vProp = new VProp();
			ConvertCommonProps(ref props, ref vProp);
			if(props.ContainsKey("modelYear"))
			{
				// modelYear goes through the same float-then-truncate parsing as Stripetype, so
				// "1972.0" is read as 1972.
				int year = (int)Convert.ToSingle(props["modelYear"]);
				vProp.SetInt("modelYear", year);
			}
			ConvertString(ref vProp, ref props, "numberPlate");
			ConvertFloat(ref vProp, ref props, "mileage");
			ConvertFloat(ref vProp, ref props, "topSpeed");
			ConvertFloat(ref vProp, ref props, "priceFactor");
			ConvertFloat(ref vProp, ref props, "racePoints");
			ConvertFloat(ref vProp, ref props, "dirt");
			ConvertFloat(ref vProp, ref props, "wear");
			return vProp.Serialize();
		}

		private byte[] ConvertCargo(ref Dictionary<string, string> props)
		{
			VProp vProp = new VProp();
			ConvertCommonProps(ref props, ref vProp);
			ConvertString(ref vProp, ref props, "cargoContent");
			ConvertFloat(ref vProp, ref props, "cargoMass");
			ConvertFloat(ref vProp, ref props, "cargoSpaceUsed");
			return vProp.Serialize();
		}

		/// <summary>
		/// Only the exact text "1" gives true. "0", "true" or any other text gives false.
		/// </summary>
		private void ConvertBool(ref VProp vProp, ref Dictionary<string, string> props, string param)
		{
			if(props.ContainsKey(param))
			{
				bool val = (props[param] == "1");
				vProp.SetBool(param, val);
			}
		}

		/// <summary>
		/// Like every Convert helper, this one does nothing when the key is missing, so the VProp
		/// has no entry for it at all rather than a default value.
		/// </summary>
		private void ConvertFloat(ref VProp vProp, ref Dictionary<string, string> props, string param)
		{
			if(props.ContainsKey(param))
			{
				vProp.SetFloat(param, Convert.ToSingle(props[param]));
			}
		}

		private void ConvertString(ref VProp vProp, ref Dictionary<string, string> props, string param)
		{
			if(props.ContainsKey(param))
			{
				vProp.SetString(param, props[param]);
			}
		}

		private void ConvertInt(ref VProp vProp, ref Dictionary<string, string> props, string param)
		{
			if(props.ContainsKey(param))
			{
				vProp.SetInt(param, Convert.ToInt32(props[param]));
			}
		}

		/// <summary>
		/// The text is turned into a Color by VProp.GetColorFromString and stored as a color
		/// property.
		/// </summary>
		private void ConvertColor(ref VProp vProp, ref Dictionary<string, string> props, string param)
		{
			if(props.ContainsKey(param))
			{
				Color color = VProp.GetColorFromString(props[param]);
				vProp.SetColor(param, color);
			}
		}

		/// <summary>
		/// Copies the identity and mounting fields that every part record carries: name, id, brand,
		/// serial, parentSerial, mountPoint, mountRoot and modifier. The serial fields are parsed
		/// as integers.
		/// </summary>
		private void ConvertCommonProps(ref Dictionary<string, string> props, ref VProp vProp)
		{
			ConvertString(ref vProp, ref props, "name");
			ConvertString(ref vProp, ref props, "id");
			ConvertString(ref vProp, ref props, "brand");
			ConvertInt(ref vProp, ref props, "serial");
			ConvertInt(ref vProp, ref props, "parentSerial");
			ConvertString(ref vProp, ref props, "mountPoint");
			ConvertString(ref vProp, ref props, "mountRoot");
			ConvertFloat(ref vProp, ref props, "modifier");

			// The damages value is copied as its original text, without being parsed.
			if(props.ContainsKey("damages"))
			{
				string semicolons = props["damages"];
				vProp.SetString("damages", semicolons);
			}
		}
	}
}
