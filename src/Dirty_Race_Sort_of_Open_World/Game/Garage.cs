namespace JALVIVIK.DirtyRace{
    // The garage mode: the scene holds its screens; switching between modes is Game's own.
    public class Garage : Game
    {
    }
}
