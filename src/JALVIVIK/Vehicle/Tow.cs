/*
 * Runs a tow truck's hook: detects another car entering its trigger collider, picks which hooking
 * spot on it to use, attaches it, animates the pull-in and release, and draws the cables. Update
 * stretches the cables toward hookTarget and, while othercar is set, calls IsTowable. IsTowable
 * sets hookPosition and hookCanBeAttached, and while towing it calls ReleaseCar when a release
 * condition holds. HookCar and ReleaseCar swap hookTarget between the hook mesh and the other
 * car's hooking spot, and shift the trigger collider away and back. The CurrentState setter sets
 * up each animation, and Animate moves the other car's hookJoint.connectedAnchor from startPos to
 * endPos.
 */
using UnityEngine;
namespace JALVIVIK.Vehicle
{
	public class Tow : VComp {

		public enum HookPosition {NONE, FRONT, REAR, LEFT, RIGHT}
		/// <summary>
		/// Which hooking spot on othercar IsTowable chose. NONE makes IsTowable clear
		/// hookedCarTarget and return early.
		/// </summary>
		public HookPosition hookPosition;

		public enum State {EMPTY, PULL_IN, TOWING, RELEASE}
		private State currentState;

		public State CurrentState {
			get { return currentState;}
			set {
				// currentState is stored before the switch, so when an early return below skips
				// the effects, the state has still changed.
				if (value == currentState) return;
				currentState = value;
				switch (currentState) {
				case State.EMPTY:
					if (sfx != null && sfx.isPlaying) 
						sfx.Stop();
					break;
				case State.TOWING:
						if (othercar == null || othercar.hookJoint == null) return;
						if (sfx != null && sfx.isPlaying) 
							sfx.Stop();
						SetDrawbar();
						// The joint's connected anchor is set only while it is not
						// auto-configured, which Animate's pull-in leaves it as. Setting the flag
						// true lets the joint take the current offset as the towing position.
						if (!othercar.hookJoint.autoConfigureConnectedAnchor) {
							othercar.hookJoint.autoConfigureConnectedAnchor = true;
							if (!isDrawbar) {
								// Without a drawbar the z axis gets 0.15 m of slack instead of
								// staying rigid, so the towed car can move a little along the tow
								// line.
								othercar.hookJoint.zMotion = ConfigurableJointMotion.Limited;
								SoftJointLimit tmpJLimit = othercar.hookJoint.linearLimit;
								tmpJLimit.limit = 0.15f;
								tmpJLimit.contactDistance = 0.1f;
								tmpJLimit.bounciness = 0.0f;
								othercar.hookJoint.linearLimit = tmpJLimit;
							}
						}
					break;
				case State.PULL_IN:
						if (othercar == null || othercar.hookJoint == null) return;
						if (lowPassFilter != null)
							lowPassFilter.enabled = car.cockpitCam;
						// In the cockpit camera the sound is muffled by the low-pass filter and
						// scaled to 0.13 of sfxVolume.
						float vol = car.cockpitCam ? sfxDampeningFactor : 1f;
						if (sfx != null) {
							sfx.Play();
							sfx.volume = sfxVolume*vol;
						}
						startTime = Time.time;
						startPos = othercar.hookJoint.connectedAnchor;
						var dist = Vector3.Distance(car.transform.position, hookPivot.position);
						// The pull-in target is dist behind the anchor's origin and 0.5 up, where
						// dist is the truck-to-hookPivot distance. For example, a pivot 4 m away
						// gives (0, 0.5, -4).
						endPos = new Vector3(0, 0.5f,-dist);
					break;
				case State.RELEASE:
						if (othercar == null || othercar.hookJoint == null) return;
						//La animación típica + cambiar el estado y eliminar joints
						if (sfx != null) {
							sfx.Play();
						}
						ResetDrawBar();
						// Auto-configuring is turned off so that Animate can move the connected
						// anchor.
						othercar.hookJoint.autoConfigureConnectedAnchor = false;
						startTime = Time.time;
						startPos = othercar.hookJoint.connectedAnchor;
						// Release lowers the anchor 0.5 m and moves it 1 m toward -z from where it
						// starts.
						endPos =startPos-Vector3.up*.5f-Vector3.forward*1;
					break;
				}
			}
		}

