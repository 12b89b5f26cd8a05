// The scenes' contents. Scene files are the engine's and are not written: each time the game loads a scene, the
// start creates what that scene holds from the game's own classes, with the fields the scene would set, so that
// their Awake, OnEnable and Start run as in the game. Parts the game loads by name stay prefabs under src/Resources/.
using System.Linq;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>Creates what the named scene holds; the start calls it when SceneManager reports a scene loaded.</summary>
    public static void Load(string scene)
    {
        switch (scene)
        {
            case "Start": Start(); break;
            case "Redland": Redland(); RedlandRaces(GM.Instance.gameController); break;
            case "Yanagin": Track("Yanagin", "Yanagin"); break;
            case "Boodja": Track("Boodja", "BulletRun"); break;
        }
    }

    /// <summary>The first scene: the event system with its input module, GM (its constructor makes Main) and the start object.</summary>
    public static void Start()
    {
        EventSystem();
        _ = GM.Instance;
        new GameObject("StartGame").AddComponent<StartGame>();
    }

    /// <summary>Redland: the game world with the player's garage; GameController and its modes, the player, the
    /// cameras, the dialogs and the objects the game finds by name.</summary>
    public static void Redland()
    {
        EventSystem();
        new GameObject("Vehicles");
        new GameObject("Humans");
        Add<EnviroSky>("EnviroSky").gameObject.AddComponent<EnviroSkyMgr>();
        Add<TimeOfDayManager>("TimeOfDay");
        Add<JALVIVIK.SurfaceMapLegacy.SurfaceMapLegacy>("SurfaceMap");

        GameObject ui = new GameObject("UI");
        DialogManager dialogs = Add<DialogManager>("Dialogs", ui);
        dialogs.dialogBox = Add<DialogBox>("DialogBox", dialogs.gameObject, false);
        dialogs.dialogBox.gameObject.AddComponent<CanvasGroup>();
        dialogs.dialogBox.speakerText = Add<Text>("Speaker", dialogs.dialogBox.gameObject);
        dialogs.dialogBox.msgText = Add<Text>("Message", dialogs.dialogBox.gameObject);
        dialogs.dialogBox.actions = new Button[3];
        for (int i = 0; i < 3; i++)
        {
            int id = i + 1;
            Button answer = dialogs.dialogBox.actions[i] = Add<Button>("Answer" + id, dialogs.dialogBox.gameObject);
            Add<Text>("Label", answer.gameObject);
            answer.onClick.AddListener(() => dialogs.dialogBox.OnAction(id));
        }
        dialogs.speechBubble = Add<Image>("SpeechBubble", dialogs.gameObject, false).gameObject.AddComponent<SpeechBubble>();
        dialogs.speechBubble.speakerText = Add<Text>("Speaker", dialogs.speechBubble.gameObject);
        dialogs.speechBubble.messageText = Add<Text>("Message", dialogs.speechBubble.gameObject);
        dialogs.subtitle = Add<Subtitle>("Subtitle", dialogs.gameObject, false);
        dialogs.subtitle.text = dialogs.subtitle.gameObject.AddComponent<LocalizedText>();
        dialogs.subtitle.gameObject.SetActive(true);
        HintHelper hints = Add<HintHelper>("Hints", ui);
        hints.root = Add<RectTransform>("Root", hints.gameObject);
        hints.labelTemplate = Add<LocalizedText>("Label", hints.gameObject, false);
        hints.keycapTemplate = Add<Text>("Key", Add<RectTransform>("Keycap", hints.gameObject, false).gameObject).transform.parent.gameObject;

        GameObject game = new GameObject("Game");
        game.SetActive(false);
        Add<Canvas>("Canvas", game);
        GameController controller = game.AddComponent<GameController>();
        controller.startMode = GameController.Mode.GARAGE;
        controller.cams = Add<Cams>("Cams", game);
        controller.cams.CameraSets = new[] { "Garage", "Race", "Walk", "Parking", "Photo", "Shop", "Home" }.Select(set =>
        {
            GameObject cameras = Add<Transform>("Set_" + set, controller.cams.gameObject).gameObject;
            foreach (string name in set == "Race" ? new[] { "Hood", "Cockpit" } : new[] { set }) Add<Camera>(name, cameras);
            return cameras;
        }).ToArray();
        controller.player = Add<PlayerController>("Player", game);
        controller.player.infoPanel = Add<InfoPanel>("InfoPanel", ui);
        controller.garageMode = Mode<Garage>("Garage", game);
        controller.driveMode = Mode<Drive>("Drive", game);
        controller.driveMode.alternativeCarPositions = new Transform[0];
        controller.raceMode = Mode<Racing>("Racing", game);
        controller.raceMode.currentTrackID = "Redland";
        controller.raceMode.lobbyCamera = "Race";
        controller.parkingMode = Mode<ParkingLot>("ParkingLot", game);
        Parking garage = Add<Parking>("Parking_garage", controller.parkingMode.gameObject);
        garage.id = "garage";
        garage.carPosition = Point("CarPosition", garage);
        garage.driveExitPosition = Point("DriveExit", garage);
        garage.cameraTransform = Point("Camera", garage);
        garage.positions = Enumerable.Range(0, 11).Select(i => Point("Place" + i, garage)).ToArray();
        controller.parkingMode.parkings.Add(garage);
        controller.shopMode = Mode<ShopMode>("ShopMode", game);
        controller.shopMode.shops = new ShopProperties[0];
        controller.homeMode = Mode<HomeMode>("HomeMode", game);
        Home motel = Add<Home>("Motel", controller.homeMode.gameObject);
        motel.id = controller.homeMode.homeID = "motel";
        motel.exitPosition = Point("Exit", motel);
        motel.cameraSleepPosition = Point("CameraSleep", motel);
        motel.lights = new GameObject[0];
        controller.homeMode.homes.Add(motel);
        controller.photoMode = Mode<PhotoMode>("PhotoMode", game);

        // Achievements: the speech bubble's message box has its size in the scene (SpeechBubble splits a text to fit
        // it), so that what the player says on discovering a place shows.
        dialogs.speechBubble.messageText.rectTransform.sizeDelta = new Vector2(400f, 100f);
        game.SetActive(true);
    }

    // ---- Races, parking and treasures (driving modes and races area) ----

    /// <summary>Redland's race and parking places: the drive mode's arrival points and street races, the triggers met
    /// while driving (the backyard track's gate, the garage door, the parking houses' doors), the parking houses beyond
    /// the garage and the road block to Yanagin.</summary>
    static void RedlandRaces(GameController controller)
    {
        Drive drive = controller.driveMode;
        drive.alternativeCarPositions = new[] { Place("Backyard", drive, 995, 50), Place("Yanagin", drive, -2000, 0), Place("Boodja", drive, 0, -2000) };
        drive.streetRaces = new[] { "streetrace1" };
        Spot("BackyardGate", drive, 980, 50, GameEventType.GAME, "Race", "Redland");
        Spot("GarageDoor", drive, 0, 20, GameEventType.GAME, "EnteringParkhouse", "the_garage");
        foreach ((string id, int places, float x) in new[] { ("small_a", 2, 300f), ("medium_a", 4, 350f), ("large_a", 6, 400f), ("small_b", 2, -300f), ("medium_b", 4, -350f), ("large_b", 6, -400f) })
        {
            Parking house = Add<Parking>("Parking_" + id, controller.parkingMode.gameObject);
            house.id = id;
            house.transform.position = new Vector3(x, 0f, 200f);
            house.carPosition = Point("CarPosition", house);
            house.driveExitPosition = Point("DriveExit", house);
            house.cameraTransform = Point("Camera", house);
            house.positions = Enumerable.Range(0, places).Select(i => Point("Place" + i, house)).ToArray();
            Spot("Door_" + id, drive, x, 190, GameEventType.GAME, "EnteringParkhouse", id);
            controller.parkingMode.parkings.Add(house);
        }
        RoadBlock block = Add<RoadBlock>("YanaginBlock", controller.gameObject);
        block.trackID = "Yanagin";
        Add<Transform>("Barrier", block.gameObject);
    }

    /// <summary>A scene of race tracks (Yanagin, Boodja): the world, the UI and /Game as Redland has them, with only the
    /// drive and race modes, starting in free drive on the scene's track, and the places the race lobby sends the car to
    /// when the player leaves a track.</summary>
    static void Track(string scene, string track)
    {
        Redland();
        GameController controller = GM.Instance.gameController;
        foreach (Game mode in new Game[] { controller.garageMode, controller.parkingMode, controller.shopMode, controller.homeMode, controller.photoMode })
            Object.Destroy(mode.gameObject);
        controller.garageMode = null;
        controller.parkingMode = null;
        controller.shopMode = null;
        controller.homeMode = null;
        controller.photoMode = null;
        controller.startMode = GameController.Mode.DRIVE;
        controller.raceMode.currentTrackID = track;
        controller.driveMode.alternativeCarPositions = (scene == "Yanagin" ? new[] { "YanaginForest", "MountYanagin" } : new[] { "BulletRun", "DoogaMine", "BoodjaLake400" })
            .Select((name, i) => Place(name, controller.driveMode, 100f * i, 0f)).ToArray();
    }

    static Transform Place(string name, Component parent, float x, float z)
    {
        Transform place = Point(name, parent);
        place.position = new Vector3(x, 0f, z);
        return place;
    }

    /// <summary>A trigger the car drives into (TriggerOnSpot on the car's "body"), sending the game event given.</summary>
    static TriggerOnSpot Spot(string name, Component parent, float x, float z, GameEventType type, string command, string data)
    {
        TriggerOnSpot spot = Place(name, parent, x, z).gameObject.AddComponent<TriggerOnSpot>();
        spot.gameObject.AddComponent<BoxCollider>();
        spot.eventType = type;
        spot.command = command;
        spot.data = data;
        spot.collideWith = "body";
        return spot;
    }

    // ---- end of races, parking and treasures ----

    static T Mode<T>(string name, GameObject game) where T : Game
    {
        T mode = Add<T>(name, game);
        mode.gameCtrl = game.GetComponent<GameController>();
        mode.playerCtrl = game.GetComponentInChildren<PlayerController>(true);
        mode.carPosition = Point("CarPosition", mode);
        return mode;
    }

    static Transform Point(string name, Component parent) => Add<Transform>(name, parent.gameObject);

    static void EventSystem()
    {
        GameObject events = new GameObject("EventSystem");
        events.AddComponent<EventSystem>();
        events.AddComponent<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>();
    }

    static T Add<T>(string name, GameObject parent = null, bool active = true) where T : Component
    {
        GameObject obj = new GameObject(name);
        obj.SetActive(active);
        if (parent != null) obj.transform.SetParent(parent.transform, false);
        return obj.GetComponent<T>() ?? obj.AddComponent<T>();
    }
}
