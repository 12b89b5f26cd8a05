using UnityEngine;

namespace JALVIVIK.Vehicle 
{
    /// <summary>
    /// Base component class that controls general UI of exhaust manifold, exhaust check, emissions and sounds.
    /// </summary>
    public class ExhaustManifold : VComp
    {
        /// <summary>
        /// Combined with the midpipe's rate in RecalculatePower.
        /// </summary>
        public float performanceRate = 1f;

        /// <summary>
        /// Set the distribution of the engine this manifold is fit for. So we can separate Inline, V6 and V8 manifolds.
        /// </summary>
        public Motor.Distributions distribution;

        /// <summary>
        /// Tip position for straight pipe.
        /// </summary>
        public Transform TipPositionR;

        /// <summary>
        /// Tip position for straight pipe. In twin config, this must be mirrored.
        /// </summary>
        public Transform TipPositionL;

        /// <summary>
        /// Main exhaust smoke (right) particles.
        /// </summary>
        public ParticleSystem smokeR;

        /// <summary>
        /// Main exhaust smoke (left) particles. Only works in twin configs.
        /// </summary>
        public ParticleSystem smokeL;

        /// <summary>
        /// Backfire is the fire that occurs as unburnt fuel reaches the exhaust system and explodes or exhaust back pressure causes the fire. 
        /// </summary>
        public ParticleSystem backfireR;

        /// <summary>
        /// Backfire is the fire that occurs as unburnt fuel reaches the exhaust system and explodes or exhaust back pressure causes the fire. 
        /// </summary>
        public ParticleSystem backfireL;

        /// <summary>
        /// Smoke lifetime over vehicle speed.
        /// </summary>
        public AnimationCurve smokeLifetime;

        /// <summary>
        /// Gets the modifier of the whole exhaust system, including the midpipe and its mufflers.
        /// </summary>
        [HideInInspector]
        public float AccumulatedModifier
        {
            get
            {
                // Recomputed on every read from the current midpipe reference and modifier.
                RecalculateModifiers();
                return accumulatedModifier;
            }
        }

        /// <summary>
        /// Gets the turbo configuration found under this manifold.
        /// </summary>
        [HideInInspector]
        public TurboType turboType = TurboType.NONE;

        /// <summary>
        /// Performance rate of the whole exhaust system.
        /// </summary>
        [HideInInspector]
        public float ExhaustSystemPerformanceRate = 1f;

        public bool StageByPassValve
        {
            get
            {
                // Proxies the StagePipe found among the children in Init; without one it reads
                // false and writes are ignored.
                if (stagePipe != null)
                    return stagePipe.byPassValve;
                return false;
            }
            set
            {
                if (stagePipe != null)
                    stagePipe.byPassValve = value;
            }
        }

        public float StageBypassLimit
        {
            get
            {
                if (stagePipe != null)
                    return stagePipe.bypassLimit;
                return 0;
            }
        }


        private float accumulatedModifier = 1f;
        private Motor motor;
        private Ignition ignition;
        private float smokeColor;
        private bool twin = false;
        private ExhaustMidpipe midpipe;
        private ParticleSystem.EmissionModule emissionR;
        private ParticleSystem.EmissionModule emissionL;
        private VTimer timer;
        private StagePipe stagePipe;

        private void Awake()
        {
            if (smokeR != null)
            {
                emissionR = smokeR.emission;
                ResetEmission();
            }
            if (smokeL != null)
            {
                emissionL = smokeL.emission;
                ResetEmission();
            }
        }

        /// <summary>
        /// Reset the playback of particle effects.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            ResetEmission();
        }

