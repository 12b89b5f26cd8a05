// Stand-in for Enviro - Sky and Weather's EnviroTime: the sky's clock and location settings, kept as set; solarTime and lunarTime hold what is set on them.
public class EnviroTime
{
    public enum TimeProgressMode
    {
        None,
        Simulated
    }

    public TimeProgressMode ProgressTime = TimeProgressMode.Simulated;
    public float cycleLengthInMinutes;
    public float utcOffset;
    public float Latitude;
    public float Longitude;
    public int Years;
    public int Days;
    public int Hours;
    public int Minutes;
    public int Seconds;
    public float solarTime;
    public float lunarTime;
}
