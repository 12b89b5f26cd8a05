/*
 * Holds the steering wheel's visual angle and turns its centre transform about the local z axis to
 * match, redrawing only when the angle changes and only after Init succeeds.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class SteeringWheel: VComp
    {
        public SteeringWheelMaterial material;

        private float steeringWheelAngle;
        public Transform SteeringWheelCenter;

        public float SteeringWheelAngle
        {
            get { return steeringWheelAngle; }
            set
            {
                // Skipping equal values avoids rewriting the rotation on every physics tick while
                // the wheel holds still.
                if (value != steeringWheelAngle)
                {
                    steeringWheelAngle = value;
                    RotateSteeringWheel();
                }
            }
        }

        public override void Init()
        {
            base.Init();
            RotateSteeringWheel();
        }

        private void RotateSteeringWheel()
        {
            if (!inited || SteeringWheelCenter == null)
            {
                return;
            }
            SteeringWheelCenter.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, steeringWheelAngle));
        }

        public override string GetDetailedInfo(string str)
        {
            // The label key is built from the enum name, such as material.leather.
            str = str.Replace("[material]", GetLabelForDetailedInfo("material." + material.ToString()));

            return str;
        }

        public enum SteeringWheelMaterial
        {
            plastic,
            leather,
            polishedWood
        }
    }
}
