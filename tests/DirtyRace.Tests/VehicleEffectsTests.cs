/*
 * Builds skidmark meshes, a skidmark cap and a frame-rate counter from bare game objects, then
 * advances a test player loop in frames of a set length. After each frame the tests check mesh
 * data, child order or reported rates, and each test destroys what it made.
 */
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

public class VehicleEffectsTests
{
    /// <summary>
    /// Adds the given number of point pairs to a new skidmark under parent. Each pair is a
    /// cross-section 0.3 wide, one metre further along z than the one before, with 30 as the width
    /// argument.
    /// </summary>
    static Skidmark Mark(Transform parent, int pairs)
    {
        var go = new GameObject("skidmark");
        go.transform.SetParent(parent, false);
        var mark = go.AddComponent<Skidmark>();
        for (int i = 0; i < pairs; i++) mark.AddPoints(new Vector3(0f, 0f, i), new Vector3(0.3f, 0f, i), 30f);
        return mark;
    }

    [Fact]
    public void SkidmarkGrowsAStripBehindTheTire()
    {
        var mark = Mark(null, 3);
        var mesh = mark.GetComponent<MeshFilter>().sharedMesh;

        // Three pairs give six vertices and two steps between pairs. Each step is two triangles,
        // so there are twelve indices.
        Assert.Equal(6, mesh.vertices.Length);
        Assert.Equal(new[] { 2, 0, 1, 1, 3, 2, 4, 2, 3, 3, 5, 4 }, mesh.triangles);
        // U is 0 on a pair's first point and 1 on its second. V grows with distance along the
        // strip.
        Assert.Equal(new Vector2(0f, 0f), mesh.uv[0]);
        Assert.Equal(new Vector2(1f, 0f), mesh.uv[1]);
        Assert.Equal(0.3f, mesh.uv[4].y, 5);  // 2 m at width 30: 0.15 a metre
        Assert.Equal(1f, mesh.uv[5].x);
        Assert.NotNull(mark.GetComponent<MeshRenderer>().material);
        Object.Destroy(mark.gameObject);
    }

    [Fact]
    public void ClosingDropsShortMarksAndKeepsLongerOnes()
    {
        var skidmarks = new GameObject("Skidmarks").transform;
        var stub = Mark(skidmarks, 3);
        var shortMark = Mark(skidmarks, 4);
        var longMark = Mark(skidmarks, 6);
        var last = Mark(skidmarks, 1);

        stub.Close();
        shortMark.Close();
        longMark.Close();
        // After the frame the three-pair mark is gone. The six-pair mark is now first and the open
        // one-pair mark second. The four-pair mark moves to the last child and keeps its eight
        // vertices.
        PlayerLoop.Frame(0.02f); // Unity destroys at the end of the frame
        // Unity's == reports a destroyed object as null.
        Assert.True(stub == null);
        Assert.Same(longMark.transform, skidmarks.GetChild(0));
        Assert.Same(last.transform, skidmarks.GetChild(1));
        Assert.Same(shortMark.transform, skidmarks.GetChild(2));
        Assert.Equal(8, shortMark.GetComponent<MeshFilter>().sharedMesh.vertices.Length);

        // A closed mark that gets new points starts over, so its mesh holds only the new pair.
        shortMark.AddPoints(Vector3.zero, Vector3.right, 30f);
        Assert.Equal(2, shortMark.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Object.Destroy(skidmarks.gameObject);
    }

    [Fact]
    public void SkidmarkManagerRemovesOldestMarkEachFrameOverTheCap()
    {
        var manager = new GameObject("Skidmarks").AddComponent<SkidmarkManager>();
        manager.maxCount = 2;
        var marks = new List<GameObject>();
        for (int i = 0; i < 4; i++)
        {
            marks.Add(new GameObject("skidmark" + i));
            marks[i].transform.SetParent(manager.transform);
        }

        // With a cap of two and four children, one frame removes only the oldest child. Count
        // still reads four while three children remain.
        PlayerLoop.Frame(0.02f);
        Assert.Equal(4, manager.count);
        Assert.True(marks[0] == null);
        Assert.Equal(3, manager.transform.childCount);
        // This frame removes the second mark. The next frame removes nothing at the cap, which
        // leaves the third mark first.
        PlayerLoop.Frame(0.02f);
        PlayerLoop.Frame(0.02f);
        Assert.Equal(2, manager.transform.childCount);
        Assert.Same(marks[2].transform, manager.transform.GetChild(0));
        Object.Destroy(manager.gameObject);
    }

    /// <summary>
    /// Records each report in a list, so the test can count the reports and read their values.
    /// </summary>
    class FpsHud : FPSCounter
    {
        public readonly List<(float fps, float lps)> shown = new List<(float, float)>();
        public override void OnTrigger(float fps, float lps) => shown.Add((fps, lps));
    }

    [Fact]
    public void FpsCounterReportsFramesPerSecondEachInterval()
    {
        Time.timeScale = 1f;
        var go = new GameObject("FPS");
        go.SetActive(false);
        var hud = go.AddComponent<FpsHud>();
        hud.updateInterval = 0.09f;
        go.SetActive(true);

        // At 0.02 s a frame, four frames reach 0.08 s, which is under the 0.09 s interval, so
        // nothing is reported. The fifth frame reaches 0.10 s and reports 1 / 0.02 = 50 for both
        // values.
        for (int i = 0; i < 4; i++) PlayerLoop.Frame(0.02f);
        Assert.Empty(hud.shown);
        PlayerLoop.Frame(0.02f);
        var (fps, lps) = Assert.Single(hud.shown);
        Assert.InRange(fps, 49.9f, 50.1f);
        Assert.InRange(lps, 49.9f, 50.1f);

        // The next report again takes five frames, so timing starts over after each report.
        for (int i = 0; i < 4; i++) PlayerLoop.Frame(0.02f);
        Assert.Single(hud.shown);
        PlayerLoop.Frame(0.02f);
        Assert.Equal(2, hud.shown.Count);
        Object.Destroy(go);
    }
}
