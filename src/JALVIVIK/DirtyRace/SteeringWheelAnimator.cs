using UnityEngine;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using JALVIVIK.Vehicle;
using JALVIVIK.Utility;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Moves the palm and horn IK goals with the wheel, and switches between palm and two-handed
	/// steering by wheel angle with a hold delay.
	/// </summary>
	[System.Serializable]
	public class SteeringWheelAnimator
	{
		#region Events
		// raised when steering mode changes
		public delegate void SteeringModeChanged(SteeringModes mode);
		public event SteeringModeChanged OnSteeringModeChanged;
		#endregion

		#region Properties
		public SteeringModes SteeringMode
		{
			get
			{
				return steeringMode;             
			}
			private set
			{
				// Listeners only hear real changes; assigning the current mode raises nothing.
				if (steeringMode != value) 
				{
					steeringMode = value;
					if (OnSteeringModeChanged != null)
						OnSteeringModeChanged (value);
				}
			}
		}

		public IKGoal OffHandIKGoal
		{
			get
			{
				return offHandIKGoal;
			}
		}

		public IKGoal SteeringHandIKGoal
		{
			get
			{
				return steeringHandIKGoal;
			}
		}

		public IKGoal PalmSteeringIKGoal
		{
			get
			{
				return palmSteeringIKGoal;
			}
		}

		public IKGoal HornIKGoal
		{
			get
			{
				return hornIKGoal;
			}
		}

		public SteeringWheel SteeringWheel
		{
			get 
			{
				return steeringWheel;
			}
			set 
			{
				// Assigning runs Init, so setting null switches to MissingWheel and Update then
				// does nothing.
				Init (value);
			}
		}
		#endregion

		#region Init
		private void Init(SteeringWheel steeringWheel)
		{
			this.steeringWheel = steeringWheel;
			if (this.steeringWheel != null) 
			{
				steeringWheelTransform = steeringWheel.SteeringWheelCenter;

                // These assignments replace any values set on the public fields before a wheel is
                // assigned.
                palmSteeringAngle = 75.0f;
                palmSteeringOffset = new Vector3(0.025f, -0.1f, 0.0f);
                palmSteeringDelayTime = 0.65f;
                palmSteeringMargin = 30.0f;
                // The timer keeps its own interval, so it is copied here after
                // palmSteeringDelayTime is set.
                palmSteeringDelayTimer.Interval = palmSteeringDelayTime;

                hornOffset = new Vector3 (0.0f, -0.065f, 0.0f);


                // Goals must be found before their local positions are read below.
                InitIKGoals ();

                steeringWheelTransformParent = steeringWheelTransform.parent;

                // Captured once here and reused every frame as the palm goal's base position.
                relativePalmPosition = palmSteeringIKGoal.Goal.localPosition;

                relativeHornPosition = hornIKGoal.Goal.localPosition;

                // Set last so mode listeners fire only once the wheel and goals are ready.
                SteeringMode = SteeringModes.PalmSteering;
            }
            else
                SteeringMode = SteeringModes.MissingWheel;
        }
        #endregion

        #region Updating
        public void Update ()
        {
            if (SteeringMode != SteeringModes.MissingWheel) 
            {
                // Ticked before the mode is chosen so this frame's time counts toward the delay.
                palmSteeringDelayTimer.Tick (Time.deltaTime);

                ChooseSteeringMode ();

                // The palm goal follows the wheel only in palm mode; the horn goal always does.
                if (SteeringMode == SteeringModes.PalmSteering)
                    UpdatePalmIKPosition();

                UpdateHornIKPosition();
            }
        }
        #endregion

        #region PalmSteering
        private void ChooseSteeringMode ()
		{   
            // While the angle calls for palm steering the delay restarts, so two-handed resumes
            // only after palmSteeringDelayTime with the angle at or below the lower limit.
            if (SteeringModeBasedOnRotation () == SteeringModes.PalmSteering)
                palmSteeringDelayTimer.Reset (0.0f);
            
			if (palmSteeringDelayTimer.Elapsed) 
				SteeringMode = SteeringModes.TwoHanded;
			else
				SteeringMode = SteeringModes.PalmSteering;
        }

        /// <summary>
        /// Hysteresis: with the values set in Init, TwoHanded turns to PalmSteering above 75°, and
        /// PalmSteering asks for TwoHanded only at 45° (75 − 30) or less; in between the current
        /// mode holds.
        /// </summary>
        private SteeringModes SteeringModeBasedOnRotation ()
        {
            if (SteeringMode == SteeringModes.PalmSteering) 
			{
				if (Mathf.Abs (steeringWheel.SteeringWheelAngle) <= palmSteeringAngle - palmSteeringMargin)
					return SteeringModes.TwoHanded;
			} 
			else if (SteeringMode == SteeringModes.TwoHanded) 
			{
				if (Mathf.Abs (steeringWheel.SteeringWheelAngle) > palmSteeringAngle)
					return SteeringModes.PalmSteering;
			}
			return SteeringMode;            
        }

        private void InitIKGoals ()
        {
            // Hand goals sit under the wheel center's first child, which must exist; horn and palm
            // goals sit under the wheel's own transform.
            Transform steeringWheelCenter = steeringWheel.SteeringWheelCenter.GetChild (0);
            offHandIKGoal = IKGoalHelper.Find (steeringWheelCenter, "Offhand");
            steeringHandIKGoal = IKGoalHelper.Find (steeringWheelCenter, "SteeringHand");

			hornIKGoal = IKGoalHelper.Find(steeringWheel.transform, "Horn");
			palmSteeringIKGoal = IKGoalHelper.Find(steeringWheel.transform, "Palm");
        }

        private void UpdatePalmIKPosition ()
        {
            // The offset is turned by the wheel's parent, not the wheel, so it does not rotate
            // with the wheel while the base position does.
            palmSteeringIKGoal.Goal.position = steeringWheelTransform.TransformPoint (relativePalmPosition) + 
                steeringWheelTransformParent.TransformDirection (palmSteeringOffset);
        }

        private void UpdateHornIKPosition ()
        {
			if (steeringWheel != null) 
			{
                hornIKGoal.Goal.position = steeringWheelTransform.TransformPoint (relativeHornPosition) + 
                    steeringWheelTransformParent.TransformDirection (hornOffset);
			}
        }
        #endregion

        #region Private variables
		// angle in which ik goal is moved into palm position
		public float palmSteeringAngle;

		// offset to the default palm position
		public Vector3 palmSteeringOffset;

		// how long will the ik be in PalmSteering mode - must be set
		public float palmSteeringDelayTime;

		// how much the angle must fall under magin so ik goal is moved
		// takes effect after delayTime elapsed
		public float palmSteeringMargin;

		// offset to the default horn position
		public Vector3 hornOffset;

		// transform of steering wheel relative to which are IK goals positioned
		private Transform steeringWheelTransform = null;

		/// <summary>
		/// Space in which the palm and horn offsets are applied.
		/// </summary>
		private Transform steeringWheelTransformParent = null;

		// relative position of palm IK according to steering wheel position
		// IK goal follows this position so it is adjusted to help with better holding steering wheel
		// default palm position when wheel is straight
		private Vector3 relativePalmPosition;

		/// <summary>
		/// Horn goal's local position captured in Init and used as its base each frame.
		/// </summary>
		private Vector3 relativeHornPosition;

        // this timer handles delay between PalmSteering modes
        JALVIVIK.Utility.Timer palmSteeringDelayTimer = new Utility.Timer();

		// steering wheel component 
        private SteeringWheel steeringWheel;

        // internal state
        private SteeringModes steeringMode;

		// IK goal used for steering hand
		private IKGoal steeringHandIKGoal;
		// IK goal used for offhand
		private IKGoal offHandIKGoal;
		// IK goal used for palm position during steering
		private IKGoal palmSteeringIKGoal;
		// IK goal used for honking
		private IKGoal hornIKGoal;
        #endregion

    }
}
