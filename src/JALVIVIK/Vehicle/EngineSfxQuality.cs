namespace JALVIVIK.Vehicle
{
    // Which engine sound set a motor loads ("low", "med", "hi"); None loads no engine sound.
    public enum EngineSfxQuality
    {
        /// <summary>
        /// None is first, so it is the enum's default value.
        /// </summary>
        None,
        Low,
        Medium,
        High
    }
}
