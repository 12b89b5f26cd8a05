/*
 * Models one parking house: its places, ownership flag, purchase price, fuel can and, when any
 * place is a storage place, a store of vehicle components. Stored components are tracked twice: as
 * live VComp objects in store, and as the comma-separated serial string in storage, which is what
 * GetProp and SetProp persist. LoadStore rebuilds the objects from the string, and
 * UpdateStorageList rewrites the string from the objects. The methods in the storage region each
 * check HasStorage first and do nothing, or return null, when the house has no storage place.
 * TransferCargo appends cargo serials from the player's car and avatar to the string and saves the
 * profile.
 */
using JALVIVIK.Vehicle;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class ParkingHouse
    {
        public string id;

        bool available;

        /// <summary>
        /// Writing the flag copies it onto every place, overwriting any per-place availability set
        /// earlier.
        /// </summary>
        public bool Available
        {
            set
            {
                available = value;

                foreach (ParkingPlace item in places)
                {
                    item.available = value;
                }

            }
            get
            {
                return available;
            }


        }

        /// <summary>
        /// Live component objects currently held in storage; this includes child parts as well as
        /// root parts.
        /// </summary>
        public List<VComp> store = new List<VComp>();
        /// <summary>
        /// Persisted form of the store, for example "12,34,56"; an empty string means nothing is
        /// stored.
        /// </summary>
        public string storage = "";
        /// <summary>
        /// Fuel held in the house's can; ParkingManager clamps additions so it stays at or below
        /// canVolume.
        /// </summary>
        public float petrolInCan;
        public float canVolume;

        public List<ParkingPlace> places = new List<ParkingPlace>();
        public float price;

        

        /// <summary>
        /// Creates places with ids "&lt;id&gt;_&lt;index&gt;" that all share one type; for example,
        /// "garage" with 11 places gives garage_0 through garage_10.
        /// </summary>
        public ParkingHouse(string id, int places, PlaceType type, bool available, float price, float fuelLimit)
        {
            for (int i = 0; i < places; i++)
            {
                ParkingPlace place = new ParkingPlace();
                place.id = string.Format("{0}_{1}", id, i);
              
                place.placeType = type;
                // The backing field still holds its default false here; the Available assignment
                // below runs after every place exists, and that assignment is what copies the real
                // flag onto each place.
                place.available = this.available;                
                this.places.Add(place);
               
            }

           
            this.id = id;
            this.price = price;
            this.Available = available;
            this.canVolume = fuelLimit;
        }

        /// <summary>
        /// A house has storage when at least one of its places has type STORAGE.
        /// </summary>
        public bool HasStorage()
        {
            foreach (ParkingPlace item in places)
            {
                if (item.placeType == PlaceType.STORAGE)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only house-level values are written; places are persisted separately, and the store is
        /// saved only as its serial string.
        /// </summary>
        public VProp GetProp()
        {
            VProp prop = new VProp();

            prop.SetString("id", id);
            prop.SetFloat("price", price);
            prop.SetBool("available", Available);
            prop.SetFloat("petrolInCan", petrolInCan);
            prop.SetFloat("canVolume", canVolume);
            prop.SetString("storage", storage);
            

            return prop;
        }

        /// <summary>
        /// Each key falls back to the current value when absent. An exception partway through
        /// leaves the fields already assigned and is swallowed.
        /// </summary>
        public void SetProp(VProp prop)
        {
            try
            {
                string _id = prop.GetString("id", "");
                
                price = prop.GetFloat("price", price);
                Available = prop.GetBool("available", available);
                petrolInCan = prop.GetFloat("petrolInCan", petrolInCan);
                canVolume = prop.GetFloat("canVolume", canVolume);
                storage = prop.GetString("storage", storage);

               
            }
            catch
            {

            }
        }

        #region storage

        /// <summary>
        /// Returns the first stored component whose serial matches, or null when none matches or
        /// the house has no storage.
        /// </summary>
        public VComp GetItemFromStore(int serial)
        {
            if (HasStorage())
            {
                foreach (VComp item in store)
                {
                    if (item.serial == serial)
                    {
                        return item;
                    }
                }
            }
            

            return null;
        }

        /// <summary>
        /// Name-based lookup that returns the first match in store order.
        /// </summary>
        public VComp GetItemFromStore(string name)
        {
            if (HasStorage())
            {
                foreach (VComp item in store)
                {
                    if (item.name == name)
                    {
                        return item;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Within this method, storage refers to the Transform parameter and shadows the
        /// serial-string field. Components of comp.Parts that are already stored by serial are
        /// skipped.
        /// </summary>
        public void AddItemToStore(Transform storage, VComp comp)
        {
            if (HasStorage())
            {
                foreach (VComp item in comp.Parts)
                {
                    if (GetItemFromStore(item.serial) == null)
                    {
                        // Only the component passed in is hidden and moved under the storage
                        // transform; its other parts, or every part when no transform is given,
                        // have their serials appended to the string instead.
                        if (storage != null && comp.serial == item.serial)
                        {
                            item.gameObject.SetActive(false);
                            item.transform.SetParent(storage, false);
                        }
                        else
                        {
                            AddSerialsToStorage(new string[] { item.serial.ToString() });
                        }
                        // Each newly stored part is saved through VFactory before it joins the
                        // in-memory store.
                        VFactory.Instance.Save(item, false);
                        store.Add(item);
                    }
                }                
            }
        }

        /// <summary>
        /// Replaces the store with every VComp under the transform, inactive ones included. The
        /// serial string is left untouched.
        /// </summary>
        public void UpdateItemsFromStorage(Transform storage)
        {
            if (HasStorage())
            {
                store.Clear();
                if(storage != null)
                {
                    VComp[] items = storage.gameObject.GetComponentsInChildren<VComp>(true);

                    foreach (VComp item in items)
                    {
                        store.Add(item);
                    }
                }
            }            
        }

        /// <summary>
        /// Removes the component and its parts from the in-memory list only. The serial string
        /// changes only when UpdateStorageList runs, and destroy also deletes the part through
        /// VFactory.
        /// </summary>
        public void RemoveItemFromStore(VComp comp, bool destroy = false)
        {
            if (HasStorage())
            {
                // remove dependencies
                foreach (VComp item in comp.Parts)
                {
                    store.Remove(item);
                }
                store.Remove(comp);
                if (destroy)
                {
                    VFactory.Instance.DestroyPart(comp.serial, true);
                }
            }            
        }

        /// <summary>
        /// Destroys every stored component through VFactory, then empties both the list and the
        /// serial string.
        /// </summary>
        public void RemoveAllItemsFromStorage()
        {
            if (HasStorage())
            {
                foreach (VComp item in store)
                {
                    VFactory.Instance.DestroyPart(item.serial, true);
                }

                store.Clear();
                this.storage = "";
            }            
        }

        /// <summary>
        /// Appends serials with comma separators; for example, "" plus ["12", "34"] gives "12,34",
        /// and then adding ["5"] gives "12,34,5".
        /// </summary>
        public void AddSerialsToStorage(string[] items)
        {
            if (HasStorage())
            {
                foreach (string item in items)
                {
                    if (string.IsNullOrEmpty(storage))
                    {
                        storage = item;
                    }
                    else
                    {
                        storage += "," + item;
                    }
                }
            }            
        }

        /// <summary>
        /// With the default All, every stored item matches. When nothing matches, the result is an
        /// empty array rather than null.
        /// </summary>
        public VComp[] GetStoreItems(VComponent componentId = VComponent.All)
        {
            if (HasStorage())
            {
                List<VComp> lstItems = new List<VComp>();

                foreach (VComp item in store)
                {
                    if (componentId == VComponent.All || item.Id == componentId)
                    {
                        lstItems.Add(item);
                    }
                }

                return lstItems.ToArray();
            }
            

            return null;
        }

        /// <summary>
        /// Rebuilds the in-memory store from the serial string, loading each listed part through
        /// VFactory.
        /// </summary>
        public void LoadStore(Transform parent)
        {

            if (HasStorage())
            {
                store.Clear();
                if (string.IsNullOrEmpty(storage))
                    return;

                string[] items = storage.Split(',');

                foreach (string item in items)
                {
                    // Each entry is handled in its own try block, so one entry that fails to load
                    // does not stop the others.
                    try
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            VComp comp = null;
                            int serial = 0;


                            // Entries that are not integers, or serials that VFactory does not
                            // validate, are skipped.
                            if (int.TryParse(item, out serial))
                            {
                                if (VFactory.Instance.ValidatePart(serial))
                                {
                                    comp = VFactory.Instance.Load(serial, null);

                                    // A part whose recorded parent serial no longer validates is
                                    // destroyed and not stored.
                                    if (comp.parentSerial != 0 && !VFactory.Instance.ValidatePart(comp.parentSerial))
                                    {
                                        VFactory.Instance.DestroyPart(comp.serial, false);
                                        comp = null;
                                    }
                                }
                            }

                            if (comp != null)
                            {
                                foreach (VComp p in comp.Parts)
                                {
                                    // Only root parts are reparented under the given transform and
                                    // hidden; child parts stay with their roots but are still
                                    // added to the store.
                                    if (p.parentSerial == 0)
                                    {
                                        if(parent != null)
                                            p.transform.SetParent(parent, false);

                                        p.gameObject.SetActive(false);
                                    }

                                    store.Add(p);
                                }
                            }

                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Rewrites the string from what actually loaded, so skipped entries drop out of
                // the saved list.
                UpdateStorageList();
            }

        }

        #endregion


        #region cargo

        /// <summary>
        /// Moves cargo from the player's car body and from the cargo the player carries into this
        /// house's storage string. It requires both a player and storage.
        /// </summary>
        public void TransferCargo()
        {
            Driver player = GM.Instance.Player;
            if (!HasStorage() || player == null)
            {
                return;
            }

            bool transfer = false;
            // get cargo in the car
            if (player.car != null)
            {
                Body body = (Body) player.car.Get("Body","Root");
                // A cargo mass of zero means the body holds nothing, so the body is left
                // untouched.
                if (body != null && body.cargoMass != 0)
                {
                    string[] content = body.GetContent();
                    body.ClearCargo();
                    // The car's weight is recomputed after the body is emptied, so the lost cargo
                    // mass is reflected.
                    player.car.SetWeight(true);

                   

                    if (content != null && content.Length > 0)
                    {
                        transfer = true;
                        AddSerialsToStorage(content);
                    }
                }
            }

            // get cargo on player
            Cargo cargo=(Cargo) VFactory.FindComponentDown("Cargo", player.Avatar.transform);

            if (cargo != null && cargo.cargoMass!=0)
            {
                string[] content = cargo.GetContent();

                cargo.ClearCargo();
                // The avatar's now-empty cargo is saved right away so it matches what went into
                // storage.
                player.SaveCargo();

                if (content != null &&  content.Length>0)
                {
                    transfer = true;
                    AddSerialsToStorage(content);
                }
            }

            // The dialog and the profile save happen once, and only when either source actually
            // supplied serials.
            if (transfer)
            {                
                GM.Instance.Dialog("Charlie", "cargo_added_to_storage", true, 0f);
                Profile.Instance.Save();
            }

        }


        /// <summary>
        /// Rebuilds the serial string from the store in list order and saves each listed component.
        /// The string is emptied even when the house has no storage.
        /// </summary>
        public void UpdateStorageList()
        {
            storage = "";
            if (HasStorage())
            {
                foreach (VComp comp in store)
                {
                    // Null entries and components with serial 0 are left out of the string.
                    if (comp != null && comp.serial != 0)
                    {
                        if (storage.Length > 0)
                        {
                            storage += ",";
                        }
                        storage += comp.serial.ToString();

                        VFactory.Instance.Save(comp, false);
                    }
                }
            }
        }
        #endregion

    }
}
