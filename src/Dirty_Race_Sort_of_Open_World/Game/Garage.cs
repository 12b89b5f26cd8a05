using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace{
    // The garage mode: the scene holds its screens; switching between modes is Game's own.
    public class Garage : Game
    {
        public MainIcons mainIcons;

        // The garage's storage: its parts are kept under the garage, and the notepad store lists them.
        public override bool InitGame(){
            ParkingManager.Instance.GetParkingHouse("garage").LoadStore(transform);
            return base.InitGame();
        }

        void OnEnable(){
            GM.OnUIEvent += ProcessUIEvent;
            NotepadStore.onGetItems += GetStoreItems;
        }

        void OnDisable(){
            GM.OnUIEvent -= ProcessUIEvent;
            NotepadStore.onGetItems -= GetStoreItems;
        }

        VComp[] GetStoreItems(VComponent componentId){
            return ParkingManager.Instance.GetParkingHouse("garage").GetStoreItems(componentId);
        }

        void ProcessUIEvent(string eventName, string data){
            switch (eventName){
                case "show_mainicons":
                    mainIcons.gameObject.SetActive(true);
                    break;
                case "Show":
                    if (data == "NotepadStore"){
                        GM.Instance.ShowItem(0);
                    }
                    break;
                case "newspaper_buy_ad":
                    Deliver(GM.Instance.Newspaper.Get(data));
                    break;
            }
        }

        // What the newspaper sold (Newspaper.BuyItem) comes to Charlie's garage: the cars to its parking places,
        // the parts to its storage; the player pays the ad's price.
        void Deliver(Ad ad){
            Driver player = GM.Instance.Player;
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
                    VFactory.Instance.Save(car);
                    GM.Instance.RemoveCar(item, true);
                    ParkingManager.Instance.MoveCarToNextFreeParkingPlace(item);
                    Profile.Instance.newspaperCars++;
                }
            } else {
                ParkingHouse storage = ParkingManager.Instance.GetParkingHouse("garage");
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
            if (part == null){
                return;
            }
            part.Modifier = modifier;
            storage.AddItemToStore(transform, part);
            storage.UpdateStorageList();
        }
    }
}
