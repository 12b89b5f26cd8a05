/*
 * Runs one car assembled from attachable parts: it keeps the part list, caches the key parts by
 * component name in Init, and on each physics tick swaps two VFrame buffers so the previous tick
 * stays readable while the new one is filled. FixedUpdate derives speed and g-force from the
 * rigidbody, places the car on its driver's midline, samples ground contact, surface and tire
 * slip, runs the automatic gearbox and writes air figures and inputs into the new frame. Commands
 * such as damage, repairs and sound settings go out as UpdateCommand values through one static
 * event tagged with the car's id. Adding, removing or remounting parts clears inited, and the
 * per-tick frame work waits until Init has succeeded and a driver is assigned. Other members
 * handle mechanic edit mode, tow hooks, spawning on terrain and the sell price.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JALVIVIK.DirtyRace;
using JALVIVIK.SurfaceMapLegacy;

namespace JALVIVIK.Vehicle
{
    public class CarLogic : MonoBehaviour
    {
        /// <summary>
        /// MaxSpeed caps the km/h figure computed in FixedUpdate, so speed stays within 0 to 600
        /// however fast the rigidbody moves.
        /// </summary>
        public const float MaxSpeed = 600f;
        public const float LimitedMaxSpeed = 400f;
        /// <summary>
        /// Double buffer for per-tick data: FixedUpdate flips frameIdx between 0 and 1 each tick,
        /// so oldFrame keeps the finished previous tick while newFrame is cleared and refilled.
        /// Both slots are created or cleared by Init; before that they are null and anything
        /// reading oldFrame or newFrame, such as Gear, Driver or Ignition, would fail.
        /// </summary>
        VFrame[] frames = new VFrame[2] { null, null };
        public VFrame oldFrame;
        public VFrame newFrame;
        /// <summary>
        /// Index of the slot currently exposed as newFrame; Init sets it to 1 to match newFrame =
        /// frames[1].
        /// </summary>
        int frameIdx;
        bool dashCanvas = false;

        /// <summary>
        /// The setter refreshes the dashboard only on an actual change, so assigning the current
        /// value again does not call SetDashVisibility.
        /// </summary>
        public bool DashCanvas {
            get { return dashCanvas; }
            set {
                if (dashCanvas != value) {
                    dashCanvas = value;
                    SetDashVisibility();
                }
            }
        }

        bool dashMesh = false;

        /// <summary>
        /// Storing a new value here does not refresh the dashboard by itself; SetDashVisibility
        /// reads dashMesh the next time DashCanvas changes value.
        /// </summary>
        public bool DashMesh
        {
            get { return dashMesh; }
            set {
                dashMesh = value;
            }
        }

        /// <summary>
        /// Filled by Init from the dashboard's 2D canvas height times its vertical scale, plus a
        /// fixed extra for racing dashboards; 0 when the car has no dashboard.
        /// </summary>
        public float dashHeight = 0f;
        /// <summary>
        /// Relative collision speed from the latest OnCollisionEnter that got past its early
        /// returns; OnCollisionExit sets it back to 0.
        /// </summary>
        public float CollisionVelocity {
            get { return collisionVelocity; }
        }

        /// <summary>
        /// Signature of the broadcast used by Event: carId is the hash of the car's name, and
        /// component and subsystem narrow which parts the command is meant for, with VComponent.All
        /// and SubSystem.None as the broad defaults.
        /// </summary>
        public delegate void UpdateEvent (int carId, UpdateCommand command, float value, VComponent component, SubSystem subsystem);
        /// <summary>
        /// Static, so one invocation list is shared by every car; the carId argument is what tells
        /// receivers which car sent a command.
        /// </summary>
        public static event UpdateEvent OnUpdateEvent;

        float collisionVelocity = 0f;
        float force = 0f;

        [SerializeField]
        private string carName;

        DirtyRace.Driver owner;

        private string model;

        private bool isFrontWheelDrive;

        /// <summary>
        /// Read by SetCenterOfMass: when false, the centre of mass is held at its default position
        /// whatever the speed.
        /// </summary>
        public bool dynamicCOM = true;

        /// <summary>
        /// Both flags gate AutoShift; the ShiftAllowed property sets them together, and braking in
        /// a high gear sets shiftDownAllowed back to true.
        /// </summary>
        public bool shiftDownAllowed = true;
        public bool shiftUpAllowed = true;

        [SerializeField]
        private bool isGrounded = false;
        private bool isUpside = false;

        public GameObject carHUD;
        public DamageSystem damageSystem;

        /// <summary>
        /// Pending damage entries queued by AddCollision; the next OnCollisionEnter with contacts
        /// that passes its early returns turns each into a Damage event and then empties the list.
        /// </summary>
        private List<CollisionItem> collisions = new List<CollisionItem>();

        /// <summary>
        /// com is the centre of mass handed to the rigidbody; defCom is computed once, on the first
        /// Init, from the frame's centre of mass plus its wheelbase centre.
        /// </summary>
        private Vector3 com;
        private Vector3 defCom;

        /// <summary>
        /// Both are in the car's local axes: realAcceleration in m/s² from the velocity change per
        /// tick, gForce the same divided by gravity's magnitude.
        /// </summary>
        public Vector3 realAcceleration;
        private Vector3 lastVelocity;
        public Vector3 gForce;

        /// <summary>
        /// Defaults until Init copies the body's own length, width and height.
        /// </summary>
        public float length = 4f;
        public float height = 1.5f;
        public float width = 1.8f;

        /// <summary>
        /// Hash of the car name set by Name; sent with every event so listeners can tell cars
        /// apart, and 0 while the name is null.
        /// </summary>
        int id;

        DirtyRace.Driver driver;

        Rigidbody rigidBody;

        CameraManager cameraMan;

        public string carBrand;

        /// <summary>
        /// Every part registered on this car. Init sorts it with VCompComparer before and after
        /// initialising parts, and the lookups, weight, price and edit-mode code all walk it.
        /// </summary>
        public List<VComp> parts = new List<VComp>();

        /// <summary>
        /// Cached part references filled by Init through Get by component name; each stays null
        /// when the car lacks that part, and the properties below check for null before using them.
        /// </summary>
        public Fuel fuel;
        public Oil oil;
        public Supercharger supercharger;
        public AirFilter airfilter;
        public Clutch clutchPlate;
        public Water water;
        public Radiator radiator;
        public Motor motor;
        public Body body;
        public Ignition ignition;
        public Steering steering;
        public GearBox gearBox;
        public DifferentialBox diff;
        public Tow tow;
        public CarCockPitAnimator carCockPitAnimator;
        public CarCockPitAnimator passengerCockpitAnimator;

        /// <summary>
        /// Hook state for being towed: AttachHook picks hookingSpot from the four side spots found
        /// on the body by Init, and hookJoint is the joint it adds to tie this car to the towing
        /// car.
        /// </summary>
        public bool isHookable = false;
        public ConfigurableJoint hookJoint = null;
        public Transform hookingSpot = null;
        public Transform frontHookingSpot = null;
        public Transform rearHookingSpot = null;
        public Transform leftHookingSpot = null;
        public Transform rightHookingSpot = null;
        /// <summary>
        /// The car currently towing this one, set by AttachHook and cleared by DetachHook and by
        /// Init.
        /// </summary>
        private CarLogic towCar = null;

        private Frame frame;

        private Stats stats;
        // the dirt, wear and rust the stats gather while the car is driven go onto its painted parts at each tick
        private VTimer materialsTimer = new VTimer(250);

        /// <summary>
        /// Driver inputs copied into each new frame by UpdateFrame; clutch is also forced to 1 by
        /// AutoShift during launch control.
        /// </summary>
        public float acceleration;
        public float brake;
        public float handbrake;
        /// <summary>
        /// Speed in km/h (rigidbody metres per second times 3.6), clamped to 0..MaxSpeed;
        /// wheelSpeed eases towards the differential's speed by ten times the tick length per tick.
        /// </summary>
        public float speed;
        public float wheelSpeed;
        public float clutch;
        public bool brakeLock = false;
        /// <summary>
        /// Result of GetSurfaceFriction, refreshed each tick by SetSurfaceData; starts at 1 and
        /// never goes below 0.1 once computed.
        /// </summary>
        private float surfaceFriction = 1f;

        [SerializeField]
        // !!!DANGER!!! The light frame is a bit more complex than it sounds. Setting this private variable instantly might not actually trigger the light to turn on/off instantly.
        // It might even not actually trigger it at all! This setter function will always keep the two lights synchronized, so it is safe to use it, but do NOT set this variable directly,
        // use the `lightSwitch` getter/setter functions documented below! Also if you need to check whether the light is on to do some logic, just use `lightSwitch` instead of this manually
        // so you don't have to worry about any kind of desynchronization while AI is parking.
        bool m_lightSwitch;

        /// <summary>
        /// Whether the headlights are on or off. Even if this variable is set to `true`, while the car is theoretically frozen in position during AI parking this might not actually turn on the lights.
        /// Use `m_lightSwitch` if your logic depends on reading the headlights status in spite of AI parking. Use `CarLogic.lightSwitch = ...` to turn headlights on and off.
        /// </summary>
        public bool lightSwitch {
            get {
                if (ai.Mode == AIMode.Parking) {
                    return false; //You shouldn't see in-game lights shining while AI is parking.
                }

                return m_lightSwitch;
            }
            set {
                // The stored flag keeps the written value even during AI parking; only the getter
                // hides it, and stats receives the same value whenever it exists.
                m_lightSwitch = value;

                if (stats != null) {
                    stats.LightSwitch = value;
                }
            }
        }

        public bool shiftInProgress;
        public bool brakeLightSwitch;
        public bool reverseLightSwitch;
        public bool hornSwitch;

        public bool upside = false;
        public bool towing = false;
        public bool isResetPosition = false;

        /// <summary>
        /// Seconds to wait between automatic shifts; autoshiftTime is the running countdown that
        /// AutoShift resets to this value after each shift and lowers by one fixed tick each time
        /// it considers a shift.
        /// </summary>
        private float autoshiftCountDown = 1.5f;
        private float autoshiftTime = 0f;

        public AudioSource tireSFX;

        public Vector3 collisionPosition;

        public Transform front;

        /// <summary>
        /// Snapshot taken by SaveTemp, keyed by part serial, with the game time of the snapshot;
        /// Reset restores from it and ClearTempSaves drops it.
        /// </summary>
        Dictionary<int, VProp> tempSave;
        float timeOfLastSave = 0f;
        public float tireSfxOwnVolume = 0.8f;

        private List<Suspension> suspensions;

        /// <summary>
        /// Per-axle figures from GetTireSlip: the largest side and forward slip among that axle's
        /// tires and the smallest surface grip.
        /// </summary>
        public float rearSideSlide;
        public float frontSideSlide;
        public float rearForwardSlide;
        public float frontForwardSlide;
        public float frontGrip;
        public float rearGrip;

        /// <summary>
        /// maxTorque comes from the motor in Init; maxBrakePower is the sum of brakePower over the
        /// brakes found at the four wheel mounts.
        /// </summary>
        float maxTorque = 0f;
        float maxBrakePower = 0f;

        public List<Brake> brakes;
        public List<Tire> tires;
        /// <summary>
        /// Built by Init from the four suspension mounts: tires on mounts ending in RL or RR go to
        /// rearTires, the others to frontTires.
        /// </summary>
        private List<Tire> rearTires;
        private List<Tire> frontTires;

        [SerializeField]
        private SurfaceMapLegacy.SurfaceType surfaceType;

        [SerializeField]
        private float surfaceTemp;

        /// <summary>
        /// Taken from the first rear tire in Init and used by GetSurfaceFriction; street when there
        /// is no rear tire.
        /// </summary>
        Tire.TireType tireType = Tire.TireType.street;

        bool useOutline = false;

        public enum MechanicMode { Normal, Editing };

        private MechanicMode editMode = MechanicMode.Normal;

        bool _cockpitCam = false;

        bool inited = false;

        public bool visualizeAckermann = false;

        public bool burnout;

        public bool isLaunchControl;

        public float frontSuspensionTravel;

        public float rearSuspensionTravel;

        public float rigthSuspensionTravel;

        public float leftSuspensionTravel;

        /// <summary>
        /// Sum of CFM over every part that implements IAirIntake, totalled in Init; caps the air
        /// flow the motor gets each tick.
        /// </summary>
        float maxAvailableCFM = 0f;

        /// <summary>
        /// True until the first Init has run, even a failing one; only that first call computes
        /// defCom and com.
        /// </summary>
        private bool firstInit = true;

        CarAI ai;

        /// <summary>
        /// One queued damage request: which component and subsystem to hit and the multiplier
        /// applied to the impact force.
        /// </summary>
        private class CollisionItem
        {
            public float modifier;
            public VComponent component;
            public SubSystem subsystem;
        }

        /// <summary>
        /// Renaming also changes id, so events sent afterwards carry a different carId; a null name
        /// sets id to 0, and the name reaches newFrame only once Init has created the frames.
        /// </summary>
        public string Name {
            get { return carName; }
            set {
                carName = value;
                if (carName != null) {
                    id = carName.GetHashCode();
                    if (newFrame != null) {
                        newFrame.carName = carName;
                    }
                }
                else {
                    id = 0;
                }
            }
        }

        /// <summary>
        /// Stored on the Stats part, so it reads null and ignores writes while the car has no
        /// Stats.
        /// </summary>
        public string Owner {
            get {
                if (stats != null) {
                    return stats.Owner;
                }
                return null;
            }
            set {
                if (stats != null) {
                    stats.Owner = value;
                }
            }
        }

        /// <summary>
        /// Only clears the flag; the frames and part caches are left to Init.
        /// </summary>
        void Awake()
        {
            inited = false;
        }

        // Use this for initialization
        void Start()
        {
            // Going through the EditMode setter rather than the field applies the Normal-mode
            // physics, visibility and empty-node state on startup.
            EditMode = MechanicMode.Normal;
        }

        /// <summary>
        /// Only cars that finished Init are torn down here, marking each part uninitialised.
        /// </summary>
        void OnDisable()
        {
            if (inited) {
                Deinit();
            }
        }

        /// <summary>
        /// Runs the start-up steps in one call: Awake on this car, then Awake on each motor,
        /// suspension and tire after sorting the parts, and finally Init, which caches the parts
        /// and builds the frames.
        /// </summary>
        public void TestInit() 
        {
            Awake();
            parts.Sort(new VCompComparer(false, false));
            foreach (VComp comp in parts) {
                VComponent id = comp.Id;
                switch (id) {
                    case VComponent.Motor:
                        ((Motor)comp).Awake();
                        break;
                    case VComponent.Suspension:
                        ((Suspension)comp).Awake();
                        break;
                    case VComponent.Tire:
                        ((Tire)comp).Awake();
                        break;
                    default:
                        break;
                }
            }
            Init();
        }

        /// <summary>
        /// Lists the top-level slots for the mechanic view: parts whose parent serial is the
        /// frame's and that are valid mechanic roots, followed by active empty placeholder parts
        /// (serial 0) found under the frame's direct children whose names contain Mount. Needs
        /// frame, so it works only after a successful Init; it is rebuilt on every call, so an
        /// index from one call matches another only while the parts and mounts stay the same.
        /// </summary>
        List<VComp> GetRootComps() {
            var rootComps = new List<VComp>();
            foreach (VComp comp in parts) {
                if (comp.parentSerial == frame.serial && comp.IsValidMechanicRoot) {
                    rootComps.Add(comp);
                }
            }

            foreach (Transform child in frame.transform) {
                if (child.name.Contains("Mount")) {
                    VComp emptyComp = child.gameObject.GetComponentInChildren<VComp>(true);

                    if (emptyComp != null && emptyComp.serial == 0 && emptyComp.gameObject.activeSelf) {
                        rootComps.Add(emptyComp);
                    }
                }
            }

            return rootComps;
        }

        /// <summary>
        /// Mass is rebuilt from zero as the sum of every part's mass plus the cargo mass of each
        /// Body, e.g. parts of 900 kg and 150 kg with 50 kg cargo give 1100 kg; the centre of mass
        /// is reset to com each time.
        /// </summary>
        public void SetWeight(bool COM = true)
        {
            if (rigidBody != null) {
                rigidBody.mass = 0f;
                foreach (VComp comp in parts) {
                    if (comp.Id == VComponent.Body) {
                        Body b = (Body)comp;
                        rigidBody.mass += b.cargoMass;
                    }
                    rigidBody.mass += comp.mass;
                }
                rigidBody.centerOfMass = com;
            }
        }

        /// <summary>
        /// Sums only body, frame, fuel, motor, gearbox and differential; a missing one adds
        /// nothing, and the frame's mass comes from the field set by Init.
        /// </summary>
        public float ChassisWeight {
            get {
                float weight = 0f;

                if (body != null) {
                    weight += body.mass;
                }

                if (frame != null) {
                    weight += frame.mass;
                }

                if (fuel != null) {
                    weight += fuel.mass;
                }

                if (motor != null) {
                    weight += motor.mass;
                }

                if (gearBox != null) {
                    weight += gearBox.mass;
                }

                if (diff != null) {
                    weight += diff.mass;
                }

                return weight;
             }
        }

        /// <summary>
        /// Resolves where a part sits: finds mountRoot under this car, then mountPoint under that
        /// root, and hands both to the part. An empty mountPoint becomes the component name plus
        /// Mount, e.g. Motor gives MotorMount. An empty mountRoot, or a root or mount point not
        /// found, makes it return without changes; otherwise inited is cleared so Init must run
        /// again.
        /// </summary>
        protected void SetMountPoint(VComp comp, string mountRoot = "Root", string mountPoint = "")
        {
            if (mountRoot == null) {
                mountRoot = "Root";
            }
            if (mountPoint == null || mountPoint.Length == 0) {
                if (comp != null) {
                    mountPoint = comp.Id.ToString() + "Mount";
                }
            }
            if ((mountRoot != null && mountRoot.Length > 0) && (mountPoint != null && mountPoint.Length > 0) && (comp != null)) {
                Transform parent = VFactory.FindChild(transform, mountRoot);
                if (parent == null) { return; }
                Transform mountingPosition = parent;
                if (mountPoint.Length > 0) {
                    mountingPosition = VFactory.FindChild(parent, mountPoint);
                    if (mountingPosition == null) { return; }
                }
                comp.SetMountPoint(mountRoot, mountingPosition);
                inited = false;
            }
        }

        /// <summary>
        /// Skips null parts and parts whose serial is already present, so the list holds one entry
        /// per serial.
        /// </summary>
        public void Register(VComp comp)
        {
            if (comp != null && !parts.Any(item => item.serial == comp.serial)) {
                parts.Add(comp);
            }
        }

        /// <summary>
        /// With the default empty mountRoot, SetMountPoint returns without mounting, so the part is
        /// only registered; custom data is applied before registering, and the car needs Init again
        /// afterwards.
        /// </summary>
        public void Add(VComp comp, string mountRoot = "", string mountPoint = "", string customData = "")
        {
            if (comp == null) { return; }
            SetMountPoint(comp, mountRoot, mountPoint);
            if (customData.Length > 0) {
                comp.SetCustomData(customData);
            }
            Register(comp);
            inited = false;
        }

        /// <summary>
        /// Detaches the part found by Get but leaves it in parts; Remove(VComp) is the overload
        /// that takes a part out of the list.
        /// </summary>
        public VComp Remove(string id, string mountPoint = "Root")
        {
            VComp comp = Get(id, mountPoint);
            if (comp != null) {
                comp.Detach();
            }
            inited = false;
            return comp;
        }

        /// <summary>
        /// Drops the part from the list without detaching it, and marks the car for a new Init.
        /// </summary>
        public void Remove(VComp comp)
        {
            parts.Remove(comp);
            inited = false;
        }

        /// <summary>
        /// Moves the old part out into the new part's current parent; if that detach fails, nothing
        /// changes and false comes back. The new part inherits the old mount, or keeps its own when
        /// comp is null, is added without the serial check Register does, and the whole car is
        /// re-initialised.
        /// </summary>
        public bool Replace(VComp comp, VComp newComp)
        {
            if (newComp == null) {
                return false;
            }
            string mountRoot = "";
            string mountPoint = "";
            if (comp != null) {
                mountRoot = comp.MountRoot;
                mountPoint = comp.MountPoint;
                if (!comp.Detach(newComp.transform.parent, true)) {
                    return false;
                }
            }
            else {
                mountRoot = newComp.MountRoot;
                mountPoint = newComp.MountPoint;
            }

            SetMountPoint(newComp, mountRoot, mountPoint);
            parts.Add(newComp);
            Init();

            return true;
        }

        /// <summary>
        /// Splits a dotted path into a mount root and a component name; a leading Root segment is
        /// skipped, e.g. Root.SuspensionMountFL.Tire and SuspensionMountFL.Tire both look up Tire
        /// under SuspensionMountFL. For a name without dots the root and the component are the same
        /// string.
        /// </summary>
        public VComp GetByFullname(string fullname)
        {
            string[] nameChunks = fullname.Split('.');
            if (nameChunks.Length == 0) {
                return Get(fullname);
            }
            string root = nameChunks[0];
            string comp = nameChunks[nameChunks.Length - 1];
            if (nameChunks[0] == "Root") {
                root = nameChunks[1];
            }
            else {
                root = nameChunks[0];
            }
            return Get(comp, root);
        }

        public VComp Get(VComponent id, string mountRoot = "Root")
        {
            return Get(id.ToString(), mountRoot);
        }

        /// <summary>
        /// Linear search by component name: the first part whose Id matches wins, and a mountRoot
        /// of Root accepts any mount while any other value must equal the part's MountRoot. When no
        /// registered part matches, VFactory.FindComponent is asked instead.
        /// </summary>
        public VComp Get(string id, string mountRoot = "Root")
        {
            VComp comp;
            for (int i = 0; i < parts.Count; i++) {
                comp = parts[i];
                if (comp.Id.ToString() == id) {
                    if (mountRoot == "Root" || (mountRoot != "Root" && comp.MountRoot == mountRoot)) {
                        return comp;
                    }
                }
            }

            return VFactory.FindComponent(this, mountRoot, id);
        }

        /// <summary>
        /// Projects the car's front collider onto the driver's midline and writes the results into
        /// the driver, working in the XZ plane with heights dropped before projecting. It also
        /// consumes the isResetPosition request, which only has an effect when a driver is set.
        /// </summary>
        void UpdatePosition()
        {
            if (driver != null) {
                if (driver.car != null) {
                    if (driver.Midline != null && driver.Midline.Length > 0) {
                        // Nearest-segment search: dist3 gives the squared distance from the front
                        // point to each segment i to i+1, and f keeps the index of the closest
                        // one.
                        float cDist = float.MaxValue;
                        int f = -1;
                        Vector3 gg = front.position;
                        int lastIdx = driver.Midline.Length;
                        Vector3 p3 = driver.Midline[0].position;
                        for (int i = 0; i < lastIdx - 1; i++) {
                            Vector3 p4 = driver.Midline[i + 1].position;
                            float dist = dist3(p3.x, p3.z, p4.x, p4.z, gg.x, gg.z);
                            if (dist < cDist) {
                                cDist = dist;
                                f = i;
                            }
                            p3 = p4;
                        }
                        // On a circuit the segment from the last point back to the first is tested
                        // too, so f can be the last index and the next point wraps to 0.
                        if (driver.trackType == DirtyRace.TrackType.CIRCUIT) {
                            p3 = driver.Midline[lastIdx - 1].position;
                            Vector3 p5 = driver.Midline[0].position;
                            float dist = dist3(p3.x, p3.z, p5.x, p5.z, gg.x, gg.z);
                            if (dist < cDist) {
                                cDist = dist;
                                f = lastIdx - 1;
                            }
                        }
                        Vector3 p = Vector3.zero;
                        Vector3 h = driver.Midline[f].position;
                        int nextIdx = f == lastIdx - 1 ? 0 : f + 1;
                        Vector3 p2 = driver.Midline[nextIdx].position;
                        h.y = 0; p2.y = 0; gg.y = 0;
                        bool nearestMidline = getMidlinePosition(h, p2, gg, ref p);
                        driver.positionOnMidline = p;
                        driver.nextMidPoint = p2;
                        driver.position = gg;
                        // Track distance is the stored distance of the segment start plus how far
                        // along the segment the projected point lies.
                        driver.positionOnTrack = driver.Midline[f].distance + Vector3.Distance(h, p);
                        // The sign comes from the 2D cross product of the segment direction and
                        // the vector from its start to the car, so cars on the two sides of the
                        // midline get opposite signs; the magnitude is the XZ distance from the
                        // projected point to the car.
                        driver.distanceFromMidline = Mathf.Sign((((p2.x - h.x) * (gg.z - h.z)) - ((p2.z - h.z) * (gg.x - h.x)))) * (Vector2.Distance(new Vector2(p.x, p.z), new Vector2(gg.x, gg.z)));
                        // Flipping the vector for negative distances makes overtakeNormal point
                        // towards the positive side of the midline whichever side the car is on.
                        Vector3 overtakeNormal = gg - p;
                        if (driver.distanceFromMidline < 0) {
                            overtakeNormal = p - gg;
                        }
                        overtakeNormal.y = 0;
                        driver.overtakeNormal = overtakeNormal.normalized;
                    }
                }
            }
            // A reset request stops all motion and hands the car to the AI's Reset mode; the flag
            // is cleared even without a driver, in which case nothing else happens.
            if (isResetPosition) {
#region kozmetikhiba
                if (driver != null) {
                    RemoveForces();
                    AiMode = AIMode.Reset;
                }
                isResetPosition = false;
#endregion
            }
        }

        public float MaxTorque {
            get { return maxTorque; }
        }

        public float MaxBrakePower {
            get { return maxBrakePower; }
        }

        /// <summary>
        /// Live braking capacity: each brake's power scaled by its condition modifier, e.g. two 500
        /// brakes at modifiers 1 and 0.5 give 750, against a MaxBrakePower of 1000.
        /// </summary>
        public float RealBrakePower {
            get {
                float result = 0f;
                if (brakes != null) {
                    foreach (Brake b in brakes) {
                        result += b.brakePower * b.Modifier;
                    }
                }
                return result;
            }
        }

        public float Mass {
            get { return rigidBody.mass; }
            set { rigidBody.mass = value; }
        }

        public SurfaceMapLegacy.SurfaceType Surface {
            get { return surfaceType; }
        }

        public float SurfaceTemp {
            get { return surfaceTemp; }
        }

        public float SurfaceFriction {
            get { return surfaceFriction; }
        }

        public Tire.TireType TireType {
            get { return tireType; }
        }

        /// <summary>
        /// Per-tick loop. Speed and g-force update whenever a rigidbody exists and gravity is
        /// non-zero; the frame work below waits for a driver and a finished Init. The order
        /// matters: frames are swapped and the new one cleared before any step writes to it,
        /// position and surface come before AutoShift, and UpdateFrame copies the inputs last.
        /// </summary>
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (diff != null && gearBox != null) {
                wheelSpeed = Mathf.Lerp(wheelSpeed, diff.Speed, dt * 10f);
            }
            if (dt != 0 && rigidBody != null) {
                if (Physics.gravity.magnitude != 0) {
                    // The velocity difference over one fixed tick gives acceleration, turned into
                    // local axes so x, y and z follow the car; lastVelocity must update after both
                    // uses.
                    realAcceleration = transform.InverseTransformDirection((rigidBody.velocity - lastVelocity) / dt);
                    gForce = transform.InverseTransformDirection((rigidBody.velocity - lastVelocity) / (dt * Physics.gravity.magnitude));
                    lastVelocity = rigidBody.velocity;
                    // E.g. 25 m/s gives 90 km/h; anything over 600 km/h is reported as 600.
                    speed = Mathf.Clamp(rigidBody.velocity.magnitude * 3.6f, 0f, CarLogic.MaxSpeed);
                }
            }

            if (driver != null && inited) {
                // The finished frame becomes oldFrame and the other slot, cleared here, becomes
                // newFrame; the counter continues from the old frame so it rises by one per tick.
                oldFrame = frames[frameIdx];
                frameIdx = 1 - frameIdx;
                newFrame = frames[frameIdx];
                newFrame.Clear();

                newFrame.frameCounter = oldFrame.frameCounter + 1;

                UpdatePosition();
                isGrounded = CheckGrounded();
                isUpside = CheckIsUpside();

                SetSurfaceData();
                GetTireSlip();
                if (materialsTimer.Tick()) {
                    UpdateMaterials();
                }

                AutoShift();

                // air calcs
                if (motor != null) {
                    newFrame.airReqFlow = motor.RequiredAirFlow;

                    newFrame.airIntakeFlow = maxAvailableCFM;

                    // The motor gets the smaller of what it asks for and what the intakes can
                    // supply, e.g. 300 required with 250 available gives 250.
                    newFrame.airFlow = newFrame.airReqFlow > maxAvailableCFM ? maxAvailableCFM : newFrame.airReqFlow;
                    // Ambient air temperature; the intake figure below averages it with 80 % of
                    // the motor temperature, e.g. motor 90 and air 20 give (72 + 20) / 2 = 46.
                    newFrame.tempAir = VFactory.envAirTemperature;
                    // We could simulate heating up of air manifold,
                    // but it might require too many calculations and dependencies.
                    // We'll use a static air temperature based on formula experience,
                    // where temperature inside an engine block is 70-80% the average working temp, 
                    // and the average engine temp is applied to air manifold.
                    newFrame.tempAirMotorIntake = (motor.temperature * 0.8f + VFactory.envAirTemperature) / 2f;
                }

                // UpdateFrame runs last so the new frame holds this tick's inputs together with
                // the ground, upside and surface results computed above.
                UpdateFrame(newFrame);
            }
        }

        /// <summary>
        /// Copies the current inputs and computed state into the given frame; Init calls it too so
        /// the first newFrame is filled before any tick.
        /// </summary>
        void UpdateFrame(VFrame frame)
        {
            frame.acceleration = acceleration;
            frame.handbrake = handbrake;
            frame.brake = brake;
            frame.clutch = clutch;

            frame.speed = speed;
            frame.wheelSpeed = wheelSpeed;
            frame.isGrounded = isGrounded;
            frame.isUpside = isUpside;

            frame.surfaceType = surfaceType;
        }

        /// <summary>
        /// Reduces each axle to its worst case: the largest side and forward slip and the smallest
        /// grip, starting from 0 slip and grip 1, so an axle with no tires reports no slip and full
        /// grip. Zero or negative grip is stored as 0.001. The tire sound then follows speed.
        /// </summary>
        void GetTireSlip()
        {
            float sidesl = 0f;
            float fwdsl = 0f;
            float grip = 1f;
            if (rearTires.Count > 0) {
                foreach (Tire t in rearTires) {
                    sidesl = (t.ActualSideSlip > sidesl) ? t.ActualSideSlip : sidesl;
                    fwdsl = (t.ActualForwardSlip > fwdsl) ? t.ActualForwardSlip : fwdsl;
                    grip = (t.SurfaceGrip < grip) ? t.SurfaceGrip : grip;
                }
            }

            rearSideSlide = sidesl;
            rearForwardSlide = fwdsl;
            rearGrip = (grip <= 0f) ? 0.001f : grip;

            sidesl = 0f;
            fwdsl = 0f;
            grip = 1f;
            if (frontTires.Count > 0) {
                foreach (Tire t in frontTires) {
                    sidesl = t.ActualSideSlip > sidesl ? t.ActualSideSlip : sidesl;
                    fwdsl = t.ActualForwardSlip > fwdsl ? t.ActualForwardSlip : fwdsl;
                    grip = (t.SurfaceGrip < grip) ? t.SurfaceGrip : grip;
                }
            }

            frontSideSlide = sidesl;
            frontForwardSlide = fwdsl;
            frontGrip = (grip <= 0f) ? 0.001f : grip;

            if (tireSFX != null) {
                // Starts above 5 km/h and stops below it; at exactly 5 the sound keeps its current
                // state.
                if (speed > 5f && tireSFX.isPlaying == false) {
                    tireSFX.Play();
                }
                else if (speed < 5f && tireSFX.isPlaying == true) {
                    tireSFX.Stop();
                }
                if (tireSFX.isPlaying) {
                    // Volume rises linearly with speed, e.g. 80 km/h with SFXVolume 1 and own
                    // volume 0.8 gives 0.8 × 0.8 = 0.64.
                    tireSFX.volume = (speed / 100f) * VComp.SFXVolume * tireSfxOwnVolume;
                }
            }
        }

        /// <summary>
        /// Grounded when any suspension reports contact; false when there are no suspensions.
        /// </summary>
        bool CheckGrounded()
        {
            foreach (Suspension s in suspensions) {
                if (s.IsGrounded == true) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unity's euler z lies between 0 and 360, so a roll strictly between 90 and 270 degrees
        /// counts as upside down, e.g. 180 yes and 45 or 315 no.
        /// </summary>
        bool CheckIsUpside()
        {
            float fabs = Mathf.Abs(transform.rotation.eulerAngles.z);
            if (fabs > 90 && fabs < 270) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the surface with the largest SurfaceType value among the tires, starting from
        /// TARMAC, and averages temperatures with the air temperature counted as one extra sample,
        /// e.g. four tires at 30 with air at 20 give (20 + 120) / 5 = 28. Before Init or while
        /// parking no tire is read, so the surface is TARMAC and the temperature is the air
        /// temperature.
        /// </summary>
        public void SetSurfaceData()
        {
            float groundtemp = VFactory.envAirTemperature;
            SurfaceMapLegacy.SurfaceType type = SurfaceMapLegacy.SurfaceType.TARMAC;
            int i = 0;
            if (inited && AiMode != AIMode.Parking) {
                for (; i < tires.Count; i++) {
                    Tire t = tires[i];
                    SurfaceMapLegacy.SurfaceType mat = t.SurfaceType;
                    if (mat > type) {
                        type = mat;
                    }
                    groundtemp += t.SurfaceTemperature;
                }
            }
            surfaceType = type;
            surfaceTemp = groundtemp / (i + 1);
            surfaceFriction = GetSurfaceFriction();
        }

        /// <summary>
        /// Grip from surface and tire type, then a drive-layout factor, never below 0.1. E.g.
        /// tarmac with street tires on a front-wheel-drive car gives 0.9 × 0.9 = 0.81; mud with
        /// slicks on a car without front drive gives 0.7 × 0.85 = 0.595. A surface type not listed
        /// keeps 1.
        /// </summary>
        float GetSurfaceFriction()
        {
            float grip = 1f;

            switch(surfaceType) {
                case SurfaceMapLegacy.SurfaceType.TARMAC:
                    switch (TireType) {
                        case Tire.TireType.street:
                            grip = 0.9f;
                            break;
                        case Tire.TireType.slick:
                        case Tire.TireType.drag:
                            grip = 0.95f;
                            break;
                        case Tire.TireType.offroad:
                            grip = 0.85f;
                            break;
                    }
                    if (isFrontWheelDrive) {
                        grip *= 0.9f;
                    }
                    break;
                case SurfaceMapLegacy.SurfaceType.RACETARMAC:
                case SurfaceMapLegacy.SurfaceType.SALTLAKE:
                    switch (tireType) {
                        case Tire.TireType.street:
                            grip = 1f;
                            break;
                        case Tire.TireType.slick:
                        case Tire.TireType.drag:
                            grip = 1f;
                            break;
                        case Tire.TireType.offroad:
                            grip = 0.95f;
                            break;
                    }
                    if (isFrontWheelDrive) {
                        grip *= 0.98f;
                    }
                    break;
                case SurfaceMapLegacy.SurfaceType.GRAVEL:
                case SurfaceMapLegacy.SurfaceType.DIRT:
                    switch (tireType) {
                        case Tire.TireType.street:
                            grip = 0.95f;
                            break;
                        case Tire.TireType.slick:
                        case Tire.TireType.drag:
                            grip = 0.8f;
                            break;
                        case Tire.TireType.offroad:
                            grip = 1f;
                            break;
                    }
                    if (isFrontWheelDrive == false) {
                        grip *= 1f;
                    }
                    break;
                case SurfaceMapLegacy.SurfaceType.MUD:
                case SurfaceMapLegacy.SurfaceType.SNOW:
                case SurfaceMapLegacy.SurfaceType.SAND:
                case SurfaceMapLegacy.SurfaceType.GRASS:
                    switch (tireType) {
                        case Tire.TireType.street:
                            grip = 0.8f;
                            break;
                        case Tire.TireType.slick:
                        case Tire.TireType.drag:
                            grip = 0.7f;
                            break;
                        case Tire.TireType.offroad:
                            grip = 0.8f;
                            break;
                    }
                    // Here the factor applies to cars without front drive, the opposite test to
                    // the tarmac cases.
                    if (isFrontWheelDrive == false) {
                        grip *= 0.85f;
                    }
                    break;
            }
            return grip < 0.1f ? 0.1f : grip;
        }

        /// <summary>
        /// Pushes the dirt, wear and rust held in Stats onto the materials; does nothing without a
        /// Stats part.
        /// </summary>
        public void UpdateMaterials()
        {
            if (stats != null) {
                stats.ApplyMaterialFactors();
            }
        }

        /// <summary>
        /// Zeroes linear and angular velocity on this rigidbody and every child rigidbody, and
        /// reports speed 0 at once rather than at the next tick, then broadcasts an internal
        /// command to all components.
        /// </summary>
        public void RemoveForces()
        {
            speed = 0f;
            Rigidbody[] rigidBodies = gameObject.GetComponentsInChildren<Rigidbody>();
            int rbLength = rigidBodies.Length;
            for (int i = 0; i < rbLength; i++) {
                rigidBodies[i].velocity = Vector3.zero;
                rigidBodies[i].angularVelocity = Vector3.zero;
            }
            Event(UpdateCommand.InternalCommand, 10f, 0f, VComponent.All, SubSystem.None);
        }

        /// <summary>
        /// Leaves outlines alone while editing unless force is set.
        /// </summary>
        public void DisableAllOutlines(bool force = false)
        {
            foreach (VComp vcomp in parts) {
                if (editMode == MechanicMode.Normal || force) {
                    vcomp.UseOutline = false;
                }
            }
        }

        /// <summary>
        /// Automatic gearbox, run once per tick. Launch control holds the clutch for AI cars in a
        /// race; otherwise, when the current gear differs from the gearbox's recommendation and
        /// shifting is allowed, player cars with the auto shifter and all AI cars shift. Upshifts
        /// go one gear at a time after the countdown; downshifts jump straight to the recommended
        /// gear. The early returns skip the needsShift update.
        /// </summary>
        void AutoShift()
        {
            isLaunchControl = false;
            if (motor == null || gearBox == null || clutchPlate == null || motor.RPM == 0) {
                 return;
            }
            AIMode aiMode = AiMode;
            int availableGears = gearBox.gearRatios.Length;
            int currentGear = Gear;
            // Racing counts when either the race mode reached through GM.Instance is active and
            // enabled or RaceManager reports a race; this also feeds the gearbox's choice of
            // optimal gear.
            bool isRacing = (GM.Instance.gameController.raceMode != null && GM.Instance.gameController.raceMode.isActiveAndEnabled) || RaceManager.Instance.IsRacing;
            int recommendedGear = gearBox.GetOptimalGear(isRacing, surfaceFriction);
            // Launch control: an AI car in a race, in gear 2 below 50 km/h with revs under the
            // motor's best RPM, gets the clutch held at 1 and no shift this tick.
            if (isRacing && aiMode != AIMode.Player && currentGear == 2 && speed < 50f && motor.RPM < motor.BestRPM) {
                isLaunchControl = true;
                clutch = 1f;
            }
            else if (ShiftAllowed && currentGear != recommendedGear) {
                if ((aiMode == AIMode.Player && GM.Instance.Player.AutoShifter) || (aiMode != AIMode.Player)) {
                    // In gear 0 the automatic never moves the gear; it only records it and
                    // returns.
                    if (currentGear == 0) {
                        newFrame.gear = currentGear;
                        return;
                    }
                    else {
                        // simple logic
                        if (shiftUpAllowed && Gear == 1 && acceleration > 0.1f) {
                            Gear = Gear + 1;
                            autoshiftTime = autoshiftCountDown;
                        }
                        else if (shiftDownAllowed && !motor.revlimiter && clutch == 0f && Gear > 2 && currentGear > recommendedGear) {
                            if (autoshiftTime <= 0f) {
                                Gear = recommendedGear;
                                autoshiftTime = autoshiftCountDown;
                            }
                        }
                        else if (shiftUpAllowed && currentGear < recommendedGear) {
                            // After a shift the countdown is 1.5 s; from gear 2 the next upshift
                            // may come once it is down to 0.75 s, from any other gear only when it
                            // reaches 0. With a 0.02 s tick that is 38 or 75 ticks spent in this
                            // branch.
                            if (autoshiftTime <= 0f || (Gear == 2 && autoshiftTime <= autoshiftCountDown / 2f)) {
                                Gear = Gear + 1;
                                autoshiftTime = autoshiftCountDown;
                            }
                        }

                        // Braking above 0.1 with the auto clutch on drops one gear below the
                        // current one on every tick it holds while above gear 2, and re-enables
                        // downshifting.
                        if (brake > 0.1f && clutchPlate.autoClutchOn && currentGear > 2) {
                            shiftDownAllowed = true;
                            Gear = currentGear - 1;
                            autoshiftTime = autoshiftCountDown;
                        }

                        newFrame.gear = Gear;
                        // The countdown only runs down on ticks that reach this point, that is
                        // while a shift is wanted and the automatic is active.
                        autoshiftTime -= Time.fixedDeltaTime;
                    }
                }
            }
            // Flags that the recommended gear is higher than the current one.
            newFrame.needsShift = currentGear < recommendedGear;
        }

        /// <summary>
        /// Schedules an internal command for all components after delay seconds, through the
        /// coroutine path of Event.
        /// </summary>
        public void DelayedIgnition(float delay)
        {
            Event(UpdateCommand.InternalCommand, 5f, delay);
        }

        /// <summary>
        /// Offers the property to every part; a part that throws is skipped and the rest still
        /// receive it.
        /// </summary>
        public void SetProp(VProp p)
        {
            foreach (VComp c in parts) {
                try {
                    c.SetProp(p);
                }
                catch {}
            }
        }

        /// <summary>
        /// With a positive delay the event is re-sent from a coroutine after that many seconds of
        /// scaled game time; otherwise it goes out at once to every listener of the static event
        /// with this car's id. With no listeners nothing happens.
        /// </summary>
        public void Event(UpdateCommand command, float value, float delay = 0f, VComponent component = VComponent.All, SubSystem subsystem = SubSystem.None)
        {
            if (delay > 0f) {
                StartCoroutine(DelayedEvent(command, value, delay, component, subsystem));
                return;
            }
            if (OnUpdateEvent != null) {
                OnUpdateEvent(id, command, value, component, subsystem);
            }
        }

        private IEnumerator DelayedEvent(UpdateCommand command, float value, float delay, VComponent component, SubSystem subsystem)
        {
            yield return new WaitForSeconds(delay);
            Event(command, value, 0f, component, subsystem);
        }

        /// <summary>
        /// Only cars with no driver, or whose driver is in Player or Race mode, queue damage;
        /// others ignore the request.
        /// </summary>
        public void AddCollision(SubSystem subs, VComponent comp, float mod)
        {
            if (driver != null && (driver.AI != AIMode.Player && driver.AI != AIMode.Race)) {
                return;
            }
            CollisionItem item = new CollisionItem();
            item.subsystem = subs;
            item.component = comp;
            item.modifier = mod;

            collisions.Add(item);
        }

        /// <summary>
        /// Turns the queued damage entries into damage events for the first contact of this
        /// collision. Contacts with colliders tagged nodamage, and cars that are parking, stopped,
        /// finished or towed, are ignored and keep their queue. Any exception during processing is
        /// swallowed.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            try {
                if (collision.contacts.Length > 0) {
                    var contact = collision.contacts[0];
                    if (contact.otherCollider.tag == "nodamage") { return; }
                    if (AiMode == AIMode.Parking || AiMode == AIMode.Stop || AiMode == AIMode.Finish || AiMode == AIMode.Towed) { return; }
                    string thisName = contact.thisCollider.name;
                    string otherName = contact.otherCollider.name;
                    collisionVelocity = collision.relativeVelocity.magnitude;

                    // Force is the impulse times the fixed tick length, capped at 2000.
                    force = (collision.impulse * Time.fixedDeltaTime).magnitude;
                    force = Mathf.Clamp(force, 0f, 2000f);
                    if (force > 0f) {
                        foreach (CollisionItem item in collisions) {
                            // Damage is negative and scales with force and the entry's modifier,
                            // floored at -0.7; e.g. force 2000 with modifier 1 gives -0.25, so
                            // reaching the floor at that force needs a modifier of 2.8 or more.
                            float damageValue = -force * item.modifier * 0.000125f;
                            if (damageValue < -0.7f) {
                                damageValue = -0.7f;
                            }
                            collisionPosition = contact.point;
                            Event(UpdateCommand.Damage, damageValue, 0f, item.component, item.subsystem);
                            // damage to car body
                            if (stats != null) {
                                if (item.subsystem == SubSystem.Hull || item.subsystem == SubSystem.None) {
                                    // Hull and untargeted hits also add a tenth of the damage size
                                    // to body wear, e.g. -0.25 adds 0.025.
                                    stats.Wear += Mathf.Abs(damageValue * 0.1f);
                                }
                            }

                        }
                        // Each damaging impact takes 5 percent off the car's velocity, once per
                        // collision regardless of how many entries were queued.
                        rigidBody.velocity = rigidBody.velocity * 0.95f;
                    }

                    // The queue is emptied after every collision that has contacts and passes the
                    // early returns, even when the force was 0.
                    collisions.Clear();
                }
            }
            catch (Exception) {
            }
        }

        void OnCollisionStay(Collision collision)
        {
        }

        void OnCollisionExit(Collision collision)
        {
            collisionVelocity = 0f;
        }

        /// <summary>
        /// Case-insensitive name lookup; Enum.Parse throws for an unknown name, and the IsDefined
        /// check turns numeric strings without a matching member into None.
        /// </summary>
        private SubSystem ConvertStringToSubSystem(string subsystemName) {
            SubSystem subsys = (SubSystem)System.Enum.Parse(typeof(SubSystem), subsystemName, true);
            if (System.Enum.IsDefined(typeof(SubSystem), subsys) == false)
                return SubSystem.None;
            else return subsys;
        }

        /// <summary>
        /// Same as the subsystem conversion: unknown names throw, undefined numeric values become
        /// None.
        /// </summary>
        private VComponent ConvertStringToVComp(string compName) {
            VComponent vcomp = (VComponent)System.Enum.Parse(typeof(VComponent), compName, true);
            if (System.Enum.IsDefined(typeof(VComponent), vcomp) == false)
                return VComponent.None;
            else return vcomp;
        }

        /// <summary>
        /// A numeric name without a matching member, or the None subsystem itself, yields an empty
        /// list rather than the parts marked None.
        /// </summary>
        public List<VComp> GetComponentsByType(string subsystem) {
            SubSystem subsys = ConvertStringToSubSystem(subsystem);
            if (subsys != SubSystem.None) {
                return GetComponentsByType(subsys);
            }
            else return new List<VComp>();
        }

        public List<VComp> GetComponentsByType(SubSystem subsystem) {
            List<VComp> retval = new List<VComp>();
            foreach (VComp vcomp in parts) {
                if (vcomp.subsystem == subsystem) {
                    retval.Add(vcomp);
                }
            }
            return retval;
        }

        /// <summary>
        /// A dotted name picks one part through GetByFullname and sets its modifier straight to 1;
        /// a plain name is converted and broadcast as a Set command with value 1 for that component
        /// type.
        /// </summary>
        public void FixComponent(string part) {
            string[] parts = part.Split('.');
            if (parts.Length > 1) {
                GetByFullname(part).Modifier = 1f;
            }
            else {
                VComponent vcomp = ConvertStringToVComp(part);
                FixComponent(vcomp);
            }
        }

        public void FixComponent(VComponent comp) {
            if (comp != VComponent.None) {
                Event(UpdateCommand.Set, 1f, 0f, comp, SubSystem.None);
            }
        }
        public void SetSFXVolume(float volume) {
            Event(UpdateCommand.SFXVolume, volume, 0f, VComponent.All, SubSystem.None);
        }
        /// <summary>
        /// The flag is sent as 1 or 0 because the event carries only a float value.
        /// </summary>
        public void SetSFXDampening(bool flag) {
            Event(UpdateCommand.SFXDampening, flag == true ? 1 : 0, 0f, VComponent.All, SubSystem.None);
        }
        public void ChangeHeadlightShadow() {
            Event(UpdateCommand.HeadLightShadow, 0f, 0f, VComponent.All, SubSystem.None);
        }

        public void ChangeHeadlightOptim() {
            Event(UpdateCommand.HeadLightOptim, 0f, 0f, VComponent.All, SubSystem.None);
        }

        /// <summary>
        /// Projects p0 onto the segment l1–l2 in the XZ plane by intersecting it with the
        /// perpendicular through p0. The parameter u runs from 0 at l1 to 1 at l2; outside that
        /// range p snaps to the nearer end and false is returned. E.g. l1 (0,0), l2 (10,0), p0
        /// (4,3) in x,z give u = 0.4 and p = (4, 0). Only x and z of p are written in the inside
        /// case, and a zero-length segment yields l1.
        /// </summary>
        public static bool getMidlinePosition(Vector3 l1, Vector3 l2, Vector3 p0, ref Vector3 p) {
            bool foundMidlinePos = false;
            float p2x = (p0.x + (l1.z - l2.z));
            float p2z = (p0.z - (l1.x - l2.x));
            float A = l2.x - l1.x;
            float B = l2.z - l1.z;
            float C = p2x - p0.x;
            float denominator = ((p2z - p0.z) * A - C * B);
            if (denominator == 0f) {
                p = l1;
                return foundMidlinePos;
            }
            float numerator = ((p2x - p0.x) * (l1.z - p0.z) - (p2z - p0.z) * (l1.x - p0.x));

            float u = numerator / denominator;

            if (u < 0f) {
                p = l1;
            }
            else if (u > 1f) {
                p = l2;
            }
            else {
                foundMidlinePos = true;
                p.x = l1.x + (l2.x - l1.x) * u;
                p.z = l1.z + (l2.z - l1.z) * u;
            }

            return foundMidlinePos;
        }

        /// <summary>
        /// Squared distance from point (x, y) to the segment (x1, y1)–(x2, y2), with the projection
        /// parameter clamped to 0..1. E.g. segment (0,0)–(10,0) and point (4,3) give param 0.4 and
        /// 9. A zero-length segment measures to its first end. Squared values keep the
        /// nearest-segment comparison correct without a square root.
        /// </summary>
        private float dist3(float x1, float y1, float x2, float y2, float x, float y)
        {
            float A = x - x1;
            float B = y - y1;
            float C = x2 - x1;
            float D = y2 - y1;

            float dot = A * C + B * D;
            float len_sq = C * C + D * D;
            float param = -1f;
            if (len_sq != 0) {
                param = dot / len_sq;
            }

            float xx, yy;

            if (param < 0f) {
                xx = x1;
                yy = y1;
            }
            else if (param > 1f) {
                xx = x2;
                yy = y2;
            }
            else {
                xx = x1 + param * C;
                yy = y1 + param * D;
            }

            var dx = x - xx;
            var dy = y - yy;

            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Intersects the line v0–v1 with the line v2–v3 in XZ, with a as the position along v0–v1.
        /// Before v0 it returns v0, past v1 it returns v1 and true, otherwise the crossing point
        /// with y set to 0 and false. Parallel lines return v0 and false.
        /// </summary>
        private bool calcResetPosition(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3, out Vector3 p)
        {
            bool msg = false;
            float s1x = v1.x - v0.x;
            float s1z = v1.z - v0.z;
            float s2x = v3.x - v2.x;
            float denominator = ((v3.z - v2.z) * s1x - s2x * s1z);
            if (denominator == 0.0f) {
                p = v0;
                return msg;
            }
            float numerator = ((v3.x - v2.x) * (v0.z - v2.z) - (v3.z - v2.z) * (v0.x - v2.x));

            float a = numerator / denominator;
            if (a < 0.0f) {
                p = v0;
            }
            else if (a > 1.0f) {
                msg = true;
                p = v1;
            }
            else {
                p = new Vector3((v0.x + (v1.x - v0.x) * a), 0.0f, (v0.z + (v1.z - v0.z) * a));
            }
            return msg;
        }

        /// <summary>
        /// Gives every part a random condition modifier and, for Stats, random mileage, a later
        /// model year and, one time in three, random dirt, wear and rust. With validation the lower
        /// bound is at least maxRepairDamage plus 0.1, e.g. 0.8 gives a range of 0.9 to 1 even when
        /// minValue is 0.75. Without it the bounds are only clipped to 0..1, and the clipped values
        /// carry on to later parts.
        /// </summary>
        public void Randomize(float minValue = 0.75f, float maxValue = 1f, bool validateMinMax = true, float maxDirt = 0.1f, float maxWear = 0.3f, float maxRust = 0.1f)
        {
            foreach (VComp comp in parts) {
                if (validateMinMax) {
                    float vMax = Mathf.Clamp01(comp.maxRepairDamage + 0.1f);
                    float minV = vMax > minValue ? vMax : minValue;
                    float maxV = Mathf.Clamp(maxValue, minV, 1.0f);
                    comp.Modifier = UnityEngine.Random.Range(minV ,maxV);
                }
                else {
                    if (minValue < 0) {
                        minValue = 0;
                    }
                    if (maxValue > 1) {
                        maxValue = 1;
                    }
                    comp.Modifier = UnityEngine.Random.Range(minValue, maxValue);
                }
                if (comp.Id == VComponent.Stats) {
                    Stats stats = (Stats)comp;
                    // Mileage becomes 100000 plus a random share of the old mileage, e.g. 50000
                    // becomes somewhere between 100000 and 150000.
                    stats.Mileage = UnityEngine.Random.value * stats.Mileage + 100000;
                    stats.ModelYear = stats.ModelYear + 1;
                    // The integer Range excludes 3, so only a roll of 2 passes: one chance in
                    // three.
                    if (UnityEngine.Random.Range(0, 3) > 1) {
                        stats.Dirt = UnityEngine.Random.Range(0f, maxDirt);
                        stats.Wear = UnityEngine.Random.Range(0f, maxWear);
                        stats.Rust = UnityEngine.Random.Range(0f, maxRust);
                        stats.ApplyMaterialFactors();
                    }
                }
            }
        }

        /// <summary>
        /// Index into the list GetRootComps builds, or -1 when the part is not a root slot.
        /// </summary>
        public int GetIndexForRootComp(VComp rootComp)
        {
            return GetRootComps().IndexOf(rootComp);
        }

        public int GetRootCompsCount()
        {
            List<VComp> rootComps = GetRootComps();
            return rootComps.Count;
        }

        public VComp GetRootCompFor(int index)
        {
            List<VComp> rootComps = GetRootComps();

            if (index >= rootComps.Count) {
                return null;
            }

            return rootComps[index];
        }

        /// <summary>
        /// Climbs parent serials through VFactory until it reaches the part whose parent is the
        /// frame and returns that top-level ancestor; a part mounted directly on the frame returns
        /// itself.
        /// </summary>
        public VComp GetRootForSubComp(VComp subComp)
        {
            int par_ser = subComp.parentSerial;
            VComp current_sub_comp = VFactory.Instance.GetPart(par_ser);
            if (current_sub_comp.serial == frame.serial) {
                return subComp;
            }

            while (true) {
                par_ser = current_sub_comp.parentSerial;
                if (par_ser == frame.serial) {
                    break;
                }
                else
                    current_sub_comp = VFactory.Instance.GetPart(par_ser);
            }
            return current_sub_comp;
        }

        /// <summary>
        /// Lists the editable slots under one root: an empty placeholder (serial 0) is its own only
        /// slot. Otherwise it takes the root's Parts that are detachable and neither None nor Oil,
        /// including the root itself only when the root is detachable, then adds active empty
        /// placeholders found under any active descendant whose name contains Mount.
        /// </summary>
        private List<VComp> GetSubCompsFor(VComp rootComp)
        {
            List<VComp> subComps = new List<VComp>();

            // Empty node
            if (rootComp.serial == 0) {
                subComps.Add(rootComp);

                return subComps;
            }

            foreach (VComp comp in rootComp.Parts) {
                if (comp.serial != rootComp.serial || (comp.serial == rootComp.serial && rootComp.detachable)) {
                    if (comp.Id != VComponent.None && comp.Id != VComponent.Oil && comp.detachable) {
                        subComps.Add(comp);
                    }
                }
            }

            foreach (Transform child in rootComp.transform.GetComponentsInChildren<Transform>(true)) {
                if (child.name.Contains("Mount") && child.gameObject.activeSelf == true) {
                    VComp emptyComp = child.gameObject.GetComponentInChildren<VComp>(true);

                    if (emptyComp != null && emptyComp.serial == 0 && emptyComp.gameObject.activeSelf) {
                        subComps.Add(emptyComp);
                    }
                }
            }
            return subComps;
        }

        /// <summary>
        /// Indexes refer to a list rebuilt by GetSubCompsFor on every call, so they only stay valid
        /// while the root's parts and mounts don't change.
        /// </summary>
        public int GetIndexForSubComp(VComp rootComp, VComp subComp)
        {
            return GetSubCompsFor(rootComp).IndexOf(subComp);
        }

        public int GetSubCompsCountFor(VComp rootComp)
        {
            List<VComp> subComps = GetSubCompsFor(rootComp);
            return subComps.Count;
        }

        public VComp GetSubCompFor(VComp rootComp, int index)
        {
            List<VComp> subComps = GetSubCompsFor(rootComp);

            if (subComps.Count == 0 || index >= subComps.Count) {
                return null;
            }

            return subComps[index];
        }

        /// <summary>
        /// Estimates resale value. Each part adds price times condition, with motor at 60 %,
        /// gearbox 30 % and windows 40 % of that, and the body also sets the condition penalty. Low
        /// mileage, price factor and race points, missing key parts and the body penalty then scale
        /// the total, which is rounded to tens.
        /// </summary>
        private float GetSellPrice(bool raw = false)
        {
            float ret = 0f;
            float cond = 0f;
            foreach (VComp comp in parts) {
                float partPrice = comp.price * comp.Modifier;
                switch (comp.Id) {
                    case VComponent.Body:
                        Body body = (Body)comp;
                        if (body != null) {
                            // Penalty from the body: 20 % of lost condition plus 10 % of rust, 10
                            // % of wear and 2 % of dirt, e.g. modifier 0.5, rust 0.2, wear 0.1 and
                            // dirt 0.5 give 0.1 + 0.02 + 0.01 + 0.01 = 0.14, so the price is
                            // multiplied by 0.86. With several Body parts, the last one decides.
                            cond = 0.2f * (1 - comp.Modifier);
                            cond += 0.1f * body.Rust;
                            cond += 0.1f * body.Wear;
                            cond += 0.02f * body.Dirt;
                            ret += partPrice;
                        }
                        break;
                    case VComponent.Motor:
                        ret += partPrice * 0.6f;
                        break;
                    case VComponent.GearBox:
                        ret += partPrice * 0.3f;
                        break;
                    case VComponent.Window:
                        ret += partPrice * 0.4f;
                        break;
                    default:
                        ret += partPrice;
                        break;
                }
            }

            if (stats != null) {
                if (stats.Mileage < 1000f) {
                    // Below 1000 mileage the premium shrinks linearly from 10 % to none, e.g.
                    // mileage 500 gives 1.05 times the total.
                    ret = Mathf.Lerp(ret * 1.1f, ret, stats.Mileage / 1000f);
                }
                if (raw == false) {
                    // Outside raw mode, cars with more than 50 race points skip PriceFactor; race
                    // points then add 1 % each, at most 20 added to the multiplier, e.g. 30 points
                    // multiply by 1.3.
                    ret *= (((stats.RacePoints) > 50f) ? 1f : stats.PriceFactor);
                    ret *= 1f + Mathf.Clamp(stats.RacePoints * 0.01f, 0f, 20f);
                }
            }

            // Missing core parts cut the price: no motor 20 %, no exhaust manifold 5 %, no gearbox
            // 10 %, no differential 10 %, so a car lacking all four keeps 55 %.
            float modifiers = 1f;

            if (motor == null) {
                modifiers -= 0.2f;
            }

            if (Get ("ExhaustManifold") as ExhaustManifold == null) {
                modifiers -= 0.05f;
            }

            if (gearBox == null) {
                modifiers -= 0.1f;
            }

            if (diff == null) {
                modifiers -= 0.1f;
            }

            ret *= modifiers;

            ret *= (1f - cond);
            // Rounded to the nearest 10, e.g. 1234 becomes 1230.
            return Mathf.Round(ret / 10f) * 10f;
        }

        public float Power {
            get {
                if (motor != null) {
                    return motor.ActualHP;
                }
                return 0f;
            }
        }

        public float MaxPower
        {
            get
            {
                if (motor != null)
                {
                    return motor.HP;
                }
                return 0f;
            }
        }

        /// <summary>
        /// Power times the motor's OfflinePower over mass, or power over mass without a motor,
        /// which makes it 0; mass comes from the rigidbody.
        /// </summary>
        public float PerformancePoint {
            get {
                if (motor != null) {
                    return Power * motor.OfflinePower / Mass;
                }
                return Power / Mass;
            }
        }

        public string Model {
            get { return model; }
            set { model = value; }
        }

        public int ModelYear {
            get {
                if (stats != null) {
                    return stats.ModelYear;
                }
                return 0;
            }
        }

        public float Mileage {
            get {
                if (stats != null) {
                    return stats.Mileage;
                }
                return 0;
            }
        }

        public float TopSpeed {
            get {
                if (stats != null) {
                    return stats.TopSpeed;
                }
                return 100f;
            }
        }

        public float CargoMassCapacity {
            get {
                float mass = 0f;
                if (body != null) {
                    mass += body.GetCargoMassCapacity();
                }

                // Body and bed capacities add up; a missing bed, seen as null, adds nothing.
                Bed bed = (Bed)Get("Bed");
                if (bed != null) {
                    mass += bed.GetCargoMassCapacity();
                }

                return mass;
            }
        }

        public float CargoSpaceCapacity {
            get {
                float lwh = 0f;
                if (body != null) {
                    lwh += body.GetCargoSpaceCapacity();
                }

                Bed bed = (Bed)Get("Bed");
                if (bed != null) {
                    lwh += bed.GetCargoSpaceCapacity();
                }

                return lwh;
            }
        }

        public bool IsFrontWheelDrive {
            get { return isFrontWheelDrive; }
        }

        public int NumberOfDrivenWheels {
            get {
                if (diff != null) {
                    return diff.NumberOfDrivenWheels;
                }
                return 0;
            }
        }

        public bool IsRearWheelDrive {
            get {
                if (diff != null) {
                    return diff.rearDrive;
                }
                return false;
            }
        }

		public bool hasInterior {
            get { return body.detailedInterior; }
        }

        public bool IsGrounded {
            get { return isGrounded; }
        }

        public bool IsUpside {
            get { return isUpside; }
        }

        public float SellPrice {
            get { return GetSellPrice(); }
        }

        public float RawSellPrice {
            get { return GetSellPrice(true); }
        }

        public float RacePoints {
            get { 
                if (stats != null) {
                    return stats.RacePoints;
                }
                return 0f;
            }
            set {
                if (stats != null) {
                    stats.RacePoints = value;
                }
            }
        }

        /// <summary>
        /// Full price of every part at new condition, scaled by the Stats price factor; unlike the
        /// sell price, neither condition nor missing parts are taken into account.
        /// </summary>
        public float NewPrice {
            get {
                float ret = 0f;
                foreach (VComp comp in parts) {
                    ret += comp.price;
                }

                ret *= stats.PriceFactor;
                return ret;
            }
        }

        public Vector3 CenterOfMass {
            get { return com; }
        }

        public int Id {
            get { return id; }
        }

        /// <summary>
        /// Also labels the new frame with the driver's name, so Init must have created the frames
        /// before a driver is assigned.
        /// </summary>
        public DirtyRace.Driver Driver {
            get { return driver; }
            set { 
                driver = value;
                if (driver != null) {
                    newFrame.driverName = driver.Name;
                }
            }
        }

        public Vector3 DriverPosition {
            get { 
                if (body != null && body.DriversSeatTransform != null) {
                    return body.DriversSeatTransform.position;
                }
                return Vector3.zero;
            }
        }

        /// <summary>
        /// Fetched lazily from this GameObject, so it is available before Init; Init adds one when
        /// it is missing.
        /// </summary>
        public Rigidbody RigidBody {
            get { 
                if (rigidBody == null) {
                    rigidBody = this.GetComponent<Rigidbody>();
                }
                return rigidBody; 
            }
        }

        public DirtyRace.CameraManager CameraMan {
            get { return cameraMan; }
            set { 
                cameraMan = value;
                if (cameraMan != null) {
                    cameraMan.Car = this;
                }
            }
        }

        public bool HasAirfilter {
            get { return airfilter != null || supercharger != null; }
        }

        public Stats Stats {
            get { return stats; }
        }

        public float SteerAngle {
            get { 
                if (steering != null) {
                    return steering.SteerAngle;
                }
                return 0f;
            }
            set {
                if (steering != null) {
                    steering.SteerAngle = value;
                }
            }
        }

        /// <summary>
        /// Fraction of the steering's maximum angle, e.g. 15 degrees of a 30 degree maximum gives
        /// 0.5.
        /// </summary>
        public float leftSteerAngle {
            get {
                if (steering != null) {
                    float ans = steering.leftWheelAngle / steering.maxAngle;
                    return ans;
                }
                return 0f;
            }
        }

        public float rightSteerAngle {
            get {
                if (steering != null) {
                    float ans = steering.rightWheelAngle / steering.maxAngle;
                    return ans;
                }
                return 0f;
            }
        }

        /// <summary>
        /// Reads true when either direction is allowed; writing sets both flags to the same value.
        /// </summary>
        public bool ShiftAllowed {
            get { return shiftDownAllowed || shiftUpAllowed; }
            set { shiftUpAllowed = value; shiftDownAllowed = value; }
        }

        /// <summary>
        /// Reports parking when there is no AI component at all.
        /// </summary>
        public bool isParking
        {
            get
            {
                if (ai != null)
                {
                    return ai.Mode == AIMode.Parking;
                }
                return true;
            }
        }

        /// <summary>
        /// Reads 0 until Init has succeeded, even when a motor exists.
        /// </summary>
        public float RPM {
            get {
                if (inited && motor != null) {
                    return motor.RPM;
                }
                else {
                    return 0f;
                }
            }
        }

        public float RPMGearBox {
            get {
                if (gearBox != null) {
                    return gearBox.RPM;
                }
                else {
                    return 0f;
                }              
            }
        }

        /// <summary>
        /// Reads the gear recorded in the previous frame, while writing sets the gearbox and
        /// records its resulting gear in the new frame, so a value written now is read back only
        /// after the next frame swap.
        /// </summary>
        public int Gear {
            get { return oldFrame.gear; }
            set {
                if (gearBox != null) {
                    gearBox.Gear = value;
                    newFrame.gear = gearBox.Gear;
                }
            }
        }

        public bool IsMotorRunning {
            get {
                if (motor != null) {
                    return motor.IsRunning;
                }
                return false;
            }
        }

        /// <summary>
        /// Writing also records the switch in the new frame, which Init must have created.
        /// </summary>
        public bool Ignition {
            get {
                if (ignition != null) {
                    return ignition.IsOn;
                }
                return false;
            }
            set {
                if (ignition != null) {
                    ignition.IsOn = value;
                }
                newFrame.switchIgnition = value;
            }
        }

        public bool UseOutline
        {
            get
            {
                return useOutline;
            }
            set
            {
                useOutline = value;
                for (int i = 0; i < parts.Count; ++i)
                {
                    parts[i].UseOutline = useOutline;
                }
            }
        }

        /// <summary>
        /// Switching modes makes every child rigidbody kinematic while editing and dynamic
        /// otherwise, shows each part according to its visual mode, turns on trigger colliders for
        /// every part except the body and tow in edit mode, updates empty mount nodes and announces
        /// the mode to the UI and the components.
        /// </summary>
        public MechanicMode EditMode {
            get { return editMode; }
            set {
                editMode = value;

                Rigidbody[] bodies = gameObject.GetComponentsInChildren<Rigidbody>();

                foreach(Rigidbody body in bodies) {
                    body.isKinematic = (editMode == MechanicMode.Editing);
                }

                foreach (VComp comp in parts)
                {
                    switch (comp.visualMode)
                    {
                        case (VMode.None):
                            comp.Visible3D = false;
                            break;
                        case (VMode.All):
                            comp.Visible3D = true;
                            break;
                        case (VMode.Edit):
                            comp.Visible3D = (editMode == MechanicMode.Editing);
                            break;
                        case (VMode.Drive):
                            comp.Visible3D = (editMode == MechanicMode.Normal);
                            break;
                    }

                    if (comp.Id != VComponent.Body && comp.Id != VComponent.Tow)
                    {
                        comp.EnableTriggerColliders(editMode == MechanicMode.Editing);
                    }
                }

                UpdateEmptyNodeVisibility();

                GM.Instance.Event(GameEventType.UI, "NewMechanicMode", editMode.ToString());
                Event(UpdateCommand.InternalCommand, 13f);
            }
        }

        public bool cockpitCam {
            get { return _cockpitCam; }
            set { _cockpitCam = value; }
        }

        /// <summary>
        /// Writing true runs a full Init and writing false runs Deinit; a true write can still
        /// leave Inited false when Init fails.
        /// </summary>
        public bool Inited {
            get { return inited; }
            set {
                if (value) {
                    Init();
                }
                else {
                    Deinit();
                }
            }
        }

        /// <summary>
        /// Without an AI component the mode reads None and writes are ignored. Changing to Stop or
        /// Parking switches the ignition off first when it is on.
        /// </summary>
        public AIMode AiMode {
            get { 
                if (ai != null) {
                    return ai.Mode;
                }

                return AIMode.None;
            }
            set {
                if (ai != null) {
                    if (ai.Mode != value)
                        if (Ignition) {
                            if (value == AIMode.Stop || value == AIMode.Parking) {
                                Ignition = false;
                            }
                        }

                    ai.Mode = value;
                }
            }
        }

        /// <summary>
        /// Rebuilds everything the car needs from its current parts: frames, AI, rigidbody, cached
        /// part references, wheel lists, air capacity, drag and mass. The Frame part is required;
        /// without it, or when any step throws, inited stays false. Parts are initialised in one
        /// sort order and post-initialised in another, and inited only becomes true when the
        /// cockpit animator re-initialises.
        /// </summary>
        public void Init()
        {
            try {
                inited = false;
#region kozmetikhiba
                if (frames[0] != null) {
                    frames[0].Clear();
                }
                else {
                    frames[0] = new VFrame();
                }

                if (frames[1] != null) {
                    frames[1].Clear();
                }
                else {
                    frames[1] = new VFrame();
                }
#endregion

                // oldFrame is slot 0 and newFrame slot 1 with frameIdx 1, so the first FixedUpdate
                // turns this newFrame into oldFrame and writes into slot 0 with counter 2.
                oldFrame = frames[0]; 
                newFrame = frames[1];
                newFrame.frameCounter = 1;
                frameIdx = 1;

                ClearTempSaves();

                oldFrame.carName = Name;
                newFrame.driverName = (driver != null) ? driver.Name : "N/A";
                collisions.Clear();

                GetAI(true);

                // Created only if the GameObject has none; a new one starts kinematic in edit mode
                // and interpolated. The drag set here is replaced further down by the parts' drag.
                if ( RigidBody == null ) {
                    rigidBody = this.gameObject.AddComponent<Rigidbody>();
                    rigidBody.isKinematic = editMode == MechanicMode.Editing;
                    rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
                    rigidBody.angularDrag = 1f;
                    rigidBody.drag = 0.001f;
                }

                frame = (Frame)Get("Frame");
                if ( frame == null ) {
                    inited = false;
                    return;
                }
                carBrand = frame.Brand.ToString();
                motor = (Motor)Get("Motor");
                ignition = (Ignition)Get("Ignition");
                gearBox = (GearBox)Get("GearBox");
                diff = (DifferentialBox)Get("DifferentialBox");
                steering = (Steering)Get("Steering");
                stats = (Stats)Get("Stats");
                body = (Body)Get("Body");
                tow = (Tow)Get("Tow");
                towCar = null;
                oil = (Oil)Get("Oil");
                fuel = (Fuel)Get("Fuel");
                supercharger = (Supercharger)Get("Supercharger");
                airfilter = (AirFilter)Get("AirFilter");
                clutchPlate = (Clutch)Get("Clutch");
                water = (Water)Get("Water");
                radiator = (Radiator)Get("Radiator");

                suspensions = new List<Suspension>();
                maxBrakePower = 0f;
                brakes = new List<Brake>();
                tires = new List<Tire>();
                rearTires = new List<Tire>();
                frontTires = new List<Tire>();

                // Each corner is scanned by its mount name; tires and brakes are only looked up
                // where a suspension was found, so a corner without suspension contributes
                // nothing.
                string[] wheels = new string[4] { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" };
                for (int i = 0; i < wheels.Length; i++) {
                    Suspension s = (Suspension)Get("Suspension", wheels[i]);
                    if (s != null) {
                        suspensions.Add(s);
                        Tire t = (Tire)Get("Tire", wheels[i]);
                        if (t != null) {
                            tires.Add(t);
                            if (wheels[i].EndsWith("RL") || wheels[i].EndsWith("RR")) {
                                rearTires.Add(t);
                            }
                            else {
                                frontTires.Add(t);
                            }
                        }
                        Brake b = (Brake)Get("Brake", wheels[i]);
                        if (b != null) {
                            brakes.Add(b);
                            maxBrakePower += b.brakePower;
                        }
                    }
                }

                if (rearTires != null && rearTires.Count > 0 && rearTires[0] != null) {
                    tireType = rearTires[0].Type;
                }
                else {
                    tireType = Tire.TireType.street;
                }

                isFrontWheelDrive = (diff != null) ? diff.frontDrive : false;

                if (body != null) {
                    front = VFactory.FindChild(body.transform, "front_collider");
                    length = body.length;
                    width = body.width;
                    height = body.height;

                    hookingSpot = null;
                    frontHookingSpot = VFactory.FindChild(body.transform, "FrontHookingSpot");
                    rearHookingSpot = VFactory.FindChild(body.transform, "RearHookingSpot");
                    leftHookingSpot = VFactory.FindChild(body.transform, "LeftHookingSpot");
                    rightHookingSpot = VFactory.FindChild(body.transform, "RightHookingSpot");
                }

                // A motor without oil gets a new empty oil part attached to its oil mount and
                // registered, so it is in the list before the parts are initialised below.
                if (motor != null) {
                    Oil oil = (Oil)Get("Oil");
                    if (oil == null) {
                        oil = (Oil)VFactory.Instance.CreatePart("Oil", "Oil", "NicoOil");
                        if (oil != null) {
                            oil.Amount = 0f;
                            oil.Attach(motor.serial, "OilMount");
                            Register(oil);
                        }
                    }
                }

                dashHeight = 0;
                Dashboard dash = (Dashboard)Get("Dashboard");
                if (dash != null) {
                    foreach (Transform child in dash.transform) {
                        if (child.name == "2D") {
                            RectTransform canvas = child.GetChild(0).GetComponent<RectTransform>();
                            if (canvas != null) {
                                // Canvas height in its own units times its vertical scale, e.g.
                                // 200 at scale 0.5 gives 100; racing dashboards add a further 266.
                                dashHeight = canvas.sizeDelta.y * canvas.localScale.y;
                                if (dash.type == Dashboard.DashboardType.Racing) {
                                    dashHeight += 266f;
                                }
                            }
                        }
                    }
                }

                // Only the first Init fixes the default centre of mass; later calls keep com and
                // defCom as they are.
                if (firstInit) {
                    defCom = new Vector3(frame.CenterOfMass.x + frame.CenterOfWheelbase.x, 
                        frame.CenterOfMass.y + frame.CenterOfWheelbase.y, 
                        frame.CenterOfMass.z + frame.CenterOfWheelbase.z);
                    com = new Vector3(defCom.x, defCom.y, defCom.z);
                }

                SetWeight(true);

                float ddrag = 0f;
                maxAvailableCFM = 0f;
                // Each part initialises first, then its air intake CFM and drag are added up, e.g.
                // two intakes of 150 give 300 available.
                parts.Sort(new VCompComparer(false, false));
                foreach (VComp t in parts) {
                    t.Init();
                    IAirIntake airIntake = t as IAirIntake;
                    if (airIntake != null)
                    {
                        maxAvailableCFM += airIntake.CFM;
                    }
                    IAirDrag airDrag = t as IAirDrag;
                    if (airDrag != null) {
                        ddrag += airDrag.Drag;
                    }
                }
                parts.Sort(new VCompComparer(true, false));
                foreach (VComp component in parts) {
                    component.PostInit();
                }

                parts.Sort(new VCompComparer(false, false));

                if (motor != null) {
                    maxTorque = motor.MaxTorque;
                }

                if (rigidBody != null) {
                    // Body drag is 80 % of the summed part drag times the global aerodynamic
                    // factor, e.g. drag 0.5 with factor 1 gives 0.4.
                    rigidBody.drag = ddrag * 0.8f * VFactory.aerodynamicFactor;
                }

                carCockPitAnimator = gameObject.GetComponent<CarCockPitAnimator>();

                if (carCockPitAnimator == null) {
                    carCockPitAnimator = gameObject.AddComponent<CarCockPitAnimator>();
                }

                // Whether the car counts as initialised depends on the cockpit animator's result,
                // even when everything above succeeded.
                inited = carCockPitAnimator.ReInitialize();

                firstInit = false;
                // Fills the fresh newFrame with the current inputs, so the first tick's oldFrame
                // already holds them.
                UpdateFrame(newFrame);
            }

#region kozmetikhiba
            catch (Exception) {
                inited = false;
                firstInit = false;
            }
#endregion
        }

        /// <summary>
        /// Marks every part uninitialised and drops queued damage; frames and cached references
        /// stay as they are.
        /// </summary>
        private void Deinit()
        {
            if (parts != null) {
                foreach (VComp comp in parts) {
                    comp.Inited = false;
                }
            }

            inited = false;
            collisions.Clear();
        }

        /// <summary>
        /// Height the body must be lifted so every wheel reaches its target: for each suspension,
        /// its current height with tire minus the distance from its target top to the body's
        /// FrameLevel point, keeping the largest. Never below 0, and 0 when there is no body or
        /// FrameLevel.
        /// </summary>
        public float GetRideHeight()
        {
            float baseHeight = 0f;
            if (body != null) {
                Transform frameLevel = VFactory.FindChild(body.transform, "FrameLevel");
                if (frameLevel != null) {

                    float frameLevelYPos = frameLevel.position.y;

                    foreach (Suspension susp in suspensions) {
                        if (susp != null) {

                            float currentHeight = susp.GetHeightWithTire();
                            float targetHeightDifference = susp.targetTopY - frameLevelYPos;

                            baseHeight = Mathf.Max(baseHeight, currentHeight - targetHeightDifference);
                        }
                    }
                }
            }
            return baseHeight;
        }

        /// <summary>
        /// Teleports the car: motion is stopped, skid marks closed, then the car is placed and
        /// raised so its bottom sits on the highest ground under its origin and wheels. E.g. ground
        /// 10, ride height 0.3 and bottom offset 0.1 give y = 10.2. Without a body only the motion
        /// is stopped.
        /// </summary>
        public void SetPosition(Vector3 position, Quaternion rotation, float minRideHeight = 0f)
        {
            RemoveForces();
            if (body != null) {
                for (int i = 0; i < tires.Count; i++) {
                    tires[i].CloseSkidmark();
                }
                transform.position = position;
                transform.rotation = rotation;

                float groundHeight = GetGroundLevel();

                float rideHeight = Mathf.Clamp(GetRideHeight(), minRideHeight, float.MaxValue);

                //Ensure the car spawns in such way that the bottom of the chassis is on the ground.
                //If the ride height is below the minimum set, then we need to use the minimum instead.
                transform.position = new Vector3(position.x, (groundHeight + rideHeight) - body.bottomOffset, position.z);

                Event(UpdateCommand.InternalCommand, 11f);
            }
        }

        /// <summary>
        /// Highest ground height under the car's origin and each wheel collider, so the car is
        /// lifted clear of the tallest point.
        /// </summary>
        private float GetGroundLevel()
        {
            var wheelColliders = gameObject.GetComponentsInChildren<WheelCollider>();

            float levelHeight = float.MinValue;

            levelHeight = Mathf.Max(GetGroundHeight(this.transform.position), levelHeight);

            if (wheelColliders != null)
            {
                foreach (var w in wheelColliders)
                {
                    levelHeight = Mathf.Max(GetGroundHeight(w.transform.position), levelHeight);
                }
            }

            return levelHeight;
        }

        /// <summary>
        /// Uses the first active terrain whose XZ extent contains the point, adding the terrain's
        /// own height to the sampled height; outside every terrain the point's own y is returned.
        /// </summary>
        public float GetGroundHeight(Vector3 pos)
        {
            foreach (Terrain activeTerrain in Terrain.activeTerrains)
            {
                // A unit-thick box at y 0 covering the terrain's area; the tested point is also
                // put at y 0, so only x and z decide.
                Vector3 terrainSize = new Vector3(activeTerrain.terrainData.size.x, 1, activeTerrain.terrainData.size.z);

                Vector3 worldPos = new Vector3(activeTerrain.transform.position.x + terrainSize.x / 2, 
                    0, activeTerrain.transform.position.z + terrainSize.z / 2);

                Bounds bounds = new Bounds(worldPos, terrainSize);

                if (bounds.Contains(new Vector3(pos.x, 0, pos.z)))
                {
                    return activeTerrain.SampleHeight (pos) + activeTerrain.transform.position.y;
                }
            }
            return pos.y;
        }

        void SetDashVisibility ()
        {
#region kozmetikhiba
            Dashboard dash = (Dashboard)Get("Dashboard", "Root");
            if (dash != null) {
                // Mode value 0 to 3: 2 for the canvas plus 1 for the mesh, e.g. both on gives 3.
                int  dm = dashCanvas ? 2 : 0;
                dm += dashMesh ? 1 : 0;
                dash.DashMode = (Dashboard.Mode)dm;
            }
#endregion
        }

        /// <summary>
        /// Caches the CarAI on this GameObject, adding one if absent; force re-reads the component
        /// even when one is cached.
        /// </summary>
        public CarAI GetAI(bool force = false)
        {
            if (ai == null || force) {
                ai = gameObject.GetComponent<CarAI>();
                if (ai == null) {
                    ai = gameObject.AddComponent<CarAI>();
                }
            }
            return ai;
        }

        public override string ToString()
        {
            return Name;
        }

        public string InfoString()
        {
            return string.Format("---------INFO---------\nName: {0}\nOwner: {1}\nDriver: {2}\nAiMode: {3}\nIgnition:{4}\nEngine:{5}", ToString(), Owner, 
                (driver != null) ? driver.Name : "N/A", AiMode.ToString(), Ignition, IsMotorRunning);
        }

        /// <summary>
        /// Rolls the car back to the SaveTemp snapshot: frames cleared, game time restored when a
        /// snapshot exists, and every part with a serial reset with its saved props, or with null
        /// when there is no snapshot. A part missing from the snapshot throws on the dictionary
        /// lookup and is skipped.
        /// </summary>
        public void Reset()
        {
            if (oldFrame != null) {
                oldFrame.Clear();
            }
            if (newFrame != null) {
                newFrame.Clear();
            }
            if (tempSave != null && timeOfLastSave != 0f) {
                GM.Instance.Time = timeOfLastSave;
            }

            foreach (VComp comp in parts) {
                if (comp.serial != 0) {
                    try {
                        VProp p = tempSave != null ? tempSave[comp.serial] : null;
                        comp.Reset(p);
                    }
                    catch (Exception) {}
                }
            }

        }

        /// <summary>
        /// Amounts of 0 or less fill the tank; larger amounts are capped at capacity, e.g. 80 into
        /// a 50 tank gives 50.
        /// </summary>
        public void Refuel(int amount = 0)
        {
            //in liters
            Fuel fuel = (Fuel)Get("Fuel");
            if (fuel != null) {
                float refuelAmount = amount > 0 ? amount : fuel.maxAmount;
                fuel.Amount = refuelAmount > fuel.maxAmount ? fuel.maxAmount : refuelAmount;
            }
        }

        public void ClearTempSaves()
        {
            tempSave = null;
            timeOfLastSave = 0f;
        }

        /// <summary>
        /// Records the game time and each part's props by serial; empty placeholders (serial 0) are
        /// left out and a duplicate serial keeps the first entry.
        /// </summary>
        public void SaveTemp()
        {
            timeOfLastSave = GM.Instance.Time;
            tempSave = new Dictionary<int, VProp>();
            foreach (VComp comp in parts) {
                if (comp.serial != 0) {
                    try {
                        tempSave.Add(comp.serial, comp.GetProp());
                    }
                    catch (Exception) {

                    }
                }
            }
        }

        /// <summary>
        /// Splits the game clock into a 12-hour reading: minutes from the fraction, e.g. 14.25
        /// gives 15, and hours otherwise, e.g. 14.25 gives 2.25.
        /// </summary>
        public float GetClock(bool minutes = false)
        {
            float clock = 0f;
            float baseClock = GM.Instance.Clock;

            if (minutes) {
                clock = (baseClock % 1) * 60;
            }
            else {
                clock = baseClock >= 12f ? baseClock - 12f : baseClock;
            }

            return clock;
        }

        /// <summary>
        /// Below 1 km/h or with dynamic COM off, the centre of mass returns to its default;
        /// otherwise the current gForce is applied as a force at the centre of mass.
        /// </summary>
        private void SetCenterOfMass()
        {
            if (speed < 1f || !dynamicCOM) {
                com = defCom;
                rigidBody.centerOfMass = com;
            }
            else {
                rigidBody.centerOfMass = com;
                rigidBody.AddForceAtPosition(gForce, com);
            }
        }

        /// <summary>
        /// Requires a towing car with a tow part and all four hooking spots on this body. The spot
        /// matching the tow's hook position anchors a joint with all three linear axes locked to
        /// the towing car's rigidbody, and the car switches to Towed. When the hook position gives
        /// no spot, the car goes to TowWait and false comes back.
        /// </summary>
        public bool AttachHook(CarLogic towingCar) 
        {
            if (towingCar == null || towingCar.tow == null || frontHookingSpot == null || rearHookingSpot == null ||
                rightHookingSpot == null || leftHookingSpot == null) {
                return false;
            }
            
            towCar = towingCar;
            switch (towCar.tow.hookPosition) {
                case (Tow.HookPosition.FRONT):
                    hookingSpot = frontHookingSpot;
                    break;
                case (Tow.HookPosition.REAR):
                    hookingSpot = rearHookingSpot;
                    break;
                case (Tow.HookPosition.LEFT):
                    hookingSpot = leftHookingSpot;
                    break;
                case (Tow.HookPosition.RIGHT):
                    hookingSpot = rightHookingSpot;
                    break;
                case (Tow.HookPosition.NONE):
                    hookingSpot = null;
                    break;
            }
            hookJoint = this.gameObject.AddComponent<ConfigurableJoint>();
            if (hookJoint != null && hookingSpot != null) {
                hookJoint.connectedBody = towCar.RigidBody;
                hookJoint.xMotion = ConfigurableJointMotion.Locked;
                hookJoint.yMotion = ConfigurableJointMotion.Locked;
                hookJoint.zMotion = ConfigurableJointMotion.Locked;

                hookJoint.autoConfigureConnectedAnchor = true;
                hookJoint.anchor = transform.InverseTransformPoint(hookingSpot.position);
                hookJoint.axis = new Vector3(1f, 1f, 1f);
                hookJoint.secondaryAxis = new Vector3(1f, 1f, 1f);

                AiMode = AIMode.Towed;
                GM.Instance.Event(GameEventType.GAME, "hook_attached");
                return true;
            }
            else 
            {
                towCar = null;
                AiMode = AIMode.TowWait;
                hookingSpot = null;
                return false;
            }
        }

        /// <summary>
        /// Only acts when a joint exists: the car waits for a tow again, the towing car's tow is
        /// set back to empty, and the joint is destroyed.
        /// </summary>
        public bool DetachHook()
        {
            if (hookJoint != null) {
                hookingSpot = null;
                AiMode = AIMode.TowWait;
                if (towCar != null) {
                    towCar.DetachCar();
                    towCar = null;
                }
                Destroy(hookJoint);
                GM.Instance.Event(GameEventType.GAME, "hook_detached");
                return true;
            }
            else {
                return false;
            }
        }

        public void DetachCar() {

            if (tow != null) {

                tow.CurrentState = Tow.State.EMPTY;
            }
        }

        /// <summary>
        /// Toggles: hooks a car when not towing and the tow reports something towable, marking
        /// towing only when the hook succeeds; otherwise releases the towed car.
        /// </summary>
        public void OperateTow()
        {
            if (tow == null) {
                return;
            }

            if (towing == false && tow.IsTowable()) {

                if (tow.HookCar() == true) { 
                    towing = true;
                }
            }
            else if (towing == true)
            {
                tow.ReleaseCar();
                towing = false;
            }   
        }

        public void ResetTireTemperature() {
            foreach (Tire tire in tires) {
                tire.ResetTemperature();
            }
        }

        /// <summary>
        /// A temperature of 0 means a default per tire type: street 60, slick and drag 75, offroad
        /// 50; any other value is applied to every tire.
        /// </summary>
        public void WarmpupTire(float temperature = 0f) {
            float temp = temperature;
            if (tires != null && tires.Count > 0) {
                foreach (Tire tire in tires) {
                    if (temperature == 0f) {
                        switch (tire.Type) {
                            case Tire.TireType.street:
                                temp = 60f;
                                break;
                            case Tire.TireType.slick:
                            case Tire.TireType.drag:
                                temp = 75f;
                                break;
                            case Tire.TireType.offroad:
                                temp = 50f;
                                break;
                        }
                    }
                    tire.SurfaceTemperature = temp;
                }
            }
        }

        public AudioListener GetAudioListener() {

            Camera camera = CameraManager.Instance.ActiveCamera;

            if (camera != null) {

                AudioListener listner = camera.gameObject.GetComponent<AudioListener>();
                return listner;
            }

            return null;
        }

        /// <summary>
        /// Sets motor and coolant to the same temperature; missing parts are skipped.
        /// </summary>
        public void WarmupMotor(float temperature = 80f) {
            if (motor != null) {
                motor.temperature = temperature;
            }
            if (water != null) {
                water.temperature = temperature;
            }
        }

        public void WarmupBrakes(float temperature = 65f) {
            if (brakes != null) {
                foreach (Brake b in brakes) {
                    b.Temperature = temperature;
                }
            }
        }

        /// <summary>
        /// Sets motor, radiator, coolant and oil to one temperature, skipping any that are missing.
        /// </summary>
        public void SetTemperature(float newTemp) {

            if (motor != null) {
                motor.temperature = newTemp;
            }
            if (radiator != null) {
                radiator.temperature = newTemp;
            }
            if (water != null) {
                water.temperature = newTemp;
            }
            if (oil != null) {
                oil.temperature = newTemp;
            }
        }

        /// <summary>
        /// Linear scan of the part list by serial.
        /// </summary>
        public bool HasSerial(int serial) {
            foreach (VComp comp in parts) {
                if (comp.serial == serial) {
                    return true;
                }
            }
            return false;
        }

        public void SetEngineSfxQuality(EngineSfxQuality quality) {
            if (motor != null) {
                motor.SfxQuality = quality;
            }
        }

        /// <summary>
        /// Shows every empty mount node only while editing.
        /// </summary>
        public void UpdateEmptyNodeVisibility()
        {
            foreach (EmptyNode component in GetComponentsInChildren<EmptyNode>(true))
            {
                component.gameObject.SetActive(editMode == MechanicMode.Editing);
            }
        }

        /// <summary>
        /// In edit mode, shows only the empty mount nodes that a part in storage could fill and
        /// that installed parts do not block; outside edit mode, all are hidden. Nodes without a
        /// parent are left as they are.
        /// </summary>
        public void UpdateEmptyNodeVisibility(ref List<VComp> storage)
        {
            EmptyNode[] emptyNodes = GetComponentsInChildren<EmptyNode>(true);

            // Update node visibility based on component type when we're switching to edit mode.
            if (editMode == MechanicMode.Editing) {

                HashSet<string> mountNamesToRemove = new HashSet<string>();

                bool hasHornComp = false;
                bool hasWingComp = false;
                bool hasCoverComp = false;
                bool hasIntercoolerComp = false;
                bool hasAirIntakeComp = false;
                bool hasStagePipeComp = false;
                bool hasTowComp = false;
                bool hasFrontMount = false;
                bool hasHoodMount = false;
                bool hasRoofMount = false;

                // Determine the point types it can mount on.
                foreach (VComp vComp in storage)
                {
                    // The storage list decides which optional mount kinds are useful; race lights
                    // count for the front, hood or roof mount according to their mount position.
                    switch (vComp.Id)
                    {
                        case VComponent.Horn:
                            hasHornComp = true;
                            break;
                        case VComponent.Wing:
                            hasWingComp = true;
                            break;
                        case VComponent.Cover:
                            hasCoverComp = true;
                            break;
                        case VComponent.Intercooler:
                            hasIntercoolerComp = true;
                            break;
                        case VComponent.AirIntake:
                            hasAirIntakeComp = true;
                            break;
                        case VComponent.StagePipe:
                            hasStagePipeComp = true;
                            break;
                        case VComponent.Tow:
                            hasTowComp = true;
                            break;
                        case VComponent.RaceLight:
                            if (vComp.mountPosition == VComp.MountPosition.Front) {
                                hasFrontMount = true;
                            }
                            else if (vComp.mountPosition == VComp.MountPosition.Hood) {
                                hasHoodMount = true;
                            }
                            else if (vComp.mountPosition == VComp.MountPosition.Roof) {
                                hasRoofMount = true;
                            }
                            break;
                    }
                }

                // Determine the mounts to remove based on the component types.
                if (!hasFrontMount)
                {
                    mountNamesToRemove.Add("RaceLightMountF");
                }

                if (!hasHoodMount)
                {
                    mountNamesToRemove.Add("RaceLightHoodMount");
                }

                if (!hasRoofMount)
                {
                    mountNamesToRemove.Add("RaceLightRoofMount");
                }

                if (!hasHornComp)
                {
                    mountNamesToRemove.Add("HornMount");
                }

                if (!hasWingComp)
                {
                    mountNamesToRemove.Add("WingMount");
                }

                if (!hasCoverComp)
                {
                    mountNamesToRemove.Add("CoverMount");
                }

                if (!hasIntercoolerComp)
                {
                    mountNamesToRemove.Add("IntercoolerMount");
                }

                if (!hasAirIntakeComp)
                {
                    mountNamesToRemove.Add("AirIntakeHoodMount");
                    mountNamesToRemove.Add("AirIntakeRoofMount");
                }

                if (!hasStagePipeComp)
                {
                    mountNamesToRemove.Add("StagePipeMount");
                }

                if (!hasTowComp)
                {
                    mountNamesToRemove.Add("TowMount");
                }

                // Mounts blocked by the parts already on the car.
                foreach (VComp comp in parts)
                {
                    // A supercharger with any layout other than Low blocks the hood air intake
                    // mount.
                    if (comp.Id == VComponent.Supercharger) {
                        Supercharger charger = (Supercharger)comp;
                        if (charger.layout != Supercharger.LayoutType.Low) {
                            mountNamesToRemove.Add("AirIntakeHoodMount");
                        }
                    }
                    else if (comp.Id == VComponent.RaceLight && ((RaceLight)comp).hoodFrontIncompatible) {
                        // A race light flagged incompatible with the other front position blocks
                        // it: on the front it closes the hood mount, on the hood it closes the
                        // front mount.
                        if (comp.mountPosition == VComp.MountPosition.Front) {
                            mountNamesToRemove.Add("RaceLightHoodMount");
                        }
                        if (comp.mountPosition == VComp.MountPosition.Hood) {
                            mountNamesToRemove.Add("RaceLightMountF");
                        }
                    }
                }

                // Enable/disable EmptyNode GameObjects.
                foreach (EmptyNode emptyNode in emptyNodes)
                {
                    if (emptyNode.transform.parent != null) {
                        string parentName = emptyNode.transform.parent.name;

                        // Nodes under these mounts, and under any mount starting with
                        // SupplementaryTailLightMount or RaceLight, are flagged optional.
                        if (parentName == "HornMount" ||
                            parentName == "WingMount" ||
                            parentName == "CoverMount" ||
                            parentName == "AirIntakeRoofMount" ||
                            parentName == "AirIntakeHoodMount" ||
                            parentName == "DashboardMount" ||
                            parentName == "IntercoolerMount" ||
                            parentName == "StagePipeMount" ||
                            parentName == "TowMount" ||
                            parentName.StartsWith("SupplementaryTailLightMount") ||
                            parentName.StartsWith("RaceLight")
                        ) {
                            emptyNode.IsOptional = true;
                        }

                        // A node is active unless its parent mount was put on the removal list
                        // above.
                        emptyNode.gameObject.SetActive(!mountNamesToRemove.Contains(parentName));
                    }
                }
            }
            else {
                foreach (EmptyNode node in emptyNodes) {
                    node.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Releases the lists and cached references and then asks Unity to unload assets no longer
        /// referenced.
        /// </summary>
        void OnDestroy()
        {
            if (parts != null) {
                parts.Clear();
                parts = null;
            }
            if (tires != null) {
                tires.Clear();
                tires = null;
            }
            if (suspensions != null) {
                suspensions.Clear();
                suspensions = null;
            }
            ai = null;
            body = null;
            oil = null;
            Resources.UnloadUnusedAssets();
        }

    }
}
