/*
 * Drives the startup screens as a state machine: logo, title with language choice, profile, then
 * intro postcard, before loading the Redland level in drive mode. OnEnable subscribes to GM UI
 * events, reconciles the profile language with Steam's, and calls Next to show the logo. Update
 * moves past the logo on a timer, and UI events move through the other steps. Each Next call swaps
 * windows and collects that window's LocalizedText components. UpdateLanguage re-translates them
 * whenever the language index in the languages array changes.
 */
using UnityEngine.UI;
using Rewired;
using UnityEngine;
using Utils;
using JALVIVIK.Vehicle;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

namespace JALVIVIK.DirtyRace
{
    public class StartGame : MonoBehaviour
    {
        public float logoTime = 1.0f;

        public Sprite flagAustralian;
        public Sprite flagEnglish;
        public Sprite flagDanish;
        public Sprite flagHungarian;
        public Sprite flagTurkish;
        public Sprite flagUkranian;
        public Sprite flagCzech;
        public Sprite flagRomanian;
        public Sprite flagFrench;
        public Sprite flagGerman;
        public Sprite flagSpanish;
        public Sprite flagRussian;
        public Sprite flagPolish;
        public Sprite flagBrazilian;
        public Sprite flagDutch;
        public Sprite flagIta;

        /// <summary>
        /// The position in this array is the language index held in lang, and the title screen's
        /// selector gets a maximum of Length - 1, so reordering changes which language each
        /// selector step picks.
        /// </summary>
        Language[] languages = new Language[]
        {
             Language.AUS,
             Language.GER,
             Language.FRA,
             Language.ESP,
             Language.ITA,
             Language.POL,
             Language.BRA,
             Language.DAN,
             Language.TUR,
             Language.CZE,
             Language.NED,
             Language.HUN,
             Language.UKR,
             Language.ROM
        };

        /// <summary>
        /// Read once in OnEnable and reset to NONE straight away, so a value stored here only
        /// affects the next time the screen is enabled.
        /// </summary>
        private static State initialState = State.NONE;

        enum State { NONE, CP_LOGO, START_SCREEN, PROFILE, POSTCARD };
        State state;
        float time;
        bool steamInitialized = false;

        UnityEngine.UI.Image langFlag;
        Text langText;
        SelectorButton langButton;
        int lang = 0;

        List<LocalizedText> localizedTexts = new List<LocalizedText>();

        /// <summary>
        /// The handler is subscribed before the analytics events are raised and before Next runs,
        /// so ProcessUIEvent can see them.
        /// </summary>
        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;

            GM.GenerateSystemInfoFile();

            steamInitialized = SteamManager.Initialized;
            if (!steamInitialized)
            {
                Debug.LogError("Steam offline");
            }

            state = initialState;
            initialState = State.NONE;

            Profile.Instance.EnableSave = true;
            ApplySavedLanguage();

            Language currentSteamLanguage = SteamHelper.GetLanguage();
            string currentSteamLangCode = currentSteamLanguage.ToString();

            // On the first run, or once a Steam language has been stored, a Steam language
            // different from the stored one overrides the profile language. If it is missing from
            // the languages array, ApplySavedLanguage falls back to index 0. The current Steam
            // code is then stored for the next comparison.
            if (Profile.Instance.saveManager.firstRun || Profile.Instance.saveManager.HasGlobalKey("steamLanguage"))
            {
                string lastSteamLangCode = Profile.Instance.saveManager.GetGlobalString("steamLanguage", "");
                if (lastSteamLangCode != currentSteamLangCode)
                {
                    // Steam language seems to have changed, apply it to the profile
                    Profile.Instance.currentLang = currentSteamLanguage;
                    ApplySavedLanguage();
                }
            }
            Profile.Instance.saveManager.SetGlobalString("steamLanguage", currentSteamLangCode);

            // A step of 0 only applies the chosen index, and this also writes that language back
            // into the profile.
            UpdateLanguage(0);

