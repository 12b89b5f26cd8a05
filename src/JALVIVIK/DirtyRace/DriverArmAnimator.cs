/*
 * Chooses IK goals and hand shapes for a driver's steering hand and off hand. Three private state
 * properties cover the steering mode, the off-hand position and the steering-hand position. Each
 * acts only when its value changes, calling one method that sets an arm's goal, elbow hint use and
 * hand states. Init subscribes to the SteeringWheelAnimator's mode change event. InitDriver then
 * assigns the avatar's arms, rest goals and starting mode, and mode events are ignored until it
 * has run. Update moves the off hand between wheel, shifter, handbrake and horn by priority, with
 * a short timer before the hand returns.
 */
using System;
using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.Arm;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using JALVIVIK.Utility;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    [Serializable]
    public class DriverArmAnimator
    {
        /// <summary>
        /// Off-hand target while shifting. It is also the off hand's home position in palm steering
        /// and when the wheel is missing.
        /// </summary>
        public IKGoal ShifterIKGoal { get; set; }

        public IKGoal HandBrakeIKGoal { get; set; }

        /// <summary>
        /// Overwritten by InitDriver with either the passed seat rest goal or one built from leg
        /// bones.
        /// </summary>
        public IKGoal OffHandRestIKGoal { get; set; }

        public IKGoal SteeringHandRestIKGoal { get; set; }

        /// <summary>
        /// Copied into the steering arm in InitDriver, so a later change needs another InitDriver.
        /// </summary>
        public Transform SteeringHandElbowHint { get; set; }

        public Transform OffHandElbowHint { get; set; }

        public bool Shifting { get; set; }

        public bool HandBraking { get; set; }

        public bool Honking { get; set; }

        /// <summary>
        /// When true and the hand is not on the horn, the off hand stays where shifting or
        /// handbraking put it instead of returning after the timer.
        /// </summary>
        public bool LazyReaction { get; set; }

        private SteeringModes steeringMode;

        private OffHandPositions offHandPositions;

        private SteeringHandPositions steeringHandPosition;

        private ArmIKAnimator offHandAnimator;

        private ArmIKAnimator steeringHandAnimator;

        private SteeringWheelAnimator steeringWheel;

        /// <summary>
        /// Delay before the off hand leaves the shifter, handbrake or horn. Init sets its interval
        /// to 0.2, and Update resets it to zero every frame one of those is requested.
        /// </summary>
        private Timer offhandTimer = new Timer();

        /// <summary>
        /// Hand positions are applied only on an actual change; a repeated assignment does nothing,
        /// which is why InitDriver also calls the switch methods directly.
        /// </summary>
        private SteeringModes SteeringMode
        {
            get => steeringMode; set
            {
                if (steeringMode == value)
                {
                    return;
                }

                steeringMode = value;
                switch (value)
                {
                    case SteeringModes.MissingWheel:
                        SwitchToMissingWheel();
                        break;
                    case SteeringModes.TwoHanded:
                        SwitchToTwoHandedSteering();
                        break;
                    case SteeringModes.PalmSteering:
                        SwitchToPalmSteering();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Goal, hint and hand states are applied once when a position is entered. The early return
        /// stops Update, which assigns a position every frame, from reapplying them.
        /// </summary>
        private OffHandPositions OffHandPosition
        {
            get => offHandPositions; set
            {
                if (offHandPositions == value)
                {
                    return;
                }

                offHandPositions = value;
                switch (offHandPositions)
                {
                    case OffHandPositions.Steer:
                        OffHandToSteeringPosition();
                        break;
                    case OffHandPositions.Shift:
                        OffHandToShiftPosition();
                        break;
                    case OffHandPositions.Brake:
                        OffHandToBrakePosition();
                        break;
                    case OffHandPositions.Horn:
                        OffHandToHornPosition();
                        break;
                    case OffHandPositions.Rest:
                        OffHandToRestPosition();
                        break;
                    case OffHandPositions.None:
                        OffHandPositionToNone();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Same change-only pattern as the off hand; Palm and Rest keep an open palm both attached
        /// and detached.
        /// </summary>
        private SteeringHandPositions SteeringHandPosition
        {
            get => steeringHandPosition; set
            {
                if (steeringHandPosition == value)
                {
                    return;
                }
                steeringHandPosition = value;

                switch (steeringHandPosition)
                {
                    case SteeringHandPositions.Steer:
                        SteeringHandToSteerPosition();
                        break;
                    case SteeringHandPositions.Palm:
                        SteeringhandToPalmPosition();
                        break;
                    case SteeringHandPositions.Rest:
                        SteeringhandToRestPosition();
                        break;
                    case SteeringHandPositions.None:
                        SteeringHandPositionToNone();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Removes the handler registered in Init when the garbage collector finalizes this object.
        /// </summary>
        ~DriverArmAnimator()
        {
            if (steeringWheel != null)
            {
                steeringWheel.OnSteeringModeChanged -= HandleSteeringModeChange;
            }
        }

        /// <summary>
        /// Must run before InitDriver, which treats a null steering wheel animator as a missing
        /// wheel. Calling it again adds a second subscription, because the earlier one is not
        /// removed here.
        /// </summary>
        public void Init(SteeringWheelAnimator steeringWheel)
        {
            this.steeringWheel = steeringWheel;
            offhandTimer.Interval = .2f;
            steeringWheel.OnSteeringModeChanged += HandleSteeringModeChange;
        }

        /// <summary>
        /// With drive false, both hands go to rest. Otherwise the steering hand follows the mode,
        /// then the off-hand requests are checked in the order shifting, handbraking, honking. The
        /// first one wins, restarts the timer and ends the call; shifting and handbraking together
        /// put the hand on the shifter.
        /// </summary>
        public void Update(bool drive)
        {
            offhandTimer.Tick(Time.deltaTime);

            if (drive)
            {
                if (SteeringMode == SteeringModes.TwoHanded)
                {
                    SteeringHandPosition = SteeringHandPositions.Steer;
                }
                else if (SteeringMode == SteeringModes.PalmSteering)
                {
                    SteeringHandPosition = SteeringHandPositions.Palm;
                }

                if (Shifting)
                {
                    OffHandPosition = OffHandPositions.Shift;
                    offhandTimer.Reset(0);
                    return;
                }

                if (HandBraking)
                {
                    OffHandPosition = OffHandPositions.Brake;
                    offhandTimer.Reset(0);
                    return;
                }

                // The horn goal comes from the steering wheel animator, so honking is ignored
                // without one.
                if (Honking && steeringWheel != null)
                {
                    OffHandPosition = OffHandPositions.Horn;
                    offhandTimer.Reset(0);
                    return;
                }

                // The hand is released only once the timer reports elapsed after the last request.
                // At speed 3, with LazyReaction true, the hand stays on the shifter after a shift,
                // while a hand lifted from the horn still returns.
                if (offhandTimer.Elapsed && (OffHandPosition == OffHandPositions.Horn || !LazyReaction))
                {
                    // Outside two-handed steering, the off hand's home is the shifter.
                    if (SteeringMode == SteeringModes.TwoHanded)
                    {
                        OffHandPosition = OffHandPositions.Steer;
                    }
                    else
                    {
                        OffHandPosition = OffHandPositions.Shift;
                    }
                }
            }
            else
            {
                OffHandPosition = OffHandPositions.Rest;
                SteeringHandPosition = SteeringHandPositions.Rest;
            }
        }

        /// <summary>
        /// Left-hand steering always builds its rest goals from leg bones and ignores the passed
        /// seat goals. Right-hand steering uses a passed goal only when its Goal is set.
        /// </summary>
        public void InitDriver(DriverAnimator avatar, bool leftHandSteering, IKGoal leftRestGoal, IKGoal rightRestGoal)
        {
            if (leftHandSteering)
            {
                steeringHandAnimator = avatar.LeftArm;
                offHandAnimator = avatar.RightArm;
                OffHandRestIKGoal = new IKGoal()
                {
                    Goal = avatar.animator.GetBoneTransform(HumanBodyBones.RightLowerLeg),
                    OrientationGoal = avatar.animator.GetBoneTransform(HumanBodyBones.LeftFoot)
                };

                SteeringHandRestIKGoal = new IKGoal()
                {
                    Goal = avatar.animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg),
                    OrientationGoal = avatar.animator.GetBoneTransform(HumanBodyBones.RightFoot)
                };
            }
            else
            {
                steeringHandAnimator = avatar.RightArm;
                offHandAnimator = avatar.LeftArm;

                if (leftRestGoal.Goal == null)
                {
                    OffHandRestIKGoal = new IKGoal()
                    {
                        Goal = avatar.animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg),
                        OrientationGoal = avatar.animator.GetBoneTransform(HumanBodyBones.LeftFoot)
                    };
                }
                else
                {
                    OffHandRestIKGoal = leftRestGoal;
                }

                if (rightRestGoal.Goal == null)
                {
                    SteeringHandRestIKGoal = new IKGoal()
                    {
                        Goal = avatar.animator.GetBoneTransform(HumanBodyBones.RightLowerLeg),
                        OrientationGoal = avatar.animator.GetBoneTransform(HumanBodyBones.RightFoot)
                    };
                }
                else
                {
                    SteeringHandRestIKGoal = rightRestGoal;
                }
            }

            // Hints are switched on here. The shift, brake, horn and rest positions turn the off
            // hand's hint off again, and only the wheel position turns it back on.
            steeringHandAnimator.IKHint = SteeringHandElbowHint;
            steeringHandAnimator.UseIKHint = true;
            offHandAnimator.IKHint = OffHandElbowHint;
            offHandAnimator.UseIKHint = true;


            // The off hand goes through the property, so its goal is cleared to IKGoal.Nothing.
            // The steering-hand field is set directly, so the next real position counts as a
            // change and is applied.
            OffHandPosition = OffHandPositions.None;
            steeringHandPosition = SteeringHandPositions.None;


            // Without a wheel animator, or with one that reports a missing wheel, the steering
            // hand rests and the off hand goes to the shifter.
            if (steeringWheel == null)
            {
                SteeringMode = SteeringModes.MissingWheel;
                SwitchToMissingWheel();
                return;
            }

            if (steeringWheel.SteeringMode == SteeringModes.MissingWheel)
            {
                SteeringMode = SteeringModes.MissingWheel;
                SwitchToMissingWheel();
                return;
            }

            // The direct call applies the two-handed positions even when the mode was already
            // TwoHanded from an earlier driver, in which case the property setter returns early.
            SteeringMode = SteeringModes.TwoHanded;
            SwitchToTwoHandedSteering();
        }

        /// <summary>
        /// Mode events that arrive before InitDriver has assigned both arms are dropped.
        /// </summary>
        private void HandleSteeringModeChange(SteeringModes mode)
        {
            if (offHandAnimator != null && steeringHandAnimator != null)
            {
                SteeringMode = mode;
            }
        }

        private void SwitchToTwoHandedSteering()
        {
            SteeringHandPosition = SteeringHandPositions.Steer;
            OffHandPosition = OffHandPositions.Steer;
        }

        /// <summary>
        /// Palm steering frees the off hand, which moves to the shifter.
        /// </summary>
        private void SwitchToPalmSteering()
        {
            OffHandPosition = OffHandPositions.Shift;
            SteeringHandPosition = SteeringHandPositions.Palm;
        }

        private void SwitchToMissingWheel()
        {
            OffHandPosition = OffHandPositions.Shift;
            SteeringHandPosition = SteeringHandPositions.Rest;
        }

        /// <summary>
        /// The null check lets this run before an arm has been assigned.
        /// </summary>
        private void OffHandPositionToNone()
        {
            if (offHandAnimator != null)
            {
                offHandAnimator.IKGoal = IKGoal.Nothing;
            }
        }

        /// <summary>
        /// The shifter, handbrake and horn positions disable the elbow hint, keep the hand open
        /// while it travels and grab once attached.
        /// </summary>
        private void OffHandToShiftPosition()
        {
            offHandAnimator.IKGoal = ShifterIKGoal;
            offHandAnimator.UseIKHint = false;
            offHandAnimator.DeattachedState = DriverHandStates.Open;
            offHandAnimator.AttachedState = DriverHandStates.Grab;
        }

        private void OffHandToBrakePosition()
        {
            offHandAnimator.IKGoal = HandBrakeIKGoal;
            offHandAnimator.UseIKHint = false;
            offHandAnimator.DeattachedState = DriverHandStates.Open;
            offHandAnimator.AttachedState = DriverHandStates.Grab;
        }

        private void OffHandToHornPosition()
        {
            offHandAnimator.IKGoal = steeringWheel.HornIKGoal;
            offHandAnimator.UseIKHint = false;
            offHandAnimator.DeattachedState = DriverHandStates.Open;
            offHandAnimator.AttachedState = DriverHandStates.Grab;
        }

        /// <summary>
        /// The wheel position is the only off-hand state that re-enables the elbow hint.
        /// </summary>
        private void OffHandToSteeringPosition()
        {
            offHandAnimator.IKGoal = steeringWheel.OffHandIKGoal;
            offHandAnimator.UseIKHint = true;
            offHandAnimator.DeattachedState = DriverHandStates.Open;
            offHandAnimator.AttachedState = DriverHandStates.Grab;
        }

        /// <summary>
        /// Rest keeps the hand open even when attached.
        /// </summary>
        private void OffHandToRestPosition()
        {
            offHandAnimator.IKGoal = OffHandRestIKGoal;
            offHandAnimator.UseIKHint = false;
            offHandAnimator.DeattachedState = DriverHandStates.Open;
            offHandAnimator.AttachedState = DriverHandStates.Open;
        }

        private void SteeringHandPositionToNone()
        {
            if (steeringHandAnimator != null)
            {
                steeringHandAnimator.IKGoal = IKGoal.Nothing;
            }
        }

        private void SteeringHandToSteerPosition()
        {
            steeringHandAnimator.IKGoal = steeringWheel.SteeringHandIKGoal;
            steeringHandAnimator.DeattachedState = DriverHandStates.Open;
            steeringHandAnimator.AttachedState = DriverHandStates.Grab;
        }

        private void SteeringhandToPalmPosition()
        {
            steeringHandAnimator.IKGoal = steeringWheel.PalmSteeringIKGoal;
            steeringHandAnimator.DeattachedState = DriverHandStates.Palm;
            steeringHandAnimator.AttachedState = DriverHandStates.Palm;
        }

        /// <summary>
        /// The steering hand rests with an open palm on SteeringHandRestIKGoal, which InitDriver
        /// sets.
        /// </summary>
        private void SteeringhandToRestPosition()
        {
            steeringHandAnimator.IKGoal = SteeringHandRestIKGoal;
            steeringHandAnimator.DeattachedState = DriverHandStates.Palm;
            steeringHandAnimator.AttachedState = DriverHandStates.Palm;
        }
    }
}
