/*
 * Keeps at most one tow place in the world at a time: a spot with a parked car, a customer and a
 * budget that the player can turn into a tow mission. The single instance holds its state in
 * fields, which are saved to and loaded from the profile as a VProp under "towPlaceToFind".
 * ManageTowPlaces decides, from the expiry and cooldown times, whether to restore, expire or
 * create a tow place. StartMission hands the tow place and its car to a TowMission and starts a
 * cooldown. DestroyTowPlace and CleanupTowPlace remove the scene object, and only DestroyTowPlace
 * also clears the stored state.
 */
using System;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public sealed class TowPlaceManager
    {
        private TowPlace activeTowPlace;

        /// <summary>
        /// Both durations are fractions of GM.OneDay: an unclaimed tow place lasts half a day, and
        /// the next one may appear 0.15 of a day later.
        /// </summary>
        private float expirationInDays = 0.5f;
        private float cooldownInDays = 0.15f;
        private double expiryTime = 0.0f;
        private double cooldownExpiryTime = 0.0f;

        private bool isMechanic = false;
        private string owner = "";
        private string carName = "";
        private string poiName = "";
        private float budget = 0f;
        private float carValue = 0f;
        private float corruptedCarValue = 0f;
        private Transform parent = null;

        /// <summary>
        /// Created on first use of the type, so the constructor's Init picks the parent from
        /// whatever game controller exists then.
        /// </summary>
        private static readonly TowPlaceManager instance = new TowPlaceManager();
        private const string objName = "TowPlace";

        private TowPlaceManager()
        {
            Init();
        }

        /// <summary>
        /// New tow place objects are placed under the drive mode if there is one, otherwise under
        /// the game controller, or left without a parent. Calling Init again picks the parent
        /// afresh.
        /// </summary>
        public void Init()
        {
            if (GM.Instance.gameController != null)
            {
                if (GM.Instance.gameController.driveMode != null)
                {
                    parent = GM.Instance.gameController.driveMode.transform;
                }
                else
                {
                    parent = GM.Instance.gameController.transform;
                }
            }
            else
            {
                parent = null;
            }
        }

        public static TowPlaceManager Instance
        {
            get { return instance; }
        }

        public string Customer
        {
            get
            {
                if (activeTowPlace != null)
                {
                    return activeTowPlace.customer.Name;
                }

                return null;
            }
        }

        public string NpcName
        {
            get
            {
                if (activeTowPlace != null)
                {
                    return activeTowPlace.customer.Id;
                }

                return null;
            }
        }

        public bool IsMechanic
        {
            get { return activeTowPlace != null && isMechanic; }
        }

        public float Budget
        {
            get
            {
                if (activeTowPlace != null)
                {
                    return budget;
                }

                return 0f;
            }
        }

        /// <summary>
        /// Runs only while no mission is active; during a mission any tow place and its car are
        /// removed. The saved state is reloaded first, so the decisions below use the stored times.
        /// </summary>
        public void ManageTowPlaces()
        {
            if (MissionControl.Instance.Mission == null)
            {
                LoadTowPlace();

                if (!string.IsNullOrEmpty(poiName))
                {
                    if (expiryTime > Profile.time)
                    {
                        RestoreTowPlace();
                    }
                    else if (expiryTime < Profile.time)
                    {
                        double cooldown = expiryTime + cooldownInDays * GM.OneDay;
                        DestroyTowPlace();
                        cooldownExpiryTime = cooldown;
                        SaveTowPlace();
                    }
                }
                else if (cooldownExpiryTime <= Profile.time)
                {
                    CreateNewTowPlace();
                }
            }
            else
            {
                DestroyTowPlace();
            }
        }

        public void StartMission()
        {
            // The mechanic flag chooses which mission definition is loaded; nothing happens if
            // loading fails.
            if (MissionControl.Instance.Load(isMechanic ? "TowMechanicMission" : "TowMission"))
            {
                Driver player = GM.Instance.Player;

                TowMission mission = (TowMission)MissionControl.Instance.Mission;
                if (mission != null)
                {
                    MissionControl.Instance.InitMission();
                    mission.Init();

                    // The activator is switched off and the object is moved under the mission, so
                    // the mission owns it. The reference is then cleared, so this manager no
                    // longer treats it as its tow place.
                    activeTowPlace.activatorCollider.SetActive(false);

                    mission.towPlace = activeTowPlace;
                    activeTowPlace.transform.SetParent(mission.transform);
                    activeTowPlace = null;

                    // Blocks new tow places for expirationInDays; this is replaced by the shorter
                    // cooldown below once the car is found.
                    cooldownExpiryTime = Profile.time + expirationInDays * GM.OneDay;

                    mission.mechanic = isMechanic;
                    mission.missionCar = carName;
                    mission.client = owner;
                    mission.towPoi = poiName;
                    // The payout is the budget scaled by Mission.payoutFactor.
                    mission.finishMoney = budget * Mission.payoutFactor;
                    mission.car = GM.Instance.GetCar(mission.missionCar);

                    if (mission.car != null)
                    {
                        Vehicle.Stats cs = (Vehicle.Stats)mission.car.Get("Stats", "Root");
                        if (cs != null)
                        {
                            mission.activeCarLicense = cs.NumberPlate;
                        }

                        mission.carValue = carValue;
                        mission.corruptedCarValue = corruptedCarValue;

                        GM.Instance.GetDriver(Driver.CarType.RACE, mission.client).AddCar(mission.car);
                        mission.car.Owner = mission.client;

                        mission.car.AiMode = AIMode.TowWait;
                        mission.car.isHookable = true;

                        mission.carPosition = mission.towPlace.carposition.position;
                        mission.carRotation = mission.towPlace.carposition.rotation;

                        mission.Save();
                        // With destroyCar false the car stays for the mission, while poi, owner,
                        // car name, mechanic flag and budget are cleared and saved.
                        DestroyTowPlace(false);

                        cooldownExpiryTime = Profile.time + cooldownInDays * GM.OneDay;
                        SaveTowPlace();
                    }

                    if (player.car != null)
                    {
                        player.car.Event(UpdateCommand.InternalCommand, (int)VComp.InternalCommandType.CheckTow, 0f, VComponent.All, SubSystem.None);
                    }

                    // After asking the player's car to check its tow state, the player is told a
                    // tow car is needed when they have no car or it has no tow.
                    if (player.car == null || (player.car != null && player.car.tow == null))
                    {
                        GM.Instance.Dialog(player.Name, "tow_car_needed");
                    }
                }
            }
        }

        private void CreateNewTowPlace()
        {
            GameObject obj = (GameObject)(UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/TowPlace")));
            if(obj == null)
            {
                return;
            }

            obj.transform.SetParent(parent);
            obj.name = objName;
            activeTowPlace = obj.GetComponent<TowPlace>();
            if (activeTowPlace)
            {
                // Random.Range with integers excludes the upper bound, so any driver name can be
                // picked.
                string npcId = GM.Instance.driverNames[UnityEngine.Random.Range(0, GM.Instance.driverNames.Count)];
                Driver missionNPC = GM.Instance.GetDriver(Driver.CarType.RACE, npcId);
                JALVIVIK.Vehicle.CarLogic corruptedCar = TowMission.CreateRandomCar(PresetCar.GOOD);

                Map.TowPlaces[] towPlaceValues = (Map.TowPlaces[])(Enum.GetValues(typeof(Map.TowPlaces)));
                string towPoi = towPlaceValues[UnityEngine.Random.Range(0, towPlaceValues.Length)].ToString();

                if (corruptedCar != null && towPoi != null)
                {
                    activeTowPlace.Init(towPoi, missionNPC, corruptedCar.Name);

                    Vector3 position = activeTowPlace.carposition.position;
                    Quaternion rotation = activeTowPlace.carposition.rotation;

                    corruptedCar.SetPosition(position, rotation);

                    corruptedCar.Owner = npcId;

                    // Only values 6 to 9 pass, so about four in ten tow places are mechanic jobs.
                    isMechanic = UnityEngine.Random.Range(0, 10) > 5;
                    float sellPrice = 0f;

                    // For a mechanic job, the car's value is recorded before and after CorruptCar.
                    // The corrupted car is also saved through VFactory, which is why destroying a
                    // mechanic tow place deletes it there.
                    if (isMechanic)
                    {
                        carValue = corruptedCar.SellPrice;
                        sellPrice = TowMission.CorruptCar(corruptedCar) + 100f;
                        corruptedCarValue = corruptedCar.SellPrice;
                        VFactory.Instance.Save(corruptedCar);
                    }

                    // The distance from the garage to the tow place is divided by 1000 and adds 30
                    // per unit. The total is truncated to a whole number: a plain job 2.5 units
                    // away gets 300 + 75 = 375, and a mechanic job whose CorruptCar returns 200
                    // gets 300 + 300 + 75 = 675.
                    float distance = Vector3.Magnitude(GM.Instance.gameController.garageMode.transform.transform.position - activeTowPlace.transform.position) / 1000;
                    budget = (int)(sellPrice + 300f + 30f * distance);
                    owner = npcId;
                    carName = corruptedCar.Name;
                    poiName = towPoi;
                    expiryTime = Profile.time + GM.OneDay * expirationInDays;
                    SaveTowPlace();
                    Profile.Instance.Save();
                }
            }
        }

        private void RestoreTowPlace()
        {
            GameObject obj = (GameObject)(UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/TowPlace")));
            if (obj == null)
            {
                return;
            }

            obj.transform.SetParent(parent);
            obj.name = objName;
            activeTowPlace = obj.GetComponent<TowPlace>();
            if (activeTowPlace)
            {
                Driver missionNPC = GM.Instance.GetDriver(Driver.CarType.RACE, owner);

                string imageID = "";
                // A car name such as "tow_abc" yields image id "abc"; other names use an empty
                // image id.
                if (carName.StartsWith("tow_"))
                {
                    imageID = carName.Substring("tow_".Length);
                }

                JALVIVIK.Vehicle.CarLogic corruptedCar = GM.Instance.GetCar(carName, imageID);

                missionNPC.AddCar(corruptedCar);
                activeTowPlace.Init(poiName, missionNPC, carName);

                Vector3 position = activeTowPlace.carposition.position;
                Quaternion rotation = activeTowPlace.carposition.rotation;

                corruptedCar.SetPosition(position, rotation);

                corruptedCar.Owner = missionNPC.Name;
            }
        }

        /// <summary>
        /// If the reference was lost, the object is looked for as a direct child of parent named
        /// TowPlace. Expiry, cooldown and car values are kept, so a cooldown set before this call
        /// survives the save.
        /// </summary>
        private void DestroyTowPlace(bool destroyCar = true)
        {
            if (activeTowPlace == null)
            {
                if (parent != null)
                {
                    Transform towPlaceT = parent.Find(objName);
                    if (towPlaceT != null)
                    {
                        activeTowPlace = towPlaceT.GetComponent<TowPlace>();
                    }
                }
            }

            if (activeTowPlace != null)
            {
                activeTowPlace.Destroy();
            }

            activeTowPlace = null;
            poiName = "";
            owner = "";

            // Both removals need carName, so it is only cleared afterwards.
            if (destroyCar)
            {
                GM.Instance.RemoveCar(carName, false);
            }

            if (destroyCar && isMechanic)
            {
                VFactory.Instance.DeleteCar(carName);
            }

            carName = "";
            isMechanic = false;
            budget = 0f;
            SaveTowPlace();
        }

        /// <summary>
        /// Removes the scene object and its car but leaves the fields and the saved state as they
        /// are, so a later ManageTowPlaces can rebuild the tow place from the save.
        /// </summary>
        public void CleanupTowPlace()
        {
            if (activeTowPlace == null)
            {
                if (parent != null)
                {
                    Transform towPlaceT = parent.Find(objName);
                    if (towPlaceT != null)
                    {
                        activeTowPlace = towPlaceT.GetComponent<TowPlace>();
                    }
                }
            }

            if (activeTowPlace != null)
            {
                if (!string.IsNullOrEmpty(carName))
                {
                    GM.Instance.RemoveCar(carName, isMechanic);
                }
                activeTowPlace.Destroy();
            }
        }

        private void LoadTowPlace()
        {
            byte[] towPlaceProp = Profile.Instance.saveManager.GetByteArray("towPlaceToFind");
            VProp prop = new VProp();
            // If the stored bytes do not deserialize, the current fields are kept unchanged.
            if (prop.Deserialize(towPlaceProp))
            {
                SetTowPlaceProps(prop);
            }
        }

        private void SaveTowPlace()
        {
            VProp prop = GetTowPlaceProps();
            Profile.Instance.saveManager.SetByteArray("towPlaceToFind", prop.Serialize());
        }

        public TowPlace GetActiveTowPlace()
        {
            return activeTowPlace;
        }

        /// <summary>
        /// Each key falls back to the current field value, so missing keys leave fields as they
        /// are. The key names must match those written in GetTowPlaceProps: "npcName" holds the
        /// owner and "finishMoney" holds the budget.
        /// </summary>
        public void SetTowPlaceProps(VProp newProp)
        {
            isMechanic = newProp.GetBool("isMechanic", isMechanic);
            owner = newProp.GetString("npcName", owner);
            carName = newProp.GetString("car", carName);
            poiName = newProp.GetString("poi", poiName);
            budget = newProp.GetFloat("finishMoney", budget);
            carValue = newProp.GetFloat("carValue", carValue);
            corruptedCarValue = newProp.GetFloat("corruptedCarValue", corruptedCarValue);
            expiryTime = newProp.GetDouble("expiry", expiryTime);
            cooldownExpiryTime = newProp.GetDouble("cooldownExpiry", cooldownExpiryTime);
        }

        public VProp GetTowPlaceProps()
        {
            VProp prop = new VProp();
            prop.SetBool("isMechanic", isMechanic);
            prop.SetString("npcName", owner);
            prop.SetString("car", carName);
            prop.SetString("poi", poiName);
            prop.SetFloat("finishMoney", budget);
            prop.SetFloat("carValue", carValue);
            prop.SetFloat("corruptedCarValue", corruptedCarValue);
            prop.SetDouble("expiry", expiryTime);
            prop.SetDouble("cooldownExpiry", cooldownExpiryTime);
            return prop;
        }
    }
}
