namespace JALVIVIK.DirtyRace
{
    // Input bindings of one control mode of the player (car, garage, home, shop, ...).
    public interface IControl
    {
        void SetProfile(string name);
        void ProcessInput();
    }
}
