/*
 * Switches an avatar between walking and driving by changing which animator is active and whether
 * the body has physics. Setting Mode calls ResetAnimator, which first disables the current
 * animator. For walking, it restores a Rigidbody and collider and picks the male or female
 * animator with root motion. For driving, it destroys the Rigidbody, disables the collider and
 * uses the DriverAnimator without root motion. Either way it then defers to the base reset.
 * rigidBodyObject remembers where the Rigidbody lived, so walking mode can recreate it there.
 */
using JALVIVIK.Avatar;
using JALVIVIK.Avatar.Animation;
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving
{
    public class DriverAvatar : LocoAvatar
    {
        [SerializeField]
        private DriverAvatarModes mode;

        public DriverAvatarModes Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
                // Every assignment rebuilds the animator state, even when the mode does not
                // change.
                ResetAnimator();
            }
        }

        GameObject rigidBodyObject;

        public DriverAnimator DriverAnimator { get; set; }

        /// <summary>
        /// The DriverAnimator is found or added first, so the property is already set when
        /// base.Awake runs.
        /// </summary>
        protected override void Awake()
        {
            DriverAnimator = gameObject.GetComponent<DriverAnimator>();
            if (DriverAnimator == null)
            {
                DriverAnimator = gameObject.AddComponent<DriverAnimator>();
            }
            base.Awake();
        }

        /// <summary>
        /// The empty override stops the base fixed-step logic from running for this avatar.
        /// </summary>
        protected override void FixedUpdate() { }

        public override void ResetAnimator()
        {
            if (currentAnimator != null)
            {
                currentAnimator.enabled = false;
            }

            // A mode other than LOCO or DRIVE selects no new animator, which leaves the previous
            // one disabled.
            switch (mode)
            {
                case DriverAvatarModes.LOCO:
                    SwtichToLocoMode();
                    break;

                case DriverAvatarModes.DRIVE:
                    SwitchToDriverMode();
                    break;
            }

            base.ResetAnimator();
        }

        private void SwtichToLocoMode()
        {
            DriverAnimator.enabled = false;

            AddPhysics();

            if (animType == CPAvatar.AnimType.FEMALE)
            {
                currentAnimator = avatarFemale;
            }
            else
            {
                currentAnimator = avatarMale;
            }

            if (currentAnimator.animator != null)
            {
                currentAnimator.animator.applyRootMotion = true;
            }
        }

        private void SwitchToDriverMode()
        {
            RemovePhysics();

            currentAnimator = DriverAnimator;

            if (currentAnimator.animator != null)
            {
                currentAnimator.animator.applyRootMotion = false;
            }
        }

        /// <summary>
        /// Looks for a Rigidbody among the parent's children, then on the character. A new one is
        /// added only if neither exists and a previous host object is known; it gets rotation
        /// frozen on all three axes, mass 65 and angular drag 0.05. The collider search tries the
        /// character, then the Rigidbody's object, then this object's children, and enables the
        /// first collider found.
        /// </summary>
        void AddPhysics()
        {
            Rigidbody rigidBody = transform.parent.GetComponentInChildren<Rigidbody>();
            if (rigidBody == null)
            {
                rigidBody = character.GetComponent<Rigidbody>();
            }
            if (rigidBody == null && rigidBodyObject != null)
            {
                rigidBody = rigidBodyObject.AddComponent<Rigidbody>();
                rigidBody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
                rigidBody.mass = 65f;
                rigidBody.angularDrag = 0.05f;
            }
            if (rigidBody != null)
            {
                rigidBodyObject = rigidBody.gameObject;

                Collider bodyCollider = character.GetComponent<Collider>();
                if (bodyCollider == null)
                {
                    bodyCollider = rigidBodyObject.GetComponent<Collider>();
                    if (bodyCollider == null)
                    {
                        bodyCollider = gameObject.GetComponentInChildren<Collider>();
                    }
                }
                if (bodyCollider != null)
                {
                    bodyCollider.enabled = true;
                }
            }
        }

        /// <summary>
        /// Searches the character's children, then the character's parent, for the Rigidbody. Its
        /// object is stored so AddPhysics can rebuild it there later, and its velocity is zeroed
        /// before it is destroyed. The collider is found with the same three-step search and
        /// disabled.
        /// </summary>
        void RemovePhysics()
        {
            Rigidbody rigidBody = character.GetComponentInChildren<Rigidbody>();
            if (rigidBody == null)
            {
                rigidBody = character.transform.parent.GetComponent<Rigidbody>();
            }
            if (rigidBody != null)
            {
                rigidBodyObject = rigidBody.gameObject;

                Collider bodyCollider = character.GetComponent<Collider>();
                if (bodyCollider == null)
                {
                    bodyCollider = rigidBodyObject.GetComponent<Collider>();
                    if (bodyCollider == null)
                    {
                        bodyCollider = gameObject.GetComponentInChildren<Collider>();
                    }
                }
                if (bodyCollider != null)
                {
                    bodyCollider.enabled = false;
                }

                rigidBody.velocity = Vector3.zero;
                Destroy(rigidBody);
            }
        }
    }
}
