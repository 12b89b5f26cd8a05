/*
 * Instrument with a single oil temperature part. Once the base instrument initializes, the part is
 * bound to it, and it receives visibility changes, per-frame updates and backlight changes after
 * the base class has handled each one. Teardown cleans up the material and then destroys and drops
 * the part.
 */
namespace JALVIVIK.Vehicle
{
    public class OilTempGauge : Instrument
    {
        public OilTemperatureGaugeLogic oilTempLogic;

        public override void Init()
        {
            base.Init();
            if (this.inited)
            {
                this.oilTempLogic.Init(this);
            }
        }

        public override void OnDashboardVisibilityChanged(float index)
        {
            base.OnDashboardVisibilityChanged(index);
            this.oilTempLogic.DashboardVisibilityChanged(dashboard);
        }

        private void Update()
        {
            if (!this.inited)
            {
                return;
            }

            this.CheckBacklight();
            // Connection state is refreshed before the part reads the oil temperature.
            this.Connected = CheckIfConnected();
            this.oilTempLogic.Update(UnityEngine.Time.deltaTime);
        }

        public override void UpdateBacklight(bool lightSwitch)
        {
            base.UpdateBacklight(lightSwitch);
            this.oilTempLogic.UpdateBacklight(lightSwitch);
        }

        private void OnDestroy()
        {
            this.CleanupMaterial();
            if (null != this.oilTempLogic)
            {
                this.oilTempLogic.Destroy();
                this.oilTempLogic = null;
            }
        }
    }
}
