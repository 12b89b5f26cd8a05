/*
 * Fades and scales a splash logo over time using three animation curves, and at start restores the
 * saved audio volumes for the last selected profile slot. Start reads the slot from the save
 * manager's "selectedIndex" and applies each volume only if its key is present.
 */
using UnityEngine;
using UnityEngine.UI;
using PreviewLabs;

namespace JALVIVIK.DirtyRace
{
    public class GameLogo : MonoBehaviour
    {
        public Image background;
        public Image logo;

        public float animationLength;
        public AnimationCurve bgAlpha;
        public AnimationCurve logoAlpha;
        public AnimationCurve logoScale;

        private float time = 0;

        void Start()
        {
            Vehicle.SaveManager settings = Profile.Instance.saveManager;

            if (settings.HasKey("selectedIndex"))
            {
                // Example: a selectedIndex of 2 gives the keys "p2.volume", "p2.sfxvolume" and
                // "p2.menumusicvolume".
                string keyPrefix = "p" + settings.GetInt("selectedIndex");
                if (settings.HasKey(keyPrefix + ".volume"))
                {
                    AudioManager.Instance.Volume = settings.GetFloat(keyPrefix + ".volume");
                }
                if (settings.HasKey(keyPrefix + ".sfxvolume"))
                {
                    AudioManager.Instance.SFXVolume = settings.GetFloat(keyPrefix + ".sfxvolume");
                }
                if (settings.HasKey(keyPrefix + ".menumusicvolume"))
                {
                    AudioManager.Instance.MenuMusicVolume = settings.GetFloat(keyPrefix + ".menumusicvolume");
                }
            }
        }

        void Update()
        {
            time += Time.deltaTime;
            // Normalised progress: 1.5 s into a 3 s animation gives 0.5. Time keeps growing past
            // animationLength, so later values depend on how each curve extends beyond its last
            // key.
            float step = time / animationLength;

            // The background stays white with only its alpha animated, while the logo keeps its
            // own RGB and only its alpha changes.
            background.color = new Color(1, 1, 1, bgAlpha.Evaluate(step));
            logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, logoAlpha.Evaluate(step));
            logo.rectTransform.localScale = new Vector2(logoScale.Evaluate(step), logoScale.Evaluate(step));
        }
    }
}
