/*
 * Declares TerrainModifier as an empty sealed class that cannot be inherited.
 */
namespace JALVIVIK.ProRoadObsolete
{
    public sealed class TerrainModifier
    {
    }
}
