namespace JALVIVIK.Vehicle
{
    // Colour of a head light or race light bulb.
    public enum LightColor
    {
        /// <summary>
        /// Values without a case in HeadLight keep a plain white emission.
        /// </summary>
        WHITE,
        YELLOW
    }
}
