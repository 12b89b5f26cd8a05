/*
 * Dashboard instrument that always drives a speed gauge logic and optionally water temperature and
 * fuel level logic. Init, per-frame Update, backlight changes, dashboard visibility changes and
 * destruction are each forwarded to the speed logic and to each optional logic whose has flag is
 * set. The flags, not the presence of the objects, decide which optional logic is touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Speedometer : Instrument
    {
        public GameObject standMesh;
        public SpeedGaugeLogic speedoMeterLogic;
        public bool hasWaterTempLogic;
        public WaterTempGaugeLogic waterTempLogic;
        public bool hasFuelLevelLogic;
        public FuelLevelGaugeLogic fuelLevelLogic;

        public override void Init()
        {
            base.Init();

            // The stand mesh is shown only on racing dashboards, and only for instruments that are
            // not brand dependent.
            if (inited && brandDependent == false && this.standMesh != null)
                this.standMesh.SetActive(dashboard.type == Dashboard.DashboardType.Racing);

            // Runs even when base.Init left inited false; Update then stays idle.
            speedoMeterLogic.Init(this);

            if (hasWaterTempLogic)
                waterTempLogic.Init(this);

            if (hasFuelLevelLogic)
                fuelLevelLogic.Init(this);
        }

        public override void OnDashboardVisibilityChanged(float index)
        {
            base.OnDashboardVisibilityChanged(index);

            speedoMeterLogic.DashboardVisibilityChanged(dashboard);

            if (hasWaterTempLogic)
                waterTempLogic.DashboardVisibilityChanged(dashboard);

            if (hasFuelLevelLogic)
                fuelLevelLogic.DashboardVisibilityChanged(dashboard);
        }

        void Update()
        {
            if (!inited)
                return;

            this.CheckBacklight();
            // Connection is rechecked every frame before the gauges update.
            this.Connected = CheckIfConnected();

            speedoMeterLogic.Update(Time.deltaTime);
            
            if (hasWaterTempLogic)
                waterTempLogic.Update(Time.deltaTime);
            
            if (hasFuelLevelLogic)
                fuelLevelLogic.Update(Time.deltaTime);
        }

        public override void UpdateBacklight(bool lightSwitch)
        {
            base.UpdateBacklight(lightSwitch);

            speedoMeterLogic.UpdateBacklight(lightSwitch);

            if (hasWaterTempLogic)
                waterTempLogic.UpdateBacklight(lightSwitch);

            if (hasFuelLevelLogic)
                fuelLevelLogic.UpdateBacklight(lightSwitch);
        }

        public override string GetDetailedInfo(string str)
        {
            // With any extra gauge, the incoming text is replaced by the multi-gauge label. Its
            // [multigauge] slot gets a comma-separated list of the fitted parts, fuel first. A
            // plain speedometer returns the text unchanged.
            if (hasFuelLevelLogic || hasWaterTempLogic)
            {
                List<string> multiGaugeParts = new List<string>();
                str = GetLabelForDetailedInfo("info.SpeedoMultiGauge");
                if (hasFuelLevelLogic)
                    multiGaugeParts.Add(GetLabelForDetailedInfo("multigauge.fuel_level"));
                if (hasWaterTempLogic)
                    multiGaugeParts.Add(GetLabelForDetailedInfo("multigauge.water_temp"));

                str = str.Replace("[multigauge]", string.Join(", ", multiGaugeParts));


            }
            return str;
        }

        void OnDestroy()
        {
            CleanupMaterial();
            if (speedoMeterLogic != null)
            {
                speedoMeterLogic.Destroy();
                speedoMeterLogic = null;
            }
            // Optional logic is released only if its flag is set.
            if (hasWaterTempLogic)
            {
                if (waterTempLogic != null)
                {
                    waterTempLogic.Destroy();
                    waterTempLogic = null;
                }
            }
            if (hasFuelLevelLogic)
            {
                if (fuelLevelLogic != null)
                {
                    fuelLevelLogic.Destroy();
                    fuelLevelLogic = null;
                }
            }
        }
    }
}
