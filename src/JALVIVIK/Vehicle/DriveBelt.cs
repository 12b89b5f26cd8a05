/*
 * Simulates a drive belt that wears while the motor runs and makes a belt noise once it is worn.
 * Init adds a low-pass filter to the belt audio source and binds the motor and a VTimer.
 * FixedUpdate lowers modifier on each timer tick in proportion to the motor's rpm share. Update
 * plays, pitches and muffles the sound depending on wear, motor state and cockpit camera. The belt
 * can only be fitted to a mounted generator whose motor has the same distribution.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class DriveBelt : VComp
    {
        public Motor.Distributions distribution;

        public AudioSource beltSFX;
        public float beltSfxOwnVolume = 0.6f;
        private AudioLowPassFilter lowPassFilter;
        private float sfxDampeningFactor = 0.35f;

        private Motor motor;

        private VTimer timer;

        public override void Init()
        {
            base.Init();

            // The filter is added once per audio source and reused on later re-inits. Update
            // enables it only in the cockpit view.
            if (beltSFX != null && lowPassFilter == null)
            {
                lowPassFilter = beltSFX.gameObject.AddComponent<AudioLowPassFilter>();
                lowPassFilter.cutoffFrequency = 4000f;
            }

            if (inited)
            {
                motor = (Motor)car.Get("Motor");
                if (motor == null)
                {
                    inited = false;
                }

                // Wear is applied only when this timer ticks, not on every physics step.
                timer = new VTimer(1000);
            }
        }

        void FixedUpdate()
        {
            if (inited)
            {
                if (motor.RPM != 0f)
                {
                    if (timer.Tick() && modifier > 0)
                    {
                        // Example: 3000 rpm at a 6000 maximum removes 0.0000005 per tick. Once
                        // modifier is at or below 0.1, the next tick sets it to 0.
                        if (modifier > 0.1f)
                            modifier -= ((float)(motor.RPM / motor.MaxRPM)) * 0.000001f;
                        else
                            modifier = 0;
                    }
                }
            }
        }

        void Update()
        {
            if (!inited)
                return;

            if (lowPassFilter != null)
                lowPassFilter.enabled = car.cockpitCam;

            // The cockpit view lowers the belt volume to 35% as well as filtering it.
            float dampingFactor = car.cockpitCam ? sfxDampeningFactor : 1f;

            // Any missing source, paused physics step or stopped motor silences the belt.
            if (beltSFX == null || !inited || Time.fixedDeltaTime == 0 || motor.RPM == 0)
            {
                if (beltSFX != null)
                    beltSFX.Stop();
                return;
            }

            // The noise is heard only for a belt that is worn but not broken, with modifier
            // between 0 and 0.8, and only while the motor idles.
            if (modifier < 0.8f && modifier > 0f && motor.state == MotorState.Idle)
            {
                if (!beltSFX.isPlaying)
                    beltSFX.Play();
                // Pitch rises from 1 toward 2 as the car's rpm nears the motor maximum.
                beltSFX.pitch = 1f + (car.RPM / motor.MaxRPM);
                // The wear factor 3 · (1 − modifier) is capped at 1. For example, modifier 0.7
                // gives 0.9, and modifier 0.5 or lower gives the full 1.
                beltSFX.volume = VComp.sfxVolume * opponentSFXDampeningVolume * Mathf.Clamp(3f * (1f - modifier), 0f, 1f) * beltSfxOwnVolume * dampingFactor;
            }
            else
            {
                if (beltSFX.isPlaying)
                    beltSFX.Stop();
            }
        }

        protected override Compatibility InternalCheckCompatibility(VComp comp)
        {
            // Only a generator that already has a mount point can take the belt. A motor found
            // above it with a different distribution gives a Distribution mismatch, and every
            // other component is Incompatible.
            if (comp.Id == VComponent.Generator && comp.MountPoint != "")
            {
                Motor m = (Motor)VFactory.FindComponentUp("Motor", comp.transform);
                if (m != null && m.distribution != distribution)
                    return Compatibility.Distribution;
                return Compatibility.Compatible;
            }

            return Compatibility.Incompatible;
        }

        public override void OnSFXVolumeChanged(float volume)
        {
            if (beltSFX != null)
                beltSFX.volume = volume * beltSfxOwnVolume;
        }

        public override string GetDetailedInfo(string str)
        {
            return str.Replace("[layout]", GetLabelForDetailedInfo(string.Format("distribution.{0}", distribution.ToString())));
        }

        void OnDestroy()
        {
            timer = null;
        }
    }
}
