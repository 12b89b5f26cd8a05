/*
 * Connects BoostGaugeLogic to the instrument lifecycle: initialisation after a successful base
 * init, dashboard visibility, per-frame updates after the backlight and connection checks,
 * backlight changes and teardown on destroy.
 */
using System;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class BoostGauge : Instrument
	{
		public BoostGaugeLogic boostLogic;

		public override void Init()
		{
			base.Init();
			if (inited)
			{
				boostLogic.Init(this);
			}
		}

		public override void OnDashboardVisibilityChanged(float index)
		{
			base.OnDashboardVisibilityChanged(index);
			boostLogic.DashboardVisibilityChanged(dashboard);
		}

		private void Update()
		{
			if (!inited) return;
			CheckBacklight();
			Connected = CheckIfConnected();
			boostLogic.Update(Time.deltaTime);
		}

		public override void UpdateBacklight(bool lightSwitch)
		{
			base.UpdateBacklight(lightSwitch);
			boostLogic.UpdateBacklight(lightSwitch);
		}

		public override string GetDetailedInfo(string str)
		{
			// Replaces every "[boostlimit]" placeholder with the logic's text and leaves other
			// placeholders untouched. The base GetDetailedInfo is not called.
			return str.Replace("[boostlimit]", boostLogic.GetInfo("boostlimit"));
		}

		void OnDestroy()
		{
			CleanupMaterial();
			if (boostLogic != null)
			{
				boostLogic.Destroy();
				boostLogic = null;
			}
		}
	}
}
