using System;
using System.Linq;
using System.Reflection;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

// The vehicle instruments: each gauge reads its part in the driven car, and the dashboard HUD opens for that car.
// No car blueprint fits a dashboard yet, so the tests fit one and its gauges to a car built from its blueprint,
// each part made as its part prefab would hold it (the serialized id and fields set, mounted through CarLogic.Add).
public class InstrumentTests
{
    static readonly string[] mounts = { "LargeInstrumentMount1", "LargeInstrumentMount2", "SmallInstrumentMount1", "SmallInstrumentMount2",
        "SmallInstrumentMount3", "SmallInstrumentMount4", "SmallInstrumentMount5" };
    static int serial = 90000;

    static T Part<T>() where T : VComp
    {
        T part = new GameObject(typeof(T).Name).AddComponent<T>();
        typeof(VComp).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(part, Enum.Parse<VComponent>(typeof(T).Name));
        part.serial = ++serial;
        return part;
    }

    static RectTransform Rect(string name, Transform parent, float x = 0f)
    {
        RectTransform rect = new GameObject(name).AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchoredPosition = new Vector2(x, 0f);
        return rect;
    }

    // The in-car canvas "2D" holding the graphics the HUD copies ("Gauge"), and the 3D objects under "3D".
    static void Graphics(GameObject part, out Canvas canvas, out RectTransform gfx2d)
    {
        canvas = new GameObject("2D").AddComponent<Canvas>();
        canvas.transform.SetParent(part.transform, false);
        gfx2d = Rect("Gauge", canvas.transform);
        new GameObject("3D").transform.SetParent(part.transform, false);
    }

    static Dashboard FitDashboard(CarLogic car)
    {
        if (car.body.cameraMounts == null) // the camera mounts a drive camera follows, which the body prefabs do not hold yet
        {
            car.body.cameraMounts = new GameObject("CameraMounts").transform;
            car.body.cameraMounts.SetParent(car.body.transform, false);
        }
        new GameObject("DashboardMount").transform.SetParent(car.body.transform, false);
        Dashboard dashboard = Part<Dashboard>();
        Graphics(dashboard.gameObject, out dashboard.canvas, out dashboard.gfx2d);
        for (int i = 0; i < mounts.Length; i++)
        {
            Rect(mounts[i], dashboard.gfx2d, 100f * i);
            new GameObject(mounts[i]).transform.SetParent(dashboard.transform, false);
        }
        car.Add(dashboard, "BodyMount", "DashboardMount");
        return dashboard;
    }

    static T Gauge<T>(CarLogic car, string mount, Action<T> logic) where T : Instrument
    {
        T gauge = Part<T>();
        gauge.mountPosition = mount.StartsWith("Large") ? VComp.MountPosition.LargeInstrument : VComp.MountPosition.SmallInstrument;
        Graphics(gauge.gameObject, out gauge.canvas, out gauge.gfx2d);
        logic(gauge);
        car.Add(gauge, "DashboardMount", mount);
        return gauge;
    }

    // A pointer turning clockwise from 120° over 240° of its scale, in the HUD and in the car.
    static GaugePointer Pointer(Instrument gauge, string name, float start, float end, float warnFrom = 1f, float warnTo = 0f)
    {
        Transform needle3d = new GameObject(name).transform;
        needle3d.SetParent(gauge.transform.Find("3D"), false);
        needle3d.localRotation = Quaternion.Euler(0f, 0f, 120f);
        return new GaugePointer { startValue = start, endValue = end, startAngle = 120f, maxMovementAngle = 240f, restAngle = 120f,
            pointer2D = Rect(name, gauge.gfx2d), pointer3D = needle3d, warningLimitBottom = warnFrom, warningLimitTop = warnTo,
            warningLed = new Led { on2D = Rect(name + "LedOn", gauge.gfx2d), off2D = Rect(name + "LedOff", gauge.gfx2d) } };
    }

