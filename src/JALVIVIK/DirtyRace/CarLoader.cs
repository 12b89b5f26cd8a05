/*
 * Spawns the car named carName at this object's position and rotation whenever LoadCar is called.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class CarLoader : MonoBehaviour
    {
        public string carName;

        public void LoadCar()
        {
            if(carName != null) GM.Instance.GetCar(carName, "", transform.position, transform.rotation);
        }
    }
}
