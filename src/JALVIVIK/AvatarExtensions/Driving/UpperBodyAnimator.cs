/*
 * Bends the avatar's back to fit a low space and measures arm length from the rig. Start caches
 * the Animator, a torso height scaled by humanScale, and the left arm's length. ConfinedSpace then
 * turns the free height into the clamped "HunchedBack" Animator parameter, so Start must run
 * first.
 */
using System;
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving
{
    [Serializable]
    public class UpperBodyAnimator
    {
        private static float referenceHeight = 1.8f;
        private static float referenceHeightReduction = 0.225f;

        private float hunchedBack = 0f;
        private float confinedSpace;

        private Animator animator;

        private float torsoHeight;
        private float armLength;
        private float handLength;

        public float ConfinedSpace {
            get { return confinedSpace; }
            set {
                confinedSpace = value;

                // At humanScale 1 the torso height is 0.81. A space of 0.7 gives 0.11 / 0.225,
                // about 0.49, and any space at or below 0.585 clamps to a fully hunched 1.
                if (confinedSpace < torsoHeight) {
                    float heightDifference = confinedSpace - torsoHeight;
                    HunchedBack = -heightDifference / (referenceHeightReduction * animator.humanScale);
                }
                else {
                    HunchedBack = 0f;
                }
            }
        }

        public float ArmLength { get { return armLength; } }

        public void Start(Animator animator) {
            this.animator = animator;
            torsoHeight = referenceHeight * animator.humanScale * 0.45f;
            armLength = CalculateArmLength();
        }

        private float HunchedBack {
            get {
                return hunchedBack;
            }
            set {
                hunchedBack = Mathf.Clamp01(value);
                animator.SetFloat("HunchedBack", hunchedBack);
            }
        }

        private float CalculateArmLength() {
            Transform[] arm = new Transform[3];

            arm[0] = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
            arm[1] = animator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
            arm[2] = animator.GetBoneTransform(HumanBodyBones.LeftHand);

            float length = 0f;

            // Adds the upper-arm and lower-arm segment lengths, skipping any segment whose start
            // bone is missing.
            for (int i = 1; i < arm.Length; i++) {
                if (arm[i - 1] == null) continue;
                length += Vector3.Distance(arm[i - 1].position, arm[i].position);
            }

            return length;
        }
    }
}
