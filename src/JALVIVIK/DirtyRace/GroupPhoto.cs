/*
 * Lines up eleven fixed cars for a group shot. Start builds each named car from its blueprint,
 * places it on the slot with the same index and parents it under cars. slots therefore needs at
 * least as many entries as there are names.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class GroupPhoto : MonoBehaviour
    {
        public Transform[] slots = new Transform[11];
        public Transform cars;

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

        private void Start()
        {
            for (int i = 0; i < carnames.Length; i++)
            {
                CarLogic thisCar = GetCar(carnames[i]);
                thisCar.transform.position = slots[i].position;
                thisCar.transform.rotation = slots[i].rotation;
                // SetParent keeps the world pose just set, because it is called without
                // worldPositionStays set to false.
                thisCar.transform.SetParent(cars);

                carlist[i] = thisCar;
            }
        }

        /// <summary>
        /// Builds a vehicle with Root and FrameMount children, adds CarLogic and DamageSystem, then
        /// fills it from the named blueprint before calling Init.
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
