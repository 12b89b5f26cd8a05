using UnityEngine;

namespace JALVIVIK.Vehicle {
	/// <summary>
	/// The cover of a vehicle - for cosmetic damage and downforce.
	/// </summary>
	public class Cover : VCompPaintable {
		public enum CoverType { plastic, leather, metal, carbon }
		public CoverType type;
		public float downForce = 10f;
		private float maxDownForce = 800f;
		private float lift;

		#region public functions
		public override void Init() {
			base.Init();
			InitPaintMaterial();
		}

		void Update() {
			if(!inited) {
				return;
			}
			UpdateProceduralTextures();
		}

		void FixedUpdate() {
			if(!inited) {
				return;
			}
			// No downforce while parked or being towed.
			if(car.AiMode == AIMode.Parking || car.AiMode == AIMode.TowWait || car.AiMode == AIMode.Towed) {
				return;
			}
			// Downforce only applies at some speed, and modifier should maximise it..
			// Leather booster skins gives no downforce at all.
			if(type != CoverType.leather && car != null && inited && car.IsGrounded && downForce > 0f && !car.IsUpside && car.speed > VFactory.minAerodynamicSpeed) {
				// Apply physics..
				// downforce is basically opposite to lift force, which is based on.. similar factors as lift..
				lift = Mathf.Clamp(downForce * car.RigidBody.velocity.sqrMagnitude * modifier * VFactory.aerodynamicFactor, 0f, maxDownForce);
				// Applied at the cover's position, so a cover off the centre of mass also adds
				// torque.
				car.RigidBody.AddForceAtPosition(-lift * transform.up, transform.position);
			}
		}

		public override string GetDetailedInfo(string str) {
			str = str.Replace("[material]", GetLabelForDetailedInfo("material." + type.ToString()));
			return str;
		}
		#endregion
	}
}
