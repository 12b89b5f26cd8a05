namespace JALVIVIK.Vehicle
{
    // Whether a paintable part shows its saved paint (Normal) or the colour being tried in the paint shop (Paintshop).
    public enum PaintModes
    {
        Normal,
        /// <summary>
        /// Rim renders this mode with its rust and dirt forced to zero.
        /// </summary>
        Paintshop
    }
}