		///Controls how long the animation should be
		private float duration = 3;
		//if true: rigidbodies are used as drawbar, meaning collisions and such
		public bool isDrawbar;
		///Thickness of the drawbar x-axis when fully extended
		public float drawBarExtension = 0.43f;
		public GameObject cable_L;	///< left cable
		public GameObject cable_R;	///< right cable
		public Transform hookPivot; ///< Pivot point for the vehicle hook
		public MeshRenderer hookMesh; ///< renderer for the hook
		public AudioSource sfx;
		public Transform targetLifted; ///<where the top of the drawbar should point when it is in the default state
		public Transform targetLowered; ///<where the top of the drawbar should point when it is lowered (towing posistion)
		public Transform drawBarPivot; ///< drawbar pivot
		public Transform telescopicPart; ///< only for telescopic drawbars. This part slides out the pivot to make it longer
		public bool hookCanBeAttached;  ///< Hook can be attached state flag.
		public CarLogic othercar; ///< other car that should be towed. It is selected when a car enters the vehicle collider.
		private float originalCableLength_L;///< left cable original length
		private float originalCableLength_R;///< right cable original length

		private Transform hookTarget; ///<Target point where hook joint is/will be anchored
		private Transform hookedCarTarget; ///< Closest hook position on the target 'othercar'

		private float startTime;
		/// <summary>
		/// Volume multiplier used when the cockpit camera is active.
		/// </summary>
		private float sfxDampeningFactor = 0.13f;
		private Vector3 startPos;
		private Vector3 endPos;
		private BoxCollider triggerCollider;
		AudioLowPassFilter lowPassFilter;

		#region VComp functions
		/// <summary>
		/// Resets the hook to its idle state. The hook joint and the low-pass filter are added
		/// here, so the filter is only created once.
		/// </summary>
		public override void Init() {
			base.Init();
			triggerCollider = gameObject.GetComponent<BoxCollider>();

			// The original length of each cable is the z size of its mesh bounds, and UpdateVisual
			// divides by it to get the z scale.
			if (cable_L != null)
				originalCableLength_L = cable_L.GetComponent<MeshFilter>().sharedMesh.bounds.size.z;
			if (cable_R != null)
				originalCableLength_R = cable_R.GetComponent<MeshFilter>().sharedMesh.bounds.size.z;
			hookTarget = hookMesh.transform;
			hookPosition = HookPosition.NONE;
			currentState = State.EMPTY;
			hookedCarTarget = null;
			ResetDrawBar();

			if (inited) {
				// The hook mesh hangs from hookPivot. Its position is locked to the truck body,
				// and the angular motions are left at the joint's defaults.
				var hookJoint = hookMesh.gameObject.AddComponent<ConfigurableJoint>();
				if (hookJoint != null) {
					hookJoint.connectedBody = car.RigidBody;
					hookJoint.xMotion = ConfigurableJointMotion.Locked;
					hookJoint.yMotion = ConfigurableJointMotion.Locked;
					hookJoint.zMotion = ConfigurableJointMotion.Locked;
					hookJoint.axis= new Vector3(1, 1, 1);
					hookJoint.secondaryAxis = new Vector3(1, 1, 1);
					hookJoint.autoConfigureConnectedAnchor = false;
					// The pivot is converted into the truck's local space because connectedAnchor
					// is expressed relative to the connected body.
					hookJoint.connectedAnchor = car.transform.InverseTransformPoint(hookPivot.transform.position);
					hookJoint.anchor = Vector3.up*0.2f;
				}
			}
			UpdateVisual();
			if (sfx != null && lowPassFilter == null) {
				lowPassFilter = sfx.gameObject.AddComponent<AudioLowPassFilter>();
				lowPassFilter.cutoffFrequency = 2500;
			}
		}

