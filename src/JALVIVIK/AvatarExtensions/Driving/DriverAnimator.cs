/*
 * Drives an avatar's arms and legs by IK while it is in a vehicle, instead of using
 * parameter-driven animation. Awake passes the inherited animator to the upper-body animator and
 * the four limb animators. Each frame, Update advances every limb's goal and attach state, and the
 * IK callback pushes those goals into the Animator on its last layer. When the Animator sits on
 * another GameObject, an IKAnimationEventSender there relays the IK callback back here.
 */
using JALVIVIK.Avatar.Animation;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.Arm;
using System.Collections;
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving
{
    public class DriverAnimator : IAnimator
    {
        [Header("Body"), SerializeField]
        private UpperBodyAnimator upperBody;

        [Header("Arms"), SerializeField]
        private ArmIKAnimator leftHand;

        [SerializeField]
        private ArmIKAnimator rightHand;

        [Header("Legs"), SerializeField]
        private IKAnimator rightFoot;

        [SerializeField]
        private IKAnimator leftFoot;

        private IKAnimationEventSender eventSender;

        public ArmIKAnimator LeftArm { get { return leftHand; } }

        public ArmIKAnimator RightArm { get { return rightHand; } }

        public IKAnimator LeftLeg { get { return leftFoot; } }

        public IKAnimator RightLeg { get { return rightFoot; } }

        public UpperBodyAnimator UpperBody { get { return upperBody; } }

        /// <summary>
        /// Each limb turns transitions off and turns them back on after the frame ends. Turning
        /// them back on records the current goal as the transition start, so the limb jumps to its
        /// goal this frame instead of blending.
        /// </summary>
        public void SkipLimbsTransition() {
            StartCoroutine(SkipTransition(LeftArm));
            StartCoroutine(SkipTransition(RightArm));
            StartCoroutine(SkipTransition(LeftLeg));
            StartCoroutine(SkipTransition(RightLeg));
        }

        /// <summary>
        /// Awake runs before the first OnEnable, so the handler may already be attached. Removing
        /// it before adding it keeps exactly one subscription across any number of disable and
        /// enable cycles.
        /// </summary>
        private void OnEnable() {
            if (eventSender != null)
            {
                eventSender.OnAnimatorIKMessage -= HandleOnAnimatorIKMessage;
                eventSender.OnAnimatorIKMessage += HandleOnAnimatorIKMessage;
            }
        }


        private void OnDisable() {
            if (eventSender != null)
                eventSender.OnAnimatorIKMessage -= HandleOnAnimatorIKMessage;
        }

        /// <summary>
        /// Every sub-animator is started here so its cached bones exist before any Update or IK
        /// callback reads them.
        /// </summary>
        void Awake()
        {
            UpperBody.Start(animator);

            LeftArm.Start(animator);
            RightArm.Start(animator);

            LeftLeg.Start(animator);
            RightLeg.Start(animator);

            // Unity sends OnAnimatorIK only to scripts on the Animator's own GameObject, so a
            // relay component is needed when that object is a different one.
            if (animator.gameObject != gameObject)
            {
                eventSender = animator.GetComponent<IKAnimationEventSender>();
                if (eventSender == null)
                {
                    eventSender = animator.gameObject.AddComponent<IKAnimationEventSender>();
                    eventSender.OnAnimatorIKMessage += HandleOnAnimatorIKMessage;
                }
            }

        }

        void OnAnimatorIK(int layerIndex)
        {
            // The callback runs once per IK-enabled layer; acting only on the last layer sets the
            // limb goals once per frame.
            if(layerIndex == animator.layerCount - 1)
            {
                LeftArm.OnAnimatorIk();
                RightArm.OnAnimatorIk();

                LeftLeg.OnAnimatorIk();
                RightLeg.OnAnimatorIk();
            }
        }

        // Update is called once per frame
        void Update()
        {
            LeftArm.Update();
            RightArm.Update();
            LeftLeg.Update();
            RightLeg.Update();
        }

        /// <summary>
        /// UpdateAnimator and the parameter setters below do nothing here, because the pose comes
        /// from IK goals rather than Animator parameters.
        /// </summary>
        protected override void UpdateAnimator() { }

        public override void SetFloat(string paramName, float paramValue) { }

        public override void SetBool(string paramName, bool paramValue) { }

        public override void SetInt(string paramName, int paramValue) { }

        public override void Reset() {
            SetController("DriverController");
            BindAnimator(animator);
        }

        private IEnumerator SkipTransition(IKAnimator ikAnimator) {
            ikAnimator.TransitionBetweenGoals = false;
            yield return new WaitForEndOfFrame();
            ikAnimator.TransitionBetweenGoals = true;
        }

        /// <summary>
        /// Relayed calls are ignored while this component is disabled, because the relay lives on
        /// another object and keeps firing.
        /// </summary>
        private void HandleOnAnimatorIKMessage(int layerIndex) {
            if(enabled)
                OnAnimatorIK(layerIndex);
        }
    }
}
