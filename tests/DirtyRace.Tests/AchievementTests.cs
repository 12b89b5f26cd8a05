using System;
using JALVIVIK.DirtyRace;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AchievementTests
{
    /// <summary>
    /// The five places the explorer test's profile has already discovered. With DoogaMine added,
    /// the expected message names six.
    /// </summary>
    static readonly string[] FivePlaces = { "Imalona", "Gutta", "Yanagin", "MountYanagin", "BoodjaLake" };

    /// <summary>Saves slot 3 past the tutorial, last played in the given mode, with the places and achievements given.</summary>
    static void SaveProfile(string name, string lastMode, string[] places, params string[] achievements)
    {
        // IsProfileExists is called for slot 3 before CreateProfile, then the fields are filled in
        // and saved once at the end.
        Profile profile = Profile.Instance;
        profile.EnableSave = true;
        profile.IsProfileExists(3);
        profile.CreateProfile(3);
        profile.Name = name;
        Profile.lastMode = lastMode;
        Profile.time = 10 * GM.OneDay;
        profile.places.AddRange(places);
        profile.achievements.AddRange(achievements);
        // Marking these three missions complete is what puts the saved profile past the tutorial.
        foreach (string mission in new[] { "ArriveMission", "MotelMission", "FirstRaceMission" })
            MissionControl.Instance.completedMissions[mission] = new Mission.SaveData();
        profile.Save();
        // The missions are cleared once saved, so MissionControl's table in memory is left empty
        // after the helper returns.
        MissionControl.Instance.completedMissions.Clear();
    }

    static string Message()
    {
        GameObject text = GameObject.Find("/AchievementMessage/Text");
        // Gives null when no AchievementMessage text object exists, which the tests use to assert
        // that no message was shown.
        return text != null ? text.GetComponent<Text>().text : null;
    }

    [Fact]
    public void SleepingFiveTimesAtHomeUnlocksImTiredTheProfileKeepsItTheMessageShowsItAndOfflineSteamStoresNothing()
    {
        I18n.Instance.SetLang(Language.AUS);
        SaveProfile("Ada", "HOME", new string[0]);
        int wakeups = 0;
        // Counts only home_wakeup UI events, so the loop below can wait for each sleep to end
        // before the next submit.
        GM.GameEvent wakeup = (name, data) => wakeups += name == "home_wakeup" ? 1 : 0;
        GM.OnUIEvent += wakeup;
        try
        {
            RedlandTests.LoadOnProfileScreen();
            Assert.Equal(GameController.Mode.HOME, GM.Instance.gameController.ActiveMode);
            RedlandTests.Frames(2, "UIHorizontal");
            for (int i = 1; i <= 5; i++)
            {
                Assert.False(Profile.Instance.IsAchievementCompleted("im_tired"));
                RedlandTests.Frames(2, "UISubmit");
                // Waits up to 600 frames for the i-th wakeup, e.g. on the second sleep until
                // wakeups reaches 2. The wait is skipped on the fifth sleep (i < 5), so the checks
                // follow straight after the last submit.
                for (int frames = 0; i < 5 && wakeups < i && frames < 600; frames++)
                    RedlandTests.Frames(1);
            }
            Assert.True(Profile.Instance.IsAchievementCompleted("im_tired"));
            Assert.Equal("I'm Tired\nGo to sleep 5 times without leaving home.", Message());
            Assert.Empty(SteamStandIn.Achievements);

            // A save followed by a reload of slot 3 shows the unlock survives the round trip.
            Profile.Instance.Save();
            Profile.Instance.LoadProfile(3);
            Assert.True(Profile.Instance.IsAchievementCompleted("im_tired"));
        }
        finally
        {
            GM.OnUIEvent -= wakeup;
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void EachProfileStartsWithEveryAchievementItHasNotUnlockedAndOneAlreadyUnlockedIsNotUnlockedAgain()
    {
        I18n.Instance.SetLang(Language.AUS);
        // Runs once with explorer already unlocked and once without. Both times the profile must
        // end with exactly one explorer entry, and only the second run may show a message.
        foreach (bool unlockedBefore in new[] { true, false })
        {
            SaveProfile(unlockedBefore ? "Ada" : "Bea", "", FivePlaces, unlockedBefore ? new[] { "explorer" } : new string[0]);
            try
            {
                GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
                RedlandTests.LoadOnProfileScreen();
                Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
                // DoogaMine is the sixth place, the one that completes the explorer rule.
                GM.Instance.Event(GameEventType.UI, "DiscoverPlace", "DoogaMine");
                RedlandTests.Frames(1);
                Assert.True(Profile.Instance.IsDiscovered("DoogaMine"));
                Assert.Single(Profile.Instance.achievements, "explorer");
                Assert.Equal(unlockedBefore ? null : "Explorer\nDiscover Imalona, Gutta, Yanagin, Mount Yanagin, Boodja Lake and Dooga Mine.", Message());
            }
            finally
            {
                RedlandTests.Leave();
            }
        }
    }

    [Fact]
    public void AStreetRaceWonUnlocksUndergroundWhenTheRaceAppliesThePlayersResult()
    {
        I18n.Instance.SetLang(Language.AUS);
        RedlandTests.SaveProfile("Ada", 100, "ArriveMission", "MotelMission");
        try
        {
            RedlandTests.LoadOnProfileScreen();
            Driver player = GM.Instance.Player;
            // Second place comes first so the loss is shown not to unlock underground; the win in
            // first place then does.
            foreach (int position in new[] { 2, 1 })
            {
                player.result.Reset("StreetRace", Race.Mode.STREETRACE);
                player.result.driver = player.Name;
                player.result.trackID = "Redland";
                player.result.otherDriver = "Joe";
                player.result.position = position;
                player.result.finished = true;
                player.ApplyLastResult(false);
                RedlandTests.Frames(1);
                Assert.Equal(position == 1, Profile.Instance.IsAchievementCompleted("underground"));
            }
            Assert.Equal("Underground\nWin a street race.", Message());
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void NewlyHeldRulesAreReportedOnceToProfileAndOnlineSteamAndShownOneAfterAnother()
    {
        I18n.Instance.SetLang(Language.AUS);
        Time.timeScale = 1f;
        Profile.Instance.LoadProfile(3);
        AchievementManager.Init();
        SteamStandIn.Online = true;
        try
        {
            Profile.Instance.dealerpoints = 500;
            Profile.Instance.mechanicpoints = 500;
            // Called twice, but the profile must still hold each achievement once, so the second
            // call reports nothing new.
            AchievementManager.Instance.UpdateAchievements();
            AchievementManager.Instance.UpdateAchievements();
            Assert.Equal(new[] { "mechanic", "dealer" }, Profile.Instance.achievements);
            // Steam's order is not checked, so its entries are compared as a sorted set, while the
            // profile's order (mechanic, then dealer) is checked.
            Assert.Equal(new[] { "dealer", "mechanic" }, new System.Collections.Generic.SortedSet<string>(SteamStandIn.Achievements));

            RedlandTests.Frames(1);
            Assert.Equal("Mechanic\nEarn 500 mechanic points.", Message());
            // After 280 frames the first message has given way to the second; after another 280
            // the message object is gone.
            RedlandTests.Frames(280);
            Assert.Equal("Dealer\nEarn 500 dealer points.", Message());
            RedlandTests.Frames(280);
            Assert.Null(GameObject.Find("/AchievementMessage"));
        }
        finally
        {
            // Steam is reset, the message is destroyed and slot 3 is reloaded, so the 500 points
            // do not leak into other tests.
            SteamStandIn.Reset();
            GM.Instance.DestroyUI("AchievementMessage");
            Profile.Instance.LoadProfile(3);
            RedlandTests.Frames(1);
        }
    }

    [Fact]
    public void CountedRulesHoldFromTheirThresholdOn()
    {
        Profile p = Profile.Instance;
        p.LoadProfile(3);
        // Each entry pairs a rule with a setting just below its threshold and one at it. For
        // example, dealerpoints 499 fails and 500 holds; Profile.time of exactly 365 days fails
        // and one unit more holds.
        var rules = new (AchievementBase rule, Action below, Action at)[]
        {
            (new AchievementFirstCar(), () => p.newspaperCars = 0, () => p.newspaperCars = 1),
            (new AchievementDealer(), () => p.dealerpoints = 499, () => p.dealerpoints = 500),
            (new AchievementMechanic(), () => p.mechanicpoints = 499, () => p.mechanicpoints = 500),
            (new AchievementRacer(), () => p.racepoints = 499, () => p.racepoints = 500),
            (new AchievementRevhead(), () => p.skill = Driver.Skills.PRO, () => p.skill = Driver.Skills.REVHEAD),
            (new AchievementPinkSlip(), () => p.prizeCars.Clear(), () => p.prizeCars.Add("Wanja")),
            (new AchievementYellowAngel(), () => p.yellowAngel = 9, () => p.yellowAngel = 10),
            (new AchievementTreasureHunter(), () => p.numberOfTreasures = 9, () => p.numberOfTreasures = 10),
            (new AchievementMasterOfRestoration(), () => p.restorationCount = 2, () => p.restorationCount = 3),
            (new AchievementTopDealer(), () => p.mostExpensiveCar = 99999, () => p.mostExpensiveCar = 100000),
            (new AchievementTheCollector(), () => p.CarList.Clear(), () => { for (int i = 0; i < 15; i++) p.CarList.Add("Car" + i); }),
            (new AchievementGasGuzzler(), () => p.numberOfRefuels = 49, () => p.numberOfRefuels = 50),
            (new AchievementBigSpender(), () => p.highestCartValue = 99999, () => p.highestCartValue = 100000),
            (new AchievementImTired(), () => Home.sleepCounter = 4, () => Home.sleepCounter = 5),
            (new AchievementMedalOfHonor(), () => Profile.time = 365 * GM.OneDay, () => Profile.time = 365 * GM.OneDay + 1),
            (new AchievementSmoky(), () => p.smokeyRaces = 0, () => p.smokeyRaces = 1),
            (new AchievementTheFanatic(), () => p.fanaticRaces = 0, () => p.fanaticRaces = 1),
            (new AchievementRealtimeJob(), () => p.jobIncome = 9999, () => p.jobIncome = 10000),
        };
        try
        {
            foreach (var (rule, below, at) in rules)
            {
                // Each rule is checked below and then at its own threshold. A later rule's setting
                // leaves the earlier rules' values as they are.
                below();
                Assert.False(rule.IsCompleted(), rule.id);
                at();
                Assert.True(rule.IsCompleted(), rule.id);
            }
        }
        finally
        {
            // The static sleep counter and the added cars are undone by hand, then slot 3 is
            // reloaded for the rest of the profile.
            Home.sleepCounter = 0;
            p.CarList.Clear();
            p.LoadProfile(3);
        }
    }

    [Fact]
    public void RaceRulesWantEveryListedRaceWonOrOneFinishFastEnough()
    {
        Profile p = Profile.Instance;
        p.LoadProfile(3);
        p.Name = "Ada";
        void Result(string race, int position, float time = 60f, float topSpeed = 100f, Race.Mode mode = Race.Mode.RACE)
        {
            // Best results are keyed as "<driver name>.<race>", so the key prefix must match the
            // profile name Ada set above.
            p.bestResults["Ada." + race] = new RaceResult { position = position, time = time, topSpeed = topSpeed, mode = mode };
        }
        try
        {
            AchievementWaleist waleist = new AchievementWaleist();
            foreach (string race in waleist.races)
                Result(race, 1);
            Assert.True(waleist.IsCompleted());
            // A single listed race placed second breaks the rule, and a missing result breaks it
            // as well.
            Result(waleist.races[2], 2);
            Assert.False(waleist.IsCompleted());
            p.bestResults.Remove("Ada." + waleist.races[2]);
            Assert.False(waleist.IsCompleted());

            AchievementDragster400 dragster = new AchievementDragster400();
            // A 6.5 s result with position 0 on BoodjaLake400.Drag does not complete the rule. On
            // Gutta, 7.01 s in third place fails and 7 s in third place holds, so the finishing
            // place does not matter there.
            Result("BoodjaLake400.Drag", 0, 6.5f);
            Result("Gutta.TimeLap_Drag", 3, 7.01f);
            Assert.False(dragster.IsCompleted());
            Result("Gutta.TimeLap_Drag", 3, 7f);
            Assert.True(dragster.IsCompleted());

            AchievementFlyingSaucer saucer = new AchievementFlyingSaucer();
            // A top speed of 499.9 fails, while 500 on a different race, placed second, completes
            // the rule.
            Result("BulletRun.HitTheSpeed", 1, topSpeed: 499.9f);
            Assert.False(saucer.IsCompleted());
            Result("BulletRun.Challenge", 2, topSpeed: 500f);
            Assert.True(saucer.IsCompleted());
        }
        finally
        {
            p.LoadProfile(3);
        }
    }
}
