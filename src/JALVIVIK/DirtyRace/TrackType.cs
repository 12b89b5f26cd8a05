namespace JALVIVIK.DirtyRace
{
    // CIRCUIT: a closed loop driven for laps; STAGE: a point-to-point track from start to finish.
    public enum TrackType
    {
        /// <summary>
        /// CIRCUIT is the first value, so a default-initialised TrackType is CIRCUIT.
        /// </summary>
        CIRCUIT,
        STAGE
    }
}
