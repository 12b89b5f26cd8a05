/*
 * Shows battery voltage as a dashboard instrument. After a successful base init it initialises
 * BatteryLevelGaugeLogic with itself, forwards dashboard visibility changes to it and advances it
 * each frame after the backlight and connection checks. Destroy cleans up the material and
 * releases the logic.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class BatteryLevelGauge : Instrument
    {
        public BatteryLevelGaugeLogic batteryLevelLogic;

        public override void Init()
        {
            base.Init();
            if (inited)
            {
                batteryLevelLogic.Init(this);
            }
        }

        // Send message from dashboard
        public override void OnDashboardVisibilityChanged(float index)
        {
            base.OnDashboardVisibilityChanged(index);
            batteryLevelLogic.DashboardVisibilityChanged(dashboard);
        }

        private void Update()
        {
            if (!inited) return;
            CheckBacklight();
            Connected = CheckIfConnected();
            batteryLevelLogic.Update(Time.deltaTime);
        }

        void OnDestroy()
        {
            CleanupMaterial();
            if (batteryLevelLogic != null)
            {
                batteryLevelLogic.Destroy();
                batteryLevelLogic = null;
            }
        }
    }
}
