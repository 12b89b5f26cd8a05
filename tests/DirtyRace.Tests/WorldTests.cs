/*
 * Loads the game world from the profile screen on prepared profiles. The tests check cameras, time
 * of day, home mode, the minimap, photo mode, and what the world shows and plays by mode and
 * place. Each test saves a profile through RedlandTests.SaveProfile or SaveAt, loads it, and
 * advances frames with optional button presses or held axes. Each leaves through
 * RedlandTests.Leave in finally. The camera's turn is measured as its yaw difference from the car,
 * rounded to whole degrees. Game time is stored in units of GM.OneHour, counted from the clock's 8
 * o'clock.
 */
using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

public class WorldTests
{
    static void Frames(int count, string press = null) => RedlandTests.Frames(count, press);

    /// <summary>Frames with an axis held, as a player holds a stick or key.</summary>
    static void Hold(string axis, int count)
    {
        for (int i = 0; i < count; i++)
        {
            // The axis is set again before every frame, so it counts as held for the whole run.
            Rewired.Device.SetAxis(axis, 1f);
            Frames(1);
        }
    }

    /// <summary>How far the camera is turned from the way the car faces, in whole degrees.</summary>
    static float Turned(Transform camera, Transform car) => Mathf.Round(Mathf.Abs(Mathf.DeltaAngle(car.eulerAngles.y, camera.eulerAngles.y)));

