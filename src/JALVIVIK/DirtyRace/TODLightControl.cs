/*
 * Turns a light on when the sky's solar time is below 0.5, then culls it on each timer tick. A lit
 * light stays on only if the active camera is within a distance scaled by
 * VFactory.lightDistanceFactor and the quality level, and the flag for the active game mode is
 * set. TimeOfDay events also switch the light at once, on only for NIGHT, until the next tick
 * checks it again.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class TOD_Light : MonoBehaviour
    {
        public Light lightSource;
		public bool qualityIndependent;
		public float distance = 300f;

        public bool garageMode = true;
        public bool driveMode = true;
        public bool raceMode = true;
        public bool parkingMode = true;
        public bool shopMode = true;
        public bool homeMode = false;

		VTimer timer = new VTimer(5);

		bool isLigthOn = false;

		void Awake()
		{
		}

		void OnEnable()
		{
			isLigthOn = false;
			GM.OnGameEvent += ProcessGameEvent;
			ProcessGameEvent("TimeOfDay", GM.Instance.TimeOfDay.ToString());
		}

		void OnDisable()
		{
			GM.OnGameEvent -= ProcessGameEvent;
		}
		
		// Update is called once per frame
		void Update()
		{
			if(timer.Tick())
			{
				// Turn the light on at night, solar < 0.5
				if(EnviroSky.instance.GameTime.solarTime < 0.5f)
				{
					lightSource.enabled = true;
				}
				else
				{
					lightSource.enabled = false;
				}
                isLigthOn = lightSource.enabled;

				// Optimize light source should be shared only if it's within a certain distance and if it's in a certain scene
				if(isLigthOn)
				{
					// Without an active camera, the distance and mode checks are skipped, leaving
					// the light as the solar test set it.
					if(CameraManager.Instance.ActiveCamera != null)
					{
						// Squared distances are compared, which avoids a square root. With
						// distance 300, factor 1 and the FAST level, the limit is 150, so the
						// camera must be within 22500 squared units.
						float eyeDistance = (CameraManager.Instance.ActiveCamera.transform.position - lightSource.transform.position).sqrMagnitude;
						float lightDistanceThreshold = GetDistance();
						float distanceThreshold = lightDistanceThreshold * lightDistanceThreshold;

						if(eyeDistance <= distanceThreshold && CheckMode())
						{
							if(lightSource.enabled == false)
							{
								lightSource.enabled = true;
							}
						}
						else
						{
							if(lightSource.enabled == true)
							{
								lightSource.enabled = false;
							}
						}
					}
				}
			}
		}

		float GetDistance()
		{
			float d = distance * VFactory.lightDistanceFactor;
			
			if(qualityIndependent)
			{
				return d;
			}

			// The quality index is cast directly to QualityType, so the enum's order must match
			// the project's quality levels; levels not listed keep the unscaled distance.
			QualityType qualityLevel = (QualityType)QualitySettings.GetQualityLevel();
			switch(qualityLevel)
			{
				case QualityType.FASTEST:
					// A zero distance means the light is culled unless the camera sits exactly on
					// it.
					d *= 0f;
					break;
				case QualityType.FAST:
					d *= 0.5f;
					break;
				case QualityType.SIMPLE:
					d *= 0.8f;
					break;
				case QualityType.GOOD:
				case QualityType.BEAUTIFUL:
				case QualityType.FANTASTIC:
					d *= 1f;
					break;
			}
			return d;
		}

        bool CheckMode()
        {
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
				// Unlike the solar test in Update, only NIGHT turns the light on here; every other
				// value, including SUNSET, turns it off.
				if (data == GM.TimeOfDayEnum.NIGHT.ToString())
				{
					lightSource.enabled = true;
				}
				else
				{
					lightSource.enabled = false;
				}
                isLigthOn = lightSource.enabled;
			}
		}
	}
}
