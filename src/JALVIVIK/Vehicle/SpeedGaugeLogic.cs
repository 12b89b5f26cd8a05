/*
 * Shows road speed on one gauge pointer. Init binds to the instrument, initializes the pointer and
 * reports whether the instrument has a car. Update feeds the car's wheel speed each tick, and
 * connection changes switch whether the pointer can function.
 */
using System;

using UnityEngine;

namespace JALVIVIK.Vehicle
{
    [Serializable]
    public class SpeedGaugeLogic : IInstrumentPart
    {
        public GaugePointer gaugePointer;
        private Instrument instrument;
        private CarLogic car;

        public bool Init(Instrument instrument)
        {
            this.instrument = instrument;
            // Removing before adding avoids a second registration when Init is repeated.
            this.instrument.OnConnectionStateChanged -= HandleConnectionStateChanged;
            this.instrument.OnConnectionStateChanged += HandleConnectionStateChanged;

            this.car = instrument.Car;
            this.gaugePointer.Init();
            return null != this.car;
        }

        public void DashboardVisibilityChanged(Dashboard dashboard)
        {
            this.gaugePointer.OnDashboardVisibilityChanged(dashboard, this.instrument);
        }

        public void Update(float deltaTime)
        {
            // Taking the absolute value makes reversing read like driving forward, so -12 shows as
            // 12.
            this.gaugePointer.Update(Mathf.Abs(this.car.wheelSpeed), deltaTime);
        }

        public void UpdateBacklight(bool lightSwitch)
        {
            this.gaugePointer.UpdateBacklight(lightSwitch);
        }

        public string GetInfo(string param)
        {
            return string.Empty;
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
