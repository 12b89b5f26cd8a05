/*
 * Drives a seated avatar's arms, legs and cockpit camera from the CarLogic on the same GameObject.
 * ReInitialize reads that car and, depending on passengerMode, the driver or passenger seat group.
 * It then binds the steering wheel, shifter, handbrake and pedal goals into the arm and leg
 * animators. Assigning Driver attaches an avatar to those goals, poses it, seats it and places the
 * camera between its eyes. Each Update, while a driver is set, copies speed, shift, handbrake,
 * horn and pedal values into the animators and ticks them; passengerMode sends both animators to
 * their rest poses.
 */
using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.Arm;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using JALVIVIK.Vehicle;
using System;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class CarCockPitAnimator : MonoBehaviour
    {
        /// <summary>
        /// Assigning a different car reruns ReInitialize, which rebinds seat, wheel and pedal goals
        /// from the CarLogic found on this GameObject.
        /// </summary>
        public CarLogic Car
        {
            get
            {
                return car;
            }
            set
            {
                if (car != value)
                {
                    car = value;
                    ReInitialize();
                }
            }
        }

        public DriverAnimator Driver
        {
            get
            {
                return driver;
            }
            // The old avatar is dropped before the new one is set up, and the field is written
            // last, because DropDriver works on the driver field and would otherwise release the
            // new avatar. InitDriver uses driverSeatGroup and driversSeat, so ReInitialize must
            // have succeeded first. Assigning null only drops the current driver.
            set
            {
                if (driver != null)
                {
                    DropDriver();
                }
                if (value != null)
                {
                    InitDriver(value);
                }

                driver = value;
            }
        }
        /// <summary>
        /// When true, the left arm steers and the right arm is the off hand. It is read while a
        /// driver is being initialized, so a change takes effect the next time Driver is assigned.
        /// </summary>
        public bool LeftHandSteering { get; set; }

        /// <summary>
        /// Selects the passenger seat targets in ReInitialize and keeps arms and legs in rest poses
        /// in Update. Set it before ReInitialize so the matching seat group is bound.
        /// </summary>
        public bool passengerMode;

        private DriverArmAnimator armAnimator = new DriverArmAnimator();
        private DriverLegAnimator legAnimator = new DriverLegAnimator();
        /// <summary>
        /// These pedal records are shared. Update writes their press values, and the leg animator
        /// reads the same instances, which it receives in InitLegAnimator.
        /// </summary>
        private PedalAnimationData clutch = new PedalAnimationData();
        private PedalAnimationData brake = new PedalAnimationData();
        private PedalAnimationData throttle = new PedalAnimationData();

        private CarLogic car;

        private DriverAnimator driver;

        /// <summary>
        /// Seat target that the avatar is reparented under in PlaceDriverInSeat.
        /// </summary>
        private Transform driversSeat;

        /// <summary>
        /// Seat group searched by child name for the shifter, handbrake, pedal, arm rest and head
        /// limit targets.
        /// </summary>
        private Transform driverSeatGroup;

        public SteeringWheelAnimator steeringWheelAnimator = new SteeringWheelAnimator();

        /// <summary>
        /// Counts Updates that have a driver. When it reaches zero on the third such Update, the
        /// camera is placed once more. Nothing here resets it when the driver changes.
        /// </summary>
        private int cameraPositionFixCounter = 3;



        void Update()
        {
            if (Driver != null)
            {
                steeringWheelAnimator.Update();
                // Below a speed of 5, the off hand lingers on the shifter or handbrake after use
                // instead of returning to the wheel.
                armAnimator.LazyReaction = car.speed < 5.0f;
                armAnimator.Shifting = car.shiftInProgress;
                armAnimator.HandBraking = car.handbrake != 0.0f;
                armAnimator.Honking = car.hornSwitch;
                armAnimator.Update(!passengerMode);

                // Pedal values are written before legAnimator.Update, so the leg states are chosen
                // from this frame's input.
                clutch.PressValue = Car.clutch;
                brake.PressValue = Car.brake;
                throttle.PressValue = Car.acceleration;

                legAnimator.Update(!passengerMode);

                // Repeats the eye-level camera placement once, after the seated avatar has been
                // animated for a few frames.
                if (cameraPositionFixCounter > 0)
                {
                    cameraPositionFixCounter--;
                    if (cameraPositionFixCounter == 0)
                    {
                        PositionCamera(driver);
                    }
                }
            }
        }


        /// <summary>
        /// Returns false when this GameObject has no CarLogic, or when binding the arm or leg goals
        /// throws, for example because a pedal child is missing. The seat transforms are still
        /// assigned when the goal binding fails.
        /// </summary>
        public bool ReInitialize()
        {
            car = GetComponent<CarLogic>();

            if (car == null)
            {
                return false;
            }

            if (passengerMode)
            {
                driverSeatGroup = car.body.PassengerSeatGroupTransform;
                driversSeat = driverSeatGroup.Find("PassengerSeat_Target");
            }
            else
            {
                driverSeatGroup = car.body.DriverSeatGroupTransform;
                driversSeat = driverSeatGroup.Find("DriversSeat_Target");
            }

            try
            {
                InitArmAnimator(car);
                InitLegAnimator();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With the steering wheel null in passenger mode, only the shifter and handbrake goals
        /// come from the seat group. The arm animator gets the SteeringWheelAnimator itself, so it
        /// can follow later steering mode changes through that animator's event.
        /// </summary>
        private void InitArmAnimator(CarLogic car)
        {
            if (passengerMode)
            {
                steeringWheelAnimator.SteeringWheel = null;
            }
            else
            {
                steeringWheelAnimator.SteeringWheel = car.Get("SteeringWheel", "Root") as SteeringWheel;
            }
            armAnimator.ShifterIKGoal = IKGoalHelper.Find(driverSeatGroup, "Shifter");
            armAnimator.HandBrakeIKGoal = IKGoalHelper.Find(driverSeatGroup, "HandBrake");
            armAnimator.Init(steeringWheelAnimator);
        }

        private void InitLegAnimator()
        {
            // InitPedals must run before legAnimator.Init, because Init parents its heel-and-toe
            // target under the throttle pedal's parent.
            Transform pedalCenter = driverSeatGroup.Find("PeadalsCenter");
            InitPedals(pedalCenter);
            legAnimator.Init(clutch, brake, throttle);
            legAnimator.LeftLegRestGoal = IKGoalHelper.Find(pedalCenter, "LeftLegRest");
            legAnimator.RightLegRestGoal = IKGoalHelper.Find(pedalCenter, "RightLegRest");
        }

        private void InitPedals(Transform pedalCenterTransform)
        {
            InitPedal(pedalCenterTransform, clutch, "Clutch");
            InitPedal(pedalCenterTransform, brake, "Brake");
            InitPedal(pedalCenterTransform, throttle, "Throttle");
        }

        /// <summary>
        /// Looks up the named pedal directly under the pedal center, and its foot goal under that
        /// pedal's "Foot" child.
        /// </summary>
        private void InitPedal(Transform pedalCenterTransform, PedalAnimationData pedal, string pedalName)
        {
            Transform pedalTransform = pedalCenterTransform.Find(pedalName);
            pedal.PedalTransform = pedalTransform;
            pedal.IKGoal = IKGoalHelper.Find(pedalTransform, "Foot");
        }

        /// <summary>
        /// Only a passenger with right-hand steering looks up the seat's arm rest goals. Otherwise
        /// both goals stay default with a null Goal, and the arm animator builds rest goals from
        /// leg bones.
        /// </summary>
        private void InitDriver(DriverAnimator avatar)
        {
            IKGoal leftRestGoal = default;
            IKGoal rightRestGoal = default;

            if (passengerMode && !LeftHandSteering)
            {
                leftRestGoal = IKGoalHelper.Find(this.driverSeatGroup, "LeftArmRest");
                if (leftRestGoal.Goal != null)
                {
                    armAnimator.OffHandRestIKGoal = leftRestGoal;
                }
                rightRestGoal = IKGoalHelper.Find(this.driverSeatGroup, "RightArmRest");
                if (rightRestGoal.Goal != null)
                {
                    armAnimator.SteeringHandRestIKGoal = rightRestGoal;
                }
            }


            armAnimator.InitDriver(avatar, LeftHandSteering, leftRestGoal, rightRestGoal);
            legAnimator.InitDriver(avatar.LeftLeg, avatar.RightLeg);
            SitDriver(avatar);
        }

        /// <summary>
        /// Poses the avatar with an unbounded ConfinedSpace and a one-second animator step, then
        /// seats it by its hips. It then skips the limb transition so the limbs start at their
        /// goals, and finally applies the real head limit and places the camera.
        /// </summary>
        private void SitDriver(DriverAnimator driverAnimator)
        {
            DriverAvatar driverAvatar = driverAnimator.GetComponent<DriverAvatar>();
            var driverAvatarAnimator = driverAnimator.animator;

            driverAvatar.Mode = DriverAvatarModes.DRIVE;
            driverAvatar.Show();

            driverAnimator.UpperBody.ConfinedSpace = float.MaxValue;
            driverAnimator.animator.Update(1);
            PlaceDriverInSeat(driverAvatar);
            driverAvatar.DriverAnimator.SkipLimbsTransition();
            DelayedInit(driverAnimator);
        }

        /// <summary>
        /// The hip bone is expressed in the character's own space and only its negated height is
        /// kept. A hip at (0.1, 0.9, 0.2) gives an offset of (0, -0.9, 0), which ChangeParent
        /// receives together with the seat target.
        /// </summary>
        private void PlaceDriverInSeat(DriverAvatar driverAvatar)
        {
            Transform hip = driverAvatar.DriverAnimator.animator.GetBoneTransform(HumanBodyBones.Hips);

            var driverPositionInCarSpace = driverAvatar.character.transform.InverseTransformPoint(hip.position);

            var hipInSpaceOffset = Vector3.Scale(Vector3.up, -driverPositionInCarSpace);

            driverAvatar.ChangeParent(driversSeat, hipInSpaceOffset, Quaternion.identity);
        }

        /// <summary>
        /// The head limit target's local height within the seat group becomes the upper body's
        /// confined space; its x and z are ignored.
        /// </summary>
        private void ConfineSpace(DriverAnimator driverAnimator)
        {
            Transform gameObject = driverSeatGroup.Find("HeadLimit_Target");

            var headPositionInDriverSpace = gameObject.localPosition;

            driverAnimator.UpperBody.ConfinedSpace = headPositionInDriverSpace.y;
        }

        /// <summary>
        /// Runs right after seating, so the avatar is re-posed under the real head limit before the
        /// camera is placed at its eyes.
        /// </summary>
        private void DelayedInit(DriverAnimator driverAnimator)
        {
            ConfineSpace(driverAnimator);
            driverAnimator.animator.Update(1);
            PositionCamera(driverAnimator);
        }

        /// <summary>
        /// Slides the seat forward in 0.01 steps, up to 100 times, stopping once the steering-side
        /// upper arm is within arm length of the palm steering goal. That goal is taken back out of
        /// the wheel's local rotation, so the wheel's current turn does not shift it. If the limit
        /// is reached first, the seat returns to the last step that was closer than the starting
        /// distance, or to where it began.
        /// </summary>
        private void MoveSeatForward(Transform seatTransform, DriverAnimator driverAnimator)
        {
            if (steeringWheelAnimator.SteeringMode == SteeringModes.MissingWheel)
            {
                return;
            }

            Transform steeringHand = driverAnimator.animator.GetBoneTransform(LeftHandSteering ? HumanBodyBones.LeftUpperArm : HumanBodyBones.RightUpperArm);

            IKGoal goal = steeringWheelAnimator.PalmSteeringIKGoal;

            Transform steeringWheel = steeringWheelAnimator.SteeringWheel.SteeringWheelCenter;

            var goalLocalPosition = Quaternion.Inverse(steeringWheel.localRotation) * goal.Goal.localPosition; ;

            var desiredPosition = steeringWheel.TransformPoint(goalLocalPosition);

            var desiredPositionInCarSpace = car.body.transform.InverseTransformPoint(desiredPosition);

            float steps = Mathf.CeilToInt(100.0f);

            Vector3 lastGoodPosition = seatTransform.localPosition;

            var distance = Vector3.Distance(steeringHand.position, desiredPosition);
            var lastDistance = distance;

            var current = car.body.transform.InverseTransformPoint(driverAnimator.animator.GetBoneTransform(HumanBodyBones.Hips).position);
            var measuredSteeringHand = car.body.transform.InverseTransformPoint(steeringHand.position);
            for (int i = 0; i < steps; i++)
            {

                if (distance < driverAnimator.UpperBody.ArmLength)
                {
                    return;
                }

                seatTransform.localPosition += Vector3.forward * .01f;

                distance = Vector3.Distance(steeringHand.position, desiredPosition);

                var newDistance = distance;

                if (newDistance < lastDistance)
                {
                    lastGoodPosition = seatTransform.localPosition;
                }
            }
            seatTransform.localPosition = lastGoodPosition;
        }

        /// <summary>
        /// Places the cockpit's Forward camera mount at the midpoint of both eyes. For example,
        /// eyes at (-0.03, 1.2, 0.1) and (0.03, 1.2, 0.1) give (0, 1.2, 0.1) in world space.
        /// </summary>
        private void PositionCamera(DriverAnimator driverAnimator)
        {
            var cockpitCameraHolder = car.body.cameraMounts.Find("Cockpit").Find("Forward");

            var eyeTransform = driverAnimator.animator.GetBoneTransform(HumanBodyBones.LeftEye);

            var eyePosition = (driverAnimator.animator.GetBoneTransform(HumanBodyBones.RightEye).position + eyeTransform.position) / 2.0f;

            cockpitCameraHolder.position = eyePosition;
        }

        /// <summary>
        /// Undoes the seat placement and reparents the avatar under the scene object named
        /// "Humans", 1.5 units to the car's right. It then turns the avatar to the car's forward
        /// direction and switches it back to LOCO mode. GameObject.Find returns null when no such
        /// object exists, and reading transform from that null throws.
        /// </summary>
        private void DropDriver()
        {
            DriverAvatar driverAvatar = driver.GetComponent<DriverAvatar>();
            driverAvatar.ResetChildPosition();
            driverAvatar.ChangeParent(GameObject.Find("Humans").transform, transform.TransformPoint(Vector3.right * 1.5f), Quaternion.identity);
            driver.transform.rotation = Quaternion.LookRotation(transform.forward, Vector3.up);
            driverAvatar.Mode = DriverAvatarModes.LOCO;
        }
    }
}
