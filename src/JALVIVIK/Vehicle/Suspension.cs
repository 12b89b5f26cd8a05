/*
 * Simulates and draws one wheel's suspension and its sway-bar link. Suspension.Init works out side
 * and axle from the parent's name and finds the Hub, Rim and Tire below it, the SwayBar above its
 * "SuspensionTarget" child, the opposite wheel and both anti-roll bars. It then configures a
 * WheelCollider, and SetForces and SetSuspension push spring, damper and force-application values
 * into it. Each frame UpdateSuspension reads the collider's pose to drive travel, wear input, bump
 * and creak sounds and the Top/Bottom/Spring meshes, while FixedUpdate applies wear and
 * steering-dependent camber. SwayBar independently aims and stretches its own mesh toward a
 * car-level target.
 */
namespace JALVIVIK.Vehicle
{
    using System;
    using UnityEngine;

    public class Suspension : VComp
    {
        /// <summary>
        /// Local transforms of the Top, Bottom, Spring and piston parts, captured on the first Init
        /// only (guarded by initialPositionSaved) and written back by RestoreInitialTransform by
        /// child name.
        /// </summary>
        private UnityEngine.Vector3 initialTopPosition = UnityEngine.Vector3.zero;
        private UnityEngine.Quaternion initialTopRotation = UnityEngine.Quaternion.identity;
        private UnityEngine.Vector3 initialTopScale = UnityEngine.Vector3.zero;
        private UnityEngine.Vector3 initialBottomPosition = UnityEngine.Vector3.zero;
        private UnityEngine.Quaternion initialBottomRotation = UnityEngine.Quaternion.identity;
        private UnityEngine.Vector3 initialBottomScale = UnityEngine.Vector3.zero;
        private UnityEngine.Vector3 initialSpringPosition = UnityEngine.Vector3.zero;
        private UnityEngine.Quaternion initialSpringRotation = UnityEngine.Quaternion.identity;
        private UnityEngine.Vector3 initialSpringScale = UnityEngine.Vector3.zero;
        private UnityEngine.Vector3 initialPistonPosition = UnityEngine.Vector3.zero;
        private UnityEngine.Quaternion initialPistonRotation = UnityEngine.Quaternion.identity;
        private UnityEngine.Vector3 initialPistonScale = UnityEngine.Vector3.zero;
        /// <summary>
        /// Visual hub carrier; UpdateSuspension moves it to the collider's world wheel position
        /// every update.
        /// </summary>
        public GameObject hubMount;
        public AudioSource creakSFX;
        private AudioClip creaksfxClip;
        public float creakSfxOwnVolume;
        private AudioLowPassFilter creakLowPassFilter;
        public AudioSource bumpSFX;
        public float bumpSfxOwnVolume;
        private AudioLowPassFilter bumpLowPassFilter;
        /// <summary>
        /// Scale applied to the Top and Bottom meshes on the front-left wheel only; every other
        /// wheel gets Vector3.one.
        /// </summary>
        public Vector3 mirroringScale = Vector3.one;
        public WheelCollider wheel;
        [HideInInspector]
        public bool isLeft = true;
        [HideInInspector]
        public float travel;
        /// <summary>
        /// travel divided by travelDistance; FixedUpdate compares it with prevTravelRatio to derive
        /// wear.
        /// </summary>
        public float travelRatio;
        private float prevTravelRatio;
        /// <summary>
        /// This wheel's travel divided by the opposite wheel's travel on the same axle; SetForces
        /// resets it to zero.
        /// </summary>
        public float travelAxisRatio;
        [HideInInspector]
        public bool isFront = true;
        public float toeIn = 1f;
        public float camber = 1f;
        public float caster = 1f;
        [SerializeField]
        private float damper = 4500f;
        [SerializeField]
        private float spring = 35000f;
        [SerializeField]
        private float targetPosition = 0.5f;
        [SerializeField]
        private float travelDistance = 0.22f;
        /// <summary>
        /// Serialized starting value, which SetForces overwrites with a computed distance; the
        /// untouched value lives in defForceAppPointDistance.
        /// </summary>
        [SerializeField]
        private float forceAppPointDistance = 0.25f;
        public float comRealHeight;
        private UnityEngine.Vector3 hubPos;
        private bool creak;
        private float creakDampeningFactor = 0.27f;
        private bool bump;
        private float bumpDampeningFactor = 0.27f;
        /// <summary>
        /// Ground-hit force above which the bump sound fires; scaled from car mass in Init.
        /// </summary>
        private float bumpLimit;
        private bool grounded;
        [HideInInspector]
        public float targetTopY;
        private GameObject springObj;
        private GameObject topObj;
        private MeshFilter topObjMeshFilter;
        private GameObject bottomObj;
        private MeshFilter bottomObjMeshFilter;
        public const float MAX_SPRING = 300000f;
        private Transform targetPointTop;
        private Transform targetPointBottom;
        private Transform springDiscTop;
        private Transform springDiscBottom;
        /// <summary>
        /// Length of the spring mesh along z; the spring's z scale is the disc-to-disc distance
        /// divided by this.
        /// </summary>
        private float springOriginalLength;
        public SwayBar targetSwaybar;
        /// <summary>
        /// Makes the hub-position capture and the left-side 180° hub rotation happen once per
        /// attach; Detach clears it.
        /// </summary>
        private bool reInit;
        private float defWheelRadius;
        private Hub hub;
        private SwayBar swayBar;
        [SerializeField]
        private Tire tireR;
        private Tire tireL;
        private Tire tire;
        private Rim rim;
        private float defForceAppPointDistance;
        private float defSpring;
        private string axisType;
        private string wheeltype;
        private WheelHit hit;
        private UnityEngine.Vector3 wheelpos;
        public Quaternion wheelrot;
        private bool initialPositionSaved;
        /// <summary>
        /// Suspension on the other side of the same axle, looked up by mount name in Init.
        /// </summary>
        private Suspension supsensionOther;
        private AntiRollBar antirollF;
        private AntiRollBar antirollR;
        private JointSpring jointSpring;

