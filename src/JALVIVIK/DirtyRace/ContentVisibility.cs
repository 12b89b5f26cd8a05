/*
 * Enables or disables the Terrain on this object by the active game mode, with one flag per mode
 * and, in race mode, one flag per track ID. It listens to game events only while enabled. A
 * ChangeGameMode event schedules SetTerrain a tenth of a second later, so the terrain state
 * changes only after such an event.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class ContentVisibility : MonoBehaviour
	{
        public bool garageMode = false;
        public bool driveMode = true;
        public bool parkingMode = false;
        public bool shopMode = false;
        public bool homeMode = false;
		public bool photoMode = true;

		public bool raceRedland = false;
		public bool raceImalona = false;
		public bool raceGutta = false;
		public bool raceYanagin = false;
		public bool raceMountYanagin = false;
		public bool raceDoogaMine = false;
		public bool raceBulletRun = false;
		public bool raceBoodjaLake400 = false;
		public bool raceBoodjaLake800 = false;
		public bool raceBoodjaLake1600 = false;
		public bool raceAirStrip = false;


		private Terrain terrain;
        void Awake()
        {
            // Null when the object has no Terrain; SetTerrain and ProcessGameEvent then do
            // nothing.
            terrain = this.gameObject.GetComponent<Terrain>();
        }


        void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps a disabled or destroyed
            // component from receiving events.
            GM.OnGameEvent += ProcessGameEvent;
        }
        
        void OnDisable()
        {
            GM.OnGameEvent -= ProcessGameEvent;
        }

		void SetTerrain()
		{
			// Check visibility
			if(terrain == null)
				return;
			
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
				// Track IDs are matched as exact, case-sensitive strings; any ID not listed here
				// hides the terrain.
				switch(RaceManager.Instance.TrackID)
				{
					case "Redland":
						isActive = raceRedland;
						break;
					case "Imalona":
						isActive = raceImalona;
						break;
					case "Gutta":
						isActive = raceGutta;
						break;
					case "Yanagin":
						isActive = raceYanagin;
						break;
					case "MountYanagin":
						isActive = raceMountYanagin;
						break;
					case "DoogaMine":
						isActive = raceDoogaMine;
						break;
					case "BulletRun":
						isActive = raceBulletRun;
						break;
					case "BoodjaLake400":
						isActive = raceBoodjaLake400;
						break;
					case "BoodjaLake800":
						isActive = raceBoodjaLake800;
						break;
					case "BoodjaLake1600":
						isActive = raceBoodjaLake1600;
						break;
					case "AirStrip":
						isActive = raceAirStrip;
						break;

					default:
						isActive = false;
						break;
				}
                break;
            case GameController.Mode.PARKING:
                isActive = parkingMode;
                break;
            case GameController.Mode.SHOP:
                isActive = shopMode;
                break;
            case GameController.Mode.HOME:
                isActive = homeMode;
                break;
            case GameController.Mode.PHOTO:
                isActive = photoMode;
                break;
            default:
                isActive = false;
                break;
            }

            // Only the Terrain component is toggled; the GameObject and its other components stay
            // active.
            terrain.enabled = isActive;
		}

        public void ProcessGameEvent(string eventName, string data)
        {
			if(terrain != null)
			{
				if (eventName == "ChangeGameMode")
				{
					// Change To run later to allow game to be utilizing new mode, else this will be last context of game
					Invoke("SetTerrain", .1f);
				}
			}

        }
	}
}
