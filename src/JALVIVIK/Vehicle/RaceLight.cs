/*
 * Simulates an auxiliary light mounted on the front, hood or roof. Init snaps it to a named target
 * on the car body, finds the generator, battery and fusebox, and sets the emission colour.
 * FixedUpdate derives current draw and brightness from the light switch, the headlight fuse and
 * damage. Update turns that brightness into glass emission and light intensity, dimmed by sun
 * position, and plays a crack sound once when damage crosses maxDamage. The light also adds air
 * drag and exposes a remaining radiator cooling effect that Radiator reads.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class RaceLight : VCompPaintable, IAirDrag
	{
		public MeshRenderer[] clearGlasses;

		public Light lightsource;

		public float lightIntensity = 1f;

		[SerializeField]
		private float damageSfxOwnVolume = 0.8f;

		private float sfxDampeningFactor = 0.4f;

		[SerializeField]
		private float maxEmissionValue = 4f;

		public LightColor lightColor;

		private Color emissionColor = Color.white;

		public float airDrag = 5f;

		public float remainingRadiatorCoolingEffect = 1f;

		public bool hoodFrontIncompatible;

		private Generator generator;

		private Fusebox fusebox;

		private Battery battery;

		private float brightness;

		private float currentIntensity;

		private float damageFlashing;

		private float damageFlashFactor;

		private float brightnessColor;

		private bool isSet;

		private bool cracked;

		private AudioLowPassFilter lowPassFilter;

		public float Drag => airDrag;

		public override void Init()
		{
			base.Init();
			// Only WHITE and YELLOW set a colour. Any other value keeps white.
			switch (lightColor)
			{
			case LightColor.WHITE:
				emissionColor = HeadLight.whiteEmission;
				break;
			case LightColor.YELLOW:
				emissionColor = HeadLight.yellowEmission;
				break;
			}
			if (lightsource != null)
			{
				lightsource.color = emissionColor;
			}
			if (inited)
			{
				if (damageSFX != null && lowPassFilter == null)
				{
					// The filter is added once and reused. Update enables it only in the cockpit
					// view.
					lowPassFilter = damageSFX.gameObject.AddComponent<AudioLowPassFilter>();
				}
				string targetName = "";
				switch (base.mountPosition)
				{
				case MountPosition.Front:
					targetName = "RaceLightFront_Target";
					break;
				case MountPosition.Hood:
					targetName = "RaceLightHood_Target";
					break;
				case MountPosition.Roof:
					targetName = "RaceLightRoof_Target";
					break;
				}
				// Other mount positions, or a missing target, leave the transform unchanged.
				if (!string.IsNullOrEmpty(targetName) && base.car.body != null)
				{
					Transform mountTarget = base.car.body.transform.Find(targetName);
					if (mountTarget != null)
					{
						base.transform.position = mountTarget.position;
						base.transform.rotation = mountTarget.rotation;
						base.transform.localScale = mountTarget.localScale;
					}
				}
				generator = (Generator)base.car.Get("Generator", "Root");
				fusebox = (Fusebox)base.car.Get("Fusebox", "Root");
				battery = (Battery)base.car.Get("Battery", "Root");
				if (clearGlasses.Length != 0 && Application.isPlaying)
				{
					MeshRenderer[] glasses = clearGlasses;
					foreach (MeshRenderer meshRenderer in glasses)
					{
						meshRenderer.material.SetColor("_EmissionColor", emissionColor);
					}
				}
				if (lightsource != null)
				{
					lightsource.intensity = 0f;
				}
				damageFlashing = 1f;
				// The light starts to flicker halfway between maxRepairDamage and 1. For example,
				// a maxRepairDamage of 0.4 gives 0.7.
				damageFlashFactor = 1f - (1f - maxRepairDamage) / 2f;
				// Seeding from the current modifier keeps an already damaged light from playing
				// the crack sound on load.
				cracked = modifier < maxDamage;
				currentIntensity = 0f;
				// Without a light source, any glass, or any power source, the light stays uninited
				// and FixedUpdate keeps its intensity at 0.
				if (lightsource == null || clearGlasses.Length == 0 || (generator == null && battery == null))
				{
					inited = false;
				}
			}
			InitPaintMaterial();
		}

		private void FixedUpdate()
		{
			if (!inited || base.car.Driver == null)
			{
				consumption = 0f;
				if (lightsource != null && lightsource.intensity > 0f)
				{
					lightsource.intensity = 0f;
				}
			}
			else
			{
				brightness = 0f;
				consumption = 0f;
				// The light needs its switch on, a fusebox with HeadLightFuse, and a modifier more
				// than 0.1 above maxRepairDamage.
				if (base.car.lightSwitch && fusebox != null && fusebox.HeadLightFuse && modifier > maxRepairDamage + 0.1f)
				{
					if (generator != null)
					{
						// The generator takes precedence over the battery when both exist.
						consumption = requiredAmper * generator.ActualConsumptionRatio;
					}
					else if (battery != null)
					{
						consumption = requiredAmper * battery.ActualConsumptionRatio;
					}
					if (modifier < damageFlashFactor)
					{
						damageFlashing = Random.Range(0.75f, 1f);
					}
					// Brightness is rounded to two decimals. For example, a full draw ratio with
					// modifier 0.8 and flashing 0.9 gives 0.72.
					brightness = Mathf.Round(consumption / requiredAmper * modifier * damageFlashing * 100f) / 100f;
				}
			}
		}

		private void Update()
		{
			if (!inited || base.car.Driver == null || Time.fixedDeltaTime == 0f)
			{
				if (damageSFX != null && damageSFX.clip != null && damageSFX.isPlaying)
				{
					damageSFX.Stop();
				}
				return;
			}
			UpdateProceduralTextures();
			// This turns the light off at once when the draw is zero, even if targetIntensity is
			// unchanged.
			if (lightsource != null && lightsource.intensity > 0f && consumption == 0f)
			{
				lightsource.intensity = 0f;
			}
			if (!cracked)
			{
				// Once cracked stays true, so the sound plays only on the transition.
				cracked = modifier < maxDamage;
				if (damageSFX != null && damageSFX.clip != null)
				{
					if (cracked && !damageSFX.isPlaying)
					{
						if (lowPassFilter != null)
						{
							lowPassFilter.enabled = base.car.cockpitCam;
						}
						// In the cockpit view the volume is scaled by 0.4.
						float cockpitDamper = (base.car.cockpitCam ? sfxDampeningFactor : 1f);
						damageSFX.pitch = 1.2f + Random.Range(0f, 0.5f);
						damageSFX.volume = VComp.sfxVolume * opponentSFXDampeningVolume * damageSfxOwnVolume * cockpitDamper;
						damageSFX.PlayOneShot(damageSFX.clip);
					}
				}
			}
			float targetIntensity = lightIntensity * 1.8f * brightness;
			if (EnviroSky.instance != null && EnviroSky.instance.GameTime != null)
			{
				// A solarTime of 0.2 keeps the full intensity, 0.6 halves it, and 1.0 gives 0.
				targetIntensity *= 1f - (EnviroSky.instance.GameTime.solarTime - 0.2f) * 1.25f;
			}
			if (targetIntensity == currentIntensity)
			{
				// Materials are rewritten only when the target intensity changes.
				return;
			}
			float emissionStrength = brightness * maxEmissionValue;
			Color color = Color.clear;
			switch (lightColor)
			{
			case LightColor.WHITE:
				color = HeadLight.whiteEmission;
				break;
			case LightColor.YELLOW:
				color = HeadLight.yellowEmission;
				break;
			}
			MeshRenderer[] glasses = clearGlasses;
			foreach (MeshRenderer meshRenderer in glasses)
			{
				// Example: brightness 0.5 with maxEmissionValue 4 gives twice the base emission
				// colour. A strength of zero uses the unscaled colour.
				meshRenderer.material.SetColor("_EmissionColor", (emissionStrength == 0f) ? color : (emissionStrength * emissionColor));
			}
			if (lightsource.gameObject.activeSelf)
			{
				// currentIntensity advances only while the light object is active, so an inactive
				// light re-evaluates every frame.
				currentIntensity = targetIntensity;
				// Lights on non-player cars shine at 80%.
				lightsource.intensity = ((!base.car.Driver.isPlayer) ? (targetIntensity * 0.8f) : targetIntensity);
			}
		}

		public override string GetDetailedInfo(string str)
		{
			string detailedInfo = str;
			if (base.name.Contains("_HD"))
			{
				// Names containing "_HD" replace the incoming text with the protector label.
				detailedInfo = GetLabelForDetailedInfo("info.RaceLight_protector");
			}
			if (remainingRadiatorCoolingEffect < 1f)
			{
				detailedInfo += ", ";
				string coolingInfo = GetLabelForDetailedInfo("air.passtrough");
				coolingInfo = coolingInfo.Replace("[cooling]", string.Format("{0:F1}", remainingRadiatorCoolingEffect * 100f));
				detailedInfo += coolingInfo;
			}
			if (lightColor != LightColor.WHITE)
			{
				detailedInfo += ", ";
				string colorInfo = GetLabelForDetailedInfo("light.color");
				// Any non-white colour is labelled yellow.
				colorInfo = colorInfo.Replace("[color]", GetLabelForDetailedInfo("color.yellow"));
				detailedInfo += colorInfo;
			}
			return detailedInfo;
		}
	}
}
