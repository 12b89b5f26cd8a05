/*
 * Sits between Motor and GearBox. Motor calls ApplyTorque, which scales torque and brake torque by
 * the engagement factor shiftTorque and forwards them, with accumulated inertia, to the gearbox.
 * Each physics step recomputes engagement from the pedal curves and damage, and blends gearbox and
 * flywheel rpm by shiftRPM. For AI, auto-shifter or auto-clutch players it also runs AutoClutch.
 * It wears modifier while the clutch slips and publishes everything to the car's new frame. Init
 * must find both Motor and GearBox; otherwise only zero torque is published. AutoClutch writes
 * car.clutch, car.handbrake and the old frame's clutch, which changes inputs that other components
 * read.
 */
using UnityEngine;
#pragma warning disable 0649

namespace JALVIVIK.Vehicle {
	/// <summary>
	/// Clutch recieves input from Motor and applies torque to Gearbox.
	/// Also handles shifts and revlimiter.
	/// </summary>
	public class Clutch : VComp, IDrivetrain {

		private float inertiaSelf;

		private float shiftRPM;
		private float shiftTorque;

		private float rpm;
		private float freeRPM;
		private float shaftRPM;
		private float torque;
		public float reflectedTorque;
		private float brakeTorque;
		private float rpmStep;
		public float angularAcc;
		[Tooltip("Set the radius of the flywheel in this comp for drivetrain inertia calcuation.")]
		public float radius = 0.2f;
		public bool autoClutchOn;
		private bool autoClutchAllowed;
		private float lastRpm;
		private float lastAcceleration;
		
		private Motor motor;
		private GearBox gBox;

		private bool rpmMustRise;
		private float useClutch;
		private float limitToEngage = 1500;

		public float clutchSpinRatio;

		public AnimationCurve controlCurve;
		public AnimationCurve torqueCurve;
		private VTimer timer;
		#region properties 
		public float Radius {
			get {
				return radius;
			}
		}
		public float Inertia {
			get {
				if(!inited) {
					return inertiaSelf;
				}
				// Upstream inertia is weighted by engagement, so with shiftTorque 0 only the
				// clutch's own inertia remains.
				return inertiaSelf + (motor.Inertia + gBox.Inertia) * shiftTorque;
			}
		}
		public float InertiaSelf {
			get {
				return inertiaSelf;
			}
		}

		public float ShiftRpm {
			get {
				// Reading ShiftRpm recomputes it from the current pedal value first.
				CalculateShift();
				return shiftRPM;
			}
		}

		public float ShiftTorque {
			get {
				return shiftTorque;
			}
		}
		public float RPM {
			get {
				return rpm;
			}
		}
		public float FreeRPM {
			get {
				return freeRPM;
			}
			set {
				freeRPM = value;
			}
		}
		public float ShaftRPM {
			get {
				return shaftRPM;
			}
			set {
				shaftRPM = value;
			}
		}
		public float Torque {
			get {
				return torque;
			}
		}

		public float BrakeTorque {
			get {
				return brakeTorque;
			}
		}
		public float RpmSec {
			get {
				if(Time.fixedDeltaTime > 0) {
					// rpmStep is old minus new, so this per-second rate is positive while rpm
					// falls.
					return rpmStep / Time.fixedDeltaTime;
				}
				return 0;
			}
		}

		#region public functions
		#endregion

		#endregion
		public override void Init() {
			base.Init();
			//---------------
			if(inited) {
				// We are going to need the motor and gearbox from the car...
				motor = (Motor)car.Get("Motor", "Root");
				gBox = (GearBox)car.Get("GearBox", "Root");
			}
			Reset();
			// Example: 10 kg and radius 0.2 give 10 × 0.08 × 0.04 / 2 = 0.016.
			inertiaSelf = mass * 0.08f * (radius * radius) / 2f;
			// Wear is applied only on steps where this timer ticks.
			timer = new VTimer(20);
			CalculateShift();
			if(motor == null || gBox == null) {
				inited = false;
			}
			// init frame with current defaults
			UpdateFrame(car.newFrame);
		}

		public override void Reset(VProp newProp = null) {
			freeRPM = 0f;
			rpm = 0f;
			lastRpm = 0f;
			shiftRPM = 0f;
			torque = 0;
			autoClutchOn = false;
			useClutch = 0f;
			clutchSpinRatio = 1f;
			lastAcceleration = 0f;
			base.Reset(newProp);
		}

