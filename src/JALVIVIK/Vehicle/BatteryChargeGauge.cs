/*
 * Displays the generator's charge rate as a dashboard instrument. After the base Instrument
 * initialises, it passes itself to the serialized BatteryChargeGaugeLogic, forwards dashboard
 * visibility changes to it and advances it each frame after the backlight and connection checks.
 * On destroy it cleans up the material and releases the logic.
 */
using System;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class BatteryChargeGauge : Instrument
    {
        public BatteryChargeGaugeLogic batteryChargeLogic;

        public override void Init()
        {
            base.Init();
            if (inited)
            {
                // The bool result is not checked, so a car without a generator still leaves this
                // instrument inited.
                batteryChargeLogic.Init(this);
            }
        }

        public override void OnDashboardVisibilityChanged(float index)
        {
            base.OnDashboardVisibilityChanged(index);
            batteryChargeLogic.DashboardVisibilityChanged(dashboard);
        }

        private void Update()
        {
            if (!inited) return;
            CheckBacklight();
            Connected = CheckIfConnected();
            batteryChargeLogic.Update(Time.deltaTime);
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
            }
            catch (Exception)
            {
            }
        }

        public override VProp GetProp()
        {
            return base.GetProp();
        }

        void OnDestroy()
        {
            CleanupMaterial();
            if(batteryChargeLogic != null) { 
                batteryChargeLogic.Destroy();
                batteryChargeLogic = null;
            }
        }
    }
}
