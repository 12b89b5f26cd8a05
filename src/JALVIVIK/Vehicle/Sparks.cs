/*
 * Wears its modifier on timer ticks while the car's Motor temperature is 300 or more, and shows
 * its performance rate as a percentage.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Sparks : VComp
	{
		public float performanceRate = 1f;

		private Motor motor;
		private VTimer timer;

		public override void Init()
		{
			base.Init();

			timer = new VTimer(100);

			if(inited)
			{
				motor = (Motor)car.Get("Motor", "Root");
				if(motor == null)
					inited = false;
			}
		}

		void FixedUpdate()
		{
			if(inited == false) return;

			if(timer.Tick() && motor.temperature >= 300f)
			{
				modifier -= 0.06f * Time.fixedDeltaTime;
			}
		}

		public override string GetDetailedInfo(string str)
		{
			// A rate of 1.15 shows as 15%; exactly 1 shows a dash.
			str = str.Replace("[performance]", performanceRate == 1f ? "-" : string.Format("{0:F0}%", (performanceRate - 1f) * 100f));
			return str;
		}

		private void OnDestroy()
		{
			timer = null;
		}
	}
}
