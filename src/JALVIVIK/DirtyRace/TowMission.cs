/*
 * Runs a job in which the player finds a broken-down car at a random tow point, hooks it, tows it
 * to the garage and, on mechanic jobs, repairs it back to its starting value. Progress is kept in
 * the inherited semaphores dictionary under "missioncar_hooked", "missioncar_towed" and, on
 * mechanic jobs only, "missioncar_fixed". Start seeds these keys, the state classes set them from
 * game events, and IsMissionComplete, GetTasklist and Finish read them. Save and Load keep the tow
 * point, the hook flag, the car's pose and two car values, so Restore can respawn the car and the
 * TowPlace marker after a reload. Finish settles the outcome: it drops the marker if the car was
 * never hooked, charges for a badly repaired car, and deletes or despawns the mission car.
 */
using System;
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace JALVIVIK.DirtyRace
{
    public class TowMission : Mission
    {
        /// <summary>
        /// Ids passed to the three state objects in Start. They match the order in which the states
        /// are added.
        /// </summary>
        enum State
        {
            Intro,
            Main,
            Finish,
        }


        /// <summary>
        /// Marker spawned as a child named "TowPlace". It is destroyed on the first hook, in Finish
        /// if the car was never hooked, and when the main state exits.
        /// </summary>
        [NonSerialized]
        public TowPlace towPlace;

        /// <summary>
        /// Name of a Map.TowPlaces member. GetTowPlace picks it and TowPlace.Init parses it back,
        /// and GetMapPlace returns it until the car is hooked.
        /// </summary>
        [NonSerialized]
        public string towPoi;

        [NonSerialized]
        public CarLogic car;

        /// <summary>
        /// Pose that RepositionCar puts the car back to. It is copied from the marker in the intro,
        /// refreshed by UpdateCarPosition on hook detach, and saved.
        /// </summary>
        [NonSerialized]
        public Vector3 carPosition;

        [NonSerialized]
        public Quaternion carRotation;

        /// <summary>
        /// Sell price right after the car was generated, before CorruptCar ran. The repair checks
        /// require 95% of it.
        /// </summary>
        [NonSerialized]
        public float carValue;
        
        /// <summary>
        /// Sell price after CorruptCar damaged one part. In Finish, a final price under 99% of this
        /// is charged to the player.
        /// </summary>
        [NonSerialized]
        public float corruptedCarValue;

        [NonSerialized]
        private bool hooked = false;

        /// <summary>
        /// The setter marks the hooked semaphore and removes the marker only on a false-to-true
        /// change, so repeated hook events do nothing extra. Load also goes through this setter, so
        /// restoring a saved true value on a fresh mission runs the same side effects.
        /// </summary>
        public bool Hooked
        {
            get
            {
                return hooked;
            }
            set
            {
                if (value == true && hooked == false)
                {
                    SetSemaphoreValue("missioncar_hooked", TaskState.DONE);
                    DismissTowPlace();
                }
                hooked = value;
            }
        }

        /// <summary>
        /// Stored in the "missioncar_towed" semaphore, not in a field. The getter checks
        /// ContainsKey so it reads false before the key exists, and the setter adds the key when it
        /// is absent.
        /// </summary>
        public bool IsValidPosition
        {
            get
            {
                return semaphores.ContainsKey("missioncar_towed") &&
                    GetSemaphoreValue("missioncar_towed") == TaskState.DONE;
            }
            set
            {
                string semaphoreName = "missioncar_towed";
                TaskState result = value ? TaskState.DONE : TaskState.UNFINISHED;
                if (semaphores.ContainsKey(semaphoreName))
                {
                    semaphores[semaphoreName] = result;
                    return;
                }
                semaphores.Add(semaphoreName, result);
            }
        }

        /// <summary>
        /// Resets the recorded last result for this mission name to UNFINISHED before the new run
        /// starts.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            if (MissionControl.Instance.completedMissions.ContainsKey(name))
            {
                MissionControl.Instance.completedMissions[name].lastResult = Result.UNFINISHED;
            }
            SetGarageButtons(true);

            // Seeds the semaphores only when the dictionary is empty, so values restored by Load
            // are kept. The fixed key exists only for mechanic jobs.
            if (semaphores.Count == 0)
            {
                semaphores.Add("missioncar_hooked", TaskState.UNFINISHED);
                semaphores.Add("missioncar_towed", TaskState.UNFINISHED);
                if (mechanic)
                {
                    semaphores.Add("missioncar_fixed", TaskState.UNFINISHED);
                }
            }

            // A loaded mission that is already complete finishes at once and registers no states.
            if (IsMissionComplete() == TaskState.DONE)
            {
                Finish(false);
                return;
            }

            // Order matters: the states are added Intro, Main, Finish, matching the State enum
            // ids.
            states.Clear();
            states.Add(new TowMissionIntro(this, (int)State.Intro));
            states.Add(new TowMissionMain(this, (int)State.Main));
            states.Add(new TowMissionFinish(this, (int)State.Finish));
        }

        /// <summary>
        /// Returns base.Finish's result unchanged; everything after that call is cleanup.
        /// </summary>
        public override bool Finish(bool cancel = false)
        {
            bool success = base.Finish(cancel);
            // The marker is only still alive if the car was never hooked, because the Hooked
            // setter removes it otherwise. When the field is null, the child named "TowPlace" is
            // looked up instead.
            if (GetSemaphoreValue("missioncar_hooked") == TaskState.UNFINISHED)
            {
                if (towPlace != null)
                {
                    Destroy(towPlace.gameObject);
                }
                else
                {
                    Transform towPlaceTransform = transform.Find("TowPlace");
                    if (towPlaceTransform != null)
                    {
                        Destroy(towPlaceTransform.gameObject);
                    }
                }
            }

            // The penalty applies when any required part is missing, more than one part is bad,
            // one part is bad and the price is under 99% of corruptedCarValue, or the price is
            // under 95% of carValue. Example: carValue 1000, corruptedCarValue 800, one bad part,
            // price 780. Since 780 < 792, the dialog plays, 20 is charged (capped at the current
            // balance), and up to 100 mechanic points are taken, never more than the player has.
            if (mechanic && car != null)
            {
                int missingParts = CountMissingParts(car);
                int badParts = CountBadParts(car);
                float sellPrice = car.SellPrice;
                if (missingParts > 0 ||
                    badParts > 1 ||
                    (badParts == 1 && sellPrice < corruptedCarValue * 0.99f) ||
                    sellPrice < carValue * 0.95f)
                {
                    GM.Instance.Dialog("charlie", "tow_mechanic_missing_parts");
                    if (sellPrice < corruptedCarValue * 0.99f)
                    {
                        GM.Instance.Player.Balance -= Math.Min(corruptedCarValue - sellPrice, GM.Instance.Player.Balance);
                    }
                    GM.Instance.Player.MechanicPoints -= Mathf.Min(100, GM.Instance.Player.MechanicPoints);
                }
            }

            // A towed car is deleted from the player's cars. Otherwise, a car still held by an NPC
            // driver has its avatar, car and driver removed from the world; a car with no driver
            // is left alone.
            if (GetSemaphoreValue("missioncar_towed") == TaskState.DONE)
            {
                player.DeleteCar(missionCar);
                Profile.Instance.Save();
            }
            else if (car != null)
            {
                Driver driver = car.Driver;
                if (driver != null)
                {
                    driver.RemoveAvatar();
                    GM.Instance.RemoveCar(missionCar);
                    GM.Instance.RemoveDriver(driver);
                    Profile.Instance.Save();
                }
            }

            GM.Instance.Event(GameEventType.UI, "garage_no_service");
            mc.Init(true);
            mc.InitMission();
            return success;
        }

        /// <summary>
        /// Non-mechanic jobs complete on the towed flag. Mechanic jobs ignore that flag here and
        /// complete only when the fixed semaphore is DONE.
        /// </summary>
        public override TaskState IsMissionComplete()
        {
            if (!mechanic && GetSemaphoreValue("missioncar_towed") == TaskState.DONE)
            {
                return TaskState.DONE;
            }
            if (mechanic && GetSemaphoreValue("missioncar_fixed") == TaskState.DONE)
            {
                return TaskState.DONE;
            }
            return TaskState.UNFINISHED;
        }

        /// <summary>
        /// Blocks selling any car whose Model equals missionCar while a mission car name is set;
        /// all other cars may be sold.
        /// </summary>
        public override bool AllowToSell(CarLogic car, bool dialog = false)
        {
            if (!string.IsNullOrEmpty(missionCar) && car.Model == missionCar)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null once the car is hooked, so the map stops pointing at the tow point.
        /// </summary>
        public override string GetMapPlace()
        {
            if (hooked)
            {
                return null;
            }
            return towPoi;
        }

        /// <summary>
        /// The hook task maps any non-DONE value to UNFINISHED. The fixed semaphore is only read on
        /// mechanic jobs, because only they seed that key.
        /// </summary>
        public override Task[] GetTasklist()
        {
            List<Task> tasks = new List<Task>();

            Task car = new Task(
                "mission.task.hook_car".i18n(),
                GetSemaphoreValue("missioncar_hooked") == TaskState.DONE ? TaskState.DONE : TaskState.UNFINISHED);
            tasks.Add(car);

            Task exact = new Task(
                "mission.task.tow_car".i18n(),
                GetSemaphoreValue("missioncar_towed"));
            tasks.Add(exact);

            if (mechanic)
            {
                Task mechanic = new Task(
                    "mission.task.fix_towed_car".i18n(),
                    GetSemaphoreValue("missioncar_fixed"));
                tasks.Add(mechanic);
            }

            return tasks.ToArray();
        }

        /// <summary>
        /// Fills [npcname] with the localized name found under a key built from client.
        /// </summary>
        public override string GetDescription()
        {
            return base.GetDescription().Replace("[npcname]", string.Format("drivers.{0}.name", client).i18n());
        }

        /// <summary>
        /// Picks a uniformly random Map.TowPlaces member and returns its name. The integer
        /// Random.Range excludes its upper bound, so the index stays within the array.
        /// </summary>
        public static string GetTowPlace()
        {
            Array places = Enum.GetValues(typeof(Map.TowPlaces));
            return (places.GetValue(UnityEngine.Random.Range(0, places.Length)) as Map.TowPlaces?).ToString();
        }

        /// <summary>
        /// Uniform pick from driverNames, which must not be empty.
        /// </summary>
        public static string GetDriver()
        {
            return GM.Instance.driverNames[UnityEngine.Random.Range(0, GM.Instance.driverNames.Count)];
        }

        /// <summary>
        /// Only moves the car while it is not yet towed, so a delivered car is not pulled back to
        /// the tow point.
        /// </summary>
        public void RepositionCar()
        {
            if (car != null && GetSemaphoreValue("missioncar_towed") == TaskState.UNFINISHED)
            {
                car.SetPosition(carPosition, carRotation, 0.0f);
            }
        }

        /// <summary>
        /// Keeps the car's current pose, so a later Restore puts a car dropped mid-way back where
        /// it was left.
        /// </summary>
        public void UpdateCarPosition()
        {
            if (car != null)
            {
                carPosition = car.transform.position;
                carRotation = car.transform.rotation;
            }
        }

        private void DismissTowPlace()
        {
            if (towPlace != null)
            {
                Destroy(towPlace.gameObject);
            }
        }

        /// <summary>
        /// Sets the fixed semaphore once the mission car has no bad parts, no missing parts, and a
        /// price of at least 95% of carValue (a zero carValue skips the price test). With carValue
        /// 1000, a price of 950 passes and 949 fails. It never sets the semaphore back to
        /// UNFINISHED.
        /// </summary>
        public void CheckMechanicProgress()
        {
            CarLogic playerCar = GM.Instance.GetCar(missionCar);
            if (playerCar == null)
            {
                return;
            }
            int clearItems = CountBadParts(playerCar);
            bool rimValueHealthy = carValue == 0 || playerCar.SellPrice >= carValue * 0.95f;
            int clearItemsCount = CountMissingParts(playerCar);
            if (clearItems == 0 && rimValueHealthy && clearItemsCount == 0)
            {
                SetSemaphoreValue("missioncar_fixed", TaskState.DONE);
            }
        }

        /// <summary>
        /// The required list is a multiset: each installed part removes one matching entry, so four
        /// Tire entries need four tires, and extra parts are ignored. Example: a car complete
        /// except for one tire returns 1.
        /// </summary>
        private int CountMissingParts(CarLogic car)
        {
            List<VComponent> required = new List<VComponent>()
            {
                VComponent.Motor, VComponent.Carburetor, VComponent.Generator, VComponent.DriveBelt, VComponent.Ignition,
                VComponent.Sparks, VComponent.ExhaustManifold, VComponent.OilFilter, VComponent.Oil, VComponent.WaterPump,
                VComponent.Thermostat,
                VComponent.Steering, VComponent.SteeringWheel,
                VComponent.AntiRollBar, VComponent.AntiRollBar,
                VComponent.Suspension, VComponent.Suspension, VComponent.Suspension, VComponent.Suspension,
                VComponent.Hub, VComponent.Hub, VComponent.Hub, VComponent.Hub,
                VComponent.Rim, VComponent.Rim, VComponent.Rim, VComponent.Rim,
                VComponent.Brake, VComponent.Brake, VComponent.Brake, VComponent.Brake,
                VComponent.Tire, VComponent.Tire, VComponent.Tire, VComponent.Tire,
                VComponent.SwayBar, VComponent.SwayBar, VComponent.SwayBar, VComponent.SwayBar,
                VComponent.DifferentialBox, VComponent.HalfAxle, VComponent.HalfAxle, VComponent.DriveShaft,
                VComponent.Battery, VComponent.Radiator, VComponent.Fan, VComponent.Starter, VComponent.Water,
                VComponent.HeadLight, VComponent.HeadLight, VComponent.TailLight, VComponent.TailLight,
                VComponent.Fusebox, VComponent.Horn, VComponent.Fuel, VComponent.Dashboard,
                VComponent.ExhaustMidpipe, VComponent.Muffler
            };

            foreach (VComp item in car.parts)
            {
                if (required.Contains(item.Id))
                {
                    required.Remove(item.Id);
                }
            }

            int result = required.Count;
            return result;
        }

        /// <summary>
        /// Counts installed parts whose condition is ordered below GOOD, skipping the ids in
        /// excludes. Absent parts are not iterated, so they count only in CountMissingParts.
        /// </summary>
        private int CountBadParts(CarLogic car)
        {
            VComp.Condition state = VComp.Condition.GOOD;
            int badParts = 0;
            foreach (VComp part in car.parts)
            {
                if (Array.IndexOf<VComponent>(excludes, part.Id) != -1) continue;
                if (part.GetCondition() < state)
                {
                    badParts++;
                }
            }
            return badParts;
        }

        /// <summary>
        /// Rebuilds the job's world objects when driving in the Redland scene; it does nothing once
        /// the car is towed.
        /// </summary>
        public void Restore()
        {
            if (GetSemaphoreValue("missioncar_towed") == TaskState.DONE)
            {
                return;
            }

            Driver towNPC = GM.Instance.GetDriver(Driver.CarType.RACE, client, false);

            // Respawns a missing car under missionCar. The display name drops the "tow_" prefix
            // that CreateRandomCar adds, and the car is parked under the client's NPC.
            if (car == null)
            {
                string name = "";
                if (missionCar.StartsWith("tow_")) name = missionCar.Substring(4);
                car = GM.Instance.GetCar(missionCar, name);
                towNPC.AddCar(car, carPosition, carRotation);
                car.isHookable = true;
                towNPC.AI = AIMode.Parking;
            }

            // An unhooked car needs its marker. The code reuses the field, then the child found by
            // name, then a fresh prefab instance, re-inits it, and parks the car at the marker's
            // car position.
            if (!Hooked)
            {
                if (towPlace == null)
                {
                    Transform towPlaceTransform = transform.Find("TowPlace");
                    if (towPlaceTransform != null)
                    {
                        towPlace = towPlaceTransform.GetComponent<TowPlace>();
                    }

                    if (towPlace == null)
                    {
                        GameObject towPlaceGameObject = (GameObject)Instantiate(Resources.Load("Prefabs/TowPlace"));
                        towPlaceGameObject.transform.SetParent(transform);
                        towPlaceGameObject.name = "TowPlace";
                        towPlace = towPlaceGameObject.GetComponent<TowPlace>();                        
                    }

                    // Unity's bool conversion also treats a destroyed marker as missing.
                    if ((bool)towPlace)
                    {
                        towPlace.gameObject.SetActive(true);
                        towPlace.Init(towPoi, towNPC, missionCar);
                        // Prevent unnecessary dialog repeat
                        towPlace.activatorCollider.SetActive(false);
                    }
                }
                else
                {
                    towPlace.gameObject.SetActive(true);
                }
                car.SetPosition(towPlace.carposition.position, towPlace.carposition.rotation);
            }
            else 
            {
                // A hooked but undelivered car goes back to the last saved pose.
                RepositionCar();
            }
        }

        /// <summary>
        /// Prefers a job car the player does not own and falls back to any job car. The car is
        /// built under the id "tow_" plus that name.
        /// </summary>
        public static CarLogic CreateRandomCar(PresetCar preset)
        {
            CarLogic car = null;
            string carname = "";

            List<string> unowned = new List<string>();
            foreach (string jobCar in Job.cars)
            {
                if (!GM.Instance.Player.HasCar(jobCar))
                {
                    unowned.Add(jobCar);
                }
            }
            if (unowned.Count > 0)
            {
                carname = unowned[UnityEngine.Random.Range(0, unowned.Count)];
            }
            else
            {
                carname = Job.cars[UnityEngine.Random.Range(0, Job.cars.Length)];
            }
		    
		    VFactory.Instance.PrepareForCar("tow_" + carname);
		    
		    car = GM.Instance.GetCar("tow_" + carname, carname);
		    float factor = 1;
		    float maxFactor = 1;
		    float probMissing = 0;
		    float probFlat = 0;
		    float probWorn = 0;
		    bool sellingAllowed = true;

		    // Each preset sets the value factors and the damage probabilities passed to Randomize.
		    // A preset not listed keeps factors of 1, allows selling and uses zero probabilities.
		    switch (preset)
		    {
		        case PresetCar.WRECK:
		            factor = 0.2f;
		            maxFactor = 0.6f;
		            sellingAllowed = false;
		            probMissing = 1f;
		            probFlat = 1f;
		            probWorn = 1f;
		            break;
		        case PresetCar.BAD:
		            factor = 0.6f;
		            maxFactor = 0.85f;
		            sellingAllowed = true;
		            probMissing = 0.8f;
		            probFlat = 0.7f;
		            probWorn = 0.5f;
		            break;
		        case PresetCar.GOOD:
		            factor = 0.8f;
		            maxFactor = 1;
		            sellingAllowed = true;
		            probMissing = 0.5f;
		            probFlat = 0.2f;
		            probWorn = 0.1f;
		            break;
		        case PresetCar.PERFECT:
		            factor = 0.95f;
		            maxFactor = 1;
		            sellingAllowed = true;
		            probMissing = 0.3f;
		            probFlat = 0.05f;
		            probWorn = 0f;
		            break;
		    }
		    car.Randomize(factor, maxFactor, sellingAllowed, probMissing, probFlat, probWorn);
		    return car;
        }

        /// <summary>
        /// Components from which CorruptCar picks one to damage.
        /// </summary>
        static VComponent[] partsToFail = 
		{
			VComponent.Radiator,
			VComponent.Ignition,
			VComponent.Starter,
			VComponent.Motor,
			VComponent.Steering,
			VComponent.DriveShaft,
			VComponent.GearBox
		};

        /// <summary>
        /// Picks one listed component under "Root" and sets its Modifier between maxRepairDamage
        /// and one tenth of the way from there to 1; for a maxRepairDamage of 0.3, that is 0.3 to
        /// 0.37. It returns the part's price field minus its new SellPrice, which the intro adds to
        /// the fee.
        /// </summary>
        public static float CorruptCar(CarLogic car)
        {
            string str = TowMission.partsToFail[UnityEngine.Random.Range(0, TowMission.partsToFail.Length)].ToString();
			VComp c = car.Get(str, "Root");
			float priceBefore = c.price;
		    c.Modifier = UnityEngine.Random.Range(c.maxRepairDamage, c.maxRepairDamage + (1f - c.maxRepairDamage) / 10f);
            return priceBefore - c.SellPrice;
        }

        /// <summary>
        /// Runs only after base.Load succeeds. Each key falls back to the current value when
        /// absent, and Hooked is set through its property.
        /// </summary>
        public override bool Load(VProp newProp)
        {
            if (base.Load(newProp) == false)
            {
                return false;
            }
            Hooked = newProp.GetBool("hooked", hooked);
            towPoi = newProp.GetString("towPoi", towPoi);
            carPosition = newProp.GetVector3("carPosition", carPosition);
            carValue = newProp.GetFloat("carValue", carValue);
            corruptedCarValue = newProp.GetFloat("corruptedCarValue", corruptedCarValue);
            carRotation.eulerAngles = newProp.GetVector3("carRotation", carRotation.eulerAngles);            
            return true;
        }

        /// <summary>
        /// Writes the same keys that Load reads, with rotation as Euler angles. The car and marker
        /// references are not saved; Restore rebuilds them.
        /// </summary>
        public override VProp Save()
        {
            VProp vProp = base.Save();
            vProp.SetString("towPoi", towPoi);
            vProp.SetBool("hooked", hooked);
            vProp.SetVector3("carPosition", carPosition);
            vProp.SetVector3("carRotation", carRotation.eulerAngles);
            vProp.SetFloat("carValue", carValue);
            vProp.SetFloat("corruptedCarValue", corruptedCarValue);
            return vProp;
        }

        /// <summary>
        /// Each flag checks ContainsKey first, so a missing semaphore reads as false.
        /// </summary>
        public override string InfoString()
        {
            bool hooked = semaphores.ContainsKey("missioncar_hooked") && GetSemaphoreValue("missioncar_hooked") == TaskState.DONE;
            bool towed = semaphores.ContainsKey("missioncar_towed") && GetSemaphoreValue("missioncar_towed") == TaskState.DONE;
            bool fixed_ = semaphores.ContainsKey("missioncar_fixed") && GetSemaphoreValue("missioncar_fixed") == TaskState.DONE;
            return base.InfoString() +
                $"\nFound: {hooked}" +
                $"\nTowed: {towed}" +
                $"\nRepaired: {fixed_} ({(mechanic ? "required" : "not required")})" +
                $"\ncarValue: {carValue} / {corruptedCarValue} / {(car != null ? car.SellPrice.ToString() : "N/A")}";
        }

        /// <summary>
        /// Fee terms used by the intro to compute finishMoney; towDistanceFee is multiplied by
        /// distance over 1000.
        /// </summary>
        public const float towFee = 300f;
        public const float mechanicFee = 100f;
        public const float towDistanceFee = 30f;

        /// <summary>
        /// When true, the intro skips generating the job and accepts at once.
        /// </summary>
        public bool autoAccept = false;
        /// <summary>
        /// Adds the repair step, the fixed semaphore, the car corruption and the Finish penalty.
        /// </summary>
        public bool mechanic = false;

        /// <summary>
        /// Component ids ignored by CountBadParts.
        /// </summary>
        VComponent[] excludes = new[] {
            VComponent.Stats, VComponent.Mirror, VComponent.Bumper, VComponent.Numberplate
        };
    }
}