    static TemperatureLed[] TireLeds(Instrument gauge, string wheel) =>
        new[] { Tire.TempRange.COLD, Tire.TempRange.NORMAL, Tire.TempRange.WARM, Tire.TempRange.HOT }.Select(range => new TemperatureLed
        {
            tempRange = range,
            onState = Rect(wheel + range + "On", gauge.gfx2d).gameObject,
            offState = Rect(wheel + range + "Off", gauge.gfx2d).gameObject,
            mesh3d = Lamp(gauge, wheel + range),
        }).ToArray();

    static Renderer Lamp(Instrument gauge, string name)
    {
        MeshRenderer lamp = new GameObject(name).AddComponent<MeshRenderer>();
        lamp.transform.SetParent(gauge.transform.Find("3D"), false);
        lamp.sharedMaterial = new Material();
        return lamp;
    }

    static bool Lit(TemperatureLed led) => led.mesh3d.sharedMaterial.GetColor("_EmissionColor") != Color.clear;

    static float Angle(Transform pointer) => Mathf.DeltaAngle(0f, pointer.localRotation.eulerAngles.z);

    static float Expected(GaugePointer pointer, float value) =>
        pointer.startAngle - pointer.maxMovementAngle * Mathf.Clamp01((value - pointer.startValue) / (pointer.endValue - pointer.startValue));

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) PlayerLoop.Frame(1f / 60f);
    }

    // The player's car, built from its blueprint, driven by the player.
    static CarLogic DrivenCar(string model)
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
        Profile.time = 0;
        Frames(1);
    }

    [Fact]
    public void EachGaugeShowsItsPartsStateInTheDrivenCar()
    {
        CarLogic car = DrivenCar("Kanji");
        try
        {
            FitDashboard(car);
            RpmGauge rpm = Gauge<RpmGauge>(car, mounts[0], g =>
            {
                g.rpmGaugeLogic = new RpmGaugeLogic { gaugePointer = Pointer(g, "Rpm", 0f, 8000f) };
                g.hasBoostGauge = true;
                g.boostLogic = new BoostGaugeLogic { gaugePointer = Pointer(g, "Boost", -1f, 1f) };
                g.hasTireTempGauge = true;
                g.tireTempGaugeLogic = new TireTempGaugeLogic { ledsFL = TireLeds(g, "FL"), ledsFR = TireLeds(g, "FR"), ledsRL = TireLeds(g, "RL"), ledsRR = TireLeds(g, "RR") };
            });
            Speedometer speedo = Gauge<Speedometer>(car, mounts[1], g =>
            {
                g.speedoMeterLogic = new SpeedGaugeLogic { gaugePointer = Pointer(g, "Speed", 0f, 200f) };
                g.hasWaterTempLogic = true;
                g.waterTempLogic = new WaterTempGaugeLogic { gaugePointer = Pointer(g, "Water", 40f, 130f) };
                g.hasFuelLevelLogic = true;
                g.fuelLevelLogic = new FuelLevelGaugeLogic { gaugePointer = Pointer(g, "Fuel", 0f, 1f) };
            });
            OilTempGauge oil = Gauge<OilTempGauge>(car, mounts[2], g => g.oilTempLogic = new OilTemperatureGaugeLogic { gaugePointer = Pointer(g, "Oil", 40f, 42f) });
            BatteryChargeGauge charge = Gauge<BatteryChargeGauge>(car, mounts[3], g => g.batteryChargeLogic = new BatteryChargeGaugeLogic { gaugePointer = Pointer(g, "Charge", -100f, 100f) });
            BatteryLevelGauge volts = Gauge<BatteryLevelGauge>(car, mounts[4], g => g.batteryLevelLogic = new BatteryLevelGaugeLogic { gaugePointer = Pointer(g, "Volt", 8f, 18f) });
            ClockGauge clock = Gauge<ClockGauge>(car, mounts[5], g => g.clockLogic = new ClockGaugeLogic { pointerHours = Pointer(g, "Hours", 0f, 12f), pointerMinutes = Pointer(g, "Minutes", 0f, 60f) });
            MultiGauge multi = Gauge<MultiGauge>(car, mounts[6], g =>
            {
                g.fuelLevelLogic = new FuelLevelGaugeLogic { gaugePointer = Pointer(g, "Fuel", 0f, 1f) };
                g.waterTempLogic = new WaterTempGaugeLogic { gaugePointer = Pointer(g, "Water", 40f, 41f) };
            });
            FuelLevelGauge fuel = Gauge<FuelLevelGauge>(car, mounts[2], g => g.fuelLevelLogic = new FuelLevelGaugeLogic { gaugePointer = Pointer(g, "Fuel", 0f, 1f) });
            WaterTempGauge water = Gauge<WaterTempGauge>(car, mounts[3], g => g.waterTempLogic = new WaterTempGaugeLogic { gaugePointer = Pointer(g, "Water", 40f, 41f) });
            BoostGauge boost = Gauge<BoostGauge>(car, mounts[4], g => g.boostLogic = new BoostGaugeLogic { gaugePointer = Pointer(g, "Boost", -0.01f, 0.01f) });
            TireTempGauge tires = Gauge<TireTempGauge>(car, mounts[5], g => g.tireTempGaugeLogic = new TireTempGaugeLogic { ledsFL = TireLeds(g, "FL"), ledsFR = TireLeds(g, "FR"), ledsRL = TireLeds(g, "RL"), ledsRR = TireLeds(g, "RR") });
            car.Inited = true;
            Assert.All(car.parts.OfType<Instrument>(), gauge => Assert.True(gauge.Inited, gauge.name));

            car.Ignition = true;
            Frames(20);
            Assert.True(charge.batteryChargeLogic.gaugePointer.warningLed.TurnedOn); // cranking: the generator does not charge yet
            car.acceleration = 1f;
            Frames(200);
            Assert.True(car.IsMotorRunning);
            Assert.False(charge.batteryChargeLogic.gaugePointer.warningLed.TurnedOn);

            float fill = car.fuel.Amount / car.fuel.maxAmount;
            var readings = new (GaugePointer pointer, float value)[]
            {
                (rpm.rpmGaugeLogic.gaugePointer, car.RPM), (rpm.boostLogic.gaugePointer, car.newFrame.airBoost), (boost.boostLogic.gaugePointer, car.newFrame.airBoost),
                (speedo.speedoMeterLogic.gaugePointer, car.wheelSpeed), (speedo.waterTempLogic.gaugePointer, car.water.temperature), (speedo.fuelLevelLogic.gaugePointer, fill),
                (oil.oilTempLogic.gaugePointer, car.oil.temperature), (charge.batteryChargeLogic.gaugePointer, ((Generator)car.Get("Generator")).ChargeRate),
                (volts.batteryLevelLogic.gaugePointer, ((Battery)car.Get("Battery")).Volt), (clock.clockLogic.pointerHours, car.GetClock(false)), (clock.clockLogic.pointerMinutes, car.GetClock(true)),
                (multi.fuelLevelLogic.gaugePointer, fill), (multi.waterTempLogic.gaugePointer, car.water.temperature),
                (fuel.fuelLevelLogic.gaugePointer, fill), (water.waterTempLogic.gaugePointer, car.water.temperature),
            };
            foreach (var (pointer, value) in readings)
                Assert.True(Mathf.Abs(Angle(pointer.pointer3D) - Expected(pointer, value)) < 1.5f,
                    $"{pointer.pointer3D.parent.parent.name} {pointer.pointer3D.name}: {Angle(pointer.pointer3D)}° for {value}");
            Assert.True(Angle(rpm.rpmGaugeLogic.gaugePointer.pointer3D) < 60f); // the motor revs: the needle has left its rest
            Assert.Equal(car.newFrame.needsShift, rpm.rpmGaugeLogic.gaugePointer.warningLed.TurnedOn);
            Assert.All(car.tires, tire => Assert.Equal(Tire.TempRange.COLD, tire.GetTempRange()));
            foreach (TireTempGaugeLogic logic in new[] { rpm.tireTempGaugeLogic, tires.tireTempGaugeLogic })
                Assert.All(logic.ledsFL.Concat(logic.ledsRR), led => Assert.Equal(led.tempRange == Tire.TempRange.COLD, Lit(led)));
        }
        finally
        {
            CleanUp();
        }
    }

    [Fact]
    public void TheDashboardHudOpensForTheCarThePlayerDrivesShowsItsInstrumentsAndClosesWhenHeLeavesIt()
    {
        RedlandTests.SaveProfile("Dash", 1000, "Kanji", new[] { "ArriveMission", "MotelMission" });
        try
        {
            RedlandTests.LoadOnProfileScreen();
            CarLogic car = GM.Instance.Player.car;
            Dashboard dashboard = FitDashboard(car);
            dashboard.origin2d = new Vector2(0f, 50f);
            RpmGauge rpm = Gauge<RpmGauge>(car, mounts[1], g => g.rpmGaugeLogic = new RpmGaugeLogic { gaugePointer = Pointer(g, "Rpm", 0f, 8000f) });
            BatteryChargeGauge charge = Gauge<BatteryChargeGauge>(car, mounts[3], g => g.batteryChargeLogic = new BatteryChargeGaugeLogic { gaugePointer = Pointer(g, "Charge", -100f, 100f) });
            car.Inited = true;
            Assert.Null(GameObject.Find("/DashboardKanji"));

            GM.Instance.Event(GameEventType.GAME, "Drive", "", 0.05f);
            RedlandTests.Frames(10);
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            GameObject hud = GameObject.Find("/DashboardKanji");
            Assert.NotNull(hud);
            Assert.Equal(new Vector2(0f, 50f), hud.transform.Find("Gauge(Clone)").GetComponent<RectTransform>().anchoredPosition);
            Assert.Equal(new Vector2(100f, 50f), hud.transform.Find("RpmGauge").GetComponent<RectTransform>().anchoredPosition);
            Assert.Equal(new Vector2(300f, 50f), hud.transform.Find("BatteryChargeGauge").GetComponent<RectTransform>().anchoredPosition);
            Transform needle = hud.transform.Find("RpmGauge/Rpm");
            Assert.True(car.Ignition); // the driver turns the key: the starter cranks, the generator does not charge yet
            Assert.True(hud.transform.Find("BatteryChargeGauge/ChargeLedOn").gameObject.activeSelf);
            Assert.False(hud.transform.Find("BatteryChargeGauge/ChargeLedOff").gameObject.activeSelf);
            RedlandTests.Frames(200);
            Assert.True(car.IsMotorRunning);
            Assert.InRange(Angle(needle), Expected(rpm.rpmGaugeLogic.gaugePointer, car.RPM) - 1.5f, Expected(rpm.rpmGaugeLogic.gaugePointer, car.RPM) + 1.5f);
            Assert.True(Angle(needle) < 100f);
            Assert.False(hud.transform.Find("BatteryChargeGauge/ChargeLedOn").gameObject.activeSelf);

            GM.Instance.Event(GameEventType.UI, "GoGarage", "", 0.05f);
            RedlandTests.Frames(10);
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            Assert.Null(GameObject.Find("/DashboardKanji"));
        }
        finally
        {
            RedlandTests.Leave();
            CleanUp();
        }
    }

    [Fact]
    public void APointerKeepsToItsScaleStepsWhenSpringLoadedLightsItsLedInTheWarningZoneAndRestsWhenItCannotWork()
    {
        Transform needle = new GameObject("Needle").transform;
        GaugePointer pointer = new GaugePointer { startValue = 0f, endValue = 100f, startAngle = 120f, maxMovementAngle = 240f, restAngle = 120f,
            pointer3D = needle, warningLed = new Led(), warningLimitBottom = 0f, warningLimitTop = 10f, springLoaded = false };
        try
        {
            pointer.Init();
            pointer.CanFunction = true;
            foreach ((float value, float angle, bool led) in new[] { (50f, 0f, false), (150f, -120f, false), (-20f, 120f, true), (5f, 108f, true), (75f, -60f, false) })
            {
                pointer.Update(value, 0.02f);
                Assert.Equal(angle, Angle(needle), 3);
                Assert.Equal(led, pointer.warningLed.TurnedOn);
            }

            pointer.CanFunction = false; // the dashboard has no current
            pointer.Update(5f, 0.02f);
            Assert.Equal(120f, Angle(needle), 3);
            Assert.False(pointer.warningLed.TurnedOn);

            pointer.CanFunction = true;
            pointer.springLoaded = true;
            pointer.maxRotationPercentage = 0.25f;
            foreach (float angle in new[] { 60f, 0f, -60f, -120f, -120f })
            {
                pointer.Update(100f, 0.02f);
                Assert.Equal(angle, Angle(needle), 3);
            }
        }
        finally
        {
            UnityEngine.Object.Destroy(needle.gameObject);
            Frames(1);
        }
    }

    [Fact]
    public void GaugesReadTheirPartsInTheirScalesUnits()
    {
        CarLogic car = DrivenCar("Kanji");
        try
        {
            FitDashboard(car);
            Speedometer speedo = Gauge<Speedometer>(car, mounts[1], g =>
            {
                g.speedoMeterLogic = new SpeedGaugeLogic { gaugePointer = Pointer(g, "Speed", 0f, 200f) };
                g.hasFuelLevelLogic = true;
                g.fuelLevelLogic = new FuelLevelGaugeLogic { gaugePointer = Pointer(g, "Fuel", 0f, 1f) };
            });
            ClockGauge clock = Gauge<ClockGauge>(car, mounts[5], g => g.clockLogic = new ClockGaugeLogic { pointerHours = Pointer(g, "Hours", 0f, 12f), pointerMinutes = Pointer(g, "Minutes", 0f, 60f) });
            RpmGauge rpm = Gauge<RpmGauge>(car, mounts[0], g => g.rpmGaugeLogic = new RpmGaugeLogic { gaugePointer = Pointer(g, "Rpm", 0f, 8000f), slider = Rect("Redline", g.gfx2d), slider3d = Lamp(g, "Redline").transform });
            RpmGauge small = Gauge<RpmGauge>(car, mounts[0], g => g.rpmGaugeLogic = new RpmGaugeLogic { gaugePointer = Pointer(g, "Rpm", 0f, 4000f), slider = Rect("Redline", g.gfx2d), slider3d = Lamp(g, "Redline").transform });
            car.Inited = true;
            car.Ignition = true;
            Frames(1);

            // the redline marks the motor's highest revs, or the end of a scale that stops short of them
            GaugePointer scale = rpm.rpmGaugeLogic.gaugePointer;
            Assert.Equal(Expected(scale, car.motor.MaxRPM), Angle(rpm.rpmGaugeLogic.slider), 3);
            Assert.Equal(Angle(rpm.rpmGaugeLogic.slider), Angle(rpm.rpmGaugeLogic.slider3d), 3);
            Assert.Equal((car.motor.MaxRPM - 1500f, car.motor.MaxRPM), (scale.warningLimitBottom, scale.warningLimitTop));
            Assert.Equal(-120f, Angle(small.rpmGaugeLogic.slider), 3);

            car.fuel.Amount = car.fuel.maxAmount * 0.75f; // the fuel gauge shows the share of the tank
            car.wheelSpeed = -50f;                        // the speedometer shows the speed backwards too
            Profile.time = 825;                           // 13:30: the hours hand on a 12 hour dial
            speedo.fuelLevelLogic.Update(0f);
            speedo.speedoMeterLogic.Update(0f);
            clock.clockLogic.Update(0f);
            Assert.Equal(Expected(speedo.fuelLevelLogic.gaugePointer, 0.75f), Angle(speedo.fuelLevelLogic.gaugePointer.pointer3D), 3);
            Assert.Equal(Expected(speedo.speedoMeterLogic.gaugePointer, 50f), Angle(speedo.speedoMeterLogic.gaugePointer.pointer3D), 3);
            Assert.Equal(Expected(clock.clockLogic.pointerHours, 1.5f), Angle(clock.clockLogic.pointerHours.pointer3D), 3);
            Assert.Equal(Expected(clock.clockLogic.pointerMinutes, 30f), Angle(clock.clockLogic.pointerMinutes.pointer3D), 3);
        }
        finally
        {
            CleanUp();
        }
    }

    [Fact]
    public void TireLedsLightUpToEachTiresTemperatureRange()
    {
        CarLogic car = DrivenCar("Kanji");
        try
        {
            FitDashboard(car);
            TireTempGauge gauge = Gauge<TireTempGauge>(car, mounts[2], g => g.tireTempGaugeLogic = new TireTempGaugeLogic { ledsFL = TireLeds(g, "FL"), ledsFR = TireLeds(g, "FR"), ledsRL = TireLeds(g, "RL"), ledsRR = TireLeds(g, "RR") });
            car.Inited = true;
            car.Ignition = true;
            float[] temperatures = { 30f, 80f, 95f, 180f };
            for (int i = 0; i < 4; i++) car.tires[i].SurfaceTemperature = temperatures[i];
            Frames(1);

            TireTempGaugeLogic logic = gauge.tireTempGaugeLogic;
            Assert.Equal(new[] { Tire.TempRange.COLD, Tire.TempRange.NORMAL, Tire.TempRange.WARM, Tire.TempRange.HOT }, car.tires.Select(t => t.GetTempRange()));
            foreach ((TemperatureLed[] leds, int wheel) in new[] { (logic.ledsFL, 0), (logic.ledsFR, 1), (logic.ledsRL, 2), (logic.ledsRR, 3) })
                Assert.Equal(leds.Select(led => led.tempRange <= car.tires[wheel].GetTempRange()), leds.Select(Lit));
        }
        finally
        {
            CleanUp();
        }
    }

    [Fact]
    public void GaugesWorkOnlyOnADashboardWithCurrent()
    {
        CarLogic car = DrivenCar("Kanji");
        try
        {
            new GameObject("GaugeMount").transform.SetParent(car.body.transform, false);
            OilTempGauge oil = Part<OilTempGauge>();
            Graphics(oil.gameObject, out oil.canvas, out oil.gfx2d);
            oil.oilTempLogic = new OilTemperatureGaugeLogic { gaugePointer = Pointer(oil, "Oil", 40f, 140f) };
            car.Add(oil, "BodyMount", "GaugeMount");
            car.Inited = true;
            Assert.False(oil.Inited); // a car without a dashboard

            Dashboard dashboard = FitDashboard(car);
            car.Inited = true;
            Assert.True(oil.Inited);
            Transform needle = oil.oilTempLogic.gaugePointer.pointer3D;

            car.oil.temperature = 90f;
            Frames(1);
            Assert.False(dashboard.Current); // ignition off
            Assert.Equal(120f, Angle(needle), 3);

            car.Get("Fusebox").Modifier = 0f; // a blown dash fuse
            car.Ignition = true;
            Frames(2);
            Assert.False(dashboard.Current);
            Assert.Equal(120f, Angle(needle), 3);

            car.Get("Fusebox").Modifier = 1f;
            Frames(2); // the gauges see the current a frame after the dashboard
            Assert.True(dashboard.Current);
            Assert.Equal(Expected(oil.oilTempLogic.gaugePointer, car.oil.temperature), Angle(needle), 1);
        }
        finally
        {
            CleanUp();
        }
    }
}
