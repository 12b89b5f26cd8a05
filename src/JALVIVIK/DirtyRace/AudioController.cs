/*
 * Fades the shared music source out and back in whenever the active scene changes or a race starts
 * or stops, working once per frame in Update. The flags zeroingVolume and raisingVolume act as a
 * small state machine. While either is set, scene checks and playlist advancing pause. A finished
 * fade-out hands over to a fade-in only when musicContinues is set, and race events rewrite all
 * three flags. The object survives scene loads so it can notice the change of build index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

namespace JALVIVIK.DirtyRace
{
    public class AudioController : MonoBehaviour
    {
        public int activeSceneBuildIndex = -1;
        private string activeScene;
        private AudioManager audiomanager;
        public bool zeroingVolume;
        public bool raisingVolume;
        private bool musicContinues;
        void Awake()
        {
            DontDestroyOnLoad(transform.gameObject);
        }

        void Start()
        {
            audiomanager = AudioManager.Instance;
            // Minus one matches no real build index, so the first Update after Start always begins
            // a fade into the current scene's music.
            activeSceneBuildIndex = -1;
        }

        void Update()
        {
            if (audiomanager == null)
            {
                return;
            }

            // While an arrival mission runs, this controller leaves the music alone, fades
            // included.
            if (MissionControl.Instance.Mission != null && MissionControl.Instance.MissionName == "ArriveMission")
            {
                return;
            }

            if(!zeroingVolume && !raisingVolume)
            {
                SetSceneName();
                ControlPlaylist();
            }

            if (zeroingVolume)
            {
                ZeroMusicVolume();
            }

            if (raisingVolume)
            {
                ResetMusicVolume();
            }
        }

        void SetSceneName()
        {
            if(audiomanager == null || !Application.isPlaying)
            {
                return;
            }
            Scene currentScene = SceneManager.GetActiveScene();
            if(currentScene.buildIndex != activeSceneBuildIndex)
            {
                activeScene = currentScene.name;
                activeSceneBuildIndex = currentScene.buildIndex;

                zeroingVolume = true;
                musicContinues = true;
            }
        }

        void ZeroMusicVolume()
        {
            float musicVolume = audiomanager.audioMusic.volume;
            // Steps down 0.05 per frame and snaps to zero below that: from 0.12 it goes 0.07,
            // 0.02, then 0.
            musicVolume = musicVolume > 0.05f ? musicVolume - 0.05f : 0f;
            audiomanager.audioMusic.volume = musicVolume;

            if (musicVolume == 0f)
            {
                zeroingVolume = false;

                if (audiomanager.audioMusic.isPlaying)
                {
                    audiomanager.audioMusic.Stop();
                }

                // musicContinues decides whether the fade-out ends in the new scene's music fading
                // in, or in silence as after a Ready race event.
                if (musicContinues)
                {
                    audiomanager.StartMusic(activeScene, false);
                    raisingVolume = true;
                }
                else
                {
                    audiomanager.audioMusic.Stop();
                    musicContinues = false;
                }
            }
        }

        void ResetMusicVolume()
        {
            float musicVolume = audiomanager.audioMusic.volume;
            float resetValue = audiomanager.MusicOwnVolume * audiomanager.MenuMusicVolume;
            // Climbs 0.05 per frame toward the product of the two volume settings; with a target
            // of 0.12 it goes 0.05, 0.10, 0.15, then is set to exactly 0.12, which ends the fade.
            musicVolume = musicVolume < resetValue ? musicVolume + 0.05f : resetValue;
            audiomanager.audioMusic.volume = musicVolume;

            if (musicVolume == resetValue)
            {
                raisingVolume = false;
            }
        }

        void ControlPlaylist()
        {
            // A clip that finished on its own while music should continue gets the next track
            // started from silence and faded in.
            if (audiomanager.audioMusic.clip != null && !audiomanager.audioMusic.isPlaying && musicContinues)
            {
                audiomanager.audioMusic.volume = 0f;
                audiomanager.StartMusic(activeScene, true);
                raisingVolume = true;
            }
        }

        public void ProcessRaceEvent(string eventName, string eventData = null)
        {
            // Ready fades the music out to silence; Stop cancels any fade-out and restarts the
            // scene's music with a fade-in.
            if (eventName == "Ready")
            {
                musicContinues = false;
                raisingVolume = false;
                zeroingVolume = true;
            }
            else if (eventName == "Stop")
            {
                musicContinues = true;
                zeroingVolume = false;
                audiomanager.StartMusic(activeScene, false);
                raisingVolume = true;
            }
        }

        protected virtual void OnEnable()
        {
            GM.OnRaceEvent += new GM.GameEvent(ProcessRaceEvent);
        }

        protected virtual void OnDisable()
        {
            GM.OnRaceEvent -= new GM.GameEvent(ProcessRaceEvent);
        }
    }
}
