/*
 * Tests for the CPSlider and CPToggle wrappers. Bind puts a new child component into a private
 * field of the wrapper by reflection. Select marks an object selected in the current EventSystem,
 * creating one if there is none.
 */
using System.Reflection;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UiHelperTests
{
    static T Bind<T>(string field, Component target) where T : Component
    {
        var part = new GameObject(field).AddComponent<T>();
        part.transform.SetParent(target.transform);
        // The name must match a non-public instance field, otherwise GetField returns null and
        // SetValue throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, part);
        return part;
    }

    static void Select(GameObject go)
    {
        var events = EventSystem.current ?? new GameObject("EventSystem").AddComponent<EventSystem>();
        events.SetSelectedGameObject(go);
    }

    [Fact]
    public void SliderMovesOnlyWhileSelected()
    {
        var cp = new GameObject("Volume").AddComponent<CPSlider>();
        var slider = Bind<Slider>("slider", cp);
        slider.minValue = 0f;
        slider.maxValue = 1f;
        slider.value = 0.5f;
        var right = new AxisEventData(null) { moveDir = MoveDirection.Right };

        cp.OnMove(right);
        Assert.Equal(0.5f, cp.value);

        Select(cp.gameObject);
        cp.OnMove(right);
        // Once selected, a right move adds 0.5 × fixedDeltaTime and a left move takes it off
        // again.
        Assert.Equal(0.5f + 0.5f * Time.fixedDeltaTime, cp.value, 5);
        cp.OnMove(new AxisEventData(null) { moveDir = MoveDirection.Left });
        Assert.Equal(0.5f, cp.value, 5);
    }

    [Fact]
    public void ToggleFlipsOnSubmitUnlessNotInteractable()
    {
        var cp = new GameObject("Mute").AddComponent<CPToggle>();
        Bind<Toggle>("toggle", cp);

        cp.Value = false;
        cp.OnSubmit(null);
        Assert.True(cp.Value);
        cp.OnSubmit(null);
        Assert.False(cp.Value);

        cp.interactable = false;
        // With interactable false, submitting leaves the value as it was.
        cp.OnSubmit(null);
        Assert.False(cp.Value);
    }
}
