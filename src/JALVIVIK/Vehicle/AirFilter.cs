/*
 * Scales the engine's air flow by how worn this filter is. Each fixed step it multiplies the flow
 * already in the car's new frame by damageCurve evaluated at the wear modifier, and that modifier
 * drops slowly while the motor turns. Init needs a carburetor on Root, otherwise the filter stays
 * inactive; compatibility checks accept carburetors only.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class AirFilter : VComp
	{
		public bool forV;
		public float performanceRate = 1f;
		public float cfm = 1000f;
		public float airFlow;
		public AnimationCurve damageCurve;
        VTimer timer;
        Carburetor carburetor;
        float maxFlow;

        public override void Init()
		{
			base.Init();

			if (inited)
			{
                timer = new VTimer(2000);
                carburetor = (Carburetor)car.Get("Carburetor", "Root");
                if (carburetor == null)
                {
                    // Without a carburetor the filter marks itself uninitialised, so FixedUpdate
                    // exits at once.
                    inited = false;
                    return;
                }
            }
		}

		private void FixedUpdate()
		{
			if (!inited)
				return;

            if (timer.Tick())
            {
                if (car.oldFrame.rpmMotor > 0 && modifier > 0.1f)
                {
                    // Wear grows with rpm: at 3000 rpm and a 0.02 s fixed step the modifier falls
                    // by about 0.0011 per timer tick.
                    modifier -= (car.oldFrame.rpmMotor * 0.0000003f) * Time.fixedDeltaTime * 60;
                }
            }
            airFlow = car.newFrame.airFlow * damageCurve.Evaluate(modifier);            
            car.newFrame.airFlow = airFlow;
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

		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[enginetype]", GetLabelForDetailedInfo($"enginetype.{(forV ? "v" : "inline")}"));
			str = str.Replace("[performance]", performanceRate == 1 ? "-" : string.Format("{0:F0}%", (performanceRate - 1) * 100));
			str = str.Replace("[cfm]", string.Format("{0:F1}", cfm));
			return str;
		}

		protected override Compatibility InternalCheckCompatibility(VComp comp)
		{
			if (comp.Id == VComponent.Carburetor)
			{
				Carburetor cb = (Carburetor)comp;

				// A V-type filter fits only V6 or V8 carburetors; an inline filter accepts any
				// carburetor.
				if (forV && (cb.distribution != Motor.Distributions.V6 && cb.distribution != Motor.Distributions.V8))
					return Compatibility.Distribution;

				return Compatibility.Compatible;
			}

			return Compatibility.Incompatible;
		}

        void OnDestroy()
        {
            timer = null;
        }
    }
}
