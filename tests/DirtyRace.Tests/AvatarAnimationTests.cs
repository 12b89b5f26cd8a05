/*
 * Tests the avatar animators on their own, away from the game. Each test builds a bare GameObject
 * with an Animator and binds a locomotion, mechanic, supporter or upper-body animator to it. It
 * then sets the animator's properties and advances the player loop with PlayerLoop.Frame, and the
 * assertions read the Animator's parameters. A value set between frames is expected in the
 * Animator only after the next Frame, so each test keeps the order set, frame, assert. Tests that
 * make objects destroy them at the end so they do not linger into later tests.
 */
using System.Reflection;
using JALVIVIK.Avatar;
using JALVIVIK.Avatar.Animation;
using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation;
using UnityEngine;
using Xunit;

public class AvatarAnimationTests
{
    /// <summary>
    /// Makes a named GameObject that holds only an Animator; callers add the component under test
    /// and bind it to this Animator.
    /// </summary>
    static (GameObject go, Animator anim) Body(string name)
    {
        var go = new GameObject(name);
        return (go, go.AddComponent<Animator>());
    }

    /// <summary>
    /// Its FixedUpdate does nothing and it reports every input axis as available, so only the
    /// avatar's type switching is at work in the test.
    /// </summary>
    class Walker : CPAvatar
    {
        protected override void FixedUpdate() { }
        protected override bool AllAxisAvailable(string name) => true;
    }

    [Fact]
    public void AvatarDrivesItsCharacterWithTheAnimatorOfItsType()
    {
        var (character, anim) = Body("Character");
        var go = new GameObject("Avatar");
        // The avatar is added while inactive so that character and animType are set before
        // activation; the assertions expect the female animator already bound and enabled once
        // SetActive(true) runs.
        go.SetActive(false);
        var avatar = go.AddComponent<Walker>();
        avatar.character = character;
        avatar.animType = CPAvatar.AnimType.FEMALE;
        go.SetActive(true);

        Assert.True(avatar.avatarFemale.enabled);
        Assert.False(avatar.avatarMale.enabled);
        Assert.Same(anim, avatar.avatarFemale.animator);
        Assert.Same(avatar.avatarFemale.controller, anim.runtimeAnimatorController);
        Assert.NotNull(anim.runtimeAnimatorController);

        // SetType on a live avatar is expected to hand the same Animator over to the male animator
        // and swap its controller in.
        avatar.SetType(CPAvatar.AnimType.MALE);
        Assert.True(avatar.avatarMale.enabled);
        Assert.False(avatar.avatarFemale.enabled);
        Assert.Same(avatar.avatarMale.controller, anim.runtimeAnimatorController);

        // Deactivating the avatar is expected to deactivate its character as well, and
        // reactivating it to bring the character back.
        go.SetActive(false);
        Assert.False(character.activeSelf);
        go.SetActive(true);
        Assert.True(character.activeSelf);
        Object.Destroy(go);
        Object.Destroy(character);
    }

    [Fact]
    public void WalkInputRampsUpAndReachesTheAnimator()
    {
        var (go, anim) = Body("Walker");
        var loco = go.AddComponent<AvatarMaleAnimator>();
        loco.BindAnimator(anim);

        // Two inputs of 1 accumulate: each call is expected to raise Speed by speedSensitivity, so
        // after two calls it is 2 × speedSensitivity rather than 1.
        loco.SetFloat("Speed", 1f);
        loco.SetFloat("Speed", 1f);
        Assert.Equal(2f * loco.speedSensitivity, loco.Speed, 5);
        // Only the frame copies Speed into the Animator, and a non-zero speed leaves Idle false.
        PlayerLoop.Frame(0.02f);
        Assert.Equal(loco.Speed, anim.GetFloat("Speed"));
        Assert.False(anim.GetBool("Idle"));

        // Stop zeroes Speed at once; after Reset, the next frame is expected to set Idle and leave
        // the Animator's Stop false.
        loco.SetBool("Stop", true);
        Assert.Equal(0f, loco.Speed);
        loco.Reset();
        PlayerLoop.Frame(0.02f);
        Assert.True(anim.GetBool("Idle"));
        Assert.False(anim.GetBool("Stop"));
        Object.Destroy(go);
    }

    [Fact]
    public void TurningBackFlagsADirectionSwitchForOneFrame()
    {
        var (go, anim) = Body("Walker");
        var loco = go.AddComponent<AvatarMaleAnimator>();
        loco.BindAnimator(anim);

        // Five calls with 1 turn fully one way; there is no reversal, so no Switch.
        for (int i = 0; i < 5; i++) loco.Direction = 1f;
        PlayerLoop.Frame(0.02f);
        Assert.False(anim.GetBool("Switch"));

        // Three calls of -1 only bring the direction down to 0.2, so each call moves it by a step
        // rather than setting it. The turn is flagged as Switch on the next frame and cleared on
        // the one after.
        for (int i = 0; i < 3; i++) loco.Direction = -1f;
        Assert.Equal(0.2f, loco.Direction, 4);
        PlayerLoop.Frame(0.02f);
        Assert.True(anim.GetBool("Switch"));
        PlayerLoop.Frame(0.02f);
        Assert.False(anim.GetBool("Switch"));
        Object.Destroy(go);
    }

