/*
 * LocoAvatar variant that switches between locomotion and mechanic animators through Mode. Setting
 * Mode calls ResetAnimator, which disables the mechanic animator, picks the female or male loco
 * animator or the mechanic one, and then defers to the base. Awake makes sure a
 * MechanicMaleAnimator component exists before the base setup runs. In LOCO mode FixedUpdate
 * defers to the base; in MECHANIC mode it only forwards the turn axis as "Direction".
 */
using JALVIVIK.Avatar.Animation;
using JALVIVIK.DirtyRace;
using UnityEngine;
namespace JALVIVIK.Avatar {
    public sealed class MechanicAvatar : LocoAvatar {

        public enum Modes {
            LOCO,
            MECHANIC
        };

        [SerializeField] private Modes mode;
        public Modes Mode { get => mode; set { mode = value; ResetAnimator(); } }

        [HideInInspector] public MechanicMaleAnimator mechanicMale;

        protected override void Awake() {
            mechanicMale = gameObject.GetComponent<MechanicMaleAnimator>();

            if(mechanicMale == null) {
                // The component is added when missing, so an avatar always carries a mechanic
                // animator, whether enabled or not.
                mechanicMale = gameObject.AddComponent<MechanicMaleAnimator>();
            }

            if(mechanicMale == null) {
                throw new System.ArgumentNullException("Cannot create MechanicAnimator!");
            }

            base.Awake();
        }

        public override void ResetAnimator() {
            // The mechanic animator is disabled on every switch; in MECHANIC mode it is then
            // chosen as currentAnimator for the base reset.
            mechanicMale.enabled = false;

            switch(mode) {
                case Modes.LOCO:
                currentAnimator = animType == AnimType.FEMALE ? avatarFemale : (IAnimator) avatarMale;
                break;
                case Modes.MECHANIC:
                currentAnimator = mechanicMale;
                break;
            }

            base.ResetAnimator();
        }

        protected override void FixedUpdate() {
            if(currentAnimator != null) {
                switch(mode) {
                    case Modes.LOCO:
                    base.FixedUpdate();
                    return;

                    case Modes.MECHANIC:
                    // MechanicAnimator stores this as Direction but does not write it to the
                    // Animator.
                    currentAnimator.SetFloat("Direction", this.GetAxis(turnAxis));
                    return;
                }
            }
        }
    }
}