		#region update functions
		public void ApplyTorque(float tq, float bq, float ic) {
			// recieves input torque from motor..
			if(!inited || modifier <= maxDamage) {
				return;
			}
			torque = tq * shiftTorque;
			brakeTorque = bq * shiftTorque;
			car.newFrame.torqueClutch = torque;
			car.newFrame.brakeTorqueClutch = brakeTorque;
			// The gearbox receives the clutch's own inertia plus the upstream inertia scaled by
			// engagement.
			gBox.ApplyTorque(torque, brakeTorque, inertiaSelf + ic * shiftTorque);
		}
		void FixedUpdate() {
			if(!inited) {
				torque = 0;
				brakeTorque = 0;
				if(car != null) {
					UpdateFrame(car.newFrame);
				}
				return;
			}
			CalculateShift();
			freeRPM = motor.FlywheelRPM;
			shaftRPM = gBox.RPM;

			// AutoClutch runs for any non-player mode, and for players with global auto-clutch or
			// an auto-shifting driver.
			if(VFactory.useAutoClutch || car.AiMode != AIMode.Player || (car.AiMode == AIMode.Player && car.Driver.AutoShifter)) {
				AutoClutch();
			}
			// Lerp clamps shiftRPM to [0,1]. 0.5 with flywheel 3000 and gearbox 1000 gives 2000.
			rpm = Mathf.Lerp(shaftRPM, freeRPM, shiftRPM);
			rpmStep = car.oldFrame.rpmClutch - rpm;

			// calculate angle velocity physics..
			angularAcc = Mathf.PI * rpm / 30f;
			reflectedTorque = angularAcc * (inertiaSelf + gBox.Inertia * shiftTorque);
			// This is 1 when the flywheel is stopped, avoiding division by zero.
			clutchSpinRatio = Mathf.Abs(freeRPM > 0 ? rpm / freeRPM : 1f);
			if(timer.Tick() && modifier > 0f && rpm > 0) {
				float time = Time.fixedDeltaTime;
				modifier -= 0.0000001f * time;
				// Extra wear applies only while partly engaged, with torque capped at 1000.
				if(shiftRPM > 0 && shiftRPM < 1) {
					float tloss = Mathf.Min(1000f, torque);
					// modifier is floored at zero.
					modifier -= tloss * 0.0001f * 0.025f * damageFactor * VFactory.damageFactor * time;
				}
				if(modifier < 0f) {
					modifier = 0f;
				}
			}

			UpdateFrame(car.newFrame);
		}

		private void UpdateFrame(VFrame frame) {
			frame.modifierClutch = modifier;
			frame.rpmClutch = rpm;
			frame.rpmClutchFree = freeRPM;
			frame.torqueReflected = reflectedTorque;
			frame.torqueClutch = torque;
			frame.brakeTorqueClutch = brakeTorque;
			frame.spinClutch = clutchSpinRatio;
			frame.shiftClutch = shiftRPM;
			frame.isAutoclutchOn = autoClutchOn;
			frame.clutch = useClutch;
		}

