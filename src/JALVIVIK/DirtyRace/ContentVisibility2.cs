#define CONTENTMANAGER
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class ContentVisibility2 : MonoBehaviour
    {
        public QualityType minimumQuality;
        public bool garageMode;
        public bool parkingMode;
        public bool shopMode;
        public bool homeMode;
        public bool raceRedland;
        public bool raceImalona;
        public bool raceGutta;
        public bool raceYanagin;
        public bool raceMountYanagin;
        public bool raceDoogaMine;
        public bool raceBulletRun;
        public bool raceBoodjaLake400;
        public bool raceBoodjaLake800;
        public bool raceBoodjaLake1600;
        public bool raceAirStrip;
        public float minimumDistance = -1;
        public bool driveMode = true;

        [System.NonSerializedAttribute]
        public float minimumDistanceSqr;
        [System.NonSerializedAttribute]
        public bool distanceIsGood;
        ContentManager contentManager;

        #region ContentVisibility2

        void Awake()
        {
#if CONTENTMANAGER
            GameObject contentManagerObj = GameObject.Find("/ContentManager");
            if (contentManagerObj != null)
            {
                contentManager = contentManagerObj.GetComponent<ContentManager>();
                if (contentManager != null)
                    contentManager.Register(this);
            }
#endif
            minimumDistanceSqr = minimumDistance * minimumDistance;
            if (GM.Instance.gameController != null)
            {
                GameController.Mode gameMode = GM.Instance.gameController.ActiveMode;
                QualityType quality = (QualityType)QualitySettings.GetQualityLevel();
                Set(gameMode, quality);
            }
        }

        void OnDestroy()
        {
#if CONTENTMANAGER
            if (contentManager != null)
                contentManager.Unregister(this);
#endif
        }

        public void Set(GameController.Mode mode, QualityType quality)
        {
            bool active = false;
            switch (mode)
            {
                case GameController.Mode.GARAGE:
                    if (garageMode) active = true;
                    break;
                case GameController.Mode.DRIVE:
                    if (driveMode) active = true;
                    break;
                case GameController.Mode.RACE:
                    switch (RaceManager.Instance.TrackID)
                    {
                        case "Redland": active = raceRedland; break;
                        case "Imalona": active = raceImalona; break;
                        case "Gutta": active = raceGutta; break;
                        case "Yanagin": active = raceYanagin; break;
                        case "MountYanagin": active = raceMountYanagin; break;
                        case "DoogaMine": active = raceDoogaMine; break;
                        case "BulletRun": active = raceBulletRun; break;
                        case "BoodjaLake400": active = raceBoodjaLake400; break;
                        case "BoodjaLake800": active = raceBoodjaLake800; break;
                        case "BoodjaLake1600": active = raceBoodjaLake1600; break;
                        case "AirStrip": active = raceAirStrip; break;
                        default: active = false; break;
                    }
                    break;
                case GameController.Mode.PARKING:
                    active = parkingMode;
                    break;
                case GameController.Mode.SHOP:
                    active = shopMode;
                    break;
                case GameController.Mode.HOME:
                    active = homeMode;
                    break;
                default:
                    active = false;
                    break;
            }

            if (active)
            {
                if (quality < minimumQuality)
                    active = false;
            }

            if (minimumDistance != -1)
            {
                if (CameraManager.Instance.ActiveCamera != null)
                {
                    if (Vector3.SqrMagnitude(CameraManager.Instance.ActiveCamera.transform.position - transform.position) > minimumDistanceSqr)
                    {
                        distanceIsGood = false;
                        active = false;
                    }
                    else
                    {
                        distanceIsGood = true;
                    }
                }
            }

            if (gameObject.activeSelf != active)
                gameObject.SetActive(active);
        }

        #endregion
    }
}
