/*
 * Each test drives the mod only through its drawn controls and keys, then checks four outcomes:
 * the log, Game.State(), the JSON written to the user-data folder, and the cursor. Bar and window
 * controls are found by their exact button text. Some of these labels carry the state: "ON  ·
 * High" names both the on/off state and the active preset. Settings reach the file only about a
 * second after the last edit, so those tests wait in frames before reading it.
 */
using GBRTX;
using UnityEngine;
using Xunit;

public class ControllerTests : Play
{
    [Fact]
    public void F10AndTheBarButtonToggleAndAreSaved()
    {
        F10();
        Assert.Contains("[GB RTX] RTX on", Log.ToString());
        Assert.Contains("volume on", Game.State());
        // At 60 frames per second this is 66 frames, just past the one-second save delay.
        Frames(1.1f);
        Assert.True(Json().GetProperty("Enabled").GetBoolean());

        Click("ON  ·  High");
        Assert.Contains("[GB RTX] RTX off", Log.ToString());
        Assert.Contains("volume off", Game.State());
        Frames(1.1f);
        Assert.False(Json().GetProperty("Enabled").GetBoolean());
    }

    [Fact]
    public void F11HidesTheBarAndClosesTheWindow()
    {
        // The bar is drawn only once a frame has run, and Click needs it in GUI.Drawn.
        Host.Frame();
        Click("▼");
        F11();
        // F11 hides everything: no control at all is recorded, not just the window.
        Assert.Empty(GUI.Drawn);
        Assert.False(Cursor.visible);

        F11();
        Assert.NotNull(Find("▼"));
        // Showing the bar again does not reopen the window that F11 closed.
        Assert.Null(Find("Shitty"));
    }

    [Fact]
    public void WindowsFreeTheCursorUntilTheLastOneCloses()
    {
        Host.Frame();
        Click("▼");
        Assert.NotNull(Find("Shitty"));
        // The test locks the cursor while a window is open; the next frame must free it again.
        Cursor.lockState = CursorLockMode.Locked;
        Host.Frame();
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        // Help replaces the settings window, but a window is still open, so the cursor stays free
        // until X closes it.
        Click("Help");
        Assert.Null(Find("Shitty"));
        Assert.True(Cursor.visible);
        Click("X");
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Click("▼");
        Click("▲");
        Assert.Null(Find("Shitty"));
        Click("▼");
        // Close lies below the visible part of the panel, so it is scrolled into view first.
        ScrollTo("Close");
        Click("Close");
        Assert.Null(Find("Shitty"));
        Assert.False(Cursor.visible);
    }

    [Fact]
    public void PresetsReplaceTheSettingsAndKeepOnOff()
    {
        F10();
        Click("▼");
        Click("Shitty");
        Assert.NotNull(Find("ON  ·  Shitty"));
        Assert.True(Highlighted(Find("Shitty")));
        Assert.False(Highlighted(Find("High")));
        Assert.Contains("camera post=False aa=None", Game.State());

        ScrollTo("Reset");
        Click("Reset");
        Assert.NotNull(Find("ON  ·  High"));
        Assert.Contains("camera post=True aa=SubpixelMorphologicalAntiAliasing", Game.State());
    }

    [Fact]
    public void EditsTurnCustomAndAreSavedASecondAfterTheLast()
    {
        Host.Frame();
        Click("▼");
        Click("[ ]  Pixelated upscaling", "Toggle");
        Assert.NotNull(Find("Custom", "Label"));
        // Timing: toggle at 0 s, slider at 0.5 s, check at 1.2 s (only 0.7 s after the last edit)
        // finds no file; at 1.6 s (1.1 s after the last edit) it exists.
        Frames(0.5f);
        Slide("FSR sharpness", 0.25f);
        Frames(0.7f);
        Assert.False(Saved());

        Frames(0.4f);
        Assert.Equal("Custom", Json().GetProperty("CurrentPreset").GetString());
        Assert.True(Json().GetProperty("PixelatedUpscale").GetBoolean());
        Assert.Equal(0.25, Json().GetProperty("FsrSharpness").GetDouble(), 2);
    }

    [Fact]
    public void ActiveImageQualityButtonIsNoEdit()
    {
        Host.Frame();
        Click("▼");
        // Native is already the active mode, so clicking it is not an edit and "Custom" does not
        // appear; a different mode is.
        Click("Native");
        Assert.Null(Find("Custom", "Label"));
        Click("FSR Perf.");
        Assert.NotNull(Find("Custom", "Label"));
    }

    [Fact]
    public void SlotHighlightIsClearedByAnEditAndByAPreset()
    {
        Host.Frame();
        Click("▼");
        // The first Save button belongs to slot 1, and saving highlights that slot's Load button.
        Click("Save");
        Assert.True(Highlighted(Find("Load")));
        Click("[ ]  Pixelated upscaling", "Toggle");
        Assert.False(Highlighted(Find("Load")));

        Click("Load");
        Assert.True(Highlighted(Find("Load")));
        Click("Ultra");
        Assert.False(Highlighted(Find("Load")));
    }

    [Fact]
    public void HelpShowsItsTwoTabs()
    {
        Host.Frame();
        Click("Help");
        Assert.NotNull(Find(RTXHelpText.About, "Label"));
        Click("How do I use it?");
        Assert.NotNull(Find(RTXHelpText.Usage, "Label"));
        Click("X");
        Assert.Null(Find("How do I use it?"));

        Click("Help");
        // The second click closes the help window, since the tab button, shown on either tab, is
        // gone.
        Click("Help");
        Assert.Null(Find("How do I use it?"));
    }
}
