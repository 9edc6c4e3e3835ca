/*
 * These tests check the settings file read at start, fallbacks for bad input, and how the upscale
 * mode and screen percent set the URP render scale.
 */
using Xunit;

public class SettingsTests : Play
{
    [Fact]
    public void SettingsFileIsReadAtStartAndMissingFieldsKeepTheirDefaults()
    {
        // Only three fields; the rest keep their defaults, e.g. shadows 120/4/4096.
        Write("{\"Enabled\": true, \"CurrentPreset\": \"Ultra\", \"Bloom\": false}");
        UnityEngine.Host.Frame();
        Assert.NotNull(Find("ON  ·  Ultra"));
        Assert.DoesNotContain("Bloom", Game.State());
        Assert.Contains("shadows=120/4/4096", Game.State());
    }

    [Fact]
    public void UnreadableSettingsFileGivesDefaultsAndAWarning()
    {
        // Unreadable JSON gives a warning and defaults, so the mod starts OFF and F10 gives High.
        Write("{ not json");
        UnityEngine.Host.Frame();
        Assert.Contains("[GB RTX] [WARNING] Couldn't read", Log.ToString());
        Assert.NotNull(Find("OFF"));
        F10();
        Assert.NotNull(Find("ON  ·  High"));
    }

    [Fact]
    public void RenderScaleFollowsTheUpscaler()
    {
        F10();
        Click("▼");
        // Expected render scale for each upscale mode; Custom and Native both give 1.
        var scales = new Dictionary<string, float>
        {
            ["FSR Quality"] = 0.77f, ["FSR Balanced"] = 0.67f, ["FSR Perf."] = 0.5f, ["SSAA 1.5x"] = 1.5f,
            ["SSAA 2x"] = 2f, ["Potato"] = 0.1f, ["Custom"] = 1f, ["Native"] = 1f,
        };
        foreach (var (mode, scale) in scales)
        {
            Click(mode);
            Assert.Equal(scale, Game.Urp.renderScale);
        }
        // Moving the Screen % slider selects Custom, and its middle gives 1.05.
        Slide("Screen %", 0.5f);
        Assert.True(Highlighted(Find("Custom")));
        Assert.Equal(1.05f, Game.Urp.renderScale);
    }

    [Theory]
    [InlineData(500, 2f)]
    [InlineData(5, 0.1f)]
    public void CustomScreenPercentIsClamped(int percent, float scale)
    {
        Write($"{{\"Enabled\": true, \"UpscaleMode\": \"Custom\", \"ScreenPercent\": {percent}}}");
        UnityEngine.Host.Frame();
        Assert.Equal(scale, Game.Urp.renderScale);
    }
}
