/*
 * Electric starter that, while on, raises motor rpm from battery current until the motor runs, a
 * timeout expires or the battery falls short. Each fixed step it reads car.oldFrame, computes draw
 * and power in CalculatePower and writes results to car.newFrame through UpdateFrame. Init must
 * find a Motor and a Battery, or the starter stays inert.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Starter : VComp
	{
		public AudioSource starterSFX;
		private AudioLowPassFilter lowPassFilter;
		public float power;
		public float rpm;

		public float starterSfxOwnVolume = 1f;
		private float sfxDampeningFactor = 0.4f;

		private Motor motor;
		private Battery battery;
		private List<VComp> list = new List<VComp>();
		private int curve = 90;
		private float otherConsumption = 0f;
		/// <summary>
		/// Seconds of cranking allowed; cancelStarterTime counts down from it.
		/// </summary>
		private float maxStartingTime = 5f;
		private float cancelStarterTime = 0f;
		private float speed = 0f;
		private bool isOn = false;
		/// <summary>
		/// Switching off resets the timeout; the setter mirrors the state into car.newFrame.
		/// </summary>
		public bool IsOn
		{
			get
			{
				return isOn;
			}
			set
			{
				isOn = value;

				if(car != null)
					car.newFrame.switchStarter = value;

				if(value == false)
					cancelStarterTime = maxStartingTime;
			}
		}
		private float actualPower = 0f;
		private float amp;

		public override void Init()
		{
			base.Init();

			curve = 90;
			isOn = false;

			if(inited)
			{
				if(starterSFX != null)
				{
					if(lowPassFilter == null)
					{
						lowPassFilter = starterSFX.gameObject.AddComponent<AudioLowPassFilter>();
						lowPassFilter.cutoffFrequency = 7000f;
					}
				}

				battery = (Battery)car.Get("Battery", "Root");
				motor = (Motor)car.Get("Motor", "Root");
				list = car.GetComponentsByType("Electric");
				if(motor == null || battery == null)
				{
					inited = false;
				}
			}

			cancelStarterTime = maxStartingTime;
		}
		
		void FixedUpdate() 
		{
            // When off, rpm and draw are zeroed and newFrame is not written.
            if(inited == false || isOn == false)
            {
				rpm = 0f;
				consumption = 0f;
                return;
            }

			var frame = car.oldFrame;
			float delta = Time.fixedDeltaTime;

			consumption = 0;
			otherConsumption = 0;

            if(frame.isRunningMotor == true)
            {
				IsOn = false;
				cancelStarterTime = maxStartingTime;
				UpdateFrame(car.newFrame);

				return;
			}

			// Cranking timed out: switch off and notify all components.
			if(cancelStarterTime < 0f)
			{
				isOn = false;
				cancelStarterTime = maxStartingTime;

				car.Event(UpdateCommand.Notify, 4f, 0, VComponent.All, SubSystem.None);
				car.Event(UpdateCommand.InternalCommand, 9f, 0, VComponent.All, SubSystem.None);
				UpdateFrame(car.newFrame);

				return;
			}
			else
			{
				cancelStarterTime -= Time.fixedDeltaTime;
			}

			// With the motor idling the starter follows motor rpm and wears with it: 800 rpm at a
			// 0.02 s step costs 0.0096 of modifier.
			if(frame.stateMotor == MotorState.Idle)
			{
				rpm = frame.rpmMotor;
				modifier -= frame.rpmMotor * 0.0006f * delta;
				UpdateFrame(car.newFrame);
				return;
			}

			motor.state = MotorState.Start;
			
			CalculatePower();

			// actualPower (0..1) adds up to 1800 rpm per second; 0.5 at a 0.02 s step adds 18 rpm.
			rpm = frame.rpmMotor + (actualPower * 1800f * delta);
			UpdateFrame(car.newFrame);
		}

		private void Update()
		{
			if(starterSFX == null)
			{
				return;
			}

			if(inited == false || Time.fixedDeltaTime == 0f || isOn == false)
			{
				if(starterSFX.isPlaying)
				{
					starterSFX.Stop();
				}
				return;
			}

			PlaySound(starterSFX, true, true);
		}
		
		private void UpdateFrame(VFrame frame)
		{
			frame.powerStarter = actualPower;
			frame.amperStarter = amp;
			frame.actualConsumptionStarter = consumption;
			frame.switchStarter = isOn;
			frame.modifierStarter = modifier;
			frame.rpmStarter = rpm;
			frame.stateMotor = motor.state;
		}

		private void PlaySound(AudioSource sfx, bool play = true, bool loop = true)
		{
			if(sfx != null)
			{
				if(lowPassFilter != null)
				{
					lowPassFilter.enabled = car.cockpitCam;
				}

				float df = car.cockpitCam ? sfxDampeningFactor : 1f;

				if(play == true)
				{
					if(sfx.isPlaying == false)
					{
						sfx.loop = loop;
						sfx.Play();
					}

					if(sfx.isPlaying)
					{
						sfx.volume = VComp.sfxVolume * opponentSFXDampeningVolume * df;
						// Pitch rises slightly with rpm, e.g. 3000 of 6000 max gives 1.25.
						sfx.pitch = Mathf.Max(1.2f + 0.1f * (rpm / motor.MaxRPM), 0.2f);
					}
				}
				else
				{
					if(sfx.isPlaying == false)
						sfx.Stop();
				}
			}
		}

		private void CalculatePower()
		{
			// curve steps to 360 and wraps to 0; its sine, scaled to 0..1, makes the draw
			// fluctuate.
			curve = curve < 360 ? curve + 1 : 0;
			float cc = (Mathf.Sin((float)curve) + 1f) / 2f;

			// Draw stays within half to all of requiredAmper, e.g. 100..200 for 200; below 0.7
			// modifier it grows, so at 0.5 a draw of 200 becomes 300.
			amp = Mathf.Clamp(requiredAmper * cc, requiredAmper / 2f, requiredAmper);

			if(modifier < 0.7f)
			{
				amp += amp *(1f-modifier);
			}

			foreach(var element in list)
			{
				if(element.consumption > 0)
				{
					otherConsumption += element.consumption;
				}
			}

			float modif = 1f;
			var frame = car.oldFrame;

			// If the battery covers the draw, power scales with condition; a starter at or below
			// maxDamage draws but gives no power, and a short battery drains fully for no power.
			if(frame.amperBattery - otherConsumption - amp > 0)
			{
				if(amp < frame.amperBattery - otherConsumption)
				{
					consumption = amp;
					modif = modifier;
				}
				else
				{
					consumption = (frame.amperBattery - otherConsumption / 2);
					modif = modifier * consumption / amp;
				}
				if(modifier <= maxDamage)
				{
					consumption = amp;
					modif = 0f;
					rpm = 0f;
				}
			}
			else
			{
				consumption = frame.amperBattery;
				modif = 0f;
				rpm = 0f;
			}

			// Lerp clamps its factor, so displacement 2000 gives a divisor of 100, and power 50 at
			// full condition yields 0.5.
			float divCoef = Mathf.Lerp(0, 500, (float)motor.displacement / 10000f);

			actualPower = Mathf.Clamp(modif * power / divCoef, 0f, 1f);
		}

        public override void SetProp(VProp newProp) 
        {
			try
			{
				base.SetProp(newProp);
			}
			catch { }
        }

        public override VProp GetProp() 
        {
            return base.GetProp();
        }
		
		public override void OnSFXVolumeChanged(float volume)
		{
			if(starterSFX != null)
			{
				starterSFX.volume = volume * starterSfxOwnVolume;
			}
		}
		
		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[mass]", string.Format("{0:F1}", mass));
			str = str.Replace("[power]", string.Format("{0:F1}", power));
			return str;
		}

		private void OnDestroy()
		{
			if(list != null)
			{
				list.Clear();
				list = null;
			}
		}
	}
}
