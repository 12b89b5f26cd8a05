namespace JALVIVIK.Vehicle
{
    // Variant of a car body (Body.bodyVariant); None is the plain body, the value of a body that sets no variant.
    public enum BodyVariant
    {
        /// <summary>
        /// None is value 0, so a default-initialised variant field reads as the plain body.
        /// </summary>
        None,
        Pickup,
        Convertible
    }
}
