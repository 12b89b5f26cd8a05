/*
 * Base behaviour for one game mode that GameController turns on and off. StartGame caches the
 * player's driver, subscribes ProcessGameEvent to GM.OnGameEvent and runs InitGame on the first
 * start; ExitGame unsubscribes and clears Active. While subscribed, named events become mode
 * switches on gameCtrl, track loads, parking-car visibility changes or cars being stopped.
 * Subclasses can override each virtual step.
 */
using UnityEngine;

using JALVIVIK.Vehicle;


namespace JALVIVIK.DirtyRace{
    public class Game : MonoBehaviour
    {
        public GameController gameCtrl;
        public PlayerController playerCtrl;
        public Transform carPosition;

        public Driver player;
        private bool inited;
        private bool active;

        public bool Inited{
            get{ return inited; }
        }
        
        public bool Active{
            get{ return active; }
        }

        public virtual bool InitGame(){
            
            inited = true;

            return inited;
        }
        
        /// <summary>
        /// Each call adds another handler to GM.OnGameEvent, so every StartGame needs a matching
        /// ExitGame; two starts without an exit make each event run twice.
        /// </summary>
        public virtual void StartGame(){
            player = GM.Instance.Player;
            GM.OnGameEvent += ProcessGameEvent;

            // InitGame runs only before the first start; later restarts keep inited true and skip
            // it.
            if(!inited){
                InitGame();
            }

            active = true;
        }
        
        public virtual void ExitGame(){
            GM.OnGameEvent -= ProcessGameEvent;
            active = false;
        }

        /// <summary>
        /// Names not listed here are ignored. Garage, Parking, ShopMode and HomeMode do nothing
        /// while RaceManager reports a race in progress, but Race and Drive switch regardless.
        /// </summary>
        public virtual void ProcessGameEvent(string eventName, string data){
            switch (eventName){
                case "Garage":
                    if (!RaceManager.Instance.IsRacing){
                        gameCtrl.SwitchMode(GameController.Mode.GARAGE);
                    }
                    break;
                case "Race":
                    GM.Instance.travelToTrack = data;
                    gameCtrl.SwitchMode(GameController.Mode.RACE);
                    break;
                case "Drive":
                    gameCtrl.SwitchMode(GameController.Mode.DRIVE);
                    break;
                case "Parking":
                    if (!RaceManager.Instance.IsRacing){
                        // Parking switches without moving the car, and ShopMode passes the payload
                        // on, where SwitchMode uses it as the shop ID.
                        gameCtrl.SwitchMode(GameController.Mode.PARKING, false);
                    }
                    break;
                case "ShopMode":
                    if (!RaceManager.Instance.IsRacing){
                        gameCtrl.SwitchMode(GameController.Mode.SHOP, false, data);
                    }
                    break;
                case "HomeMode":
                    if (!RaceManager.Instance.IsRacing){
                        gameCtrl.SwitchMode(GameController.Mode.HOME, false, data);
                    }
                    break;
                case "LoadTrack":
                    if (!RaceManager.Instance.LoadTrack(data)){
                        GM.Instance.Message("message.cannot_load_track");
                    }
                    break;
                case "visible_parking_cars":
                    // Any payload other than exactly "show" or "hide" leaves visibility unchanged.
                    if (data == "show"){
                        gameCtrl.parkingMode.VisibleCars = true;
                    } else if (data == "hide"){
                        gameCtrl.parkingMode.VisibleCars = false;
                    }
                    break;
                case "STOPME":
                    // An empty payload targets the player's own car, which is stopped only above
                    // speed 20. A non-empty payload names another car, looked up through GM, which
                    // is stopped only if it has a driver.
                    if (string.IsNullOrEmpty(data) && player.car != null){
                        if (player.car.speed > 20f){
                            player.car.RemoveForces();
                        }
                    } else if (!string.IsNullOrEmpty(data)){
                        CarLogic car = GM.Instance.GetCar(data);
                        if (car != null && car.Driver != null){
                            car.RemoveForces();
                        }
                    }
                    break;
            }
        }
    }
}
