/*
 * Checks that the car body's albedo reflects washing, paint, stripes, rust and dirt; that the
 * tires read the ground type from the surface map; and that a surface map tree read back from its
 * bytes gives the same ground. The tests that run the game go through the static RedlandTests
 * helpers. Each saves and loads a profile first and calls Leave in finally, so the next test
 * starts fresh. Pixel checks read raw texture bytes, so every expected colour is compared as an
 * exact 8-bit Color32.
 */
using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.MaterialGraph;
using JALVIVIK.SurfaceMapLegacy;
using Graph = JALVIVIK.MaterialGraph.Graph;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MaterialGraphTests
{
    /// <summary>
    /// These are scene paths for GameObject.Find. Paint is nested under the paint service icon, so
    /// its buttons and panels all resolve from the Services root.
    /// </summary>
    const string Services = "/Game/Garage/GarageUI/ServiceIcons/Buttons/";
    const string Paint = Services + "ServiceIconPaint/PaintPanel/";

    /// <summary>The player drives his car into Charlie's garage (its door's event) and opens the service icons.</summary>
    static Body ServiceIcons(double balance)
    {
        // Marking the three tutorial missions done gives a profile past the tutorial, the same one
        // Drive saves.
        RedlandTests.SaveProfile("Ruby", balance, "Walea_75", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        RedlandTests.LoadOnProfileScreen();
        // The two frames between the garage event and the door event let the mode change take
        // effect first.
        GM.Instance.Event(GameEventType.GAME, "Garage");
        RedlandTests.Frames(2);
        GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "the_garage");
        // Each axis is held for one frame and released for one frame, so the menu sees a single
        // press: one step down, then one step right, before the submit.
        foreach (var (axis, value) in new[] { ("UIVertical", -1), ("UIHorizontal", 1) })
        {
            Rewired.Device.SetAxis(axis, value);
            RedlandTests.Frames(1);
            Rewired.Device.SetAxis(axis, 0);
            RedlandTests.Frames(1);
        }
        RedlandTests.Frames(2, "UISubmit");
        // This looks up the part named Body on mount Root of the player's car; the cast requires
        // that part to be a Body.
        return (Body)GM.Instance.Player.car.Get("Body", "Root");
    }

    /// <summary>
    /// Clicks by invoking onClick rather than through input, then waits a frame so the UI and
    /// material updates that follow the click have run before any assertion. A wrong path makes
    /// Find return null, and the call then throws.
    /// </summary>
    static void Click(string path)
    {
        GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
        RedlandTests.Frames(1);
    }

    /// <summary>The colour of one pixel (x, y) of the albedo the body's material shows.</summary>
    static Color32 Pixel(Body body, int x, int y) => Pixel((Texture2D)body.meshRenderer.sharedMaterial.GetTexture(ShaderTexture.main), x, y);

    /// <summary>
    /// Reads four bytes per pixel in row order, so the texture must be uncompressed with four bytes
    /// per pixel. Example on a 64-wide texture: pixel (5, 45) starts at (45 * 64 + 5) * 4 = 11540.
    /// </summary>
    static Color32 Pixel(Texture2D texture, int x, int y)
    {
        byte[] raw = texture.GetRawTextureData();
        int i = (y * texture.width + x) * 4;
        return new Color32(raw[i], raw[i + 1], raw[i + 2], raw[i + 3]);
    }

    /// <summary>
    /// The conversion rounds expected colours to bytes the same way the texture stores them, so 0.2
    /// becomes 51.
    /// </summary>
    static Color32 Rgb(Color color) => (Color32)color;

    [Fact]
    public void WashingAndPaintingTheCarInTheGarageBakeItsCleanNewColourAndStripesIntoTheBodysAlbedo()
    {
        try
        {
            Body body = ServiceIcons(1000);
            body.Dirt = 0.8f; // a car driven a while
            RedlandTests.Frames(1);
            // One frame after Dirt is set, the dirt shows in the baked albedo, so the pixel no
            // longer matches the bare paint colour.
            Assert.NotEqual(Rgb(body.PaintColor), Pixel(body, 5, 5));
            // Opening the wash panel and paying cleans the body: the pixel at (5, 5) is back to
            // exactly the paint colour.
            Click(Services + "ServiceIconWash");
            Click(Services + "ServiceIconWash/WashPanel/WashButtonPay");
            Assert.Equal(Rgb(body.PaintColor), Pixel(body, 5, 5));
            Click(Services + "ServiceIconPaint");
            Click(Paint + "ButtonBodyColor");
            // Holding UINext for thirty frames steps through the colour choices. The new colour
            // shows on the body as a preview before anything is paid.
            for (int i = 0; i < 30; i++)
            {
                Rewired.Device.SetAxis("UINext", 1);
                RedlandTests.Frames(1);
            }
            // This colour is kept to check that it survives paying and then survives a later
            // change that is not paid for.
            Color painted = body.PaintColor;
            Assert.Equal(Rgb(painted), Pixel(body, 5, 5));
            Click(Paint + "ButtonBodyColor");
            Click(Paint + "ButtonStripes");
            // The stripe toggle is set directly. The pixel at (5, 45) lies on that stripe, which
            // the stripe colour there confirms.
            GameObject.Find(Paint + "StripesPanel/StripeC").GetComponent<Toggle>().isOn = true;
            RedlandTests.Frames(1);
            Assert.Equal(Rgb(body.Stripecolor), Pixel(body, 5, 45));
            Click(Paint + "ButtonPay");
            // Answer2 confirms the payment. Two frames later the previewed colour and stripes are
            // still in the albedo.
            Click("/Popup/Answer2");
            RedlandTests.Frames(2);
            Assert.Equal(Rgb(painted), Pixel(body, 5, 5));
            Assert.Equal(Rgb(body.Stripecolor), Pixel(body, 5, 45));

            Click(Services + "ServiceIconPaint"); // a new colour the player does not pay for is lost
            Click(Paint + "ButtonBodyColor");
            for (int i = 0; i < 30; i++)
            {
                Rewired.Device.SetAxis("UINext", 1);
                RedlandTests.Frames(1);
            }
            Assert.NotEqual(Rgb(painted), Pixel(body, 5, 5));
            Click(Paint + "ButtonPay");
            // Answer1 declines the payment, and two frames later the albedo shows the paid colour
            // again.
            Click("/Popup/Answer1");
            RedlandTests.Frames(2);
            Assert.Equal(Rgb(painted), Pixel(body, 5, 5));
        }
        finally
        {
            // Runs even when an assertion fails, so the next test does not start inside this
            // test's game.
            RedlandTests.Leave();
        }
    }

    /// <summary>A saved profile past the tutorial: the player is in his car in Redland, driving.</summary>
    static CarLogic Drive()
    {
        RedlandTests.SaveProfile("Ruby", 1000, "Walea_75", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        RedlandTests.LoadOnProfileScreen();
        // Waits at most 60 frames for drive mode. If it never comes, the car is returned anyway
        // and the later assertions fail.
        for (int i = 0; i < 60 && GM.Instance.gameController.ActiveMode != GameController.Mode.DRIVE; i++) RedlandTests.Frames(1);
        return GM.Instance.Player.car;
    }

    /// <summary>The car rolls at 20 m/s over the ground at (x, z), as physics would move it.</summary>
    static void Roll(CarLogic car, float x, float z, int frames)
    {
        // Places the car at height 0 at (x, z) and gives it 20 along x; physics then moves it for
        // the given number of frames.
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
            // At (0, 200), every tire and the car itself report tarmac.
            Roll(car, 0f, 200f, 30);
            Assert.All(car.parts.OfType<Tire>(), tire => Assert.Equal(JALVIVIK.SurfaceMapLegacy.SurfaceType.TARMAC, tire.SurfaceType));
            Assert.Equal(JALVIVIK.SurfaceMapLegacy.SurfaceType.TARMAC, car.Surface);
            // The tarmac grip is kept to show that it differs once the car is on dirt.
            float tarmacGrip = car.SurfaceFriction;

            body.Dirt = 0.6f; // a car driven a while
            Roll(car, 500f, 30f, 30);
            Assert.Equal(JALVIVIK.SurfaceMapLegacy.SurfaceType.DIRT, car.Surface);
            Assert.NotEqual(tarmacGrip, car.SurfaceFriction);
            Color32 before = Pixel(body, 5, 5);
            // Three hundred more frames on dirt raise Dirt above the 0.6 it was set to and change
            // the albedo pixel.
            Roll(car, 500f, 30f, 300);
            Assert.True(body.Dirt > 0.6f);
            Assert.NotEqual(before, Pixel(body, 5, 5));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheBodysGraphPaintsTheChosenStripesOverTheColourAndLaysRustAndDirtOverBothDullingTheGloss()
    {
        // Works on an instance made from the Body graph asset. DestroyInstance in finally releases
        // it even when an assertion fails.
        Graph graph = Graph.CreateInstance(Resources.Load<Graph>("MaterialGraph/Body"));
        try
        {
            // The order is stripes, Init, values, then BuildTextures and FinalizeGraph before any
            // GetTexture. Each later change is followed by BuildTextures and FinalizeGraph again
            // before reading.
            for (int i = 1; i <= 8; i++) graph.SetStripe("Stripe" + i, Resources.Load<TextAsset>("MaterialGraph/Stripes/Stripe" + i));
            graph.Init();
            graph.SetColor("MainColor", Color.blue);
            graph.SetColor("StripeColor", Color.white);
            // Flags is a bit mask: 1 | 4 = 5 sets bits 0 and 2.
            graph.SetInt("Flags", 1 | 4); // the first and the third stripe
            graph.SetGrayscale("Metallic", 0.2f);
            graph.SetGrayscale("Smoothness", 0.8f);
            graph.BuildTextures();
            graph.FinalizeGraph();
            Texture2D albedo = graph.GetTexture("Albedo");
            // At x 0, rows 10 and 38 keep the main colour while row 30 shows the stripe colour,
            // and so does (63, 45). The chosen stripes therefore cover exactly those rows.
            Assert.Equal(new[] { Rgb(Color.blue), Rgb(Color.white), Rgb(Color.blue), Rgb(Color.white) },
                new[] { Pixel(albedo, 0, 10), Pixel(albedo, 0, 30), Pixel(albedo, 0, 38), Pixel(albedo, 63, 45) });
            // Metallic goes to red and smoothness to alpha: 0.2 * 255 = 51 and 0.8 * 255 = 204.
            Assert.Equal(new Color32(51, 0, 0, 204), Pixel(graph.GetTexture("MetallicSmoothness"), 0, 10));

            graph.SetFloat("RustLevel", 1f);
            graph.BuildTextures();
            graph.FinalizeGraph();
            // Full rust replaces even the stripe pixel at row 30 with the rust colour.
            Assert.Equal(Rgb(new Color(0.45f, 0.2f, 0.08f)), Pixel(graph.GetTexture("Albedo"), 0, 30));

            graph.SetColor("DirtColor", Color.red);
            graph.SetFloat("DirtLevel", 1f);
            graph.BuildTextures();
            graph.FinalizeGraph();
            // Full dirt covers the albedo with DirtColor and brings the smoothness in alpha down
            // from 204 to 0, while metallic stays at 51.
            Assert.Equal(Rgb(Color.red), Pixel(graph.GetTexture("Albedo"), 0, 10));
            Assert.Equal(new Color32(51, 0, 0, 0), Pixel(graph.GetTexture("MetallicSmoothness"), 0, 10));
            // AlbedoSimple, read through GetTextureSync, still shows the white stripe under full
            // rust and dirt.
            Assert.Equal(Rgb(Color.white), Pixel(graph.GetTextureSync("AlbedoSimple"), 0, 30)); // the paint shop shows the paint alone
        }
        finally
        {
            Graph.DestroyInstance(graph);
        }
    }

    [Fact]
    public void TheSurfaceMapSplitsItsTrianglesIntoQuadsAndReadsTheSameGroundBackFromItsBytes()
    {
        // a 10 x 10 grid of squares of dirt and sand in turn, two triangles each: more than one node holds, so the tree splits
        SurfaceType Ground(int x, int z) => (x + z) % 2 == 0 ? SurfaceType.DIRT : SurfaceType.SAND;
        // Each square adds two triangles of the same ground that share the square's diagonal.
        SurfaceMapNode tree = new SurfaceMapNode();
        for (int x = 0; x < 10; x++)
            for (int z = 0; z < 10; z++)
            {
                tree.AddTriangle(new Vector3(x, 0, z), new Vector3(x + 1, 0, z), new Vector3(x + 1, 0, z + 1), Ground(x, z), true);
                tree.AddTriangle(new Vector3(x, 0, z), new Vector3(x + 1, 0, z + 1), new Vector3(x, 0, z + 1), Ground(x, z), true);
            }
        // InitNode builds the tree before it is walked. A quadrant child NW, NE, SW or SE is null
        // where no split was made, and Write skips it.
        tree.InitNode();
        var bytes = new System.Collections.Generic.List<byte>();
        // Serializes depth first: each node's bytes, then its four children in NW, NE, SW, SE
        // order. The test relies on Load reading back the same order.
        void Write(SurfaceMapNode node)
        {
            if (node == null) return;
            bytes.AddRange(node.Serialize());
            foreach (SurfaceMapNode sub in new[] { node.NW, node.NE, node.SW, node.SE }) Write(sub);
        }
        Write(tree);

        SurfaceMapLegacy map = new GameObject("SurfaceMap").AddComponent<SurfaceMapLegacy>();
        try
        {
            map.defaultType = SurfaceType.GRAVEL;
            Assert.Equal(SurfaceType.GRAVEL, map.GetSurfaceType(new Vector3(2.5f, 0, 2.5f))); // no map yet
            // Before Load, the map answers with defaultType.
            map.Load(bytes.ToArray());
            for (int x = 0; x < 10; x++)
                for (int z = 0; z < 10; z++)
                {
                    // The point (x + 0.25, z + 0.75) lies in each square's second triangle,
                    // because its z offset is larger than its x offset; at height 3 it is found
                    // all the same. Example: square (1, 2) gives (1.25, 3, 2.75), which is sand
                    // because 1 + 2 is odd.
                    Vector3 point = new Vector3(x + 0.25f, 3f, z + 0.75f);
                    Assert.Equal((Ground(x, z), Ground(x, z)), (map.GetSurfaceType(point), tree.GetSurfaceType(point, SurfaceType.GRAVEL)));
                }
            // (20, 5) lies outside the 10 x 10 grid, so the default gravel comes back.
            Assert.Equal(SurfaceType.GRAVEL, map.GetSurfaceType(new Vector3(20f, 0, 5f)));
        }
        finally
        {
            // Removes the map's GameObject even when an assertion fails.
            Object.Destroy(map.gameObject);
        }
    }
}
