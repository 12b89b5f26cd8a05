/*
 * Models a driven half axle between the differential box and one wheel hub, and animates its mesh
 * to span that gap. Init computes the flywheel inertia, records the mesh's starting local
 * transform, reads the side and axle from the parent's name, and looks up the matching hub, the
 * hub's "HalfAxleTarget" child and the differential through car.Get. If the hub, target or
 * differential is missing, inited is cleared, which turns Update and ApplyTorque into no-ops.
 * ApplyTorque passes torque to the hub only while modifier exceeds maxDamage and otherwise marks
 * the hub non-motorized. Inertia, RPM and Speed report hub values only under the same condition.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class HalfAxle : VComp, IDrivetrain
    {
        [Tooltip("Set the radius of the flywheel in this comp for drivetrain inertia calcuation.")]
        public float radius = 0.03f;

        /// <summary>
        /// Solid-disc inertia from mass and radius, computed in Init; it excludes the hub.
        /// </summary>
        private float inertiaSelf; //inertia of the flywheel only

        private DifferentialBox diff;
        private Hub hub;
        private bool isFront;
        private bool isLeft;

        private Transform target;
        private GameObject model;
        /// <summary>
        /// Mesh length along z, used as the divisor when Update stretches the mesh to reach the
        /// target.
        /// </summary>
        private float originalLength;

        //initial transformation check before the vehicle is initialized.
        private Vector3 InitialPosition = Vector3.zero;
        private Quaternion InitialRotation = Quaternion.identity;
        private Vector3 InitialScale = Vector3.zero;
        bool InitialPositionSaved = false;

        public float Radius
        {
            get { return radius; }
        }

        public float Inertia
        {
            get
            {
                // Above maxDamage the hub's inertia is added, so the drivetrain feels the wheel;
                // otherwise only the flywheel counts.
                if (modifier > maxDamage)
                {
                    if (hub != null)
                        return inertiaSelf + hub.Inertia;
                    else
                        return inertiaSelf;
                }
                else
                {
                    return inertiaSelf;
                }
            }
        }

        public float RPM
        {
            get
            {
                // Reads zero until setup succeeds and while modifier is below maxDamage; it equals
                // maxDamage, the hub value is still reported.
                if (inited && car != null && hub != null && modifier >= maxDamage)
                    return hub.RPM;
                else
                    return 0;
            }
        }

        public float Speed
        {
            get
            {
                if (inited && car != null && hub != null && modifier >= maxDamage)
                    return hub.speed;
                else
                    return 0;
            }
        }

        public bool IsFront
        {
            get { return isFront; }
        }

        public bool IsLeft
        {
            get { return isLeft; }
        }

        public bool IsMotorized
        {
            get { return true; }
        }

        public override void Init()
        {
            try
            {
                base.Init();

                // I = m·r²/2, for example mass 2 and radius 0.03 give 2 × 0.0009 / 2 = 0.0009.
                inertiaSelf = mass * radius * radius / 2;

                var axleModel = VFactory.FindChild(transform, "3D");
                if (axleModel != null && axleModel.childCount > 0)
                {
                    var meshComp = axleModel.GetComponentInChildren<MeshFilter>();

                    if (meshComp != null)
                    {
                        model = meshComp.gameObject;

                        if (model != null)
                        {
                            // The snapshot is taken on every Init until one reaches the end of
                            // setup, so later calls keep the first pose for
                            // RestoreInitialTransform instead of a stretched one.
                            if (!InitialPositionSaved)
                            {
                                InitialPosition = model.transform.localPosition;
                                InitialRotation = model.transform.localRotation;
                                InitialScale = model.transform.localScale;
                            }

                            // Mesh bounds are read only in play mode, so in the editor
                            // originalLength stays at its previous value.
                            if (Application.isPlaying)
                                originalLength = model.GetComponent<MeshFilter>().sharedMesh.bounds.size.z;
                        }
                    }
                }

                if (!inited || transform.parent == null)
                    return;

                // Avoids a division by zero when Update computes the z scale.
                if (originalLength == 0)
                {
                    originalLength = 1;
                }

                // For example, a parent ending in "FL" gives left and front, and one ending in
                // "RR" gives neither.
                isLeft = transform.parent.name.EndsWith("L");
                isFront = transform.parent.name.EndsWith("FR") || transform.parent.name.EndsWith("FL");

                hub = null;
                diff = null;
                target = null;

                if (car.Get("Frame", "Root") is Frame body && body != null)
                {
                    // For example, front left builds "SuspensionMountFL", the mount name the hub
                    // is looked up by.
                    String prefix = "SuspensionMount" + (isFront ? "F" : "R") + (isLeft ? "L" : "R");
                    hub = (Hub)car.Get("Hub", prefix);

                    if (hub == null)
                    {
                        // Without a hub the mesh is posed at a fixed angle, mirrored per side, and
                        // the component stays inactive.
                        model.transform.localRotation = isLeft ? Quaternion.Euler(20, -90, 0) : Quaternion.Euler(20, 90, 0);
                        inited = false;
                    }
                    else
                    {
                        target = VFactory.FindChild(hub.gameObject.transform, "HalfAxleTarget");
                    }

                    diff = (DifferentialBox)car.Get("DifferentialBox", "Root");
                }
                else
                {
                    inited = false;
                }

                InitialPositionSaved = true;

                // Missing either one keeps inited false, so Update does not animate and
                // ApplyTorque does nothing.
                if (target == null || diff == null)
                {
                    inited = false;
                }
            }
            catch (Exception) { }
        }

        public override void PostInit()
        {
            // Marks the found hub as driven so it starts out motorized.
            if (hub != null)
                hub.IsMotorized = true;
        }

        /// <summary>
        /// Realtime animations
        /// </summary>
        private void Update()
        {
            if (!inited || Time.timeScale == 0) return;

            if (model != null)
            {
                if (target != null && !VFactory.IsNaN(target.transform.position))
                {
                    // World distance to the target divided by the mesh length gives the z scale,
                    // for example 0.5 / 0.25 = 2.
                    var newScale = (target.transform.position - model.transform.position).magnitude;

                    if (!float.IsNaN(newScale) && !float.IsNaN(originalLength))
                    {
                        model.transform.localScale = new Vector3(model.transform.localScale.x, model.transform.localScale.y, newScale / originalLength);
                        model.transform.LookAt(target.transform.position);
                    }
                }
                else
                {
                    // Without a valid target, z scale is set to originalLength itself and the
                    // rotation to Euler angles (0, 0, 1).
                    model.transform.localScale = new Vector3(model.transform.localScale.x, model.transform.localScale.y, originalLength);
                    model.transform.localRotation = Quaternion.Euler(Vector3.forward);
                }
            }
        }

        public override string GetDetailedInfo(String str)
        {
            str = str.Replace("[mass]", $"{mass:F1}");
            return str;
        }

        /// <summary>
        /// Return true if the half axle is connected to differential box.
        /// </summary>
        /// <returns>True if connected</returns>
        public bool IsConnected()
        {
            // Delegates to the differential, which decides whether this axle is linked.
            if (diff != null)
                return diff.IsConnected(this);
            else
                return false;
        }

        public override void RestoreInitialTransform(GameObject obj)
        {
            // Applies the first saved pose to the first MeshFilter under obj, and only once a
            // snapshot exists.
            if (InitialPositionSaved)
            {
                var objComp = obj.GetComponentInChildren<MeshFilter>();

                if (objComp != null)
                {
                    objComp.transform.localScale = InitialScale;
                    objComp.transform.localPosition = InitialPosition;
                    objComp.transform.localRotation = InitialRotation;
                }
            }
        }

        /// <summary>
        /// Apply torque to lower wheels.
        /// </summary>
        /// <param name="tq">Torque</param>
        /// <param name="bq">Brake</param>
        /// <param name="ic">Sum of inertia of the drivetrain</param>
        public void ApplyTorque(float tq, float bq, float ic)
        {
            // ic is the inertia gathered upstream, and the flywheel's own share is added before
            // passing it on; for example 0.5 + 0.0009 = 0.5009.
            if (inited && hub != null)
            {
                if (modifier > maxDamage)
                {
                    hub.ApplyTorque(tq, bq, inertiaSelf + ic);
                    hub.IsMotorized = true;
                }
                else
                {
                    // At or below maxDamage no torque reaches the wheel.
                    hub.IsMotorized = false; //non motorized wheel will not get driven while in free running 
                }
            }
        }
    }
}
