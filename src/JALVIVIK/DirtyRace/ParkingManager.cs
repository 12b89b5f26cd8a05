/*
 * Single instance that owns the fixed set of parking houses built in Reset and keeps the player's
 * cars assigned to places. It reacts to the GM event fired when the player enters a parking house,
 * which can transfer cargo and fuel, open parking mode or offer a purchase, and to the UI answers
 * to that offer. Cars are placed through RemoveCar, MoveCar, MoveCarToNextFreeParkingPlace and
 * MoveCarToGarage. Validate reconciles places with the player's car list. Load restores house and
 * place properties from the profile's save manager and then validates, and Save writes them back
 * under the same keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALVIVIK.Vehicle;

using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public sealed class ParkingManager
    {
        /// <summary>
        /// Created by the static initializer, so the constructor's event subscriptions and Reset
        /// run on first access to the type.
        /// </summary>
        static readonly ParkingManager instance = new ParkingManager();

        public static ParkingManager Instance
        {
            get
            {
                return instance;
            }
        }

        public string activeParkingHouse;
        public CarLogic selectedCar;

        List<ParkingHouse> parkings = new List<ParkingHouse>();

        /// <summary>
        /// Both Validate calls, the one inside Reset and the one here, return without changes while
        /// GM, its player or the player's car list is not yet available.
        /// </summary>
        private ParkingManager()
        {
            GM.OnUIEvent += ProcessUIEvent;
            GM.OnGameEvent += ProcessGameEvents;

            Reset();
            
            // check cars at start
            Validate(true);
            
        }

        ~ParkingManager()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.OnGameEvent -= ProcessGameEvents;
        }

        #region initialize

        /// <summary>
        /// Rebuilds every house with its default layout, ownership and price, which discards any
        /// loaded state; Load has to run afterwards to restore saved values.
        /// </summary>
        public void Reset()
        {
            parkings.Clear();
            
            // "garage" is owned from the start, costs nothing and has places garage_0 through
            // garage_10 with a 20-unit fuel can.
            parkings.Add(new ParkingHouse("garage", 11, PlaceType.PARKING, true, 0, 20f));
            parkings.Add(new ParkingHouse("medium_a", 4, PlaceType.PARKING, false, 60000, 30f));
            parkings.Add(new ParkingHouse("large_a", 6, PlaceType.PARKING, false, 100000, 40f));
            parkings.Add(new ParkingHouse("small_a", 2, PlaceType.PARKING, false, 20000, 20f));

            parkings.Add(new ParkingHouse("medium_b", 4, PlaceType.PARKING, false, 60000, 30f));
            parkings.Add(new ParkingHouse("small_b", 2, PlaceType.PARKING, false, 20000, 20f));
            parkings.Add(new ParkingHouse("large_b", 6, PlaceType.PARKING, false, 100000, 40f));

            // The motel has a single temporary place and a fuel can volume of 0.
            parkings.Add(new ParkingHouse("motel", 1, PlaceType.TEMP_PARKING, true, 0f, 0f));


            // garage_0 becomes the mechanic slot that MoveCarToGarage fills through
            // parkings[0].places[0], and garage_1 becomes storage. After Reset, this makes garage
            // the only house with storage.
            SetPlaceType("garage_0", PlaceType.MECHANIC);
            SetPlaceType("garage_1", PlaceType.STORAGE);

            Validate(true);
        }

        #endregion

        /// <summary>
        /// Handles only "EnteringParkhouse"; data is either "the_garage" or the id of the parking
        /// house being entered.
        /// </summary>
        void ProcessGameEvents(string eventName, string data)
        {
            if (eventName == "EnteringParkhouse")
            {
                Driver driver = GM.Instance.Player;
                // Kollar ifall bilen överhuvudet är bogserad
                if (data != "the_garage")

                {
                    // Outside the_garage, the event is ignored when the player's car is towing,
                    // before the player's driving is stopped.
                    CarLogic car = driver.car;
                    if (car != null && car.towing == true)
                    {
                        return;
                    }
                }

                // Player control is stopped while the entry is handled, except during a race. Each
                // branch that opens nothing hands control back through AIMode.Player.
                if (driver != null && driver.car != null && !RaceManager.Instance.IsRacing)
                {
                    driver.AI = AIMode.Stop;
                }

                // "the_garage" maps to the house id "garage".
                if (data == "the_garage")
                {
                    ParkingHouse parkingHouse = GetParkingHouse("garage");
                    if (driver == null || parkingHouse == null)
                    {
                        return;
                    }


                    // transfer cargo into storage


                    parkingHouse.TransferCargo();


                    // if my car is a towing car, move it into the mechanic slot
                    CarLogic playerCar = driver.car;

                    // The Garage game event fires when the player has no car, the mechanic slot is
                    // empty, or the car is towing. Otherwise control returns to the player.
                    if (playerCar == null || (playerCar != null && (IsMechanicSlotFree("garage") || playerCar.towing)))
                    {
                        // add your car to mechanic slot
                        activeParkingHouse = "garage";
                        GM.Instance.Event(GameEventType.GAME, "Garage", "", 0f);
                    }
                    else
                    {
                        GM.Instance.Player.AI = AIMode.Player;
                    }

                }
                else
                {
                    // The house id is recorded before the ownership check, so the purchase dialog
                    // and its answer handler both act on this house.
                    activeParkingHouse = data;
                    // check ifthis parkingHouse is available
                    if (IsParkingHouseAvailable(activeParkingHouse))
                    {
                        ParkingHouse parkingHouse = GetParkingHouse(activeParkingHouse);
                        // transfer cargo into storage
                        if (parkingHouse != null)
                        {
                            parkingHouse.TransferCargo();
                        }
                       

                        // transfer fuel into storage
                        TransferFuel(data);

                        // Parking mode opens only for an owned house, after cargo and fuel have
                        // been moved into it.
                        GM.Instance.gameController.SwitchMode(GameController.Mode.PARKING, true, null, false);
                        // open the parkunghouse
                    }
                    else
                    {
                        // The purchase offer is shown only outside races, and the player's driving
                        // stays stopped until one of the answers handled in ProcessUIEvent
                        // arrives.
                        if (!RaceManager.Instance.IsRacing)
                        {
                            float price = GetParkingHousePrice(activeParkingHouse);
                            GM.Instance.DialogWithParam<float>("Charlie", "buy_parkhouse", price, 0f);
                        }
                    }
                }



            }
        }

        /// <summary>
        /// Handles the answers to the purchase dialog for activeParkingHouse.
        /// </summary>
        void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "answer_buy_parkhouse":
                    {
                        float price = GetParkingHousePrice(activeParkingHouse);

                        // The purchase needs a balance at least equal to the price: a balance of
                        // 70000 buys medium_a at 60000 and leaves 10000, while a balance of 10000
                        // cannot buy small_a at 20000.
                        if (Profile.balance >= price)
                        {
                            // Buying sets Available, which marks every place in the house as
                            // available.
                            BuyParkingHouse(activeParkingHouse);
                            Profile.balance -= price;
                            GM.Instance.Dialog("Charlie", "parkhouse_purchased", true, 0f);
                            GM.Instance.gameController.SwitchMode(GameController.Mode.PARKING, true, null, false);// open the parkunghouse
                        }
                        else
                        {
                            GM.Instance.Dialog("Charlie", "buy_parkhouse_no_money", true, 0f);
                            // Without the money, driving is handed back to the player, matching
                            // the reject answer below.
                            GM.Instance.Player.AI = AIMode.Player;
                        }
                    }
                    break;
                case "answer_reject_to_buy_parkhouse":
                    {
                        GM.Instance.Player.AI = AIMode.Player;
                    }
                    break;
            }
        }

        #region config

        /// <summary>
        /// Linear search by house id that returns null for an unknown id.
        /// </summary>
        public ParkingHouse GetParkingHouse(string id)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Counts PARKING and MECHANIC places in garage that are available and hold no car; storage
        /// and unavailable places never qualify.
        /// </summary>
        public bool HasFreeParkingAtCharlie()
        {
            ParkingHouse house = GetParkingHouse("garage");

            foreach (ParkingPlace place in house.places)
            {
                if ((place.placeType == PlaceType.PARKING || place.placeType == PlaceType.MECHANIC) &&
                    place.available && string.IsNullOrEmpty(place.car))
                {
                    return true;
                }                
            }

            return false;
        }

        /// <summary>
        /// Clears the car from its current place and its last-place record, then searches the
        /// houses in order for a place.
        /// </summary>
        public void MoveCarToNextFreeParkingPlace(string car, bool parkingOnly = true)
        {
            // remove car from previos place
            RemoveCar(car);

            // Search in the lastParking at first
            foreach (ParkingHouse item in parkings)
            {
                foreach (ParkingPlace place in item.places)
                {
                    if (place.lastCar == car)
                    {
                        if (place.IsEmpty && place.IsPossibleParking)
                        {
                            if (!parkingOnly || place.placeType == PlaceType.PARKING)
                            {
                                place.car = car;
                                place.lastCar = car;
                                Dump();
                                return;
                            }
                        }
                    }
                }
            }

            // Search a new free place
            foreach (ParkingHouse item in parkings)
            {
                foreach (ParkingPlace place in item.places)
                {                    
                    // The first place in house and place order that is not storage, is available
                    // and is empty wins. With parkingOnly, the default, the place must also be of
                    // type PARKING, so the mechanic slot and the motel are skipped. When no place
                    // fits, the car stays unplaced.
                    if (place.IsPossibleParking && place.available && place.IsEmpty)
                    {
                        if (!parkingOnly || place.placeType == PlaceType.PARKING)
                        {
                            place.car = car;
                            Dump();
                            return;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Puts the car into parkings[0].places[0], which is garage_0, the mechanic slot, after
        /// Reset, and moves any car already there onward. For example, if garage_0 holds A,
        /// MoveCarToGarage("B") puts B there and A goes to the first free parking place, such as
        /// garage_2 when it is empty.
        /// </summary>
        public void MoveCarToGarage(string car)
        {
            // remove car from previos place
            RemoveCar(car);

            // get serial for charlie's place
            string charlieId = null;
            if (!string.IsNullOrEmpty(parkings[0].places[0].car))
            {
                charlieId = parkings[0].places[0].car;
            }

            if (charlieId == car)
            {
                // nothing to do
                return;
            }

            // remove car from old position
            foreach (ParkingHouse item in parkings)
            {
                foreach (ParkingPlace place in item.places)
                {
                    if (place.car == car)
                    {
                        place.car = null;
                    }
                }
            }

            parkings[0].places[0].car = car; // Charlie


            // The displaced car goes through MoveCarToNextFreeParkingPlace with parkingOnly set,
            // so it cannot land in another mechanic slot.
            if (!string.IsNullOrEmpty(charlieId))
            {
                MoveCarToNextFreeParkingPlace(charlieId);
            }
        }

        /// <summary>
        /// Counts available PARKING places in every house. After Reset, garage has garage_2 through
        /// garage_10 as parking; once Validate marks garage_10 unavailable for a player without the
        /// REVHEAD skill, and before any other house is bought, the count is 8.
        /// </summary>
        public int MaxNumberOfCars
        {
            get
            {
                int count = 0;
                foreach (ParkingHouse item in parkings)
                {
                    foreach (ParkingPlace place in item.places)
                    {
                        if (place.placeType == PlaceType.PARKING && place.available)
                        { count++; }
                    }
                }
                return count;
            }
        }
        #endregion

        /// <summary>
        /// Reconciles places with the player's car list. First it cleans individual places, then it
        /// makes sure each listed car occupies exactly one place, and finally it builds the dump.
        /// </summary>
        public void Validate(bool init = false)
        {
            if (GM.Instance == null || GM.Instance.Player == null || GM.Instance.Player.CarList == null)
                return;

            // validate all cars                
            foreach (ParkingHouse item in parkings)
            {
                foreach (ParkingPlace place in item.places)
                {
                    // Storage places are never allowed to hold a car or remember one.
                    if (!place.IsPossibleParking)
                    {
                        place.car = null;
                        place.lastCar = null;
                        continue;
                    }


                    // contains valid car
                    if (!place.IsEmpty && !GM.Instance.Player.CarList.Contains(place.car))
                    {
                        // Cars that are no longer in the player's car list are cleared from their
                        // places.
                        place.car = null;
                    }

                    // check revhead status
                    if (place.id == "garage_10")
                    {
                        // garage_10 is available only while the player has the REVHEAD skill, and
                        // this is recomputed on every Validate.
                        place.available = GM.Instance.Player.Skill == Driver.Skills.REVHEAD;
                    }
                }

            }

            // check car list
            foreach (string car in GM.Instance.Player.CarList)
            {
                // Counts occurrences of this car across all places in house and place order.
                bool found = false;

                foreach (ParkingHouse item in parkings)
                {
                    foreach (ParkingPlace place in item.places)
                    {
                        if (place.car == car)
                        {
                            // The first occurrence is kept and every later duplicate is cleared.
                            if (found) // double
                            {
                                place.car = null;
                            }
                            found = true;
                        }
                    }
                }

                if (!found)
                {
                    // A missing car that is not the one being driven gets the next free parking
                    // place. The car being driven stays unplaced, unless init is set, in which
                    // case it goes to the garage's mechanic slot.
                    if (GM.Instance.Player.car == null || GM.Instance.Player.car.name != car)
                    {
                        MoveCarToNextFreeParkingPlace(car);
                    }
                    else
                    {
                        // Check if this is active car
                        if (init)
                        {
                            MoveCarToGarage(car);
                        }
                    }
                }
            }

            Dump();
        }



        /// <summary>
        /// Maps an index that counts only PARKING places to a place id. With the types set in
        /// Reset, ("garage", 0) returns "garage_2", because garage_0 and garage_1 are the mechanic
        /// and storage places. An unknown house or an index that is too large returns "".
        /// </summary>
        public string GetParkingPlaceIdForIndex(string id, int index)
        {

            int carNumber = 0;
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id)
                {
                    
                    for (int i = 0; i < item.places.Count; i++)
                    {
                        if (item.places[i].placeType == PlaceType.PARKING)
                        {
                            if(carNumber == index)
                            {
                                return string.Format("{0}_{1}", id, i.ToString());
                            }

                            carNumber++;
                        }
                    }
                    
                    break;
                }
            }

            return "";
        }

        /// <summary>
        /// Counts PARKING places regardless of availability, for example 9 for garage after Reset,
        /// and returns -1 for an unknown house.
        /// </summary>
        public int GetParkingPlaceCount(string id)
        {
            ParkingHouse item = parkings.Where(house => house.id == id).FirstOrDefault();
            if (item != null)
            {
                int carNumber = 0;
                foreach (ParkingPlace place in item.places)
                {
                    if (place.placeType == PlaceType.PARKING)
                    {
                        carNumber++;
                    }
                }
                return carNumber;
            }
            return -1;
        }

        /// <summary>
        /// Returns false both for an unavailable place and for an unknown id.
        /// </summary>
        public bool GetPlaceIsAvailable(string id)
        {
            foreach (ParkingHouse parHouse in parkings)
            {
                foreach (ParkingPlace place in parHouse.places)
                {
                    if (id == place.id)
                    {
                        return place.available;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null both for an empty place and for an unknown id.
        /// </summary>
        public string GetCarForPlace(string id)
        {
            foreach (ParkingHouse parHouse in parkings)
            {
                foreach (ParkingPlace place in parHouse.places)
                {
                    if (id == place.id)
                    {
                        return place.car;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Places the car in the first empty PARKING or TEMP_PARKING place of the named house
        /// without checking the place's availability. When no such place exists, the car is left
        /// with no place after RemoveCar.
        /// </summary>
        public void MoveCar(string car, string parkingHouse)
        {
            // remove from old
            RemoveCar(car);

            foreach (ParkingHouse parHouse in parkings)
            {
                if (parHouse.id == parkingHouse)
                {
                    foreach (ParkingPlace place in parHouse.places)
                    {
                        if (place.IsEmpty && place.IsPossibleParking)
                        {
                            if (place.placeType == PlaceType.PARKING || place.placeType == PlaceType.TEMP_PARKING)
                            {
                                place.car = car;
                                place.lastCar = car;                                
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any empty place that is not storage counts, including the mechanic slot, and
        /// availability is not checked.
        /// </summary>
        public bool HasFreeSpaceIn(string parkingHouse)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == parkingHouse)
                {
                    foreach (ParkingPlace place in item.places)
                    {
                        if (place.IsEmpty && place.IsPossibleParking)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Answers for the first MECHANIC place found in the house. It returns false when the house
        /// is unknown or has no mechanic place.
        /// </summary>
        public bool IsMechanicSlotFree(string id)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id)
                {
                    foreach (ParkingPlace place in item.places)
                    {
                        if (place.placeType == PlaceType.MECHANIC)
                        {
                            return place.IsEmpty;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the car from every place it occupies or last occupied, then fires the
        /// refresh_parking UI event so parking views redraw. Every move method calls this first.
        /// </summary>
        public void RemoveCar(string car)
        {
            foreach (ParkingHouse parkingHouse in parkings)
            {
                foreach (ParkingPlace place in parkingHouse.places)
                {
                    if (place.car == car)
                    {
                        place.car = null;
                    }

                    // Remove and end of last position
                    if (place.lastCar == car)
                    {
                        place.lastCar = null;
                    }
                }
            }
            // refresh UI
            GM.Instance.Event(GameEventType.UI, "refresh_parking", "", 0f);

        }



        #region parking_house

        /// <summary>
        /// Returns false for an unknown id, which ProcessGameEvents treats the same as a house that
        /// has not been bought.
        /// </summary>
        public bool IsParkingHouseAvailable(string id)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id)
                {
                    return item.Available;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns 0 for an unknown id.
        /// </summary>
        public float GetParkingHousePrice(string id)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id)
                {
                    return item.price;
                }
            }

            return 0;
        }

        /// <summary>
        /// Marks the house as owned through the Available setter, which also makes every one of its
        /// places available. The balance is not touched here.
        /// </summary>
        public void BuyParkingHouse(string id)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id)
                {
                    item.Available = true;
                    return;
                }
            }
        }

        #endregion

        #region selected_car

        /// <summary>
        /// For "garage", the result is the player's current car; any other id returns the
        /// selectedCar field.
        /// </summary>
        public CarLogic GetSelectedCar(string id)
        {
            if(id == "garage")
            {
                Driver driver = GM.Instance.Player;
                if(driver == null || driver.car == null)
                {
                    return null;
                }
                return driver.car;
            }

            return selectedCar;
        }

       

        #endregion

        #region fuel

        /// <summary>
        /// Placera petrol i parkinghouset
        /// </summary>
        public void SetFuel(string id, float amount)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id)
                {
                    // The stored amount never exceeds the can's volume; amounts above it are cut
                    // to canVolume.
                    item.petrolInCan = Mathf.Min(amount, item.canVolume);
                    return;
                }
            }
        }

        /// <summary>
        /// hur mycket petrol finns det i parkinghouset?
        /// </summary>
        public float GetFuel(string id)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id)
                {
                    return item.petrolInCan;
                }
            }

            return 0;
        }


        /// <summary>
        /// Lägg till petrol i parkinghousetanken.
        /// Om du lägger till 500liter men bara ha 200 liter
        /// platts kvar i tanken i parkinghoset, så kommer
        /// automatiskt bara 200 liter fyllas. Resten
        /// ignoreras.
        /// </summary>
        public void AddFuel(string id, float amount)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id)
                {
                    // Amounts beyond the remaining room are discarded; with canVolume 30 and 20
                    // already in the can, adding 500 leaves 30.
                    item.petrolInCan = Mathf.Min(item.petrolInCan + amount, item.canVolume);
                    return;
                }
            }
        }


        /// <summary>
        /// Ta bort petrol
        /// </summary>
        public void RemoveFuel(string id, float amount)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id)
                {
                    // Subtracts the given amount as passed, without clamping.
                    item.petrolInCan -= amount;
                    return;
                }
            }
        }

        public float GetFuelLimit(string id)
        {

            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id)
                {
                    return item.canVolume;
                }
            }

            return 0;
        }

        /// <summary>
        /// Empties the fuel the player's avatar carries into the named house's can. Because AddFuel
        /// clamps, any excess over canVolume is dropped while the avatar's amount is still set to
        /// 0. For example, garage (limit 20) with 15 in the can, and an avatar carrying 10, ends at
        /// 20.
        /// </summary>
        public void TransferFuel(string id)
        {
            Driver driver = GM.Instance.Player;
            if (driver != null)
            {
                Fuel fuel = (Fuel)VFactory.FindComponentDown("Fuel", driver.Avatar.transform);
                if (fuel != null && fuel.Amount != 0)
                {
                    AddFuel(id, fuel.Amount);
                    fuel.Amount = 0;
                    // The avatar's fuel component is reinitialised after being zeroed, and the
                    // carried cargo is saved so the change persists.
                    fuel.Init();
                    driver.SaveCargo();

                    // The dialog reports the can's new total, formatted through I18n, rather than
                    // the amount that was transferred.
                    GM.Instance.DialogWithParam<string>(GM.Instance.Player.Name, "fuel_transferred", I18n.Number(GetFuel(id), true), 0f);
                }
                
            }
        }

        #endregion

        #region storage

        /// <summary>
        /// Returns the house's serial string, or null when the house is unknown or has no storage.
        /// </summary>
        public string GetStorage(string id)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id && item.HasStorage())
                {
                    return item.storage;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the storage box list for the UI: distinct box names of stored root parts plus the
        /// profile's custom boxes, sorted, with fixed entries placed at the front. For example,
        /// boxes {"b", "a", "box.trash"} with lastStorageBox "b" end as ["b", "box.create",
        /// "box.favorite", "box.trash", "", "a"].
        /// </summary>
        public List<string> GetStorageBoxes(string id)
        {
            foreach (ParkingHouse item in parkings)
            {
                if (item.id == id && item.HasStorage())
                {
                    HashSet<string> boxes = new HashSet<string>();
                    foreach (VComp comp in item.store)
                    {
                        // Only root parts, those with parentSerial 0, contribute box names, and
                        // items with no box are ignored.
                        if (comp.parentSerial == 0 && !string.IsNullOrEmpty(comp.StorageBox) && !boxes.Contains(comp.StorageBox))
                        {
                            boxes.Add(comp.StorageBox);
                        }
                    }

                    foreach (string customBox in Profile.Instance.customBoxes.Keys)
                    {
                        if (!boxes.Contains(customBox))
                        {
                            boxes.Add(customBox);
                        }
                    }

                    List<string> lstBoxes = new List<string>(boxes);
                    lstBoxes.Sort();

                    int index = lstBoxes.IndexOf("box.favorite");
                    if (index != -1)
                        lstBoxes.RemoveAt(index);

                    index = lstBoxes.IndexOf("box.trash");
                    if (index != -1)
                        lstBoxes.RemoveAt(index);

                    // box.create, box.favorite, box.trash and the empty name always lead the list,
                    // in that order, ahead of the sorted names.
                    lstBoxes.Insert(0, "box.create");
                    lstBoxes.Insert(1, "box.favorite");
                    lstBoxes.Insert(2, "box.trash");
                    lstBoxes.Insert(3, "");


                    // The last used box, when present in the list, is moved to the very front.
                    index = lstBoxes.IndexOf(Profile.Instance.lastStorageBox);
                    if (index != -1)
                    {
                        lstBoxes.RemoveAt(index);
                        lstBoxes.Insert(0, Profile.Instance.lastStorageBox);
                    }

                    return lstBoxes;
                }
            }

            return null;
        }
        #endregion

        #region place_type

        /// <summary>
        /// An unknown place id yields MECHANIC.
        /// </summary>
        public PlaceType GetPlaceType(string id)
        {
            foreach (ParkingHouse parHouse in parkings)
            {
                foreach (ParkingPlace p in parHouse.places)
                {
                    if (p.id == id)
                    {
                        return p.placeType;
                    }
                }
            }

            return PlaceType.MECHANIC;
        }

        /// <summary>
        /// Changes only the first place with a matching id; an unknown id changes nothing.
        /// </summary>
        public void SetPlaceType(string id, PlaceType type)
        {
            foreach (ParkingHouse parHouse in parkings)
            {
                foreach (ParkingPlace p in parHouse.places)
                {
                    if (p.id == id)
                    {
                        p.placeType = type;
                        return;
                    }
                }
            }
        }

        #endregion

        #region dump
        /// <summary>
        /// Builds a text listing of the active car, the car list and every place of each owned
        /// house, using rich-text colour tags.
        /// </summary>
        public void Dump()
        {
            string dump = "<color=lime>**** Parking places dump ****</color>\n";

            if (GM.Instance.Player != null)
            {
                if (GM.Instance.Player.car != null)
                {
                    dump += string.Format("ActiveCar: <color=orange>{0}</color>\n", GM.Instance.Player.car.name);
                }

                if (GM.Instance.Player.CarList != null)
                {
                    dump += "Carlist: ";
                    foreach (string car in GM.Instance.Player.CarList)
                    {
                        dump += car + ",";
                    }

                    dump += "\n";
                }
            }

            foreach (ParkingHouse h in this.parkings)
            {
                if (h.Available)
                {
                    foreach (ParkingPlace p in h.places)
                    {
                        // Empty places are shown as "***".
                        dump += string.Format("{0}(storage: {3}): placeType {1}, car: {2}\n", p.id, p.placeType.ToString(), p.IsEmpty ? "***" : p.car, h.HasStorage());
                    }
                }                
            }
        }

        #endregion

        #region save/load

        /// <summary>
        /// Reads each house from the key "parking.&lt;house id&gt;" and each place from the key
        /// "place.&lt;place id&gt;", applying only data that deserializes successfully.
        /// </summary>
        public void Load()
        {
            SaveManager saveManager = Profile.Instance.saveManager;
            // Stays true only when no saved data exists for any house or place, so Validate then
            // treats the run as a fresh start and puts the car being driven into the garage.
            bool init = true;
            foreach (ParkingHouse parkingHouse in this.parkings)
            {
                byte[] data = saveManager.GetByteArray(string.Format("parking.{0}", parkingHouse.id), null);

                if(data != null && data.Length > 0)
                {
                    init = false;
                    VProp properties = new VProp();
                    if (properties.Deserialize(data))
                    {
                        parkingHouse.SetProp(properties);
                    }
                }

                foreach (ParkingPlace place in parkingHouse.places)
                {
                    data = saveManager.GetByteArray(string.Format("place.{0}", place.id), null);

                    if(data != null && data.Length > 0)
                    {
                        init = false;
                        VProp properties = new VProp();
                        if (properties.Deserialize(data))
                        {
                            place.SetProp(properties);
                        }
                    }
                }
            }

            Validate(init); 
        }

        

        /// <summary>
        /// Writes every house and place under the same keys that Load reads; houses and places
        /// removed from Reset would simply no longer be written.
        /// </summary>
        public void Save()
        {
            SaveManager saveManager = Profile.Instance.saveManager;
            foreach (ParkingHouse parkingHouse in this.parkings)
            {
                VProp properties = parkingHouse.GetProp();
                string key = string.Format("parking.{0}", parkingHouse.id);
                saveManager.SetByteArray(key, properties.Serialize());

                foreach (ParkingPlace place in parkingHouse.places)
                {
                    VProp propPlace = place.GetProp();
                    key = string.Format("place.{0}", place.id);
                    saveManager.SetByteArray(key, propPlace.Serialize());
                }
            }
        }

        #endregion
    }
}
