// The tools' host: the Unity editor's part when a developer adds the tools to a scene and presses Play. It creates
// the objects with the fields their inspector would set, runs the player loop (60 frames a second, as the start does),
// presses the keys the tools read, and prints what the tools computed.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using JALVIVIK.DirtyRace;
using JALVIVIK.ProRoadObsolete;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static void Main()
    {
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
        _ = GM.Instance;
        GM.Instance.Play();
        new GameObject("Vehicles");

        // Waypoints: a closed loop of four waypoint pairs; the visualizer builds its strip along the biarcs between them.
        GameObject route = Inactive("Waypoints");
        WaypointVisualizer visualizer = route.AddComponent<WaypointVisualizer>();
        foreach (var (x, z) in new[] { (0, 0), (10, 0), (40, 10), (40, 20), (40, 60), (30, 70), (0, 60), (-5, 50) })
            Child("Waypoint", route).position = new Vector3(x, 0f, z);
        route.SetActive(true);
        Frames(1);
        Mesh strip = route.GetComponent<MeshFilter>().sharedMesh;
        Console.WriteLine($"WaypointVisualizer: {strip.vertices.Length} vertices, {strip.triangles.Length / 3} triangles, bounds {strip.bounds.min} .. {strip.bounds.max}");

        // Object placer: a line with a post as its input.
        GameObject line = Inactive("ObjPlacerLine");
        ObjPlacerLine placer = line.AddComponent<ObjPlacerLine>();
        placer.input = new GameObject("Post");
        line.SetActive(true);
        Console.WriteLine($"ObjPlacerLine: markers at {string.Join(", ", placer.markers.Cast<Transform>().Select(m => m.position))}, objects under '{line.transform.Find("Objects").name}', layer of {placer.layers[0].sourceObject.name}");

        // Debug views: the car the loader puts in the scene is the player's.
        CarLoader loader = Inactive("CarLoader").AddComponent<CarLoader>();
        loader.carName = "Wanja";
        loader.transform.position = new Vector3(5f, 0f, 5f);
        loader.LoadCar();
        GM.Instance.Player.car = GM.Instance.GetCar(loader.carName);
        EngineDebug engine = Add<EngineDebug>();
        TireDebug tires = Add<TireDebug>();
        BrakeDebug brakes = Add<BrakeDebug>();
        FrameDebug frames = Add<FrameDebug>();
        Frames(2);
        engine.Visible = true;
        Frames(2, KeyCode.F1);
        Frames(2, KeyCode.F4);
        Frames(2, KeyCode.F2);
        Print(engine, tires, brakes, frames);

        // Frame counters: the HUD's text is switched on in the inspector.
        Text hud = Inactive("FPSHUD").AddComponent<Text>();
        FPSHUD fpsHud = hud.gameObject.AddComponent<FPSHUD>();
        fpsHud.updateInterval = 0.5f;
        hud.gameObject.SetActive(true);
        Frames(1);
        hud.enabled = true;
        Frames(40);
        Console.WriteLine("FPSHUD: " + hud.text);

        // Development components.
        TestCar testCar = Add<TestCar>();
        TestControllerAxis axes = Add<TestControllerAxis>();
        Frames(1, KeyCode.UpArrow, KeyCode.RightArrow);
        Console.WriteLine($"TestCar: rear motor torque {testCar.wc3.motorTorque}, {testCar.wc4.motorTorque}, front steer {testCar.wc1.steerAngle}, {testCar.wc2.steerAngle}");
        Console.WriteLine($"TestControllerAxis: Horizontal {axes.axisX.text}, up key {axes.keyUp.text}, down key {axes.keyDown.text}");
        GameObject parent = new GameObject("Parent", typeof(TestComponent));
        TestGetComponent getter = Child("Getter", parent).gameObject.AddComponent<TestGetComponent>();
        Add<Test>(t => t.root = getter);
        Console.WriteLine($"TestGetComponent: component up the tree on {getter.GetParentComp().name}");
        TestMouseDelegate mouse = Add<TestMouseDelegate>();
        Add<TestRaycast>();
        GameObject box = Inactive("CreateBox");
        box.AddComponent<CanvasGroup>();
        Child("Name", box).gameObject.AddComponent<InputField>();
        box.AddComponent<CreateBox>();
        box.SetActive(true);
        Frames(1);
        Console.WriteLine($"TestMouseDelegate: {string.Join(", ", mouse.triggers.Select(e => e.eventID))}; CreateBox: focus on {FocusManager.Instance.GetFocusedItem()?.name}");
        GameObject mg = Inactive("MGTest"); // the chassis: the body of the loader's car, with the material graph the game ships
        MGTest mgTest = mg.AddComponent<MGTest>();
        mgTest.label = mg.AddComponent<Text>();
        mgTest.chassis = (Body)GM.Instance.Player.car.Get("Body", "Root");
        mg.SetActive(true);
        Frames(2);
        Texture2D albedo = mgTest.chassis.materialGraph.GetTexture("Albedo");
        byte[] pixel = albedo.GetRawTextureData();
        // its label would show the bake's time once it sees the graph finished: the graph bakes within the body's Update, which finalizes it there
        Console.WriteLine($"MGTest: paint {mgTest.chassis.PaintColor}, baked albedo {albedo.width} x {albedo.height}, pixel (0, 0) {(Color)new Color32(pixel[0], pixel[1], pixel[2], pixel[3])}, label '{mgTest.label.text}'");

        // Photos: a group of cars on the slots, one car at a time on the podium (space: the other camera, then the next car).
        GroupPhoto group = Add<GroupPhoto>(g => { for (int i = 0; i < g.slots.Length; i++) (g.slots[i] = Child("Slot" + i, g.gameObject)).position = new Vector3(4f * i, 0f, -20f); });
        Frames(1);
        Console.WriteLine("GroupPhoto: " + string.Join(", ", group.cars.Cast<Transform>().Select(car => $"{car.name} {car.position}")));
        SinglePhoto single = Add<SinglePhoto>(p => p.podium.position = new Vector3(0f, 0f, -40f));
        for (int i = 0; i < 3; i++)
        {
            Frames(1, i == 0 ? KeyCode.None : KeyCode.Space);
            CarLogic shown = single.cars.GetComponentsInChildren<CarLogic>().Single();
            Console.WriteLine($"SinglePhoto: {shown.name} at {shown.transform.position}, high camera {single.highCam.enabled}, low camera {single.lowCam.enabled}");
        }
        AdjustPhotoTransform adjust = Add<AdjustPhotoTransform>();
        adjust.gameObject.AddComponent<Camera>();
        Console.WriteLine($"AdjustPhotoTransform: camera {adjust.GetCamera()} ({adjust.previewCam.name})");
        Transform spot = new GameObject("CarPosition").transform;
        spot.SetPositionAndRotation(new Vector3(0f, 0f, 100f), Quaternion.Euler(0f, 45f, 0f));
        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Desktop"));
        new GameObject("AllCarPhoto").AddComponent<AllCarPhoto>();
        var shot = new System.Collections.Generic.HashSet<string>();
        for (int i = 0; Application.isPlaying && i < 600; i++)
        {
            Frames(1);
            foreach (Transform car in GameObject.Find("/Vehicles").transform)
                if (Vector3.Distance(car.position, spot.position) < 2f && shot.Add(car.name)) Console.WriteLine($"AllCarPhoto: {car.name} at {car.position} {car.eulerAngles}");
        }
        string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/Revhead_AllCar";
        Console.WriteLine($"AllCarPhoto: {(Application.isPlaying ? "stopped" : "quit")}; {Directory.GetFiles(folder, "*.png").Length} photos in {folder}");
    }

    static void Print(params Component[] tools)
    {
        foreach (Component tool in tools)
            foreach (Text text in tool.GetComponentsInChildren<Text>())
                if (text.enabled && !string.IsNullOrEmpty(text.text)) Console.WriteLine($"{tool.GetType().Name}.{text.name}: {text.text}");
    }

    static void Frames(int count, params KeyCode[] keys)
    {
        for (int i = 0; i < count; i++)
        {
            if (i == 0) Input.keys.UnionWith(keys);
            PlayerLoop.Frame(1f / 60f);
            Input.keys.Clear();
        }
    }

    static GameObject Inactive(string name)
    {
        GameObject obj = new GameObject(name);
        obj.SetActive(false);
        return obj;
    }

    static Transform Child(string name, GameObject parent)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>The tool on an object of its own, with a child for each of its empty public fields of a UI or scene type (a slider with its fill), as its prefab holds them.</summary>
    static T Add<T>(Action<T> set = null) where T : Component
    {
        GameObject obj = Inactive(typeof(T).Name);
        T tool = obj.AddComponent<T>();
        foreach (FieldInfo field in typeof(T).GetFields().Where(f => f.GetValue(tool) == null))
        {
            Transform child = Child(field.Name, obj);
            if (field.FieldType == typeof(GameObject)) field.SetValue(tool, child.gameObject);
            else if (typeof(Component).IsAssignableFrom(field.FieldType)) field.SetValue(tool, child.gameObject.GetComponent(field.FieldType) ?? child.gameObject.AddComponent(field.FieldType));
            if (field.FieldType == typeof(Slider)) Child("Fill", Child("Fill Area", child.gameObject).gameObject).gameObject.AddComponent<Image>();
        }
        set?.Invoke(tool);
        obj.SetActive(true);
        return tool;
    }
}
