namespace JALVIVIK.DirtyRace
{
    // The quality levels of the player's settings, in their order.
    public enum QualityType
    {
        /// <summary>
        /// Underlying values run from 0 (FASTEST) to 5 (FANTASTIC), so inserting a member shifts
        /// every later value.
        /// </summary>
        FASTEST,
        FAST,
        SIMPLE,
        GOOD,
        BEAUTIFUL,
        FANTASTIC
    }
}
