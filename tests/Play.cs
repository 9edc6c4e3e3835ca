/*
 * Base for every test class: each test gets a fresh temp user-data folder, its own log writer and
 * a new Game with the mod loaded. Dispose quits the host and deletes the folder. Input helpers
 * press keys, click at the centre of a drawn control or turn the wheel, and then run frames.
 * Because the logger and GUI are static, parallel test runs are turned off assembly-wide.
 */
using System.Text.Json;
using MelonLoader;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh game with the mod loaded for each test, driven through frames, keys and clicks.</summary>
public abstract class Play : IDisposable
{
    /// <summary>
    /// A unique folder per test, so one test's saved files never reach another; Json, Saved and
    /// Write all resolve names inside it.
    /// </summary>
    protected readonly string UserData = Directory.CreateTempSubdirectory("gbrtx").FullName;
    protected readonly StringWriter Log = new();
    protected readonly Game Game;

    protected Play()
    {
        // MelonLogger.Out is static, so each test repoints it at its own writer before the game
        // starts logging.
        MelonLogger.Out = Log;
        Game = new Game(UserData);
    }

    public void Dispose()
    {
        Host.Quit();
        Directory.Delete(UserData, true);
    }

    protected static GameObject? ModHost => GameObject.Find("[Mod] RTX");

    protected static void Frames(float seconds)
    {
        // Seconds become frames at 60 per second, rounded: 1.1 becomes 66, 0.4 becomes 24.
        for (int i = 0; i < Math.Round(seconds * 60); i++)
        {
            Host.Frame();
        }
    }

    protected static void F10() => Press(Keyboard.current!.f10Key);
    protected static void F11() => Press(Keyboard.current!.f11Key);

    private static void Press(UnityEngine.InputSystem.Controls.KeyControl key)
    {
        key.Press();
        Host.Frame();
    }

    /// <summary>
    /// Only controls recorded in the last frame and overlapping their clip can be found; nth picks
    /// among equal ones, e.g. the ten slots' Save buttons, and gives null past the end.
    /// </summary>
    protected static DrawnControl? Find(string text, string kind = "Button", int nth = 0) =>
        GUI.Drawn.Where(c => c.Kind == kind && c.Text == text).ElementAtOrDefault(nth);

    protected static void Click(string text, string kind = "Button", int nth = 0)
    {
        // A missing control throws with its kind and text named rather than failing on null.
        Rect r = (Find(text, kind, nth) ?? throw new InvalidOperationException($"no {kind} \"{text}\" on the screen")).Rect;
        ClickAt(r.x + r.width / 2, r.y + r.height / 2);
    }

    /// <summary>A click, then a frame that shows what it did.</summary>
    protected static void ClickAt(float x, float y)
    {
        // The click is handled in the first frame, but controls there are recorded before their
        // result is acted on, so the second frame's record shows the change.
        Host.Click(x, y);
        Host.Frame();
        Host.Frame();
    }

    /// <summary>Scrolls the settings panel until the control shows whole inside it.</summary>
    protected static void ScrollTo(string text, string kind = "Button")
    {
        // The pattern also matches when Find returns null, so scrolling continues while the
        // control is not drawn. Scrolling stops once its top is at least 60 and its bottom at most
        // 670. At the scroll limit the position is clamped and stops changing, and the cap of 40
        // wheel turns ends the loop.
        for (int i = 0; i < 40 && Find(text, kind) is not { Rect.y: >= 60f, Rect.yMax: <= 670f }; i++)
        {
            Host.Wheel(960f, 300f, 100f);
            Host.Frame();
        }
    }

    /// <summary>Clicks the slider beside a label at a fraction of its width.</summary>
    protected static void Slide(string label, float fraction)
    {
        Rect at = Find(label, "Label")!.Rect;
        // The slider is matched by its top lying 7 pixels below the label's top; the click lands 5
        // pixels inside it.
        Rect slider = GUI.Drawn.First(c => c.Kind == "Slider" && c.Rect.y == at.y + 7f).Rect;
        ClickAt(slider.x + slider.width * fraction, slider.y + 5f);
    }

    /// <summary>
    /// A highlighted control's background has a green channel above 0.7; a null control or no
    /// background counts as not highlighted.
    /// </summary>
    protected static bool Highlighted(DrawnControl? c) => c?.Background is { g: > 0.7f };

    protected JsonElement Json(string name = "GBRTX.json") =>
        JsonDocument.Parse(System.IO.File.ReadAllText(Path.Combine(UserData, name))).RootElement;

    protected bool Saved(string name = "GBRTX.json") => System.IO.File.Exists(Path.Combine(UserData, name));

    protected void Write(string json, string name = "GBRTX.json") => System.IO.File.WriteAllText(Path.Combine(UserData, name), json);
}
