/*
 * Each physics step turns the car's brake and handbrake inputs into a brake torque for one wheel,
 * and writes it with the disc temperature into the car's new frame, in the slot for the hub's
 * front/rear and left/right position. Init must run first. It finds the enclosing Hub, that hub's
 * WheelCollider and the Suspension, and leaves the component uninitialised if any of them is
 * missing. FixedUpdate then zeroes torque and resets temperature. Braking a spinning wheel heats
 * the disc, and the disc cools otherwise. The temperature sets next step's fluid factor through
 * forceTempCurve, and hot braking wears modifier down.
 */
using UnityEngine;


namespace JALVIVIK.Vehicle {
	/// <summary>
	/// Manages brake temperature and disc efficiency.
	/// </summary>
	public class Brake : VComp, IDrivetrain {
		public const float MAX_TEMPERATURE = 1000f;
		public Vector3 mirroringScale = Vector3.one;
		public float brakePower = 500f;
		public float heatFactor = 0.5f;
		public float coolFactor = 0.3f;
		public int damageHeat = 300;
		public float radius;
		public float brakeTorque;
		private float fluid;
		public AnimationCurve controlCurve;
		public AnimationCurve forceTempCurve;
		private float brakeTemperature;
		private Hub hub;
		private Suspension suspension;
		private WheelCollider wheel;
		public float Radius {
			get {
				return radius;
			}
		}
		public float Inertia {
			get {
				// Example: mass 5 and radius 0.15 give 5 × 0.8 × 0.0225 = 0.09.
				return mass * 0.8f * (radius * radius);
			}
		}
		public bool IsLeft {
			get {
				if(hub == null) {
					return false;
				}
				return hub.IsLeft;
			}
		}
		public bool IsFront {
			get {
				if(hub == null) {
					return false;
				}
				return hub.IsFront;
			}
		}
		public float Temperature {
			get {
				return brakeTemperature;
			}
			set {
				brakeTemperature = value;
			}
		}
		public override void Init() {
			base.Init();
			fluid = 1;
			brakeTemperature = VFactory.envAirTemperature;
			// Flooring coolFactor keeps cooling from stalling at a zero rate.
			if(coolFactor < 0.1f) {
				coolFactor = 0.1f;
			}

			hub = (Hub)VFactory.FindComponentUp("Hub", transform, false);

			if(hub != null) {
				wheel = hub.wheel;
				if(wheel == null) {
					hub.Init();
					wheel = hub.wheel;
				}
				if(wheel != null && wheel.radius < radius) {
					// This raises the wheel collider radius to exactly the disc radius, so the
					// disc never exceeds the wheel.
					wheel.radius += radius - wheel.radius;
				}

				Transform dsk = VFactory.FindChild(transform, "3D");
				if(dsk != null) {
					// Only left-side hubs get mirroringScale on the "3D" child, so one model
					// serves both sides.
					dsk.localScale = hub.IsLeft ? mirroringScale : Vector3.one;
				}
			}

			suspension = (Suspension)VFactory.FindComponentUp("Suspension", transform, false);
			// Clearing inited sends every FixedUpdate down the early path that zeroes torque and
			// fluid.
			if(hub == null || wheel == null || suspension == null) {
				inited = false;
			}
		}
		public void ApplyTorque(float tq, float bq, float ic) {
			// nothing to do..
		}
		void FixedUpdate() {
			if(!inited || modifier < maxDamage) {
				brakeTorque = 0;
				brakeTemperature = VFactory.envAirTemperature;
				fluid = 0;
				return;
			}
			// Once damaged past maxRepairDamage, mod = 2 − modifier. For example, modifier 0.6
			// gives 1.6, which strengthens both handbrake and pedal torque.
			float mod = modifier < maxRepairDamage ? 1 + (1 - modifier) : 1;

			brakeTorque = 0;
			// The handbrake acts only on rear wheels.
			if(!hub.IsFront) {
				brakeTorque += car.handbrake * brakePower * mod;
			}
			// fluid here is the value computed in the previous step, because it is reassigned just
			// below.
			float brakeForce = controlCurve.Evaluate(car.brake) * fluid * mod;
			// Wheel rpm is scaled by 1000. For example, 500 rpm gives 0.5, which drives both
			// heating and cooling rates.
			float rpmRatio = Mathf.Abs(wheel.rpm) / MAX_TEMPERATURE;
			float brakeTempMin = VFactory.envAirTemperature + 15;
			// based on one wheel's disk..
			fluid = forceTempCurve.Evaluate(brakeTemperature / MAX_TEMPERATURE);

			float brForce = brakePower * brakeForce;
			// Lerp clamps its factor to [0,1]. travelRatio 0 gives 0.3 + 0.7 × 0.4 = 0.58 of
			// brForce, and travelRatio 0.6 or more gives the full value.
			brakeTorque += Mathf.Lerp(brForce * 0.3f, brForce, suspension.travelRatio + 0.4f);
			car.brakeLightSwitch = brakeForce > 0;
			if(brakeTorque > 0 && rpmRatio > 0) {
				if(wheel.rpm > 1) {
					// The stronger of pedal force and handbrake sets the heating.
					float heating = car.brake > car.handbrake ? brakeForce : car.handbrake;
					// Example: rpmRatio 0.5, heating 1 and heatFactor 0.5 add 0.25 degrees per
					// step.
					brakeTemperature += rpmRatio * heating * heatFactor;
					if(brakeTemperature > MAX_TEMPERATURE) {
						brakeTemperature = MAX_TEMPERATURE;
					}
					if(modifier > maxDamage) {
						float dmg = 0.00000001f * rpmRatio * brForce;
						if(brakeTemperature > damageHeat) {
							// Above damageHeat, wear grows with heat. For example, 600 against
							// damageHeat 300 multiplies it by 10.
							dmg *= (brakeTemperature / damageHeat) * 5;
						}
						modifier -= dmg;
						if(modifier < 0) {
							modifier = 0;
						}
					}
				}
			} else {
				// cooling of discs..
				// not blowing cold air - so we accept temperatures bypass the env temp
				if(brakeTemperature > brakeTempMin) {
					// A slow or stopped wheel still cools at the 0.1 minimum rate.
					if(rpmRatio < 0.1f) {
						rpmRatio = 0.1f;
					}
					brakeTemperature -= rpmRatio * coolFactor;
					if(brakeTemperature < brakeTempMin) {
						brakeTemperature = brakeTempMin;
					}
				}
			}
			// clean..
			if(brakeTorque < 0) {
				brakeTorque = 0;
			} else {
				// The final torque is kept within [0, brakePower].
				if(brakeTorque > brakePower) {
					brakeTorque = brakePower;
				}
			}

			UpdateFrame(car.newFrame);
		}

		private void UpdateFrame(VFrame frame) {
			if(hub.IsFront && hub.IsLeft) {
				frame.brakeFL = brakeTorque;
				frame.tempBrakeFL = brakeTemperature;
			} else if(hub.IsFront && !hub.IsLeft) {
				frame.brakeFR = brakeTorque;
				frame.tempBrakeFR = brakeTemperature;
			} else if(!hub.IsFront && hub.IsLeft) {
				frame.brakeRL = brakeTorque;
				frame.tempBrakeRL = brakeTemperature;
			} else if(!hub.IsFront && !hub.IsLeft) {
				frame.brakeRR = brakeTorque;
				frame.tempBrakeRR = brakeTemperature;
			}
			// Torque from every brake accumulates in frame.brakeTorque.
			frame.brakeTorque += brakeTorque;
		}

		public override string GetDetailedInfo(string str) {
			// Diameter is shown in millimetres: radius in metres × 2 × 1000.
			str = str.Replace("[diameter]", string.Format("{0:F0}", radius * 2000));
			str = str.Replace("[force]", string.Format("{0:F0}", brakePower));
			str = str.Replace("[damageheat]", string.Format("{0:F0}", damageHeat));
			return str;
		}
	}
}
