/*
 * Instrument that hosts up to two optional parts, a fuel level gauge and a water temperature
 * gauge, each switched on by its has- flag. Once the base instrument initializes, the enabled
 * parts are bound to it. Visibility, per-frame update, backlight and teardown calls then reach
 * only the enabled parts, so a disabled part is never touched even if its field is set. The
 * detailed-info text lists the enabled parts.
 */
using System.Collections.Generic;

using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class MultiGauge : Instrument
    {
        public bool hasFuelLevelLogic = true;
        public FuelLevelGaugeLogic fuelLevelLogic;

        public bool hasWaterTempLogic = true;
        public WaterTempGaugeLogic waterTempLogic;

        public override void Init()
        {
            base.Init();
            // Parts are bound only after the base instrument reports itself initialized; Update
            // also returns early until then.
            if (this.inited)
            {
                if (this.hasFuelLevelLogic)
                {
                    this.fuelLevelLogic.Init(this);
                }
                if (this.hasWaterTempLogic)
                {
                    this.waterTempLogic.Init(this);
                }
            }
        }

        public override void OnDashboardVisibilityChanged(float index)
        {
            base.OnDashboardVisibilityChanged(index);
            if (this.hasFuelLevelLogic)
            {
                this.fuelLevelLogic.DashboardVisibilityChanged(dashboard);
            }
            if (this.hasWaterTempLogic)
            {
                this.waterTempLogic.DashboardVisibilityChanged(dashboard);
            }
        }

        private void Update()
        {
            if (!this.inited)
            {
                return;
            }

            this.CheckBacklight();
            // Backlight and connection state are refreshed before the parts read their car values.
            this.Connected = CheckIfConnected();

            if (this.hasFuelLevelLogic)
            {
                this.fuelLevelLogic.Update(Time.deltaTime);
            }
            if (this.hasWaterTempLogic)
            {
                this.waterTempLogic.Update(Time.deltaTime);
            }
        }

        public override void UpdateBacklight(bool lightSwitch)
        {
            base.UpdateBacklight(lightSwitch);
            if (this.hasFuelLevelLogic)
            {
                this.fuelLevelLogic.UpdateBacklight(lightSwitch);
            }
            if (this.hasWaterTempLogic)
            {
                this.waterTempLogic.UpdateBacklight(lightSwitch);
            }
        }

        public override string GetDetailedInfo(string str)
        {
            var labels = new List<string>();
            if (this.hasFuelLevelLogic)
            {
                labels.Add(GetLabelForDetailedInfo("multigauge.fuel_level"));
            }
            if (this.hasWaterTempLogic)
            {
                labels.Add(GetLabelForDetailedInfo("multigauge.water_temp"));
            }
            // Fills the "[multigauge]" placeholder in the given text with the enabled parts'
            // labels joined as "A, B". With neither part enabled, the placeholder becomes an empty
            // string.
            return str.Replace("[multigauge]", string.Join(", ", labels));
        }

        private void OnDestroy()
        {
            // Checking both the flag and null skips a disabled part or one that was already
            // released.
            this.CleanupMaterial();
            if (this.hasFuelLevelLogic && null != this.fuelLevelLogic)
            {
                this.fuelLevelLogic.Destroy();
                this.fuelLevelLogic = null;
            }
            if (this.hasWaterTempLogic && null != this.waterTempLogic)
            {
                this.waterTempLogic.Destroy();
                this.waterTempLogic = null;
            }
        }
    }
}
