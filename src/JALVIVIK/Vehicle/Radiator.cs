/*
 * Simulates a radiator. Init finds the water, pump, thermostat, fan and a front race light, and it
 * needs Water to run. Each fixed step blends the radiator temperature with the coolant while the
 * thermostat allows it, then cools toward ambient by speed, fan, pump, damage and the race light's
 * remaining cooling effect. A badly damaged radiator leaks coolant on a 100 ms timer. Update shows
 * steam particles and sound while the coolant is above boilingTemperature.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Radiator : VComp
	{
		public ParticleSystem steam;

		public AudioSource steamSFX;

		public float steamSfxOwnVolume = 0.5f;

		private AudioLowPassFilter lowPassFilter;

		private float sfxDampeningFactor = 0.27f;

		private const float coolingTime = 0.3f;

		public float coolingFactor = 1f;

		[SerializeField]
		private float boilingTemperature = 115f;

		private float optimalTemperatureOffset = 60f;

		public float temperature = 40f;

		private Water water;

		private WaterPump pump;

		private Thermostat thermostat;

		private Fan fan;

		private RaceLight raceLight;

		private VTimer timer;

		public override void Init()
		{
			base.Init();
			timer = new VTimer(100);
			if (inited)
			{
				if (steamSFX != null && lowPassFilter == null)
				{
					lowPassFilter = steamSFX.gameObject.AddComponent<AudioLowPassFilter>();
					// The 7000 Hz cutoff muffles the steam only when Update enables the filter in
					// the cockpit view.
					lowPassFilter.cutoffFrequency = 7000f;
				}
				water = (Water)base.car.Get("Water", "Root");
				pump = (WaterPump)base.car.Get("WaterPump", "Root");
				thermostat = (Thermostat)base.car.Get("Thermostat", "Root");
				fan = (Fan)base.car.Get("Fan", "Root");
				if (base.car != null)
				{
					System.Collections.Generic.List<VComp> parts = base.car.parts;
					foreach (VComp vComp in parts)
					{
						// If several front race lights exist, the last one in the parts list is
						// used.
						if (vComp.Id == VComponent.RaceLight && vComp.mountPosition == MountPosition.Front)
						{
							raceLight = (RaceLight)vComp;
						}
					}
				}
				if (water == null)
				{
					inited = false;
				}
			}
			// Reset runs even when uninited, so the temperature always starts at the ambient air
			// temperature.
			Reset();
		}

		public override void Reset(VProp newProp = null)
		{
			temperature = VFactory.envAirTemperature;
			base.Reset(newProp);
		}

		private void Update()
		{
			if (inited && Time.fixedDeltaTime > 0f && water.temperature > boilingTemperature && water.Amount > 0f)
			{
				if (lowPassFilter != null)
				{
					lowPassFilter.enabled = base.car.cockpitCam;
				}
				float cockpitDampening = (base.car.cockpitCam ? sfxDampeningFactor : 1f);
				if (!steam.isPlaying)
				{
					steam.Play();
				}
				if (!steamSFX.isPlaying)
				{
					steamSFX.Play();
				}
				// The value is 0 at boiling and 1 at 150. For example, 132.5 against 115 gives
				// 0.5.
				float boilIntensity = (water.temperature - boilingTemperature) / (150f - boilingTemperature);
				ParticleSystem.MainModule main = steam.main;
				main.startLifetime = 3f + 3f * boilIntensity;
				steamSFX.volume = VComp.sfxVolume * opponentSFXDampeningVolume * boilIntensity * 0.7f * steamSfxOwnVolume * cockpitDampening;
				steamSFX.pitch = 1f + boilIntensity;
				ParticleSystem.EmissionModule emission = steam.emission;
				ParticleSystem.MinMaxCurve rateOverTime = emission.rateOverTime;
				// Above speed 4 the rate follows speed, so 72 gives 72/3.6*20 = 400. Otherwise the
				// rate is 150. Min is set equal to max for a constant rate.
				rateOverTime.constantMax = ((base.car.speed > 4f) ? (base.car.speed / 3.6f * 20f) : 150f);
				rateOverTime.constantMin = rateOverTime.constantMax;
				emission.rateOverTime = rateOverTime;
				main.startSize = 1.5f + base.car.speed / 100f;
				// Steam opacity rises from 0.3 to 1 with boil intensity.
				main.startColor = new Color(1f, 1f, 1f, 0.3f + boilIntensity * 0.7f);
			}
			else
			{
				if (steam.isPlaying)
				{
					steam.Stop();
				}
				if (steamSFX.isPlaying)
				{
					steamSFX.Stop();
				}
			}
		}

		private void FixedUpdate()
		{
			if (!inited)
			{
				return;
			}
			float fixedDeltaTime = Time.fixedDeltaTime;
			// Example: 80 degrees with 20 ambient and a 60 offset gives a potential of 1.
			float coolingPotential = (temperature - VFactory.envAirTemperature) / optimalTemperatureOffset;
			if (pump != null)
			{
				coolingPotential *= pump.PumpingEffect;
			}
			else
			{
				// With no pump, the radiator simply mirrors the water temperature and does no
				// cooling.
				temperature = water.temperature;
				return;
			}
			if (fan != null)
			{
				coolingPotential *= fan.coolingFactor;
			}
			if (thermostat == null || (thermostat != null && thermostat.SwitchedOn))
			{
				float waterFillRatio = water.Amount / water.maxAmount;
				// At a full fill ratio this is the midpoint. For example, 60 and 90 give 75.
				temperature = (temperature + waterFillRatio * water.temperature) / (waterFillRatio + 1f);
			}
			// The airflow factor ranges from 0.2 up to 1, reaching 1 at a speed of 100.
			float airflowFactor = Mathf.Clamp(base.car.speed / 100f, 0.2f, 1f);
			float effectiveCoolingFactor = coolingFactor * ((raceLight != null) ? raceLight.remainingRadiatorCoolingEffect : 1f);
			// Example: 80 degrees, 20 ambient and a factor of 1 give a target of (240+20)/4 = 65,
			// approached by airflow*modifier*dt of the gap per step.
			temperature = Mathf.Lerp(temperature, (temperature * 3f + VFactory.envAirTemperature * effectiveCoolingFactor) / (3f + effectiveCoolingFactor), airflowFactor * modifier * fixedDeltaTime);
			if (modifier > maxDamage)
			{
				float temperatureDropRate = modifier * coolingPotential * effectiveCoolingFactor;
				// Airflow can at most double the active cooling.
				temperatureDropRate += temperatureDropRate * airflowFactor;
				temperature -= temperatureDropRate * fixedDeltaTime;
			}
			// The radiator can never be colder than ambient or hotter than 150.
			temperature = Mathf.Clamp(temperature, VFactory.envAirTemperature, 150f);
			// A leak happens only near maxDamage with the water more than half full. For example,
			// modifier 0.2 at 5000 RPM drains 0.024 per tick, never below 0.5.
			if (timer.Tick() && modifier <= maxDamage + 0.1f && water.Amount > water.maxAmount * 0.5f)
			{
				water.Amount -= (1f - modifier) * (base.car.RPM / 5000f) * 0.03f;
				if (water.Amount < 0.5f)
				{
					water.Amount = 0.5f;
				}
			}
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
			}
			catch
			{
			}
		}

		public override VProp GetProp()
		{
			return base.GetProp();
		}

		public override void OnSFXVolumeChanged(float volume)
		{
			if (steamSFX != null)
			{
				// This volume skips the boil scaling, which Update reapplies on the next frame
				// while boiling.
				steamSFX.volume = volume * steamSfxOwnVolume;
			}
		}

		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[mass]", string.Format("{0:F1}", mass));
			str = str.Replace("[coolingeffect]", string.Format("{0:F1}", coolingFactor));
			return str;
		}

		private void OnDestroy()
		{
			timer = null;
			water = null;
			pump = null;
			thermostat = null;
			fan = null;
			raceLight = null;
		}
	}
}
