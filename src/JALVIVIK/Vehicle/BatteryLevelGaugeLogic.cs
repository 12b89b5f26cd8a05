/*
 * Moves a gauge pointer to the battery's voltage. Init registers for the instrument's connection
 * event, finds the car's Battery and initialises the pointer only when one is present, returning
 * whether it did. Update passes Volt to the pointer each frame, and connection changes decide
 * whether the pointer can follow the value or returns to rest.
 */
using System;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    [Serializable]
    public class BatteryLevelGaugeLogic : IInstrumentPart
    {
        public GaugePointer gaugePointer;

        private Battery battery;
        private Instrument instrument;

        public bool Init(Instrument instrument)
        {
            this.instrument = instrument;
            // Removing the handler before adding it keeps a second Init from subscribing twice.
            instrument.OnConnectionStateChanged -= HandleConnectionStateChanged;
            instrument.OnConnectionStateChanged += HandleConnectionStateChanged;
            battery = (Battery)instrument.Car.Get("Battery", "Root");

            if (battery != null)
            {
                gaugePointer.Init();
                return true;
            }
            return false;
        }

        public void DashboardVisibilityChanged(Dashboard dashboard)
        {
            gaugePointer.OnDashboardVisibilityChanged(dashboard, instrument);
        }

        public void Update(float deltaTime)
        {
            if (battery != null)
            {
                // The pointer turns volts into a position using its own startValue to endValue
                // range.
                gaugePointer.Update(battery.Volt, deltaTime);
            }
        }

        public void UpdateBacklight(bool lightSwitch)
        {
            gaugePointer.UpdateBacklight(lightSwitch);
        }

        public string GetInfo(string param)
        {
            return String.Empty;
        }

        public void HandleConnectionStateChanged(bool connected)
        {
            gaugePointer.CanFunction = connected;
        }

        public void Destroy()
        {
            gaugePointer.Destroy();
            gaugePointer = null;
        }
    }
}
