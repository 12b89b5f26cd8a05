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
    static VehicleTests()
    {
        if (Environment.GetEnvironmentVariable("DIRTYRACE_DATA") == null)
            Environment.SetEnvironmentVariable("DIRTYRACE_DATA", Path.Combine(Path.GetTempPath(), "dirtyrace-tests-" + Guid.NewGuid()));
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) PlayerLoop.Frame(1f / 60f);
    }

    // The player's car on a fresh profile, driven by the player in the scene's game controller.
    static CarLogic PlayerCar(string model)
    {
        Time.timeScale = 1f;
        Profile.Instance.EnableSave = false;
        Profile.Instance.CreateProfile(6);
        GM.Instance.gameController = new GameObject("GameController").AddComponent<GameController>();
        GM.Instance.gameController.enabled = false;
        CarLogic car = GM.Instance.Player.SetActiveCar(model);
        car.AiMode = AIMode.Player;
        return car;
    }

    static void CleanUp()
    {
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

    static string Parts(CarLogic car) =>
        string.Join(";", car.parts.OrderBy(p => p.serial).Select(p => $"{p.serial}:{p.Id}:{p.name}:{p.Brand}:{p.MountPoint}:{p.parentSerial}:{p.Modifier:F3}"));

    [Fact]
    public void GetCarBuildsTheBlueprintAndTheProfileKeepsItsPartsAcrossARestart()
    {
        Profile profile = Profile.Instance;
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
            Assert.Equal(blueprint.parts.Select(a => $"{a.type}/{a.prefabName}/{a.brand}/{a.mountPoint}").OrderBy(s => s),
                car.parts.Select(p => $"{p.Id}/{p.name}/{p.Brand}/{p.MountPoint}").OrderBy(s => s));
            Assert.All(car.parts, p => Assert.True(p.Inited, p.Id + " at " + p.MountPoint));
            Assert.Equal(1984, car.ModelYear); // the variant's own line over its template's
            Assert.Same(car.motor, car.Get("Motor"));
            Assert.Equal(4, car.tires.Count);

            car.motor.Modifier = 0.6f;
            car.fuel.Amount = 33f;
            car.Stats.Mileage = 12345f;
            string saved = Parts(car);
            profile.Save();

            GM.Instance.Player.RemoveCar("");
            VFactory.Instance.Clear();
            Frames(1);
            Assert.Null(GameObject.Find("Wanja_84Restored"));
            profile.LoadProfile(5);
            car = GM.Instance.Player.SetActiveCar();

            Assert.Equal("Wanja_84Restored", car.Name);
            Assert.True(car.Inited);
            Assert.Equal(saved, Parts(car));
            Assert.Equal(33f, car.fuel.Amount);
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
    public void EveryCarTheGameNamesIsBuiltFromItsBlueprint()
    {
        var names = Job.cars.Concat(Job.npcCars).Concat(GM.Instance.carModels).Concat(new[] { "Walea_startercar_easy", "Walea_startercar_medium" });
        foreach (string name in names)
        {
            CarLogic car = GM.Instance.GetCar("test_" + name, name);
            Assert.True(car != null && car.Inited && car.parts.All(p => p.Inited), name);
            GM.Instance.RemoveCar("test_" + name);
        }
        Assert.Equal(4, GM.Instance.GetCar("test_4x4", "Wanja_SE_4x4").NumberOfDrivenWheels);
        GM.Instance.RemoveCar("test_4x4");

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
            car.Ignition = true;
            Frames(120);
            Assert.True(car.IsMotorRunning);
            car.motor.Modifier = 0.6f;     // a worn motor burns oil
            car.radiator.Modifier = 0.5f;  // a worn radiator leaks water
            car.acceleration = 1f;
            Frames(600);

            Assert.True(car.fuel.Amount < fuel);
            Assert.True(car.oil.Amount < oil);
            Assert.True(car.water.Amount < water);
            Assert.True(car.motor.temperature > Motor.MIN_TEMP);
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
            var hit = new Collision { impulse = new Vector3(0f, 0f, 200000f), relativeVelocity = new Vector3(0f, 0f, 20f),
                contacts = new[] { new ContactPoint { otherCollider = other, thisCollider = other } } };
            for (int crash = 0; crash < 2; crash++)
            {
                Touch(VFactory.FindChild(body.transform, "front_collider").GetComponent<TriggerCollider>(), "OnTriggerEnter", other);
                Touch(car, "OnCollisionEnter", hit);
            }

            Assert.True(body.Modifier < 1f);
            Assert.True(body.GetCondition() < VComp.Condition.NEW);
            Assert.True(car.Stats.Wear > 0f);
            Assert.Equal(1f, car.motor.Modifier); // the front collider hits the hull only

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
            Assert.Equal(Compatibility.Compatible, sparks.CheckCompatibility(ignition));
            Assert.Equal(Compatibility.Incompatible, sparks.CheckCompatibility(car.motor)); // no mount for it there
            VComp v8 = VFactory.Instance.CreatePart("Ignition", "Ignition_V8", "None");
            Assert.Equal(Compatibility.Distribution, v8.CheckCompatibility(car.motor));
            VComp midpipe = VFactory.Instance.CreatePart("ExhaustMidpipe", "ExhaustMidpipe", "Walea");
            Assert.Equal(Compatibility.Brand, midpipe.CheckCompatibility(car.body));
            Assert.Equal(Compatibility.Compatible, car.Get("ExhaustMidpipe").CheckCompatibility(car.body));
            VComp slick = VFactory.Instance.CreatePart("Tire", "Tire_slick", "None");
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
            if (id == car.Id && command == UpdateCommand.Notify && (UpdateValue)value == UpdateValue.MotorNotStart) notStarted++;
        };
        CarLogic.OnUpdateEvent += listen;
        try
        {
            VComp ignition = car.Get("Ignition");
            VComp old = car.Get("Sparks");
            Transform box = new GameObject("StorageBox").transform;
            Assert.True(old.Detach(box));
            car.Inited = true;
            Assert.True(ignition.IsMissingAnyPart());
            Assert.Equal(0f, car.motor.MaxTorque);

            car.Ignition = true;
            Frames(400);
            Assert.False(car.IsMotorRunning);
            Assert.Equal(1, notStarted);

            VComp sparks = VFactory.Instance.CreatePart("Sparks", "Sparks", "None");
            sparks.Attach(ignition.serial, "SparksMount");
            car.Inited = true;
            Frames(1);
            Assert.False(ignition.IsMissingAnyPart());
            Assert.Equal(VComp.Condition.NEW, sparks.GetCondition());
            car.Ignition = true;
            Frames(200);
            Assert.True(car.IsMotorRunning);
            VFactory.Instance.DestroyPart(old);
            UnityEngine.Object.Destroy(box.gameObject);
        }
        finally
        {
            CarLogic.OnUpdateEvent -= listen;
            CleanUp();
        }
    }
}
