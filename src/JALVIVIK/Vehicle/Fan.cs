/*
 * Simulates an electric cooling fan. FixedUpdate switches it on and off from coolant temperature
 * with a hysteresis band and sets its current draw and cooling factor. Update derives the fan
 * sound and shaft spin from that state. Init caches the car's Water, Generator, Battery and
 * Fusebox, and leaves the fan un-inited without water or without any power source.
 */
using UnityEngine;
using System;

namespace JALVIVIK.Vehicle
{
	public class Fan : VComp
	{
		public Transform[] fanShafts;
		public AudioSource fanSFX;
		public float fanSFX_OwnVolume = 0.05f;
		private AudioLowPassFilter lowPassFilter;

		[HideInInspector]
		public float coolingFactor;

		public float fanMaxPitch = 3f;

		private float sfxDampeningFactor = 0.15f;

		[SerializeField]
		private float coolingEffect = 1.0f;
		public float CoolingEffect { get { return coolingEffect; } set { coolingEffect = value; } }

		[SerializeField]
		private float switchOnTemp = 93f;
		public float SwitchOnTemp { get { return switchOnTemp; } set { switchOnTemp = value; } }

		[SerializeField]
		private float switchOffTemp = 88f;
		public float SwitchOffTemp { get { return switchOffTemp; } set { switchOffTemp = value; } }


		private bool switchedOn;
		public bool SwitchedOn {
			get { return switchedOn; }
		}

		private Water water;
		private Generator generator;
		private Battery battery;
		private Fusebox fusebox;

		public override void Init() {
			base.Init();
			if(fanSFX != null) {
				if(lowPassFilter == null) {
					lowPassFilter = fanSFX.gameObject.AddComponent<AudioLowPassFilter>();
					lowPassFilter.cutoffFrequency = 4000f;
				}
			}
			if(inited) {
				water = (Water)car.Get("Water", "Root");
				generator = (Generator)car.Get("Generator", "Root");
				battery = (Battery)car.Get("Battery", "Root");
				fusebox = (Fusebox)car.Get("Fusebox", "Root");
				if(water == null || (battery == null && generator == null)) {
					inited = false;
				}
			}
		}

		private void FixedUpdate() {
			if(!inited) {
				return;
			}
			// A stopped fan starts only above switchOnTemp, and a running one keeps going until
			// the water falls to switchOffTemp. With 93 and 88, water at 90 keeps a running fan on
			// but never starts a stopped one. A missing fusebox or a blown fan fuse holds it off.
			if(((switchOnTemp < water.temperature && consumption == 0)
				|| (switchOffTemp < water.temperature && consumption > 0)) && fusebox != null && fusebox.FanFuse) {
				if(generator != null) {
					// The generator is preferred over the battery, and both the draw and the
					// cooling scale with its ActualConsumptionRatio.
					consumption = requiredAmper * generator.ActualConsumptionRatio;
					coolingFactor = modifier * coolingEffect * generator.ActualConsumptionRatio;
				} else if(battery != null) { 
					consumption = requiredAmper * battery.ActualConsumptionRatio;
					coolingFactor = modifier * coolingEffect * battery.ActualConsumptionRatio;
				}
				switchedOn = true;
			} else {
				coolingFactor = 1f;
				consumption = 0;
				switchedOn = false;
			}
		}

		void Update() {
			if(!inited || fanSFX == null)
				return;

			if(lowPassFilter != null) {
				lowPassFilter.enabled = car.cockpitCam;
			}

			if(!inited || Time.fixedDeltaTime == 0) {
				if(fanSFX.isPlaying) {
					fanSFX.Stop();
					return;
				}
			}
			float dampeningFactor = car.cockpitCam ? sfxDampeningFactor : 1f;
			if(opponentSFXDampeningVolume != 1f) {
				// Opponent dampening adds a further factor of that value times 0.3. For example,
				// 0.5 multiplies the volume by another 0.15.
				dampeningFactor *= opponentSFXDampeningVolume * 0.3f;
			}
			if(switchedOn) {
				fanSFX.volume = fanSFX_OwnVolume * SFXVolume * dampeningFactor;
				if(!fanSFX.isPlaying) {
					fanSFX.Play();
					// A fresh start begins one unit below full pitch (2 by default) and then eases
					// 5% of the remaining gap toward fanMaxPitch each frame.
					fanSFX.pitch = fanMaxPitch - 1f;
				}
				fanSFX.pitch = Mathf.Lerp(fanSFX.pitch, fanMaxPitch, 0.05f);
			} else if(fanSFX.isPlaying) {
				fanSFX.volume = fanSFX_OwnVolume * SFXVolume * (fanSFX.pitch / fanMaxPitch) * dampeningFactor;
				// Spin-down eases toward fanMaxPitch - 1 but stops the sound at fanMaxPitch - 0.9
				// (2.1 by default), which the easing reaches before its target.
				if(fanSFX.pitch <= fanMaxPitch - 0.9f) {
					fanSFX.Stop();
				} else {
					fanSFX.pitch = Mathf.Lerp(fanSFX.pitch, fanMaxPitch -1, 0.1f);
				}
			}
			// Fan shaft revolutions
			if(Visible3D && fanShafts.Length > 0 && consumption > 0) {
				// Drawing the full requiredAmper means 2000 rpm, that is 2000/60*360 = 12000
				// degrees per second, scaled by the fraction of current actually drawn.
				float deltaR = consumption / requiredAmper * 2000f / 60f * 360f * Time.deltaTime;
				for(int i=0; i< fanShafts.Length; i++) {
					if(fanShafts[i] != null && deltaR != 0) {
						fanShafts[i].Rotate(0f, 0f, deltaR);
					}
				}
			}
		}
		
		public override void OnSFXVolumeChanged(float volume)
		{
			if(fanSFX != null)
				fanSFX.volume = volume * fanSFX_OwnVolume;
		}
		
		public override string GetDetailedInfo(string str) {
			str = str.Replace("[coolingeffect]", string.Format( "{0:F1}", coolingEffect));
			return str;
		}
	}
}
