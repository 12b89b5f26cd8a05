namespace JALVIVIK.DirtyRace
{
    // where the hand that does not steer goes: the wheel, the shifter, the handbrake, the horn, its rest or nowhere
    public enum OffHandPositions
    {
        /// <summary>
        /// None is listed first, so it is the value a new field or array slot of this type holds.
        /// </summary>
        None,
        Steer,
        Shift,
        Brake,
        Horn,
        Rest
    }

    // where the steering hand goes: the wheel (two handed), the palm position, its rest or nowhere
    public enum SteeringHandPositions
    {
        None,
        Steer,
        Palm,
        Rest
    }
}
