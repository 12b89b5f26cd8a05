/*
 * Picks pedal IK goals for a driver's legs from the press values in three shared
 * PedalAnimationData records. Init receives the records and creates a heel-and-toe orientation
 * target next to the throttle pedal. InitDriver binds the leg animators and starts them on the
 * clutch and brake. Each Update compares the press values with PressTreshold. The left leg covers
 * the clutch or rests, and the right leg chooses throttle, brake or, when both are pressed,
 * heel-and-toe. In heel-and-toe, the target is moved and rolled between the two pedals every
 * frame.
 */
using System;
using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    [Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    public class DriverLegAnimator
    {
        private LeftLegPedalStates leftLegState;
        private RightLegPedalStates rightLegState;
        private PedalAnimationData clutch;
        private PedalAnimationData brake;
        private PedalAnimationData throttle;
        private IKAnimator leftLeg;
        private IKAnimator rightLeg;
        private Transform heelAndToeOrientationGoal;

        public IKGoal LeftLegRestGoal { get; set; }

        public IKGoal RightLegRestGoal { get; set; }

        public Transform RightKneeHint { get; set; }

        public Transform LeftKneeHint { get; set; }

        /// <summary>
        /// The comparison is strict, so a press exactly equal to this counts as released. It
        /// defaults to zero, so any positive press counts.
        /// </summary>
        public float PressTreshold { get; set; }

        /// <summary>
        /// Scales how far the heel-and-toe target swings from the midpoint; at 0.5 it can reach
        /// either pedal.
        /// </summary>
        public float HeelAndToeMovementRange { get; set; } = .5f;

        /// <summary>
        /// Goals change only on a state change, and leftLeg must already be bound by InitDriver.
        /// </summary>
        private LeftLegPedalStates LeftLegState
        {
            get => leftLegState;
            set
            {
                if (leftLegState != value)
                {
                    leftLegState = value;
                    switch (value)
                    {
                        case LeftLegPedalStates.Clutch:
                            leftLeg.IKGoal = clutch.IKGoal;
                            break;
                        case LeftLegPedalStates.Rest:
                            var goal = LeftLegRestGoal;
                            leftLeg.IKGoal = LeftLegRestGoal;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private RightLegPedalStates RightLegState
        {
            get => rightLegState;
            set
            {
                if (rightLegState != value)
                {
                    rightLegState = value;
                    switch (value)
                    {
                        case RightLegPedalStates.Brake:
                            rightLeg.IKGoal = brake.IKGoal;
                            rightLeg.RotationOffset = Quaternion.identity;
                            break;
                        case RightLegPedalStates.Throttle:
                            rightLeg.IKGoal = throttle.IKGoal;
                            rightLeg.RotationOffset = Quaternion.identity;
                            break;
                        // Heel-and-toe replaces only the orientation goal. The IK goal stays
                        // whatever the previous state set, and the rotation offset is driven each
                        // frame by UpdateHeelAndToeRotation.
                        case RightLegPedalStates.HeelAndToe:
                            rightLeg.OrientationGoal = heelAndToeOrientationGoal;
                            break;
                        case RightLegPedalStates.Rest:
                            var rightGoal = RightLegRestGoal;
                            rightLeg.IKGoal = RightLegRestGoal;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public void Update(bool drive)
        {
            if (drive)
            {
                bool clutchPressed = clutch.PressValue > PressTreshold;
                bool brakePressed = brake.PressValue > PressTreshold;
                bool throttlePressed = throttle.PressValue > PressTreshold;
                UpdateLeftLegState(clutchPressed);
                UpdateRightLegState(brakePressed, throttlePressed);
                if (RightLegState == RightLegPedalStates.HeelAndToe)
                {
                    UpdateHeelAndToePosition();
                    UpdateHeelAndToeRotation();
                }
            }
            else
            {
                LeftLegState = LeftLegPedalStates.Rest;
                RightLegState = RightLegPedalStates.Rest;
            }
        }

        /// <summary>
        /// The throttle record's PedalTransform must be set, because the heel-and-toe target is
        /// parented under its parent. A repeated call destroys the previous target first.
        /// </summary>
        public void Init(PedalAnimationData clutch, PedalAnimationData brake, PedalAnimationData throttle)
        {
            this.clutch = clutch;
            this.brake = brake;
            this.throttle = throttle;
            InitHeelAndToeIKGoal();
        }

        private void InitHeelAndToeIKGoal()
        {
            if (heelAndToeOrientationGoal != null)
            {
                UnityEngine.Object.Destroy(heelAndToeOrientationGoal.gameObject);
            }

            var newGoal = new GameObject()
            {
                name = "HeelAndToeOrientation_Target"
            };
            heelAndToeOrientationGoal = newGoal.transform;
            heelAndToeOrientationGoal.parent = throttle.PedalTransform.parent;
        }

        /// <summary>
        /// Call after Init, since the starting clutch and brake states take their goals from the
        /// pedal records.
        /// </summary>
        public void InitDriver(IKAnimator leftLeg, IKAnimator rightLeg)
        {
            this.leftLeg = leftLeg;
            this.rightLeg = rightLeg;
            leftLeg.IKHint = LeftKneeHint;
            rightLeg.IKHint = RightKneeHint;
            LeftLegState = LeftLegPedalStates.Clutch;
            RightLegState = RightLegPedalStates.Brake;
        }

        private void UpdateLeftLegState(bool clutchPressed)
        {
            if (clutchPressed)
            {
                LeftLegState = LeftLegPedalStates.Clutch;
            }
            else
            {
                LeftLegState = LeftLegPedalStates.Rest;
            }
        }

        /// <summary>
        /// Throttle only gives Throttle, brake only gives Brake, and both give HeelAndToe. With
        /// nothing pressed, the right foot goes to the throttle.
        /// </summary>
        private void UpdateRightLegState(bool brakePressed, bool throttlePressed)
        {
            if (throttlePressed && !brakePressed)
            {
                RightLegState = RightLegPedalStates.Throttle;
            }
            else if (!throttlePressed & brakePressed)
            {
                RightLegState = RightLegPedalStates.Brake;
            }
            else if (brakePressed & throttlePressed)
            {

                RightLegState = RightLegPedalStates.HeelAndToe;
            }
            else
            {
                RightLegState = RightLegPedalStates.Throttle;
            }
        }

        /// <summary>
        /// For example, brake 1 and throttle 0.4 give (-1 + 0.4) * 0.5 + 0.5 = 0.2, that is 20% of
        /// the way from the brake to the throttle orientation. Equal presses sit at the middle, and
        /// Vector3.Lerp clamps t to 0..1.
        /// </summary>
        private void UpdateHeelAndToePosition()
        {
            Vector3 brakePosition = brake.IKGoal.OrientationGoal.position;
            Vector3 throttlePosition = throttle.IKGoal.OrientationGoal.position;

            float normalizedHeelAndToePosition = -brake.PressValue + throttle.PressValue;

            normalizedHeelAndToePosition *= HeelAndToeMovementRange;
            normalizedHeelAndToePosition += .5f;

            heelAndToeOrientationGoal.position = Vector3.Lerp(brakePosition, throttlePosition, normalizedHeelAndToePosition);
        }

        /// <summary>
        /// The roll is the signed angle from the brake goal's right axis to the brake-to-throttle
        /// direction, measured about the brake orientation goal's forward axis. It is applied as a
        /// Z rotation offset on the right leg.
        /// </summary>
        private void UpdateHeelAndToeRotation()
        {
            Vector3 brakePosition = brake.IKGoal.OrientationGoal.position;
            Vector3 throttlePosition = throttle.IKGoal.OrientationGoal.position;

            Vector3 angularDirection = (throttlePosition - brakePosition).normalized;

            float signedAngle = Vector3.SignedAngle(brake.IKGoal.Goal.right, angularDirection, brake.IKGoal.OrientationGoal.forward);
            Quaternion rotation = Quaternion.Euler(0, 0, signedAngle);

            rightLeg.RotationOffset = rotation;
        }
    }
}
