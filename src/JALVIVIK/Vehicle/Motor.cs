/*
 * Simulates a vehicle engine. Each physics step it works out usable power from ignition, oil,
 * exhaust, carburetor and wear. It then integrates crankshaft and flywheel RPM against clutch
 * load, friction, closed-throttle engine braking and a rev limiter, and hands the resulting drive
 * or brake torque to the clutch. A small state machine (Stop, Start, Idle) decides whether the
 * starter cranks the engine, the engine runs, or it stalls; temperature, overload and heat damage
 * feed back into the component's modifier, which can end in a blown engine with sound and smoke.
 * Init resolves sibling parts through the car and caches curve-derived limits such as peak torque,
 * best RPM and optimal airflow, and PostInit copies the rev-cut values from the ignition. Every
 * step ends by writing results into the car's new frame, while the old frame is read as the
 * previous step's values, and engine sound prefabs are loaded asynchronously and driven from
 * Update.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
namespace JALVIVIK.Vehicle {
    /// <summary>
    /// Engine component. FixedUpdate and Update do nothing until Init has left inited true, which
    /// requires ignition, fuel, carburetor and both car frames to be present.
    /// </summary>
    public class Motor : VComp {
        /// <summary>
        /// Cylinder layouts, used for frame compatibility, for matching the manifold to the
        /// midpipe, and as a label key in GetDetailedInfo.
        /// </summary>
        public enum Distributions {
            L4,
            L6,
            V6,
            V8
        }

        /// <summary>
        /// Above this temperature the running engine loses 0.5 degrees per second, and below it
        /// coolantTempEffect raises heat generation.
        /// </summary>
        public const float OPTIMAL_TEMP = 85;
        public const float MAX_INTAKE_TEMP = 300;
        /// <summary>
        /// RPM that both the crankshaft and the flywheel jump to when a start attempt succeeds in
        /// StartEngine.
        /// </summary>
        public float startupRPM = 1200f;

        /// <summary>
        /// IsRunning is true only for Idle; Stop and Start count as not running.
        /// </summary>
        public MotorState state;

        private EngineSfxQuality sfxQuality;
        /// <summary>
        /// True while an Addressables load is in flight, so the SfxQuality setter does not start a
        /// second load on top of it.
        /// </summary>
        private bool sfxLoading;

        private EngineSFX engineSFX;
        /// <summary>
        /// loudness and sporty are multipliers set by GetDistortion from the exhaust parts that are
        /// present; they scale sound volume and aggressiveness.
        /// </summary>
        private float loudness = 1;
        private float sporty = 1;

        /// <summary>
        /// Taken from the loaded sound prefab. The external sound plays for outside cameras and the
        /// internal sound for the cockpit camera.
        /// </summary>
        private SkrilStudio.RealisticEngineSound externalSound;
        private SkrilStudio.RealisticEngineSound internalSound;

        public AudioSource idleSFX;
        public float idleSfxOwnVolume = 1.0f;
        /// <summary>
        /// Fetched in Init from idleSFX, and only when the torque curve has keys.
        /// </summary>
        private AudioDistortionFilter idleFilter;

        public AudioSource blownSFX;
        public float blownSFXOwnVolume = 0.8f;
        /// <summary>
        /// Modifier ceiling applied the first time the engine blows; Reset sets it to
        /// maxRepairDamage + 0.1.
        /// </summary>
        private float blownState;
        /// <summary>
        /// Set when the engine blows and consumed once by Update, which plays the sound and smoke
        /// through BlownEngine.
        /// </summary>
        private bool blownEngineFX;

        /// <summary>
        /// Seconds of smoke after a blow. maxSmokeTime is the window over which the emission rate
        /// fades, so 15 seconds of smoke stay at the full rate of 100 for 12 seconds and then taper
        /// to 10.
        /// </summary>
        private float blownSmokeTime = 15f;
        public ParticleSystem smoke;
        private float smokeColor;
        private float maxSmokeTime = 3f;
        private float smokeTime;
        private ParticleSystem.EmissionModule smokeEmission;
        /// <summary>
        /// Product of the performance rates of the exhaust, air filter, sparks and ignition, built
        /// by CalcPerformanceUpgrade and multiplied into actualPowerRatio.
        /// </summary>
        private float performanceUpgrade = 1f;
        /// <summary>
        /// Engine displacement in cubic centimetres; CalcOptimalFlow converts it to cubic inches
        /// for the airflow formula.
        /// </summary>
        public float displacement = 0f;
        public float maxOilAmount = 5f;
        public const float MIN_TEMP = 40f;
        public const float MAX_TEMP = 300f;
        /// <summary>
        /// Default only: Init replaces it with 300 when auto clutch is on and 200 otherwise.
        /// </summary>
        private float minRPM = 250f;
        /// <summary>
        /// Torque keyed by RPM. The time of the second-to-last key becomes maxRPM and the time of
        /// the last key becomes topLimitRPM, the hard RPM ceiling.
        /// </summary>
        public AnimationCurve torqueCurve;
        /// <summary>
        /// Friction torque keyed by RPM; the value of its last key becomes maxFriction.
        /// </summary>
        public AnimationCurve frictionCurve;
        /// <summary>
        /// tempPerformanceCurve is sampled at temperature * 0.01, tempWearCurve at temperature *
        /// 100, tempAirCurve at intake air temperature, and damageCurve maps the modifier to
        /// wearFactor.
        /// </summary>
        public AnimationCurve tempPerformanceCurve;
        public AnimationCurve tempWearCurve;
        public AnimationCurve tempAirCurve;
        public AnimationCurve damageCurve;        
        /// <summary>
        /// Base limit on how fast crank RPM may change. FindMaxTorque turns it into maxRpmInc per
        /// physics step, e.g. 3000 * 0.02 s * factor 1 = 60 RPM per step.
        /// </summary>
        public float rpmPerSec = 3000f;

        [HideInInspector]
        public float amp;
        [SerializeField]
        public Distributions distribution = Distributions.V8;
        /// <summary>
        /// Engine temperature, held between MIN_TEMP and MAX_TEMP by UpdateTemperature.
        /// </summary>
        public float temperature = MIN_TEMP;
        /// <summary>
        /// Reaching this while idling stops the engine and blows it (see UpdateTemperature).
        /// </summary>
        public float blowTemperature = 250;
        public float exhaustTemperature = MIN_TEMP;
        public float minExhaustTemperature = 110f;
        public float maxExhaustTemperature = 1000f;
        /// <summary>
        /// Above this temperature the running engine's modifier decays every step.
        /// </summary>
        public float damageTemp = 140f;
        /// <summary>
        /// damageCurve evaluated at the modifier. It is refreshed at the start of every FixedUpdate
        /// and in Reset, and multiplies both power and OfflinePower.
        /// </summary>
        private float wearFactor = 0f;
        /// <summary>
        /// maxTorque includes upgrade factors; maxOriginalNetTorque is the unboosted peak, and
        /// extraPower is their ratio.
        /// </summary>
        private float maxTorque = 0;
        private float maxFriction = 0;
        private float maxOriginalNetTorque = 0;
        private float minTorque = 0;
        private float maxRPM = 0;
        /// <summary>
        /// cutoffRPM and cutoffDrop come from the ignition in PostInit; if either is zero,
        /// Revlimiter does nothing.
        /// </summary>
        private float cutoffRPM = 0f;
        private float cutoffDrop = 0f;
        /// <summary>
        /// Hard ceiling from the torque curve's last key; NormalizeRPM clamps rpm to it, and
        /// combustion torque stops at it.
        /// </summary>
        private float topLimitRPM = 0f;
        /// <summary>
        /// RPM of the torque curve's peak, found in FindMaxTorque by sampling every 10 RPM.
        /// </summary>
        private float bestRPM = 0f;
        /// <summary>
        /// power is the live combustion multiplier from CalculatePower; freePower is the
        /// ignition-only term from CalculateFreePower.
        /// </summary>
        private float power = 0;
        private float freePower = 0;
        public float hpRatio = 1f;
        private float extraPower = 1f;
        public float fuelEconomy = 0.0069444445f;
        /// <summary>
        /// Signed torque toward the clutch after RotateFlywheel; ApplyTorque splits it into drive
        /// torque and brakeTorque.
        /// </summary>
        public float torque = 0;
        /// <summary>
        /// Combustion torque minus friction, air braking and limiter torque for the current step.
        /// </summary>
        private float netTorque = 0;
        private float friction = 0;
        /// <summary>
        /// Crankshaft RPM. With a clutch, NormalizeRPM makes it follow clutch RPM, within maxRpmInc
        /// of the previous frame.
        /// </summary>
        [SerializeField]
        private float rpm = 0;
        /// <summary>
        /// Flywheel RPM, smoothed by averaging each step; it drives flywheelTorque and the
        /// air-brake comparison.
        /// </summary>
        private float flywheelRPM = 0;
        /// <summary>
        /// Brake part of the torque sent to the clutch; StartEngine sets it to 1000 to hold the
        /// crank until cranking torque is released.
        /// </summary>
        [HideInInspector]
        public float brakeTorque = 0f;                        
        private float maxRpmInc = 0f;
        private float load = 0;
        /// <summary>
        /// Flywheel angular velocity times inertia, set at the end of RotateFlywheel and added into
        /// torque.
        /// </summary>
        [HideInInspector]
        public float flywheelTorque = 0f;        
        /// <summary>
        /// flywheelRadius and flywheelMass give inertiaSelf = m / 2 * r^2, a solid disc; with the
        /// defaults 15 / 2 * 0.0225 = 0.16875.
        /// </summary>
        public float flywheelRadius = 0.15f;
        public float flywheelMass = 15f;
        /// <summary>
        /// Scales friction torque and the constant drag applied while the engine is not idling.
        /// </summary>
        public float brakeForce = 1f;
        /// <summary>
        /// Scales closed-throttle engine braking in AirBrake.
        /// </summary>
        public float airBrake = 1;
        /// <summary>
        /// Weight of excess air: in FindMaxTorque it scales forced-induction CFM relative to
        /// optimalFlow, and in RotateFlywheel it scales intake air above the previous flow.
        /// </summary>
        public float boostFactor = 0.2f;
        public float revCutMultiplier = 1f;
        /// <summary>
        /// Set by Revlimiter during a step in which the limiter is engaged; while true,
        /// NormalizeRPM clamps rpm and flywheelRPM to maxRPM.
        /// </summary>
        public bool revlimiter = false;
        public bool useLimiter = true;
        /// <summary>
        /// When false, the PerformanceUpgrade property reports 1 and FindMaxTorque skips all part
        /// factors.
        /// </summary>
        public bool usePerformanceUpgrade = true;
        private float inertiaSelf = 0f;
        /// <summary>
        /// Holds angular acceleration (net torque over inertia) during integration, then the
        /// flywheel angular velocity in rad/s once RotateFlywheel finishes.
        /// </summary>
        [HideInInspector]
        public float angularAcc = 0f;
        /// <summary>
        /// Airflow in CFM that the engine draws at maxRPM, floored to a whole number by
        /// CalcOptimalFlow.
        /// </summary>
        [HideInInspector]
        public float optimalFlow = 0f;

        /// <summary>
        /// State at the start of the previous FixedUpdate, used to detect transitions such as a
        /// fresh stall or the first crank after Stop.
        /// </summary>
        private MotorState prevState;
        /// <summary>
        /// Sibling parts resolved in Init through car.Get under "Root"; exhaustmanifold and
        /// manifold use the same lookup key.
        /// </summary>
        private Clutch clutch;
        private Starter starter;
        private Oil oil;
        private Water water;
        private ExhaustManifold exhaustmanifold;
        private Ignition ignitionSystem;
        private Fuel fuel;
        private Carburetor carb;
        private AirFilter airfilter;
        private Sparks sparks;
        private ExhaustMidpipe midpipe;
        private ExhaustManifold manifold;
        /// <summary>
        /// How well the carburetor's factory flow matches optimalFlow, never below
        /// flowProportionLimit; multiplies power and OfflinePower.
        /// </summary>
        private float carbFlowProportion = 1f;
        private float flowProportionLimit = 0.8f;
        /// <summary>
        /// Airflow in CFM per engine RPM; actualFlow = cfmBaseValue * rpm.
        /// </summary>
        private float cfmBaseValue = 0f;
        /// <summary>
        /// RPM change per step: rpmStepFlywheel from the torque integration, rpmStep as the
        /// difference from the previous frame's crank RPM.
        /// </summary>
        private float rpmStepFlywheel = 0;
        private float rpmStep = 0;
        /// <summary>
        /// Largest drive torque handed to the clutch since Reset; lastBestRPM is the RPM at which
        /// it occurred.
        /// </summary>
        [HideInInspector]
        public float maxDeliveredTorque = 0;
        [HideInInspector]
        public float lastBestRPM = 0;
        /// <summary>
        /// timerDamage gates the time-based wear while idling; timerStarter paces when starter
        /// cranking torque is released.
        /// </summary>
        private VTimer timerDamage;
        private VTimer timerStarter;
        private float oilDamageFactor = 0f;
        /// <summary>
        /// Scales overload wear in RotateFlywheel, chosen per engine brand in Init.
        /// </summary>
        private float brandDamageFactor = 0f;
        private float[] lastTorques;
        /// <summary>
        /// actualFlow is the air the engine draws at the current RPM; actualOutFlow is the exhaust
        /// flow that UpdateFlow derives from it.
        /// </summary>
        private float actualFlow = 0f;
        private float actualOutFlow = 0f;
        /// <summary>
        /// Engine-braking torque from the previous step; AirBrake eases toward each new value from
        /// it.
        /// </summary>
        private float airBrakeTorque = 0f;
        private float airTemp;        
        private float actualPowerRatio = 0;

        /// <summary>
        /// Write-only. A quality other than None starts a load when no prefab is loaded or the
        /// loaded prefab has a different quality and no load is pending; None destroys the loaded
        /// prefab and drops both sound references.
        /// </summary>
        public EngineSfxQuality SfxQuality {
            set {
                sfxQuality = value;
                if(!sfxLoading && sfxQuality != EngineSfxQuality.None && (engineSFX == null || ((engineSFX != null && engineSFX.engineSfxQuality != sfxQuality)))) {
                    LoadSFX();
                }
                if (sfxQuality == EngineSfxQuality.None && engineSFX != null) {
                    GameObject.Destroy(engineSFX.gameObject);
                    engineSFX = null;
                    internalSound = null;
                    externalSound = null;
                }
            }
        }

        /// <summary>
        /// Reports 1 when upgrades are disabled, so callers see an unmodified engine.
        /// </summary>
        public float PerformanceUpgrade {
            get {
                return usePerformanceUpgrade ? performanceUpgrade : 1f;
            }            
        }
        public bool IsRunning {
            get {
                return state == MotorState.Idle;
            }
        }
        public float Wear {
            get {
                return wearFactor;
            }
        }
        public float MaxTorque {
            get {
                return maxTorque;
            }
        }
        public float MaxFriction {
            get {
                return maxFriction;
            }
        }
        public float MinTorque {
            get {
                return minTorque;
            }
        }
        /// <summary>
        /// The setter ignores negative values, values at or above maxRPM, and any value while
        /// maxRPM is still 0 (before FindMaxTorque has run).
        /// </summary>
        public float MinRPM {
            get {
                return minRPM;
            }
            set {
                if(value >= 0 && maxRPM > 0 && value < maxRPM) {
                    minRPM = value;
                }
            }
        }
        public float MaxRPM {
            get {
                return maxRPM;
            }
        }
        public float LimitRPM {
            get {
                return cutoffRPM;
            }
        }
        public float DropRPM {
            get {
                return cutoffDrop;
            }
        }
        public float FlywheelRPM {
            get {
                return flywheelRPM;
            }
        }
        public float TopRPM {
            get {
                return topLimitRPM;
            }
        }
        public float BestRPM {
            get {
                return bestRPM;
            }
        }
        /// <summary>
        /// Rated horsepower scaled by current part condition, as shown to the player.
        /// </summary>
        public float ActualHP {
            get {
                return HP * OfflinePower;
            }
        }
        public float Power {
            get {
                return power;
            }
        }
        /// <summary>
        /// Each present part contributes (3 + value) / 4, so a value of 1 gives 1 and 0 gives 0.75.
        /// A missing oil counts as 0.75 and other missing parts as 1, e.g. oil power 0.6 alone
        /// gives 0.9 times carb and wear.
        /// </summary>
        public float OfflinePower {
            get {
                float oilpower = oil != null ? (3f + oil.Power) * 0.25f : 3f * 0.25f;
                float exhaustPower = exhaustmanifold != null ? (3f + exhaustmanifold.AccumulatedModifier) * 0.25f : 1f;
                float airFilterPower = airfilter != null ? (3f + airfilter.Modifier) * 0.25f : 1f;
                float ignitionPower = ignitionSystem != null ? (3f + ignitionSystem.Power) * 0.25f : 1f;
                float carbModifier = carb != null ? carbFlowProportion * carb.Modifier : 1f;
                return oilpower * exhaustPower * airFilterPower * ignitionPower * carbModifier * wearFactor;
            }
        }
        public float FreePower {
            get {
                return freePower;
            }
        }
        /// <summary>
        /// Standard horsepower from torque and RPM (RPM * torque / 5252), at the curve peak: 5000
        /// RPM * 300 / 5252 = 285.6 before hpRatio.
        /// </summary>
        public float HP {
            get {
                return bestRPM * maxTorque / 5252f * hpRatio;
            }
        }
        public float ExtraPower {
            get {
                return extraPower;
            }
        }
        /// <summary>
        /// Returns 0 before Init or without a carburetor.
        /// </summary>
        public float RequiredAirFlow {
            get {
                return inited && carb != null ? rpm * carb.MaxCFM : 0f;
            }
        }
        public float Mixture {
            get {
                return carb != null ? carb.mixture : 0f;
            }
        }
        public float RPM {
            get {
                return rpm;
            }
        }
        /// <summary>
        /// Per-second flywheel RPM change; returns 0 when physics time is paused, avoiding a
        /// division by zero.
        /// </summary>
        public float RpmSec {
            get {
                return Time.fixedDeltaTime > 0f ? rpmStepFlywheel / Time.fixedDeltaTime : 0f;
            }
        }
        public float MaxRpmInc {
            get {
                return maxRpmInc;
            }
        }
        public float Inertia {
            get {
                if(!inited) {
                    return 0f;
                }
                
                return inertiaSelf;                
            }
        }
        public float RpmInc {
            get {
                return rpmStep;
            }
        }
        public float CFM {
            get {
                return actualFlow;
            }
        }

        /// <summary>
        /// Caches the smoke emission module and stops any playing smoke. wearFactor starts at 1 so
        /// OfflinePower shows full condition before Init.
        /// </summary>
        public void Awake() {
            if (smoke != null) {
                smokeEmission = smoke.emission;
                ResetSmokeEmission();
            }
            wearFactor = 1f;
        }
        /// <summary>
        /// Drops timer and oil references so nothing held here outlives the component.
        /// </summary>
        void OnDestroy() {
            timerDamage = null;
            timerStarter = null;
            oil = null;            
        }
        public override string InfoString() {
            return base.InfoString() + string.Format("\nState: {0}\nRPM:{1}", state.ToString(), rpm);
        }
        /// <summary>
        /// Order matters here. base.Init sets inited before the part lookups, Reset clears run
        /// state before minRPM is chosen, and FindMaxTorque sets maxRPM before minTorque and
        /// carbFlowProportion read it.
        /// </summary>
        public override void Init() {
            base.Init();            
            if (inited) {                
                clutch = (Clutch)car.Get("Clutch", "Root");
                starter = (Starter)car.Get("Starter", "Root");                
                oil = (Oil)car.Get("Oil", "Root");                
                water = (Water)car.Get("Water", "Root");
                exhaustmanifold = (ExhaustManifold)car.Get("ExhaustManifold", "Root");
                ignitionSystem = (Ignition)car.Get("Ignition", "Root");
                fuel = (Fuel)car.Get("Fuel", "Root");
                carb = (Carburetor)car.Get("Carburetor", "Root");
                airfilter = (AirFilter)car.Get("AirFilter", "Root");
                sparks = (Sparks)car.Get("Sparks", "Root");
                manifold = (ExhaustManifold)car.Get("ExhaustManifold", "Root");
                midpipe = (ExhaustMidpipe)car.Get("ExhaustMidpipe", "Root");
            }
            // Fresh timers for idle wear and starter pacing; Init replaces any previous ones.
            timerDamage = new VTimer(2000);
            timerStarter = new VTimer(3);
            maxTorque = 0f;
            maxOriginalNetTorque = 0f;
            maxFriction = 0f;
            performanceUpgrade = 1f;
            brandDamageFactor = 1f;
            carbFlowProportion = 1f;
            Reset();
            minRPM = VFactory.useAutoClutch ? 300 : 200;
            revlimiter = false;
            lastTorques = new float[5];
            for(int i = 0; i < lastTorques.Length; i++) {
                lastTorques[i] = 0f;
            }
            ResetSmokeEmission();
            CalcOptimalFlow();
            CalcPerformanceUpgrade();
            
            // Without torque curve keys, maxTorque, bestRPM and the RPM limits keep their reset or
            // previous values.
            if (torqueCurve != null && torqueCurve.length > 0) {
                FindMaxTorque();
                minTorque = torqueCurve.Evaluate(minRPM);
                idleFilter = null;
                if (idleSFX != null) {
                    idleFilter = idleSFX.GetComponent<AudioDistortionFilter>();
                }
            }
            // r = factoryMaxFlow / optimalFlow; above 1 it is mirrored to 2 - r, so oversize and
            // undersize carbs are penalised alike, with a floor of 0.8. With optimal 600, a 540
            // carb gives 0.9 and a 750 carb gives 1.25 -> 0.75 -> 0.8.
            if (carb != null) {
                float cb = carb.factoryMaxFlow / optimalFlow;
                cb = cb > 1f ? 1f - (cb - 1f) : cb;
                carbFlowProportion = Mathf.Max(flowProportionLimit, cb);
            }
            // One brand wears 5% faster under overload, two wear 15% slower, and all others use 1.
            switch (brand) {
                case Brand.Walea:
                    brandDamageFactor = 1.05f;
                    break;
                case Brand.Beetle:
                case Brand.Abrogard:
                    brandDamageFactor = 0.85f;
                    break;
                default:
                    brandDamageFactor = 1f;
                    break;
            }
            // Clearing inited here makes FixedUpdate and Update skip this engine entirely.
            if (ignitionSystem == null || fuel == null || carb == null || car.oldFrame == null || car.newFrame == null) {
                inited = false;
            }
            // Publishes the initial values so other parts can read them from the frame at once.
            if (inited) {
                UpdateFrame(car.newFrame);
            }
        }
        /// <summary>
        /// Runs after all parts have initialised so the ignition's rev-cut values are available;
        /// without an ignition both stay 0, which disables Revlimiter.
        /// </summary>
        public override void PostInit() {
            if (ignitionSystem != null) {
                cutoffRPM = ignitionSystem.cutoffRPM;
                cutoffDrop = ignitionSystem.revDropRPM;
            } else {
                cutoffRPM = 0f;
                cutoffDrop = 0f;
            }
        }
        /// <summary>
        /// Destroys any current prefab first, then loads
        /// "&lt;quality&gt;_&lt;Brand&gt;_&lt;name&gt;" asynchronously. The prefix is empty for any
        /// quality other than Low, Medium or High, and a failed load leaves engineSFX null with
        /// sfxLoading cleared.
        /// </summary>
        public void LoadSFX() {
            if (car != null) {
                if (engineSFX != null) {
                    GameObject.Destroy(engineSFX.gameObject);
                }
                externalSound = null;
                internalSound = null;
                engineSFX = null;
                string shaderURL = string.Empty;
                switch (sfxQuality) {
                    case EngineSfxQuality.Low:
                        shaderURL = "low";
                        break;
                    case EngineSfxQuality.Medium:
                        shaderURL = "med";
                        break;
                    case EngineSfxQuality.High:
                        shaderURL = "hi";
                        break;
                }
                string key = string.Format("{0}_{1}_{2}", shaderURL, Brand, name);
                // Blocks the SfxQuality setter from stacking another load until the callback runs.
                sfxLoading = true;
                Addressables.LoadAssetAsync<GameObject>(key).Completed += delegate (AsyncOperationHandle<GameObject> asyncOperationHandle) {
                    sfxLoading = false;
                    if (asyncOperationHandle.Status == AsyncOperationStatus.Succeeded) {
                        // Unity's overloaded null check is true once this component has been
                        // destroyed, so the loaded asset is released instead of instantiated.
                        if (this == null) {
                            engineSFX = null;
                            internalSound = null;
                            externalSound = null;
                            Addressables.Release(asyncOperationHandle.Result);
                            return;
                        } else {
                            // The prefab is parented to the engine, so the sound moves with it and
                            // is destroyed with it.
                            var handle = Instantiate(asyncOperationHandle.Result, transform);
                            engineSFX = handle.GetComponent<EngineSFX>();
                            SetAudio();
                        }
                    }
                };
            }
        }
        /// <summary>
        /// Copies both sound components from the loaded prefab and configures them. High quality
        /// enables valves, external reverse sound and a 250-unit external range (80 otherwise), and
        /// both sounds cap RPM at 95% of maxRPM.
        /// </summary>
        private void SetAudio() {            
            if (engineSFX != null) {
                externalSound = engineSFX.externalSound;
                internalSound = engineSFX.internalSound;
            }
            bool hiQuality = engineSFX.engineSfxQuality == EngineSfxQuality.High;
            if (externalSound != null) {
                // Sets loudness and sporty from the exhaust parts before aggressiveness and volume
                // use them.
                GetDistortion();
                externalSound.optimiseAudioSources = SkrilStudio.DynamicSoundController.OptimiseAudioSources.Off;
                externalSound.gasPedalValueSetting = SkrilStudio.RealisticEngineSound.GasPedalValue.NotSimulated;
                externalSound.windNoiseEnabled = SkrilStudio.DynamicSoundController.WindNoiseEnum.On;
                externalSound.enableReverseGear = hiQuality;
                externalSound.enableReverseBeep = false;
                externalSound.enableValves = hiQuality ? SkrilStudio.DynamicSoundController.EngineValve.On : SkrilStudio.DynamicSoundController.EngineValve.Off;
                externalSound.valvesPitch = engineSFX.valvesPitch;
                externalSound.valveSpeed = engineSFX.valveSpeed;
                // Valve volume starts at zero; UpdateAudio raises it as the engine gets damaged.
                externalSound.allValvesVolume = 0f;
                externalSound.valvePosition = gameObject;
                externalSound.valvesRPMVolume = AnimationCurve.Linear(0f, 0.3f, 1f, 1f);
                externalSound.valvesMinDistance = 6f;
                externalSound.valvesMaxDistance = 20f;
                externalSound.engineShakeSetting = SkrilStudio.DynamicSoundController.EngineShake.Off;
                externalSound.maxRPMLimit = maxRPM * 0.95f;
                externalSound.pitchMultiplier = engineSFX.soundPitchMultiplier;
                externalSound.enableAggressivness = SkrilStudio.RealisticEngineSound.AggressivnessEnum.On;
                externalSound.aggressivnessMaster = engineSFX.soundAgressionLevel * sporty;
                externalSound.windMasterVolume = sfxVolume * opponentSFXDampeningVolume * engineSFX.externalWindLevel;
                externalSound.windMinDistance = 6f;
                externalSound.minDistance = 6f;
                externalSound.maxDistance = engineSFX.engineSfxQuality == EngineSfxQuality.High ? 250 : 80;
                externalSound.highFreqMin = engineSFX.hiFreq;
                externalSound.eqMedBoost = engineSFX.medFreq;
                externalSound.carMaxSpeed = 600f;
                // Puts the external sound at the right exhaust smoke point but centred on the
                // engine's local x axis.
                if (manifold != null && manifold.smokeR != null) {
                    externalSound.transform.position = manifold.smokeR.transform.position;                    
                    var pos = externalSound.transform.localPosition;
                    pos.x = 0f;
                    externalSound.transform.localPosition = pos;
                }
                engineSFX.externalSound.prefabType = hiQuality ? SkrilStudio.RealisticEngineSound.PrefabType.PoliceAudio : SkrilStudio.RealisticEngineSound.PrefabType.CheckpointPolice;
            }
            if (internalSound != null) {                
                internalSound.optimiseAudioSources = SkrilStudio.DynamicSoundController.OptimiseAudioSources.Off;
                internalSound.gasPedalValueSetting = SkrilStudio.RealisticEngineSound.GasPedalValue.NotSimulated;
                internalSound.windNoiseEnabled = SkrilStudio.DynamicSoundController.WindNoiseEnum.On;
                internalSound.enableReverseGear = true;
                internalSound.enableReverseBeep = false;
                internalSound.enableValves = hiQuality ? SkrilStudio.DynamicSoundController.EngineValve.On : SkrilStudio.DynamicSoundController.EngineValve.Off;
                internalSound.valvesPitch = engineSFX.valvesPitch;
                internalSound.valveSpeed = engineSFX.valveSpeed;
                internalSound.allValvesVolume = 0f;
                internalSound.valvePosition = gameObject;
                internalSound.valvesRPMVolume = AnimationCurve.Linear(0f, 0.1f, 1f, 1f);
                internalSound.valvesMinDistance = 6f;
                internalSound.valvesMaxDistance = 20f;
                internalSound.engineShakeSetting = SkrilStudio.DynamicSoundController.EngineShake.Off;
                internalSound.maxRPMLimit = maxRPM * 0.95f;
                internalSound.pitchMultiplier = engineSFX.soundPitchMultiplier;
                internalSound.enableAggressivness = SkrilStudio.RealisticEngineSound.AggressivnessEnum.On;
                internalSound.aggressivnessMaster = engineSFX.soundAgressionLevel * sporty;
                internalSound.windMasterVolume = sfxVolume * opponentSFXDampeningVolume * engineSFX.internalWindLevel;
                internalSound.windMinDistance = 6f;
                internalSound.minDistance = 6f;
                internalSound.maxDistance = 25f;                
                internalSound.carMaxSpeed = 600f;
                internalSound.masterVolume = sfxVolume * opponentSFXDampeningVolume * engineSFX.internalSoundLevel * loudness;
                // Puts the cockpit sound at the exhaust smoke point with its local x moved to the
                // driver's side.
                if (manifold != null && manifold.smokeR != null) {
                    internalSound.transform.position = manifold.smokeR.transform.position;
                    var pos = internalSound.transform.localPosition;
                    pos.x = 0f;                    
                    internalSound.transform.position = manifold.smokeR.transform.position;
                    var driverLocalPos = car.DriverPosition;
                    pos.x = transform.InverseTransformPoint(driverLocalPos).x;
                    internalSound.transform.localPosition = pos;
                }
                internalSound.prefabType = hiQuality ? SkrilStudio.RealisticEngineSound.PrefabType.PoliceAudio : SkrilStudio.RealisticEngineSound.PrefabType.CheckpointPolice;
            }
        }
        /// <summary>
        /// Returns the engine to a cold, stopped state. wearFactor is recomputed from the current
        /// modifier, and blownState is set so the first blow clamps the modifier just above
        /// maxRepairDamage.
        /// </summary>
        public override void Reset(VProp newProp = null) {
            state = MotorState.Stop;
            prevState = MotorState.Stop;
            brakeTorque = 0f;
            torque = 0f;
            rpm = 0f;
            flywheelRPM = 0f;
            rpmStep = 0f;
            rpmStepFlywheel = 0f;
            angularAcc = 0f;
            load = 0f;
            temperature = MIN_TEMP;
            exhaustTemperature = MIN_TEMP;
            maxDeliveredTorque = 0f;
            lastBestRPM = 0f;
            flywheelTorque = 0f;
            netTorque = 0f;
            actualFlow = 0f;
            actualOutFlow = 0f;
            actualPowerRatio = 0f;
            airTemp = VFactory.envAirTemperature;
            friction = 0f;
            extraPower = 1f;
            wearFactor = damageCurve.Evaluate(modifier);
            blownState = maxRepairDamage + 0.1f;
            blownEngineFX = false;
            base.Reset(newProp);
        }
        /// <summary>
        /// No manifold gives loudness 3 and sporty 3.5, and a manifold without midpipe gives 2 and
        /// 2.5. With a midpipe, each missing muffler (right, or left on a V pipe) adds 1 to type,
        /// e.g. type 2 gives 1.6 and 1.8. With all mufflers, sporty follows the exhaust performance
        /// rate.
        /// </summary>
        private void GetDistortion() {
            sporty = 1f;
            loudness = 1f;
            if(manifold == null) {
                loudness = 3f;
                sporty = 3.5f;
                return;
            }
            if(midpipe == null) {
                loudness = 2f;
                sporty = 2.5f;
                return;
            }
            if(midpipe != null) {
                int type = midpipe.hasRightMuffler ? 0 : 1;
                type += midpipe.forV && !midpipe.hasLeftMufler ? 1 : 0;
                if(type != 0) {
                    loudness = 0.8f * type;
                    sporty = 0.9f * type;
                    return;
                }
                loudness = 1f;
                sporty = manifold.ExhaustSystemPerformanceRate;
            }
        }
        /// <summary>
        /// Multiplies in the rate of each present part; the exhaust recalculates its power for this
        /// car before its rate is read.
        /// </summary>
        private void CalcPerformanceUpgrade() {
            performanceUpgrade = 1f;
            if (exhaustmanifold != null) {
                if(car != null) {
                    exhaustmanifold.RecalculatePower(car);
                }
                performanceUpgrade *= exhaustmanifold.ExhaustSystemPerformanceRate;
            }
            if (airfilter != null) {
                performanceUpgrade *= airfilter.performanceRate;
            }
            if (sparks != null) {
                performanceUpgrade *= sparks.performanceRate;
            }
            if (ignitionSystem != null) {
                performanceUpgrade *= ignitionSystem.performanceRate;
            }
        }
        /// <summary>
        /// Standard four-stroke airflow: cubic inches * RPM / 3456. For 5000 cc: 305.1 in^3 / 3456
        /// = 0.0883 CFM per RPM, and at 6000 RPM the flow floors to 529.
        /// </summary>
        private void CalcOptimalFlow() {
            cfmBaseValue = displacement * 0.061023746f / 3456f;            
            optimalFlow = Mathf.Floor(cfmBaseValue * maxRPM);
        }
        /// <summary>
        /// Needs at least two torque curve keys; the last key is reserved for topLimitRPM.
        /// </summary>
        private void FindMaxRpm() {
            maxRPM = torqueCurve[torqueCurve.length - 2].time;
        }
        /// <summary>
        /// Computes inertia, maxFriction, the RPM limits and the torque peak, then multiplies the
        /// peak by upgrade factors found under this transform. It also sets extraPower and
        /// maxRpmInc, and GetDetailedInfo calls it lazily when maxTorque is 0.
        /// </summary>
        public float FindMaxTorque() {
            inertiaSelf = flywheelMass / 2f * (flywheelRadius * flywheelRadius);
            if (frictionCurve != null && frictionCurve.length > 0) {
                maxFriction = frictionCurve.keys[frictionCurve.length - 1].value;
            }
            if (torqueCurve != null && torqueCurve.length > 0) {
                Keyframe lastKeyFrame = torqueCurve.keys[torqueCurve.length - 1];
                topLimitRPM = lastKeyFrame.time;
                FindMaxRpm();
                maxOriginalNetTorque = 0;
                maxTorque = 0;
                bestRPM = 0f;
                // Samples every 10 RPM up to topLimitRPM; the strict comparison keeps the lowest
                // RPM when several samples share the peak.
                for (float rs = 0; rs <= topLimitRPM; rs += 10) {
                    float t = torqueCurve.Evaluate(rs);
                    if (t > maxOriginalNetTorque) {
                        bestRPM = rs;
                        maxOriginalNetTorque = t;
                    }
                }
                // Adds the flywheel term at bestRPM and subtracts friction there, both scaled by
                // powerDistributionFactor, to the raw curve peak.
                maxOriginalNetTorque = GetFlywheelTorqueAtRPM(bestRPM) * VFactory.powerDistributionFactor + maxOriginalNetTorque - (frictionCurve.Evaluate(bestRPM) * brakeForce * VFactory.powerDistributionFactor);
                maxTorque = maxOriginalNetTorque;
                CalcOptimalFlow();
                float factor = 1f;
                if (usePerformanceUpgrade) {
                    Transform scm = VFactory.FindTransformInChild(transform, "Supercharger");
                    if (scm != null) {
                        Supercharger cyratraScript = scm.gameObject.GetComponent<Supercharger>();
                        if (cyratraScript != null) {
                            // Clamp01 caps the supercharger's boost at doubling, e.g. 400 CFM /
                            // 529 optimal * 0.2 = 0.151, giving factor 1.151.
                            float fac = 1f + Mathf.Clamp01((cyratraScript.GetMaxCfm() / optimalFlow) * boostFactor);
                            factor *= fac;
                        }
                    }
                    Transform emx = VFactory.FindTransformInChild(transform, "ExhaustManifold");
                    if (emx != null) {
                        if (exhaustmanifold == null) {
                            exhaustmanifold = emx.GetComponent<ExhaustManifold>();
                        }
                        if(exhaustmanifold != null && car != null) {
                            exhaustmanifold.RecalculatePower(car);
                            factor *= exhaustmanifold.ExhaustSystemPerformanceRate;
                        }
                        // All turbo contributions are summed before one Clamp01, so several turbos
                        // together add at most 100%.
                        Turbo[] cTurbos = emx.gameObject.GetComponentsInChildren<Turbo>();
                        if (cTurbos.Length > 0) {
                            float addFactor = 0f;
                            foreach (var pt in cTurbos) {
                                if (pt != null) {
                                    float fac = (((pt.GetMaxCfm() / optimalFlow)) * boostFactor);
                                    addFactor += fac;
                                }
                            }
                            factor *= 1f + Mathf.Clamp01(addFactor);
                        }
                    }
                    Transform af = VFactory.FindTransformInChild(transform, "AirFilter");
                    if (af != null) {
                        AirFilter cyratraScript = af.gameObject.GetComponent<AirFilter>();
                        if(cyratraScript != null) {
                            factor *= cyratraScript.performanceRate;
                        }                        
                    }                
                    Transform sparksGO = VFactory.FindTransformInChild(transform, "Sparks");
                    if (sparksGO != null) {
                        Sparks cyratraScript = sparksGO.gameObject.GetComponent<Sparks>();
                        if(cyratraScript != null) {
                            factor *= cyratraScript.performanceRate;
                        }                    
                    }
                    else if(car != null) {
                        maxTorque = 0;
                        return maxTorque;
                    }
                    Transform ignitionSystemGO = VFactory.FindTransformInChild(transform, "Ignition");
                    if (ignitionSystemGO != null) {
                        Ignition cyratraScript = ignitionSystemGO.gameObject.GetComponent<Ignition>();
                        if(cyratraScript != null) {
                            factor *= cyratraScript.performanceRate;
                        }                    
                    }
                }
                maxTorque *= factor;
                // Ratio of unboosted to boosted peak torque, below 1 when upgrades add torque;
                // falls back to 1 when maxTorque is 0.
                extraPower = maxTorque > 0 ? maxOriginalNetTorque / maxTorque : 1f;
                // Upgrades also let RPM climb faster, e.g. factor 1.15 turns 60 RPM per step into
                // 69.
                maxRpmInc = rpmPerSec * Time.fixedDeltaTime * factor;
                CalcOptimalFlow();
            }
            return maxTorque;
        }

        /// <summary>
        /// Hides both sounds while the engine is not initialised or physics is paused, then runs
        /// smoke, a pending blow effect and audio.
        /// </summary>
        void Update() {
            if (!inited || Time.fixedDeltaTime == 0) {
                if (externalSound != null) {
                    externalSound.gameObject.SetActive(false);
                }
                if (internalSound != null) {
                    internalSound.gameObject.SetActive(false);
                }
                return;
            }
            ApplySmoke();
            if (blownEngineFX) {
                BlownEngine();
            }
            if (state != MotorState.None) {
                UpdateAudio();
            }
        }

        /// <summary>
        /// Skipped for parked, tow-waiting and towed cars. The order is wear, freePower, power, the
        /// state machine, temperature, then publishing to the frame.
        /// </summary>
        void FixedUpdate() {
            if (!inited) {
                return;
            }
            if (car.AiMode == AIMode.Parking || car.AiMode == AIMode.TowWait || car.AiMode == AIMode.Towed) {
                return;
            }
            friction = 0f;            
            wearFactor = damageCurve.Evaluate(modifier);
            CalculateFreePower();
            CalculatePower();
            // Captures the state before the switch, so prevState ends up as the state this step
            // began in, not any state the switch moved to.
            MotorState changedState = state;
            switch (state) {
                // Cranking: the clutch spins the crank, and StartEngine needs it above minRPM +
                // 500 to catch; switching the ignition off returns to Stop.
                case MotorState.Start: {
                        brakeTorque = 0f;
                        actualPowerRatio = 1f;
                        if (!ignitionSystem.IsOn) {
                            state = MotorState.Stop;
                            break;
                        }
                        if (clutch != null) {
                            clutch.ApplyTorque(torque, brakeTorque, inertiaSelf);
                            rpm = clutch.RPM;
                        }                        
                        if (StartEngine(minRPM + 500f, true)) {
                            break;
                        }                        
                        break;
                    }
                // Stalls when power or ignition current is 0, fuel is empty, or a non-player
                // driver without auto clutch is below minRPM; the flywheel still runs for this
                // step.
                case MotorState.Idle: {
                        if(Power == 0 || ignitionSystem.Current == 0 || (rpm < minRPM && !car.Driver.isPlayer && !VFactory.useAutoClutch) || fuel.Amount == 0) {
                            state = MotorState.Stop;
                            car.Event(UpdateCommand.Notify, 5f);                            
                        }
                        RotateFlywheel();
                        ApplyTorque();
                        // Each timer tick removes car.RPM * 3e-7 * tempWear * dt, e.g. 3000 RPM *
                        // 3e-7 * 1 * 0.02 = 0.000018, and only while the modifier is above 0.1.
                        if (timerDamage.Tick()) {
                            //wear over time
                            float tempPerf = tempWearCurve.Evaluate(temperature * 100f);
                            if(modifier > 0.1f) {
                                modifier -= car.RPM * 0.0000003f * tempPerf * Time.fixedDeltaTime;
                            }
                        }
                        break;
                    }
                // Notifies once on the step after the engine left Start or Idle.
                case MotorState.Stop: {
                        if (prevState == MotorState.Start || prevState == MotorState.Idle) {
                            car.Event(UpdateCommand.Notify, 5f);
                        }
                        else if(car.AiMode == AIMode.Parking) {
                            temperature = VFactory.envAirTemperature;
                            exhaustTemperature = temperature;
                            airTemp = temperature;
                            prevState = state;
                            UpdateFrame(car.newFrame);
                            return;
                        }                        
                        // A stopped engine spins its flywheel down and feeds the clutch the drag
                        // that RotateFlywheel leaves in torque. With ignition current, a clutch
                        // pushing the crank above minRPM + 800 can start it without the starter.
                        rpm = 0f;
                        RotateFlywheel();
                        if(clutch != null) {
                            clutch.ApplyTorque(0, torque, inertiaSelf);
                            clutch.FreeRPM = rpm;
                            if (ignitionSystem.Current > 0) {
                                StartEngine(minRPM + 800f, false);
                            }
                        }
                        break;
                    }
            }
            // Runs for every state except the early parking return above.
            UpdateTemperature();            
            prevState = changedState;
            UpdateFrame(car.newFrame);
        }
        /// <summary>
        /// Copies this step's engine values into the frame; on the next step the same values are
        /// read back through car.oldFrame.
        /// </summary>
        private void UpdateFrame(VFrame frame) {
            frame.modifierEngine = modifier;
            frame.stateMotor = state;
            frame.rpmMotor = rpm;
            frame.rpmMotorMax = maxRPM;
            frame.rpmMotorBest = bestRPM;
            frame.rpmMotorStep = rpmStep;
            frame.rpmFlywheelStep = rpmStepFlywheel;
            frame.torqueFlywheel = flywheelTorque;
            frame.torqueNet = netTorque;
            frame.torqueMotor = torque;
            frame.brakeTorqueMotor = brakeTorque;
            frame.powerFreeMotor = freePower;
            frame.powerMotor = power;
            frame.fuelEconomy = fuelEconomy;
            frame.isRunningMotor = IsRunning;
            frame.tempMotor = temperature;            
            frame.loadMotor = load;
            frame.airFlowMotor = actualFlow;
            frame.airOutFlowMotor = actualOutFlow;
            frame.airBrakeMotor = airBrakeTorque;
            frame.frictionMotor = friction;
        }
        /// <summary>
        /// Rolls random factors that grow with fuel shortage, carb damage, wear, weak ignition and
        /// heat. A healthy part draws from [0, 0] and never blocks. Returns whether the engine
        /// ended in Idle.
        /// </summary>
        private bool StartEngine(float rpmLimit, bool useStarter) {
            if(inited && ignitionSystem.Current > 0) {
                VFrame pframe = car.oldFrame;
                // Below 3 units of fuel, critFuel is an integer from 0 to 9; a value above 8
                // halves starter RPM, and a value above 5 kills the engine just after it starts.
                int critFuel = fuel.Amount < 3 ? UnityEngine.Random.Range(0, 10) : 0;
                float carbFactor = UnityEngine.Random.Range(0f, 1f - carb.Modifier);
                float engineFactor = UnityEngine.Random.Range(0f, 1 - wearFactor);
                float igniFactor = UnityEngine.Random.Range(0f, 1f - ignitionSystem.Current);
                float hotFactor = UnityEngine.Random.Range(0f, temperature / 300f);

                // Starter RPM is cut by each failing factor, e.g. 800 with a worn engine (factor >
                // 0.3) becomes 640. A 1000 brake holds the crank until the first crank after Stop
                // or a starter timer tick releases half of max torque.
                if (useStarter && starter != null) {
                    rpm = pframe.rpmStarter;                    
                    rpm = critFuel > 8 ? rpm * 0.5f : rpm;
                    rpm = igniFactor > 0.45f ? rpm * 0.85f : rpm;
                    rpm = engineFactor > 0.3f ? rpm * 0.8f : rpm;
                    rpm = carbFactor > 0.35f ? rpm * 0.8f : rpm;
                    rpm = hotFactor > 0.5f ? rpm * 0.7f : rpm;
                    torque = 0f;
                    brakeTorque = 1000f; //Puts a stopper on the engine;
                    if (prevState == MotorState.Stop || timerStarter.Tick()) {
                        torque = maxTorque * 0.5f;
                        brakeTorque = 0f;                    
                    }
                }
                // Catching needs ignition, fuel and low ignition, wear and carb factors. Fuel
                // starvation or hotFactor above 0.5, which needs temperature above 150, drops it
                // straight back to Stop.
                if (rpm > rpmLimit) {
                    if (ignitionSystem.Current > 0 && fuel.Amount > 0 && igniFactor < 0.4f && engineFactor < 0.2f && carbFactor < 0.3f) {
                        state = MotorState.Idle;
                        car.Event(UpdateCommand.Notify, 2f);
                        if(critFuel > 5 || hotFactor > 0.5f) {
                            state = MotorState.Stop;
                            car.Event(UpdateCommand.Notify, 5f);
                        }
                        flywheelRPM = startupRPM;
                        rpm = startupRPM;
                    }
                    // A failed starter attempt that got past the RPM limit switches the car's
                    // ignition off.
                    if (state != MotorState.Idle && useStarter) {
                        car.Ignition = !useStarter;
                    }
                }                    
            }
            return state == MotorState.Idle;
        }
        /// <summary>
        /// Shows the external sound for low quality or any outside camera, and the internal sound
        /// only for the cockpit camera at higher quality.
        /// </summary>
        private void StartIdleSound() {
            if ((sfxQuality == EngineSfxQuality.Low || !car.cockpitCam) && externalSound != null) {
                externalSound.gameObject.SetActive(true);
            }
            else if (internalSound != null && sfxQuality != EngineSfxQuality.Low && car.cockpitCam) {
                internalSound.gameObject.SetActive(true);
            }
        }
		private void UpdateAudio() {
            // Sound plays only after cranking ends and while rpm is at least minRPM; otherwise
            // both sounds are hidden.
            if (state != MotorState.Start && rpm >= minRPM) {
                float powerDampening = 0f;
                float maxPowerThreshold = 1 - maxDamage;
                // Valve noise grows with damage. With maxDamage 0.2 the threshold is 0.6, and a
                // modifier of 0.4 gives 1 - (0.2 / 0.6) = 0.667; above the threshold dampening
                // stays 0.
                if (modifier <= maxDamage + (maxPowerThreshold / 2f)) {
                    float rawPowerDampening = (modifier - maxDamage) * (1f / (maxDamage + (maxPowerThreshold / 2f)));
                    powerDampening = 1f - Mathf.Lerp(0f, 1f, rawPowerDampening);
                }

                // The cockpit camera uses the internal sound, without the opponent dampening
                // factor, unless quality is Low.
                if (car.cockpitCam && sfxQuality != EngineSfxQuality.Low) {
                    if (internalSound != null) {                        
                        internalSound.masterVolume = sfxVolume * engineSFX.internalSoundLevel * loudness;
                        internalSound.allValvesVolume = sfxVolume * engineSFX.valvesSoundLevel * powerDampening * 0.5f;
                        internalSound.engineCurrentRPM = rpm;
                        internalSound.gasPedalPressing = car.acceleration > 0.05f;
                        internalSound.engineLoad = car.acceleration;
                        internalSound.windMasterVolume = sfxVolume * engineSFX.internalWindLevel;
                        internalSound.carCurrentSpeed = car.speed / 2f;
                        internalSound.isShifting = car.shiftInProgress;
                        internalSound.isReversing = car.Gear == 0;
                        if (!internalSound.gameObject.activeSelf) {
                            internalSound.gameObject.SetActive(true);
                        }

                    }
                    if (externalSound != null && externalSound.gameObject.activeSelf) {
                        externalSound.gameObject.SetActive(false);
                    }
                } else {
                    if (externalSound != null) {
                        // Low quality in the cockpit reuses the external sound at 65% volume.
                        float quality = sfxQuality == EngineSfxQuality.Low && car.cockpitCam ? 0.65f : 1f;
                        externalSound.masterVolume = sfxVolume * opponentSFXDampeningVolume * engineSFX.externalSoundLevel * loudness * quality;
                        externalSound.allValvesVolume = sfxVolume * opponentSFXDampeningVolume * engineSFX.valvesSoundLevel * powerDampening;
                        externalSound.engineCurrentRPM = rpm;
                        externalSound.gasPedalPressing = car.acceleration > 0.05f;
                        externalSound.engineLoad = car.acceleration;
                        externalSound.windMasterVolume = sfxVolume * opponentSFXDampeningVolume * engineSFX.internalWindLevel;
                        externalSound.carCurrentSpeed = car.speed / 2f;
                        externalSound.isShifting = car.shiftInProgress;
                        externalSound.isReversing = car.Gear == 0;
                        if (!externalSound.gameObject.activeSelf) {
                            externalSound.gameObject.SetActive(true);
                        }
                    }
                    if (internalSound != null && internalSound.gameObject.activeSelf) {
                        internalSound.gameObject.SetActive(false);
                    }
                }                
            } else {
                if (externalSound != null && externalSound.gameObject.activeSelf) {
                    externalSound.gameObject.SetActive(false);
                }
                if (internalSound != null && internalSound.gameObject.activeSelf) {
                    internalSound.gameObject.SetActive(false);
                }
            }
        }        
        /// <summary>
        /// Each part below its repair threshold draws a random severity, and a high draw scales
        /// torque by 0.7, 0.3 or 0.6. The worst case is 0.126, re-rolled every step, which makes a
        /// damaged engine stutter.
        /// </summary>
        private float GetRandomProblems() {
            float f = 1f;
            float cCarb = 0;
            float cEngine = 0;
            float cIgnition = 0;
            if(carb != null && carb.Modifier < carb.maxRepairDamage) {
                cCarb = UnityEngine.Random.Range(0f, 1f - carb.Modifier);
            }
            if(modifier < maxRepairDamage) {
                cEngine = UnityEngine.Random.Range(0f, 1f - wearFactor);
            }
            if (ignitionSystem != null && ignitionSystem.Current < ignitionSystem.maxRepairDamage) {
                cIgnition = UnityEngine.Random.Range(0f, 1f - ignitionSystem.Current);
            }
            f = cEngine > 0.35f ? f * 0.7f : f;
            f = cCarb > 0.15f ? f * 0.3f : f;
            f = cIgnition > 0.3f ? f * 0.6f : f;
            return f;
        }
        /// <summary>
        /// Integrates one physics step of crank and flywheel motion. It starts by zeroing this
        /// step's outputs, then subtracts friction, air braking and limiter torque from combustion
        /// torque and derives the torque sent to the clutch.
        /// </summary>
        private void RotateFlywheel() {
            VFrame pframe = car.oldFrame;
            float time = Time.fixedDeltaTime;
            load = 0;
            torque = 0;
            netTorque = 0;
            brakeTorque = 0f;
            actualFlow = 0f;
            actualOutFlow = 0f;
            actualPowerRatio = 0f;
            airTemp = car.newFrame.tempAirMotorIntake;            
            float currentInertia = inertiaSelf;
            float loadTorque = 0;
            float lastRpm = rpm;
            float currentTorque = 0;
            float throt = 0f;
            float intAir = optimalFlow;
            if(carb != null) {
                throt = carb.throttle;
                intAir = carb.air;
            }            
            if (clutch != null) {                
                // With a clutch attached, the driveline's inertia is used if it is larger than
                // engine plus clutch self-inertia, and the clutch's reflected torque becomes load.
                currentInertia = Mathf.Max(clutch.Inertia, inertiaSelf + clutch.InertiaSelf);                
                loadTorque = clutch.reflectedTorque;
                lastRpm = clutch.RPM;                
            }
            // Forced-induction loads published this step also count as load on the engine.
            load = loadTorque + car.newFrame.loadSupercharger + car.newFrame.loadTurbo;
            UpdateFlow(intAir);
            // Combustion torque only between minRPM and topLimitRPM with power above 0; outside
            // that range only friction and braking act.
            if (rpm >= minRPM && rpm < topLimitRPM && power > 0f) {                
                float airFactor = 0;
                // Intake air over the previous step's engine airflow. Excess above 1 is scaled by
                // boostFactor, e.g. 1.5 -> 1 + 0.5 * 0.2 = 1.1; with no previous airflow it stays
                // 0 and no combustion torque is produced.
                if (pframe.airFlowMotor > 0) {
                    airFactor = intAir / pframe.airFlowMotor;
                }
                if(airFactor > 1f) {
                    airFactor = 1f + ((airFactor - 1f) * boostFactor);
                }
                float airTempPerf = tempAirCurve.Evaluate(airTemp);
                float oilEff = (tempPerformanceCurve.Evaluate(temperature * 0.01f));                
                actualPowerRatio = oilEff * power * performanceUpgrade * pframe.mixtureCarb * airFactor * airTempPerf;
                currentTorque = (torqueCurve.Evaluate(rpm) * actualPowerRatio) * (VFactory.powerDistributionFactor);
                netTorque = currentTorque;
                // Overload wear: damage = torque ratio * brand * (1.2 - oil quality). E.g. 1.1 * 1
                // * 0.4 = 0.44 at dt 0.02 costs 0.0000044 modifier and adds 0.88 degrees.
                if(maxOriginalNetTorque > 0 && netTorque >= maxOriginalNetTorque) {
                    //wear from engine limiting power
                    float damage = netTorque / maxOriginalNetTorque * brandDamageFactor;                    
                    damage *= (1f - (oil != null ? oil.Quality : 0f) + 0.2f);
                    modifier -= damage * Time.fixedDeltaTime * 0.0005f;
                    temperature += damage * Time.fixedDeltaTime * 100f;                    
                    if (temperature > MAX_TEMP) {
                        temperature = MAX_TEMP;
                    }
                }
                // Clamped to [0, maxTorque] before random faults scale it.
                netTorque = Mathf.Clamp(netTorque, 0, maxTorque);
                netTorque *= GetRandomProblems();
            }
            // Friction is subtracted on every step, including below minRPM and while stopped.
            friction = frictionCurve.Evaluate(rpm) * brakeForce * VFactory.powerDistributionFactor;
            netTorque -= friction;
            angularAcc = netTorque / currentInertia;
            // Converts angular acceleration in rad/s^2 to RPM per step: 50 Nm / 0.5 = 100, and 100
            // * 30 / pi * 0.02 = 19.1 RPM.
            rpmStepFlywheel = angularAcc * 30f * time / 3.1415927f;
            airBrakeTorque = AirBrake(flywheelRPM, lastRpm, throt);
            if (airBrakeTorque > 0) {
                netTorque -= airBrakeTorque;
                angularAcc = netTorque / currentInertia;
                rpmStepFlywheel = angularAcc * 30f * time / 3.1415927f;                
            }
            if (ignitionSystem != null) {
                // Limiter torque is subtracted last, and the RPM step is recomputed whenever it
                // applies.
                float lmLoad = Revlimiter(cutoffRPM, cutoffDrop, currentInertia);
                if (lmLoad > 0f) {
                    netTorque -= lmLoad;
                    angularAcc = netTorque / currentInertia;
                    rpmStepFlywheel = angularAcc * 30f * time / 3.1415927f;
                }
            }
            
            // Averaging with the previous flywheel RPM halves each step's change and damps
            // oscillation.
            flywheelRPM = ((rpm + rpmStepFlywheel) + flywheelRPM) / 2f;
            rpm = (lastRpm + rpm) / 2f;
            NormalizeRPM();
            // Converts flywheel RPM to rad/s (pi * RPM / 30); times inertia this gives
            // flywheelTorque.
            angularAcc = 3.1415927f * flywheelRPM / 30f;
            flywheelTorque = angularAcc * currentInertia;
            rpmStep = rpm - pframe.rpmMotor;
            // Recomputed with the final RPM so the frame reports airflow matching it.
            UpdateFlow(intAir);
            torque = flywheelTorque + netTorque - load;
            // A stopped or cranking engine sends a fixed negative torque, which ApplyTorque or the
            // clutch treats as drag.
            if (state != MotorState.Idle) {            
                torque = -maxTorque * brakeForce * VFactory.powerDistributionFactor;
            }
        }
        /// <summary>
        /// With a clutch, rpm follows clutch RPM but moves at most maxRpmInc from the previous
        /// frame; e.g. last 2000, limit 60, clutch 2200 gives 2060. Without a clutch it follows the
        /// flywheel. Limiter and top clamps follow.
        /// </summary>
        private void NormalizeRPM() {
            if(clutch != null) {
                float lastMotorRPM = car.oldFrame.rpmMotor;
                float tmpRpm = clutch.RPM;
                float factor = 1f;
                if (tmpRpm - lastMotorRPM > 0) {
                    float m = lastMotorRPM + maxRpmInc * factor;
                    tmpRpm = tmpRpm > m ? m : tmpRpm;
                }
                else {
                    float m = lastMotorRPM - maxRpmInc * factor;
                    tmpRpm = tmpRpm < m ? m : tmpRpm;
                }                
                rpm = tmpRpm;
            }
            else {
                rpm = flywheelRPM;
            }
            if (revlimiter) {
                if (rpm > maxRPM) {
                    rpm = maxRPM;
                }
                if (flywheelRPM > MaxRPM) {
                    flywheelRPM = maxRPM;
                }
            }
            if (rpm > topLimitRPM) {                
                rpm = topLimitRPM;
            }
            else {
                // Idling AI or auto-clutch engines are held at minRPM. Otherwise a crank at or
                // below a third of minRPM (100 for 300) stalls and zeroes rpm.
                if (rpm < minRPM && state == MotorState.Idle && (car.AiMode != AIMode.Player || VFactory.useAutoClutch)) {                    
                    rpm = minRPM;
                }
                else if (rpm <= minRPM / 3f) {
                    rpm = 0f;
                    state = MotorState.Stop;
                }
            }            
            // Residual RPM under 10 on a stopped engine snaps to 0 so it comes to rest.
            if(rpm < 10) {
                if(state == MotorState.Stop || state == MotorState.None) {
                    rpm = 0;
                    state = MotorState.Stop;
                }
            }
            rpmStep = rpm - car.oldFrame.rpmMotor;
        }
        /// <summary>
        /// Out flow equals air + 0.25 * flow, e.g. flow 300 and air 320 give 375 + 20 = 395.
        /// </summary>
        private void UpdateFlow(float air) {
            actualFlow = cfmBaseValue * rpm;
            float diff = air - actualFlow;            
            actualOutFlow = (actualFlow * 1.25f) + diff;            
        }
        /// <summary>
        /// Negative torque becomes brake torque. Both parts are clamped to [0, MaxTorque], so -500
        /// with max 300 gives drive 0 and brake 300. They are published to the frame, tracked for
        /// peak delivery, and sent to the clutch.
        /// </summary>
        private void ApplyTorque() {            
            if(clutch != null) {
                if (torque >= 0f) {                
                    brakeTorque = 0f;
                }
                else {
                    brakeTorque = -torque;
                    torque = 0f;
                }

                torque = Mathf.Clamp(torque, 0, MaxTorque);
                brakeTorque = Mathf.Clamp(brakeTorque, 0, MaxTorque);

                car.newFrame.torqueMotor = torque;
                car.newFrame.brakeTorqueMotor = brakeTorque;
                if (maxDeliveredTorque < torque) {
                    maxDeliveredTorque = torque;
                    lastBestRPM = rpm;
                }


                clutch.ApplyTorque(torque, brakeTorque, inertiaSelf);
            }            
        }
        /// <summary>
        /// Flywheel angular velocity (pi * RPM / 30) times inertia; extraInertia lets callers
        /// include attached rotating parts.
        /// </summary>
        public float GetFlywheelTorqueAtRPM(float flywheelRpm, float extraInertia = 0f) {
            return 3.1415927f * flywheelRpm / 30f * (inertiaSelf + extraInertia);
        }
        /// <summary>
        /// Engine braking when the clutch turns faster than the flywheel and the throttle is closed
        /// or dropped by more than 0.1. Motor 2000 against clutch 3000 gives lerp(30, 125, 0.333) =
        /// 61.7 for flywheel torque 100, then eased from the last value at rate dt. Otherwise 0.
        /// </summary>
        private float AirBrake(float motorRpm, float clutchRpm, float throttle) {            
            VFrame pframe = car.oldFrame;
            float trq = 0;
            if (airBrake > 0 || state != MotorState.Idle)
            {                
                if (clutchRpm > 0 && clutchRpm > motorRpm) {
                    if (throttle == 0 || throttle < pframe.throttleCarb - 0.1f) {
                        float reduceFactor = 1 - Mathf.Clamp01(clutchRpm > 0 ? motorRpm / clutchRpm : 1f);                        
                        float maxFf = flywheelTorque * 1.25f;
                        trq = Mathf.Lerp(flywheelTorque * 0.3f, maxFf, reduceFactor) * airBrake * (1f - throttle);                        
                        trq = Mathf.Lerp(airBrakeTorque, trq, Time.fixedDeltaTime);    
                        return trq;
                    }
                }
                if(trq < 1) {
                    trq = 0;
                }
                else {
                    trq = Mathf.Lerp(airBrakeTorque, 0, Time.fixedDeltaTime);
                }
            }
            return trq;
        }        
        /// <summary>
        /// Works only while idling with the limiter enabled and non-zero cutoff and drop. It turns
        /// the wanted RPM drop per step into torque, pi * drop / (30 * dt) * inertia, scaled by car
        /// speed / 50, so it gives no torque at standstill.
        /// </summary>
        private float Revlimiter(float cutoff, float drop, float currentInertia) {
            revlimiter = false;
            float trq = 0;
            if (!useLimiter || cutoff == 0 || drop == 0 || state != MotorState.Idle) {
                return 0;
            }
            // A rising engine engages one step early, e.g. cutoff 6500 with step 40 engages above
            // 6460.
            float respRPM = cutoff - rpmStep;
            float respDrop = drop;
            if (respRPM > cutoff) {
                respRPM = cutoff;
            }
            if (rpm > respRPM) {
                revlimiter = true;
                if (rpmStepFlywheel > -drop || rpmStep >= 0) {                    
                    if (rpm > cutoff && rpmStepFlywheel > 0) {
                        respDrop += rpmStepFlywheel;
                    }
                    // E.g. drop 200, dt 0.02, inertia 0.5, speed 50: pi * 200 / 0.6 * 0.5 = 523.6
                    // Nm before revCutMultiplier.
                    if (respDrop > 0) {
                        float factor = car.speed / 50f;
                        trq = (3.1415927f * respDrop / (30f * Time.fixedDeltaTime)) * currentInertia * factor * revCutMultiplier;
                    }                    
                }
            }
            return trq;
        }
        
        /// <summary>
        /// Ignition current c gives (3 + c) / 4, so 0.75 to 1 for c in 0..1. Any other state, or a
        /// missing or switched-off ignition or missing fuel, gives 0, which zeroes power and stalls
        /// Idle.
        /// </summary>
        private void CalculateFreePower() {
            if (state == MotorState.Start || state == MotorState.Idle) {
                if (car != null && fuel != null && ignitionSystem != null && ignitionSystem.Current > 0 && ignitionSystem.IsOn) {
                    freePower = (3f + ignitionSystem.Current) * .25f;
                    return;
                }
            }
            freePower = 0f;
        }        
        /// <summary>
        /// Current enters twice, through freePower and igniPower: c = 0.6 gives 0.9 * 0.9 = 0.81
        /// before oil, exhaust, carb and wear; a missing ignition gives 0.
        /// </summary>
        private void CalculatePower() {            
            float oilpower = oil != null ? (3f + oil.Power) * .25f : 0.75f;            
            float exhaustPower = exhaustmanifold != null ? (3f + exhaustmanifold.AccumulatedModifier) * .25f : 0.75f;
            float igniPower = ignitionSystem != null ? (3f + ignitionSystem.Current) * .25f : 0f;
            power = freePower * oilpower * exhaustPower * igniPower * carbFlowProportion * wearFactor;
        }
        /// <summary>
        /// When not idling, the engine cools 0.3 degrees per second toward ambient air and the
        /// exhaust matches it. While idling, heat is generated, pulled toward exhaust temperature
        /// and mixed with oil and water, then heat damage and blowing are checked.
        /// </summary>
        private void UpdateTemperature() {
            float time = Time.fixedDeltaTime;
            if (car.AiMode == AIMode.Parking) {
                temperature = VFactory.envAirTemperature;
                exhaustTemperature = temperature;
            } else {
                if (state != MotorState.Idle) {
                    if (temperature > VFactory.envAirTemperature) {
                        temperature -= 0.30f * time;
                    } else {
                        temperature = VFactory.envAirTemperature;
                    }
                    if (temperature < MIN_TEMP) {
                        temperature = MIN_TEMP;
                    } else if (temperature > MAX_TEMP) {
                        temperature = MAX_TEMP;
                    }
                    exhaustTemperature = temperature;
                    return;
                }
                float nrpm = (rpm + car.oldFrame.rpmMotor) / 2f;
                if (nrpm > 0f) {
                    float totalHeatFactor = 0.12f;
                    float maxGeneratedHeat = 0.2f;
                    float cooledAir = 0.1f;
                    
                    // Exhaust heat rises with RPM * throttle and airflow and falls with out flow,
                    // starting from intake air temperature.
                    exhaustTemperature = nrpm * carb.throttle * totalHeatFactor + 
                        actualFlow * maxGeneratedHeat + 
                        car.newFrame.tempAirMotorIntake - 
                        actualOutFlow * cooledAir;

                    // E.g. 3000 of 6000 RPM at 85 degrees with no wear and perfect oil: 3000 * 1.5
                    // * 0.001 = 4.5 degrees per second; poor oil can multiply this by up to 11.
                    float rpmEffect = 1f + (nrpm / maxRPM) * 1f;
                    float coolantTempEffect = 1f + (1f - Mathf.Clamp01(temperature / OPTIMAL_TEMP) * 1f);
                    float engineWearEffect = 1f + (1f - wearFactor);
                    float oilQualityEffect = 1f + (1f - (oil != null ? oil.Quality : 0f)) * 10f;
                    float totalHeatGenerated = nrpm * 
                        engineWearEffect *
                        oilQualityEffect * 
                        rpmEffect * 
                        coolantTempEffect * 
                        0.001f;                    
                    temperature += totalHeatGenerated * time;
                    float heatTransferFactor = 1f;
                    temperature = Mathf.Lerp(temperature, exhaustTemperature, time * heatTransferFactor);
                    // Weighted mix with oil and water by amount; the engine's own weight grows
                    // with RPM. E.g. 90 with weight 2, oil 80 * 5, water 85 * 10 gives 1430 / 17 =
                    // 84.1.
                    if (water != null && water.Amount > 0 && oil != null && oil.Amount > 0) {
                        float waterPassFactor = 1f + nrpm / maxRPM * 2f;
                        float heatWaterFactor = (temperature * waterPassFactor + oil.temperature * oil.Amount + water.temperature * water.Amount) /
                            (oil.Amount + water.Amount + waterPassFactor);
                        temperature = heatWaterFactor;
                    }                    
                }
                if (temperature > OPTIMAL_TEMP) {
                    temperature -= 0.5f * time;
                }
                temperature = Mathf.Clamp(temperature, MIN_TEMP, MAX_TEMP);
                // Heat damage is temperature / 300 * dt * 0.01 per step, and the modifier never
                // falls below 0.01 here.
                if(temperature > damageTemp) {
                    modifier -= (temperature / 300f) * time * 0.01f;
                    if(modifier <= 0f) {
                        modifier = 0.01f;
                    }
                }
                // The first blow clamps the modifier to blownState and triggers the effects; later
                // blows at or below it cost 0.1 per second down to maxDamage. The engine stops
                // either way.
                if (temperature >= blowTemperature && state == MotorState.Idle) {
                    if (modifier > blownState) {
                        modifier = blownState;
                        blownEngineFX = true;
                    } else if (modifier > maxDamage) {
                        modifier -= 0.1f * time;
                    }
                    state = MotorState.Stop;
                }
            }
        }
        /// <summary>
        /// Stops the smoke if it is playing; a stopped system is left alone.
        /// </summary>
        public void ResetSmokeEmission() {
            if (smoke != null && smoke.isPlaying) {
                smokeEmission = smoke.emission;
                ParticleSystem.MinMaxCurve emission = smokeEmission.rateOverTime;
                emission.constantMax = 0f;
                emission.constantMin = 0f;
                smoke.Stop();
            }            
        }
        /// <summary>
        /// Runs once per blow because it clears blownEngineFX. Smoke restarts only if it has fully
        /// stopped.
        /// </summary>
        private void BlownEngine() {
            if (blownSFX != null) {
                blownSFX.loop = false;
                blownSFX.pitch = 1f;
                blownSFX.Play();
            }
            if (smoke != null && smoke.isStopped) {
                ResetSmokeEmission();
                smokeTime = blownSmokeTime;
                smoke.Play();
            }
            blownEngineFX = false;
        }
        /// <summary>
        /// Counts smokeTime down and stops at zero. The rate lerps from 10 to 100 by smokeTime / 3,
        /// so it stays at 100 until the last 3 seconds.
        /// </summary>
        private void ApplySmoke() {
            if (smoke != null && smoke.isPlaying) {
                smokeTime -= Time.fixedDeltaTime;
                if (smokeTime < 0f) {
                    smokeTime = 0f;
                    smoke.Stop();                    
                    return;
                }
                ParticleSystem.MinMaxCurve emission = smokeEmission.rateOverTime;
                float rate = Mathf.Lerp(10, 100, smokeTime / maxSmokeTime);
                emission.constantMax = rate;
                emission.constantMin = rate;
                smokeEmission.rateOverTime = emission;
            }
        }

        /// <summary>
        /// Reapplies master volume with the current loudness; UpdateAudio also rewrites it every
        /// frame while sound plays.
        /// </summary>
        public override void OnSFXVolumeChanged(float volume) {
            if (internalSound != null) {                                
                internalSound.masterVolume = sfxVolume * opponentSFXDampeningVolume * engineSFX.internalSoundLevel * loudness;
            }
            if (externalSound != null) {                
                externalSound.masterVolume = sfxVolume * opponentSFXDampeningVolume * engineSFX.externalSoundLevel * loudness;
            }
        }
        public override void OnCameraChanged(float index) {
            if (car != null) {
                if (externalSound != null) {
                    externalSound.audioListener = car.GetAudioListener();
                }
                if (internalSound != null) {
                    internalSound.audioListener = car.GetAudioListener();
                }
            }
        }
        /// <summary>
        /// A detached engine unloads its sound prefab; attaching again reloads it at High quality.
        /// </summary>
        public override bool Detach(Transform newParent = null, bool detachChilds = false) {
            if (base.Detach(newParent, detachChilds)) {
                SfxQuality = EngineSfxQuality.None;
                return true;
            }
            return false;            
        }
        public override void Attach(int parentSerial, string mountPoint = "") {
            base.Attach(parentSerial, mountPoint);
            SfxQuality = EngineSfxQuality.High;
        }
        /// <summary>
        /// Fills the [displacement], [type], [power], [torque] and [optimalflow] placeholders.
        /// Torque and flow are computed on demand if still 0, and an initialised engine shows
        /// values scaled by OfflinePower.
        /// </summary>
        public override string GetDetailedInfo(string str) {
            str = str.Replace("[displacement]", displacement.ToString("F0"));
            str = str.Replace("[type]", GetLabelForDetailedInfo("distribution." + distribution.ToString()));
            if(maxTorque == 0) {
                FindMaxTorque();
            }
            str = str.Replace("[power]", (Inited ? ActualHP : HP).ToString("F0"));
            str = str.Replace("[torque]", (Inited ? maxTorque * OfflinePower : maxTorque).ToString("F0"));
            if(optimalFlow == 0) {
                CalcOptimalFlow();
            }
            str = str.Replace("[optimalflow]", optimalFlow.ToString("F0"));
            return str;
        }
        /// <summary>
        /// Only frames are checked; any other part is Incompatible. An L6 fits only seven frame
        /// brands (else Size), a supercharger above Low layout clashes with a hood-mounted intake
        /// (Scoop), and inline manifolds need a non-V midpipe while V manifolds need a V one
        /// (Manifold).
        /// </summary>
        protected override Compatibility InternalCheckCompatibility(VComp comp) {
            if (comp.Id == VComponent.Frame) {
                Frame cframe = (Frame)comp;
                switch (distribution) {
                    case Distributions.L6:
                        if(cframe.Brand != Brand.Buthanbang && cframe.Brand != Brand.Camira && cframe.Brand != Brand.Wanja && cframe.Brand != Brand.Kanji && cframe.Brand != Brand.Narnoo && cframe.Brand != Brand.Magura && cframe.Brand != Brand.Jingu) {
                            return Compatibility.Size;
                        }
                        break;
                }
                ExhaustManifold excomp = transform.GetComponentInChildren<ExhaustManifold>();
                Supercharger scharger = GetComponentInChildren<Supercharger>();
                if (comp.Car != null) {                    
                    if (scharger != null && scharger.layout != Supercharger.LayoutType.Low) {
                        if (comp.Car.Get("AirIntake", "AirIntakeHoodMount") != null) {
                            return Compatibility.Scoop;
                        }
                    }
                    ExhaustMidpipe pipe = (ExhaustMidpipe)comp.Car.Get("ExhaustMidpipe", "Root");
                    if (pipe != null && excomp != null) {
                        switch (excomp.distribution) {
                            case Distributions.L4:
                            case Distributions.L6:
                                if(pipe.forV) {
                                    return Compatibility.Manifold;
                                }
                                break;
                            case Distributions.V6:
                            case Distributions.V8:
                                if (!pipe.forV) {
                                    return Compatibility.Manifold;
                                }
                                break;
                        }
                    }
                }
                return Compatibility.Compatible;
            }
            return Compatibility.Incompatible;
        }
        /// <summary>
        /// Recomputes maxRPM and optimalFlow straight from the torque curve, so it works before
        /// Init; needs at least two curve keys.
        /// </summary>
        public float GetMaxFlow() {
            FindMaxRpm();
            CalcOptimalFlow();
            return optimalFlow;
        }
    }
}
