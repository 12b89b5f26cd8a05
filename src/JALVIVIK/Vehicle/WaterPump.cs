/*
 * Wears the pump from motor heat. While the motor is above damageTemp, each physics step lowers
 * modifier by temperature/damageTemp × 0.01 × the step time. PumpingEffect reads pumpCurve at that
 * modifier, or returns 0 until Init succeeds.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class WaterPump : VComp
	{
		// Ports:
		// - Water IN
		// - Water OUT
		const float heatDamage = 0.01f;

		[SerializeField]
		private float damageTemp = 150f;
		public AnimationCurve pumpCurve;

		public float PumpingEffect {
			get {
				if (inited) return pumpCurve.Evaluate(modifier);
				else return 0f;
			}
		}

		Motor motor;

		public override void Init()
		{
			base.Init();
			if (inited)
			{
				motor = (Motor)car.Get("Motor", "Root");
				if (motor == null) inited = false;
			}
		}

		void FixedUpdate()
		{
			if (!inited) return;

			float deltaTime = Time.fixedDeltaTime;
			if (motor.temperature > damageTemp && modifier > maxDamage)
			{
				modifier -= ((motor.temperature/damageTemp)*heatDamage*deltaTime);
			}
		}
	}
}
