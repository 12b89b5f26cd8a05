/*
 * Holds one parking slot's id, current and last car serials, type and availability, and converts
 * them to and from a VProp for saving.
 */
using JALVIVIK.Vehicle;
using System;

namespace JALVIVIK.DirtyRace
{
    public class ParkingPlace
    {
        // Platsens id
        public string id;
       

        // serial for the car in this place
        public string car;

        // serial for the car in the last parking
        public string lastCar;


        public PlaceType placeType;
        public bool available;


        /// <summary>
        /// Both null and "" count as no car.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(this.car);
            }
        }

        /// <summary>
        /// Every type except STORAGE can take a car.
        /// </summary>
        public bool IsPossibleParking
        {
            get
            {
                return placeType != PlaceType.STORAGE;
            }
        }

        public VProp GetProp()
        {
            VProp prop = new VProp();
           
            prop.SetString("id", id);
            prop.SetString("placeType", placeType.ToString());
            prop.SetBool("available", available);
            prop.SetString("car", car);
            prop.SetString("lastCar", lastCar);

            return prop;
        }

        public void SetProp(VProp prop)
        {
            try
            {
                string _id = prop.GetString("id", "");

                // Enum.Parse throws on a missing or unknown name. The catch then skips the
                // remaining fields, so availability and both car serials keep their current
                // values.
                placeType = (PlaceType) Enum.Parse(typeof (PlaceType), prop.GetString("placeType", ""));
                available = prop.GetBool("available", available);
                car = prop.GetString("car", car);
                lastCar = prop.GetString("lastCar", lastCar);

            }
            catch
            {

            }
        }
    }
}