            Rewired.Player player = ReInput.players.GetPlayer(PlayerController.defaultId);
            if (player != null && player.controllers != null && player.controllers.maps != null)
            {
                // Raises the button dead zone to 0.5 for input behaviour 0 of the default player,
                // and only when every link in the chain exists.
                var inputBehaviour = player.controllers.maps.GetInputBehavior(0);
                if (inputBehaviour != null)
                {
                    inputBehaviour.buttonDeadZone = 0.5f;
                }
            }

            AudioManager.Instance.Init();

            // Of these two, only data "SystemInfo" is handled by the Analytics case below;
            // "CheckInstall" gets no action in this class.
            GM.Instance.Event(GameEventType.UI, "Analytics", "SystemInfo", 1.0f);
            GM.Instance.Event(GameEventType.UI, "Analytics", "CheckInstall", 1.0f);

            Next();
        }

        private void OnDisable()
        {
            // GM.OnUIEvent is reached through the type, so the subscription outlives this
            // component; without removing it, a disabled screen would still react to UI events.
            GM.OnUIEvent -= ProcessUIEvent;
        }

        void Update()
        {
            // The logo stays for logoTime after the start time recorded when it was shown. For
            // example, a start at 10.0 with logoTime 1.0 advances on the first frame after 11.0.
            if (state == State.CP_LOGO && GM.Instance.Time > time + logoTime)
            {
                Next();
            }
        }

        void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "SelectPlayer": break;
                case "Next": Next(); break;
                case "NextLang": UpdateLanguage(1); break;
                case "PrevLang": UpdateLanguage(-1); break;

                case "Analytics":
                        if (data == "SystemInfo")
                        {
                            Analytics.CustomEvent("SystemInfo", new Dictionary<string, object>
                            {
                                { "version", GM.VersionNumber },
                                { "os", SystemInfo.operatingSystem },
                                { "gfx", SystemInfo.graphicsDeviceName },
                                { "gfxmem", SystemInfo.graphicsMemorySize },
                                { "cpu", SystemInfo.processorType },
                                { "mem", SystemInfo.systemMemorySize },
                                { "resolution", Screen.currentResolution.ToString() },
                                { "gfxtype", SystemInfo.graphicsDeviceType.ToString() },
                                { "procfreq", SystemInfo.processorFrequency },
                                { "proccount", SystemInfo.processorCount }
                            });
                        }
                        break;
                case "LoggedIn":
                        ApplySavedLanguage();
                        UpdateLanguage(0);
                        break;

