/*
 * Models a differential that passes drivetrain torque to up to four half axles and reports wheel
 * speeds back. Init picks the front and rear axle pairs by mount name, lines up the front mounts
 * one wheelbase ahead of the rear ones on 4x4 setups, counts the driven wheels and checks for a
 * drive shaft. ApplyTorque is called with upstream torque, brake torque and inertia. It multiplies
 * them by the diff ratio, adds rpm-dependent friction, divides the load between the front and rear
 * pairs, and AddForceToAxle then splits each pair's share between its left and right wheel by
 * their relative rpm. FixedUpdate averages the axle rpms into the diff rpm and the speed, and
 * UpdateFrame writes the results into car.newFrame.
 */
namespace JALVIVIK.Vehicle
{
    using UnityEngine;

    public class DifferentialBox : VComp, IDrivetrain
    {
        /// <summary>
        /// Upper bound of the rpm axis of frictionCurve: an rpm of 10000 samples the curve at 0.5.
        /// </summary>
        public const float MAX_RPM = 20000;

        /// <summary>
        /// Defines the radius of the underlying flywheel venerating
        /// the drivetrain inertia.
        /// </summary>
        [Tooltip("Set the radius of the flywheel in this comp for drivetrain inertia calcuation.")]
        public float radius = 0.2f;	// radius of drivetrain flywheel in meter

        [Tooltip("Does this diff support front wheels?")]
        public bool frontDrive = false;
        [Tooltip("Does this diff support rear wheels?")]
        public bool rearDrive = true;

        [Tooltip("Ratio of the diff used to calculate power/rpm distribution")]
        public float ratio = 3.36f;

        [Tooltip("Distribution ratio of the 4x4 diff front drive")]
        public float frontRatio = 0.4f;

        [Tooltip("Stiffnes of the diff. Values in range of 0-1 , where 1 = hardest, 0 = softest")]
        public float stiffness = .85f;

        [Tooltip("Switch ON for locked differentials")]
        public bool locked = false;

        /// <summary>
        /// AddForceToAxle clamps the left/right rpm ratio to 0.5 ± this value. The default of 0.5
        /// allows the full 0..1 range.
        /// </summary>
        [Tooltip("hard distribution limit of movement of the ball, 0 = always 50%-50%, 1 = range of 0-100% * default")]
        public float distributionLimit = 0.5f;

        /// <summary>
        /// Current split position of each axle pair, 0.5 meaning even. It is kept between calls for
        /// reporting and reset to 0.5 by Reset.
        /// </summary>
        public float gearPosF = 0.5f;
        public float gearPosR = 0.5f;

        /// <summary>
        /// Friction over rpm percentage 0 = 0rpm, 1 = 20000rpm.
        /// </summary>
        public AnimationCurve frictionCurve;

        [HideInInspector]
        public float rpm;
        [HideInInspector]
        public float torque;
        [HideInInspector]
        public float brakeTorque;

        [HideInInspector]
        public HalfAxle axleFL;
        [HideInInspector]
        public HalfAxle axleFR;
        [HideInInspector]
        public HalfAxle axleRL;
        [HideInInspector]
        public HalfAxle axleRR;

        private DriveShaft dShaft;

        private int wheelNum = 0;
        /// <summary>
        /// Wheel rpm implied by the clutch through the gearbox and diff. If there is no gear or no
        /// diff ratio, the fastest wheel's rpm is used instead.
        /// </summary>
        private float referenceRPM;	// this is the wheel rpm, this diff has the highest reference to.
        private float minrpm;
        private float maxrpm;
        private float rpmLoadFront;
        private float rpmLoadRear;
        private float friction;
        private float inertiaSelf;     // inertia of this itself regardind the flywheel of radius
        private float speed;

        public float Radius
        {
            get { return radius; }
        }

