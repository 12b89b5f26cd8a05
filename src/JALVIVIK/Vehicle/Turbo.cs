/*
 * Simulates a turbocharger once per physics step and drives its spool and blow-off sounds. Init
 * finds the car's Motor, Oil and ExhaustManifold, mirrors the left model on V6 and V8 blocks, and
 * takes the turbo type from the manifold. FixedUpdate applies wear, reads airflow from the
 * previous frame, spins the shaft in RotateShaft, and fills an air chamber. SetTemperature and
 * UpdateFrame then add this turbo's cfm, load and warmed intake air to the new frame. Update only
 * turns the values left by FixedUpdate into audio.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Turbo : VComp
	{
		// Blades from big wings to small ones
		// At rest the turbo increases the air temperature some degrees K
		//
		// Ports:
		// - Air IN
		// - Air OUT
		public AnimationCurve damageCurve;
		public AnimationCurve spinTorqueAtCfm;
		public AnimationCurve cfmAtRpm;
		public AnimationCurve frictionCurve;
		public AnimationCurve loadCurve;
		public float billetMass;
		public float radius;
		public float brakeForce;
		public Vector3 mirroringScale = Vector3.one;
		public float turboSFXOwnVolume = 0.9f;
		/// <summary>
		/// Volume factor applied while the car is viewed from the cockpit camera.
		/// </summary>
		private float turboSfxDampeningFactor = 0.7f;
		public float blowSFXOwnVolume = 1f;
		private bool primary = true;
		/// <summary>
		/// False marks the second stage of a staged pair, which only works while the manifold's
		/// bypass valve is open.
		/// </summary>
		public bool Primary
		{
			get
			{
				return primary;
			}
			set
			{
				primary = value;
			}
		}
		public float wasteGateLimit = 1f;
		/// <summary>
		/// Fraction of flow let through, from 0 to 1. It is 1 when there is no cfm and is then
		/// scaled by throttle.
		/// </summary>
		private float wasteValve;
		private bool IsLeft;

		public Transform billetShaft;
		public AudioSource turboSFX;
		AudioLowPassFilter turboLowPassFilter;
		public AudioSource blowSFX;
		AudioLowPassFilter blowLowPassFilter;

		private float maxSpinTorque;
		private float cfm;
		private float maxSpinCfm;

		const float MAX_TEMP = 1000.0f;

		private float rpm;
		private float rpmRatio;
		/// <summary>
		/// FindMaxValues only raises these defaults, so maxCfm never falls below 100. maxRpm is
		/// overwritten with the time of the cfmAtRpm curve's last key.
		/// </summary>
		private float maxCfm = 100;
		private float cfmVolume;
		private float bowCfmVolume;
		private float maxRpm = 120000;
		private float inertia;

		private float load;

		private float temperature;
		private float airTemp;

		private float actualPerformance = 1.0f;
		private VFrame frame;
		private VFrame oldFrame;

		private float soundRatio;
		private float overboost;

		/// <summary>
		/// Compressed air held between steps, capped each step at maxLoadFlow.
		/// </summary>
		private float airChamber;
		private float prevOutFlow;
		private float intakeFlow;

		private VTimer wearTimer;

		private Motor motor;
		ExhaustManifold manifold;
		Oil oil;

		private TurboType type;

		void Awake () {}

		public override void Init()
		{
			base.Init();
			if (inited)
			{
				if (turboSFX != null && turboLowPassFilter == null)
				{
					turboLowPassFilter = turboSFX.gameObject.AddComponent<AudioLowPassFilter>();
					turboLowPassFilter.cutoffFrequency = 6000;
				}
				if (blowSFX != null && blowLowPassFilter == null)
				{
					blowLowPassFilter = blowSFX.gameObject.AddComponent<AudioLowPassFilter>();
					blowLowPassFilter.cutoffFrequency = 4500;
				}

				motor = (Motor)car.Get("Motor", "Root");
				oil = (Oil)car.Get("Oil", "Root");
				manifold = (ExhaustManifold)car.Get("ExhaustManifold", "Root");

				frame = car.newFrame;
				oldFrame = car.oldFrame;

				// A parent name ending in "L" marks the left bank, whose model gets
				// mirroringScale.
				IsLeft = transform.parent.name.EndsWith("L");

				Transform trans3d = VFactory.FindChild(transform, "3D");
				if (trans3d!=null && motor!=null)
				{
					if (motor.distribution == Motor.Distributions.V8 || motor.distribution == Motor.Distributions.V6)
					{
						//Left 3d object is mirrored in V blocks
						trans3d.localScale = IsLeft ? mirroringScale : Vector3.one;
					}
				}

				type = TurboType.SINGLE;
				if (manifold != null)
				{
					type = manifold.turboType;
				}

				// With inited cleared, Update and FixedUpdate return at once. Reset below still
				// runs.
				if (motor == null || manifold == null || frame == null || oldFrame == null) inited = false;
			}
			Reset();
		}

		/// <summary>
		/// Samples each curve every 10 units from 0 to its last key time. For example, a last key
		/// at 1000 gives 101 samples. maxSpinTorque is only ever raised, so repeated calls keep the
		/// highest value seen.
		/// </summary>
		private void FindMaxValues()
		{
			if (spinTorqueAtCfm != null && spinTorqueAtCfm.length>0)
			{
				Keyframe lastTorqueCfmKey = spinTorqueAtCfm[spinTorqueAtCfm.length-1];
				maxSpinCfm = lastTorqueCfmKey.time;
				for (float f = 0.0f; f <= maxSpinCfm; f += 10)
				{
					float spinPower = spinTorqueAtCfm.Evaluate(f);
					if (spinPower > maxSpinTorque) maxSpinTorque = spinPower;
				}
			}
			if (cfmAtRpm != null && cfmAtRpm.length>0)
			{
				Keyframe lastCfmRpmKey = cfmAtRpm[cfmAtRpm.length-1];
				maxRpm = lastCfmRpmKey.time;
				for (float f = 0.0f; f <= maxRpm; f += 10)
				{
					float rpmPower = cfmAtRpm.Evaluate(f);
					if (rpmPower > maxCfm) maxCfm = rpmPower;
				}
			}
		}

		public override void Reset(VProp newProp = null)
		{
			FindMaxValues();
			// Moment of inertia of a solid disc, m·r²/2. For example, mass 2 and radius 0.05 gives
			// 0.0025.
			inertia = billetMass/2f * (radius*radius);
			wearTimer = new VTimer(100);
			Stop();
			wasteValve = 1f;
			actualPerformance = damageCurve.Evaluate(modifier) * wasteGateLimit;
			// Mathf.Lerp clamps t, so with maxCfm 100 the result is 0.65 + 0.35 × 0.1 = 0.685.
			soundRatio = Mathf.Lerp(0.65f,1f , maxCfm/MAX_TEMP);
			temperature = VFactory.envAirTemperature;
			airTemp = temperature;
			base.Reset(newProp);
		}

		private void Stop()
		{
			rpm = 0.0f;
			rpmRatio = 0.0f;
			cfm = 0f;
			cfmVolume = 0f;
			bowCfmVolume = 0f;
			overboost = 0f;
			airChamber = 0f;
			prevOutFlow = 0f;
		}

		void Update()
		{
			if (!inited || frame==null) return;
			// Sounds are cut while physics is paused or the frame's motor state is anything other
			// than Idle.
			if (Time.fixedDeltaTime==0 || frame.stateMotor != MotorState.Idle)
			{
				if (turboSFX.isPlaying) PlaySound(turboSFX, false);
				if (blowSFX.isPlaying) PlaySound(blowSFX, false);
				return;
			}

			float sfxDampeningFactor = car.cockpitCam ? turboSfxDampeningFactor : 1.0f; // this factor slightly reduces the volumes of some sfx when inside the cockpit, currently used for the turbo

			if (opponentSFXDampeningVolume != 1f)
			{
				// Opponent dampening is halved before it is applied on top of the cockpit factor.
				sfxDampeningFactor *= opponentSFXDampeningVolume*0.5f;
			}
			// A blow-off plays once: bowCfmVolume is cleared only when blowSFX starts. While a
			// previous blow-off is still playing, the value waits and the spool sound stays
			// stopped.
			if (bowCfmVolume != 0f)
			{
				if (blowLowPassFilter != null) blowLowPassFilter.enabled = car.cockpitCam;

				PlaySound(turboSFX, false);
				if (!blowSFX.isPlaying)
				{
					blowSFX.volume = sfxVolume * blowSFXOwnVolume * bowCfmVolume*soundRatio * sfxDampeningFactor;
					// Pitch runs from 0.5 to 1 as bowCfmVolume goes from 0 to 1. For example, 0.6
					// gives 0.8.
					blowSFX.pitch = 0.5f+bowCfmVolume*0.5f;
					bowCfmVolume = 0;
					PlaySound(blowSFX, true);
				}
			}
			else if (cfmVolume > 0.01f)
			{
				if (turboLowPassFilter != null) turboLowPassFilter.enabled = car.cockpitCam;

				if (!turboSFX.isPlaying) PlaySound(turboSFX, true);
				turboSFX.pitch = 1.25f + cfmVolume;
				turboSFX.volume = sfxVolume * opponentSFXDampeningVolume*Mathf.Clamp01(0.3f+cfmVolume) * soundRatio * Mathf.Clamp01((0.4f+overboost)*0.5f) * sfxDampeningFactor;
			}
			else if (cfm < (maxCfm/10) && turboSFX.isPlaying)
			{
				PlaySound(turboSFX, false);
			}
		}

		void FixedUpdate()
		{
			if (!inited) return;

			// Wear is applied on each timer tick. oilMultiplier runs from 40 at quality 0 to 1 at
			// quality 1, or 100 with no oil. For example, 100000 rpm × 40 × 1e-10 = 0.0004 per
			// tick.
			if (wearTimer.Tick() && rpm > 0 && modifier > maxDamage)
			{
				//ECO: Oil Quality along with RPM increases the engine wear
				float oilMultiplier = (oil != null) ? (40f-(39f*oil.Quality)) : 100f;
				float rawWear = ((rpm*oilMultiplier)*0.0000000001f); // W E A R
				modifier = (modifier-rawWear);
			}

			frame = car.newFrame;
			oldFrame = car.oldFrame;

			if (motor.state != MotorState.Idle || modifier < maxDamage)
			{
				Stop();
				return;
			}

			if (!primary)
			{
				// The second stage opens the bypass when the previous frame's boost exceeds the
				// limit, and it idles otherwise.
				manifold.StageByPassValve = (oldFrame.airBoost > manifold.StageBypassLimit);
				if (!manifold.StageByPassValve)
				{
					Stop();
					return;
				}
			}

			float airQuota = oldFrame.throttleCarb;
			actualPerformance = damageCurve.Evaluate(modifier) * wasteGateLimit;

			overboost = 0f;

			intakeFlow = oldFrame.airOutFlowMotor;
			// Averaging with the previous step's intake smooths the flow that drives the shaft.
			intakeFlow = (intakeFlow + prevOutFlow)*0.5f;

			cfm = cfmAtRpm.Evaluate(rpm);

			// The turbo cannot move more air than the frame still has available at the intake.
			if (frame.airIntakeFlow < cfm) { cfm = frame.airIntakeFlow; }

			float overflowCfm = maxCfm * wasteGateLimit;

			// Example: maxCfm 100, wasteGateLimit 1 and cfm 150 give 0.667. A throttle of 0.5 then
			// gives 0.333.
			wasteValve = cfm>0 ? Mathf.Clamp01(overflowCfm/cfm) : 1f;
			wasteValve *=airQuota;

			intakeFlow *= wasteValve;
			float maxLoadFlow = oldFrame.airFlowMotor + maxCfm;

			RotateShaft();

			// The chamber absorbs cfm, and only the overflow past the cap leaves this step. For
			// example, chamber 90, cfm 30 and cap 100 give chamber 120 and cfm 20; the chamber is
			// clamped back to 100 below.
			if (airQuota>0 && airChamber<maxLoadFlow)
			{
				airChamber += cfm;
				if (airChamber>maxLoadFlow) cfm = airChamber-maxLoadFlow;
				else cfm = 0;
			}

			rpmRatio = rpm/maxRpm;
			load = loadCurve.Evaluate(rpmRatio) * wasteValve;
			cfmVolume = cfm/maxCfm;

			//It slowly pulverizes the compressed air, is like spraying air
			if ( airQuota<0.1f && airChamber>(maxLoadFlow*0.8f) )
			{
				if (cfm>0) bowCfmVolume = cfmVolume;
				cfm = 0f;
				airChamber = 0f;
			}
			else
			{
				cfm *= wasteValve;
			}

			if (airChamber>maxLoadFlow)
			{
				airChamber = maxLoadFlow;
				if (intakeFlow>0) { load += loadCurve.Evaluate(Mathf.Clamp01(cfm/intakeFlow)) * 0.1f; }
			}

			//Overboost: The upper the boost the more overboost
			if (frame.airFlow>0)
			{
				// Ratio of total flow to base flow, minus 1. For example, airFlow 100, cfmTurbo 20
				// and cfm 10 give 0.3.
				overboost = ((frame.airFlow+frame.cfmTurbo+cfm) / frame.airFlow) - 1.0f;
			}

			prevOutFlow = intakeFlow;

			SetTemperature();
			UpdateFrame();
		}

		/// <summary>
		/// Adds to the shared frame rather than overwriting it, so several turbos sum. A later
		/// turbo's overboost also sees earlier turbos' cfmTurbo. SetTemperature must run first,
		/// since airTemp is read here.
		/// </summary>
		void UpdateFrame()
		{
			frame.loadTurbo += load;

			frame.cfmTurbo += cfm;
			frame.airFlow += cfm;
			frame.airIntakeFlow -= cfm;

			//Tinting to engine warm up
			frame.tempAirMotorIntake = (frame.tempAirMotorIntake + airTemp)*0.5f;
		}

		void RotateShaft()
		{
			// Below 100 rpm, the shaft stops completely when the motor is in the Stop or Off
			// state.
			if (rpm < 100)
			{
				if (oldFrame.stateMotor == MotorState.Stop || oldFrame.stateMotor == MotorState.Off) {
					rpm = 0;
				}
			}

			float consumedFlow = intakeFlow;
			// Twin turbos and a staged pair with the bypass open each take half the flow. A closed
			// bypass leaves the second stage with none.
			if (type == TurboType.TWIN)
			{
				consumedFlow = intakeFlow*0.5f;
			}
			else if (type == TurboType.STAGED)
			{
				if (manifold.StageByPassValve)
				{
					consumedFlow = intakeFlow*0.5f;
				}
				else if (!primary)
				{
					consumedFlow = 0;
				}
			}

			float spinTorque = spinTorqueAtCfm.Evaluate(Mathf.Clamp(consumedFlow*actualPerformance, 0, maxSpinCfm));

			float fricTorque = frictionCurve.Evaluate(rpmRatio);
			// Friction grows as performance falls. For example, performance 0.8 multiplies
			// friction by 1.2.
			fricTorque *= (1f+(1f-actualPerformance));
			fricTorque *= maxSpinTorque*brakeForce;

			float angAccel = (spinTorque-fricTorque)/inertia;
			// 30/π converts rad/s into rev/min, so the value becomes this step's rpm change.
			angAccel *= Time.fixedDeltaTime * 30 / Mathf.PI; // angular velocity (rad/s) to Rotations per second

			rpm += angAccel;
			if (rpm>maxRpm) rpm = maxRpm;
			else if (rpm<0) rpm = 0;
		}

		void SetTemperature()
		{
			float deltaTime = Time.fixedDeltaTime;
			float lerpMax = 0.03f * deltaTime;

			// Heats at up to 2 degrees per second at full rpm, drifts toward exhaust temperature
			// at 3% per second, and is capped at MAX_TEMP.
			temperature += (rpmRatio*deltaTime*2);
			temperature = Mathf.Lerp(temperature, motor.exhaustTemperature, lerpMax);
			if (temperature>MAX_TEMP) { temperature = MAX_TEMP; }

			// Weights the turbo temperature 1:8 with the frame's air. For example, (500 + 290 × 8)
			// / 9 ≈ 313.3, which is then scaled by (airFlow + cfm) / airFlow and clamped between
			// ambient and 300.
			airTemp = (temperature + (frame.tempAir*8f))/9f;
			airTemp = ( frame.airFlow>0 ? (frame.airFlow+cfm) * airTemp / frame.airFlow : VFactory.envAirTemperature );

			if (airTemp > 300f) airTemp = 300f;
			else if (airTemp < VFactory.envAirTemperature) airTemp = VFactory.envAirTemperature;
		}

		private void PlaySound(AudioSource source, bool flag)
		{
			if (source != null)
			{
				if (flag) source.Play();
				else source.Stop();
			}
		}

		public override void OnSFXVolumeChanged(float volume)
		{
			if (turboSFX != null) { turboSFX.volume = volume*turboSFXOwnVolume; }
			if (blowSFX != null) { blowSFX.volume = volume*blowSFXOwnVolume; }
		}

		/// <summary>
		/// Fills the [cfm] and [stage] tokens. The stage text is only filled in for an initialised
		/// staged turbo, and the second stage also gives its bypass limit in bar.
		/// </summary>
		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[cfm]", string.Format("{0:F1}", GetMaxCfm()));
			string stage = "";
			if (car!=null && inited && type == TurboType.STAGED)
			{
				if (primary)
				{
					stage = GetLabelForDetailedInfo("turbo.stage1");
				}
				else
				{
					stage = string.Format("{0} {1} {2}", GetLabelForDetailedInfo("turbo.stage2"), manifold.StageBypassLimit, GetLabelForDetailedInfo("unit.bar"));
				}
			}
			str = str.Replace("[stage]", stage);
			return str;
		}

		/// <summary>
		/// When not initialised, the curves are rescanned so the value is ready before Init.
		/// </summary>
		public float GetMaxCfm()
		{
			if (!inited) FindMaxValues();
			return maxCfm;
		}

		public float GetMaxRpm()
		{
			if (!inited) FindMaxValues();
			return maxRpm;
		}
	}
}