    [Fact]
    public void MechanicPlaysTheJobItIsGivenUntilIdle()
    {
        var (go, anim) = Body("Mechanic");
        var mechanic = go.AddComponent<MechanicMaleAnimator>();
        mechanic.BindAnimator(anim);
        // A first frame lets the animator's initial update run before any job is given.
        PlayerLoop.Frame(0.02f);

        // GetAnimType maps a job name to the enum, and the frame writes it as the integer AnimType
        // parameter.
        mechanic.Anim = mechanic.GetAnimType("Exhaust");
        PlayerLoop.Frame(0.02f);
        Assert.Equal((int)MechanicAnimator.AnimType.Exhaust, anim.GetInteger("AnimType"));
        Assert.False(anim.GetBool("Idle"));

        // Setting Idle is expected to turn the job back to AnimType.Idle too.
        mechanic.Idle = true;
        PlayerLoop.Frame(0.02f);
        Assert.Equal((int)MechanicAnimator.AnimType.Idle, anim.GetInteger("AnimType"));
        Assert.True(anim.GetBool("Idle"));

        // SetInt on AnimType writes through to the Anim property; an unknown name such as Dance
        // maps to None.
        mechanic.SetInt("AnimType", (int)MechanicAnimator.AnimType.Lift);
        Assert.Equal(MechanicAnimator.AnimType.Lift, mechanic.Anim);
        Assert.Equal(MechanicAnimator.AnimType.None, mechanic.GetAnimType("Dance"));
        Object.Destroy(go);
    }

    /// <summary>
    /// The SupporterAI sits on the animator's own object; its state and animation type are what the
    /// animator is expected to act on.
    /// </summary>
    static (Animator anim, SupporterAnimator supporter) Fan(SupporterAI.State state, SupporterAI.AnimType type)
    {
        var (go, anim) = Body("Fan");
        var supporter = go.AddComponent<SupporterAnimator>();
        supporter.BindAnimator(anim);
        var ai = go.AddComponent<SupporterAI>();
        ai.state = state;
        ai.animType = type;
        return (anim, supporter);
    }

    [Fact]
    public void SupporterStartsItsGivenAnimationAfterARandomDelay()
    {
        // A sitting dancer: half a second in, the random delay is still running and the fan does
        // not stand.
        var (anim, _) = Fan(SupporterAI.State.sit, SupporterAI.AnimType.dancing);
        PlayerLoop.Frame(0.5f);
        Assert.True(anim.GetBool("Delay"));
        Assert.False(anim.GetBool("Stand"));

        for (int i = 0; i < 30; i++) PlayerLoop.Frame(0.3f); // past the longest delay (8 s)
        Assert.False(anim.GetBool("Delay"));
        Assert.Equal((int)SupporterAI.AnimType.dancing, anim.GetInteger("Type"));
        Object.Destroy(anim.gameObject);
    }

    [Fact]
    public void IKGoalPicksItsBoneAndHint()
    {
        // The goal alone decides the bone and the hint; setting LimbType derives both again, e.g.
        // RightHand gives the RightHand bone and the RightElbow hint.
        var ik = new IKAnimatorInfo(AvatarIKGoal.LeftFoot, 1f, 1f, 0.1f, 0.2f, 5f, 10f);
        Assert.Equal(HumanBodyBones.LeftFoot, ik.IKBoneType);
        Assert.Equal(AvatarIKHint.LeftKnee, ik.HintType);

        ik.LimbType = AvatarIKGoal.RightHand;
        Assert.Equal(HumanBodyBones.RightHand, ik.IKBoneType);
        Assert.Equal(AvatarIKHint.RightElbow, ik.HintType);
    }

    [Fact]
    public void DriverHunchesUnderALowRoof()
    {
        var (go, anim) = Body("Driver");
        // Arm bones on one line at x 0, 0.3 and 0.55: the expected ArmLength of 0.55 is the upper
        // arm to hand span, 0.3 + 0.25.
        foreach (var (bone, x) in new[] { ("LeftUpperArm", 0f), ("LeftLowerArm", 0.3f), ("LeftHand", 0.55f) })
        {
            var t = new GameObject(bone).transform;
            t.SetParent(go.transform);
            t.position = new Vector3(x, 1.4f, 0f);
        }
        var upper = new UpperBodyAnimator();
        upper.Start(anim);
        Assert.Equal(0.55f, upper.ArmLength, 4);

        // The roof height is taken against 1.8 × humanScale × 0.45. A roof 0.1 under it gives
        // HunchedBack 0.1 / (0.225 × humanScale), and the value is clamped to 0..1: a metre too
        // low gives 1, and room above gives 0.
        float torso = 1.8f * anim.humanScale * 0.45f;
        upper.ConfinedSpace = torso - 0.1f;
        Assert.Equal(0.1f / (0.225f * anim.humanScale), anim.GetFloat("HunchedBack"), 3);
        upper.ConfinedSpace = torso - 1f;
        Assert.Equal(1f, anim.GetFloat("HunchedBack"));
        upper.ConfinedSpace = torso + 1f;
        Assert.Equal(0f, anim.GetFloat("HunchedBack"));
        Object.Destroy(go);
    }
}
