/*
 * Locomotion animator that loads the male avatar controller on Awake, with walk speed 1 and run
 * speed 2.
 */
using UnityEngine;

namespace JALVIVIK.Avatar.Animation {
    public class AvatarMaleAnimator : LocoAnimator {

        public override void Awake() {
            SetController("Avatar/Animation/AvatarMale");
            // runSpeed is the bound LocoAnimator's Speed setter uses, so Speed stays within -2..2.
            runSpeed = 2f;
            walkSpeed = 1f;
        }
    }
}