		void Update(){
			// The audio is stopped while the game is paused (timeScale 0) or before Init has run.
			if (!inited || Time.timeScale == 0) {
				if (sfx != null && sfx.isPlaying)
					sfx.Stop();
				return;
			}
			UpdateVisual();

			if (othercar != null)
				IsTowable();
		}
		#endregion

		///DRAWBAR
		///Puts the drawbar in the default lifted position
		private void ResetDrawBar() {
			if (targetLifted!= null && drawBarPivot != null) {
				// Only the x (pitch) angle of the look-at rotation is kept, so the drawbar tilts
				// but never yaws or rolls.
				drawBarPivot.LookAt(targetLifted, drawBarPivot.up);
				drawBarPivot.localRotation = Quaternion.Euler(drawBarPivot.localRotation.eulerAngles.x, 0, 0);
				if (telescopicPart != null)
					telescopicPart.localPosition = Vector3.zero;
			}
		}
		
		///Lowers the drawbar and extends if telescopicPart is not null
		private void SetDrawbar() {
			if (drawBarPivot != null && targetLowered != null) {
				drawBarPivot.LookAt(targetLowered);
				if (telescopicPart != null) {
					// Only local z changes, sliding the telescopic part out by drawBarExtension.
					telescopicPart.localPosition = new Vector3(telescopicPart.localPosition.x, telescopicPart.localPosition.y, drawBarExtension);
				}
			}

		}
		/// <summary>
		/// Updates visual elements (mesh renderer, line renderer...).
		/// This is a separate function from Update to avoid clash when Animate() function is active
		/// </summary>
		private void UpdateVisual() {
			if (!inited || hookTarget == null) return;
			if (VFactory.IsNaN(hookTarget.transform.position)) {
				return;
			}
			// A zero original length skips the cable so that the scale division below never
			// divides by zero.
			if (cable_L != null && originalCableLength_L != 0 ){
				float newCableLength = (hookTarget.transform.position - cable_L.transform.position).magnitude;

				if(!float.IsNaN(newCableLength) && !float.IsNaN(originalCableLength_L )) {
					// The z scale is current length over mesh length. For example, a 2 m mesh with
					// the hook 3 m away gets a z scale of 1.5.
					cable_L.transform.localScale = new Vector3(cable_L.transform.localScale.x, cable_L.transform.localScale.y, newCableLength / originalCableLength_L);
					cable_L.transform.LookAt(hookTarget.transform.position);
				}
			}
			
			if (cable_R != null && originalCableLength_R != 0 ){
				float newCableLength = (hookTarget.transform.position - cable_R.transform.position).magnitude;
				
				if(!float.IsNaN(newCableLength) && !float.IsNaN(originalCableLength_R )) {
					cable_R.transform.localScale = new Vector3(cable_R.transform.localScale.x, cable_R.transform.localScale.y, newCableLength / originalCableLength_R);
					cable_R.transform.LookAt(hookTarget.transform.position);
				}
			}
		}

		///<summary>
		/// Hooks the other car if it is close enough
		/// </summary>
		public bool HookCar() {
			// Hooking is refused above a speed of 5. HookCar does not change CurrentState itself.
			if (hookMesh == null || othercar == null || car.speed>5) return false;
			bool retval = othercar.AttachHook(car);
			if (retval) {
				// The cables now stretch to the other car's hooking spot instead of the hook mesh,
				// which is hidden.
				hookTarget = othercar.hookingSpot;
				car.AiMode = AIMode.TowPullIn;
				hookMesh.enabled = false;
				// The trigger collider moves 10 up, away from the hooked car. ReleaseCar moves it
				// back by the same amount.
				ForceTriggerCollider(false);
				return retval;
			}
			else{
				hookTarget = hookMesh.transform;
				hookMesh.enabled = true;
				return retval;
			}
		}
		
