/*
 * Switches a scene between night and day content on the in-game clock, and lights or darkens the
 * emissive material of each airstrip light. OnEnable subscribes to GM game events and applies the
 * current GM clock at once. After that, "Time" events re-evaluate the window only while no race is
 * running, and "check_timed_contents" forces a re-check. The same listener also forwards the music
 * mute and unmute events to the audio manager.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class AirStripToggle : MonoBehaviour
    {
        public GameObject nightContent;
        public GameObject dayContent;
        public GameObject[] airstripLights;

        /// <summary>
        /// Hour at which the night content opens; the window may wrap past midnight when it is
        /// later than closingTime.
        /// </summary>
        [SerializeField]
        private float openingTime = 22;

        [SerializeField]
        private float closingTime = 4;

        private void OnEnable()
        {
            GM.OnGameEvent += ProcessGameEvent;
            SetAirStripRaceVisibility(GM.Instance.Clock);
        }

        private void OnDisable()
        {
            GM.OnGameEvent -= ProcessGameEvent;
        }

        private void Awake()
        {
        }

        public void ProcessGameEvent(string eventName, string data)
        {
            // With nightContent unassigned, every event is ignored, including the music mute and
            // unmute ones below.
            if (nightContent == null)
            {
                return;
            }

            switch (eventName)
            {
                case "Time":
                    float time = 0;
                    if (float.TryParse(data, out time))
                    {
                        // Time ticks during a race leave the current layout in place, so the scene
                        // does not switch mid-race.
                        if (!RaceManager.Instance.IsRacing)
                        {
                            SetAirStripRaceVisibility(time);
                        }
                    }
                    break;
                case "check_timed_contents":
                    SetAirStripRaceVisibility(GM.Instance.Clock);
                    break;
                case "music_mute":
                    AudioManager.Instance.MuteMusic(true);
                    break;
                case "music_unmute":
                    AudioManager.Instance.MuteMusic(false);
                    break;
            }
        }

        private void SetAirStripRaceVisibility(float time)
        {
            bool open = false;
            // A window such as 8 to 17 is a plain range, so time 12 is open and 20 is closed.
            if (openingTime < closingTime)
            {
                open = time >= openingTime && time < closingTime;
            }
            else
            {
                // For the default 22 to 4, time 23 or 3 is open and 12 is closed. Equal opening
                // and closing hours fall into this branch and are always open.
                open = time >= openingTime || time < closingTime;
            }
            
            // SetActive is called only when the state actually differs, which avoids redundant
            // activation calls on every clock tick.
            if (nightContent != null && nightContent.activeSelf != open)
            {
                nightContent.SetActive(open);
            }
            if (dayContent != null && dayContent.activeSelf == open)
            {
                dayContent.SetActive(!open);
            }

            foreach (GameObject light in airstripLights)
            {
                MeshRenderer[] rends = light.GetComponentsInChildren<MeshRenderer>();
                foreach (MeshRenderer rend in rends)
                {
                    Color c = open ? Color.yellow : Color.black;
                    // Renderer.material gives each renderer its own material instance, so the
                    // emission change stays off the shared asset.
                    rend.material.SetColor("_EmissionColor", c);
                }
            }
        }
    }
	
}
