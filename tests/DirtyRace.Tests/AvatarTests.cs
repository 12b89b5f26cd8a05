/*
 * Tests the avatars of the running Redland game. Each test saves a profile with SaveProfile, loads
 * it with LoadOnProfileScreen and always calls Leave in finally, so the next test starts again
 * from the profile screen. Input goes through Steps, which runs frames of 0.02 s with the given
 * actions held, so 50 steps make one second and waits are counted in steps. The tests cover the
 * player walking, running and driving, the driver's IK goals, the mechanic's garage route and
 * work, the track's supporters, and the figure chosen by gender. Where the mechanic must actually
 * arrive somewhere, RootMotion moves his body as the walk animation's root motion would.
 */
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
    static void Steps(int count, params string[] held) => VehicleTests.Input(count, 0.02f, held);

    /// <summary>
    /// The Animator sits on the avatar's character object, not on the avatar; the tests read the
    /// animation parameters from it.
    /// </summary>
    static Animator Body(LocoAvatar avatar) => avatar.character.GetComponent<Animator>();

    [Fact]
    public void PlayerWithoutACarWalksTurnsAndRunsInRedland()
    {
        // The given missions are completed and there is no car, which the test expects to leave
        // the player in WALK state.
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
            // After 40 steps (0.8 s) on the pedal the speed has ramped fully to walkSpeed; without
            // the Run action Run stays off.
            Assert.Equal(avatar.avatarMale.walkSpeed, body.GetFloat("Speed"), 3);
            Assert.False(body.GetBool("Run"));
            Assert.False(body.GetBool("Idle"));

            // Run with steering held left: the speed rises to runSpeed and the direction is
            // expected near full left, below -0.9.
            Steps(40, "Accelerate=1", "Run", "Steering=-1");
            Assert.Equal(avatar.avatarMale.runSpeed, body.GetFloat("Speed"), 3);
            Assert.True(body.GetBool("Run"));
            Assert.True(avatar.Direction < -0.9f);

            // With nothing held for 80 steps (1.6 s) the speed falls to exactly 0 and Idle comes
            // on.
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
        // Looked up before the try so that finally always has a map to clean, and looked up again
        // after loading; the map from after loading is the one finally cleans.
        var map = PlayerController.FindKeyboardControllerMap(keyboard);
        try
        {
            LoadOnProfileScreen();
            // the player has bound a key to WalkForward (Options' key mapping)
            map = PlayerController.FindKeyboardControllerMap(keyboard);
            // A WalkForward element on the positive pole with no key is enough for the binding to
            // exist.
            map.CreateElementMap(Rewired.ReInput.mapping.GetAction("WalkForward").id, Rewired.Pole.Positive, Rewired.KeyboardKeyCode.None, Rewired.ModifierKeyFlags.None);
            // CollectControllers runs again so the player's controllers take in the changed map
            // before the garage round trip.
            PlayerController.CollectControllers();
            GM.Instance.Event(GameEventType.GAME, "Garage"); // to the garage and out again: walking anew, with the walk keys
            Steps(30);
            GM.Instance.Event(GameEventType.GAME, "Drive");
            Steps(30);
            Assert.Equal(PlayerController.State.WALK, GM.Instance.gameController.player.state);
            DriverAvatar avatar = GM.Instance.Player.Avatar;
            Animator body = Body(avatar);
            // With a walk binding present the pedal no longer walks him, so the speed stays 0.
            Steps(40, "Accelerate=1");
            Assert.Equal(0f, body.GetFloat("Speed"));
            // WalkForward with TurnRight reaches walkSpeed and turns the direction past 0.9 to the
            // right.
            Steps(40, "WalkForward=1", "TurnRight=1");
            Assert.Equal(avatar.avatarMale.walkSpeed, body.GetFloat("Speed"), 3);
            Assert.True(avatar.Direction > 0.9f);
            // WalkBack with Run gives the negative run speed, running backwards; 100 steps allow
            // for turning round from forward.
            Steps(100, "WalkBack=1", "Run");
            Assert.Equal(-avatar.avatarMale.runSpeed, body.GetFloat("Speed"), 3);
        }
        finally
        {
            map.DeleteElementMapsWithAction(Rewired.ReInput.mapping.GetAction("WalkForward").id);
            // Along with the mapping, the private static walkBindingsAlreadySet is reset by
            // reflection, so the next load does not carry this test's walk setup.
            typeof(PlayerController).GetField("walkBindingsAlreadySet", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            Leave();
        }
    }

    [Fact]
    public void PlayerSitsInHisCarToDriveAndGetsOutBesideItWhenHeLeavesTheRoad()
    {
        // Owning a car with these missions done starts the load in DRIVE.
        SaveProfile("Driver", 500, "Wanja_SE_4x4", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        try
        {
            LoadOnProfileScreen();
            Assert.Equal(PlayerController.State.DRIVE, GM.Instance.gameController.player.state);
            DriverAvatar avatar = GM.Instance.Player.Avatar;
            var car = GM.Instance.Player.car;
            Assert.Equal(DriverAvatarModes.DRIVE, avatar.Mode);
            // Seated, the avatar hangs two levels below the car's DriversSeat_Target, and the
            // cockpit animator holds his DriverAnimator.
            Assert.Equal("DriversSeat_Target", avatar.transform.parent.parent.name);
            Assert.Same(avatar.DriverAnimator, car.carCockPitAnimator.Driver);
            // Root motion is off while seated, so the seat and not the animation places him.
            Assert.False(Body(avatar).applyRootMotion);
            Assert.Null(avatar.character.GetComponent<Rigidbody>()); // seated: no physics of his own

            GM.Instance.Event(GameEventType.UI, "GoGarage", ""); // the freeride menu's Garage
            // 60 steps (1.2 s) let the switch to the garage finish.
            Steps(60);
            Assert.Equal(PlayerController.State.GARAGE, GM.Instance.gameController.player.state);
            Assert.Equal(DriverAvatarModes.LOCO, avatar.Mode);
            // Out of the car, the cockpit has no driver, he is moved under Humans, and root motion
            // is on again.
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
            // Goal names a limb's IK target as parent/target, or null when the limb has none;
            // Limbs joins all four goals so that one string comparison checks the whole pose.
            string Goal(JALVIVIK.AvatarExtensions.Driving.IKAnimation.IKAnimator limb) => limb.Goal == null ? null : limb.Goal.parent.name + "/" + limb.Goal.name;

            string Limbs() => string.Join(" ", new[] { Goal(driver.LeftArm), Goal(driver.RightArm), Goal(driver.LeftLeg), Goal(driver.RightLeg) });

            // At rest: both hands on the grip, the left foot on its rest, and the right foot on
            // the throttle.
            Steps(60);
            Assert.Equal(SteeringModes.TwoHanded, cockpit.steeringWheelAnimator.SteeringMode);
            Assert.Equal("Grip/Offhand_Target Grip/SteeringHand_Target PeadalsCenter/LeftLegRest_Target Throttle/Foot_Target", Limbs());

            Steps(30, "Accelerate=1", "Steering=1"); // full lock: the palm turns the wheel, the other hand goes to the gear stick
            Assert.Equal(SteeringModes.PalmSteering, cockpit.steeringWheelAnimator.SteeringMode);
            Assert.Equal("DriversSeat/Shifter_Target SteeringWheel/Palm_Target PeadalsCenter/LeftLegRest_Target Throttle/Foot_Target", Limbs());

            // Brake, clutch and handbrake held: the left hand on the handbrake, the left foot on
            // the clutch, and the right foot on the brake.
            Steps(60, "Brake=1", "Clutch=1", "Handbrake=1");
            Assert.Equal(SteeringModes.TwoHanded, cockpit.steeringWheelAnimator.SteeringMode); // the wheel straight again
            Assert.Equal("DriversSeat/HandBrake_Target Grip/SteeringHand_Target Clutch/Foot_Target Brake/Foot_Target", Limbs());

            // GearUp with the clutch held; five steps later the left hand is on the shifter and
            // the car is either mid-shift or in second gear.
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
        // The first Node whose next is set is taken as the one he heads for; with none set he does
        // not move and null is returned.
        Node next = Object.FindObjectsOfType<Node>().FirstOrDefault(n => n.next);
        if (next == null) return null;
        Transform body = mechanic.character.transform;
        Vector3 way = next.transform.position - body.position;
        // Only the level distance counts, so a height difference between nodes neither stops nor
        // tilts him.
        way.y = 0f;
        if (way.magnitude > 0.3f)
        {
            body.rotation = Quaternion.LookRotation(way);
            // Each call moves him at most 0.1 and never nearer than 0.3 to the node; e.g. at 0.35
            // away he moves 0.05. The tests expect the game to place him exactly on the node from
            // there.
            body.position += way.normalized * Mathf.Min(0.1f, way.magnitude - 0.3f);
        }
        else if (next.target) body.rotation = next.transform.rotation;
        return next;
    }

    /// <summary>
    /// Finds the garage's mechanic avatar by its scene path.
    /// </summary>
    static MechanicAvatar Mechanic() => GameObject.Find("Game/Garage/Mechanic/Avatar").GetComponent<MechanicAvatar>();

    [Fact]
    public void MechanicWalksTheGaragesPathsToThePartHeFixesWorksOnItAndWalksOn()
    {
        // A car, but the race mission not done: the load starts in the garage.
        SaveProfile("Owner", 500, "Wanja_SE_4x4", new[] { "ArriveMission", "MotelMission" });
        try
        {
            LoadOnProfileScreen();
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            MechanicAvatar mechanic = Mechanic();
            Animator body = Body(mechanic);
            Steps(1);
            // After one step he stands exactly on the Tools node.
            Assert.Equal(GameObject.Find("Nodes/Tools").transform.position, mechanic.character.transform.position);

            var way = new List<string>();
            void Walk(string goal)
            {
                Transform spot = Object.FindObjectsOfType<Node>().First(n => n.name == goal).transform;
                // Runs up to 1000 steps, until he stands on the goal. Each step records the node
                // he heads for, skipping a repeat and a node he already stands on, so way holds
                // the route in order.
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
            // Two steps let the job's animation reach the Animator.
            Steps(2);
            Assert.Equal((int)MechanicAnimator.AnimType.RRWheel, body.GetInteger("AnimType"));
            Assert.False(body.GetBool("Idle"));

            // He is still working after 8 s (400 steps); 2 s more and he is idle, back in LOCO,
            // with his way back starting at RearRight.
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

    [Fact]
    public void SupportersByTheTrackStandOrSitAndCheerOnceTheRaceModeIsOn()
    {
        SaveProfile("Racer", 500, "Wanja_SE_4x4", new[] { "ArriveMission", "MotelMission", "FirstRaceMission" });
        try
        {
            LoadOnProfileScreen();
            // Inactive children are included, since the fans are inactive outside a race.
            SupporterAvatar[] fans = GM.Instance.gameController.raceMode.GetComponentsInChildren<SupporterAvatar>(true);
            Assert.Equal(4, fans.Length);
            Assert.All(fans, fan => Assert.False(fan.isActiveAndEnabled)); // no race: nobody by the track

            GM.Instance.Event(GameEventType.GAME, "Race", "Redland"); // to the backyard track
            Steps(30);
            Assert.Equal(GameController.Mode.RACE, GM.Instance.gameController.ActiveMode);
            Assert.All(fans, fan => Assert.True(fan.isActiveAndEnabled));
            Assert.All(fans, fan => Assert.True(Body(fan).GetBool("Delay")));
            // The first two fans stand and the last two sit.
            Assert.Equal(new[] { true, true, false, false }, fans.Select(fan => Body(fan).GetBool("Stand")));

            Steps(8 * 50 + 10); // past the longest delay
            Assert.All(fans, fan => Assert.False(Body(fan).GetBool("Delay")));
            // Every fan after the first waves, while the first fan's Type is random.
            Assert.All(fans.Skip(1), fan => Assert.Equal((int)SupporterAI.AnimType.wawing, Body(fan).GetInteger("Type")));
            Assert.InRange(Body(fans[0]).GetInteger("Type"), 0, 4); // a random cheer
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void TheProfilesFigureIsShownAndUsedAndTheMechanicTalksWhenClicked()
    {
        // a profile whose player picked the female figure on the profile card (saved as RedlandTests.SaveProfile does)
        Profile profile = Profile.Instance;
        // Saves profile 3 as a female player with the car and two missions done. It then sets the
        // live state back to male, no balance, no car and no missions, so the assertions can pass
        // only if loading restores what was saved.
        profile.EnableSave = true;
        profile.IsProfileExists(3);
        profile.CreateProfile(3);
        profile.Name = "Ruby";
        Profile.gender = Gender.Female;
        GM.Instance.Player.SetActiveCar("Wanja_SE_4x4");
        MissionControl.Instance.completedMissions.Clear();
        foreach (string mission in new[] { "ArriveMission", "MotelMission" }) MissionControl.Instance.completedMissions[mission] = new Mission.SaveData();
        profile.Save();
        (Profile.gender, Profile.balance) = (Gender.Male, 0);
        GM.Instance.Player.RemoveCar("");
        MissionControl.Instance.completedMissions.Clear();
        try
        {
            LoadOnProfileScreen();
            Assert.Equal(Gender.Female, Profile.gender);
            SelectAvatar figure = Object.FindObjectOfType<SelectAvatar>();
            Assert.True(figure.femaleAvatar.activeSelf);
            Assert.False(figure.maleAvatar.activeSelf);
            LocoAvatar shown = figure.femaleAvatar.GetComponentInChildren<LocoAvatar>();
            Assert.False(shown.isProcessInput); // a figure that stands: no input moves it
            Assert.Equal(CPAvatar.AnimType.FEMALE, shown.animType);

            DriverAvatar player = GM.Instance.Player.Avatar; // the player's own avatar is the one of her gender too
            Assert.Equal(CPAvatar.AnimType.FEMALE, player.animType);
            // The player's avatar hangs under a clone of the female player object.
            Assert.Equal("PlayerFemale(Clone)", player.transform.parent.name);

            // the mechanic is clicked (the engine's mouse messages on his collider): he talks
            ActivateAvatar click = Mechanic().GetComponent<ActivateAvatar>();
            // OnMouseDown and OnMouseUp are private, so they are invoked by reflection in the
            // order a click sends them.
            foreach (string message in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(ActivateAvatar).GetMethod(message, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(click, null);
            Steps(5);
            DialogManager dialogs = Object.FindObjectOfType<DialogManager>();
            // The two texts are joined, and the test expects exactly one of the two lines from
            // whichever of the two boxes shows it.
            Assert.Contains(dialogs.dialogBox.msgText.text + dialogs.speechBubble.messageText.text,
                new[] { "A customer brought a car in. Want the job?", "No jobs now, finish what you're on first." }); // no job while a mission is on

            Assert.True(click.GetComponent<CapsuleCollider>().enabled);
            // The collider is off while the lift moves up and on again once it is down.
            GM.Instance.Event(GameEventType.UI, "carlift_moving_up", "");
            Assert.False(click.GetComponent<CapsuleCollider>().enabled); // the car lift's way: he cannot be clicked
            GM.Instance.Event(GameEventType.UI, "carlift_position_down", "");
            Assert.True(click.GetComponent<CapsuleCollider>().enabled);
        }
        finally
        {
            Leave();
            Profile.gender = Gender.Male;
        }
    }

    [Fact]
    public void PathfindingTakesTheShortestWayJoinsTheCarsSpotsAndFindsNoWayToAnUnreachableNode()
    {
        // Bare roots under the names the pathfinding uses: walkable nodes, their edges, a root for
        // edges made at run time, and FixingNodes, which is not passed in and which ConnectCar
        // reaches on its own.
        GameObject nodes = new GameObject("Nodes"), edges = new GameObject("Edges"), temp = new GameObject("Temp"), fixing = new GameObject("FixingNodes");
        Node Spot(string name, GameObject parent, float x, float z, string connection = null)
        {
            Node node = new GameObject(name).AddComponent<Node>();
            node.transform.SetParent(parent.transform);
            node.transform.position = new Vector3(x, 0f, z);
            node.connection = connection;
            return node;
        }
        // A is at the origin and B is 10 ahead; C at x 3 and D at x 10 are detours, and Lone has
        // no edge.
        Node a = Spot("A", nodes, 0, 0), b = Spot("B", nodes, 0, 10), c = Spot("C", nodes, 3, 5), d = Spot("D", nodes, 10, 5), lone = Spot("Lone", nodes, 20, 20);
        foreach ((Node first, Node second) in new[] { (a, b), (a, c), (c, b), (a, d), (d, b) })
        {
            Edge edge = new GameObject(first.name + second.name).AddComponent<Edge>();
            edge.transform.SetParent(edges.transform);
            (edge.first, edge.second) = (first, second);
        }
        try
        {
            var paths = new Pathfinding(nodes, edges, temp);
            Assert.False(paths.carConnected); // no car spot joins the garage yet
            // Straight from A to B is 10; via C it is about 5.83 + 5.83 = 11.7 and via D about
            // 11.18 + 11.18 = 22.4, so the direct edge wins.
            paths.Astar(a, b);
            Assert.Equal(new[] { a, b }, paths.stack.ToArray()); // straight on, not round C or D

            // Wheel names C as its connection, while Roof names a node that does not exist.
            Spot("Wheel", fixing, 4, 6, "C");
            Spot("Roof", fixing, 5, 5, "Nowhere");
            paths.ConnectCar();
            Assert.True(paths.carConnected);
            Assert.Single(temp.GetComponentsInChildren<Edge>()); // the wheel joins C; the roof names no node
            paths.Astar(b, fixing.transform.Find("Wheel").GetComponent<Node>());
            // From B to Wheel the route runs through C, the only node Wheel is joined to.
            Assert.Equal(new[] { "B", "C", "Wheel" }, paths.stack.Select(n => n.name));

            // An unreachable goal leaves the stack empty rather than holding a partial route.
            paths.Astar(a, lone);
            Assert.Empty(paths.stack);
            paths.Astar(a, fixing.transform.Find("Roof").GetComponent<Node>());
            Assert.Empty(paths.stack);
        }
        finally
        {
            foreach (GameObject root in new[] { nodes, edges, temp, fixing }) Object.Destroy(root);
            // Object.Destroy takes effect at the end of a frame, so one step clears these objects
            // before the next test.
            Steps(1);
        }
    }

    [Fact]
    public void MechanicSentToASpotTheGarageLacksWorksWhereHeStands()
    {
        SaveProfile("Owner", 500, "Wanja_SE_4x4", new[] { "ArriveMission", "MotelMission" });
        try
        {
            LoadOnProfileScreen();
            Object.Destroy(GameObject.Find("FixingNodes/RRWheel")); // the car has no right rear wheel spot
            MechanicAvatar mechanic = Mechanic();
            Transform door = GameObject.Find("Nodes/Door").transform;
            // Moves him as root motion would until he switches to MECHANIC mode, capped at 1000
            // steps.
            for (int i = 0; i < 1000 && mechanic.Mode != MechanicAvatar.Modes.MECHANIC; i++)
            {
                RootMotion(mechanic);
                Steps(1);
            }
            Assert.Equal(door.position, mechanic.character.transform.position); // he stays at the door
            Steps(2);
            Assert.Equal((int)MechanicAnimator.AnimType.RRWheel, Body(mechanic).GetInteger("AnimType")); // and works there
        }
        finally
        {
            Leave();
        }
    }
}