		///<summary>
		/// Drops othercar
		/// </summary>
		public bool ReleaseCar() {
			if (othercar == null) return false;
			ResetDrawBar();
			// The return value is DetachHook's result, but the truck's own state is reset whatever
			// it returns.
			bool retval = othercar.DetachHook();
			car.towing = false;
			hookTarget = hookMesh.transform;
			hookMesh.enabled = true;
			othercar = null;
			hookPosition = HookPosition.NONE;

			ForceTriggerCollider(true);
			// Other components are told that towing ended.
			car.Event(UpdateCommand.InternalCommand, (int) InternalCommandType.TowStateChanged);
			return retval;
		}

		///Moves the trigger collider a little up or down depending on the param
		public void ForceTriggerCollider(bool flag) {
			if (triggerCollider != null) {
				var v3 = triggerCollider.center;
				// true moves the center 10 down and false moves it 10 up. Calls must alternate, or
				// the offsets add up; for example, two false calls in a row shift it by 20.
				v3.y += flag ? -10: 10;
				triggerCollider.center = v3;
			}
		}

		///Controls the hook triggered reset and pulling in animations 
		public void Animate() {
			switch (currentState) {
			case State.PULL_IN:
				if (othercar== null || othercar.hookJoint == null) {
					currentState = State.EMPTY;
					return;
				}	
				// With duration 3, for example, 1.5 s after startTime the fraction is 0.5 and the
				// anchor is halfway. Vector3.Lerp clamps past 1.
				float tmpTimeFrac = (Time.time - startTime) / duration;
				Vector3 tmpPos = Vector3.Lerp(startPos, endPos, tmpTimeFrac);
				othercar.hookJoint.autoConfigureConnectedAnchor = false;
				othercar.hookJoint.connectedAnchor = tmpPos;

				// A car hooked from the side is only pulled in and then dropped. Only front and
				// rear hooks go on to TOWING.
				if (tmpTimeFrac>=1) {
					if (hookPosition== HookPosition.FRONT || hookPosition == HookPosition.REAR)
						CurrentState = State.TOWING;
					else {
						ReleaseCar();
					}
				}
				break;
			case State.RELEASE:
				// Release always takes 3 seconds, whatever duration is set to.
				var tmpTimeFrac2 = (Time.time - startTime) / 3f;
				Vector3 tmpPos2 = Vector3.Lerp(startPos, endPos,tmpTimeFrac2);
				othercar.hookJoint.connectedAnchor = tmpPos2;
				if (tmpTimeFrac2 >=1) {
					CurrentState = State.EMPTY;
				}
				break;
			}
		}
		
