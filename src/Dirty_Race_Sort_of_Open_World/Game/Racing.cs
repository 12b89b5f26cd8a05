namespace JALVIVIK.DirtyRace{
    // The race mode: the track GameController loads and the camera of its lobby.
    public class Racing : Game
    {
        public string currentTrackID;
        public string lobbyCamera;
    }
}
