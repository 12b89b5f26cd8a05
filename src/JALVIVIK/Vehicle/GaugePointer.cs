/*
 * Maps a measured value to a needle angle for a 2D HUD pointer and a 3D pointer, with an optional
 * warning LED for a value band. Init converts the value range, the warning limits and the rest
 * angle into fractions. Update turns each reading into such a fraction and moves toward it, while
 * the CurrentPercent setter clamps, rotates and refreshes the LED. Init must run before Update
 * because it sets valueRange, and the 2D pointer moves only after OnDashboardVisibilityChanged
 * finds its HUD copy.
 */
using System;
using JALVIVIK.Utility;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    [Serializable]
    public class GaugePointer
    {
        [Header("Values")]
        public float startValue;
        public float endValue;

        private float CurrentPercent
        {
            get { return currentPercent; }
            set
            {
                // Only a real change rotates the pointer. The floor is restPercentage when that is
                // negative, so a pointer resting below the scale can reach its rest angle;
                // otherwise the floor is 0. The ceiling is 1.
                if (currentPercent != value)
                {
                    var min = restPercentage < 0 ? restPercentage : 0f;
                    currentPercent = Mathf.Clamp(value, min, 1f);
                    SetPointerValue(currentPercent);
                }
            }
        }

        public bool springLoaded = true;
        public float maxRotationPercentage = 5f;

        [Header("Pointer")]
        public Transform pointer3D;
        public RectTransform pointer2D;

        [Header("- Movement Range")]
        public float startAngle;
        public float maxMovementAngle;
        public float restAngle;
        
        [Header("Warning")]
        public bool manageLed = true;
        public Led warningLed;
        public float warningLimitBottom;
        public float warningLimitTop;

        private bool emissionState;

        private float currentPercent;
        private bool canFunction;

        public bool CanFunction
        {
            get { return canFunction; }
            set
            {
                if (canFunction != value)
                {
                    canFunction = value;
                }
            }
        }

        private float yaw;

        private RectTransform pointer2Dinstance;

        private float valueRange;
        private float warningLimitBottomPercentage;
        private float warningLimitTopPercentage;
        private float restPercentage;

        private bool InRedZone
        {
            // True when the current fraction lies inside the warning band, with both ends
            // included.
            get { return currentPercent >= warningLimitBottomPercentage && currentPercent <= warningLimitTopPercentage; }
        }

        private Material pointerMaterial;

        public void OnDashboardVisibilityChanged(Dashboard dashboard, Instrument instrument)
        {
            if (pointer2D != null)
            {
                // The HUD copy is found from the instrument name plus the pointer's path under its
                // Gauge object. If it is not found, any earlier instance is kept.
                var template = instrument.name + "/" + TransformUtility.GetGameObjectPath(pointer2D, "Gauge");
                var templateObject = dashboard.hud.transform.Find(template);
                if (templateObject != null)
                {
                    pointer2Dinstance = templateObject.GetComponent<RectTransform>();
                }
            }

            SetPointerValue(currentPercent);

            warningLed.OnDashboardVisibilityChanged(dashboard, instrument);
        }

        public void Init()
        {
            valueRange = endValue - startValue;
            warningLimitBottomPercentage = (warningLimitBottom - startValue)/valueRange;
            warningLimitTopPercentage = (warningLimitTop - startValue) / valueRange;
			// For example, start 0, end 100 and warning 80..100 give a band of 0.8..1. A rest
			// angle of -10 with start angle 0 and movement 200 gives -0.05, below the scale.
			restPercentage = (restAngle - startAngle) / Math.Abs(maxMovementAngle);

            if (pointerMaterial == null && pointer3D != null && pointer3D.childCount > 0)
            {
                var pointerMesh = pointer3D.GetChild(0);
                if (pointerMesh != null)
                {
                    var renderer = pointerMesh.gameObject.GetComponent<MeshRenderer>();
                    if (renderer != null && renderer.sharedMaterial != null)
                    {
                        pointerMaterial = new Material(renderer.sharedMaterial);
                        renderer.material = pointerMaterial;
                    }
                }
            }
            if (pointerMaterial != null)
            {
                // Records the current emission state so that UpdateBacklight(false) below changes
                // the material only if emission was on.
                emissionState = pointerMaterial.IsKeywordEnabled("_EMISSION");
            }

            UpdateBacklight(false);

            if (warningLed != null)
                warningLed.Init();
        }

        public void Update(float realValue, float deltaTime)
        {
            var valuePercent = (realValue - startValue)/valueRange;
            // When the instrument is not connected, the reading is ignored and the pointer heads
            // for its rest position.
            valuePercent = CanFunction ? Mathf.Clamp01(valuePercent) : restPercentage;

            if (!springLoaded)
			{
                CurrentPercent = valuePercent;
                return;
            }

			var maxStep = maxRotationPercentage;
            var delta = valuePercent - currentPercent;

            // For example, with maxStep 0.1, current 0.2 and target 0.5, the pointer goes to 0.3,
            // then 0.4, then 0.5 on later calls.
            if (Mathf.Abs(delta) <= maxStep)
            {
                CurrentPercent = valuePercent;
                return;
            }

            if (delta > maxStep)
            {
                CurrentPercent += Mathf.Clamp(delta, 0, maxStep);
                return;
            }
            CurrentPercent += Mathf.Clamp(delta, -maxStep, 0);
        }

        public void UpdateBacklight(bool lightSwitch)
        {
            if (lightSwitch == emissionState) return;

            emissionState = lightSwitch;

            if (pointerMaterial != null)
            {
                if (lightSwitch)
                {
                    pointerMaterial.EnableKeyword("_EMISSION");
                }else
                {
                    pointerMaterial.DisableKeyword("_EMISSION");
                }
            }
        }

        private void SetPointerValue(float percent)
        {
            RotatePointer(percent);
            if (manageLed)
            {
                // The LED lights only while the pointer can function and sits inside the warning
                // band.
                warningLed.TurnedOn = CanFunction && InRedZone;
            }
        }

        private void RotatePointer(float percent)
        {
            // Fraction 0 is startAngle and 1 is startAngle minus maxMovementAngle. For example,
            // start 120 and movement 240 put 0.5 at 0 degrees about z.
            yaw = startAngle - maxMovementAngle*percent;

            if (pointer2Dinstance != null)
            {
                pointer2Dinstance.localRotation = Quaternion.Euler(0, 0, yaw);
            }

            if (pointer3D != null)
            {
                pointer3D.localRotation = Quaternion.Euler(0, 0, yaw);
            }
        }

        public void Destroy()
        {
            if (pointerMaterial != null)
            {
                // Destroys only the copied material; the renderer's shared original is left alone.
                UnityEngine.Object.Destroy(pointerMaterial);
                pointerMaterial = null;
            }
            if(warningLed != null) { 
                warningLed.Destroy();
                warningLed = null;
            }
        }
    }
}
