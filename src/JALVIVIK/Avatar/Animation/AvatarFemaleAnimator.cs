/*
 * Locomotion animator that loads the female avatar controller on Awake, with walk speed 1 and run
 * speed 2.
 */
using UnityEngine;

namespace JALVIVIK.Avatar.Animation {
    public class AvatarFemaleAnimator : LocoAnimator {

        public override void Awake() {
            SetController("Avatar/Animation/AvatarFemale");
            // runSpeed is the bound LocoAnimator's Speed setter uses, so Speed stays within -2..2.
            runSpeed = 2f;
            walkSpeed = 1f;
        }
    }
}
