/*
 * Dashboard instrument for water temperature that forwards Init, per-frame updates, backlight
 * changes, dashboard visibility changes and cleanup to its WaterTempGaugeLogic. The logic is only
 * initialised when base.Init succeeds, and each frame it is updated after the backlight and
 * connection checks.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class WaterTempGauge : Instrument
    {
        public WaterTempGaugeLogic waterTempLogic;

        public override void Init()
        {
            base.Init();

            if (inited == true)
                waterTempLogic.Init(this);
        }

        void Update()
        {
            if (!inited)
                return;

            this.CheckBacklight();
            // Connection is rechecked every frame so the gauge can react to being unplugged.
            this.Connected = CheckIfConnected();

            waterTempLogic.Update(Time.deltaTime);
        }

        public override void UpdateBacklight(bool lightSwitch)
        {
            base.UpdateBacklight(lightSwitch);
            waterTempLogic.UpdateBacklight(lightSwitch);
        }

        public override void OnDashboardVisibilityChanged(float index)
        {
            base.OnDashboardVisibilityChanged(index);

            waterTempLogic.DashboardVisibilityChanged(dashboard);
        }

        /// <summary>
        /// Frees the instrument material and releases the logic.
        /// </summary>
        void OnDestroy()
        {
            CleanupMaterial();
            if (waterTempLogic != null)
            {
                waterTempLogic.Destroy();
                waterTempLogic = null;
            }
        }
    }


}