        /// <summary>
        /// Reads back the damper scaled by modifier but stores the raw value, so reading and
        /// writing back shrinks it: damper 4500 with modifier 0.8 reads 3600, and storing 3600
        /// makes SetSuspension apply 3600 × 0.8 = 2880.
        /// </summary>
        public float Damper
        {
            get => (this.damper * this.modifier);
            set
            {
                this.damper = value;
                if (this.wheel != null)
                {
                    this.SetSuspension();
                }
            }
        }

        /// <summary>
        /// Same asymmetry as Damper: the getter multiplies by modifier, the setter stores raw, and
        /// SetForces later resets the stored value to defSpring.
        /// </summary>
        public float Spring
        {
            get => (this.spring * this.modifier);
            set
            {
                this.spring = value;
                if (this.wheel != null)
                {
                    this.SetSuspension();
                }
            }
        }

        public bool IsGrounded =>
            this.grounded;

        /// <summary>
        /// Fraction of travel used as the collider spring's rest target; GetDetailedInfo shows it
        /// as a percentage.
        /// </summary>
        public float TargetPosition
        {
            get => 
                this.targetPosition;
            set
            {
                this.targetPosition = value;
                if (this.wheel != null)
                {
                    this.SetSuspension();
                }
            }
        }

        /// <summary>
        /// When a collider exists the getter returns its live suspensionDistance, which Init may
        /// have forced to 0.2 or 0, so it can differ from the stored field.
        /// </summary>
        public float TravelDistance
        {
            get => 
                ((this.wheel == null) ? this.travelDistance : this.wheel.suspensionDistance);
            set
            {
                this.travelDistance = value;
                if (this.wheel != null)
                {
                    this.wheel.suspensionDistance = this.travelDistance;
                }
            }
        }

        /// <summary>
        /// Getter prefers the collider's live value, which SetForces recomputes, over the stored
        /// field.
        /// </summary>
        public float ForceDistance
        {
            get => 
                ((this.wheel == null) ? this.forceAppPointDistance : this.wheel.forceAppPointDistance);
            set
            {
                this.forceAppPointDistance = value;
                if (this.wheel != null)
                {
                    this.wheel.forceAppPointDistance = value;
                }
            }
        }

        public WheelHit Hit =>
            this.hit;

        /// <summary>
        /// Keeps the serialized force distance and spring rate so SetForces always recomputes from
        /// these defaults instead of from its own previous output.
        /// </summary>
        public void Awake()
        {
            this.defForceAppPointDistance = this.forceAppPointDistance;
            this.defSpring = this.spring;
            base.inited = false;
        }

