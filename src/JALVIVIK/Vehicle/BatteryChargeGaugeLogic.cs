/*
 * Ties a gauge pointer and its warning LED to the car's generator charge rate. Init subscribes to
 * the instrument's connection event, looks up the generator and prepares the pointer only if one
 * exists. Update then feeds ChargeRate to the pointer each frame, and connection changes decide
 * whether the pointer follows the value or rests.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    [Serializable]
    public class BatteryChargeGaugeLogic : IInstrumentPart
    {
        public GaugePointer gaugePointer;

        private Instrument instrument;
        private Generator generator;

        public bool Init(Instrument instrument)
        {
            this.instrument = instrument;
            // Removing the handler before adding it keeps a repeated Init from subscribing twice.
            instrument.OnConnectionStateChanged -= HandleConnectionStateChanged;
            instrument.OnConnectionStateChanged += HandleConnectionStateChanged;
            generator = (Generator)instrument.Car.Get("Generator", "Root");

            if (generator != null)
            {
                gaugePointer.Init();
                return true;
            }
            return false;
        }

        public void Update(float deltaTime)
        {
            if (generator != null)
            {
                gaugePointer.Update(generator.ChargeRate, deltaTime);
                // Runs after the pointer update, so it overrides any LED state the pointer set. A
                // rate of 0 or below, for example -2, lights the LED.
                gaugePointer.warningLed.TurnedOn = generator.ChargeRate <= 0f;
            } else
            {
                // With no generator the pointer never moves and the LED stays off.
                gaugePointer.warningLed.TurnedOn = false;
            }
        }

        public void UpdateBacklight(bool lightSwitch)
        {
            gaugePointer.UpdateBacklight(lightSwitch);
        }

        public void DashboardVisibilityChanged(Dashboard dashboard)
        {
            gaugePointer.OnDashboardVisibilityChanged(dashboard, instrument);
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
