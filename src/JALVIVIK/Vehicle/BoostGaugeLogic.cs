/*
 * Drives one gauge pointer from the car's boost reading. Init binds to the owning instrument,
 * casts the car's current frame to VFrame and reports success only if that frame is non-null.
 * Update then feeds the frame's airBoost value to the pointer each tick. Connection changes switch
 * whether the pointer can function.
 */
using System;

using UnityEngine;

namespace JALVIVIK.Vehicle
{
    [Serializable]
    public class BoostGaugeLogic : IInstrumentPart
    {
        public GaugePointer gaugePointer;

        private Instrument instrument;
        private VFrame vFrame;

        public bool Init(Instrument instrument)
        {
            this.instrument = instrument;
            // Removing the handler before adding it means a repeated Init does not register it
            // twice.
            this.instrument.OnConnectionStateChanged -= HandleConnectionStateChanged;
            this.instrument.OnConnectionStateChanged += HandleConnectionStateChanged;
            this.vFrame = (VFrame)instrument.Car.newFrame;
            this.gaugePointer.Init();
            return null != this.vFrame;
        }

        public void DashboardVisibilityChanged(Dashboard dashboard)
        {
            this.gaugePointer.OnDashboardVisibilityChanged(dashboard, this.instrument);
        }

        public void Update(float deltaTime)
        {
            if (null != this.vFrame)
            {
                this.gaugePointer.Update(this.vFrame.airBoost, deltaTime);
            }
        }

        public void UpdateBacklight(bool lightSwitch)
        {
            this.gaugePointer.UpdateBacklight(lightSwitch);
        }

        public string GetInfo(string param)
        {
            if (param == "boostlimit")
            {
                // Reports the pointer's upper scale limit with one decimal, so an endValue of 1.5
                // gives "1.5"; any other key yields an empty string.
                return string.Format("{0:F1}", this.gaugePointer.endValue);
            }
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
