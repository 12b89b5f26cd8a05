/*
 * Shows the engine oil temperature on one gauge pointer. Init finds the car's "Oil" part under
 * "Root"; only when that part exists is the pointer initialized and true returned. Update then
 * feeds the raw temperature to the pointer each tick, and connection changes set whether the
 * pointer can function.
 */
using System;

namespace JALVIVIK.Vehicle
{
    [Serializable]
    public class OilTemperatureGaugeLogic : IInstrumentPart
    {
        public GaugePointer gaugePointer;

        private Instrument instrument;
        private Oil oil;

        public bool Init(Instrument instrument)
        {
            this.instrument = instrument;
            this.instrument.OnConnectionStateChanged -= HandleConnectionStateChanged;
            // Remove-then-add keeps exactly one registration when Init runs again.
            this.instrument.OnConnectionStateChanged += HandleConnectionStateChanged;
            this.oil = (Oil)instrument.Car.Get("Oil", "Root");
            if (null != this.oil)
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
            if (null != this.oil)
            {
                // The temperature is passed unscaled, so the pointer's start and end values must
                // use the same units.
                this.gaugePointer.Update(this.oil.temperature, deltaTime);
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
