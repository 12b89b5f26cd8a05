/*
 * Switches a driver avatar's light by time of day: a TimeOfDay event of SUNSET or NIGHT marks it
 * on, DAWN or DAY marks it off, and other values change nothing. Update then applies that state at
 * most once per 0.3 seconds. It also requires the driver's Mode to be NONE and the flag for the
 * active game mode to be set.
 */
using UnityEngine;
using JALVIVIK.Vehicle;
using JALVIVIK.AvatarExtensions.Driving;

namespace JALVIVIK.DirtyRace
{
    public class TOD_DriverAvatarLight : MonoBehaviour
    {
		public DriverAvatar driver;
		public Light lightSource;

        public bool garageMode = true;
        public bool driveMode = true;
        public bool raceMode = true;
        public bool parkingMode = true;
        public bool shopMode = true;
        public bool homeMode = false;

		bool isLigthOn = false;
		
		private float lastTime;
		private float delay;
		void Awake()
		{
			delay = .3f;
		}

		void OnEnable()
		{
			// Resets the state and replays the current time of day at once, so the light is
			// correct before any new event arrives.
			isLigthOn = false;
			GM.OnGameEvent += ProcessGameEvent;
			ProcessGameEvent("TimeOfDay", GM.Instance.TimeOfDay.ToString());
			// Zeroing lastTime makes the next Update apply the state at once whenever Time.time
			// exceeds 0.3.
			lastTime = 0;
		}

		void OnDisable()
		{
			GM.OnGameEvent -= ProcessGameEvent;
		}
		
		// Update is called once per frame
		void Update()
		{
			// Delay to prevent stutter
			if(lastTime + delay < Time.time)
			{
				lastTime = Time.time;
				// This can undo the immediate switch made in ProcessGameEvent, e.g. turning the
				// light back off when the driver's Mode is not NONE.
				lightSource.enabled = isLigthOn && CheckMode();
			}
		}

        bool CheckMode()
        {
            // Requires driver to be assigned; any Mode other than NONE keeps the light off
            // whatever the game mode.
            if(driver.Mode != DriverAvatarModes.NONE)
                return false;
                
            var mode = GM.Instance.gameController.ActiveMode;
            bool isActive = false;
            switch(mode)
            {
            case GameController.Mode.GARAGE:
                if(garageMode)
                {
                    isActive = true;
                }
                break;
            case GameController.Mode.DRIVE:
                if(driveMode)
                {
                    isActive = true;
                }
                break;
            case GameController.Mode.RACE:
                if(raceMode)
                {
                    isActive = true;
                }
                break;
            case GameController.Mode.PARKING:
                if(parkingMode)
                {
                    isActive = true;
                }
                break;
            case GameController.Mode.SHOP:
                if(shopMode)
                {
                    isActive = true;
                }
                break;
            case GameController.Mode.HOME:
                if(homeMode)
                {
                    isActive = true;
                }
                break;
            default:
                isActive = false;
                break;
            }

            return isActive;
        }

        public void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "TimeOfDay")
            {
                if (data == GM.TimeOfDayEnum.SUNSET.ToString() || data == GM.TimeOfDayEnum.NIGHT.ToString())
                {
                    lightSource.enabled = true;
					isLigthOn = lightSource.enabled;
                }
                else if (data == GM.TimeOfDayEnum.DAWN.ToString() || data == GM.TimeOfDayEnum.DAY.ToString())
                {
                    lightSource.enabled = false;
					isLigthOn = lightSource.enabled;
                }
            }
        }
	}
}
