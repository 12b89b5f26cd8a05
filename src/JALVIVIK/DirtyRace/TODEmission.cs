/*
 * Sets the emission colour of this object's renderer from time-of-day events, in one of two modes.
 * ONOFF swaps between dayColor and nightColor on TimeOfDay events. MULTIPLY scales dayColor by the
 * ambient value from TimeOfDay_Ambient events. OnEnable replays both events from the current
 * state, so whichever mode is set gets an initial colour.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class TOD_Emission : MonoBehaviour
    {
        public Mode mode;
        public string material;
        [ColorUsage(false, true)] 
        public Color dayColor;
        [ColorUsage(false, true)]
        public Color nightColor;
        MeshRenderer meshRenderer;

        public enum Mode
        {
            ONOFF,
            MULTIPLY
        }

        void Awake()
        {
            // Get objects
            meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
        }

        void OnEnable()
        {
            GM.OnGameEvent += ProcessGameEvent;
            ProcessGameEvent("TimeOfDay", GM.Instance.TimeOfDay.ToString());
            // The ambient red channel is turned into text so it goes through the same parsing as
            // event data.
            ProcessGameEvent("TimeOfDay_Ambient", RenderSettings.ambientLight.r.ToString());
        }
        
        void OnDisable()
        {
            GM.OnGameEvent -= ProcessGameEvent;
        }

        public void ProcessGameEvent(string eventName, string data)
        {
            if(mode == Mode.ONOFF)
            {
                if (eventName == "TimeOfDay")
                {
                    if (data == GM.TimeOfDayEnum.SUNSET.ToString() || data == GM.TimeOfDayEnum.NIGHT.ToString())
                    {
                        UpdateEmission(nightColor);
                    }
                    else if (data == GM.TimeOfDayEnum.DAWN.ToString() || data == GM.TimeOfDayEnum.DAY.ToString())
                    {
                        UpdateEmission(dayColor);
                    }
                }
            }
            else if(mode == Mode.MULTIPLY)
            {
                if (eventName == "TimeOfDay_Ambient")
                {
                    float value = 0f;
                    if (float.TryParse(data, out value))
                    {
                        UpdateEmission(dayColor, value);
                    }
                }
            }
        }


        void UpdateEmission(Color color, float multiplier=1f)
        {
            // Scales the RGB channels and forces alpha to 1, e.g. dayColor (2, 1, 0) with
            // multiplier 0.4 gives (0.8, 0.4, 0, 1).
            color = new Color(color.r * multiplier, color.g*multiplier, color.b*multiplier, 1f);
            // With no material prefix, only the renderer's first material is changed; otherwise
            // every material whose name starts with the prefix is changed.
            if (string.IsNullOrEmpty(material))
            {
                meshRenderer.material.SetColor("_EmissionColor", color);
            }
            else
            {
                foreach(var mat in meshRenderer.materials)
                {
                    if(mat.name.StartsWith(material))
                    {
                        mat.SetColor("_EmissionColor", color);
                    }
                }
            }
        }
    }
}
