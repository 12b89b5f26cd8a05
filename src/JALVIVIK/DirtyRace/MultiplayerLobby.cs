/*
 * Routes events from the multiplayer lobby screen. A "RaceLobby" UI event swaps this screen for
 * the race lobby, and "GoGarage" closes it. On a "LeaveTrack" game event, a player without a car
 * is sent to the garage. Otherwise the current track decides where the car reappears and which
 * track is loaded, and every LeaveTrack outcome then destroys the lobby UI.
 */
using Rewired;
using JALVIVIK.Vehicle;
using UnityEngine.UI;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class MultiplayerLobby : MonoBehaviour
    {
        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            GM.OnGameEvent += ProcessGameEvent;
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.OnGameEvent -= ProcessGameEvent;
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "RaceLobby":
                    // The lobby is destroyed before the race lobby is created.
                    GM.Instance.DestroyUI("MultiplayerLobby");
                    GM.Instance.CreateUI("RaceLobby", 200, true);
                    break;
                case "GoGarage":
                    GM.Instance.DestroyUI("MultiplayerLobby");
                    break;
            }
        }

        public void ProcessGameEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "LeaveTrack":
                    if (GM.Instance.Player.car == null)
                    {
                        GM.Instance.Event(GameEventType.UI, "GoGarage");
                    }
                    else
                    {
                        // Redland loads nothing and only raises Drive. Yanagin and MountYanagin
                        // load "Yanagin" with different arrival points. Imalona and Gutta load
                        // "Redland" and set travelToGameMode instead of raising Drive. Any other
                        // track id sets nothing.
                        switch (RaceManager.Instance.TrackID)
                        {
                            case "Redland":
                                GM.Instance.travelToCarPosition = "Backyard";
                                GM.Instance.Event(GameEventType.GAME, "Drive");
                                break;
                            case "Yanagin":
                                GM.Instance.travelToCarPosition = "YanaginForest";
                                RaceManager.Instance.LoadTrack("Yanagin");
                                GM.Instance.Event(GameEventType.GAME, "Drive");
                                break;
                            case "MountYanagin":
                                GM.Instance.travelToCarPosition = "MountYanagin";
                                RaceManager.Instance.LoadTrack("Yanagin");
                                GM.Instance.Event(GameEventType.GAME, "Drive");
                                break;
                            case "Imalona":
                                GM.Instance.travelToCarPosition = "Imalona";
                                GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
                                RaceManager.Instance.LoadTrack("Redland");
                                break;
                            case "Gutta":
                                GM.Instance.travelToCarPosition = "Gutta";
                                GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
                                RaceManager.Instance.LoadTrack("Redland");
                                break;
                        }
                    }

                    // Reached for every LeaveTrack branch, including an unknown track id.
                    GM.Instance.DestroyUI("MultiplayerLobby");
                    break;
            }
        }
    }
}
