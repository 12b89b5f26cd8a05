namespace JALVIVIK.AvatarExtensions.Driving
{
    // LOCO: the avatar walks with its locomotion animator; DRIVE: it sits in a car, moved by the driver animator
    public enum DriverAvatarModes
    {
        LOCO,
        DRIVE,
        /// <summary>
        /// NONE means the avatar is in neither of the two modes.
        /// </summary>
        NONE
    }
}
