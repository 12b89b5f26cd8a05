/*
 * Plays the Redland game through simulated input to check money and parts: shops and their carts,
 * the newspaper's cars and parts, the garage's services, paint shop, storage and notepad, gifts,
 * the road map and the petrol station. Most tests load a saved profile into the garage mode
 * through the RedlandTests helpers. They then move focus with Move, press buttons through
 * RedlandTests.Frames or Click, and read results from Screen, the texts currently shown, and
 * Focused, the name of the selected object. Prices are checked as sums against the balance the
 * profile was given. Each test calls RedlandTests.Leave in a finally block, so it runs even after
 * a failed assertion.
 */
using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class EconomyTests
{
    /// <summary>A saved profile past the arrival and the motel goes to Redland in the garage mode, with its car if it has one.</summary>
    static void Garage(double balance, string car = null)
    {
        RedlandTests.SaveProfile("Ruby", balance, car, new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        RedlandTests.LoadOnProfileScreen();
        // The Garage game event takes the loaded profile into the garage mode. Two frames let it
        // settle before tests check focus.
        GM.Instance.Event(GameEventType.GAME, "Garage");
        RedlandTests.Frames(2);
    }

    /// <summary>At ten in the morning the player walks into the parts shop and asks the seller for the catalogue.</summary>
    static ShoppingCart Shop(string shop = "partsshop")
    {
        // The shop only opens at some times: with the time at 0 the same event leaves the game in
        // the garage mode, as the sale test shows.
        Profile.time = GM.OneHour * 2;
        GM.Instance.Event(GameEventType.GAME, "ShopMode", shop);
        RedlandTests.Frames(2);
        Assert.Equal(GameController.Mode.SHOP, GM.Instance.gameController.ActiveMode);
        Assert.Equal("Answer2", Focused());
        // Submitting the seller's Answer2 opens the shop UI, whose cart is returned.
        RedlandTests.Frames(2, "UISubmit");
        return GM.Instance.GetUI("ShopUI").GetComponentInChildren<ShoppingCart>();
    }

    /// <summary>Lets the game run until the screen shows the text (what is said before it has its time).</summary>
    internal static void Until(string text)
    {
        // Gives up after 1200 frames, and the assertion after the loop then fails naming the text
        // that never appeared.
        for (int i = 0; i < 1200 && !Screen().Contains(text); i++) RedlandTests.Frames(1);
        Assert.Contains(text, Screen());
    }

    static void Click(string path)
    {
        // The button's onClick is invoked directly, whatever has focus, and one frame follows.
        GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
        RedlandTests.Frames(1);
    }

    /// <summary>
    /// Finds the product's button by its data among the shop's ButtonHelpers. First throws when the
    /// product is not on the page shown, so tests turn to its page before adding it.
    /// </summary>
    static void AddToCart(string productID) =>
        GM.Instance.GetUI("ShopUI").GetComponentsInChildren<ButtonHelper>().First(b => b.data == productID).GetComponent<Button>().onClick.Invoke();

    /// <summary>The garage's newspaper icon opens this morning's issue at its cover.</summary>
    static void Newspaper()
    {
        // Randomize fills the issue, and the page is set to 0 because the newspaper object on GM
        // may still be on another page.
        GM.Instance.Newspaper.Randomize();
        GM.Instance.Newspaper.activePage = 0;
        // From the ProgressCard focus the garage starts with, one step down reaches the newspaper
        // icon.
        Move("UIVertical", -1);
        Assert.Equal("MainIcon_Newspaper", Focused());
        RedlandTests.Frames(2, "UISubmit");
        Assert.NotNull(GM.Instance.GetUI("Newspaper"));
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects, so this is the text on screen, with empty
    /// strings dropped.
    /// </summary>
    static string[] Screen() => Object.FindObjectsOfType<Text>().Select(t => t.text).Where(t => t != "").ToArray();

    internal static string Focused() => EventSystem.current.currentSelectedGameObject?.name;

    /// <summary>
    /// The axis is held for one frame and released for one, so it counts as a single step.
    /// </summary>
    internal static void Move(string axis, float value)
    {
        Rewired.Device.SetAxis(axis, value);
        RedlandTests.Frames(1);
        Rewired.Device.SetAxis(axis, 0);
        RedlandTests.Frames(1);
    }

    [Fact]
    public void NewspaperOpensFromTheGarageIconsAndShowsItsOffersPageByPage()
    {
        try
        {
            Garage(5000);
            Assert.Equal("ProgressCard", Focused());
            Newspaper();

            // Two pages on from the cover the car ads are shown.
            RedlandTests.Frames(2, "UIPageNext");
            RedlandTests.Frames(2, "UIPageNext");
            // The cars in this issue are the used and new car ads marked inNewspaper. All four are
            // on that page, each title shown after unescape, along with the first one's price in
            // the currency format.
            Ad[] cars = GM.Instance.Newspaper.GetAds(Ad.Category.Usedcar).Concat(GM.Instance.Newspaper.GetAds(Ad.Category.Newcar)).Where(ad => ad.inNewspaper).ToArray();
            Assert.Equal(4, cars.Length);
            Assert.All(cars, ad => Assert.Contains(ad.Title.unescape(), Screen()));
            Assert.Contains(I18n.Currency(cars[0].price), Screen());

            // The next page holds the part ads, among them the battery the refusal test buys.
            RedlandTests.Frames(2, "UIPageNext");
            Assert.Contains("Battery, hardly used", Screen());
            Assert.Contains("Tyres", Screen());

            RedlandTests.Frames(2, "UICancel");
            Assert.Null(GM.Instance.GetUI("Newspaper"));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void ProgressCardOpensFromTheGarageProfileWithThePointsTheNextRankNeeds()
    {
        try
        {
            Garage(5000);
            // The points are set after loading, so the card shows 42. The target for the next rank
            // is the amateur points times GM.skillFactor, formatted by I18n.Number.
            Profile.Instance.mechanicpoints = 42;
            Assert.Equal("ProgressCard", Focused());
            RedlandTests.Frames(2, "UISubmit");
            Assert.NotNull(GM.Instance.GetUI("ProgressCard"));
            Assert.Contains("42", Screen());
            Assert.Contains("Amateur", Screen());
            Assert.Contains(I18n.Number(GM.Instance.mechanicPointsAmateur * GM.skillFactor, false), Screen());
            // The Bosses object holds one child more than there are bosses.
            Assert.Equal(GM.Instance.bosses.Length, GameObject.Find("/ProgressCard/Bosses").transform.childCount - 1);

            RedlandTests.Frames(2, "UICancel");
            Assert.Null(GM.Instance.GetUI("ProgressCard"));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void UnlockMessagesShowOneAfterAnotherAndTheBoxClosesAfterTheLast()
    {
        try
        {
            Garage(5000);
            // Two unlock messages are queued. The first shows after two frames with the box's
            // Animator Open flag set, the second 300 frames later, and 300 frames after that the
            // box is gone.
            GM.Instance.UnlockMessage("common.playerinfo.amateur");
            GM.Instance.UnlockMessage("common.playerinfo.pro");
            RedlandTests.Frames(2);
            Assert.Contains("Amateur", Screen());
            Assert.True(GM.Instance.GetUI("MessageBoxUnlocked").GetComponent<Animator>().GetBool("Open"));

            RedlandTests.Frames(300);
            Assert.Contains("Pro", Screen());
            RedlandTests.Frames(300);
            Assert.Null(GM.Instance.GetUI("MessageBoxUnlocked"));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheShopSellsWhatTheCartHoldsAndThePartsGoWithThePlayer()
    {
        try
        {
            Garage(5000);
            // With the time at 0 the ShopMode event is refused and the game stays in the garage
            // mode; Shop then sets a time at which the shop is open.
            Profile.time = 0;
            GM.Instance.Event(GameEventType.GAME, "ShopMode", "partsshop");
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            Shop();
            Assert.Contains("Pick what you need from the catalogue.", Screen());
            // The first page names the Generic brand, and the second lists the N28-100 water pump.
            RedlandTests.Frames(2, "UIPageNext");
            Assert.Contains("Generic", Screen());
            RedlandTests.Frames(2, "UIPageNext");
            Assert.Contains("N28-100", Screen());
            Assert.Contains("Water pump", Screen());

            // Adding once shows 1x at $88.00. Buying takes 5000 - 88 = 4912, makes the player's
            // cargo mass 3 with a single id string that VFactory.Load turns back into a WaterPump,
            // closes the shop and returns to driving.
            AddToCart("N28-100");
            RedlandTests.Frames(1);
            Assert.Contains("1x", Screen());
            Assert.Contains("$88.00", Screen());
            Click("/ShopUI/ShoppingCart/Button_Buy");
            Assert.Equal(4912, GM.Instance.Player.Balance);
            Assert.Equal(3, GM.Instance.Player.playerCargo.cargoMass);
            Assert.IsType<WaterPump>(VFactory.Instance.Load(int.Parse(Assert.Single(GM.Instance.Player.playerCargo.GetContent()))));
            Assert.Null(GM.Instance.GetUI("ShopUI"));
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheCartCountsWhatIsAddedAndRemovedAndRefusesWhatThePlayerCannotPayOrCarry()
    {
        try
        {
            // With 100 in the balance, two pumps at $176.00 are more than the player can pay. The
            // purchase is refused with the seller's line, and balance, cargo and shop mode stay as
            // they were.
            Garage(100);
            ShoppingCart cart = Shop();
            RedlandTests.Frames(2, "UIPageNext");
            RedlandTests.Frames(2, "UIPageNext");
            AddToCart("N28-100");
            AddToCart("N28-100");
            RedlandTests.Frames(1);
            Assert.Contains("2x", Screen());
            Assert.Contains("$176.00", Screen());

            Click("/ShopUI/ShoppingCart/Button_Buy");
            RedlandTests.Frames(2);
            Assert.Contains("Sorry mate, you can't afford all that.", Screen());
            Assert.Equal(100, GM.Instance.Player.Balance);
            Assert.Equal(0, GM.Instance.Player.playerCargo.cargoMass);
            Assert.Equal(GameController.Mode.SHOP, GM.Instance.gameController.ActiveMode);

            // Minus on the cart row takes one pump off, back to 1x and $88.00.
            Click("/ShopUI/ShoppingCart/Content/Container/Item/Minus");
            Assert.Contains("1x", Screen());
            Assert.Contains("$88.00", Screen());

            // The balance is raised so money is not the limit. With two N21-100 added to the pump,
            // the load is refused as too much to carry and nothing is charged.
            GM.Instance.Player.Balance = 5000;
            RedlandTests.Frames(2, "UIPageNext");
            AddToCart("N21-100");
            AddToCart("N21-100");
            Click("/ShopUI/ShoppingCart/Button_Buy");
            RedlandTests.Frames(2);
            Assert.Contains("You can't carry that much.", Screen());
            Assert.Equal(5000, GM.Instance.Player.Balance);

            // Clear all asks first. Until waits for the question, and the second answer empties
            // the cart to $0.00.
            Click("/ShopUI/ShoppingCart/Button_ClearAll");
            Until("Put everything back?");
            Click("/UI/Dialogs/DialogBox/Answer2");
            Assert.DoesNotContain("1x", Screen());
            Assert.Contains("$0.00", Screen());

            // Exit leaves the shop for driving without charging anything.
            Click("/ShopUI/ShoppingCart/Button_Exit");
            Assert.Null(GM.Instance.GetUI("ShopUI"));
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(5000, GM.Instance.Player.Balance);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void PartsBoughtWithTheCarGoInItsBootAsFarAsItsBodyCarries()
    {
        try
        {
            // With a car, bought parts go into its body's cargo. The engine is refused as too
            // heavy for the car; once it is off the cart, the N23-100 fan goes into the boot with
            // cargo mass 3 and costs 99, leaving 5000 - 99.
            Garage(5000, "Walea_75");
            Shop();
            // Pages are turned, up to eight times, until the engine's page is shown.
            for (int i = 0; i < 8 && !Screen().Contains("Walea SL4 engine"); i++) RedlandTests.Frames(2, "UIPageNext");
            Assert.Contains("Walea SL4 engine", Screen());
            AddToCart("E10-100");
            Click("/ShopUI/ShoppingCart/Button_Buy");
            RedlandTests.Frames(2);
            Assert.Contains("That's too heavy for your car.", Screen());
            Assert.Equal(5000, GM.Instance.Player.Balance);

            Click("/ShopUI/ShoppingCart/Content/Container/Item/Minus");
            AddToCart("N23-100");
            Click("/ShopUI/ShoppingCart/Button_Buy");
            Body body = (Body)GM.Instance.Player.car.Get("Body", "Root");
            Assert.Equal(3f, body.cargoMass);
            Assert.IsType<Fan>(VFactory.Instance.Load(int.Parse(Assert.Single(body.GetContent()))));
            Assert.Equal(5000 - 99, GM.Instance.Player.Balance);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheCatalogueSearchesByProductIdAndTheTyreShopFiltersItsWheels()
    {
        try
        {
            Garage(5000);
            Shop();
            // Cancel on the catalogue leads to its search page.
            RedlandTests.Frames(2, "UICancel");
            Assert.NotNull(GameObject.Find("/ShopUI/Catalog/Pages/Search"));
            RedlandTests.Frames(1);
            // The typed text is set for one frame and then cleared. n21 ends up as N21- in the
            // field, in capitals with a dash added, and the list shows batteries but no water
            // pump.
            Input.inputString = "n21";
            RedlandTests.Frames(1);
            Input.inputString = "";
            RedlandTests.Frames(1);
            Assert.Equal("N21-", GameObject.Find("/ShopUI/Catalog/Pages/Search/Input").GetComponent<InputField>().text);
            Assert.Contains("Battery", Screen());
            Assert.DoesNotContain("Water pump", Screen());

            Click("/ShopUI/ShoppingCart/Button_Exit");
            RedlandTests.Frames(2);
            // The tyre shop's catalog_wheels filter shows the street and offroad wheels but not
            // the slick one, whose item B15-300 carries slick in its properties.
            Shop("burnu");
            Assert.Contains("Here is our tyre catalogue.", Screen());
            GM.Instance.Event(GameEventType.UI, "catalog_wheels");
            RedlandTests.Frames(1);
            Assert.Contains("Burnu Street wheel 15 in", Screen());
            Assert.Contains("Burnu Offroad wheel 15 in", Screen());
            Assert.DoesNotContain("Burnu Slick wheel 15 in", Screen());
            Assert.Contains("slick", GM.Instance.Shop.GetItem("B15-300").properties);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    /// <summary>The newspaper's ad of that category as the player picks it on its page: its dialog opens.</summary>
    static Ad PickAd(Ad.Category category) => PickAd(a => a.category == category);

    /// <summary>
    /// Looks through every advert template, inactive ones too, for the first whose ad matches,
    /// clicks it and returns that ad. First throws when none matches.
    /// </summary>
    static Ad PickAd(System.Func<Ad, bool> which)
    {
        AdvertTemplate advert = GM.Instance.GetUI("Newspaper").GetComponentsInChildren<AdvertTemplate>(true)
            .First(a => which(GM.Instance.Newspaper.Get(a.id)));
        advert.GetComponent<Button>().onClick.Invoke();
        RedlandTests.Frames(1);
        return GM.Instance.Newspaper.Get(advert.id);
    }

    [Fact]
    public void ACarBoughtFromTheNewspaperIsThePlayersAndACarSoldGivesItsPrice()
    {
        try
        {
            // 20000 covers a used car, and two page turns reach the car ads.
            Garage(20000, "Walea_75");
            Newspaper();
            RedlandTests.Frames(2, "UIPageNext");
            RedlandTests.Frames(2, "UIPageNext");
            Ad ad = PickAd(Ad.Category.Usedcar);
            string car = ad.items[0];
            // The dialog's question states the price as Price: N$, and the Type field shows the
            // ad's brand. The car is not in the scene yet.
            Assert.Contains("Price: " + ad.price + "$", Screen().Single(t => t.StartsWith("Do you want")));
            Assert.Equal(ad.brand, GameObject.Find("/Dialog_Newspaper_Car/Data/Type").GetComponent<Text>().text);
            Assert.Null(GameObject.Find("/Vehicles/" + car));

            // One step left moves focus to Btn_Buy.
            Move("UIHorizontal", -1);
            Assert.Equal("Btn_Buy", Focused());
            RedlandTests.Frames(2, "UISubmit");
            Assert.Null(GM.Instance.GetUI("Dialog_Newspaper_Car"));
            // Buying takes the ad's price and adds the car to the player's list. It also counts
            // one newspaper car, marks the ad Sold and parks the car in the garage parking house.
            Assert.Equal(20000 - ad.price, GM.Instance.Player.Balance);
            Assert.Contains(car, GM.Instance.Player.CarList);
            Assert.Equal(1, Profile.Instance.newspaperCars);
            Assert.Equal(Ad.Status.Sold, ad.status);
            Assert.Contains(ParkingManager.Instance.GetParkingHouse("garage").places, place => place.car == car);

            RedlandTests.Frames(2, "UICancel");
            // The sell price is read now, because after the sale the player has no car to ask.
            double balance = GM.Instance.Player.Balance, price = GM.Instance.Player.car.SellPrice;
            // Two steps right reach the car button. The first submit shows the car, the second the
            // buyer's offer, and the third completes the sale, adding the price and closing the
            // car info.
            Move("UIHorizontal", 1);
            Move("UIHorizontal", 1);
            Assert.Equal("Button_Car", Focused());
            RedlandTests.Frames(2, "UISubmit");
            Assert.Contains("Walea", Screen());
            RedlandTests.Frames(2, "UISubmit");
            Assert.Contains("I can give you $" + price + " for this car.", Screen());
            RedlandTests.Frames(2, "UISubmit");
            Assert.Equal(balance + price, GM.Instance.Player.Balance);
            Assert.DoesNotContain("Walea_75", GM.Instance.Player.CarList);
            Assert.Null(GM.Instance.Player.car);
            Assert.Null(GM.Instance.GetUI("Carinfo"));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheNewspaperRefusesWhatThePlayerCannotPayAndThePartsItSellsGoToTheGarageStorage()
    {
        var messages = new System.Collections.Generic.List<string>();
        // Message UI events are collected to check the refusal's text.
        GM.GameEvent listen = (name, data) => { if (name == "Message") messages.Add(data); };
        GM.OnUIEvent += listen;
        try
        {
            // With 50 in the balance, three page turns reach the part ads. The battery ad shows
            // its state as Good (90%), and buying it is refused with a single message while the ad
            // stays Available.
            Garage(50, "Walea_75");
            Newspaper();
            for (int i = 0; i < 3; i++) RedlandTests.Frames(2, "UIPageNext");
            Ad ad = PickAd(a => a.id == "newspaper.Battery_good");
            Assert.Contains("Battery, hardly used", Screen().Single(t => t.StartsWith("Do you want")));
            Assert.Equal("Good (90%)", GameObject.Find("/Dialog_Newspaper_Parts/Datasheets").GetComponentsInChildren<Text>(true).First(t => t.name == "data_status").text);
            Click("/Dialog_Newspaper_Parts/Btn_Buy");
            Assert.Equal(new[] { "Not enough money." }, messages);
            Assert.Equal(50, GM.Instance.Player.Balance);
            Assert.Equal(Ad.Status.Available, ad.status);

            // At 500 the purchase goes through: 500 - 440 puts the battery's price at 60. The
            // battery lands in the garage storage with a modifier of 0.9, the 90% shown.
            GM.Instance.Player.Balance = 500;
            PickAd(a => a == ad);
            Click("/Dialog_Newspaper_Parts/Btn_Buy");
            Assert.Equal(440, GM.Instance.Player.Balance);
            Assert.Equal(Ad.Status.Sold, ad.status);
            Battery battery = Assert.IsType<Battery>(Assert.Single(ParkingManager.Instance.GetParkingHouse("garage").GetStoreItems()));
            Assert.Equal(0.9f, battery.Modifier, 3);

            // Picking the sold ad again gives the sold line and opens no dialog.
            PickAd(a => a == ad);
            RedlandTests.Frames(2);
            Assert.Contains("Sorry, that one is sold.", Screen());
            Assert.Null(GM.Instance.GetUI("Dialog_Newspaper_Parts"));

            // The storage icon's list has a row named by the battery's serial.
            RedlandTests.Frames(2, "UICancel");
            Click("/Game/Garage/GarageUI/MainIcons/MainIcon_Storage");
            Assert.NotNull(GameObject.Find("/NotepadStore/List/" + battery.serial));
        }
        finally
        {
            GM.OnUIEvent -= listen;
            RedlandTests.Leave();
        }
    }

    /// <summary>
    /// Path of the garage's service icons, shared by the service tests below.
    /// </summary>
    const string Services = "/Game/Garage/GarageUI/ServiceIcons/Buttons/";

    /// <summary>The player drives into Charlie's garage (its door's event) with his car and opens the repair view with its service icons.</summary>
    static CarLogic ServiceIcons(double balance)
    {
        Garage(balance, "Walea_75");
        // EnteringParkhouse with the_garage puts the player in the workshop. One step down and one
        // right focus the repair icon, whose submit shows the service icons.
        GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "the_garage");
        Move("UIVertical", -1);
        Move("UIHorizontal", 1);
        Assert.Equal("MainIcon_Repair", Focused());
        RedlandTests.Frames(2, "UISubmit");
        Assert.NotNull(GameObject.Find(Services + "ServiceIconOil"));
        return GM.Instance.Player.car;
    }

    [Fact]
    public void TheGarageChangesTheOilThroughItsServicePanelAndChargesForIt()
    {
        try
        {
            CarLogic car = ServiceIcons(100);
            Oil oil = (Oil)car.Get("Oil", "Root");
            Motor motor = (Motor)car.Get("Motor", "Root");
            // The oil is worn and half full, yet a change costs normalOilPrice times the full
            // maxOilAmount: at 2 per unit with room for 5 units it would charge 10, whatever is
            // left.
            oil.Modifier = 0.4f;
            oil.Amount = motor.maxOilAmount / 2f;
            // When the repair view opens, focus is on the mechanic's sub button, and one step down
            // reaches the hammer.
            Assert.Equal("MechanicButtonSub", Focused());
            Move("UIVertical", -1);
            Assert.Equal("ServiceIconHammer", Focused());
            for (int i = 0; i < 3; i++) Move("UIHorizontal", -1); // past the wash and the water (the ignition waits for the engine)
            Assert.Equal("ServiceIconOil", Focused());
            RedlandTests.Frames(2, "UISubmit");
            Assert.Contains("Oil change: $" + (Profile.normalOilPrice * motor.maxOilAmount).ToString("F2"), Screen());
            Assert.Equal("ButtonChange", Focused());
            RedlandTests.Frames(2, "UISubmit");
            // Changing restores the oil to full and new and charges the shown price. The balance
            // is compared to 3 decimals because the price is a float product.
            Assert.Equal(1f, oil.Modifier);
            Assert.Equal(motor.maxOilAmount, oil.Amount);
            Assert.Equal(100 - Profile.normalOilPrice * motor.maxOilAmount, GM.Instance.Player.Balance, 3);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheGaragesIconsOpenTheMapAndTheMainMenuAndLeaveForTheParkingHouseTheRoadAndOnFoot()
    {
        const string Icons = "/Game/Garage/GarageUI/MainIcons/";
        try
        {
            Garage(100, "Walea_75");
            GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "the_garage");
            Click(Icons + "MainIcon_Map");
            Assert.NotNull(GM.Instance.GetUI("Map"));
            GM.Instance.Event(GameEventType.UI, "Hide", "Map");
            Click(Icons + "MainIcon_Menu");
            Assert.Equal("MainMenu", GM.Instance.GetCurrentWindowName());
            GM.Instance.HideWindow();
            RedlandTests.Frames(2);

            Click(Icons + "MainIcon_Parking");
            Assert.Equal(GameController.Mode.PARKING, GM.Instance.gameController.ActiveMode);
            Click("/ParkingUI/MainIcons/Button_Drive");
            Assert.Equal(PlayerController.State.DRIVE, GM.Instance.gameController.player.state);
            foreach (string icon in new[] { "MainIcon_ExitGarage", "MainIcon_Walk" })
            {
                GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "the_garage");
                RedlandTests.Frames(2);
                Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
                Click(Icons + icon);
                Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
                Assert.Equal(icon == "MainIcon_Walk" ? PlayerController.State.WALK : PlayerController.State.DRIVE, GM.Instance.gameController.player.state);
            }
            Assert.Null(GM.Instance.Player.car);
            Assert.Contains(ParkingManager.Instance.GetParkingHouse("garage").places, place => place.car == "Walea_75");
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void EachGarageServiceChangesItsPartsAsItsPanelSaysAndChargesWhatItCosts()
    {
        try
        {
            CarLogic car = ServiceIcons(1000);
            Fuel fuel = (Fuel)car.Get("Fuel", "Root");
            fuel.Amount = fuel.maxAmount - 10f;
            // The car lacks 10 units and the garage holds 8. One plus adds 5, leaving the car 5
            // short and the garage with 3, and garage fuel costs nothing.
            ParkingManager.Instance.AddFuel("garage", 8f);
            Click(Services + "ServiceIconFuel");
            Click(Services + "ServiceIconFuel/FuelPanel/ButtonPlus");
            Assert.Equal(fuel.maxAmount - 5f, fuel.Amount, 3);
            Assert.Equal(3f, ParkingManager.Instance.GetFuel("garage"), 3);
            Assert.Equal(1000, GM.Instance.Player.Balance);

            Water water = (Water)car.Get("Water", "Root");
            // Water at a quarter is filled to full with one plus, charging three quarters of
            // water.price.
            water.Amount = water.maxAmount / 4f;
            Click(Services + "ServiceIconWater");
            Click(Services + "ServiceIconWater/WaterPanel/ButtonPlus");
            Assert.Equal(water.maxAmount, water.Amount);
            Assert.Equal(1000 - water.price * 0.75f, GM.Instance.Player.Balance, 3);

            Battery battery = (Battery)car.Get("Battery", "Root");
            // One plus raises the battery's charge by 0.1, from 0.5 to 0.6.
            battery.ChargeLevel = 0.5f;
            Click(Services + "ServiceIconBattery");
            Click(Services + "ServiceIconBattery/BatteryPanel/ButtonPlus");
            Assert.Equal(0.6f, battery.ChargeLevel, 3);

            Ignition ignition = (Ignition)car.Get("Ignition", "Root");
            // The spark icon stays disabled until the engine runs. The Ignition press starts it,
            // and the loop waits up to 600 frames for the icon to enable; then one plus sets the
            // timing to 1.1.
            Assert.False(GameObject.Find(Services + "ServiceIconSpark").GetComponent<Button>().interactable);
            RedlandTests.Frames(2, "Ignition"); // the key, in the garage: the timing is set with the engine idling
            for (int i = 0; i < 600 && !GameObject.Find(Services + "ServiceIconSpark").GetComponent<Button>().interactable; i++) RedlandTests.Frames(1);
            Assert.True(GameObject.Find(Services + "ServiceIconSpark").GetComponent<Button>().interactable);
            Click(Services + "ServiceIconSpark");
            Click(Services + "ServiceIconSpark/SparkPanel/ButtonPlus");
            Assert.Equal(1.1f, ignition.Timing, 3);

            Tire[] tires = car.parts.OfType<Tire>().ToArray();
            // One minus on the air panel lowers every tyre's default pressure by 0.025.
            float pressure = tires[0].DefaultPressure;
            Click(Services + "ServiceIconAir");
            Click(Services + "ServiceIconAir/AirPanel/ButtonMinus");
            Assert.All(tires, tire => Assert.Equal(pressure - 0.025f, tire.DefaultPressure, 3));

            // A wash costs 4.99.
            double balance = GM.Instance.Player.Balance;
            Click(Services + "ServiceIconWash");
            Click(Services + "ServiceIconWash/WashPanel/WashButtonPay");
            Assert.Equal(balance - 4.99f, GM.Instance.Player.Balance, 3);

            Body body = (Body)car.Get("Body", "Root");
            Stats stats = (Stats)car.Get("Stats", "Root");
            // The body is half worn and the price factor is 0.5, and the balance is raised so the
            // repair can be paid. The price the panel shows must match what is charged in F2
            // format, and the car is marked as restoring with one restoration counted.
            body.Modifier = 0.5f;
            stats.PriceFactor = 0.5f;
            GM.Instance.Player.Balance = 100000;
            Click(Services + "ServiceIconHammer");
            string price = Screen().Single(t => t.StartsWith("Repair: $"));
            balance = GM.Instance.Player.Balance;
            Click(Services + "ServiceIconHammer/BodyPanel/ButtonPlus");
            Assert.Equal(1f, body.Modifier);
            Assert.Equal("Repair: $" + (balance - GM.Instance.Player.Balance).ToString("F2"), price);
            Assert.True(stats.Restoring);
            Assert.Equal(1, Profile.Instance.restorationCount);

            // With 10 in the balance the repair is refused and nothing changes.
            body.Modifier = 0.5f;
            GM.Instance.Player.Balance = 10;
            Click(Services + "ServiceIconHammer/BodyPanel/ButtonPlus");
            Assert.Equal(0.5f, body.Modifier);
            Assert.Equal(10, GM.Instance.Player.Balance);

            // Raising the lift disables the services. After 120 frames the back icon is enabled
            // but fuel stays disabled; lowering the lift again re-enables fuel.
            Click("/Game/Garage/GarageUI/ServiceIcons/ServiceIconLift");
            Assert.False(GameObject.Find(Services + "ServiceIconFuel").GetComponent<Button>().interactable);
            RedlandTests.Frames(120);
            Assert.True(GameObject.Find("/Game/Garage/GarageUI/ServiceIcons/ServiceIconBack").GetComponent<Button>().interactable);
            Assert.False(GameObject.Find(Services + "ServiceIconFuel").GetComponent<Button>().interactable);
            Click("/Game/Garage/GarageUI/ServiceIcons/ServiceIconLift");
            RedlandTests.Frames(120);
            Assert.True(GameObject.Find(Services + "ServiceIconFuel").GetComponent<Button>().interactable);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void ThePaintShopShowsItsColoursStripesAndRimsOnTheCarAndKeepsThemOnlyWhenPaidFor()
    {
        // Path of the paint panel inside the paint service icon.
        const string Paint = Services + "ServiceIconPaint/PaintPanel/";
        try
        {
            CarLogic car = ServiceIcons(1000);
            Body body = (Body)car.Get("Body", "Root");
            Rim rim = (Rim)car.Get("Rim", "SuspensionMountFL");
            // The hue is taken before painting. Holding UINext for 30 frames raises it by 0.25,
            // checked to two decimals.
            Color.RGBToHSV(body.PaintColor, out float hue, out _, out _);
            Click(Services + "ServiceIconPaint");
            Assert.Contains("Paint job: $250.00", Screen());
            Click(Paint + "ButtonBodyColor");
            for (int i = 0; i < 30; i++)
            {
                Rewired.Device.SetAxis("UINext", 1);
                RedlandTests.Frames(1);
            }
            Color.RGBToHSV(body.PaintColor, out float newHue, out _, out _);
            Assert.Equal(hue + 0.25f, newHue, 2);
            // The colour is kept to show that it stays once paid for.
            Color painted = body.PaintColor;
            Click(Paint + "ButtonBodyColor");
            Click(Paint + "ButtonStripes");
            GameObject.Find(Paint + "StripesPanel/StripeC").GetComponent<Toggle>().isOn = true;
            // The body already had stripe type 1, and turning on stripe C adds 4, giving 5.
            // Stripes and a rim colour raise the job from $250.00 to $450.00.
            Assert.Equal(1 + 4, body.Stripetype);
            Click(Paint + "ButtonRimColor");
            GameObject.Find(Paint + "RimPaintPanel/Colour8").GetComponent<Toggle>().isOn = true;
            Assert.Equal(new Color(0.6117647f, 0f, 0f), rim.PaintColor);
            Assert.Contains("Paint job: $450.00", Screen());

            // Paying asks again in a popup. Its second answer pays 1000 - 450 = 550, closes the
            // panel and keeps the colour, stripe type 5 and rim colour.
            Click(Paint + "ButtonPay");
            Assert.Contains("Pay $450.00 for the new paint or lose it?", Screen());
            Click("/Popup/Answer2");
            Assert.Equal(550, GM.Instance.Player.Balance, 3);
            Assert.False(GameObject.Find(Services + "ServiceIconPaint/PaintPanel"));
            Assert.Equal((painted, 5, new Color(0.6117647f, 0f, 0f)), (body.PaintColor, body.Stripetype, rim.PaintColor));

            // With 100 the next job cannot be paid. Turning stripe A off previews type 4, and
            // after the failed payment the paid type 5 comes back with the balance unchanged.
            GM.Instance.Player.Balance = 100;
            Click(Services + "ServiceIconPaint");
            Click(Paint + "ButtonStripes");
            GameObject.Find(Paint + "StripesPanel/StripeA").GetComponent<Toggle>().isOn = false;
            Assert.Equal(4, body.Stripetype);
            Click(Paint + "ButtonPay");
            Click("/Popup/Answer2");
            Assert.Equal(5, body.Stripetype);
            Assert.Equal(100, GM.Instance.Player.Balance);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void ThePlayerTakesAPartOffTheCarIntoTheStorageAndPutsItBackOnTheMountItFits()
    {
        try
        {
            Garage(1000, "Walea_75");
            CarLogic car = GM.Instance.Player.car;
            VComp radiator = car.Get("Radiator", "Root"), water = car.Get("Water", "Root");
            ParkingHouse storage = ParkingManager.Instance.GetParkingHouse("garage");
            radiator.Modifier = 0.5f;
            // From the garage, one step down and four to the right open the car's parts list with
            // Close focused. One step up then selects the radiator row, named by its serial.
            Move("UIVertical", -1);
            for (int i = 0; i < 4; i++) Move("UIHorizontal", 1);
            RedlandTests.Frames(2, "UISubmit");
            Assert.Equal("Close", Focused());
            Move("UIVertical", 1);
            Assert.Equal(radiator.serial.ToString(), Focused());
            RedlandTests.Frames(2, "UISubmit");
            // The radiator's item info opens with Fix focused. One step down selects the water
            // part, whose info is titled Coolant and has no remove line.
            Assert.Equal("Fix", Focused());
            Move("UIVertical", -1);
            Assert.Equal(water.serial.ToString(), Focused());
            RedlandTests.Frames(2, "UISubmit");
            Assert.Equal("Coolant", GameObject.Find("/NotepadIteminfo/Title").GetComponent<Text>().text);
            Assert.Null(GameObject.Find("/NotepadIteminfo/RemoveLine"));
            Move("UIVertical", -1);
            Assert.Equal("Close", Focused());
            RedlandTests.Frames(2, "UISubmit");
            // Closing the coolant info goes back to the radiator's, where up and left reach
            // Remove.
            Assert.Equal("Radiator", GameObject.Find("/NotepadIteminfo/Title").GetComponent<Text>().text);
            Move("UIVertical", 1);
            Move("UIHorizontal", -1);
            Assert.Equal("Remove", Focused());
            RedlandTests.Frames(2, "UISubmit");
            // Removing takes off the radiator together with the water and the fan under it, and
            // they go to the garage storage in that order. The radiator is left with parent serial
            // 0 and a storage box text ending in a newline.
            Assert.Null(GM.Instance.GetUI("NotepadIteminfo"));
            Assert.Null(car.Get("Radiator", "Root"));
            Assert.DoesNotContain(water, car.parts);
            Assert.Equal(new[] { radiator, water, radiator.GetComponentInChildren<Fan>() }, storage.GetStoreItems());
            Assert.Equal((0, "Walea\n"), (radiator.parentSerial, radiator.StorageBox));

            // Two steps down and three right reach the fix list, whose RadiatorMount row lists the
            // stored parts that fit it.
            Move("UIVertical", -1);
            Move("UIVertical", -1);
            for (int i = 0; i < 3; i++) Move("UIHorizontal", 1);
            Assert.Equal("Fixlist", Focused());
            RedlandTests.Frames(2, "UISubmit");
            Move("UIVertical", 1);
            Assert.Equal("RadiatorMount", Focused());
            RedlandTests.Frames(2, "UISubmit");
            Assert.Contains("Parts for the radiator", Screen());
            Assert.Equal(radiator.serial.ToString(), Focused());
            RedlandTests.Frames(2, "UISubmit");
            Assert.Equal("Install", Focused());
            // Install puts the radiator back on the frame, parented to the frame's serial,
            // together with its water, and empties the storage.
            RedlandTests.Frames(2, "UISubmit");
            Assert.Null(GM.Instance.GetUI("NotepadStore"));
            Assert.Same(radiator, car.Get("Radiator", "Root"));
            Assert.Contains(water, car.parts);
            Assert.Equal(car.Get("Frame").serial, radiator.parentSerial);
            Assert.Empty(storage.GetStoreItems());
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheFixListHasARowForEachEmptyMountOfTheFrameWhereItsRowsInstallAndNoneForThoseOfOtherParts()
    {
        try
        {
            Garage(1000, "Walea_75");
            CarLogic car = GM.Instance.Player.car;
            // remove_component takes the part's serial followed by a comma. After the battery and
            // the oil filter are removed, the fix list has a row for the battery mount but none
            // for the oil filter's.
            foreach (VComp part in new[] { car.Get("Battery", "Root"), car.Get("OilFilter", "Root") })
                GM.Instance.Event(GameEventType.UI, "remove_component", part.serial + ",");
            Click("/Game/Garage/GarageUI/MainIcons/Fixlist");
            Assert.NotNull(GameObject.Find("/Game/Garage/GarageUI/MainIcons/Notepad/Fixlist/List/BatteryMount"));
            Assert.Null(GameObject.Find("/Game/Garage/GarageUI/MainIcons/Notepad/Fixlist/List/OilFilterMount"));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheStorageSellsAPartAndItsBoxPagesSellEmptyOrDeleteWhatTheyHold()
    {
        try
        {
            Garage(100);
            ParkingHouse storage = ParkingManager.Instance.GetParkingHouse("garage");
            Profile.Instance.CreateStorageBox("Spares");
            Profile.Instance.CreateStorageBox("Old bits");
            string[] boxes = Profile.Instance.customBoxes.Keys.ToArray();
            // Creates a part that belongs to no car, sets its box and wear, and adds it to the
            // garage storage.
            VComp Stored(string part, string box, float modifier)
            {
                VComp stored = VFactory.Instance.CreatePart(part, part, "None");
                (stored.StorageBox, stored.Modifier) = (box, modifier);
                storage.AddItemToStore(GM.Instance.gameController.garageMode.transform, stored);
                return stored;
            }
            VComp battery = Stored("Battery", NotepadStore.favoriteBox, 1f), fan = Stored("Fan", boxes[0], 1f), pump = Stored("WaterPump", boxes[0], 0.5f);
            // The sparks have no box and a modifier of 0, and they are not listed in the storage.
            VComp sparks = Stored("Sparks", "", 0f), starter = Stored("Starter", boxes[1], 1f);
            // Expected balance once the battery, kept in the favourite box, has been sold.
            double balance = 100 + battery.SellPrice;

            Click("/Game/Garage/GarageUI/MainIcons/MainIcon_Storage");
            Assert.Null(GameObject.Find("/NotepadStore/List/" + sparks.serial));
            Click("/NotepadStore/List/" + battery.serial);
            Assert.Equal(I18n.Currency(battery.SellPrice, true), GameObject.Find("/NotepadIteminfo/SellUI/Price").GetComponent<Text>().text);
            Click("/NotepadIteminfo/SellUI/Sell");
            Assert.Equal(balance, GM.Instance.Player.Balance, 3);
            Assert.Null(VFactory.Instance.GetPart(battery.serial));

            // Selling the first box adds the fan's and the pump's sell prices; emptying the trash
            // and deleting the second box earn nothing.
            balance += fan.SellPrice + pump.SellPrice;
            foreach (string box in new[] { boxes[0], NotepadStore.trashBox, boxes[1] })
            {
                Click("/NotepadStore/Tabs/Boxes");
                Click("/NotepadStore/Categories/" + box);
                // The box page's button depends on the box: sell for the first custom box, empty
                // for the trash box, delete for the second.
                Click("/NotepadStore/List/BoxPage(Clone)/" + (box == boxes[0] ? "Sell_box" : box == boxes[1] ? "Delete_box" : "Empty_box"));
            }
            // Only the starter is left. Deleting its box keeps the part with no box and removes
            // the box from the profile, while the sold box remains. The storage string then holds
            // just the starter's serial.
            Assert.Equal(balance, GM.Instance.Player.Balance, 3);
            Assert.Equal(new[] { starter }, storage.GetStoreItems());
            Assert.Equal("", starter.StorageBox);
            Assert.Equal(new[] { boxes[0] }, Profile.Instance.customBoxes.Keys);
            Assert.Equal(starter.serial.ToString(), storage.storage);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheNotepadListsWhatTheCarNeedsItsItemInfoFixesAPartAndTheChecklistAsksTheMechanic()
    {
        string checks = null;
        GM.GameEvent listen = (name, data) => { if (name == "Check") checks = data; };
        GM.OnCarEvent += listen;
        try
        {
            Garage(2000, "Walea_75");
            VComp radiator = GM.Instance.Player.car.Get("Radiator", "Root");
            radiator.Modifier = 0.5f;
            // The repair cost is read before fixing. Fixing charges it, returns the radiator to
            // new and earns one mechanic point.
            float cost = radiator.RepairCost;
            Click("/Game/Garage/GarageUI/MainIcons/Fixlist");
            Assert.Contains(I18n.Currency(cost), Screen());
            Assert.Contains("Worn out (50%)", Screen());
            // Selecting the row and submitting opens its item info, the way the player would.
            GameObject.Find("/Game/Garage/GarageUI/MainIcons/Notepad/Fixlist/List/" + radiator.serial).GetComponent<Button>().Select();
            RedlandTests.Frames(2, "UISubmit");
            Assert.Equal("Worn out (50%)", GameObject.Find("/NotepadIteminfo/Status").GetComponent<Text>().text);
            Assert.Contains(I18n.Currency(cost), Screen());

            Click("/NotepadIteminfo/FixLine/Fix");
            Assert.Equal(1f, radiator.Modifier);
            Assert.Equal(2000 - cost, GM.Instance.Player.Balance, 3);
            Assert.Equal(1, GM.Instance.Player.MechanicPoints);
            Assert.Equal("New (100%)", GameObject.Find("/NotepadIteminfo/Status").GetComponent<Text>().text);
            Click("/NotepadIteminfo/Close");
            Assert.Null(GM.Instance.GetUI("NotepadIteminfo"));

            Click("/Game/Garage/GarageUI/MainIcons/Checklist");
            // Two toggles are checked and Check is pressed. This sends a Check car event with
            // their names joined by commas, and the notepad goes back to the fix list.
            GameObject.Find("/Game/Garage/GarageUI/MainIcons/Notepad/Checklist/hull").GetComponent<Toggle>().isOn = true;
            GameObject.Find("/Game/Garage/GarageUI/MainIcons/Notepad/Checklist/cooling").GetComponent<Toggle>().isOn = true;
            Click("/Game/Garage/GarageUI/MainIcons/Notepad/Checklist/Check");
            Assert.Equal("hull,cooling", checks);
            Assert.Null(GameObject.Find("/Game/Garage/GarageUI/MainIcons/Notepad/Checklist"));
            Assert.NotNull(GameObject.Find("/Game/Garage/GarageUI/MainIcons/Notepad/Fixlist/List"));
        }
        finally
        {
            GM.OnCarEvent -= listen;
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void AGiftShowsEachPartGivenWithItsCountKeepsThemInTheGarageStorageAndClosesWithOk()
    {
        try
        {
            Garage(2000);
            Gift gift = GM.Instance.CreateUI("Gift", 400, true).GetComponent<Gift>();
            gift.SetTitle("common.gift.you_got");
            // Two batteries and spark plugs are given. The batteries share one card marked 2x, and
            // all three parts go to the garage storage, whose storage string lists three serials.
            gift.SetItems(new[] { "None/Battery", "None/Battery", "None/Sparks" }, null);
            RedlandTests.Frames(100);
            Assert.Contains("You got", Screen());
            Assert.Contains("Battery", Screen());
            Assert.Contains("Spark plugs", Screen());
            Assert.Contains("2x", Screen());
            // After 100 frames each card has faded in fully; the first group found is skipped.
            Assert.All(gift.GetComponentsInChildren<CanvasGroup>().Skip(1), card => Assert.Equal(1f, card.alpha));
            Assert.Equal(3, ParkingManager.Instance.GetParkingHouse("garage").storage.Split(',').Length);

            Assert.Equal("Ok", Focused());
            RedlandTests.Frames(2, "UISubmit");
            Assert.Null(GM.Instance.GetUI("Gift"));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheRoadMapOpensWhileDrivingPausesTheGameTurnsItsPagesAndCloses()
    {
        try
        {
            RedlandTests.SaveProfile("Ruby", 2000, "Walea_75", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
            RedlandTests.LoadOnProfileScreen();
            Assert.Equal(PlayerController.State.DRIVE, GM.Instance.gameController.player.state);
            // The map page is a static value, so it is reset before the Map button opens the map
            // and pauses the game.
            CarMap.currentPage = 0;
            RedlandTests.Frames(5);
            RedlandTests.Frames(2, "Map");
            RedlandTests.Frames(5);
            Assert.NotNull(GM.Instance.GetUI("CarMap"));
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains("Road map of Redland", Screen());

            // Submit turns to page 2, right to page 3 and down to page 4. Cancel then closes the
            // map and lets time run again.
            RedlandTests.Frames(2, "UISubmit");
            Assert.Contains("Map, page 2", Screen());
            Move("UIHorizontal", 1);
            Assert.Contains("3", Screen());
            Move("UIVertical", -1);
            Assert.Contains("Map, page 4", Screen());

            RedlandTests.Frames(2, "UICancel");
            Assert.Null(GM.Instance.GetUI("CarMap"));
            Assert.Equal(1f, Time.timeScale);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void ThePetrolStationRefusesWhatThePlayerCannotPayOrCarryAndGivesTheControlsBack()
    {
        try
        {
            Garage(3, "Walea_75");
            GM.Instance.Event(GameEventType.GAME, "Drive");
            RedlandTests.Frames(2);
            Driver player = GM.Instance.Player;
            // With only 3 in the balance the refuel is refused, and the player's AI mode is back
            // to Player.
            PlayerController.StartBuyingPetrol("Tony", 2f);
            GM.Instance.Event(GameEventType.UI, "refuel_5");
            Assert.Equal(3, player.Balance);
            Assert.Equal(AIMode.Player, player.AI);
            // Leave runs between the two cases so the second starts from a newly loaded garage.
            RedlandTests.Leave();

            Garage(2000);
            GM.Instance.Event(GameEventType.GAME, "Drive");
            RedlandTests.Frames(2);
            player = GM.Instance.Player;
            // The second case has money but an empty can and a cargo mass of 28. Buying petrol for
            // the can is refused, leaving can, cargo and balance unchanged and the controls with
            // the player.
            player.petrolCan.Amount = 0;
            player.playerCargo.cargoMass = 28;
            PlayerController.StartBuyingPetrol("Tony", 2f);
            GM.Instance.Event(GameEventType.UI, "refuel_can");
            Assert.Equal(2000, player.Balance);
            Assert.Equal(0, player.petrolCan.Amount);
            Assert.Equal(28, player.playerCargo.cargoMass);
            Assert.Equal(AIMode.Player, player.AI);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }
}
