/*
 * Central audio service for the game, built as a singleton that owns a scene object named "Audio"
 * with two AudioSources: one for music and one for one-shot sound effects. Sound ids and music
 * names are passed through the localization lookup to get a Resources path, then loaded by
 * LoadSound, which hands its result back through the shared newclip field. Effect clips are cached
 * with their own gain and played at SFXVolume times that gain. Music plays at MenuMusicVolume
 * times the track gain. Volume levels are stored in Profile, and ChangeSfxVolume spreads a new
 * effect level to cars, the effect source and the weather sounds.
 */
using UnityEngine;
using System.Globalization;
using System.Collections.Generic;

using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// AudioManager
    /// </summary>
    public sealed class AudioManager
    {
        #region singleton implementation

        /// <summary>
        /// Created by the static field initializer the first time the class is used, so the
        /// constructor's scene setup and sound preloading run at that moment; Init exists only to
        /// trigger this.
        /// </summary>
        private static readonly AudioManager instance = new AudioManager();
        public static AudioManager Instance
        {
            get { return instance; }
        }

        #endregion

        #region variables and properties

        /// <summary>
        /// A cached effect: the loaded clip plus its own gain, which PlaySound multiplies by
        /// SFXVolume.
        /// </summary>
        private struct Clip
        {
            public AudioClip audioclip;
            public float volume; 
            public Clip(AudioClip cl, float vol)
            {
                audioclip = cl;
                volume = vol;
            }
        };
        public struct Sound
        {
            public string filename;
            public float volume;
            public Sound(string fn, float vol)
            {
                filename = fn;
                volume = vol;
            }
        };
        private Dictionary<string, Clip> clips;
        private GameObject audioObject;
        public AudioSource audioMusic;
        public int song;
        private float musicOwnVolume;
        public AudioSource audioSfx;
        /// <summary>
        /// Output slot of LoadSound; callers read it right after the call, before another load
        /// replaces it.
        /// </summary>
        private AudioClip newclip;

        /// <summary>
        /// Default gain for each known effect id. InitSfx preloads every id here, and PlaySound
        /// uses these gains when it is called without a volume.
        /// </summary>
        private Dictionary<string, float> sfxFilenames = new Dictionary<string, float>
        {
            { "sfx.ui.onClick", 0.3f },
            { "sfx.ui.whiteClick", 0.1f },
            { "sfx.race.start", 0.8f },
            { "sfx.race.checkPoint", 0.8f },
            { "sfx.ui.bubblePop", 0.8f },
            { "sfx.ui.inflateTire", 0.8f },
            { "sfx.ui.deflateTire", 0.8f },
            { "sfx.ui.pay", 0.7f },
            { "sfx.ui.fail", 0.7f },
            { "sfx.ui.income", 0.7f },
            { "sfx.race.unlock", 0.8f }
        };
        
        /// <summary>
        /// Playlists indexed by song in StartMusic; each entry's volume is a track gain that is
        /// multiplied by MenuMusicVolume.
        /// </summary>
        private Sound[] backyardMusicFilenames = {
            new Sound( "music.music1", 0.5f ),
            new Sound( "music.music2", 0.5f ),
            new Sound( "music.music3", 0.5f ),
            new Sound( "music.music4", 0.5f ),
            new Sound( "music.music5", 0.5f ),
            new Sound( "music.music6", 0.5f ),
            new Sound( "music.music8", 0.5f ),
            new Sound( "music.music9", 0.5f ),
            new Sound( "music.music10", 0.5f )
        };
        private Sound[] redlandMusicFilenames = {
            new Sound( "music.music6", 0.5f ),
            new Sound( "music.music7", 0.5f ),
            new Sound( "music.music8", 0.5f ),
            new Sound( "music.music9", 0.5f ),
            new Sound( "music.music10", 0.5f ),
            new Sound( "music.music5", 0.5f ),
            new Sound( "music.music4", 0.5f ),
            new Sound( "music.music3", 0.5f ), 
            new Sound( "music.music2", 0.5f ),
            new Sound( "music.music1", 0.5f ),
        };
        private Sound[] startMusicFilenames = {
            new Sound( "music.music10", 0.5f ),
        };

        private const string sfxPath = "Audio/";
        private const string musicPath = "Audio/Music/";

        /// <summary>
        /// Master level: besides being saved in the profile, it is applied directly to
        /// AudioListener, which scales every source.
        /// </summary>
        public float Volume
        {
            get { return Profile.volume; }
            set
            {
                Profile.volume = value;
                // apply master mix
                AudioListener.volume = value;
            }
        }

        public float SFXVolume
        {
            get { return Profile.sfxVolume; }
            set
            {
                Profile.sfxVolume = value;
                // While the game is paused (timeScale 0), the new level is only saved and is not
                // pushed to any source.
                if (Time.timeScale != 0)
                    ChangeSfxVolume(Profile.sfxVolume);
            }
        }

        public float MenuMusicVolume
        {
            get { return Profile.menuMusicVolume; }
            set
            {
                Profile.menuMusicVolume = value;
                // Rescales the track that is already loaded and keeps its own gain: a menu level
                // of 0.8 with a gain of 0.5 gives 0.4.
                audioMusic.volume = Profile.menuMusicVolume * MusicOwnVolume;
            }
        }
        public float MusicOwnVolume { get { return musicOwnVolume; } }

        #endregion

        #region AudioManager

        AudioManager()
        {
            clips = new Dictionary<string, Clip>();
            InitAudio();
            InitSfx();
        }

        /// <summary>
        /// Builds the Audio object only when none exists in the scene. The new object gets an
        /// AudioController and two non-looping sources that do not start on their own, music first
        /// and effects second, with volumes taken from the profile.
        /// </summary>
        private void InitAudio()
        {
            audioObject = GameObject.Find("Audio");
            if (audioObject == null)
            {
                audioObject = new GameObject();
                audioObject.name = "Audio";
                audioObject.AddComponent<AudioController>();

                audioMusic = audioObject.AddComponent<AudioSource>();
                audioMusic.loop = false;
                audioMusic.playOnAwake = false;
                audioMusic.volume = MenuMusicVolume;

                audioSfx = audioObject.AddComponent<AudioSource>();
                audioSfx.loop = false;
                audioSfx.playOnAwake = false;
                audioSfx.volume = SFXVolume;
            }
        }

        public void Init() { } // does nothing, but call static constructor. 

        /// <summary>
        /// Muting sends 0 to every effect target without changing the saved level, so unmuting can
        /// restore Profile.sfxVolume.
        /// </summary>
        public void ToggleMuteSFX(bool mute)
        {
            if (mute)
                ChangeSfxVolume(0f);
            else
                ChangeSfxVolume(Profile.sfxVolume);
        }
        
        /// <summary>
        /// An id that is already in the cache is skipped, so each id is loaded at most once.
        /// </summary>
        private void InitSfx()
        {
            foreach (var kvp in sfxFilenames)
            {
                string id = kvp.Key;
                string filename = sfxPath + id.i18n();
                if (!clips.ContainsKey(id))
                {
                    LoadSound(filename);
                    Clip poly = new Clip(newclip, kvp.Value);
                    clips.Add(id, poly);
                }
            }
        }

        /// <summary>
        /// Does nothing while paused. Otherwise it reports the new level as a game event and
        /// applies it to the effects of every loaded car, to the shared effect source, and to
        /// EnviroSky's weather sound when EnviroSky exists.
        /// </summary>
        public void ChangeSfxVolume(float volume)
        {
            if (Time.timeScale > 0.0f)
            {
                // Four fixed decimals in the invariant culture, so 0.3 is sent as "0.3000"
                // whatever the system locale.
                GM.Instance.Event(GameEventType.GAME, "SFXVolume", volume.ToString("F4", CultureInfo.InvariantCulture));

                foreach (KeyValuePair<string, CarLogic> one in GM.Instance.loadedCars)
                    one.Value.SetSFXVolume(volume);

                if (audioSfx)
                {
                    audioSfx.volume = volume;
                }

                if (EnviroSky.instance != null)
                {
                    // Ambient environment sound is held at zero for any level; only weather sound
                    // follows the effect volume.
                    EnviroSky.instance.Audio.ambientSFXVolume = 0.0f;
                    EnviroSky.instance.Audio.weatherSFXVolume = volume;
                }
            }
        }

        /// <summary>
        /// Loads a clip from a Resources path into newclip; a null result means there is no asset
        /// at that path.
        /// </summary>
        private void LoadSound(string fullname)
        {
            try
            {
                newclip = Resources.Load<AudioClip>(fullname);
            }
            catch (System.Exception)
            {
            }
        }

        public void StartMusic(string scene, bool stepToNextMusic)
        {
            // Stepping moves on to the next track; otherwise playback starts over at index 0.
            song = stepToNextMusic ? song + 1 : 0;
            // For a scene name not listed here, nothing plays, although song has already changed.
            switch (scene)
            {
                case "Start":
                    if (song >= startMusicFilenames.Length)
                        song = 0;
                    PlayMusic(startMusicFilenames[song]);
                    break;
                case "Redland":
                case "Yanagin":
                case "Boodja":
                    // Wraps past the end: with the ten Redland tracks, stepping from song 9 gives
                    // 10, which resets to 0.
                    if (song >= redlandMusicFilenames.Length)
                        song = 0;
                    PlayMusic(redlandMusicFilenames[song]);
                    break;
                case "Gutta":
                case "Imalona":
                    if (song >= backyardMusicFilenames.Length)
                        song = 0;
                    PlayMusic(backyardMusicFilenames[song]);
                    break;
            }
        }

        public void PlayMusic(Sound snd)
        {
            string filename = musicPath + snd.filename.i18n();
            LoadSound(filename);

            musicOwnVolume = snd.volume;
            audioMusic.clip = newclip;
            // The final level is the menu volume times the track gain, e.g. 0.8 × 0.5 = 0.4.
            audioMusic.volume = MenuMusicVolume * musicOwnVolume;
            audioMusic.Play();
        }

        public void StopMusic()
        {
            audioMusic.Stop();
        }

        public void MuteMusic(bool mute)
        {
            audioMusic.mute = mute;
        }
        
        /// <summary>
        /// Plays an effect as a one-shot on the shared source, and loads and caches it first if it
        /// is not cached yet.
        /// </summary>
        public void PlaySound(string id, float volume = 0.0f)
        {
            if (!clips.ContainsKey(id))
            {
                // A volume of 0 means "use the table gain". The gain chosen on the first call is
                // cached, so later volume arguments for the same id have no effect.
                if (volume == 0.0f && sfxFilenames.ContainsKey(id))
                {
                    volume = sfxFilenames[id];
                }
                string filename = sfxPath + id.i18n();
                LoadSound(filename);
                // Only a clip that loaded is cached, so a missing asset is looked up again on each
                // call.
                if (newclip != null)
                {
                    Clip poly = new Clip(newclip, volume);
                    clips.Add(id, poly);
                }
            }

            if (audioSfx && clips != null && clips.ContainsKey(id))
            {
                // Example: SFXVolume 0.5 with a cached gain of 0.3 plays at 0.15.
                audioSfx.PlayOneShot(clips[id].audioclip, SFXVolume * clips[id].volume);
            }
        }

        #endregion
    }
}
