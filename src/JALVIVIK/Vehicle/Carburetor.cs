/*
 * Each physics step reads the previous frame's accelerator, engine rpm, fuel and airflow values.
 * From them it derives the throttle butterfly position, the fuel mixture, the air and the turbo
 * boost, and writes these to the new frame. Init resolves Motor, Fuel and ExhaustManifold from the
 * car. It clears inited when the motor, the fuel or either frame is missing, but still seeds an
 * existing new frame with the zeroed defaults. While the throttle sits at or below idleLevel, an
 * automatic idle loop adjusts idleModifier to hold the engine near a low rpm band. Update mirrors
 * throttle onto the valve object's rotation.
 */
using UnityEngine;
using System.Linq;

namespace JALVIVIK.Vehicle {
	/// <summary>
	/// Carburetor manages the intake of air and fuel.
	/// It also regulated the throttle being applied to the engine.
	/// </summary>
	public class Carburetor : VComp {
		public enum BarrelType { NONE, SINGLE, TWIN }
		public BarrelType barrelType = BarrelType.SINGLE;
		public float sensitivity = 1f;
		[HideInInspector]
		public float throttle = 0;
		[HideInInspector]
		public float mixture = 0;
		[HideInInspector]
		public float air = 1f;
		private float gas = 1f; // Part of factory engine tune
		public float factoryMaxFlow;
		public float idleLevel = 0.1f;
		public bool autoIdle = true;
		private float airBoost;
		private float idleModifier;
		private float maxCFM;
		public Motor.Distributions distribution;
		public AnimationCurve controlCurve;
		public AnimationCurve damageCurve;
		private TurboType turboType;
		private ExhaustManifold exhaustmanifold;
		private Motor motor;
		private Fuel fuel;
		public GameObject valve;
		public float MaxCFM { get { return maxCFM; } }

		#region public functions
		public override void Init() {
			base.Init();
			throttle = 0;
			air = 0;
			airBoost = 0;
			idleModifier = 0;
			gas = 0;
			mixture = 0;
			turboType = TurboType.NONE;
			if(inited) {
				motor = (Motor)car.Get("Motor", "Root");
				if(motor != null) {
					// Example: min(600, 500) / 6000 rpm ≈ 0.083 flow per rpm.
					maxCFM = Mathf.Min(factoryMaxFlow, motor.optimalFlow) / motor.MaxRPM;
				}
				fuel = (Fuel)car.Get("Fuel", "Root");
				if(fuel != null) {
					gas = fuel.performance;
				} else {
					gas = 1;
				}
				exhaustmanifold = (ExhaustManifold)car.Get("ExhaustManifold", "Root");
				if(exhaustmanifold != null) {
					turboType = exhaustmanifold.turboType;
				}
				if(motor == null || fuel == null || car.newFrame == null || car.oldFrame == null) {
					inited = false;
				}
				// init frame with current defaults
				if(car.newFrame != null) {
					// This runs even if inited was just cleared, so the frame holds zero throttle
					// and mixture rather than stale values.
					UpdateFrame(car.newFrame);
				}
			}
		}

