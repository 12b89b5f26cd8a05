using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Represents a drive shaft component that connects a gearbox to a differential box, transmitting power and torque between
    /// them. Supports inertia calculation and 3D model alignment.
    /// </summary>
    /// <remarks>
    /// - The DriveShaft component is typically used in vehicle assemblies to connect a gearbox to a differential box.
    /// - Ensure that the gearbox and differential box are correctly assigned in the CarLogic system before initializing the component.
    /// - The 3D model associated with the drive shaft is automatically scaled and oriented to align with the target component, if one is assigned.
    /// </remarks>
    public class DriveShaft : VComp, IDrivetrain
    {
        /// <summary>
        /// Radius feeds the inertia computed in Init as mass * radius², so changing it at runtime
        /// has no effect until Init runs again.
        /// </summary>
        [Tooltip("Set the radius of the flywheel in this comp for drivetrain inertia calcuation.")]
        public float radius = 0.050f;
        /// <summary>
        /// Gets the perpendicular radius of drive shaft.
        /// </summary>
        public float Radius
        {
            get
            {
                return radius;
            }
        }
        /// <summary>
        /// Gets the total inertia of the driveshaft, taking into account any associated differential box if the component is
        /// included in the calculation.
        /// </summary>
        public float Inertia
        {
            get
            {
                // The differential's inertia joins the shaft's own only while modifier is above
                // maxDamage; at or below it the shaft reports just its own inertia.
                if (modifier > maxDamage)
                {
                    if (diffbox != null)
                    {
                        return inertiaSelf + diffbox.Inertia;
                    }
                    return inertiaSelf;
                }
                return inertiaSelf;
            }
        }
        /// <summary>
        /// Gets the rotation speed taken from the differential box.
        /// </summary>
        public float RPM
        {
            get
            {
                // RPM reads the differential when modifier equals maxDamage, while Inertia and
                // ApplyTorque need it strictly above.
                if (inited && car != null && diffbox != null && modifier >= maxDamage)
                {
                    return diffbox.rpm;
                }
                return 0.0f;
            }
        }

        private float inertiaSelf;
        private GearBox gearbox;
        private DifferentialBox diffbox;
        private Transform target;
        private GameObject model;
        private float originalLength;
        private Vector3 InitialPosition = Vector3.zero;
        private Quaternion InitialRotation = Quaternion.identity;
        private Vector3 InitialScale = Vector3.zero;
        private bool InitialPositionSaved = false;

        /// <summary>
        /// Initializes the driveshaft component, setting up inertia, physical model references, and connections to
        /// gearbox and differential box.
        /// </summary>
        /// <remarks>
        /// This method should be called after the component's fields are set and before any simulation or vehicle
        /// logic relies on the driveshaft. It ensures that the driveshaft is properly aligned with the gearbox or
        /// target transform, and that all dependencies are resolved for correct physics calculations.
        /// </remarks>
        public override void Init()
        {
            base.Init();
            {
                // Inertia of a thin ring of this mass at this radius, e.g. mass 10 and radius 0.05
                // give 10 * 0.0025 = 0.025.
                inertiaSelf = mass * (radius * radius);
                Transform v = VFactory.FindChild(transform, "3D");
                if (v != null)
                {
                    if (v.childCount > 0)
                    {
                        model = v.GetChild(0).gameObject;
                        if (model != null)
                        {
                            // The model's local pose is captured only until the first Init where
                            // base init succeeds, so later Inits and stretching never overwrite
                            // the pose RestoreInitialTransform brings back.
                            if (!InitialPositionSaved)
                            {
                                InitialPosition = model.transform.localPosition;
                                InitialRotation = model.transform.localRotation;
                                InitialScale = model.transform.localScale;
                            }
                            // The mesh's length along z is the unit the model is stretched by; it
                            // is only read in play mode and otherwise stays at its previous value.
                            if (Application.isPlaying) originalLength = model.GetComponent<MeshFilter>().sharedMesh.bounds.size.z;
                        }
                    }
                }
            }
            if (inited)
            {
                // set references
                diffbox = (DifferentialBox)car.Get("DifferentialBox", "Root");
                gearbox = (GearBox)car.Get("GearBox", "Root");
                target = null;
                // With no gearbox the shaft aims at the frame's "GearBoxMount"; a missing frame or
                // mount leaves the shaft uninitialised.
                if (gearbox == null)
                {
                    Frame frame = (Frame)car.Get("Frame", "Root");
                    if (frame != null) target = VFactory.FindChild(frame.gameObject.transform, "GearBoxMount");
                    inited = target != null;
                }
                else target = VFactory.FindChild(gearbox.gameObject.transform, "DriveShaftTarget");
                if (target == null) inited = false;
                // Set even when no target was found, so the pose snapshot is frozen after the
                // first attempt that passed base init.
                InitialPositionSaved = true;
            }
            // A zero length, which is what outside play mode usually leaves, becomes 1 so the
            // division in ResetVisual never divides by zero.
            if (originalLength == 0)
            {
                originalLength = 1;
            }
            ResetVisual();
        }

        private void ResetVisual()
        {
            if (model != null && inited)
            {
                if (target != null && originalLength != 0)
                {
                    // Z scale is world distance over mesh length, e.g. a 1.2 gap with a 0.6 long
                    // mesh gives 2; LookAt then points the model's z axis at the target.
                    float m = (target.transform.position - model.transform.position).magnitude;
                    model.transform.localScale = new Vector3(model.transform.localScale.x, model.transform.localScale.y, m / originalLength);
                    model.transform.LookAt(target.transform.position);
                }
                else
                {
                    model.transform.localScale = new Vector3(model.transform.localScale.x, model.transform.localScale.y, originalLength);
                    model.transform.localRotation = Quaternion.Euler(Vector3.forward);
                }
            }
        }
        /// <summary>
        /// Returns a detailed information string for the current DriveShaft instance, formatted for display or logging
        /// purposes.
        /// </summary>
        /// <param name="str">The string to be returned, possibly formatted or annotated with detailed information about the DriveShaft.</param>
        /// <returns>A string containing detailed information about the current DriveShaft instance.</returns>
        public override string GetDetailedInfo(string str)
        {
            // Only the [mass] placeholder is filled, with one decimal, e.g. 12.34 gives "12.3".
            str = str.Replace("[mass]", string.Format("{0:F1}", mass));
            return str;
        }

        /// <summary>
        /// Restores the initial scale, position, and rotation of the first child's transform of the specified GameObject.
        /// </summary>
        /// <remarks>If no initial transform data has been saved, the method returns without performing any
        /// changes. If the target GameObject or its first child transform is null, no modifications are made.</remarks>
        /// <param name="obj">The GameObject whose first child's transform will be restored to its initial configuration.</param>
        public override void RestoreInitialTransform(GameObject obj)
        {
            // Nothing is restored until Init has captured a pose.
            if (!InitialPositionSaved) return;
            if (obj.transform.childCount > 0)
            {
                Transform t = obj.transform.GetChild(0);
                if (t != null)
                {
                    t.localScale = InitialScale;
                    t.localPosition = InitialPosition;
                    t.localRotation = InitialRotation;
                }
            }
        }

        /// <summary>
        /// Applies a specified amount of torque and braking torque to the drivetrain for the current physics frame.
        /// </summary>
        /// <param name="tq">The amount of torque to apply to the drivetrain.</param>
        /// <param name="bq">The amount of braking torque to apply.</param>
        /// <param name="ic">The inertia accumulated by the preceding drivetrain components.</param>
        public void ApplyTorque(float tq, float bq, float ic)
        {
            // Torque passes on to the differential with this shaft's inertia added to the
            // accumulated inertia; a missing differential or a modifier at or below maxDamage
            // drops it.
            if (inited && diffbox != null && modifier > maxDamage)
            {
                diffbox.ApplyTorque(tq, bq, inertiaSelf + ic);
            }
        }
    }
}
