using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.MaterialGraph;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MaterialGraphTests
{
    const string Services = "/Game/Garage/GarageUI/ServiceIcons/Buttons/";
    const string Paint = Services + "Paint/PaintPanel/";

    /// <summary>The player drives his car into Charlie's garage (its door's event) and opens the service icons.</summary>
    static Body ServiceIcons(double balance)
    {
        RedlandTests.SaveProfile("Ruby", balance, "Walea_75", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        RedlandTests.LoadOnProfileScreen();
        GM.Instance.Event(GameEventType.GAME, "Garage");
        RedlandTests.Frames(2);
        GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "the_garage");
        foreach (var (axis, value) in new[] { ("UIVertical", -1), ("UIHorizontal", 1) })
        {
            Rewired.Device.SetAxis(axis, value);
            RedlandTests.Frames(1);
            Rewired.Device.SetAxis(axis, 0);
            RedlandTests.Frames(1);
        }
        RedlandTests.Frames(2, "UISubmit");
        return (Body)GM.Instance.Player.car.Get("Body", "Root");
    }

    static void Click(string path)
    {
        GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
        RedlandTests.Frames(1);
    }

    /// <summary>The colour of one pixel (x, y) of the texture the body's material shows.</summary>
    static Color32 Pixel(Body body, int x, int y, int texture = 0)
    {
        Texture2D albedo = (Texture2D)body.meshRenderer.sharedMaterial.GetTexture(texture == 0 ? ShaderTexture.main : ShaderTexture.metallicSmoothness);
        byte[] raw = albedo.GetRawTextureData();
        int i = (y * albedo.width + x) * 4;
        return new Color32(raw[i], raw[i + 1], raw[i + 2], raw[i + 3]);
    }

    static Color32 Rgb(Color color) => (Color32)color;

    [Fact]
    public void WashingAndPaintingTheCarInTheGarageBakeItsCleanNewColourAndStripesIntoTheBodysAlbedo()
    {
        try
        {
            Body body = ServiceIcons(1000);
            body.Dirt = 0.8f; // a car driven a while
            RedlandTests.Frames(1);
            Assert.NotEqual(Rgb(body.PaintColor), Pixel(body, 5, 5));
            Click(Services + "Wash");
            Click(Services + "Wash/WashPanel/WashButtonPay");
            Assert.Equal(Rgb(body.PaintColor), Pixel(body, 5, 5));
            Click(Services + "Paint");
            Click(Paint + "ButtonBodyColor");
            for (int i = 0; i < 30; i++)
            {
                Rewired.Device.SetAxis("UINext", 1);
                RedlandTests.Frames(1);
            }
            Color painted = body.PaintColor;
            Assert.Equal(Rgb(painted), Pixel(body, 5, 5));
            Click(Paint + "ButtonBodyColor");
            Click(Paint + "ButtonStripes");
            GameObject.Find(Paint + "StripesPanel/StripeC").GetComponent<Toggle>().isOn = true;
            RedlandTests.Frames(1);
            Assert.Equal(Rgb(body.Stripecolor), Pixel(body, 5, 45));
            Click(Paint + "ButtonPay");
            Click("/Popup/Answer2");
            RedlandTests.Frames(2);
            Assert.Equal(Rgb(painted), Pixel(body, 5, 5));
            Assert.Equal(Rgb(body.Stripecolor), Pixel(body, 5, 45));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    /// <summary>A saved profile past the tutorial: the player is in his car in Redland, driving.</summary>
    static CarLogic Drive()
    {
        RedlandTests.SaveProfile("Ruby", 1000, "Walea_75", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        RedlandTests.LoadOnProfileScreen();
        for (int i = 0; i < 60 && GM.Instance.gameController.ActiveMode != GameController.Mode.DRIVE; i++) RedlandTests.Frames(1);
        return GM.Instance.Player.car;
    }

    /// <summary>The car rolls at 20 m/s over the ground at (x, z), as physics would move it.</summary>
    static void Roll(CarLogic car, float x, float z, int frames)
    {
        car.transform.position = new Vector3(x, 0f, z);
        car.GetComponent<Rigidbody>().velocity = new Vector3(20f, 0f, 0f);
        RedlandTests.Frames(frames);
    }

    [Fact]
    public void TheTiresReadTheGroundUnderThemFromTheSurfaceMapAndTheCarsGripDustAndDirtFollow()
    {
        try
        {
            CarLogic car = Drive();
            Body body = (Body)car.Get("Body", "Root");
            Roll(car, 0f, 200f, 30);
            Assert.All(car.parts.OfType<Tire>(), tire => Assert.Equal(JALVIVIK.SurfaceMapLegacy.SurfaceType.TARMAC, tire.SurfaceType));
            Assert.Equal(JALVIVIK.SurfaceMapLegacy.SurfaceType.TARMAC, car.Surface);
            float tarmacGrip = car.SurfaceFriction;

            body.Dirt = 0.6f; // a car driven a while
            Roll(car, 500f, 30f, 30);
            Assert.Equal(JALVIVIK.SurfaceMapLegacy.SurfaceType.DIRT, car.Surface);
            Assert.NotEqual(tarmacGrip, car.SurfaceFriction);
            Color32 before = Pixel(body, 5, 5);
            Roll(car, 500f, 30f, 300);
            Assert.True(body.Dirt > 0.6f);
            Assert.NotEqual(before, Pixel(body, 5, 5));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }
}
