namespace JALVIVIK.Vehicle
{
    // Value of an UpdateCommand.Notify event: the motor sends 2 when it starts and 5 when it stops, the starter 4 when
    // the motor did not start, the tow hook HookCanBeAttached when a car can be hooked.
    public enum UpdateValue
    {
        /// <summary>
        /// Numbering starts at 1, so a zero value matches no member.
        /// </summary>
        HookCanBeAttached = 1,
        MotorStart = 2,
        MotorStarted = 3,
        MotorNotStart = 4,
        MotorStop = 5
    }
}
