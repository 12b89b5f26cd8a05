/*
 * Drives the game's race, parking, treasure and map features end to end through real frames in
 * Unity scenes, as a player would. Arrive loads a saved profile and leaves the profile screen in
 * free drive. Tests then act through DriveThrough, Cross, Laps, Send, Press and Submit, and read
 * the screen through Asked, Shown and Card. GM, RaceManager, Profile and ParkingManager are
 * singletons shared by every test. A test that changes their speed or parking state undoes it in
 * its finally block before RedlandTests.Leave, so the next test starts clean.
 */
using System.Linq;
using System.Reflection;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Every test begins from a saved profile and ends with RedlandTests.Leave in a finally block. A
/// failed assertion therefore still tears the scene down and does not break the next test.
/// </summary>
public class RaceTests
{
    /// <summary>A profile past the tutorial with a car (the starter car), picked on the profile screen, driven out into Redland.</summary>
    static Driver Arrive(double balance = 5000, string car = "Walea_startercar_easy")
    {
        // The expected texts below ("Backyard Time Trial", "You won $600", dialog lines) are in
        // this language, so it must be set before any scene builds its UI.
        I18n.Instance.SetLang(Language.AUS);
        // The three finished missions put the profile past the tutorial, and the balance sets the
        // money every bet is traced from. For example, 5000 minus a $300 bet leaves 4700.
        RedlandTests.SaveProfile("Rob", balance, "ArriveMission", "MotelMission", "FirstRaceMission");
        // The active car is set on the loaded profile and saved next, so the profile screen loaded
        // afterwards starts the chosen car.
        Profile.Instance.LoadProfile(3);
        GM.Instance.Player.SetActiveCar(car);
        Profile.Instance.Save();
        RedlandTests.LoadOnProfileScreen();
        Send(GameEventType.GAME, "Drive");
        // The player is read after driving out, not before. Tests that load another scene read
        // GM.Instance.Player again for the same reason.
        return GM.Instance.Player;
    }

