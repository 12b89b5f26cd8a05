/*
 * Migrates saved profile data from older save formats to the layout the current loader expects,
 * working directly on keys in the shared saveManager store. The UpdateVersion13 and
 * UpdateVersion15 methods walk each car listed under "<id>.carlist", deserialize each part's VProp
 * from "<id>.<serial>", and rewrite parent links, part lists, storage and factory counters.
 * UpdateVersion14 derives a new setting from an old one. LoadVersion2 and LoadVersionFrom_16_to_17
 * fill the profile, VFactory and MissionControl from the two older key layouts. UpdateVersion2 and
 * UpdateFrom_16_to_17 then patch the state those loaders produced, so each loader has to run
 * before its matching update.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public sealed partial class Profile
    {
        // adds a separate bed part to pickup bodies and moves cover and tail lights onto it
        void UpdateVersion13(string id)
        {
            // The profile's car list is a comma-separated string of car serials, and each car has
            // its own key "<id>.<serial>" holding a comma-separated list of serials. With no cars
            // there is nothing to migrate.
            string carlist = saveManager.GetString(id + ".carlist", "");
            if (string.IsNullOrEmpty(carlist))
                return;
            foreach (string serial in carlist.Split(','))
            {
                string carKey = string.Format("{0}.{1}", id, serial);
                string list = saveManager.GetString(carKey, "");
                if (string.IsNullOrEmpty(list))
                    continue;
                // Split never returns an empty array for a non-empty string, so this Length check
                // does not stop any car; the IsNullOrEmpty test above is what skips cars without a
                // list.
                string[] serials = list.Split(',');
                if (serials.Length == 0)
                    continue;
                // These locals gather, over one pass of the car's part list, everything needed to
                // build the bed. A serial of 0 means that part was not found.
                int frameSerial = 0;
                Color paintColor = Color.white;
                float wear = 0f;
                float dirt = 0f;
                float rust = 0f;
                string frameBrand = "";
                List<float> damages = new List<float>();
                List<int> tailLightSerials = new List<int>();
                int coverSerial = 0;
                bool pickup = false;
                foreach (string str in serials)
                {
                    // The first entry of the list is not handled as a part. Because the comparison
                    // is by value, any later entry equal to it is skipped as well.
                    if (str == serials[0])
                        continue;
                    string key = string.Format("{0}.{1}", id, str);
                    byte[] serialBytes = saveManager.GetByteArray(key, null);
                    // A part entry with no stored bytes ends the scan of this car's list, so parts
                    // listed after it are not examined.
                    if (serialBytes == null || serialBytes.Length == 0)
                        break;
                    VProp prop = new VProp();
                    prop.Deserialize(serialBytes);
                    // The Frame test is a separate if, ahead of the Cover/Body/TailLight chain.
                    // The body and tail-light branches need frameBrand to already be set, so they
                    // only match parts listed after the frame.
                    if (prop.GetString("id", "") == "Frame")
                    {
                        frameSerial = int.Parse(str);
                        frameBrand = prop.GetString("brand", "");
                    }
                    if (prop.GetString("id", "") == "Cover")
                    {
                        coverSerial = int.Parse(str);
                    }
                    else if (prop.GetString("id", "") == "Body" && frameBrand == "Wanja")
                    {
                        int.Parse(str);
                        // The body is instantiated from its prefab and given the saved prop so
                        // that its variant and look can be read through the Body API. It is
                        // destroyed again once those values have been copied.
                        VComp comp = VFactory.LoadPrefab(prop.GetString("id", ""), prop.GetString("name", ""), prop.GetString("brand", ""));
                        comp.SetProp(prop);
                        Body body = (Body)comp;
                        if (body != null)
                        {
                            // If a car lists more than one matching body, the values from the last
                            // one win.
                            pickup = frameBrand == "Wanja" && body.bodyVariant == BodyVariant.Pickup;
                            paintColor = body.PaintColor;
                            wear = body.Wear;
                            dirt = body.Dirt;
                            rust = body.Rust;
                            damages = body.Damages;
                            // The material graph references are cleared before the temporary body
                            // object is destroyed, which keeps the destroy from acting on the
                            // graphs.
                            body.materialGraph = null;
                            body.chromeMG = null;
                            UnityEngine.Object.Destroy(body.gameObject);
                        }
                    }
                    else if (frameBrand == "Wanja" && prop.GetString("id", "") == "TailLight")
                    {
                        // Tail-light serials are collected here and relinked only after the bed
                        // exists, because the new parent serial is not known until then.
                        tailLightSerials.Add(int.Parse(str));
                    }
                }
                // A bed is only created when a pickup body was found and the car had a frame to
                // hang it on.
                if (!pickup || frameSerial == 0)
                    continue;
                // A new part is created through the factory, which gives it a serial. The factory
                // counters are written back further down so the saved values include the serial
                // the bed took.
                Bed bed = (Bed)VFactory.Instance.CreatePart("Bed", "Bed_normal", "Wanja");
                if (bed == null)
                    continue;
                // The bed becomes a child of the frame, and the cover and tail lights are then
                // moved from their old parent to the bed.
                bed.parentSerial = frameSerial;
                if (coverSerial != 0) // attach cover to the new bed
                {
                    string coverKey = string.Format("{0}.{1}", id, coverSerial);
                    byte[] coverBytes = saveManager.GetByteArray(coverKey, null);
                    if (coverBytes == null || coverBytes.Length == 0)
                        break;
                    VProp coverProp = new VProp();
                    coverProp.Deserialize(coverBytes);
                    // Only the parentSerial field of the cover's stored prop is changed, and the
                    // prop is written back under the same key.
                    coverProp.SetInt("parentSerial", bed.serial);
                    saveManager.SetByteArray(coverKey, coverProp.Serialize());
                }
                foreach (int tailLightSerial in tailLightSerials) // attach tail lights to the new bed
                {
                    string lightKey = string.Format("{0}.{1}", id, tailLightSerial);
                    byte[] lightBytes = saveManager.GetByteArray(lightKey, null);
                    // A tail light with no stored bytes stops the relinking of the remaining tail
                    // lights of this car.
                    if (lightBytes == null || lightBytes.Length == 0)
                        break;
                    VProp lightProp = new VProp();
                    lightProp.Deserialize(lightBytes);
                    lightProp.SetInt("parentSerial", bed.serial);
                    saveManager.SetByteArray(lightKey, lightProp.Serialize());
                }
                // take over the look of the body
                bed.PaintColor = paintColor;
                bed.Dirt = dirt;
                bed.Wear = wear;
                bed.Rust = rust;
                // The body's damages are a flat list of groups of four floats: x, y, z, then
                // amount. For example, 8 values give two damage points, from indices 0–3 and 4–7.
                // A count that is not a multiple of four is not copied at all, so the index + 3
                // access never goes past the end.
                if (damages.Count > 0 && damages.Count % 4 == 0)
                {
                    for (int index = 0; index < damages.Count; index += 4)
                    {
                        Vector3 point = new Vector3(damages[index], damages[index + 1], damages[index + 2]);
                        bed.AddDamage(point, damages[index + 3]);
                    }
                }
                // The bed's prop, with its paint, wear and damage, is saved under its own serial
                // key, so the live object is no longer needed.
                VProp bedProp = bed.GetProp();
                saveManager.SetByteArray(string.Format("{0}.{1}", id, bed.serial.ToString()), bedProp.Serialize());
                // The bed serial is appended to the car's part list. For example, "12,40,41" with
                // bed serial 57 becomes "12,40,41,57", so the bed loads with the car.
                list = string.Format("{0},{1}", list, bed.serial.ToString());
                saveManager.SetString(carKey, list);
                // The serial counter and free-serial list are stored per profile id because the
                // bed's serial was taken from the factory's pool.
                saveManager.SetInt(id + ".serialCounter", VFactory.Instance.SerialCounter);
                saveManager.SetString(id + ".freeSerials", VFactory.Instance.FreeSerials);
                // Only materialGraph is cleared here, before the temporary bed object is
                // destroyed. The saved prop already holds its state.
                bed.materialGraph = null;
                UnityEngine.Object.Destroy(bed.gameObject);
            }
        }

        void UpdateVersion14(string id)
        {
            // The new atmosphere flag is taken from the stored quality level: a level above 1
            // turns it on. For example, level 2 gives 1 and level 1 gives 0.
            int quality = saveManager.GetInt(id + ".currentQualityLevel", 0);
            saveManager.SetInt(id + ".atmosphere", quality>1?1:0);
        }

        // detachable airintake_air (converts cabriolets from attachable to detachable to allow selling them wwithout the head)
        void UpdateVersion15(string id)
        {
            // For each car, this finds a roof air intake of one of the listed names and checks
            // whether the car's body is the listed convertible chassis. If both are present, the
            // intake is moved from the car into the garage storage.
            string carlist = saveManager.GetString(id + ".carlist", "");
            if (string.IsNullOrEmpty(carlist))
                return;
            // Only air intakes whose name is in this list are treated as roof intakes; other
            // AirIntake parts are left on the car.
            List<string> types = new List<string>() { "RoofIntake_small", "RoofIntake_medium", "RoofIntake_large" };
            foreach (string serial in carlist.Split(','))
            {
                string carKey = string.Format("{0}.{1}", id, serial);
                string list = saveManager.GetString(carKey, "");
                if (string.IsNullOrEmpty(list))
                    continue;
                string[] serials = list.Split(',');
                if (serials.Length == 0)
                    continue;
                int roofSerial = 0;
                bool kanji = false;
                // As in UpdateVersion13, the first entry and any duplicate of it are skipped, and
                // a part with no stored bytes ends the scan of this car.
                foreach (string str in serials)
                {
                    if (str == serials[0])
                        continue;
                    string key = string.Format("{0}.{1}", id, str);
                    byte[] serialBytes = saveManager.GetByteArray(key, null);
                    if (serialBytes == null || serialBytes.Length == 0)
                        break;
                    VProp prop = new VProp();
                    prop.Deserialize(serialBytes);
                    if (prop.GetString("id", "") == "AirIntake" && types.Contains(prop.GetString("name", "")))
                    {
                        // If a car lists several matching intakes, the serial of the last one is
                        // the one moved.
                        roofSerial = int.Parse(str);
                        continue;
                    }
                    if (prop.GetString("id", "") == "Body")
                    {
                        string brand = prop.GetString("brand", "");
                        string name = prop.GetString("name", "");
                        if (brand == "Kanji" && name == "Chassis_SE_convertible")
                        {
                            kanji = true;
                            continue;
                        }
                    }
                }
                // The intake is only moved when it sits on the listed convertible. Other cars keep
                // the intake in their list.
                if (!kanji || roofSerial == 0)
                    continue;
                string rkey = string.Format("{0}.{1}", id, roofSerial); // update air intake parent serial to nothing
                byte[] bytes2 = saveManager.GetByteArray(rkey, null);
                if (bytes2 == null || bytes2.Length == 0)
                    break;
                VProp prop2 = new VProp();
                prop2.Deserialize(bytes2);
                // A parentSerial of 0 detaches the intake from any part. The key built from
                // roofSerial.ToString() on the next line is the same string as rkey.
                prop2.SetInt("parentSerial", 0);
                saveManager.SetByteArray(string.Format("{0}.{1}", id, roofSerial.ToString()), prop2.Serialize());
                // The garage storage is a single VProp under "<id>.parking.garage" whose "storage"
                // field is a comma-separated list of part serials.
                string storekey = string.Format("{0}.{1}", id, "parking.garage"); // get storage container for cars
                byte[] storejson = saveManager.GetByteArray(storekey, null);
                if (storejson == null || storejson.Length == 0)
                    break;
                VProp storage = new VProp();
                storage.Deserialize(storejson);
                string storage_string = storage.GetString("storage", ""); // save air intake in storage
                if (!string.IsNullOrEmpty(storage_string))
                    storage_string = storage_string + ",";
                // The intake serial is appended with a comma only when the list already has
                // entries. For example, "" becomes "57" and "3,4" becomes "3,4,57".
                storage_string = storage_string + string.Format("{0}", roofSerial);
                storage.SetString("storage", storage_string);
                saveManager.SetByteArray(storekey, storage.Serialize());
                // The intake is then removed from the car's part list so it is no longer loaded
                // with the car. Remove drops only the first matching entry.
                List<string> slist = new List<string>(list.Split(","));
                if (slist.Contains(roofSerial.ToString()))
                {
                    slist.Remove(roofSerial.ToString());
                    string newlist = String.Join(",", slist.ToArray());
                    saveManager.SetString(carKey, newlist);
                }
            }
        }

        /// <summary>
        /// Loads a profile from the layout that stores its keys without an id prefix. It needs the
        /// player to exist and returns before touching anything when there is none.
        /// </summary>
        void LoadVersionFrom_16_to_17()
        {
            Driver player = GM.Instance.Player;
            if (player == null)
                return;
            // The factory is reset before loading; its free serials, counter and version are
            // restored from the save further down.
            VFactory.Instance.Reset();
            // query player profile
            Name = saveManager.GetString("name", "");
            driveCamera = saveManager.GetString("driveCamera", "");
            gender = (Gender)saveManager.GetInt("gender", 0);
            GameMode = (GameModes)saveManager.GetInt("gameMode", (int)GameModes.PARTY);
            skill =(Driver.Skills)saveManager.GetInt("skill", 0);
            skillpoints = saveManager.GetInt("skillpoints", 0);
            racepoints = saveManager.GetInt("racepoints", 0);
            mechanicpoints = saveManager.GetInt("mechanicpoints", 0);
            dealerpoints = saveManager.GetInt("dealerpoints", 0);
            gold = saveManager.GetInt("gold", 0);
            silver = saveManager.GetInt("silver", 0);
            bronze = saveManager.GetInt("bronze", 0);
            time = saveManager.GetDouble("time", 0);
            cameraIndex = saveManager.GetInt("cameraIndex", 0);
            cockpitCameraFoV = saveManager.GetFloat("cockpitCameraFoV", 60f);
            targetFPS = saveManager.GetInt("targetFPS", 60);
            volume = saveManager.GetFloat("volume", 0f);
            sfxVolume = saveManager.GetFloat("sfxvolume", 0f);
            menuMusicVolume = saveManager.GetFloat("menumusicvolume", 0f);
            balance = saveManager.GetDouble("balance", 0d);
            autoShifter = saveManager.GetInt("shifter", 0) == 1;
            showedRevision = saveManager.GetInt("showedRevision", 0);
            Profile.VisualQualitySettings.fullscreenToggle = saveManager.GetInt("fullscreen", 1);
            playerCargoSerial = saveManager.GetInt("playerCargoSerial", 0);
            playerPetrolCanSerial = saveManager.GetInt("playerPetrolCanSerial", 0);
            lastMode = saveManager.GetString("lastMode", "");
            lastStorageBox = saveManager.GetString("lastStorageBox", "");
            newspaperCars = saveManager.GetInt("newspaperCars", 0);
            numberOfTreasures = saveManager.GetInt("numberOfTreasures", 0);
            jobIncome = saveManager.GetDouble("jobIncome", 0d);
            restorationCount = saveManager.GetInt("restorationCount", 0);
            yellowAngel = saveManager.GetInt("yellowAngel", 0);
            numberOfRefuels = saveManager.GetInt("numberOfRefuels", 0);
            highestCartValue = saveManager.GetDouble("highestCartValue", 0d);
            mostExpensiveCar = saveManager.GetDouble("mostExpensiveCar", 0d);
            smokeyRaces = saveManager.GetInt("smokeyRaces", 0);
            fanaticRaces = saveManager.GetInt("fanaticRaces", 0);
            // Splitting an empty string yields one empty element, so a save with no recorded
            // actions gives a queue holding a single empty string.
            String[] pcList = saveManager.GetString("lastActions", "").Split(',');
            lastActions = new Queue<string>(pcList);

            // Each list is cleared first and only replaced when the save holds a non-empty
            // comma-separated value, so a missing key leaves the list empty.
            friends.Clear();
            string friendsJson = saveManager.GetString("friends", "");
            if (!string.IsNullOrEmpty(friendsJson))
            {
                friends = new List<string>(friendsJson.Split(','));
            }

            achievements.Clear();
            string achievementsJson = saveManager.GetString("achievements", "");
            if (!string.IsNullOrEmpty(achievementsJson))
            {
                achievements = new List<string>(achievementsJson.Split(','));
            }

            gifts.Clear();
            string giftsJson = saveManager.GetString("gifts", "");
            if (!string.IsNullOrEmpty(giftsJson))
            {
                gifts = new List<string>(giftsJson.Split(','));
            }

            beatenUpRacers.Clear();
            string beatenUpRacersJson = saveManager.GetString("beatenUpRacers", "");
            if (!string.IsNullOrEmpty(beatenUpRacersJson))
            {
                beatenUpRacers = new List<string>(beatenUpRacersJson.Split(','));
            }

            prizeCars.Clear();
            string prizeCarsJson = saveManager.GetString("prizeCars", "");
            if (!string.IsNullOrEmpty(prizeCarsJson))
            {
                prizeCars = new List<string>(prizeCarsJson.Split(','));
            }

            places.Clear();
            string placesJson = saveManager.GetString("places", "");
            if (!string.IsNullOrEmpty(placesJson))
            {
                places = new List<string>(placesJson.Split(','));
            }

            // The player's cars are removed before the car list and active car are replaced, so no
            // cars from an earlier profile remain attached.
            player.RemoveCars();
            PlayerController.KeymapSettings = saveManager.GetString("keymaps", "");
            Profile.VisualQualitySettings.currentQualityLevel = saveManager.GetInt("currentQualityLevel", 0);
            Profile.VisualQualitySettings.currentScreenWidth = saveManager.GetInt("currentResolutionWidth", 0);
            Profile.VisualQualitySettings.currentScreenHeight = saveManager.GetInt("currentResolutionHeight", 0);
            Profile.VisualQualitySettings.currentAntialiasLevel = saveManager.GetInt("currentAntialiasLevel", 0);
            Profile.VisualQualitySettings.vSyncToggle = saveManager.GetInt("vSyncToggle", 0);
            Profile.VisualQualitySettings.drawDistance = saveManager.GetFloat("drawDistance", 0f);
            Profile.VisualQualitySettings.atmosphere = saveManager.GetInt("atmosphere", 0) == 1;
            Profile.VisualQualitySettings.performaceMode = saveManager.GetInt("performaceMode", 0) == 1;
            KeyboardDeadzone = saveManager.GetFloat("k_deadzone", 0f);
            JoystickDeadzone = saveManager.GetFloat("j_deadzone", 0f);
            JoystickAxisSensitivity = saveManager.GetFloat("j_sensitivity", 0f);
            keyboardSensitivity = saveManager.GetFloat("steering_sensitivity", 0f);
            keyboardGamma = saveManager.GetFloat("steering_gamma", 0f);
            // The joystick steering values default to the keyboard values just read, so a save
            // without joystick-specific keys gets the same curve for both devices.
            joystickSensitivity = saveManager.GetFloat("joystick_steering_sensitivity", keyboardSensitivity);
            joystickGamma = saveManager.GetFloat("joystick_steering_gamma", keyboardGamma);
            // The active steering sensitivity and gamma start from the keyboard values.
            SteeringSensitivity = keyboardSensitivity;
            SteeringGamma = keyboardGamma;
            joyMaxSteeringWheelRotation = saveManager.GetFloat("joystick_steering_maxrotation", 180f);
            // query list of cars belonging to player
            String carListText = saveManager.GetString("carlist", "");
            // carList is only replaced when the save has a non-empty list. It is not cleared here,
            // so with no stored cars the previous contents remain.
            if ((carListText != null) && (carListText.Length > 0))
                carList = new List<string>(carListText.Split(','));
            // query active car
            ActiveCar = saveManager.GetString("activecar", "");
            // query missionname string
            MissionControl.Instance.MissionName = saveManager.GetString("missionName", "");
            // query mission data
            MissionControl.Instance.MissionData = saveManager.GetByteArray("missionData", null);
            // query keyboard/joystick configuration settings
            UseHShift = saveManager.GetInt("useHShift", 0) == 1;
            DirectSteering = saveManager.GetInt("directSteering", 0) == 1;
            // These three factory values follow the Reset above, so new part serials continue from
            // the saved counter instead of colliding with serials already in the save.
            VFactory.Instance.FreeSerials = saveManager.GetString("freeSerials", "");
            VFactory.Instance.SerialCounter = saveManager.GetInt("serialCounter", 0);
            VFactory.Instance.Version = saveManager.GetInt("factoryVersion", 0);
            garageCounter = saveManager.GetInt("garageCounter", 0);
            // query big storage box
            ParkingManager.Instance.Load();
            // query result keys
            String resultListText = saveManager.GetString("results", "");
            if ((resultListText != null) && (resultListText.Length > 0))
                raceList = resultListText.Split(',');
            // query count of race results
            bestResults.Clear();
            if (raceList != null)
            {
                foreach (string value in raceList)
                {
                    // Each entry of raceList is itself a save key whose bytes hold a serialized
                    // RaceResult. Entries with no stored bytes are skipped.
                    byte[] propBytes = saveManager.GetByteArray(value ?? "", null);
                    if(propBytes != null && propBytes.Length!=0)
                    {
                        VProp prop = new VProp();
                        prop.Deserialize(propBytes);
                        RaceResult result = new RaceResult();
                        result.SetProp(prop);
                        // Results are keyed by the RaceResult's own Key, not by the save key they
                        // came from.
                        bestResults.Add(result.Key, result);
                    }
                }
            }
            // The current MissionControl values are used as defaults, so a missing key leaves them
            // unchanged. The last mission time defaults to the loaded play time.
            MissionControl.Instance.raceMissionPoints = saveManager.GetInt("raceMissionPoints", MissionControl.Instance.raceMissionPoints);
            MissionControl.Instance.dealerMissionPoints = saveManager.GetInt("dealerMissionPoints", MissionControl.Instance.dealerMissionPoints);
            MissionControl.Instance.triggeredMissions = saveManager.GetInt("triggeredMissions", MissionControl.Instance.triggeredMissions);
            MissionControl.Instance.LastMissionTime = saveManager.GetDouble("lastMissionTime", time);

            // Completed missions are stored as comma-separated entries of the form
            // "key:successes;fails;skips;timeouts;lastBegin;lastEnd;result". For example,
            // "Tutorial:1;0;0;0;12.5;30;2" yields one success and result 2.
            String compmissiontext = saveManager.GetString("completedMissions", "");
            String[] compmissions = null;

            if (!string.IsNullOrEmpty(compmissiontext))
            {
                compmissions = compmissiontext.Split(',');
            }

            MissionControl.Instance.completedMissions.Clear();
            if (compmissions != null)
            {
                foreach (string compmission in compmissions)
                {
                    // Entries that do not split into exactly one key and one data part are
                    // ignored.
                    string[] missionparams = compmission.Split(':');
                    int valid_fields = 0;
                    int total_fields = 0;
                    if (missionparams.Length == 2) // has key:value format
                    {
                        string key = missionparams[0];
                        string[] data = missionparams[1].Split(';');
                        // The record starts from zero counts with a FAILED result and is only
                        // filled from fields that parse.
                        Mission.SaveData sdata = new Mission.SaveData(0, 0, 0, 0, 0, 0, Mission.Result.FAILED);
                        // all the parameters need to be processed but some might not be recognized or used
                        // anymore so only process the new format
                        if (data.Length == 7)
                        {
                            int iValue;
                            total_fields++;
                            if (int.TryParse(data[0], out iValue))
                            {
                                sdata.successes = iValue;
                                valid_fields++;
                            }
                            total_fields++;
                            if (int.TryParse(data[1], out iValue))
                            {
                                sdata.fails = iValue;
                                valid_fields++;
                            }
                            total_fields++;
                            if (int.TryParse(data[2], out iValue))
                            {
                                sdata.skips = iValue;
                                valid_fields++;
                            }
                            total_fields++;
                            if (int.TryParse(data[3], out iValue))
                            {
                                sdata.timeouts = iValue;
                                valid_fields++;
                            }
                            total_fields++;
                            float fValue;
                            // The begin and end times are parsed with the invariant culture,
                            // matching the invariant-culture writer in UpdateFrom_16_to_17. A
                            // value such as "12.5" therefore parses the same under any system
                            // locale.
                            if (float.TryParse(data[4], NumberStyles.Float, CultureInfo.InvariantCulture, out fValue))
                            { // it should be in global numbers format boo US
                                sdata.lastBegin = fValue;
                                valid_fields++;
                            }
                            total_fields++;
                            if (float.TryParse(data[5], NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out fValue))
                            { // it should be in global numbers format boo US
                                sdata.lastEnd = fValue;
                                valid_fields++;
                            }
                            total_fields++; // enumerated result so does not need adjustment
                            // Only result values 0 through 4 are accepted, so a number outside the
                            // enum's stored range counts as an invalid field.
                            if (int.TryParse(data[6], out iValue) && iValue >= 0 && iValue <= 4)
                            {
                                valid_fields++; // just to keep track of valid data rather than errors
                                sdata.lastResult = (Mission.Result)iValue;
                            }
                            // total_fields is always 7 in this branch, so a single unparsable
                            // field drops the whole mission entry rather than storing a partly
                            // filled record.
                            if (valid_fields == total_fields)
                            {
                                MissionControl.Instance.completedMissions[key] = sdata;
                            }
                        }
                        else
                        {
                            // the old format version for this mission either started or completed - interpret as skipped
                            sdata.lastResult = Mission.Result.SKIPPED;
                            // An old-format entry is kept as one skip with a SKIPPED result, so
                            // the mission is still recorded as handled.
                            sdata.skips = 1;
                            MissionControl.Instance.completedMissions[key] = sdata;
                        }
                    }
                }
            }
            // query list of custom boxes
            String customBoxesText = saveManager.GetString("customBoxes", "");
            // Custom boxes are ';'-separated pairs "customBox.<name>,<value>". A pair is only
            // taken when it has exactly two parts, the expected prefix and a non-empty value;
            // duplicates overwrite earlier ones.
            if (!String.IsNullOrEmpty(customBoxesText))
            {
                foreach (String customBox in customBoxesText.Split(';'))
                {
                    String[] customBoxParams = customBox.Split(',');
                    if ((customBoxParams.Length == 2) && (customBoxParams[0].StartsWith("customBox.")) && (customBoxParams[1].Length > 0))
                        customBoxes[customBoxParams[0]] = customBoxParams[1];
                }
            }
            customBoxId = saveManager.GetInt("customBoxId", 0);
        }

        /// <summary>
        /// Patches mission state produced by LoadVersionFrom_16_to_17, so it has to run after that
        /// loader has filled completedMissions and MissionName.
        /// </summary>
        void UpdateFrom_16_to_17()
        {
            // old players need to catch up with achievements so forge older missions to have been completed
            // simplest way of making sure that they are completed is just start from scratch on those missions
            if (MissionControl.Instance.completedMissions.ContainsKey("Tutorial") && 
                MissionControl.Instance.completedMissions.ContainsKey("BuyFirstCar"))
            {
                // The three missions are recorded with zero counts and a FAILED result,
                // overwriting any existing records for those keys.
                Mission.SaveData sdata = new Mission.SaveData(0, 0, 0, 0, 0, 0, Mission.Result.FAILED);
                MissionControl.Instance.completedMissions["ArriveMission"] = sdata;
                MissionControl.Instance.completedMissions["MotelMission"] = sdata;
                MissionControl.Instance.completedMissions["FirstRaceMission"] = sdata;
                // ideally rewrite the complete missions right away as by iterating
                // through the saved data there is a chance tht the player drops out before they
                // can complete  all the missions leading to not changing the newly added comp missions
                string compml = "";
                // All completed missions are written back in the same seven-field format that
                // LoadVersionFrom_16_to_17 parses, so the added entries survive the next load.
                foreach (KeyValuePair<string, Mission.SaveData> missn in MissionControl.Instance.completedMissions)
                {
                    string key = missn.Key;
                    Mission.SaveData m = missn.Value;

                    if (compml.Length > 0)
                    {
                        compml = compml + ",";
                    }
                    // The invariant culture keeps the decimal separator a dot for the two float
                    // fields, which is what the invariant-culture parser expects.
                    string data = String.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3};{4};{5};{6}",
                                m.successes, m.fails, m.skips, m.timeouts,
                                m.lastBegin, m.lastEnd, (int)m.lastResult);
                    compml = compml + string.Format("{0}:{1}", key, data);
                }
                saveManager.SetString("completedMissions", compml);
            }
            // problematic missions need to be discarder otherwise players get stuck
            string missionname = saveManager.GetString("missionName", "");
            // The saved mission name is cleared both in the store and in MissionControl, so
            // neither the current session nor the next load resumes these missions.
            if (missionname == "Tutorial" || missionname == "BuyFirstCar")
            {
                saveManager.SetString("missionName", "");
                MissionControl.Instance.MissionName = "";
            }
        }

        /// <summary>
        /// Loads the version 2 layout, where every key is prefixed with "&lt;id&gt;.", and fills a
        /// smaller set of fields than the unprefixed loader. Fields it does not read keep their
        /// current values.
        /// </summary>
        void LoadVersion2(string id)
        {
            VFactory.Instance.Reset();
            // query profile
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
            autoShifter = saveManager.GetInt(id + ".shifter", 0) == 1;
            // The petrol-in-can amount and the digital axis gravity further down are read only in
            // this layout.
            petrolInCan = saveManager.GetFloat(id + ".petrolInCan", 0f);

            // As in the newer loader, each list is cleared and then replaced only when the stored
            // value is non-empty.
            friends.Clear();
            String friendsJson = saveManager.GetString(id + ".friends", ""); 	
            if (!String.IsNullOrEmpty(friendsJson))
            {
                friends = new List<string>(friendsJson.Split(','));
            }
            beatenUpRacers.Clear();
            String beatenUpRacersJson = saveManager.GetString(id + ".beatenUpRacers", "");
            if (!String.IsNullOrEmpty(beatenUpRacersJson))
            {
                beatenUpRacers = new List<string>(beatenUpRacersJson.Split(','));
            }

            prizeCars.Clear();
            String prizeCarsJson = saveManager.GetString(id + ".prizeCars", "");
            if (!String.IsNullOrEmpty(prizeCarsJson))
            {
                prizeCars = new List<string>(prizeCarsJson.Split(','));
            }

            places.Clear();
            String placesJson = saveManager.GetString(id + ".places", "");
            if (!String.IsNullOrEmpty(placesJson))
            {
                places = new List<string>(placesJson.Split(','));
            }
            PlayerController.KeymapSettings = saveManager.GetString(id + ".keymaps", "");
            Profile.VisualQualitySettings.currentQualityLevel = saveManager.GetInt(id + ".currentQualityLevel", 0);
            Profile.VisualQualitySettings.currentAntialiasLevel = saveManager.GetInt(id + ".currentAntialiasLevel", 0);
            Profile.VisualQualitySettings.vSyncToggle = saveManager.GetInt(id + ".vSyncToggle", 0);
            Profile.VisualQualitySettings.drawDistance = saveManager.GetFloat(id + ".drawDistance", 0f);

            DigitalAxisGravity = saveManager.GetFloat(id + ".d_gravity", 0f);
            KeyboardDeadzone = saveManager.GetFloat(id + ".k_deadzone", 0f);
            JoystickDeadzone = saveManager.GetFloat(id + ".j_deadzone", 0f);
            JoystickAxisSensitivity = saveManager.GetFloat(id + ".j_sensitivity", 0f);

            // query list of cars belonging to player
            String carListText = saveManager.GetString(id + ".carlist", "");
            // carList and raceList are only replaced when the save has a non-empty value, and they
            // are not cleared otherwise.
            if ((carListText != null) && (carListText.Length > 0))
                carList = new List<string>(carListText.Split(','));
            // query active car
            ActiveCar = saveManager.GetString(id + ".activecar", "");
            // query list of stored items
            String boxListText = saveManager.GetString(id + ".items", "");
            // query missionname string
            MissionControl.Instance.MissionName = saveManager.GetString(id + ".missionName", "");
            // query keyboard/joystick configuration settings
            UseHShift = saveManager.GetInt(id + ".useHShift", 0) == 1;
            DirectSteering = saveManager.GetInt(id + ".directSteering", 0) == 1;
            // These factory values are restored after VFactory.Instance.Reset at the start, so new
            // serials continue from the saved counter.
            VFactory.Instance.FreeSerials = saveManager.GetString(id + ".freeSerials", "");
            VFactory.Instance.SerialCounter = saveManager.GetInt(id + ".serialCounter", 0);
            VFactory.Instance.Version = saveManager.GetInt(id + ".factoryVersion", 0);
            garageCounter = saveManager.GetInt(id + ".garageCounter", 0);
            // query result keys
            String resultListText = saveManager.GetString(id + ".results", "");
            if ((resultListText != null) && (resultListText.Length > 0))
                raceList = resultListText.Split(',');
            // query count of race results
            bestResults.Clear();
        }

        /// <summary>
        /// Adjusts state after LoadVersion2. It relies on beatenUpRacers already being loaded, so
        /// the renaming below finds nothing if it runs first.
        /// </summary>
        void UpdateVersion2(string id)
        {
            // showedRevision is set back to 0, and both control layouts are reset to their
            // defaults because their old keys were removed.
            showedRevision = 0;
            ResetJoystickControlsToDefault(); // deleted keys
            ResetKeyboardControlsToDefault(); // deleted keys
            // convert old resolution key to width+height keys
            int resolutionPos = saveManager.GetInt(id + ".currentResolutionNumber", 0);
            Resolution[] allResolutions = Screen.resolutions;
            int validPos = 0;
            foreach (Resolution res in allResolutions)
            {
                // A resolution counts only if IsValidResolution accepts it, its width is not 1024
                // and its height is not 768. For example, with valid modes 800x600, 1024x768,
                // 1280x720 and stored position 1, 1024x768 is skipped and 1280x720 is chosen.
                if (IsValidResolution(res) && (res.width != 1024) && (res.height != 768))
                {
                    if (validPos == resolutionPos)
                    {
                        Profile.VisualQualitySettings.currentScreenWidth = res.width;
                        Profile.VisualQualitySettings.currentScreenHeight = res.height;
                        // If no entry reaches the stored position, the current width and height
                        // are left unchanged.
                        break;
                    }
                    validPos++;
                }
            }
            // The old key is removed so the conversion does not run again on a later load.
            saveManager.DeleteKey(id + ".currentResolutionNumber"); // deleted key
            // update missions
            for (int index = 0; index < beatenUpRacers.Count; index++)
            {
                string br = beatenUpRacers[index];
                string newbr = "";
                switch(br)
                {
                    case "Keith H.":
                        newbr = "keith";
                    break;
                    case "Ruby":
                        newbr = "ruby";
                    break;
                    case "Kai":
                        newbr = "kai";
                    break;
                    case "Zara":
                        newbr = "zara";
                    break;
                    case "Hunter":
                        newbr = "hunter";
                    break;
                    case "Connor":
                        newbr = "connor";
                    break;
                    case "Lucy":
                        newbr = "lucy";
                    break;
                    case "Maya":
                        newbr = "maya";
                    break;
                    case "Chloe":
                        newbr = "chloe";
                    break;
                    case "Weeksy":
                        newbr = "weeksy"; // unused racer
                    break;
                    case "Henry":
                        newbr = "henry";
                    break;
                    case "Yuki":
                        newbr = "yuki";
                    break;
                    case "Jay":
                        newbr = "jay";
                    break;
                    case "Max":
                        newbr = "max";
                    break;
                    case "Miki":
                        newbr = "miki";
                    break;
                    case "Jordan":
                        newbr = "jordan";
                    break;
                    case "Uwan":
                        newbr = "uwan";
                    break;
                    case "Bega":
                        newbr = "bega";
                    break;
                    case "Cooper":
                        newbr = "cooper";
                    break;
                    case "Amelia":
                        newbr = "amelia";
                    break;
                    case "Tim":
                        newbr = "tim";
                    break;
                    case "Sonja":
                        newbr = "sonja";
                    break;
                    case "Barbara":
                        newbr = "barbara";
                    break;
                    case "William":
                        // This id does not follow the plain lowercase pattern of the other cases.
                        newbr = "will"; // naming mixup in racer's ids
                    break;
                    case "Takada":
                        newbr = "takada";
                    break;
                    case "Grace":
                        newbr = "grace";
                    break;
                    case "Jack":
                        newbr = "jack";
                    break;
                    case "Joe":
                        newbr = "joe";
                    break;
                    case "Hannah":
                        newbr = "hannah";
                    break;
                    case "Dave":
                        newbr = "dave";
                    break;
                    case "Oliver":
                        newbr = "oliver";
                    break;
                    case "Noah":
                        newbr = "noah";
                    break;
                    case "Gelar":
                        newbr = "gelar";
                    break;
                    case "Apari":
                        newbr = "apari";
                    break;
                    case "Logan":
                        newbr = "logan";
                    break;
                    case "Mason":
                        newbr = "mason";
                    break;
                    case "Harry":
                        newbr = "harry";
                    break;
                    case "Mia":
                        newbr = "mia";
                    break;
                    case "Chris":
                        newbr = "chris";
                    break;
                    case "Greg":
                        newbr = "greg";
                    break;
                    case "Billy":
                        newbr = "billy";
                    break;
                    case "Frankie":
                        newbr = "frankie";
                    break;
                    case "Eva":
                        newbr = "eva";
                    break;
                    case "Jackson":
                        newbr = "jackson";
                    break;
                    case "Flynn":
                        newbr = "flynn";
                    break;
                    case "Hudson":
                        newbr = "hudson";
                    break;
                    case "Violet":
                        newbr = "violet";
                    break;
                    case "Savannah":
                        newbr = "savannah";
                    break;
                    case "Isabella":
                        newbr = "isabella";
                    break;
                    case "Layla":
                        newbr = "layla";
                    break;
                    case "Archer":
                        newbr = "archer";
                    break;
                    case "Riley":
                        newbr = "riley";
                    break;
                    default:
                        break;
                }
                // An empty newbr means no mapping matched, and the entry is kept unchanged.
                if(!string.IsNullOrEmpty(newbr))
                {
                    beatenUpRacers[index] = newbr;
                }
            }
        }
    }
}
