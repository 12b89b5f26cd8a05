/*
 * Adds nothing to Game, so it behaves exactly like its base class.
 */
namespace JALVIVIK.DirtyRace
{
    public class TopSpeedTest : Game
    {
    }
}