    /// <summary>What physics does when the driver's car drives through a trigger: its "body" collider enters and leaves.</summary>
    static void DriveThrough(Component trigger, Driver driver)
    {
        // First throws if the car has no collider named "body", so a car model without one fails
        // here rather than at the trigger.
        Collider body = driver.car.GetComponentsInChildren<Collider>().First(c => c.name == "body");
        // Enter and exit are called directly through reflection in the same frame, so no physics
        // step is needed. A trigger that acts only while the body stays inside will not see it.
        foreach (string message in new[] { "OnTriggerEnter", "OnTriggerExit" })
            trigger.GetType().GetMethod(message, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(trigger, new object[] { body });
    }

    internal static void Cross(string checkpoint, params Driver[] drivers)
    {
        // Checkpoints are matched by their Event string. First throws if no active checkpoint
        // carries that name.
        Checkpoint line = Object.FindObjectsOfType<Checkpoint>().First(c => c.Event == checkpoint);
        // Drivers cross in the order given and within one frame, so the argument order decides who
        // reaches the line first. The race test relies on this for its ranking.
        foreach (Driver driver in drivers) DriveThrough(line, driver);
    }

    /// <summary>Laps of a circuit (checkpoints cp1, cp2, finish), the given seconds of game time apart.</summary>
    internal static void Laps(int laps, float seconds, params Driver[] drivers)
    {
        // One lap crosses cp1, cp2 and finish, each after the wait, so a lap lasts three times the
        // seconds. For example, Laps(3, 15f) gives laps of 45 seconds. The timing starts at a
        // finish crossed before this call.
        for (int lap = 0; lap < laps; lap++)
            foreach (string checkpoint in new[] { "cp1", "cp2", "finish" })
            {
                // The wait comes before each crossing, so the time from the previous crossing to
                // this one is exactly the given seconds.
                Wait(seconds);
                Cross(checkpoint, drivers);
            }
    }

    /// <summary>Frames for that much game time at the game's speed (GM.ChangeSpeed): a long race runs at four times the speed.</summary>
    internal static void Wait(float seconds) => RedlandTests.Frames(Mathf.RoundToInt(seconds * 60 / Time.timeScale));

    /// <summary>A game event sent from within the frame, as the scene's buttons and triggers send it: getting into the car
    /// throws while the avatars have no rig (CarCockPitAnimator), which the player loop logs.</summary>
    static void Send(GameEventType type, string name, string data = "")
    {
        // The event goes through GM.Instance.Event, the same entry the scene uses. The three
        // frames after it let the resulting mode change run before the caller asserts.
        GM.Instance.Event(type, name, data, 0.01f);
        RedlandTests.Frames(3);
    }

    /// <summary>
    /// Five frames first let a window that has just opened build its buttons. Focus then moves to
    /// the named object, which must exist or GameObject.Find returns null. One more frame lets the
    /// focus take before submit is pressed.
    /// </summary>
    static void Press(string button)
    {
        RedlandTests.Frames(5);
        FocusManager.Instance.SetFocus(GameObject.Find(button));
        RedlandTests.Frames(1);
        Submit();
    }

    /// <summary>The player presses submit on the focused button (a dialog answer, a window's button).</summary>
    static void Submit(int frames = 5)
    {
        // The UISubmit action is passed to RedlandTests.Frames for two frames. The following
        // frames (5 by default) run before the caller checks. Callers pass larger counts (50, 100,
        // 200) when they next check state that only comes after the race's start.
        RedlandTests.Frames(2, "UISubmit");
        RedlandTests.Frames(frames);
    }

    /// <summary>Waits while a speech bubble says its line: the dialog box that asks comes after it.</summary>
    static string Asked()
    {
        // The DialogManager's dialog box is waited on, not the speech bubble, because the question
        // box only becomes active after the bubble's line.
        GameObject dialog = Object.FindObjectOfType<DialogManager>().dialogBox.gameObject;
        // Polls one frame at a time for at most 1200 frames. If the box never opens, the message
        // is still read, and the caller's text assertion fails instead of the loop hanging.
        for (int i = 0; i < 1200 && !dialog.activeSelf; i++) RedlandTests.Frames(1);
        return Shown("/UI/Dialogs/DialogBox/Message");
    }

    /// <summary>
    /// The true argument includes inactive cards. First throws if no card carries the event ID as
    /// its name.
    /// </summary>
    static EventCard Card(string eventID) =>
        GameObject.Find("/RaceLobby/Cards").GetComponentsInChildren<EventCard>(true).First(c => c.name == eventID);

    /// <summary>
    /// Reads the Text component at a scene path. GameObject.Find returns only active objects, so a
    /// hidden label fails here with a null reference.
    /// </summary>
    static string Shown(string path) => GameObject.Find(path).GetComponent<Text>().text;

    [Fact]
    public void FreeDriveRunsTheDriveModeWithAStreetRacerWaitingAndItsMenuGoesToTheGarage()
    {
        try
        {
            Driver player = Arrive();
            GameController game = GM.Instance.gameController;
            Assert.Equal(GameController.Mode.DRIVE, game.ActiveMode);
            Assert.True(game.driveMode.Active);
            Assert.Equal(PlayerController.State.DRIVE, game.player.state);
            // A second of frames lets free drive place the waiting street racer before the race is
            // read.
            RedlandTests.Frames(60);
            StreetRace street = Assert.IsType<StreetRace>(RaceManager.Instance.Race);
            Driver racer = street.drivers.Single(d => !d.isPlayer);
            Assert.Equal(AIMode.Parking, racer.AI);
            // Four treasure containers exist in free drive. The garage check below expects none.
            Assert.Equal(4, GameObject.Find("/Treasures").transform.childCount);

            RedlandTests.Frames(3, "Menu");
            Assert.Equal("FreerideMenu", GM.Instance.GetCurrentWindowName());
            // The button's onClick is invoked directly, so the menu's focus and navigation are not
            // involved.
            GameObject.Find("/FreerideMenu/Garage").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(3);
            Assert.Equal(GameController.Mode.GARAGE, game.ActiveMode);
            Assert.Equal(Driver.SitPosition.NotInCar, player.SitPositionInCar);
            // Leaving for the garage ends the street race and clears the treasures. Driving again
            // below rebuilds drive mode.
            Assert.Null(RaceManager.Instance.Race);
            Assert.Equal(0, GameObject.Find("/Treasures").transform.childCount);

            Send(GameEventType.GAME, "Drive");
            Assert.Equal(GameController.Mode.DRIVE, game.ActiveMode);
            // Only x is compared, and the car comes back to the drive mode's car position.
            Assert.Equal(game.driveMode.carPosition.position.x, player.car.transform.position.x);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheBackyardGateOpensTheLobbyWhereOnlyTheUnlockedRacesCanBeRun()
    {
        try
        {
            Driver player = Arrive();
            // The backyard gate is a TriggerOnSpot on the drive scene. Driving through it switches
            // the game to race mode on the Redland track.
            DriveThrough(GameObject.Find("/Game/Drive/BackyardGate").GetComponent<TriggerOnSpot>(), player);
            RedlandTests.Frames(3);
            Assert.Equal(GameController.Mode.RACE, GM.Instance.gameController.ActiveMode);
            Assert.Equal("Redland", RaceManager.Instance.TrackID);
            Assert.Equal("Redland", Shown("/RaceLobby/Racemode_header_Redland(Clone)/Data_Name"));

            EventCard timeTrial = Card("Redland_TimeLap");
            Assert.False(timeTrial.locked);
            Assert.Equal("Backyard Time Trial", timeTrial.title.text);
            Assert.Equal("$100.00 - $300.00", timeTrial.bet.text);
            Assert.False(Card("Redland_TimeLapPractice").locked);
            EventCard race = Card("Redland_Race");
            Assert.True(race.locked);
            // The Race card stays locked until the time trial is finished third or better. The
            // unlock test below checks the rank limit at 4 and 3.
            Assert.Equal("Finish 3. or better in Redland: Backyard Time Trial", race.lockedText.text);
            // A locked card's background button has no navigation, so focus cannot move onto it.
            Assert.Equal(Navigation.Mode.None, race.backgroundButton.navigation.mode);
            Assert.True(Card("Redland_Challenge").locked);

            race.GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(3);
            // Clicking a locked card starts no race.
            Assert.Null(RaceManager.Instance.Race);

            Press("/RaceLobby/LeaveTrack");
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            // Leaving the lobby puts the car back in drive mode at x 995.
            Assert.Equal(995f, player.car.transform.position.x);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void ATimeTrialCountsDownTimesItsLapsAndPaysTheBetAndPointsWhenTheTimeIsBeaten()
    {
        try
        {
            Driver player = Arrive();
            // At speed 4 every Wait runs a quarter of the frames for the same game time. The
            // finally block restores speed 1 so later tests run at normal speed.
            GM.Instance.ChangeSpeed(4f);
            Send(GameEventType.GAME, "Race", "Redland");
            Card("Redland_TimeLap").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(3);
            TimeLap race = Assert.IsType<TimeLap>(RaceManager.Instance.Race);
            Assert.Equal("Time trial on the backyard track. Which time do you want to beat?", Asked());
            // The first answer submitted is the focused one, which the test expects to be the gold
            // time.
            Submit();
            Assert.Equal(TimeLap.TimetrialMode.GOLD, race.trialMode);
            Asked();
            Submit();
            // The second answer places the gold bet of $300, so 5000 becomes 4700.
            Assert.Equal(4700, player.Balance);
            Assert.Equal("3", Shown("/Game/Canvas/Countdown/Counter"));
            // 3.4 seconds of game time runs past the three-second countdown, after which the
            // player drives the car.
            Wait(3.4f);
            Assert.Equal(AIMode.Player, player.AI);

            // The first finish crossing starts the clock. The three laps after it each take 3 × 15
            // = 45 seconds, hence the range around 45.
            Cross("finish", player);
            Laps(3, 15f, player);
            Wait(1.5f);
            Assert.Equal(3, player.result.laps.Count);
            Assert.InRange(player.result.laps[0], 44.9f, 45.1f);
            Assert.Equal(1, player.result.position);
            Assert.Equal("TimeTrialOver", GM.Instance.GetCurrentWindowName());
            // The payout is $600. Adding it to 4700 gives the 5300 checked after the window is
            // closed.
            Assert.Equal("You won $600", Shown("/TimeTrialOver/Background/Money"));

            Submit();
            Assert.Equal(5300, player.Balance);
            Assert.Equal(4, player.RacePoints);
            // The result is stored under a key built from the profile name, the track and the
            // race, here "Rob.Redland.TimeLap".
            Assert.Equal(1, player.GetRaceResult("Rob.Redland.TimeLap").position);
            // Finishing first meets the Race card's "3. or better" rule, while the Challenge card
            // stays locked.
            Assert.False(Card("Redland_Race").locked);
            Assert.True(Card("Redland_Challenge").locked);
        }
        finally
        {
            GM.Instance.ChangeSpeed(1f);
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void OpponentsAreBuiltParkedPutOnTheGridDrivenByTheirAIAndRankedByTheirLaps()
    {
        try
        {
            Driver player = Arrive();
            GM.Instance.ChangeSpeed(4f);
            // Unlocking directly skips the time trial that would otherwise open the Race card.
            RaceManager.Instance.UnlockRace(Race.Mode.RACE, "Redland", "Race");
            Send(GameEventType.GAME, "Race", "Redland");
            Card("Redland_Race").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(3);
            RaceLap race = Assert.IsType<RaceLap>(RaceManager.Instance.Race);
            Driver[] opponents = race.drivers.Where(d => !d.isPlayer).ToArray();
            Assert.Equal(4, opponents.Length);
            foreach (Driver npc in opponents)
            {
                // Each opponent's car is named after the driver and the localized car name under
                // "drivers.<Id>.car_race". The no-rival tests below build the same names.
                Assert.Equal(npc.Name + "." + ("drivers." + npc.Id + ".car_race").i18n(), npc.car.name);
                Assert.Equal(AIMode.Parking, npc.AI);
                // Before the start, every opponent's car stands parked at z -20.
                Assert.Equal(-20f, npc.car.transform.position.z);
            }

            Asked();
            Submit();
            // The race bet of $500 is taken when the answer is submitted: 5000 becomes 4500.
            Assert.Equal(4500, player.Balance);
            Wait(3.4f);
            foreach (Driver npc in opponents)
            {
                Assert.Equal(AIMode.Race, npc.AI);
                // After the countdown, every opponent is on the grid between x 950 and 1000 and
                // accelerating under its race AI.
                Assert.InRange(npc.car.transform.position.x, 950f, 1000f);
                Assert.True(npc.car.acceleration > 0f);
            }

            // A stuck car reset with its front past the centerline's corner P3 (1000, 100), another car beside that spot:
            // it stands in its lane at the corner and races on.
            opponents[0].car.SetPosition(new Vector3(1000f, 0f, 112f), Quaternion.Euler(0f, 180f, 0f));
            opponents[1].car.SetPosition(new Vector3(1000f, 0f, 96f), Quaternion.Euler(0f, 180f, 0f));
            opponents[0].AI = AIMode.Reset;
            // Two frames are enough for the reset to place the car and hand it back to the race
            // AI.
            RedlandTests.Frames(2);
            Assert.Equal(AIMode.Race, opponents[0].AI);
            Assert.Equal(new Vector2(1000f, 97.1f), new Vector2(opponents[0].car.transform.position.x, opponents[0].car.transform.position.z));

            // All drivers cross the finish first to start timing. Two laps follow 3 seconds apart
            // per checkpoint.
            Cross("finish", race.drivers.ToArray());
            Laps(2, 3f, race.drivers.ToArray());
            // The third lap leaves out the last opponent, whose result stays unfinished. The
            // others cross in the order opponent 0, player, opponent 1, and the ranking below
            // expects that order.
            Laps(1, 3f, opponents[0], player, opponents[1]);
            Wait(1.5f);
            Driver[] ranking = race.GetRaceResult();
            Assert.Equal(new[] { opponents[0], player, opponents[1] }, ranking.Take(3));
            Assert.False(ranking[3].result.finished);
            // Second place pays $750, so 4500 becomes 5250 once the results window is submitted.
            Assert.Equal(750f, player.result.money);
            Assert.Equal("RaceOver", GM.Instance.GetCurrentWindowName());
            Assert.Equal(opponents[0].Name, Shown("/RaceOver/Background/Results/Line0/Text"));

            Submit();
            Assert.Equal(5250, player.Balance);
            Assert.Equal(5, player.RacePoints);
        }
        finally
        {
            GM.Instance.ChangeSpeed(1f);
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AParkingHouseIsBoughtAtItsDoorAndKeepsTheCarParkedThereUntilItIsTakenOut()
    {
        try
        {
            // 30000 covers the $20000 price. The balance after buying is 30000 − 20000 = 10000.
            Driver player = Arrive(30000);
            string car = player.car.name;
            // The parking house door is a TriggerOnSpot. Driving through it asks for the purchase.
            DriveThrough(GameObject.Find("/Game/Drive/Door_small_a").GetComponent<TriggerOnSpot>(), player);
            RedlandTests.Frames(3);
            Assert.Equal("This parking house is for sale: $20000. Want it?", Asked());
            Submit();
            Assert.Equal(10000, Profile.balance);
            Assert.Equal(GameController.Mode.PARKING, GM.Instance.gameController.ActiveMode);
            Assert.NotNull(GameObject.Find("/ParkingUI"));

            // Walking out leaves the car in the first place, small_a_0, so the player has no car.
            Press("/ParkingUI/MainIcons/Button_Walk");
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Null(player.car);
            Assert.Equal(car, ParkingManager.Instance.GetCarForPlace("small_a_0"));
            // The save, reset and reload show that both the parked car and the bought house come
            // back from the profile, not from ParkingManager's memory.
            Profile.Instance.Save();
            ParkingManager.Instance.Reset();
            Profile.Instance.LoadProfile(3);
            Assert.Equal(car, ParkingManager.Instance.GetCarForPlace("small_a_0"));
            Assert.True(ParkingManager.Instance.IsParkingHouseAvailable("small_a"));

            Send(GameEventType.GAME, "Parking");
            Assert.Equal(GameController.Mode.PARKING, GM.Instance.gameController.ActiveMode);
            // Paging once in the parking UI shows the parked car's info. Button_Drive then takes
            // that car out and frees its place.
            RedlandTests.Frames(2, "UIPageNext");
            Assert.Equal(car, GM.Instance.GetUI("Carinfo").GetComponent<NotepadCarInfo>().Car.name);
            Press("/ParkingUI/MainIcons/Button_Drive");
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(car, player.car.name);
            Assert.Null(ParkingManager.Instance.GetCarForPlace("small_a_0"));
        }
        finally
        {
            // ParkingManager is reset so the bought house and parked car do not carry into other
            // tests.
            ParkingManager.Instance.Reset();
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void FreeDrivePlacesTheTreasuresAndAFoundOneIsCountedOnceAndKeptEmptied()
    {
        try
        {
            // The pickup is used here, and its Body receives the treasure's items below.
            Driver player = Arrive(car: "Walea_pickup_new");
            Transform treasures = GameObject.Find("/Treasures").transform;
            // Names are sorted before comparing, so the order in which the containers were placed
            // does not matter.
            Assert.Equal(new[] { "redland_creek", "redland_quarry", "redland_shed", "redland_windmill" }, treasures.Cast<Transform>().Select(t => t.name).OrderBy(n => n));
            TreasureContainer shed = treasures.Find("redland_shed").GetComponent<TreasureContainer>();
            Assert.NotEmpty(shed.items);
            Body body = (Body)player.car.Get("Body", "Root");

            DriveThrough(shed.GetComponent<TriggerOnSpot>(), player);
            RedlandTests.Frames(3);
            // A first find moves the shed's items into the car body and counts one treasure.
            Assert.Equal(1, Profile.Instance.numberOfTreasures);
            Assert.Empty(shed.items);
            Assert.NotEmpty(body.GetContent());

            // Driving through the emptied shed again leaves the count at 1 and shows the speech
            // bubble line instead.
            DriveThrough(shed.GetComponent<TriggerOnSpot>(), player);
            RedlandTests.Frames(3);
            Assert.Equal(1, Profile.Instance.numberOfTreasures);
            Assert.Equal("Someone has already emptied this one.", Shown("/UI/Dialogs/SpeechBubble/Message"));

            // Going to the garage and back rebuilds the treasures. The shed comes back empty, so
            // its emptied state outlives the rebuild.
            Send(GameEventType.GAME, "Garage");
            Send(GameEventType.GAME, "Drive");
            Assert.Empty(GameObject.Find("/Treasures/redland_shed").GetComponent<TreasureContainer>().items);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheSpeedTrapOfBoodjaLoadsItsSceneAndPaysWhenTheTargetSpeedIsBeaten()
    {
        try
        {
            Driver player = Arrive();
            Send(GameEventType.GAME, "Race", "BulletRun");
            // Forty frames let the Boodja scene load. The player object is read again after that.
            RedlandTests.Frames(40);
            Assert.Equal("Boodja", SceneManager.GetActiveScene().name);
            Assert.Equal(GameController.Mode.RACE, GM.Instance.gameController.ActiveMode);
            Assert.Equal("BulletRun", RaceManager.Instance.TrackID);
            player = GM.Instance.Player;

            Card("BulletRun_HitTheSpeed").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(3);
            SpeedLap speed = Assert.IsType<SpeedLap>(RaceManager.Instance.Race);
            Asked();
            Submit();
            Assert.Equal(SpeedLap.SpeedMode.GOLD, speed.speedTrialMode);
            Asked();
            // Two hundred frames let the start sequence run before the car crosses the start line.
            Submit(200);
            Cross("start", player);
            // Velocity is set straight on the rigidbody: 60 along z. The top speed expected below
            // is about 216, which is 60 × 3.6.
            player.car.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 60f);
            RedlandTests.Frames(3);
            Cross("trap", player);
            RedlandTests.Frames(60);
            Cross("finish", player);
            RedlandTests.Frames(90);
            Assert.InRange(player.result.topSpeed, 215f, 217f);
            Assert.Equal(1, player.result.position);
            Assert.Equal("SpeedRaceOver", GM.Instance.GetCurrentWindowName());
            Submit();
            // The balance ends at 5600.
            Assert.Equal(5600, player.Balance);

        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheDragStripsTreeLightsTheCountdownAndTheQuarterMileIsTimed()
    {
        try
        {
            Driver player = Arrive();
            Send(GameEventType.GAME, "Race", "BoodjaLake400");
            RedlandTests.Frames(40);
            Assert.Equal("Boodja", SceneManager.GetActiveScene().name);
            player = GM.Instance.Player;
            Card("BoodjaLake400_TimeLap_Drag").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(3);
            Assert.IsType<Dragrace>(RaceManager.Instance.Race);
            // The green light's material is read before the start, so its emission color can be
            // compared before and after the tree runs.
            Material green = Object.FindObjectOfType<XmasTree>().greenL;
            Asked();
            Submit();
            Asked();
            Submit(100);
            // Right after the answers the green light is not yet at its lit color. A hundred
            // frames later it is.
            Assert.NotEqual(new Color(0f, 0.5f, 0.05f, 1f), green.GetColor("_EmissionColor"));
            RedlandTests.Frames(100);
            Assert.Equal(new Color(0f, 0.5f, 0.05f, 1f), green.GetColor("_EmissionColor"));
            Cross("start", player);
            // Twelve seconds of frames at speed 1 pass between the start and finish crossings.
            RedlandTests.Frames(60 * 12);
            Cross("finish", player);
            RedlandTests.Frames(90);
            Assert.Equal(1, player.result.position);
            Assert.Equal("TimeTrialOver", GM.Instance.GetCurrentWindowName());

            Press("/TimeTrialOver/LeaveTrack");
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void RacesUnlockOnlyForThePlaceTheyAskAndYanaginsRoadAndTrackOpenWithThem()
    {
        try
        {
            Driver player = Arrive();
            GameObject barrier = GameObject.Find("/Game/YanaginBlock/Barrier");
            Assert.True(barrier.activeSelf);

            // A rank of 4 on the time trial does not unlock the Race, and a rank of 3 does, which
            // matches the card's "3. or better" text.
            RaceManager.Instance.Unlock("Redland", "TimeLap", 4);
            Assert.DoesNotContain(RaceManager.Instance.GetAvailableRaces(), r => r.race == "Race");
            RaceManager.Instance.Unlock("Redland", "TimeLap", 3);
            Assert.Contains(RaceManager.Instance.GetAvailableRaces(), r => r.race == "Race");
            Assert.True(RaceManager.Instance.IsLocked("Yanagin"));
            // Placing second in the Race unlocks Yanagin and hides the barrier on its road at
            // once, without a scene change.
            RaceManager.Instance.Unlock("Redland", "Race", 2);
            Assert.False(RaceManager.Instance.IsLocked("Yanagin"));
            Assert.False(barrier.activeSelf);

            Send(GameEventType.GAME, "Race", "Yanagin");
            RedlandTests.Frames(40);
            Assert.Equal("Yanagin", SceneManager.GetActiveScene().name);
            Assert.Equal(GameController.Mode.RACE, GM.Instance.gameController.ActiveMode);
            Assert.False(Card("Yanagin_Race").locked);
            Assert.Equal("Yanagin Forest", Shown("/RaceLobby/Racemode_header_Yanagin(Clone)/Data_Name"));
            Press("/RaceLobby/LeaveTrack");
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            // Leaving the Yanagin lobby puts the car at the YanaginForest spot of the drive scene,
            // compared on x.
            Assert.Equal(GameObject.Find("/Game/Drive/YanaginForest").transform.position.x, GM.Instance.Player.car.transform.position.x);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AFullParkingHouseTakesNoMoreCarsAndTheNextFreePlaceIsFoundElsewhere()
    {
        try
        {
            Arrive();
            ParkingManager parking = ParkingManager.Instance;
            // The house is bought through ParkingManager directly, so the balance and door dialog
            // are not involved.
            parking.BuyParkingHouse("small_a");
            foreach (string car in new[] { "Wanja_SE", "Kanji_SE" }) Profile.Instance.AddCar(car);
            parking.MoveCar("Wanja_SE", "small_a");
            parking.MoveCar("Kanji_SE", "small_a");
            // Two cars fill small_a, whose places small_a_0 and small_a_1 are checked below.
            Assert.False(parking.HasFreeSpaceIn("small_a"));
            Profile.Instance.AddCar("Jingu_57Restored");
            // Moving into the full house puts the car in neither of its places.
            parking.MoveCar("Jingu_57Restored", "small_a");
            Assert.DoesNotContain("Jingu_57Restored", new[] { "small_a_0", "small_a_1" }.Select(parking.GetCarForPlace));
            parking.MoveCarToNextFreeParkingPlace("Jingu_57Restored");
            // The next free place is searched in garage_0 through garage_10. The test expects the
            // car there and garage_10 unavailable afterwards.
            Assert.Contains("Jingu_57Restored", Enumerable.Range(0, 11).Select(i => parking.GetCarForPlace("garage_" + i)));
            Assert.False(parking.GetPlaceIsAvailable("garage_10"));
        }
        finally
        {
            // Reset clears the bought house and the moved cars for later tests.
            ParkingManager.Instance.Reset();
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AStreetRacerWaitingInFreeDriveIsChallengedAtHisSpotAndTheWinnerTakesBothBets()
    {
        try
        {
            Driver player = Arrive();
            // A second of frames lets the street racer take up his spot before his trigger is
            // found.
            RedlandTests.Frames(60);
            StreetRace street = Assert.IsType<StreetRace>(RaceManager.Instance.Race);
            Driver racer = street.drivers.Single(d => !d.isPlayer);
            DriveThrough(street.GetComponentInChildren<TriggerOnSpot>(), player);
            Asked();
            Assert.Equal(racer.Name, Shown("/UI/Dialogs/DialogBox/Speaker"));
            // Two hundred frames let the dialog answer and the start run. The player's $500 bet
            // leaves 4500.
            Submit(200);
            Assert.Equal(4500, player.Balance);
            Assert.Equal(AIMode.Race, racer.AI);

            foreach (string checkpoint in new[] { "start", "corner", "finish" })
            {
                // The player is passed before the racer at each checkpoint, so the player reaches
                // every one first. The finish brings the $500 bet back with the racer's $500: 4500
                // becomes 5500.
                Cross(checkpoint, player, racer);
                RedlandTests.Frames(120);
            }
            Assert.Equal(1, player.result.position);
            Assert.Equal("StreetRaceOver", GM.Instance.GetCurrentWindowName());
            Assert.Equal("You win!", Shown("/StreetRaceOver/Background/Result"));
            Assert.Equal(5500, player.Balance);
            // The beaten racer's Id is recorded on the profile.
            Assert.Contains(racer.Id, Profile.Instance.beatenUpRacers);

            Submit();
            Assert.Null(RaceManager.Instance.Race);
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(AIMode.Player, player.AI);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void NoStreetRacerWaitsInFreeDriveWhenThePlayerOwnsTheCarsOfAllRivals()
    {
        try
        {
            Driver player = Arrive();
            // Adds the localized race car of every driver in GM.Instance.driverNames, named as the
            // opponents' cars are named in the race test.
            foreach (string driver in GM.Instance.driverNames)
                player.CarList.Add(("drivers." + driver + ".car_race").i18n());
            RedlandTests.Frames(60);
            // A street race still exists, but with no driver besides the player.
            Assert.DoesNotContain(Assert.IsType<StreetRace>(RaceManager.Instance.Race).drivers, d => !d.isPlayer);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AChallengeIsNotRacedWhenThePlayerOwnsTheCarsOfAllItsRivals()
    {
        try
        {
            Driver player = Arrive();
            // A first place in both the Race and the time trial opens the Challenge card.
            RaceManager.Instance.Unlock("Redland", "Race", 1);
            RaceManager.Instance.Unlock("Redland", "TimeLap", 1);
            Send(GameEventType.GAME, "Race", "Redland");
            // The skill is set so the skill rule is met and only the rivals' cars decide. The
            // message is then searched in every active Text.
            player.Skill = Driver.Skills.AMATEUR;
            foreach (string driver in GM.Instance.driverNames)
                player.CarList.Add(("drivers." + driver + ".car_race").i18n());
            Card("Redland_Challenge").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(3);
            Assert.Contains("Your car is not suitable for this race", Object.FindObjectsOfType<Text>().Select(t => t.text));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AChallengeAsksForItsSkillAndTheWarmUpStartFromTheLobbyWithOneOpponentAndNone()
    {
        try
        {
            Driver player = Arrive();
            GM.Instance.ChangeSpeed(4f);
            RaceManager.Instance.Unlock("Redland", "Race", 1);
            RaceManager.Instance.Unlock("Redland", "TimeLap", 1);
            Send(GameEventType.GAME, "Race", "Redland");
            Card("Redland_Challenge").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(3);
            // Without the Amateur skill the challenge does not start, and a speech bubble lists
            // the unmet rule.
            Assert.Null(RaceManager.Instance.Race);
            Assert.Equal("Your car doesn't fit the rules of this race:\n- Skill: Amateur", Shown("/UI/Dialogs/SpeechBubble/Message"));
            player.Skill = Driver.Skills.AMATEUR;
            Card("Redland_Challenge").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(3);
            Challenge challenge = Assert.IsType<Challenge>(RaceManager.Instance.Race);
            // A challenge has exactly one rival, and he has the same skill.
            Driver rival = challenge.drivers.Single(d => !d.isPlayer);
            Assert.Equal(Driver.Skills.AMATEUR, rival.Skill);
            Asked();
            Assert.Equal(rival.Name, Shown("/UI/Dialogs/DialogBox/Speaker"));
            Submit(50);
            // The rival is passed first at every crossing, so the player finishes second. The lost
            // bet of $1000 takes 5000 to 4000.
            Cross("finish", rival, player);
            Laps(1, 5f, rival, player);
            Wait(1.5f);
            Assert.Equal(2, player.result.position);
            Assert.Equal("You lost", Shown("/ChallengeOver/Background/Result"));
            Assert.Equal(4000, player.Balance);
            Submit();

            Card("Redland_Practice").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(3);
            Practice practice = Assert.IsType<Practice>(RaceManager.Instance.Race);
            // A warm-up has the player as its only driver.
            Assert.Single(practice.drivers);
            RedlandTests.Frames(10);
            Cross("finish", player);
            // One lap of three 20-second gaps gives a 60-second lap.
            Laps(1, 20f, player);
            Assert.InRange(player.result.laps.Single(), 59.9f, 60.1f);
            Assert.Equal(500f, player.result.money);
            RedlandTests.Frames(1);
            Assert.Equal("2", Shown("/Game/Canvas/TimeLapInfo/Lap")); // the time trial's HUD counts the warm-up's laps
            Assert.Null(GameObject.Find("/Game/Canvas/TimeLapInfo/LapCount")); // no lap count: a warm-up has no last lap
            Assert.Equal(PlayerController.State.DRIVE, GM.Instance.gameController.player.state);
        }
        finally
        {
            GM.Instance.ChangeSpeed(1f);
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheArrivalTaxiRideIsCharliesCarDrivenAlongItsRouteWhoseSpotsTellTheStory()
    {
        I18n.Instance.SetLang(Language.AUS);
        // No finished missions in the saved profile, so loading it starts the arrival taxi ride
        // instead of free drive.
        RedlandTests.SaveProfile("Rob", 0);
        try
        {
            RedlandTests.LoadOnProfileScreen();
            // Two seconds of frames let the taxi ride start.
            RedlandTests.Frames(120);
            TaxiRace ride = Assert.IsType<TaxiRace>(RaceManager.Instance.Race);
            Driver charlie = ride.drivers.Single();
            Assert.Equal("Charlie", charlie.Name);
            Assert.Equal("Charlie.Wanja_pickup_new", charlie.car.name);
            Assert.Equal(AIMode.Taxi, charlie.AI);

            string said = null;
            // The handler records the event name only if it is "welcome", so other UI events sent
            // at the same time do not count.
            GM.GameEvent subtitle = (name, data) => { if (name == "welcome") said = name; };
            GM.OnUIEvent += subtitle;
            // Charlie's car, not the player's, is driven through the spot. The spot is found among
            // inactive triggers too, by its command.
            DriveThrough(ride.GetComponentsInChildren<TriggerOnSpot>(true).First(t => t.command == "welcome"), charlie);
            // The handler is removed before asserting. OnUIEvent is static, and a leftover handler
            // would keep running in later tests.
            GM.OnUIEvent -= subtitle;
            Assert.Equal("welcome", said);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheMapOnTheGarageWallOpensTheWorldMapWhoseBackyardLeadsToTheLobbyAndWhoseTracksLoadTheirScenes()
    {
        try
        {
            Arrive();
            Send(GameEventType.GAME, "Garage");
            // The engine calls OnMouseDown when the mouse clicks the icon's collider.
            MapIcon wall = Object.FindObjectOfType<MapIcon>();
            MethodInfo click = typeof(MapIcon).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
            click.Invoke(wall, null);
            RedlandTests.Frames(3);
            Transform map = GM.Instance.GetUI("Map").transform;
            Assert.Equal("Noordu County", Shown("/Map/Noordu/Title"));
            // Gutta is undiscovered at this point, so only its unknown icon shows.
            Assert.True(map.Find("Noordu/GuttaUnknown").gameObject.activeSelf);
            Assert.False(map.Find("Noordu/Gutta").gameObject.activeSelf);
            Assert.Equal("Garage", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
            // Pushing the vertical axis down moves the selection off the Garage entry. Submit then
            // opens the Redland lobby and closes the map.
            Rewired.Device.SetAxis("UIVertical", -1f);
            RedlandTests.Frames(2);
            Submit();
            Assert.Null(GM.Instance.GetUI("Map"));
            Assert.Equal(GameController.Mode.RACE, GM.Instance.gameController.ActiveMode);
            Assert.Equal("Redland", Shown("/RaceLobby/Racemode_header_Redland(Clone)/Data_Name"));

            Press("/RaceLobby/LeaveTrack");
            Send(GameEventType.GAME, "Garage");
            // BoodjaLake is discovered before the map opens again, so its entry can be pressed in
            // Dooga County.
            Profile.Instance.Discover("BoodjaLake");
            click.Invoke(wall, null);
            Press("/Map/Noordu/DoogaTable");
            Assert.Equal("Dooga County", Shown("/Map/Dooga/Title"));
            Press("/Map/Dooga/BoodjaLake");
            RedlandTests.Frames(40);
            Assert.Equal("Boodja", SceneManager.GetActiveScene().name);
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Vector3 lake = GM.Instance.gameController.driveMode.alternativeCarPositions.Single(place => place.name == "BoodjaLake").position, car = GM.Instance.Player.car.transform.position;
            // Only x and z are compared, so the car's height after landing is not checked.
            Assert.Equal((lake.x, lake.z), (car.x, car.z)); // the car arrives at the lake
        }
        finally
        {
            RedlandTests.Leave();
        }
    }
}
