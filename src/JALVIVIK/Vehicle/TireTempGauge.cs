/*
 * Dashboard instrument wrapping TireTempGaugeLogic. The component counts as initialised only if
 * the logic's own Init succeeds. Each frame, the logic updates only while its dashboard is
 * current.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class TireTempGauge : Instrument
    {
        public TireTempGaugeLogic tireTempGaugeLogic = new TireTempGaugeLogic();

        public override void Init()
        {
            base.Init();

            if (inited == true)
            {
                // A failed logic Init leaves the gauge inactive, so Update returns early.
                inited = tireTempGaugeLogic.Init(this);
            }
        }

        void Update()
        {
            if (!inited)
                return;

            // An inactive dashboard keeps the gauge marked as connected and skips backlight and
            // logic updates.
            if (dashboard.Current == false)
            {
                this.Connected = true;
                return;
            }
            this.CheckBacklight();

            tireTempGaugeLogic.Update(Time.deltaTime);
        }

        public override void OnDashboardVisibilityChanged(float index)
        {
            base.OnDashboardVisibilityChanged(index);

            // Visibility changes reach the logic only when a dashboard with a HUD exists.
            if (dashboard == null || dashboard.hud == null)
                return;

            tireTempGaugeLogic.DashboardVisibilityChanged(dashboard);
        }

        public override string GetDetailedInfo(string str)
        {
            // The [leds] slot is filled with the logic's LED description.
            str = str.Replace("[leds]", tireTempGaugeLogic.GetInfo("leds"));
            return str;
        }

        void OnDestroy()
        {
            CleanupMaterial();
            if (tireTempGaugeLogic != null)
            {
                tireTempGaugeLogic.Destroy();
                tireTempGaugeLogic = null;
            }
        }
    }

}
