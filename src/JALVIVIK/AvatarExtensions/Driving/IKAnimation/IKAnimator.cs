/*
 * Moves one limb toward a goal transform through Unity's IK, blending in from the bone's current
 * pose when the goal jumps. Start caches the Animator, the limb bone and the hips, and every goal
 * is stored relative to the hips. Update recomputes the goal each frame, restarts a timed
 * transition when the goal moved past a detach threshold since the last frame, and updates
 * Attached. OnAnimatorIk then writes the blended or final goal into the Animator and reads back
 * the applied rotation for the next frame's checks. Start must run before Update or OnAnimatorIk.
 */
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using System;
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation
{
    [Serializable]
    public class IKAnimator
    {
        public delegate void AttachStateChanged(bool atached);
        public event AttachStateChanged OnAttachStateChanged;

        [SerializeField]
        protected IKAnimatorInfo info;

        private bool attached;
        private bool transitionBetweenGoals;

        protected Animator animator;
        protected Transform referenceTransform;
        protected Transform boneTransform;

        /// <summary>
        /// The transition endpoints and last frame's goal are all stored relative to the hips.
        /// </summary>
        private TransformInfo previousGoal;
        private TransformInfo currentGoal;

        private float hintWeight;
        private float transitionPercent;
        private float transitionTimeCalculated;

        /// <summary>
        /// These hold the last rotation given to the solver, in world space and relative to the
        /// hips. The relative form feeds the attach check and the start pose of new transitions.
        /// </summary>
        private Quaternion currentRotation;
        private Quaternion currentRelativeRotation;

        private TransformInfo goalPreviousFrame;

        public IKAnimatorInfo Info { get { return info; } }

        public IKGoal IKGoal {
            get {
                return new IKGoal() {
                    Goal = Goal,
                    OrientationGoal = OrientationGoal
                };
            }
            set {
                Goal = value.Goal;
                OrientationGoal = value.OrientationGoal;
            }
        }

        public Transform Goal { get; set; }
        public Transform OrientationGoal { get; set; }

        public Transform IKHint { get; set; }
        public bool UseIKHint { get; set; }


        /// <summary>
        /// Only a change from false to true while a goal is set records the goal's current
        /// hips-relative transform as the transition start. Setting true while already true leaves
        /// that start alone.
        /// </summary>
        public bool TransitionBetweenGoals {
            get { return transitionBetweenGoals; }
            set {
                if (!transitionBetweenGoals) {
                    if(value && Goal != null) {
                        previousGoal = CalculateGoalTransform();
                    }
                }

                transitionBetweenGoals = value;
            }
        }

        public bool Attached {
            get { return attached; }
            // The event fires only when the value actually changes.
            private set {
                if (attached != value) {
                    attached = value;
                    if (OnAttachStateChanged != null) {
                        OnAttachStateChanged(value);
                    }
                }
            }
        }

        public Vector3 PositionOffset { get; set; }
        public Quaternion RotationOffset { get; set; }

        public IKAnimator(IKAnimatorInfo info)
        {
            this.info = info;
        }

        /// <summary>
        /// Stores the Animator and the hips bone that every later call uses. RotationOffset starts
        /// as identity, and PositionOffset is zero by default.
        /// </summary>
        public virtual void Start(Animator animator)
        {
            this.animator = animator;
            info.Start();

            boneTransform = animator.GetBoneTransform(info.IKBoneType);
            referenceTransform = animator.GetBoneTransform(HumanBodyBones.Hips);

            RotationOffset = Quaternion.identity;
        }

        /// <summary>
        /// Called to set up the rotations that will be applied by the Unity IK system.
        /// </summary>
        public virtual void OnAnimatorIk()
        {
            // Without a goal, the IK weights drop to zero so the animation clip alone poses the
            // limb.
            if(Goal != null) {
                SetAnimatorIk();
            }
            else
            {
                animator.SetIKPositionWeight(info.LimbType, 0f);
                animator.SetIKRotationWeight(info.LimbType, 0f);
                animator.SetIKHintPositionWeight(info.HintType, 0f);
            }
        }

        public virtual void Update() {
            // The hint weight moves by one eighth per second, so a full ramp from 0 to 1 takes
            // eight seconds.
            UpdateHintWeight(Time.deltaTime * 0.125f);

            if (Goal != null) {
                // goalPreviousFrame must be saved before currentGoal is replaced, because
                // RefreshTransition compares the two to detect a jump.
                goalPreviousFrame = currentGoal;
                currentGoal = CalculateGoalTransform();

                RefreshTransition();
                UpdateAttach();
            }
        }

        /// <summary>
        /// Unlike Update, this leaves goalPreviousFrame unchanged, so the jump test compares
        /// against the goal from the last Update. With no goal it simply detaches.
        /// </summary>
        public void ForceUpdateAttach()
        {
            if(Goal != null)
            {
                currentGoal = CalculateGoalTransform();

                RefreshTransition();
                UpdateAttach();
            }
            else
            {
                Attached = false;
            }
        }

        protected virtual void SetAnimatorIk() {
            animator.SetIKPositionWeight(info.LimbType, 1f);
            animator.SetIKRotationWeight(info.LimbType, 1f);

            if (TransitionBetweenGoals) {
                var nextTransform = GetNextTransform();
                animator.SetIKPosition(info.LimbType, nextTransform.Position);
                animator.SetIKRotation(info.LimbType, nextTransform.Rotation);
            } else {
                var worldGoalTransform = currentGoal.ToWorld(referenceTransform);
                animator.SetIKPosition(info.LimbType, worldGoalTransform.Position);
                animator.SetIKRotation(info.LimbType, worldGoalTransform.Rotation);
            }

            if(UseIKHint && IKHint != null) {
                animator.SetIKHintPosition(info.HintType, IKHint.position);
                animator.SetIKHintPositionWeight(info.HintType, 1f);
            } else {
                animator.SetIKHintPositionWeight(info.HintType, 0f);
            }

            // Reading the rotation back keeps a hips-relative copy, which the next Update compares
            // with the goal and uses as the start of any new transition.
            currentRotation = animator.GetIKRotation(info.LimbType);
            currentRelativeRotation = Quaternion.Inverse(referenceTransform.rotation) * currentRotation;
        }

        private void UpdateHintWeight(float delta) {
            if (UseIKHint)
                hintWeight = Mathf.Clamp01(hintWeight + delta);
            else
                hintWeight = Mathf.Clamp01(hintWeight - delta);
        }

        /// <summary>
        /// An attached limb goes straight to its goal. Otherwise the transition advances by one
        /// frame, and once it reaches 1 the limb also lands on the goal.
        /// </summary>
        private TransformInfo GetNextTransform() {
            if (Attached) {
                return currentGoal.ToWorld(referenceTransform);
            } 

            IncreaseTransitionPercent();

            if (transitionPercent >= 1f) {
                return currentGoal.ToWorld(referenceTransform);
            } 

            return CalculateTransformBetweenGoals();
        }

        private TransformInfo CalculateTransformBetweenGoals() {
            // Vector3.Slerp on hips-relative positions interpolates both direction and length, so
            // the limb swings around the hips rather than cutting a straight line.
            var newPosition = Vector3.Slerp(previousGoal.Position, currentGoal.Position, transitionPercent);
            var newRotation = Quaternion.Slerp(previousGoal.Rotation, currentGoal.Rotation, transitionPercent);
            return TransformInfo.FromLocalToWorld(referenceTransform, newPosition, newRotation);
        }

        // Get IK goal solvable from given reference transform.
        private TransformInfo CalculateGoalTransform() {
            // PositionOffset is added in world space. With an orientation goal, the rotation looks
            // from Goal toward that goal, using its up vector, before RotationOffset is applied.
            if(OrientationGoal == null) {
                var rotation = Goal.rotation * RotationOffset;
                return TransformInfo.FromWorldToLocal(referenceTransform, Goal.position + PositionOffset, rotation);
            } else {
                var orientation = Quaternion.LookRotation((OrientationGoal.position - Goal.position).normalized, OrientationGoal.up);
                var rotation = orientation * RotationOffset;
                return TransformInfo.FromWorldToLocal(referenceTransform, Goal.position + PositionOffset, rotation);
            }
        }

        /// <summary>
        /// The new start pose is where the bone really is now, with the rotation last sent to the
        /// solver, so a transition begins from the visible pose rather than from the old goal.
        /// </summary>
        private TransformInfo CalculatePreviousGoalTransform() {
            return TransformInfo.FromWorldToLocal(referenceTransform, boneTransform.position, referenceTransform.rotation * currentRelativeRotation);
        }

        /// <summary>
        /// A goal that moves past either detach threshold within one frame counts as a jump. The
        /// limb detaches, and a fresh transition starts from its present pose.
        /// </summary>
        private void RefreshTransition() {
            float distance = Mathf.Abs(Vector3.Distance(goalPreviousFrame.Position, currentGoal.Position));
            float angularDistance = Quaternion.Angle(goalPreviousFrame.Rotation, currentGoal.Rotation);

            if(GoalIsInDeattachDistance(distance, angularDistance)) {
                previousGoal = CalculatePreviousGoalTransform();
                ResetTransition();
                Attached = false;
            }
        }

        /// <summary>
        /// The transition time is the larger of distance over TransitionSpeed and angle over
        /// AngularTransitionSpeed. For example, 0.6 at speed 2 gives 0.3 s, and 90 degrees at 90
        /// per second gives 1 s, so the blend takes 1 s and advances about 0.017 per frame at 60
        /// fps. If both distances are zero, the time is zero, the first increment is infinite and
        /// the limb lands on the goal at once.
        /// </summary>
        private void ResetTransition() {
            transitionPercent = 0f;

            var distance = Vector3.Distance(previousGoal.Position, currentGoal.Position);
            var angularDistance = Quaternion.Angle(previousGoal.Rotation, currentGoal.Rotation);

            var timeByDistance = distance / info.TransitionSpeed;
            var timeByAngularDistance = angularDistance / info.AngularTransitionSpeed;

            transitionTimeCalculated = timeByDistance > timeByAngularDistance ? timeByDistance : timeByAngularDistance;
        }

        private void IncreaseTransitionPercent() {
            transitionPercent += Time.deltaTime / transitionTimeCalculated;
        }

        /// <summary>
        /// The bone-to-goal distance is measured in world space, while the angle compares two
        /// hips-relative rotations.
        /// </summary>
        private void UpdateAttach() {
            float distance = Mathf.Abs(Vector3.Distance(boneTransform.position, Goal.position));
            float angularDistance = Quaternion.Angle(currentRelativeRotation, currentGoal.Rotation);

            // Attaching needs both values within their attach limits, but detaching needs only one
            // past its detach limit. When the detach limits are larger than the attach limits,
            // this gap keeps the state from flickering.
            if (Attached && GoalIsInDeattachDistance(distance, angularDistance)) {
                Attached = false;
            }
            else if(!Attached && GoalIsInAttachDistance(distance, angularDistance)) {
                Attached = true;
            }
        }

        private bool GoalIsInDeattachDistance(float distance, float angularDistance) {
            return distance >= info.DeattachDistance || angularDistance >= info.AngularDeattachDistance;
        }

        private bool GoalIsInAttachDistance(float distance, float angularDistance) {
            return distance <= info.AttachDistance && angularDistance <= info.AngularAttachDistance;
        }
    }
}
