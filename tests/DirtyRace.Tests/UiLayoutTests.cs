/*
 * Tests for three layout behaviours, each advanced with PlayerLoop.Frame. ScrollToSelected scrolls
 * a list toward the selected item, GiftScroll glides a too-wide row to its end, and
 * WidemonitorSupport chooses how a CanvasScaler matches the screen. Rect builds sized
 * RectTransforms placed by local y under a parent.
 */
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UiLayoutTests
{
    static RectTransform Rect(string name, Vector2 size, Transform parent = null, float y = 0f)
    {
        var go = new GameObject(name);
        var rect = go.AddComponent<RectTransform>();
        rect.sizeDelta = size;
        rect.SetParent(parent);
        // Set after SetParent, so the y offset is relative to the parent.
        rect.localPosition = new Vector3(0f, y, 0f);
        return rect;
    }

    static EventSystem Events() => EventSystem.current ?? new GameObject("EventSystem").AddComponent<EventSystem>();

    [Fact]
    public void ListScrollsTowardTheSelectedItem()
    {
        var view = Rect("List", new Vector2(100f, 100f));
        var content = Rect("Content", new Vector2(100f, 400f), view);
        var below = Rect("Below", new Vector2(100f, 20f), content, -120f);
        var above = Rect("Above", new Vector2(100f, 20f), content, 120f);
        view.gameObject.AddComponent<ScrollToSelected>();
        view.GetComponent<ScrollRect>().content = content;
        // One frame's scroll step. The item below at y -120 lies outside the 100-high view, so
        // content moves up by step, and the item above moves it down by the same amount.
        float step = 80f * Time.fixedDeltaTime * 3f;

        Events().SetSelectedGameObject(below.gameObject);
        PlayerLoop.Frame(0.02f);
        Assert.Equal(step, content.anchoredPosition.y, 3);

        content.anchoredPosition = Vector2.zero;
        Events().SetSelectedGameObject(above.gameObject);
        PlayerLoop.Frame(0.02f);
        Assert.Equal(-step, content.anchoredPosition.y, 3);

        // An item in view, or one outside the list, leaves the list where it is.
        var visible = Rect("Visible", new Vector2(100f, 20f), content, 10f);
        // Has no parent, so it is not inside the list at all.
        var foreign = Rect("Foreign", new Vector2(100f, 20f), null, -300f);
        foreach (var selected in new[] { visible, foreign })
        {
            content.anchoredPosition = Vector2.zero;
            Events().SetSelectedGameObject(selected.gameObject);
            PlayerLoop.Frame(0.02f);
            Assert.Equal(Vector2.zero, content.anchoredPosition);
        }
        // The selection is cleared before the foreign item and the list are destroyed.
        Events().SetSelectedGameObject(null);
        Object.Destroy(foreign.gameObject);
        Object.Destroy(view.gameObject);
    }

    [Fact]
    public void GiftRowGlidesToItsEndOnlyWhenTooWide()
    {
        var view = Rect("Gifts", new Vector2(200f, 50f));
        var content = Rect("Content", new Vector2(600f, 50f), view);
        view.gameObject.SetActive(false);
        view.gameObject.AddComponent<GiftScroll>();
        view.GetComponent<ScrollRect>().content = content;
        view.gameObject.SetActive(true);
        // The row's end target is -500, and each frame closes a fraction fixedDeltaTime (k) of the
        // remaining gap. The first frame reaches -500k, and the second adds (-500 + 500k)·k.
        float target = 100f - 600f, k = Time.fixedDeltaTime;

        PlayerLoop.Frame(0.02f);
        Assert.Equal(target * k, content.anchoredPosition.x, 3);
        PlayerLoop.Frame(0.02f);
        Assert.Equal(target * k + (target - target * k) * k, content.anchoredPosition.x, 3);
        Object.Destroy(view.gameObject);

        var wide = Rect("Gifts", new Vector2(800f, 50f));
        var few = Rect("Content", new Vector2(600f, 50f), wide);
        // An 800-wide view holds the 600-wide row, so the row does not move.
        wide.gameObject.SetActive(false);
        wide.gameObject.AddComponent<GiftScroll>();
        wide.GetComponent<ScrollRect>().content = few;
        wide.gameObject.SetActive(true);
        PlayerLoop.Frame(0.02f);
        Assert.Equal(0f, few.anchoredPosition.x);
        Object.Destroy(wide.gameObject);
    }

    static (Canvas canvas, CanvasScaler scaler, GameObject go) Hud(int width, int height)
    {
        Screen.SetResolution(width, height, Screen.fullScreen);
        var go = new GameObject("HUD");
        var canvas = go.AddComponent<Canvas>();
        var scaler = go.AddComponent<CanvasScaler>();
        // Added after the resolution change, so it sees the new screen size.
        go.AddComponent<WidemonitorSupport>();
        return (canvas, scaler, go);
    }

    [Fact]
    public void UltraWideScreenScalesByHeightAndShowsAfterAFrame()
    {
        int w = Screen.width, h = Screen.height;
        try
        {
            var (canvas, scaler, go) = Hud(2560, 1080);
            // At 2560×1080 the scaler matches height, and the canvas stays hidden until one frame
            // passes, after which the component has removed itself.
            Assert.Equal(1f, scaler.matchWidthOrHeight);
            Assert.False(canvas.enabled);
            PlayerLoop.Frame(0.02f);
            Assert.True(canvas.enabled);
            Assert.Null(go.GetComponent<WidemonitorSupport>());
            Object.Destroy(go);

            (canvas, scaler, go) = Hud(1920, 1080);
            // At 1920×1080 it matches width, and the canvas is never hidden.
            Assert.Equal(0f, scaler.matchWidthOrHeight);
            Assert.True(canvas.enabled);
            Object.Destroy(go);
        }
        finally { Screen.SetResolution(w, h, Screen.fullScreen); }
    }
}