        /// <summary>
        /// Does nothing unless base.Init leaves inited true and a parent exists; any exception
        /// thrown during setup turns inited off. Several missing pieces (hub, sway bar, targets,
        /// Top or Bottom) also clear inited but let the rest of the setup continue, so meshes can
        /// still be positioned.
        /// </summary>
        public override void Init()
        {
            try
            {
                base.Init();
                // The parent is required because side and axle are read from its name below.
                if (!base.inited || (base.transform.parent == null))
                {
                    base.inited = false;
                }
                else
                {
                    this.supsensionOther = null;
                    this.targetSwaybar = null;
                    this.prevTravelRatio = 0f;
                    // Bump threshold scales linearly with mass: a 1700 kg car gets 7500, a 3400 kg
                    // car 15000.
                    this.bumpLimit = (7500f) * (base.car.Mass / (1700f));
                    if (this.creakSFX != null)
                    {
                        // Each filter is added once and reused on later Inits; UpdateSuspension
                        // enables it only while the cockpit camera is active.
                        if ((this.creakSFX != null) && (this.creakLowPassFilter == null))
                        {
                            this.creakLowPassFilter = this.creakSFX.gameObject.AddComponent<AudioLowPassFilter>();
                            this.creakLowPassFilter.cutoffFrequency = (7000f);
                        }
                        this.creaksfxClip = this.creakSFX.clip;
                        // Creaks are played with PlayOneShot, so the source itself must not loop.
                        this.creakSFX.loop = false;
                    }
                    this.creak = false;
                    if (((this.bumpSFX != null) && (this.bumpSFX != null)) && (this.bumpLowPassFilter == null))
                    {
                        this.bumpLowPassFilter = this.bumpSFX.gameObject.AddComponent<AudioLowPassFilter>();
                        this.bumpLowPassFilter.cutoffFrequency = (7000f);
                    }
                    this.bump = false;
                    // Detach destroys the collider, so after a reattach one is fetched or added
                    // here.
                    if (this.wheel == null)
                    {
                        this.wheel = base.gameObject.GetComponent<WheelCollider>();
                        if (this.wheel == null)
                        {
                            this.wheel = base.gameObject.AddComponent<WheelCollider>();
                        }
                        if (this.wheel == null)
                        {
                            base.inited = false;
                            return;
                        }
                    }
                    // Parent name decides the wheel: "SuspensionMountRL" ends in "L" so it is
                    // left, matches neither "FR" nor "FL" so it is rear, giving wheeltype "RL" and
                    // an opposite lookup of "SuspensionMountRR".
                    this.isLeft = base.transform.parent.name.EndsWith("L");
                    this.isFront = base.transform.parent.name.EndsWith("FR") || base.transform.parent.name.EndsWith("FL");
                    this.axisType = this.isFront ? "F" : "R";
                    this.wheeltype = this.axisType + (this.isLeft ? "L" : "R");
                    this.supsensionOther = (Suspension) base.car.Get("Suspension", "SuspensionMount" + this.axisType + (this.isLeft ? "R" : "L"));
                    // Hub, rim and tire must be found before CalculateWheelRadius and SetForces,
                    // which read them.
                    this.hub = (Hub) VFactory.FindComponentDown("Hub", base.transform);
                    if (this.hub != null)
                    {
                        this.hub.UpdateMountRoot();
                    }
                    this.antirollR = (AntiRollBar) base.car.Get("AntiRollBar", "AntiRollBarMountR");
                    this.antirollF = (AntiRollBar) base.car.Get("AntiRollBar", "AntiRollBarMountF");
                    this.rim = (Rim) VFactory.FindComponentDown("Rim", base.transform);
                    if (this.rim != null)
                    {
                        this.rim.UpdateMountRoot();
                    }
                    this.tire = (Tire) VFactory.FindComponentDown("Tire", base.transform);
                    if (this.tire != null)
                    {
                        this.tire.UpdateMountRoot();
                    }
                    // Unity vehicle substepping: 10 m/s threshold, 100 substeps below and above
                    // it.
                    this.wheel.ConfigureVehicleSubsteps(10f, 100, 100);
                    // Also sets forward friction when no tire is mounted.
                    this.wheel.radius = this.CalculateWheelRadius();
                    this.wheel.mass = (11.111f);
                    // This clamp only covers the initial value; SetForces below overwrites it with
                    // an unclamped result.
                    this.wheel.forceAppPointDistance = Mathf.Clamp(this.forceAppPointDistance, 0.01f, 1f);
                    // The collider starts braked, with no drive torque and straight steering.
                    this.wheel.brakeTorque = (10000f);
                    this.wheel.motorTorque = (0f);
                    this.wheel.steerAngle = (0f);
                    this.wheel.wheelDampingRate = (0.1f);
                    this.wheel.suspensionDistance = this.travelDistance;
                    // Captures the hub position and mirrors the left hub once; repeated Inits
                    // without a Detach skip this so the rotation does not accumulate.
                    if (!this.reInit)
                    {
                        this.hubPos = this.hubMount.transform.localPosition;
                        this.reInit = true;
                        if (this.isLeft)
                        {
                            this.hubMount.transform.Rotate(base.transform.up, 180f);
                            this.hubPos.x *= -1f;
                        }
                    }
                    // Fresh spring struct that SetSuspension fills and assigns to the collider.
                    this.jointSpring = new JointSpring();
                    // Runs while targetSwaybar is still null (cleared above), so SetSuspension
                    // first applies the soft 1/1/0.99 spring; the call near the end of Init
                    // reapplies the real values once the sway bar is known.
                    this.SetForces(true);
                    // The lower strut point is only used when a SwayBar sits above the
                    // "SuspensionTarget" child; otherwise the bottom mesh is placed by a fallback
                    // in UpdateSuspension.
                    Transform target = VFactory.FindChild(base.transform, "SuspensionTarget");
                    if (target != null)
                    {
                        this.targetSwaybar = (SwayBar) VFactory.FindComponentUp("SwayBar", target, false);
                        if (this.targetSwaybar != null)
                        {
                            this.targetPointBottom = target;
                        }
                        else
                        {
                            this.targetPointBottom = null;
                        }
                    }
                    else
                    {
                        this.targetSwaybar = null;
                        this.targetPointBottom = null;
                    }
                    // Without a hub or a sway bar the wheel is not simulated: front keeps 0.2 of
                    // travel, rear gets none, and inited stays off so FixedUpdate skips it.
                    if ((this.hub == null) || (this.targetSwaybar == null))
                    {
                        this.wheel.suspensionDistance = this.isFront ? (0.2f) : (0f);
                        base.inited = false;
                    }
                    // Car-level top anchor, e.g. "SuspensionTargetFL" for the front-left wheel.
                    Transform suspensionTarget = VFactory.FindChild(base.car.transform, "SuspensionTarget" + this.wheeltype);
                    if (suspensionTarget != null)
                    {
                        this.targetPointTop = suspensionTarget;
                        this.targetTopY = this.targetPointTop.position.y;
                        Transform springTransform = VFactory.FindChild(base.transform, "Spring");
                        if (springTransform != null)
                        {
                            this.springObj = springTransform.gameObject;
                            if (!this.initialPositionSaved)
                            {
                                this.initialSpringPosition = this.springObj.transform.localPosition;
                                this.initialSpringRotation = this.springObj.transform.localRotation;
                                this.initialSpringScale = this.springObj.transform.localScale;
                            }
                            // Mesh bounds are only read while playing; a zero result is replaced
                            // with 1 further down.
                            if (Application.isPlaying)
                            {
                                this.springOriginalLength = this.springObj.GetComponent<MeshFilter>().sharedMesh.bounds.size.z;
                            }
                        }
                        this.topObjMeshFilter = null;
                        this.topObj = VFactory.FindChild(base.transform, "Top").gameObject;
                        if (this.topObj != null)
                        {
                            this.topObj.transform.localScale = (this.isLeft && this.isFront) ? this.mirroringScale : Vector3.one;
                            if (!this.initialPositionSaved)
                            {
                                this.initialTopPosition = this.topObj.transform.localPosition;
                                this.initialTopRotation = this.topObj.transform.localRotation;
                                this.initialTopScale = this.topObj.transform.localScale;
                            }
                            // The Top mesh is snapped to the car-level anchor so the strut hangs
                            // from the body.
                            this.topObj.transform.position = suspensionTarget.position;
                            if (this.springObj != null)
                            {
                                this.springDiscTop = VFactory.FindChild(this.topObj.transform, "SpringPivot");
                            }
                            this.topObjMeshFilter = this.topObj.GetComponent<MeshFilter>();
                        }
                        else
                        {
                            base.inited = false;
                        }
                        this.bottomObjMeshFilter = null;
                        this.bottomObj = VFactory.FindChild(base.transform, "Bottom").gameObject;
                        if (this.bottomObj != null)
                        {
                            this.bottomObj.transform.localScale = (this.isLeft && this.isFront) ? this.mirroringScale : Vector3.one;
                            if (!this.initialPositionSaved)
                            {
                                this.initialBottomPosition = this.bottomObj.transform.localPosition;
                                this.initialBottomRotation = this.bottomObj.transform.localRotation;
                                this.initialBottomScale = this.bottomObj.transform.localScale;
                            }
                            if (this.targetPointBottom != null)
                            {
                                this.bottomObj.transform.position = this.targetPointBottom.position;
                            }
                            if (this.springObj != null)
                            {
                                this.springDiscBottom = VFactory.FindChild(this.bottomObj.transform, "SpringTarget");
                            }
                            this.bottomObjMeshFilter = this.bottomObj.GetComponent<MeshFilter>();
                        }
                        else
                        {
                            base.inited = false;
                        }
                    }
                    else
                    {
                        base.inited = false;
                    }
                    // Toe and camber are mirrored per side: toeIn 1 and camber 1 give Euler (0, 1,
                    // -1) on the left and (0, -1, 1) on the right.
                    float toeAngle = this.isLeft ? this.toeIn : -this.toeIn;
                    float camberAngle = this.isLeft ? -this.camber : this.camber;
                    base.gameObject.transform.localRotation = Quaternion.Euler(0f, toeAngle, camberAngle);
                    this.initialPositionSaved = true;
                    // Keeps the spring-stretch division in UpdateSuspension away from zero.
                    if ((this.springOriginalLength == (0f)) && Application.isPlaying)
                    {
                        this.springOriginalLength = (1f);
                    }
                    this.SetSuspension();
                    if (Application.isPlaying)
                    {
                        this.UpdateSuspension();
                    }
                }
            }
            catch (Exception)
            {
                base.inited = false;
            }
        }

