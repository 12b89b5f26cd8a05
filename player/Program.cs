// The start: plays the Unity player's part. It creates what the game's first scene holds (the event system,
// GM, which makes Main, and the start object with StartGame) and, each time the game loads a scene, what that
// scene holds (Scenes.cs), and runs the player loop frame by frame. Each line
// typed on standard input is the input device for one frame: Rewired actions by name, separated by
// spaces, a button as `UISubmit`, an axis as `UIHorizontal=1`; `type <text>` is text typed on the keyboard
// (the selected input field takes it); `click <object>` is the mouse clicking the object of that name (its collider).
// `quit` or the end of input stops it.
// It prints the log, the scene each time one is loaded, the texts of the active UI Text components whenever they change,
// the camera the screen shows and the needles of the screen's gauges when they turn.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    const float FrameTime = 1f / 60f;

    static void Main()
    {
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            Console.WriteLine("[scene] " + scene.name);
            Scenes.Load(scene.name);
        };
        Scenes.Start();
        var screen = new Dictionary<Text, string>();
        var turns = new Dictionary<RectTransform, float>();
        while (Application.isPlaying)
        {
            if (lines.TryTake(out var line))
            {
                if (line.Trim() == "quit") break;
                if (line.StartsWith("type ")) Input.inputString = line.Substring(5);
                else if (line.StartsWith("click ")) Input.clicked = GameObject.Find(line.Substring(6).Trim());
                else Press(line);
            }
            else if (lines.IsCompleted) break;
            PlayerLoop.Frame(FrameTime);
            Rewired.Device.NextFrame();
            Input.inputString = "";
            PrintScreen(screen);
            PrintCamera();
            PrintTurns(turns);
            PrintFocus();
            Thread.Sleep((int)(FrameTime * 1000));
        }
    }

    static void Press(string line)
    {
        foreach (var input in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = input.Split('=');
            if (parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                Rewired.Device.SetAxis(parts[0], value);
            else Rewired.Device.Press(input);
        }
    }

    static void PrintScreen(Dictionary<Text, string> screen)
    {
        foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            if (screen.TryGetValue(text, out var shown) && shown == text.text) continue;
            screen[text] = text.text;
            if (!string.IsNullOrEmpty(text.text)) Console.WriteLine("[screen] " + text.name + ": " + text.text);
        }
    }

    // The selected button or field (what the screen highlights): printed when the selection moves.
    static string focus;

    static void PrintFocus()
    {
        GameObject selected = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
        string shown = selected == null ? "-" : selected.transform.parent?.name + "/" + selected.name;
        if (shown == focus) return;
        focus = shown;
        Console.WriteLine("[focus] " + shown);
    }

    // The camera the screen shows: printed when another camera takes over or it turns (by 15 degrees or more).
    static string camera;

    static void PrintCamera()
    {
        Camera active = JALVIVIK.DirtyRace.CameraManager.Instance.ActiveCamera;
        if (active == null || !active.gameObject.activeInHierarchy) return;
        Transform t = active.transform;
        string shown = active.transform.parent?.name + "/" + active.name + " facing " + Mathf.Round(t.eulerAngles.y / 15f) * 15f % 360f;
        if (shown == camera) return;
        camera = shown;
        Console.WriteLine(FormattableString.Invariant($"[camera] {shown} at ({t.position.x:0.#}, {t.position.y:0.#}, {t.position.z:0.#})"));
    }

    // The screen's needles (a gauge's pointer on a canvas): printed when one turns by 30 degrees or more from where it was.
    static void PrintTurns(Dictionary<RectTransform, float> turns)
    {
        foreach (var needle in UnityEngine.Object.FindObjectsOfType<RectTransform>())
        {
            float angle = Mathf.Round(needle.localEulerAngles.z / 30f) * 30f % 360f;
            if (turns.TryGetValue(needle, out var shown) && shown != angle)
                Console.WriteLine(FormattableString.Invariant($"[screen] {needle.parent?.name}/{needle.name} turned to {angle} degrees"));
            turns[needle] = angle;
        }
    }
}
