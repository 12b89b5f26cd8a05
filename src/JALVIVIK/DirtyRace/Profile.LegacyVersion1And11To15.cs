/*
 * Loads player profiles from older save formats and rewrites their stored part data in place.
 * Everything goes through saveManager, using keys made from the profile id plus a suffix.
 * UpdateVersion1 and UpdateVersion12 edit stored data in place. The first swaps brand values
 * inside part strings that match given names. The second adds a Bed part to cars whose frame brand
 * is Jingu, or Narnoo with a pickup body, copying the body's paint, wear, dirt, rust and damage
 * onto it. LoadVersion_11_to_12 and LoadVersion_12_to_15 read a whole profile into instance
 * fields, static Profile settings, VFactory.Instance and MissionControl.Instance, including comma
 * lists, serialized race results, packed mission records and custom box pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
  public sealed partial class Profile
  {
    /// <summary>
    /// Renames brands in stored part strings for the profile with this id. It does nothing unless
    /// the profile has a ".serialCounter" key, and it writes back only the entries that a rule
    /// matches.
    /// </summary>
    private void UpdateVersion1(string id)
    {
      if (this.saveManager.HasKey(id + ".serialCounter"))
      {
        int serialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
        // Serials run from 1 up to and including the counter. With a counter of 3 it visits
        // "id.1", "id.2" and "id.3"; serials with no stored key are skipped by the HasKey check.
        for (int i = 1; i < serialCounter + 1; i++)
        {
          string key = string.Format("{0}.{1}", id, i.ToString());
          if (this.saveManager.HasKey(key))
          {
            // The string is read once, and every UpdateVComp call below starts from this same
            // text, not from an earlier call's result. If two rules matched, the later write would
            // replace the earlier one rather than add to it.
            string vcompData = this.saveManager.GetString(key, "");
            // Each rule needs both "brand=None" and a specific component name in the string. It
            // then replaces "brand=None" with the listed brand.
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=Supercharger_low"
            }, "brand=None", "brand=Euroa1");
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=Supercharger_normal"
            }, "brand=None", "brand=Euroa1");
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=Supercharger_tower"
            }, "brand=None", "brand=Euroa2");
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=Dashboard_Racing"
            }, "brand=None", "brand=Euroa1");
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=AirFilter_Racing"
            }, "brand=None", "brand=Euroa2");
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=BatteryCharge_Gauge_Racing"
            }, "brand=None", "brand=Euroa1");
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=BatteryLevel_Gauge_Racing"
            }, "brand=None", "brand=Euroa1");
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=FuelLevel_Gauge_Racing"
            }, "brand=None", "brand=Euroa1");
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=OilTemp_Gauge_Racing"
            }, "brand=None", "brand=Euroa1");
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=RPM_Gauge_Racing"
            }, "brand=None", "brand=Euroa1");
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=Speedometer_Gauge_Racing"
            }, "brand=None", "brand=Euroa1");
            this.UpdateVComp(key, vcompData, new string[2]
            {
              "brand=None",
              "name=WaterTemp_Gauge_Racing"
            }, "brand=None", "brand=Euroa1");
          }
        }
      }
    }

    /// <summary>
    /// Writes vcomp back under idx with every occurrence of replaceFrom replaced by replaceTo. This
    /// happens only when each string in matching occurs somewhere in vcomp.
    /// </summary>
    private void UpdateVComp(string idx, string vcomp, string[] matching, string replaceFrom, string replaceTo)
    {
      // The checks are plain substring tests joined by AND, and the first missing match returns
      // without writing. An empty matching array therefore always leads to the write.
      foreach (string match in matching)
      {
        if (!vcomp.Contains(match))
        {
          return;
        }
      }
      // Example: if vcomp holds both "brand=None" and "name=AirFilter_Racing" and replaceTo is
      // "brand=Euroa2", the stored string gets "brand=Euroa2" wherever "brand=None" appeared.
      // Everything else stays the same.
      this.saveManager.SetString(idx, vcomp.Replace(replaceFrom, replaceTo));
    }

    /// <summary>
    /// Reads every profile setting stored in the 11 to 12 layout into this Profile, the static
    /// Profile settings, the player controller keymaps, VFactory.Instance and
    /// MissionControl.Instance.
    /// </summary>
    private void LoadVersion_11_to_12(string id)
    {
      // The factory is reset before anything is read. Its free serials, serial counter and version
      // are then restored from this profile's keys further down.
      VFactory.Instance.Reset();
      Name = this.saveManager.GetString(id + ".name", "");
      Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
      // The stored int is cast straight to the enum with no range check, so an unknown number
      // becomes an unnamed Gender value rather than an error. The same applies to skill.
      Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
      this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
      this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
      this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
      this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
      this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
      Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
      Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
      Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
      Profile.time = this.saveManager.GetDouble(id + ".time", 0.0);
      this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
      // Most numeric settings default to 0 when missing. Field of view and target FPS default to
      // 60, and fullscreen defaults to 1.
      this.cockpitCameraFoV = this.saveManager.GetFloat(id + ".cockpitCameraFoV", 60f);
      this.targetFPS = this.saveManager.GetInt(id + ".targetFPS", 60);
      Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
      Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
      Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
      Profile.balance = this.saveManager.GetDouble(id + ".balance", 0.0);
      // Booleans are stored as ints, and only the value 1 reads as true.
      this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
      this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
      Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
      this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
      this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
      Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
      this.lastStorageBox = this.saveManager.GetString(id + ".lastStorageBox", "");
      // The list is cleared first, so an empty saved string leaves it empty instead of keeping
      // entries from a previously loaded profile. A non-empty string replaces it with a new list;
      // for example, "a,b" gives ["a","b"].
      this.friends.Clear();
      string friendsData = this.saveManager.GetString(id + ".friends", "");
      if (!string.IsNullOrEmpty(friendsData))
      {
        this.friends = new List<string>(friendsData.Split(','));
      }
      this.gifts.Clear();
      string giftsData = this.saveManager.GetString(id + ".gifts", "");
      if (!string.IsNullOrEmpty(giftsData))
      {
        this.gifts = new List<string>(giftsData.Split(','));
      }
      this.beatenUpRacers.Clear();
      string beatenUpRacersData = this.saveManager.GetString(id + ".beatenUpRacers", "");
      if (!string.IsNullOrEmpty(beatenUpRacersData))
      {
        this.beatenUpRacers = new List<string>(beatenUpRacersData.Split(','));
      }
      this.prizeCars.Clear();
      string prizeCarsData = this.saveManager.GetString(id + ".prizeCars", "");
      if (!string.IsNullOrEmpty(prizeCarsData))
      {
        this.prizeCars = new List<string>(prizeCarsData.Split(','));
      }
      this.places.Clear();
      string placesData = this.saveManager.GetString(id + ".places", "");
      if (!string.IsNullOrEmpty(placesData))
      {
        this.places = new List<string>(placesData.Split(','));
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
      // The joystick values fall back to the keyboard values, so the keyboard settings must be
      // read first.
      Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
      Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardGamma);
      // The active steering values start from the keyboard settings, not the joystick ones.
      Profile.SteeringSensitivity = Profile.keyboardSensitivity;
      Profile.SteeringGamma = Profile.keyboardGamma;
      string carListData = this.saveManager.GetString(id + ".carlist", "");
      // carList is assigned only when the saved string is non-empty. Otherwise whatever list the
      // field already held is kept.
      if (carListData != null && carListData.Length > 0)
      {
        this.carList = new List<string>(carListData.Split(','));
      }
      ActiveCar = this.saveManager.GetString(id + ".activecar", "");
      MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
      MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);
      Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
      Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
      // These three values restore the factory's serial state that Reset cleared above. Serials
      // created later are handed out from this state.
      VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
      VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
      VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
      this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
      string resultsData = this.saveManager.GetString(id + ".results", "");
      if (resultsData != null && resultsData.Length > 0)
      {
        // As with carList, raceList is replaced only when results exist. An empty string leaves
        // the previous array, and the loop below then reads results from it.
        this.raceList = resultsData.Split(',');
      }
      this.bestResults.Clear();
      if (this.raceList != null)
      {
        foreach (string raceKey in this.raceList)
        {
          // Each race result is a byte array stored under the id, a dot and the race key. Missing
          // or zero-length arrays are skipped.
          byte[] resultData = this.saveManager.GetByteArray(id + "." + raceKey, null);
          if (resultData != null && resultData.Length != 0)
          {
            VProp prop = new VProp();
            prop.Deserialize(resultData);
            RaceResult raceResult = new RaceResult();
            raceResult.SetProp(prop);
            // The dictionary key comes from the deserialized RaceResult.Key, not from the race key
            // in the list.
            this.bestResults.Add(raceResult.Key, raceResult);
          }
        }
      }
      // Each mission counter passes its current MissionControl value as the default, so a missing
      // key leaves that counter as it was.
      MissionControl.Instance.raceMissionPoints = this.saveManager.GetInt(id + ".raceMissionPoints", MissionControl.Instance.raceMissionPoints);
      MissionControl.Instance.dealerMissionPoints = this.saveManager.GetInt(id + ".dealerMissionPoints", MissionControl.Instance.dealerMissionPoints);
      MissionControl.Instance.triggeredMissions = this.saveManager.GetInt(id + ".triggeredMissions", MissionControl.Instance.triggeredMissions);
      // The default here is Profile.time, which was loaded above. The time must therefore be read
      // before this line.
      MissionControl.Instance.LastMissionTime = this.saveManager.GetDouble(id + ".lastMissionTime", Profile.time);
      string completedMissionsData = this.saveManager.GetString(id + ".completedMissions", "");
      string[] missionEntries = null;
      if (!string.IsNullOrEmpty(completedMissionsData))
      {
        missionEntries = completedMissionsData.Split(',');
      }
      MissionControl.Instance.completedMissions.Clear();
      if (missionEntries != null)
      {
        foreach (string missionEntry in missionEntries)
        {
          // An entry has the form
          // "name:successes;fails;skips;timeouts;lastBegin;lastEnd;lastResult". For example,
          // "m1:2;1;0;0;10.5;42;1" gives 2 successes, 1 fail, lastBegin 10.5, lastEnd 42 and
          // result value 1.
          string[] entryParts = missionEntry.Split(':');
          int parsedCount = 0;
          int fieldCount = 0;
          // An entry with no colon, or with more than one, is dropped without any record.
          if (entryParts.Length == 2)
          {
            string missionName = entryParts[0];
            string[] fields = entryParts[1].Split(';');
            // Every record starts with zero counts and times and a FAILED result. Parsed fields
            // then overwrite these defaults one at a time.
            Mission.SaveData saveData = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
            if (fields.Length == 7)
            {
              // fieldCount goes up before every field is tried and parsedCount only when the parse
              // succeeds. The record is stored only if they match after all seven fields.
              fieldCount++;
              int intValue;
              if (int.TryParse(fields[0], out intValue))
              {
                saveData.successes = intValue;
                parsedCount++;
              }
              fieldCount++;
              if (int.TryParse(fields[1], out intValue))
              {
                saveData.fails = intValue;
                parsedCount++;
              }
              fieldCount++;
              if (int.TryParse(fields[2], out intValue))
              {
                saveData.skips = intValue;
                parsedCount++;
              }
              fieldCount++;
              if (int.TryParse(fields[3], out intValue))
              {
                saveData.timeouts = intValue;
                parsedCount++;
              }
              fieldCount++;
              float floatValue;
              // Times are parsed with the invariant culture, so "10.5" reads the same whatever the
              // system locale. The int fields use the default TryParse overload.
              if (float.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
              {
                saveData.lastBegin = floatValue;
                parsedCount++;
              }
              fieldCount++;
              if (float.TryParse(fields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
              {
                saveData.lastEnd = floatValue;
                parsedCount++;
              }
              fieldCount++;
              // Only result values from 0 to 4 count as parsed. A value such as 5 or -1 causes the
              // whole record to be dropped.
              if (int.TryParse(fields[6], out intValue) && intValue >= 0 && intValue <= 4)
              {
                parsedCount++;
                saveData.lastResult = (Mission.Result)intValue;
              }
              if (parsedCount == fieldCount)
              {
                // The indexer is used, so a later entry with the same mission name overwrites an
                // earlier one.
                MissionControl.Instance.completedMissions[missionName] = saveData;
              }
            }
            else
            {
              // A record with a valid name but not exactly seven fields is still kept, as SKIPPED
              // with one skip and every other value zero.
              saveData.lastResult = Mission.Result.SKIPPED;
              saveData.skips = 1;
              MissionControl.Instance.completedMissions[missionName] = saveData;
            }
          }
        }
      }
      string customBoxesData = this.saveManager.GetString(id + ".customBoxes", "");
      if (!string.IsNullOrEmpty(customBoxesData))
      {
        // Boxes are separated by ';' and each one is "key,value", for example "customBox.3,abc".
        // Entries with a key not starting with "customBox." or with an empty value are ignored.
        foreach (string boxEntry in customBoxesData.Split(';'))
        {
          string[] boxParts = boxEntry.Split(',');
          if (boxParts.Length == 2 && boxParts[0].StartsWith("customBox.") && boxParts[1].Length > 0)
          {
            // customBoxes is not cleared before this loop. Saved pairs are merged into it,
            // replacing values that have the same key.
            this.customBoxes[boxParts[0]] = boxParts[1];
          }
        }
      }
      this.customBoxId = this.saveManager.GetInt(id + ".customBoxId", 0);
    }

    /// <summary>
    /// Adds a separate Bed part to each stored car whose frame brand is Jingu, or Narnoo with a
    /// pickup body. The bed takes the body's appearance and damage, and its data, the car's part
    /// list and the factory serial state are written back to saveManager. It writes
    /// VFactory.Instance's counter and free serials into this profile's keys, so the factory must
    /// hold this profile's serial state when it runs.
    /// </summary>
    private void UpdateVersion12(string id)
    {
      string carListData = this.saveManager.GetString(id + ".carlist", "");
      if (string.IsNullOrEmpty(carListData))
      {
        return;
      }
      foreach (string carSerial in carListData.Split(','))
      {
        // A car's part list is a comma-separated string of serials stored under the id and the car
        // serial. Each part's serialized data is stored under the id and that part serial.
        string carKey = string.Format("{0}.{1}", id, carSerial);
        string partListData = this.saveManager.GetString(carKey, "");
        if (string.IsNullOrEmpty(partListData))
        {
          continue;
        }
        string[] parts = partListData.Split(',');
        if (parts.Length == 0)
        {
          continue;
        }
        int frameSerial = 0;
        Color paintColor = Color.white;
        float wear = 0f;
        float dirt = 0f;
        float rust = 0f;
        string frameBrand = string.Empty;
        List<float> damages = new List<float>();
        List<int> tailLightSerials = new List<int>();
        int coverSerial = 0;
        bool isPickup = false;
        foreach (string partSerial in parts)
        {
          // The first entry of the list is left out of the scan. The test compares values, so any
          // later entry equal to the first is left out too.
          if (partSerial == parts[0])
          {
            continue;
          }
          string partKey = string.Format("{0}.{1}", id, partSerial);
          byte[] partData = this.saveManager.GetByteArray(partKey, null);
          if (partData == null || partData.Length == 0)
          {
            // A part with no stored data stops the scan for this car only. Bed creation below
            // still runs with whatever was collected up to this point.
            break;
          }
          VProp partProp = new VProp();
          partProp.Deserialize(partData);
          if (partProp.GetString("id", "") == "Frame")
          {
            // int.Parse throws if a stored serial is not an integer. frameBrand is known only from
            // here on.
            frameSerial = int.Parse(partSerial);
            frameBrand = partProp.GetString("brand", "");
          }
          if (partProp.GetString("id", "") == "Cover")
          {
            // The cover's serial is recorded so that a Narnoo pickup bed can adopt it later. The
            // cover gets no further handling in this loop.
            coverSerial = int.Parse(partSerial);
            continue;
          }
          if (partProp.GetString("id", "") == "Body")
          {
            // A body is read only if the frame's brand was already seen. A body listed before its
            // frame is ignored, and no bed is created from its appearance.
            if (frameBrand == "Jingu" || frameBrand == "Narnoo")
            {
              int.Parse(partSerial);
              // A temporary component is built from the saved id, name and brand and given the
              // saved properties. Its paint, wear, dirt, rust and damage can then be read through
              // the Body type.
              VComp vComp = VFactory.LoadPrefab(partProp.GetString("id", ""), partProp.GetString("name", ""), partProp.GetString("brand", ""));
              vComp.SetProp(partProp);
              Body body = (Body)vComp;
              // This is Unity's object truth test, which is false for a null or destroyed object.
              if ((bool)body)
              {
                // Only a Narnoo frame with a Pickup body variant gets a bed in the else branch
                // below.
                isPickup = frameBrand == "Narnoo" && body.bodyVariant == BodyVariant.Pickup;
                paintColor = body.PaintColor;
                wear = body.Wear;
                dirt = body.Dirt;
                rust = body.Rust;
                damages = body.Damages;
                body.materialGraph = null;
                body.chromeMG = null;
                // The temporary body only provided values to copy and is destroyed once they are
                // read.
                UnityEngine.Object.Destroy(body.gameObject);
              }
            }
          }
          else if (frameBrand == "Narnoo" && partProp.GetString("id", "") == "TailLight")
          {
            // Tail lights are collected only after a Narnoo frame has been seen, so they can be
            // moved onto the new pickup bed.
            int tailLightSerial = int.Parse(partSerial);
            tailLightSerials.Add(tailLightSerial);
          }
        }
        // A frame serial of 0 means no Frame part was found, and then no bed is made.
        if (frameBrand == "Jingu" && frameSerial != 0)
        {
          // The new bed receives a serial from the factory. That is why the factory's counter and
          // free serials are saved right after the bed data.
          Bed bed = (Bed)VFactory.Instance.CreatePart("Bed", "Bed_normal", "Jingu");
          if ((bool)bed)
          {
            bed.parentSerial = frameSerial;
            bed.PaintColor = paintColor;
            bed.Dirt = dirt;
            bed.Wear = wear;
            bed.Rust = rust;
            // The damage list is applied only when it is non-empty and holds whole groups of four
            // values. This matches the layout AddBedDamage reads.
            if (damages.Count > 0 && damages.Count % 4 == 0)
            {
              AddBedDamage(bed, damages);
            }
            VProp prop = bed.GetProp();
            saveManager.SetByteArray(string.Format("{0}.{1}", id, bed.serial.ToString()), prop.Serialize());
            // The bed's serial is added to the end of the car's part list. For example, "10,11,12"
            // becomes "10,11,12,57" for serial 57.
            partListData = string.Format("{0},{1}", partListData, bed.serial.ToString());
            saveManager.SetString(carKey, partListData);
            saveManager.SetInt(id + ".serialCounter", VFactory.Instance.SerialCounter);
            saveManager.SetString(id + ".freeSerials", VFactory.Instance.FreeSerials);
            bed.materialGraph = null;
            // Only the runtime object is destroyed, after its data has been stored.
            UnityEngine.Object.Destroy(bed.gameObject);
          }
        }
        else
        {
          // Cars that are neither Jingu with a frame nor Narnoo pickups with a frame are left
          // unchanged.
          if (!isPickup || frameSerial == 0)
          {
            continue;
          }
          Bed pickupBed = (Bed)VFactory.Instance.CreatePart("Bed", "Bed_normal", "Narnoo");
          if (!pickupBed)
          {
            continue;
          }
          pickupBed.parentSerial = frameSerial;
          // A stored cover is moved onto the new bed by writing the bed's serial into the cover's
          // parentSerial.
          if (coverSerial != 0)
          {
            string coverKey = string.Format("{0}.{1}", id, coverSerial);
            byte[] coverData = this.saveManager.GetByteArray(coverKey, null);
            if (coverData == null || coverData.Length == 0)
            {
              // This break leaves the loop over cars, not just this block. No later car is
              // processed and this bed is not saved.
              break;
            }
            VProp coverProp = new VProp();
            coverProp.Deserialize(coverData);
            coverProp.SetInt("parentSerial", pickupBed.serial);
            this.saveManager.SetByteArray(coverKey, coverProp.Serialize());
          }
          foreach (int tailLightSerial in tailLightSerials)
          {
            string tailLightKey = string.Format("{0}.{1}", id, tailLightSerial);
            byte[] tailLightData = this.saveManager.GetByteArray(tailLightKey, null);
            if ((tailLightData == null) || (tailLightData.Length == 0))
            {
              // Here the break only ends the tail-light loop, and the bed is still saved
              // afterwards.
              break;
            }
            VProp tailLightProp = new VProp();
            tailLightProp.Deserialize(tailLightData);
            // Each tail light gets the new bed as its parent, just like the cover.
            tailLightProp.SetInt("parentSerial", pickupBed.serial);
            this.saveManager.SetByteArray(tailLightKey, tailLightProp.Serialize());
          }
          pickupBed.PaintColor = paintColor;
          pickupBed.Dirt = dirt;
          pickupBed.Wear = wear;
          pickupBed.Rust = rust;
          if (damages.Count > 0 && damages.Count % 4 == 0)
          {
            AddBedDamage(pickupBed, damages);
          }
          VProp pickupBedProp = pickupBed.GetProp();
          saveManager.SetByteArray(string.Format("{0}.{1}", id, pickupBed.serial.ToString()), pickupBedProp.Serialize());
          partListData = string.Format("{0},{1}", partListData, pickupBed.serial.ToString());
          saveManager.SetString(carKey, partListData);
          saveManager.SetInt(id + ".serialCounter", VFactory.Instance.SerialCounter);
          saveManager.SetString(id + ".freeSerials", VFactory.Instance.FreeSerials);
          pickupBed.materialGraph = null;
          UnityEngine.Object.Destroy(pickupBed.gameObject);
        }
      }
    }

    /// <summary>
    /// Reads the damages list in groups of four: a local point as x, y and z, followed by an
    /// amount. For example, [0.1, 0.2, 0.3, 5] gives one AddDamage call at (0.1, 0.2, 0.3) with
    /// amount 5. A count that is not a multiple of four would index past the end, which is why
    /// callers check it first.
    /// </summary>
    private void AddBedDamage(Bed bed, List<float> damages)
    {
      for (int i = 0; i < damages.Count; i += 4)
      {
        Vector3 local_point = new Vector3(damages[i], damages[i + 1], damages[i + 2]);
        bed.AddDamage(local_point, damages[i + 3]);
      }
    }

    /// <summary>
    /// Loads a profile stored in the 12 to 15 layout. This is the same field set as
    /// LoadVersion_11_to_12, plus the atmosphere flag and the joystick steering wheel rotation
    /// limit.
    /// </summary>
    private void LoadVersion_12_to_15(string id)
    {
      // The factory is reset first, so only this profile's saved serial state is in the factory
      // once the load finishes.
      VFactory.Instance.Reset();
      Name = this.saveManager.GetString(id + ".name", "");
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
      Profile.time = this.saveManager.GetDouble(id + ".time", 0.0);
      this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
      this.cockpitCameraFoV = this.saveManager.GetFloat(id + ".cockpitCameraFoV", 60f);
      this.targetFPS = this.saveManager.GetInt(id + ".targetFPS", 60);
      Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
      Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
      Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
      Profile.balance = this.saveManager.GetDouble(id + ".balance", 0.0);
      this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
      this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
      Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
      this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
      this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
      Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
      this.lastStorageBox = this.saveManager.GetString(id + ".lastStorageBox", "");
      // Each list is cleared and then replaced only when the saved string is non-empty. A missing
      // key therefore gives an empty list.
      this.friends.Clear();
      string friendsData = this.saveManager.GetString(id + ".friends", "");
      if (!string.IsNullOrEmpty(friendsData))
      {
        this.friends = new List<string>(friendsData.Split(','));
      }
      this.gifts.Clear();
      string giftsData = this.saveManager.GetString(id + ".gifts", "");
      if (!string.IsNullOrEmpty(giftsData))
      {
        this.gifts = new List<string>(giftsData.Split(','));
      }
      this.beatenUpRacers.Clear();
      string beatenUpRacersData = this.saveManager.GetString(id + ".beatenUpRacers", "");
      if (!string.IsNullOrEmpty(beatenUpRacersData))
      {
        this.beatenUpRacers = new List<string>(beatenUpRacersData.Split(','));
      }
      this.prizeCars.Clear();
      string prizeCarsData = this.saveManager.GetString(id + ".prizeCars", "");
      if (!string.IsNullOrEmpty(prizeCarsData))
      {
        this.prizeCars = new List<string>(prizeCarsData.Split(','));
      }
      this.places.Clear();
      string placesData = this.saveManager.GetString(id + ".places", "");
      if (!string.IsNullOrEmpty(placesData))
      {
        this.places = new List<string>(placesData.Split(','));
      }
      PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
      Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
      Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
      Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
      Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
      Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
      Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
      // The atmosphere flag is new in this layout. It is stored as an int where only 1 means true.
      Profile.VisualQualitySettings.atmosphere = (this.saveManager.GetInt(id + ".atmosphere", 0) == 1);
      Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
      Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
      Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
      Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
      Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
      // The joystick values fall back to the keyboard values just read, so these two lines must
      // stay after them.
      Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
      Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardGamma);
      Profile.SteeringSensitivity = Profile.keyboardSensitivity;
      Profile.SteeringGamma = Profile.keyboardGamma;
      // The maximum steering wheel rotation is new in this layout and defaults to 180 when
      // missing.
      this.joyMaxSteeringWheelRotation = this.saveManager.GetFloat(id + ".joystick_steering_maxrotation", 180f);
      string carListData = this.saveManager.GetString(id + ".carlist", "");
      if (carListData != null && carListData.Length > 0)
      {
        this.carList = new List<string>(carListData.Split(','));
      }
      else
      {
        // Unlike the older loader, an empty or missing car list resets carList to a new empty
        // list. No earlier profile's cars are kept.
        this.carList = new List<string>();
      }
      ActiveCar = this.saveManager.GetString(id + ".activecar", "");
      MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
      MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);
      Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
      Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
      VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
      // The factory's serial counter and free serials are restored here, after the Reset at the
      // top.
      VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
      VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
      this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
      string resultsData = this.saveManager.GetString(id + ".results", "");
      if (resultsData != null && resultsData.Length > 0)
      {
        // raceList is still assigned only when results exist, so an empty string leaves the
        // earlier array for the loop below.
        this.raceList = resultsData.Split(',');
      }
      this.bestResults.Clear();
      if (this.raceList != null)
      {
        foreach (string raceKey in this.raceList)
        {
          byte[] resultData = this.saveManager.GetByteArray(id + "." + raceKey, null);
          if (resultData != null && resultData.Length != 0)
          {
            VProp prop = new VProp();
            prop.Deserialize(resultData);
            RaceResult raceResult = new RaceResult();
            raceResult.SetProp(prop);
            // Results are keyed by their own Key field, read from the deserialized properties.
            this.bestResults.Add(raceResult.Key, raceResult);
          }
        }
      }
      // Missing mission counters keep MissionControl's current values, because those values are
      // passed as defaults.
      MissionControl.Instance.raceMissionPoints = this.saveManager.GetInt(id + ".raceMissionPoints", MissionControl.Instance.raceMissionPoints);
      MissionControl.Instance.dealerMissionPoints = this.saveManager.GetInt(id + ".dealerMissionPoints", MissionControl.Instance.dealerMissionPoints);
      MissionControl.Instance.triggeredMissions = this.saveManager.GetInt(id + ".triggeredMissions", MissionControl.Instance.triggeredMissions);
      MissionControl.Instance.LastMissionTime = this.saveManager.GetDouble(id + ".lastMissionTime", Profile.time);
      string completedMissionsData = this.saveManager.GetString(id + ".completedMissions", "");
      string[] missionEntries = null;
      if (!string.IsNullOrEmpty(completedMissionsData))
      {
        missionEntries = completedMissionsData.Split(',');
      }
      MissionControl.Instance.completedMissions.Clear();
      if (missionEntries != null)
      {
        foreach (string missionEntry in missionEntries)
        {
          // Entries such as "m1" with no colon, or "a:b:c" with two colons, are dropped here.
          string[] entryParts = missionEntry.Split(':');
          int parsedCount = 0;
          int fieldCount = 0;
          if (entryParts.Length == 2)
          {
            string missionName = entryParts[0];
            string[] fields = entryParts[1].Split(';');
            Mission.SaveData saveData = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
            // Exactly seven ';'-separated fields are needed for a full record. Any other count
            // leads to the SKIPPED record in the else branch.
            if (fields.Length == 7)
            {
              fieldCount++;
              int intValue;
              if (int.TryParse(fields[0], out intValue))
              {
                saveData.successes = intValue;
                parsedCount++;
              }
              fieldCount++;
              if (int.TryParse(fields[1], out intValue))
              {
                saveData.fails = intValue;
                parsedCount++;
              }
              fieldCount++;
              if (int.TryParse(fields[2], out intValue))
              {
                saveData.skips = intValue;
                parsedCount++;
              }
              fieldCount++;
              if (int.TryParse(fields[3], out intValue))
              {
                saveData.timeouts = intValue;
                parsedCount++;
              }
              fieldCount++;
              float floatValue;
              if (float.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
              {
                saveData.lastBegin = floatValue;
                parsedCount++;
              }
              fieldCount++;
              if (float.TryParse(fields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
              {
                saveData.lastEnd = floatValue;
                parsedCount++;
              }
              fieldCount++;
              // The result field must be an integer from 0 to 4. Otherwise parsedCount stays below
              // fieldCount and the record is not stored.
              if (int.TryParse(fields[6], out intValue) && intValue >= 0 && intValue <= 4)
              {
                parsedCount++;
                saveData.lastResult = (Mission.Result)intValue;
              }
              if (parsedCount == fieldCount)
              {
                MissionControl.Instance.completedMissions[missionName] = saveData;
              }
            }
            else
            {
              // For example, "m2:1;2" has only two fields and is stored with lastResult SKIPPED
              // and skips 1.
              saveData.lastResult = Mission.Result.SKIPPED;
              saveData.skips = 1;
              MissionControl.Instance.completedMissions[missionName] = saveData;
            }
          }
        }
      }
      string customBoxesData = this.saveManager.GetString(id + ".customBoxes", "");
      if (!string.IsNullOrEmpty(customBoxesData))
      {
        // Box entries follow the same rules as in the older loader, and saved pairs are merged
        // into customBoxes without clearing it first. For example, "other,1" is rejected because
        // of its key prefix, and "customBox.4," because its value is empty.
        foreach (string boxEntry in customBoxesData.Split(';'))
        {
          string[] boxParts = boxEntry.Split(',');
          if (boxParts.Length == 2 && boxParts[0].StartsWith("customBox.") && boxParts[1].Length > 0)
          {
            this.customBoxes[boxParts[0]] = boxParts[1];
          }
        }
      }
      // The custom box id defaults to 0 when missing.
      this.customBoxId = this.saveManager.GetInt(id + ".customBoxId", 0);
    }
  }
}