        /// <summary>
        /// Runs visual and sound updates whenever a collider exists, even if Init left inited off.
        /// </summary>
        private void Update()
        {
            if (this.wheel != null)
            {
                this.UpdateSuspension();
            }
        }

        /// <summary>
        /// Physics-rate work for initialised wheels only: wear, steering camber, then the spring is
        /// re-sent so the current modifier takes effect.
        /// </summary>
        private void FixedUpdate()
        {
            if (base.inited)
            {
                // Wear only accrues while grounded, moving and allowed. A travel-ratio change of
                // 0.2 gives 0.2 × 0.0001 = 0.00002, above the 1e-6 cutoff, and is multiplied by
                // the local and global damage factors. Wear stops once modifier reaches maxDamage.
                if (this.grounded && (this.IsWearAllowed && (base.car.speed > 0f)))
                {
                    float travelChange = Mathf.Abs((float) (this.prevTravelRatio - this.travelRatio)) * (0.0001f);
                    if ((this.modifier > base.maxDamage) && (travelChange > 1E-06f))
                    {
                        // Movement with the wheel within 0.1% of travel from the suspension origin
                        // counts five times.
                        if (this.travelRatio < 0.001f)
                        {
                            travelChange *= 5f;
                        }
                        float wearAmount = travelChange * this.damageFactor * VFactory.damageFactor;
                        this.modifier -= wearAmount;
                    }
                }
                // Caster couples camber to steering: caster 1, left camber 1 and 20° of left steer
                // give -1 - 20 = -21° of camber.
                if (this.isFront)
                {
                    float toeAngle = this.isLeft ? this.toeIn : -this.toeIn;
                    float camberAngle = this.isLeft ? -this.camber : this.camber;
                    float wheelSteerAngle = this.isLeft ? base.car.leftSteerAngle : base.car.rightSteerAngle;
                    camberAngle += this.caster * -wheelSteerAngle;
                    base.gameObject.transform.localRotation = Quaternion.Euler(0f, toeAngle, camberAngle);
                }
                this.SetSuspension();
            }
        }

