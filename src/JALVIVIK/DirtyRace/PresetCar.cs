namespace JALVIVIK.DirtyRace
{
    // Condition a random car is made in (TowMission.CreateRandomCar).
    public enum PresetCar
    {
        /// <summary>
        /// Ordered from worst to best condition.
        /// </summary>
        WRECK,
        BAD,
        GOOD,
        PERFECT
    }
}
