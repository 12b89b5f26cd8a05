// Stand-in for Enviro - Sky and Weather's EnviroSkyMgr: which sky version runs, and which camera the sky follows.
using UnityEngine;

public class EnviroSkyMgr : MonoBehaviour
{
    public enum EnviroSkyVersion
    {
        HD
    }

    private static EnviroSkyMgr current;

    public static EnviroSkyMgr instance
    {
        get
        {
            if (current == null)
            {
                current = FindObjectOfType<EnviroSkyMgr>();
            }
            return current;
        }
    }

    public EnviroSkyVersion currentEnviroSkyVersion = EnviroSkyVersion.HD;

    // Makes the sky follow this player and camera.
    public void ChangeFocus(GameObject player, Camera camera)
    {
        if (EnviroSky.instance != null)
        {
            EnviroSky.instance.PlayerCamera = camera;
        }
    }
}
