using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Water : VComp
	{
		/// <summary>
		/// Coolant amount also sets mass. Temperature is kept within MIN_TEMP..MAX_TEMP.
		/// </summary>
		public float temperature = MIN_TEMP;
		public  const float MIN_TEMP = 40.0f;
		public  const float MAX_TEMP = 150.0f;

		// Relationship between RPM and temperature
		//
		// Ports:
		// - Hoses IN

		[SerializeField]
		private float amount;
		public float Amount
		{
			get {
				return amount;
			}
			set {
				// Without a radiator, assignments are ignored.
				if (radiator!=null)
				{
					// NaNs happen. They shouldn't, but they do.
					if (float.IsNaN(amount))
					{
						amount = maxAmount;
					}
					amount = Mathf.Clamp(value, 0f, maxAmount);
					mass = amount;
				}
			}
		}
		public float maxAmount;

		Motor motor;
		Radiator radiator;
		Thermostat thermostat;

		public override void Init()
		{
			base.Init();

			if (inited)
			{
				motor = (Motor)car.Get("Motor", "Root");
				radiator = (Radiator)car.Get("Radiator", "Root");
				thermostat = (Thermostat)car.Get("Thermostat", "Root");
			}
			temperature = Mathf.Clamp(temperature, MIN_TEMP, MAX_TEMP);
			// You can only have water if you have a radiator to cool it down. Otherwise, it evaporates.
			if (radiator==null && amount>0)
			{
				amount = 0;
			}
			mass = amount;

			// Without a motor, FixedUpdate just holds MIN_TEMP.
			if (motor == null) inited = false;
		}

		public override void Reset(VProp newProp)
		{
			temperature = MIN_TEMP;
			mass = amount;

			base.Reset(newProp);
		}

		void FixedUpdate()
		{
			if (!inited) { temperature = MIN_TEMP; return; }

			float deltaTime = Time.fixedDeltaTime;
			if (amount <= 0f)
			{
				amount = 0;
     			// If there's no water, it cools down quickly to temperature (40 yay)
     			if (temperature>MIN_TEMP) {
     				temperature -= 0.1f * deltaTime;
     				temperature = Mathf.Clamp(temperature, MIN_TEMP, MAX_TEMP);
     			}
				if (mass != 0)
				{
					mass = 0;
					car.SetWeight(true);
				}
			}
			else
			{
				// Update car's mass
				if (mass > amount+1 || mass < amount-1)
				{
					mass = amount;
					car.SetWeight(true);
				}

				// Mixing motor and water temperatures by weight
				///////////////////////////////////////////////////////////////////
				if (amount>0)
				{
					// The motor weighs 1 against water weight amount. For example, motor 100 and
					// water 60 with amount 9 give 64.
					float reachingTemp = (motor.temperature + (temperature*amount)) / (amount+1);
					float reachingSpeed = 1f;
					temperature = Mathf.Lerp(temperature, reachingTemp, deltaTime * reachingSpeed);
				}

				// HOT WATER EVAPORATES AND IS LOST
				///////////////////////////////////////////////////////////////////
				if (temperature >= MAX_TEMP && amount > 0)
				{
					// Loss is inversely proportional to amount; amount 2 loses 0.005 per second.
					amount -= 0.01f / amount * deltaTime;
					if (amount<0) amount = 0;
				}

				// RADIATOR INFLUENCE OVER THERMOSTAT
				///////////////////////////////////////////////////////////////////
				if (radiator != null && amount > 0)
				{
					if (thermostat == null || (thermostat!=null&&thermostat.SwitchedOn))
					{
						// The cooler the radiator is, the more water is cooled down.
						float rad_temp = Mathf.Lerp(temperature, radiator.temperature, (amount/maxAmount) * (motor.RPM/motor.MaxRPM));
						temperature = Mathf.Lerp(temperature, rad_temp, deltaTime);
					}
				}
				temperature = Mathf.Clamp(temperature, MIN_TEMP, MAX_TEMP);
			}
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
			base.SetProp(newProp);
			// Any exception is swallowed, and amount then keeps its previous value.
			amount = newProp.GetFloat("amount", amount);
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
			// Exact equality, so any coolant loss at all marks the part not good.
			return base.IsGood() && amount==maxAmount;
		}

		void OnDestroy()
		{
			motor = null;
			radiator = null;
			thermostat = null;
		}

	}
}
