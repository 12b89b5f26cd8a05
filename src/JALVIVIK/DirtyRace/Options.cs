/*
 * Runs the options screen: tabbed pages for controls, visuals and audio, whose sliders, toggles
 * and selectors write into Profile, AudioManager, CameraManager and QualitySettings. OnEnable
 * loads the stored settings through LoadPlayerPrefs and registers the menu-button handler, the
 * UI-event listener and the focus layer; OnDisable removes the handler and listener, sends a
 * "Controls" analytics event and copies the visual settings back into the profile. Key rebinding
 * is a three-state machine: a clicked row enters Wait, releasing submit moves it to Polling, and
 * Update hands the next input from the current controller to PlayerController before rebuilding
 * every binding row. Keyboard and joystick share the same sliders, and each slider handler's init
 * flag decides whether it loads from the profile or writes to it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JALVIVIK.Vehicle;
using Rewired;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Menu component that FocusManager treats as one focus layer through IFocusHandler, built from
    /// this object's canvas group and one group per page.
    /// </summary>
    public class Options : MonoBehaviour, IFocusHandler
    {
        /// <summary>
        /// Pages indexed by currentTab. Only one is active at a time, and tabTitles and
        /// tabSeparators are indexed in step with it, so tabTitles needs at least as many entries
        /// as tabs.
        /// </summary>
        public OptionsPage[] tabs;
        public RectTransform[] tabTitles;
        public RectTransform[] tabSeparators;

        [Header("Controls")]
        public RectTransform controlsTitle;
        public GameObject controls;
        public ScrollRect scrollRect;
        public Toggle autoShifter;
        public Toggle hShiftMode;
        public SelectorButton controllerSelector;
        public RectTransform bindingPanel;
        public CPSlider steeringSensitivity;
        public CPSlider steeringWheelRotation;
        public CPSlider selectedSensitivity;
        public CPSlider steeringGamma;
        public CPSlider selectedDeadzone;
        public LocalizedText resetToDefaultsLabel;
        public LocalizedText sensitivityLabel;
        public LocalizedText steeringWheelRotationLabel;
        public LocalizedText deadzoneLabel;
        public LocalizedText gammaLabel;
        public LocalizedText inputSensitivityLabel;
        public GameObject inputSensitivity;
        public GameObject deadzone;
        public SelectorButton resetToDefaults;
        public Image joyIcon;
        public Image steeringWheelIcon;
        public RectTransform steeringWheelResetToDefaultsHelp;

        /// <summary>
        /// Height taken from controlsContent and added to the binding panel's y when a keyboard is
        /// selected. The keyboard hides the joystick-only rows, so the binding list moves up by
        /// this amount and the scroll area shrinks by the same amount.
        /// </summary>
        public float joyOffset;
        public GameObject pollingOverlay;

        /// <summary>
        /// Keeps values serialized under the field's former name "content".
        /// </summary>
        [FormerlySerializedAs("content")]
        public RectTransform controlsContent;

        /// <summary>
        /// Cloned once per keymap action by AddBindingRow. Its own anchoredPosition is the origin
        /// of the two-column grid of rows.
        /// </summary>
        public GameObject bindingTemplate;

        /// <summary>
        /// None means no rebinding is in progress. Wait means a row was clicked and the submit
        /// button is still held. Polling means the next input from the current controller becomes
        /// the new binding.
        /// </summary>
        private enum PollingState
        {
            None,
            Wait,
            Polling
        }

        [Header("Visuals")]
        public SelectorButton resolutionSelector;

        public SelectorButton qualitySelector;
        public SelectorButton atmosphereSelector;
        public SelectorButton antiAliasSelector;
        public Slider farClippingPlaneSlider;
        public LocalizedText drawDistanceLabel;
        public Slider cockpitFoVSlider;
        public LocalizedText fovLabel;
        public Slider fpsSlider;
        public LocalizedText fpsLabel;
        public Toggle vSyncToggle;
        public Toggle fullscreenToggle;

        public SelectorButton performanceModeSelector;

        [Header("Audio")]
        public RectTransform audioTitle;

        public CPSlider volumeSlider;
        public CPSlider menuMusicSlider;
        public CPSlider sfxSlider;

        /// <summary>
        /// Index into tabs. ChangeTab clamps it, but "tab_selected" assigns it straight from the
        /// event data.
        /// </summary>
        private int currentTab;
        /// <summary>
        /// Height of controlsContent and y of the binding panel as laid out for joysticks, recorded
        /// in Awake. The keyboard layout is derived from them with joyOffset.
        /// </summary>
        private float originalHeight;
        private float originalBindingPos;
        private int currentAntialiasLevel;
        private int currentQualityLevel;
        /// <summary>
        /// Highest valid quality index (names.Length - 1), not the number of levels.
        /// </summary>
        private int qualityLevels;
        /// <summary>
        /// Offset from the template position at which the next binding row is placed. It is reset
        /// to zero before each rebuild.
        /// </summary>
        private Vector2 nextBindingPosition;

        private PollingState _polling = PollingState.None;
        private GameObject pollingRow;
        /// <summary>
        /// Rows per column in the binding grid: half the action count, rounded up.
        /// </summary>
        private int numBindingRows;

        /// <summary>
        /// Text key shown on the polling overlay. It is set on click, before the state reaches
        /// Polling and the overlay is created.
        /// </summary>
        private string pollingHint = null;

        /// <summary>
        /// The setter has side effects, and it does not compare against the old value, so every
        /// assignment reruns them. None destroys the overlay and clears the hint. Polling
        /// highlights the row and creates the overlay with the current hint. Wait changes nothing
        /// but the field.
        /// </summary>
        private PollingState polling
        {
            get { return _polling; }
            set
            {
                _polling = value;
                switch (value)
                {
                    case PollingState.None:
                        GM.Instance.DestroyUI("PollingOverlay");
                        pollingHint = null;
                        break;

                    case PollingState.Polling:
                        if (pollingRow != null)
                        {
                            Button b = pollingRow.GetComponent<Button>();
                            if (b != null)
                            {
                                // Keeps the row being rebound drawn with its selected sprite while
                                // input is awaited.
                                b.image.sprite = b.spriteState.selectedSprite;
                            }
                        }

                        GameObject ui = GM.Instance.CreateUI("PollingOverlay", 200, true);
                        if (ui != null)
                        {
                            PollingOverlay po = ui.GetComponent<PollingOverlay>();
                            if (po != null)
                            {
                                // Passes the hint on to the overlay. Because of this, pollingHint
                                // must already be set when the state turns to Polling.
                                po.pollingHint = pollingHint;
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Action whose binding was just captured. OnBindingChanged gives focus back to the row
        /// with this name after the rows are rebuilt.
        /// </summary>
        private string lastPollingAction = null;

        /// <summary>
        /// This object's canvas group followed by one per page, filled in Awake.
        /// Enable/DisableInteraction switch all of them together, and HasCanvasGroup answers
        /// membership against this list.
        /// </summary>
        private List<CanvasGroup> canvasGroups = new List<CanvasGroup>();

        /// <summary>
        /// When true, the visuals tab (index 1) is skipped: ChangeTab steps over it, SetActivePage
        /// hides its title, and Awake moves the remaining titles to close the gap.
        /// </summary>
        private bool hideVisuals;

        /// <summary>
        /// Runs before OnEnable. The layout baseline must be captured here, before LoadPlayerPrefs
        /// in OnEnable can switch to the keyboard layout and move things.
        /// </summary>
        private void Awake()
        {
            // Get all the canvas groups.
            CanvasGroup myCg = transform.GetComponent<CanvasGroup>();
            canvasGroups.Add(myCg);

            foreach (OptionsPage page in tabs)
            {
                // Each page receives its own CanvasGroup, which OptionsPage holds and which joins
                // this handler's interaction list.
                page.canvasGroup = page.gameObject.GetComponent<CanvasGroup>();
                canvasGroups.Add(page.canvasGroup);
            }

            // Records the joystick layout as the baseline. OnActiveControllerValueChanged always
            // sets heights and positions from these values, so switching back and forth does not
            // build up offsets.
            originalHeight = controlsContent.sizeDelta.y;
            originalBindingPos = bindingPanel.anchoredPosition.y;

            hideVisuals = false;

            if (hideVisuals)
            {
                // Moves the separator to x = 0, hides the second separator, and shifts the outer
                // titles 120 units toward the centre to fill the hidden visuals title's place.
                tabSeparators[0].anchoredPosition = new Vector2(0.0f, tabSeparators[0].anchoredPosition.y);
                tabSeparators[1].gameObject.SetActive(false);
                tabTitles[0].anchoredPosition = tabTitles[0].anchoredPosition + new Vector2(120.0f, 0.0f);
                controlsTitle.anchoredPosition = controlsTitle.anchoredPosition + new Vector2(120.0f, 0.0f);
                tabTitles[2].anchoredPosition = tabTitles[2].anchoredPosition - new Vector2(120.0f, 0.0f);
                audioTitle.anchoredPosition = audioTitle.anchoredPosition - new Vector2(120.0f, 0.0f);
            }
        }

        // Use this for initialization
        private void Start()
        {
            // The shifter toggles can only be used while a player exists, because the auto-shifter
            // value lives on the player.
            if (GM.Instance.Player != null)
            {
                autoShifter.isOn = GM.Instance.Player.AutoShifter;
                autoShifter.interactable = true;
                hShiftMode.isOn = Profile.UseHShift;
                hShiftMode.interactable = true;
            }
            else
            {
                autoShifter.interactable = false;
                hShiftMode.interactable = false;
            }

            volumeSlider.value = AudioManager.Instance.Volume;
            menuMusicSlider.value = AudioManager.Instance.MenuMusicVolume;
            sfxSlider.value = AudioManager.Instance.SFXVolume;

            // Atmosphere and anti-aliasing are two-state selectors: 0 is off and 1 is on.
            atmosphereSelector.Max = 1;
            antiAliasSelector.Max = 1;

            // Labels show the raw values as text. Examples are a draw distance of 800 or an FoV of
            // 65.
            farClippingPlaneSlider.value = CameraManager.Instance.drawDistance;
            drawDistanceLabel.text = CameraManager.Instance.drawDistance.ToString();
            cockpitFoVSlider.value = Profile.Instance.cockpitCameraFoV;
            fovLabel.text = Profile.Instance.cockpitCameraFoV.ToString();
            fpsSlider.value = Profile.Instance.targetFPS;
            fpsLabel.text = Profile.Instance.targetFPS.ToString();

            // Empties the binding grid cursor. OnBindingChanged also resets it before each
            // rebuild.
            nextBindingPosition = Vector2.zero;
            numBindingRows = 0;
        }

        private void OnEnable()
        {
            // The handler registration and the MenuRefCount increment are paired with the
            // unregister and decrement in OnDisable.
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            GM.Instance.MenuRefCount++;
            // Loads every setting and rebuilds the controls page before the page is shown, so the
            // active page is filled in when focus is found.
            LoadPlayerPrefs();

            if (scrollRect != null)
            {
                // Forces layout first so the scroll position is applied to the current content
                // size. A normalized position of 1 is the top.
                Canvas.ForceUpdateCanvases();
                scrollRect.verticalNormalizedPosition = 1.0f;
            }

            GM.OnUIEvent += ProcessUIEvent;

            // Registers this component as a focus layer. OnMenuButtonDown unregisters it when the
            // menu is closed normally.
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);

            SetActivePage();
        }

        private void OnDisable()
        {
            // Reports a snapshot of the steering and joystick tuning values and the connected
            // controllers each time the menu is closed.
            Dictionary<string, object> analyticsData = new Dictionary<string, object>()
            {
                { "steering_sensitivity", Profile.SteeringSensitivity },
                { "gamma", Profile.SteeringGamma },
                { "input_sensitivity", Profile.JoystickAxisSensitivity },
                { "dead_zone", Profile.JoystickDeadzone },
                { "joystick_count", PlayerController.GetControllersCount() },
                { "joysticks", PlayerController.GetControllersName() }
            };

            Analytics.CustomEvent("Controls", analyticsData);

            // Copies the quality, anti-alias and v-sync choices back into
            // Profile.VisualQualitySettings.
            SavePlayerprefs();
            GM.Instance.Event(GameEventType.UI, "options_closed");
            GM.OnUIEvent -= ProcessUIEvent;
            if (GM.Instance.gameController != null && GM.Instance.gameController.player != null)
            {
                // Gives control back to the player's car on close.
                GM.Instance.gameController.player.IsActive = true;
            }

            if (sfxSlider != null)
            {
                // The SFX volume is committed from the slider here, on close.
                AudioManager.Instance.SFXVolume = sfxSlider.value;
            }

            GM.Instance.ResetFPS();

            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            GM.Instance.MenuRefCount--;
        }

        private void Update()
        {
            // Button hints are refreshed every frame while idle and left alone while a rebind is
            // in progress.
            if (polling == PollingState.None)
            {
                FocusManager.Instance.ShowHints(
                    Hint.Origin.BottomRight,
                    Hint.Orientation.Horizontal,
                    HintID.Options,
                    new Hint("common.hint.close", "UICancel"),
                    new Hint("common.hint.select", "UISubmit"),
                    new Hint("common.hint.prev_next", "UIPageNext", "UIPagePrev")
                );
            }

            if (polling == PollingState.Polling)
            {
                ControllerPollingInfo info = PlayerController.RequestPollingInfo();
                // Input from any controller other than the selected one is ignored, so the poll
                // keeps waiting until the selected device reports an input.
                if (info.success && PlayerController.currentController.id == info.controllerId)
                {
                    bool update = UpdatePollingObject(info);

                    // If PlayerController rejects the polled input, the action's mapping is
                    // deleted, which leaves the action unassigned.
                    if (!update)
                    {
                        PlayerController.DeleteAemForAction(pollingRow.name);
                    }

                    // Leaving Polling destroys the overlay. pollingRow's name must be read before
                    // it is cleared, so that the rebuilt row for that action can take focus.
                    polling = PollingState.None;
                    lastPollingAction = pollingRow.name;
                    pollingRow = null;
                    OnBindingChanged();
                }
            }

            if (polling == PollingState.Wait)
            {
                // Polling starts only after submit is released, so the press that opened the poll
                // is not captured as the new binding.
                if (!PlayerController.playerInput.GetButton(UIKeyCodes.UISubmit.GetString()))
                {
                    polling = PollingState.Polling;
                }
            }
        }

        /// <summary>
        /// Moves by step and clamps to the first and last tab without wrapping. With three tabs,
        /// stepping +1 from tab 2 gives 3, which is clamped back to 2. When visuals are hidden,
        /// stepping +1 from tab 0 lands on 1 and is stepped again to 2.
        /// </summary>
        private void ChangeTab(int step)
        {
            currentTab += step;

            if (hideVisuals && currentTab == 1)
            {
                currentTab += step;
            }

            if (currentTab < 0)
            {
                currentTab = 0;
            }

            if (currentTab > (tabs.Length - 1))
            {
                currentTab = (tabs.Length - 1);
            }

            SetActivePage();
        }

        /// <summary>
        /// Activates only the current page. The title of the current tab is hidden and the other
        /// tabs' titles are shown. Focus then moves into the new page.
        /// </summary>
        private void SetActivePage()
        {
            for (int i = 0; i < tabs.Length; ++i)
            {
                tabs[i].gameObject.SetActive((i == currentTab));

                if (hideVisuals && i == 1)
                {
                    tabTitles[i].gameObject.SetActive(false);
                }
                else
                {
                    tabTitles[i].gameObject.SetActive(!(i == currentTab));
                }
            }

            FindFocus(false);
        }

        /// <summary>
        /// Dispatches named UI events. A popup's answer comes back as an event named by the popup's
        /// text key, with the chosen button's key as data.
        /// </summary>
        private void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "prev_tab":
                    ChangeTab(-1);
                    break;

                case "next_tab":
                    ChangeTab(1);
                    break;

                case "close":
                    OnMenuButtonDown();
                    break;

                case "tab_selected":
                    // A string that does not parse sets currentTab to 0. A parsed number is used
                    // as given, with no range check.
                    int.TryParse(data, out currentTab);
                    SetActivePage();
                    break;

                case "visuals_resolution_changed":
                    OnResolutionValueChanged();
                    break;

                case "visuals_performanceMode_changed":
                    OnPerformanceModeValueChanged();
                    break;

                case "controls_prev_controller":
                    OnActiveControllerValueChanged(-1);
                    break;

                case "controls_next_controller":
                    OnActiveControllerValueChanged(1);
                    break;

                case "controller_connected":
                // After a controller is plugged in or out, the list is collected again and the
                // current index is re-applied with a step of 0.
                case "controller_disconnected":
                    PlayerController.CollectControllers();
                    OnActiveControllerValueChanged(0);
                    break;

                case "controls_reset_prev":
                case "controls_reset_next":
                    // The selector has already changed its own value; only the icons and the label
                    // are refreshed.
                    UpdateResetToDefaultsButton();
                    break;

                case "controls_reset":
                    GM.Instance.ShowPopup("options.reset_to_defaults.title",
                        "options.reset_to_defaults.text",
                        "options.reset_to_defaults.cancel",
                        "options.reset_to_defaults.reset");
                    break;

                case "controls_reset_steeringwheel":
                    GM.Instance.ShowPopup("options.reset_to_defaults.title_steeringwheel",
                        "options.reset_to_defaults.text_steeringwheel",
                        "options.reset_to_defaults.cancel",
                        "options.reset_to_defaults.reset_steeringwheel");
                    break;

                case "options.reset_to_defaults.text":
                {
                    if (data == "options.reset_to_defaults.reset")
                    {
                        // For a joystick, the selector's highest value means the steering-wheel
                        // layout. It is reset as steering-wheel type 0, and the lower values are
                        // passed through as layout indices.
                        int resetType = resetToDefaults.Value;
                        bool steeringWheel = false;

                        if (PlayerController.currentController != null
                            && PlayerController.currentController.type == ControllerType.Joystick
                            && resetToDefaults.Value == resetToDefaults.Max)
                        {
                            steeringWheel = true;
                            resetType = 0; // resets steering wheel dual axis binding where choices are 0 or 1
                        }

                        PlayerController.ResetControllerToDefault(resetType, steeringWheel);
                        // Reloads every setting from the profile. The controls object is then
                        // switched off and on so its components run their disable and enable logic
                        // again with the reset values.
                        LoadPlayerPrefs();
                        controls.SetActive(false);
                        controls.SetActive(true);
                    }
                    break;
                }
                case "options.reset_to_defaults.text_steeringwheel":
                {
                    if (data == "options.reset_to_defaults.reset_steeringwheel")
                    {
                        Profile.Instance.ResetSteeringWheelControlsToDefault();
                        LoadPlayerPrefs();
                        controls.SetActive(false);
                        controls.SetActive(true);
                    }
                    break;
                }

                case "controls_steeringwheel_reset_help":
                    GM.Instance.ShowPopup("options.steeringwheel_reset_help.title",
                        "options.steeringwheel_reset_help.text",
                        "options.steeringwheel_reset_help.ok",
                        null);
                    break;
            }
        }

        /// <summary>
        /// Clones the template as a row named after the action and places it in the two-column
        /// grid. Each row moves the cursor down by its height plus 2. Once the first column holds
        /// numBindingRows rows, the cursor jumps to the second column at x = width + 10. For
        /// example, with 7 actions (4 rows per column) and rows 30 high, the cursor is at -128
        /// after the fourth row, so rows 5 to 7 go into the second column.
        /// </summary>
        private void AddBindingRow(string action, bool selected)
        {
            GameObject bindingRow = GameObject.Instantiate(bindingTemplate);
            if (bindingRow != null)
            {
                bindingRow.transform.SetParent(bindingPanel, false);
                bindingRow.name = action;

                RectTransform rt = bindingRow.GetComponent<RectTransform>();
                if (rt == null)
                {
                    // Without a RectTransform the row cannot be positioned, so it stays inactive
                    // and the grid cursor does not move.
                    return;
                }

                rt.anchoredPosition = bindingTemplate.GetComponent<RectTransform>().anchoredPosition + nextBindingPosition;
                nextBindingPosition.y -= rt.sizeDelta.y + /* spacing */ 2.0f;

                if (nextBindingPosition.x == 0.0f && nextBindingPosition.y <= -numBindingRows * (rt.sizeDelta.y + /* spacing */ 2.0f))
                {
                    nextBindingPosition = new Vector2(rt.sizeDelta.x + 10.0f, 0.0f);
                }

                Text[] labels = bindingRow.GetComponentsInChildren<Text>();
                foreach (Text label in labels)
                {
                    // The child named "Text" shows the localized key options.actions.<action>.
                    // "Text_Key" shows the current binding, or the localized unassigned text when
                    // the binding is empty.
                    if (label.name == "Text")
                    {
                        label.text = string.Format("options.actions.{0}", bindingRow.name).i18n();
                    }
                    else if (label.name == "Text_Key")
                    {
                        string binding = PlayerController.BindingForAction(action);
                        if (string.IsNullOrEmpty(binding))
                        {
                            binding = "options.unassigned".i18n();
                        }
                        label.text = binding;
                    }
                }
                bindingRow.SetActive(true);

                // Only one row is expected to match, which is the action rebound last.
                if (selected)
                {
                    FocusManager.Instance.SetFocus(bindingRow);
                }
            }
        }

        public void OnVolumeValueChanged(float value)
        {
            AudioManager.Instance.Volume = value;
        }

        public void OnMenuMusicVolumeValueChanged(float value)
        {
            AudioManager.Instance.MenuMusicVolume = value;
        }

        /// <summary>
        /// Rebuilds the binding list from scratch. A fresh empty panel with the same name, size,
        /// anchors and pivot replaces the old one. Destroy only takes effect at the end of the
        /// frame, so reusing the old panel would leave its rows visible to FindBindingRow during
        /// this call.
        /// </summary>
        private void OnBindingChanged()
        {
            GameObject pObj = new GameObject(bindingPanel.name);
            pObj.transform.SetParent(bindingPanel.parent);
            RectTransform rt = pObj.AddComponent<RectTransform>();
            rt.sizeDelta = bindingPanel.sizeDelta;
            rt.anchoredPosition = bindingPanel.anchoredPosition;
            rt.pivot = bindingPanel.pivot;
            rt.rotation = Quaternion.identity;
            rt.localScale = Vector3.one;
            rt.anchorMin = bindingPanel.anchorMin;
            rt.anchorMax = bindingPanel.anchorMax;
            Destroy(bindingPanel.gameObject);
            bindingPanel = rt;

            nextBindingPosition = Vector2.zero;

            // Must run before KeymapActions is read, so the rows belong to the controller that is
            // now active.
            PlayerController.InitActiveController();

            // Worked example: 9 actions give (9+1)/2 = 5 rows in the first column and 4 in the
            // second.
            numBindingRows = (PlayerController.KeymapActions.Length + 1) / 2; // round up
            foreach (string k in PlayerController.KeymapActions)
            {
                AddBindingRow(k, k == lastPollingAction);
            }

            // Rows are created at run time, so their explicit navigation links have to be set
            // again after each rebuild.
            UpdateControlNavigation();
        }

        public void OnClickInputAction(Button button)
        {
            // A click that arrives while polling cancels the rebind instead of starting one. The
            // action's mapping is deleted and the rows are rebuilt.
            if (polling == PollingState.Polling)
            {
                if (pollingRow != null)
                {
                    PlayerController.DeleteAemForAction(pollingRow.name);
                    pollingRow = null;
                }

                polling = PollingState.None;
                OnBindingChanged();

                return;
            }

            if (button != null)
            {
                Text[] labels = button.gameObject.GetComponentsInChildren<Text>();
                foreach (Text label in labels)
                {
                    if (label.name == "Text_Key")
                    {
                        // The row shows the localized polling prompt, and the same key is kept for
                        // the overlay. Only the state (Wait) and the row are recorded here; Update
                        // moves on to Polling once submit is released.
                        string status = PlayerController.PollingLabelForAction(button.gameObject.name);
                        label.text = status.i18n();
                        pollingHint = status;

                        polling = PollingState.Wait;
                        pollingRow = button.gameObject;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when there is no row. Otherwise PlayerController decides whether the
        /// polled input is accepted as a binding for the row's action.
        /// </summary>
        private bool UpdatePollingObject(ControllerPollingInfo info)
        {
            if (pollingRow == null)
            {
                return false;
            }

            return PlayerController.ValidatePoll(pollingRow.name, info);
        }

        /// <summary>
        /// Only applies while a player exists. Switching the auto shifter on turns the H-shifter
        /// toggle off, and the H-shifter handler does the reverse, which keeps the two from being
        /// on at the same time.
        /// </summary>
        public void OnAutoShifterValueChanged(bool value)
        {
            if (GM.Instance.Player != null)
            {
                GM.Instance.Player.AutoShifter = value;
                if (value)
                {
                    hShiftMode.isOn = false;
                }
            }
        }

        public void OnSteeringWheelValueChanged(bool value)
        {
            if (GM.Instance.Player != null)
            {
                Profile.DirectSteering = value;
            }
        }

        public void OnHShifterModeValueChanged(bool value)
        {
            Profile.UseHShift = value;
            if (value)
            {
                autoShifter.isOn = false;
            }
        }

        /// <summary>
        /// A step of -1 or +1 selects the previous or next controller, and 0 re-applies the current
        /// one after a load or a reconnect. The request is ignored while in Polling, but not while
        /// in Wait.
        /// </summary>
        public void OnActiveControllerValueChanged(int direction)
        {
            if (polling == PollingState.Polling)
            {
                return;
            }

            int selectedController = PlayerController.SetActiveController(direction);
            // The selector range is 0 to count - 1, or just 0 when no controllers exist.
            controllerSelector.Max = (PlayerController.GetControllersCount() > 0) ? PlayerController.GetControllersCount() - 1 : 0;
            controllerSelector.Value = selectedController;

            if (PlayerController.currentController != null)
            {
                controllerSelector.DisplayedValue = PlayerController.currentController.name;

                int numLayouts = 0;

                switch (PlayerController.currentController.type)
                {
                    case ControllerType.Keyboard:
                        {
                            resetToDefaultsLabel.Key = "options.reset_to_defaults.title";
                            // A keyboard has a single reset choice. The scroll area shrinks by
                            // joyOffset, and the bindings move up by joyOffset, because the
                            // joystick-only rows are hidden.
                            resetToDefaults.Max = 0;
                            resetToDefaults.Value = 0;
                            controlsContent.sizeDelta = new Vector2(controlsContent.sizeDelta.x, originalHeight - joyOffset);
                            bindingPanel.anchoredPosition = new Vector2(bindingPanel.anchoredPosition.x, originalBindingPos + joyOffset);
                            inputSensitivity.SetActive(false);
                            deadzone.SetActive(false);
                            steeringWheelRotation.gameObject.SetActive(false);
                            steeringWheelResetToDefaultsHelp.gameObject.SetActive(false);
                        }
                        break;

                    case ControllerType.Joystick:
                        {
                            // Set number of reset to defaults layouts.
                            numLayouts = PlayerController.CurrentControllerNumberOfLayouts();
                            resetToDefaultsLabel.Key = "options.reset_to_defaults.set_layout";
                            // For a joystick, Max equals the layout count, so values run from 0 to
                            // numLayouts, and the final value stands for the steering-wheel reset.
                            resetToDefaults.Max = numLayouts;
                            resetToDefaults.Value = 0;

                            controlsContent.sizeDelta = new Vector2(controlsContent.sizeDelta.x, originalHeight);
                            bindingPanel.anchoredPosition = new Vector2(bindingPanel.anchoredPosition.x, originalBindingPos);
                            inputSensitivity.SetActive(true);
                            deadzone.SetActive(true);
                            steeringWheelRotation.gameObject.SetActive(true);
                        }
                        break;
                }
            }
            else
            {
                controllerSelector.DisplayedValue = "--";
            }

            UpdateResetToDefaultsButton();

            // Each slider is loaded from the profile values of the new controller type (init =
            // true) before the rows are rebuilt.
            OnSteeringSensitivityChanged(true);
            OnSteeringWheelAngleChanged(true);
            OnSensitivityChanged(true);
            OnGammaValueChanged(true);
            OnDeadZoneChanged(true);
            OnBindingChanged();

            UpdateControlNavigation();
        }

        /// <summary>
        /// Worked example: with 3 joystick layouts, values 0 to 2 show the joystick icon with the
        /// labels "1" to "3", and value 3 shows the steering-wheel icon with no label. A keyboard,
        /// or no controller, shows no icon.
        /// </summary>
        private void UpdateResetToDefaultsButton()
        {
            if (PlayerController.currentController == null)
            {
                steeringWheelIcon.enabled = false;
                joyIcon.enabled = false;
                resetToDefaults.DisplayedValue = "";
            }
            else if (PlayerController.currentController.type == ControllerType.Joystick)
            {
                // layout 0/SteeringWheel is the last layout variant
                if (resetToDefaults.Value == resetToDefaults.Max)
                {
                    steeringWheelIcon.enabled = true;
                    joyIcon.enabled = false;
                    resetToDefaults.DisplayedValue = "";
                }
                else
                {
                    steeringWheelIcon.enabled = false;
                    joyIcon.enabled = true;
                    resetToDefaults.DisplayedValue = string.Format("{0}", resetToDefaults.Value + 1);
                }
            }
            else
            {
                joyIcon.enabled = false;
                steeringWheelIcon.enabled = false;
                resetToDefaults.DisplayedValue = "";
            }
        }

        /// <summary>
        /// Sets explicit up, down, left and right links between the tuning sliders and the first
        /// binding rows. Each row is found by its action name, and the first argument of each
        /// UpdateNavigation call must exist, because its navigation struct is read.
        /// </summary>
        private void UpdateControlNavigation()
        {
            if (PlayerController.currentController == null)
                return;

            if (PlayerController.currentController.type == ControllerType.Joystick)
            {
                // Joystick rows use a single "Steering" action. Keyboard rows split steering into
                // "SteeringRight" and "SteeringLeft".
                Button rowSteering = FindBindingRow("Steering");
                Button rowAcc = FindBindingRow("Accelerate");
                Button rowTR = FindBindingRow("TurnRight");
                Button rowTL = FindBindingRow("TurnLeft");
                Button rowTow = FindBindingRow("Tow");

                UpdateNavigation(selectedSensitivity, steeringWheelRotation, selectedDeadzone, null, null);
                UpdateNavigation(steeringGamma, steeringSensitivity, steeringWheelRotation, null, null);
                UpdateNavigation(selectedDeadzone, selectedSensitivity, rowSteering, null, null);
                UpdateNavigation(rowSteering, selectedDeadzone, rowAcc, null, rowTR);
                UpdateNavigation(rowTR, selectedDeadzone, rowTL, rowSteering, null);
            }
            else
            {
                Button rowSteeringR = FindBindingRow("SteeringRight");
                Button rowSteeringL = FindBindingRow("SteeringLeft");
                Button rowTR = FindBindingRow("TurnRight");
                Button rowTL = FindBindingRow("TurnLeft");
                Button rowTow = FindBindingRow("Tow");

                UpdateNavigation(steeringGamma, steeringSensitivity, rowSteeringR, null, null);
                UpdateNavigation(rowSteeringR, steeringGamma, rowSteeringL, null, rowTR);
                UpdateNavigation(rowTR, steeringGamma, rowTL, rowSteeringR, null);
            }
        }

        /// <summary>
        /// Searches only the panel's direct children, by exact name. Returns null when no row has
        /// that name or when the row has no Button.
        /// </summary>
        private Button FindBindingRow(string row)
        {
            for (int i = 0; i < bindingPanel.transform.childCount; i++)
            {
                Transform c = bindingPanel.transform.GetChild(i);
                if (c.name == row)
                {
                    return c.gameObject.GetComponent<Button>();
                }
            }
            return null;
        }

        /// <summary>
        /// Navigation is a struct, so it is copied, changed and then assigned back; changing
        /// selectable.navigation in place would have no effect.
        /// </summary>
        private void UpdateNavigation(Selectable selectable, Selectable up, Selectable down, Selectable left, Selectable right)
        {
            var nav = selectable.navigation;
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnUp = up;
            nav.selectOnDown = down;
            nav.selectOnLeft = left;
            nav.selectOnRight = right;
            selectable.navigation = nav;
        }

        /// <summary>
        /// With init the slider is loaded from the profile, and without it the slider's value is
        /// stored. Keyboard and joystick keep separate values. The label scales 2.8 to 100, so 1.4
        /// shows as 50.
        /// </summary>
        public void OnSteeringSensitivityChanged(bool init = false)
        {
            if (PlayerController.currentController != null)
            {
                switch (PlayerController.currentController.type)
                {
                    case ControllerType.Keyboard:
                        if (init)
                        {
                            steeringSensitivity.value = Profile.KeyboardSensitivity;
                        }
                        else
                        {
                            Profile.KeyboardSensitivity = steeringSensitivity.value;
                        }

                        sensitivityLabel.text = string.Format("{0:F0}", Profile.KeyboardSensitivity * 100.0f / 2.8f);
                        break;

                    case ControllerType.Joystick:
                        if (init)
                        {
                            steeringSensitivity.value = Profile.JoystickSensitivity;
                        }
                        else
                        {
                            Profile.JoystickSensitivity = steeringSensitivity.value;
                        }

                        sensitivityLabel.text = string.Format("{0:F0}", Profile.JoystickSensitivity * 100.0f / 2.8f);
                        break;
                }
            }
        }

        /// <summary>
        /// Only a joystick reads or writes the axis sensitivity, but the label always shows the
        /// stored joystick value as value × 50 − 50. So 1.0 shows as 0, 2.0 as 50 and 0.5 as −25.
        /// </summary>
        public void OnSensitivityChanged(bool init = false)
        {
            if (PlayerController.currentController != null)
            {
                if (PlayerController.currentController.type == ControllerType.Joystick)
                {
                    if (init)
                    {
                        selectedSensitivity.value = Profile.JoystickAxisSensitivity;
                    }
                    else
                    {
                        Profile.JoystickAxisSensitivity = selectedSensitivity.value;
                    }
                }
                selectedSensitivity.interactable = true;

                inputSensitivityLabel.text = string.Format("{0:F0}", Profile.JoystickAxisSensitivity * 50.0f - 50.0f);
            }
            else
            {
                selectedSensitivity.interactable = false;
            }
        }

        /// <summary>
        /// The slider holds a fifth of the stored rotation, and the label shows twice the stored
        /// rotation. For example, slider 90 stores 450 and shows 900. Both controller types use it.
        /// </summary>
        public void OnSteeringWheelAngleChanged(bool init = false)
        {
            if (PlayerController.currentController != null)
            {
                if (init)
                {
                    steeringWheelRotation.value = Profile.Instance.joyMaxSteeringWheelRotation / 5.0f;
                }
                else
                {
                    Profile.Instance.joyMaxSteeringWheelRotation = steeringWheelRotation.value * 5.0f;
                }

                steeringWheelRotationLabel.text = string.Format("{0:F0}", Profile.Instance.joyMaxSteeringWheelRotation * 2.0f);
                steeringWheelRotation.interactable = true;
            }
            else
            {
                steeringWheelRotation.interactable = false;
            }
        }

        /// <summary>
        /// Keyboard and joystick keep separate gamma values. The label is the gamma × 100, so 1.5
        /// shows as 150.
        /// </summary>
        public void OnGammaValueChanged(bool init = false)
        {
            if (PlayerController.currentController != null)
            {
                switch (PlayerController.currentController.type)
                {
                    case ControllerType.Keyboard:
                        if (init)
                        {
                            steeringGamma.value = Profile.KeyboardGamma;
                        }
                        else
                        {
                            Profile.KeyboardGamma = steeringGamma.value;
                        }
                        gammaLabel.text = string.Format("{0:F0}", Profile.KeyboardGamma * 100.0f);
                        break;

                    case ControllerType.Joystick:
                        if (init)
                        {
                            steeringGamma.value = Profile.JoystickGamma;
                        }
                        else
                        {
                            Profile.JoystickGamma = steeringGamma.value;
                        }
                        gammaLabel.text = string.Format("{0:F0}", Profile.JoystickGamma * 100.0f);
                        break;
                }

                steeringGamma.interactable = true;
            }
            else
            {
                steeringGamma.interactable = false;
            }
        }

        /// <summary>
        /// Only a joystick reads or writes the deadzone. The label shows the stored value × 200, so
        /// 0.1 shows as 20.
        /// </summary>
        public void OnDeadZoneChanged(bool init = false)
        {
            if (PlayerController.currentController != null)
            {
                if (PlayerController.currentController.type == ControllerType.Joystick)
                {
                    if (init)
                    {
                        selectedDeadzone.value = Profile.JoystickDeadzone;
                    }
                    else
                    {
                        Profile.JoystickDeadzone = selectedDeadzone.value;
                    }
                }

                deadzoneLabel.text = string.Format("{0:F0}", Profile.JoystickDeadzone * 200.0f);
                selectedDeadzone.interactable = true;
            }
            else
            {
                selectedDeadzone.interactable = false;
            }
        }

        /// <summary>
        /// Uses the selector value as an index into the profile's resolution list, shows it as
        /// width x height, and applies it at once.
        /// </summary>
        public void OnResolutionValueChanged()
        {
            Resolution selectedResolution = Profile.VisualQualitySettings.Resolutions[resolutionSelector.Value];

            resolutionSelector.DisplayedValue = string.Format("{0}x{1}", selectedResolution.width, selectedResolution.height);

            Profile.VisualQualitySettings.currentScreenWidth = selectedResolution.width;
            Profile.VisualQualitySettings.currentScreenHeight = selectedResolution.height;
            Profile.VisualQualitySettings.Apply();
        }

        /// <summary>
        /// A step of 0 only refreshes the labels from the current state, as LoadPlayerPrefs does. A
        /// non-zero step applies the new level to QualitySettings, including its expensive changes,
        /// and derives atmosphere (on above level 1), anti-aliasing, headlight options and draw
        /// distance from it. The new level is used to index QualitySettings.names directly, so the
        /// step must keep it within range.
        /// </summary>
        public void OnQualityValueChanged(int step = 0)
        {
            currentQualityLevel += step;

            if (step != 0)
            {
                // automatically adjust graphics
                Profile.VisualQualitySettings.currentQualityLevel = currentQualityLevel;
                QualitySettings.SetQualityLevel(currentQualityLevel, true);
                Profile.VisualQualitySettings.atmosphere = currentQualityLevel > 1;

                OnAtmosphereValueChanged(); // apply atmosphere setting
            }

            qualitySelector.DisplayedValue = QualitySettings.names[currentQualityLevel];

            // QualitySettings.vSyncCount used to be an enum with 3 options, one of them being dynamic V-sync.
            // In Unity5 V-sync was changed to int (higher than 0 enables v-sync).
            vSyncToggle.isOn = QualitySettings.vSyncCount > 0;

            if (step != 0)
            {
                // Anti-aliasing follows the level just applied: any non-zero antiAliasing counts
                // as on.
                currentAntialiasLevel = (QualitySettings.antiAliasing > 0) ? 1 : 0;
                OnAntiAliasValueChanged(); // apply anti alias setting
            }

            if (step != 0)
            {
                // With qualityLevels as the highest index, shadows are on for the top two levels,
                // and the optimisation is on for every level except the top one. For example, with
                // six levels (0 to 5), shadows are on at 4 and 5 and the optimisation at 0 to 4.
                // Loaded cars are updated only when a flag actually changes.
                bool oldHeadLightShadows = VFactory.Instance.headLightShadows;
                VFactory.Instance.headLightShadows = currentQualityLevel >= qualityLevels - 1;
                // automatically adjust HeadLightShadow
                if (oldHeadLightShadows != VFactory.Instance.headLightShadows)
                {
                    foreach (KeyValuePair<string, CarLogic> pair in GM.Instance.loadedCars)
                    {
                        pair.Value.ChangeHeadlightShadow();
                    }
                }

                bool oldHeadLightOptim = VFactory.Instance.headLightOptim;
                VFactory.Instance.headLightOptim = currentQualityLevel < qualityLevels;
                // automatically adjust HeadLightOptim
                if (oldHeadLightOptim != VFactory.Instance.headLightOptim)
                {
                    foreach (KeyValuePair<string, CarLogic> pair in GM.Instance.loadedCars)
                    {
                        pair.Value.ChangeHeadlightOptim();
                    }
                }

                // force recalc drawdistance
                Profile.VisualQualitySettings.drawDistance = -1;
                // Reads back the distance CameraManager now reports and pushes it through the
                // draw-distance handler.
                farClippingPlaneSlider.value = CameraManager.Instance.drawDistance;
                drawDistanceLabel.text = CameraManager.Instance.drawDistance.ToString();
                // force redraw cloud
                OnFarClippingValueChanged(CameraManager.Instance.drawDistance);

                CameraManager.Instance.SetVolumeClouds();
            }

            // Raised for every call, including refreshes with a step of 0.
            GM.Instance.Event(GameEventType.GAME, "QualityChanged");
        }

        /// <summary>
        /// Any non-zero step toggles atmosphere. A step of 0 only syncs the selector and its label
        /// with the profile. Either way the post-processing stack is updated.
        /// </summary>
        public void OnAtmosphereValueChanged(int step = 0)
        {
            if (step != 0)
            {
                Profile.VisualQualitySettings.atmosphere = !Profile.VisualQualitySettings.atmosphere;
            }

            atmosphereSelector.Value = (Profile.VisualQualitySettings.atmosphere) ? 1 : 0;

            if (Profile.VisualQualitySettings.atmosphere)
            {
                atmosphereSelector.DisplayedValue = "options.visuals.on".i18n();
            }
            else
            {
                atmosphereSelector.DisplayedValue = "options.visuals.off".i18n();
            }

            CameraManager.Instance.UpdatePostProcessingStack();
        }

        /// <summary>
        /// The level is expected to stay at 0 (off) or 1 (on), since only those two values have
        /// labels. It is saved to the profile and the post-processing stack is updated.
        /// </summary>
        public void OnAntiAliasValueChanged(int step = 0)
        {
            currentAntialiasLevel += step;

            switch (currentAntialiasLevel)
            {
                case 0:
                    antiAliasSelector.DisplayedValue = "options.visuals.off".i18n();
                    break;

                case 1:
                    antiAliasSelector.DisplayedValue = "options.visuals.on".i18n();
                    break;
            }

            Profile.VisualQualitySettings.currentAntialiasLevel = currentAntialiasLevel;
            antiAliasSelector.Value = currentAntialiasLevel;

            CameraManager.Instance.UpdatePostProcessingStack();
        }

        /// <summary>
        /// The label shows the value as CameraManager stores it, not the raw slider value.
        /// </summary>
        public void OnFarClippingValueChanged(float value)
        {
            CameraManager.Instance.drawDistance = value;
            drawDistanceLabel.text = CameraManager.Instance.drawDistance.ToString();
        }

        public void OnCockpitFoVValueChanged(float value)
        {
            CameraManager.Instance.CockpitFoV = value;
            fovLabel.text = CameraManager.Instance.CockpitFoV.ToString();
        }

        /// <summary>
        /// The stored target is rounded, for example 59.6 becomes 60, while the label shows the
        /// slider value unrounded. ResetFPS then applies it.
        /// </summary>
        public void OnFPSValueChanged(float value)
        {
            Profile.Instance.targetFPS = Mathf.RoundToInt(value);
            fpsLabel.text = value.ToString();
            GM.Instance.ResetFPS();
        }

        /// <summary>
        /// The toggle is stored as 1 or 0, and Apply pushes the whole visual settings object.
        /// </summary>
        public void OnVsyncValueChanged()
        {
            // In Unity 5 V-sync was changed to int (higher than 0 enables v-sync).
            Profile.VisualQualitySettings.vSyncToggle = (vSyncToggle.isOn) ? 1 : 0;
            Profile.VisualQualitySettings.Apply();
        }

        public void OnFullcreenValueChanged()
        {
            Profile.VisualQualitySettings.fullscreenToggle = (fullscreenToggle.isOn) ? 1 : 0;
            Profile.VisualQualitySettings.Apply();
        }

        public void OnPerformanceModeValueChanged()
        {
        }

        private void UpdatePerformanceModeLabel()
        {
        }

        /// <summary>
        /// Copies only these three choices. Resolution, atmosphere and fullscreen are written to
        /// the profile by their own handlers.
        /// </summary>
        private void SavePlayerprefs()
        {
            Profile.VisualQualitySettings.currentQualityLevel = currentQualityLevel;
            Profile.VisualQualitySettings.currentAntialiasLevel = currentAntialiasLevel;
            Profile.VisualQualitySettings.vSyncToggle = (vSyncToggle.isOn) ? 1 : 0;
        }

        /// <summary>
        /// Selects the resolution that matches the current screen. Failing that it picks 1920x1080,
        /// and failing that the last entry: with five entries and neither match, index 4.
        /// Afterwards it restores the visual settings, v-sync and quality level, and rebuilds the
        /// controls for the selected controller.
        /// </summary>
        private void LoadPlayerPrefs()
        {
            // get current settings and select it, default to 1080p
            int currentset = -1;
            int default1080 = -1;
            for (int i = 0; i < Profile.VisualQualitySettings.Resolutions.Count; i++)
            {
                Resolution res = Profile.VisualQualitySettings.Resolutions[i];
                if (Screen.width == res.width && Screen.height == res.height)
                {
                    currentset = i;
                }

                if ((res.width == 1920) && (res.height == 1080))
                {
                    default1080 = i;
                }
            }

            if (currentset == -1)
                currentset = (default1080 != -1) ? default1080 : Profile.VisualQualitySettings.Resolutions.Count - 1; // last one in array

            resolutionSelector.Max = Profile.VisualQualitySettings.Resolutions.Count - 1;
            resolutionSelector.Value = Mathf.Clamp(currentset, 0, resolutionSelector.Max);
            OnResolutionValueChanged();

            OnAtmosphereValueChanged();

            currentAntialiasLevel = (Profile.VisualQualitySettings.currentAntialiasLevel > 0) ? 1 : 0;
            OnAntiAliasValueChanged();
            vSyncToggle.isOn = (Profile.VisualQualitySettings.vSyncToggle > 0);
            // V-sync is applied to QualitySettings directly as well as to the toggle.
            QualitySettings.vSyncCount = (vSyncToggle.isOn) ? 1 : 0; // In Unity 5 V-sync was changed to int (higher than 0 enables v-sync).

            // Must be set before any non-zero quality step, because the headlight thresholds in
            // OnQualityValueChanged are derived from it.
            qualityLevels = QualitySettings.names.Length - 1;
            qualitySelector.Max = QualitySettings.names.Length - 1;
            currentQualityLevel = Profile.VisualQualitySettings.currentQualityLevel;
            qualitySelector.Value = Profile.VisualQualitySettings.currentQualityLevel;
            OnQualityValueChanged();

            fullscreenToggle.isOn = (Profile.VisualQualitySettings.fullscreenToggle > 0);

            OnFarClippingValueChanged(CameraManager.Instance.drawDistance);

            PlayerController.CollectControllers();
            // Re-applies the current controller, which reloads every tuning slider and rebuilds
            // the binding rows.
            OnActiveControllerValueChanged(0);

            if (GM.Instance.Player != null)
            {
                autoShifter.isOn = GM.Instance.Player.AutoShifter;
            }
            hShiftMode.isOn = Profile.UseHShift;
        }

        /// <summary>
        /// Puts the controller save data on the system clipboard as Base64 of its UTF-8 bytes.
        /// </summary>
        public void CopyRewiredToClipboard()
        {
            string saveData = PlayerController.CreateSaveData();
            saveData = Convert.ToBase64String(Encoding.UTF8.GetBytes(saveData));
            GUIUtility.systemCopyBuffer = saveData;
        }

        /// <summary>
        /// While a rebind is in Wait or Polling, the back button cancels it: the action's mapping
        /// is deleted and the rows are rebuilt. Only when idle does the button close the menu, by
        /// leaving the focus layer, clearing the hints and raising the Hide event.
        /// </summary>
        private void OnMenuButtonDown()
        {
            if (polling == PollingState.Wait || polling == PollingState.Polling)
            {
                if (pollingRow != null)
                {
                    PlayerController.DeleteAemForAction(pollingRow.name);
                    pollingRow = null;
                }

                polling = PollingState.None;
                OnBindingChanged();

                return;
            }

            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.RemoveHints();

            GM.Instance.Event(GameEventType.UI, "Hide", "Options");
        }

        /// <summary>
        /// Delegates to the current page. The force flag is not used. FAIL is returned when the
        /// page is inactive or cannot find a focus target.
        /// </summary>
        public FindFocusResult FindFocus(bool force)
        {
            OptionsPage page = tabs[currentTab];
            if (page.gameObject.activeSelf && page.FindFocus())
            {
                return FindFocusResult.SUCCESS;
            }

            return FindFocusResult.FAIL;
        }

        public void EnableInteraction()
        {
            foreach (CanvasGroup cg in canvasGroups)
            {
                cg.interactable = true;
            }
        }

        public void DisableInteraction()
        {
            foreach (CanvasGroup cg in canvasGroups)
            {
                cg.interactable = false;
            }
        }

        /// <summary>
        /// GetComponentInParent also checks the button's own object. The button counts as part of
        /// this menu when its nearest canvas group is one of this menu's groups.
        /// </summary>
        public bool HasButton(Button button)
        {
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return (cg != null) && HasCanvasGroup(cg);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            return (cg != null) && HasCanvasGroup(cg);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            foreach (CanvasGroup cgElement in canvasGroups)
            {
                if (cgElement == cg)
                {
                    return true;
                }
            }
            return false;
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