        /// <summary>
        /// Refreshes ground contact and wheel pose, derives travel, fires bump and creak sounds,
        /// then lays out the hub, strut and spring meshes from the new pose.
        /// </summary>
        private void UpdateSuspension()
        {
            this.grounded = this.wheel.GetGroundHit(out this.hit);
            this.wheel.GetWorldPose(out this.wheelpos, out this.wheelrot);
            // Saved before recomputing so FixedUpdate sees the change between the two latest
            // calls.
            this.prevTravelRatio = this.travelRatio;
            if (!VFactory.IsNaN(this.wheelpos) && !VFactory.IsNaN(this.wheelrot))
            {
                // Travel is the straight-line distance from this transform's origin to the wheel
                // centre in local space, so direction is ignored.
                this.travel = base.transform.InverseTransformPoint(this.wheelpos).magnitude;
                this.travelRatio = (float) (this.travel / this.travelDistance);
            }
            else
            {
                this.wheelpos = UnityEngine.Vector3.zero;
                this.wheelrot = Quaternion.identity;
                this.travel = 0.2222f;
                this.travelRatio = 0.5f;
            }
            if (this.supsensionOther)
            {
                this.travelAxisRatio = (float) (this.travel / this.supsensionOther.travel);
            }
            if (this.grounded)
            {
                float force = this.hit.force;
                // Bump sound with hysteresis: it fires once force exceeds bumpLimit and rearms
                // only when force drops below 90% of it. With limit 7500 and force 9125, the
                // loudness factor is 0.1 + 0.9 × (1625 / 2625) ≈ 0.66, reaching full at 1.35 × the
                // limit.
                if (((this.tire != null) && (this.bumpSFX != null) && (!this.bump && (base.car.speed > 20f))) && (force > this.bumpLimit))
                {
                    if (this.bumpLowPassFilter != null)
                    {
                        this.bumpLowPassFilter.enabled = base.car.cockpitCam;
                    }
                    float bumpDampening = base.car.cockpitCam ? this.bumpDampeningFactor : 1f;
                    this.bump = true;
                    this.bumpSFX.volume = ((0.1f + (0.9f * Mathf.Clamp01((force - this.bumpLimit) / (0.35f * this.bumpLimit)))) * (this.bumpSfxOwnVolume * VComp.sfxVolume)) * bumpDampening * this.opponentSFXDampeningVolume;
                    // Pitch rises with speed, from 0.8 at rest to 1.3 at top speed.
                    this.bumpSFX.pitch = 0.8f + ((base.car.speed / base.car.TopSpeed) / 2f);
                    this.bumpSFX.PlayOneShot(this.bumpSFX.clip);
                }
                if (this.bump && (force < (this.bumpLimit * 0.9f)))
                {
                    this.bump = false;
                }
                // On the ground the collider centre is kept at zero; in the air and upside down it
                // is shifted up by travel × targetPosition.
                if (!(this.wheel.center == Vector3.zero))
                {
                    this.wheel.center = Vector3.zero;
                }
                // Creak fires near the top of travel, with a window that widens as modifier drops:
                // travelDistance 0.22 gives 0.011 at modifier 1 and 0.0275 at modifier 0.5. It
                // rearms once travel passes 70% of travelDistance.
                if (((base.car.speed > 20f) && (Mathf.Abs(this.travel) < (this.travelDistance * (0.05f + ((1f - this.modifier) * 0.15f))))) && (!this.creak && this.grounded))
                {
                    this.creak = true;
                    if ((this.creakSFX != null) && (this.creaksfxClip != null))
                    {
                        if (this.creakLowPassFilter != null)
                        {
                            this.creakLowPassFilter.enabled = base.car.cockpitCam;
                        }
                        float creakDampening = base.car.cockpitCam ? this.creakDampeningFactor : 1f;
                        this.creakSFX.pitch = 0.75f + (0.5f * UnityEngine.Random.value);
                        // Worn parts creak louder: the factor is 1.05 - modifier clamped to
                        // 0..0.25, so 0.05 at modifier 1 and 0.25 at 0.8 or below.
                        float volumeScale = ((VComp.sfxVolume * this.creakSfxOwnVolume) * Mathf.Clamp((float) (1.05f - this.modifier), (float) 0f, (float) 0.25f)) * creakDampening * this.opponentSFXDampeningVolume;
                        this.creakSFX.PlayOneShot(this.creaksfxClip, volumeScale);
                    }
                }
                if ((this.creak && (Mathf.Abs(this.travel) > (this.travelDistance * 0.7f))) && this.grounded)
                {
                    this.creak = false;
                }
            }
            else
            {
                if ((this.wheel.center == Vector3.zero) && base.car.IsUpside)
                {
                    this.wheel.center = new UnityEngine.Vector3(0f, this.travel * this.targetPosition, 0f);
                }
            }
            if (this.hubMount != null)
            {
                this.hubMount.transform.position = this.wheelpos;
            }
            // Top stays pinned to the body anchor and aims at the lower point when there is one.
            if ((this.targetPointTop != null) && (this.topObj != null))
            {
                this.topObj.transform.position = this.targetPointTop.position;
                if (this.targetPointBottom != null)
                {
                    this.topObj.transform.LookAt(this.targetPointBottom.position);
                }
            }
            if (this.bottomObj != null)
            {
                // With a live sway bar the Bottom mesh follows its target point and faces the top
                // anchor; the up hint is flipped on the left so both sides twist the same way.
                if (((this.targetPointBottom != null) && (this.targetSwaybar != null)) && (this.targetSwaybar.Car != null))
                {
                    this.bottomObj.transform.position = this.targetPointBottom.position;
                    this.bottomObj.transform.LookAt(this.targetPointTop.position, this.targetPointTop.right * (float) (this.isLeft ? -1 : 1));
                }
                else if (((this.topObj != null) && (this.topObjMeshFilter != null)) && ((this.bottomObjMeshFilter != null) && (this.targetPointTop != null)))
                {
                    // Fallback layout: Bottom sits straight below the top anchor by the Top mesh
                    // length plus 1.5 Bottom mesh lengths, and the two meshes face each other.
                    Vector3 position = this.targetPointTop.position;
                    float topObjLength = this.topObjMeshFilter.sharedMesh.bounds.size.z;
                    float bottomObjLength = this.bottomObjMeshFilter.sharedMesh.bounds.size.z;
                    position.y -= topObjLength + (bottomObjLength * 1.5f);
                    this.bottomObj.transform.position = position;
                    if (this.targetPointTop != null)
                    {
                        this.topObj.transform.LookAt(this.bottomObj.transform.position, Vector3.left);
                        this.bottomObj.transform.LookAt(this.targetPointTop.position, Vector3.left);
                    }
                }
            }
            if (((this.springDiscTop != null) && (this.springDiscBottom != null)) && (this.springObj != null))
            {
                // The spring is stretched between its discs: original length 0.3 and a disc gap of
                // 0.24 give a z scale of 0.8.
                float springLength = (this.springDiscBottom.position - this.springDiscTop.position).magnitude;
                this.springObj.transform.position = this.springDiscTop.position;
                this.springObj.transform.localScale = new UnityEngine.Vector3(this.springObj.transform.localScale.x, this.springObj.transform.localScale.y, (float) (springLength / this.springOriginalLength));
                this.springObj.transform.LookAt(this.springDiscBottom);
            }
        }

