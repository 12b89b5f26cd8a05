/*
 * Models the ignition: spark timing, the current it draws and backfires. Init gets the sparks,
 * battery, generator, starter and motor from the car, sets the rev-limit cutoff, and stays
 * uninited without a motor, sparks, or at least one power source. While on, each FixedUpdate turns
 * the consumption share in car.oldFrame into a current scaled by part condition and timing; weak
 * current can fire a backfire sound and a short reignite pause, and timing slowly drifts away from
 * 1. IsOn is switched through InternalCommand and passes the state to the starter; results go to
 * car.newFrame via UpdateFrame.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Ignition : VComp
    {
        /// <summary>
        /// Must equal the motor's distribution for InternalCheckCompatibility to report Compatible.
        /// </summary>
        public Motor.Distributions distribution;
        public float performanceRate = 1f;
        public bool autoStart;
        public AudioSource backFireSFX;
        public float backFireSfxOwnVolume = 0.2f;
        public float backfireVolume;

        /// <summary>
        /// Backfire volume factor used when car.cockpitCam is set.
        /// </summary>
        float sfxDampeningFactor = 0.25f;

        AudioLowPassFilter lowPassFilter;

        bool backfireTrigger;
        public bool BackfireTrigger
        {
            get
            {
                return backfireTrigger;
            }
            set
            {
                backfireTrigger = value;
            }
        }

        float current;
        public float Current
        {
            get
            {
                if (!isOn)
                    return 0;

                return current;
            }
        }

        /// <summary>
        /// 1 is ideal. Power folds timing around 1 (roughTime = timing if ≤1, else 2 - timing), so
        /// 0.8 and 1.2 both give 0.8.
        /// </summary>
        float timing = 1;
        public float revLimitRPM;
        public bool isLimitRPM;
        /// <summary>
        /// Motor rpm above which isLimitRPM is set; 0 turns the limiter off.
        /// </summary>
        public float cutoffRPM;

        public float Power
        {
            get
            {
                var roughTime = (timing <= 1) ? timing : (2f - timing);

                if (sparks != null)
                {
                    return sparks.Modifier * Modifier * roughTime;
                }

                return Modifier * roughTime;
            }
        }

        bool isOn;
        public bool IsOn
        {
            get
            {
                return isOn;
            }
            // Setting also forces current to 1 or 0 and mirrors the state to the frame and the
            // starter.
            set
            {
                isOn = value;

                current = isOn ? 1 : 0;

                if (car != null)
                {
                    car.newFrame.switchIgnition = value;
                    car.newFrame.currentIgnition = current;
                }

                if(starter != null)
                {
                    starter.IsOn = value;
                }
            }
        }

        public float revDropRPM = 50;

        Starter starter;
        Sparks sparks;
        Battery battery;
        Motor motor;
        Generator generator;

        /// <summary>
        /// The Timing setter clamps to [0.3, 1.7].
        /// </summary>
        float minTiming = 0.3f;

        public float Timing
        { 
            get
            {
                return timing;
            }
            set
            {
                timing = Mathf.Clamp(value, minTiming, 2f - minTiming);
            }
        }

        public bool IsLimitRPM
        {
            get
            {
                return isLimitRPM;
            }
        }

        public override void Init()
        {
            // Pre init
            base.Init();
            // Time counted toward the next allowed backfire; it is cleared when a reignite pause
            // ends.
            delta = 0;

            if (inited)
            {
                // Load Audio
                if(backFireSFX != null && lowPassFilter == null)
                {
                    // Filter added once, then enabled only in cockpit view.
                    lowPassFilter = backFireSFX.gameObject.AddComponent<AudioLowPassFilter>();
                    lowPassFilter.cutoffFrequency = 4000f;
                }

                // Set Timer
                timer = new VTimer(250);

                // Find Components
                sparks = (Sparks)car.Get(VComponent.Sparks);
                battery = (Battery)car.Get(VComponent.Battery);
                generator = (Generator)car.Get(VComponent.Generator);

                starter = (Starter)car.Get(VComponent.Starter);
                motor = (Motor)car.Get(VComponent.Motor);

                // Set Revlimit
                isLimitRPM = false;
                if (revLimitRPM != 0 && motor != null && motor.Inited)
                {
                    // Cutoff is MaxRPM + revLimitRPM held within BestRPM..TopRPM: MaxRPM 7000,
                    // offset -200, Best 5000 and Top 8000 give 6800.
                    cutoffRPM = Mathf.Clamp(motor.MaxRPM + revLimitRPM, motor.BestRPM, motor.TopRPM);
                }
                else
                {// revlimit
                    cutoffRPM = 0;
                }

                if (motor == null || sparks == null || (generator == null && battery == null))
                {
                    inited = false;
                }

                UpdateFrame(car.newFrame);
            }

            if (backFireSFX != null)
            {
                backFireSFX.loop = false;
                backFireSFX.pitch = 0;
            }

            backfireTrigger = false;
            // Setting the field directly, not IsOn, leaves the frame and the starter untouched.
            isOn = false;
        }

        /// <summary>
        /// Three states: firing (consumption above 0, no pause), reignite pause (reigniteTimer &gt;
        /// 0), or neither. Off or uninited clears all the state.
        /// </summary>
        void FixedUpdate()
        {
            if (!inited || !isOn)
            {
                consumption = 0;
                current = 0;
                delay = 0;
                backfireTrigger = false;
                reigniteTimer = 0;
                return;
            }

            var frame = car.oldFrame;
            current = 0;
            consumption = 0;

            if (generator != null)
            {
                // A generator takes priority over the battery as the consumption source.
                consumption = requiredAmper * frame.actualConsumptionGenerator;
            }
            else if (battery != null)
            {
                consumption = requiredAmper * frame.actualConsumptionBattery;
            }

            if (consumption > 0 && reigniteTimer == 0)
            {
                    var roughTime = (timing > 1) ? (2f - timing) : timing;
                    var power = sparks.Modifier * Modifier * roughTime;
                    var startFluctuation = UnityEngine.Random.Range(0.3f, 0.5f);

                    // Equals power times the consumption share reported in the frame; power 0.8 at
                    // a share of 0.5 gives 0.4.
                    current = power * (consumption / requiredAmper);

                    delta += Time.deltaTime;

                    // Current below 0.5, once delta passes delay, starts a backfire. Current 0.4
                    // gives a pause of 0.5*(0.3..0.5)*0.6 = 0.09..0.15 and a next delay of up to
                    // 4.
                    if (current < 0.5f && delta > delay)
                    {
                        if (this.lowPassFilter != null)
                        {
                            lowPassFilter.enabled = car.cockpitCam;
                        }

                        var sfxDampen = car.cockpitCam ? this.sfxDampeningFactor : 1;
                        delay = 10f * UnityEngine.Random.Range(0.1f, 1f) * current;
                        reigniteTimer = 0.5f * startFluctuation * (1f - current);

                        if (backFireSFX != null && !backFireSFX.isPlaying && motor.state != MotorState.Stop && motor.state != MotorState.Start)
                        {
                            // Weaker current is louder: sfxVolume 1 and current 0.4 give 0.5 +
                            // 0.5*0.6 = 0.8.
                            backfireVolume = sfxVolume * 0.5f + (sfxVolume * 0.5f) * (1 - current);
                            backFireSFX.volume = backfireVolume * backFireSfxOwnVolume * sfxDampen * opponentSFXDampeningVolume;
                            backfireTrigger = true;
                            backFireSFX.Play();
                            backFireSFX.pitch = 1 + UnityEngine.Random.Range(-0.3f, 1.5f);
                        }
                    }
                    // Per timer tick, timing drifts away from 1 by up to 0.0001. At exactly 1,
                    // Unity's integer Random.Range(-1, 1) returns -1 or 0, so timing either rises
                    // or stays put.
                    if (timer.Tick() && timing > minTiming && timing < 2 - minTiming)
                    {
                        float fluct = UnityEngine.Random.Range(0, 0.0001f);
                        if (timing == 1)
                        {
                            fluct = fluct * UnityEngine.Random.Range(-1, 1);
                        }
                        timing = (timing > 1) ? (timing + fluct) : (timing - fluct);
                    }
            }
            else if (reigniteTimer > 0)
            {
                current = 0.1f;
                reigniteTimer -= Time.deltaTime;
                if (reigniteTimer <= 0)
                {
                    reigniteTimer = 0;
                    backfireTrigger = false;
                    delta = 0;
                }
            }

            // Hysteresis: the limiter turns on above the cutoff and off only once motor rpm falls
            // 100 below it.
            if (cutoffRPM > 0)
            {
                if (frame.rpmMotor > cutoffRPM || frame.rpmMotorLimited > cutoffRPM)
                {
                    isLimitRPM = true;
                }
                else if (isLimitRPM && frame.rpmMotor < cutoffRPM - 100)
                {
                    isLimitRPM = false;
                }
            }

            UpdateFrame(car.newFrame);
        }

        float delta;
        float delay;
        float reigniteTimer;
        VTimer timer;

        private void UpdateFrame(VFrame frame)
        {
            frame.currentIgnition = current;
            frame.amperIgnition = requiredAmper;
            frame.actualConsumptionIgnition = consumption;
            frame.switchIgnition = isOn;
            frame.timingIgnition = timing;
            frame.modifierIgnition = modifier;
        }

        protected override void InternalCommand(InternalCommandType command)
        {
            switch (command)
            {
                case InternalCommandType.StartIgnition:
                    IsOn = true;
                    break;

                case InternalCommandType.StopIgnition:
                    IsOn = false;
                    break;

                // A motor that stops or fails to start also switches the ignition off.
                case InternalCommandType.MotorStop:
                case InternalCommandType.MotorNotStart:
                    IsOn = false;
                    break;

                case InternalCommandType.MotorStarted:
                case InternalCommandType.IgnitionBackfire:
                    break;
            }
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
                // Goes through the Timing setter, so loaded values are clamped, and the current
                // timing is the default.
                Timing = newProp.GetFloat("timing", Timing);
            }
            catch { }
        }

        public override VProp GetProp()
        {
            var prop = base.GetProp();
            prop.SetFloat("timing", Timing);
            return prop;
        }

        protected override Compatibility InternalCheckCompatibility(VComp comp)
        {
            // Only a motor is checked; any other part is Incompatible.
            if (comp.Id == VComponent.Motor)
            {
                if (((Motor)comp).distribution == this.distribution)
                {
                    return Compatibility.Compatible;
                }
                else
                {
                    return Compatibility.Distribution;
                }
            }
            return Compatibility.Incompatible;
        }

        public override void OnSFXVolumeChanged(float volume)
        {
            if (backFireSFX != null)
            {
                backFireSFX.volume = volume * backFireSfxOwnVolume;
            }
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[distribution]", GetLabelForDetailedInfo(String.Format("distribution.{0}", distribution.ToString())));
            str = str.Replace("[performance]", (performanceRate == 1f) ? "-" : String.Format("{0:F0}%", (performanceRate - 1f) * 100f));
            return str;
        }

        public override bool IsGood()
        {
            // Good only while timing stays within 0.03 of 1.
            return base.IsGood() && timing > 0.97f && timing < 1.03f;
        }

        public override void Attach(int parentSerial, string mountPoint = "")
        {
            base.Attach(parentSerial, mountPoint);
            // A newly attached ignition gets a random timing in [0.6, 1.4].
            timing = UnityEngine.Random.Range(minTiming * 2, 2f - minTiming * 2);
        }

        public override string InfoString()
        {
            return String.Format("{0}\ntiming:{1}", base.InfoString(), timing);
        }

        void OnDestroy()
        {
            timer = null;
        }
    }
}