        /// <summary>
        /// Stop the playback of particle effects.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            ResetEmission();
        }

        /// <summary>
        /// Initializes the manifold, resolves its references and sets up the turbo configuration.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Starts from this manifold's own modifier until a midpipe is resolved.
            accumulatedModifier = modifier;
            // V6 and V8 manifolds drive both the left and right emitters; RepositionEffects may
            // replace this with the midpipe's setting.
            twin = (distribution == Motor.Distributions.V6 || distribution == Motor.Distributions.V8);
            timer = new VTimer(1000);
            // Cleared first so a failed base init leaves no midpipe from a previous car.
            midpipe = null;
            if (inited)
            {
                midpipe = (ExhaustMidpipe)car.Get("ExhaustMidpipe", "Root");
                motor = (Motor)car.Get("Motor", "Root");
                ignition = (Ignition)car.Get("Ignition", "Root");
                // Update dereferences motor and ignition whenever inited is true, so both are
                // required.
                if (ignition == null || motor == null) inited = false;
                RecalculatePower(car);
            }
            // The left backfire is seeded only in twin mode, the only mode where it plays.
            if (backfireL != null && twin)
            {
                backfireL.randomSeed = (uint)UnityEngine.Random.Range(0, 5000);
            }
            if (backfireR != null)
            {
                backfireR.randomSeed = (uint)UnityEngine.Random.Range(0, 5000);
            }
            stagePipe = gameObject.GetComponentInChildren<StagePipe>();
            Turbo[] turbo = gameObject.GetComponentsInChildren<Turbo>();
            if (turbo.Length > 0)
            {
                // Only the first two turbos found are considered.
                if (turbo.Length > 1)
                {
                    Turbo t1 = turbo[0];
                    Turbo t2 = turbo[1];
                    // With motor unresolved, two turbos leave turboType at its previous value and
                    // no Primary flag set.
                    if (t1 != null && t2 != null && motor != null)
                    {
                        bool v = false;
                        // Staged setup needs a StagePipe under the manifold and an inline motor;
                        // any other pair runs as twin.
                        if (stagePipe != null && (motor.distribution == Motor.Distributions.L4 || motor.distribution == Motor.Distributions.L6)) v = true;
                        if (v)
                        {
                            turboType = TurboType.STAGED;
                            float cfm = t1.GetMaxCfm();
                            // The turbo with the smaller or equal max CFM becomes primary, e.g.
                            // 400 and 600 make the first primary; a tie also makes the first
                            // primary.
                            if(t2.GetMaxCfm() >= cfm)
                            {
                                t1.Primary = true;
                                t2.Primary = false;
                            }
                            else
                            {
                                t1.Primary = false;
                                t2.Primary = true;
                            }
                        }
                        else
                        {
                            // Twin turbos both act as primary.
                            turboType = TurboType.TWIN;
                            t1.Primary = true;
                            t2.Primary = true;
                        }
                    }
                }
                else
                {
                    turboType = TurboType.SINGLE;
                    Turbo t2 = turbo[0];
                    if(t2!= null)
                    {
                        t2.Primary = true;
                    }
                }
            }
            else
            {
                turboType = TurboType.NONE;
            }
            ResetEmission();
        }
        /// <summary>
        /// Resets the playback of particle effects and reset the exhaust system.
        /// </summary>
        public void ResetEmission()
        {
            if (smokeR != null && smokeR.isPlaying)
            {
                emissionR = smokeR.emission;

                ParticleSystem.MinMaxCurve r = emissionR.rateOverTime;
                r.constantMax = 0;
                r.constantMin = 0;

                smokeR.Stop();
            }
            if (smokeL != null && smokeL.isPlaying)
            {
                emissionL = smokeL.emission;

                ParticleSystem.MinMaxCurve l = emissionL.rateOverTime;
                l.constantMax = 0;
                l.constantMin = 0;

                smokeL.Stop();
            }
        }

        private void Update()
        {
            // Only the right smoke's state triggers the reset, though the reset stops both sides.
            if (!inited)
            {
                if (smokeR != null && smokeR.isPlaying)
                {
                    ResetEmission();
                }
                return;
            }
            float p = motor.Power;
            if (p > 0f)
            {
                if (ignition.BackfireTrigger)
                {
                    if (backfireR != null)
                    {
                        backfireR.Play();
                    }
                    if (backfireL != null && twin)
                    {
                        backfireL.Play();
                    }
                }

                // This wear ignores IsWearAllowed and stops once modifier reaches 0.1, removing
                // 0.00005 per timer tick.
                if (timer.Tick())
                {
                    if (modifier > 0.1f)
                    {
                        modifier -= 0.00005f;
                    }
                }

                if (smokeR != null)
                {
                    if (smokeR.isStopped)
                    {
                        smokeR.Play();
                    }
                    if (smokeR.isPlaying)
                    {
                        float s = car.speed >= 0 ? car.speed : -car.speed;
                        float b = motor.Mixture * (1f - p);
                        ParticleSystem.MinMaxCurve r = emissionR.rateOverTime;
                        // Same curve as the inactive exhaust: 100 to 200 over speed 0 to 80,
                        // scaled by mixture * (1 - power).
                        float ro = 100 + Mathf.Clamp01(s / (80)) * (200 - 100);
                        ro *= b;
                        r.constantMax = ro;
                        r.constantMin = ro;
                        emissionR.rateOverTime = r;

                        ParticleSystem.MainModule m = smokeR.main;
                        m.startLifetime = smokeLifetime.Evaluate(s) / 50;
                        m.startSpeed = b * 2;
                        m.startColor = new Color(0.49f, 0.525f, 0.588f,
                            Mathf.Lerp(m.startColor.color.a, 0.615f * (1.05f - p), Time.deltaTime));

                    }
                }
                // Left smoke runs only in twin mode.
                if (smokeL != null && twin)
                {

                    if (smokeL.isStopped)
                    {
                        smokeL.Play();
                    }
                    if (smokeL.isPlaying)
                    {
                        float s = car.speed >= 0 ? car.speed : -car.speed;
                        float b = motor.Mixture * (1 - p);
                        ParticleSystem.MinMaxCurve r = emissionL.rateOverTime;
                        float ro = 100 + Mathf.Clamp01(s / (80)) * (200 - 100);
                        ro *= b;
                        r.constantMax = ro;
                        r.constantMin = ro;
                        emissionL.rateOverTime = r;

                        ParticleSystem.MainModule m = smokeL.main;
                        m.startLifetime = smokeLifetime.Evaluate(s) / 50;
                        m.startSpeed = b * 2;
                        m.startColor = new Color(0.49f, 0.525f, 0.588f,
                            Mathf.Lerp(m.startColor.color.a, 0.615f * (1.05f - p), Time.deltaTime));
                    }
                }
            }
            else
            {
                if (smokeR.isPlaying)
                {
                    smokeR.Stop();
                }
                if (smokeL != null && smokeL.isPlaying)
                {
                    smokeL.Stop();
                }
            }
        }

        /// <summary>
        /// Recalculate modifiers and effect emitters. Embedded in CarLogic's SetDefaultExhaustPipe method.
        /// </summary>
        /// <param name="car">Car the manifold belongs to.</param>
        public void RecalculatePower(CarLogic car)
        {
            midpipe = null;
            if (car != null)
            {
                midpipe = (ExhaustMidpipe)car.Get("ExhaustMidpipe", "Root");
            }
            // With a midpipe the rates combine as deltas from 1, e.g. 1.1 and 1.05 give 1.15;
            // without one the manifold keeps 85% of its rate, e.g. 1.0 gives 0.85.
            ExhaustSystemPerformanceRate = midpipe != null ? performanceRate + midpipe.GetMidpipePerformanceRate() - 1f : performanceRate * 0.85f;
            RecalculateModifiers();
            RepositionEffects();
            ResetEmission();
        }

        public void RecalculateModifiers()
        {
            // With a midpipe this is the mean of both modifiers, e.g. 0.8 and 1.0 give 0.9;
            // without one, 70% of the manifold's own, e.g. 1.0 gives 0.7.
            accumulatedModifier = midpipe != null ? (midpipe.GetAccumulatedModifier() + modifier) / 2f : modifier * 0.7f;
        }

        /// <summary>
        /// Repositions the emitters according to twin manifold configuration. Embedded in CarLogic's SetDefaultExhaustPipe method.
        /// </summary>
        public void RepositionEffects()
        {
            // The manifold's own tips are the defaults; a midpipe replaces both the tips and the
            // twin setting.
            Transform[] st = new Transform[2] { TipPositionR, TipPositionL };
            if (midpipe != null)
            {
                twin = midpipe.twin;
                st = midpipe.GetTipPosition();
                accumulatedModifier = (midpipe.GetAccumulatedModifier() + modifier) / 2f;
            }
            smokeR.gameObject.transform.position = st[0].position;
            smokeR.gameObject.transform.localRotation = st[0].localRotation;
            backfireR.gameObject.transform.position = st[0].position;
            backfireR.gameObject.transform.localRotation = st[0].localRotation;

            // Left emitters are touched only when both exist and two tips are given; outside twin
            // mode they are deactivated.
            if (smokeL != null && backfireL != null && st.Length > 1)
            {
                smokeL.gameObject.SetActive(twin);
                backfireL.gameObject.SetActive(twin);
                if (twin)
                {
                    smokeL.gameObject.transform.position = st[1].position;
                    backfireL.gameObject.transform.position = st[1].position;
                    Quaternion q = st[1].localRotation;
                    // Negating only w gives the inverse rotation of the tip, mirroring the left
                    // emitters when the left muffler is not vertical.
                    if (midpipe != null && midpipe.LeftMuffler != null && !midpipe.LeftMuffler.vertical)
                    {
                        q = new Quaternion(st[1].localRotation.x, st[1].localRotation.y, st[1].localRotation.z, -st[1].localRotation.w);
                    }
                    smokeL.gameObject.transform.localRotation = q;
                    backfireL.gameObject.transform.localRotation = q;
                }
            }
        }

        /// <summary>
        /// Detaches the current object from its parent hierarchy and resets its emission state.
        /// </summary>
        /// <remarks>This method calls the base class implementation to perform the core detachment logic
        /// before resetting emission.</remarks>
        /// <param name="newParent">The new parent transform to which the object should be attached after detaching. If <see
        /// langword="null"/>, the object will not be reassigned to a new parent.</param>
        /// <param name="detachChilds">true to detach all child objects from this object; otherwise, false.</param>
        /// <returns>true if the object was successfully detached and emission was reset; otherwise, false.</returns>
        public override bool Detach(Transform newParent = null, bool detachChilds = false)
        {
            if (base.Detach(newParent, detachChilds))
            {
                ResetEmission();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the detailed text information about the manifold over the specified string.
        /// </summary>
        /// <param name="str">Input string.</param>
        /// <returns>A detailed text information about the manifold.</returns>
        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[distribution]", GetLabelForDetailedInfo(string.Format("distribution.{0}", distribution.ToString())));
            str = str.Replace("[performance]", performanceRate == 1f
                ? "-"
                : string.Format("{0:F0}%", (performanceRate - 1f) * 100));
            return str;
        }

        /// <summary>
        /// [EVENT] Checks the compatibility status of this VComp and a target VComp.
        /// </summary>
        /// <param name="comp">Target VComponent.</param>
        /// <returns>Compatibility status.</returns>
        protected override Compatibility InternalCheckCompatibility(VComp comp)
        {
            // Only motors are judged; any other component is incompatible.
            if (comp.Id == VComponent.Motor)
            {
                // Distribution is checked first; the midpipe is checked only when the motor is
                // already in a car.
                if (((Motor)comp).distribution != distribution) return Compatibility.Distribution;
                else if (comp.Car != null)
                {
                    ExhaustMidpipe midpipe = (ExhaustMidpipe)comp.Car.Get("ExhaustMidpipe", "Root");
                    if (midpipe != null)
                    {
                        // Inline manifolds reject a V midpipe and V manifolds reject an inline
                        // one.
                        switch (distribution)
                        {
                            case Motor.Distributions.L4:
                            case Motor.Distributions.L6:
                                if (midpipe.forV)
                                    return Compatibility.Midpipe;
                                break;
                            case Motor.Distributions.V6:
                            case Motor.Distributions.V8:
                                if (!midpipe.forV)
                                    return Compatibility.Midpipe;
                                break;
                        }
                    }
                }
                return Compatibility.Compatible;
            }
            return Compatibility.Incompatible;
        }

        private void OnDestroy()
        {
            // The timer is dropped on destroy.
            timer = null;
        }
    }
}
