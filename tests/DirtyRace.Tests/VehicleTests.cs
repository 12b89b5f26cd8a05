/*
 * Tests the game's vehicle code by running the game loop one frame at a time, with no player at
 * the keys. Each test builds a car from a saved profile, a blueprint name or a model name. It then
 * steps time through PlayerLoop.Frame and feeds device input, and it checks the car's parts,
 * engine, fluids, damage and part fits. The helpers share static state: the Rewired device,
 * Profile.Instance and the factory. PlayerCar must come before a test body and CleanUp must run in
 * its finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

public class VehicleTests
{
    /// <summary>
    /// Unless DIRTYRACE_DATA is already set, it is pointed at a new temp folder whose name holds a
    /// fresh Guid, so each test run has its own folder. A value that is already set is kept.
    /// </summary>
    static VehicleTests()
    {
        if (Environment.GetEnvironmentVariable("DIRTYRACE_DATA") == null)
            Environment.SetEnvironmentVariable("DIRTYRACE_DATA", Path.Combine(Path.GetTempPath(), "dirtyrace-tests-" + Guid.NewGuid()));
    }

    static void Frames(int count)
    {
        // Each frame advances 1/60 s of game time, so Frames(600) is about ten seconds.
        for (int i = 0; i < count; i++) PlayerLoop.Frame(1f / 60f);
    }

    // Frames of the player's device, with the buttons pressed and the axes held in each.
    static void Input(int frames, params string[] held) => Input(frames, 1f / 60f, held);

    /// <summary>
    /// Each entry in held is either an axis written "Name=value" or a button name. Both are applied
    /// on every frame before PlayerLoop.Frame, so that frame sees them, and NextFrame then moves
    /// the device on. For example, Input(2, "UIHorizontal=1") holds the axis at 1 for two frames.
    /// </summary>
    internal static void Input(int frames, float frameTime, params string[] held)
    {
        for (int i = 0; i < frames; i++)
        {
            foreach (string input in held)
            {
                string[] axis = input.Split('=');
                // The value is parsed with the invariant culture, so "Accelerate=1" or
                // "Steering=0.5" reads the same whatever the machine's locale. An entry with no
                // '=' or with more than one is pressed as a button.
                if (axis.Length == 2) Rewired.Device.SetAxis(axis[0], float.Parse(axis[1], System.Globalization.CultureInfo.InvariantCulture));
                else Rewired.Device.Press(input);
            }
            PlayerLoop.Frame(frameTime);
            Rewired.Device.NextFrame();
        }
    }

    // Presses the button again, a frame apart, until the car's controls, which read it in the fixed step, took it.
    static void Press(string button, Func<bool> done, params string[] held)
    {
        // There are at most three tries, and each one is a frame with the button down and then a
        // frame without it, so every press is new. The held inputs stay down in both frames, as
        // Clutch=1 does in the gear change below.
        for (int i = 0; i < 3 && !done(); i++)
        {
            Input(1, held.Append(button).ToArray());
            Input(1, held);
        }
    }

    // Cranks until the engine runs, turning the key off and on again when it does not catch, as a driver does.
    static void StartEngine(CarLogic car, Action turnKey)
    {
        // There are up to three attempts. Each one waits up to 360 frames (six seconds) while the
        // key is on and the motor is not yet running. If the motor is still not running, the key
        // is turned off, so the next attempt turns it on again.
        for (int attempt = 0; attempt < 3 && !car.IsMotorRunning; attempt++)
        {
            if (!car.Ignition) turnKey();
            for (int i = 0; i < 360 && car.Ignition && !car.IsMotorRunning; i++) Frames(1);
            if (!car.IsMotorRunning && car.Ignition) turnKey();
        }
        // Half a second to settle before the check, so callers start from a running motor.
        Frames(30);
        Assert.True(car.IsMotorRunning);
    }

    // The player's car on a fresh profile, driven by the player in the scene's game controller.
    internal static CarLogic PlayerCar(string model)
    {
        Time.timeScale = 1f;
        Profile.Instance.EnableSave = false;
        // Saving is off while throwaway profile slot 6 is created; CleanUp turns it back on.
        Profile.Instance.CreateProfile(6);
        GM.Instance.gameController = new GameObject("GameController").AddComponent<GameController>();
        // A disabled component gets no Unity Update calls, so the controller exists for code that
        // looks it up but does not run itself.
        GM.Instance.gameController.enabled = false;
        CarLogic car = GM.Instance.Player.SetActiveCar(model);
        car.AiMode = AIMode.Player;
        return car;
    }

    internal static void CleanUp()
    {
        // CleanUp undoes PlayerCar. The frame at the end lets Unity carry out the deferred Destroy
        // calls before the next test looks for objects.
        GM.Instance.Player.RemoveCar("");
        VFactory.Instance.Clear(true);
        if (GM.Instance.gameController != null) UnityEngine.Object.Destroy(GM.Instance.gameController.gameObject);
        GM.Instance.gameController = null;
        Profile.Instance.EnableSave = true;
        Frames(1);
    }

    // A physics message as the engine sends it on contact.
    static void Touch(Component target, string message, object arg) =>
        target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new[] { arg });

    /// <summary>
    /// Writes each part, ordered by serial, as one string so two cars can be compared in a single
    /// assert. Modifier keeps three decimals, so 0.6 becomes "0.600".
    /// </summary>
    static string Parts(CarLogic car) =>
        string.Join(";", car.parts.OrderBy(p => p.serial).Select(p => $"{p.serial}:{p.Id}:{p.name}:{p.Brand}:{p.MountPoint}:{p.parentSerial}:{p.Modifier:F3}"));

    [Fact]
    public void GetCarBuildsTheBlueprintAndTheProfileKeepsItsPartsAcrossARestart()
    {
        Profile profile = Profile.Instance;
        // Unlike the other tests, this one saves for real, in slot 5, and deletes that slot in its
        // finally block.
        profile.EnableSave = true;
        profile.IsProfileExists(5);
        profile.CreateProfile(5);
        profile.Name = "Keith";
        CarLogic car = GM.Instance.Player.SetActiveCar("Wanja_84Restored");
        try
        {
            Blueprint blueprint = new Blueprint();
            Assert.True(blueprint.Load("Wanja_84Restored"));
            Assert.True(car.Inited);
            // Both sides are sorted, so the check compares the sets of type/prefab/brand/mount
            // without caring about order.
            Assert.Equal(blueprint.parts.Select(a => $"{a.type}/{a.prefabName}/{a.brand}/{a.mountPoint}").OrderBy(s => s),
                car.parts.Select(p => $"{p.Id}/{p.name}/{p.Brand}/{p.MountPoint}").OrderBy(s => s));
            Assert.All(car.parts, p => Assert.True(p.Inited, p.Id + " at " + p.MountPoint));
            Assert.Equal(1984, car.ModelYear); // the variant's own line over its template's
            Assert.Same(car.motor, car.Get("Motor"));
            Assert.Equal(4, car.tires.Count);

            car.motor.Modifier = 0.6f;
            car.fuel.maxAmount = 90f; // saved with more room than its prefab gives
            car.fuel.Amount = 80f;
            car.Stats.Mileage = 12345f;
            // The snapshot is taken after the edits and before Save, so the reload has to
            // reproduce the changed modifier as well.
            string saved = Parts(car);
            profile.Save();

            GM.Instance.Player.RemoveCar("");
            VFactory.Instance.Clear();
            // One frame lets the destroyed car go away, so the Find below proves that the reload
            // builds a new one.
            Frames(1);
            Assert.Null(GameObject.Find("Wanja_84Restored"));
            profile.LoadProfile(5);
            // With no model given, the car comes from the profile just loaded.
            car = GM.Instance.Player.SetActiveCar();

            Assert.Equal("Wanja_84Restored", car.Name);
            Assert.True(car.Inited);
            Assert.Equal(saved, Parts(car));
            Assert.Equal(80f, car.fuel.Amount);
            Assert.Equal(12345f, car.Mileage);
        }
        finally
        {
            GM.Instance.Player.DeleteCar();
            VFactory.Instance.Clear(true);
            profile.Delete(5);
            Frames(1);
        }
    }

    [Fact]
    public void ThePlayerDrivesHisCarOutOfTheMotelWithTheCarControls()
    {
        // The "Engine started" check below matches the text in this language.
        I18n.Instance.SetLang(Language.AUS);
        RedlandTests.SaveProfile("Keith", 0, "Walea_startercar_easy", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        var messages = new System.Collections.Generic.List<string>();
        GM.GameEvent message = (name, data) => { if (name == "Message") messages.Add(data); };
        VFactory.Instance.Clear();
        try
        {
            RedlandTests.LoadOnProfileScreen();
            // Waits at most 60 frames for the controller to leave Mode.NONE.
            for (int i = 0; i < 60 && GM.Instance.gameController.ActiveMode == GameController.Mode.NONE; i++) Input(1); // Redland starts
            GM.Instance.Event(GameEventType.GAME, "HomeMode"); // the player parks at the motel
            Input(2);
            Assert.Equal(GameController.Mode.HOME, GM.Instance.gameController.ActiveMode);
            Input(2, "UIHorizontal=1"); // the motel's buttons: Sleep, then Leave
            Assert.Equal("Button_Drive", FocusManager.Instance.GetFocusedItem().name);
            Input(5, "UISubmit");
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            CarLogic car = GM.Instance.Player.car;
            Assert.Equal(AIMode.Player, car.AiMode);
            float fuel = car.fuel.Amount;

            // Remembers the ignition state and presses the button until it flips, whichever way it
            // was.
            void TurnKey() { bool on = car.Ignition; Press("Ignition", () => car.Ignition != on); }
            GM.OnUIEvent += message;
            Input(120); // the player takes the wheel: the game turns the key
            Assert.True(car.Ignition);
            StartEngine(car, TurnKey);
            Assert.Contains("Engine started", messages); // in the drive mode's message box
            // Turns the key off; after a second the motor must have stopped, and it is then
            // started again.
            TurnKey();
            Input(60);
            Assert.False(car.IsMotorRunning);
            StartEngine(car, TurnKey);
            float idle = car.RPM;
            Input(120, "Accelerate=1", "Steering=1");
            // Two seconds at full throttle must raise the RPM more than 1000 above the idle
            // reading.
            Assert.True(car.RPM > idle + 1000f);
            Assert.True(car.fuel.Amount < fuel);
            Assert.True(car.motor.temperature > Motor.MIN_TEMP);
            Assert.True(car.SteerAngle > 0f);

            Press("GearUp", () => car.Gear == 2, "Clutch=1"); // first gear, the clutch pedal down
            // The clutch stays down so the gear holds at 2 while the brakes are applied.
            Input(90, "Clutch=1", "Brake=1");
            Assert.Equal(2, car.Gear);
            Assert.True(car.brakes.All(b => b.brakeTorque > 0f));
        }
        finally
        {
            GM.OnUIEvent -= message;
            RedlandTests.Leave();
            VFactory.Instance.Clear(true);
        }
    }

    [Fact]
    public void EveryCarTheGameNamesIsBuiltFromItsBlueprint()
    {
        // The starter variants are added by name because the other lists do not carry them. A name
        // that appears twice is simply built again.
        var names = Job.cars.Concat(Job.npcCars).Concat(GM.Instance.carModels).Concat(new[] { "Walea_startercar_easy", "Walea_startercar_medium" });
        foreach (string name in names)
        {
            // The "test_" prefix gives each built car its own instance name, which RemoveCar uses
            // to take it away again.
            CarLogic car = GM.Instance.GetCar("test_" + name, name);
            Assert.True(car != null && car.Inited && car.parts.All(p => p.Inited), name);
            GM.Instance.RemoveCar("test_" + name);
            Frames(1);
        }
        Assert.Equal(4, GM.Instance.GetCar("test_4x4", "Wanja_SE_4x4").NumberOfDrivenWheels);
        GM.Instance.RemoveCar("test_4x4");

        // An unknown model gives null. Any GameObject left under the test name is destroyed
        // afterwards.
        Assert.Null(GM.Instance.GetCar("test_none", "NoSuchCar"));
        UnityEngine.Object.Destroy(GameObject.Find("test_none"));
        VFactory.Instance.Clear(true);
        Frames(1);
    }

    [Fact]
    public void RunningTheMotorUsesFuelOilAndWaterAndWearsTheParts()
    {
        CarLogic car = PlayerCar("Walea");
        try
        {
            VComp oilFilter = car.Get("OilFilter");
            float fuel = car.fuel.Amount, oil = car.oil.Amount, water = car.water.Amount;
            StartEngine(car, () => car.Ignition = !car.Ignition);
            // The wear is set after the motor is running, then ten seconds at full throttle
            // follow.
            car.motor.Modifier = 0.6f;     // a worn motor burns oil
            car.radiator.Modifier = 0.5f;  // a worn radiator leaks water
            car.acceleration = 1f;
            Frames(600);

            Assert.True(car.fuel.Amount < fuel);
            Assert.True(car.oil.Amount < oil);
            Assert.True(car.water.Amount < water);
            Assert.True(car.motor.temperature > Motor.MIN_TEMP);
            // Running the motor wears the oil filter as well, below its new value of 1.
            Assert.True(oilFilter.Modifier < 1f);
        }
        finally
        {
            CleanUp();
        }
    }

    [Fact]
    public void ACollisionDamagesTheBodyAndARepairBringsItBack()
    {
        CarLogic car = PlayerCar("Kanji");
        try
        {
            Body body = car.body;
            Assert.Equal(VComp.Condition.NEW, body.GetCondition());
            var other = new GameObject("Wall").AddComponent<BoxCollider>();
            // A hard hit along z at 20 m/s, with the wall collider on both sides of the contact.
            var hit = new Collision { impulse = new Vector3(0f, 0f, 200000f), relativeVelocity = new Vector3(0f, 0f, 20f),
                contacts = new[] { new ContactPoint { otherCollider = other, thisCollider = other } } };
            // Two passes of the same sequence: the front trigger is entered, then the collision
            // arrives.
            for (int crash = 0; crash < 2; crash++)
            {
                Touch(VFactory.FindChild(body.transform, "front_collider").GetComponent<TriggerCollider>(), "OnTriggerEnter", other);
                Touch(car, "OnCollisionEnter", hit);
            }

            Assert.True(body.Modifier < 1f);
            Assert.True(body.GetCondition() < VComp.Condition.NEW);
            Assert.True(car.Stats.Wear > 0f);
            Assert.Equal(1f, car.motor.Modifier); // the front collider hits the hull only

            // Modifier is reset to 1 first; Repair must then clear both the condition and the
            // visible damage.
            body.Modifier = 1f;
            body.Repair();
            Assert.Equal(VComp.Condition.NEW, body.GetCondition());
            Assert.False(body.HasVisualDamage());
            UnityEngine.Object.Destroy(other.gameObject);
        }
        finally
        {
            CleanUp();
        }
    }

    [Fact]
    public void PartsFitOnlyWhereTheirMountAndCompatibilityAllow()
    {
        CarLogic car = PlayerCar("Wanja");
        try
        {
            VComp ignition = car.Get("Ignition");
            VComp sparks = VFactory.Instance.CreatePart("Sparks", "Sparks", "None");
            // The fits tried here cover four results: Compatible, Incompatible, Distribution and
            // Brand.
            Assert.Equal(Compatibility.Compatible, sparks.CheckCompatibility(ignition));
            Assert.Equal(Compatibility.Incompatible, sparks.CheckCompatibility(car.motor)); // no mount for it there
            VComp v8 = VFactory.Instance.CreatePart("Ignition", "Ignition_V8", "None");
            Assert.Equal(Compatibility.Distribution, v8.CheckCompatibility(car.motor));
            VComp midpipe = VFactory.Instance.CreatePart("ExhaustMidpipe", "ExhaustMidpipe", "Walea");
            // A Walea midpipe on a Wanja body fails on brand, while the car's own midpipe fits.
            Assert.Equal(Compatibility.Brand, midpipe.CheckCompatibility(car.body));
            Assert.Equal(Compatibility.Compatible, car.Get("ExhaustMidpipe").CheckCompatibility(car.body));
            VComp slick = VFactory.Instance.CreatePart("Tire", "Tire_slick", "None");
            // The mount point picks one rim out of the car's several.
            Assert.Equal(Compatibility.Compatible, slick.CheckCompatibility(car.Get("Rim", "SuspensionMountFL")));
            VFactory.Instance.DestroyPart(sparks);
            VFactory.Instance.DestroyPart(v8);
            VFactory.Instance.DestroyPart(midpipe);
            VFactory.Instance.DestroyPart(slick);
        }
        finally
        {
            CleanUp();
        }
    }

    [Fact]
    public void ACarWithoutSparkPlugsDoesNotStartUntilNewOnesAreFitted()
    {
        CarLogic car = PlayerCar("Wanja");
        int notStarted = 0;
        CarLogic.UpdateEvent listen = (id, command, value, component, system) =>
        {
            // Only this car's Id and the MotorNotStart notice are counted, so other traffic leaves
            // the count alone.
            if (id == car.Id && command == UpdateCommand.Notify && (UpdateValue)value == UpdateValue.MotorNotStart) notStarted++;
        };
        CarLogic.OnUpdateEvent += listen;
        try
        {
            VComp ignition = car.Get("Ignition");
            VComp old = car.Get("Sparks");
            Transform box = new GameObject("StorageBox").transform;
            Assert.True(old.Detach(box));
            // Setting Inited again after the plugs are taken off is what makes the motor read zero
            // torque.
            car.Inited = true;
            Assert.True(ignition.IsMissingAnyPart());
            Assert.Equal(0f, car.motor.MaxTorque);

            car.Ignition = true;
            // The key stays on for 400 frames, and exactly one did-not-start notice must come out.
            Frames(400);
            Assert.False(car.IsMotorRunning);
            Assert.Equal(1, notStarted);

            VComp sparks = VFactory.Instance.CreatePart("Sparks", "Sparks", "None");
            // The new plugs go onto the ignition part's serial at SparksMount. The car is inited
            // again and one frame runs before the checks.
            sparks.Attach(ignition.serial, "SparksMount");
            car.Inited = true;
            Frames(1);
            Assert.False(ignition.IsMissingAnyPart());
            Assert.Equal(VComp.Condition.NEW, sparks.GetCondition());
            StartEngine(car, () => car.Ignition = !car.Ignition);
            VFactory.Instance.DestroyPart(old);
            UnityEngine.Object.Destroy(box.gameObject);
        }
        finally
        {
            CarLogic.OnUpdateEvent -= listen;
            CleanUp();
        }
    }

    [Fact]
    public void AFuseboxWithABurntFuseIsWornAndCostsARepair()
    {
        CarLogic car = PlayerCar("Wanja");
        try
        {
            Fusebox fusebox = (Fusebox)car.Get("Fusebox");
            // Modifier is set to 1 first, so any drop after the fan fuse blows comes from the
            // fuse.
            fusebox.Modifier = 1f;
            fusebox.FanFuse = false;
            Assert.True(fusebox.Modifier < 1f);
            Assert.True(fusebox.RepairCost > 0f);
        }
        finally
        {
            CleanUp();
        }
    }

    [Fact]
    public void ASuspensionTakenOffTheCarUpdatesWithoutItsWheel()
    {
        CarLogic car = PlayerCar("Wanja");
        Transform box = new GameObject("StorageBox").transform;
        try
        {
            Suspension suspension = (Suspension)car.Get("Suspension");
            Assert.True(suspension.Detach(box));
            Assert.Null(suspension.wheel);
            // Update is private, so it is called through reflection on the detached suspension,
            // whose wheel is null. The test passes if the call throws nothing.
            typeof(Suspension).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(suspension, null);
            VFactory.Instance.DestroyPart(suspension);
        }
        finally
        {
            UnityEngine.Object.Destroy(box.gameObject);
            CleanUp();
        }
    }

    [Fact]
    public void ACarInitedAgainKeepsItsBrakePower()
    {
        CarLogic car = PlayerCar("Walea");
        try
        {
            float brakePower = car.MaxBrakePower;
            Assert.True(brakePower > 0f);
            // Setting Inited again must give the same brake power, not a changed one.
            car.Inited = true;
            Assert.Equal(brakePower, car.MaxBrakePower);
        }
        finally
        {
            CleanUp();
        }
    }
}
