/*
 * Simulates engine oil. Init looks up the motor and the oil filter, and the component stays
 * uninited without a motor. On each fixed step while the motor state is Idle, the oil temperature
 * is blended with the motor's. Pressure comes from the fill ratio, and quality and power come from
 * temperature, wear and viscosity. Oil is also consumed and the modifier worn. With no filter, the
 * oil is drained to zero.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Oil : VComp
	{
		public enum OilType
		{
			Normal,
			Sport,
			Racing
		}

		public const float MIN_TEMP = 40f;

		public const float MAX_TEMP = 300f;

		public OilType type;

		public AnimationCurve qualityCurve;

		public AnimationCurve pressureCurve;

		public float temperature = 40f;

		private float power = 1f;

		public float viscosity = 0.0015f;

		[SerializeField]
		private float amount = 5f;

		private float quality = 1f;

		private float pressure = 1f;

		private float massFactor = 1f;

		private float viscosityFactor = 1f;

		private OilFilter filter;

		private Motor motor;

		private VTimer amountTimer;

		private VTimer wearTimer;

		public float Power
		{
			get
			{
				return power;
			}
			set
			{
				power = value;
			}
		}

		/// <summary>
		/// The oil's quantity in litres (in float).
		/// </summary>
		public float Amount
		{
			get
			{
				return amount;
			}
			set
			{
				// Refilling from empty restores the modifier to 1, and emptying sets it to 0. The
				// value is clamped to [0, MaxAmount] and the mass follows it.
				if (amount == 0f && value > 0f)
				{
					modifier = 1f;
				}
				else if (value == 0f)
				{
					modifier = 0f;
				}
				else if (float.IsNaN(amount))
				{
					amount = MaxAmount;
				}
				amount = Mathf.Clamp(value, 0f, MaxAmount);
				mass = amount * massFactor;
			}
		}

		/// <summary>
		/// The calculated quality based on temperature and pressure.
		/// </summary>
		public float Quality
		{
			get
			{
				return quality;
			}
		}

		public float Pressure
		{
			get
			{
				return pressure;
			}
		}

		/// <summary>
		/// The maximum possible amount of oil for this motor. Isn't constant if you install another motor while having oil inside.
		/// </summary>
		public float MaxAmount
		{
			get
			{
				if (motor != null)
				{
					return motor.maxOilAmount;
				}
				// With no motor found, the capacity defaults to 5 litres.
				return 5f;
			}
		}

		private void Awake()
		{
		}

		public override void Init()
		{
			base.Init();
			if (inited)
			{
				filter = (OilFilter)base.car.Get("OilFilter", "Root");
				motor = (Motor)base.car.Get("Motor", "Root");
				mass = amount * massFactor;
				temperature = Mathf.Clamp(temperature, 40f, 300f);
				float minViscosity = 0.0005f;
				// Example: a viscosity of 0.0015 gives 1 - 0.001*100 = 0.9. Values at or below
				// 0.0005 give 1, and values of 0.0105 or more give 0.
				viscosityFactor = Mathf.Clamp01(1f - (viscosity - minViscosity) * 100f);
				if (motor == null)
				{
					inited = false;
				}
				amountTimer = new VTimer(100);
				wearTimer = new VTimer(1000);
			}
		}

		public override void Reset(VProp newProp = null)
		{
			temperature = 40f;
			base.Reset(newProp);
		}

		private void FixedUpdate()
		{
			if (!inited || motor.state != MotorState.Idle)
			{
				return;
			}
			if (filter == null)
			{
				if (amount > 0f)
				{
					amount = 0f;
					if (mass != 0f)
					{
						mass = 0f;
						base.car.SetWeight(true);
					}
				}
				return;
			}
			float oilMass = amount * massFactor;
			// Mass is only resynced, and the car weight recomputed, when it drifts more than 1
			// from amount*massFactor.
			if (mass > oilMass + 1f || mass < oilMass - 1f)
			{
				mass = oilMass;
				base.car.SetWeight(true);
			}
			// The motor's temperature weighs as one litre against the current amount. For example,
			// 5 L at 40 with the motor at 100 gives (100+200)/6 = 50.
			temperature = (motor.temperature + temperature * amount) / (amount + 1f);
			if (temperature < 40f)
			{
				temperature = 40f;
			}
			else if (temperature > 300f)
			{
				temperature = 300f;
			}
			// t is 1 up to 85 degrees and falls after that. For example, 170 gives 0.5.
			float t = Mathf.Clamp01(85f / temperature);
			pressure = pressureCurve.Evaluate(amount / MaxAmount);
			quality = qualityCurve.Evaluate((modifier + t + viscosityFactor) / 3f) * pressure;
			// Example: t 0.5 and modifier 1 give (1+1)/3 ≈ 0.67, and viscosityFactor 0.9 then
			// yields ≈ 0.6.
			power = (t * 2f + modifier) / 3f;
			power = Mathf.Clamp01(power * viscosityFactor);
			if (amount > 0f && motor.Wear < 0.9f && amountTimer.Tick())
			{
				// Consumption stops once motor wear reaches 0.9. Example: wear 0, 100 degrees and
				// half of max RPM burn 0.005 L per 100 ms tick.
				amount -= (1f - motor.Wear) * 0.0001f * temperature * (motor.RPM / motor.MaxRPM);
				if (amount < 0f)
				{
					amount = 0f;
				}
			}
			if (!wearTimer.Tick() || !(modifier > 0.1f))
			{
				return;
			}
			// At 85 degrees heatWear is 85, and it grows with the cube of temperature.
			float heatWear = temperature * temperature * temperature / 7225f;
			// A filter modifier of 1 cancels this wear entirely.
			modifier -= motor.RPM * (1f - filter.Modifier) * heatWear * 1E-07f;
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
				// A missing "amount" keeps the current value. Going through the setter clamps it
				// and adjusts the modifier.
				Amount = newProp.GetFloat("amount", amount);
			}
			catch
			{
			}
		}

		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			prop.SetFloat("amount", amount);
			return prop;
		}

		public override bool IsGood()
		{
			// The oil counts as good only when it is over 98% full, for example above 4.9 of 5 L.
			return base.IsGood() && amount > MaxAmount * 0.98f;
		}

		private void OnDestroy()
		{
			amountTimer = null;
			wearTimer = null;
			filter = null;
			motor = null;
		}
	}
}
