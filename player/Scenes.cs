// The scenes' contents. Scene files are the engine's and are not written: each time the game loads a scene, the
// start creates what that scene holds from the game's own classes, with the fields the scene would set, so that
// their Awake, OnEnable and Start run as in the game. Parts the game loads by name stay prefabs under src/Resources/.
using System.Collections.Generic;
using System.Linq;
using JALVIVIK.Avatar;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>Creates what the named scene holds; the start calls it when SceneManager reports a scene loaded.</summary>
    public static void Load(string scene)
    {
        // Any other scene name creates nothing.
        switch (scene)
        {
            case "Start": Start(); break;
            // RedlandRaces must come after Redland, because it reads the controller that Redland
            // made and replaces the drive mode's arrival points set there.
            case "Redland": Redland(); RedlandRaces(GM.Instance.gameController); SurfaceMap("Redland"); break;
            case "Yanagin": Track("Yanagin", "Yanagin"); break;
            case "Boodja": Track("Boodja", "BulletRun"); break;
            case "Gutta": Track("Gutta", "Gutta"); break;
        }
    }

    /// <summary>The first scene: the event system with its input module, GM (its constructor makes Main) and the start object.</summary>
    public static void Start()
    {
        EventSystem();
        // Reading the property runs GM's getter; the value itself is not needed.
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
            // Each pass gets its own copy. The lambdas would otherwise share i and all see 3 after
            // the loop. With id, Answer1 to Answer3 call OnAction(1) to OnAction(3).
            int id = i + 1;
            Button answer = dialogs.dialogBox.actions[i] = Add<Button>("Answer" + id, dialogs.dialogBox.gameObject);
            Add<Text>("Label", answer.gameObject);
            // The answers sit at x -200, 0 and 200.
            answer.transform.localPosition = new Vector3(200 * i - 200, -100, 0);
            answer.onClick.AddListener(() => dialogs.dialogBox.OnAction(id));
        }
        dialogs.speechBubble = Add<Image>("SpeechBubble", dialogs.gameObject, false).gameObject.AddComponent<SpeechBubble>();
        dialogs.speechBubble.speakerText = Add<Text>("Speaker", dialogs.speechBubble.gameObject);
        dialogs.speechBubble.messageText = Add<Text>("Message", dialogs.speechBubble.gameObject);
        dialogs.subtitle = Add<Subtitle>("Subtitle", dialogs.gameObject, false);
        dialogs.subtitle.text = dialogs.subtitle.gameObject.AddComponent<LocalizedText>();
        // The subtitle is activated only after its text is set, so its Awake sees the text.
        dialogs.subtitle.gameObject.SetActive(true);
        HintHelper hints = Add<HintHelper>("Hints", ui);
        hints.root = Add<RectTransform>("Root", hints.gameObject);
        hints.labelTemplate = Add<LocalizedText>("Label", hints.gameObject, false);
        // keycapTemplate is the Keycap object, the parent of its Key text.
        hints.keycapTemplate = Add<Text>("Key", Add<RectTransform>("Keycap", hints.gameObject, false).gameObject).transform.parent.gameObject;

        GameObject game = new GameObject("Game");
        // /Game stays inactive while the controller and its modes get their fields. Every child
        // made under it is inactive in the hierarchy, so their Awake and OnEnable wait until /Game
        // is activated at the end of Redland.
        game.SetActive(false);
        Add<Canvas>("Canvas", game);
        GameController controller = game.AddComponent<GameController>();
        controller.startMode = GameController.Mode.GARAGE;
        controller.cams = Add<Cams>("Cams", game);
        // A set's place in this list is its index in CameraSets, and ShopAt puts each shop's
        // camera in index 5, Shop. Race holds Hood and Cockpit, Parking holds ParkingLot, and
        // every other set holds one camera named like the set.
        controller.cams.CameraSets = new[] { "Garage", "Race", "Walk", "Parking", "Photo", "Shop", "Home" }.Select(set =>
        {
            GameObject cameras = Add<Transform>("Set_" + set, controller.cams.gameObject).gameObject;
            foreach (string name in set == "Race" ? new[] { "Hood", "Cockpit" } : set == "Parking" ? new[] { "ParkingLot" } : new[] { set }) Add<Camera>(name, cameras).tag = "MainCamera";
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
        // There are eleven places, Place0 to Place10.
        garage.positions = Enumerable.Range(0, 11).Select(i => Point("Place" + i, garage)).ToArray();
        controller.parkingMode.parkings.Add(garage);
        controller.shopMode = Mode<ShopMode>("ShopMode", game);
        controller.shopMode.shops = new ShopProperties[0];
        controller.homeMode = Mode<HomeMode>("HomeMode", game);
        Home motel = Add<Home>("Motel", controller.homeMode.gameObject);
        // One assignment gives the motel its id and makes it the home mode's home.
        motel.id = controller.homeMode.homeID = "motel";
        motel.exitPosition = Point("Exit", motel);
        motel.cameraSleepPosition = Point("CameraSleep", motel);
        motel.lights = new GameObject[0];
        controller.homeMode.homes.Add(motel);
        controller.photoMode = Mode<PhotoMode>("PhotoMode", game);
        Economy(controller);

        // Achievements: the speech bubble's message box has its size in the scene (SpeechBubble splits a text to fit
        // it), so that what the player says on discovering a place shows.
        dialogs.speechBubble.messageText.rectTransform.sizeDelta = new Vector2(400f, 100f);

        // These need the garage mode, the profile card, the home mode and the photo mode built
        // above, and they must run before /Game is activated.
        Missions(controller);
        MapOnWall(controller);
        Stats();
        Avatars(controller);
        World(controller);
        // This runs the Awake and OnEnable of everything under /Game with all fields set. Whatever
        // is set after it, as in RedlandRaces and Track, is seen by those components only from
        // Start on.
        game.SetActive(true);
    }

    // Economy: the garage's screens (profile card, mechanic buttons, main icons and service icons), which the
    // garage mode shows, and the Redland shops with their sellers.
    static void Economy(GameController controller)
    {
        GameObject garage = Add<Canvas>("GarageUI", controller.garageMode.gameObject).gameObject;
        GarageFocusHandler screens = garage.AddComponent<GarageFocusHandler>();
        screens.profile = Panel<GarageProfile>("Profile", garage);
        screens.profile.buttonset = new[] { IconButton("ProgressCard", screens.profile, -300, 400, "Show", "ProgressCard") };
        screens.profile.missionBadge = Add<Image>("MissionBadge", screens.profile.gameObject);
        Widget<DriverCashHUD>("Cash", screens.profile.gameObject).balance = Widget<Text>("Balance", screens.profile.gameObject);
        screens.mechanicButtons = MechanicButtons(garage);
        screens.mainIcons = Panel<MainIcons>("MainIcons", garage);
        screens.serviceIcons = Panel<ServiceIcons>("ServiceIcons", garage, false);
        Garage garageMode = controller.garageMode.GetComponent<Garage>();
        // The main icons sit 200 apart, from x -200 to 1800 at y -400.
        screens.mainIcons.buttonset = new[] { IconButton("MainIcon_Newspaper", screens.mainIcons, -200, -400, "Show", "Newspaper"),
            IconButton("MainIcon_Repair", screens.mainIcons, 0, -400, "switch_to_service", click: garageMode.RepairView),
            IconButton("Button_Car", screens.mainIcons, 200, -400, "Show", "Carinfo"),
            IconButton("Checklist", screens.mainIcons, 400, -400, "Notepad", "Checklist"), IconButton("Fixlist", screens.mainIcons, 600, -400, "Notepad", "Problems"),
            IconButton("MainIcon_Storage", screens.mainIcons, 800, -400, "Show", "NotepadStore"),
            IconButton("MainIcon_Parking", screens.mainIcons, 1000, -400, "Parking", type: GameEventType.GAME),
            IconButton("MainIcon_Map", screens.mainIcons, 1200, -400, "Show", "Map"), IconButton("MainIcon_Walk", screens.mainIcons, 1400, -400, "walk"),
            IconButton("MainIcon_ExitGarage", screens.mainIcons, 1600, -400, "Drive", type: GameEventType.GAME),
            IconButton("MainIcon_Menu", screens.mainIcons, 1800, -400, "Show", "MainMenu") };
        (garageMode.mainIcons, garageMode.serviceIcons, garageMode.mechanicButtons) = (screens.mainIcons, screens.serviceIcons, screens.mechanicButtons);

        // The notepad: the checklist of what the mechanic checks, and the fix list of the car's parts. It lies on the main
        // icons' panel and its lists have no canvas group of their own, so that they are on the garage's focus layer (as the
        // car info the garage shows joins it); the button at the foot of each list takes the focus when the list opens.
        Notepad notepad = Add<Notepad>("Notepad", screens.mainIcons.gameObject);
        NotepadChecklist checklist = Widget<NotepadChecklist>("Checklist", notepad.gameObject, false);
        notepad.checkingList = checklist.gameObject;
        var checks = new (string, UnityEngine.Events.UnityAction<bool>)[] { ("hull", checklist.OnHullValueChanged), ("power", checklist.OnPowerValueChanged),
            ("drive", checklist.OnDriveValueChanged), ("electric", checklist.OnElectricValueChanged), ("cooling", checklist.OnCollingValueChanged) };
        for (int i = 0; i < checks.Length; i++)
        {
            Toggle check = Widget<Toggle>(checks[i].Item1, checklist.gameObject);
            ((RectTransform)check.transform).anchoredPosition = new Vector2(0, 200 - 60 * i);
            Add<LocalizedText>("Label", check.gameObject).Key = "notepad.checklist." + checks[i].Item1;
            // A Toggle starts with isOn true. It is cleared before the listener is added, so this
            // change does not call the checklist's handler.
            check.isOn = false;
            check.onValueChanged.AddListener(checks[i].Item2);
        }
        Button checkNow = IconButton("Check", checklist, 0, -200);
        checkNow.onClick.AddListener(() => checklist.OnCheck(true));
        checkNow.GetComponent<ButtonHelper>().initiallySelected = true;
        NotepadStatusFixlist fixlist = Widget<NotepadStatusFixlist>("Fixlist", notepad.gameObject, false);
        notepad.problemsList = fixlist.gameObject;
        fixlist.transform.localPosition = new Vector3(20, 0, 0); // off the icons' line, so that moving down its rows stays in them
        fixlist.itemTemplate = Widget<Button>("Item", fixlist.gameObject, false).gameObject;
        fixlist.emptyTemplate = Widget<Button>("Empty", fixlist.gameObject, false).gameObject;
        foreach (GameObject row in new[] { fixlist.itemTemplate, fixlist.emptyTemplate })
        {
            ((RectTransform)row.transform).sizeDelta = new Vector2(600, 40);
            foreach (string label in new[] { "TypeLabel", "ItemLabel", "StatusLabel", "BrandLabel" }) Add<Text>(label, row);
            // A persistent listener is serialized with the button, so a clone that Instantiate
            // makes of the template keeps it. A listener added by AddListener would not be copied.
            UnityEditor.Events.UnityEventTools.AddPersistentListener(row.GetComponent<Button>().onClick, fixlist.OnSelectItem);
        }
        fixlist.totalText = Add<Text>("Total", fixlist.gameObject);
        fixlist.firstRow = Add<RectTransform>("FirstRow", fixlist.gameObject);
        Button close = IconButton("Close", fixlist, 0, -300);
        close.onClick.AddListener(() => fixlist.gameObject.SetActive(false));
        close.GetComponent<ButtonHelper>().initiallySelected = true;
        notepad.itemList = Add<RectTransform>("Items", notepad.gameObject, false).gameObject;

        ServiceIcons services = screens.serviceIcons;
        services.backgroundLayer = Add<Image>("Background", services.gameObject, false).gameObject;
        services.backButton = IconButton("ServiceIconBack", services, -600, -400, "show_mainicons");
        services.carliftButton = IconButton("ServiceIconLift", services, 600, -400, "carlift_switch");
        CarLift lift = Add<CarLift>("CarLift", controller.garageMode.gameObject);
        (lift.carliftSFX, lift.carliftLockSFX) = (lift.gameObject.AddComponent<AudioSource>(), lift.gameObject.AddComponent<AudioSource>());
        Add<Transform>("ForkInner", Add<Transform>("CarLiftInner", lift.gameObject).gameObject);
        Add<Transform>("ForkOuter", Add<Transform>("CarLiftOuter", lift.gameObject).gameObject);
        // Buttons must exist before the first Service call, which finds it by name and counts its
        // children.
        Add<RectTransform>("Buttons", services.gameObject);
        ServiceIcon fuel = Service<AdjustPanelFuel>(services, ServiceIcon.ServiceType.Fuel, 5f, "ButtonPlus", "ButtonMinus");
        fuel.canSlider = Widget<Slider>("Can", fuel.panel);
        ServiceIcon oil = Service<AdjustPanelOil>(services, ServiceIcon.ServiceType.Oil, 1f, "ButtonPlus", "ButtonMinus", "ButtonChange");
        oil.changePriceText = Widget<Text>("ChangePrice", oil.panel);
        oil.oilColor = Widget<Image>("OilColor", oil.panel);
        oil.oilGradient = new Gradient();
        oil.oilAlpha = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        // The names run NormalOil, NormalOil_inactive, SportOil and so on, in the order the tuple
        // below takes them. Both buttons of one type send the same lower-case type.
        GameObject[] oils = new[] { "Normal", "Sport", "Racing" }.SelectMany(type => new[] { "", "_inactive" }.Select(state =>
        {
            Button change = Widget<Button>(type + "Oil" + state, oil.panel);
            change.onClick.AddListener(() => oil.OnChangeOilType(type.ToLowerInvariant()));
            return change.gameObject;
        })).ToArray();
        (oil.normalOilButton, oil.normalOilButton_inactive, oil.sportOilButton, oil.sportOilButton_inactive, oil.racingOilButton, oil.racingOilButton_inactive) =
            (oils[0], oils[1], oils[2], oils[3], oils[4], oils[5]);
        ServiceIcon water = Service<AdjustPanelWater>(services, ServiceIcon.ServiceType.Water, 1f);
        Widget<Button>("ButtonPlus", water.panel).onClick.AddListener(water.OnChange);
        ServiceIcon spark = Service<AdjustPanelSpark>(services, ServiceIcon.ServiceType.Spark, 0.1f, "ButtonPlus", "ButtonMinus");
        ServiceIcon wash = Service<AdjustPanelWash>(services, ServiceIcon.ServiceType.Wash, 0f);
        Widget<Button>("WashButtonPay", wash.panel).onClick.AddListener(wash.PayForWash);
        ServiceIcon hammer = Service<AdjustPanelHammer>(services, ServiceIcon.ServiceType.Body, 1f, "ButtonPlus");
        ServiceIcon air = Service<AdjustPanelAir>(services, ServiceIcon.ServiceType.Air, 0.025f, "ButtonPlus", "ButtonMinus");
        // Ten buttons, AirFull, AirFull_inactive, AirFL and so on, in the order the tuples below
        // take them. Both buttons of one tire send the same mode.
        Button[] tires = new[] { "Full", "FL", "FR", "RL", "RR" }.SelectMany(tire => new[] { "", "_inactive" }.Select(state =>
        {
            Button mode = Widget<Button>("Air" + tire + state, air.panel);
            mode.onClick.AddListener(() => air.OnChangeTireMode(tire));
            return mode;
        })).ToArray();
        (air.airButtonFull, air.airButtonFull_inactive, air.airButtonFL, air.airButtonFL_inactive, air.airButtonFR, air.airButtonFR_inactive) =
            (tires[0], tires[1], tires[2], tires[3], tires[4], tires[5]);
        (air.airButtonRL, air.airButtonRL_inactive, air.airButtonRR, air.airButtonRR_inactive) = (tires[6], tires[7], tires[8], tires[9]);
        ServiceIcon battery = Service<AdjustPanelBattery>(services, ServiceIcon.ServiceType.Battery, 0.1f, "ButtonPlus");

        // The paint shop: body and stripe colours, stripes and rim colours, each a panel of its own under the paint panel.
        ServiceIcon paint = Service<AdjustPanelPaint>(services, ServiceIcon.ServiceType.Paint, 0f);
        paint.BodyPaintIconColor = Widget<Image>("BodyColor", paint.panel);
        paint.StripePaintIconColor = Widget<Image>("StripeColor", paint.panel);
        paint.bodyPaintPanel = ColourPanel("BodyPaintPanel", paint);
        paint.stripePaintPanel = ColourPanel("StripePaintPanel", paint);
        StripesPanel stripes = Panel<StripesPanel>("StripesPanel", paint.panel, false);
        // Stripes A to H sit 100 apart, from x -400 to 300 at y 200.
        Toggle[] stripe = Enumerable.Range(0, 8).Select(i => At(Widget<Toggle>("Stripe" + (char)('A' + i), stripes.gameObject), -400 + 100 * i, 200)).ToArray();
        (stripes.stripeA, stripes.stripeB, stripes.stripeC, stripes.stripeD, stripes.stripeE, stripes.stripeF, stripes.stripeG, stripes.stripeH) =
            (stripe[0], stripe[1], stripe[2], stripe[3], stripe[4], stripe[5], stripe[6], stripe[7]);
        foreach (Toggle toggle in stripe) toggle.onValueChanged.AddListener(on => stripes.ToggleChanged());
        paint.stripesPanel = stripes.gameObject;
        RimPanel rims = Panel<RimPanel>("RimPaintPanel", paint.panel, false);
        // Twelve colour toggles sit 100 apart, from x -600 to 500 at y 300.
        rims.colors = Enumerable.Range(0, 12).Select(i => At(Widget<Toggle>("Colour" + i, rims.gameObject), -600 + 100 * i, 300)).ToArray();
        foreach (Toggle toggle in rims.colors) toggle.onValueChanged.AddListener(on => rims.ToggleChanged());
        paint.rimPaintPanel = rims.gameObject;
        // x grows before each use, so the four buttons sit at -100, 0, 100 and 200, and the pay
        // button follows at 300.
        int x = -200;
        // Each foreach pass has its own panel variable, so each button toggles its own panel. The
        // button name swaps "PaintPanel" for "Color" and then drops "Panel". For example,
        // BodyPaintPanel gives ButtonBodyColor and StripesPanel gives ButtonStripes.
        foreach (GameObject panel in new[] { paint.bodyPaintPanel, paint.stripePaintPanel, paint.stripesPanel, paint.rimPaintPanel })
            At(Widget<Button>("Button" + panel.name.Replace("PaintPanel", "Color").Replace("Panel", ""), paint.panel), x += 100, 100).onClick.AddListener(() => panel.SetActive(!panel.activeSelf));
        At(Widget<Button>("ButtonPay", paint.panel), 300, 100).onClick.AddListener(paint.OnClick);

        IconButton("ServiceIconNewspaper", services.transform.Find("Buttons"), 400, -300, "Show", "Newspaper");
        IconButton("ServiceIconStorage", services.transform.Find("Buttons"), 500, -300, "Show", "NotepadStore");
        // The back button comes first, then the buttons found under Buttons, and the lift button
        // comes last.
        services.buttonset = services.transform.Find("Buttons").GetComponentsInChildren<Button>().Prepend(services.backButton).Append(services.carliftButton).ToArray();
        // Each service's button is on its icon's object, where ServiceIcon was added.
        services.liftDownSet = new[] { fuel, water, wash, hammer, paint }.Select(service => service.GetComponent<Button>()).ToArray();
        services.liftUpSet = new Button[0];
        (services.oilSet, services.sparkSet, services.chargeSet, services.airSet) =
            (new[] { oil.GetComponent<Button>() }, new[] { spark.GetComponent<Button>() }, new[] { battery.GetComponent<Button>() }, new[] { air.GetComponent<Button>() });

        // The shops: a parts shop with brand pages, and Burnu's tyre shop with its filter; each has its camera and a
        // spot at its door that switches to the shop mode.
        var parts = new List<Shop.Category>((Shop.Category[])System.Enum.GetValues(typeof(Shop.Category)));
        // The parts shop sells every category except None.
        parts.Remove(Shop.Category.None);
        controller.shopMode.shops = new[] {
            ShopAt(controller, "partsshop", "nico", true, parts, null, new Vector3(200, 0, 100),
                Brand.None, Brand.Walea, Brand.Buthanbang, Brand.Narnoo, Brand.Wanja, Brand.Jingu, Brand.Magura, Brand.Panania, Brand.Camira, Brand.Kanji),
            ShopAt(controller, "burnu", "burnu", false, new List<Shop.Category> { Shop.Category.Tire, Shop.Category.Rim, Shop.Category.Wheel },
                "CatalogFilterBurnuNoordu", new Vector3(-200, 0, 100), Brand.Burnu) };
    }

    static ShopProperties ShopAt(GameController controller, string id, string seller, bool brandPages, List<Shop.Category> categories,
        string filter, Vector3 door, params Brand[] brands)
    {
        GameObject shop = new GameObject("Shop_" + id);
        shop.transform.SetParent(controller.shopMode.transform, false);
        shop.transform.localPosition = door;
        TriggerOnSpot spot = Add<BoxCollider>("Door", shop).gameObject.AddComponent<TriggerOnSpot>();
        spot.eventType = GameEventType.GAME;
        spot.command = "ShopMode";
        spot.data = id;
        // Index 5 is the Shop set, and each shop's camera is named by the shop's id.
        Add<Camera>(id, controller.cams.CameraSets[5]);
        return new ShopProperties { ID = id, seller = seller, catalogBrandPages = brandPages, brands = new List<Brand>(brands), categories = categories,
            filter = filter, catalogCover = "Cover", sellerPosition = Point("Seller", shop.transform), exitCarPosition = Point("Exit", shop.transform) };
    }

    /// <summary>A service icon of the garage, its panel with the panel's slider, price and the buttons that step its value.</summary>
    static ServiceIcon Service<TPanel>(ServiceIcons services, ServiceIcon.ServiceType type, float step, params string[] steps) where TPanel : Component
    {
        Transform buttons = services.transform.Find("Buttons");
        // Icons are placed by how many children Buttons already holds, 100 apart from -500. That
        // gives Fuel -500, Oil -400, Water -300, Spark -200, Wash -100, Hammer 0, Air 100, Battery
        // 200 and Paint 300; Newspaper and Storage follow at 400 and 500. The Body type's icon is
        // named Hammer.
        Button icon = IconButton("ServiceIcon" + (type == ServiceIcon.ServiceType.Body ? "Hammer" : type.ToString()), buttons, -500 + 100 * buttons.childCount, -300);
        ServiceIcon service = icon.gameObject.AddComponent<ServiceIcon>();
        service.serviceType = type;
        service.stepValue = step;
        icon.onClick.AddListener(service.OnClick);
        service.panel = Panel<TPanel>(type + "Panel", icon.gameObject, false).gameObject;
        // Panel gave the service panel a CanvasGroup. Ignoring parent groups keeps the alpha,
        // interactable and raycast settings of the groups above it from applying to the open
        // panel.
        service.panel.GetComponent<CanvasGroup>().ignoreParentGroups = true;
        service.slider = Widget<Slider>("Slider", service.panel);
        service.priceText = Widget<Text>("Price", service.panel);
        Button close = Widget<Button>("ButtonClose", service.panel); // Cancel: the panel closes as its icon closes it
        close.onClick.AddListener(service.OnClick);
        close.gameObject.AddComponent<ButtonHelper>().keyCode = UIKeyCodes.UICancel;
        foreach (string name in steps)
            Widget<Button>(name, service.panel).onClick.AddListener(name == "ButtonPlus" ? service.OnIncrement : name == "ButtonMinus" ? service.OnDecrement : service.OnChange);
        return service;
    }

    static GameObject ColourPanel(string name, ServiceIcon paint)
    {
        PaintPanel colours = Panel<PaintPanel>(name, paint.panel, false);
        colours.colorPalette = Widget<ColorPickerImage>("Palette", colours.gameObject);
        colours.colorPalette.rectTransform.sizeDelta = new Vector2(256, 256);
        // There are seven keys, at times 0, 1/6 and so on up to 1. Because of i % 6, the last
        // key's hue is 0 again, so the gradient runs round the hue circle from red back to red.
        colours.gradient = new Gradient { colorKeys = Enumerable.Range(0, 7).Select(i => new GradientColorKey(Color.HSVToRGB(i % 6 / 6f, 1f, 1f), i / 6f)).ToArray() };
        colours.colorSlider = Widget<Slider>("Hue", colours.gameObject);
        colours.crossHair = Widget<Image>("CrossHair", colours.gameObject);
        return colours.gameObject;
    }

    /// <summary>
    /// Every panel gets a CanvasGroup before its own component; Service relies on it being there.
    /// </summary>
    static T Panel<T>(string name, GameObject parent, bool active = true) where T : Component
    {
        GameObject panel = Add<RectTransform>(name, parent, active).gameObject;
        panel.AddComponent<CanvasGroup>();
        return panel.AddComponent<T>();
    }

    static T Widget<T>(string name, GameObject parent, bool active = true) where T : Component =>
        Add<RectTransform>(name, parent, active).gameObject.AddComponent<T>();

    /// <summary>The widget placed in its panel, so that the UI axes reach it.</summary>
    static T At<T>(T widget, float x, float y) where T : Component
    {
        ((RectTransform)widget.transform).anchoredPosition = new Vector2(x, y);
        return widget;
    }

    /// <summary>A garage button: its icon first (the service icons colour child 0), its label, what its click does in the scene,
    /// and the game event it raises; a mission enables, disables and flashes it by its name (ButtonHelper).</summary>
    static Button IconButton(string name, Component parent, float x, float y, string eventName = "", string data = "",
        GameEventType type = GameEventType.UI, UnityEngine.Events.UnityAction click = null)
    {
        Button button = Widget<Button>(name, parent.gameObject);
        ((RectTransform)button.transform).anchoredPosition = new Vector2(x, y);
        // The icon is added before the label so that it stays child 0.
        button.image = Add<Image>("Icon", button.gameObject);
        // The key is the text after the first '_', with "ServiceIcon" removed, in lower case.
        // MainIcon_Repair gives garage.mainicons.repair. ServiceIconFuel has no '_' (IndexOf gives
        // -1, so the substring starts at 0) and gives garage.mainicons.fuel.
        Add<LocalizedText>("Label", button.gameObject).Key = "garage.mainicons." + name.Substring(name.IndexOf('_') + 1).Replace("ServiceIcon", "").ToLowerInvariant();
        if (click != null) button.onClick.AddListener(click);
        ButtonHelper helper = button.gameObject.AddComponent<ButtonHelper>();
        (helper.eventType, helper.eventName, helper.data, helper.processUIEvent) = (type, eventName, data, true);
        return button;
    }

    /// <summary>The repair view's buttons: the root part's name between its prev/next keycaps, and the sub button that steps
    /// through the part and its mounts (left, right) and opens the one shown, with its condition.</summary>
    static GarageMechanicButtons MechanicButtons(GameObject garage)
    {
        GarageMechanicButtons buttons = Panel<GarageMechanicButtons>("MechanicButtons", garage, false);
        buttons.rootLabel = At(Widget<Text>("RootLabel", buttons.gameObject), 0, -200);
        (buttons.anchorPrev, buttons.anchorNext) = (At(Add<RectTransform>("AnchorPrev", buttons.gameObject), -200, -200), At(Add<RectTransform>("AnchorNext", buttons.gameObject), 200, -200));
        SelectorButton sub = buttons.subButton = At(Widget<SelectorButton>("MechanicButtonSub", buttons.gameObject), 0, -300);
        // Each field name must match a private instance field on the component's own type.
        // Otherwise GetField returns null and SetValue throws.
        Serialized(sub, "displayedValue", Add<LocalizedText>("Value", sub.gameObject));
        Serialized(sub, "minus", Widget<Button>("Minus", sub.gameObject));
        Serialized(sub, "plus", Widget<Button>("Plus", sub.gameObject));
        (sub.minusEventType, sub.minusEvent, sub.plusEventType, sub.plusEvent) = (GameEventType.UI, "mechanic_select_sub", GameEventType.UI, "mechanic_select_sub");
        (sub.submitEventType, sub.submitEvent) = (GameEventType.UI, "mechanic_open_sub");
        buttons.conditionBadge = Widget<Image>("ConditionBadge", sub.gameObject);
        buttons.conditionLabel = Widget<Text>("Condition", buttons.conditionBadge.gameObject);
        return buttons;
    }

    // ---- Races, parking and treasures (driving modes and races area) ----

    /// <summary>Redland's race and parking places: the drive mode's arrival points and street races, the triggers met
    /// while driving (the backyard track's gate, the garage door, the parking houses' doors), the parking houses beyond
    /// the garage and the road block to Yanagin.</summary>
    static void RedlandRaces(GameController controller)
    {
        Drive drive = controller.driveMode;
        // The backyard arrival point at x 995 lies past the gate trigger at x 980.
        drive.alternativeCarPositions = new[] { Place("Backyard", drive, 995, 50), Place("Yanagin", drive, -2000, 0), Place("Boodja", drive, 0, -2000), Place("Gutta", drive, 2000, 0) };
        drive.streetRaces = new[] { "streetrace1" };
        Spot("BackyardGate", drive, 980, 50, GameEventType.GAME, "Race", "Redland");
        Spot("GarageDoor", drive, 0, 20, GameEventType.GAME, "EnteringParkhouse", "the_garage");
        // Each entry gives a house's id, its number of places and its x. Its door trigger stands
        // at the same x, at z 190, just short of the house at z 200.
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

    /// <summary>A scene of race tracks (Yanagin, Boodja, Gutta): the world, the UI and /Game as Redland has them, with only the
    /// drive and race modes, starting in free drive on the scene's track, and the places the race lobby sends the car to
    /// when the player leaves a track. Gutta, whose lobby sends the car back to Redland, starts at its race lobby.</summary>
    static void Track(string scene, string track)
    {
        // The whole of Redland is built first; the modes a track scene lacks are then removed.
        Redland();
        GameController controller = GM.Instance.gameController;
        // Object.Destroy takes effect at the end of the frame, so the mode objects still exist for
        // the rest of this call, while the fields below are cleared at once. Their Awake and
        // OnEnable have already run, because Redland activated /Game.
        foreach (Game mode in new Game[] { controller.garageMode, controller.parkingMode, controller.shopMode, controller.homeMode, controller.photoMode })
            Object.Destroy(mode.gameObject);
        controller.garageMode = null;
        controller.parkingMode = null;
        controller.shopMode = null;
        controller.homeMode = null;
        controller.photoMode = null;
        // Gutta starts in RACE and the other tracks start in DRIVE.
        controller.startMode = scene == "Gutta" ? GameController.Mode.RACE : GameController.Mode.DRIVE;
        controller.raceMode.currentTrackID = track;
        // Each name becomes a point 100 apart along x. For Boodja, BulletRun is at 0, DoogaMine at
        // 100, BoodjaLake400 at 200 and BoodjaLake at 300. Gutta gets none.
        controller.driveMode.alternativeCarPositions = (scene == "Yanagin" ? new[] { "YanaginForest", "MountYanagin" } : scene == "Boodja" ? new[] { "BulletRun", "DoogaMine", "BoodjaLake400", "BoodjaLake" } : new string[0])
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
        // The GameController is added to /Game before the first Mode call.
        mode.gameCtrl = game.GetComponent<GameController>();
        // The true argument matters because /Game is inactive while the modes are made. The player
        // is created before any mode so that this lookup finds it.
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
        // The active state is set before anything else. An object made with active false runs no
        // Awake or OnEnable until its caller activates it, which lets callers set fields first
        // (the subtitle, the mechanic's avatar, the clock, the sandstorm, the stat canvas).
        obj.SetActive(active);
        // Passing false keeps local values, so the new object sits at its parent's origin.
        if (parent != null) obj.transform.SetParent(parent.transform, false);
        // Every GameObject already has a Transform, so Add<Transform> returns the new object's own
        // Transform instead of adding a second one. Any other type is added, RectTransform
        // included, since a plain object has none.
        return obj.GetComponent<T>() ?? obj.AddComponent<T>();
    }

    // Missions: the mission button on the garage's profile card, which asks Charlie for a mission or shows the one on.
    static void Missions(GameController controller)
    {
        // The true argument matters because /Game is still inactive, and without it an inactive
        // child is not found.
        GarageProfile profile = controller.garageMode.GetComponentInChildren<GarageProfile>(true);
        Button mission = Add<RectTransform>("Button_Mission", profile.gameObject).gameObject.AddComponent<Button>();
        ((RectTransform)mission.transform).anchoredPosition = new Vector2(-100, 400);
        Add<LocalizedText>("Label", mission.gameObject).Key = "mission.info.button";
        ButtonHelper helper = mission.gameObject.AddComponent<ButtonHelper>();
        helper.eventName = "mission_info";
        helper.processUIEvent = true;
        // The mission button is appended, so it comes after the progress card in the profile's
        // button set.
        profile.buttonset = profile.buttonset.Append(mission).ToArray();
    }

    // Map: the map on the garage wall; a click on it (its collider) opens the world map (MapIcon), its sprite lit while the mouse is over it.
    static void MapOnWall(GameController controller)
    {
        MapIcon map = Add<MeshCollider>("MapIcon", controller.garageMode.gameObject).gameObject.AddComponent<MapIcon>();
        map.eventName = "Map";
        map.icon = Add<SpriteRenderer>("Icon", map.gameObject);
    }

    // Tools: the stat canvas that PlayerController finds by name; the ToggleFPS action shows and hides its FPS panel.
    static void Stats()
    {
        GameObject canvas = new GameObject("StatCanvas");
        canvas.SetActive(false);
        StatCanvas stats = canvas.AddComponent<StatCanvas>();
        stats.fpsPanel = Add<RectTransform>("FPSPanel", canvas);
        stats.fpsText = Add<Text>("FPS", stats.fpsPanel.gameObject);
        stats.lpsText = Add<Text>("LPS", stats.fpsPanel.gameObject);
        stats.debugPanels = Add<RectTransform>("DebugPanels", canvas);
        stats.serialPanel = Add<RectTransform>("SerialPanel", canvas);
        stats.focusPanel = Add<RectTransform>("FocusPanel", canvas).gameObject;
        stats.focusText = Add<Text>("Focus", stats.focusPanel);
        canvas.SetActive(true);
    }

    // ---- Avatars (avatars and animation area) ----

    /// <summary>The garage's mechanic, Charlie, who walks over the garage's Nodes to the FixingNodes around the car (MechanicAI)
    /// and talks when clicked (ActivateAvatar); the player's figure in the garage, the one of the profile's gender (SelectAvatar);
    /// the supporters standing by the track while a race is on (SupporterAI).</summary>
    static void Avatars(GameController controller)
    {
        GameObject nodes = new GameObject("Nodes"), edges = new GameObject("Edges"), fixing = new GameObject("FixingNodes");
        var spots = new Dictionary<string, Node>();
        foreach ((string name, float x, float z, string connection) in new[] { ("Tools", -4f, 3f, null), ("Door", 0f, -7f, null),
            ("FrontLeft", -3f, 3f, null), ("FrontRight", 3f, 3f, null), ("RearLeft", -3f, -3.5f, null), ("RearRight", 3f, -3.5f, null),
            ("Motor", 0f, 2.8f, "FrontRight"), ("RRWheel", 1.6f, -1.5f, "RearRight"), ("Trunk", 0f, -3f, "RearLeft") })
        {
            // Nodes with a connection go under FixingNodes and name the node they join: Motor
            // joins FrontRight, RRWheel joins RearRight and Trunk joins RearLeft. Place sets world
            // positions.
            Node node = spots[name] = Place(name, (connection == null ? nodes : fixing).transform, x, z).gameObject.AddComponent<Node>();
            node.connection = connection;
        }
        // An edge names its two nodes split at '-', so a node name must hold no '-' and must
        // already be in spots, or the lookup throws.
        foreach (string edge in new[] { "Tools-FrontLeft", "FrontLeft-FrontRight", "FrontLeft-RearLeft", "FrontRight-RearRight", "RearLeft-RearRight", "RearLeft-Door", "RearRight-Door" })
        {
            Edge link = Add<Edge>(edge, edges);
            (link.first, link.second) = (spots[edge.Split('-')[0]], spots[edge.Split('-')[1]]);
        }
        GameObject mechanic = Add<Transform>("Mechanic", controller.garageMode.gameObject).gameObject;
        GameObject character = Add<Animator>("Character", mechanic).gameObject;
        // The avatar stays inactive until its character, mode and AI are set.
        GameObject avatar = Add<Transform>("Avatar", mechanic, false).gameObject;
        avatar.AddComponent<CapsuleCollider>();
        MechanicAvatar npc = avatar.AddComponent<MechanicAvatar>();
        npc.character = character;
        Serialized(npc, "mode", MechanicAvatar.Modes.MECHANIC); // at work by his tools until his first errand
        MechanicAI ai = avatar.AddComponent<MechanicAI>();
        (ai.nodes, ai.edges, ai.temp) = (nodes, edges, Add<Transform>("Temp", edges).gameObject);
        avatar.AddComponent<ActivateAvatar>();
        avatar.SetActive(true);

        // The figure stays inactive while both player models are instantiated under it.
        // Resources.Load returns null for a missing prefab, and Instantiate then throws.
        SelectAvatar figure = Add<SelectAvatar>("PlayerFigure", controller.garageMode.gameObject, false);
        figure.transform.position = new Vector3(-2f, 0f, -5f);
        figure.maleAvatar = Object.Instantiate(Resources.Load<GameObject>("Avatar/Player/PlayerMale"), figure.transform, false);
        figure.femaleAvatar = Object.Instantiate(Resources.Load<GameObject>("Avatar/Player/PlayerFemale"), figure.transform, false);
        figure.gameObject.SetActive(true);

        // There are four supporters, 2 apart from x 990 to 996 at z 60. Even ones are male and odd
        // ones female; the first two stand and the last two sit; only the first animates at
        // random.
        for (int i = 0; i < 4; i++)
        {
            GameObject fan = Add<Transform>("Supporter" + i, controller.raceMode.gameObject).gameObject;
            fan.transform.position = new Vector3(990f + 2f * i, 0f, 60f);
            GameObject body = Add<Animator>("Character", fan).gameObject;
            body.transform.position = fan.transform.position;
            GameObject supporter = Add<Transform>("Avatar", fan, false).gameObject;
            SupporterAvatar stand = supporter.AddComponent<SupporterAvatar>();
            stand.character = body;
            stand.animType = i % 2 == 0 ? CPAvatar.AnimType.MALE : CPAvatar.AnimType.FEMALE;
            Serialized(stand, "mode", SupporterAvatar.Modes.SUPPORTER);
            SupporterAI cheer = supporter.AddComponent<SupporterAI>();
            cheer.state = i < 2 ? SupporterAI.State.stand : SupporterAI.State.sit;
            cheer.animType = i == 0 ? SupporterAI.AnimType.random : SupporterAI.AnimType.wawing;
            supporter.SetActive(true);
        }
    }

    /// <summary>A private [SerializeField] the scene sets.</summary>
    static void Serialized(Component component, string field, object value) =>
        component.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(component, value);

    // ---- end of avatars ----

    // ---- Camera, world and home ----

    /// <summary>The cameras' controls (the car's hood, cockpit and chase cameras, the walking player's, the cut scenes' and the
    /// photo mode's), the sky's light curve and what follows the time of day (a street lamp, a neon sign, dust, a reflection
    /// probe, a sandstorm), the clocks at the motel, the terrain and the objects shown by game mode and distance, and a
    /// world sound.</summary>
    static void World(GameController controller)
    {
        GameObject race = controller.cams.GetCameraSet("Race");
        // External is added before the loop so that it also gets a CameraControlCar; it is the
        // only camera there that is not a fixed mount.
        Add<Camera>("External", race);
        foreach (Transform camera in race.transform)
        {
            CameraControlCar control = camera.gameObject.AddComponent<CameraControlCar>();
            control.fixedMount = camera.name != "External";
            control.iteratable = true;
        }
        // The Walk, Photo and Home sets each hold a single camera, child 0.
        CameraControlAvatar walk = controller.cams.GetCameraSet("Walk").transform.GetChild(0).gameObject.AddComponent<CameraControlAvatar>();
        (walk.height, walk.followDistance, walk.targetVerticalOffset) = (2f, 4f, Vector3.up * 1.5f);
        GameObject cutScene = Add<Transform>("Set_CutScene", controller.cams.gameObject).gameObject;
        Add<Camera>("CutScene", cutScene).gameObject.AddComponent<CutSceneCam>();
        // The cut scene set is appended, so the sets made in Redland keep their indexes.
        controller.cams.CameraSets = controller.cams.CameraSets.Append(cutScene).ToArray();
        controller.photoMode.cameraRotate = controller.cams.GetCameraSet("Photo").transform.GetChild(0).gameObject.AddComponent<CameraRotate>();

        EnviroSky.instance.lightSettings.ambientIntensity = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        GameObject world = new GameObject("World");
        GameObject lamp = Add<Light>("StreetLamp", world, false).gameObject;
        lamp.AddComponent<TOD_Light>().lightSource = lamp.GetComponent<Light>();
        lamp.SetActive(true);
        GameObject neon = Add<MeshRenderer>("Neon", world, false).gameObject;
        neon.GetComponent<MeshRenderer>().sharedMaterial = new Material { name = "Neon" };
        TOD_Emission emission = neon.AddComponent<TOD_Emission>();
        (emission.dayColor, emission.nightColor) = (Color.black, Color.white);
        neon.SetActive(true);
        TOD_Particles dust = Add<TOD_Particles>("Dust", world);
        dust.materials.Add(new TOD_MaterialProperty { material = new Material(), dayColor = Color.white, nightColor = new Color(0.5f, 0.5f, 0.5f) });
        Add<ReflectionProbe>("ReflectionProbe", world).gameObject.AddComponent<TOD_ReflectionProbe>();
        TOD_Sandstorm storm = Add<TOD_Sandstorm>("Sandstorm", world, false);
        Add<ParticleSystem>("Dust", storm.gameObject);
        storm.startGradient2 = new Gradient { colorKeys = new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.yellow, 1f) } };
        storm.endGradient2 = storm.startGradient2;
        storm.gameObject.SetActive(true);

        // homes[0] is the motel added in Redland. The Home camera goes 1.6 up and 3 back from it,
        // at (150, 1.6, -153).
        Transform motel = controller.homeMode.homes[0].transform;
        motel.position = new Vector3(150f, 0f, -150f);
        controller.cams.GetCameraSet("Home").transform.GetChild(0).position = motel.position + new Vector3(0f, 1.6f, -3f);
        controller.homeMode.homes[0].cameraSleepPosition.localPosition = new Vector3(0f, 1.2f, 1f);
        controller.homeMode.homes[0].cameraSleepPosition.localRotation = Quaternion.Euler(30f, 90f, 0f);
        GameObject clock = Add<Clock>("Clock", motel.gameObject, false).gameObject;
        foreach (string hand in new[] { "HoursHandle", "MinutesHandle" }) Add<MeshRenderer>(hand, clock);
        foreach (string digit in new[] { "h1", "h2", "m1", "m2" }) Add<TextMesh>(digit, clock);
        clock.SetActive(true);
        Add<Text>("Clock", Add<Canvas>("ClockText", controller.homeMode.gameObject).gameObject.AddComponent<ClockText>().gameObject);

        GameObject content = new GameObject("ContentManager");
        content.AddComponent<TerrainProfile>();
        content.AddComponent<ContentManager>();
        Add<Terrain>("Terrain", world).gameObject.AddComponent<ContentVisibility>();
        // These props are shown in garage mode and hidden in drive mode.
        ContentVisibility2 garageProps = Add<ContentVisibility2>("GarageProps", world);
        (garageProps.garageMode, garageProps.driveMode) = (true, false);
        // The object stays inactive while its place and distance are set: z 1000, with a minimum
        // distance of 500.
        ContentVisibility2 far = Add<Transform>("FarHouse", world, false).gameObject.AddComponent<ContentVisibility2>();
        far.transform.position = new Vector3(0f, 0f, 1000f);
        far.minimumDistance = 500f;
        far.gameObject.SetActive(true);
        Add<AudioSource>("Creek", world).maxDistance = 50f;
        world.transform.Find("Creek").gameObject.AddComponent<EnvAudio>();
    }

    // ---- end of camera, world and home ----

    // Surface map: the ground the scene's SurfaceMapLegacy tells the wheels they are on, its data as the scene holds it
    // (Redland: the town's street past the parking houses, the garage's gravel yard, the dirt road east and the backyard track).
    static void SurfaceMap(string scene)
    {
        // The leading '/' matches only a root object, here the SurfaceMap that Redland made. The
        // data comes from Resources/SurfaceMap/ plus the scene name.
        GameObject.Find("/SurfaceMap").GetComponent<JALVIVIK.SurfaceMapLegacy.SurfaceMapLegacy>().data = Resources.Load<TextAsset>("SurfaceMap/" + scene);
    }
}
