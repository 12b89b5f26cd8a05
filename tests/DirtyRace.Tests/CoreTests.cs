/*
 * Exercises the game's core services through their shared singletons: profiles saved as
 * profile<n>.sav under the persistent data path, the save switch, DLC lookup through the Steam
 * provider, translations, the title and profile screens, options, popups, menus, the message box,
 * dialogs, focus layers and delayed events. Screens are driven by a simulated Rewired device and
 * by PlayerLoop.Frame, which advances the game by a given time step. Profile.Instance,
 * GM.Instance, I18n.Instance and FocusManager.Instance carry over from test to test. Many tests
 * therefore undo their language, handler, window or save slot changes in finally blocks.
 */
using System.IO;
using JALVIVIK.DirtyRace;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CoreTests
{
    [Fact]
    public void ProfileIsSavedAndReadBackFromItsFileAndCanBeDeleted()
    {
        // The profile is shared by all tests, and saving is switched on here because another test
        // turns it off for its own run.
        Profile profile = Profile.Instance;
        profile.EnableSave = true;
        // Slot 2 has to start empty: a profile2.sav left behind would fail this check before
        // anything is written.
        Assert.False(profile.IsProfileExists(2));
        profile.CreateProfile(2);
        profile.Name = "Ruby";
        // gender is a static field on Profile, yet Save and LoadProfile are expected to carry it
        // through the file like the instance values.
        Profile.gender = Gender.Female;
        profile.GameMode = GameModes.HARD;
        profile.Save();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "profile2.sav")));

        // The values in memory are overwritten before loading, so the assertions below can only
        // pass if LoadProfile reads them back from the file.
        profile.Name = "changed";
        Profile.gender = Gender.Male;
        Assert.True(profile.IsProfileExists(2));
        profile.LoadProfile(2);
        Assert.Equal("Ruby", profile.Name);
        Assert.Equal(Gender.Female, Profile.gender);
        Assert.Equal(GameModes.HARD, profile.GameMode);
        // Loading a slot also records its number in savedIndex.
        Assert.Equal(2, profile.savedIndex);

        // Deleting removes the file, which leaves slot 2 free for the next run.
        profile.Delete(2);
        Assert.False(profile.IsProfileExists(2));
    }

    [Fact]
    public void NothingIsReadOrWrittenWhileSavingIsDisabled()
    {
        Profile profile = Profile.Instance;
        // Saving is switched off here, and the finally block turns it back on even when an
        // assertion fails, because the switch lives on the shared profile.
        profile.EnableSave = false;
        try
        {
            Assert.False(profile.IsProfileExists(4));
            profile.CreateProfile(4);
            profile.Name = "Lucy";
            profile.Save();
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "profile4.sav")));
            // GetInt returns the given default of 7, which shows that Save wrote no version key
            // into the save manager.
            Assert.Equal(7, profile.saveManager.GetInt("version", 7));
        }
        finally
        {
            profile.EnableSave = true;
        }
    }

    [Fact]
    public void NoDlcIsOwnedWhileSteamIsOffline()
    {
        // After Reset the Steam provider lists no DLC. The manager then reports the Turbo content
        // as not purchased, the vision package as not compatible and no drivers, but it still
        // lists the Turbo package's shop items.
        SteamStandIn.Reset();
        Assert.Empty(new DLCProvider_Steam().GetAvailableDLCs());
        Assert.False(DLCManager.Instance.IsPurchased(JALVIVIK.Vehicle.ContentOrigin.Turbo.ToString()));
        Assert.False(DLCManager.Instance.IsCompatible(DLCManager.packageVision));
        Assert.Empty(DLCManager.Instance.GetDrivers());
        Assert.NotEmpty(DLCManager.Instance.GetShopItems(DLCManager.packageTurbo));
    }

    [Fact]
    public void OwnedDlcWithoutItsBundleInstalledIsNotOffered()
    {
        SteamStandIn.Reset();
        // Being online and owning the DLC id is not enough: the provider offers nothing while that
        // DLC's bundle is not installed. Reset in finally clears the owned list for the other
        // tests.
        SteamStandIn.Online = true;
        SteamStandIn.OwnedDlc.Add(111111u);
        try
        {
            Assert.Empty(new DLCProvider_Steam().GetAvailableDLCs());
        }
        finally
        {
            SteamStandIn.Reset();
        }
    }

    [Fact]
    public void TitleScreenLanguageButtonsSwitchTranslationsAndTheProfileKeepsTheChoice()
    {
        // The time scale is set to 1 so the frames below advance game time even if an earlier test
        // left the game paused; the road map, for one, sets it to 0.
        Time.timeScale = 1f;
        // The test starts from AUS, whose language name shows as English.
        Profile.Instance.currentLang = Language.AUS;
        // An EventSystem with the Rewired input module lets the simulated UIVertical and
        // UIHorizontal axes move focus and change the language row.
        GameObject events = new GameObject("EventSystem");
        events.AddComponent<EventSystem>();
        events.AddComponent<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>();
        GameObject start = new GameObject("StartGame");
        start.AddComponent<StartGame>();
        try
        {
            // 90 frames of 1/60 s, 1.5 s of game time, take the start sequence from the logo to
            // the title screen, as the next test also checks.
            Frames(90);
            Text startText = GameObject.Find("/GameTitle/Start/StartButton/StartText").GetComponent<Text>();
            Text langText = GameObject.Find("/GameTitle/Start/Lang/LangText").GetComponent<Text>();
            Assert.Equal("Start", startText.text);
            Assert.Equal("English", langText.text);

            // One step up on the vertical axis moves focus from the start button to the language
            // row.
            Frames(1, "UIVertical=-1");
            Assert.Equal("Lang", FocusManager.Instance.GetFocusedItem().name);
            // Right on the language row goes from AUS to GER. The language name and the start
            // button are translated at once, without another frame.
            Frames(1, "UIHorizontal=1");
            Assert.Equal(Language.GER, Profile.Instance.currentLang);
            Assert.Equal("Deutsch", langText.text);
            Assert.Equal("Spiel starten", startText.text);

            // Two steps left from GER end on ROM. Its name key has no translation, so the label
            // shows the key itself.
            Frames(1, "UIHorizontal=-1");
            Frames(1, "UIHorizontal=-1");
            Assert.Equal(Language.ROM, Profile.Instance.currentLang);
            Assert.Equal("common.language.ROM", langText.text);
        }
        finally
        {
            // DestroyImmediate removes the objects before the next test starts. The title window
            // is hidden, and both the translator and the profile go back to AUS. One frame then
            // lets the changes settle.
            Object.DestroyImmediate(start);
            Object.DestroyImmediate(events);
            GM.Instance.HideWindow("GameTitle");
            I18n.Instance.SetLang(Language.AUS);
            Profile.Instance.currentLang = Language.AUS;
            PlayerLoop.Frame(0f);
        }
    }

    /// <summary>
    /// Applies one input, then runs count frames of 1/60 s each. Text of the form Axis=value sets
    /// that axis, parsed with the invariant culture so a decimal point reads the same under a
    /// culture with a decimal comma. Any other text presses the button of that name. The device is
    /// stepped after every game frame.
    /// </summary>
    static void Frames(int count, string press = null)
    {
        if (press != null && press.Contains('='))
            Rewired.Device.SetAxis(press.Split('=')[0], float.Parse(press.Split('=')[1], System.Globalization.CultureInfo.InvariantCulture));
        else if (press != null) Rewired.Device.Press(press);
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.Frame(1f / 60f);
            Rewired.Device.NextFrame();
        }
    }

    [Fact]
    public void StartGoesFromLogoThroughTitleProfileAndPostcardToRedland()
    {
        Time.timeScale = 1f;
        GameObject events = new GameObject("EventSystem");
        events.AddComponent<EventSystem>();
        events.AddComponent<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>();
        GameObject start = new GameObject("StartGame");
        start.AddComponent<StartGame>();

        // StartGame shows the logo window as soon as it is added, before any frame has run.
        Assert.Equal("GameLogo", GM.Instance.GetCurrentWindowName());
        Frames(90);
        Assert.Equal("GameTitle", GM.Instance.GetCurrentWindowName());
        Assert.Equal("StartButton", FocusManager.Instance.GetFocusedItem().name);

        // Submit on the focused start button opens the profile screen. Two frames let the press
        // register and the window change.
        Frames(2, "UISubmit");
        Assert.Equal("GameProfile", GM.Instance.GetCurrentWindowName());
        CardPlayer card = Object.FindObjectOfType<CardPlayer>();
        // The name is written straight into the input field. One frame later focus moves to
        // AnswerB, and submitting it creates and saves the profile under the current index.
        card.nameInput.text = "Keith";
        Frames(1);
        Assert.True(FocusManager.Instance.SetFocus("AnswerB"));
        Frames(2, "UISubmit");
        Assert.Equal("Keith", Profile.Instance.Name);
        Assert.True(Profile.Instance.IsProfileExists(Profile.Instance.Index));

        Assert.Equal("GameIntro", GM.Instance.GetCurrentWindowName());
        GameObject postcardButton = GameObject.Find("/GameIntro/Button");
        // The postcard's button does not exist yet. After 150 frames, 2.5 s, it exists and has
        // focus.
        Assert.Null(postcardButton);
        Frames(150);
        Assert.Equal("Button", FocusManager.Instance.GetFocusedItem().name);
        // Submitting the postcard starts the move to Redland, and the 40 frames give that scene
        // time to become active.
        Frames(40, "UISubmit");
        try
        {
            Assert.Equal("Redland", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(PlayerController.State.PASSENGER, GM.Instance.gameController.player.state); // in the arrival taxi
            Assert.Equal("ArriveMission", MissionControl.Instance.MissionName);
        }
        finally
        {
            // Called in finally, so it runs even when an assertion above fails.
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void ProfileScreenPicksAProfileAndDeletesItAfterAskingFirst()
    {
        // Texts are checked in English, so the language is set first.
        I18n.Instance.SetLang(Language.AUS);
        Profile profile = Profile.Instance;
        profile.IsProfileExists(1);
        profile.CreateProfile(1);
        profile.Name = "Hunter";
        profile.Save();
        GameObject events = new GameObject("EventSystem");
        events.AddComponent<EventSystem>();
        // The profile screen is opened directly through GM, not through the title screen. The
        // frame below fills in its slot names.
        GameProfile screen = GM.Instance.ShowWindow("GameProfile").GetComponent<GameProfile>();
        try
        {
            PlayerLoop.Frame(0f);
            Assert.Equal("Hunter", screen.profile1.text);
            Assert.Equal("Load", screen.textB.text);

            // next_tab moves to slot 2, which is empty: its main button reads Create and the
            // delete answer is disabled. prev_tab returns to slot 1 and enables it again.
            GM.Instance.Event(GameEventType.UI, "next_tab");
            Assert.Equal(2, profile.Index);
            Assert.Equal("Create", screen.textB.text);
            Assert.False(screen.answerA.interactable);
            GM.Instance.Event(GameEventType.UI, "prev_tab");
            Assert.Equal(1, profile.Index);
            Assert.True(screen.answerA.interactable);

            // AnswerA on a filled slot does not delete at once. It opens a popup whose second
            // answer confirms, and a frame later the slot reads Empty and its file is gone.
            GM.Instance.Event(GameEventType.UI, "Profile", "AnswerA");
            Popup popup = Object.FindObjectOfType<Popup>();
            Assert.Equal("Do you really want to delete this profile?", popup.text.text);
            popup.OnAnswer2Click();
            PlayerLoop.Frame(0f);
            Assert.False(profile.IsProfileExists(1));
            Assert.Equal("Empty", screen.profile1.text);
        }
        finally
        {
            GM.Instance.HideWindow("GameProfile");
            GM.Instance.DestroyUI("PlayerInfo");
            Object.DestroyImmediate(events);
            PlayerLoop.Frame(0f);
        }
    }

    [Fact]
    public void OptionsApplyTheSettingsTheyChangeAndTheProfileKeepsThem()
    {
        Time.timeScale = 1f;
        Profile profile = Profile.Instance;
        Assert.False(profile.IsProfileExists(3));
        profile.CreateProfile(3);
        profile.Name = "Zara";
        GameObject player = new GameObject("Player");
        player.AddComponent<PlayerController>();
        try
        {
            GM.Instance.Event(GameEventType.UI, "Show", "Options");
            Options options = Object.FindObjectOfType<Options>();
            Assert.NotNull(options);
            // The quality level is read first so the check is relative: pressing Plus once moves,
            // for example, level 2 to 3.
            int quality = Profile.VisualQualitySettings.currentQualityLevel;

            // Setting a Slider's value fires its onValueChanged listeners at once, so the volume
            // reaches AudioManager without a frame.
            options.volumeSlider.value = 0.3f;
            Assert.Equal(0.3f, AudioManager.Instance.Volume);
            options.qualitySelector.transform.Find("Plus").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(quality + 1, QualitySettings.GetQualityLevel());

            // close removes the options window after one frame.
            GM.Instance.Event(GameEventType.UI, "close");
            PlayerLoop.Frame(0f);
            Assert.Null(Object.FindObjectOfType<Options>());

            // After saving, the live volume is set back to 1, so the 0.3 seen after LoadProfile
            // can only come from slot 3's file.
            profile.Save();
            AudioManager.Instance.Volume = 1f;
            profile.LoadProfile(3);
            Assert.Equal(0.3f, Profile.volume);
            Assert.Equal(quality + 1, Profile.VisualQualitySettings.currentQualityLevel);
        }
        finally
        {
            Object.DestroyImmediate(player);
            // Slot 3 is deleted even after a failure, because the decimal-mark test also needs it
            // empty.
            profile.Delete(3);
        }
    }

    [Fact]
    public void KeysTheCodeNamesShowTheirTextsInEnglishAndGerman()
    {
        GameObject player = new GameObject("Player");
        player.AddComponent<PlayerController>();
        try
        {
            // Each check runs in English and then in German, with the options window opened and
            // closed again for each language.
            foreach (Language lang in new[] { Language.AUS, Language.GER })
            {
                I18n.Instance.SetLang(lang);
                GM.Instance.Event(GameEventType.UI, "Show", "Options");
                Text[] texts = Object.FindObjectOfType<Options>().GetComponentsInChildren<Text>();
                Assert.Contains(texts, t => t.name == "Text_Key");
                // A text still starting with options. would be a key shown without its
                // translation.
                Assert.DoesNotContain(texts, t => t.text.StartsWith("options."));
                GM.Instance.Event(GameEventType.UI, "close");
                PlayerLoop.Frame(0f);
                // i18n returns an unknown key unchanged, so a result that differs from the key
                // proves the key has a text in the current language.
                foreach (string key in new[] { "message.nobalance", "common.store.dlcrequired", "race.Imalona.name", "vcomp.name.Turbo" })
                    Assert.NotEqual(key, key.i18n());
                // A person's address also goes through the translations: for this NPC the raw
                // drivers key must not come back.
                Assert.NotEqual("drivers.ethan.address", new Person(PersonType.NPC, "ethan").Address);
            }
        }
        finally
        {
            Object.DestroyImmediate(player);
            I18n.Instance.SetLang(Language.AUS);
        }
    }

    [Fact]
    public void PopupAsksThroughGmAndItsAnswersComeBackAsUiEvents()
    {
        string answer = null;
        // The handler keeps the data of the UI event named after the popup's text key, which is
        // how the popup reports its answer.
        GM.GameEvent handler = (name, data) => { if (name == "common.delete_profile.text") answer = data; };
        GM.OnUIEvent += handler;
        try
        {
            I18n.Instance.SetLang(Language.AUS);
            GM.Instance.ShowPopup("common.delete_profile.title", "common.delete_profile.text", "common.delete_profile.no", "common.delete_profile.yes");
            Popup popup = Object.FindObjectOfType<Popup>();
            // The buttons show translated texts, but a click reports the answer's key, not Yes.
            Assert.Equal("Yes", popup.answer2.text);
            popup.OnAnswer2Click();
            Assert.Equal("common.delete_profile.yes", answer);
            PlayerLoop.Frame(0f);
            // The popup is gone one frame after the answer.
            Assert.Null(Object.FindObjectOfType<Popup>());

            // With a single answer the second button is hidden, and popup_close reports MenuButton
            // as the answer.
            GM.Instance.ShowPopupLocalized("", "common.delete_profile.text", "OK");
            popup = Object.FindObjectOfType<Popup>();
            Assert.False(popup.answer2_object.activeSelf);
            GM.Instance.Event(GameEventType.UI, "popup_close");
            Assert.Equal("MenuButton", answer);
            PlayerLoop.Frame(0f);
            Assert.Null(Object.FindObjectOfType<Popup>());
        }
        finally
        {
            GM.OnUIEvent -= handler;
        }
    }

    [Fact]
    public void HelpAboutAndLegalOpenAndCloseThroughUiEvents()
    {
        GameObject player = new GameObject("Player");
        player.AddComponent<PlayerController>();
        I18n.Instance.SetLang(Language.AUS);
        // MenuRefCount is compared with its starting value, so the check holds whatever that was:
        // Help adds one and closing it takes it back.
        int menus = GM.Instance.MenuRefCount;
        try
        {
            GM.Instance.Event(GameEventType.UI, "Show", "Help");
            Assert.Equal("Help", GM.Instance.GetCurrentWindowName());
            Assert.Equal(menus + 1, GM.Instance.MenuRefCount);
            GM.Instance.Event(GameEventType.UI, "help_close");
            PlayerLoop.Frame(0f);
            Assert.Null(GM.Instance.GetCurrentWindowName());
            Assert.Equal(menus, GM.Instance.MenuRefCount);

            GM.Instance.Event(GameEventType.UI, "Show", "About");
            PlayerLoop.Frame(0f);
            About about = Object.FindObjectOfType<About>();
            // About shows the application's version and the credits line.
            Assert.Equal(Application.version, about.versionNumber.text);
            Assert.Equal("Dirty Race by JALVIVIK.", about.credits.text);
            // about_legal replaces About with the Legal window, and legal_close leaves no window
            // open.
            GM.Instance.Event(GameEventType.UI, "about_legal");
            PlayerLoop.Frame(0f);
            Assert.Equal("Legal", GM.Instance.GetCurrentWindowName());
            Assert.Null(Object.FindObjectOfType<About>());
            GM.Instance.Event(GameEventType.UI, "legal_close");
            PlayerLoop.Frame(0f);
            Assert.Null(GM.Instance.GetCurrentWindowName());
        }
        finally
        {
            Object.DestroyImmediate(player);
        }
    }

    [Fact]
    public void MessagesShowOneAfterAnotherInTheMessageBox()
    {
        I18n.Instance.SetLang(Language.AUS);
        // The text of the drive message box stays inactive until a message arrives.
        GM.Instance.SetMessageBox("MessageBoxDrive");
        Text text = GameObject.Find("/MessageBoxDrive").GetComponentInChildren<Text>(true);
        Assert.False(text.gameObject.activeSelf);

        // Two messages are queued at once. After one frame the first is shown, and a frame later
        // it is still shown, so the second waits its turn.
        GM.Instance.Message("common.start.ok");
        GM.Instance.Message("common.gameprofile.empty");
        PlayerLoop.Frame(0f);
        Assert.True(text.gameObject.activeSelf);
        Assert.Equal("OK", text.text);
        PlayerLoop.Frame(0f);
        Assert.Equal("OK", text.text);
    }

    [Fact]
    public void DialogAnswersComeBackAsUiEventsAndCloseTheDialog()
    {
        I18n.Instance.SetLang(Language.AUS);
        GameObject player = new GameObject("Player");
        GameObject controller = new GameObject("GameController");
        // The controller's object is inactive before GameController is added and is never
        // activated, so Unity calls neither its Awake nor its Start.
        controller.SetActive(false);
        GM.Instance.gameController = controller.AddComponent<GameController>();
        GM.Instance.gameController.player = player.AddComponent<PlayerController>();
        GameObject ui = new GameObject("UI");
        ui.AddComponent<EventSystem>();
        // The dialog box is built by hand. It starts inactive with a CanvasGroup, a message text,
        // a speaker text and a single answer button whose click calls OnAction(1).
        DialogBox box = Child(ui, "DialogBox", false).AddComponent<DialogBox>();
        box.gameObject.AddComponent<CanvasGroup>();
        box.msgText = Child(box.gameObject, "Message", true).AddComponent<Text>();
        box.speakerText = Child(box.gameObject, "Speaker", true).AddComponent<Text>();
        Button answer = Child(box.gameObject, "Answer", true).AddComponent<Button>();
        Child(answer.gameObject, "Label", true).AddComponent<Text>();
        answer.onClick.AddListener(() => box.OnAction(1));
        box.actions = new[] { answer };
        DialogManager dialogs = ui.AddComponent<DialogManager>();
        dialogs.dialogBox = box;
        dialogs.speechBubble = Child(ui, "SpeechBubble", false).AddComponent<SpeechBubble>();
        string answered = null;
        GM.GameEvent handler = (name, data) => { if (name == "mission_accept") answered = data; };
        GM.OnUIEvent += handler;
        try
        {
            // The data is comma separated: the speaker, the message, the key of the answer's label
            // and the event name the answer comes back under. common.start.ok appears on the
            // button as OK.
            GM.Instance.Event(GameEventType.UI, "Mission", "charlie,Ready to go?,common.start.ok,mission_accept");
            PlayerLoop.Frame(0f);
            Assert.True(box.gameObject.activeSelf);
            Assert.Equal("Ready to go?", box.msgText.text);
            Assert.Equal("OK", answer.GetComponentInChildren<Text>().text);
            // The opened dialog gives focus to its answer.
            Assert.Same(answer.gameObject, FocusManager.Instance.GetFocusedItem());

            // Submitting through ExecuteEvents acts like a controller press on the button and runs
            // its onClick. The answer's number 1 comes back as the data of mission_accept, and the
            // box closes.
            ExecuteEvents.Execute(answer.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            Assert.Equal("1", answered);
            Assert.False(box.gameObject.activeSelf);
        }
        finally
        {
            GM.OnUIEvent -= handler;
            GM.Instance.gameController = null;
            Object.DestroyImmediate(ui);
            Object.DestroyImmediate(player);
            Object.DestroyImmediate(controller);
        }
    }

    static GameObject Child(GameObject parent, string name, bool active)
    {
        GameObject child = new GameObject(name);
        child.SetActive(active);
        child.transform.SetParent(parent.transform);
        return child;
    }

    [Fact]
    public void TranslationsFollowTheLanguageAndUnknownKeysStayAsTheyAre()
    {
        I18n.Instance.SetLang(Language.GER);
        // The i18n extension and Get both read the language last set by SetLang.
        Assert.Equal("Deutsch", "common.language.GER".i18n());
        Assert.Equal("Leer", I18n.Instance.Get("common.gameprofile.empty"));
        I18n.Instance.SetLang(Language.AUS);
        Assert.Equal("German", "common.language.GER".i18n());
        // A key with no text comes back unchanged.
        Assert.Equal("no.such.key", "no.such.key".i18n());
        // Keys lists the keys under the common prefix, with language among them.
        Assert.Contains("language", I18n.Instance.Keys("common"));
    }

    [Fact]
    public void FocusLayersLetOnlyTheTopScreenInteractAndGiveFocusBack()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        DropdownCanvasLayer lower = Screen("Lower");
        DropdownCanvasLayer upper = Screen("Upper");
        FocusManager focus = FocusManager.Instance;
        // Cleanup clears layers left by earlier tests, so the two registered here are the only
        // ones.
        focus.Cleanup();

        focus.RegisterCanvasGroupLayer(lower, lower.gameObject);
        // Registering the first layer and calling FindFocus selects its toggle, the only
        // selectable in it.
        Assert.Equal(FindFocusResult.SUCCESS, focus.FindFocus(lower));
        GameObject lowerToggle = focus.GetFocusedItem();
        Assert.True(focus.GameObjectIsOnActiveLayer(lowerToggle));

        // A second layer goes on top. Only its CanvasGroup stays interactable, and the lower
        // toggle no longer counts as being on the active layer.
        focus.RegisterCanvasGroupLayer(upper, upper.gameObject);
        Assert.False(lower.GetComponent<CanvasGroup>().interactable);
        Assert.True(upper.GetComponent<CanvasGroup>().interactable);
        Assert.False(focus.IsIFocusHandlerOnActiveLayer(lower));
        Assert.False(focus.GameObjectIsOnActiveLayer(lowerToggle));
        Assert.True(focus.SetFocus("UpperToggle"));

        // Removing the top layer makes the lower one interactable again and gives focus back to
        // the toggle it had before. The upper toggle can no longer be focused.
        focus.UnregisterActiveCanvasGroupLayer(upper, upper.gameObject);
        Assert.True(lower.GetComponent<CanvasGroup>().interactable);
        Assert.Same(lowerToggle, focus.GetFocusedItem());
        Assert.False(focus.SetFocus("UpperToggle"));
        focus.Cleanup();
    }

    /// <summary>
    /// Builds a layer: an object with a CanvasGroup and one Toggle child named after it plus
    /// Toggle, such as LowerToggle.
    /// </summary>
    static DropdownCanvasLayer Screen(string name)
    {
        GameObject screen = new GameObject(name);
        screen.AddComponent<CanvasGroup>();
        GameObject toggle = new GameObject(name + "Toggle");
        toggle.transform.SetParent(screen.transform);
        toggle.AddComponent<Toggle>();
        return screen.AddComponent<DropdownCanvasLayer>();
    }

    [Fact]
    public void DelayedGameEventsArriveWhenTheirTimeHasCome()
    {
        string received = null;
        GM.GameEvent handler = (name, data) => { if (name == "Ping") received = data; };
        GM.OnRaceEvent += handler;
        try
        {
            // The event is sent with a delay of 1 s. 0.5 s of updates is not enough; after another
            // 0.6 s, 1.1 s in all, the handler receives its data.
            GM.Instance.Event(GameEventType.RACE, "Ping", "later", 1f);
            GM.Instance.Update(0.5f);
            Assert.Null(received);
            GM.Instance.Update(0.6f);
            Assert.Equal("later", received);
        }
        finally
        {
            GM.OnRaceEvent -= handler;
        }
    }

    [Fact]
    public void CompletedMissionsAreReadBackWhenTheProfileWasSavedWithACommaAsTheDecimalMark()
    {
        Profile profile = Profile.Instance;
        profile.EnableSave = true;
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // Under de-DE, 2.5 formats as 2,5 by default. The mission's lastEnd is expected to read
        // back as 2.5 all the same.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Assert.False(profile.IsProfileExists(3));
            profile.CreateProfile(3);
            profile.Name = "Kai";
            MissionControl.Instance.completedMissions["MotelMission"] = new Mission.SaveData(1, 0, 0, 0, 1.5f, 2.5f, Mission.Result.COMPLETED);
            profile.Save();
            profile.LoadProfile(3);
            Assert.Equal(2.5, MissionControl.Instance.completedMissions["MotelMission"].lastEnd);
        }
        finally
        {
            // The culture and slot 3 are restored even when an assertion fails.
            System.Globalization.CultureInfo.CurrentCulture = culture;
            profile.Delete(3);
        }
    }
}
