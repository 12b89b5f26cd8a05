/*
 * Mechanic animator that loads the male mechanic controller when it wakes.
 */
using UnityEngine;

namespace JALVIVIK.Avatar.Animation {
    public class MechanicMaleAnimator : MechanicAnimator {

        void Awake() {
            SetController("Avatar/Mechanic/MechanicMale");
        }
    }
}
