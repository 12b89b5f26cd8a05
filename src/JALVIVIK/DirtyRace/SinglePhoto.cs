/*
 * Shows the eleven named cars one at a time on a podium for photos, switching between a high and a
 * low camera. Init builds every car hidden under cars and then shows the first. Each space press
 * swaps cameras, and a press that returns to the high camera also moves on to the next car. Every
 * car is therefore seen from both views before the next one appears.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class SinglePhoto : MonoBehaviour
    {
        public Transform podium;
        public Transform cars;

        private int carIndex = 0;

        public Camera highCam;
        public Camera lowCam;

        private CarLogic[] carlist = new CarLogic[11];

        string[] carnames = new string[]
        {
            "Narnoo_BigBlock",
            "Buthanbang_pickup_new",
            "Magura_new2",
            "Walea",
            "Kanji_SE_new2",
            "Wanja",
            "Panania_V8Racer",
            "Camira_forest_d",
            "Wanja_pickup_tuned",
            "Kanji_paige_d",
            "JinguEuroaR",
        };

        private bool high;

        private void Start()
        {
            Init();
        }

        void Init()
        {
            for (int i = 0; i < carnames.Length; i++)
            {
                CarLogic thisCar = GetCar(carnames[i]);
                thisCar.transform.SetParent(cars);
                thisCar.gameObject.SetActive(false);

                carlist[i] = thisCar;
            }

            high = true;

            ShowActiveCar();
        }

        void Update()
        {
            if (Input.GetKeyDown("space"))
            {
                high = !high;
                highCam.enabled = high;
                lowCam.enabled = !high;

                if (high)
                {
                    // After the last index, it wraps back to 0.
                    carIndex = (carIndex < carlist.Length - 1) ? carIndex + 1 : 0;
                    ShowActiveCar();
                }
            }
        }

        /// <summary>
        /// Every car is hidden first, so exactly one is visible. The chosen car is placed on the
        /// podium with SteerAngle set to -0.35.
        /// </summary>
        private void ShowActiveCar()
        {
            foreach (CarLogic car in carlist)
            {
                car.gameObject.SetActive(false);
            }

            carlist[carIndex].transform.position = podium.position;
            carlist[carIndex].transform.rotation = podium.rotation;
            carlist[carIndex].SteerAngle = -0.35f;
            carlist[carIndex].gameObject.SetActive(true);
        }

        /// <summary>
        /// Builds a vehicle with Root and FrameMount children, adds CarLogic and DamageSystem,
        /// loads the named blueprint and initializes the car.
        /// </summary>
        public static CarLogic GetCar(string carName)
        {
            var vehicle = new GameObject(carName);

            GameObject stats = new GameObject("Root");
            stats.transform.SetParent(vehicle.transform);

            GameObject frameMount = new GameObject("FrameMount");
            frameMount.transform.SetParent(stats.transform);

            CarLogic carLogic = vehicle.AddComponent<CarLogic>();

            carLogic.Name = carName;
            carLogic.Model = carName;

            carLogic.damageSystem = vehicle.AddComponent<DamageSystem>();

            VFactory.Instance.LoadFromBlueprint(carName, carLogic);

            carLogic.Init();

            return carLogic;
        }
    }
}
