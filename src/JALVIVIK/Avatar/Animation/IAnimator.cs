/*
 * Abstract base for components that feed a Unity Animator. A subclass loads its controller with
 * SetController, and BindAnimator then attaches that controller to a given Animator and records
 * whether it has a "Random" parameter. While the animator is present and enabled, each FixedUpdate
 * writes a fresh Random value and then calls the subclass's UpdateAnimator. Subclasses supply
 * string-keyed setters and Reset. SetController must run before BindAnimator, because binding
 * assigns whatever controller is stored at that moment.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Avatar.Animation {
    public abstract class IAnimator : MonoBehaviour {
        public Animator animator;
        public RuntimeAnimatorController controller;
        public float runSpeed = 2f;
        public float walkSpeed = 1f;
        public bool smoothData = true;

        protected bool hasRandom = false;

        private float speedFactor = 1f;
        /// <summary>
        /// While no animator is bound, reads return 1 and writes are ignored; otherwise the stored
        /// factor is also written to animator.speed.
        /// </summary>
        public float SpeedFactor {
            get {
                return animator != null ? speedFactor : 1f;
            }

            set {
                if(animator != null) {
                    speedFactor = value;
                    animator.speed = value;
                }
            }
        }

        public void BindAnimator(Animator anim) {
            if(anim == null) {
                throw new ArgumentNullException("You must assign a valid animator!");
            }

            animator = anim;
            animator.runtimeAnimatorController = controller;
            // The parameter check runs once, at bind time, so a controller swapped later without
            // rebinding keeps the old answer.
            hasRandom = HasParameter("Random");
        }

        protected void SetController(string name) {
            // Instantiate gives this component its own copy of the loaded asset rather than
            // sharing the resource itself.
            controller = (RuntimeAnimatorController) Instantiate(Resources.Load(name));

            if(controller == null) {
                throw new ArgumentNullException("Cant find RuntimeAnimatorController:" + name);
            }
        }

        protected void FixedUpdate() {
            if(animator == null || !animator.enabled)
                return;

            SetFloatRandom();
            UpdateAnimator();
        }

        protected abstract void UpdateAnimator();

        public void SetFloatRandom() {
            if(!hasRandom)
                return;

            // Writes a new value in 0..1 on every physics step, but only when the bound controller
            // declares "Random".
            animator.SetFloat("Random", UnityEngine.Random.Range(0f, 1f));
        }

        public abstract void SetFloat(string paramName, float paramValue);

        public abstract void SetBool(string paramName, bool paramValue);

        public abstract void SetInt(string paramName, int paramValue);

        public virtual bool GetBool(string param) {
            return animator.GetBool(param);
        }

        public virtual float GetFloat(string param) {
            return animator.GetFloat(param);
        }

        /// <summary>
        /// This is a linear scan by exact, case-sensitive name, and it needs a bound animator.
        /// </summary>
        public bool HasParameter(string param) {
            foreach(AnimatorControllerParameter ctrl in animator.parameters) {
                if(ctrl.name.Equals(param))
                    return true;
            }

            return false;
        }

        public virtual int GetInt(string param) {
            return animator.GetInteger(param);
        }

        public abstract void Reset();
    }
}
