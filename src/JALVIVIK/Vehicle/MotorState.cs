namespace JALVIVIK.Vehicle
{
    // State of the motor (Motor.state, VFrame.stateMotor): Start while cranking, Idle while running, Stop when stalled.
    public enum MotorState
    {
        /// <summary>
        /// Of these states, Oil simulates only while the motor is Idle.
        /// </summary>
        None,
        Off,
        Stop,
        Start,
        Idle
    }
}