		void FixedUpdate() {
			if(!inited) {
				return;
			}
			VFrame oldFrame = car.oldFrame;
			VFrame newFrame = car.newFrame;
			float t = Time.fixedDeltaTime;
			// position of throttle butterfly
			throttle = Mathf.Clamp01(controlCurve.Evaluate(oldFrame.acceleration));

			//--------------------------
			// Idle-related stuff
			//--------------------------
			float motorRpm = oldFrame.rpmMotor;
			// The idle loop runs only when the engine is turning and the pedal-derived throttle is
			// at or below idleLevel.
			if(autoIdle && motorRpm > 0 && throttle <= idleLevel) {
				float minRpm = 1000;
				float currentRpmStep = oldFrame.rpmMotorStep;

				// Idling rpm and stability. (500-700)
				float idleHi = 700;
				// The step size scales from 0 at 0 rpm to 0.002 at 500 rpm or more, because Lerp
				// clamps.
				float adjust = Mathf.Lerp(0.000f, 0.002f, motorRpm / 500f);
				float nextStepRpm = motorRpm + currentRpmStep;
				// If the rpm predicted for the next step is below 800 and not rising, idle
				// throttle goes up. A 100 rpm drop per step gives the largest increase, 10 ×
				// adjust.
				if(nextStepRpm < idleHi + 100f && currentRpmStep <= 0f) {
					idleModifier += Mathf.Lerp(adjust, adjust * 10f, -currentRpmStep / 100f);
					// Total idle throttle is capped at 0.5.
					if(idleModifier + idleLevel > 0.5f) {
						idleModifier = 0.5f - idleLevel;
					}
				} else if(nextStepRpm > idleHi - 100f) {
					// Above 600 predicted rpm, idle throttle goes down if rpm is above 1000, or
					// below 1000 but not falling. The clamp below keeps the total from going
					// negative.
					if(nextStepRpm > minRpm || (nextStepRpm < minRpm && currentRpmStep >= 0)) {
						idleModifier -= Mathf.Lerp(adjust, adjust * 5f, currentRpmStep / 100f);
						if(idleModifier + idleLevel < 0f) {
							idleModifier = -idleLevel;
						}
					}
				}
				// apply idling
				throttle = idleLevel + idleModifier;

			}
			// Opening the throttle is immediate, while closing is not. A released pedal snaps to
			// the idle setting, and a partly lifted pedal eases down.
			if(throttle < oldFrame.throttleCarb) {
				if(oldFrame.acceleration == 0f) {
					throttle = idleLevel + idleModifier;
				} else {
					// Example: sensitivity 1 and a 0.02 s step close 2% of the gap each step.
					throttle = Mathf.Lerp(oldFrame.throttleCarb, throttle, sensitivity * t);
				}
			}

			gas = oldFrame.fuelPerformance;
			// Mixture = fuel performance × throttle × damageCurve(modifier).
			mixture = gas * throttle * damageCurve.Evaluate(modifier);
			air = newFrame.airFlow * throttle;
			// Turbo-Charger
			//------------------
			airBoost = 0;
			float cfmEng = oldFrame.airFlowMotor * throttle;
			float cfmTurbo = newFrame.cfmTurbo * throttle;

			if(cfmEng > 0) {
				float airbase;
				// airBoost = (air − cfmTurbo + counted turbo) / cfmEng − 1. Example: air 120,
				// cfmTurbo 40 and cfmEng 100 give 0.2 for a single turbo. A twin halves the
				// counted turbo flow, giving (80 + 20) / 100 − 1 = 0.
				airbase = air - cfmTurbo;
				if(turboType == TurboType.TWIN) {
					cfmTurbo = cfmTurbo * 0.5f;
				}
				airBoost = cfmEng > 0 ? ((airbase + cfmTurbo) / cfmEng) - 1 : 0;
				if(airBoost > 10) {
					airBoost = 10f;
				}
			}
			// check shifting
			if(car.shiftInProgress) {
				// During a shift, mixture drops to idleLevel for AI drivers, and for players only
				// when auto-clutch is enabled.
				if((VFactory.useAutoClutch && car.Driver.isPlayer) || !car.Driver.isPlayer) {
					mixture = idleLevel;
				}
			}
			// fuel tank is empty.
			if(oldFrame.fuelAmount == 0f) {
				// An empty tank cuts fuel. Below 1 unit, mixture is randomised between a third of
				// its value and full on each step.
				mixture = 0f;
			} else if(oldFrame.fuelAmount < 1f) {
				// low fuel
				mixture = Random.Range(mixture / 3, mixture);
			}
			UpdateFrame(newFrame);
		}

		private void UpdateFrame(VFrame frame) {
			frame.throttleCarb = throttle;
			frame.mixtureCarb = mixture;
			frame.airCarb = air;
			frame.modifierCarb = modifier;
			frame.airBoost = airBoost;
		}

		void Update() {
			if(!inited || car == null || motor == null) {
				return;
			}
			if(motor.RPM == 0) {
				// engine is OFF..
				valve.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
				return;
			}
			// The valve turns from 0 to 90 degrees about x as throttle goes from 0 to 1.
			Quaternion qt = Quaternion.Euler(new Vector3(90 * throttle, 0, 0));
			valve.transform.localRotation = qt;
		}

		public override void SetProp(VProp newProp) {
			
			try {
				base.SetProp(newProp);
				sensitivity = newProp.GetFloat("sensitivity", sensitivity);
			} catch {
			}
		}

		public override VProp GetProp() {
			VProp prop = base.GetProp();
			prop.SetFloat("sensitivity", sensitivity);
			return prop;
		}
		protected override Compatibility InternalCheckCompatibility(VComp comp) {
			if(comp.Id == VComponent.Motor) {
				Supercharger sc = GetComponentInChildren<Supercharger>();
				// A supercharger not in Low layout, fitted to a car whose hood mount holds an
				// AirIntake, is reported as a Scoop conflict before distribution is checked.
				if(sc != null && sc.layout != Supercharger.LayoutType.Low && comp.Car != null && (AirIntake)comp.Car.Get("AirIntake", "AirIntakeHoodMount") != null) {
					return Compatibility.Scoop;
				}
				if(((Motor)comp).distribution != distribution) {
					return Compatibility.Distribution;
				}
				return Compatibility.Compatible;
			}
			// Only Motor components can be compatible.
			return Compatibility.Incompatible;
		}

		public override string GetDetailedInfo(string str) {
			str = str.Replace("[distribution]", GetLabelForDetailedInfo("distribution." + distribution.ToString()));
			// The barrel label key uses invariant lowercase, so culture does not change the
			// lookup.
			str = str.Replace("[barrels]", GetLabelForDetailedInfo("barrels." + barrelType.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture)));
			str = str.Replace("[factoryflow]", string.Format("{0:F0}", factoryMaxFlow));
			str = str.Replace("[baselevel]", string.Format("{0:F2}", idleLevel));
			return str;
		}
		#endregion
	}
}
