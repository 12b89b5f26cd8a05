/*
 * Checks three helpers: taking the last part of a dotted or slashed name, telling finite floats
 * from NaN and infinities, and a component that turns off its own game object.
 */
using JALVIVIK.MaterialGraph;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

public class UtilityTests
{
    [Fact]
    public void LastPartIsWhatFollowsTheLastSeparator()
    {
        Assert.Equal("Node", "JALVIVIK.MaterialGraph.Node".GetLastPart());
        // A name without the separator comes back whole.
        Assert.Equal("Node", "Node".GetLastPart());
        Assert.Equal("rust.png", "Textures/Car/rust.png".GetLastPart('/'));
    }

    [Fact]
    public void OnlyFiniteNumbersHaveAValue()
    {
        Assert.True(1.5f.HasValue());
        Assert.False(float.NaN.HasValue());
        Assert.False(float.PositiveInfinity.HasValue());
        Assert.False(float.NegativeInfinity.HasValue());
    }

    [Fact]
    public void EditorOnlyObjectsSwitchThemselvesOff()
    {
        var helper = new GameObject("Gizmo");
        helper.AddComponent<DisableInBuild>();
        // No frame runs between adding the component and this check.
        Assert.False(helper.activeSelf);
        Object.Destroy(helper);
    }
}
