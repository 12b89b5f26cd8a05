// Stand-in for Unity's Post Processing package (UnityEngine.Rendering.PostProcessing): layers, volumes and
// effect settings hold their values; no image is processed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing }
        public Transform volumeTrigger;
        public Antialiasing antialiasingMode;
        public Fog fog = new Fog();
    }

    [System.Serializable]
    public class Fog
    {
        public bool enabled = true;
    }

    public class PostProcessVolume : MonoBehaviour
    {
        PostProcessProfile profileHeld;
        // As in Unity, a volume without a profile gets an empty one when asked.
        public PostProcessProfile profile
        {
            get => profileHeld ??= ScriptableObject.CreateInstance<PostProcessProfile>();
            set => profileHeld = value;
        }
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting != null;
        }
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }
    public class AmbientOcclusion : PostProcessEffectSettings { }
    public class Bloom : PostProcessEffectSettings { }
    public class MotionBlur : PostProcessEffectSettings { }
}
