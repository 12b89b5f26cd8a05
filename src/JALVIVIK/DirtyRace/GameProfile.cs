/*
 * Runs a three-slot profile selection screen. Each slot shows a saved name or an "empty" label,
 * the selected slot is highlighted by its material, and two answer buttons offer delete and load,
 * or create for an empty slot. Start spawns a PlayerInfo card whose CardPlayer edits name, gender
 * and difficulty, and UpdateProfile re-reads every slot and rebuilds the buttons, navigation and
 * focus after each change. Commands arrive as GM UI events in ProcessUIEvent, which switches
 * slots, confirms deletion through a popup, creates a profile from the card, or loads the chosen
 * profile and travels to a game mode in the Redland level.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using PreviewLabs;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    public class GameProfile : MonoBehaviour, IFocusHandler
    {

        /// <summary>
        /// Only Login exists; ProcessUIEvent and the name-entry check in Update act only in this
        /// mode.
        /// </summary>
        public enum Mode
        {
            Login
        };

        public Mode mode;

        public Text profile1;
        public Text profile2;
        public Text profile3;

        public Button answerA;
        public Text textA;

        public Button answerB;
        public Text textB;

        public Text hintTemplate;

        public Material unselectedProfileMaterial;
        public Material selectedProfileMaterial;

        /// <summary>
        /// Static, so every instance shares the Rewired player that Awake fetches with defaultId.
        /// </summary>
        public static Player playerInput;
        public static int defaultId;

        private CardPlayer cardPlayer;

        private Profile profile;
        /// <summary>
        /// Slot number, kept within 1..3 by Start and ChangeTab; the SelectProfile event writes
        /// whatever it parses.
        /// </summary>
        private int selectedProfile;

        private CanvasGroup canvasGroup;

        /// <summary>
        /// Applied to the card's anchoredPosition when Start spawns the PlayerInfo UI.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        public Vector2 cardPosition;

        private void Awake()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
            playerInput = Rewired.ReInput.players.GetPlayer(defaultId);
        }

        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            profile = Profile.Instance;

            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
        }

        private void OnDisable()
        {
            // Clears focus state on disable, pairing with the registration done in OnEnable.
            FocusManager.Instance.Cleanup();
            GM.OnUIEvent -= ProcessUIEvent;
        }

        void Start()
        {
            // Spawns the PlayerInfo UI; the card is looked up at Panel/CardPlayer inside it and
            // moved to cardPosition.
            GameObject infoCPWindow = GM.Instance.CreateUI("PlayerInfo", 301, true);
            if (infoCPWindow != null)
            {
                GameObject cp;

                cp = infoCPWindow.transform.Find("Panel/CardPlayer").gameObject;
                if (cp != null)
                {
                    cp.GetComponent<RectTransform>().anchoredPosition = cardPosition;
                    cardPlayer = cp.GetComponent<CardPlayer>();
                }
            }

            // Login mode is set on the card before UpdateProfile, which drives the card's
            // name-input state.
            cardPlayer.loginMode = true;

            int index = Profile.Instance.savedIndex;
            // A saved index outside 1..3, such as 0 or 4, falls back to slot 1.
            selectedProfile = (index >= 1 && index <= 3 ? index : 1);

            UpdateProfile();

            // A pending unsupported-save flag shows one popup and is then cleared, so the popup
            // does not appear again.
            if (PreviewLabs.PlayerPrefs.unsupported_save)
            {
                GM.Instance.ShowPopupLocalized("", "common.gameprofile.no_update".i18n(), "common.start.ok".i18n());
                PreviewLabs.PlayerPrefs.unsupported_save = false;
            }

            AudioManager.Instance.Volume = Profile.volume;
            AudioManager.Instance.SFXVolume = Profile.sfxVolume;
            AudioManager.Instance.MenuMusicVolume = Profile.menuMusicVolume;
        }

        void Update()
        {
            // Page next and previous presses are re-emitted as "UIKeyCode" UI events carrying the
            // action name.
            if (playerInput.GetButtonDown(UIKeyCodes.UIPageNext.GetString()))
            {
                GM.Instance.Event(GameEventType.UI, "UIKeyCode", UIKeyCodes.UIPageNext.GetString());
            }
            if (playerInput.GetButtonDown(UIKeyCodes.UIPagePrev.GetString()))
            {
                GM.Instance.Event(GameEventType.UI, "UIKeyCode", UIKeyCodes.UIPagePrev.GetString());
            }

            if (cardPlayer == null)
            {
                return;
            }

            // While a new name is being typed, Create is enabled only for a non-empty name and is
            // dimmed to 0.3 opacity otherwise.
            if (mode == Mode.Login && cardPlayer != null && cardPlayer.NameInputMode)
            {
                bool valid = cardPlayer.nameInput.text.Length != 0;
                SetAnswerB("common.gameprofile.create", valid, valid ? 1.0f : 0.3f);
            }

            // Hints are refreshed each frame, but only while this screen's layer is the active
            // one.
            if (FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this))
            {
                FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Gameprofile, 
                    new Hint("common.hint.prev_next", "UIPageNext", "UIPagePrev"), 
                    new Hint("common.hint.select", "UISubmit"));
            }
        }

        #region PlayerInfo

        private void UpdateProfile()
        {
            Profile.Instance.Index = selectedProfile;

            // Each existing slot is loaded in turn just to read its name, which leaves the profile
            // holding the last slot loaded. The selected slot is loaded again further down so that
            // it ends up current.
            if (profile.IsProfileExists(1))
            {
                profile.LoadProfile(1);
                profile1.text = profile.Name;
            }
            else
            {
                profile1.text = I18n.Instance.Get("common.gameprofile.empty");
            }
            if (profile.IsProfileExists(2))
            {
                profile.LoadProfile(2);
                profile2.text = profile.Name;
            }
            else
            {
                profile2.text = I18n.Instance.Get("common.gameprofile.empty");
            }
            if (profile.IsProfileExists(3))
            {
                profile.LoadProfile(3);
                profile3.text = profile.Name;
            }
            else
            {
                profile3.text = I18n.Instance.Get("common.gameprofile.empty");
            }

            profile1.material = selectedProfile == 1 ? selectedProfileMaterial : unselectedProfileMaterial;
            profile2.material = selectedProfile == 2 ? selectedProfileMaterial : unselectedProfileMaterial;
            profile3.material = selectedProfile == 3 ? selectedProfileMaterial : unselectedProfileMaterial;

            // For an existing slot, delete and load are offered and the card shows the stored
            // data. For an empty slot, a fresh profile is created, delete is disabled, and the
            // card switches to name entry, with difficulty taken from the current GameMode and
            // skill reset to NOVICE.
            if (profile.IsProfileExists(selectedProfile))
            {
                profile.LoadProfile(selectedProfile);

                // SetAnswerA runs before SetAnswerB because B's left and right links read whether
                // A is interactable.
                SetAnswerA("common.gameprofile.delete", true, 1.0f);
                SetAnswerB("common.gameprofile.load", true, 1.0f);
                cardPlayer.NameInputMode = false;
            }
            else
            {
                profile.CreateProfile(selectedProfile);

                SetAnswerA("common.gameprofile.delete", false, 0.3f);
                // Create is interactable but starts at 0.3 opacity; Update raises it to full once
                // a name is typed.
                SetAnswerB("common.gameprofile.create", true, 0.3f);
                cardPlayer.nameValue.gameObject.SetActive(false);
                cardPlayer.nameInput.gameObject.SetActive(true);
                cardPlayer.nameInput.text = "";
                cardPlayer.NameInputMode = true;
                cardPlayer.difficultyButton.Value = (int)Profile.Instance.GameMode;
                profile.skill = Driver.Skills.NOVICE;
            }
            cardPlayer.UpdateCard();

            // Focus goes to the name field when it is showing, otherwise to the gender button; for
            // a loaded profile, FindFocus picks the target.
            if (cardPlayer.NameInputMode)
            {
                if (cardPlayer.nameInput.gameObject.activeSelf)
                {
                    FocusManager.Instance.SetFocus(cardPlayer.nameInput.gameObject);
                }
                else
                {
                    FocusManager.Instance.SetFocus(cardPlayer.genderButton.gameObject);
                }
            }
            else
            {
                FocusManager.Instance.FindFocus(this);
            }
        }

        /// <summary>
        /// Cycles through slots 1..3 with wrap-around: a step of 1 from slot 3 gives 1, and a step
        /// of -1 from slot 1 gives 3. Any step that is not positive counts as a step back.
        /// </summary>
        private void ChangeTab(int step)
        {
            if (step > 0)
            {
                if (selectedProfile >= 3)
                {
                    selectedProfile = 1;
                }
                else
                {
                    selectedProfile++;
                }
            }
            else
            {
                if (selectedProfile == 1)
                {
                    selectedProfile = 3;
                }
                else
                {
                    selectedProfile--;
                }
            }

            UpdateProfile();
            // After the switch, the first input behavior's button dead zone is set to 0.5, but
            // only when the whole chain of objects is present.
            if (playerInput != null && playerInput.controllers != null && playerInput.controllers.maps != null && playerInput.controllers.maps.GetInputBehavior(0) != null)
                playerInput.controllers.maps.GetInputBehavior(0).buttonDeadZone = (float)0.5;

        }
        #endregion PlayerInfo

        #region Login
        /// <summary>
        /// Sets the label, opacity and interactability of the first answer button, and links or
        /// unlinks the horizontal navigation between it and B.
        /// </summary>
        private void SetAnswerA(string key, bool interactable, float textOpacity)
        {
            answerA.interactable = interactable;
            textA.text = key.i18n();
            textA.color = new Color(textA.color.r, textA.color.g, textA.color.b, textOpacity);

            // fix navigation
            Navigation nav;
            if (interactable)
            {
                nav = answerA.navigation;
                nav.selectOnRight = answerB;
                answerA.navigation = nav;

                nav = answerB.navigation;
                nav.selectOnLeft = answerA;
                answerB.navigation = nav;
            }
            else
            {
                nav = answerA.navigation;
                nav.selectOnRight = null;
                answerA.navigation = nav;

                nav = answerB.navigation;
                nav.selectOnLeft = null;
                answerB.navigation = nav;
            }

        }
        /// <summary>
        /// Works like SetAnswerA for the second button, and also links B with the card's difficulty
        /// button above it; the left/right link to A is made only if A is currently interactable.
        /// </summary>
        private void SetAnswerB(string key, bool interactable, float textOpacity)
        {
            answerB.interactable = interactable;
            textB.text = key.i18n();
            textB.color = new Color(textB.color.r, textB.color.g, textB.color.b, textOpacity);

            // fix navigation
            Navigation nav;
            if (interactable)
            {
                if (cardPlayer != null && cardPlayer.difficultyButton != null)
                {
                    nav = cardPlayer.difficultyButton.navigation;
                    nav.selectOnDown = answerB;
                    cardPlayer.difficultyButton.navigation = nav;
                }

                nav = answerA.navigation;
                nav.selectOnRight = answerA.interactable ? answerB : null;
                answerA.navigation = nav;

                nav = answerB.navigation;
                nav.selectOnUp = cardPlayer.difficultyButton;
                nav.selectOnLeft = answerA.interactable ? answerA : null;
                answerB.navigation = nav;
            }
            else
            {
                // A disabled B is cut out of navigation: the difficulty button no longer points
                // down to it, and B's own up and left links are cleared.
                if (cardPlayer != null && cardPlayer.difficultyButton != null)
                {
                    nav = cardPlayer.difficultyButton.navigation;
                    nav.selectOnDown = null;
                    cardPlayer.difficultyButton.navigation = nav;
                }

                nav = answerA.navigation;
                nav.selectOnLeft = null;
                answerA.navigation = nav;

                nav = answerB.navigation;
                nav.selectOnUp = null;
                nav.selectOnLeft = null;
                answerB.navigation = nav;
            }
        }
        #endregion Login

        #region Common
        private void ProcessUIEvent(string eventName, string data)
        {
            // Unity's overloaded == treats a destroyed component as null, so an event that arrives
            // after destruction is dropped.
            if (this == null) return;

            if (mode == Mode.Login)
            {
                if (eventName == "prev_tab")
                {
                    // Tab switching is ignored while the name is being edited.
                    if (cardPlayer != null && cardPlayer.NameEditing == true)
                    {
                        return;
                    }
                    ChangeTab(-1);
                }
                else if (eventName == "next_tab")
                {
                    if (cardPlayer != null && cardPlayer.NameEditing == true)
                    {
                        return;
                    }
                    ChangeTab(1);
                }
                else if (eventName == "SelectProfile")
                {
                    // If data cannot be parsed, TryParse writes 0 into selectedProfile.
                    int.TryParse(data, out selectedProfile);
                    UpdateProfile();
                }
                else if (eventName == "common.delete_profile.text")
                {
                    // The delete popup reports back under its text key, with the chosen button's
                    // key as data; only the yes answer deletes.
                    if (data == "common.delete_profile.yes")
                    {
                        if (profile.IsProfileExists(selectedProfile))
                        {
                            profile.Delete(selectedProfile);
                            UpdateProfile();
                        }
                    }
                }
                else if (eventName == "Profile")
                {
                    // On an existing slot, AnswerA opens the confirmation popup whose reply is
                    // handled in the branch above.
                    if (data == "AnswerA")
                    {
                        if (profile.IsProfileExists(selectedProfile))
                        {
                            GM.Instance.ShowPopup("common.delete_profile.title", "common.delete_profile.text", "common.delete_profile.no", "common.delete_profile.yes");
                        }
                    }
                    else if (data == "AnswerB")
                    {
                        // On an empty slot, AnswerB creates a profile. On an existing one, it
                        // shows the loader UI and routes the actual load through a "load_profile"
                        // event back into this handler.
                        if (!profile.IsProfileExists(selectedProfile))
                        {
                            CreateProfile();
                        }
                        else
                        {
                            Loader.CreateUI();
                            GM.Instance.Event(GameEventType.UI, "load_profile", null, 0.01f);
                        }
                    }
                }
                else if (eventName == "load_profile")
                {
                    LoadProfile();
                }
            }
        }


        /// <summary>
        /// Prefers the second answer button when it is active and interactable. Otherwise it takes
        /// the first active child button with navigation enabled, in hierarchy order, and returns
        /// FAIL if none qualifies.
        /// </summary>
        public FindFocusResult FindFocus(bool force)
        {
            if (answerB.gameObject.activeSelf && answerB.interactable)
            {
                FocusManager.Instance.SetFocus(answerB.gameObject);
                return FindFocusResult.SUCCESS;
            }

            Button[] buttons = transform.GetComponentsInChildren<Button>();
            foreach (var item in buttons)
            {
                if (item.gameObject.activeSelf && item.navigation.mode != Navigation.Mode.None)
                {
                    FocusManager.Instance.SetFocus(item.gameObject);
                    return FindFocusResult.SUCCESS;
                }

            }
            return FindFocusResult.FAIL;
        }

        /// <summary>
        /// Applies the selected profile, sends a Joysticks analytics event with the controller
        /// count and names, chooses the game mode to start in, and then loads Redland.
        /// </summary>
        private void LoadProfile()
        {
            profile.CleanupSerials();
            profile.Apply();

            string analyticsEvent = "Joysticks";
            Dictionary<string, object> analyticsData = new Dictionary<string, object>()
            {
                { "joystick_count", PlayerController.GetControllersCount() },
                { "joysticks", PlayerController.GetControllersName() }
            };

            UnityEngine.Analytics.Analytics.CustomEvent(analyticsEvent, analyticsData);

            // With tutorials incomplete, the first missing mission in the order ArriveMission,
            // MotelMission, FirstRaceMission picks DRIVE, HOME or GARAGE; if all three are
            // recorded, travelToGameMode is left unchanged.
            if (!MissionControl.Instance.IsTutorialsCompleted())
            {
                if (!MissionControl.Instance.completedMissions.ContainsKey("ArriveMission"))
                {
                    GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
                }
                else if (!MissionControl.Instance.completedMissions.ContainsKey("MotelMission"))
                {
                    GM.Instance.travelToGameMode = GameController.Mode.HOME;
                }
                else if (!MissionControl.Instance.completedMissions.ContainsKey("FirstRaceMission"))
                {
                    GM.Instance.travelToGameMode = GameController.Mode.GARAGE;
                }

            }
            else
            {
                // Once tutorials are done, only a last mode of HOME is carried over.
                if (Profile.lastMode == GameController.Mode.HOME.ToString())
                {
                    GM.Instance.travelToGameMode = GameController.Mode.HOME;
                }
            }



            GM.Instance.LoadLevel("Redland");
        }

        /// <summary>
        /// Copies the name, gender and difficulty from the card into a new profile for the selected
        /// slot before the PlayerInfo UI that holds the card is destroyed. It then starts a new
        /// game, applies and saves the profile, and emits "Next".
        /// </summary>
        private void CreateProfile()
        {
            profile.CreateProfile(selectedProfile);
            profile.Name = cardPlayer.nameInput.text;
            Profile.gender = (Gender)cardPlayer.genderButton.Value;
            Profile.Instance.GameMode = (GameModes)cardPlayer.difficultyButton.Value;
            GM.Instance.DestroyUI("PlayerInfo");
            GM.Instance.StartNewGame();
            profile.Apply();

            profile.Save();
            GM.Instance.Event(GameEventType.UI, "Next");
        }

        #endregion

        #region EnableisableInteraction
        public void EnableInteraction()
        {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            canvasGroup.interactable = false;
        }

        public bool HasButton(Button button)
        {
            // The nearest CanvasGroup at or above the button decides whether the button belongs to
            // this screen.
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return cg != null && HasCanvasGroup(cg);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            return cg != null && HasCanvasGroup(cg);
        }
        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return transform;
        }
        #endregion EnableisableInteraction
    }
}
