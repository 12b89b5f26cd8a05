/*
 * Holds a sign kinematic and free of gravity until a collider named "body" hits it hard enough,
 * then hands it over to physics. Reset brings back the kinematic state and, if asked, the pose
 * recorded in Awake.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class RoadSign : MonoBehaviour
    {
        private Rigidbody rigidBody;

        private Quaternion origRotation;
        private Vector3 origPosition;

        void Awake()
        {
            rigidBody = this.gameObject.GetComponent<Rigidbody>();
            origRotation = this.transform.rotation;
            origPosition = this.transform.position;
            // Puts the body in its kinematic resting state without moving it.
            Reset(false);
        }

        void OnCollisionEnter(Collision collision)
        {
            // Impulse divided by the physics step gives the average force. With fixedDeltaTime
            // 0.02, an impulse of 500 gives 25000, which is above 20000, and frees the sign. An
            // impulse of 300 gives 15000, and the sign stays put.
            Vector3 force = collision.impulse / Time.fixedDeltaTime;
            if(rigidBody != null && rigidBody.isKinematic && collision.collider.name == "body" && force.magnitude > 20000f) {
                rigidBody.useGravity = true;
                rigidBody.isKinematic = false;
            }
        }

        public void Reset(bool reposition)
        {
            if(rigidBody) {
                rigidBody.mass = 10f;
                rigidBody.useGravity = false;
                rigidBody.isKinematic = true;
                rigidBody.interpolation = RigidbodyInterpolation.None;
                rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            }

            // With false, only the physics settings are restored and the sign stays where it is.
            if(reposition) {
                this.transform.SetPositionAndRotation(origPosition, origRotation);
            }
        }
    } //class
} //namespace
