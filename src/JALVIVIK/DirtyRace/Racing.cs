namespace JALVIVIK.DirtyRace{
    // The race mode: the track GameController loads and the camera of its lobby. Starting it goes to the track the
    // game travels to (GM.travelToTrack, set by the "Race" game event, the map and RaceManager.LoadTrack) and opens
    // its race lobby, unless that track loads another scene, where the mode starts again. Leaving the track from a
    // race's over window drives on, as it does in free drive.
    public class Racing : Game
    {
        public string currentTrackID;
        public string lobbyCamera;

        public override void StartGame(){
            base.StartGame();
            // Subscribed here and removed in ExitGame. Keep the two paired, or a restarted mode
            // handles each race event twice.
            GM.OnRaceEvent += ProcessRaceEvent;

            if (!string.IsNullOrEmpty(GM.Instance.travelToTrack)){
                string track = GM.Instance.travelToTrack;
                // Cleared before LoadTrack, so a travel request is used only once even if loading
                // starts this mode again.
                GM.Instance.travelToTrack = "";
                RaceManager.Instance.LoadTrack(track);
            }

            // The lobby opens only when no other game mode is waiting to be entered.
            if (GM.Instance.travelToGameMode == GameController.Mode.NONE){
                GM.Instance.Event(GameEventType.RACE, "Lobby");
            }
        }

        public override void ExitGame(){
            base.ExitGame();
            GM.OnRaceEvent -= ProcessRaceEvent;
        }

        public void ProcessRaceEvent(string eventName, string data){
            if (eventName == "LeaveTrack"){
                gameCtrl.SwitchMode(GameController.Mode.DRIVE);
            }
        }
    }
}
