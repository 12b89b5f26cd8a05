// Stand-in for Enviro - Sky and Weather's EnviroTime: the sky's clock and location settings, kept as set. The clock runs a day per
// cycleLengthInMinutes while its progress is Simulated (EnviroSky's Update), and solarTime (0 at midnight, 0.5 at 6 and 18 o'clock,
// 1 at noon: the sun is up above 0.5) and lunarTime (its opposite) follow the hour.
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
    public float solarTime => 0.5f + 0.5f * (float)System.Math.Sin(2.0 * System.Math.PI * (Hours + Minutes / 60.0 + Seconds / 3600.0 - 6.0) / 24.0);
    public float lunarTime => 1f - solarTime;

    // Moves the clock on by game seconds, carrying into minutes, hours and days.
    double rest;

    internal void Advance(double seconds)
    {
        double total = ((Days * 24.0 + Hours) * 60.0 + Minutes) * 60.0 + Seconds + rest + seconds;
        Days = (int)(total / 86400.0);
        Hours = (int)(total / 3600.0 % 24.0);
        Minutes = (int)(total / 60.0 % 60.0);
        Seconds = (int)(total % 60.0);
        rest = total - System.Math.Floor(total);
    }
}
