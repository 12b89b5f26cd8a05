/*
 * Represents a warning lamp shown both as an emissive 3D mesh and as on/off images on the
 * dashboard HUD. Changing TurnedOn swaps which HUD image is active and sets the mesh's emission
 * colour to the configured colour or to clear.
 */
using System;
using JALVIVIK.Utility;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	[Serializable]
	public class Led
	{
		private bool turnedOn;
		public bool TurnedOn
		{
			get { return turnedOn; }
			set
			{
				// Only a real change is applied, so HUD copies found later are synced by
				// OnDashboardVisibilityChanged instead.
				if (turnedOn != value)
				{
					turnedOn = value;
					SetTurnedOn(turnedOn);
				}
			}
		}

		[ColorUsage(false, true)]
		public Color color;
		public Renderer mesh;
		public RectTransform off2D;
		public RectTransform on2D;

		private RectTransform off2DInstance;
		private RectTransform on2DInstance;
		private Material materialInstance;

		public void Init()
		{
			if (mesh != null)
			{
				// Copies the shared material for each lamp so its emission colour does not affect
				// other meshes that use the original.
				materialInstance = new Material(mesh.sharedMaterial);
				mesh.sharedMaterial = materialInstance;
			}
		}

		public void OnDashboardVisibilityChanged(Dashboard dashboard, Instrument instrument)
		{
			if (off2D != null)
			{
				off2DInstance = FindInstanceByTemplate(dashboard, instrument, off2D);
			}

			if (on2D != null)
			{
				on2DInstance = FindInstanceByTemplate(dashboard, instrument, on2D);
			}

			SetTurnedOn(turnedOn);
		}

		private RectTransform FindInstanceByTemplate(Dashboard dashboard, Instrument instrument, Transform templateTransform)
		{
			// Finds the HUD copy from the instrument name plus the template's path under its Gauge
			// object, and returns null when it is missing.
			var template = instrument.name + "/" + TransformUtility.GetGameObjectPath(templateTransform, "Gauge");
			var templateObject = dashboard.hud.transform.Find(template);

			if (templateObject != null)
			{
				return templateObject.GetComponent<RectTransform>();
			}

			return null;
		}

		private void SetTurnedOn(bool value)
		{
			if (on2DInstance != null)
			{
				on2DInstance.gameObject.SetActive(value);
			}

			if (off2DInstance != null)
			{
				off2DInstance.gameObject.SetActive(!value);
			}

			if (mesh != null && materialInstance != null)
			{
				var newColor = value ? color : Color.clear;
				materialInstance.SetColor("_EmissionColor", newColor);
			}
		}

		public void Destroy()
		{
			UnityEngine.Object.Destroy(materialInstance);
			materialInstance = null;
		}
	}
}
