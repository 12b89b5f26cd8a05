/*
 * Models a belt-driven supercharger that adds intake air and crankshaft load to each physics
 * frame, and also animates and voices it. Init fits the bird catcher, the air duct and, for the
 * tower layout, the belt and rods to the body's hood level, looks up the motor, carburetor and
 * oil, and caches maxCfm for scaling. FixedUpdate reads engine rpm from the previous frame,
 * derives airflow from cfmAtRpm and load from loadCurve, and adds both to the new frame; for the
 * low layout it also writes back a reduced intake flow. Update uses the rpm and cfmVolume that
 * FixedUpdate leaves behind to spin shafts, set the valves and drive the looping sound.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Supercharger: VComp, IAirDrag
    {
        public AudioSource chargerSfx;
        public float chargerSfxOwnVolume = 1f;
        AudioLowPassFilter lowPassFilter;

        public Transform valves;
        public GameObject birdCatcher;

        public GameObject belt;

        public GameObject airduct;
        private float originalAirductLength;
        public Transform airductTarget;

        public GameObject frameRods;
        private float originalFrameRodsLength;
        public Transform frameRodsTarget;
        private Transform frameRodsPivot;

        public GameObject connectingbelt;
        private float originalConnectingbeltLength;
        public Transform connectingBeltTarget;
        private Transform connectingBeltPivot;

        public Transform topShaft;
        public Transform bottomShaft;
        public Transform tensionerShaft;
        private Vector3 shaftRotation;

        /// <summary>
        /// Volume factor used while the cockpit camera is active.
        /// </summary>
        private float sfxDampeningFactor = 0.8f;

        public enum LayoutType
        {
            Low,
            Normal,
            Tower
        }

        public enum BoostType
        {
            Root,
            Blower
        }

        [SerializeField]
        protected LayoutType layoutType;
        [SerializeField]
        protected BoostType boostType;

        [HideInInspector]
        public LayoutType layout
        {
            get { return layoutType; }
        }

        public AnimationCurve cfmAtRpm;
        public AnimationCurve loadCurve;
        public AnimationCurve controlCurve;

        public float airDrag;
        public float Drag
        {
            get { return airDrag; }
        }

        /// <summary>
        /// Starts at 100 and FindMaxCfm only raises it, so it acts as a floor for the cfmVolume
        /// divisor.
        /// </summary>
        private float maxCfm = 100;

        /// <summary>
        /// Fraction by which supplied cfm exceeds the motor's previous airflow; it is 0 whenever
        /// there is no boost.
        /// </summary>
        [HideInInspector]
        public float overboost;

        private float cfm;
        private float rpm;
        private float motorMaxRpm;
        private float cfmVolume;

        private VFrame frame;

        private float load;
        private float soundRatio;
        private VTimer wearTimer;
        private Oil oil;
        private Motor motor;
        private Carburetor carb;
        private float rpmRatio;
        private float maxLoad;
        /// <summary>
        /// Last tick's load, averaged with the current one before the result is added to the frame.
        /// </summary>
        private float prevLoad;

        private void Awake()
        {
        }

        public override void Init()
        {
            base.Init();
            SetBeltVisibility();
            if (inited)
            {
                if (chargerSfx != null && lowPassFilter == null)
                {
                    // Added once and reused on later Init calls, cutting above 4000 Hz; Update
                    // switches it on only in the cockpit view.
                    lowPassFilter = chargerSfx.gameObject.AddComponent<AudioLowPassFilter>();
                    lowPassFilter.cutoffFrequency = 4000;
                }

                if (Application.isPlaying)
                {
                    // AIRDUCT
                    if (airduct != null)
                    {
                        // Native mesh extents along the axis each part is stretched on: z for the
                        // duct mesh, y for the belt and rods. They are read only in play mode.
                        originalAirductLength = airduct.GetComponent<MeshFilter>().sharedMesh.bounds.size.z;
                    }

                    // CONNECTINGBELT
                    if (connectingbelt != null)
                    {
                        originalConnectingbeltLength = connectingbelt.GetComponent<MeshFilter>().sharedMesh.bounds.size.y;
                    }

                    // FRAMERODS
                    if (frameRods != null)
                    {
                        originalFrameRodsLength = frameRods.GetComponent<MeshFilter>().sharedMesh.bounds.size.y;
                    }
                }

                motor = (Motor)car.Get(VComponent.Motor, "Root");
                if (motor != null)
                {
                    // The fallback of 1 keeps rpm / motorMaxRpm finite; with no motor, inited is
                    // cleared below anyway.
                    motorMaxRpm = motor.MaxRPM;
                }
                else
                {
                    motorMaxRpm = 1;
                }

                oil = (Oil)car.Get(VComponent.Oil, "Root");
                carb = (Carburetor)car.Get(VComponent.Carburetor, "Root");

                Body body = (Body)car.Get(VComponent.Body, "Root");
                if (body != null)
                {
                    Transform tfToLookAt = VFactory.FindChild(body.transform, "HoodLevel");
                    if (tfToLookAt != null)
                    {
                        if (birdCatcher != null)
                        {
                            // The bird catcher is lifted in its parent's space by the world height
                            // gap between the hood level and that parent.
                            Transform spawnPoint = transform.parent; //SpawnPoint

                            Vector3 birdCatcherPos = Vector3.zero;
                            birdCatcherPos.y = tfToLookAt.position.y - spawnPoint.position.y;
                            birdCatcher.transform.localPosition = birdCatcherPos;

                            //bird catcher height
                            if (layoutType != LayoutType.Low)
                            {
                                if (airductTarget != null && originalAirductLength != 0)
                                {
                                    float maxHeight = (airductTarget.position - airduct.transform.position).magnitude;
                                    // The duct's y scale becomes the distance to its target over
                                    // its native length, e.g. 0.6 over a 0.4 mesh gives 1.5.
                                    airduct.transform.localScale = new Vector3(airduct.transform.localScale.x, maxHeight / originalAirductLength, airduct.transform.localScale.z);
                                }
                                else
                                {
                                    airduct.transform.localScale = new Vector3(airduct.transform.localScale.x, originalAirductLength, airduct.transform.localScale.z);
                                }
                            }

                            //Tower set Height connectingbelt and framerods
                            if (layoutType == LayoutType.Tower)
                            {
                                // CONNECTINGBELT
                                if (connectingBeltTarget != null && originalConnectingbeltLength != 0)
                                {
                                    connectingBeltPivot = connectingbelt.transform.parent;
                                    if (connectingBeltPivot != null)
                                    {
                                        float maxHeight = (connectingBeltTarget.position - connectingBeltPivot.position).magnitude;
                                        // The tower layout stretches the parents of the belt and
                                        // rods, not the meshes themselves, by the same
                                        // target-distance ratio.
                                        connectingBeltPivot.transform.localScale = new Vector3(connectingBeltPivot.transform.localScale.x, maxHeight / originalConnectingbeltLength, connectingBeltPivot.transform.localScale.z);
                                    }
                                }

                                //FRAMERODS
                                if (frameRodsTarget != null && originalFrameRodsLength != 0)
                                {
                                    frameRodsPivot = frameRods.transform.parent;
                                    if (frameRodsPivot != null)
                                    {
                                        float maxHeight = (frameRodsTarget.position - frameRodsPivot.position).magnitude;
                                        frameRodsPivot.transform.localScale = new Vector3(frameRodsPivot.transform.localScale.x, maxHeight / originalFrameRodsLength, frameRodsPivot.transform.localScale.z);
                                    }
                                }
                            }
                        }
                    }
                }

                // Without a carburetor or motor the charger stays uninitialized, so FixedUpdate
                // and Update return at once; the setup below still runs.
                if (carb == null || motor == null)
                {
                    inited = false;
                }

                wearTimer = new VTimer(20);
                // The load curve's value at full rpm ratio is the limit that FixedUpdate clamps
                // load to, in both directions.
                maxLoad = loadCurve.Evaluate(1);
                Reset();

                FindMaxCfm();
                // Bigger chargers sound louder: a maxCfm of 750 gives 0.75, and Lerp clamps the
                // result at 1 from 1500 up.
                soundRatio = Mathf.Lerp(0.5f, 1, maxCfm / 1500); //1.0 = GT30 boost
            }

            // Lengths still zero here, as outside play mode or with flat meshes, default to 1.
            if (airduct != null && originalAirductLength == 0)
            {
                originalAirductLength = 1;
            }

            if (connectingbelt != null && originalConnectingbeltLength == 0)
            {
                originalConnectingbeltLength = 1;
            }

            if (frameRods != null && originalFrameRodsLength == 0)
            {
                originalFrameRodsLength = 1;
            }
        }

        override public void Reset(VProp newProp = null)
        {
            rpm = 0;
            load = 0;
            rpmRatio = 0;
            cfm = 0;
            base.Reset(newProp);
        }

        private void Update()
        {
            if (!inited || chargerSfx == null)
            {
                return;
            }

            // A zero fixed step is treated as paused: the sound stops and no animation runs.
            if (Time.fixedDeltaTime == 0)
            {
                if (chargerSfx.isPlaying)
                {
                    chargerSfx.Stop();
                }
                return;
            }

            if (rpm > 0)
            {
                //venirotation
                float value = rpm / 60 * 3 * 360 * Time.deltaTime;
                if (topShaft != null && topShaft.gameObject.activeInHierarchy) topShaft.Rotate(value, 0, 0);
                if (bottomShaft != null && bottomShaft.gameObject.activeInHierarchy) bottomShaft.Rotate(value, 0, 0);

                //tensioner opposite rotation X
                if (tensionerShaft != null && tensionerShaft.gameObject.activeInHierarchy) tensionerShaft.Rotate(-value, 0, 0);
            }

            if (valves != null)
            {
                // Throttle passed through controlCurve, capped at 1, opens the valves up to 90
                // degrees about local z.
                float ctrl = controlCurve.Evaluate(car.acceleration);
                float val = 90 * Mathf.Min(1, ctrl);
                valves.localRotation = Quaternion.Euler(new Vector3(0, 0, -val));
            }

            if (cfmVolume > 0 && rpm > 0)
            {
                if (lowPassFilter != null)
                {
                    lowPassFilter.enabled = car.cockpitCam;
                }

                // The cockpit view lowers volume to 0.8; any opponent dampening other than 1
                // multiplies it by half that value.
                float dampeningFactor = car.cockpitCam ? sfxDampeningFactor : 1.0f;
                if (opponentSFXDampeningVolume != 1f) dampeningFactor *= opponentSFXDampeningVolume * 0.5f;

                if (!chargerSfx.isPlaying)
                {
                    chargerSfx.loop = true;
                    chargerSfx.Play();
                }

                // Volume keeps a 10 % floor at zero rpm ratio and reaches full at max rpm; pitch
                // is 1 at 4000 rpm and rises by 0.125 per 1000.
                chargerSfx.volume = sfxVolume * chargerSfxOwnVolume * soundRatio * (0.1f + 0.9f * rpmRatio) * dampeningFactor;
                chargerSfx.pitch = 0.5f + rpm / 8000;
            }
            else
            {
                if (chargerSfx.isPlaying)
                {
                    chargerSfx.Stop();
                }
            }
        }

        private void FixedUpdate()
        {
            if (!inited)
            {
                return;
            }

            VFrame oldFrame = car.oldFrame;
            frame = car.newFrame;

            // A missing frame, a zero MaxRpmInc (used later as a divisor) or a motor state other
            // than Idle clears all output and smoothing, so the charger adds nothing this tick.
            if (frame == null || oldFrame == null || motor.MaxRpmInc == 0 || motor.state != MotorState.Idle)
            {
                rpm = 0;
                rpmRatio = 0;
                cfm = 0;
                load = 0;
                overboost = 0;
                cfmVolume = 0;
                load = 0;
                prevLoad = 0;
                overboost = 0;
                return;
            }

            if (wearTimer.Tick())
            {
                // Wear uses the previous tick's rpm and stops once modifier is 0.1 or less. Oil
                // quality 1 gives a multiplier of 1, quality 0 gives 40 and no oil gives 100; e.g.
                // rpm 5000, quality 0.5 and a 0.02 s step remove 5000 × 5e-8 × 20.5 × 0.02 ≈
                // 0.0001.
                if (rpm > 0 && modifier > 0.1f) //wear of vehicle
                {
                    float wearMultiplier = oil != null ? 40 - 39 * oil.Quality : 100;
                    modifier -= rpm * 0.00000005f * wearMultiplier * Time.fixedDeltaTime;
                }
            }

            rpm = oldFrame.rpmMotor;
            rpmRatio = Mathf.Clamp01(rpm / motorMaxRpm);

            // Below 20 % throttle or 1000 rpm, nothing is added to the frame this tick.
            if (car.acceleration < 0.2f || rpm < 1000)
            {
                //no boost
                cfm = 0;
                load = 0;
                overboost = 0;
                cfmVolume = 0;
                return;
            }

            cfm = cfmAtRpm.Evaluate(rpmRatio);
            float airReqFlow = frame.airReqFlow;
            // A blower supplies at least what the engine demands, while a Root type stays on its
            // curve.
            if (boostType == BoostType.Blower && cfm < airReqFlow)
            {
                //belt driven generate enough CFM
                cfm = airReqFlow;
            }

            float airIntakeFlow = frame.airIntakeFlow;
            // The low layout takes its air out of the intake flow: intake 300 and cfm 200 leave
            // 100 for the intake, while intake 150 caps cfm at 150 and leaves 0.
            if (layoutType == LayoutType.Low)
            {
                //carb boost borrows CFM from Air Intake
                if (airIntakeFlow < cfm)
                {
                    cfm = airIntakeFlow;
                    airIntakeFlow = 0;
                }
                else
                {
                    airIntakeFlow = airIntakeFlow - cfm;
                }
            }
            cfmVolume = cfm / maxCfm;
            // Computed before the 110 % cap below: cfm 330 against a motor airflow of 300 gives
            // 0.1.
            overboost = oldFrame.airFlowMotor > 0 ? cfm / oldFrame.airFlowMotor - 1 : 0;

            load = loadCurve.Evaluate(rpmRatio) * car.acceleration;
            //load must bounds Maximum load of crankshaft
            if (load > maxLoad)
            {
                load = maxLoad;
            }
            else if (load < -maxLoad)
            {
                load = -maxLoad;
            }
            // Any excess over 110 % of demand is pulled toward that cap more strongly at high rpm:
            // demand 200, cfm 300 and rpmRatio 0.5 give Lerp(300, 220, 0.5) = 260.
            float maxAirReqFlowLimit = airReqFlow * 1.10f;
            if (cfm > maxAirReqFlowLimit)
            {
                cfm = Mathf.Lerp(cfm, maxAirReqFlowLimit, rpmRatio);
            }

            // Load is halved when the motor's rpm step is zero and kept whole once the step
            // reaches MaxRpmInc, since Lerp clamps the ratio.
            load = Mathf.Lerp(load * 0.5f, load, oldFrame.rpmMotorStep / motor.MaxRpmInc);
            frame.airFlow = frame.airFlow + cfm;
            // These add to whatever the frame already holds, and the load added is the mean of
            // this tick's value and the last one.
            frame.loadSupercharger = frame.loadSupercharger + (prevLoad + load) / 2;
            frame.airIntakeFlow = airIntakeFlow;
            prevLoad = load;
        }

        /// <summary>
        /// Samples cfmAtRpm every 0.05 from 0 to its last key's time and keeps any value above the
        /// current maxCfm. It never lowers maxCfm, so repeated calls only confirm or raise it.
        /// </summary>
        private void FindMaxCfm()
        {
            if (cfmAtRpm != null && cfmAtRpm.length > 0)
            {
                Keyframe kf = cfmAtRpm[cfmAtRpm.length - 1];
                for (float i = 0; i <= kf.time; i += 0.05f)
                {
                    float value = cfmAtRpm.Evaluate(i);
                    if (value > maxCfm)
                    {
                        maxCfm = value;
                    }
                }
            }
        }

        private void SetBeltVisibility()
        {
            if (belt == null)
            {
                return;
            }

            if (car == null)
            {
                belt.SetActive(true);
                return;
            }

            // The belt is shown only in the editing mechanic mode, or always when no car is
            // attached.
            belt.SetActive(car.EditMode == CarLogic.MechanicMode.Editing);
        }

        protected override void InternalCommand(InternalCommandType command)
        {
            if (command == InternalCommandType.MechanicModeChanged)
            {
                if (belt != null)
                {
                    SetBeltVisibility();
                }
            }
        }

        /// <summary>
        /// Only carburetors can be compatible. A non-low layout on a car with a hood-mounted air
        /// intake reports Scoop first; otherwise Low and Normal accept V6 or V8 distributions and
        /// Tower accepts only V8, with any other distribution reporting Distribution.
        /// </summary>
        protected override Compatibility InternalCheckCompatibility(VComp comp)
        {
            if (comp.Id == VComponent.Carburetor)
            {
                if (layoutType != LayoutType.Low && comp.Car != null && comp.Car.Get(VComponent.AirIntake, "AirIntakeHoodMount") != null)
                {
                    return Compatibility.Scoop;
                }

                Carburetor carb = (Carburetor)comp;

                switch (layoutType)
                {
                    case LayoutType.Low:
                    case LayoutType.Normal:
                        return carb.distribution == Motor.Distributions.V6 || carb.distribution == Motor.Distributions.V8 ? Compatibility.Compatible : Compatibility.Distribution;
                    case LayoutType.Tower:
                        return carb.distribution == Motor.Distributions.V8 ? Compatibility.Compatible : Compatibility.Distribution;
                }
            }

            return Compatibility.Incompatible;
        }

        public override void OnSFXVolumeChanged(float volume)
        {
            if (chargerSfx != null)
            {
                // Sets the volume at once, without dampening or rpm scaling; Update recomputes it
                // each frame while the sound plays.
                chargerSfx.volume = volume * chargerSfxOwnVolume;
            }
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[cfm]", string.Format("{0:F0}", GetMaxCfm()));

            return str;
        }

        public float GetMaxCfm()
        {
            // Before Init succeeds, the curve is scanned on demand so the detailed info still
            // shows a figure.
            if (!inited)
            {
                FindMaxCfm();
            }
            return maxCfm;
        }
    }
}
