/*
 * Integration tests that drive the game's development, debug and photo tools through simulated
 * frames and key presses, then check what the tools show, place or write. The helper Frames holds
 * its keys in Input.keys for the first frame only. The helper Tool builds an inactive child
 * holding the component, with Text children bound by reflection, so each test can wire fields
 * before activating it. Each test undoes its scene, environment and file changes in a finally
 * block so later tests start clean.
 */
using System;
using System.IO;
using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ToolsTests
{
    /// <summary>
    /// Keys are added before frame 0 and Input.keys is cleared after every frame, so each key reads
    /// as held for exactly one frame. A count of 0 simulates nothing.
    /// </summary>
    static void Frames(int count, params KeyCode[] keys)
    {
        for (int i = 0; i < count; i++)
        {
            if (i == 0) Input.keys.UnionWith(keys);
            RedlandTests.Frames(1);
            Input.keys.Clear();
        }
    }

    static T Tool<T>(GameObject root, params string[] texts) where T : Component
    {
        GameObject obj = new GameObject(typeof(T).Name);
        // Starting inactive defers the component's Awake until the test activates the object,
        // after its fields are wired.
        obj.SetActive(false);
        obj.transform.SetParent(root.transform);
        T tool = obj.AddComponent<T>();
        foreach (string field in texts)
        {
            GameObject child = new GameObject(field);
            child.transform.SetParent(obj.transform);
            // Each name must match a public instance field of T that can hold a Text. Otherwise
            // GetField returns null, or the type does not fit, and SetValue throws.
            typeof(T).GetField(field).SetValue(tool, child.AddComponent<Text>());
        }
        return tool;
    }

    [Fact]
    public void ToggleFpsShowsTheStatCanvasAndTheFpsHudsCountFrames()
    {
        RedlandTests.SaveProfile("Fay", 0, "ArriveMission", "MotelMission", "FirstRaceMission");
        GameObject huds = new GameObject("Huds");
        try
        {
            RedlandTests.LoadOnProfileScreen();
            StatCanvas stats = GameObject.Find("StatCanvas").GetComponent<StatCanvas>();
            Assert.False(stats.fpsPanel.gameObject.activeSelf);
            // Thirty frames run with the ToggleFPS input, after which the stat panel is on and its
            // FPS and LPS texts are filled.
            RedlandTests.Frames(30, "ToggleFPS");
            Assert.True(stats.fpsPanel.gameObject.activeSelf);
            Assert.Equal("FPS: 60", stats.fpsText.text);
            Assert.Equal("LPS: 50", stats.lpsText.text);
            // Two more frames with the same input hide the panel again, so the input toggles it.
            RedlandTests.Frames(2, "ToggleFPS");
            Assert.False(stats.fpsPanel.gameObject.activeSelf);

            // The HUDs a developer adds show nothing until their text is switched on; HUDFPS shows the game controller's count.
            Text hud = new GameObject("HUDFPS").AddComponent<Text>();
            hud.gameObject.AddComponent<HUDFPS>();
            Text counter = new GameObject("FPSHUD").AddComponent<Text>();
            // The object is inactive while FPSHUD is added, so updateInterval is set before the
            // component's Awake and OnEnable run.
            counter.gameObject.SetActive(false);
            counter.gameObject.AddComponent<FPSHUD>().updateInterval = 0.5f;
            counter.gameObject.SetActive(true);
            hud.transform.SetParent(huds.transform);
            counter.transform.SetParent(huds.transform);
            RedlandTests.Frames(20);
            Assert.False(hud.enabled || counter.enabled);
            Assert.Equal("", hud.text + counter.text);
            hud.enabled = counter.enabled = true;
            RedlandTests.Frames(40);
            // HUDFPS is checked only up to its first space, so anything it writes after the FPS
            // reading is free to change.
            Assert.Equal("FPS:60", hud.text.Split(' ')[0]);
            Assert.Equal(Color.green, hud.color);
            Assert.Matches("^FPS:60 LPS:(49|50|51)$", counter.text);
            Assert.Equal(Color.green, counter.color);
        }
        finally
        {
            // Runs even when an assert fails, so neither the HUDs nor the loaded screen carry over
            // into later tests.
            UnityEngine.Object.Destroy(huds);
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void DebugViewsShowThePlayersCarOnTheirKeys()
    {
        GameObject root = new GameObject("Debug");
        CarLoader loader = root.AddComponent<CarLoader>();
        loader.carName = "Wanja";
        // The car must appear at the root's x and z. Its height is not checked, which is why only
        // x and z are packed into the compared Vector3.
        root.transform.position = new Vector3(3f, 0f, 7f);
        try
        {
            loader.LoadCar();
            CarLogic car = GM.Instance.Player.car = GM.Instance.GetCar("Wanja");
            Assert.Equal(new Vector3(3f, 7f), new Vector3(car.transform.position.x, car.transform.position.z));

            // Each string names a Text field that Tool fills. The panel and charts are wired by
            // hand, because Tool only makes Text children.
            EngineDebug engine = Tool<EngineDebug>(root, "textRpmInfo", "maxInfo", "textInfo", "textHP", "textPowerValue", "textDamageValue", "textTemp");
            engine.mainPanel = new GameObject("Panel");
            engine.mainPanel.transform.SetParent(engine.transform);
            engine.totalChart = engine.gameObject.AddComponent<JALVIVIK.ProChart.LineChart>();
            engine.rpmChart = engine.gameObject.AddComponent<JALVIVIK.ProChart.BarChart>();
            TireDebug tires = Tool<TireDebug>(root, "textFR", "textFL", "textRR", "textRL");
            BrakeDebug brakes = Tool<BrakeDebug>(root, "textFR", "textFL", "textRR", "textRL");
            FrameDebug frame = Tool<FrameDebug>(root, "textOldframe", "textNewframe");
            // The frame tool's panels are its text objects themselves, so a panel's active state
            // also tells whether its text is visible.
            frame.panelOld = frame.textOldframe.gameObject;
            frame.panelNew = frame.textNewframe.gameObject;
            engine.dontDestroyOnLoad = tires.dontDestroyOnLoad = brakes.dontDestroyOnLoad = false;
            // The tools are activated together only once every field is set, since Tool left them
            // all inactive.
            foreach (Transform tool in root.transform) tool.gameObject.SetActive(true);
            Frames(1);

            Assert.StartsWith("<color=orange>Wanja Engine_XL6</color>", engine.textInfo.text);
            Assert.Equal(string.Format("{0:F0}", car.MaxPower), engine.textHP.text);
            Assert.False(engine.mainPanel.activeSelf || engine.textInfo.enabled);
            Assert.False(tires.textFL.enabled || brakes.textFL.enabled || frame.panelOld.activeSelf);

            // F1, F4 and F2 are each held for one frame. Afterwards the tire texts are on, the
            // brake text is filled and only the old-frame panel is shown.
            Frames(1, KeyCode.F1);
            Frames(1, KeyCode.F4);
            Frames(1, KeyCode.F2);
            Tire frontLeft = car.GetComponentsInChildren<Tire>().Single(t => t.IsFront && t.IsLeft);
            Assert.True(tires.textFL.enabled && tires.textRR.enabled);
            // The front-left line is rebuilt from the tire's own values: modifier and grip as
            // percentages, temperature in C and pressure in bar, two decimals each.
            Assert.Equal($"S:{frontLeft.Modifier * 100f:F2}% T:{frontLeft.SurfaceTemperature:F2}C P:{frontLeft.AirPressure:F2}bar Grip:{frontLeft.SurfaceGrip * 100f:F2}%", tires.textFL.text);
            Assert.StartsWith("S:100.00% T:", brakes.textRR.text);
            Assert.True(frame.panelOld.activeSelf);
            Assert.False(frame.panelNew.activeSelf);
            Assert.Equal(car.oldFrame.ToString(), frame.textOldframe.text);

            // A second F1 switches the tire texts off again, so F1 toggles that view.
            Frames(1, KeyCode.F1);
            Assert.False(tires.textFL.enabled);
        }
        finally
        {
            // The player's reference is cleared before the car is removed. The final frame lets
            // the deferred Destroy of root take effect.
            GM.Instance.Player.car = null;
            GM.Instance.RemoveCar("Wanja");
            UnityEngine.Object.Destroy(root);
            RedlandTests.Frames(1);
        }
    }

    [Fact]
    public void WaypointVisualizerLaysAStripOfItsWidthAlongTheBiarcsOfItsWaypoints()
    {
        // Builds the route inactive so the visualizer's settings and its waypoint children exist
        // before it starts, then runs two frames before the mesh is read.
        GameObject Route(bool closed, params (float x, float z)[] points)
        {
            GameObject route = new GameObject("Waypoints");
            route.SetActive(false);
            WaypointVisualizer visualizer = route.AddComponent<WaypointVisualizer>();
            visualizer.closed = closed;
            visualizer.destroyWaypoints = true;
            foreach (var (x, z) in points)
            {
                GameObject waypoint = new GameObject("Waypoint");
                waypoint.transform.SetParent(route.transform);
                // Waypoints sit at height 3, yet CheckStrip expects every vertex at y 0.1, so the
                // strip's height does not come from the waypoints.
                waypoint.transform.position = new Vector3(x, 3f, z);
            }
            route.SetActive(true);
            RedlandTests.Frames(2);
            return route;
        }
        void CheckStrip(Mesh strip)
        {
            // Vertices come in pairs, one on each edge at each step along the route. Each pair
            // must span 1 unit and sit at y 0.1.
            for (int i = 0; i < strip.vertices.Length; i += 2)
            {
                Assert.Equal(1f, Vector3.Distance(strip.vertices[i], strip.vertices[i + 1]), 3);
                Assert.Equal(0.1f, strip.vertices[i].y, 3);
            }
            for (int i = 0; i < strip.triangles.Length; i += 3)
                Assert.True(JALVIVIK.ObjectPlanter.Math.CheckTriangleFacing(strip.vertices[strip.triangles[i]], strip.vertices[strip.triangles[i + 1]], strip.vertices[strip.triangles[i + 2]]));
        }

        // A straight open line of 30 m: a pair of vertices each metre, half the width to each side, on the ground.
        GameObject line = Route(false, (0f, 0f), (10f, 0f), (20f, 0f), (30f, 0f));
        GameObject loop = Route(true, (0f, 0f), (10f, 0f), (40f, 10f), (40f, 20f), (40f, 60f), (30f, 70f), (0f, 60f), (-5f, 50f));
        try
        {
            Mesh strip = line.GetComponent<MeshFilter>().sharedMesh;
            // 30 m at one pair per metre gives 31 pairs (0 to 30), so 62 vertices. The 30
            // one-metre cells of two triangles each give 60 triangles, or 180 indices.
            Assert.Equal(62, strip.vertices.Length);
            Assert.Equal(60 * 3, strip.triangles.Length);
            for (int i = 0; i < 62; i += 2)
                Assert.Equal(new Vector3(i / 2, 0.1f, 0f), (strip.vertices[i] + strip.vertices[i + 1]) / 2f);
            CheckStrip(strip);
            Assert.Equal(0, line.transform.childCount);

            // A closed loop through bends: the arcs' vertices keep the width too, and the strip comes back to its start.
            strip = loop.GetComponent<MeshFilter>().sharedMesh;
            Assert.True(strip.vertices.Length > 200);
            CheckStrip(strip);
            // The last pair starts at index Length - 2. Its first vertex lying within 0.01 of
            // vertex 0 shows the closed loop ends where it began.
            Assert.True(Vector3.Distance(strip.vertices[0], strip.vertices[strip.vertices.Length - 2]) < 0.01f);
        }
        finally
        {
            UnityEngine.Object.Destroy(line);
            UnityEngine.Object.Destroy(loop);
        }
    }

    [Fact]
    public void AllCarPhotoShootsEachCarBlueprintAtTheCarPositionAndQuits()
    {
        // The editor's Assets folder: every shipped blueprint (the cars and the shop's assembled products) and parts' blueprints the photos skip.
        string assets = Path.Combine(Application.dataPath, "JALVIVIK");
        string blueprints = Path.Combine(assets, "DirtyRace/Resources/Configs/Blueprints");
        Directory.CreateDirectory(blueprints);
        // Names come from the shipped .txt blueprints. The cars are those not starting with
        // Engine_, Exhaust or Wheel_, sorted for comparison with the posed set.
        string[] shipped = Directory.GetFiles(Path.Combine(Resources.Root, "Configs/Blueprints"), "*.txt");
        foreach (string file in shipped)
            File.Copy(file, Path.Combine(blueprints, Path.GetFileName(file)));
        string[] cars = shipped.Select(Path.GetFileNameWithoutExtension).Where(n => !n.StartsWith("Engine_") && !n.StartsWith("Exhaust") && !n.StartsWith("Wheel_")).OrderBy(n => n).ToArray();
        // Adds part blueprints and a .bak file, all with the same single line. None of them may
        // end up posed or photographed.
        foreach (string part in new[] { "Engine_XL6.txt", "Wheel_Burnu.txt", "Exhaust_Sport.txt", "Walea.bak" })
            File.WriteAllText(Path.Combine(blueprints, part), "Frame,Root,FrameMount,Frame,Walea");
        // HOME is pointed at a fresh temporary folder with a Desktop, so photos are expected under
        // desk/Desktop/Revhead_AllCar. The old value is restored in finally.
        string home = Environment.GetEnvironmentVariable("HOME");
        string desk = Path.Combine(Path.GetTempPath(), "dirtyrace-photo-" + Guid.NewGuid());
        Directory.CreateDirectory(Path.Combine(desk, "Desktop"));
        Environment.SetEnvironmentVariable("HOME", desk);
        // Marks where each car must be posed: (0, 0, 100), turned 45 degrees about y.
        Transform spot = new GameObject("CarPosition").transform;
        spot.SetPositionAndRotation(new Vector3(0f, 0f, 100f), Quaternion.Euler(0f, 45f, 0f));
        GameObject photo = new GameObject("AllCarPhoto");
        // Saved because the tool is expected to leave the highest quality level set.
        int quality = QualitySettings.GetQualityLevel();
        try
        {
            Time.timeScale = 1f;
            photo.AddComponent<AllCarPhoto>();
            var posed = new System.Collections.Generic.HashSet<string>();
            // Ten frames per shipped blueprint bound the run. The loop ends early once the tool
            // quits and clears Application.isPlaying.
            for (int i = 0; i < 10 * shipped.Length && Application.isPlaying; i++)
            {
                RedlandTests.Frames(1);
                // A car counts as posed when its x and z differ from the spot's by under 0.01 in
                // sum and its rotation by under 0.1 degrees. Height is ignored.
                foreach (CarLogic car in UnityEngine.Object.FindObjectsOfType<CarLogic>())
                    if (Mathf.Abs(car.transform.position.x - spot.position.x) + Mathf.Abs(car.transform.position.z - spot.position.z) < 0.01f
                        && Quaternion.Angle(car.transform.rotation, spot.rotation) < 0.1f) posed.Add(car.name);
            }
            Assert.False(Application.isPlaying);
            // The last index of QualitySettings.names is the highest level.
            Assert.Equal(QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel());
            Assert.Equal(cars, posed.OrderBy(n => n));
            string[] photos = Directory.GetFiles(Path.Combine(desk, "Desktop/Revhead_AllCar")).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(cars.Select(n => n + "_.png"), photos); // name_plate: these blueprints give no plate
            // The first four bytes of a PNG file are its signature: 137 followed by the ASCII
            // letters P, N and G.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.Combine(desk, "Desktop/Revhead_AllCar", photos[0])).Take(4));
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<CarLogic>());
        }
        finally
        {
            // Restores the play state the tool cleared, the quality level and HOME, then deletes
            // the copied assets folder tree and the temporary desktop.
            Application.isPlaying = true;
            QualitySettings.SetQualityLevel(quality);
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.Delete(assets, true);
            Directory.Delete(desk, true);
            UnityEngine.Object.Destroy(photo);
            UnityEngine.Object.Destroy(spot.gameObject);
        }
    }

    [Fact]
    public void GroupAndSinglePhotoPoseTheirCarsOnSlotsAndPodium()
    {
        GameObject room = new GameObject("PhotoRoom");
        // The room stays inactive until slots, cars, podium and cameras are in place, so both
        // photo components start with their fields set.
        room.SetActive(false);
        GroupPhoto group = room.AddComponent<GroupPhoto>();
        group.cars = new GameObject("GroupCars").transform;
        group.cars.SetParent(room.transform);
        // group.slots arrives already sized by GroupPhoto. Slot i sits 5·i along x and is turned
        // 10·i degrees, so the slots are distinct.
        for (int i = 0; i < group.slots.Length; i++)
        {
            group.slots[i] = new GameObject("Slot" + i).transform;
            group.slots[i].SetParent(room.transform);
            group.slots[i].SetPositionAndRotation(new Vector3(5f * i, 0f, 0f), Quaternion.Euler(0f, 10f * i, 0f));
        }
        SinglePhoto single = room.AddComponent<SinglePhoto>();
        single.cars = new GameObject("SingleCars").transform;
        single.podium = new GameObject("Podium").transform;
        single.podium.position = new Vector3(0f, 1f, 50f);
        single.highCam = new GameObject("High").AddComponent<Camera>();
        single.lowCam = new GameObject("Low").AddComponent<Camera>();
        foreach (Component part in new Component[] { single.cars, single.podium, single.highCam, single.lowCam }) part.transform.SetParent(room.transform);
        try
        {
            room.SetActive(true);
            RedlandTests.Frames(1);
            CarLogic[] posed = group.cars.GetComponentsInChildren<CarLogic>();
            // Eleven cars are posed in child order, each exactly on its slot and each built with a
            // Stats part at Root.
            Assert.Equal(11, posed.Length);
            for (int i = 0; i < 11; i++)
            {
                Assert.Equal(group.slots[i].position, posed[i].transform.position);
                Assert.NotNull(posed[i].Get("Stats", "Root"));
            }
            Assert.Equal("JinguEuroaR", posed[10].Name);

            CarLogic Shown() => single.cars.GetComponentsInChildren<CarLogic>().Single();
            // The first Space only swaps the high camera for the low one. The second Space moves
            // on to the next car and back to the high camera.
            Assert.Equal("Narnoo_BigBlock", Shown().Name);
            Assert.Equal(single.podium.position, Shown().transform.position);
            Frames(1, KeyCode.Space);
            Assert.Equal("Narnoo_BigBlock", Shown().Name);
            Assert.False(single.highCam.enabled);
            Assert.True(single.lowCam.enabled);
            Frames(1, KeyCode.Space);
            Assert.Equal("Buthanbang_pickup_new", Shown().Name);
            Assert.True(single.highCam.enabled);
            Assert.False(single.lowCam.enabled);

            // The photo transform's preview camera is the camera on its own object, once there is one.
            AdjustPhotoTransform adjust = single.podium.gameObject.AddComponent<AdjustPhotoTransform>();
            Assert.False(adjust.GetCamera());
            Camera preview = adjust.gameObject.AddComponent<Camera>();
            Assert.True(adjust.GetCamera());
            Assert.Same(preview, adjust.previewCam);
        }
        finally
        {
            UnityEngine.Object.Destroy(room);
            // One frame lets the deferred Destroy of the room and everything under it take effect.
            RedlandTests.Frames(1);
        }
    }

    [Fact]
    public void DevelopmentComponentsDriveWheelsReadInputAndFindComponentsAndFocus()
    {
        GameObject bench = new GameObject("Bench");
        GameObject events = new GameObject("EventSystem", typeof(EventSystem));
        try
        {
            TestCar car = Tool<TestCar>(bench);
            WheelCollider Wheel(string name) { var w = new GameObject(name).AddComponent<WheelCollider>(); w.transform.SetParent(bench.transform); return w; }
            car.wc1 = Wheel("FL"); car.wc2 = Wheel("FR"); car.wc3 = Wheel("RL"); car.wc4 = Wheel("RR");
            // Every public field of TestControllerAxis is given a Text, so all its public fields
            // must be Text fields.
            TestControllerAxis axes = Tool<TestControllerAxis>(bench, typeof(TestControllerAxis).GetFields().Select(f => f.Name).ToArray());
            car.gameObject.SetActive(true);
            axes.gameObject.SetActive(true);
            // With Up and Left held for one frame, the rear wheels wc3 and wc4 get 300 drive
            // torque and no brake, and front wheel wc1 steers to -10.
            Frames(1, KeyCode.UpArrow, KeyCode.LeftArrow);
            Assert.Equal(new[] { 300f, 300f, 0f, 0f }, new[] { car.wc3.motorTorque, car.wc4.motorTorque, car.wc3.brakeTorque, car.wc4.brakeTorque });
            Assert.Equal(-10f, car.wc1.steerAngle);
            Assert.Equal(("True", "False", "0"), (axes.keyUp.text, axes.keyDown.text, axes.axisX.text));
            // With Down alone, wc3 brakes with 300 and has no drive, and without Left the steering
            // is back at 0.
            Frames(1, KeyCode.DownArrow);
            Assert.Equal(new[] { 0f, 300f }, new[] { car.wc3.motorTorque, car.wc3.brakeTorque });
            Assert.Equal(0f, car.wc2.steerAngle);
            Assert.Equal(("False", "True"), (axes.keyUp.text, axes.keyDown.text));

            // TestGetComponent looks for a TestComponent up the tree, none when no parent holds one.
            TestGetComponent getter = Tool<TestGetComponent>(bench);
            Assert.Null(getter.GetParentComp());
            // bench is the getter's parent, so the TestComponent added here is the one it finds.
            bench.AddComponent<TestComponent>();
            Assert.Same(bench.GetComponent<TestComponent>(), getter.GetParentComp());

            TestMouseDelegate mouse = Tool<TestMouseDelegate>(bench);
            mouse.gameObject.SetActive(true);
            RedlandTests.Frames(1);
            // After one active frame the tool holds exactly one trigger entry, for PointerDown.
            Assert.Equal(EventTriggerType.PointerDown, Assert.Single(mouse.triggers).eventID);

            // CreateBox: its layer takes the focus, on its input field.
            GameObject box = new GameObject("CreateBox");
            box.SetActive(false);
            box.transform.SetParent(bench.transform);
            CanvasGroup group = box.AddComponent<CanvasGroup>();
            InputField field = new GameObject("Name").AddComponent<InputField>();
            field.transform.SetParent(box.transform);
            CreateBox create = box.AddComponent<CreateBox>();
            box.SetActive(true);
            Assert.Same(field.gameObject, FocusManager.Instance.GetFocusedItem());
            Assert.True(create.HasObject(field.gameObject) && group.interactable);
            create.DisableInteraction();
            Assert.False(group.interactable);
            box.SetActive(false);
        }
        finally
        {
            UnityEngine.Object.Destroy(bench);
            UnityEngine.Object.Destroy(events);
            // FocusManager is a shared instance, so its state is cleared for later tests.
            FocusManager.Instance.Cleanup();
            RedlandTests.Frames(1);
        }
    }
}
