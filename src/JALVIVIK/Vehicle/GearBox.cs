/*
 * Simulates the gearbox between clutch and drive shaft. ApplyTorque scales incoming torque and
 * brake torque by the current gear ratio, adds rpm-dependent friction, reflects inertia and passes
 * the result on to the drive shaft. A gear request goes from the Gear setter to ChangeGear, which
 * switches the ratio at once, starts a shift timer and may penalise a badly matched rpm.
 * FixedUpdate counts that timer down and calls SetGear to commit the pending gear, then publishes
 * rpm, torque and gear into car.newFrame. GetOptimalGear picks an automatic-shift gear from rpm
 * targets set in Init, and Update plays the shift sounds that the physics step flagged.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class GearBox : VComp, IDrivetrain
    {

        public float shiftSFXOwnVolume = 1.3f;
        /// <summary>
        /// Volume multiplier for both shift sounds while car.cockpitCam is set; for example 0.35
        /// cuts a shift sound to about a third.
        /// </summary>
        float sfxDampeningFactor = 0.35f;
        public float wrongShiftSFXOwnVolume = 0.6f;

        [Tooltip("Set the radius of the flywheel in this comp for drivetrain inertia calcuation.")]
        public float radius = 0.08f; // flywheel radius
        public float Radius { get { return radius; } }

        /// <summary>
        /// Indices match the Gears enum: 0 is reverse (the negative ratio flips torque), 1 is
        /// neutral (zero ratio, no torque passes), and 2 onward are forward gears.
        /// </summary>
        public float[] gearRatios = new float[6] { -2.85f, 0.0f, 2.97f, 2.07f, 1.43f, 1.0f };
        public float shiftTime = 1.0f;
        /// <summary>
        /// Used only to normalise rpm into 0..1 for the friction curve lookup.
        /// </summary>
        public const float MAX_RPM = 20000.0f;
        public GameObject shifter;
        public AudioSource shiftSFX;
        public AudioSource wrongShiftSFX;

        /// <summary>
        /// Total inertia is inertiaSelf alone in neutral; in gear it is inertiaSelf plus
        /// inertiaDrivetrain divided by the ratio squared, and FixedUpdate recomputes it each step.
        /// </summary>
        float inertia = 0.0f;
        float inertiaSelf = 0.0f; // simple gear omponent
        float inertiaDrivetrain = 0.0f; // reflected drivatrain's inertia
        public float Inertia { get { return inertia; } }

        [HideInInspector]
        public float torque = 0.0f;

        /// <summary>
        /// In neutral with a clutch present this reports the clutch's free-spinning rpm instead of
        /// the internally tracked value.
        /// </summary>
        public float RPM
        {
            get
            {
                if (gear == (int)Gears.N && clutch != null)
                    return clutch.FreeRPM;
                return rpm;
            }
        }

        float rpm = 0.0f;
        [HideInInspector]
        public float brakeTorque = 0.0f;
        public AnimationCurve frictionCurve;
        float friction = 0.0f;
        float shiftingTime = 0.0f;

        public int Gear
        {
            get { return gear; }
            set
            {
                // Assigning the current gear again does nothing, so the shift timer and the
                // rpm-match penalty are not triggered twice.
                if (value != gear)
                    ChangeGear(value);
            }
        }

        int gear = (int)Gears.N;
        int shiftGear = (int)Gears.N;

        public bool Shifting
        {
            // True while ChangeGear's timer is still running, before SetGear has committed the
            // pending gear.
            get { return shiftingTime > 0.0f; }
        }

        [HideInInspector]
        float ratio = 0.0f;
        public float Ratio { get { return ratio; } }

        /// <summary>
        /// Leaves out the reverse and neutral entries, so the default six ratios give 4.
        /// </summary>
        public int NumberOfGears { get { return gearRatios.Length - 2; } }

        /// <summary>
        /// Shifter knob pose for each gear index; Update clamps the index to the last pose.
        /// </summary>
        Quaternion[] gearsRot;
        Clutch clutch;
        DriveShaft dShaft;
        Motor motor;
        /// <summary>
        /// Set during the physics step and used up in the next Update; wrongShiftSound also acts as
        /// the volume scale for the grind sound.
        /// </summary>
        bool shiftSound = false;
        float wrongShiftSound = 0.0f;

        // This is for auto shifting
        float maxRPM;
        /// <summary>
        /// Automatic-shift rpm targets; GetOptimalGear overwrites bestRPM and minRPM on each call.
        /// </summary>
        float optimalRPM;
        float highRPM;
        float lowRPM;
        float bestRPM;
        float minRPM;

        public override void Init()
        {
            base.Init ();
            if (inited == true)
            {
                clutch = (Clutch)car.Get("Clutch", "Root");
                dShaft = (DriveShaft)car.Get("DriveShaft", "Root");
                motor = (Motor)car.Get("Motor", "Root");

                // With a motor, highRPM lies 75% of the way from best to max rpm: max 7000 and
                // best 5000 give 6500.
                if (motor != null && motor.Inited)
                {
                    this.maxRPM = motor.MaxRPM;
                    this.optimalRPM = motor.BestRPM;
                    this.highRPM = this.optimalRPM + ((motor.MaxRPM - this.optimalRPM) * 0.75f);
                }
                else
                {
                    // Fallback targets when no initialised motor is found.
                    this.maxRPM = 5000f;
                    this.optimalRPM = 3000;
                    this.highRPM = 4000;
                }

                // lowRPM lies halfway between 2000 and optimalRPM: optimal 5000 gives 3500 and
                // minRPM 3000, and the fallback 3000 gives 2500 and 2000.
                this.lowRPM = 2000 + ((this.optimalRPM - 2000) * 0.5f);

                this.bestRPM = this.lowRPM;
                this.minRPM = this.lowRPM - 500f;
            }

            // Runs even when base.Init did not set inited, so the gearbox always starts in neutral
            // with inertiaSelf computed.
            Reset(null);

            gearsRot = new Quaternion[6];
            gearsRot[0] = Quaternion.Euler(new Vector3(10.0f, 0.0f, 20.0f));
            gearsRot[1] = Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));
            gearsRot[2] = Quaternion.Euler(new Vector3(10.0f, 0.0f, 10.0f));
            gearsRot[3] = Quaternion.Euler(new Vector3(-10.0f, 0.0f, 10.0f));
            gearsRot[4] = Quaternion.Euler(new Vector3(10.0f, 0.0f, -10.0f));
            gearsRot[5] = Quaternion.Euler(new Vector3(-10.0f, 0.0f, -10.0f));

            // A low-pass filter is added here if missing so that Update can switch it on for the
            // cockpit view.
            if (shiftSFX != null)
            {
                if (shiftSFX.gameObject.GetComponent<AudioLowPassFilter>() == null)
                    shiftSFX.gameObject.AddComponent<AudioLowPassFilter>();
                
                shiftSFX.volume = VComp.sfxVolume * opponentSFXDampeningVolume * shiftSFXOwnVolume;
            }

            if (wrongShiftSFX != null)
            {
                if (wrongShiftSFX.gameObject.GetComponent<AudioLowPassFilter>() == null)
                    wrongShiftSFX.gameObject.AddComponent<AudioLowPassFilter>();

                wrongShiftSFX.volume = VComp.sfxVolume * opponentSFXDampeningVolume * wrongShiftSFXOwnVolume;
                // Starting pitch only; Update sets the pitch to 1 before each play.
                wrongShiftSFX.pitch = 0.7f;
            }

            if (inited == true)
                UpdateFrame(car.newFrame);



        }

        public override void PostInit()
        {
            // Only a starting value: Reset clears inertiaDrivetrain, and FixedUpdate refreshes it
            // from the drive shaft on every step in gear.
            if (dShaft != null)
                inertiaDrivetrain = dShaft.Inertia;
            else
                inertiaDrivetrain = 0f;
        }

        public override void Reset(VProp newProp = null)
        {
            this.gear = (int)Gears.N;
            this.shiftGear = (int)Gears.N;
            this.ratio = gearRatios[(int)Gears.N];
            this.rpm = 0.0f;
            this.torque = 0.0f;
            this.shiftingTime = 0.0f;

            // A solid-disk inertia, m·r²/2, taken on a tenth of the mass: mass 50 and radius 0.08
            // give 0.1·50·0.0064/2 = 0.016.
            inertiaSelf = mass * 0.1f * (radius * radius) / 2.0f;
            inertiaDrivetrain = 0.0f;
            inertia = inertiaSelf;
            base.Reset(newProp);
        }

        /// <summary>
        /// Receives upstream torque tq, brake torque bq and inertia ic, and writes the geared
        /// values into car.newFrame before forwarding them.
        /// </summary>
        public void ApplyTorque(float tq, float bq, float ic)
        {
            if (inited == true)
            {
                torque = tq * ratio;
                brakeTorque = bq * ratio;
                // Friction grows as modifier drops: a modifier of 1 gives the curve value
                // ×1000×dt, and 0.5 gives 1.5 times that. It is added to brake torque, so it
                // always opposes motion.
                friction = frictionCurve.Evaluate(Mathf.Clamp01(rpm / MAX_RPM)) * (1.0f + (1.0f - modifier)) * 1000.0f * Time.fixedDeltaTime;
                brakeTorque += friction;

                car.newFrame.torqueGBox = torque;
                car.newFrame.brakeTorqueGBox = brakeTorque;

                if (clutch != null && gear == (int)Gears.N)
                    rpm = clutch.FreeRPM;

                if (dShaft != null)
                {
                    // ic / (1/ratio)² equals ic·ratio², so upstream inertia grows with the ratio
                    // squared: ratio 2 and ic 0.1 add 0.4. In neutral 1/0 is infinite in float, so
                    // the reflected term becomes 0.
                    float driveRatio = 1.0f / ratio;
                    ic = inertiaSelf + ic / (driveRatio * driveRatio);
                    dShaft.ApplyTorque(torque, brakeTorque, ic);
                }
            }
        }

        public int GetOptimalGear(bool sportMode, float surfaceFriction)
        {
            // Without a clutch or a motor, no automatic gear is proposed and neutral is returned.
            if (this.clutch == null || this.motor == null)
                return (int)Gears.N;

            int gear = (int)Gears.N;
            float best = float.MaxValue;
            // Sport mode aims for high rpm scaled by surface grip and will not downshift below
            // optimal rpm; normal mode aims for half of max rpm with a 1200 floor.
            if (sportMode == true)
            {
                this.bestRPM = this.highRPM * surfaceFriction;
                this.minRPM = this.optimalRPM * surfaceFriction;
            }
            else
            {
                this.bestRPM = this.maxRPM * 0.5f;
                this.minRPM = 1200;
            }

            float wheelRPM = 0.0f;
            if (dShaft != null)
                wheelRPM = dShaft.RPM;

            float wheelSlide = this.car.frontForwardSlide + this.car.rearForwardSlide; // Add also difference between wheel speed and car forward speed
            // Wheel slip raises the sport target, capped at the motor's maximum: a combined slide
            // of 0.2 lifts a 6000 target to 7200.
            if (sportMode == true && wheelSlide > 0.1f)
            {
                this.bestRPM *= 1f + wheelSlide;
                this.bestRPM = this.bestRPM < this.motor.MaxRPM ? this.bestRPM : this.motor.MaxRPM;
            }

            // Starts at neutral and stops one before the last entry. A candidate must beat the
            // best difference by more than 200 rpm, so near ties keep the lower index. The gear++
            // below returns the index one above the best match. With default ratios, wheel rpm
            // 1000 and target 2500, index 2 wins (diff 470) and 3 is returned.
            for (int i = gear; i < gearRatios.Length - 1; ++i)
            {
                float diff = (gearRatios[i] * wheelRPM) - this.bestRPM;
                if (Mathf.Abs(diff) < Mathf.Abs(best) - 200.0f)
                {
                    best = diff;
                    gear = i;
                }
            }
            gear++;

            float motorRPM = this.motor.RPM;

            // Also stays in first gear while motor rpm is still below the target.
            if ((gear < this.gear && motorRPM > this.minRPM) || (this.gear == (int)Gears.D1 && motorRPM < this.bestRPM))
                gear = this.gear; // Never downshift when we would cause a RPM drop lower than the current level

            return gear;
        }

        void FixedUpdate()
        {
            if (!inited)
                return;

            // Outputs are cleared every step; values only come back through the branches below or
            // through ApplyTorque.
            torque = 0.0f;
            brakeTorque = 0.0f;
            rpm = 0.0f;

            if (shiftingTime > 0.0f)
            {
                // When the timer crosses zero, the pending shiftGear is committed, which may be
                // neutral after a fully failed shift.
                shiftingTime -= Time.fixedDeltaTime;
                if (shiftingTime <= 0.0f)
                    SetGear(shiftGear);
            }

            if (gear == (int)Gears.N)
            {
                inertia = inertiaSelf;
                rpm = clutch != null ? clutch.RPM : Mathf.Lerp(0.0f, rpm, Time.fixedDeltaTime * 0.5f);
            }
            else
            {
                inertiaDrivetrain = 0.0f;
                // Above the damage threshold, rpm comes from the drive shaft times the ratio and
                // its inertia is reflected back. At or below the threshold, rpm stays 0 and only
                // inertiaSelf counts.
                if (modifier > maxDamage)
                {
                    if (dShaft != null)
                    {
                        rpm = dShaft.RPM * ratio;
                        inertiaDrivetrain = dShaft.Inertia;
                    }
                }
                // Ratio 2.97 divides the drive shaft inertia by about 8.82; reverse squares to a
                // positive value as well.
                inertia = inertiaSelf + (inertiaDrivetrain / (ratio * ratio));
            }

            UpdateFrame(car.newFrame);
        }

        void Update()
        {
            if (inited)
            {
                // Gears beyond index 5 reuse the last knob pose.
                if (shifter != null && gearsRot != null)
                    shifter.transform.localRotation = gearsRot[Mathf.Min(gear, gearsRot.Length - 1)];
            }

            // Both sources must exist before either sound is played.
            if (shiftSFX == null || wrongShiftSFX == null)
                return;

            var amountFactor = car.cockpitCam ? sfxDampeningFactor : 1f;

            if (shiftSound == true)
            {
                shiftSound = false;

  
                var filter = shiftSFX.gameObject.GetComponent<AudioLowPassFilter>();
                if (filter != null)
                {
                    // The low-pass filter muffles the sound only in the cockpit view.
                    filter.enabled = car.cockpitCam;
                }
                // The full volume formula is applied again here because OnSFXVolumeChanged sets a
                // value without opponent dampening.
                shiftSFX.volume = VComp.sfxVolume * opponentSFXDampeningVolume * shiftSFXOwnVolume * amountFactor;
                PlaySound(shiftSFX, true);
            }

            if (wrongShiftSound > 0.0f)
            {

                var filter = wrongShiftSFX.gameObject.GetComponent<AudioLowPassFilter>();
                if (filter != null)
                {
                    filter.enabled = car.cockpitCam;
                }

                wrongShiftSFX.pitch = 1f;
                // A wrongShiftSound of 2 (a fully mismatched shift) plays at twice the base grind
                // volume.
                wrongShiftSFX.volume = VComp.sfxVolume * opponentSFXDampeningVolume * wrongShiftSFXOwnVolume * wrongShiftSound * amountFactor;
                PlaySound(wrongShiftSFX, true);
                wrongShiftSound = 0.0f;
            }
        }

        /// <summary>
        /// The numeric values line up with the gearRatios indices: R=0, N=1, D1=2 and so on.
        /// </summary>
        public enum Gears
        {
            R,
            N,
            D1,
            D2,
            D3,
            D4,
            D5,
            D6,
            INVALID
        }

        void UpdateFrame(VFrame frame)
        {
            frame.rpmGBox = rpm;
            frame.torqueGBox = torque;
            frame.brakeTorqueGBox = brakeTorque;
            frame.gear = gear;
            frame.ratioGear = ratio;
            // Drive shaft torque fields only mirror the gearbox values when a drive shaft is
            // connected.
            if (dShaft != null)
            {
                frame.torqueDShaft = torque;
                frame.brakeTorqueDShaft = brakeTorque;
            }
        }

        public override void SetProp(VProp newProp)
        {
            // Any exception from the base property load is caught and discarded, so the component
            // keeps running with its previous values.
            try
            {
                base.SetProp(newProp);
            }
            catch { }
        }

        public override VProp GetProp()
        {
            return base.GetProp();
        }

        void ChangeGear(int value)
        {
            // Out-of-range indices, repeats and calls made before a car is assigned are ignored.
            if (car == null || gear == value || value > gearRatios.Length - 1 || value < 0)
                return;

            car.shiftInProgress = true;
            // With the auto clutch, AI driving or the player's auto shifter, the clutch input is
            // set to 1 and throttle is cut for the shift.
            if (VFactory.useAutoClutch || car.AiMode != AIMode.Player || (car.AiMode == AIMode.Player && car.Driver.AutoShifter == true))
            {
                car.clutch = 1.0f;
                car.acceleration = 0.0f;
                car.newFrame.acceleration = 0.0f;
            }
            // Shifting into neutral takes a third of shiftTime; AI shifts below take half as long
            // again.
            shiftingTime = value == gear || value == (int)Gears.N ? shiftTime / 3.0f : shiftTime;


            if (car.AiMode != AIMode.Player)
                shiftingTime *= 0.5f;

            // gear and ratio change at once so torque flows in the new ratio during the shift;
            // shiftGear is what SetGear commits later.
            shiftGear = value;
            gear = value;
            ratio = gearRatios[shiftGear];

            // Check RPM matching
            if (clutch != null && clutch.ShiftRpm < 0.65f && shiftGear != (int)Gears.N)
            {
                // A 1000 rpm gap between gearbox rpm and the new ratio's drive shaft rpm gives 1
                // when both damage factors are 1; a 500 rpm gap gives 0.5. Existing wear (1 -
                // modifier) is then added.
                float wrong = Mathf.Clamp01(Mathf.Abs(rpm - dShaft.RPM * ratio) / 1000.0f * damageFactor * VFactory.damageFactor);

                wrong += (1f - modifier);

                if (wrong > 0.0f)
                {
                    // Each bad shift removes 2% of wrong from modifier and lengthens the shift:
                    // wrong 0.5 makes it 1.5 times as long.
                    modifier -= wrong * 0.02f;
                    if (modifier < 0.0f)
                        modifier = 0.0f;
                    wrongShiftSound = wrong * 2.0f;

                    shiftingTime *= 1.0f + wrong;

                    // Only an exact 1.0 sends the committed gear to neutral.
                    if (wrong == 1.0f)
                    {
                        shiftGear = (int)Gears.N;
                    }
                }
            }
        }

        void SetGear(int value)
        {
            if (car == null)
                return;

            car.shiftInProgress = false;
            car.reverseLightSwitch = false;

            // A gearbox damaged below maxDamage always falls into neutral and plays the grind at
            // volume factor 1.
            if (modifier < maxDamage)
            {
                gear = (int)Gears.N;
                wrongShiftSound = 1.0f;
            }
            else if (value >= gearRatios.Length)
            {
                gear = gearRatios.Length - 1;
            }
            else if (value < 0)
            {
                gear = (int)Gears.R;
                car.reverseLightSwitch = true;
            }
            else if (value == 0)
            {
                car.reverseLightSwitch = true;

                gear = value;
                shiftSound = true;
            }
            else if (value < gearRatios.Length)
            {
                gear = value;
                shiftSound = true;
            }
            // The ratio is re-read from the committed gear and the timer is cleared, ending
            // Shifting.
            ratio = gearRatios[gear];
            shiftingTime = 0.0f;
        }

        void PlaySound(AudioSource source, bool flag)
        {
            if (source != null)
            {
                if (flag == true)
                    source.Play();
                else
                    source.Stop();
            }
        }

        /// <summary>
        /// Applies only the global volume times each sound's own multiplier; Update later restores
        /// the full formula.
        /// </summary>
        public override void OnSFXVolumeChanged(float volume)
        {
            if (shiftSFX != null)
                this.shiftSFX.volume = volume * shiftSFXOwnVolume;
            if (wrongShiftSFX != null)
                this.wrongShiftSFX.volume = volume * wrongShiftSFXOwnVolume;
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", string.Format("{0:F1}", mass) );

            string speedsstr = "";
            // Lists forward ratios only: the defaults give "4 (2.97, 2.07, 1.43, 1.00)".
            for (int i = 2; i < gearRatios.Length; i++)
                speedsstr += speedsstr.Length == 0 ? string.Format("({0:F2}", gearRatios[i]) : string.Format(", {0:F2}", gearRatios[i]);
            speedsstr += ")";

            string speedstr = string.Format("{0} {1}", (gearRatios.Length - 2).ToString(), speedsstr);

            str = (str.Replace("[speeds]", speedstr));
            str = (str.Replace("[shiftingtime]", string.Format("{0:F1}", shiftTime)));
            return str;
        }

        public override string InfoString()
        {
            // The gear index is shown by its enum name, so 2 prints as D1.
            return string.Format("{0}\nGear: {1}", base.InfoString(), ((GearBox.Gears)(gear)).ToString());
        }
    }
}
