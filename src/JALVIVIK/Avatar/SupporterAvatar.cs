/*
 * LocoAvatar variant that switches between locomotion and supporter animators through Mode.
 * Setting Mode calls ResetAnimator, which disables the supporter animator, picks the female or
 * male loco animator or the supporter one, and then defers to the base. Awake makes sure a
 * SupporterAnimator exists before the base setup runs. In SUPPORTER mode the avatar's FixedUpdate
 * does nothing, so only the SupporterAnimator's own step drives the Animator.
 */
using JALVIVIK.Avatar.Animation;
using JALVIVIK.DirtyRace;
using UnityEngine;

namespace JALVIVIK.Avatar {
    public sealed class SupporterAvatar : LocoAvatar {
        public enum Modes {
            LOCO,
            SUPPORTER
        };

        [SerializeField] private Modes mode;
        public Modes Mode { get => mode; set { mode = value; ResetAnimator(); } }

        [HideInInspector] public SupporterAnimator supporter;

        protected override void Awake() {
            supporter = gameObject.GetComponent<SupporterAnimator>();

            if(supporter == null) {
                // The component is added when missing, so a supporter avatar always carries one.
                supporter = gameObject.AddComponent<SupporterAnimator>();
            }

            if(supporter == null) {
                throw new System.ArgumentNullException("Cannot create SupporterAnimator!");
            }

            base.Awake();
        }

        public override void ResetAnimator() {
            // The supporter animator is disabled on every switch; in SUPPORTER mode it is then
            // chosen as currentAnimator for the base reset.
            supporter.enabled = false;

            switch(mode) {
                case Modes.LOCO:
                currentAnimator = animType == AnimType.FEMALE ? avatarFemale : (IAnimator) avatarMale;
                break;
                case Modes.SUPPORTER:
                currentAnimator = supporter;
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

                    case Modes.SUPPORTER:
                    // No input is forwarded in supporter mode.
                    return;
                }
            }
        }
    }
}