                case "StartArriveMission":
                        GoToRedland(GameController.Mode.DRIVE);
                        break;
            }
        }

        /// <summary>
        /// Each call advances one state, shows the next window and refills localizedTexts from it.
        /// The POSTCARD step keeps its state and shows no window, leaving the list empty. It raises
        /// StartArriveMission, which the handler above answers by loading Redland in drive mode.
        /// </summary>
        public void Next()
        {
            localizedTexts.Clear();

            GameObject window = null;

            switch (state)
            {
                case State.NONE:
                    {
                        time = GM.Instance.Time;
                        state = State.CP_LOGO;
                        window = GM.Instance.ShowWindow("GameLogo", false);
                    }
                    break;

                case State.CP_LOGO:
                    {
                        state = State.START_SCREEN;
                        GM.Instance.HideWindow("GameLogo", false);
                        window = GM.Instance.ShowWindow("GameTitle", false);

                        FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Submit);

                        // The language widgets are looked up by name anywhere below the title
                        // window; if LangText or LangFlag is missing, UpdateLanguage skips the
                        // label and flag but still switches the language.
                        Transform tLangText = FindDeepChild(window.transform, "LangText");
                        if (tLangText != null)
                            langText = tLangText.gameObject.GetComponent<UnityEngine.UI.Text>();
                        if (langText == null)
                            Debug.LogError("Langtext null");

                        Transform tLangFlag = FindDeepChild(window.transform, "LangFlag");
                        if (tLangFlag != null)
                            langFlag = tLangFlag.gameObject.GetComponent<UnityEngine.UI.Image>();

                        Transform tLangButton = FindDeepChild(window.transform, "Lang");
                        if (tLangButton != null)
                            langButton = tLangButton.gameObject.GetComponent<SelectorButton>();
                        if (langButton != null)
                            langButton.Max = languages.Length - 1;
                    }
                    break;

                case State.START_SCREEN:
                    {
                        state = State.PROFILE;

                        FocusManager.Instance.RemoveHints();

                        GM.Instance.HideWindow("GameTitle", false);
                        window = GM.Instance.ShowWindow("GameProfile", false);
                    }
                    break;

                case State.PROFILE:
                    {
                        state = State.POSTCARD;
                        GM.Instance.HideWindow("GameProfile", false);
                        window = GM.Instance.ShowWindow("GameIntro", false);
                    }
                    break;

                case State.POSTCARD:
                    {
                        GM.Instance.HideWindow("GameIntro", false);
                        Loader.CreateUI();
                        GM.Instance.Event(GameEventType.UI, "StartArriveMission", null, 0.01f);
                    }
                    break;
            }

            // Passing true also collects texts on inactive children, so hidden parts of the window
            // are translated too.
            if (window != null)
                localizedTexts.AddRange(window.GetComponentsInChildren<LocalizedText>(true));

            UpdateLanguage(0);
        }

        void GoToRedland(GameController.Mode startGameMode = GameController.Mode.GARAGE)
        {
            GM.Instance.travelToGameMode = startGameMode; // By default go to garage mode for the manager
            GM.Instance.travelToTrack = "";
            GM.Instance.LoadLevel("Redland");
        }

        /// <summary>
        /// The index wraps one step at either end: with 14 languages, 13 + 1 becomes 0 and 0 - 1
        /// becomes 13. Larger steps are not reduced further.
        /// </summary>
        void UpdateLanguage(int direction)
        {
            lang += direction;

            if (lang >= languages.Length)
                lang = 0;
            else if (lang < 0)
                lang = languages.Length - 1;

            I18n.Instance.SetLang(languages[lang]);

            Profile.Instance.currentLang = languages[lang];

            if (langText && langFlag)
            {
                langText.text = string.Format("common.language.{0}", languages[lang].ToString()).i18n();

                switch (languages[lang])
                {
                    case Language.AUS: langFlag.sprite = flagEnglish; break;
                    case Language.ENG: langFlag.sprite = flagEnglish; break;
                    case Language.HUN: langFlag.sprite = flagHungarian; break;
                    case Language.DAN: langFlag.sprite = flagDanish; break;
                    case Language.TUR: langFlag.sprite = flagTurkish; break;
                    case Language.UKR: langFlag.sprite = flagUkranian; break;
                    case Language.CZE: langFlag.sprite = flagCzech; break;
                    case Language.ROM: langFlag.sprite = flagRomanian; break;
                    case Language.FRA: langFlag.sprite = flagFrench; break;
                    case Language.GER: langFlag.sprite = flagGerman; break;
                    case Language.ESP: langFlag.sprite = flagSpanish; break;
                    case Language.RUS: langFlag.sprite = flagRussian; break;
                    case Language.POL: langFlag.sprite = flagPolish; break;
                    case Language.BRA: langFlag.sprite = flagBrazilian; break;
                    case Language.NED: langFlag.sprite = flagDutch; break;
                    case Language.ITA: langFlag.sprite = flagIta; break;
                }
            }

            foreach (LocalizedText localizedText in localizedTexts)
                localizedText.UpdateText();

            // On the title screen the submit hint is removed and shown again, so it is rebuilt
            // after the language switch.
            if (state == State.START_SCREEN)
            {
                FocusManager.Instance.RemoveHints();
                FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Submit);
            }
        }

        /// <summary>
        /// Maps the profile language to its index in languages, using 0 when it is not listed; it
        /// does not apply the language itself.
        /// </summary>
        private void ApplySavedLanguage()
        {
            lang = 0;
            for (int i = 0; i < languages.Length; i++)
            {
                if (languages[i] == Profile.Instance.currentLang)
                {
                    lang = i;
                    break;
                }
            }

        }

        /// <summary>
        /// Checks the direct children first, then searches each child's subtree in turn, returning
        /// the first match or null.
        /// </summary>
        public static Transform FindDeepChild(Transform aParent, string aName)
        {
            var result = aParent.Find(aName);
            if (result != null)
                return result;
            foreach (Transform child in aParent)
            {
                result = FindDeepChild(child, aName);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
