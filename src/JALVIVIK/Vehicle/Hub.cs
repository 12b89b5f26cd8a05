/*
 * Wheel hub that sits between the drivetrain and a Unity WheelCollider. Init looks upward for the
 * Frame and Suspension and downward for Brake, Rim and Tire, takes the suspension's collider, and
 * leaves the hub uninited if the frame, suspension or collider is missing. Each FixedUpdate clamps
 * the wheel rpm, builds a braking torque in normalBrake from rolling friction, the brake and the
 * brake lock, wears the part, turns the visuals, and publishes the result to car.newFrame.
 * ApplyTorque takes drive torque from outside and reshapes it using the forwardSlip and
 * normalBrake left by the last FixedUpdate, plus prevMotorTorque from its own previous call.
 */
using System;
using System.Linq;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Hub : VComp, IDrivetrain
    {
        /// <summary>
        /// Limit on wheel rpm. Rpm is clamped to plus or minus this value, friction is scaled by
        /// it, and reaching it drops modifier below maxDamage, which stops both ApplyTorque and
        /// tire wear.
        /// </summary>
        private const float MAX_RPM_VALUE = 20000;

        /// <summary>
        /// Local scale given to the "3D" child on left-side hubs; right-side hubs get Vector3.one.
        /// </summary>
        public Vector3 mirroringScale = Vector3.one;
        /// <summary>
        /// Hub radius in WheelCollider units. Init grows a smaller collider radius up to this
        /// value, and GetDetailedInfo shows radius*2000 as the diameter, so 0.75 prints "1500.0".
        /// </summary>
        public float radius = 0.75f;
        public float frictionForce = 1f;
        public float inertiaBodyModifier = 0.01f;
        public GameObject WheelMount;
        public GameObject model3D;
        public float wheelDampingRate = 1;
        /// <summary>
        /// Sampled with rpm/MAX_RPM_VALUE, clamped to 0..1, to give the rolling-friction factor.
        /// </summary>
        public AnimationCurve frictionCurve;

        [HideInInspector]
        public Frame frame;
        [HideInInspector]
        public Suspension suspension;
        [HideInInspector]
        DifferentialBox diff = null;
        [HideInInspector]
        public bool isSteering = false;
        public float speed;

        float inertia;
        float inertiaBody;
        /// <summary>
        /// Gates ApplyTorque. Init clears it, so it must be set through IsMotorized after Init
        /// before any torque reaches the wheel.
        /// </summary>
        bool isMotorized;
        float brakeTorque;
        float motorTorque;
        /// <summary>
        /// Motor torque written in the previous ApplyTorque; while slipping it caps how far torque
        /// may grow in one step.
        /// </summary>
        float prevMotorTorque;
        /// <summary>
        /// Absolute forward slip from the suspension's ground hit, refreshed at each FixedUpdate.
        /// </summary>
        float forwardSlip;

        [HideInInspector]
        public WheelCollider wheel;
        [HideInInspector]
        public Brake brake;
        Rim rim;
        Tire tire;

        [HideInInspector]
        public float rpm;
        /// <summary>
        /// 1 plus the clamped traction-control setting, so 1..2; only values above 1 turn on the
        /// TCS cut in ApplyTorque.
        /// </summary>
        float tcs;
        /// <summary>
        /// Braking torque rebuilt at each FixedUpdate; ApplyTorque adds it to its own brake torque.
        /// </summary>
        float normalBrake;
        float friction;
        float rotDirection;
        float totalWheelMass;

        public float Radius
        {
            get
            {
                return radius;
            }
        }

        /// <summary>
        /// Computed lazily and cached while inertia is nonzero; Init zeroes it so it is recomputed
        /// with the new parts. Base is a solid disk, mass*r²/2: mass 20 and radius 0.75 give 5.625,
        /// before the rim, brake and body shares are added.
        /// </summary>
        public float Inertia
        {
            get
            {
                if (inertia == 0f)
                {
                    inertia = mass * (radius * radius) / 2;
                    if(rim != null)
                    {
                        inertia += rim.Inertia;
                    }
                    if (brake != null)
                    {
                        inertia += brake.Inertia;
                    }
                    if (inited)
                    {
                        // distribution maps travelAxisRatio from -1..1 onto 0..1, and the lerp
                        // turns that into a factor from 1.2 down to 0. A ratio of 0 gives 0.5 and
                        // a factor of 0.6, which is multiplied by the axle weight and (half
                        // length)²/2, then scaled by 0.05.
                        float numberOfTiresDriven = diff != null ? diff.NumberOfDrivenWheels : 1;
                        float weightOfAxis = car.ChassisWeight / numberOfTiresDriven;
                        float length = car.length / 2;

                        float distribution = (Mathf.Clamp(suspension.travelAxisRatio, -1f, 1f) + 1) / 2;
                        float bodyInertia = weightOfAxis * Mathf.Lerp(1.2f, 0f, distribution) * (length * length) / 2;
                        bodyInertia = bodyInertia * 0.05f;
                        inertia += bodyInertia;
                    }
                }
                return inertia;
            }
        }

        public bool IsMotorized
        {
            get
            {
                return isMotorized;
            }
            set
            {
                isMotorized = value;
            }
        }

        public bool IsFront
        {
            get
            {
                // A hub without suspension counts as both front and left, so UpdateFrame writes it
                // to the FL slot.
                return !(suspension != null) || suspension.isFront;
            }
        }

        public bool IsLeft
        {
            get
            {
                return !(suspension != null) || suspension.isLeft;
            }
        }

        public float RPM
        {
            get
            {
                return rpm;
            }
        }

        public bool Grounded
        {
            get
            {
                return (suspension != null) && suspension.IsGrounded;
            }
        }

        public float WheelDampingRate
        {
            get
            { 
                return wheelDampingRate;
            }

            // Pushes the value to the collider at once; when a tire exists, FixedUpdate overwrites
            // the collider's rate with this value times tire.dampingRatio.
            set
            {
                wheelDampingRate = value;
                if(wheel != null)
                {
                    wheel.wheelDampingRate = wheelDampingRate;
                }
            }
        }

        public override void Init()
        {
            try
            {
                base.Init();

                if (!inited)
                {
                    return;
                }

                // Reset clears rpm and speed; inertia is zeroed so the next read of Inertia picks
                // up the parts found below.
                Reset();
                inertia = 0;
                totalWheelMass = mass;

                isMotorized = false; 
                // For example, a tractionControl of 0.4 gives 1.4, and a negative setting gives 1,
                // which disables TCS.
                tcs = 1 + Mathf.Clamp01(VFactory.tractionControl);

                frame = (Frame)VFactory.FindComponentUp("Frame", transform, false);

                // Without a Frame the hub stays uninited and skips every later lookup.
                if(frame == null)
                {
                    inited = false;
                    return;
                }

                // Check charactaristics of equipments
                brake = (Brake)VFactory.FindComponentDown("Brake", transform);
                if (brake != null)
                {
                    totalWheelMass += brake.mass;
                }

                rim = (Rim)VFactory.FindComponentDown("Rim", transform);
                if (rim != null)
                {
                    totalWheelMass += rim.mass;
                }

                tire = (Tire)VFactory.FindComponentDown("Tire", transform);
                if (tire != null)
                {
                    totalWheelMass += tire.mass;
                }

                // Find related components
                suspension = (Suspension)VFactory.FindComponentUp("Suspension", transform, false);
                // still alive if no axis is connected

                if (suspension != null)
                {
                    if(suspension.transform.parent != null)
                    {
                        mountRoot = suspension.transform.parent.name;
                    }

                    wheel = suspension.wheel;

                    // apply hub charactaristics
                    if (wheel != null)
                    {
                        wheel.brakeTorque = 0;
                        wheel.motorTorque = 0;
                        wheel.steerAngle = 0;

                        // wheel's radius won't be smaller than hub's radius when the radius of wheel is given bigger than the hub
                        if (wheel.radius < radius)
                        {
                            // This raises the collider radius to exactly the hub radius; a larger
                            // collider is left as it is.
                            wheel.radius += (radius - wheel.radius);
                        }

                        wheel.wheelDampingRate = wheelDampingRate;
                    }
                }

                diff = (DifferentialBox)car.Get(VComponent.DifferentialBox);
               
                Transform t = VFactory.FindChild(transform, "3D");
                if (t != null)
                {
                    t.localScale = IsLeft ? mirroringScale : Vector3.one;
                }

                // A hub lacking suspension or a collider ends uninited, so FixedUpdate and
                // ApplyTorque skip it from then on.
                if (suspension == null || wheel == null)
                {
                    inited = false;
                }

                UpdateFrame(car.newFrame);
            }
            catch(Exception)
            {
            }
        }

        public override void Reset(VProp newProp = null)
        {
            rpm = 0;
            speed = 0;

            base.Reset(newProp);
        }

        /// <summary>
        /// Acts only when the hub is inited, has a collider, is motorized and modifier is above
        /// maxDamage; ic is not read. Steps run in order: slip limiter, near-stop creep, TCS cut,
        /// burnout, then the torques are written to the collider and the frame.
        /// </summary>
        public void ApplyTorque(float tq, float bq, float ic)
        {
            if (inited && wheel != null && isMotorized && modifier > maxDamage)
            {
                motorTorque = tq;
                brakeTorque = bq;

                float underSlip = 0.85f;

                // 언더스팀어라운드 방지 코드
                if (forwardSlip > underSlip)
                {
                    if (brake == null || brake.brakeTorque < 10)
                    {
                        if (motorTorque > 20 || motorTorque < -20)
                        {
                            // Torque is kept from rising past the previous value, then scaled down
                            // as slip goes from 0.85 to 1. With slip 0.925 the rate is 0.925; with
                            // torque 100 and previous 80 that gives 80*0.925 = 74.
                            var limiter = (motorTorque >= 0) ? Mathf.Min(prevMotorTorque, motorTorque) : Mathf.Max(prevMotorTorque, motorTorque);
                            var limitRate = Mathf.Lerp(1, 0.85f, (forwardSlip - underSlip) / (1 - underSlip));
                            motorTorque = limiter * limitRate;
                        }
                    }
                }

                // A wheel that is almost stopped and under less than 100 of braking gets at least
                // 1 of motor torque, and all braking is cleared.
                if (wheel.rpm < 0.5f && wheel.rpm > -0.5f)
                {
                    if (normalBrake < 100f)
                    {
                        motorTorque = Mathf.Max(motorTorque, 1);
                        brakeTorque = 0;
                        normalBrake = 0;
                    }
                }

                // TCS가 1보다 크고 rpm이 구동축이되는 것을 방지하는코드
                if (tcs > 1 && car.oldFrame.rpmDShaft < wheel.rpm)
                {
                    float slipLimit = 1;
                    float slipBuffer = 0.3f / tcs;
                    float slip = Mathf.Clamp01(forwardSlip / slipLimit);

                    if(slip > slipBuffer)
                    {
                        motorTorque = motorTorque * (1f - slip);
                    }
                }

                // burn out motion
                if (car.speed < 10f && brake != null && brake.brakeTorque > 0 && (motorTorque > 20 || motorTorque < -20))
                {
                    brakeTorque = 0;
                    normalBrake = normalBrake * Mathf.Lerp(0, 0.7f, forwardSlip); // normal brake를 DShaftRpm에 맞춰서 드라이브샤프트가 밀리는것을 방지
                    car.burnout = true;
                }
                else if(car.burnout)
                {
                    car.burnout = false;
                }

                wheel.motorTorque = motorTorque;
                prevMotorTorque = motorTorque;

                // Values under 1, including negative ones, are zeroed before the collider brake is
                // set.
                if (brakeTorque < 1)
                {
                    brakeTorque = 0;
                }

                if(normalBrake < 1)
                {
                    normalBrake = 0;
                }

                wheel.brakeTorque = brakeTorque + normalBrake;

                UpdateFrame(car.newFrame);
            }
        }

        /// <summary>
        /// Zeroes the collider torques every physics step, so drive lasts only while ApplyTorque
        /// keeps supplying it.
        /// </summary>
        private void FixedUpdate()
        {
            if (!inited)
            {
                return;
            }

            normalBrake = 0;
            {
                rpm = Mathf.Clamp(wheel.rpm, -MAX_RPM_VALUE, MAX_RPM_VALUE);

                // calculate normal friction for stopping
                if (rpm > 10)
                {
                    // Only rpm above 10 adds rolling friction, and a worn part (modifier below 1)
                    // raises it. With a curve value c, modifier 1, frictionForce 1 and a step of
                    // 0.02 s, this is c*20000*0.02 = 400c.
                    friction = frictionCurve.Evaluate(Mathf.Clamp01(rpm / MAX_RPM_VALUE)) *
                       (1f + (1f - modifier)) *
                       frictionForce *
                       MAX_RPM_VALUE *
                       Time.fixedDeltaTime;

                    normalBrake = friction;
                }

                // if rpm value reached limit, set tire modifier as destroyed
                if (Mathf.Abs(rpm) >= MAX_RPM_VALUE)
                {
                    modifier = maxDamage - 0.01f;
                }

                forwardSlip = Mathf.Abs(suspension.Hit.forwardSlip);

                motorTorque = 0;
                brakeTorque = 0;

                wheel.motorTorque = 0;
                wheel.brakeTorque = 0;

                // brake force
                if (brake != null)
                {
                    normalBrake += brake.brakeTorque;
                }

                if (car.brakeLock)
                {
                    // The brake lock adds 10000, which is always past the 100 threshold below, so
                    // a locked wheel is held even when stopped.
                    normalBrake += 10000;
                }

                // Same near-stop rule as in ApplyTorque: a light brake is swapped for a torque of
                // 1, while a brake of 100 or more holds the wheel.
                if (wheel.rpm < 0.5f && wheel.rpm > -0.5f)
                {
                    if (normalBrake < 100f)
                    {
                        motorTorque = Mathf.Max(motorTorque, 1);
                        brakeTorque = 0;
                        normalBrake = 0;

                        wheel.motorTorque = motorTorque;
                    }
                    else
                    {
                        // if parking brake on
                        wheel.brakeTorque = normalBrake;
                    }
                }
                else
                {
                    wheel.brakeTorque = normalBrake;
                }

                // decrease the tire conditon when tire is spinning
                if (modifier > maxDamage && rpm != 0)
                {
                    // Wear grows with rpm: at 1000 rpm with both damage factors at 1, modifier
                    // drops by 0.00001*1000*0.0001 = 0.000001 per step.
                    float damage = 0.00001f * Mathf.Abs(rpm) * 0.0001f * damageFactor * VFactory.damageFactor;
                    modifier -= damage;
                }

                // wheel turns
                if (isSteering)
                {
                    // Yaw is the collider's steer angle minus the current z euler, keeping x and
                    // z, so the hub's visual follows the steering.
                    var targetRotation2 = Quaternion.identity;
                    targetRotation2.eulerAngles = new Vector3(transform.localRotation.eulerAngles.x,
                        wheel.steerAngle - transform.localRotation.eulerAngles.z, transform.localRotation.eulerAngles.z);
                    transform.localRotation = targetRotation2;
                }

                rotDirection = IsLeft ? -1 : 1;
                // rpm/60 gives turns per second, times 360 degrees and the frame time. 600 rpm
                // over 0.02 s gives 72°, negated on left hubs.
                float angle = wheel.rpm / 60 * 360 * Time.deltaTime * rotDirection;
                WheelMount.transform.Rotate(angle, 0, 0);
            }

            // calculate damping rate according to tire's dampening curve
            if (tire != null)
            {
                wheel.wheelDampingRate = wheelDampingRate * tire.dampingRatio;
            }

            // Speed derives from the clamped rpm and half the circumference (radius*π), scaled by
            // 360 and the fixed time step.
            float c1 = suspension.wheel.radius * Mathf.PI;
            speed = rpm * c1 / 60 * Time.fixedDeltaTime * 360;
            UpdateFrame(car.newFrame);
        }

        /// <summary>
        /// Chooses one of the four corner slots from IsFront and IsLeft; the four branches cover
        /// every case. It reads wheel, so it needs a collider.
        /// </summary>
        void UpdateFrame(VFrame frame)
        {
            if (IsFront && IsLeft)
            {
                frame.rpmHubFL = rpm;
                frame.torqueHubFL = wheel.motorTorque;
                frame.brakeTorqueHubFL = brakeTorque;
                frame.brakeHubFL = wheel.brakeTorque;
            }
            else if (IsFront && !IsLeft)
            {
                frame.rpmHubFR = rpm;
                frame.torqueHubFR = wheel.motorTorque;
                frame.brakeTorqueHubFR = brakeTorque;
                frame.brakeHubFR = wheel.brakeTorque;
            }
            else if (!IsFront && IsLeft)
            {
                frame.rpmHubRL = rpm;
                frame.torqueHubRL = wheel.motorTorque;
                frame.brakeTorqueHubRL = brakeTorque;
                frame.brakeHubRL = wheel.brakeTorque;
            }
            else if (!IsFront && !IsLeft)
            {
                frame.rpmHubRR = rpm;
                frame.torqueHubRR = wheel.motorTorque;
                frame.brakeTorqueHubRR = brakeTorque;
                frame.brakeHubRR = wheel.brakeTorque;
            }
        }

        /// <summary>
        /// In the editor, when car.visualizeAckermann is on, draws a 10-unit yellow line along the
        /// hub's outward axis.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (car != null)
            {
                if (car.visualizeAckermann)
                {
                    Gizmos.color = Color.yellow;
                    // 초기 절대 각
                    var rotation = Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, transform.eulerAngles.z);
                    var direction = IsLeft ? Vector3.left : Vector3.right;
                    Gizmos.DrawLine(transform.position, transform.position + (rotation * direction) * 10f);
                }
            }
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
            }
            catch
            {
            }
        }

        public override VProp GetProp()
        {
            return base.GetProp();
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", String.Format("{0:F1}",mass));
            // [diameter] is radius*2000, shown with one decimal.
            str = str.Replace("[diameter]", String.Format("{0:F1}", radius * 2000f));
            return str;
        }

        /// <summary>
        /// Two-letter corner code, for example "FL" or "RR".
        /// </summary>
        public string GetPositionName()
        {
            return (IsFront ? "F" : "R") + (IsLeft ? "L" : "R");
        }

        void OnDestroy()
        {
            rim = null;
            tire = null;
            brake = null;
        }
    }
}
