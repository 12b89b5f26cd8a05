using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Sets the EnviroSky date and time from the profile or the manual hour. It broadcasts the
	/// hour, day/night and ambient events only when their rounded values change.
	/// </summary>
	public class TimeOfDayManager:MonoBehaviour
	{
		VTimer timer = new VTimer(13);
		public bool autoUpdate = true;
		[SerializeField, Range(0f, 24f)]
		float m_time = 12f;
		/// <summary>
		/// The -1 values make the first comparison differ, so the first manual time is always
		/// written.
		/// </summary>
		float lastDayNight = -1f;
		float lastTime = -1f;
		public bool realTimeMode = false;

		void Awake()
		{
            // Simulated progress and the cycle length are set before the date so the sky starts
            // from the profile time.
            EnviroSky.instance.GameTime.ProgressTime = EnviroTime.TimeProgressMode.Simulated;
            EnviroSky.instance.GameTime.cycleLengthInMinutes = 60;
            SetProfileTime();
            
            EnviroSky.instance.GameTime.utcOffset = 3;
			EnviroSky.instance.GameTime.Latitude = 20;
			EnviroSky.instance.GameTime.Longitude = 30;

            // Subscribed in Awake and removed in OnDestroy, so real-time toggles arrive even while
            // this component is disabled.
            GM.OnUIEvent += ProcessUIEvent;
		}

        /// <summary>
        /// The default of -1 means "use the profile time plus 151 days and 8 hours".
        /// </summary>
        void SetProfileTime(double timeStamp = -1)
        {
            if (timeStamp == -1)
            {
                timeStamp = Profile.time;
                timeStamp += (151 * GM.OneDay) + (8 * GM.OneHour);
            }
            
			// datetime.Year is limited to 9999, so we should just increase the date time manually as EnvroSky saves the difference
			int years = (int)System.Math.Floor(timeStamp / (GM.OneDay * 365));
			// Uses 365-day years counted from 1996. For example, 400 days and 9.5 hours give year
			// 1997, day 35, 9:30.
			timeStamp -= (years * (GM.OneDay * 365));
			years += 1996;

			int days = (int)System.Math.Floor(timeStamp / GM.OneDay);
			timeStamp -= ((double)days * GM.OneDay);
			int hours = (int)System.Math.Floor(timeStamp / GM.OneHour);
			timeStamp -= ((double)hours * GM.OneHour);
			int minutes = (int)System.Math.Floor(timeStamp / GM.OneMinute);
			timeStamp -= ((double)minutes * GM.OneMinute);
			int seconds = (int)System.Math.Floor(timeStamp / GM.OneSecond);

			EnviroSky.instance.GameTime.Years = years;
			EnviroSky.instance.GameTime.Days = days;
			EnviroSky.instance.GameTime.Hours = hours;
			EnviroSky.instance.GameTime.Minutes = minutes;
			EnviroSky.instance.GameTime.Seconds = seconds;
        }

        void OnDestroy()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        // Update is called once per frame
		void Update()
		{
			UpdateLights();
		}

		private void UpdateLights()
		{
			// Perform manual setting mode if disabled
			if(!autoUpdate)
			{
				// Only rewrites the sky when the manual hour has changed.
				if(this.m_time != this.lastTime)
				{
					// The manual hour is placed on day 151. Progress is set to None so the sky
					// holds that time.
					double timeStamp = ((151 * GM.OneDay) + (GM.OneHour * this.m_time));
					EnviroSky.instance.GameTime.ProgressTime = EnviroTime.TimeProgressMode.None;
					SetProfileTime(timeStamp);
					this.lastTime = this.m_time;
				}
			}
			else
			{
				// Check game world options 
				if(realTimeMode)
				{
					// Change to none if this is not set
					if(EnviroSky.instance.GameTime.ProgressTime != EnviroTime.TimeProgressMode.None)
					{
						EnviroSky.instance.GameTime.ProgressTime = EnviroTime.TimeProgressMode.None;
					}
					// We want to update every frame
					SetProfileTime();
				}
				else
				{
					// Change to Simulate if this was changed
					if(EnviroSky.instance.GameTime.ProgressTime != EnviroTime.TimeProgressMode.Simulated)
					{
						EnviroSky.instance.GameTime.ProgressTime = EnviroTime.TimeProgressMode.Simulated;

						// Reset timestamp
						SetProfileTime();
					}
				}

				// Simulated mode reads the clock only on timer ticks. Real-time mode reads it
				// every frame.
				if(!timer.Tick() && !realTimeMode)
					return;
				// Overwrites m_time, so an hour set by hand only holds while autoUpdate is off.
				this.m_time = GM.Instance.Clock;
			}

			// Broadcast time events for other certain classes to change every hour.  
			// Don't need to refresh every minute
			float gameHour = Mathf.Floor(this.m_time);
			// Fires only when the whole hour changes. For example, 13.2 to 13.9 sends nothing, and
			// 14.0 sends "14".
			if(gameHour != this.lastEventTime)
			{
				this.lastEventTime = gameHour;
				GM.Instance.Event(GameEventType.GAME, "Time", this.lastEventTime.ToString());
			}

			if(timeOfDay != GM.Instance.TimeOfDay)
			{
				GM.Instance.TimeOfDay = timeOfDay;
			}
			
			// Let's keep our lights a bit smooth and needs to clamp to just sunset and night, and sunrise and day
			float transition = lastDayNight;
			// Without a gameController, transition keeps its last value. Otherwise DAY gives 1 and
			// NIGHT gives 0.
			if(GM.Instance.gameController != null)
			{
				var activeMode = GM.Instance.gameController.ActiveMode;
				// Need to clamp values when in Garage, spent too much time in this mode to waste player's time reloading
				if(activeMode == GameController.Mode.GARAGE)
				{
					// This will trigger slow changes to day, sunset, and night to keep car textures light
					if(timeOfDay == GM.TimeOfDayEnum.DAY)
					{
						transition = 1f;
					}
					else if(timeOfDay == GM.TimeOfDayEnum.NIGHT)
					{
						transition = 0f;
					}
				}
				else
				{
					if(timeOfDay == GM.TimeOfDayEnum.DAY)
					{
						transition = 1f;
					}
					else if(timeOfDay == GM.TimeOfDayEnum.NIGHT)
					{
						transition = 0f;
					}
				}
				
			}
			// Snaps to steps of 0.05, for example 0.437 becomes 0.45, and sends the event only
			// when the snapped value changes.
			transition = Mathf.Round(transition * 20f) / 20f;
			if( transition != lastDayNight)
			{
				lastDayNight = transition;
				GM.Instance.Event(GameEventType.GAME, "TimeOfDay_DayNight", lastDayNight.ToString());
			}

			// Handle ambient intency, find the entire weather.. precipitation chance, etc...
			float time = EnviroSky.instance.GameTime.solarTime;
			float lunarTime = EnviroSky.instance.GameTime.lunarTime;

			// Blends the curve value toward a quarter of itself by lunarTime*(1-solarTime). For
			// example, a curve of 0.8 with lunar 1 and solar 0.2 gives 0.32.
			float ambientIntensity = Mathf.Lerp(EnviroSky.instance.lightSettings.ambientIntensity.Evaluate(time), EnviroSky.instance.lightSettings.ambientIntensity.Evaluate(time) * 0.25f, lunarTime * (1.0f-time));
			// Rounded to hundredths so the event only fires on visible changes. Listeners parse
			// this string with float.TryParse.
			ambientIntensity = Mathf.Round(ambientIntensity * 100f) / 100f;
			if(lastAmbientIntensity != ambientIntensity)
			{
				GM.Instance.Event(GameEventType.GAME, "TimeOfDay_Ambient", ambientIntensity.ToString());
				lastAmbientIntensity = ambientIntensity;
			}
		}

		float lastAmbientIntensity = 0f;
	
		float lastEventTime = 0.0f;

		/// <summary>
		/// solarTime below 0.5 counts as NIGHT. This property only ever returns NIGHT or DAY.
		/// </summary>
		GM.TimeOfDayEnum timeOfDay
		{
			get
			{
                var currentGameTime = EnviroSky.instance.GameTime.solarTime;
                if(currentGameTime < 0.5f)
                {
                    return GM.TimeOfDayEnum.NIGHT;
                }
                else
                {
                    return GM.TimeOfDayEnum.DAY;
                }
			}
		}

		/// <summary>
		/// Only sets the flag; the switch takes effect on the next UpdateLights.
		/// </summary>
		public void ProcessUIEvent(string eventName, string data)
		{
			if (eventName == "TOD_EnableRealTimeMode")
			{
				realTimeMode = true;
			}
			else if (eventName == "TOD_DisableRealTimeMode")
			{
				realTimeMode = false;
			}
		}

		public float time
		{
			get { return m_time; }
			// Runs UpdateLights immediately, but only when the value actually changes.
			set
			{
				if (m_time != value)
				{
					m_time = value;
					UpdateLights();
				}
			}
		}
	}
}
