using UnityEngine;
#pragma warning disable 0649

namespace JALVIVIK.Vehicle {
	/// <summary>
	/// Simple compoment tp allow cosmetic damage for bumpers.
	/// </summary>
	public class Bumper : VComp {
		#region static methods
		#endregion

		#region vars

		public float height = 0.2f;
		public bool isFront;

		public bool applyDownForce = true;

		#endregion

		#region public and private methods
		/// <summary>
		/// No lookups are needed; everything comes from base.Init.
		/// </summary>
		public override void Init() {
			base.Init();
			// all required to be inited already;
		}
		public override void SetProp(VProp newProp) {
			
			// Errors from the base are swallowed, so a bad prop leaves the current values in
			// place.
			try {
				base.SetProp(newProp);
			} catch {
			}
		}

		public override VProp GetProp() {
			return base.GetProp();
		}

		public override string GetDetailedInfo(string str) {
			str = str.Replace("[mass]", string.Format("{0:F1}", mass));
			return str;
		}
		#endregion
	}
}