		#region trigger function
		///Looks for other VCars within the <b>vehicle</b> trigger collider
		private void OnTriggerEnter(Collider other) {
			// Only colliders named "body" count as another car.
			if (other.name != "body")
				return;
			othercar = other.GetComponentInParent<CarLogic>();
			// A newly entered car has its hook side picked again by the next IsTowable call.
			hookPosition = HookPosition.NONE;
		}
		///Clear references to the other car.
		private void OnTriggerExit(Collider other) {
			if (other.name != "body" || othercar == null)
				return;
			hookCanBeAttached = false;
			// While towing, othercar is kept even after it leaves the trigger.
			if (!car.towing) {
				othercar = null;
				hookPosition = HookPosition.NONE;
			}
		}
		#endregion
		/// Checks if it is possible to tow othercar.
		public bool IsTowable() {
			if (car!=null && othercar!=null && othercar.isHookable) {
				// Roll angles between 50 and 310 count as flipped. 220–310 gives LEFT, 50–140
				// gives RIGHT, and 140–220 (upside down) picks a side by distance.
				float zRotation = Mathf.Abs(othercar.transform.rotation.eulerAngles.z);
				bool carFlipped = false;
				// Once hookPosition is LEFT or RIGHT this branch keeps being taken, so carFlipped
				// stays true until hookPosition returns to NONE.
				if ((zRotation>50 && zRotation<310) || hookPosition == HookPosition.LEFT || hookPosition == HookPosition.RIGHT) {
					carFlipped = true;
					if (zRotation>220)
						hookPosition = HookPosition.LEFT;
					else if (zRotation < 140)
						hookPosition = HookPosition.RIGHT;
					else {
						//tow is sideways
						Vector3 rightHook = car.rearHookingSpot.InverseTransformPoint(othercar.rightHookingSpot.position);
						rightHook.y = 0;
						rightHook.x = 0;
						Vector3 leftHook = car.rearHookingSpot.InverseTransformPoint(othercar.leftHookingSpot.position);
						leftHook.y = 0;
						leftHook.x = 0;
						// Only the offset along the truck's rear-hook z axis is compared, and the
						// side farther along it is chosen.
						hookPosition = rightHook.magnitude > leftHook.magnitude ? HookPosition.RIGHT : HookPosition.LEFT;
					}
				}
				else {
					if (othercar.rearHookingSpot!= null && othercar.frontHookingSpot != null) {
						float distFront = Vector3.Distance(transform.position, othercar.frontHookingSpot.position);
						float distBack = Vector3.Distance(transform.position, othercar.rearHookingSpot.position);
						// Whichever end of the other car is closer to the truck is hooked.
						if (distFront > distBack) {
							hookPosition = HookPosition.REAR;
						}
						else {
							hookPosition = HookPosition.FRONT;
						}
					}
				}

				// GetAngle gives the yaw difference, 0–180. Each case below turns it into how far
				// the other car is from the alignment that case needs.
				float angleDifference = GetAngle(car.transform.rotation, othercar.transform.rotation);
				float magnitudeThreshold = 0.8f;
				switch (hookPosition) {
				case HookPosition.FRONT:
					hookedCarTarget = othercar.frontHookingSpot;
					break;
				case HookPosition.REAR:
					hookedCarTarget = othercar.rearHookingSpot;
					// A rear hook needs the cars to face opposite ways. For example, yaws of 10
					// and 200 give 170, which becomes 10.
					angleDifference = Mathf.Abs(angleDifference - 180);
					break;
				case HookPosition.LEFT:
					hookedCarTarget = othercar.leftHookingSpot;
					// A side hook needs the other car to be perpendicular, and it needs a larger
					// minimum gap of 1.5 instead of 0.8.
					angleDifference = Mathf.Abs(angleDifference - 90);
					magnitudeThreshold = 1.5f;
					break;
				case HookPosition.RIGHT:
					hookedCarTarget = othercar.rightHookingSpot;
					angleDifference = Mathf.Abs(angleDifference - 90);
					magnitudeThreshold = 1.5f;
					break;
				case HookPosition.NONE:
					hookedCarTarget = null;
					return hookCanBeAttached;
				}
				// Distance is measured only along the truck's rear-hook z axis. Lateral and
				// vertical offsets are ignored.
				Vector3 tmpPos = car.rearHookingSpot.InverseTransformPoint(hookedCarTarget.position);
				tmpPos.x = 0;
				tmpPos.y = 0;
				float distance = tmpPos.magnitude;

				if (!car.towing) {
					// The car is attachable when it lies within 40 degrees of the needed alignment
					// and farther than the threshold. The notify event is sent once each time this
					// becomes true.
					if (angleDifference < 40 && distance > magnitudeThreshold ) {
						if (!hookCanBeAttached) {
							hookCanBeAttached = true;
							car.Event(UpdateCommand.Notify, (int) UpdateValue.HookCanBeAttached);
						}
					}
					else {
						if (hookCanBeAttached) {
							hookCanBeAttached = false;
							hookPosition = HookPosition.NONE;
						}
					}
				}
				else {
					// While towing, the car is dropped when it turns more than 90 degrees away, or
					// more than 40 degrees while reversing faster than 1. A flipped car is also
					// dropped once towing, or if it gets too close during pull-in.
					if (angleDifference>90
					    || (angleDifference>40 && car.wheelSpeed<-1)
					    || ((currentState == State.PULL_IN &&  carFlipped && distance <magnitudeThreshold) || (currentState == State.TOWING &&  carFlipped))
					    ) {
						hookCanBeAttached = false;
						ReleaseCar();
					}
				}
			}
			return hookCanBeAttached;
		}


