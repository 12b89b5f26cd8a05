/*
 * Connects FuelLevelGaugeLogic to the instrument lifecycle: logic init after a successful base
 * init, dashboard visibility, per-frame updates after the backlight and connection checks,
 * backlight changes and teardown on destroy.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class FuelLevelGauge : Instrument
	{
		public FuelLevelGaugeLogic fuelLevelLogic;

		public override void Init()
		{
			base.Init();
			if (inited)
			{
				fuelLevelLogic.Init(this);
			}
		}

		// Send message from dashboard
		public override void OnDashboardVisibilityChanged(float index)
		{
			base.OnDashboardVisibilityChanged(index);
			fuelLevelLogic.DashboardVisibilityChanged(dashboard);
		}

		private void Update()
		{
			if (!inited) return;
			CheckBacklight();
			Connected = CheckIfConnected();
			fuelLevelLogic.Update(Time.deltaTime);
		}

		public override void UpdateBacklight(bool lightSwitch)
		{
			base.UpdateBacklight(lightSwitch);
			fuelLevelLogic.UpdateBacklight(lightSwitch);
		}

		void OnDestroy()
		{
			CleanupMaterial();
			if (fuelLevelLogic != null)
			{
				fuelLevelLogic.Destroy();
				fuelLevelLogic = null;
			}
		}
	}
}