        public float Inertia
        {
            // Inertia as seen at the diff input: a solid disc (m·r²/2) plus the axles' inertia
            // reduced by the square of the ratio. For example, mass 10 and radius 0.2 give 0.2,
            // and 11.29 of wheel inertia at ratio 3.36 adds 1.0. While modifier is not above
            // maxDamage this returns 0.
            get
            {
                float inertia = 0f;

                if (modifier > maxDamage)
                {
                    inertiaSelf = mass * (radius * radius) / 2f;
                    float inertiaWheels = 0f;
                    if (axleFL != null)
                        inertiaWheels += axleFL.Inertia;
                    if (axleFR != null)
                        inertiaWheels += axleFR.Inertia;
                    if (axleRL != null)
                        inertiaWheels += axleRL.Inertia;
                    if (axleRR != null)
                        inertiaWheels += axleRR.Inertia;
                    inertia = inertiaSelf + inertiaWheels / (ratio * ratio);
                }
                return inertia;
            }
        }

        public int NumberOfDrivenWheels
        {
            get { return wheelNum; }
        }

        public float Speed
        {
            get { return speed; }
        }

        public override void Init()
        {
            base.Init();

            if (inited)
            {
                // Axles are cleared and looked up again, so a re-init after the drive flags change
                // drops axles that are no longer driven.
                axleFL = null;
                axleFR = null;
                axleRL = null;
                axleRR = null;

                if (frontDrive)
                {
                    axleFL = (HalfAxle)car.Get("HalfAxle", "HalfAxleMountFL");
                    axleFR = (HalfAxle)car.Get("HalfAxle", "HalfAxleMountFR");
                }
                if (rearDrive)
                {
                    axleRL = (HalfAxle)car.Get("HalfAxle", "HalfAxleMountRL");
                    axleRR = (HalfAxle)car.Get("HalfAxle", "HalfAxleMountRR");
                }

                // For 4x4 layouts, each front mount is placed one frame wheelbase forward of the
                // rear mount on the same side. If an axle is missing, its mount transform is found
                // by name instead. Nothing moves unless all four mounts and the Frame exist.
                if (frontDrive && rearDrive)
                {
                    Transform t1;
                    if (axleFL != null)
                        t1 = axleFL.transform.parent;
                    else
                        t1 = VFactory.FindChild(transform, "HalfAxleMountFL");

                    Transform t2;
                    if (axleFR != null)
                        t2 = axleFR.transform.parent;
                    else
                        t2 = VFactory.FindChild(transform, "HalfAxleMountFR");

                    Transform t3;
                    if (axleRL != null)
                        t3 = axleRL.transform.parent;
                    else
                        t3 = VFactory.FindChild(transform, "HalfAxleMountRL");

                    Transform t4;
                    if (axleRR != null)
                        t4 = axleRR.transform.parent;
                    else
                        t4 = VFactory.FindChild(transform, "HalfAxleMountRR");

                    if (t1 != null && t2 != null && t4 != null && t3 != null)
                    {
                        Frame f = (Frame)car.Get("Frame");
                        if (f != null)
                        {
                            t1.localPosition = t3.localPosition + (Vector3.forward * f.wheelBase);
                            t2.localPosition = t4.localPosition + (Vector3.forward * f.wheelBase);
                        }
                    }
                }

                // Reset clears the split positions and the rpm loads before the inertia and wheel
                // count are rebuilt.
                Reset();

                inertiaSelf = mass * (radius * radius) / 2f;

                // Counts the axles actually found, not the drive flags. FixedUpdate relies on this
                // count to average and to take the no-wheel path.
                wheelNum = 0;
                if (axleFL != null)
                    wheelNum++;
                if (axleFR != null)
                    wheelNum++;
                if (axleRL != null)
                    wheelNum++;
                if (axleRR != null)
                    wheelNum++;

                dShaft = (DriveShaft)car.Get("DriveShaft");
                if (dShaft == null)
                {
                    // Without a drive shaft the diff stays uninitialised. FixedUpdate then reports
                    // zero torque and zero rpm.
                    inited = false;
                }
                stiffness = Mathf.Clamp01(stiffness);

                // A locked diff is treated as fully stiff. AddForceToAxle also uses a much larger
                // lerp factor for it.
                if (locked)
                    stiffness = 1f;

                // Publishes the initial values so the frame holds current data before the first
                // FixedUpdate.
                UpdateFrame(car.newFrame);
            }
            else
            {
                inited = false;
            }
        }

