/*
 * Forwards the clock instrument's lifecycle, backlight and per-frame updates to ClockGaugeLogic.
 * For gauges that are not brand dependent, it shows the stand mesh only on racing dashboards.
 */
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.Vehicle
{
	public class ClockGauge : Instrument
	{
		public ClockGaugeLogic clockLogic;

		public GameObject standMesh;
		public RectTransform minutesPointer;
		public Transform minutesPointerAxis;

		public override void Init()
		{
			base.Init();
			// Unlike the other instruments, the logic is initialised even when the base init did
			// not succeed.
			clockLogic.Init(this);

			if (!brandDependent)
			{
				var mp = mountPosition; // To show proper position in dashboard designer
			}

			if (inited && !brandDependent && standMesh != null)
			{
				// The dashboard is read only when init succeeded and a stand mesh is assigned.
				standMesh.SetActive(dashboard.type == Dashboard.DashboardType.Racing);
			}
		}

		private void Update()
		{
			if (!inited) return;
			CheckBacklight();
			Connected = CheckIfConnected();
			clockLogic.Update(Time.deltaTime);
		}

		public override void UpdateBacklight(bool lightSwitch)
		{
			base.UpdateBacklight(lightSwitch);
			clockLogic.UpdateBacklight(lightSwitch);
		}

		public override void OnDashboardVisibilityChanged(float index)
		{
			base.OnDashboardVisibilityChanged(index);
			clockLogic.DashboardVisibilityChanged(dashboard);
		}

		void OnDestroy()
		{
			CleanupMaterial();
			if (clockLogic != null)
			{
				clockLogic.Destroy();
				clockLogic = null;
			}
			// The serialized scene references are cleared after the logic is torn down.
			standMesh = null;
			minutesPointer = null;
			minutesPointerAxis = null;
		}
	}
}
