// Stand-in for Enviro - Sky and Weather's EnviroSkyRendering: the per-camera sky renderer's switches, kept as set; nothing is rendered.
using UnityEngine;

public class EnviroSkyRendering : MonoBehaviour
{
    public bool useGlobalRenderingSettings = true;
    public EnviroRenderingSettings customRenderingSettings = new EnviroRenderingSettings();
}

public class EnviroRenderingSettings
{
    public bool useFog = true;
    public bool useDistanceBlur = true;
    public bool useVolumeLighting = true;
    public bool useVolumeClouds = true;
}
