/*
 * Shows the tank's fill level on one gauge pointer. Init looks up the car's "Fuel" part under
 * "Root" and fails without initializing the pointer if there is none. After a successful Init,
 * Update passes the fill fraction to the pointer each tick.
 */
using System;

namespace JALVIVIK.Vehicle
{
    [Serializable]
    public class FuelLevelGaugeLogic : IInstrumentPart
    {
        public GaugePointer gaugePointer;

        private Instrument instrument;
        private Fuel fuel;

        public bool Init(Instrument instrument)
        {
            this.instrument = instrument;
            this.instrument.OnConnectionStateChanged -= HandleConnectionStateChanged;
            // Remove-then-add keeps the handler registered once, even if Init is repeated.
            this.instrument.OnConnectionStateChanged += HandleConnectionStateChanged;
            this.fuel = (Fuel)instrument.Car.Get("Fuel", "Root");
            if (null == this.fuel)
            {
                return false;
            }
            this.gaugePointer.Init();
            return true;
        }

        public void DashboardVisibilityChanged(Dashboard dashboard)
        {
            this.gaugePointer.OnDashboardVisibilityChanged(dashboard, this.instrument);
        }

        public void Update(float deltaTime)
        {
            if (null != this.fuel)
            {
                // The value is a fraction: 30 out of a maxAmount of 60 gives 0.5, so the pointer's
                // scale must be set in fractions rather than absolute amounts.
                this.gaugePointer.Update(this.fuel.Amount / this.fuel.maxAmount, deltaTime);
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