        public override void Reset(VProp newProp = null)
        {
            gearPosF = 0.5f;
            gearPosR = 0.5f;
            rpmLoadFront = 0f;
            rpmLoadRear = 0f;
            speed = 0f;

            base.Reset(newProp);
        }

        public void ApplyTorque(float tq, float bq, float ic)
        {
            if (inited)
            {
                // the modifier: an wheel should never suddenly stop when a differential is destroyed
                // the modifier will decrease until the drivetrain is disengaded X)
                if (modifier > maxDamage)
                {
                    // Torque is multiplied by the ratio on the way to the wheels. Brake torque is
                    // taken as a magnitude.
                    torque = tq * ratio;
                    brakeTorque = Mathf.Abs(bq * ratio);
                    //	friction difference on the axle:
                    friction = frictionCurve.Evaluate(Mathf.Clamp01(rpm / MAX_RPM))
                                * (1f + (1f - modifier)) * 1000f * Time.fixedDeltaTime;
                    // Friction grows with rpm through the curve and with damage through (2 −
                    // modifier). For example, a curve value of 0.01, modifier 1 and a 0.02 s step
                    // give 0.01·1·1000·0.02 = 0.2, added to the brake torque.
                    brakeTorque += friction;

                    float fr = 1f;
                    float rr = 1f;
                    // Dividing by rr_² multiplies the incoming inertia by ratio². For example, 0.5
                    // at ratio 3.36 becomes about 5.64.
                    float rr_ = 1f / ratio;

                    // used to feed inertia - this is a localaccess value so its a float
                    ic /= rr_ * rr_;

                    // With more than two driven wheels, the front pair gets frontRatio of the
                    // torque and the rear pair the rest (0.4 / 0.6 by default). With two wheels,
                    // the single driven pair gets all of it.
                    if (wheelNum > 2)
                    {
                        fr = frontRatio;
                        rr = 1f - frontRatio;
                    }

                    if (frontDrive)
                        AddForceToAxle(true, rpmLoadFront, fr, inertiaSelf + ic * fr);

                    if (rearDrive)
                        AddForceToAxle(false, rpmLoadRear, rr, inertiaSelf + ic * rr);
                }
            }
        }

