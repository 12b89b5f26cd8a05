// Stand-in for Enviro - Sky and Weather's EnviroSky: the sky component, holding the values set on it (time, light curves, audio volumes, focused camera); its clock runs (EnviroTime), the sky is not drawn.
using UnityEngine;

public class EnviroSky : MonoBehaviour
{
    private static EnviroSky current;

    // The sky in the scene, or null when there is none.
    public static EnviroSky instance
    {
        get
        {
            if (current == null)
            {
                current = FindObjectOfType<EnviroSky>();
            }
            return current;
        }
    }

    public EnviroTime GameTime = new EnviroTime();
    public EnviroLightSettings lightSettings = new EnviroLightSettings();
    public EnviroAudio Audio = new EnviroAudio();
    public Camera PlayerCamera;

    // The sky's clock runs while its progress is Simulated: a day per cycle.
    void Update()
    {
        if (GameTime.ProgressTime == EnviroTime.TimeProgressMode.Simulated && GameTime.cycleLengthInMinutes > 0f)
        {
            GameTime.Advance(Time.deltaTime * 86400.0 / (GameTime.cycleLengthInMinutes * 60.0));
        }
    }
}

public class EnviroLightSettings
{
    public AnimationCurve ambientIntensity = new AnimationCurve();
}

public class EnviroAudio
{
    public float ambientSFXVolume = 1f;
    public float weatherSFXVolume = 1f;
}
