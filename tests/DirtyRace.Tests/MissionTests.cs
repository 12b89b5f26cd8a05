/*
 * Play-through tests of the mission flow. Each test saves and loads a profile through
 * RedlandTests, and then drives the running game by stepping frames with named input actions.
 * Physics trigger and mouse callbacks are invoked through reflection, and buttons are clicked by
 * invoking their onClick. The assertions check mission semaphores and results, the player's
 * balance, the active scene and mode, and UI texts found by their scene path. Every test ends with
 * RedlandTests.Leave in a finally block, so a failure still leaves the game ready for the next
 * test. The helpers Answer, Other and Said wait up to 900 frames for the dialog UI before
 * asserting.
 */
using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MissionTests
{
    /// <summary>
    /// The dialog box is looked up again on every use rather than cached.
    /// </summary>
    static DialogBox Box => GameObject.Find("/UI/Dialogs").GetComponent<DialogManager>().dialogBox;

    /// <summary>
    /// Gives null when the object or its Text component is missing, so an assertion compares
    /// against null instead of throwing.
    /// </summary>
    static string Shown(string path) => GameObject.Find(path)?.GetComponent<Text>()?.text;

    /// <summary>Answers the dialog box with the focused answer, as the player's submit does, once the speech bubbles before it are gone.</summary>
    static void Answer(string expected)
    {
        // If the box is still inactive after 900 frames, the Assert below fails the test right
        // here.
        for (int i = 0; i < 900 && !Box.gameObject.activeSelf; i++) RedlandTests.Frames(1);
        Assert.True(Box.gameObject.activeSelf);
        Assert.Equal(expected, Box.msgText.text);
        RedlandTests.Frames(2, "UISubmit");
    }

    /// <summary>Lets the game run until Charlie's speech bubble says that line (what he says before it has its time).</summary>
    static void Said(string dialog)
    {
        string text = ("dialog." + dialog + ".text").i18n();
        // The loop polls one frame at a time until the bubble shows the localized text, with up to
        // 900 frames for the lines before it.
        for (int i = 0; i < 900 && Shown("/UI/Dialogs/SpeechBubble/Message") != text; i++) RedlandTests.Frames(1);
        Assert.Equal(text, Shown("/UI/Dialogs/SpeechBubble/Message"));
    }

    /// <summary>
    /// Loads a profile with no car given, and with the listed missions already done.
    /// </summary>
    static void Load(params string[] missionsDone) => Load(null, missionsDone);

    /// <summary>The same, with the player's car of that model.</summary>
    static void Load(string car, string[] missionsDone)
    {
        // The language, the clock at 8 hours, and the mission timer and race points are all set
        // before saving, so every test starts from the same state. The balance passed is 100,
        // which the job tests check against later.
        I18n.Instance.SetLang(Language.AUS);
        Profile.time = GM.OneHour * 8;
        MissionControl.Instance.LastMissionTime = 0;
        MissionControl.Instance.raceMissionPoints = 0;
        RedlandTests.SaveProfile("Ruby", 100, car, missionsDone);
        RedlandTests.LoadOnProfileScreen();
    }

    [Fact]
    public void ArriveMissionRidesTheNewPlayerInCharliesTaxiToTheMotelGivesTheStartingCashOfTheGameModeAndOffersTheMotelMission()
    {
        try
        {
            Load();
            // Waits up to 300 frames for the taxi race whose first driver is in Taxi mode.
            for (int i = 0; i < 300 && !(RaceManager.Instance.Race is TaxiRace ride && ride.drivers.Count > 0 && ride.drivers[0].AI == AIMode.Taxi); i++) RedlandTests.Frames(1);
            TaxiRace taxi = Assert.IsType<TaxiRace>(RaceManager.Instance.Race);
            Driver charlie = taxi.drivers.Single();
            Assert.Equal(PlayerController.State.PASSENGER, GM.Instance.gameController.player.state);
            Assert.Equal(GameModes.MEDIUM, Profile.Instance.GameMode);

            // Charlie's car drives into the route's finish spot: physics would tell the spot that its body entered.
            TriggerOnSpot finish = taxi.GetComponentsInChildren<TriggerOnSpot>().Single(t => t.command == "finish");
            Collider body = charlie.car.GetComponentsInChildren<Collider>().First(c => c.name == "body");
            // Calling the private OnTriggerEnter directly updates the mission in the same frame,
            // so the semaphore can be asserted right away.
            typeof(TriggerOnSpot).GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(finish, new object[] { body });
            Assert.Equal(Mission.TaskState.DONE, MissionControl.Instance.Mission.GetSemaphoreValue("motel_reached"));
            Answer("dialog.arrive_finish.text".i18n());
            RedlandTests.Frames(3);

            // The starting cash checked for the MEDIUM game mode is 10000.
            Assert.Equal(10000, GM.Instance.Player.Balance);
            Assert.Null(RaceManager.Instance.Race);
            Assert.Equal(GameController.Mode.HOME, GM.Instance.gameController.ActiveMode);
            Assert.Equal(PlayerController.State.HOME, GM.Instance.gameController.player.state);
            Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["ArriveMission"].lastResult);
            Assert.Equal("MotelMission", MissionControl.Instance.MissionName);
            Answer("dialog.motel_intro.text".i18n());
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void MotelMissionGoesFromTheMotelThroughSleepToTheGarageAndThenTheFirstRaceIsOffered()
    {
        try
        {
            Load("ArriveMission");
            Assert.Equal(GameController.Mode.HOME, GM.Instance.gameController.ActiveMode);
            Assert.Equal("MotelMission", MissionControl.Instance.MissionName);
            Answer("dialog.motel_intro.text".i18n());
            Assert.True(MissionControl.Instance.Mission.Accepted);
            Assert.Equal("Button_Sleep", FocusManager.Instance.GetFocusedItem().name);
            Assert.False(GameObject.Find("/HomeUI/Button_Drive").GetComponent<Button>().interactable);

            // The first submit presses the focused Sleep button, and the 600 frames give the sleep
            // time to end.
            RedlandTests.Frames(2, "UISubmit");
            RedlandTests.Frames(600);
            Assert.Equal(Mission.TaskState.DONE, MissionControl.Instance.Mission.GetSemaphoreValue("motel_slept"));
            Assert.Equal("Button_Drive", FocusManager.Instance.GetFocusedItem().name);
            RedlandTests.Frames(2, "UISubmit");
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(Mission.TaskState.DONE, MissionControl.Instance.Mission.GetSemaphoreValue("motel_left"));

            // Menu and then submit bring the player from driving into the garage.
            RedlandTests.Frames(2, "Menu");
            RedlandTests.Frames(2, "UISubmit");
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            Answer("dialog.motel_finish.text".i18n());
            Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["MotelMission"].lastResult);
            Assert.Equal("mission.info.success".i18n(), Shown("/MissionInfo/Result"));

            RedlandTests.Frames(2, "UICancel");
            RedlandTests.Frames(30);
            Assert.Equal("FirstRaceMission", MissionControl.Instance.MissionName);
            Assert.Equal(1, MissionControl.Instance.completedMissions["MotelMission"].successes);
            Assert.False(MissionControl.Instance.IsTutorialsCompleted());
            // The missions are cleared before the profile is reloaded, so the records asserted
            // afterwards can only come from the save.
            MissionControl.Instance.completedMissions.Clear();
            Profile.Instance.LoadProfile(3);
            Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["MotelMission"].lastResult);
            Assert.Equal(1, MissionControl.Instance.completedMissions["MotelMission"].successes);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void FirstRaceMissionGivesItsCarFixedServicedAndRacedThenTheStarterCarAndEndsTheTutorial()
    {
        try
        {
            Load("ArriveMission", "MotelMission");
            RedlandTests.Frames(3);
            FirstRaceMission mission = (FirstRaceMission)MissionControl.Instance.Mission;
            CarLogic car = GM.Instance.Player.car;
            Assert.Equal("Walea_75", car.Name);
            // The loaded car's oil filter starts at 0.1, which the badge later shows as "10%".
            Assert.Equal(0.1f, car.Get("OilFilter", "Root").Modifier);
            Assert.Equal("Button_Mission", FocusManager.Instance.GetFocusedItem().name);

            RedlandTests.Frames(2, "UISubmit");
            Answer("dialog.firstrace_accept.text".i18n());
            Assert.Equal("mission.task.change_oilfilter".i18n(), Shown("/MissionInfo/Tasks/task/Description"));
            RedlandTests.Frames(2, "UICancel");
            RedlandTests.Frames(30);
            Assert.Equal("dialog.firstrace_mechanicmode.text".i18n(), Shown("/UI/Dialogs/SpeechBubble/Message"));

            // The repair view, as the player goes through it: the lift up, the engine among the root parts (UIPageNext), the oil
            // filter among its mounts (right), off; a new one from the newspaper on the empty mount; the lift down.
            Assert.Equal("MainIcon_Repair", EconomyTests.Focused());
            RedlandTests.Frames(2, "UISubmit");
            Assert.Equal("ServiceIconLift", EconomyTests.Focused());
            RedlandTests.Frames(2, "UISubmit");
            RedlandTests.Frames(150);
            Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("raiselift"));
            // Pages through up to 40 root parts until the mechanic view reaches the motor's mount.
            for (int i = 0; i < 40 && GM.lastMechanicRoot.name != "MotorMount"; i++) RedlandTests.Frames(2, "UIPageNext");
            Said("firstrace_findoilfilter");
            EconomyTests.Move("UIVertical", 1); // the lift, disabled once up, gives the focus up
            EconomyTests.Move("UIVertical", -1);
            // Moves right up to 20 times until the oil filter's mount is selected.
            for (int i = 0; i < 20 && GM.lastMechanicSub.name != "OilFilterMount"; i++) EconomyTests.Move("UIHorizontal", 1);
            Said("firstrace_removefilter");
            Assert.Equal("10%", Shown("/Game/Garage/GarageUI/MechanicButtons/MechanicButtonSub/ConditionBadge/Condition"));
            // Two submits open the mount and take the filter off. The assert after them checks
            // that the car no longer has it.
            RedlandTests.Frames(2, "UISubmit");
            RedlandTests.Frames(2, "UISubmit");
            Assert.Null(car.Get("OilFilter", "Root"));
            Assert.Equal("ServiceIconNewspaper", EconomyTests.Focused());
            RedlandTests.Frames(2, "UISubmit");
            for (int i = 0; i < 3; i++) RedlandTests.Frames(2, "UIPageNext");
            // Clicks the newspaper advert whose id is the mission's first required part, and then
            // its Buy button.
            GM.Instance.GetUI("Newspaper").GetComponentsInChildren<AdvertTemplate>(true).First(a => a.id == mission.requiredParts[0]).GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(1);
            GameObject.Find("/Dialog_Newspaper_Parts/Btn_Buy").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(2, "UICancel");
            Assert.Equal("MechanicButtonSub", EconomyTests.Focused());
            for (int i = 0; i < 3; i++) RedlandTests.Frames(2, "UISubmit"); // the storage's parts for the mount, the new filter, Install
            Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("filterchanged"));
            EconomyTests.Move("UIVertical", -1);
            Assert.Equal("ServiceIconLift", EconomyTests.Focused());
            RedlandTests.Frames(2, "UISubmit");
            RedlandTests.Frames(150);

            // The service through its panels, each closed with Cancel; the garage's message shows in this game started in the garage.
            Assert.Equal("ServiceIconOil", EconomyTests.Focused());
            for (int i = 0; i < 3; i++) RedlandTests.Frames(2, "UISubmit"); // the oil panel, Change, Change again
            EconomyTests.Until("The oil is fine.");
            foreach (string service in new[] { "ServiceIconWater", "ServiceIconWash" })
            {
                RedlandTests.Frames(2, "UICancel");
                RedlandTests.Frames(2);
                Assert.Equal(service, EconomyTests.Focused());
                RedlandTests.Frames(2, "UISubmit");
                RedlandTests.Frames(2, "UISubmit");
            }
            Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("waterfilled"));
            RedlandTests.Frames(30);

            // Gutta opens at its lobby, which the mission skips: its race is added at once and counted down.
            Answer("dialog.firstrace_gorace.text".i18n());
            RedlandTests.Frames(40);
            Assert.Equal("Gutta", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            RaceLap race = Assert.IsType<RaceLap>(RaceManager.Instance.Race);
            Assert.Equal("Mission_RaceLap_FirstRaceMisson", race.name);
            // Both sides are sorted, so the comparison does not depend on the grid order.
            Assert.Equal(new[] { "joe", "noah", "uwan" }, race.drivers.Where(d => !d.isPlayer).Select(d => d.Id).OrderBy(id => id));
            // Running at 4 times speed shortens the race's waits. The finally block resets the
            // speed even when an assert fails.
            GM.Instance.ChangeSpeed(4f);
            RaceTests.Wait(3.4f);
            Assert.True(race.Running);
            Driver player = GM.Instance.Player;
            RaceTests.Cross("finish", player);
            RaceTests.Laps(2, 3f, player);
            RaceTests.Wait(1.5f);
            Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("racedone"));
            Assert.Equal(1, player.result.position);
            Assert.Equal("RaceOver", GM.Instance.GetCurrentWindowName());
            GM.Instance.ChangeSpeed(1f);
            RedlandTests.Frames(2, "UISubmit");
            RedlandTests.Frames(60);
            Assert.Equal("Redland", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(3 + 1, player.RacePoints);

            Answer("dialog.firstrace_finish_getcar.text".i18n());
            Assert.True(MissionControl.Instance.IsTutorialsCompleted());
            Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["FirstRaceMission"].lastResult);
            Assert.False(GM.Instance.Player.HasCar("Walea_75"));
            Assert.True(GM.Instance.Player.HasCar("Walea_startercar_medium"));
        }
        finally
        {
            GM.Instance.ChangeSpeed(1f);
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AJobIsTakenFromCharlieItsCarFixedWithTheBudgetAndThePayKeptByTheProfile()
    {
        try
        {
            Load("Wanja_SE_4x4", Tutorial);
            GM.Instance.Event(GameEventType.GAME, "Garage");
            RedlandTests.Frames(2);
            Driver player = GM.Instance.Player;
            int cars = player.CarList.Count;
            GM.Instance.Event(GameEventType.UI, "charlie", "");
            Answer("dialog.charlie_job_offer.text".i18n());
            Job job = player.job;
            Assert.NotNull(job);
            Assert.Same(job.Car, player.car);
            Assert.Equal(job.budget, player.Balance);
            Assert.Equal(job.text, Shown("/JobHeader/Problem"));
            Assert.Equal(I18n.Currency(job.budget, true), Shown("/JobHeader/Balance"));
            RedlandTests.Frames(2);
            Assert.Equal(job.text, Shown("/UI/Dialogs/SpeechBubble/Message"));
            RedlandTests.Frames(600);

            GM.Instance.Event(GameEventType.UI, "charlie", "");
            Answer("dialog.charlie_job_unfinished.text".i18n());
            Assert.Same(job, player.job);

            // Only the parts the job covers are restored: condition is set full, oil is filled to
            // its maximum, and ignition timing is set to 1.
            foreach (VComp part in job.Car.parts.Where(job.Contains))
            {
                part.Modifier = 1f;
                if (part is Oil oil) oil.Amount = oil.MaxAmount;
                if (part is Ignition ignition) ignition.Timing = 1f;
            }
            // Taking 20 off stands for money spent out of the budget.
            player.Balance -= 20;
            GM.Instance.Event(GameEventType.UI, "charlie", "");
            Assert.Null(player.job);
            Assert.Equal(100 + job.budget - 20 + job.bonus, player.Balance);
            Assert.Equal(job.budget - 20 + job.bonus, Profile.Instance.jobIncome);
            RedlandTests.Frames(2);
            Assert.Null(GameObject.Find("/JobHeader"));
            Assert.Equal("Wanja_SE_4x4", player.car.Name);
        }
        finally
        {
            // Cancels any job still open, so a failing test does not pass one on to the next.
            GM.Instance.Player.job?.Cancel();
            GM.Instance.Player.job = null;
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AJobOfferTurnedDownLeavesNoJobAndAJobGivenBackTakesItsCarAndBudgetAway()
    {
        try
        {
            Load("Wanja_SE_4x4", Tutorial);
            GM.Instance.Event(GameEventType.GAME, "Garage");
            RedlandTests.Frames(2);
            Driver player = GM.Instance.Player;
            GM.Instance.Event(GameEventType.UI, "charlie", "");
            // The first offer is turned down with the other answer. The balance stays at the saved
            // 100.
            Other("dialog.charlie_job_offer.text".i18n(), "dialog.charlie_job_offer.action_text2".i18n());
            Assert.Null(player.job);
            Assert.Equal(100, player.Balance);

            GM.Instance.Event(GameEventType.UI, "charlie", "");
            Answer("dialog.charlie_job_offer.text".i18n());
            Job job = player.job;
            Assert.NotNull(job);
            string car = job.Car.Name;
            GM.Instance.Event(GameEventType.UI, "charlie", "");
            Other("dialog.charlie_job_unfinished.text".i18n(), "dialog.charlie_job_unfinished.action_text2".i18n());
            Assert.Null(player.job);
            Assert.Equal(100, player.Balance);
            // the player's own car is back and the job's car is gone from the garage (its name, the model and a running number,
            // may be a model's name: then the profile's list keeps it, as the game's RemoveCar does not touch the profile)
            Assert.Equal("Wanja_SE_4x4", player.car.Name);
            // Only the game's loaded cars are checked. The explanation is in the comment above.
            Assert.False(GM.Instance.loadedCars.ContainsKey(car));
            RedlandTests.Frames(2);
            Assert.Null(GameObject.Find("/JobHeader"));
        }
        finally
        {
            GM.Instance.Player.job?.Cancel();
            GM.Instance.Player.job = null;
            RedlandTests.Leave();
        }
    }

    /// <summary>Moves the dialog box's focus to the answer left of it, as the player's UIHorizontal does, and submits it.</summary>
    static void Other(string expected, string answer)
    {
        for (int i = 0; i < 900 && !Box.gameObject.activeSelf; i++) RedlandTests.Frames(1);
        Assert.Equal(expected, Box.msgText.text);
        // The axis is pushed left for one frame and then released, so the focus moves a single
        // step.
        Rewired.Device.SetAxis("UIHorizontal", -1f);
        RedlandTests.Frames(1);
        Rewired.Device.SetAxis("UIHorizontal", 0f);
        RedlandTests.Frames(1);
        Assert.Equal(answer, EventSystem.current.currentSelectedGameObject.GetComponentInChildren<Text>().text);
        RedlandTests.Frames(2, "UISubmit");
    }

    [Fact]
    public void ATowPlaceOnTheRoadAsksForATowTheTowCarHooksItsCarAndTheTowMissionIsGivenUpOrPaidWhenTowedIn()
    {
        try
        {
            I18n.Instance.SetLang(Language.AUS);
            Profile.time = GM.OneHour * 8;
            // An empty poi with a zero cooldown expiry is set before loading, so a tow place can
            // be set up on the road.
            VProp noPlace = new VProp();
            noPlace.SetString("poi", "");
            noPlace.SetDouble("cooldownExpiry", 0);
            TowPlaceManager.Instance.SetTowPlaceProps(noPlace);
            RedlandTests.SaveProfile("Ruby", 100, "Wanja_SE_4x4", Tutorial);
            RedlandTests.LoadOnProfileScreen();
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            CarLogic towCar = GM.Instance.Player.car;
            Assert.NotNull(towCar.tow);

            // Runs the whole hook-up and returns the accepted mission. The broken car must stand
            // within 1 unit of its place, the client must not be a mechanic, the trigger must be
            // entered, and the offer must be answered. The tow car is then put 6 units in front of
            // the broken car, facing the same way, before Tow is pressed.
            TowMission TakeTowPlace()
            {
                TowPlace place = GameObject.Find("/Game/Drive/TowPlace").GetComponent<TowPlace>();
                CarLogic broken = GM.Instance.GetCar(place.brokeDownCar);
                Assert.True(Vector3.Distance(place.carposition.position, broken.transform.position) < 1f);
                float budget = TowPlaceManager.Instance.Budget;
                VProp notMechanic = new VProp();
                notMechanic.SetBool("isMechanic", false);
                TowPlaceManager.Instance.SetTowPlaceProps(notMechanic);
                Touch(place.activatorCollider.GetComponent<TriggerOnSpot>(), "OnTriggerEnter", Body(towCar));
                Answer("dialog.towplace.text".i18n(budget));
                TowMission mission = (TowMission)MissionControl.Instance.Mission;
                Assert.Equal(place.brokeDownCar, mission.missionCar);
                Assert.Same(broken, mission.car);
                Assert.Equal(place.customer.Id, mission.client);
                // The mission's payout is the tow place's budget times Mission.payoutFactor.
                Assert.Equal(budget * Mission.payoutFactor, mission.finishMoney);
                RedlandTests.Frames(30);
                Assert.True(mission.Accepted);

                // the tow car backs up to the broken car's front, its tow's trigger meets the car's body, and the player presses Tow
                towCar.SetPosition(broken.transform.position + broken.transform.forward * 6f, broken.transform.rotation);
                Touch(towCar.tow, "OnTriggerEnter", Body(broken));
                RedlandTests.Frames(2, "Tow");
                RedlandTests.Frames(200);
                Assert.True(towCar.towing);
                Assert.Equal(Tow.State.TOWING, towCar.tow.CurrentState);
                Assert.Same(broken, towCar.tow.othercar);
                Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("missioncar_hooked"));
                Assert.Null(mission.GetMapPlace());
                return mission;
            }

            // Tow again unhooks the car: the mission asks for it to be towed in, and is given up
            TowMission given = TakeTowPlace();
            string givenCar = given.missionCar;
            RedlandTests.Frames(2, "Tow");
            Assert.False(towCar.towing);
            MissionButton();
            RedlandTests.Frames(2);
            // The secondary submit shows the mission's help bubble, and the third submit asks to
            // cancel the mission.
            RedlandTests.Frames(2, "UISubmitSecondary");
            RedlandTests.Frames(2);
            Assert.Equal("mission.help.tow_car".i18n(), Shown("/UI/Dialogs/SpeechBubble/Message"));
            RedlandTests.Frames(2, "UISubmitThird");
            Answer("dialog.charlie_cancel_misison.text".i18n());
            Assert.Equal(Mission.Result.SKIPPED, MissionControl.Instance.completedMissions[given.name].lastResult);
            // A given-up tow mission also removes its car from the game.
            Assert.Null(GM.Instance.GetCar(givenCar));
            RedlandTests.Frames(2, "UICancel");
            RedlandTests.Frames(2);

            // a day later another car waits on the road; towed in to the garage, it is paid for
            Profile.time += GM.OneDay;
            GM.Instance.Event(GameEventType.GAME, "Drive");
            RedlandTests.Frames(2);
            TowMission paid = TakeTowPlace();
            double balance = GM.Instance.Player.Balance;
            GM.Instance.Event(GameEventType.GAME, "Garage");
            RedlandTests.Frames(30);
            Assert.False(towCar.towing);
            Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions[paid.name].lastResult);
            // Towing into the garage pays exactly finishMoney and removes the towed car.
            Assert.Equal(balance + paid.finishMoney, GM.Instance.Player.Balance);
            Assert.Null(GM.Instance.GetCar(paid.missionCar));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    /// <summary>
    /// First throws when the car has no collider named "body".
    /// </summary>
    static Collider Body(CarLogic car) => car.GetComponentsInChildren<Collider>().First(c => c.name == "body");

    /// <summary>Calls a trigger's own physics message (OnTriggerEnter, OnTriggerExit) with the collider that touched it, as physics would.</summary>
    static void Touch(Component trigger, string message, Collider other) =>
        trigger.GetType().GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(trigger, new object[] { other });

    /// <summary>
    /// The three missions whose completion marks the tutorial as done.
    /// </summary>
    static readonly string[] Tutorial = { "ArriveMission", "MotelMission", "FirstRaceMission" };

    /// <summary>
    /// Writes a COMPLETED record with the given trigger count and end time. Its other counters are
    /// 0.
    /// </summary>
    static void Done(string mission, int triggers, double lastEnd)
    {
        MissionControl.Instance.completedMissions[mission] = new Mission.SaveData(triggers, 0, 0, 0, 0f, 0f, Mission.Result.COMPLETED) { lastEnd = lastEnd };
    }

    /// <summary>The garage's mission button: Charlie offers a mission when none is on, else it shows the one on.</summary>
    static void MissionButton()
    {
        if (GM.Instance.gameController.ActiveMode != GameController.Mode.GARAGE)
        {
            GM.Instance.Event(GameEventType.GAME, "Garage");
            RedlandTests.Frames(2);
        }
        GameObject.Find("/Game/Garage/GarageUI/Profile/Button_Mission").GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void AfterTheTutorialTheMostFrequentNewMissionComesFirstThenTheLeastTriggeredOneOffCooldown()
    {
        try
        {
            Load(Tutorial);
            MissionButton();
            Assert.Equal("Dealer_Family_Low", MissionControl.Instance.MissionName);
            MissionControl.Instance.RemoveMission();

            Profile.time = 10 * GM.OneDay;
            Done("Dealer_Family_Low", 0, Profile.time - GM.OneDay);
            Done("PetrolMission", 6, 0);
            Done("Dealer_Worker_Medium", 3, 0);
            MissionButton();
            Assert.Equal("Dealer_Worker_Medium", MissionControl.Instance.MissionName);
            MissionControl.Instance.RemoveMission();

            Done("Dealer_Worker_Medium", 3, Profile.time);
            Done("PetrolMission", 6, Profile.time);
            MissionButton();
            Assert.Null(MissionControl.Instance.Mission);
            Assert.Equal("", MissionControl.Instance.MissionName);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    /// <summary>Past the tutorial with every other mission on its cooldown: the mission button offers this one.</summary>
    static Mission Offer(string mission)
    {
        // Every mission in the localized list except the wanted one is marked done now, which
        // leaves only the wanted mission off its cooldown.
        foreach (string other in "common.mission.missions".i18n().Split(','))
            if (other != mission) Done(other, 1, Profile.time);
        MissionButton();
        Assert.Equal(mission, MissionControl.Instance.MissionName);
        return MissionControl.Instance.Mission;
    }

    static void OfferPetrol()
    {
        Load(Tutorial);
        Offer("PetrolMission");
        Answer("dialog.petrol_intro.text".i18n());
        Assert.True(MissionControl.Instance.Mission.Accepted);
    }

    /// <summary>A race the player finished at Gutta, as the race keeps it: the track is open for missions.</summary>
    static void RaceResult(string race, int position)
    {
        // The result is stored under its own Key, replacing any earlier result for the same race.
        RaceResult result = new RaceResult { trackID = "Gutta", race = race, mode = Race.Mode.RACE, driver = GM.Instance.Player.Name, position = position, finished = true };
        Profile.Instance.bestResults[result.Key] = result;
    }

    [Fact]
    public void PetrolMissionIsWalkedToTheServoAndBackAndPaysItsRewardOnce()
    {
        try
        {
            OfferPetrol();
            PetrolMission mission = (PetrolMission)MissionControl.Instance.Mission;
            GM.Instance.Event(GameEventType.GAME, "Drive");
            RedlandTests.Frames(2);
            Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("left_garage"));

            // The event stands in for buying petrol at the station. After it, only the route back
            // is shown.
            GM.Instance.Event(GameEventType.GAME, "petrol_purchased", "");
            Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("has_fuel"));
            Assert.True(mission.waypoints_back.activeSelf);
            Assert.False(mission.waypoints.activeSelf);

            GM.Instance.Event(GameEventType.GAME, "Garage");
            RedlandTests.Frames(30);
            double balance = GM.Instance.Player.Balance;
            Answer("dialog.petrol_finish.text".i18n());
            // The petrol reward is 50.
            Assert.Equal(balance + 50, GM.Instance.Player.Balance);
            Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["PetrolMission"].lastResult);
            Assert.Equal("Paid " + I18n.Currency(50), Shown("/MissionInfo/Result"));

            // Sending the progress and garage events again must not pay a second time or count a
            // second success.
            GM.Instance.Event(GameEventType.GAME, "CheckMissionProgress");
            GM.Instance.Event(GameEventType.GAME, "EnteredToGarage");
            RedlandTests.Frames(60);
            Assert.Equal(balance + 50, GM.Instance.Player.Balance);
            Assert.Equal(1, MissionControl.Instance.completedMissions["PetrolMission"].successes);
            RedlandTests.Frames(2, "UICancel");
            RedlandTests.Frames(2);
            Assert.Null(MissionControl.Instance.Mission);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void RaceMissionIsAcceptedWonAtItsTrackAndPaidBackAtTheGarage()
    {
        try
        {
            Load(Tutorial);
            // A winning result on the first race mission's race makes Gutta available for
            // missions.
            RaceResult("Mission_RaceLap_FirstRaceMisson", 1); // the first race mission's race opened Gutta
            Mission mission = Offer("Racer_Quicky");
            RedlandTests.Frames(2);
            Assert.Contains("Gutta", Box.msgText.text);
            RedlandTests.Frames(2, "UISubmit");
            Assert.True(mission.Accepted);
            Assert.Equal("Gutta_RaceLap", mission.GetRaceEvent());
            Assert.Equal("Gutta", mission.GetMapPlace());
            Driver player = GM.Instance.Player;
            player.SetActiveCar("Walea_75");
            // The mission car is set the way the player's choice would set it.
            mission.missionCar = player.car.name; // the car the player marks for the mission
            double balance = player.Balance;

            // The wall map's Gutta goes to the track, whose lobby offers the mission's race.
            Profile.Instance.Discover("Gutta");
            // The wall map opens through the private OnMouseDown of the first MapIcon found.
            typeof(MapIcon).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Object.FindObjectOfType<MapIcon>(), null);
            RedlandTests.Frames(3);
            GameObject.Find("/Map/Noordu/Gutta").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(40);
            Assert.Equal("Gutta", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal("Gutta", Shown("/RaceLobby/Racemode_header_Gutta(Clone)/Data_Name"));
            EventCard card = GameObject.Find("/RaceLobby/Cards").GetComponentsInChildren<EventCard>().Single(c => c.mission);
            Assert.Equal("Gutta Quick Race", card.title.text);
            card.GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(3);
            RaceLap race = Assert.IsType<RaceLap>(RaceManager.Instance.Race);
            // The race's non-player drivers must be exactly the mission's opponents, with 5
            // drivers in all.
            Assert.Equal(((RaceMission)mission).opponents.Select(d => d.Id).OrderBy(id => id), race.drivers.Where(d => !d.isPlayer).Select(d => d.Id).OrderBy(id => id));
            Assert.Equal(5, race.drivers.Count);
            GM.Instance.ChangeSpeed(4f);
            RaceTests.Wait(3.4f);
            Assert.True(race.Running);
            RaceTests.Cross("finish", player);
            RaceTests.Laps(2, 3f, player);
            RaceTests.Wait(1.5f);
            Assert.Equal(1, player.result.position);
            Assert.Equal("RaceOver", GM.Instance.GetCurrentWindowName());
            GM.Instance.ChangeSpeed(1f);
            RedlandTests.Frames(2, "UISubmit");
            RedlandTests.Frames(5);
            Assert.Equal(Mission.TaskState.DONE, mission.IsMissionComplete());
            Assert.DoesNotContain(GameObject.Find("/RaceLobby/Cards").GetComponentsInChildren<EventCard>(), c => c.mission);
            GameObject.Find("/RaceLobby/LeaveTrack").GetComponent<Button>().onClick.Invoke();
            RedlandTests.Frames(60);
            Assert.Equal("Redland", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            MissionButton();
            RedlandTests.Frames(2);
            Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["Racer_Quicky"].lastResult);
            Assert.Equal(1, MissionControl.Instance.raceMissionPoints);
            // The 500 reward is paid only once the mission button is pressed back in the garage.
            Assert.Equal(balance + 500, GM.Instance.Player.Balance);
            Assert.Equal("Paid " + I18n.Currency(500), Shown("/MissionInfo/Result"));
        }
        finally
        {
            GM.Instance.ChangeSpeed(1f);
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AChallengeMissionIsCancelledWhenThePlayerWonTheCarsOfAllItsRivals()
    {
        try
        {
            Load(Tutorial);
            RaceResult("Mission_RaceLap_FirstRaceMisson", 1);
            // Every driver's offroad car is added to the prize cars, so no rival is left to race
            // against, and the challenge is cancelled as soon as it is offered.
            Profile.Instance.skill = Driver.Skills.AMATEUR;
            foreach (string driver in GM.Instance.driverNames)
                Profile.Instance.prizeCars.Add(("drivers." + driver + ".car_offroad").i18n());
            Offer("Racer_Challenge");
            RedlandTests.Frames(2);
            Assert.Equal(Mission.Result.SKIPPED, MissionControl.Instance.completedMissions["Racer_Challenge"].lastResult);
            Assert.Equal("Cancelled", Shown("/MissionInfo/Result"));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void DealerMissionAsksForACarItsDeliveryPlaceWaitsOnTheRoadTurnsAwayACarShortOfAPartAndTakesAndPaysForTheWholeCar()
    {
        try
        {
            Load(Tutorial);
            DealerMission mission = (DealerMission)Offer("Dealer_Family_Low");
            RedlandTests.Frames(2);
            Assert.Contains(mission.GetPrize(false), Box.msgText.text);
            RedlandTests.Frames(2, "UISubmit");
            Assert.True(mission.Accepted);
            Assert.Contains(mission.requestedBrand, new[] { "Buthanbang", "Wanja" });
            Assert.True(mission.finishMoney > 0);
            Assert.Equal(mission.deliverPoi, mission.GetMapPlace());

            Driver player = GM.Instance.Player;
            player.AddCar(mission.requestedBrand);
            // The requested car is added and made active, so it is the car driven to the delivery
            // spot.
            player.SetActiveCar(mission.requestedBrand);
            mission.missionCar = mission.requestedBrand;
            GM.Instance.Event(GameEventType.GAME, "Drive");
            RedlandTests.Frames(2);
            DeliveryPlace place = mission.GetComponentInChildren<DeliveryPlace>();
            Assert.True(place.gameObject.activeSelf);
            Assert.Equal(place.places.Find(mission.deliverPoi).localPosition, place.transform.position);

            VComp horn = player.car.Get("Horn");
            // The horn is detached and destroyed, and the car is initialized again so its part
            // list no longer has it. The delivery must then be rejected.
            horn.Detach(null, false);
            VFactory.Instance.DestroyPart(horn, false);
            player.car.Init();
            Collider body = Body(player.car);
            TriggerOnSpot spot = place.GetComponentInChildren<TriggerOnSpot>();
            Touch(spot, "OnTriggerEnter", body);
            Answer("dialog.missioncar_delivered_rejected.text".i18n());
            Assert.True(mission.missingpartProblem);
            Assert.NotEqual(Mission.TaskState.DONE, mission.GetSemaphoreValue("missioncar_delivered"));
            Assert.Equal(AIMode.Player, player.AI);

            // A new horn is mounted on the body, and the car is initialized again before retrying.
            VFactory.Instance.CreatePart("Horn", "Horn", "None").Attach(player.car.Get("Body").serial, "HornMount");
            player.car.Init();
            // Leaving the spot first lets the next entry count as a new arrival.
            Touch(spot, "OnTriggerExit", body);
            Touch(spot, "OnTriggerEnter", body);
            double balance = player.Balance;
            Answer("dialog.missioncar_delivered_accepted.text".i18n());
            Assert.False(mission.missingpartProblem);
            Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("missioncar_delivered"));
            RedlandTests.Frames(30);
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(balance + mission.finishMoney, player.Balance);
            Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["Dealer_Family_Low"].lastResult);
            Assert.False(player.HasCar(mission.requestedBrand));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AMissionEndsSkippedWhenTurnedDownOrGivenUpAndTimedOutWhenLate()
    {
        try
        {
            Load(Tutorial);
            RaceResult("Practice", 1);
            Mission quicky = Offer("Racer_Quicky");
            RedlandTests.Frames(2);
            Assert.True(Box.gameObject.activeSelf);
            // Menu closes the offer without accepting it, which records a skip.
            RedlandTests.Frames(2, "Menu");
            Assert.False(quicky.Accepted);
            Assert.Equal(Mission.Result.SKIPPED, MissionControl.Instance.completedMissions["Racer_Quicky"].lastResult);
            Assert.Equal("mission.info.skip".i18n(), Shown("/MissionInfo/Result"));
            RedlandTests.Frames(2, "UICancel");
            RedlandTests.Frames(2);
            Assert.Null(MissionControl.Instance.Mission);

            // Ten days later the mission is off its cooldown and can be offered again.
            Profile.time += 10 * GM.OneDay;
            Offer("Racer_Quicky");
            RedlandTests.Frames(2);
            RedlandTests.Frames(2, "UISubmit");
            Assert.True(MissionControl.Instance.Mission.Accepted);
            // Pressing the button during an accepted mission shows its info, which is still
            // UNFINISHED and has a Cancel option.
            MissionButton();
            RedlandTests.Frames(2);
            Assert.Equal(Mission.Result.UNFINISHED, MissionControl.Instance.completedMissions["Racer_Quicky"].lastResult);
            Assert.True(GameObject.Find("/MissionInfo/Cancel").activeSelf);
            RedlandTests.Frames(2, "UICancel");
            RedlandTests.Frames(2);
            Assert.NotNull(MissionControl.Instance.Mission);
            // Three more days pass, so the mission times out the next time it is checked.
            Profile.time += 3 * GM.OneDay;
            MissionButton();
            RedlandTests.Frames(2);
            Assert.Equal(Mission.Result.TIMEOUT, MissionControl.Instance.completedMissions["Racer_Quicky"].lastResult);
            Assert.Equal("mission.info.timeout".i18n(), Shown("/MissionInfo/Result"));
            RedlandTests.Frames(2, "UICancel");
            RedlandTests.Frames(2);

            // Leave resets the game between the two halves of this test, and the petrol mission
            // starts from a freshly loaded profile.
            RedlandTests.Leave();

            OfferPetrol();
            double balance = GM.Instance.Player.Balance;
            MissionButton();
            RedlandTests.Frames(2);
            Assert.True(GameObject.Find("/MissionInfo/Cancel").activeSelf);
            // The third submit starts the cancel and closes the info. The confirmed cancel counts
            // one skip and leaves the balance unchanged.
            RedlandTests.Frames(2, "UISubmitThird");
            Assert.Null(GameObject.Find("/MissionInfo"));
            Answer("dialog.charlie_cancel_misison.text".i18n());
            Assert.Equal(Mission.Result.SKIPPED, MissionControl.Instance.completedMissions["PetrolMission"].lastResult);
            Assert.Equal(1, MissionControl.Instance.completedMissions["PetrolMission"].skips);
            Assert.Equal("mission.info.skip".i18n(), Shown("/MissionInfo/Result"));
            Assert.Equal(balance, GM.Instance.Player.Balance);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AJobThatFindsNoTaskForItsCarGivesTheCarBackAndLeavesThePlayersMoney()
    {
        try
        {
            Load("Wanja_SE_4x4", Tutorial);
            GM.Instance.Event(GameEventType.GAME, "Garage");
            RedlandTests.Frames(2);
            // job_accept cancels the job it made when none of Charlie's jobs fits its car
            new Job(GM.Instance.gameController.garageMode.carPosition).Cancel();
            Assert.Equal(100, GM.Instance.Player.Balance);
            Assert.Equal("Wanja_SE_4x4", GM.Instance.Player.car.Name);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }
}
