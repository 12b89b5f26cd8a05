namespace JALVIVIK.AvatarExtensions.Driving
{
    // hand pose of a driver arm, sent to the animator as the integer "<limb>_state"
    public enum DriverHandStates
    {
        /// <summary>
        /// These go to the animator as 0, 1 and 2 in this order; reordering changes the poses.
        /// </summary>
        Open,
        Grab,
        Palm
    }
}
