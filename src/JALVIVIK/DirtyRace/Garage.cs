using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace{
    // The garage mode: the scene holds its screens; switching between modes is Game's own.
    public class Garage : Game
    {
        public MainIcons mainIcons;
        public ServiceIcons serviceIcons;
        public GarageMechanicButtons mechanicButtons;

        // The garage's storage: its parts are kept under the garage, and the notepad store lists them.
        public override bool InitGame(){
            ParkingManager.Instance.GetParkingHouse("garage").LoadStore(transform);
            return base.InitGame();
        }

        // The game's messages (GM.Message) show in the box the drive mode sets, which stays for the other modes: a game may start here.
        public override void StartGame(){
            base.StartGame();
            GM.Instance.SetMessageBox("MessageBoxDrive");
        }

        /// <summary>
        /// Each enable adds one handler, so the unsubscribes in OnDisable must stay paired with
        /// these.
        /// </summary>
        void OnEnable(){
            GM.OnUIEvent += ProcessUIEvent;
            NotepadStore.onGetItems += GetStoreItems;
        }

        void OnDisable(){
            GM.OnUIEvent -= ProcessUIEvent;
            NotepadStore.onGetItems -= GetStoreItems;
        }

        /// <summary>
        /// Answers NotepadStore's item queries from the garage storage, one component id at a time.
        /// </summary>
        VComp[] GetStoreItems(VComponent componentId){
            return ParkingManager.Instance.GetParkingHouse("garage").GetStoreItems(componentId);
        }

        /// <summary>
        /// Unknown events are ignored. Part ids go through int.Parse, so a non-number in data
        /// throws FormatException.
        /// </summary>
        void ProcessUIEvent(string eventName, string data){
            switch (eventName){
                case "show_mainicons":
                    serviceIcons.gameObject.SetActive(false);
                    mechanicButtons.gameObject.SetActive(false);
                    // The player can be here without a car; only a car has an edit mode to reset.
                    if (player.car != null){
                        player.car.EditMode = CarLogic.MechanicMode.Normal;
                    }
                    mainIcons.gameObject.SetActive(true);
                    break;
                case "switch_to_service":
                    RepairView();
                    break;
                // Walking out: the car stays in the garage.
                case "walk":
                    // MoveCar runs before RemoveCar because it reads the name from player.car. The
                    // save comes before the mode switch.
                    if (player.car != null){
                        ParkingManager.Instance.MoveCar(player.car.name, "garage");
                        player.RemoveCar("");
                        Profile.Instance.Save();
                    }
                    gameCtrl.SwitchMode(GameController.Mode.DRIVE);
                    break;
                case "Show":
                    if (data == "NotepadStore"){
                        GM.Instance.ShowItem(0);
                    }
                    break;
                case "newspaper_buy_ad":
                    Deliver(GM.Instance.Newspaper.Get(data));
                    break;
                case "install_component":
                    Install(VFactory.Instance.GetPart(int.Parse(data)));
                    break;
                case "remove_component":
                    // data is "partId,box"; without a comma, args[1] throws
                    // IndexOutOfRangeException.
                    string[] args = data.Split(',');
                    Remove(VFactory.Instance.GetPart(int.Parse(args[0])), args[1]);
                    break;
                case "sell_item":
                    Sell(VFactory.Instance.GetPart(int.Parse(data)));
                    // Sell neither refreshes the list nor saves, so Saved follows it.
                    Saved();
                    break;
                case "empty_box":
                case "sell_box":
                case "delete_box":
                    // All three events pick parts with InBox. delete_box keeps the parts in
                    // storage with no box, sell_box pays for them and empty_box removes them
                    // unpaid.
                    foreach (VComp part in Storage.GetStoreItems()){
                        if (!InBox(part, data)){
                            continue;
                        }
                        if (eventName == "delete_box"){
                            part.StorageBox = "";
                        } else if (eventName == "sell_box"){
                            Sell(part);
                        } else {
                            Storage.RemoveItemFromStore(part, true);
                        }
                    }
                    // The box is deleted only after its parts have been taken out of it.
                    if (eventName == "delete_box"){
                        Profile.Instance.DeleteStorageBox(data);
                    }
                    Saved();
                    break;
            }
        }

        // The repair view (MainIcon_Repair): the car opened up, the mechanic's buttons over the service icons.
        public void RepairView(){
            // Only reachable from the main icons; while the service view shows, a second call does
            // nothing.
            if (!mainIcons.gameObject.activeSelf){
                return;
            }
            mainIcons.gameObject.SetActive(false);
            serviceIcons.gameObject.SetActive(true);
            if (player.car != null){
                player.car.EditMode = CarLogic.MechanicMode.Editing;
                mechanicButtons.gameObject.SetActive(true);
            }
            // With a car, focus goes to the mechanic buttons; without one, to the service icons,
            // which are shown either way.
            FocusManager.Instance.FindFocus(player.car != null ? (IFocusHandler)mechanicButtons : serviceIcons);
        }

        /// <summary>
        /// Looked up on every use, not cached.
        /// </summary>
        ParkingHouse Storage {
            get { return ParkingManager.Instance.GetParkingHouse("garage"); }
        }

        // The notepad's Install: the storage part goes on the mount point the notepad picked (GM.installParent, installMountPoint).
        void Install(VComp part){
            part.Attach(GM.installParent, GM.installMountPoint);
            // A part that did not end up on a car stays in the store; the profile is saved either
            // way.
            if (part.Car != null){
                Storage.RemoveItemFromStore(part);
                part.Car.Init();
            }
            Saved();
        }

        // The notepad's Remove: the part comes off (only a detachable one does) and goes into the garage storage, in the box picked.
        void Remove(VComp part, string box){
            // Read before Detach, so the car the part came off is the one re-initialised.
            CarLogic car = part.Car;
            if (!part.Detach(transform)){
                return;
            }
            // The box is set on the part and also remembered as the profile's last box.
            part.StorageBox = Profile.Instance.lastStorageBox = box;
            Storage.AddItemToStore(transform, part);
            if (car != null){
                car.Init();
            }
            Saved();
        }

        void Sell(VComp part){
            GM.Instance.Player.Balance += part.SellPrice;
            Storage.RemoveItemFromStore(part, true);
        }

        void Saved(){
            Storage.UpdateStorageList();
            Profile.Instance.Save();
        }

        // The parts a box page of the notepad store shows: those kept in that box, and in the scrap box the broken ones kept in none.
        static bool InBox(VComp part, string box){
            // Only parts with parentSerial 0 count. && binds tighter than ||, so a broken part
            // with no box shows only on the trashBox page.
            return part.parentSerial == 0 && (part.StorageBox == box
                || box == NotepadStore.trashBox && string.IsNullOrEmpty(part.StorageBox) && part.GetCondition() == VComp.Condition.BROKEN);
        }

        // What the newspaper sold (Newspaper.BuyItem) comes to Charlie's garage: the cars to its parking places,
        // the parts to its storage; the player pays the ad's price.
        void Deliver(Ad ad){
            Driver player = GM.Instance.Player;
            // A car is skipped when none is found or AddCar refuses it. The ad's price is still
            // taken once after the loop, however many items came.
            if (ad.category == Ad.Category.Newcar || ad.category == Ad.Category.Usedcar){
                foreach (string item in ad.items){
                    VFactory.Instance.PrepareForCar(item);
                    CarLogic car = GM.Instance.GetCar(item);
                    if (car == null || !player.AddCar(item)){
                        continue;
                    }
                    if (ad.category == Ad.Category.Usedcar){
                        GM.Instance.Newspaper.ModifyCar(car);
                    }
                    // The car is saved before it leaves the scene, then parked in the next free
                    // place.
                    VFactory.Instance.Save(car);
                    GM.Instance.RemoveCar(item, true);
                    ParkingManager.Instance.MoveCarToNextFreeParkingPlace(item);
                    Profile.Instance.newspaperCars++;
                }
            } else {
                ParkingHouse storage = ParkingManager.Instance.GetParkingHouse("garage");
                // Blueprint parts are stored first, then the named items; all take the ad's
                // modifier.
                foreach (string blueprint in ad.blueprints){
                    Store(storage, VFactory.Instance.LoadFromBlueprint(blueprint), ad.modifier);
                }
                foreach (string item in ad.items){
                    Store(storage, VFactory.Instance.CreatePart(ad.model, item, ad.brand), ad.modifier);
                }
            }
            player.Balance -= ad.price;
            AchievementManager.Instance.UpdateAchievements();
            Profile.Instance.Save();
            GM.Instance.Event(GameEventType.UI, "newspaper_ad_bought", ad.id);
        }

        void Store(ParkingHouse storage, VComp part, float modifier){
            // A part that could not be made or loaded is skipped.
            if (part == null){
                return;
            }
            part.Modifier = modifier;
            storage.AddItemToStore(transform, part);
            // The list is refreshed after every part, not once per delivery.
            storage.UpdateStorageList();
        }
    }
}
