namespace JALVIVIK.DirtyRace
{
    // where the left foot is: on the clutch pedal or resting
    public enum LeftLegPedalStates
    {
        /// <summary>
        /// Rest is first, so an unset left-foot state means resting.
        /// </summary>
        Rest,
        Clutch
    }

    // where the right foot is: resting, on the throttle, on the brake, or across both (heel and toe)
    public enum RightLegPedalStates
    {
        Rest,
        Throttle,
        Brake,
        HeelAndToe
    }
}
