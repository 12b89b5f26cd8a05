/*
 * Recolours the particle systems on this object's direct children from the sky's solar time, once
 * on enable and then on each tick of timer. Each system's start colour range comes from the second
 * gradient pair evaluated at that time.
 */
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class TOD_Sandstorm:MonoBehaviour
	{
		public Gradient startGradient;
		public Gradient endGradient;
		public Gradient startGradient2;
		public Gradient endGradient2;

		List<ParticleSystem> particles = new List<ParticleSystem>();
		VTimer timer = new VTimer(120);
		TimeOfDayManager tod;

		void Awake()
		{
			tod = FindObjectOfType<TimeOfDayManager>();

			foreach (Transform child in transform)
			{	
				// Every direct child is expected to carry a ParticleSystem, since UpdateColor
				// reads each entry's main module.
				ParticleSystem particleSystem = child.GetComponent<ParticleSystem>();
				particles.Add(particleSystem);
			}
		}

		void OnEnable()
		{
			UpdateColor();
		}

		void Update()
		{
			if(timer.Tick())
			{
				UpdateColor();
			}
		}

		private void UpdateColor()
		{
			// Handle ambient intency, find the entire weather.. precipitation chance, etc...
			float time = EnviroSky.instance.GameTime.solarTime;
			float lunarTime = EnviroSky.instance.GameTime.lunarTime;
			float ambientIntensity = Mathf.Lerp(EnviroSky.instance.lightSettings.ambientIntensity.Evaluate(time), EnviroSky.instance.lightSettings.ambientIntensity.Evaluate(time) * 0.25f, lunarTime * (1.0f-time));
			ambientIntensity = 1f - ambientIntensity;
			ambientIntensity = time;

			float gametime = tod.time / 24f;
			foreach(ParticleSystem item in particles)
			{
				// Get current color
				ParticleSystem.MainModule particleMainModule = item.main;
				// MinMaxGradient is a struct, so the copy is changed and then assigned back
				// through the main module to take effect.
				ParticleSystem.MinMaxGradient startColor = item.main.startColor;
				startColor.colorMin = endGradient2.Evaluate(ambientIntensity);
				startColor.colorMax = startGradient2.Evaluate(ambientIntensity);
				particleMainModule.startColor = startColor;
			}
		}
	}
}
