/*
 * Two kinds of person: the PLAYER and an NPC.
 */
namespace JALVIVIK.DirtyRace
{
    public enum PersonType
    {
        PLAYER,
        NPC
    }
}