        void FixedUpdate()
        {
            if (!inited)
            {
                torque = 0;
                rpm = 0;
                UpdateFrame(car.newFrame);
                return;
            }

            VFrame f = car.oldFrame;

            if (wheelNum == 0)
            {
                // With no driven wheels there is nothing to average, so the rpm is taken from the
                // last torque times 10.
                rpm = torque * 10;

                UpdateFrame(car.newFrame);
                return;
            }

            rpmLoadFront = 0f;
            rpmLoadRear = 0f;

            // minrpm starts high so the first axle always replaces it. The comparisons use
            // absolute values, but the signed rpm is stored.
            minrpm = wheelNum > 0 ? 1000000 : 0;
            maxrpm = 0f;
            speed = 0f;
            float c = 0f;

            if (axleFR != null)
            {
                c += 1f;
                speed += axleFR.Speed;
                rpmLoadFront += axleFR.RPM;
                if (Mathf.Abs(axleFR.RPM) < minrpm)
                    minrpm = axleFR.RPM;
                if (Mathf.Abs(axleFR.RPM) > maxrpm)
                    maxrpm = axleFR.RPM;
            }

            if (axleFL != null)
            {
                c += 1f;
                speed += axleFL.Speed;
                rpmLoadFront += axleFL.RPM;
                if (Mathf.Abs(axleFL.RPM) < minrpm)
                    minrpm = axleFL.RPM;
                if (Mathf.Abs(axleFL.RPM) > maxrpm)
                    maxrpm = axleFL.RPM;
            }

            if (axleRR != null)
            {
                c += 1f;
                speed += axleRR.Speed;
                rpmLoadRear += axleRR.RPM;
                if (Mathf.Abs(axleRR.RPM) < minrpm)
                    minrpm = axleRR.RPM;
                if (Mathf.Abs(axleRR.RPM) > maxrpm)
                    maxrpm = axleRR.RPM;
            }

            if (axleRL != null)
            {
                c += 1f;
                speed += axleRL.Speed;
                rpmLoadRear += axleRL.RPM;
                if (Mathf.Abs(axleRL.RPM) < minrpm)
                    minrpm = axleRL.RPM;
                if (Mathf.Abs(axleRL.RPM) > maxrpm)
                    maxrpm = axleRL.RPM;
            }

            if (f.ratioGear == 0 || ratio == 0f)
            {
                referenceRPM = maxrpm;
            }
            else
            {
                // Example: clutch at 3000 rpm, gear ratio 1.5 and diff ratio 3.36 give |3000 / 1.5
                // / 3.36| ≈ 595.2 wheel rpm.
                referenceRPM = Mathf.Abs((f.rpmClutch / f.ratioGear) / ratio);
            }
            // calculated the diff rpm as it should be!
            rpm = c > 0f ? ((rpmLoadFront + rpmLoadRear) / c) * ratio : 0f;
            // Speed becomes the mean wheel speed over the axles found this step.
            speed /= c;

            UpdateFrame(car.newFrame);
        }

        /// <summary>
        /// Writes into the frame being built for this step, while FixedUpdate reads the gearbox
        /// values from car.oldFrame. The drive shaft rpm is reported equal to the diff rpm only
        /// when a drive shaft exists.
        /// </summary>
        private void UpdateFrame(VFrame frame)
        {
            frame.rpmDBox = rpm;
            frame.ratioDiff = ratio;
            frame.torqueDBox = torque;
            frame.brakeTorqueDBox = brakeTorque;
            frame.rpmDiffReference = referenceRPM;
            frame.rpmSlowWheel = minrpm;
            frame.rpmFastWheel = maxrpm;
            if (dShaft != null)
                frame.rpmDShaft = rpm;
        }

