/*
 * Tachometer instrument that always carries an rpm part and can also carry a boost gauge and a
 * tire temperature LED display, each enabled by its flag. Init binds the parts once the base
 * instrument is ready. For instruments that are not brand dependent, it shows the stand mesh only
 * on racing dashboards. Per-frame updates, backlight and visibility changes go to the rpm part and
 * to the enabled extras, and teardown releases them. When any extra is present, the detailed-info
 * text switches to a combined tachometer description.
 */
using System.Collections.Generic;

using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class RpmGauge : Instrument
    {
        public GameObject standMesh;

        public RpmGaugeLogic rpmGaugeLogic;

        public bool hasBoostGauge;
        public BoostGaugeLogic boostLogic;

        public bool hasTireTempGauge;
        public TireTempGaugeLogic tireTempGaugeLogic;

        public override void Init()
        {
            base.Init();

            if (this.inited)
            {
                this.rpmGaugeLogic.Init(this);
                if (this.hasTireTempGauge)
                {
                    this.tireTempGaugeLogic.Init(this);
                }
                if (this.hasBoostGauge)
                {
                    this.boostLogic.Init(this);
                }

                // The stand is toggled only when the instrument is not brand dependent and a stand
                // mesh is assigned; otherwise its active state stays as authored.
                if (!this.brandDependent && null != this.standMesh)
                {
                    this.standMesh.SetActive(dashboard.type == Dashboard.DashboardType.Racing);
                }
            }
        }

        private void Update()
        {
            if (!this.inited)
            {
                return;
            }

            this.CheckBacklight();
            // Connection state is refreshed before the parts read car values for this frame.
            this.Connected = CheckIfConnected();
            this.rpmGaugeLogic.Update(Time.deltaTime);

            if (this.hasTireTempGauge && null != this.tireTempGaugeLogic)
            {
                this.tireTempGaugeLogic.Update(Time.deltaTime);
            }
            if (this.hasBoostGauge)
            {
                this.boostLogic.Update(Time.deltaTime);
            }
        }

        public override void UpdateBacklight(bool lightSwitch)
        {
            base.UpdateBacklight(lightSwitch);
            this.rpmGaugeLogic.UpdateBacklight(lightSwitch);
            if (this.hasTireTempGauge)
            {
                this.tireTempGaugeLogic.UpdateBacklight(lightSwitch);
            }
            if (this.hasBoostGauge)
            {
                this.boostLogic.UpdateBacklight(lightSwitch);
            }
        }

        public override void OnDashboardVisibilityChanged(float index)
        {
            base.OnDashboardVisibilityChanged(index);
            this.rpmGaugeLogic.DashboardVisibilityChanged(dashboard);
            if (this.hasBoostGauge)
            {
                this.boostLogic.DashboardVisibilityChanged(dashboard);
            }

            // The tire temperature part resolves its LEDs through dashboard.hud, so it is skipped
            // when there is no dashboard or no HUD.
            if (!this.hasTireTempGauge || this.tireTempGaugeLogic == null || dashboard == null || dashboard.hud == null)
            {
                return;
            }

            this.tireTempGaugeLogic.DashboardVisibilityChanged(dashboard);
        }

        public override string GetDetailedInfo(string str)
        {
            if (this.hasBoostGauge || this.hasTireTempGauge)
            {
                var labels = new List<string>();

                // With any extra gauge, the incoming text is dropped and replaced by the combined
                // label; that label's "[multigauge]" placeholder is filled below.
                str = GetLabelForDetailedInfo("info.TachoMultiGauge");
                if (this.hasBoostGauge)
                {
                    labels.Add(GetLabelForDetailedInfo("multigauge.boost_gauge"));
                }

                if (this.hasTireTempGauge && this.tireTempGaugeLogic != null)
                {
                    // The tire label's "[leds]" placeholder receives the tire part's total LED
                    // count; four LEDs per corner give "16".
                    labels.Add(GetLabelForDetailedInfo("multigauge.tire_temp").Replace("[leds]", tireTempGaugeLogic.GetInfo("leds")));
                }

                str = str.Replace("[multigauge]", string.Join(", ", labels));
            }
            // Without extras, the text comes back unchanged.
            return str;
        }

        private void OnDestroy()
        {
            this.CleanupMaterial();
            if (null != this.rpmGaugeLogic)
            {
                this.rpmGaugeLogic.Destroy();
                this.rpmGaugeLogic = null;
            }
            if (this.hasBoostGauge && null != this.boostLogic)
            {
                this.boostLogic.Destroy();
                this.boostLogic = null;
            }
            if (this.hasTireTempGauge && null != this.tireTempGaugeLogic)
            { 
                this.tireTempGaugeLogic.Destroy();
                this.tireTempGaugeLogic = null;
            }
        }
    }
}
