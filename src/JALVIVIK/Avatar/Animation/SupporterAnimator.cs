/*
 * Animator for crowd supporters. Awake loads the controller, picks a random start delay of 1 to 8
 * seconds and sets Stop. On each physics step it writes the Delay and Stand flags and adds elapsed
 * time. Until the delay passes it does nothing else; after that it writes Type and clears the
 * delay flag for good. While Stop is false, Type is rerolled every step; while Stop is true, the
 * last value set through SetInt is kept. SetInt accepts only "Type", and every other setter logs
 * the name as invalid.
 */
using UnityEngine;

namespace JALVIVIK.Avatar.Animation {
    public class SupporterAnimator : IAnimator {
        private bool delayOn = true;
        private bool standOn = true;

        public bool StandOn { get => standOn; set => standOn = value; }

        private int type;
        public int Type { get => type; set => type = value; }

        private bool stop;
        public bool Stop { get => stop; set => stop = value; }

        private int counter;
        public int Counter { get => counter; set => counter = value; }

        private void Awake() {
            SetController("Supporters/Supporter");

            // The float overload of Range includes both ends, so the delay lies in 1..8 seconds.
            randomDelay = Random.Range(1f, 8f);
            stop = true;
        }

        private float time;
        private float randomDelay;

        protected override void UpdateAnimator() {

            animator.SetBool("Delay", delayOn);
            animator.SetBool("Stand", standOn);

            // This runs from FixedUpdate, where Time.deltaTime returns the fixed step, so time
            // tracks physics time.
            time += Time.deltaTime;
            if(delayOn && time < randomDelay) {
                return;
            }

            if(!stop) {
                // The integer Range excludes its maximum, giving types 0..4 on every step while
                // Stop is false.
                type = UnityEngine.Random.Range(0, 5);
            }

            animator.SetInteger("Type", type);

            // Once cleared, the delay check never returns early again, even if time is later
            // reset.
            delayOn = false;
        }

        public override void SetFloat(string paramName, float paramValue) {
            Debug.Log("Invalid parameter:" + paramName + " in " + gameObject.name);
        }

        public override void SetBool(string paramName, bool paramValue) {
            Debug.Log("Invalid parameter:" + paramName + " in " + gameObject.name);
        }

        public override void SetInt(string paramName, int paramValue) {
            if(paramName == "Type") {
                Type = paramValue;
            }
            else {
                Debug.Log("Invalid parameter:" + paramName + " in " + gameObject.name);
            }
        }

        public override void Reset() {
        }
    }
}
