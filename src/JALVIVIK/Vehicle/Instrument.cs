/*
 * Runs one dashboard instrument. Init looks up the car's Dashboard and picks the visual mode from
 * whether the car has an interior. It gives the 3D model its own copy of the background material,
 * hides the canvas and turns the backlight off. CheckBacklight sets the backlight from the light
 * switch, the dashboard's power and the damage modifier. OnDashboardVisibilityChanged places a
 * copy of the 2D gauge on the dashboard HUD. OnDestroy destroys the copied material. Connected
 * raises its event only when its value changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.Vehicle
{
	public class Instrument : VComp
	{
		public delegate void ConnectionStateChanged(bool connected);
		public event ConnectionStateChanged OnConnectionStateChanged;

		public GameObject gfx3d;

		public Canvas canvas;

		public RectTransform gfx2d;

		private bool connected;
		protected bool Connected 
		{
			get
			{
				return this.connected;
			}
			set
			{
				// Setting the value it already holds does nothing, so listeners hear only real
				// changes.
				if (this.connected != value) 
				{	
					this.connected = value;
					if (OnConnectionStateChanged != null) {
						OnConnectionStateChanged(this.connected);
					}
				}
			}
		}

		protected Dashboard dashboard;

		protected Material backgroundMaterial;
		protected bool emissionState;

		public override void Init ()
		{
			base.Init();

			// If no Dashboard is found, the instrument counts as not initialised even after
			// base.Init succeeded.
			if (this.inited) {
				this.dashboard = car.Get("Dashboard", "Root") as Dashboard;
				if (this.dashboard == null) {
					this.inited = false;
				}
				this.visualMode = (car.hasInterior ? VMode.Cockpit : VMode.Cabin);
			}

			// Only at play time, and only once: the background material is copied so that
			// switching emission affects this instrument alone. The array is then assigned back so
			// the renderer uses the copy.
			if (this.backgroundMaterial == null && gfx3d != null && Application.isPlaying) {
				MeshRenderer mr = gfx3d.GetComponent<MeshRenderer>();
				if (mr != null && mr.sharedMaterials != null) {
					// instantiate the material of the mr
					Material[] materials = mr.sharedMaterials;
					for (int i = 0; i < materials.Length; i++) {
						// Only the first material whose name contains "background" is copied.
						if (materials[i].name.Contains("background")) {
							var instanceMaterialIndex = materials[i];
							this.backgroundMaterial = new Material(instanceMaterialIndex);
							materials [i] = this.backgroundMaterial;
							break;
						}
					}
					mr.sharedMaterials = materials;
				}
			}

			if(this.backgroundMaterial != null)
				this.emissionState = this.backgroundMaterial.IsKeywordEnabled("_EMISSION");

			if (this.canvas != null) {
				this.canvas.gameObject.SetActive(false);
			}

			this.UpdateBacklight(false);
		}

		public virtual bool CheckIfConnected()
		{
			return this.dashboard.Current;
		}

		public void CheckBacklight()
		{
			if (this.car != null) {
				// The light is off whenever the light switch is off, the dashboard has no current,
				// or modifier is at or below maxDamage.
				if (!this.car.lightSwitch || !this.dashboard.Current || this.modifier <= this.maxDamage) {
					this.UpdateBacklight(false);
				}
				else {
					
					// At WORNOUT or worse, the light is on with probability equal to modifier. For
					// example, 0.7 lights about 70% of calls, so repeated calls flicker.
					if (this.GetCondition() <= VComp.Condition.WORNOUT) {
						if (UnityEngine.Random.Range(0.0f, 1.0f) > this.modifier) {
							this.UpdateBacklight(false);
						} else {
							this.UpdateBacklight(true);
						}
					}
					else {
						this.UpdateBacklight(true);
					}
				}
			}
		}

		public override void OnDashboardVisibilityChanged (float index)
		{
			if (this.dashboard == null) {
				this.dashboard = car.Get("Dashboard", "Root") as Dashboard;
			}
			if (this.gfx2d != null && this.dashboard != null && this.dashboard.hud != null) {
				// Each call adds another copy of the 2D gauge, named after this object.
				GameObject guageGo = Instantiate(this.gfx2d.gameObject, Vector3.zero, Quaternion.identity);
				if (guageGo != null) {
					guageGo.name = this.gameObject.name;
	                RectTransform rTransform = guageGo.GetComponent<RectTransform>();
	                rTransform.SetParent(this.dashboard.hud.transform);
	                rTransform.localScale = Vector3.one;
	                // The gauge is placed at the HUD position the dashboard returns for this
	                // instrument's mount point.
	                rTransform.anchoredPosition = this.dashboard.GetMount2dPos(this.MountPoint);
	                rTransform.localRotation = this.gfx2d.localRotation;
	                guageGo.SetActive(true);
				}
            }
		}

		public virtual void UpdateBacklight(bool emission)
		{
			// The cached state is compared first, so keywords change only on a transition. With no
			// material, only the state is updated.
			if (this.emissionState != emission) {
				this.emissionState = emission;
				if (this.backgroundMaterial != null) {
					if (this.emissionState == true) {
						this.backgroundMaterial.EnableKeyword("_EMISSION");
					}
					else {
						this.backgroundMaterial.DisableKeyword("_EMISSION");
					}
				}
			}
		}

		public void CleanupMaterial()
		{
			if (this.backgroundMaterial != null) {
				GameObject.Destroy(this.backgroundMaterial);
				this.backgroundMaterial = null;
			}
		}

		/// <summary>
		/// Frees the copied material so it does not outlive the instrument.
		/// </summary>
		void OnDestroy()
		{
			CleanupMaterial();
		}
	}
}