        /// <summary>
        /// Reapplies the spring after a property change; exceptions from the change are swallowed.
        /// </summary>
        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
                if (this.wheel != null)
                {
                    this.SetSuspension();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-enables the collider kept from before; after a Detach it is gone until Init fetches
        /// or adds one.
        /// </summary>
        public override void Attach(int parentSerial, string mountPoint = "")
        {
            base.Attach(parentSerial, mountPoint);
            if (this.wheel != null)
            {
                this.wheel.enabled = true;
            }
        }

        /// <summary>
        /// Undoes the left hub rotation and clears reInit so the next Init re-captures and
        /// re-mirrors the hub. The collider is destroyed rather than disabled, so the next Init
        /// needs a new one.
        /// </summary>
        public override bool Detach(Transform newParent = null, bool detachChilds = false)
        {
            this.reInit = false;
            if (this.isLeft && (this.hubMount != null))
            {
                this.hubMount.transform.Rotate(base.transform.up, 180f);
                this.hubPos = this.hubMount.transform.localPosition;
            }
            if (this.wheel != null)
            {
                this.wheel.enabled = false;
                UnityEngine.Object.Destroy(this.wheel);
                this.wheel = null;
            }
            return base.Detach(newParent, detachChilds);
        }

        /// <summary>
        /// Radius comes from the tire, else the rim, else the hub, else 0.05, and any non-positive
        /// result also becomes 0.05. Without a tire the forward friction is overwritten: stiffness
        /// 2 on a bare rim, 3 on a bare hub, with the same slip curve for both.
        /// </summary>
        private float CalculateWheelRadius()
        {
            float wheelRadius = 0f;
            if (this.tire != null)
            {
                wheelRadius = this.tire.radius;
            }
            else if (this.rim != null)
            {
                wheelRadius = this.rim.radius;
            }
            else if (this.hub != null)
            {
                wheelRadius = this.hub.radius;
            }
            else
            {
                wheelRadius = 0.05f;
            }
            if (wheelRadius <= 0f)
            {
                wheelRadius = 0.05f;
            }
            if (this.tire == null)
            {
                WheelFrictionCurve forwardFriction = this.wheel.forwardFriction;
                if (this.rim != null)
                {
                    forwardFriction.asymptoteSlip = (0.5f);
                    forwardFriction.asymptoteValue = (0.5f);
                    forwardFriction.extremumSlip = (1f);
                    forwardFriction.extremumValue = (2f);
                    forwardFriction.stiffness = (2f);
                }
                else
                {
                    forwardFriction.asymptoteSlip = (0.5f);
                    forwardFriction.asymptoteValue = (0.5f);
                    forwardFriction.extremumSlip = (1f);
                    forwardFriction.extremumValue = (2f);
                    forwardFriction.stiffness = (3f);
                }
                this.wheel.forwardFriction = forwardFriction;
            }
            this.defWheelRadius = wheelRadius;
            return this.defWheelRadius;
        }

        /// <summary>
        /// Only the creak source follows the global volume here; bump volume is computed at each
        /// play.
        /// </summary>
        public override void OnSFXVolumeChanged(float volume)
        {
            if (this.creakSFX != null)
            {
                this.creakSFX.volume = volume * this.creakSfxOwnVolume;
            }
        }

        /// <summary>
        /// Fills text placeholders with two-decimal values, except [springrate], which has none.
        /// [center] shows targetPosition as a percentage (0.5 gives "50.00"), and spring and damper
        /// are shown without wear.
        /// </summary>
        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[toe]", string.Format("{0:F2}", this.toeIn));
            str = str.Replace("[travel]", string.Format("{0:F2}", this.travelDistance));
            str = str.Replace("[center]", string.Format("{0:F2}", this.targetPosition * 100));
            str = str.Replace("[springrate]", string.Format("{0:F0}", this.defSpring));
            str = str.Replace("[dampingforce]", string.Format("{0:F2}", this.damper));
            return str;
        }

