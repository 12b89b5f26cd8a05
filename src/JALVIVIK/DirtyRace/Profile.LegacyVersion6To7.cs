/*
 * Migrates saved profile data from version 6 to 7 and loads version 7 data. UpdateVersion6 walks
 * every car listed under "<id>.carlist" and the parking garage's storage, reading each part as a
 * VProp stored under "<id>.<serial>". Exhaust parts found on a car or in cargo are deleted, and
 * factory-built parts are written in their place. Each new part is created through VFactory only
 * to get a serial and a serialized VProp, and its GameObject is destroyed at once. LoadVersion7
 * resets VFactory and then fills the profile, settings, factory serial state and best race
 * results. UpdateVersion7 reads MissionControl's current mission name and the profile's
 * bestResults to fill in missing mission records.
 */
using JALVIVIK.Vehicle;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public sealed partial class Profile
	{
		/// <summary>
		/// The car list is a comma-separated list of car serials. Each car's own key holds a
		/// comma-separated list of part serials, whose first entry is passed over in the scan.
		/// Nothing is written when the car list is empty, and that includes the parking garage
		/// block at the end.
		/// </summary>
		private void UpdateVersion6(string id)
		{
			string value = saveManager.GetString(id + ".carlist", "");
			if (string.IsNullOrEmpty(value))
				return;

			// removedCargos and muffler_ids are shared by every car's cargo pass and by the garage
			// pass. They are cleared before each pass, so a pass only writes back the serials it
			// found itself.
			List<string> removedCargos = new List<string>();
			List<string> muffler_ids = new List<string>();
			// A value of "12,40" gives two cars, read from the keys "<id>.12" and "<id>.40".
			string[] serials = value.Split(',');
			foreach (var serial in serials)
			{
				List<string> newPartIds = new List<string>();
				List<string> exhaustIds = new List<string>();
				string key = string.Format("{0}.{1}", id, serial);
				string str2 = saveManager.GetString(key, "");
				if (string.IsNullOrEmpty(str2))
					continue;
				
				string[] content = str2.Split(',');
				if (content.Length == 0)
					continue;

				// These locals are filled while the car's parts are scanned and used afterwards to
				// build the replacement exhaust. fromSerial and motorSerial stay 0 when no Body or
				// Motor is found, and that blocks the rebuild below.
				bool fromSerialExhaust = false;
				int fromSerial = 0;
				string brand = "";
				string motorBrand = "";
				string exhaustDistro = "";
				string exhaustManifold = "";
				string midpipe = "";
				string muffler = "";
				string mufflerType = "";
				string CargoExhaustID = "";
				Motor.Distributions distro = Motor.Distributions.L4;
				int motorSerial = 0;
				bool isMotor = false;
				bool isCargo = false;
				//removing cargo exhaust
				// and remember the muffler info
				foreach (string partSerial in content)
				{
					// The comparison is by value, so a later entry equal to the first serial is
					// skipped as well.
					if (partSerial == content[0])
						continue;
					string key2 = string.Format("{0}.{1}", id, partSerial);
					// A missing or empty part record stops this car's scan, so parts listed after
					// it are not inspected. The rebuild below still runs with whatever was found
					// so far.
					byte[] noodle = saveManager.GetByteArray(key2, null);
					if (noodle == null)
						break;
					if (noodle.Length == 0)
						break;

					VProp prop = new VProp();
					prop.Deserialize(noodle);

					// An exhaust mounted on the car has its record deleted. If the car has
					// several, CargoExhaustID keeps only the last one seen, and that is the one
					// removed from the car's list later.
					if (prop.GetString("id", "") == "Exhaust")
					{
						isCargo = true;
						// An "_SE" in the exhaust's name picks the SE muffler variants when the
						// replacement is built.
						fromSerialExhaust = prop.GetString("name", "").Contains("_SE");
						CargoExhaustID = partSerial;
						exhaustIds.Add(partSerial);
						saveManager.DeleteKey(key2);

					}
					else if (prop.GetString("id", "") == "Motor")
					{
						isMotor = true;
						motorBrand = prop.GetString("brand", "");
						string name = prop.GetString("name", "");
						// int.Parse throws on a serial that is not numeric, and that aborts the
						// whole migration.
						motorSerial = int.Parse(partSerial);
						// The engine model name selects the manifold brand, the manifold part name
						// and the cylinder layout. A name not listed leaves exhaustManifold and
						// exhaustDistro empty and distro at L4.
						switch(name)
						{
							case "Engine_LX4" :
								exhaustManifold = "Kanji";
								exhaustDistro = "ExhaustManifold_L4";
								distro = Motor.Distributions.L4;
								break;
							case "Engine_SLX4":
								exhaustManifold = "Panania";
								exhaustDistro = "ExhaustManifold_L4";
								distro = Motor.Distributions.L4;
								break;
							case "Engine_SL4":
								exhaustManifold = "Walea";
								exhaustDistro = "ExhaustManifold_L4";
								distro = Motor.Distributions.L4;
								break;
							case "Engine_XL6":
								exhaustManifold = "Wanja";
								exhaustDistro = "ExhaustManifold_L6";
								distro = Motor.Distributions.L6;
								break;
							case "Engine_SL6":
								exhaustManifold = "Camira";
								exhaustDistro = "ExhaustManifold_L6";
								distro = Motor.Distributions.L6;
								break;
							case "Engine_LX6":
								exhaustManifold = "Kanji";
								exhaustDistro = "ExhaustManifold_L6";
								distro = Motor.Distributions.L6;
								break;
							case "Engine_SV6":
								exhaustManifold = "Walea";
								exhaustDistro = "ExhaustManifold_V6";
								distro = Motor.Distributions.V6;
								break;
							case "Engine_SVX6":
								exhaustManifold = "Panania";
								exhaustDistro = "ExhaustManifold_V6";
								distro = Motor.Distributions.V6;
								break;
							case "Engine_XV6":
								exhaustManifold = "Euroa1";
								exhaustDistro = "ExhaustManifold_V6";
								distro = Motor.Distributions.V6;
								break;
							case "Engine_GTV6":
								exhaustManifold = "Camira";
								exhaustDistro = "ExhaustManifold_V6";
								distro = Motor.Distributions.V6;
								break;
							case "Engine_CV8":
								exhaustManifold = "Jingu";
								exhaustDistro = "ExhaustManifold_V8";
								distro = Motor.Distributions.V8;
								break;
							case "Engine_GTOV8":
								exhaustManifold = "Buthanbang";
								exhaustDistro = "ExhaustManifold_V8";
								distro = Motor.Distributions.V8;
								break;
							case "Engine_GV8":
								exhaustManifold = "Buthanbang";
								exhaustDistro = "ExhaustManifold_V8";
								distro = Motor.Distributions.V8;
								break;
							case "Engine_NXV8":
								exhaustManifold = "Narnoo";
								exhaustDistro = "ExhaustManifold_V8";
								distro = Motor.Distributions.V8;
								break;
							case "Engine_NRXV8":
								exhaustManifold = "Narnoo";
								exhaustDistro = "ExhaustManifold_V8";
								distro = Motor.Distributions.V8;
								break;
							case "Engine_RXV8":
								exhaustManifold = "Euroa1";
								exhaustDistro = "ExhaustManifold_V8";
								distro = Motor.Distributions.V8;
								break;
							case "Engine_WGT8":
								exhaustManifold = "Wanja";
								exhaustDistro = "ExhaustManifold_V8";
								distro = Motor.Distributions.V8;
								break;
							case "Engine_XGTV8":
								// This is the one engine whose manifold brand depends on the
								// motor's brand instead of the model alone.
								if (motorBrand == "Magura")
									exhaustManifold = "Magura";
								else
									exhaustManifold = "Euroa1";
								exhaustDistro = "ExhaustManifold_V8";
								distro = Motor.Distributions.V8;
								break;
						}
						isMotor = true;
					}
					else if (prop.GetString("id", "") == "Body")
					{
						// The Body gives the car's serial, which becomes the new midpipe's parent.
						// Its brand decides the skirt or rear routing below.
						fromSerial = int.Parse(partSerial);
						brand = prop.GetString("brand", "");
						string cargoContent = prop.GetString("cargoContent", "");
						// cargoContent lists the serials of the parts carried in the car. Each
						// exhaust in it is swapped for a single loose muffler of the same brand.
						if(cargoContent.Length > 0)
						{
							removedCargos.Clear();
							muffler_ids.Clear();
							List<string> cargos = new List<string>(cargoContent.Split(','));
							foreach (var cargo in cargos)
							{
								string key3 = string.Format("{0}.{1}", id, cargo);
								byte[] cargo_noodle = saveManager.GetByteArray(key3, null);
								// A missing or empty cargo record ends the cargo scan, and the
								// remaining entries stay in the list untouched.
								if (cargo_noodle == null)
									break;
								if (cargo_noodle.Length == 0)
									break;
								
								VProp c_prop = new VProp();
								c_prop.Deserialize(cargo_noodle);
								if (c_prop.GetString("id", "") == "Exhaust")
								{
									removedCargos.Add(cargo);
									saveManager.DeleteKey(key3);
									
									string c_brand = c_prop.GetString("brand", "");
									// For a cargo exhaust, only these three brands choose skirt
									// mufflers. For example, brand "Camira" with "_SE" in the name
									// gives "Muffler_SE_skirt", while brand "Walea" without "_SE"
									// gives "Muffler_rear".
									bool skirt = c_brand == "Camira" || c_brand == "Buthanbang" || c_brand == "Narnoo";
									string muffler_to_add = "";
									if(skirt)
										muffler_to_add = c_prop.GetString("name", "").Contains("_SE") ? "Muffler_SE_skirt" : "Muffler_skirt";
									else
										muffler_to_add = c_prop.GetString("name", "").Contains("_SE") ? "Muffler_SE_rear" : "Muffler_rear";
									
									Muffler tempmuffler = (Muffler)VFactory.Instance.CreatePart("Muffler", muffler_to_add, c_brand);
									// If the factory returns null, the exhaust is already deleted
									// and queued for removal, so that cargo entry disappears with
									// nothing put in its place.
									if (tempmuffler == null)
										continue;
									// parentSerial is 0 here. Mounted parts below get the motor's
									// or the midpipe's serial instead.
									tempmuffler.parentSerial = 0;
									VProp muffler_prop = tempmuffler.GetProp();
									// The muffler is stored under its factory-assigned serial.
									// Only the serialized record is kept, so the temporary
									// GameObject is destroyed right after.
									saveManager.SetByteArray(string.Format("{0}.{1}", id, tempmuffler.serial.ToString()), muffler_prop.Serialize());
									muffler_ids.Add(tempmuffler.serial.ToString());
									UnityEngine.Object.Destroy(tempmuffler.gameObject);
								}
							}
                            
							// The Body record is rewritten only when at least one cargo exhaust
							// was removed.
							if (removedCargos.Count > 0)
							{
								//free serial
								string freeSerials = saveManager.GetString(string.Format("{0}.{1}", id, "freeSerials"), "");
								foreach (var removedCargo in removedCargos)
								{
									cargos.Remove(removedCargo);
									// Each removed serial is appended after a comma. Starting from
									// "" and removing "31" gives ",31", and removing "31" then
									// "35" gives ",31,35".
									freeSerials = string.Format("{0},{1}", freeSerials, removedCargo);
								}
								saveManager.SetString(string.Format("{0}.{1}", id, "freeSerials"), freeSerials);
								
								//insert the new muffler and update the cargo serial content
								foreach (var cargoSerial in muffler_ids)
								{
									cargos.Add(cargoSerial);
								}
								
								// The new list is the remaining cargo in its old order, followed
								// by the new mufflers. It is saved under key2, which here is this
								// Body's own record.
								string newCargoContent = string.Join(",", cargos.ToArray());
								prop.SetString("cargoContent", newCargoContent);
								saveManager.SetByteArray(key2, prop.Serialize());
							}
						}
					}
				}

				// The list is re-read from the unmodified str2, since the scan above never changed
				// the car's part list.
				List<string> serialContent = new List<string>(str2.Split(','));
				// Without an exhaust on the car, or without a Body serial, the car's part list is
				// written back as it was.
				if (isCargo && fromSerial != 0)
				{
					serialContent.Remove(CargoExhaustID);

					//generate new exhaust and mufflers
					if (isMotor && motorSerial != 0)
					{						
						// Here the car body's brand decides, not the exhaust's. For a body brand
						// "Walea" with an L6 engine, the trace gives midpipe
						// "ExhaustMidpipe_L_rear" and mufflerType "Muffler_rear", or
						// "Muffler_SE_rear" when the old exhaust was SE.
						bool skirt = brand == Brand.Walea.ToString() ||
									brand == Brand.Wanja.ToString() ||
									brand == Brand.Jingu.ToString() ||
									brand == Brand.Panania.ToString() ||
									brand == Brand.Kanji.ToString() ||
									brand == Brand.Magura.ToString();

						// distro is only ever set to L4, L6, V6 or V8 above, so exactly one of
						// these branches runs. In both, the midpipe and the muffler take the body
						// brand, while the manifold takes the brand chosen from the engine.
						if (distro == Motor.Distributions.L4 || distro == Motor.Distributions.L6)
						{
							midpipe = skirt ? "ExhaustMidpipe_L_rear" : "ExhaustMidpipe_L_skirt";
							muffler = brand;
						}
						else if (distro == Motor.Distributions.V6 || distro == Motor.Distributions.V8)
						{
							midpipe = skirt ? "ExhaustMidpipe_V_single_rear" : "ExhaustMidpipe_V_single_skirt";
							muffler = brand;
						}
						if (fromSerialExhaust)
						{
							mufflerType = skirt ? "Muffler_SE_rear" : "Muffler_SE_skirt";
						}
						else
						{
							mufflerType = skirt ? "Muffler_rear" : "Muffler_skirt";
						}

						//create exhaustmanifold
						ExhaustManifold exhaustManifoldPart = (ExhaustManifold)VFactory.Instance.CreatePart("ExhaustManifold", exhaustDistro, exhaustManifold);
						// The manifold hangs from the motor, so its parentSerial is the motor's
						// serial.
						if(exhaustManifoldPart != null)
						{
							exhaustManifoldPart.parentSerial = motorSerial;
							VProp tempprop = exhaustManifoldPart.GetProp();
							saveManager.SetByteArray(string.Format("{0}.{1}", id, exhaustManifoldPart.serial.ToString()), tempprop.Serialize());
							newPartIds.Add(exhaustManifoldPart.serial.ToString());
							UnityEngine.Object.Destroy(exhaustManifoldPart.gameObject);
						}

						//create midpipe
						ExhaustMidpipe midpipePart = (ExhaustMidpipe)VFactory.Instance.CreatePart("ExhaustMidpipe", midpipe, muffler);
						//create muffler
						Muffler mufflerPart = (Muffler)VFactory.Instance.CreatePart("Muffler", mufflerType, muffler);
						// The muffler's parent is the midpipe's serial, read back from the
						// midpipe's prop. For that reason the muffler is saved only when a midpipe
						// was created.
						if(midpipePart != null)
						{
							midpipePart.parentSerial = fromSerial;
							VProp tempprop = midpipePart.GetProp();
							saveManager.SetByteArray(string.Format("{0}.{1}", id, midpipePart.serial.ToString()), tempprop.Serialize());
							newPartIds.Add(midpipePart.serial.ToString());
							if (mufflerPart != null)
							{
								mufflerPart.parentSerial = tempprop.GetInt("serial", 0);
								mufflerPart.MountPoint = "MufflerMountR";
								VProp tempprop2 = mufflerPart.GetProp();
								saveManager.SetByteArray(string.Format("{0}.{1}", id, mufflerPart.serial.ToString()), tempprop2.Serialize());
								newPartIds.Add(mufflerPart.serial.ToString());
								UnityEngine.Object.Destroy(mufflerPart.gameObject);
							}
							UnityEngine.Object.Destroy(midpipePart.gameObject);
						}

						// The new serials are appended to the car's list in creation order:
						// manifold, midpipe, muffler.
						foreach (var muffler_id in newPartIds)
						{
							serialContent.Add(muffler_id);
						}
					}
				}
				// Every car that had a record is written back, whether or not anything changed.
				str2 = string.Join(",", serialContent.ToArray());
				saveManager.SetString(key, str2);
			}

			{
				//parking garage
				string key = string.Format("{0}.parking.garage", id);
				byte[] noodle = saveManager.GetByteArray(key, null);
				VProp garage = new VProp();
				garage.Deserialize(noodle);

				string storage = garage.GetString("storage", "");
				removedCargos.Clear();
				muffler_ids.Clear();
				List<string> cargos = new List<string>(storage.Split(','));
				foreach (var cargo in cargos)
				{
					string key3 = string.Format("{0}.{1}", id, cargo);
					byte[] cargo_noodle = saveManager.GetByteArray(key3, null);
					if (cargo_noodle == null)
						break;
					if (cargo_noodle.Length == 0)
						break;

					VProp c_prop = new VProp();
					c_prop.Deserialize(cargo_noodle);
					if (c_prop.GetString("id", "") == "Exhaust")
					{
						removedCargos.Add(cargo);
						saveManager.DeleteKey(key3);

						string c_brand = c_prop.GetString("brand", "");
						bool skirt = c_brand == "Camira" || c_brand == "Buthanbang" || c_brand == "Narnoo";
						string muffler_to_add = "";
						if (skirt)
							muffler_to_add = c_prop.GetString("name", "").Contains("_SE") ? "Muffler_SE_skirt" : "Muffler_skirt";
						else
							muffler_to_add = c_prop.GetString("name", "").Contains("_SE") ? "Muffler_SE_rear" : "Muffler_rear";

						Muffler tempmuffler = (Muffler)VFactory.Instance.CreatePart("Muffler", muffler_to_add, c_brand);
						if (tempmuffler == null)
							continue;
						tempmuffler.parentSerial = 0;
						VProp muffler_prop = tempmuffler.GetProp();
						saveManager.SetByteArray(string.Format("{0}.{1}", id, tempmuffler.serial.ToString()), muffler_prop.Serialize());
						muffler_ids.Add(tempmuffler.serial.ToString());
						UnityEngine.Object.Destroy(tempmuffler.gameObject);
					}
				}

				//free serial
				string freeSerials = saveManager.GetString(string.Format("{0}.{1}", id, "freeSerials"), "");
				foreach (var removedCargo in removedCargos)
				{
					cargos.Remove(removedCargo);
					freeSerials = string.Format("{0},{1}", freeSerials, removedCargo);
				}
				saveManager.SetString(string.Format("{0}.{1}", id, "freeSerials"), freeSerials);

				//insert the new muffler and update the cargo serial content
				foreach (var muffler_id in muffler_ids)
				{
					cargos.Add(muffler_id);
				}

				string newCargoContent = string.Join(",", cargos.ToArray());
				garage.SetString("storage", newCargoContent);
				saveManager.SetByteArray(key, garage.Serialize());
			}
		}

		/// <summary>
		/// Reset runs first, so the serial state restored further down is not mixed with whatever
		/// the factory held before. Missing keys fall back to the defaults shown, which are mostly
		/// 0 or "".
		/// </summary>
		private void LoadVersion7(string id)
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
			time = saveManager.GetFloat(id + ".time", 0);
			cameraIndex = saveManager.GetInt(id + ".cameraIndex", 0);
			volume = saveManager.GetFloat(id + ".volume", 0);
			sfxVolume = saveManager.GetFloat(id + ".sfxvolume", 0);
			menuMusicVolume = saveManager.GetFloat(id + ".menumusicvolume", 0);
			autoShifter = saveManager.GetInt(id + ".shifter", 0) == 1;
			showedRevision = saveManager.GetInt(id + ".showedRevision", 0);
			// Fullscreen defaults to 1 when the key is missing, while the other toggles default to
			// 0.
			VisualQualitySettings.fullscreenToggle = 		saveManager.GetInt(id + ".fullscreen", 1);
			playerCargoSerial = saveManager.GetInt(id + ".playerCargoSerial", 0);
			playerPetrolCanSerial = saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			lastMode = saveManager.GetString(id + ".lastMode", "");

			// Each list is cleared first and replaced only when its key has text. A missing key
			// leaves it empty rather than keeping data from an earlier profile.
			friends.Clear();
			string value = saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(value))
				friends = new List<string>(value.Split(','));

			beatenUpRacers.Clear();
			value = saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(value))
				beatenUpRacers = new List<string>(value.Split(','));

			prizeCars.Clear();
			value = saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(value))
				prizeCars = new List<string>(value.Split(','));
			
			places.Clear();
			value = saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(value))
				places = new List<string>(value.Split(','));
			PlayerController.KeymapSettings = saveManager.GetString(id + ".keymaps", "");
			VisualQualitySettings.currentQualityLevel = saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentScreenWidth = saveManager.GetInt(id + ".currentResolutionWidth", 0);
			VisualQualitySettings.currentScreenHeight = saveManager.GetInt(id + ".currentResolutionHeight", 0);
			VisualQualitySettings.currentAntialiasLevel = saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = saveManager.GetFloat(id + ".drawDistance", 0);

			KeyboardDeadzone = saveManager.GetFloat(id + ".k_deadzone", 0);
			JoystickDeadzone = saveManager.GetFloat(id + ".j_deadzone", 0);
			JoystickAxisSensitivity = saveManager.GetFloat(id + ".j_sensitivity", 0);
			keyboardSensitivity = saveManager.GetFloat(id + ".steering_sensitivity", 0);
			keyboardGamma = saveManager.GetFloat(id + ".steering_gamma", 0);
			// Missing joystick steering values fall back to the keyboard values that were just
			// read.
			joystickSensitivity = saveManager.GetFloat(id + ".joystick_steering_sensitivity", keyboardSensitivity);
			joystickGamma = saveManager.GetFloat(id + ".joystick_steering_gamma", keyboardGamma);
			// The active steering values always start from the keyboard settings.
			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;

			// carList is not cleared. An empty "carlist" leaves whatever list the profile already
			// held.
			string simp = saveManager.GetString(id + ".carlist", "");
			if (simp != null && simp.Length > 0)
				carList = new List<string>(simp.Split(','));

			ActiveCar = saveManager.GetString(id + ".activecar", "");

			MissionControl.Instance.MissionName = saveManager.GetString(id + ".missionName", "");
			MissionControl.Instance.MissionData = saveManager.GetByteArray(id + ".missionData", null);

			UseHShift = saveManager.GetInt(id + ".useHShift", 0) == 1;
			DirectSteering = saveManager.GetInt(id + ".directSteering", 0) == 1;

			// The free serials and the counter are restored after Reset, so parts created later
			// continue the saved numbering.
			VFactory.Instance.FreeSerials = saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = saveManager.GetInt(id + ".factoryVersion", 0);

			garageCounter = saveManager.GetInt(id + ".garageCounter", 0);

			// raceList is likewise replaced only when "results" has text. Otherwise the previous
			// array, if any, is loaded again below.
			string ran = saveManager.GetString(id + ".results", "");
			if (ran != null && ran.Length > 0)
				raceList = ran.Split(',');

			bestResults.Clear();
			if (raceList != null)
			{
				foreach (string file in raceList)
				{
					// Each race result is stored under "<id>.<name>". Names whose record is
					// missing or empty are skipped.
					byte[] noodle = saveManager.GetByteArray(id + "." + file, null);
					if (noodle == null || noodle.Length == 0)
						continue;

					VProp prop = new VProp();
					prop.Deserialize(noodle);

					RaceResult raceResult = new RaceResult();
					raceResult.SetProp(prop);

					// Dictionary.Add throws when two results produce the same Key.
					bestResults.Add(raceResult.Key, raceResult);
				}
			}
		}

		/// <summary>
		/// Nothing happens for a profile whose garage counter is 0. Otherwise records are filled in
		/// for the two starting missions, except for the one currently in progress.
		/// </summary>
		private void UpdateVersion7(string id)
		{
            MissionControl missionControl = MissionControl.Instance;

			// This check goes through Profile.Instance, not this object.
			if (Profile.Instance.GarageCounter == 0)
				return;
			
			if (missionControl.MissionName != "Tutorial")
			{
				// The record starts out FAILED with every count 0, and its lastResult is then
				// overwritten.
				Mission.SaveData data = new Mission.SaveData(0, 0, 0, 0, 0, 0, Mission.Result.FAILED);
				data.lastResult = Mission.Result.COMPLETED;
				missionControl.completedMissions["Tutorial"] = data;
			}
			if (missionControl.MissionName != "BuyFirstCar")
			{
				Mission.SaveData data = new Mission.SaveData(0, 0, 0, 0, 0, 0, Mission.Result.FAILED);
				data.lastResult = Mission.Result.UNFINISHED;
				missionControl.completedMissions["BuyFirstCar"] = data;

				// BuyFirstCar counts as completed only when the profile holds a best result under
				// "<name>.Redland.TimeLap" with a position from 1 to 3. Position 2 gives
				// COMPLETED; position 0 or 4 leaves it UNFINISHED.
				string key = this.Name + ".Redland.TimeLap";
				if (Profile.Instance.bestResults.ContainsKey(key))
				{
					RaceResult raceResult = Profile.Instance.bestResults[key];
					if (raceResult.position > 0 && raceResult.position <= 3)
					{
						data.lastResult = Mission.Result.COMPLETED;
						missionControl.completedMissions["BuyFirstCar"] = data;
					}
				}
			}
		}
	}
}
