/*
 * Turns a normalized steering request into front wheel angles and a matching steering wheel pose
 * for one car. Init finds the two front hubs and the steering wheel, fits the steering column mesh
 * between its pivot and the body's mount, and lowers the angle limit for tires wider than the body
 * allows. On each physics tick FixedUpdate shapes the pending request in SetAngle and eases each
 * hub's wheel toward its target in SteerWheel. It then rebuilds steerAngle from the wheels' actual
 * mean angle, so the steering wheel and the published frame follow the wheels rather than the raw
 * input. Without a steering wheel the component stays uninitialized and does nothing.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Steering: VComp
    {
        /// <summary>
        /// Strength of SetAngle's input curve at centre, easing to 1 at full lock; Init resets it
        /// to 3.
        /// </summary>
        public float gammaMultiplier = 1f;

        public static bool directSteering;
        public GameObject SteeringColumn;

        public float steerMaxAngle = 40;

        public float maxSteeringWheelRotation = 270;

        public float sensitivity = 1;
        public float gravity = 5f;
        public float adaptiveSteering = 1f;

        public bool enableAckerman = true;
        public float ackerman = 1.6f;
        /// <summary>
        /// Shared by all instances and used only for player cars: globalGamma picks the input curve
        /// in SetAngle, and globalSensitivity scales how fast wheels chase their target.
        /// </summary>
        public static float globalSensitivity;
        public static float globalGamma;

        private float newAngle;
        private float steerAngle;
        public float leftWheelAngle;
        public float rightWheelAngle;
        public float maxAngle;
        private Hub hubFR;
        private Hub hubFL;
        private float originalLength;
        private SteeringWheel steeringwheel;

        /// <summary>
        /// Reads give the measured mean wheel angle as a -1..1 fraction of maxAngle; writes only
        /// queue a request for the next FixedUpdate.
        /// </summary>
        [HideInInspector]
        public float SteerAngle
        {
            get { return steerAngle; }
            set { newAngle = value; }
        }

        public override void Init()
        {
            base.Init();
            if (inited)
            {
                float wheelWidth = 0;
                Tire tireFR = null;
                Tire tireFL = null;
                hubFR = (Hub)car.Get(VComponent.Hub, "SuspensionMountFR");
                hubFL = (Hub)car.Get(VComponent.Hub, "SuspensionMountFL");
                steerAngle = 0;
                newAngle = 0;
                leftWheelAngle = 0;
                rightWheelAngle = 0;
                maxAngle = steerMaxAngle;
                gammaMultiplier = 3;

                if (hubFR)
                {
                    hubFR.isSteering = true;
                    if (hubFR.wheel != null)
                    {
                        hubFR.wheel.steerAngle = steerAngle;
                    }
                    tireFR = (Tire)VFactory.FindComponentDown("Tire", hubFR.transform);
                    if (tireFR != null)
                    {
                        wheelWidth = tireFR.width;
                    }
                }

                if (hubFL)
                {
                    hubFL.isSteering = true;
                    if (hubFL.wheel != null)
                    {
                        hubFL.wheel.steerAngle = steerAngle;
                    }
                    tireFL = (Tire)VFactory.FindComponentDown("Tire", hubFL.transform);
                    if (tireFL != null)
                    {
                        wheelWidth = Mathf.Max(wheelWidth, tireFL.width);
                    }
                }

                // SteeringWheel
                steeringwheel = (SteeringWheel)car.Get(VComponent.SteeringWheel, "Root");

                // SteeringColumn
                if (SteeringColumn != null && Application.isPlaying)
                {
                    Body body = (Body)car.Get(VComponent.Body, "Root");
                    if (body != null)
                    {
                        Transform mount = VFactory.FindChild(body.transform, "SteeringWheelMount");
                        if (mount != null)
                        {
                            // Stretches the column's local z so its native mesh length spans the
                            // gap to the mount, then aims it there; e.g. a 0.5 mesh and a 0.75 gap
                            // give a z scale of 1.5.
                            originalLength = SteeringColumn.GetComponent<MeshFilter>().sharedMesh.bounds.size.z;
                            float newLength = (mount.position - SteeringColumn.transform.position).magnitude;
                            SteeringColumn.transform.localScale = new Vector3(SteeringColumn.transform.localScale.x, SteeringColumn.transform.localScale.y, newLength / originalLength);
                            SteeringColumn.transform.LookAt(mount.position);
                        }
                    }
                }

                // LIMIT STEERING BY WIDTH OF TIRE
                float maxWidth = car.body.maxFrontTireWidth;
                // Tires wider than the body allows cut the limit in proportion: width 0.3 against
                // a limit of 0.25 turns 40 degrees into about 33.3.
                if (wheelWidth > maxWidth)
                {
                    maxAngle = steerMaxAngle * (maxWidth / wheelWidth);
                }

                if (steeringwheel == null)
                {
                    inited = false;
                }
            }
        }

        private void FixedUpdate()
        {
            if (!inited)
            {
                return;
            }

            SetAngle(newAngle);

            rightWheelAngle = SteerWheel(hubFR, steerAngle);
            leftWheelAngle = SteerWheel(hubFL, steerAngle);

            // steerAngle first holds the shaped request used as the wheels' target, then is
            // replaced by their measured mean: wheels at 30 and 18.75 with maxAngle 40 give 0.61.
            steerAngle = Mathf.Clamp((rightWheelAngle + leftWheelAngle) / 2 / maxAngle, -1, 1);

            if (steeringwheel != null)
            {
                // With the 270 default, a steerAngle of 0.5 turns the wheel to -135 degrees.
                steeringwheel.SteeringWheelAngle = -maxSteeringWheelRotation * steerAngle;
            }

            UpdateFrame(car.newFrame);
        }

        private void UpdateFrame(VFrame frame)
        {
            frame.steering = SteerAngle;
        }

        /// <summary>
        /// Clamps the request to -1..1 and, for the player only, bends it by globalGamma. Below
        /// 0.49 the input is divided by a factor falling from gammaMultiplier at centre to 1 at
        /// full lock, so globalGamma 0, factor 3 and input 0.5 give 0.25, and a rising globalGamma
        /// blends back toward the raw input. Above 0.51 it is multiplied instead, so globalGamma 1
        /// makes 0.5 into 1.0. Between the two thresholds it passes unchanged.
        /// </summary>
        private void SetAngle(float value)
        {
            float forced = Mathf.Clamp(value, -1.0f, 1.0f);
            if (inited && car.AiMode == AIMode.Player)
            {

                if (globalGamma <= 0.49f)
                {
                    float gammaBlend = globalGamma * 2;
                    float gammaValue = Mathf.Lerp(gammaMultiplier, 1, Mathf.Abs(forced));
                    forced = Mathf.Lerp(forced / gammaValue, forced, gammaBlend);
                }
                else if (globalGamma >= 0.51f)
                {
                    float gammaBlend = globalGamma * 2 - 1;
                    float gammaValue = Mathf.Lerp(gammaMultiplier, 1, Mathf.Abs(forced));
                    forced = Mathf.Lerp(forced, forced * gammaValue, gammaBlend);
                    forced = Mathf.Clamp(forced, -1f, 1f);
                }

                steerAngle = Mathf.Clamp(forced, -1, 1);
            }
            else
            {
                steerAngle = forced;
            }
        }

        /// <summary>
        /// Moves one hub's wheel toward its target and returns the new angle, or the current one (0
        /// without hub or wheel) when it is already there. AI cars snap to the target because their
        /// Lerp fraction is 1.
        /// </summary>
        private float SteerWheel(Hub hub, float angle)
        {
            if (hub != null && hub.wheel != null && hub.wheel.steerAngle != angle * maxAngle)
            {
                float singleSensitivity = (car.AiMode != AIMode.Player) ? 1f : sensitivity;

                float maxSteeringRate = 330f * adaptiveSteering;
                // Speed narrows the usable input down to a floor of 0.25: with adaptiveSteering 1,
                // a speed of 165 caps it at ±0.5.
                float steeringRate = Mathf.Clamp(1f - car.speed / maxSteeringRate, 0.25f, 1f);
                float steeringValue = Mathf.Clamp(angle, -steeringRate, steeringRate);

                float desiredAngle = steeringValue * maxAngle * singleSensitivity;

                // Ackermann effect
                if (enableAckerman)
                {
                    // The wheel on the side the input points to is multiplied by ackerman and the
                    // other is divided: with 1.6, a 20 degree target becomes 32 and 12.5.
                    if ((angle > 0 && !hub.IsLeft) || (angle < 0 && hub.IsLeft))
                    {
                        desiredAngle *= ackerman; // 1.6f
                    }
                    if ((angle > 0 && hub.IsLeft) || (angle < 0 && !hub.IsLeft))
                    {
                        desiredAngle /= ackerman;
                    }
                }

                if (car.AiMode == AIMode.Player)
                {
                    // For the player, singleSensitivity becomes the Lerp fraction, scaled by frame
                    // time and globalSensitivity; Mathf.Lerp caps it at 1.
                    singleSensitivity *= (Time.deltaTime * 6 * globalSensitivity);

                    float sensitivityRate = Mathf.Clamp01(globalSensitivity / 2.8f);
                    // A wheel turning outward but still short of the target gets up to 25 % more
                    // as the gap grows, mostly at low globalSensitivity. A centred wheel, one past
                    // the target or one returning instead moves gravity to five times gravity
                    // faster.
                    if (((hub.wheel.steerAngle > 0 && hub.wheel.steerAngle <= desiredAngle) || (hub.wheel.steerAngle < 0 && hub.wheel.steerAngle >= desiredAngle)))
                    {
                        float deviation = Mathf.Abs(hub.wheel.steerAngle - desiredAngle);
                        singleSensitivity *= Mathf.Lerp(1, 1.25f, (deviation / 10f) * (1f - sensitivityRate));
                    }
                    else
                    {
                        singleSensitivity *= Mathf.Lerp(gravity * 5f, gravity, sensitivityRate);
                    }
                }

                desiredAngle = Mathf.Lerp(hub.wheel.steerAngle, desiredAngle, singleSensitivity);
                hub.wheel.steerAngle = desiredAngle;

                return desiredAngle;
            }
            return (hub != null && hub.wheel != null) ? hub.wheel.steerAngle : 0;
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[sensitivity]", string.Format("{0:F1}", sensitivity));
            str = str.Replace("[maxangle]", string.Format("{0:F1}", steerMaxAngle));
            str = str.Replace("[ackermann]", string.Format("{0:F2}", ackerman));
            // Shows 231 times adaptiveSteering rounded down to a multiple of 10, so a value of 1.0
            // reads 230.
            int maxSteeringRate = ((int)(231 * adaptiveSteering) / 10) * 10;
            str = str.Replace("[speed]", string.Format("{0:F0}", maxSteeringRate));
            return str;
        }
    }
}
