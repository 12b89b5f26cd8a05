/*
 * Runs the game through its profile screen and menus with scripted frames and simulated key
 * presses, checking where a saved profile lands and how windows, time scale and game modes
 * respond. Each test writes slot 3 with SaveProfile, loads it with LoadOnProfileScreen, and calls
 * Leave in a finally block so the scene, the slot and the queued game events are reset for the
 * next test. Frames is the only clock: each frame advances the player loop by a fixed 1/60 s and
 * the input device by one frame, with an optional key pressed before the first one. Click presses
 * a UI button found by its scene path and then runs one frame.
 */
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class RedlandTests
{
    /// <summary>A profile saved in slot 3 as the game keeps it after the missions given were done.</summary>
    internal static void SaveProfile(string name, double balance, params string[] missionsDone) => SaveProfile(name, balance, null, missionsDone);

    /// <summary>The same, with the player's car of that model as the active one.</summary>
    internal static void SaveProfile(string name, double balance, string car, string[] missionsDone)
    {
        Profile profile = Profile.Instance;
        profile.EnableSave = true;
        profile.IsProfileExists(3);
        profile.CreateProfile(3);
        profile.Name = name;
        Profile.balance = balance;
        if (car != null) GM.Instance.Player.SetActiveCar(car);
        MissionControl.Instance.completedMissions.Clear();
        foreach (string mission in missionsDone)
            MissionControl.Instance.completedMissions[mission] = new Mission.SaveData();
        profile.Save();
        // The balance and finished missions are cleared in memory after the save, so the values
        // checked after loading must come back from the slot.
        Profile.balance = 0;
        GM.Instance.Player.RemoveCar("");
        MissionControl.Instance.completedMissions.Clear();
    }

    /// <summary>Picks the profile of slot 3 on the profile screen and loads it: the game goes on to Redland.</summary>
    internal static void LoadOnProfileScreen()
    {
        // Time is set running again first, since an open main menu holds the time scale at 0, as
        // the menu test asserts.
        Time.timeScale = 1f;
        GM.Instance.ShowWindow("GameProfile");
        Frames(1);
        GM.Instance.Event(GameEventType.UI, "SelectProfile", "3");
        GM.Instance.Event(GameEventType.UI, "Profile", "AnswerB");
        // Forty frames give 40/60, about 0.67 s of game time, for the load to finish before the
        // active scene's name is checked.
        Frames(40);
        Assert.Equal("Redland", SceneManager.GetActiveScene().name);
    }

    /// <summary>Leaves Redland for an empty scene and deletes the profile of slot 3: the next test starts as the game does.
    /// The game events still waiting are dropped (a mission's dialog asked for a second later would come up in the next test).</summary>
    internal static void Leave()
    {
        // The quit test turns play off, so it is restored here, together with saving, before any
        // game state is torn down.
        Application.isPlaying = true;
        Profile.Instance.EnableSave = true;
        MissionControl.Instance.Reset();
        MissionControl.Instance.MissionName = "";
        MissionControl.Instance.MissionData = null;
        GM.Instance.HideWindow();
        GM.Instance.HidePopup();
        // The active mode is exited while the controller still exists; only then is the controller
        // dropped and the travel mode set back to DRIVE.
        GM.Instance.gameController?.ActiveGameExit(GM.Instance.gameController.ActiveMode);
        SceneManager.LoadScene("Test");
        GM.Instance.gameController = null;
        GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
        FocusManager.Instance.Cleanup();
        Frames(1);
        GM.Instance.Play();
        if (Profile.Instance.IsProfileExists(3)) Profile.Instance.Delete(3);
        // After the stored selection is reset, GM's private event list is reached by reflection
        // and emptied; if that field were renamed, GetField would return null and the cast would
        // throw.
        Profile.Instance.saveManager.SetGlobalInt("selectedIndex", 1);
        ((System.Collections.IList)typeof(GM).GetField("eventList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GM.Instance)).Clear();
    }

    internal static void Frames(int count, string press = null)
    {
        // The key is pressed once before the loop, so it is down from the first frame; Frames(3,
        // "Menu") opens the main menu, and Frames(2, "Menu") with a window open closes it, as the
        // menu test shows.
        if (press != null) Rewired.Device.Press(press);
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.Frame(1f / 60f);
            Rewired.Device.NextFrame();
        }
    }

    static void Click(string path)
    {
        // The path is absolute, as in /MainMenu/Quit; a missing object or button throws
        // NullReferenceException rather than failing an assertion.
        GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
        Frames(1);
    }

    [Fact]
    public void SavedProfileGoesStraightToRedlandWithItsMoneyAndTheModeItsMissionsLeadTo()
    {
        // With a car and only the first two missions done, the profile comes back in garage mode,
        // with the car parked within 1 unit of the garage's car position.
        SaveProfile("Ruby", 1234, "Wanja_SE_4x4", new[] { "ArriveMission", "MotelMission" });
        try
        {
            LoadOnProfileScreen();
            Assert.Equal("Ruby", Profile.Instance.Name);
            Assert.Equal(1234, GM.Instance.Player.Balance);
            Assert.Equal("Wanja_SE_4x4", GM.Instance.Player.car.Name);
            Assert.True(Vector3.Distance(GM.Instance.gameController.garageMode.carPosition.position, GM.Instance.Player.car.transform.position) < 1f);
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(PlayerController.State.GARAGE, GM.Instance.gameController.player.state);
            Assert.True(GM.Instance.gameController.garageMode.gameObject.activeSelf);
            Assert.False(GM.Instance.gameController.driveMode.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void MainMenuOpensWithTheMenuActionAndItsEntriesOpenTheirWindowsAndQuit()
    {
        SaveProfile("Kai", 500, "ArriveMission", "MotelMission");
        try
        {
            LoadOnProfileScreen();
            // The time scale is 0 while the main menu is up, and it is back at 1 once the loop has
            // closed its last window.
            foreach ((string entry, string window) in new[] { ("Options", "Options"), ("Help", "Help"), ("About", "About"), ("Store", "Store") })
            {
                Frames(3, "Menu");
                Assert.Equal("MainMenu", GM.Instance.GetCurrentWindowName());
                Assert.Equal(0f, Time.timeScale);
                Click("/MainMenu/" + entry);
                Assert.Equal(window, GM.Instance.GetCurrentWindowName());
                Frames(2, "Menu");
                Assert.Null(GM.Instance.GetCurrentWindowName());
            }
            Assert.Equal(1f, Time.timeScale);

            Frames(1, "Menu");
            Click("/MainMenu/Close");
            Assert.Null(GM.Instance.GetCurrentWindowName());

            // The first answer of the quit popup keeps the game playing; the second shows the quit
            // overlay and stops play, which Leave undoes.
            Frames(1, "Menu");
            Click("/MainMenu/Quit");
            Click("/Popup/Answer1");
            Assert.True(Application.isPlaying);
            Click("/MainMenu/Quit");
            Click("/Popup/Answer2");
            Assert.NotNull(GameObject.Find("/QuitOverlay"));
            Assert.False(Application.isPlaying);
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void PageKeysTurnTheProfileSlotsAndTheOptionsPages()
    {
        SaveProfile("Kai", 500, "ArriveMission", "MotelMission");
        try
        {
            // One page-next press on the profile screen moves the selection to index 1; the window
            // and player info are then taken down so that LoadOnProfileScreen shows the screen
            // afresh.
            GM.Instance.ShowWindow("GameProfile");
            Frames(1);
            Frames(1, "UIPageNext");
            Assert.Equal(1, Profile.Instance.Index);
            GM.Instance.HideWindow("GameProfile");
            GM.Instance.DestroyUI("PlayerInfo");
            Frames(1);
            LoadOnProfileScreen();
            Frames(3, "Menu");
            Click("/MainMenu/Options");
            Options options = Object.FindObjectOfType<Options>();
            // Two page-next presses, each held for two frames, end on the third tab, and one
            // page-prev returns to the second.
            Frames(2, "UIPageNext");
            Frames(2, "UIPageNext");
            Assert.True(options.tabs[2].gameObject.activeSelf);
            Frames(2, "UIPagePrev");
            Assert.True(options.tabs[1].gameObject.activeSelf);
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void AboutAndHelpTakeTheKeysTheirHintsName()
    {
        SaveProfile("Kai", 500, "ArriveMission", "MotelMission");
        try
        {
            LoadOnProfileScreen();
            Frames(3, "Menu");
            Click("/MainMenu/About");
            Frames(2, "UISubmitSecondary");
            Assert.Equal("Legal", GM.Instance.GetCurrentWindowName());
            Frames(2, "UICancel");
            Assert.Null(GM.Instance.GetCurrentWindowName());
            foreach (string window in new[] { "About", "Help" })
            {
                Frames(3, "Menu");
                Click("/MainMenu/" + window);
                Frames(2, "UICancel");
                Assert.Null(GM.Instance.GetCurrentWindowName());
            }
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void GameEventsSwitchTheModeAndThePlayerFollows()
    {
        // With the first race also done and no car, the profile starts in drive mode with the
        // player walking.
        SaveProfile("Zara", 0, "ArriveMission", "MotelMission", "FirstRaceMission");
        try
        {
            LoadOnProfileScreen();
            GameController game = GM.Instance.gameController;
            Assert.Equal(GameController.Mode.DRIVE, game.ActiveMode);
            Assert.Equal(PlayerController.State.WALK, game.player.state);
            Assert.NotNull(GM.Instance.Player.Avatar);

            // After each event and two frames, both the mode and the player state must have
            // switched, and Assert.Single checks that exactly one of the five mode objects is
            // active.
            foreach ((string gameEvent, GameController.Mode mode, PlayerController.State state, Game active) in new (string, GameController.Mode, PlayerController.State, Game)[] {
                ("Garage", GameController.Mode.GARAGE, PlayerController.State.GARAGE, game.garageMode),
                ("Parking", GameController.Mode.PARKING, PlayerController.State.PARKING, game.parkingMode),
                ("HomeMode", GameController.Mode.HOME, PlayerController.State.HOME, game.homeMode),
                ("Drive", GameController.Mode.DRIVE, PlayerController.State.WALK, game.driveMode) })
            {
                GM.Instance.Event(GameEventType.GAME, gameEvent);
                Frames(2);
                Assert.Equal(mode, game.ActiveMode);
                Assert.Equal(state, game.player.state);
                Assert.True(active.Active && active.gameObject.activeSelf);
                Assert.Single(new Game[] { game.garageMode, game.driveMode, game.parkingMode, game.homeMode, game.shopMode }, g => g.gameObject.activeSelf);
            }

            // A shop that is not in the scene does not open.
            GM.Instance.Event(GameEventType.GAME, "ShopMode", "no_such_shop");
            Assert.Equal(GameController.Mode.DRIVE, game.ActiveMode);
        }
        finally
        {
            Leave();
        }
    }
}