        /// <summary>
        /// With no sway bar the spring is nearly inert (1, 1, 0.99). Otherwise the damper always
        /// scales with modifier, but the spring is scaled only below 0.9: modifier 0.5 gives spring
        /// × 0.6 and damper × 0.5. Callers must ensure a collider exists.
        /// </summary>
        private void SetSuspension()
        {
            if (this.targetSwaybar == null)
            {
                this.jointSpring.spring = (1f);
                this.jointSpring.damper = (1f);
                this.jointSpring.targetPosition = (0.99f);
            }
            else
            {
                this.jointSpring.spring = this.spring;
                if (this.modifier < 0.9f)
                {
                    this.jointSpring.spring *= this.modifier + (0.1f);
                }
                this.jointSpring.damper = this.damper * this.modifier;
                this.jointSpring.targetPosition = this.targetPosition;
            }
            this.wheel.suspensionSpring = this.jointSpring;
        }

        /// <summary>
        /// Sets ride height and the point where suspension force is applied. With travelDistance
        /// 0.22, targetPosition 0.5, no tire and default 0.25: travel 0.11, wheel centre 0.15 +
        /// 0.11 = 0.26, raw distance 0.25 + 0.11 + 0 + 0.01 = 0.37, and with an opposite wheel the
        /// midpoint b = 0.37 + (0.26 - 0.37) / 2 = 0.315.
        /// </summary>
        public void SetForces(bool reinitOtherSide = true)
        {
            if (this.wheel != null)
            {
                float tireRadius = (this.tire != null) ? this.tire.radius : (0.15f);
                this.travel = (float) (this.travelDistance * this.targetPosition);
                float remainingTravel = this.travelDistance - this.travel;
                float wheelCenterHeight = tireRadius + this.travel;
                float tireWallHeight = 0f;
                if (this.tire != null)
                {
                    tireWallHeight = (this.tire.width * this.tire.wallHeightRatio) / (100000f);
                }
                float rawForceAppPointDistance = ((this.defForceAppPointDistance + remainingTravel) + tireWallHeight) + (0.01f);
                // Height of the wheel centre plus the car's centre-of-mass height, relative to the
                // mount's local height.
                this.comRealHeight = (wheelCenterHeight + base.car.CenterOfMass.y) - base.transform.parent.localPosition.y;
                this.forceAppPointDistance = rawForceAppPointDistance;
                if (this.supsensionOther != null)
                {
                    float power = 0f;
                    this.travelAxisRatio = (float) 0;
                    if (this.isFront && (this.antirollF != null))
                    {
                        power = this.antirollF.Power;
                    }
                    else if (!this.isFront && (this.antirollR != null))
                    {
                        power = this.antirollR.Power;
                    }
                    // Anti-roll power moves the force point from b toward comRealHeight: zero
                    // power keeps b, and maximum power uses comRealHeight.
                    float b = rawForceAppPointDistance + ((wheelCenterHeight - rawForceAppPointDistance) / 2f);
                    this.forceAppPointDistance = Mathf.Lerp(b, this.comRealHeight, power / AntiRollBar.MaxAntirollValue);
                }
                // The spring is reset from the default each call, so the 80000 floor for rear
                // springs while towing lasts only until the next call without a tow.
                this.spring = this.defSpring;
                this.wheel.forceAppPointDistance = this.forceAppPointDistance;
                float towMinSpring = 80000f;
                if (!this.isFront && ((base.car.tow != null) && (this.spring < towMinSpring)))
                {
                    this.spring = towMinSpring;
                }
                this.SetSuspension();
            }
        }

        /// <summary>
        /// Vertical gap from the top anchor's height sampled at Init down to the hub's current
        /// height, plus wheel radius; 0 when the anchor or hub is missing.
        /// </summary>
        public float GetHeightWithTire()
        {
            if ((this.targetPointTop == null) || (this.hubMount == null))
            {
                return 0f;
            }
            float height = this.targetTopY - this.hubMount.transform.position.y;
            if (this.wheel != null)
            {
                height += this.wheel.radius;
            }
            return height;
        }

        protected override void InternalCommand(VComp.InternalCommandType command)
        {
            // After a reposition the pose, travel and visuals are refreshed immediately instead of
            // waiting for the next frame.
            if ((command == VComp.InternalCommandType.RepositionCar) && base.inited)
            {
                this.travel = this.travelDistance * (1f - this.TargetPosition);
                this.UpdateSuspension();
            }
        }

