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
        obj.SetActive(false);
        obj.transform.SetParent(root.transform);
        T tool = obj.AddComponent<T>();
        foreach (string field in texts)
        {
            GameObject child = new GameObject(field);
            child.transform.SetParent(obj.transform);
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
            RedlandTests.Frames(30, "ToggleFPS");
            Assert.True(stats.fpsPanel.gameObject.activeSelf);
            Assert.Equal("FPS: 60", stats.fpsText.text);
            Assert.Equal("LPS: 50", stats.lpsText.text);
            RedlandTests.Frames(2, "ToggleFPS");
            Assert.False(stats.fpsPanel.gameObject.activeSelf);

            // The HUDs a developer adds show nothing until their text is switched on; HUDFPS shows the game controller's count.
            Text hud = new GameObject("HUDFPS").AddComponent<Text>();
            hud.gameObject.AddComponent<HUDFPS>();
            Text counter = new GameObject("FPSHUD").AddComponent<Text>();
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
            Assert.Equal("FPS:60", hud.text.Split(' ')[0]);
            Assert.Equal(Color.green, hud.color);
            Assert.Matches("^FPS:60 LPS:(49|50|51)$", counter.text);
            Assert.Equal(Color.green, counter.color);
        }
        finally
        {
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
        root.transform.position = new Vector3(3f, 0f, 7f);
        try
        {
            loader.LoadCar();
            CarLogic car = GM.Instance.Player.car = GM.Instance.GetCar("Wanja");
            Assert.Equal(new Vector3(3f, 7f), new Vector3(car.transform.position.x, car.transform.position.z));

            EngineDebug engine = Tool<EngineDebug>(root, "textRpmInfo", "maxInfo", "textInfo", "textHP", "textPowerValue", "textDamageValue", "textTemp");
            engine.mainPanel = new GameObject("Panel");
            engine.mainPanel.transform.SetParent(engine.transform);
            engine.totalChart = engine.gameObject.AddComponent<JALVIVIK.ProChart.LineChart>();
            engine.rpmChart = engine.gameObject.AddComponent<JALVIVIK.ProChart.BarChart>();
            TireDebug tires = Tool<TireDebug>(root, "textFR", "textFL", "textRR", "textRL");
            BrakeDebug brakes = Tool<BrakeDebug>(root, "textFR", "textFL", "textRR", "textRL");
            FrameDebug frame = Tool<FrameDebug>(root, "textOldframe", "textNewframe");
            frame.panelOld = frame.textOldframe.gameObject;
            frame.panelNew = frame.textNewframe.gameObject;
            engine.dontDestroyOnLoad = tires.dontDestroyOnLoad = brakes.dontDestroyOnLoad = false;
            foreach (Transform tool in root.transform) tool.gameObject.SetActive(true);
            Frames(1);

            Assert.StartsWith("<color=orange>Wanja Engine_XL6</color>", engine.textInfo.text);
            Assert.Equal(string.Format("{0:F0}", car.MaxPower), engine.textHP.text);
            Assert.False(engine.mainPanel.activeSelf || engine.textInfo.enabled);
            Assert.False(tires.textFL.enabled || brakes.textFL.enabled || frame.panelOld.activeSelf);

            Frames(1, KeyCode.F1);
            Frames(1, KeyCode.F4);
            Frames(1, KeyCode.F2);
            Tire frontLeft = car.GetComponentsInChildren<Tire>().Single(t => t.IsFront && t.IsLeft);
            Assert.True(tires.textFL.enabled && tires.textRR.enabled);
            Assert.Equal($"S:{frontLeft.Modifier * 100f:F2}% T:{frontLeft.SurfaceTemperature:F2}C P:{frontLeft.AirPressure:F2}bar Grip:{frontLeft.SurfaceGrip * 100f:F2}%", tires.textFL.text);
            Assert.StartsWith("S:100.00% T:", brakes.textRR.text);
            Assert.True(frame.panelOld.activeSelf);
            Assert.False(frame.panelNew.activeSelf);
            Assert.Equal(car.oldFrame.ToString(), frame.textOldframe.text);

            Frames(1, KeyCode.F1);
            Assert.False(tires.textFL.enabled);
        }
        finally
        {
            GM.Instance.Player.car = null;
            GM.Instance.RemoveCar("Wanja");
            UnityEngine.Object.Destroy(root);
            RedlandTests.Frames(1);
        }
    }
}
