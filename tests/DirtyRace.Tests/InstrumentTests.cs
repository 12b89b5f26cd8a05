/*
 * Tests the cars' gauges, checking each needle's angle against what the pointer's linear scale
 * gives for the value its part holds. The helpers turn needle rotations into signed angles,
 * compute the angle a pointer should show, crank the engine and pair every gauge pointer with its
 * source value. The car tests fetch a player car, change its parts' state, run frames and compare.
 * One HUD test loads a saved profile and switches game modes, and one test drives a bare
 * GaugePointer without a car. Every test ends in a finally block that destroys what it made, so
 * the next test starts from an empty scene.
 */
using System.Collections.Generic;
using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

// The vehicle instruments in the game's own cars: each brand's blueprint fits a Dashboard and its gauges
// (Prefabs/CarComponents/None), each gauge reads its part, and the dashboard HUD opens for the car the player drives.
public class InstrumentTests
{
    /// <summary>
    /// Euler z runs from 0 to 360, so DeltaAngle folds it into -180..180; a needle at 240 reads as
    /// -120, which matches Expected's sign.
    /// </summary>
    static float Angle(Transform pointer) => Mathf.DeltaAngle(0f, pointer.localRotation.eulerAngles.z);

    /// <summary>
    /// The value's fraction of the scale is clamped to 0..1, so values off the scale pin the needle
    /// at either end; with start 0, end 100, startAngle 120 and sweep 240, a value of 50 gives 120
    /// - 120 = 0.
    /// </summary>
    static float Expected(GaugePointer pointer, float value) => Mathf.DeltaAngle(0f,
        pointer.startAngle - pointer.maxMovementAngle * Mathf.Clamp01((value - pointer.startValue) / (pointer.endValue - pointer.startValue)));

    /// <summary>
    /// An LED counts as lit when its mesh material emits any colour other than fully transparent
    /// black.
    /// </summary>
    static bool Lit(TemperatureLed led) => led.mesh3d.sharedMaterial.GetColor("_EmissionColor") != Color.clear;

