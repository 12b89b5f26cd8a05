/*
 * Locomotion driver. Callers set target Speed, Direction and Strafe, and CalculateValue moves each
 * value toward its target by at most its sensitivity per assignment and limits it to a range. Each
 * FixedUpdate, UpdateAnimator flags sharp direction reversals, derives Idle from the current
 * motion and flags, and writes Rand, Idle, Run, Stop, Switch, Speed, Strafe and Direction to the
 * Animator. SetFloat and SetBool map parameter names onto these properties. Concrete subclasses
 * implement Awake to load their controller.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Avatar.Animation {
    public abstract class LocoAnimator : IAnimator {
        public bool idle;
        public float speedSensitivity = 0.04f;
        public float directionSensitivity = 0.1f;
        public float strafeSensitivity = 0.04f;

        public float directionLimit = 1f;
        public float strafeLimit = 1f;

        /// <summary>
        /// Damp time passed to the Animator for Direction when smoothData is on.
        /// </summary>
        public float directionDump = 0.3f;
        /// <summary>
        /// Minimum change in Direction between two updates before a reversal can count as a switch.
        /// </summary>
        public float directionSwitchLimit = 0.2f;
        protected bool switchDirection;

        protected float speed;
        protected float prevSpeed;
        protected float strafe;
        protected float direction;
        protected float prevDir;

        protected float lookAround;

        protected bool run;
        protected bool sitDown;
        protected bool alert;
        protected bool switchDir;
        protected bool stop;

        public abstract void Awake();

        public float Speed {
            get => speed;
            // The setter eases rather than jumps: from 0, a target of 1 with sensitivity 0.04
            // stores 0.04. The limits are -runSpeed and runSpeed.
            set { speed = CalculateValue(speed, value, speedSensitivity, -runSpeed, runSpeed); }
        }

        public float Strafe {
            get => strafe;
            set { strafe = CalculateValue(strafe, value, strafeSensitivity, -strafeLimit, strafeLimit); }
        }

        public float Direction {
            get => direction;
            set { direction = CalculateValue(direction, value, directionSensitivity, -directionLimit, directionLimit); }
        }

        public float LookAround {
            get => lookAround;
            set { lookAround = value; }
        }

        public bool Run {
            get => run;
            set { run = value; }
        }

        public bool SitDown {
            get => sitDown;
            set {
                // The check uses the value held before this assignment, so the step toward zero
                // happens only when the avatar was already sitting. It also goes through the
                // easing setters, so a Speed of 0.5 becomes 0.46 at the default sensitivity rather
                // than 0.
                if(sitDown) {
                    Speed = 0f;
                    Direction = 0f;
                }

                sitDown = value;
            }
        }

        public bool Alert {
            get => alert;
            set { alert = value; }
        }

        public bool SwitchDir {
            get => switchDir;
            set { switchDir = value; }
        }

        public bool Stop {
            get => stop;
            set { stop = value;
                // Writes the fields directly, bypassing easing, so Stop = true zeroes speed and
                // direction at once.
                if(stop == true) {
                    speed = 0;
                    direction = 0;
                }
            }
        }

        /// <summary>
        /// lookAround, sitDown, alert and prevDir keep their values.
        /// </summary>
        public override void Reset() {
            idle = false;
            run = false;
            stop = false;
            switchDir = false;

            direction = 0;
            speed = 0;
            strafe = 0;
        }

        protected override void UpdateAnimator() {
            // The integer Range excludes its maximum, so rand is 0..9.
            int rand = UnityEngine.Random.Range(0, 10);

            // Example: prevDir -0.5 and direction 0.1 differ by 0.6, which exceeds 0.2, and -0.5 <
            // 0.1 from the negative side, so Switch becomes true for this step.
            if(Mathf.Abs(prevDir - direction) > directionSwitchLimit && isDirectionSwitch(prevDir, direction)) {
                switchDir = true;
            }
            else {
                switchDir = false;
            }

            prevSpeed = speed;

            // Idle is recomputed on every step, so a value written through SetBool("Idle") lasts
            // only until the next update.
            if(speed != 0 || strafe != 0 || direction != 0 || switchDir || stop || run)
                idle = false;
            else
                idle = true;

            animator.SetInteger("Rand", rand);
            animator.SetBool("Idle", idle);
            animator.SetBool("Run", run);
            animator.SetBool("Stop", stop);
            animator.SetBool("Switch", switchDir);
            animator.SetFloat("Speed", speed);
            animator.SetFloat("Strafe", strafe);

            if(smoothData) {
                // The damped overload makes the Animator approach the target over directionDump
                // seconds instead of applying it in one step.
                animator.SetFloat("Direction", direction, directionDump, Time.deltaTime);
            }
            else {
                animator.SetFloat("Direction", direction);
            }

            // Stored after the values are written, so the next step's reversal test compares
            // against this step's direction.
            prevDir = direction;
        }

        protected virtual bool isDirectionSwitch(float prev, float value) {
            // A previous value of exactly 0 never counts as a switch. Otherwise it is true
            // whenever the new value lies on the side of prev nearer to or past zero, for example
            // prev 0.4 and value -0.1.
            return (prev < 0 && prev < value) || (prev > 0 && prev > value);
        }

        /// <summary>
        /// Returns the target unchanged when it equals the old value or lies within sensitivity of
        /// it; otherwise it moves one sensitivity step. A target past a limit returns the limit
        /// itself, so old 0, new 5, max 2 gives 2, not 0.04. Only the target is compared with the
        /// limit, so an old value already beyond a limit is not pulled back by a target inside the
        /// range.
        /// </summary>
        private float CalculateValue(float oldValue, float newValue, float sensitivity, float minValue, float maxValue) {
            float value = newValue;
            float delta = newValue - oldValue;

            if(oldValue == newValue) {
                return value;
            }
            else if(oldValue < newValue) {
                if(delta > sensitivity) {
                    value = oldValue + sensitivity;
                }

                if(newValue > maxValue) {
                    value = maxValue;
                }
            }
            else {
                if(delta < -sensitivity) {
                    value = oldValue - sensitivity;
                }

                if(newValue < minValue) {
                    value = minValue;
                }
            }

            return value;
        }

        /// <summary>
        /// Unknown names fall through and are ignored.
        /// </summary>
        public override void SetFloat(string paramName, float paramValue) {
            switch(paramName) {
                case "Speed":
                Speed = paramValue;
                break;
                case "Direction":
                Direction = paramValue;
                break;
                case "Strafe":
                Strafe = paramValue;
                break;
                case "LookAround":
                LookAround = paramValue;
                break;
            }
        }

        public override void SetBool(string paramName, bool paramValue) {
            switch(paramName) {
                case "Idle":
                // This bypasses any property and is overwritten by the next UpdateAnimator.
                idle = paramValue;
                break;
                case "Run":
                Run = paramValue;
                break;
                case "Switch":
                SwitchDir = paramValue;
                break;
                case "Stop":
                Stop = paramValue;
                break;
            }
        }

        /// <summary>
        /// This animator has no integer inputs, so every name is ignored.
        /// </summary>
        public override void SetInt(string paramName, int paramValue) {
        }
    }
}
