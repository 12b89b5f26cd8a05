/*
 * Drives an analog clock with two gauge pointers fed from the car's clock. Init binds to the
 * instrument, initializes both pointers and succeeds when the instrument has a car. Update asks
 * the car for the minute value with GetClock(true) and the hour value with GetClock(false), and
 * hands each value to its own pointer. Visibility, backlight, connection and teardown calls go to
 * both pointers alike.
 */
using System;

using UnityEngine;
using UnityEngine.Serialization;

namespace JALVIVIK.Vehicle
{
    [Serializable]
    public class ClockGaugeLogic : IInstrumentPart
    {
        /// <summary>
        /// FormerlySerializedAs lets values saved under the old field name still load into the hour
        /// pointer.
        /// </summary>
        [FormerlySerializedAs("smallGaugePointer")]
        public GaugePointer pointerHours;

        [FormerlySerializedAs("largeGaugePointer")]
        public GaugePointer pointerMinutes;

        private CarLogic car;
        private Instrument instrument;

        public bool Init(Instrument instrument)
        {
            this.instrument = instrument;
            // Unsubscribing first prevents a duplicate handler if Init runs more than once.
            this.instrument.OnConnectionStateChanged -= HandleConnectionStateChanged;
            this.instrument.OnConnectionStateChanged += HandleConnectionStateChanged;
            this.car = instrument.Car;
            this.pointerMinutes.Init();
            this.pointerHours.Init();
            return null != this.car;
        }

        public void DashboardVisibilityChanged(Dashboard dashboard)
        {
            this.pointerMinutes.OnDashboardVisibilityChanged(dashboard, this.instrument);
            this.pointerHours.OnDashboardVisibilityChanged(dashboard, this.instrument);
        }

        public void Update(float deltaTime)
        {
            // Nothing moves when the instrument had no car at Init.
            if (null != this.car)
            {
                this.pointerMinutes.Update(car.GetClock(true), deltaTime);
                this.pointerHours.Update(car.GetClock(false), deltaTime);
            }
        }

        public void UpdateBacklight(bool lightSwitch)
        {
            this.pointerMinutes.UpdateBacklight(lightSwitch);
            this.pointerHours.UpdateBacklight(lightSwitch);
        }

        public string GetInfo(string param)
        {
            return string.Empty;
        }

        public void HandleConnectionStateChanged(bool connected)
        {
            this.pointerHours.CanFunction = connected;
            this.pointerMinutes.CanFunction = connected;
        }

        public void Destroy()
        {
            this.pointerHours.Destroy();
            this.pointerHours = null;
            this.pointerMinutes.Destroy();
            this.pointerMinutes = null;
        }
    }
}
