namespace JALVIVIK.Vehicle
{
    // Turbo layout an exhaust manifold takes (ExhaustManifold.turboType).
    public enum TurboType
    {
        /// <summary>
        /// NONE is the first member, so an unset TurboType field reads as NONE.
        /// </summary>
        NONE,
        SINGLE,
        TWIN,
        STAGED
    }
}
