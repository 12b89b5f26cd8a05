namespace JALVIVIK.Vehicle
{
    // Class of a car body (Body.bodyClass).
    public enum BodyClass
    {
        /// <summary>
        /// Only value, and value 0, so a Body that sets no class reads as Sedan.
        /// </summary>
        Sedan
    }
}
