/*
 * Shows the car's water temperature on one gauge pointer. Init takes the car's water part and only
 * when it exists initializes the pointer and returns true. Update then feeds the water temperature
 * to the pointer each tick, and connection changes decide whether the pointer can function.
 */
using System;

namespace JALVIVIK.Vehicle
{
    [Serializable]
    public class WaterTempGaugeLogic : IInstrumentPart
    {
        public GaugePointer gaugePointer;

        private Instrument instrument;
        private Water water;

        public bool Init(Instrument instrument)
        {
            this.instrument = instrument;
            this.instrument.OnConnectionStateChanged -= HandleConnectionStateChanged;
            // Remove-then-add keeps a single registration if Init runs again.
            this.instrument.OnConnectionStateChanged += HandleConnectionStateChanged;
            this.water = instrument.Car.water;
            if (null != this.water)
            {
                this.gaugePointer.Init();
                return true;
            }
            return false;
        }

        public void DashboardVisibilityChanged(Dashboard dashboard)
        {
            this.gaugePointer.OnDashboardVisibilityChanged(dashboard, this.instrument);
        }

        public void Update(float deltaTime)
        {
            if (null != this.water)
            {
                // The value is passed unscaled, so the pointer's start and end values use the same
                // units as the water part's temperature.
                this.gaugePointer.Update(this.water.temperature, deltaTime);
            }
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
