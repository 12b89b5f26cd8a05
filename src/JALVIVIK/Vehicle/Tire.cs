/*
 * Simulates a vehicle tire on top of a Unity WheelCollider. Init finds the parent Rim and Hub,
 * takes the collider's friction-curve shape from the configured AnimationCurves, and sets the
 * collider radius from the inflation pressure. On each physics step while the hub is grounded,
 * FixedUpdate reads the suspension hit, records slip, load and contact angle, and then drives
 * UpdateTire. UpdateTire rebuilds friction stiffness from surface, tire type, load, camber, grip
 * and damage. UpdateGrip feeds it by modelling tread temperature, gas pressure, wear and blowouts.
 * Smoke, skidmarks and surface sounds react to the same slip values, and Update shuts them off
 * while the wheel is airborne.
 */
using System;
using JALVIVIK.SurfaceMapLegacy;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Tire : VComp, IDrivetrain
	{
		public enum TireType
		{
			street,
			slick,
			offroad,
			drag
		}

		public enum TempRange
		{
			NONE,
			COLD,
			NORMAL,
			WARM,
			HOT
		}

		/// <summary>
		/// Pressure is held as a 0..1 fraction, and airP is that fraction times 4 (the same 4 as
		/// MAX_PRESSURE_BAR), so 0.65 gives an airP of 2.6.
		/// </summary>
		public const float DEFAULT_PRESSURE = 0.65f;

		public const float MAX_PRESSURE_BAR = 4f;

		/// <summary>
		/// Upper clamp for surfaceTemp on the cooling branch of UpdateGrip.
		/// </summary>
		public const float MAX_TEMP = 200f;

		/// <summary>
		/// Temperature that ResetTemperature gives to both the air and the surface, and the weight
		/// UpdateGrip pulls the inner air temperature toward.
		/// </summary>
		public const float MIN_TEMP = 30f;

		/// <summary>
		/// Width is clamped to 10..MAX_WIDTH, and width / MAX_WIDTH is the 0..1 input to
		/// widthGripCurve and to the camber-ratio lerp.
		/// </summary>
		public const float MAX_WIDTH = 500f;

		[SerializeField]
		protected TireType type;

		public Vector3 mirroringScale = Vector3.one;

		public float wheelSFXOwnVolume = 1f;

		/// <summary>
		/// Volume multiplier that PlaySound applies while car.cockpitCam is set.
		/// </summary>
		private float sfxDampeningFactor = 0.65f;

		public float slideLimit = 1.5f;

		public float radius = 0.33f;

		/// <summary>
		/// Compared for exact equality with a rim's R in InternalCheckCompatibility.
		/// </summary>
		public float R = 17f;

		public float width = 200f;

		public float wallHeightRatio = 40f;

		/// <summary>
		/// These ten curve parameters are defaults. InitByType overwrites them from keys 1 and 2 of
		/// the friction curves when both curves have at least three keys, and ResetWheel writes
		/// them to the collider.
		/// </summary>
		private float frontCurveExtremumSlip = 0.4f;

		private float frontCurveExtremumValue = 1f;

		private float frontCurveAsymptoteSlip = 0.8f;

		private float frontCurveAsymptoteValue = 0.5f;

		private float frontCurveStiffness = 1f;

		private float sideCurveExtremumSlip = 0.2f;

		private float sideCurveExtremumValue = 1f;

		private float sideCurveAsymptoteSlip = 0.5f;

		private float sideCurveAsymptoteValue = 0.75f;

		private float sideCurveStiffness = 1f;

		private float brakeTorque;

		/// <summary>
		/// Grip scale taken from widthGripCurve in InitBySize. It multiplies both stiffnesses once
		/// per UpdateTire.
		/// </summary>
		private float widthFactor = 1f;

		[SerializeField]
		private float currentPressure = DEFAULT_PRESSURE;

		/// <summary>
		/// Pressure restored by Refill and ResetTemperature, and the value persisted by GetProp.
		/// </summary>
		private float defPressure = DEFAULT_PRESSURE;

		private bool isFront;

		private bool isLeft;

		/// <summary>
		/// Smallest sidewall height UpdateWheelHeight adds to the rim radius, so even a flat tire
		/// sits 0.03 above the rim.
		/// </summary>
		private float minHeight = 0.03f;

		public AudioSource sandSFX;

		public AudioSource sandSlipSFX;

		public AudioSource tarmacSFX;

		public AudioSource tarmacSlipSFX;

		public AudioSource dirtSFX;

		public AudioSource dirtSlipSFX;

		public AudioSource grassSFX;

		public AudioSource grassSlipSFX;

		public AudioSource blownoutSFX;

		private AudioLowPassFilter lowPassFilter;

		private AudioLowPassFilter slipLowPassFilter;

		/// <summary>
		/// Base stiffnesses. Awake zeroes them, InitByType then sets them to 1, and UpdateTire
		/// multiplies from them every step.
		/// </summary>
		private float defFrontCurveStiffness;

		private float defSideCurveStiffness;

		/// <summary>
		/// Only keys 1 and 2 are read. Their time becomes the extremum or asymptote slip, and their
		/// value becomes the force.
		/// </summary>
		public AnimationCurve forwardFrictionCurve;

		public AnimationCurve sideFrictionCurve;

		/// <summary>
		/// Maps currentPressure to pCurve. pCurve sets the sidewall height, the brake torque and
		/// the wear rate.
		/// </summary>
		public AnimationCurve pressureCurve;

		private float pCurve;

		public AnimationCurve pressureFrictionCurve;

		/// <summary>
		/// Maps total slip to a target heat, which UpdateGrip scales by 100.
		/// </summary>
		public AnimationCurve slipTempCurve;

		/// <summary>
		/// Sampled at surfaceTemp / 100, both for grip and for the temperature ranges in
		/// GetTempRange.
		/// </summary>
		public AnimationCurve tempGripCurve;

		public AnimationCurve pressureGripCurve;

		public AnimationCurve wearGripCurve;

		public AnimationCurve widthGripCurve;

		private SurfaceType surfaceType;

		private float surfaceTemp;

		/// <summary>
		/// airT, airV, airP and airR follow airP = airR * airT / airV. airV is re-derived whenever
		/// pressure is set, so later heating moves airP in proportion. For example, pressure 0.65
		/// gives airP 2.6, and with airT 30 and airR 1 that gives airV ≈ 11.54. If airT rises to
		/// 40, airP becomes about 3.47.
		/// </summary>
		private float airT;

		private float airV;

		private float airP;

		private float airR;

		private float surfaceGrip;

		public float maxBumpscale;

		public float minBumpScale;

		private Material materialInstance;

		public ParticleSystem burnoutSmoke;

		public ParticleSystem burnoutSmoke2;

		private ParticleSystem.EmissionModule burnoutSmokeEmission;

		private ParticleSystem.EmissionModule burnoutSmoke2Emission;

		public ParticleSystem slipSmoke;

		private ParticleSystem.EmissionModule slipSmokeEmission;

		public ParticleSystem dirtSmoke;

		private ParticleSystem.EmissionModule dirtSmokeEmission;

		private Rim rim;

		private Hub hub;

		private WheelCollider wheelC;

		private WheelFrictionCurve sf;

		private WheelFrictionCurve ff;

		/// <summary>
		/// Static, so all tires share one "Skidmarks" parent with a SkidmarkManager. It is created
		/// by the first Init that finds it missing.
		/// </summary>
		private static Transform skidmarks;

		private Skidmark skidmark;

		private SurfaceMapLegacy.SurfaceMapLegacy surfaceMap;

		/// <summary>
		/// Surface whose sound pair is currently loaded. UpdateAudiosources compares it with
		/// surfaceType to detect a change.
		/// </summary>
		private SurfaceType previousAudioSet;

		/// <summary>
		/// Set by UpdateTire for each surface and tire-type pair. This class never reads it.
		/// </summary>
		public float dampingRatio;

		private float actualSideSlip;

		private float actualForwardSlip;

		/// <summary>
		/// Signed slips from the wheel hit. Their absolute values in actualForwardSlip and
		/// actualSideSlip drive grip, smoke, skidmarks and sound.
		/// </summary>
		private float actualSideSlipWithDirection;

		private float actualForwardSlipWithDirection;

		private WheelHit contactPoint;

		private AudioSource sfx;

		private AudioSource sfxSlip;

		private bool burnout;

		/// <summary>
		/// Wear for the current step. FixedUpdate zeroes it, UpdateGrip adds to it, and FixedUpdate
		/// then subtracts it from modifier.
		/// </summary>
		private float wear;

		/// <summary>
		/// Created in Init with counts 150, 50, 10 and 10. A true result from Tick() gates the
		/// periodic work each timer guards.
		/// </summary>
		private VTimer preInitTimer;

		private VTimer bumpScaleTimer;

		private VTimer surfaceTimer;

		private VTimer heightTimer;

		private float actualForce;

		public float Radius
		{
			get { return radius; }
		}

		/// <summary>
		/// mass × radius². For example, mass 10 and radius 0.33 give about 1.089.
		/// </summary>
		public float Inertia
		{
			get { return mass * (radius * radius); }
		}

		public TireType Type
		{
			get { return type; }
		}

		public float BrakeTorque
		{
			get { return brakeTorque; }
		}

		public bool IsFront
		{
			get { return isFront; }
		}

		public bool IsLeft
		{
			get { return isLeft; }
		}

		/// <summary>
		/// Reports false when no hub was found.
		/// </summary>
		public bool IsMotorized
		{
			get { return hub != null ? hub.IsMotorized : false; }
		}

		/// <summary>
		/// The setter clamps to 0..1, sets airP, and re-derives airV so the current airT matches
		/// the new pressure. When airP is 0 the division is skipped and airV keeps its old value.
		/// </summary>
		public float CurrentPressure
		{
			get { return currentPressure;} 
			set
			{
				currentPressure = Mathf.Clamp01(value);
				airP = currentPressure * 4;
				if (airP != 0)
				{
					airV = airT * airR / airP;
				}
			}
		}

		public float DefaultPressure
		{
			get { return defPressure;}
			set { defPressure = Mathf.Clamp01(value);}
		}

		/// <summary>
		/// A change here is picked up by UpdateAudiosources on the next grounded step, which swaps
		/// the sound pair.
		/// </summary>
		public SurfaceType SurfaceType
		{
			get { return surfaceType; }
			set
			{
				if (value != surfaceType)
				{
					surfaceType = value;
				}
			}
		}

		/// <summary>
		/// Tread temperature on the MIN_TEMP..MAX_TEMP scale. Grip curves read it divided by 100.
		/// </summary>
		public float SurfaceTemperature
		{
			get { return surfaceTemp;}
			set { surfaceTemp = value;}
		}

		public float AirTemperature
		{
			get { return airT;}
		}

		public float AirPressure
		{
			get { return airP;}
		}

		public float SurfaceGrip
		{
			get { return surfaceGrip;}
		}

		public WheelCollider WheelC
		{
			get { return wheelC; } 
		}

		public float ActualSideSlip
		{
			get { return actualSideSlip; }
		}

		public float ActualForwardSlip
		{
			get { return actualForwardSlip; }
		}

		/// <summary>
		/// Gives every non-null surface sound a low-pass filter, which UpdateAudiosources fetches
		/// later and PlaySound switches on in cockpit view. blownoutSFX gets none. Zeroing the base
		/// stiffnesses makes InitByType set them to 1.
		/// </summary>
		public void Awake()
		{
			inited = false;
			defFrontCurveStiffness = 0;
			defSideCurveStiffness = 0;
			if (sandSFX != null)
			{
				sandSFX.gameObject.AddComponent<AudioLowPassFilter>();
			}
			if (sandSlipSFX != null)
			{
				sandSlipSFX.gameObject.AddComponent<AudioLowPassFilter>();
			}
			if (dirtSFX != null)
			{
				dirtSFX.gameObject.AddComponent<AudioLowPassFilter>();
			}
			if (dirtSlipSFX != null)
			{
				dirtSlipSFX.gameObject.AddComponent<AudioLowPassFilter>();
			}
			if (tarmacSFX != null)
			{
				tarmacSFX.gameObject.AddComponent<AudioLowPassFilter>();
			}
			if (tarmacSlipSFX != null)
			{
				tarmacSlipSFX.gameObject.AddComponent<AudioLowPassFilter>();
			}
			if (grassSFX != null)
			{
				grassSFX.gameObject.AddComponent<AudioLowPassFilter>();
			}
			if (grassSlipSFX != null)
			{
				grassSlipSFX.gameObject.AddComponent<AudioLowPassFilter>();
			}
		}

		/// <summary>
		/// While true, FixedUpdate records the lowest settled contact force as restingForce. Init
		/// clears it.
		/// </summary>
		private bool preInit = true;

		/// <summary>
		/// Order matters here. Reset needs car, because it reads car.Mass, and it also resets
		/// temperature and pressure, so airV is derived from fresh values. If base.Init left inited
		/// false, the method stops before looking up any links. At the end, inited is cleared again
		/// when the hub, suspension, rim or collider is missing.
		/// </summary>
		public override void Init()
		{
			base.Init();

			preInit = false;

			surfaceMap = null;
			hub = null;
			rim = null;
			sfx = null;
			sfxSlip = null;

			// With no default stored, the current pressure becomes the default.
			if (defPressure == 0)
			{
				defPressure = currentPressure;
			}

			preInitTimer = new VTimer(150);
			bumpScaleTimer = new VTimer(50);
			surfaceTimer = new VTimer(10);
			heightTimer = new VTimer(10);

			isFront = false;
			isLeft = false;

			Reset();
			
			airP = currentPressure * 4;
			airV = (airR * airT) / airP;

			if (!inited)
			{
				return;
			}

			surfaceMap = (SurfaceMapLegacy.SurfaceMapLegacy) FindObjectOfType(typeof(SurfaceMapLegacy.SurfaceMapLegacy));
			rim = (Rim) VFactory.FindComponentUp("Rim", transform, false);
			if (rim != null)
			{
				wheelC = rim.wheel;
				// The collider carries the combined rim and tire mass.
				wheelC.mass = rim.mass + (float) mass;
			}
			else
			{
				wheelC = null;
			}

			hub = (Hub) VFactory.FindComponentUp("Hub", transform, false);
			if (hub != null)
			{
				isFront = hub.IsFront;
				isLeft = hub.IsLeft;

				Transform tire3D = VFactory.FindChild(transform, "3D");
				if (tire3D != null)
				{
					// Left-side tires take mirroringScale so the mesh faces outward. Right-side
					// tires keep unit scale.
					tire3D.localScale = isLeft ? mirroringScale : Vector3.one;

					Transform tireMesh = tire3D.GetChild(0);
					if (tireMesh != null)
					{
						Transform mRenderer2 = tireMesh.GetChild(0);
						if (mRenderer2 != null && Application.isPlaying)
						{
							MeshRenderer mRenderer = mRenderer2.gameObject.GetComponent<MeshRenderer>();
							if (mRenderer != null)
							{
								// A per-tire copy of the material, so setting _BumpScale in
								// UpdateBumpScale changes only this tire. OnDestroy destroys it.
								materialInstance = new Material(mRenderer.sharedMaterial);
							}
						}
					}
				}
			}

			// InitBySize must follow InitByType because it overwrites the stiffnesses with base ×
			// widthFactor. ResetWheel then pushes the result to the collider, and
			// UpdateWheelHeight sets the radius from pressure.
			InitByType();
			InitBySize();
			ResetWheel();
			UpdateWheelHeight();

			if (skidmarks == null)
			{
				skidmarks = new GameObject("Skidmarks").transform;
				skidmarks.gameObject.AddComponent<SkidmarkManager>();
			}

			InitSmoke();
			UpdateBumpScale();

			FindOptimalTempValue();

			if (hub == null || hub.suspension == null || rim == null || !inited || wheelC == null)
			{
				inited = false;
			}
		}

		/// <summary>
		/// Key 0 of each friction curve is ignored. If either curve has fewer than three keys, the
		/// field defaults stay.
		/// </summary>
		private void InitByType()
		{
			if (defSideCurveStiffness == 0 || defFrontCurveStiffness == 0)
			{
				defFrontCurveStiffness = 1;
				defSideCurveStiffness = 1;
			}

			if (sideFrictionCurve.keys.Length < 3 || forwardFrictionCurve.keys.Length < 3)
			{
				return;
			}

			var keysF = forwardFrictionCurve.keys;
			frontCurveExtremumSlip = keysF[1].time;
			frontCurveExtremumValue = keysF[1].value;
			frontCurveAsymptoteSlip = keysF[2].time;
			frontCurveAsymptoteValue = keysF[2].value;
			frontCurveStiffness = defFrontCurveStiffness;

			var keysS = sideFrictionCurve.keys;
			sideCurveExtremumSlip = keysS[1].time;
			sideCurveExtremumValue = keysS[1].value;
			sideCurveAsymptoteSlip = keysS[2].time;
			sideCurveAsymptoteValue = keysS[2].value;
			sideCurveStiffness = defSideCurveStiffness;
		}

		private float optimalTemp = 0;
		private float optimalGripValue = 0;

		/// <summary>
		/// Scans tempGripCurve from 0 to its last key in 0.1 steps and keeps the first highest
		/// grip. For example, a curve peaking at 0.9 gives optimalTemp 0.9, which is a surface
		/// temperature of 90. An empty or missing curve leaves both values at 0.
		/// </summary>
		private void FindOptimalTempValue()
		{
			if (tempGripCurve != null && tempGripCurve.length > 0)
			{
				var lastKey = tempGripCurve[tempGripCurve.length - 1];
				optimalGripValue = 0;
				for (float t = 0; t <= lastKey.time; t += 0.1f)
				{
					var gripValue = tempGripCurve.Evaluate(t);
					if (gripValue > optimalGripValue)
					{
						optimalTemp = t;
						optimalGripValue = gripValue;
					}
				}
			}
		}

		/// <summary>
		/// Returns NONE when no peak was found. f is the current grip divided by the peak grip.
		/// NORMAL is tested first, so anything within 1% of the peak counts as NORMAL on either
		/// side. For example, with a peak at 0.9 and surfaceTemp 60: t is 0.6, so if f is 0.9 the
		/// result is COLD. Above the peak, f = 0.98 gives WARM and f = 0.95 gives HOT.
		/// </summary>
		public TempRange GetTempRange()
		{
			if (optimalTemp == 0 || optimalGripValue == 0)
			{
				return TempRange.NONE;
			}

			var t = SurfaceTemperature / 100f;
			var f = tempGripCurve.Evaluate(t) / optimalGripValue;

			if (f >= 0.99f)
			{
				return TempRange.NORMAL;
			}

			if (t < optimalTemp)
			{
				return TempRange.COLD;
			}

			if (f >= 0.97f)
			{
				return TempRange.WARM;
			}

			return TempRange.HOT;
		}

		/// <summary>
		/// For example, width 200 gives 0.4, so widthFactor = widthGripCurve(0.4) and
		/// maxCamberRatio = Lerp(1.1, 1.05, 0.4) = 1.08. A curve with no keys gives a factor of 1.
		/// </summary>
		private void InitBySize()
		{
			width = Mathf.Clamp(width, 10, MAX_WIDTH);

			if (widthGripCurve.keys.Length > 0)
			{
				widthFactor = widthGripCurve.Evaluate(width / MAX_WIDTH);
			}
			else
			{
				widthFactor = 1;
			}

			frontCurveStiffness = defFrontCurveStiffness * widthFactor;
			sideCurveStiffness = defSideCurveStiffness * widthFactor;

			maxCamberRatio = Mathf.Lerp(1.1f, 1.05f, width / MAX_WIDTH);

		}

		/// <summary>
		/// Caches each system's emission module and stops all of them. The burnout emitter radius
		/// follows the collider radius when there is one.
		/// </summary>
		private void InitSmoke()
		{
			if (burnoutSmoke != null)
			{
				ParticleSystem.ShapeModule shapeModule = burnoutSmoke.shape;

				burnoutSmokeEmission = burnoutSmoke.emission;
				burnoutSmoke.Stop();

				if (wheelC != null)
				{
					shapeModule.radius = wheelC.radius;
				}
				else
				{
					shapeModule.radius = radius;
				}
			}

			if (burnoutSmoke2 != null)
			{
				burnoutSmoke2Emission = burnoutSmoke2.emission;
				burnoutSmoke2.Stop();
			}

			if (slipSmoke != null)
			{
				slipSmoke.Stop();
				slipSmokeEmission = slipSmoke.emission;
			}

			if (dirtSmoke != null)
			{
				dirtSmoke.Stop();
				dirtSmokeEmission = dirtSmoke.emission;
			}
		}

		/// <summary>
		/// WheelFrictionCurve is a struct. The curves are read from the collider so the fields not
		/// set here are kept, edited, and written back. With no collider, sf and ff just hold the
		/// values. pCurve is refreshed last.
		/// </summary>
		public void ResetWheel()
		{
			if (wheelC != null)
			{
				sf = wheelC.sidewaysFriction;
				ff = wheelC.forwardFriction;
			}

			ff.asymptoteSlip = frontCurveAsymptoteSlip;
			ff.asymptoteValue = frontCurveAsymptoteValue;
			ff.extremumSlip = frontCurveExtremumSlip;
			ff.extremumValue = frontCurveExtremumValue;
			ff.stiffness = frontCurveStiffness;

			sf.asymptoteSlip = sideCurveAsymptoteSlip;
			sf.asymptoteValue = sideCurveAsymptoteValue;
			sf.extremumSlip = sideCurveExtremumSlip;
			sf.extremumValue = sideCurveExtremumValue;
			sf.stiffness = sideCurveStiffness;

			if (wheelC != null)
			{
				wheelC.forwardFriction = ff;
				wheelC.sidewaysFriction = sf;
			}

			pCurve = pressureCurve.Evaluate(currentPressure);
		}

		/// <summary>
		/// Clears slip, force and angle statistics. restingForce starts at car.Mass × 1.8 and never
		/// at 0, because UpdateGrip divides by it. camberTreshold in degrees is 8 for offroad, 5
		/// for street, 3 for slick and 2 otherwise. InitBySize restores the maxCamberRatio zeroed
		/// above.
		/// </summary>
		public override void Reset(VProp newProp = null)
		{
			actualSideSlip = 0;
			actualForwardSlip = 0;
			actualSideSlipWithDirection = 0;
			actualForwardSlipWithDirection = 0;
			actualForce = 0;
			restingForce = this.car.Mass * 1.8f;
			if (restingForce == 0)
				restingForce = 1;
			restingAngle = 0;
			maxForce = 0;
			maxCamberRatio = 0;
			actualAngle = 0;
			minAngle = 0;
			maxAngle = 0;
			burnout = false;

			dampingRatio = 1;
			surfaceGrip = 1;

			airR = 1f;

			if (type == TireType.offroad)
			{
				camberTreshold = 8;
			}
			else if (type == TireType.street)
			{
				camberTreshold = 5;
			}
			else if(type == TireType.slick)
			{
				camberTreshold = 3;
			}
			else
			{
				camberTreshold = 2;
			}

			ResetTemperature();
			InitBySize();

			base.Reset(newProp);
		}

		/// <summary>
		/// Reference load. UpdateGrip clamps force / restingForce to 0.8..1.2 as a wear factor.
		/// </summary>
		public float restingForce = 0;
		public float restingAngle = 0;

		/// <summary>
		/// Contact lean in degrees tolerated before UpdateTire starts reducing friction.
		/// </summary>
		private float camberTreshold = 0;
		private float actualAngle = 0;

		public float maxForce = 0;
		public float minAngle = 0;
		public float maxAngle = 0;

		private float maxCamberRatio = 0;

		/// <summary>
		/// Does nothing while the hub, suspension, rim or collider is missing, or while the tire is
		/// neither inited nor attached to a car. The surface is sampled only above speed 5 and
		/// outside the Parking and Stop AI modes. All tire work below runs only while the hub is
		/// grounded.
		/// </summary>
		public void FixedUpdate()
		{
			if ((!inited && this.car == null) || (hub == null || hub.suspension == null || rim == null || wheelC == null))
			{
				return;
			}

			if (preInit && preInitTimer.Tick() && restingForce != 0)
			{
				preInit = false;
			}

			if (surfaceTimer.Tick())
			{
				if (car.speed > 5 &&
					car.AiMode != AIMode.Parking &&
					car.AiMode != AIMode.Stop &&
					surfaceMap)
				{
					surfaceType = surfaceMap.GetSurfaceType(transform.position);
				}
			}

			if (heightTimer.Tick())
			{
				UpdateWheelHeight();
			}

			wear = 0;
			
			if (hub.Grounded)
			{
				contactPoint = hub.suspension.Hit;

				actualForwardSlipWithDirection = contactPoint.forwardSlip;
				actualSideSlipWithDirection = contactPoint.sidewaysSlip;
				
				actualForwardSlip = Mathf.Abs(actualForwardSlipWithDirection);
				actualSideSlip = Mathf.Abs(actualSideSlipWithDirection);

				actualForce = contactPoint.force;

				if (actualForce > maxForce)
				{
					maxForce = actualForce;
				}

				// Angle between the centre-to-contact vector and the wheel's right axis, minus 90.
				// A contact straight below the centre gives 90°, which is 0 lean. The sign is
				// flipped on the left so both sides read the same way.
				Vector3 lineN = contactPoint.point - hub.suspension.wheel.transform.position;
				var currentAngleMed = Vector3.Angle(lineN, hub.suspension.wheel.transform.right);
				var currentAngle = currentAngleMed - 90;

				if (isLeft)
				{
					currentAngle = -currentAngle;
				}

				actualAngle = currentAngle;
				// Tracks the extreme lean since the last Reset. With the else-if, a single sample
				// updates only one of the two.
				if (actualAngle > maxAngle)
				{
					maxAngle = actualAngle;
				}
				else if (actualAngle < minAngle)
				{
					minAngle = actualAngle;
				}

				if (preInit)
				{
					var axisRatio = hub.suspension.travelAxisRatio;
					// Calibrates only when suspension travel is within 1% of its rest ratio and
					// the car is nearly unaccelerated. It keeps the lowest force seen and restarts
					// the maxima.
					if (axisRatio > 0.99f && axisRatio < 1.01f && car.gForce.magnitude < 0.1f)
					{
						if (restingForce == 0 || actualForce < restingForce)
						{
							restingForce = actualForce;
							restingAngle = actualAngle;
							maxForce = 0;
							maxAngle = 0;
						}
					}
				}

				// UpdateTire runs UpdateGrip, which fills wear for the block below. UpdateSmoke
				// sets the burnout flag that UpdateSounds reads.
				UpdateTire();
				UpdateSmoke();
				UpdateSkidmark();
				UpdateDirt();
				UpdateSounds();
				UpdateAudiosources();

				if (IsWearAllowed)
				{
					// Wear cannot take modifier below 0.1. For example, 0.5 minus 0.001 gives
					// 0.499, and a modifier already at 0.1 or lower is left alone.
					if (modifier > 0.1f)
						modifier = (modifier - wear >= 0.1f ? modifier - wear : 0.1f);
				}
			}
		}

		/// <summary>
		/// Runs per frame. FixedUpdate touches effects only while grounded, so here an airborne
		/// wheel closes its skidmark and stops all smoke and the current surface sounds.
		/// </summary>
		private void Update()
		{
			// Bails out only when both fixedDeltaTime is 0 and the tire is not inited.
			if (Time.fixedDeltaTime == 0f && !inited)
			{
				return;
			}

			if (bumpScaleTimer != null && bumpScaleTimer.Tick())
			{
				UpdateBumpScale();
			}

			if (hub != null && !hub.Grounded)
			{
				if (skidmark != null)
				{
					skidmark.Close();
					skidmark = null;
				}

				if (burnoutSmoke != null && burnoutSmoke.isPlaying)
				{
					burnoutSmoke.Stop();
				}

				if (burnoutSmoke2 != null && burnoutSmoke2.isPlaying)
				{
					burnoutSmoke2.Stop();
				}

				if (slipSmoke != null && slipSmoke.isPlaying)
				{
					slipSmoke.Stop();
				}

				if (dirtSmoke != null && dirtSmoke.isPlaying)
				{
					dirtSmoke.Stop();
				}

				if (sfx != null && sfxSlip != null)
				{
					PlaySound(sfx, false);
					PlaySound(sfxSlip, false);
				}
			}
		}

		protected override void InternalCommand(InternalCommandType command)
		{
			
			switch (command)
			{
				// Ends the current skidmark so it does not stretch to the new position, and
				// resamples the surface right away instead of waiting for surfaceTimer.
				case InternalCommandType.RepositionCar:
					
					CloseSkidmark();
					
					if (surfaceMap != null)
					{
						surfaceType = surfaceMap.GetSurfaceType(transform.position);
					}

					break;
			}
		}

		public void CloseSkidmark()
		{
			if (skidmark != null)
			{
				skidmark.Close();
				skidmark = null;
			}
		}

		/// <summary>
		/// Maps modifier from maxDamage..1 onto minBumpScale..maxBumpscale. For example, with
		/// maxDamage 0.2 and modifier 0.6, t is 0.5. Lerp clamps t for modifiers below maxDamage.
		/// </summary>
		private void UpdateBumpScale()
		{
			if (materialInstance != null)
			{
				materialInstance.SetFloat("_BumpScale", Mathf.Lerp(minBumpScale, maxBumpscale, (modifier - maxDamage) / (1.0f - maxDamage)));
			}
		}

		/// <summary>
		/// Steps tread temperature toward a slip-based target, derives air temperature and pressure
		/// from it, adds wear, and checks for a blowout. Otherwise it sets surfaceGrip from
		/// temperature, wear and pressure. Rates are scaled by Time.deltaTime, which inside
		/// FixedUpdate is the fixed step.
		/// </summary>
		private void UpdateGrip(float frontSlip, float sideSlip, float force)
		{
			float envTemp = VFactory.envAirTemperature;

			float heatFactor = 20f * Time.deltaTime;
			float coolFactor = 0.06f * Time.deltaTime;
			float wear = 0.0000001f * Time.deltaTime;
			// Equals 6 × modifier, so a tire at modifier 0.5 bursts at airP 3 instead of 6.
			float blownoutPressure = 4 * modifier * 1.5f;

			float slip = frontSlip + sideSlip;

			// The surface scales ambient temperature, both rates and wear. Every surface not
			// listed, such as DIRT or GRASS, takes the last set.
			switch (surfaceType)
			{
				case SurfaceType.TARMAC:
					envTemp *= 1.7f;
					heatFactor *= 1.0f;
					coolFactor *= 1.25f;
					wear *= 1.0f;
					break;
				case SurfaceType.RACETARMAC:
					envTemp *= 1.5f;
					heatFactor *= 0.9f;
					coolFactor *= 1.6f;
					wear *= 1.1f;
					break;
				case SurfaceType.GRAVEL:
					envTemp *= 0.85f;
					heatFactor *= 1.1f;
					coolFactor *= 1.00f;
					wear *= 1.05f;
					break;
				case SurfaceType.SAND:
					envTemp *= 1.2f;
					heatFactor *= 1.15f;
					coolFactor *= 1.10f;
					wear *= 1.2f;
					break;
				case SurfaceType.SALTLAKE:
					envTemp *= 1.2f;
					heatFactor *= 1.05f;
					coolFactor *= 1.00f;
					wear *= 1.25f;
					break;
				default:
					envTemp *= 0.8f;
					heatFactor *= 1.2f;
					coolFactor *= 0.8f;
					wear *= 0.8f;
					break;
			}

			switch (type)
			{
				case TireType.slick:
				case TireType.drag:
					heatFactor *= 1.1f;
					coolFactor *= 1.5f;
					break;
				case TireType.offroad:
					heatFactor *= 1.1f;
					coolFactor *= 0.95f;
					break;
				case TireType.street:
					break;
			}

			// The target is the curve heat weighted 2:1 against envTemp, plus (speed + 10) / 10.
			// For example, curve 0.6 and envTemp 34 give (60 + 60 + 34) / 3 ≈ 51.3, and speed 20
			// adds 3.
			var appSlipHeat = slipTempCurve.Evaluate(slip) * 100;

			appSlipHeat = (appSlipHeat + appSlipHeat + envTemp) / 3;
			appSlipHeat += (car.speed + 10) / 10;

			if (appSlipHeat >= surfaceTemp)
			{
				// Rises toward the target by a lerp fraction proportional to pressure and slip, so
				// zero slip means no heating.
				var change = airP / MAX_PRESSURE_BAR * coolFactor * slip;
				surfaceTemp = Mathf.Lerp(surfaceTemp, appSlipHeat, change);
			}
			else
			{
				// Falls in proportion to speed (at least 0.1), airR, (1 - slip) and the relative
				// gap. The clamp stops it at the target instead of overshooting.
				var change = Mathf.Max(car.speed * 0.002f, 0.1f);
				surfaceTemp -= change * airR * heatFactor * (1 - slip) * (1 - appSlipHeat / surfaceTemp);
				surfaceTemp = Mathf.Clamp(surfaceTemp, appSlipHeat, MAX_TEMP);
			}

			if (modifier > 0)
			{
				var wearByPressure = 1f;

				// Low pressure wears fast. For example, pCurve 0.1 gives Lerp(500, 10, 0.3) = 353,
				// and pCurve 0.29 gives about 74. At pCurve 0.5 it is (1 - 0.0625) × 2 = 1.875.
				if (pCurve < 0.3f)
				{
					wearByPressure = Mathf.Lerp(500f, 10f, pCurve * 3f);
				}
				else
				{
					wearByPressure = (1f - (pCurve * pCurve * pCurve * pCurve)) * 2;
				}
				
				var customSlipFactor = Mathf.Clamp(force / restingForce, 0.8f, 1.2f);
				// The field this.wear accumulates here, while the local wear is this step's base
				// rate. Each step's addition is capped at 1.
				this.wear += Mathf.Clamp01((frontSlip + sideSlip) * (surfaceTemp * surfaceTemp) * wearByPressure * customSlipFactor * wear);

				const float r = 10;
				// Inner air is weighted 10:1 toward MIN_TEMP. For example, surfaceTemp 140 gives
				// airT = (300 + 140) / 11 = 40. currentPressure is written directly, bypassing the
				// setter, so airV stays fixed and heat raises pressure.
				airT = (MIN_TEMP * r + surfaceTemp) / (r + 1);
				airP = airR * airT / airV;
				currentPressure = (airP / 4);
			}

			// Heavy damage, a flat, or overpressure all count as a blowout. The burst sound plays
			// only for overpressure on a tire that still has a positive modifier.
			var blownout = modifier <= maxDamage || airP == 0 || airP >= blownoutPressure;

			if (blownout)
			{
				if (modifier > 0 && airP > blownoutPressure)
				{
					if (blownoutSFX != null && !blownoutSFX.isPlaying)
					{
						blownoutSFX.pitch = 1;
						blownoutSFX.Play();
					}
				}

				// currentPressure and modifier end at 0 and grip at 0.2. The return skips the grip
				// formula.
				airP = 0;
				surfaceGrip = 0.2f;
				ResetTemperature();
				currentPressure = 0;
				modifier = 0f;
				return;
			}

			// Product of the temperature, wear and pressure curves, clamped to 0..1. UpdateTire
			// applies it to forward friction only.
			surfaceGrip = Mathf.Clamp01(tempGripCurve.Evaluate(surfaceTemp / 100f) * wearGripCurve.Evaluate(modifier) * pressureGripCurve.Evaluate(currentPressure));

		}

		/// <summary>
		/// Collider radius is the rim radius plus the sidewall scaled by pCurve. For example,
		/// radius 0.33, rim 0.25 and pCurve 0.8 give 0.314. With pCurve 0.2 the sidewall of 0.016
		/// is floored to 0.03, giving 0.28.
		/// </summary>
		private void UpdateWheelHeight()
		{
			if (wheelC != null)
			{
				if (rim != null)
				{
					pCurve = pressureCurve.Evaluate(currentPressure);
					float oldRadius = wheelC.radius;
					float diff = (radius - rim.radius) * pCurve;
					if (diff < minHeight)
						diff = minHeight;
					wheelC.radius = rim.radius + diff;
					var pressureDiff = 1f - pCurve;
					// Brake torque is recomputed only when the radius actually changed. For
					// example, pCurve 0.8 and width 200 give 0.2 × 200 × 0.4 = 16.
					if (oldRadius != wheelC.radius)
					{
						brakeTorque = pressureDiff * width * 0.4f;
					}

				}
				else
				{
					wheelC.radius = radius;
				}
			}
		}

		private void UpdateTire()
		{

			if (wheelC == null)
				return;

			// Stiffness is rebuilt from the base values every step, so widthFactor is applied only
			// once, at the end. Surfaces with no case, such as GRAVEL, keep multipliers of 1 and
			// dampingRatio 1.
			float forwardfriction_value = defFrontCurveStiffness;
			float sidefriction_value = defSideCurveStiffness;
			float maxForceRatio = 1;
			float stiffnessRatio = 1;
			dampingRatio = 1;
			switch (this.surfaceType)
			{
				case SurfaceType.TARMAC:
					switch (this.type)
					{
						case TireType.street:
							forwardfriction_value *= 1;
							sidefriction_value *= 1;

							dampingRatio = 1.1f;

							break;
						case TireType.offroad:
							forwardfriction_value *= 1;
							sidefriction_value *= 1;
							dampingRatio = 1.2f;
							break;
						case TireType.slick:
							forwardfriction_value *= 1;
							sidefriction_value *= 1f;
							dampingRatio = 1 ;
							break;
						case TireType.drag:
							forwardfriction_value *= 1;
							sidefriction_value *= 1;
							dampingRatio = 1 ;
							break;
						default:
							break;
					}
					stiffnessRatio = 1;
					break;
				case SurfaceType.RACETARMAC:
					switch (this.type)
					{
						case TireType.street:
							forwardfriction_value *= 1.02f;
							sidefriction_value *= 1.02f;
							dampingRatio = 1.25f;


							break;
						case TireType.offroad:
							forwardfriction_value *= 1;
							sidefriction_value *= 1f;
							dampingRatio = 1.5f;
							break;
						case TireType.slick:
							forwardfriction_value *= 1.02f;
							sidefriction_value *= 1.02f;
							dampingRatio =  1 ;
							break;
						case TireType.drag:
							forwardfriction_value *= 1.03f;
							sidefriction_value *= 1.03f;
							dampingRatio = 0.95f ;
							break;
						default:
							break;
					}
					stiffnessRatio =  1 ;
					break;
				case SurfaceType.DIRT:
					switch (this.type)
					{
						case TireType.street:
							forwardfriction_value *= 0.9f;
							sidefriction_value *= 0.9f;
							dampingRatio = 3.6f;

							break;
						case TireType.offroad:
							forwardfriction_value *= 1;
							sidefriction_value *= 1;
							dampingRatio = 2.4f;
							break;
						case TireType.slick:
							forwardfriction_value *= 0.55f;
							sidefriction_value *= 0.6f;
							dampingRatio = 3.6f;
							break;
						case TireType.drag:
							forwardfriction_value *= 0.6f;
							sidefriction_value *= 0.6f;
							dampingRatio = 3.6f;
							break;
						default:
							break;
					}
					stiffnessRatio = 1.1f;
					break;

				case SurfaceType.MUD:
				case SurfaceType.SNOW:
				case SurfaceType.SAND:
				case SurfaceType.GRASS:
					switch (this.type)
					{
						case TireType.street:
							forwardfriction_value *= 0.7f;
							sidefriction_value *= 0.75f;
							dampingRatio = 18f;

							break;
						case TireType.offroad:
							forwardfriction_value *= 0.85f;
							sidefriction_value *= 0.9f;
							dampingRatio = 10;
							break;
						case TireType.slick:
							forwardfriction_value *= 0.45f;
							sidefriction_value *= 0.5f;
							dampingRatio = 18;
							break;
						case TireType.drag:
							forwardfriction_value *= 0.45f;
							sidefriction_value *= 0.5f;
							dampingRatio = 18;
							break;
						default:
							break;
					}
					stiffnessRatio = 1.2f;
					break;

				case SurfaceType.SALTLAKE:
					switch (this.type)
					{
						case TireType.street:
							forwardfriction_value *= 0.9f;
							sidefriction_value *= 0.9f;
							dampingRatio = 1;

							break;
						case TireType.offroad:
							forwardfriction_value *= 0.98f;
							sidefriction_value *= 0.98f;
							dampingRatio = 1;
							break;
						case TireType.slick:
							forwardfriction_value *= 0.9f;
							sidefriction_value *= 0.85f;
							dampingRatio = 1 ;

							break;
						case TireType.drag:
							forwardfriction_value *= 0.93f;
							sidefriction_value *= 0.85f;
							dampingRatio = 1;
							break;
						default:
							break;
					}
					stiffnessRatio = 1.1f;
					break;
			}

			UpdateAudiosources();

			maxForceRatio = 1;
			// forceRatio peaks at 1 when the load equals 5 × mass × stiffnessRatio. For example,
			// mass 1000 gives a threshold of 5000, and both 2500 and 10000 give 0.5, which with a
			// maxCamberRatio of 1.08 multiplies friction by 1.04. It applies only above speed 5.
			float forceTreshold = 5 * this.car.Mass * stiffnessRatio;
			float forceRatio = 0;
			if (this.car.speed > 5)
			{
				if (actualForce <= forceTreshold)
				{
					forceRatio = actualForce / forceTreshold;
				}
				else
				{
					forceRatio = forceTreshold / actualForce;
				}

				maxForceRatio *= Mathf.Lerp(1, maxCamberRatio, forceRatio);
			}

			// Lean beyond the threshold cuts friction by up to 2% over 90°. For example, a street
			// tire at 14° has 9 / 90 = 0.1, giving 0.998.
			var angleTemp = Mathf.Abs(actualAngle);
			if (angleTemp > camberTreshold)
			{
				angleTemp -= camberTreshold;
				var tempLimit = 90;
				var limitedAngleTemp = Mathf.Clamp01((angleTemp / tempLimit));
				maxForceRatio *= Mathf.Lerp(1, 0.98f, limitedAngleTemp);
			}
			sidefriction_value *= maxForceRatio;
			forwardfriction_value *= maxForceRatio;

			// Side friction is boosted by 13% in Race AI mode.
			if (this.car.AiMode == AIMode.Race)
				sidefriction_value *= 1.13f;

			// Must run before surfaceGrip is read on the next line, because UpdateGrip recomputes
			// it from this step's slip and load.
			UpdateGrip(actualForwardSlip, actualSideSlip, actualForce);

			// Gripvalue based on surface + temperature
			forwardfriction_value *= this.surfaceGrip;

			//If damage gost under 0.7 grip should be lowered
			float damper = 1f;
			if (modifier < 0.7f)
			{
				// For example, modifier 0.35 gives damper 0.5, so stiffness is 70% of full. A
				// modifier of 0 leaves 40%.
				damper = modifier / 0.7f;
			}

			// Read, modify and write back, because the friction curves are structs. The curve
			// shape set by ResetWheel is kept, and only the stiffness changes.
			sf = wheelC.sidewaysFriction;
			ff = wheelC.forwardFriction;
			sf.stiffness = Mathf.Lerp(sidefriction_value * 0.4f, sidefriction_value, damper) * widthFactor;
			ff.stiffness = Mathf.Lerp(forwardfriction_value * 0.4f, forwardfriction_value, damper) * widthFactor;
			wheelC.sidewaysFriction = sf;
			wheelC.forwardFriction = ff;

		}

		/// <summary>
		/// Burnout smoke needs both systems, tarmac, positive acceleration, forward slip above 0.4
		/// and a temperature above 70. The dense emitter starts only above 90 and 0.45. For
		/// example, temperature 100 and slip 0.5 give rates of 500 and 50. Slip smoke needs
		/// combined slip above 0.3 on tarmac above 60, and its rate equals the temperature.
		/// </summary>
		private void UpdateSmoke()
		{

			//BURNOUT
			bool tarmac = (surfaceType == SurfaceType.TARMAC || surfaceType == SurfaceType.RACETARMAC);
			float slip = actualForwardSlip + actualSideSlip;
			if (burnoutSmoke != null && burnoutSmoke2 != null && tarmac && car.acceleration > 0.0f && actualForwardSlip > 0.4f && surfaceTemp > 70)
			{
				if (surfaceTemp > 90 && actualForwardSlip > 0.45f)
				{
					if (burnoutSmoke.isStopped)
					{
						burnoutSmoke.Play();
					}

					if (burnoutSmoke.isPlaying)
					{
						var rateOverTime = burnoutSmokeEmission.rateOverTime;
						float rate = (surfaceTemp) * actualForwardSlip * 10f;
						rateOverTime.constantMax = rate;
						rateOverTime.constantMin = rate;
						burnoutSmokeEmission.rateOverTime = rateOverTime;
					}
				}

				if (burnoutSmoke2.isStopped)
				{
					burnoutSmoke2.Play();
				}

				if (burnoutSmoke2.isPlaying)
				{
					var rateOverTime = burnoutSmoke2Emission.rateOverTime;
					float rate = (surfaceTemp) * actualForwardSlip;
					rateOverTime.constantMax = rate;
					rateOverTime.constantMin = rate;
					burnoutSmoke2Emission.rateOverTime = rateOverTime;
				}

				// Read by UpdateSounds, which runs later in the same step.
				burnout = true;
			}
			else
			{
				if (burnoutSmoke != null && burnoutSmoke.isPlaying)
				{
					burnoutSmoke.Stop();
				}

				if (burnoutSmoke2 != null && burnoutSmoke2.isPlaying)
				{
					burnoutSmoke2.Stop();
				}

				burnout = false;
			}

			//SLIP
			if (slipSmoke != null && slip > 0.3f && tarmac && surfaceTemp > 60)
			{
				if (slipSmoke.isStopped)
				{
					slipSmoke.Play();
				}

				if (slipSmoke.isPlaying)
				{
					// The emitter is placed one radius below the wheel centre, at the tread.
					slipSmoke.transform.position = transform.position + (Vector3.down * radius);
					var emission = slipSmokeEmission.rateOverTime;
					emission.constantMax = surfaceTemp;
					emission.constantMin = surfaceTemp;
					slipSmokeEmission.rateOverTime = emission;
				}
			}
			else
			{
				if (slipSmoke != null && slipSmoke.isPlaying)
				{
					slipSmoke.Stop();
				}
			}
		}

		private void UpdateDirt()
		{
			// Only above speed 5, on DIRT, SAND or SALTLAKE, with either slip above 0.2. Every
			// other path falls through to the stop at the end.
			if (car.speed > 5 && dirtSmoke != null)
			{
				if (surfaceType == SurfaceType.DIRT || surfaceType == SurfaceType.SAND || surfaceType == SurfaceType.SALTLAKE)
				{
					if (actualForwardSlip > 0.2f || actualSideSlip > 0.2f)
					{
						if (dirtSmoke.isStopped)
						{
							dirtSmoke.Play();
						}

						if (dirtSmoke.isPlaying)
						{
							dirtSmoke.transform.position = transform.position + (Vector3.down * radius);
							float speedMps = (car.speed >= 0 ? car.speed : -car.speed);

							var rateOverTime = dirtSmokeEmission.rateOverTime;
							// For example, slips of 0.3 and 0.1 at speed 20 give 40 + 20 = 60.
							// DIRT halves that to 30, which spreads to a range of 24..37.5.
							float rateValue = (actualForwardSlip + actualSideSlip) * 100 + speedMps;
							if (surfaceType == SurfaceType.DIRT)
							{
								rateValue *= 0.5f;
							}
							rateOverTime.constantMax = rateValue * 1.25f;
							rateOverTime.constantMin = rateValue * 0.8f;
							dirtSmokeEmission.rateOverTime = rateOverTime;

							// Faster wheels get shorter-lived dust. For example, speed 20 gives 2
							// seconds, and speeds of 30 or more give the floor of 1.
							float itemLifetime = 4 - (speedMps * 0.1f) ;
							if (itemLifetime < 1)
							{
								itemLifetime = 1;
							}
							ParticleSystem.MainModule mainModule = dirtSmoke.main;
							mainModule.startLifetime = itemLifetime;
						}
						return;
					}
				}
			}

			if (dirtSmoke != null && dirtSmoke.isPlaying)
			{
				dirtSmoke.Stop();
			}
		}

		private void UpdateSkidmark()
		{
			// Draws while forward slip exceeds 0.48 or side slip exceeds 0.41. Otherwise it closes
			// the mark, so the next slide starts a new one.
			if (actualForwardSlip > 0.48f || actualSideSlip > 0.41f)
			{

				if (skidmark == null)
				{
					GameObject o = new GameObject("skidmark");
					o.transform.SetParent(skidmarks, false);
					skidmark = o.AddComponent<Skidmark>();
				}

				var terrains = Terrain.activeTerrains;

				// Rotates the wheel's yaw by 90° and scales the result to 0.15. The two sampled
				// points therefore sit 0.3 apart across the contact point, and each segment spans
				// the tread.
				Vector3 behindTireDirection = (Quaternion.AngleAxis(90f + wheelC.transform.rotation.eulerAngles.y, Vector3.up) * Vector3.forward) * 0.15f;

				Vector3 firstPoint = SampleTerrainHeight(hub.suspension.Hit.point + behindTireDirection, ref terrains);
				Vector3 secondPoint = SampleTerrainHeight(hub.suspension.Hit.point - behindTireDirection, ref terrains);

				skidmark.AddPoints(firstPoint, secondPoint, width);

			}
			else
			{
				if (skidmark != null)
				{
					skidmark.Close();
					skidmark = null;
				}
			}

		}

		/// <summary>
		/// Tests pos against each terrain's horizontal footprint only, ignoring height. The first
		/// terrain that contains it supplies the ground height. Outside every terrain it returns
		/// Vector3.zero.
		/// </summary>
		private Vector3 SampleTerrainHeight(Vector3 pos, ref Terrain[] terrains)
		{
			for (int i = 0; i < terrains.Length; ++i)
			{
				var t = terrains[i];
				var terrainSize = new Vector3(t.terrainData.size.x, 1, t.terrainData.size.z);
				var terrainPos = new Vector3(t.transform.position.x + terrainSize.x / 2, 0, t.transform.position.z + terrainSize.z / 2);

				var terrainBounds = new Bounds(terrainPos, terrainSize);
				if (terrainBounds.Contains(new Vector3(pos.x, 0.0f, pos.z)))
				{
					float y = t.SampleHeight(pos) + t.transform.position.y;
					return new Vector3(pos.x, y, pos.z);
				}
			}
			return Vector3.zero;
		}

		/// <summary>
		/// NaN or out-of-range pressure falls back to DEFAULT_PRESSURE. Pressure becomes both the
		/// default and the current value, and the radius follows. Any exception is discarded, and
		/// the remaining steps are skipped.
		/// </summary>
		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);

				float tmpPressure = newProp.GetFloat("pressure", DEFAULT_PRESSURE);
				if (float.IsNaN(tmpPressure) || tmpPressure > 1f || tmpPressure < 0f)
				{
					tmpPressure = DEFAULT_PRESSURE;
				}
				this.defPressure = tmpPressure;
				this.CurrentPressure = tmpPressure;

				UpdateWheelHeight();
			}
			catch (Exception)
			{

			}
		}

		public override VProp GetProp()
		{
			VProp p = base.GetProp();
			// Persists the default pressure, not the current one.
			p.SetFloat("pressure", defPressure);
			return p;
		}

		//Sounds
		private void UpdateSounds()
		{
			if (sfx == null || sfxSlip == null)
			{
				return;
			}
			// Rolling sound plays above speed 2.
			if (car.speed > 2)
			{
				PlaySound(sfx, true);
			}
			else
			{
				PlaySound(sfx, false);
			}
			// Slip sound plays on side slip above 0.3, or on forward slip above 0.35 when the car
			// is above speed 10 or in a burnout.
			if ((actualForwardSlip > 0.35f && (car.speed > 10|| burnout)) || actualSideSlip > 0.3f)
			{
				var volume = (actualSideSlip + actualForwardSlip) / 2 + surfaceTemp / 200f;
				// The value passed on is 3.1 - 3 × pressure, times 5 in a burnout, clamped to
				// 0..1. For example, pressure 0.9 gives 0.4, and pressure 0.65 gives 1.15, which
				// clamps to 1.
				volume = 3 - (currentPressure * 3) + 0.1f;
				volume = burnout ? volume * 5 : volume;
				volume = Mathf.Clamp(volume, 0f, 1f);

				PlaySound(sfxSlip, true, volume);

			}
			else
			{
				// Fades out at 0.3 per second and stops once the volume reaches 0.
				if (sfxSlip.isPlaying)
				{
					if (sfxSlip.volume > 0)
					{
						sfxSlip.volume -= 0.3f * Time.deltaTime;
					}
					else
					{
						PlaySound(sfxSlip, false);
					}
				}
			}
			
		}

		private void UpdateAudiosources()
		{
			// Runs on a surface change or when either source is missing. It stops the old pair
			// before switching.
			if (surfaceType != previousAudioSet || sfx == null || sfxSlip == null)
			{
				previousAudioSet = surfaceType;
				if (sfx != null && sfxSlip != null)
				{
					PlaySound(sfx, false);
					PlaySound(sfxSlip, false);
				}

				// Surfaces with no case, such as MUD or SNOW, keep whatever pair was already
				// loaded.
				switch (surfaceType)
				{
					case SurfaceType.TARMAC:
					case SurfaceType.RACETARMAC:
						sfx = tarmacSFX;
						sfxSlip = tarmacSlipSFX;
						break;
					case SurfaceType.GRAVEL:
					case SurfaceType.DIRT:
					case SurfaceType.SALTLAKE:
						sfx = dirtSFX;
						sfxSlip = dirtSlipSFX;
						break;
					case SurfaceType.SAND:
						sfx = sandSFX;
						sfxSlip = sandSlipSFX;
						break;
					case SurfaceType.GRASS:
						sfx = grassSFX;
						sfxSlip = grassSlipSFX;
						break;
				}

				if (sfx == null || sfxSlip == null)
				{
					return;
				}

				// Sets both filters' cutoff to 7500 Hz. PlaySound enables them only in cockpit
				// view.
				lowPassFilter = sfx.gameObject.GetComponent<AudioLowPassFilter>();
				slipLowPassFilter = sfxSlip.gameObject.GetComponent<AudioLowPassFilter>();

				if (lowPassFilter != null)
				{
					lowPassFilter.cutoffFrequency = 7500;
				}

				if (slipLowPassFilter != null)
				{
					slipLowPassFilter.cutoffFrequency = 7500;
				}

				sfxSlip.volume = 0; 
				
				sfx.Play();
				sfxSlip.Play();

				sfx.Stop();
				sfxSlip.Stop();
			}
		}

		private void PlaySound(AudioSource source, bool play, float volume = 1f)
		{
			// The cockpit camera damps volume by 0.65. An opponent dampening value other than 1
			// further multiplies it by half that value.
			float cockpitDamper = car.cockpitCam ? sfxDampeningFactor : 1f;
			
			if (opponentSFXDampeningVolume != 1f)
			{
				cockpitDamper *= opponentSFXDampeningVolume * 0.5f;
			}

			if (lowPassFilter != null)
			{
				lowPassFilter.enabled = car.cockpitCam;
			}
			if (slipLowPassFilter != null)
			{
				slipLowPassFilter.enabled = car.cockpitCam;
			}

			if (source != null)
			{
				if (source == sfx)
				{
					if (play)
					{
						if (!source.isPlaying)
						{
							source.Play();
						}
						// Rolling pitch rises 0.003 per unit of speed, and volume reaches full at
						// speed 250.
						source.pitch = 1f + (car.speed * 0.003f);
						source.volume = sfxVolume * wheelSFXOwnVolume * Mathf.Clamp(car.speed * 0.004f, 0f, 1f) * volume * cockpitDamper;
					}
					else
					{
						if (source.isPlaying)
						{
							source.Stop();
						}
					}
				}
				else if (source == sfxSlip)
				{
					if (play)
					{
						if (!source.isPlaying)
						{
							source.Play();
						}
						var slipForward = actualForwardSlip;
						var slipSide = actualSideSlip;

						// Pitch is 1 + side × forward slip, kept within 1..1.5. Volume counts only
						// slip beyond 0.35 forward and 0.05 sideways, times 3, capped at 0.5. For
						// example, 0.5 and 0.15 give 0.25 × 3 = 0.75, which is capped to 0.5.
						source.pitch = Mathf.Clamp(1 + (slipSide * slipForward), 1, 1.5f);
						slipForward = (slipForward <= 0.35f ? 0 : slipForward - 0.35f);
						slipSide = (slipSide <= 0.05f ? 0 : slipSide - 0.05f);
						source.volume = sfxVolume * wheelSFXOwnVolume * Mathf.Clamp(3f * (slipSide + slipForward), 0f, 0.5f) * volume * cockpitDamper;
					}
					else
					{
						if (source.isPlaying)
						{
							source.Stop();
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets base volumes and mutes every source at 0. PlaySound overwrites the volume of the
		/// active pair on each grounded step.
		/// </summary>
		public override void OnSFXVolumeChanged(float volume)
		{
			if (sandSFX != null)
			{
				sandSFX.volume = volume * wheelSFXOwnVolume;
				sandSFX.mute = (volume == 0);
			}
			if (sandSlipSFX != null)
			{
				sandSlipSFX.mute = (volume == 0);
				sandSlipSFX.volume = volume * wheelSFXOwnVolume;
			}
			if (tarmacSFX != null)
			{
				tarmacSFX.volume = volume * wheelSFXOwnVolume;
				tarmacSFX.mute = (volume == 0);
			}
			if (tarmacSlipSFX != null)
			{
				tarmacSlipSFX.volume = volume * wheelSFXOwnVolume;
				tarmacSlipSFX.mute = (volume == 0);
			}
			if (dirtSFX != null)
			{
				dirtSFX.volume = volume * wheelSFXOwnVolume;
				dirtSFX.mute = (volume == 0);
			}
			if (dirtSlipSFX != null)
			{
				dirtSlipSFX.volume = volume * wheelSFXOwnVolume;
				dirtSlipSFX.mute = (volume == 0);
			}
			if (grassSFX != null)
			{
				grassSFX.volume = volume * wheelSFXOwnVolume;
				grassSFX.mute = (volume == 0);
			}
			if (grassSlipSFX != null)
			{
				grassSlipSFX.volume = volume * wheelSFXOwnVolume;
				grassSlipSFX.mute = (volume == 0);
			}
			if (blownoutSFX != null)
			{
				blownoutSFX.volume = volume * wheelSFXOwnVolume;
				blownoutSFX.mute = (volume == 0);
			}
		}

		public void Refill(float pressure = -1)
		{
			// The default of -1 keeps the stored default pressure. The argument is stored as
			// given.
			if (pressure != -1)
			{
				defPressure = pressure;
			}

			// A non-positive default refills to DEFAULT_PRESSURE. airV is then re-derived from the
			// current airT.
			if (defPressure > 0)
			{
				currentPressure = defPressure;
			}
			else
			{
				currentPressure = DEFAULT_PRESSURE;
			}

			airP = currentPressure * 4;
			airV = airT * airR / airP;
		}

		public void ResetTemperature()
		{
			// Goes through the CurrentPressure setter so airV matches the cold MIN_TEMP air.
			airT = MIN_TEMP;
			surfaceTemp = MIN_TEMP;
			CurrentPressure = DefaultPressure;
		}

		public Hub GetHub()
		{
			return hub;
		}

		protected override Compatibility InternalCheckCompatibility(VComp comp)
		{
			// A rim with the same R and a width within 10 is Compatible. For example, a 205 tire
			// on a 200 rim differs by 5. Any other rim reports Size, and a non-rim is
			// Incompatible.
			if (comp.Id == VComponent.Rim)
			{
				Rim r = (Rim) comp;
				if (r != null)
				{
					float widthDiff = Mathf.Abs(r.width - width);
					if (r.R == R && widthDiff <= 10)
					{
						return Compatibility.Compatible;
					}
					return Compatibility.Size;
				}
			}
			return Compatibility.Incompatible;
		}

		public override string GetDetailedInfo(string str)
		{
			// The tire type label is looked up under "tiretype." plus the enum name. Numbers are
			// shown without decimals.
			str = str.Replace("[type]", GetLabelForDetailedInfo(string.Format("tiretype.{0}", type.ToString())));
			str = str.Replace("[width]", string.Format("{0:F0}", width));
			str = str.Replace("[wallheight]", string.Format("{0:F0}", wallHeightRatio));
			str = str.Replace("[r]", string.Format("{0:F0}", R));
			return str;
		}

		public void ApplyTorque(float tq, float bq, float ic)
		{

		}

		private void OnDestroy()
		{
			// Destroys the per-tire material copy made in Init.
			if (materialInstance != null)
			{
				GameObject.Destroy(materialInstance);
				materialInstance = null;
			}

			hub = null;
			rim = null;

			preInitTimer = null;
			bumpScaleTimer = null;
			surfaceTimer = null;
			heightTimer = null;
		}
	}
}