		protected override void InternalCommand(InternalCommandType command) {
			switch (command) {
			case InternalCommandType.CheckTow:
				// Lets other components force a new towability check.
				IsTowable();
				break;
			}
		}

		public override void SetPhotoPose(Transform gobj) {
			base.SetPhotoPose(gobj);
			
			// The photo copy's hook and cables are found by the names of this truck's objects.
			Transform thisChild = VFactory.FindChild(gobj, hookMesh.gameObject.name);
			if (thisChild == null)
				return;
			// The copied hook is made kinematic so that it stays in place for the pose.
			Rigidbody rigid = thisChild.gameObject.GetComponent<Rigidbody>();
			if (rigid != null) {
				rigid.isKinematic = true;
			}
			var l_L = (cable_L != null) ? VFactory.FindChild(gobj, cable_L.gameObject.name):null;
			var l_R = (cable_R != null) ? VFactory.FindChild(gobj, cable_R.gameObject.name):null;
			// These locals take the copy's mesh lengths and hide the fields of the same name. The
			// stretching below works as in UpdateVisual.
			float originalCableLength_L = (cable_L != null) ? l_L.GetComponent<MeshFilter>().sharedMesh.bounds.size.z:0;
			float originalCableLength_R = (cable_R != null) ? l_R.GetComponent<MeshFilter>().sharedMesh.bounds.size.z:0;
			if(VFactory.IsNaN(thisChild.transform.position)) return;
			if (l_L != null && originalCableLength_L != 0 ){
				float newCableLength = (thisChild.position - l_L.position).magnitude;
				
				if(!float.IsNaN(newCableLength) && !float.IsNaN(originalCableLength_L )) {
					l_L.localScale = new Vector3(l_L.localScale.x, l_L.localScale.y, newCableLength / originalCableLength_L);
					l_L.LookAt(thisChild.position);
				}
			}
			
			if (l_R != null && originalCableLength_R != 0 ){
				float newCableLength = (thisChild.transform.position - l_R.transform.position).magnitude;
				
				if(!float.IsNaN(newCableLength) && !float.IsNaN(originalCableLength_R )) {
					l_R.localScale = new Vector3(l_R.localScale.x, l_R.localScale.y, newCableLength / originalCableLength_R);
					l_R.LookAt(thisChild.position);
				}
			}
		}
		
		/// <summary>
		/// Returns the absolute yaw difference of the two forward vectors in degrees, 0–180. For
		/// example, yaws of 10 and -160 give 170.
		/// </summary>
		private float GetAngle(Quaternion q1, Quaternion q2) {
			Vector3 v1 = q1* Vector3.forward;
			Vector3 v2 = q2* Vector3.forward;
			float a1 = Mathf.Atan2(v1.x,v1.z)*Mathf.Rad2Deg;
			float a2 = Mathf.Atan2(v2.x, v2.z)*Mathf.Rad2Deg;
			return Mathf.Abs(Mathf.DeltaAngle(a1,a2));
		}

		/// <summary>
		/// Adds the tow state, hook side, attach flag and other car name to the base info text.
		/// </summary>
		public override string InfoString() {
			return string.Format("{0}\nState: {1}\nHookPosition:{2}\nhookCanBeAttached: {3}\nOtherCar:{4}", base.InfoString(), 
			                     currentState.ToString(), hookPosition.ToString(), hookCanBeAttached, othercar != null? othercar.name: "N/A");

		}
	}
}
