/*
 * Creates drivers and manages their avatars, cars, cargo and race records. The constructor reads a
 * non-player's name and car from localized config keyed by the id, and hooks the driver to GM car
 * events (and, for the player, game events); those events drive GetInCar and GetOutCar. Cars are
 * resolved through GM.Instance and, for the player, listed in Profile.Instance, with SetActiveCar
 * as the path that assigns car and ai. After a race, ApplyLastResult turns the result into money,
 * points and medals, then stores it through AddRaceResult, which keeps only what IsNewRecord
 * accepts.
 */
using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.Avatar;
using JALVIVIK.Vehicle;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public partial class Driver
    {
        public enum CarType { RACE, DRAG, OFFROAD, DRAG_CONVERTIBLE,OFFROAD_CONVERTIBLE400,RACE_CONVERTIBLE400, RACE_CONVERTIBLE700, AIRSTRIP };

        public int raceNumber = 3;

        public List<Transform> waypointList;
        public int activeWaypoint;
        public Midpoint[] Midline;

        public TrackType trackType;

        public bool isPlayer;
        private string name;
        private string id;

        /// <summary>
        /// A non-null job makes Busy true.
        /// </summary>
        public Job job;

        private DriverAvatar avatar;
        private GameObject avatarCollider;

        /// <summary>
        /// This is the instantiated avatar root. AddAvatar sets avatar to the DriverAvatar found
        /// inside it, and sets avatarTransform and avatarCollider from its Rigidbody child.
        /// </summary>
        private GameObject avatarObject;
        private Transform avatarTransform;
        private bool busy;
        public CarType carType;
        /// <summary>
        /// This holds the car name for non-players, read from config in the constructor. It stays
        /// empty for the player.
        /// </summary>
        private string configCar = "";
        public string controlProfile = "TouchC";
        /// <summary>
        /// The AI of the current car, fetched in SetActiveCar and read by the overtaking and speed
        /// properties.
        /// </summary>
        private CarAI ai;

        public PlayerController controller;
        /// <summary>
        /// The result of the current race. Setting StartPosition clears its position, and
        /// ResetResult restores it.
        /// </summary>
        public RaceResult result;
        public int nextCheckpoint;
        public float laptimeStart;
        /// <summary>
        /// positionOnTrack and checkpointCount are combined into dnfPosition.
        /// </summary>
        public float positionOnTrack;
        public int checkpointCount;
        public float distanceFromMidline;
        public Vector3 positionOnMidline;
        public Vector3 nextMidPoint;
        public Vector3 position;
        public Vector3 overtakeNormal;
        public bool canOvertakeLeft;
        public bool canOvertakeRight;
        public bool noOvertake;
        public bool overtakeLeft;
        public bool overtakeRight;
        public bool blockedLeft;
        public bool blockedRight;
        public bool leftCurve;
        public bool rightCurve;
        public Cargo playerCargo;
        public Fuel petrolCan;
        private int startPosition;
        /// <summary>
        /// Holds the AI mode while the driver has no car; see the AI property.
        /// </summary>
        public AIMode ownAI;

        public enum SitPosition
        {
            NotInCar, Driver, Passenger
        }

        public Driver(string driverName, bool player = false, CarType car = CarType.RACE)
        {
            id = driverName;
            this.isPlayer = player;
            avatar = null;
            this.job = null;
            this.carType = car;
            if (isPlayer)
            {
                // For the player, setting Name writes driverName into Profile.Instance.Name,
                // replacing what the profile held.
                this.Name = driverName;
                this.configCar = "";
            }
            else
            {
                string configName = "drivers." + driverName;
                this.Name = I18nExtension.i18n(configName + ".name");
                // The car key uses the lower-cased car type. For example, CarType.OFFROAD gives
                // drivers.<id>.car_offroad.
                string cartype = string.Format("{0}.car_{1}", configName, car.ToString().ToLower(CultureInfo.InvariantCulture));
                this.configCar = I18nExtension.i18n(cartype);
            }

            this.busy = false;
            result = new RaceResult();

            waypointList = new List<Transform>();
            // Every driver listens for car events, but only the player listens for game events.
            GM.OnCarEvent += ProcessCarEvent;
            if (isPlayer)
            {
                GM.OnGameEvent += ProcessGameEvent;
            }
        }

        ~Driver()
        {
            // Removing a handler that was never added leaves a C# event unchanged, so non-players
            // can share this path.
            GM.OnCarEvent -= ProcessCarEvent;
            GM.OnGameEvent -= ProcessGameEvent;
        }

        private void ProcessCarEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "GetInCar":
                    ProcessGetInCarEvent(data);
                    break;

                case "GetOutCar":
                    ProcessGetOutCarEvent(data);
                    break;

                case "camera_changed":
                    if (car != null)
                    {
                        // The event data carries the camera index as an integer string, which is
                        // forwarded to the current car.
                        car.Event(UpdateCommand.CameraChanged, int.Parse(data));
                    }
                    break;

                default:
                    break;
            }
        }

        private void ProcessGetInCarEvent(string data)
        {
            // The data has the form driver,car,seat. A seat name that Enum.IsDefined does not
            // match exactly (it is case-sensitive) falls back to Driver.
            var datas = data.Split(',');
            var driver = datas[0];
            SitPosition sitPosition = SitPosition.Driver;
            if (Enum.IsDefined(typeof(SitPosition), datas[2]))
            {
                sitPosition = (SitPosition)Enum.Parse(typeof(SitPosition), datas[2]);
            }
            string carName = datas[1];
            // Events for another driver are ignored, as is a driver-seat request when no avatar
            // exists. Reading Avatar here may build the player's avatar.
            if ((this.Avatar == null && sitPosition == SitPosition.Driver) || Name != driver)
            {
                return;
            }

            if (sitPosition == SitPosition.Passenger)
            {
                // For a passenger ride, the car is looked up by name in GM and remembered as taxi.
                // GetOutCar uses taxi to find the passenger animator.
                CarLogic taxiGot =  GM.Instance.GetCar(carName);
                if (taxiGot != null)
                {
                    GetInCar(sitPosition, taxiGot);
                    this.taxi = taxiGot;
                }
            }
            else
            {
                // The driver seat is only taken in the driver's current car, either named or
                // implied by an empty name. Any other car name is ignored.
                if (carName == string.Empty || (this.car != null && carName == this.car.name))
                {
                    GetInCar(sitPosition);
                    return;
                }
            }
        }

       
        /// <summary>
        /// The data is just the driver's name. Nothing happens without an avatar.
        /// </summary>
        private void ProcessGetOutCarEvent(string data)
        {
            if (this.Avatar == null)
            {
                return;
            }

            if (Name != data)
            {
                return;
            }

            GetOutCar();
        }

        private void ProcessGameEvent(string eventName, string data)
        {
            switch(eventName)
            {
                // On a game mode change, the player leaves the car if in one; otherwise the avatar
                // is hidden.
                case "ChangeGameMode":
                    if(car!=null)
                    {
                        GetOutCar();
                    }
                    else
                    {
                        VisibleAvatar = false;
                    }
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Seats the avatar in carLogic, or in the current car when none is given, and does nothing
        /// without either. Taking the driver seat in another car first makes it active through
        /// SetActiveCar, which replaces car. Cockpit animators are added to the car on first use
        /// and linked to the avatar's animator. Passenger mode also switches the avatar to DRIVE
        /// and resets its animator. SitPositionInCar is set last.
        /// </summary>
        public void GetInCar(SitPosition carPosition, CarLogic carLogic = null )
        {
            if(carLogic == null && car == null)
            {
                return;
            }
            if (carLogic == null)
            {
                carLogic = car;
            }
            if (carLogic != car
                && carPosition == SitPosition.Driver)
            {
                SetActiveCar(carLogic.Name);
            }
            VisibleAvatar = true;

            if (carPosition== SitPosition.Driver)
            {
                if(carLogic.carCockPitAnimator==null)
                {
                    carLogic.carCockPitAnimator = carLogic.gameObject.AddComponent<CarCockPitAnimator>();
                }
                carLogic.carCockPitAnimator.Driver = this.Avatar.DriverAnimator;
                
            }
            else
            {
                if (carPosition == SitPosition.Passenger)
                {
                    if(carLogic.passengerCockpitAnimator==null)
                    {
                        carLogic.passengerCockpitAnimator = carLogic.gameObject.AddComponent<CarCockPitAnimator>();
                    }
                    carLogic.passengerCockpitAnimator.passengerMode = true;
                    if(this.Avatar==null)
                    {
                        // Builds an avatar under the scene's Humans object when the passenger has
                        // none yet.
                        GameObject Humans = GameObject.Find("Humans");
                        if (Humans != null)
                        {
                            if (avatarObject == null)
                            {
                                AddAvatar(Humans.transform, true);
                            }
                            avatar = avatarObject.GetComponentInChildren<DriverAvatar>();
                        }
                    }
                    avatar.Mode = DriverAvatarModes.DRIVE;
                    avatar.ResetAnimator();
                    carLogic.passengerCockpitAnimator.Car = carLogic;
                    carLogic.passengerCockpitAnimator.Driver = avatar.DriverAnimator;
                }
            }

            SitPositionInCar = carPosition;
        }

        public void GetOutCar()
        {
            if (this.car == null && this.taxi == null)
            {
                return;
            }

            // As a passenger, the taxi's passenger animator is unlinked; otherwise it is the first
            // CarCockPitAnimator on the driver's own car.
            CarCockPitAnimator anim = this.taxi == null ? this.car.GetComponent<CarCockPitAnimator>():this.taxi.passengerCockpitAnimator;
            // The avatar stays visible while the game is in DRIVE mode.
            if( GM.Instance.gameController.ActiveMode != GameController.Mode.DRIVE)
            {
                VisibleAvatar = false;
            }
            this.taxi = null;
            if (anim != null)
            {
                anim.Driver = null;
            }
            SitPositionInCar = SitPosition.NotInCar;
            if(avatar!=null)
            {
                avatar.Mode = DriverAvatarModes.LOCO;
            }
        }

        /// <summary>
        /// Needs a scene object named Humans to parent the avatar. The cargo is created afterwards
        /// because CreateCargo attaches it to the avatar and returns without one.
        /// </summary>
        private void InitPlayerAvatar()
        {
            if (avatar == null)
            {
                GameObject Humans = GameObject.Find("Humans");
                if (Humans != null)
                {
                    AddAvatar(Humans.transform, true);
                }
            }

            if (isPlayer)
            {
                CreateCargo();
            }
        }
        /// <summary>
        /// Only the exact upper-case names match. Anything else, null included, yields NONE.
        /// </summary>
        public static Skills GetSkill(string skillName)
        {
            Skills skill;
            switch (skillName)
            {
                case "REVHEAD":
                    skill = Skills.REVHEAD;
                    break;
                case "PRO":
                    skill = Skills.PRO;
                    break;
                case "AMATEUR":
                    skill = Skills.AMATEUR;
                    break;
                case "NOVICE":
                    skill = Skills.NOVICE;
                    break;
                default:
                    skill = Skills.NONE;
                    break;
            }
            return skill;
        }

        /// <summary>
        /// Returns the existing avatar if there is one. Otherwise it loads a prefab from Resources
        /// at Avatar/Player/Player plus the profile gender, or at Avatar/Racers/ plus the id, and
        /// falls back to DLCManager. Any exception during loading is swallowed, and the avatar
        /// built so far is returned, which may be null.
        /// </summary>
        public LocoAvatar AddAvatar(Transform parent, bool isPlayer = false)
        {
            if (avatar != null)
            {
                return avatar;
            }

            if (parent == null)
            {
                return null;
            }

            avatarTransform = null;

            string avatarFigure = "Avatar/";

            if (isPlayer)
            {
                string gender = Profile.gender.ToString();
                avatarFigure += "Player/Player" + gender;
            }
            else
            {
                avatarFigure += "Racers/" + id;
            }

            try
            {
                // Destroys a leftover instance before loading the new one.
                if (avatarObject != null)
                {
                    GameObject.Destroy(avatarObject);
                    avatarObject = null;
                }
                avatarObject = Resources.Load<GameObject>(avatarFigure);
                if (avatarObject == null)
                {
                    avatarObject = DLCManager.Instance.LoadPrefab(avatarFigure);
                }
                avatarObject = UnityEngine.Object.Instantiate(avatarObject);
                if(avatarObject==null)
                {
                    return null;
                }
                avatarObject.transform.SetParent(parent, false);

                // Read DriverAvatar and get character object
                avatar = avatarObject.GetComponentInChildren<DriverAvatar>();

                // A prefab without a DriverAvatar is discarded, leaving the driver with no avatar.
                if (!avatar)
                {
                    GameObject.Destroy(avatarObject);
                    avatarObject = null;
                    return null;
                }
                avatar.name = Name;

               
                Rigidbody character = avatarObject.GetComponentInChildren<Rigidbody>();

                // Without a Rigidbody the avatar is kept, but avatarTransform and avatarCollider
                // stay unset, so SetPosition will not move it.
                if (character == null)
                {
                    return avatar;
                }

                avatarTransform = character.transform;
                avatarCollider = character.gameObject;

            }
            catch (Exception)
            {

            }

            return avatar;
        }

        /// <summary>
        /// Runs only for the player with an avatar. Cargo and petrol can are restored from their
        /// saved serials when the loaded component has the matching type, and are created fresh
        /// otherwise. Each is then parented to the avatar and saved, and its serial is written back
        /// so a later call restores the same object.
        /// </summary>
        private void CreateCargo()
        {
            if (!isPlayer || avatar == null)
            {
                return;
            }

            if (Profile.Instance.playerCargoSerial > 0)
            {
                var comp = VFactory.Instance.Load(Profile.Instance.playerCargoSerial);

                if (comp != null && comp.Id == VComponent.Cargo)
                {
                    playerCargo = (Cargo)comp;
                }
            }

            if (playerCargo == null)
            {
                playerCargo = (Cargo)VFactory.Instance.CreatePart("Cargo", "Cargo", "None");
            }

            if (Profile.Instance.playerPetrolCanSerial > 0)
            {
                var comp = VFactory.Instance.Load(Profile.Instance.playerPetrolCanSerial);

                if (comp != null && comp.Id == VComponent.Fuel)
                {
                    petrolCan = (Fuel)comp;
                }
            }

            if (playerCargo != null)
            {
                playerCargo.transform.SetParent(avatar.transform);
                VFactory.Instance.Save(playerCargo, false);
                Profile.Instance.playerCargoSerial = playerCargo.serial;
            }

            if (petrolCan == null)
            {
                petrolCan = (Fuel)VFactory.Instance.CreatePart("Fuel", "PetrolCan_5L", "None");
            }

            if (petrolCan != null)
            {
                petrolCan.transform.SetParent(avatar.transform);
                VFactory.Instance.Save(petrolCan, false);
                Profile.Instance.playerPetrolCanSerial = petrolCan.serial;
            }
        }

        public void SaveCargo()
        {
            if (playerCargo != null)
            {
                // SaveCargo saves the current state without touching the serials, which
                // CreateCargo already stored.
                VFactory.Instance.Save(playerCargo, false);
            }
            if (petrolCan != null)
            {
                VFactory.Instance.Save(petrolCan, false);
            }
        }

        /// <summary>
        /// Makes carName the driver's car and returns it, or returns null when no car results.
        /// Without a name, the player uses Profile.Instance.ActiveCar and gets null if none is set.
        /// Other drivers join Name, a dot and configCar, and pass configCar as the type to GM.
        /// </summary>
        public CarLogic SetActiveCar(string carName = null
            , bool removeOld = false
            , Vector3? position = null
            , Quaternion? rotation = null
            , bool applyRideHeight = true)
        {
            if(carName!= null)
            {
                Profile.Instance.AddAction(string.Format("Selected car {0}",carName));
            }
            string cartype = "";
            if (string.IsNullOrEmpty(carName))
            {
                if (isPlayer)
                {
                    if (Profile.Instance.ActiveCar == null || Profile.Instance.ActiveCar.Length == 0)
                    {
                        return null;
                    }

                    carName = Profile.Instance.ActiveCar;
                    cartype = carName;
                }
                else
                {
                    carName = Name + "." + configCar;
                    cartype = configCar;
                }
            }

            // With removeOld, the old car is deleted and the new one added at the old pose unless
            // a pose is given. For non-players, AddCar calls back into this method with removeOld,
            // and that inner call skips this branch because DeleteCar has cleared car.
            if (car != null & removeOld)
            {
                var pos = position == null ? car.transform.position : position.Value;
                var rot = rotation == null ? car.transform.rotation : rotation.Value;
                DeleteCar();
                AddCar(carName, pos, rot, applyRideHeight);
            }
            else if (car != null && car.Name != carName && carName != Profile.Instance.ActiveCar)
            {
                // Otherwise, a different current car that is not the profile's active car is
                // removed through GM before the switch.
                RemoveCar();
            }

            car = GM.Instance.GetCar(carName, cartype, position, rotation);
            if (car == null)
            {
                return null;
            }

            car.SetSFXVolume(AudioManager.Instance.SFXVolume);
            car.Driver = this;
            // Every car taken here starts stopped, with the driver linked and any old waypoints
            // cleared.
            car.AiMode = AIMode.Stop;

            if (waypointList != null)
            {
                waypointList.Clear();
            }

            // A valid player car not yet owned becomes the profile's active car and is added to
            // the owned list.
            if (isPlayer && !CarList.Contains(car.name) && VFactory.IsValidCarName(car.name))
            {
                Profile.Instance.ActiveCar = car.name;
                Profile.Instance.AddCar(car.name);
            }

            car.UseOutline = false;

            car.gameObject.SetActive(true);
            ai = car.GetAI(false);
            if (isPlayer)
            {
                car.SetEngineSfxQuality(EngineSfxQuality.High);
            } else
            {
                // The player's car gets high-quality engine sound, one specific driver id gets
                // medium, and every other driver gets low.
                car.SetEngineSfxQuality(this.id == "charlie" ? EngineSfxQuality.Medium : EngineSfxQuality.Low);
            }

            return car;
        }

        public bool HasCar(string carName)
        {
            // The player checks the owned list. A non-player, or a player whose list is missing,
            // matches only the current car.
            if (isPlayer && carName != null && CarList != null)
            {
                return CarList.Contains(carName);
            }

            if (car != null && car.name == carName)
            {
                return true;
            }

            return false;
        }

        public bool AddCar(string name, Vector3? position = null, Quaternion? rotation = null, bool applyRideHeight = true)
        {
            // For the player this only records the name, if it is a valid car name or starts with
            // tow_, and returns Profile.AddCar's answer. A non-player spawns the car as active,
            // replacing the current one.
            if (isPlayer)
            {
                if (!CarList.Contains(name) && (VFactory.IsValidCarName(name) || name.StartsWith("tow_")))
                {
                    return Profile.Instance.AddCar(name);
                }
            }
            else
            {
                if( SetActiveCar(name, true, position, rotation, applyRideHeight) != null )
                {
                    return true;
                }
            }
            return false;
        }

        public void AddCar(CarLogic car, Vector3? position = null, Quaternion? rotation = null)
        {
            // The player records the car's name. A non-player has the given car placed at the pose
            // and set up as in SetActiveCar, but the car field is left as it is.
            if (isPlayer)
            {
                if (!CarList.Contains(car.name) && VFactory.IsValidCarName(car.name))
                {
                    Profile.Instance.AddCar(car.name);
                }
            }
            else
            {
                if (position != null)
                {
                    car.transform.position = position.Value;
                }
                if (rotation != null)
                {
                    car.transform.rotation = rotation.Value;
                }
                car.Driver = this;
                car.AiMode = AIMode.Stop;

                if (waypointList != null)
                {
                    waypointList.Clear();
                }

                car.UseOutline = false;
                car.gameObject.SetActive(true);
            }
        }

        public CarLogic GetCar(string name)
        {
            // Checks the current car first; the player's owned cars are then resolved through GM.
            if (car != null && car.name == name)
            {
                return car;
            }

            if (isPlayer && CarList.Contains(name))
            {
                return GM.Instance.GetCar(name);
            }

            return null;
        }

        public void RemoveAll()
        {
            RemoveCar();
            RemoveAvatar();
        }

        public void RemoveAvatar()
        {
            if (avatarObject != null)
            {
                GameObject.Destroy(avatarObject);
                avatarObject = null;
                avatar = null;
                avatarTransform = null;
            }
        }

        /// <summary>
        /// Removes the car through GM without touching the profile. car is cleared only when the
        /// removed name is the current car, and an empty name means the current car.
        /// </summary>
        public void RemoveCar(string carName = "")
        {
            if (this.car == null && carName.Length == 0)
            {
                return;
            }
            if (carName.Length == 0)
            {
                carName = this.car.name;
            }
            GM.Instance.RemoveCar(carName, isPlayer);
            if (this.car != null && this.car.name == carName)
            {
                this.car = null;
            }
        }

        public void DeleteCars()
        {
            // The loop iterates a snapshot, so it is unaffected if DeleteCar changes the profile's
            // list.
            List<string> carList = new List<string>(Profile.Instance.CarList);
            foreach (string item in carList)
            {
                DeleteCar(item);
            }

        }

        /// <summary>
        /// Unlike RemoveCar, this also drops a player's car from the profile and from parking. For
        /// the current car, it silences the engine before releasing it.
        /// </summary>
        public void DeleteCar(string carName = "")
        {
            if (this.car == null && carName.Length == 0)
            {
                return;
            }

            string name = carName.Length > 0 ? carName : this.car.name;

            if (isPlayer)
            {
                Profile.Instance.DeleteCar(name);
                ParkingManager.Instance.RemoveCar(name);
            }

            GM.Instance.RemoveCar(name, false);

            if (this.car != null && name == this.car.name)
            {
                this.car.SetEngineSfxQuality(EngineSfxQuality.None);
                this.car = null;
            }
        }

        public void RemoveCars()
        {
            // Players remove every owned car; other drivers remove only the current one.
            if (isPlayer)
            {
                foreach (string item in CarList)
                {
                    RemoveCar(item);
                }
            }
            else
            {
                if (this.car != null)
                {
                    RemoveCar();
                }
            }
        }

        /// <summary>
        /// Compares the result with the stored best for its key, defaulting to the current result.
        /// A position of 0 means no placing: any placing beats it, and it never beats a placing. A
        /// lower nonzero position wins. Ties go to the higher topSpeed in SPEED, the lower
        /// BestLaptime in TIME (or when the stored one is 0), and the lower time otherwise. For
        /// example, stored 2nd and new 1st is a record, and both 1st with times 60 and 58 is a
        /// record.
        /// </summary>
        public bool IsNewRecord(RaceResult newResult = null)
        {
            if (newResult == null)
                newResult = result;

            RaceResult res = GetRaceResult(newResult.Key);

            if(newResult.mode == Race.Mode.SPEED)
            {
                if (((res == null)
                    || ((res.position == 0) && (newResult.position > 0))
                    || (res.position > newResult.position) && (newResult.position != 0)
                    || (res.topSpeed < newResult.topSpeed) && (res.position == newResult.position)
                    ))
                {
                    return true;
                }
            }
            else if (newResult.mode == Race.Mode.TIME)
            {
                if (((res == null)
                    || ((res.position == 0) && (newResult.position > 0))
                    || (res.position > newResult.position) && (newResult.position != 0)
                    || (res.position == newResult.position) && ((res.BestLaptime == 0) || res.BestLaptime > newResult.BestLaptime)
                    ))
                {
                    return true;
                }
            }
            else
            {
                if ((res == null)
                    || ((res.position == 0) && (newResult.position > 0))
                    || (res.position > newResult.position) && (newResult.position != 0)
                    || (res.time > newResult.time) && (res.position == newResult.position)
                    )
                {
                    return true;
                }
            }
            return false;
        }

        public void AddRaceResult(RaceResult newResult)
        {
            // Only finished player results that beat the stored best are kept.
            if (!isPlayer || !IsNewRecord(newResult) || !newResult.finished)
            {
                return;
            }
            RaceResult raceResult = new RaceResult(newResult);

            string key = raceResult.Key;
            if (Profile.Instance.bestResults.ContainsKey(key))
            {
                Profile.Instance.bestResults[key] = raceResult;
            }
            else
            {
                Profile.Instance.bestResults.Add(key, raceResult);
                // The first record for a key announces an unlock message built from the localized
                // race and event keys. The listed track and race pairs and all street races are
                // excluded, and both keys must exist in I18n.
                if ((newResult.trackID == "Redland" && newResult.race == "TimeLap")
                    || (newResult.trackID == "BoodjaLake400" && newResult.race == "TimeLap_Drag")
                    || (newResult.trackID == "BoodjaLake800" && newResult.race == "TimeLap_Drag")
                    || (newResult.trackID == "BoodjaLake1600" && newResult.race == "TimeLap_Drag")
                    || (newResult.trackID == "BulletRun" && newResult.race == "HitTheSpeed")
                    || (newResult.trackID == "AirStrip" && newResult.race == "TimeLap_Drag")
                    || (newResult.mode == Race.Mode.STREETRACE))
                    return;

                var race_key = $"race.{newResult.trackID}.name";

                var event_key = $"events.{newResult.trackID}_{newResult.race}.title";

                if (I18n.Instance.ContainsKey(race_key) && I18n.Instance.ContainsKey(event_key))
                {
                    GM.Instance.UnlockMessage(race_key + "," + event_key);
                }
            }
        }

        public RaceResult GetRaceResult(string key)
        {
            if (!Profile.Instance.bestResults.ContainsKey(key))
            {
                return null;
            }
            return Profile.Instance.bestResults[key];
        }

        public RaceResult[] GetRaceResults(string trackID = "")
        {
            // An empty trackID returns every stored best result.
            List<RaceResult> rr = new List<RaceResult>();

            foreach (var thisr in Profile.Instance.bestResults)
            {
                RaceResult r = thisr.Value;

                if (trackID.Length == 0 || r.trackID == trackID)
                    rr.Add(r);
            }

            return rr.ToArray();
        }

        public void ApplyLastResult(bool stoprace = false)
        {
            if (!isPlayer)
            {
                return;
            }

            if (!result.finished)
            {
                // An unfinished free challenge (bet 0) costs the current car, unless the race was
                // stopped.
                if (!stoprace && result.mode == Race.Mode.CHALLENGE && result.bet == 0)
                {
                    DeleteCar();
                }
                return;
            }

            string race = result.race;
            string trackID = result.trackID;

            switch (result.mode)
            {
                case Race.Mode.STREETRACE:
                    // In a street race, money changes hands only when a bet was placed. A win
                    // gives one race point and marks the opponent as beaten; a loss may unmark
                    // them (see RemoveBeatenUpRacer).
                    if (result.bet != 0)
                    {
                        Balance += result.money;
                    }

                    if (result.position == 1)
                    {
                        AddBeatenUpRacer(result.otherDriver);
                        RacePoints += 1;
                    }
                    else
                    {
                        RemoveBeatenUpRacer(result.otherDriver);
                    }
                    break;

                case Race.Mode.CHALLENGE:
                    // A bet of -1 skips the challenge payout entirely.
                    if (result.bet != -1)
                    {
                        if (result.bet != 0)
                        {
                            Balance += result.money;
                        }

                        if (result.position == 1)
                        {
                            AddBeatenUpRacer(result.otherDriver);
                            // A challenge win scores first-place points, plus a bonus when the
                            // race was not restarted. The RacePoints setter passes them on to
                            // SkillPoints and the car.
                            int racePoints = RaceManager.Instance.GetRacePoint(trackID, race, 1);
                            RacePoints += racePoints;
                            if (racePoints > 0 && !result.restarted)
                            {
                                RacePoints += RaceManager.Instance.GetRaceBonusPoint(trackID, race);
                            }
                            if (result.bet == 0)
                            {
                                // Free race challenge gives the opponent's car
                                AddCar(result.otherCar, (Vector3?)null, (Quaternion?)null, true);
                                Profile.Instance.prizeCars.Add(result.otherCar);
                                ParkingManager.Instance.MoveCarToNextFreeParkingPlace(result.otherCar, true);
                            }
                        }
                        else
                        {
                            RemoveBeatenUpRacer(result.otherDriver);
                            if (result.bet == 0)
                            {
                                // Losing a free challenge costs the current car.
                                DeleteCar();
                            }
                        }
                    }
                    break;

                case Race.Mode.TIME:
                case Race.Mode.RACE:
                    // Time and circuit races always pay out and award points by finishing
                    // position.
                    Balance += result.money;
                    {
                        int racePoints = RaceManager.Instance.GetRacePoint(trackID, race, result.position);
                        RacePoints += racePoints;
                        if (racePoints > 0 && !result.restarted)
                        {
                            RacePoints += RaceManager.Instance.GetRaceBonusPoint(trackID, race);
                        }
                    }
                    break;

                case Race.Mode.SPEED:
                    Balance += result.money;
                    {
                        int racePoints = RaceManager.Instance.GetRacePoint(trackID, race, result.position);
                        // Against an opponent, only a win scores. Alone, points follow the
                        // position and no bonus is given.
                        if (result.otherDriver != null)
                        {
                            if (result.position == 1)
                            {
                                AddBeatenUpRacer(result.otherDriver);
                                RacePoints += racePoints;
                                if (racePoints > 0 && !result.restarted)
                                {
                                    RacePoints += RaceManager.Instance.GetRaceBonusPoint(trackID, race);
                                }
                            }
                        }
                        else
                        {
                            RacePoints += racePoints;
                        }
                    }
                    break;
            }

            // Gold, silver, bronze
            if (result.position == 1)
            {
                Profile.gold++;
            }
            else if (result.mode == Race.Mode.TIME || result.mode == Race.Mode.RACE || result.mode == Race.Mode.SPEED)
            {
                // Second and third places earn medals only in these modes, while a first place
                // earns gold in every mode.
                if (result.position == 2)
                {
                    Profile.silver++;
                }
                else if (result.position == 3)
                {
                    Profile.bronze++;
                }
            }

            // The result is recorded after the payout, and achievements are updated last.
            AddRaceResult(result);
            AchievementManager.Instance.UpdateAchievements();
        }

        public void ResetResult()
        {
            // Reset keeps the race and mode, and the position returns to the start position.
            result.Reset(result.race, result.mode);
            result.position = startPosition;
        }

        public void SetWaypoints(GameObject wpList)
        {
            // Takes the direct children of wpList in hierarchy order; null just clears the list.
            // activeWaypoint restarts at 0.
            waypointList.Clear();

            if (wpList != null)
            {
                foreach (Transform wp in wpList.transform)
                {
                    waypointList.Add(wp);
                }
            }
            activeWaypoint = 0;
        }

        public void SetPosition(Vector3 position, Quaternion rotation, float minRideHeight = 0.0f, bool hascar = true)
        {
            if (car)
            {
                car.SetPosition(position, rotation, minRideHeight);
            }

            if (avatarTransform) {

                // Local offsets are cleared so the world pose below lands exactly on the given
                // position.
                avatarTransform.localRotation = Quaternion.identity;
                avatarTransform.localPosition = Vector3.zero;
                avatarTransform.rotation = rotation;
                avatarTransform.position = position;
                if (car)
                {
                    // With a car present, the avatar is moved aside in its own frame so it does
                    // not stand inside the car. ox is in -2..2. When it lies within ±1.5, the
                    // forward offset is at least 2.5; for example, ox 0.4 gives oz in 2.5..3,
                    // while ox 1.8 gives oz in 0..3.
                    float ox = UnityEngine.Random.Range(-2.0f, 2.0f);
                    float oz = 0.0f;
                    if (1.5f > ox && ox > -1.5f)
                        oz = 2.5f;

                    oz = UnityEngine.Random.Range(oz, 3.0f);
                    avatarTransform.Translate(ox, 0.0f, oz);
                }
            }
        }

        public void SetBalance(double balance)
        {
            // Stores and broadcasts the balance like the Balance setter, but without a sound.
            Profile.balance = balance;
            GM.Instance.Event(GameEventType.GAME, "Balance", Profile.balance.ToString());
        }

        public void AddFriend(string racer)
        {
            // Ignored for non-players and empty names, and no duplicate entry is added.
            if (racer != null && racer.Length > 0 && isPlayer)
            {
                if (!IsFriend(racer))
                {
                    Profile.Instance.friends.Add(racer);
                }
            }
        }

        public bool IsFriend(string racer)
        {
            if (racer != null && racer.Length > 0 && isPlayer)
            {
                return Profile.Instance.friends.Contains(racer);
            }
            return false;
        }

        public void AddBeatenUpRacer(string racer)
        {
            if (racer != null && racer.Length > 0 && isPlayer)
            {
                if (!IsBeatenUp(racer))
                {
                    Profile.Instance.beatenUpRacers.Add(racer);
                }
            }
        }

        public void RemoveBeatenUpRacer(string racer)
        {
            if (racer != null && racer.Length > 0 && isPlayer)
            {
                // Only a player at REVHEAD skill loses a beaten-up mark after a defeat.
                if (IsBeatenUp(racer) && Profile.Instance.skill == Skills.REVHEAD)
                {
                    Profile.Instance.beatenUpRacers.Remove(racer);
                }
            }
        }

        public bool IsBeatenUp(string racer)
        {
            if (racer != null && racer.Length > 0 && isPlayer)
            {
                return Profile.Instance.beatenUpRacers.Contains(racer);
            }
            return false;
        }

        public void SetAvatarPosition(Vector3 position, Quaternion rotation, bool avatarObjectPosition = false)
        {
            // Moves either the whole avatar object or just its character. Velocities are then
            // zeroed so the rigidbody does not keep its earlier motion.
            if (avatar == null && isPlayer)
            {
                InitPlayerAvatar();
            }

            if (avatar != null && avatar.character != null)
            {
                if (avatarObjectPosition)
                {
                    avatarObject.transform.SetPositionAndRotation(position, rotation);
                }
                else
                {
                    avatar.character.transform.SetPositionAndRotation(position, rotation);
                }

                Rigidbody avatarRigidBody = avatar.character.GetComponent<Rigidbody>();

                if (avatarRigidBody != null)
                {
                    avatarRigidBody.velocity = Vector3.zero;
                    avatarRigidBody.angularVelocity = Vector3.zero;
                }
            }
        }

    }
}
