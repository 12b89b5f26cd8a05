/*
 * Drives a tail/brake lamp's glowing glass and its point light from the car's light switches,
 * fuses, power source and wear. Init finds the generator, fusebox and battery, pairs the lamp with
 * its opposite-side partner of the same light type by mount name, and turns the component off when
 * the light, the glass or both power sources are missing. FixedUpdate works out the current draw
 * and a red emission colour, adding the brake part on top of the tail part. Update writes that
 * colour to the material and the light only when its rounded red value changes. On cars without a
 * player driver the left lamp's light serves both sides.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class TailLight : VComp
	{
		public enum LightType
		{
			Normal,
			Supplementary
		}

		public LightType lightType;

		public MeshRenderer redGlass;

		public Light lightsource;

		private float tailLightAmper = 0.5f;

		private float brakeLightAmper = 2f;

		private float lightIntensity = 1f;

		private bool isLeft;

		private Generator generator;

		private Fusebox fusebox;

		private Battery battery;

		private float brightness;

		private float brakeBrightness;

		private Color tailColor = new Color(0f, 0f, 0f, 0.5f);

		private Color tailBrakeColor;

		private float damageFlashing;

		private float damageFlashFactor;

		[SerializeField]
		private float maxEmissionValue = 3f;

		private float brightnessColor;

		private float defRange;

		private float currentEmission;

		private float averagedModifier;

		private bool isSet;

		private TailLight rightTailLight;

		private TailLight leftTailLight;

		private float roundedEmission;

		public override void Init()
		{
			base.Init();
			// Side comes from the mount name's last letter; any mount not ending in "L" is treated
			// as right.
			isLeft = mountPoint.EndsWith("L");
			isSet = false;
			if (inited)
			{
				generator = (Generator)car.Get("Generator", "Root");
				fusebox = (Fusebox)car.Get("Fusebox", "Root");
				battery = (Battery)car.Get("Battery", "Root");
				// Each side looks up the opposite mount of the same light type; the partner's
				// modifier is later averaged with this one for non-player cars.
				if (isLeft && rightTailLight == null)
				{
					if (lightType == LightType.Normal)
					{
						if (VFactory.FindChild(car.transform, "TailLightMountR") != null)
						{
							rightTailLight = (TailLight)car.Get("TailLight", "TailLightMountR");
						}
					}
					else if (VFactory.FindChild(car.transform, "SupplementaryTailLightMountR") != null)
					{
						rightTailLight = (TailLight)car.Get("TailLight", "SupplementaryTailLightMountR");
					}
				}
				else if (leftTailLight == null)
				{
					if (lightType == LightType.Normal)
					{
						if (VFactory.FindChild(car.transform, "TailLightMountL") != null)
						{
							leftTailLight = (TailLight)car.Get("TailLight", "TailLightMountL");
						}
					}
					else if (VFactory.FindChild(car.transform, "SupplementaryTailLightMountL") != null)
					{
						leftTailLight = (TailLight)car.Get("TailLight", "SupplementaryTailLightMountL");
					}
				}
			}
			if (!(redGlass == null) && Application.isPlaying)
			{
				((Renderer)redGlass).material.SetColor("_EmissionColor", Color.clear);
				currentEmission = 0f;
			}
			if (lightsource != null)
			{
				// The original range is stored only once, so calling Init again does not apply
				// lightRangeFactor a second time.
				if (defRange == 0f)
				{
					defRange = lightsource.range;
				}
				lightsource.range = defRange * VFactory.lightRangeFactor;
				lightsource.intensity = 0f;
			}
			damageFlashing = 1f;
			// Halfway between maxRepairDamage and 1; e.g. maxRepairDamage 0.4 gives 1 - 0.6/2 =
			// 0.7, and a worse condition makes the tail light flicker.
			damageFlashFactor = 1f - (1f - maxRepairDamage) / 2f;
			// When inited is false, FixedUpdate keeps consumption at zero and Update does nothing.
			if (lightsource == null || redGlass == null || (generator == null && battery == null))
			{
				inited = false;
			}
		}

		private void SetLight()
		{
			isSet = true;
			// Runs once, from the first Update. For non-player cars the left light is centred at x
			// = 0 with 60% range and the right light is switched off, so one light stands for the
			// pair.
			if (!car.Driver.isPlayer)
			{
				if (isLeft)
				{
					if (rightTailLight != null)
					{
						averagedModifier = (modifier + rightTailLight.modifier) / 2f;
					}
					lightsource.transform.localPosition = new Vector3(0f, lightsource.transform.localPosition.y, lightsource.transform.localPosition.z);
					lightsource.range = defRange * 0.6f;
				}
				else
				{
					if (leftTailLight != null)
					{
						averagedModifier = (modifier + leftTailLight.modifier) / 2f;
					}
					lightsource.gameObject.SetActive(false);
				}
			}
		}

		private void FixedUpdate()
		{
			if (!inited || car.Driver == null)
			{
				consumption = 0f;
				if (lightsource != null && lightsource.intensity > 0f)
				{
					lightsource.intensity = 0f;
				}
			}
			else
			{
				tailBrakeColor = Color.clear;
				consumption = 0f;
				requiredAmper = 0f;
				brightness = 0f;
				brakeBrightness = 0f;
				float bulbConsumption = 0f;
				TailLight otherTailLight = (isLeft ? rightTailLight : leftTailLight);
				// With no partner found, the lamp's own modifier is used.
				averagedModifier = ((otherTailLight != null) ? ((modifier + otherTailLight.modifier) / 2f) : modifier);
				float lightCondition = ((!car.Driver.isPlayer) ? averagedModifier : modifier);
				// Lights only above maxRepairDamage + 0.1; e.g. maxRepairDamage 0.4 needs a
				// condition above 0.5.
				if (car.lightSwitch && fusebox != null && fusebox.TailLightFuse && lightCondition > maxRepairDamage + 0.1f)
				{
					requiredAmper += tailLightAmper;
					bulbConsumption = CalculateBulbConsumption(tailLightAmper);
					consumption += bulbConsumption;
					if (lightCondition < damageFlashFactor)
					{
						damageFlashing = Random.Range(0.25f, lightCondition);
					}
					// Example with a consumption ratio of 1, condition 1 and no flicker:
					// brightness 0.5, so red = 0.5 * (3 / 2) = 0.75; with the brake on too, red
					// adds up to 1.5.
					brightness = bulbConsumption / tailLightAmper * lightCondition * damageFlashing * 0.5f;
					brightnessColor = brightness * (maxEmissionValue / 2f);
					tailColor.r = brightnessColor;
					tailColor.g = brightnessColor * 0.2f;
					tailColor.b = brightnessColor * 0.2f;
					tailBrakeColor = tailColor;
				}
				if (car.brakeLightSwitch && fusebox != null && fusebox.BrakeLightFuse && lightCondition > maxRepairDamage + 0.1f)
				{
					requiredAmper += brakeLightAmper;
					bulbConsumption = CalculateBulbConsumption(brakeLightAmper);
					consumption += bulbConsumption;
					brakeBrightness = bulbConsumption / brakeLightAmper * lightCondition * 0.5f;
					brightnessColor = brakeBrightness * (maxEmissionValue / 2f);
					tailColor.r = brightnessColor;
					tailColor.g = brightnessColor * 0.2f;
					tailColor.b = brightnessColor * 0.2f;
					tailBrakeColor += tailColor;
				}
				// Rounded to hundredths so that Update only rewrites the material when the red
				// value has changed.
				roundedEmission = Mathf.Round(tailBrakeColor.r * 100f) / 100f;
			}
		}

		private void Update()
		{
			// A zero fixed time step stops the update.
			if (!inited || car.Driver == null || Time.fixedDeltaTime == 0f)
			{
				return;
			}
			if (!isSet)
			{
				SetLight();
			}
			if (currentEmission != roundedEmission)
			{
				((Renderer)redGlass).material.SetColor("_EmissionColor", tailBrakeColor);
				// E.g. red 1.5 with a maximum of 3 gives 1 * 1.5 * 0.5 = 0.75.
				float sourceIntensity = lightIntensity * 1.5f * (roundedEmission / maxEmissionValue);
				if (EnviroSky.instance != null && EnviroSky.instance.GameTime != null)
				{
					// Dimmed as solarTime rises: 0.2 keeps the full value, 1.0 gives 1 - 0.8 *
					// 1.25 = 0.
					sourceIntensity *= 1f - (EnviroSky.instance.GameTime.solarTime - 0.2f) * 1.25f;
				}
				// Right lamps of non-player cars are skipped because SetLight switched their light
				// off; the left lamp shines at 80%.
				if (car.Driver.isPlayer || (!car.Driver.isPlayer && isLeft))
				{
					lightsource.intensity = (car.Driver.isPlayer ? sourceIntensity : (sourceIntensity * 0.8f));
				}
				currentEmission = roundedEmission;
			}
		}

		/// <summary>
		/// The generator's ratio is used first, then the battery's; without either the draw is
		/// zero.
		/// </summary>
		private float CalculateBulbConsumption(float amper)
		{
			if (generator != null)
			{
				return amper * generator.ActualConsumptionRatio;
			}
			if (battery != null)
			{
				return amper * battery.ActualConsumptionRatio;
			}
			return 0f;
		}

		public override string GetDetailedInfo(string str)
		{
			string result = str;
			// Names containing "_HD" get the protector label in place of the text passed in.
			if (name.Contains("_HD"))
			{
				result = GetLabelForDetailedInfo("info.TailLight_protector");
			}
			return result;
		}
	}
}
