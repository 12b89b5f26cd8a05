using UnityEngine;

namespace JALVIVIK.Vehicle 
{
    /// <summary>
    /// Represents a permanent exhaust system installed in a vehicle's engine.
    /// </summary>
    public class ExhaustInactive : VComp
    {
        public ParticleSystem smoke;
        public ParticleSystem backfire;
        public AnimationCurve smokeLifetime;

        /// <summary>
        /// Performance rate of inactive exhaust (which is also the performance drop when one is installed.)
        /// </summary>
        public float performanceRate = 1f;

        private Motor motor;
        private Ignition ignition;
        private float smokeColor;
        private VTimer timer;
        private ParticleSystem.EmissionModule emission;

        private void Awake()
        {
            if (smoke != null)
            {
                // The emission module is cached here so FixedUpdate can change the rate without
                // reading it again.
                emission = smoke.emission;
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
        /// Initializes the inactive exhaust and resolves the motor and ignition references.
        /// </summary>
        public override void Init()
        {
            base.Init();
            timer = new VTimer(1000);
            if (inited)
            {
                motor = (Motor)car.Get("Motor", "Root");
                ignition = (Ignition)car.Get("Ignition", "Root");
                // FixedUpdate dereferences motor and ignition whenever inited is true, so both are
                // required.
                if (ignition == null || motor == null) inited = false;
            }
            // Each backfire system gets its own seed, drawn from 0 to 4999, so instances do not
            // repeat the same pattern.
            if (backfire != null) backfire.randomSeed = (uint)UnityEngine.Random.Range(0, 5000);
            ResetEmission();
        }
        /// <summary>
        /// Resets the playback of particle effects and reset the inactive exhaust.
        /// </summary>
        public void ResetEmission()
        {
            // A stopped system is left untouched; only a playing one is stopped.
            if (smoke != null && smoke.isPlaying)
            {
                emission = smoke.emission;

                ParticleSystem.MinMaxCurve r = emission.rateOverTime;
                r.constantMax = 0;
                r.constantMin = 0;

                smoke.Stop();
            }
        }

        private void FixedUpdate()
        {
            // When uninitialised the smoke is shut off and nothing else runs, so motor and
            // ignition are never read.
            if (!inited)
            {
                if (smoke != null && smoke.isPlaying)
                {
                    ResetEmission();
                }
                return;
            }
            float p = motor.Power;
            if (p > 0f)
            {
                if (backfire != null)
                {
                    if (ignition.BackfireTrigger)
                    {
                        backfire.Play();
                    }
                }
                if (smoke != null)
                {
                    if (smoke.isStopped)
                    {
                        smoke.Play();
                    }
                    if (smoke.isPlaying)
                    {
                        // Absolute speed, so reversing smokes the same as driving forward.
                        float s = car.speed >= 0 ? car.speed : -car.speed;
                        // Smoke strength grows as power falls, e.g. mixture 1 and power 0.25 give
                        // 0.75; power 1 gives none.
                        float b = motor.Mixture * (1 - p);
                        ParticleSystem.MinMaxCurve r = emission.rateOverTime;
                        // The base rate goes from 100 at standstill to 200 at speed 80 and above,
                        // then scales by strength, e.g. speed 40 and strength 0.75 give 150 * 0.75
                        // = 112.5.
                        float ro = 100 + Mathf.Clamp01(s / (80)) * (200 - 100);
                        ro *= b;
                        r.constantMax = ro;
                        r.constantMin = ro;
                        emission.rateOverTime = r;

                        ParticleSystem.MainModule m = smoke.main;
                        // Lifetime comes from the speed curve divided by 50.
                        m.startLifetime = smokeLifetime.Evaluate(s) / 50;
                        m.startSpeed = b * 2;
                        // Alpha eases toward 0.615 * (1.05 - power) by a fraction of
                        // Time.deltaTime each step, so opacity changes gradually.
                        m.startColor = new Color(0.49f, 0.525f, 0.588f,
                            Mathf.Lerp(m.startColor.color.a, 0.615f * (1.05f - p), Time.deltaTime));
                    }

                    // Wear sits inside the smoke block, so an exhaust without smoke particles
                    // never wears; each timer tick removes 0.0005 while modifier is above
                    // maxDamage.
                    if (IsWearAllowed && timer.Tick())
                    {
                        if (modifier > maxDamage)
                        {
                            modifier -= 0.0005f;
                        }
                    }
                }
            }
            else
            {
                // With no power the smoke stops, but a backfire already playing is left alone.
                if (smoke != null && smoke.isPlaying)
                {
                    smoke.Stop();
                }
            }
        }

        /// <summary>
        /// Current sound controller volume changed.
        /// </summary>
        /// <param name="volume">New volume.</param>
        public override void OnSFXVolumeChanged(float volume)
        {
        }

        /// <summary>
        /// Detaches the component from the active CarLogic system and optionally repositions it within the component
        /// hierarchy.
        /// </summary>
        /// <remarks>After a successful detach the particle emission is reset.</remarks>
        /// <param name="newParent">The new parent transform that the component should be attached to after detaching, or null to keep the current
        /// parent.</param>
        /// <param name="detachChilds">Specifies whether child components hosted on this GameObject should also be detached.</param>
        /// <returns>True if the detachment operation succeeds; otherwise, false.</returns>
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
        /// Gets the detailed text information about the inactive exhaust over the specified string.
        /// </summary>
        /// <param name="str">Input string.</param>
        /// <returns>A detailed text information about the inactive exhaust.</returns>
        public override string GetDetailedInfo(string str)
        {
            // Shown as a percent change from 1, e.g. 0.9 gives "-10%"; exactly 1 shows "-".
            str = str.Replace("[performance]", performanceRate == 1f
                ? "-"
                : string.Format("{0:F0}%", (performanceRate - 1f) * 100));
            return str;
        }
    }
}
