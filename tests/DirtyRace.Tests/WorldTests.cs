using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

public class WorldTests
{
    static void Frames(int count, string press = null) => RedlandTests.Frames(count, press);

    /// <summary>Frames with an axis held, as a player holds a stick or key.</summary>
    static void Hold(string axis, int count)
    {
        for (int i = 0; i < count; i++)
        {
            Rewired.Device.SetAxis(axis, 1f);
            Frames(1);
        }
    }

    /// <summary>How far the camera is turned from the way the car faces, in whole degrees.</summary>
    static float Turned(Transform camera, Transform car) => Mathf.Round(Mathf.Abs(Mathf.DeltaAngle(car.eulerAngles.y, camera.eulerAngles.y)));

    [Fact]
    public void InTheCarDriveCameraSwitchesTheCarCamerasAndTheLookActionsTurnTheView()
    {
        RedlandTests.SaveProfile("Cam", 500, "Wanja_SE_4x4", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        try
        {
            RedlandTests.LoadOnProfileScreen();
            CameraManager cm = CameraManager.Instance;
            Transform car = GM.Instance.Player.car.transform;
            Frames(5);
            Assert.Equal("Cockpit", cm.ActiveCamera.name);
            Assert.True(cm.ActiveCamera.gameObject.activeSelf);
            Assert.Equal(0f, Turned(cm.ActiveCamera.transform, car));
            Hold("LookBack", 4);
            Assert.Equal(180f, Turned(cm.ActiveCamera.transform, car));

            Frames(3, "DriveCamera");
            Assert.Equal("External", cm.ActiveCamera.name);
            Frames(3, "DriveCamera");
            Assert.Equal("Hood", cm.ActiveCamera.name);
            Assert.Single(cm.Cameras);
            Assert.Equal("Hood", Profile.driveCamera);
            Hold("LookLeft", 4);
            Assert.Equal(90f, Turned(cm.ActiveCamera.transform, car));
            Frames(4);
            Assert.Equal(0f, Turned(cm.ActiveCamera.transform, car));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void OnFootTheWalkCameraFollowsThePlayer()
    {
        RedlandTests.SaveProfile("Walker", 500, "ArriveMission", "MotelMission", "FirstRaceMission");
        try
        {
            RedlandTests.LoadOnProfileScreen();
            Frames(3);
            Camera walk = CameraManager.Instance.ActiveCamera;
            Assert.Equal("Walk", walk.name);
            Assert.Equal(CameraManager.CMMode.Walk, CameraManager.Instance.Cmmode);
            Driver player = GM.Instance.Player;
            player.SetAvatarPosition(new Vector3(100f, 0f, 50f), Quaternion.Euler(0f, 90f, 0f));
            Frames(120);
            Transform avatar = player.Avatar.character.transform;
            Vector3 behind = avatar.position - avatar.forward * 4f;
            Assert.True(Vector3.Distance(new Vector3(behind.x, 0f, behind.z), new Vector3(walk.transform.position.x, 0f, walk.transform.position.z)) < 0.5f);
            Assert.Equal(avatar.position.y + 2f, walk.transform.position.y, 1);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void TheArrivalOpensWithTheCameraFlyingAlongItsBezierCurveToTheTaxi()
    {
        Profile.time = GM.OneHour * 8;
        RedlandTests.SaveProfile("Flyer", 100);
        try
        {
            RedlandTests.LoadOnProfileScreen();
            CameraManager cm = CameraManager.Instance;
            for (int i = 0; i < 300 && cm.Cmmode != CameraManager.CMMode.CutScene; i++) Frames(1);
            Assert.Equal("CutScene", cm.ActiveCamera.name);
            BezierFlyCameraController fly = (BezierFlyCameraController)cm.ActiveCamera.GetComponent<CutSceneCam>().cutSceneCameraController;
            Assert.Equal("FlyAirport", fly.name);
            Vector3 start = fly.route.Evaluate(0f), end = fly.route.Evaluate(1f);
            Frames(2);
            float before = Vector3.Distance(cm.ActiveCamera.transform.position, end);
            Assert.True(Vector3.Distance(cm.ActiveCamera.transform.position, start) < 50f);
            Frames(150);
            Assert.True(Vector3.Distance(cm.ActiveCamera.transform.position, end) < before / 2f);
            Assert.Equal(fly.transform.position, cm.ActiveCamera.transform.position);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }
}