		#region helpers
		private void AutoClutch() {
			// manager for safe takeoffs..
			VFrame oldFrame = car.oldFrame;
			float time = Time.fixedDeltaTime;
			float rpmWheels = oldFrame.rpmGBox;
			float rpmMotor = oldFrame.rpmMotor;
			// In Ready mode the clutch is held fully pressed.
			if(car.AiMode == AIMode.Ready) {
				oldFrame.clutch = 1f;
				car.clutch = 1f;
				useClutch = 1f;
			} else if(!motor.revlimiter && rpmWheels <= rpmMotor && (((car.AiMode != AIMode.Player) && oldFrame.stateMotor == MotorState.Idle) || ((car.AiMode == AIMode.Player && VFactory.useAutoClutch) && !car.burnout && car.Driver != null && oldFrame.stateMotor == MotorState.Idle && oldFrame.gear != 1))) {
				// active engagement
				// internal vars
				bool rpmLimited = oldFrame.rpmLimited;
				float acceleration = car.realAcceleration.magnitude;
				float minEngage = 2000;
				float maxEngage = 1000;
				float maxRpm = Mathf.Min(minEngage, oldFrame.rpmMotorMax);
				// The engagement threshold falls from 2000 rpm when stopped to 1000 rpm at speed
				// 20 or more.
				limitToEngage = Mathf.Lerp(minEngage, maxEngage, oldFrame.speed / 20f);

				if(!autoClutchOn) {
					// Auto-clutch starts when the wheels turn backwards, or in a gear other than 1
					// with the motor below the threshold and not stuck on the limiter above
					// MinRPM.
					if(rpmWheels < 0 || ((car.clutch == 0 && car.Driver.isPlayer || !car.Driver.isPlayer) && (oldFrame.gear != 1 && rpmMotor < limitToEngage) && (!rpmLimited || rpmLimited && rpmMotor < motor.MinRPM))) {
						lastRpm = rpmWheels;
						useClutch = 1f;
						autoClutchOn = true;
						rpmMustRise = true;
					}
				} else {
					// AutoClutch is active..
					if((acceleration > 5f && !rpmMustRise && rpmWheels > 2000) || (oldFrame.gear == 1 || ((car.clutch > 0 && car.Driver.isPlayer) || (car.speed > 40 && rpmWheels > 0)))) {
						lastRpm = 0f;
						// Release eases toward 0 over time, and finishes below 0.1 by also
						// clearing the handbrake.
						useClutch = Mathf.Lerp(useClutch, 0f, time);
						if(useClutch < 0.1f) {
							useClutch = 0f;
							autoClutchOn = false;
							rpmMustRise = false;
							car.handbrake = 0f;
						}
					}
				}

				if(autoClutchOn) {
					if(rpmMustRise) {
						if(rpmMotor < limitToEngage) {
							useClutch = 1f;
							rpmMustRise = true;
						} else {
							// racc compares last rpm with current rpm. Rising rpm makes it smaller
							// and slows the move toward 0.95.
							float racc = rpmMotor != 0 ? lastRpm / rpmMotor : 0;
							useClutch = Mathf.Lerp(useClutch, 0.95f, racc);
						}
						// The rise phase lasts until the motor reaches maxRpm.
						rpmMustRise = rpmMotor < maxRpm;
					} else if(!rpmMustRise) {
						float racc = rpmMotor != 0 ? lastRpm / rpmMotor : 0;
						if(racc > 0.8f && acceleration < lastAcceleration) {
							racc *= 0.8f;
						}
						// Falling rpm (racc ≥ 1) keeps the pedal where it is, and rising rpm lets
						// it out proportionally.
						useClutch = Mathf.Lerp(0, useClutch, racc);
						rpmMustRise = rpm < maxRpm * 0.5f;
						if(rpmMustRise) {
							maxRpm = (maxRpm + rpm) / 2;
						}
					}
					brakeTorque = 0;
					// speed control handbraking
					if(rpmWheels < -1f && rpmMotor < minEngage) {
						// Wheels rolling backward at low rpm get handbrake that fades as
						// engagement rises.
						car.handbrake = Mathf.Lerp(1, 0, shiftRPM);
					} else if(car.handbrake > 0f) {
						// Otherwise the handbrake decays at 0.1 per second and snaps to 0 below
						// 0.1.
						car.handbrake -= 0.1f * Time.fixedDeltaTime;
						if(car.handbrake < 0.1f) {
							car.handbrake = 0;
						}
					}
					// A driver's pedal input is a floor the automatic value cannot go below.
					if(useClutch < car.clutch) {
						useClutch = car.clutch;
					}
					lastRpm = rpmMotor;
					lastAcceleration = acceleration;
					car.clutch = useClutch;
					oldFrame.clutch = useClutch;
					oldFrame.handbrake = car.handbrake;
				}
			} else if(rpmWheels > limitToEngage || car.acceleration == 0 || rpmWheels > rpmMotor) {
				// Auto-clutch turns off when the wheels outrun the threshold or the motor, or the
				// pedal is released.
				autoClutchOn = false;
			}
			CalculateShift();
		}

		private void CalculateShift() {
			if(modifier < maxDamage) {
				// Below maxDamage the clutch is fixed at 40% engagement, whatever the pedal.
				shiftRPM = 0.4f;
				shiftTorque = 0.4f;
				return;
			}
			// Example: modifier 0.5 and maxRepairDamage 0.8 give 0.7.
			float damageMod = modifier < maxRepairDamage ? (modifier + (1f - maxRepairDamage)) : 1f;
			shiftRPM = controlCurve.Evaluate(car.clutch) * damageMod;
			shiftTorque = torqueCurve.Evaluate(car.clutch) * damageMod;
		}
		#endregion
		#endregion

		#region public and private methods
		public override void SetProp(VProp newProp) {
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

		private void OnDestroy() {
			timer = null;
		}
		#endregion
	}
}
