/*
 * Decides whether the thermostat is open from the coolant temperature, and wears it down while the
 * motor overheats. Init finds Water and Motor and turns itself off if either is missing.
 * FixedUpdate then works out the opening temperature from wear each step, sets SwitchedOn and
 * lowers modifier above damageTemp.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Thermostat : VComp
	{
		[SerializeField]
		private float workingTemp = 85f;

		[SerializeField]
		private float damageTemp = 130f;

		private bool switchedOn;

		private float switchTemp;

		private const float heatDamage = 0.01f;

		private Water water;

		private Motor motor;

		public bool SwitchedOn => switchedOn;

		public float SwitchTemp
		{
			get
			{
				return switchTemp;
			}
			set
			{
				switchTemp = value;
			}
		}

		public override void Init()
		{
			base.Init();
			if (inited)
			{
				water = (Water)car.Get("Water", "Root");
				motor = (Motor)car.Get("Motor", "Root");
				if (water == null || motor == null)
				{
					inited = false;
				}
			}
		}

		private void FixedUpdate()
		{
			if (inited)
			{
				// At or below maxDamage it stays closed and takes no more heat damage.
				if (modifier <= maxDamage)
				{
					switchedOn = false;
					return;
				}
				float num = Time.fixedDeltaTime;
				// Wear raises the opening point; e.g. modifier 0.8 gives 85 + 0.5 * 85 * 0.2 =
				// 93.5.
				switchTemp = workingTemp + 0.5f * (workingTemp * (1f - modifier));
				if (water.temperature >= switchTemp)
				{
					switchedOn = true;
				}
				else
				{
					switchedOn = false;
				}
				if (motor.temperature > damageTemp && modifier > maxDamage)
				{
					// E.g. a motor at 143 loses 143 / 130 * 0.01 = 0.011 modifier per second.
					modifier -= motor.temperature / damageTemp * heatDamage * num;
				}
			}
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
				// Any exception from the base SetProp is swallowed, so this call never throws.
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

		public override string GetDetailedInfo(string str)
		{
			// Fills the placeholder with one decimal, e.g. "85.0".
			str = str.Replace("[workingtemp]", $"{workingTemp:F1}");
			return str;
		}
	}
}
