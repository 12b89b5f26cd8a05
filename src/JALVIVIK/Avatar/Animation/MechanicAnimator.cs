/*
 * Drives mechanic work animations through one integer type. Callers choose an AnimType by name
 * with GetAnimType, by number with SetInt, or through the Anim property. On each physics step the
 * type, a random Rand of 0..9 and Idle are written to the Animator. Idle is true exactly when the
 * type is Idle. Direction and LookAround are only stored here. Setting Idle to true also resets
 * the type, and MechanicAI uses that to end a fix.
 */
using UnityEngine;

namespace JALVIVIK.Avatar.Animation {
    public class MechanicAnimator : IAnimator {
        private float direction;
        private float lookAround;
        public float axisLimit = 0.1f;
        private bool sitDown;

        public float Direction { get => direction; set => direction = value; }
        public float LookAround { get => lookAround; set => lookAround = value; }
        /// <summary>
        /// As in LocoAnimator, Direction is cleared only when the avatar was already sitting before
        /// this assignment.
        /// </summary>
        public bool SitDown {
            get => sitDown;
            set {
                if(sitDown) {
                    Direction = 0f;
                }

                sitDown = value;
            }
        }

        /// <summary>
        /// UpdateAnimator writes these numbers to the "AnimType" parameter, so renumbering changes
        /// the integers the Animator receives; None (-1) is what GetAnimType returns for an unknown
        /// name.
        /// </summary>
        public enum AnimType {
            Idle = 0,
            Motor = 1,
            LFWheel = 2,
            RFWheel = 3,
            LRWheel = 4,
            RRWheel = 5,
            Trunk = 6,
            MotorLow = 7,
            Exhaust = 8,
            Door = 9,
            Test = 10,
            Hull = 11,
            Tools = 12,
            Lift = 13,
            None = -1,
        };

        public AnimType animType;
        public AnimType Anim {
            get {
                return animType;
            }
            set {
                animType = value;
            }
        }

        private bool idle;
        public bool Idle {
            get => idle;
            // Setting false leaves the type alone, and UpdateAnimator recomputes idle from the
            // type, so only a true assignment has a lasting effect.
            set {
                idle = value;

                if(value == true) {
                    animType = AnimType.Idle;
                }
            }
        }

        void Start() {
            idle = true;
            animType = AnimType.Idle;
        }

        /// <summary>
        /// Restores the same state Start sets: type Idle, idle true.
        /// </summary>
        public override void Reset() {
            animType = AnimType.Idle;
            idle = true;
        }

        public override void SetFloat(string paramName, float paramValue) {
            switch(paramName) {
                case "Direction":
                Direction = paramValue;
                break;
                case "LookAround":
                LookAround = paramValue;
                break;
            }
        }

        /// <summary>
        /// No bool inputs are handled, so every call is ignored.
        /// </summary>
        public override void SetBool(string paramName, bool paramValue) {

        }

        public override void SetInt(string paramName, int paramValue) {
            switch(paramName) {
                case "AnimType":
                // The cast does not check the range, so an int such as 42 is stored and written to
                // the Animator even though no member has that value.
                animType = (AnimType) paramValue;
                break;
            }
        }

        protected override void UpdateAnimator() {
            if(animator == null || !animator.enabled)
                return;

            int rand = UnityEngine.Random.Range(0, 10);

            // Only type 0 counts as idle; None (-1) and any other value count as working.
            if((int) animType == 0) {
                idle = true;
            }
            else {
                idle = false;
            }

            animator.SetInteger("AnimType", (int) animType);
            animator.SetInteger("Rand", rand);
            animator.SetBool("Idle", idle);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and any other string maps to None.
        /// </summary>
        public AnimType GetAnimType(string mode) {

            switch(mode) {
                case "Idle":
                return AnimType.Idle;

                case "Motor":
                return AnimType.Motor;

                case "LFWheel":
                return AnimType.LFWheel;

                case "RFWheel":
                return AnimType.RFWheel;

                case "LRWheel":
                return AnimType.LRWheel;

                case "RRWheel":
                return AnimType.RRWheel;

                case "Trunk":
                return AnimType.Trunk;

                case "MotorLow":
                return AnimType.MotorLow;

                case "Exhaust":
                return AnimType.Exhaust;

                case "Door":
                return AnimType.Door;

                case "Test":
                return AnimType.Test;

                case "Hull":
                return AnimType.Hull;

                case "Tools":
                return AnimType.Tools;

                case "Lift":
                return AnimType.Lift;

                default:
                return AnimType.None;
            }
        }
    }
}
