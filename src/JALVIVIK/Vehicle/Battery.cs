/*
 * Simulates a car battery each fixed step: current follows charge level and wear, voltage follows
 * current, and the results go into car.newFrame. Without a generator the battery feeds the car's
 * electric components and drains by their demand. With one, the generator's ChargeRate charges or
 * drains it instead. Charge level is saved and restored through the prop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Battery : VComp
	{
		[SerializeField]
		float fullchargetime = (60 * 60) * 6;
		[SerializeField]
		float chargeLevel = 1f;
		[SerializeField]
		float maxAmper = 650f;
		[SerializeField]
		float currentAmper = 650f;
		float volt = 13.5f;
		[SerializeField]
		float ah = 55f;

		float voltage = 12f;
        public float ChargeLevel { get { return chargeLevel; } set { chargeLevel = value; } }
        public float MaxAmper { get { return maxAmper; } set { maxAmper = value; } }
        public float CurrentAmper { get { return currentAmper; } set { currentAmper = value; } }
        public float ActualConsumptionRatio { get { return actualConsumptionRatio; } }
        public float Volt { get { return volt; } set { volt = value; } }
        public float Ah { get { return ah; } set { ah = value; } }

        List<VComp> list = new List<VComp>();
        Generator generator;
        float actualConsumptionRatio;
        VTimer timer;

        public override void Init()
        {
            base.Init();

            if (inited)
            {
                generator = (Generator)car.Get("Generator", "Root");
                list = car.GetComponentsByType("Electric");
                timer = new VTimer(100);
                // Writing the frame here gives it battery values before the first fixed step.
                UpdateFrame(car.newFrame);
            }
        }

        private void FixedUpdate()
		{
            if (!inited)
				return;

            // Each tick slowly wears the modifier; current is then maxAmper × chargeLevel ×
            // modifier and voltage spans 9 to 13, e.g. 650 A at half charge gives 325 A and 11 V.
            if (timer.Tick())
            {
                // Permanent discharge
                if (modifier > 0.1f)
                {
                    modifier -= (0.000000001f) * Time.fixedDeltaTime * 60;
                }
            }

            // Amper from charge level
            currentAmper = maxAmper * chargeLevel * modifier;
            // Volt
            volt = 9 + ((currentAmper / maxAmper) * 4);

            // no generator
            if ((generator == null))
			{
				// Demand is met only up to the available current and drains the charge
				// accordingly.
				CalculateConsumptionRatio();

				UpdateFrame(car.newFrame);
				return;
			}

			float deltaTime = 0.03333333f;

			// Generator output adds up to 5 V when ChargeRate equals its MaxAmper.
			volt += generator.ChargeRate / generator.MaxAmper * 5f;

			// Charging
			if ((generator.ChargeRate > 0) && (chargeLevel < 1f))
			{
				// Charging uses a fixed 1/30 s step and slows near full: at half charge,
				// ChargeRate equal to MaxAmper and modifier 1, each step adds about 7.7e-7.
				chargeLevel += modifier * (generator.ChargeRate * (1f - chargeLevel) / generator.MaxAmper) * (deltaTime / fullchargetime);
			}
			// Discharging
			else if ((generator.ChargeRate < 0) && (chargeLevel > 0))
			{
				// A negative ChargeRate drains by its size over ah, e.g. -10 with 55 Ah removes
				// about 3.0e-6 per step.
				chargeLevel -= -1 * generator.ChargeRate / ah * (deltaTime / 2000);
			}

			UpdateFrame(car.newFrame);
		}

		void UpdateFrame(VFrame frame)
		{
			frame.actualConsumptionBattery = actualConsumptionRatio;
			frame.levelBattery = chargeLevel;
			frame.amperBattery = currentAmper;
		}

		void CalculateConsumptionRatio()
		{
			float required = 0f;

			foreach (VComp comp in list)
			{
				if (comp.consumption > 0f)
				{
					// The starter's draw comes from its Starter component rather than
					// requiredAmper.
					if (comp.Id != VComponent.Starter)
						required += comp.requiredAmper; // take the consumption from the VComponent
					else
					{
						Starter st = comp.GetComponent<Starter>();

						required += st.consumption; // take the consumption from the component
					}
				}
			}

			// The ratio is the share of demand the battery can supply, e.g. 325 A against 650 A
			// required gives 0.5; the drain is then scaled by it.
			actualConsumptionRatio = Mathf.Clamp01(currentAmper / required);
			chargeLevel -= required * actualConsumptionRatio / ah * (0.01f / 600f);
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);

				chargeLevel = newProp.GetFloat("chargeLevel", chargeLevel);
			}
			catch
			{ }
		}

		public override VProp GetProp()
		{
			VProp p = base.GetProp();

			p.SetFloat("chargeLevel", chargeLevel);

			return p;
		}

		public override string GetDetailedInfo(string str)
		{
			// Shows the nominal voltage field, not the simulated volt.
			str = str.Replace("[volt]", string.Format("{0:F0}", voltage));
			str = str.Replace("[ah]", string.Format("{0:F0}", ah));
			str = str.Replace("[maxamp]", string.Format("{0:F0}", maxAmper));

			return str;
		}

		void OnDestroy()
		{
			if (list != null)
			{
				list.Clear();
				list = null;
			}

			timer = null;
			generator = null;
		}
	}
}