        /// <summary>
        /// Only acts after an Init has captured the values; it matches the direct children of obj
        /// named "Top", "Bottom" and "Spring", and ignores other children.
        /// </summary>
        public override void RestoreInitialTransform(GameObject obj)
        {
            if (this.initialPositionSaved)
            {
                foreach (Transform child in obj.transform)
                {
                    string name = child.name;
                    if (name != null)
                    {
                        if (!(name == "Top"))
                        {
                            if (name == "Bottom")
                            {
                                child.localPosition = this.initialBottomPosition;
                                child.localRotation = this.initialBottomRotation;
                                child.localScale = this.initialBottomScale;
                            }
                            else if (name == "Spring")
                            {
                                child.localPosition = this.initialSpringPosition;
                                child.localRotation = this.initialSpringRotation;
                                child.localScale = this.initialSpringScale;
                            }
                        }
                        else
                        {
                            child.localPosition = this.initialTopPosition;
                            child.localRotation = this.initialTopRotation;
                            child.localScale = this.initialTopScale;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops references to other components on destruction.
        /// </summary>
        private void OnDestroy()
        {
            this.hub = null;
            this.tire = null;
            this.rim = null;
            this.targetSwaybar = null;
            this.antirollF = null;
            this.antirollR = null;
        }
    }

    /// <summary>
    /// Visual link that uses the Hub above it to find its wheel, then aims its "3D" model at a
    /// car-level target and stretches the mesh to reach it every frame.
    /// </summary>
    public class SwayBar : VComp
    {
        public Vector3 mirroringScale = Vector3.one;
        private string wheelType;
        private Vector3 InitialPosition = Vector3.zero;
        private Quaternion InitialRotation = Quaternion.identity;
        private Vector3 InitialScale = Vector3.zero;
        private Transform innerMount;
        private GameObject model;
        private GameObject modelMesh;
        private float originalLength;
        private bool InitialPositionSaved;

        public string WheelType =>
            this.wheelType;

        /// <summary>
        /// Needs a Hub above it and a successful base.Init; otherwise inited is turned off. The
        /// target name joins axle, side and Top/Bottom, e.g. a front-left hub on a mount containing
        /// "Bottom" gives "SwaybarTargetFLBottom".
        /// </summary>
        public override void Init()
        {
            base.Init();
            this.originalLength = 0f;
            Hub hub = (Hub) VFactory.FindComponentUp("Hub", base.transform, false);
            if (base.inited && (hub != null))
            {
                this.wheelType = hub.IsFront ? "F" : "R";
                this.wheelType += hub.IsLeft ? "L" : "R";
                string desired = this.mountPoint.Contains("Bottom") ? "Bottom" : "Top";
                this.innerMount = VFactory.FindChild(base.car.transform, "SwaybarTarget" + this.wheelType + desired);
                Transform model = VFactory.FindChild(base.transform, "3D");
                if ((model != null) && (model.childCount > 0))
                {
                    // Unlike the strut meshes, the link is mirrored on left wheels of both axles.
                    model.localScale = hub.IsLeft ? this.mirroringScale : Vector3.one;
                    this.model = model.gameObject;
                    if (this.model != null)
                    {
                        MeshFilter meshFilter = model.GetComponentInChildren<MeshFilter>();
                        if (meshFilter != null)
                        {
                            this.modelMesh = meshFilter.gameObject;
                            if (this.modelMesh != null)
                            {
                                if (!this.InitialPositionSaved)
                                {
                                    this.InitialPosition = this.model.transform.localPosition;
                                    this.InitialRotation = this.model.transform.localRotation;
                                    this.InitialScale = this.model.transform.localScale;
                                }
                                if (Application.isPlaying)
                                {
                                    this.originalLength = this.modelMesh.GetComponent<MeshFilter>().sharedMesh.bounds.size.z;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                base.inited = false;
            }
            // A zero or NaN mesh length falls back to 1 so the stretch division stays finite.
            if ((this.originalLength == (0f)) || float.IsNaN(this.originalLength))
            {
                this.originalLength = 1f;
            }
            this.InitialPositionSaved = true;
        }

        /// <summary>
        /// Skipped while time is stopped.
        /// </summary>
        private void Update()
        {
            if (base.inited && UnityEngine.Time.timeScale != 0f)
            {
                if ((this.innerMount != null) && (this.model != null))
                {
                    this.model.transform.LookAt(this.innerMount.position);
                    if ((this.modelMesh != null) && (this.originalLength != (0f)))
                    {
                        // Stretch is the distance from the mesh to the target over the original
                        // mesh length; a NaN distance leaves the scale unchanged.
                        float magnitude = (this.innerMount.position - this.modelMesh.transform.position).magnitude;
                        if (!float.IsNaN(magnitude))
                        {
                            this.modelMesh.transform.localScale = new UnityEngine.Vector3(this.modelMesh.transform.localScale.x, this.modelMesh.transform.localScale.y, magnitude / this.originalLength);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the [mass] placeholder with one decimal.
        /// </summary>
        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", string.Format("{0:F1}", this.mass));
            return str;
        }

        /// <summary>
        /// Writes the values saved from the "3D" child onto the first transform under obj that
        /// carries a MeshFilter, obj included.
        /// </summary>
        public override void RestoreInitialTransform(GameObject obj)
        {
            if (this.InitialPositionSaved)
            {
                MeshFilter componentInChildren = obj.GetComponentInChildren<MeshFilter>();
                if (componentInChildren != null)
                {
                    componentInChildren.transform.localScale = this.InitialScale;
                    componentInChildren.transform.localPosition = this.InitialPosition;
                    componentInChildren.transform.localRotation = this.InitialRotation;
                }
            }
        }
    }
}
