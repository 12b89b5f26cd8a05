namespace JALVIVIK.SurfaceMapLegacy
{
    // Ground a triangle of the surface map is made of (stored as one byte per triangle).
    public enum SurfaceType
    {
        /// <summary>
        /// Members are positional, so reordering them changes what stored bytes mean.
        /// </summary>
        DEFAULT,
        NONE,
        TARMAC,
        RACETARMAC,
        ROAD,
        GRAVEL,
        DIRT,
        SAND,
        SALTLAKE,
        GRASS,
        SNOW,
        MUD
    }
}
