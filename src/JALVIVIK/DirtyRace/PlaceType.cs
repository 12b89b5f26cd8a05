/*
 * Four kinds of place: parking, mechanic, storage, temporary parking.
 */
namespace JALVIVIK.DirtyRace
{
    public enum PlaceType
    {
        PARKING,
        MECHANIC,
        STORAGE,
        TEMP_PARKING
    }
}
