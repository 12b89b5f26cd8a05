/*
 * Holds seven fuse flags (head, tail, brake and reverse lights, horn, fan and dash), all starting
 * intact, which other components such as the fan check before working. InternalState sets every
 * flag from a damage value and reports the intact fraction. SetProp and GetProp load and save each
 * flag under its own key, and GetDetailedInfo shows each one as a localised good or burnt label.
 */
using UnityEngine;
using System;
using JALVIVIK.Utility;

namespace JALVIVIK.Vehicle
{
	public class Fusebox : VComp {
		private bool
			headLightFuse = true,
			tailLightFuse = true,
			brakeLightFuse = true,
			reverseLightFuse = true,
			hornFuse = true,
			fanFuse = true,
			dashFuse = true;

		public bool HeadLightFuse { get { return headLightFuse; } set { headLightFuse = value; } }
		public bool TailLightFuse { get { return tailLightFuse; } set { tailLightFuse = value; } }
		public bool BrakeLightFuse { get { return brakeLightFuse; } set { brakeLightFuse = value; } }
		public bool ReverseLightFuse { get { return reverseLightFuse; } set { reverseLightFuse = value; } }
		public bool HornFuse { get { return hornFuse; } set { hornFuse = value; } }
		public bool FanFuse { get { return fanFuse; } set { fanFuse = value; } }
		public bool DashFuse { get { return dashFuse; } set { dashFuse = value; } }

		public override void Init ()
		{
			base.Init ();
		}

		public override float InternalState (float value = -1)
		{
			// A value of -1 or below only queries. Any higher value sets every fuse together,
			// intact only when it exceeds maxRepairDamage + 0.1: with maxRepairDamage 0.3, 0.5
			// keeps them and 0.35 burns them all.
			if(value > -1) {
				bool good = value > maxRepairDamage + 0.1f;
				HeadLightFuse = good;
				TailLightFuse = good;
				BrakeLightFuse = good;
				ReverseLightFuse = good;
				HornFuse = good;
				FanFuse = good;
				DashFuse = good;
			}

			float i = 0;
			i += HeadLightFuse ? 1 : 0;
			i += TailLightFuse ? 1 : 0;
			i += BrakeLightFuse ? 1 : 0;
			i += ReverseLightFuse ? 1 : 0;
			i += HornFuse ? 1 : 0;
			i += FanFuse ? 1 : 0;
			i += DashFuse ? 1 : 0;

			// Returns the intact share, so 5 of 7 gives about 0.714 and all burnt gives 0.
			return i > 0 ? i / 7 : 0;
		}

		public override void SetProp (VProp newProp)
		{
			try {
				base.SetProp(newProp);
				// The current flag is passed as each key's default value.
				HeadLightFuse = newProp.GetBool("headLightFuse", HeadLightFuse);
				TailLightFuse = newProp.GetBool("tailLightFuse", TailLightFuse);
				BrakeLightFuse = newProp.GetBool("brakeLightFuse", BrakeLightFuse);
				ReverseLightFuse = newProp.GetBool("reverseLightFuse", ReverseLightFuse);
				HornFuse = newProp.GetBool("hornFuse", HornFuse);
				FanFuse = newProp.GetBool("fanFuse", FanFuse);
				DashFuse = newProp.GetBool("dashFuse", DashFuse);
			} catch { }
		}

		public override VProp GetProp () {
			VProp p = base.GetProp ();
			p.SetBool("headLightFuse", HeadLightFuse);
			p.SetBool("tailLightFuse", TailLightFuse);
			p.SetBool("brakeLightFuse", BrakeLightFuse);
			p.SetBool("reverseLightFuse", ReverseLightFuse);
			p.SetBool("hornFuse", HornFuse);
			p.SetBool("fanFuse", FanFuse);
			p.SetBool("dashFuse", DashFuse);
			return p;
		}
		
		public override string GetDetailedInfo(string str) {
			string good = GetLabelForDetailedInfo("misc.good");
			string burnt = GetLabelForDetailedInfo("misc.burnt");
			str = str.Replace("[headLightFuse]", HeadLightFuse ? good : burnt);
			str = str.Replace("[tailLightFuse]", TailLightFuse ? good : burnt);
			str = str.Replace("[brakeLightFuse]", BrakeLightFuse ? good : burnt);
			str = str.Replace("[reverseLightFuse]", ReverseLightFuse ? good : burnt);
			str = str.Replace("[hornFuse]", HornFuse ? good : burnt);
			str = str.Replace("[fanFuse]", FanFuse ? good : burnt);
			str = str.Replace("[dashFuse]", DashFuse ? good : burnt);

			return str;
		}
	}
}
