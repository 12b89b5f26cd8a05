/*
 * Checks the camera rig component. When it starts, each camera set it is given stays active while
 * every camera under it is switched off. A set is found by its name without the Set_ prefix until
 * it is destroyed.
 */
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// Builds a set with one child per camera name. The cameras are active when created, so only
    /// the rig can have turned them off.
    /// </summary>
    static GameObject Set(string name, params string[] cameras)
    {
        var set = new GameObject(name);
        foreach (var cam in cameras) new GameObject(cam).transform.SetParent(set.transform);
        return set;
    }

    static Cams Rig(params GameObject[] sets)
    {
        var go = new GameObject("Cams");
        // The rig is added while its object is inactive, so Unity holds back the component's Awake
        // and OnEnable until the object is activated below, after CameraSets has been assigned.
        go.SetActive(false);
        var cams = go.AddComponent<Cams>();
        cams.CameraSets = sets;
        go.SetActive(true);
        return cams;
    }

    [Fact]
    public void CameraSetsStartWithEveryCameraOff()
    {
        var garage = Set("Set_Garage", "Front", "Side");
        var race = Set("Set_Race", "Chase");
        var cams = Rig(garage, race);

        foreach (var set in new[] { garage, race })
        {
            Assert.True(set.activeSelf);
            foreach (Transform cam in set.transform) Assert.False(cam.gameObject.activeSelf);
        }
        foreach (var o in new[] { cams.gameObject, garage, race }) Object.Destroy(o);
    }

    [Fact]
    public void CameraSetIsFoundByItsName()
    {
        var garage = Set("Set_Garage");
        var race = Set("Set_Race");
        var cams = Rig(garage, race);

        Assert.Same(race, cams.GetCameraSet("Race"));
        Assert.Same(garage, cams.GetCameraSet("Garage"));
        // Only the name after the prefix matches: Race finds Set_Race, while the full name, an
        // empty string or null find no set.
        Assert.Null(cams.GetCameraSet("Set_Race"));
        Assert.Null(cams.GetCameraSet(""));
        Assert.Null(cams.GetCameraSet(null));
        Object.Destroy(race);
        // Object.Destroy takes effect at the end of a frame, so one frame has to run before the
        // lookup stops finding the set.
        PlayerLoop.Frame(0.02f);
        Assert.Null(cams.GetCameraSet("Race"));
        foreach (var o in new[] { cams.gameObject, garage }) Object.Destroy(o);
    }
}
