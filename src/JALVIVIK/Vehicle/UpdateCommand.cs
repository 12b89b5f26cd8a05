namespace JALVIVIK.Vehicle
{
    // Command of a CarLogic.Event sent to the parts (VComp.ProcessUpdate) and listeners (CarLogic.OnUpdateEvent).
    // Notify carries an UpdateValue, InternalCommand carries a VComp.InternalCommandType.
    public enum UpdateCommand
    {
        Damage,
        Set,
        Notify,
        /// <summary>
        /// VComp.ProcessUpdate truncates the float value to int before casting it to
        /// VComp.InternalCommandType.
        /// </summary>
        InternalCommand,
        SFXVolume,
        /// <summary>
        /// A value of exactly 1 turns opponent dampening on, with a volume factor of 0.5; any other
        /// value turns it off.
        /// </summary>
        SFXDampening,
        HeadLightShadow,
        HeadLightOptim,
        CameraChanged,
        DashboardVisibilityChanged
    }
}