    [Fact]
    public void InTheCarDriveCameraSwitchesTheCarCamerasAndTheLookActionsTurnTheView()
    {
        // A profile with the 4x4 car and the opening missions done, so the game starts in the
        // cockpit camera.
        RedlandTests.SaveProfile("Cam", 500, "Wanja_SE_4x4", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        try
        {
            RedlandTests.LoadOnProfileScreen();
            CameraManager cm = CameraManager.Instance;
            Transform car = GM.Instance.Player.car.transform;
            Frames(5);
            Assert.Equal("Cockpit", cm.ActiveCamera.name);
            Assert.True(cm.ActiveCamera.gameObject.activeSelf);
            Assert.Equal(0f, Turned(cm.ActiveCamera.transform, car));
            // Holding LookBack for four frames turns the view 180 degrees from the car's heading.
            Hold("LookBack", 4);
            Assert.Equal(180f, Turned(cm.ActiveCamera.transform, car));

            // Each DriveCamera press, followed by three frames, steps Cockpit to External and then
            // to Hood.
            Frames(3, "DriveCamera");
            Assert.Equal("External", cm.ActiveCamera.name);
            Frames(3, "DriveCamera");
            Assert.Equal("Hood", cm.ActiveCamera.name);
            // The hood view is then the only camera in the set, and the choice is stored in
            // Profile.driveCamera.
            Assert.Single(cm.Cameras);
            Assert.Equal("Hood", Profile.driveCamera);
            // LookLeft turns the view 90 degrees; four frames without it bring the view straight
            // again.
            Hold("LookLeft", 4);
            Assert.Equal(90f, Turned(cm.ActiveCamera.transform, car));
            Frames(4);
            Assert.Equal(0f, Turned(cm.ActiveCamera.transform, car));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void OnFootTheWalkCameraFollowsThePlayer()
    {
        // No car model is passed here, and the game is expected to start in the walk camera.
        RedlandTests.SaveProfile("Walker", 500, "ArriveMission", "MotelMission", "FirstRaceMission");
        try
        {
            RedlandTests.LoadOnProfileScreen();
            Frames(3);
            Camera walk = CameraManager.Instance.ActiveCamera;
            Assert.Equal("Walk", walk.name);
            Assert.Equal(CameraManager.CMMode.Walk, CameraManager.Instance.Cmmode);
            Driver player = GM.Instance.Player;
            // The avatar is placed at (100, 0, 50) facing +x. After 120 frames the walk camera
            // must be 4 m behind it on the ground plane, within 0.5 m, and 2 m above it to one
            // decimal.
            player.SetAvatarPosition(new Vector3(100f, 0f, 50f), Quaternion.Euler(0f, 90f, 0f));
            Frames(120);
            Transform avatar = player.Avatar.character.transform;
            Vector3 behind = avatar.position - avatar.forward * 4f;
            Assert.True(Vector3.Distance(new Vector3(behind.x, 0f, behind.z), new Vector3(walk.transform.position.x, 0f, walk.transform.position.z)) < 0.5f);
            Assert.Equal(avatar.position.y + 2f, walk.transform.position.y, 1);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheArrivalOpensWithTheCameraFlyingAlongItsBezierCurveToTheTaxi()
    {
        // Game time is set before the save. This profile has no completed missions, and the test
        // waits up to 300 frames for the cut scene.
        Profile.time = GM.OneHour * 8;
        RedlandTests.SaveProfile("Flyer", 100);
        try
        {
            RedlandTests.LoadOnProfileScreen();
            CameraManager cm = CameraManager.Instance;
            for (int i = 0; i < 300 && cm.Cmmode != CameraManager.CMMode.CutScene; i++) Frames(1);
            Assert.Equal("CutScene", cm.ActiveCamera.name);
            BezierFlyCameraController fly = (BezierFlyCameraController)cm.ActiveCamera.GetComponent<CutSceneCam>().cutSceneCameraController;
            Assert.Equal("FlyAirport", fly.name);
            // The ends of the fly route, read from its curve at 0 and 1.
            Vector3 start = fly.route.Evaluate(0f), end = fly.route.Evaluate(1f);
            Frames(2);
            float before = Vector3.Distance(cm.ActiveCamera.transform.position, end);
            // The camera starts within 50 m of the route's start. After 150 more frames it must be
            // under half its earlier distance from the end, at the fly controller's own position.
            Assert.True(Vector3.Distance(cm.ActiveCamera.transform.position, start) < 50f);
            Frames(150);
            Assert.True(Vector3.Distance(cm.ActiveCamera.transform.position, end) < before / 2f);
            Assert.Equal(fly.transform.position, cm.ActiveCamera.transform.position);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    /// <summary>The profile's time for the clock's hour (GM.Clock starts the game's days at 8 o'clock).</summary>
    static double At(float hour) => ((hour - 8f + 24f) % 24f) * GM.OneHour;

    /// <summary>A profile past the tutorial in its car (RedlandTests.SaveProfile) whose game time is that hour of the clock.</summary>
    static void SaveAt(string name, float hour)
    {
        Profile profile = Profile.Instance;
        // Saving is on while profile 3 is created, and the car is set so it is saved with the
        // profile.
        profile.EnableSave = true;
        profile.IsProfileExists(3);
        profile.CreateProfile(3);
        profile.Name = name;
        GM.Instance.Player.SetActiveCar("Wanja_SE_4x4");
        // The completed missions are filled for the save only. They are cleared afterwards along
        // with the car, so they reach the game only through the saved profile.
        MissionControl.Instance.completedMissions.Clear();
        foreach (string mission in new[] { "ArriveMission", "MotelMission", "FirstRaceMission" })
            MissionControl.Instance.completedMissions[mission] = new Mission.SaveData();
        Profile.balance = 5000;
        // At counts clock hours from 8 o'clock. For example, 5.9 gives (5.9 − 8 + 24) % 24 = 21.9
        // hours, 22 gives 14 and 12 gives 4.
        Profile.time = At(hour);
        profile.Save();
        GM.Instance.Player.RemoveCar("");
        MissionControl.Instance.completedMissions.Clear();
    }

    [Fact]
    public void AtDawnTheClockRunsIntoTheDayAndTheLampsSignsDustProbeAndSandstormFollow()
    {
        // 5.9 is just before six, so the clock still shows 5 and it is night.
        SaveAt("Dawn", 5.9f);
        try
        {
            RedlandTests.LoadOnProfileScreen();
            Frames(30);
            Transform world = GameObject.Find("/World").transform;
            Light lamp = world.Find("StreetLamp").GetComponent<Light>();
            Material neon = world.Find("Neon").GetComponent<MeshRenderer>().sharedMaterial;
            ReflectionProbe probe = world.Find("ReflectionProbe").GetComponent<ReflectionProbe>();
            Material dust = world.Find("Dust").GetComponent<TOD_Particles>().materials[0].material;
            ParticleSystem storm = world.Find("Sandstorm/Dust").GetComponent<ParticleSystem>();
            Assert.Equal(5, (int)GM.Instance.Clock);
            Assert.Equal(GM.TimeOfDayEnum.NIGHT, GM.Instance.TimeOfDay);
            Assert.True(lamp.enabled);
            Assert.Equal(Color.white, neon.GetColor("_EmissionColor"));
            Assert.Equal(0.75f, probe.intensity);
            Color nightDust = dust.GetColor("_TintColor");
            Color nightStorm = storm.main.startColor.colorMax;

            // Game speed is 8 until the clock passes 6.5, for at most 3000 frames. Then 130 more
            // frames run at normal speed before the day checks.
            GM.Instance.ChangeSpeed(8f);
            for (int i = 0; i < 3000 && GM.Instance.Clock < 6.5f; i++) Frames(1);
            GM.Instance.ChangeSpeed(1f);
            Frames(130);
            Assert.Equal(6, (int)GM.Instance.Clock);
            Assert.Equal(GM.TimeOfDayEnum.DAY, GM.Instance.TimeOfDay);
            Assert.False(lamp.enabled);
            Assert.Equal(Color.black, neon.GetColor("_EmissionColor"));
            Assert.Equal(1f, probe.intensity);
            // The dust tint and sandstorm colour need only be redder than they were at night.
            Assert.True(dust.GetColor("_TintColor").r > nightDust.r);
            Assert.True(storm.main.startColor.colorMax.r > nightStorm.r);
        }
        finally
        {
            GM.Instance.ChangeSpeed(1f);
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AtHomeThePlayerSleepsTillMorningOpensTheMenuAndLeavesInHisCar()
    {
        SaveAt("Sleeper", 22f);
        try
        {
            RedlandTests.LoadOnProfileScreen();
            GameController game = GM.Instance.gameController;
            // The static sleep counter is reset so that one Sleep reads exactly 1; finally resets
            // it again.
            Home.sleepCounter = 0;
            GM.Instance.Event(GameEventType.GAME, "HomeMode");
            Frames(3);
            Assert.Equal(GameController.Mode.HOME, game.ActiveMode);
            Assert.Equal("Home", CameraManager.Instance.ActiveCamera.name);
            GameObject ui = GM.Instance.GetUI("HomeUI");
            Assert.True(ui.transform.Find("Button_Drive/Image_Drive").GetComponent<UnityEngine.UI.Image>().enabled);
            Assert.False(ui.transform.Find("Button_Drive/Image_Walk").GetComponent<UnityEngine.UI.Image>().enabled);
            // At hour 22 the home clock text reads 22:00.
            Assert.Equal("22:00", GameObject.Find("/Game/HomeMode/ClockText/Clock").GetComponent<UnityEngine.UI.Text>().text);

            // Menu opens the main menu. Its Close button shuts it, leaving no window open, and
            // focus is back on Sleep.
            Frames(2, "Menu");
            Assert.Equal("MainMenu", GM.Instance.GetCurrentWindowName());
            GameObject.Find("/MainMenu/Close").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Frames(2);
            Assert.Null(GM.Instance.GetCurrentWindowName());

            Assert.Equal("Button_Sleep", FocusManager.Instance.GetFocusedItem().name);
            Frames(2, "UISubmit");
            Assert.Equal(1, Home.sleepCounter);
            Assert.NotNull(GM.Instance.GetUI("ProgressSleep"));
            Assert.False(ui.activeSelf);
            // Sleeping hides the home UI. The test waits up to 1200 frames for it to return, when
            // the clock must read 8 to one decimal.
            for (int i = 0; i < 1200 && !ui.activeSelf; i++) Frames(1);
            Assert.True(ui.activeSelf);
            Assert.Null(GM.Instance.GetUI("ProgressSleep"));
            Assert.Equal(8f, GM.Instance.Clock, 1);
            Frames(6);
            Transform wallClock = game.homeMode.homes[0].transform.Find("Clock");
            Assert.Equal("08", wallClock.Find("h1").GetComponent<TextMesh>().text + wallClock.Find("h2").GetComponent<TextMesh>().text);
            // At 30 degrees an hour, 8 o'clock puts the hour hand at 240 degrees about x, within
            // one degree.
            Assert.True(Quaternion.Angle(Quaternion.Euler(240f, 0f, 0f), wallClock.Find("HoursHandle").localRotation) < 1f);
            Assert.Equal("08:0", GameObject.Find("/Game/HomeMode/ClockText/Clock").GetComponent<UnityEngine.UI.Text>().text.Substring(0, 4));
            Assert.Equal(GM.TimeOfDayEnum.DAY, GM.Instance.TimeOfDay);

            // Drive from home switches to DRIVE with the player driving and removes the home UI.
            // It places the car within 0.5 m of the home's exit on the ground plane.
            Assert.True(FocusManager.Instance.SetFocus("Button_Drive"));
            Frames(2, "UISubmit");
            Assert.Equal(GameController.Mode.DRIVE, game.ActiveMode);
            Assert.Equal(PlayerController.State.DRIVE, game.player.state);
            Assert.Null(GM.Instance.GetUI("HomeUI"));
            Vector3 exit = game.homeMode.homes[0].exitPosition.position, car = GM.Instance.Player.car.transform.position;
            Assert.True(new Vector2(exit.x - car.x, exit.z - car.z).magnitude < 0.5f);
        }
        finally
        {
            Home.sleepCounter = 0;
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void OnTheBackyardTrackTheMinimapShowsThePlayersCarWhereItDrives()
    {
        SaveAt("Racer", 12f);
        try
        {
            RedlandTests.LoadOnProfileScreen();
            // After the Race event, the lobby's cards are searched, inactive ones included, for
            // the time-lap card, and its button is clicked.
            GM.Instance.Event(GameEventType.GAME, "Race", "Redland", 0.01f);
            Frames(3);
            GameObject.Find("/RaceLobby/Cards").GetComponentsInChildren<EventCard>(true).First(c => c.name == "Redland_TimeLap").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            GameObject dialog = Object.FindObjectOfType<DialogManager>().dialogBox.gameObject;
            // Answers two dialog questions. For each, it waits up to 1200 frames for the box,
            // submits, then runs five frames.
            for (int answer = 0; answer < 2; answer++)
            {
                for (int i = 0; i < 1200 && !dialog.activeSelf; i++) Frames(1);
                Frames(2, "UISubmit");
                Frames(5);
            }

            // The music must stop within 60 frames.
            for (int i = 0; i < 60 && AudioManager.Instance.audioMusic.isPlaying; i++) Frames(1);
            Assert.False(AudioManager.Instance.audioMusic.isPlaying);
            Minimap minimap = Object.FindObjectOfType<Minimap>();
            Assert.Equal("Minimaps/Redland", minimap.name);
            CarLogic car = GM.Instance.Player.car;
            RectTransform icon = (RectTransform)minimap.transform.Find(car.name);
            Assert.True(icon.gameObject.activeSelf);
            // At (1100, 0, 50) the car icon sits at the map origin. Moving 150 along x and 100
            // along z puts it at (150, 100), so one map unit is one metre.
            car.transform.position = new Vector3(1100f, 0f, 50f);
            Frames(1);
            Assert.True(icon.anchoredPosition.magnitude < 0.01f);
            car.transform.position = new Vector3(1250f, 0f, 150f);
            Frames(1);
            Assert.True(Vector2.Distance(new Vector2(150f, 100f), icon.anchoredPosition) < 0.01f);
            Frames(300); // the countdown's events come and the race starts
        }
        finally
        {
            // The race is removed before leaving, whether or not it started.
            RaceManager.Instance.RemoveRace();
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void PhotoModeShowsTheCarThroughThePhotoCameraAndTheDriveEventGoesBack()
    {
        SaveAt("Photographer", 12f);
        try
        {
            RedlandTests.LoadOnProfileScreen();
            GameController game = GM.Instance.gameController;
            // Photo mode makes its rotate camera the active camera and points the camera manager
            // at the player's car.
            game.SwitchMode(GameController.Mode.PHOTO);
            Frames(2);
            Assert.Equal(GameController.Mode.PHOTO, game.ActiveMode);
            Assert.True(game.photoMode.Active);
            Assert.Same(game.photoMode.cameraRotate.gameObject, CameraManager.Instance.ActiveCamera.gameObject);
            Assert.True(CameraManager.Instance.ActiveCamera.gameObject.activeInHierarchy);
            Assert.Same(GM.Instance.Player.car, CameraManager.Instance.Car);

            // The Drive game event leaves photo mode, hides its object and returns to the cockpit
            // camera.
            GM.Instance.Event(GameEventType.GAME, "Drive");
            Frames(2);
            Assert.Equal(GameController.Mode.DRIVE, game.ActiveMode);
            Assert.False(game.photoMode.gameObject.activeSelf);
            Assert.Equal("Cockpit", CameraManager.Instance.ActiveCamera.name);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheWorldShowsItsContentByModeAndDistanceAndItsSoundsByPlace()
    {
        SaveAt("Tourist", 12f);
        try
        {
            RedlandTests.LoadOnProfileScreen();
            Frames(15);
            Transform world = GameObject.Find("/World").transform;
            Terrain terrain = world.Find("Terrain").GetComponent<Terrain>();
            GameObject garageProps = world.Find("GarageProps").gameObject, farHouse = world.Find("FarHouse").gameObject;
            AudioSource creek = world.Find("Creek").GetComponent<AudioSource>();
            Assert.Equal("Cockpit", CameraManager.Instance.ActiveCamera.name);
            AudioSource music = AudioManager.Instance.audioMusic;
            // Waits up to 300 frames for the music to reach half the menu volume. While driving it
            // must then play at exactly half.
            for (int i = 0; i < 300 && music.volume < AudioManager.Instance.MenuMusicVolume * 0.5f; i++) Frames(1);
            Assert.Equal("music.music6", music.clip.name);
            Assert.True(music.isPlaying);
            Assert.Equal(AudioManager.Instance.MenuMusicVolume * 0.5f, music.volume);
            Assert.True(terrain.enabled);
            Assert.False(garageProps.activeSelf);
            Assert.False(farHouse.activeSelf);
            // Near the start the creek plays at half the effects volume with its low-pass filter
            // on.
            Assert.True(creek.enabled);
            Assert.Equal(AudioManager.Instance.SFXVolume * 0.5f, creek.volume);
            Assert.True(creek.GetComponent<AudioLowPassFilter>().enabled);

            // With the car 900 m along z, the far house shows and the creek is off.
            GM.Instance.Player.car.SetPosition(new Vector3(0f, 0f, 900f), Quaternion.identity);
            Frames(15);
            Assert.True(farHouse.activeSelf);
            Assert.False(creek.enabled);

            // In garage mode the terrain is off, the garage props show and the far house hides.
            // The creek plays at full effects volume without its filter.
            GM.Instance.gameController.SwitchMode(GameController.Mode.GARAGE);
            Frames(15);
            Assert.False(terrain.enabled);
            Assert.True(garageProps.activeSelf);
            Assert.False(farHouse.activeSelf);
            Assert.True(creek.enabled);
            Assert.Equal(AudioManager.Instance.SFXVolume, creek.volume);
            Assert.False(creek.GetComponent<AudioLowPassFilter>().enabled);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void ACameraSetThatNeedsACarOrIsNotInTheSceneIsNotEnteredAndTheCameraStays()
    {
        RedlandTests.SaveProfile("Pedestrian", 500, "ArriveMission", "MotelMission", "FirstRaceMission");
        try
        {
            RedlandTests.LoadOnProfileScreen();
            CameraManager cm = CameraManager.Instance;
            Camera walk = cm.ActiveCamera;
            Assert.Equal("Walk", walk.name);
            // Init for the Race set in Drive mode and for the TV set both return false, and the
            // walk camera stays.
            Assert.False(cm.Init("Race", CameraManager.CMMode.Drive));
            Assert.False(cm.Init("TV", CameraManager.CMMode.Normal));
            // The next-camera button keeps the walk camera and mode, and Walk can still be set
            // active.
            cm.NextCamButtonPressed();
            Assert.Same(walk, cm.ActiveCamera);
            Assert.Equal(CameraManager.CMMode.Walk, cm.Cmmode);
            Assert.True(cm.SetIsActive("Walk"));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }
}
