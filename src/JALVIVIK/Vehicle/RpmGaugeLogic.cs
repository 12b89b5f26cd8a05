/*
 * Drives the rpm pointer and places a redline slider on the dial. Init binds to the instrument and
 * requires the 2D and 3D sliders to be either both set or both missing. When both are set,
 * SetSliderRotation turns them to the angle of the motor's maximum rpm and derives the pointer's
 * warning band from that value. Update feeds the car's RPM to the pointer and switches its warning
 * LED from the frame's needsShift flag.
 */
using System;

using UnityEngine;

namespace JALVIVIK.Vehicle
{
    [Serializable]
    public class RpmGaugeLogic : IInstrumentPart
    {
        public Transform slider3d;
        public RectTransform slider;
        public GaugePointer gaugePointer;

        private Instrument instrument;

        public bool Init(Instrument instrument)
        {
            this.instrument = instrument;
            this.instrument.OnConnectionStateChanged -= HandleConnectionStateChanged;
            this.instrument.OnConnectionStateChanged += HandleConnectionStateChanged;

            // If exactly one slider is present, Init fails before the pointer is initialized; with
            // neither slider, the slider step does nothing.
            if ((null == this.slider) != (null == this.slider3d))
            {
                return false;
            }
            SetSliderRotation();

            this.gaugePointer.Init();
            // After this, the warning LED is switched by Update from the car's shift flag.
            this.gaugePointer.manageLed = false;
            return true;
        }

        public void Update(float deltaTime)
        {
            if (null != this.instrument.Car)
            {
                this.gaugePointer.Update(this.instrument.Car.RPM, deltaTime);
                this.gaugePointer.warningLed.TurnedOn = this.instrument.Car.newFrame.needsShift;
            }
        }

        public void UpdateBacklight(bool lightSwitch)
        {
            this.gaugePointer.UpdateBacklight(lightSwitch);
        }

        public void DashboardVisibilityChanged(Dashboard dashboard)
        {
            this.gaugePointer.OnDashboardVisibilityChanged(dashboard, this.instrument);
        }

        public string GetInfo(string param)
        {
            return string.Empty;
        }

        private void SetSliderRotation()
        {
            if (null != this.slider && null != this.slider3d)
            {
                Motor motor = (Motor)this.instrument.Car.Get("Motor", "Root");

                float maxRpm = this.gaugePointer.endValue;
                // Without a motor part, the scale's end value serves as the maximum rpm.
                if (null != motor)
                {
                    maxRpm = motor.MaxRPM;
                }

                float angleMovement = this.gaugePointer.maxMovementAngle;

                float limitStart = this.gaugePointer.startValue;
                float limitEnd = this.gaugePointer.endValue;
                float angleLimit = this.gaugePointer.maxMovementAngle / (limitEnd - limitStart);

                float value = (Mathf.Clamp(maxRpm, limitStart, limitEnd) - limitStart) * angleLimit;

                // Example: with a scale from 0 to 8000, maxMovementAngle 270, startAngle 135 and
                // MaxRPM 7000, the rate is 270/8000 = 0.03375 degrees per rpm, value is 236.25 and
                // the angle is 135 - 236.25 = -101.25. A negative maxMovementAngle adds the value
                // instead of subtracting it.
                float angleResult = 0 <= angleMovement ? this.gaugePointer.startAngle - value : this.gaugePointer.startAngle + value;
                Quaternion finalRotation = Quaternion.Euler(0, 0, angleResult);
                this.slider.localRotation = finalRotation;
                this.slider3d.localRotation = finalRotation;
                this.gaugePointer.warningLimitTop = maxRpm;
                // The warning band covers the last 1500 rpm below the maximum, for example 5500 to
                // 7000.
                this.gaugePointer.warningLimitBottom = maxRpm - 1500.0f;
            }
        }

        public void HandleConnectionStateChanged(bool connected)
        {
            this.gaugePointer.CanFunction = connected;
        }

        public void Destroy()
        {
            this.gaugePointer.Destroy();
            this.gaugePointer = null;
        }
    }
}
