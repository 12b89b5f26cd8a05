/*
 * Plays an environment sound and switches it off when the active camera is out of range, checked
 * whenever the VTimer ticks. Volume is the global SFX volume times sfxOwnVolume. Cockpit camera
 * mode halves it and enables the low-pass filter added in Awake. OnDestroy removes both the filter
 * and the AudioSource.
 */
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class EnvAudio : MonoBehaviour
    {
        public float sfxOwnVolume = 1f;

        float minDist = 0;
        AudioSource sfx;
        AudioLowPassFilter lowPassFilter;

        VTimer timer = new VTimer(10);

        void Awake()
        {
            sfx = GetComponent<AudioSource>();
            lowPassFilter = gameObject.AddComponent<AudioLowPassFilter>();
            lowPassFilter.enabled = false;
        }

        void OnEnable()
        {
            GM.OnGameEvent += ProcessGameEvent;

            if (sfx != null)
            {
                sfx.volume = AudioManager.Instance.SFXVolume * sfxOwnVolume;
                // Squared max distance plus one, compared with the squared camera distance. With
                // maxDistance 20 the limit is 401, so a camera exactly 20 units away still hears
                // it.
                minDist = sfx.maxDistance * sfx.maxDistance + 1;
            }
        }

        void OnDisable()
        {
            GM.OnGameEvent -= ProcessGameEvent;
        }

        void Update()
        {
            if (timer.Tick())
            {
                Vector3 camPos = CameraManager.Instance.ActiveCamera.transform.position;
                if (sfx != null)
                    sfx.enabled = Vector3.SqrMagnitude(camPos - transform.position) < minDist;
            }
        }

        void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "SFXVolume")
            {
                if (sfx != null)
                {
                    float val = 0;
                    // The payload is the new global volume in invariant format; text that does not
                    // parse leaves the volume unchanged.
                    if (float.TryParse(data, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                        sfx.volume = sfxOwnVolume * val;
                }
            }
            else if (eventName == "cockpit_cameramode")
            {
                if (sfx != null)
                {
                    // Any payload other than "on" counts as leaving cockpit mode.
                    bool cockpitActive = data == "on";
                    sfx.volume = sfxOwnVolume * AudioManager.Instance.SFXVolume * (cockpitActive ? 0.5f : 1f);
                    lowPassFilter.enabled = cockpitActive;
                }
            }
        }

        void OnDestroy()
        {
            timer = null;

            if (lowPassFilter != null)
            {
                Destroy(lowPassFilter);
                lowPassFilter = null;
            }

            if (sfx != null)
            {
                Destroy(sfx);
                sfx = null;
            }
        }
    }
}