    /// <summary>
    /// Each step advances the player loop by a fixed sixtieth of a second, so the results do not
    /// depend on real frame time.
    /// </summary>
    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) PlayerLoop.Frame(1f / 60f);
    }

    // Cranks until the engine runs, turning the key off and on again when it does not catch.
    static void StartEngine(CarLogic car)
    {
        // Up to three attempts, each cranking for at most 360 frames (six simulated seconds); a
        // cranking attempt also ends early if the car drops its own ignition.
        for (int attempt = 0; attempt < 3 && !car.IsMotorRunning; attempt++)
        {
            car.Ignition = true;
            for (int i = 0; i < 360 && car.Ignition && !car.IsMotorRunning; i++) Frames(1);
            if (car.IsMotorRunning) break;
            car.Ignition = false;
            Frames(2);
        }
        Assert.True(car.IsMotorRunning, car.Name);
    }

    /// <summary>
    /// Single throws when the car has no gauge of type T or more than one, so a car must fit
    /// exactly one.
    /// </summary>
    static T Gauge<T>(CarLogic car) where T : Instrument => car.parts.OfType<T>().Single();

    // Each pointer of the car's gauges with the value of the part it shows.
    static IEnumerable<(GaugePointer pointer, float value)> Readings(CarLogic car)
    {
        // The fuel gauges take the tank's fill as a fraction, 0 for empty and 1 for full.
        float fill = car.fuel.Amount / car.fuel.maxAmount;
        // Instrument types with no case here, such as the tire temperature gauge, yield no pointer
        // and are checked on their own.
        foreach (Instrument gauge in car.parts.OfType<Instrument>())
            switch (gauge)
            {
                case Speedometer g: yield return (g.speedoMeterLogic.gaugePointer, Mathf.Abs(car.wheelSpeed)); break;
                case RpmGauge g: yield return (g.rpmGaugeLogic.gaugePointer, car.RPM); break;
                case FuelLevelGauge g: yield return (g.fuelLevelLogic.gaugePointer, fill); break;
                case WaterTempGauge g: yield return (g.waterTempLogic.gaugePointer, car.water.temperature); break;
                case OilTempGauge g: yield return (g.oilTempLogic.gaugePointer, car.oil.temperature); break;
                case BatteryChargeGauge g: yield return (g.batteryChargeLogic.gaugePointer, ((Generator)car.Get("Generator")).ChargeRate); break;
                case BatteryLevelGauge g: yield return (g.batteryLevelLogic.gaugePointer, ((Battery)car.Get("Battery")).Volt); break;
                case BoostGauge g: yield return (g.boostLogic.gaugePointer, car.newFrame.airBoost); break;
                // The clock has two pointers; GetClock(false) gives the hours reading and
                // GetClock(true) the minutes.
                case ClockGauge g:
                    yield return (g.clockLogic.pointerHours, car.GetClock(false));
                    yield return (g.clockLogic.pointerMinutes, car.GetClock(true));
                    break;
                case MultiGauge g:
                    yield return (g.fuelLevelLogic.gaugePointer, fill);
                    yield return (g.waterTempLogic.gaugePointer, car.water.temperature);
                    break;
            }
    }

    [Fact]
    public void EachGaugeOfTheGamesCarsShowsItsPartsStateWhileTheEngineRuns()
    {
        // Collects the distinct instrument types fitted across the three models, counted at the
        // end.
        var kinds = new HashSet<System.Type>();
        foreach (string model in new[] { "Kanji", "Buthanbang", "Magura" }) // between them, every kind of gauge
        {
            CarLogic car = VehicleTests.PlayerCar(model);
            try
            {
                // Every gauge must have finished its initialisation when the car is handed out.
                Assert.All(car.parts.OfType<Instrument>(), gauge => Assert.True(gauge.Inited, model + " " + gauge.name));
                kinds.UnionWith(car.parts.OfType<Instrument>().Select(gauge => gauge.GetType()));
                Profile.time = 825;
                car.fuel.Amount = car.fuel.maxAmount * 0.75f;
                StartEngine(car);
                car.acceleration = 1f;
                car.water.temperature = 90f; // a warm engine
                car.oil.temperature = 100f;
                float[] temperatures = { 30f, 80f, 95f, 180f };
                for (int i = 0; i < 4; i++) car.tires[i].SurfaceTemperature = temperatures[i];
                Frames(60);

                // DeltaAngle between the two angles keeps the 1.5 degree tolerance correct when
                // they lie on either side of the ±180 seam.
                foreach (var (pointer, value) in Readings(car))
                    Assert.True(Mathf.Abs(Mathf.DeltaAngle(Angle(pointer.pointer3D), Expected(pointer, value))) < 1.5f,
                        $"{model} {pointer.pointer3D.parent.parent.name} {pointer.pointer3D.name}: {Angle(pointer.pointer3D)}° for {value}");
                GaugePointer rpm = Gauge<RpmGauge>(car).rpmGaugeLogic.gaugePointer;
                Assert.True(Angle(rpm.pointer3D) < -20f, model); // the motor revs: the needle has left its rest
                Assert.Equal(car.newFrame.needsShift, rpm.warningLed.TurnedOn);
                // Only the Magura fits a tire temperature gauge, so the other models skip the LED
                // checks.
                if (model != "Magura") continue;
                TireTempGaugeLogic tires = Gauge<TireTempGauge>(car).tireTempGaugeLogic;
                // The four surface temperatures set above must fall into four different ranges,
                // one per wheel.
                Assert.Equal(new[] { Tire.TempRange.COLD, Tire.TempRange.NORMAL, Tire.TempRange.WARM, Tire.TempRange.HOT }, car.tires.Select(t => t.GetTempRange()));
                // An LED should be lit exactly when its own range is at or below the wheel's
                // range, so the LEDs fill up like a bar; this depends on the TempRange enum being
                // ordered from cold to hot.
                foreach ((TemperatureLed[] leds, int wheel) in new[] { (tires.ledsFL, 0), (tires.ledsFR, 1), (tires.ledsRL, 2), (tires.ledsRR, 3) })
                    Assert.Equal(leds.Select(led => led.tempRange <= car.tires[wheel].GetTempRange()), leds.Select(Lit));
            }
            finally
            {
                VehicleTests.CleanUp();
            }
        }
        // Between them, the three models must cover eleven distinct instrument types.
        Assert.Equal(11, kinds.Count);
    }

    [Fact]
    public void TheDashboardHudOpensForTheCarThePlayerDrivesShowsItsInstrumentsAndClosesWhenHeLeavesIt()
    {
        RedlandTests.SaveProfile("Dash", 1000, "Kanji", new[] { "ArriveMission", "MotelMission" });
        try
        {
            RedlandTests.LoadOnProfileScreen();
            CarLogic car = GM.Instance.Player.car;
            Dashboard dashboard = (Dashboard)car.Get("Dashboard");
            // The HUD is a root object that does not exist before the player drives.
            Assert.Null(GameObject.Find("/DashboardKanji"));

            GM.Instance.Event(GameEventType.GAME, "Drive", "", 0.05f);
            RedlandTests.Frames(10);
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            GameObject hud = GameObject.Find("/DashboardKanji");
            Assert.NotNull(hud);
            Assert.Equal(dashboard.origin2d, hud.transform.Find("Gauge(Clone)").GetComponent<RectTransform>().anchoredPosition);
            Assert.Equal(new Vector2(160f, 130f), hud.transform.Find("RpmGauge").GetComponent<RectTransform>().anchoredPosition);
            // Each gauge's HUD copy sits where the dashboard maps that gauge's mount point into
            // 2D.
            Assert.All(car.parts.OfType<Instrument>(), gauge => Assert.Equal(dashboard.GetMount2dPos(gauge.MountPoint),
                hud.transform.Find(gauge.name).GetComponent<RectTransform>().anchoredPosition));
            Transform needle = hud.transform.Find("RpmGauge/Needle");
            Assert.True(car.Ignition); // the driver turns the key: the starter cranks, the generator does not charge yet
            // The battery charge warning is on while the starter cranks and goes off once the
            // engine runs and the generator charges.
            Assert.True(hud.transform.Find("BatteryChargeGauge/LedOn").gameObject.activeSelf);
            Assert.False(hud.transform.Find("BatteryChargeGauge/LedOff").gameObject.activeSelf);
            StartEngine(car);
            Frames(30);
            GaugePointer rpm = Gauge<RpmGauge>(car).rpmGaugeLogic.gaugePointer;
            Assert.InRange(Angle(needle), Expected(rpm, car.RPM) - 1.5f, Expected(rpm, car.RPM) + 1.5f);
            Assert.True(Angle(needle) < -10f);
            Assert.False(hud.transform.Find("BatteryChargeGauge/LedOn").gameObject.activeSelf);

            GM.Instance.Event(GameEventType.UI, "GoGarage", "", 0.05f);
            RedlandTests.Frames(10);
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            // Leaving the car for the garage must remove the HUD again.
            Assert.Null(GameObject.Find("/DashboardKanji"));
        }
        finally
        {
            RedlandTests.Leave();
            VehicleTests.CleanUp();
        }
    }

    [Fact]
    public void APointerKeepsToItsScaleStepsWhenSpringLoadedLightsItsLedInTheWarningZoneAndRestsWhenItCannotWork()
    {
        Transform needle = new GameObject("Needle").transform;
        // A 240 degree sweep from 120 down to -120 over values 0..100, with the warning window set
        // to 0..10.
        GaugePointer pointer = new GaugePointer { startValue = 0f, endValue = 100f, startAngle = 120f, maxMovementAngle = 240f, restAngle = 120f,
            pointer3D = needle, warningLed = new Led(), warningLimitBottom = 0f, warningLimitTop = 10f, springLoaded = false };
        try
        {
            pointer.Init();
            pointer.CanFunction = true;
            // Each row traces Expected: 150 clamps to the end (-120), -20 clamps to the start
            // (120), and 5 gives 120 - 0.05 × 240 = 108; the LED is expected on for -20 and 5
            // only.
            foreach ((float value, float angle, bool led) in new[] { (50f, 0f, false), (150f, -120f, false), (-20f, 120f, true), (5f, 108f, true), (75f, -60f, false) })
            {
                pointer.Update(value, 0.02f);
                Assert.Equal(angle, Angle(needle), 3);
                Assert.Equal(led, pointer.warningLed.TurnedOn);
            }

            pointer.CanFunction = false; // the dashboard has no current
            pointer.Update(5f, 0.02f);
            // Without current the needle goes back to restAngle, whatever the value, and the LED
            // goes out.
            Assert.Equal(120f, Angle(needle), 3);
            Assert.False(pointer.warningLed.TurnedOn);

            pointer.CanFunction = true;
            pointer.springLoaded = true;
            pointer.maxRotationPercentage = 0.25f;
            // A spring-loaded pointer moves at most maxRotationPercentage of its sweep per update,
            // here 0.25 × 240 = 60 degrees, so from the rest at 120 it steps 60, 0, -60 and then
            // stays at the scale end of -120.
            foreach (float angle in new[] { 60f, 0f, -60f, -120f, -120f })
            {
                pointer.Update(100f, 0.02f);
                Assert.Equal(angle, Angle(needle), 3);
            }
        }
        finally
        {
            // Unity destroys objects at the end of a frame, so one frame is run to make the
            // destruction happen before the next test.
            Object.Destroy(needle.gameObject);
            Frames(1);
        }
    }

    [Fact]
    public void GaugesReadTheirPartsInTheirScalesUnits()
    {
        CarLogic car = VehicleTests.PlayerCar("Kanji");
        try
        {
            car.Ignition = true;
            Frames(1);
            Speedometer speedo = Gauge<Speedometer>(car);
            ClockGauge clock = Gauge<ClockGauge>(car);
            RpmGauge rpm = Gauge<RpmGauge>(car);

            // the redline marks the motor's highest revs, or the end of a scale that stops short of them
            GaugePointer scale = rpm.rpmGaugeLogic.gaugePointer;
            // The redline slider sits where the motor's maximum RPM falls on the scale, and its 3D
            // twin matches it.
            Assert.Equal(Expected(scale, car.motor.MaxRPM), Angle(rpm.rpmGaugeLogic.slider), 3);
            Assert.Equal(Angle(rpm.rpmGaugeLogic.slider), Angle(rpm.rpmGaugeLogic.slider3d), 3);
            // The warning window covers the top 1500 RPM of the motor's range.
            Assert.Equal((car.motor.MaxRPM - 1500f, car.motor.MaxRPM), (scale.warningLimitBottom, scale.warningLimitTop));
            // With the scale ending at half the maximum RPM, the redline clamps to the end of the
            // sweep once Init runs again.
            scale.endValue = car.motor.MaxRPM / 2f;
            rpm.rpmGaugeLogic.Init(rpm);
            Assert.Equal(Mathf.DeltaAngle(0f, scale.startAngle - scale.maxMovementAngle), Angle(rpm.rpmGaugeLogic.slider), 3);

            car.wheelSpeed = -50f; // the speedometer shows the speed backwards too
            Profile.time = 825;    // 13:30: the hours hand on a 12 hour dial
            // Calling Update directly with zero time sets the needles without running any game
            // frames.
            speedo.speedoMeterLogic.Update(0f);
            clock.clockLogic.Update(0f);
            // The speedometer shows the magnitude of wheelSpeed, so -50 reads the same as 50.
            Assert.Equal(Expected(speedo.speedoMeterLogic.gaugePointer, 50f), Angle(speedo.speedoMeterLogic.gaugePointer.pointer3D), 3);
            Assert.Equal(Expected(clock.clockLogic.pointerHours, 1.5f), Angle(clock.clockLogic.pointerHours.pointer3D), 3);
            Assert.Equal(Expected(clock.clockLogic.pointerMinutes, 30f), Angle(clock.clockLogic.pointerMinutes.pointer3D), 3);
        }
        finally
        {
            VehicleTests.CleanUp();
        }
    }

    [Fact]
    public void GaugesWorkOnlyWhileTheDashboardHasCurrent()
    {
        CarLogic car = VehicleTests.PlayerCar("Kanji");
        try
        {
            Dashboard dashboard = (Dashboard)car.Get("Dashboard");
            OilTempGauge oil = Gauge<OilTempGauge>(car);
            Transform needle = oil.oilTempLogic.gaugePointer.pointer3D;

            car.oil.temperature = 100f;
            car.Ignition = false; // the driver's key, which the player's car turns at once
            // A single frame lets the dashboard lose current and the needle fall back to its rest.
            Frames(1);
            Assert.False(dashboard.Current); // ignition off: the needle rests
            Assert.Equal(oil.oilTempLogic.gaugePointer.restAngle, Angle(needle), 3);

            car.Get("Fusebox").Modifier = 0f; // a blown dash fuse
            car.Ignition = true;
            Frames(2);
            Assert.False(dashboard.Current);
            Assert.Equal(oil.oilTempLogic.gaugePointer.restAngle, Angle(needle), 3);

            car.Get("Fusebox").Modifier = 1f;
            Frames(2); // the gauges see the current a frame after the dashboard
            Assert.True(dashboard.Current);
            // The tolerance here is one degree, and the second check confirms the needle really
            // moved off its rest.
            Assert.Equal(Expected(oil.oilTempLogic.gaugePointer, car.oil.temperature), Angle(needle), 1);
            Assert.True(Angle(needle) < -10f);
        }
        finally
        {
            VehicleTests.CleanUp();
        }
    }
}
