using System.Collections.Generic;
using System.Linq;
using JALVIVIK.Avatar;
using JALVIVIK.Avatar.Animation;
using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;
using static RedlandTests;

// The avatars of Redland: the player's figure walking and driving, the cockpit's IK goals, the garage's mechanic,
// the supporters by the track and the figure of the profile's gender.
public class AvatarTests
{
    // Frames of one fixed step each, the given actions held (an axis as "Name=value").
    static void Steps(int count, params string[] held)
    {
        for (int i = 0; i < count; i++)
        {
            foreach (string input in held)
            {
                string[] axis = input.Split('=');
                if (axis.Length == 2) Rewired.Device.SetAxis(axis[0], float.Parse(axis[1], System.Globalization.CultureInfo.InvariantCulture));
                else Rewired.Device.Press(input);
            }
            PlayerLoop.Frame(0.02f);
            Rewired.Device.NextFrame();
        }
    }

    static Animator Body(LocoAvatar avatar) => avatar.character.GetComponent<Animator>();

    [Fact]
    public void PlayerWithoutACarWalksTurnsAndRunsInRedland()
    {
        SaveProfile("Walker", 500, "ArriveMission", "MotelMission", "FirstRaceMission");
        try
        {
            LoadOnProfileScreen();
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(PlayerController.State.WALK, GM.Instance.gameController.player.state);
            DriverAvatar avatar = GM.Instance.Player.Avatar;
            Assert.Equal(DriverAvatarModes.LOCO, avatar.Mode);
            Assert.True(avatar.isActiveAndEnabled);
            Animator body = Body(avatar);
            Assert.True(body.applyRootMotion); // the walk animation moves him

            Steps(40, "Accelerate=1"); // no walk keys bound: the car's pedals walk him
            Assert.Equal(avatar.avatarMale.walkSpeed, body.GetFloat("Speed"), 3);
            Assert.False(body.GetBool("Run"));
            Assert.False(body.GetBool("Idle"));

            Steps(40, "Accelerate=1", "Run", "Steering=-1");
            Assert.Equal(avatar.avatarMale.runSpeed, body.GetFloat("Speed"), 3);
            Assert.True(body.GetBool("Run"));
            Assert.True(avatar.Direction < -0.9f);

            Steps(80);
            Assert.Equal(0f, body.GetFloat("Speed"));
            Assert.True(body.GetBool("Idle"));
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void WalkBindingsWalkThePlayerWithTheWalkTurnAndRunActions()
    {
        SaveProfile("Walker", 500, "ArriveMission", "MotelMission", "FirstRaceMission");
        var keyboard = Rewired.ReInput.controllers.Keyboard;
        var map = PlayerController.FindKeyboardControllerMap(keyboard);
        try
        {
            LoadOnProfileScreen();
            // the player has bound a key to WalkForward (Options' key mapping)
            map = PlayerController.FindKeyboardControllerMap(keyboard);
            map.CreateElementMap(Rewired.ReInput.mapping.GetAction("WalkForward").id, Rewired.Pole.Positive, Rewired.KeyboardKeyCode.None, Rewired.ModifierKeyFlags.None);
            PlayerController.CollectControllers();
            GM.Instance.Event(GameEventType.GAME, "Garage"); // to the garage and out again: walking anew, with the walk keys
            Steps(30);
            GM.Instance.Event(GameEventType.GAME, "Drive");
            Steps(30);
            Assert.Equal(PlayerController.State.WALK, GM.Instance.gameController.player.state);
            DriverAvatar avatar = GM.Instance.Player.Avatar;
            Animator body = Body(avatar);
            Steps(40, "Accelerate=1");
            Assert.Equal(0f, body.GetFloat("Speed"));
            Steps(40, "WalkForward=1", "TurnRight=1");
            Assert.Equal(avatar.avatarMale.walkSpeed, body.GetFloat("Speed"), 3);
            Assert.True(avatar.Direction > 0.9f);
            Steps(100, "WalkBack=1", "Run");
            Assert.Equal(-avatar.avatarMale.runSpeed, body.GetFloat("Speed"), 3);
        }
        finally
        {
            map.DeleteElementMapsWithAction(Rewired.ReInput.mapping.GetAction("WalkForward").id);
            typeof(PlayerController).GetField("walkBindingsAlreadySet", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            Leave();
        }
    }

    [Fact]
    public void PlayerSitsInHisCarToDriveAndGetsOutBesideItWhenHeLeavesTheRoad()
    {
        SaveProfile("Driver", 500, "Wanja_SE_4x4", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        try
        {
            LoadOnProfileScreen();
            Assert.Equal(PlayerController.State.DRIVE, GM.Instance.gameController.player.state);
            DriverAvatar avatar = GM.Instance.Player.Avatar;
            var car = GM.Instance.Player.car;
            Assert.Equal(DriverAvatarModes.DRIVE, avatar.Mode);
            Assert.Equal("DriversSeat_Target", avatar.transform.parent.parent.name);
            Assert.Same(avatar.DriverAnimator, car.carCockPitAnimator.Driver);
            Assert.False(Body(avatar).applyRootMotion);
            Assert.Null(avatar.character.GetComponent<Rigidbody>()); // seated: no physics of his own

            GM.Instance.Event(GameEventType.UI, "GoGarage", ""); // the freeride menu's Garage
            Steps(60);
            Assert.Equal(PlayerController.State.GARAGE, GM.Instance.gameController.player.state);
            Assert.Equal(DriverAvatarModes.LOCO, avatar.Mode);
            Assert.Null(car.carCockPitAnimator.Driver);
            Assert.Equal("Humans", avatar.transform.parent.parent.name);
            Assert.True(Body(avatar).applyRootMotion);
            Assert.False(GM.Instance.Player.VisibleAvatar); // the garage shows no walker
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void DriversLimbsFollowTheWheelGearsAndPedals()
    {
        SaveProfile("Driver", 500, "Wanja_SE_4x4", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        try
        {
            LoadOnProfileScreen();
            var car = GM.Instance.Player.car;
            CarCockPitAnimator cockpit = car.carCockPitAnimator;
            DriverAnimator driver = GM.Instance.Player.Avatar.DriverAnimator;
            string Goal(JALVIVIK.AvatarExtensions.Driving.IKAnimation.IKAnimator limb) => limb.Goal == null ? null : limb.Goal.parent.name + "/" + limb.Goal.name;

            string Limbs() => string.Join(" ", new[] { Goal(driver.LeftArm), Goal(driver.RightArm), Goal(driver.LeftLeg), Goal(driver.RightLeg) });

            Steps(60);
            Assert.Equal(SteeringModes.TwoHanded, cockpit.steeringWheelAnimator.SteeringMode);
            Assert.Equal("Grip/Offhand_Target Grip/SteeringHand_Target PeadalsCenter/LeftLegRest_Target Throttle/Foot_Target", Limbs());

            Steps(30, "Accelerate=1", "Steering=1"); // full lock: the palm turns the wheel, the other hand goes to the gear stick
            Assert.Equal(SteeringModes.PalmSteering, cockpit.steeringWheelAnimator.SteeringMode);
            Assert.Equal("DriversSeat/Shifter_Target SteeringWheel/Palm_Target PeadalsCenter/LeftLegRest_Target Throttle/Foot_Target", Limbs());

            Steps(60, "Brake=1", "Clutch=1", "Handbrake=1");
            Assert.Equal(SteeringModes.TwoHanded, cockpit.steeringWheelAnimator.SteeringMode); // the wheel straight again
            Assert.Equal("DriversSeat/HandBrake_Target Grip/SteeringHand_Target Clutch/Foot_Target Brake/Foot_Target", Limbs());

            Steps(1, "Clutch=1", "GearUp");
            Steps(5, "Clutch=1");
            Assert.True(car.shiftInProgress || car.Gear == 2);
            Assert.Equal("DriversSeat/Shifter_Target", Goal(driver.LeftArm));

        }
        finally
        {
            Leave();
        }
    }

    // What the walk animation's root motion does: the mechanic steps toward the node he heads for, facing it, and at his
    // goal turns as the goal faces. Returns the node he heads for.
    static Node RootMotion(MechanicAvatar mechanic)
    {
        Node next = Object.FindObjectsOfType<Node>().FirstOrDefault(n => n.next);
        if (next == null) return null;
        Transform body = mechanic.character.transform;
        Vector3 way = next.transform.position - body.position;
        way.y = 0f;
        if (way.magnitude > 0.3f)
        {
            body.rotation = Quaternion.LookRotation(way);
            body.position += way.normalized * Mathf.Min(0.1f, way.magnitude - 0.3f);
        }
        else if (next.target) body.rotation = next.transform.rotation;
        return next;
    }

    static MechanicAvatar Mechanic() => GameObject.Find("Game/Garage/Mechanic/Avatar").GetComponent<MechanicAvatar>();

    [Fact]
    public void MechanicWalksTheGaragesPathsToThePartHeFixesWorksOnItAndWalksOn()
    {
        SaveProfile("Owner", 500, "Wanja_SE_4x4", new[] { "ArriveMission", "MotelMission" });
        try
        {
            LoadOnProfileScreen();
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            MechanicAvatar mechanic = Mechanic();
            Animator body = Body(mechanic);
            Steps(1);
            Assert.Equal(GameObject.Find("Nodes/Tools").transform.position, mechanic.character.transform.position);

            var way = new List<string>();
            void Walk(string goal)
            {
                Transform spot = Object.FindObjectsOfType<Node>().First(n => n.name == goal).transform;
                for (int i = 0; i < 1000 && mechanic.character.transform.position != spot.position; i++)
                {
                    Vector3 at = mechanic.character.transform.position;
                    Node next = RootMotion(mechanic);
                    if (next != null && next.transform.position != at && (way.Count == 0 || way[way.Count - 1] != next.name)) way.Add(next.name);
                    Steps(1);
                }
            }
            Walk("Door"); // the first job: the door, round the car's rear corner
            Assert.Equal(new[] { "FrontLeft", "RearLeft", "Door" }, way);
            Assert.True(body.GetFloat("Speed") >= 0f);
            way.Clear();
            Walk("RRWheel"); // then the right rear wheel, from the door by the rear right corner
            Assert.Equal(new[] { "RearRight", "RRWheel" }, way);
            Assert.Equal(GameObject.Find("FixingNodes/RRWheel").transform.position, mechanic.character.transform.position);
            Steps(2);
            Assert.Equal((int)MechanicAnimator.AnimType.RRWheel, body.GetInteger("AnimType"));
            Assert.False(body.GetBool("Idle"));

            Steps(8 * 50);
            Assert.Equal(MechanicAvatar.Modes.MECHANIC, mechanic.Mode); // still at work
            Steps(2 * 50);
            Assert.True(mechanic.mechanicMale.Idle);
            Assert.Equal(MechanicAvatar.Modes.LOCO, mechanic.Mode); // done: on his way back to the tools
            Assert.True(GameObject.Find("Nodes/RearRight").GetComponent<Node>().next);
        }
        finally
        {
            Leave();
        }
    }
}