        /// <summary>Adds the force to an axles.</summary>
        /// <param name="isFront">If set to <c>true</c> is front.</param>
        /// <param name="rpmLoadTotal">Rpm load on all wheels of the axle</param>
        /// <param name="tqRatio">Ratio on how much torque is consumed.</param>
        private void AddForceToAxle(bool isFront, float rpmLoadTotal, float tqRatio, float ic)
        {
            HalfAxle a = null;
            HalfAxle o = null;

            float gearPos;
            if (isFront)
            {
                if (axleFR == null && axleRR == null)
                    return;

                // a is the right axle when it exists, otherwise the left one. o is the left axle
                // only when both exist, so a single-wheel pair drives a alone.
                a = axleFR == null ? axleFL : axleFR;
                o = axleFR == null ? null : axleFL;

                gearPos = gearPosF;
            }
            else
            {
                if (axleRR == null && axleRL == null)
                    return;

                a = axleRR == null ? axleRL : axleRR;
                o = axleRR == null ? null : axleRL;

                gearPos = gearPosR;
            }

            // get the rpm ratio of how much power should be on which wheel
            float rpmratio = 0.5f;

            // rpmratio is the share of the pair's rpm that belongs to a. It stays at 0.5 when the
            // total rpm is zero or negative.
            if (rpmLoadTotal > 0)
                rpmratio = a.RPM / rpmLoadTotal;

            // The stored gearPosF or gearPosR read above is replaced here by the clamped ratio of
            // this step.
            gearPos = Mathf.Clamp(rpmratio, 0.5f - distributionLimit, 0.5f + distributionLimit);

            // By default each wheel gets half of the pair's torque and brake torque. Only a split
            // further than 0.2 from even changes that.
            float tqIn = this.torque * tqRatio;
            float tqOutL = tqIn / 2f;
            float tqOutR = tqOutL;
            float bqIn = Mathf.Abs(this.brakeTorque * tqRatio);
            float bqOutL = bqIn / 2f;
            float bqOutR = bqOutL;

            // Example: tqIn 100, gearPos 0.2, stiffness 0.85 and not locked give trueStiffness
            // 5.25 and stiffnessNot 0.15. The factor (1 − 0.4) · 5.25 = 3.15 is clamped by Lerp to
            // 1, so o gets 15 and a, the slower wheel, gets 85.
            if (Mathf.Abs(gearPos - 0.5f) > 0.2)
            {
                float tmp = 5;
                float trueStiffness = locked ? 100f : (1f + ((stiffness) * tmp));
                float stiffnessNot = (1f - stiffness);

                if (gearPos <= 0.5f)
                {
                    float tmp2 = (1f - (gearPos * 2f)) * trueStiffness;
                    tqOutL = Mathf.Lerp(tqOutL, tqIn * stiffnessNot, tmp2);
                    tqOutR = tqIn - tqOutL;

                    tmp2 = ((gearPos - 0.5f) * 2f) * trueStiffness;
                    bqOutL = Mathf.Lerp(bqOutL, bqIn * stiffnessNot, tmp2);
                    bqOutR = bqIn - bqOutL;
                }
                else
                {
                    float tmp2 = ((gearPos - 0.5f) * 2f) * trueStiffness;
                    tqOutR = Mathf.Lerp(tqOutR, tqIn * stiffnessNot, tmp2);
                    tqOutL = tqIn - tqOutR;

                    tmp2 = (1f - (gearPos * 2f)) * trueStiffness;
                    bqOutR = Mathf.Lerp(bqOutR, bqIn * stiffnessNot, tmp2);
                    bqOutL = bqIn - bqOutR;

                }
            }


            if (isFront)
                gearPosF = gearPos;
            else
                gearPosR = gearPos;

            // Each wheel's inertia share follows its torque share. When there is no input torque,
            // each gets half.
            if (o != null)
                o.ApplyTorque(tqOutL, bqOutL, ic * (tqIn != 0f ? tqOutL / tqIn : 0.5f));
            if (a != null)
                a.ApplyTorque(tqOutR, bqOutR, ic * (tqIn != 0f ? tqOutR / tqIn : 0.5f));
        }

        /// <summary>
        /// True only if the axle is one of the four axles bound by Init. Null is never connected.
        /// </summary>
        public bool IsConnected(HalfAxle axle)
        {
            return axle != null ? axle == axleFL || axle == axleFR ||
                                axle == axleRR || axle == axleRL :
    false;
        }

        /// <summary>
        /// The returned code doubles as a label key suffix in GetDetailedInfo ("drivetype.4x4" and
        /// so on). "NA" means neither drive flag is set.
        /// </summary>
        public string DriveMode()
        {
            string s = "NA";

            if (frontDrive && rearDrive)
                s = "4x4";
            else if (frontDrive)
                s = "FW";
            else if (rearDrive)
                s = "RW";

            return s;
        }

        public override string GetDetailedInfo(string str)
        {
            // Fills the placeholders in the info template: mass with one decimal, ratio with two,
            // and stiffness as a whole percentage (0.85 → "85%").
            str = str.Replace("[mass]", string.Format("{0:F1}", mass));
            str = str.Replace("[ratio]", string.Format("{0:F2}", ratio));
            str = str.Replace("[stiffness]", string.Format("{0:F0}%", stiffness * 100f));
            str = str.Replace("[drive]", GetLabelForDetailedInfo(string.Format("drivetype.{0}", DriveMode())));
            str = str.Replace("[locked]", locked ? GetLabelForDetailedInfo("locked.yes") : GetLabelForDetailedInfo("locked.no"));

            return str;
        }
    }
}
