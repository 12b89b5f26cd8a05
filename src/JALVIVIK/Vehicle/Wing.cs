/*
 * Pushes the car down at the wing's position with force downForce × modifier × aerodynamicFactor ×
 * speed², clamped to 0–300. It does this only when grounded, upright, above the minimum
 * aerodynamic speed and outside parking and tow modes.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Wing : VCompPaintable
	{
		// Provides downforce

		public bool applyDownForce = true;
		public float downForce = 10f;
		private float maxDownForce = 300f;
		private float lift;

		public override void Init()
		{
			base.Init();
			InitPaintMaterial();
		}

		void Update()
		{
			if (!inited) return;
			UpdateProceduralTextures();
		}

		void FixedUpdate()
		{
			if (!inited) return;

			// Add downForce only to "normal" modes
			if (applyDownForce && car.AiMode!=AIMode.Parking
				&& car.AiMode != AIMode.TowWait
				&& car.AiMode != AIMode.Towed
				&& car.IsGrounded
				&& downForce > 0
				&& !car.IsUpside
				&& car.speed > VFactory.minAerodynamicSpeed)
			{
				// For example, downForce 10, modifier 1, factor 0.01 and 20 m/s give 10 × 0.01 ×
				// 400 = 40.
				lift = Mathf.Clamp(downForce*modifier*VFactory.aerodynamicFactor*car.RigidBody.velocity.sqrMagnitude, 0f, maxDownForce);
				car.RigidBody.AddForceAtPosition(-lift*transform.up, transform.position);
			}
		}
	}
}
