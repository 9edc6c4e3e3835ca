/*
 * These tests check what the mod does to the game's rendering. Game.State() gives one string
 * covering URP, camera, SSAO, volume, fog, quality, light and cursor. Comparing it before and
 * after toggling shows whether turning off puts back every value. Some tests write the settings
 * file before the first frame so it is read at start. Others swap the camera or scene under a
 * running mod.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

public class RendererTests : Play
{
    /// <summary>
    /// Renderer features of the game's URP asset; the SSAO tests add to it before the mod applies.
    /// </summary>
    private List<ScriptableRendererFeature> Features => Game.Urp.scriptableRendererData!.rendererFeatures;

    [Fact]
    public void OffPutsBackEveryValueTheGameHad()
    {
        Host.Frame();
        string game = Game.State();
        F10();
        // The whole state under the default High preset, as one exact string.
        Assert.Equal("URP scale=1 filter=Auto fsr=0.8 hdr=True depth=False shadows=120/4/4096/soft=True | " +
            "camera post=True aa=SubpixelMorphologicalAntiAliasing depth=False | SSAO on | volume on Bloom,Tonemapping," +
            "ColorAdjustments,WhiteBalance,SplitToning,LiftGammaGain,ShadowsMidtonesHighlights,Vignette,ChromaticAberration," +
            "FilmGrain | fog True ExponentialSquared 0.004 | quality tex=0 lod=2 aniso=Enable vsync=1 fps=120 | light Soft | " +
            "cursor visible=False Locked", Game.State());

        F10();
        Assert.Equal(game, Game.State());
        // Values not in the state string are checked too: the sharpness override and the fog
        // colour.
        Assert.False(Game.Urp.fsrOverrideSharpness);
        Assert.Equal(new Color(0.4f, 0.45f, 0.5f), RenderSettings.fogColor);
    }

    [Fact]
    public void BorrowedSsaoGetsItsSettingsBackAndStays()
    {
        // An SSAO feature the game already had, inactive and at intensity 3, is used by the mod
        // instead of a new one.
        var borrowed = new ScreenSpaceAmbientOcclusion();
        borrowed.SetActive(false);
        borrowed.m_Settings!.Intensity = 3f;
        Features.Add(borrowed);
        F10();
        Assert.True(borrowed.isActive);
        Assert.Equal(1.2f, borrowed.m_Settings.Intensity);

        F10();
        Assert.False(borrowed.isActive);
        Assert.Equal(3f, borrowed.m_Settings.Intensity);
        // Afterwards it is still the only feature: nothing was added, and the borrowed one was not
        // removed.
        Assert.Same(borrowed, Assert.Single(Features));
        Assert.True(borrowed != null);
    }

    [Fact]
    public void FaultInApplyTurnsTheModOff()
    {
        // An SSAO with no settings makes applying fail partway.
        Features.Add(new ScreenSpaceAmbientOcclusion { m_Settings = null });
        Host.Frame();
        string game = Game.State();
        F10();
        Assert.Contains("[GB RTX] [ERROR] Apply failed, turning RTX off", Log.ToString());
        Assert.NotNull(Find("OFF"));
        // The failure undoes what was applied and saves Enabled as false.
        Assert.Equal(game, Game.State());
        Frames(1.1f);
        Assert.False(Json().GetProperty("Enabled").GetBoolean());
    }

    [Theory]
    [InlineData("\"NoShadows\": true", "shadows=0/1/256/soft=False", "light Soft")]
    [InlineData("\"EnhancedShadows\": false", "shadows=50/2/2048/soft=False", "light Hard")]
    [InlineData("\"ShadowDistance\": 30", "shadows=50/4/4096/soft=True", "light Soft")]
    public void ShadowSettingsPickTheirBranch(string setting, string shadows, string light)
    {
        // Written before the first frame, so the file is read at start; fields left out keep their
        // defaults.
        Write($"{{\"Enabled\": true, {setting}}}");
        Host.Frame();
        Assert.Contains(shadows, Game.State());
        Assert.Contains(light, Game.State());
    }

    [Fact]
    public void PotatoTakesPointFilteringAndNoHdr()
    {
        Write("{\"Enabled\": true, \"UpscaleMode\": \"Potato\"}");
        Host.Frame();
        Assert.Contains("URP scale=0.1 filter=Point fsr=0.8 hdr=False", Game.State());
    }

    [Fact]
    public void QualityKnobsAreSetAndPutBack()
    {
        // Extreme values: FPS cap 2 is expected as fps=5 and mip limit 9 as tex=4.
        Write("{\"Enabled\": true, \"FpsCap\": 2, \"TextureMipLimit\": 9, \"LowDetailModels\": true}");
        Host.Frame();
        Assert.Contains("quality tex=4 lod=0.01 aniso=Disable vsync=0 fps=5", Game.State());
        F10();
        Assert.Contains("quality tex=0 lod=2 aniso=Enable vsync=1 fps=120", Game.State());
    }

    [Fact]
    public void NewMainCameraIsCapturedAndTheOldOneRestored()
    {
        F10();
        var old = Game.Camera.GetComponent<UniversalAdditionalCameraData>()!;
        // A second MainCamera appears and the first is disabled, so the mod moves over: the old
        // camera gets its own values back and the new one gets SMAA High.
        var next = new GameObject("Second Camera") { tag = "MainCamera" };
        next.AddComponent<Camera>();
        var data = next.AddComponent<UniversalAdditionalCameraData>();
        Game.Camera.enabled = false;
        Host.Frame();
        Assert.Equal(AntialiasingMode.None, old.antialiasing);
        Assert.True(old.renderPostProcessing);
        Assert.Equal(AntialiasingMode.SubpixelMorphologicalAntiAliasing, data.antialiasing);
        Assert.Equal(AntialiasingQuality.High, data.antialiasingQuality);
    }

    [Fact]
    public void SceneChangeTakesTheNewScenesFogLightAndCamera()
    {
        F10();
        Game.LoadScene("Arena");
        // Changed after the load, so the value put back on off is the new scene's 0.03, not the
        // earlier scene's.
        RenderSettings.fogDensity = 0.03f;
        Frames(1.1f);
        Assert.Contains("aa=SubpixelMorphologicalAntiAliasing", Game.State());
        Assert.Contains("light Soft", Game.State());

        F10();
        Assert.Contains("aa=None", Game.State());
        Assert.Contains("fog True Linear 0.03", Game.State());
        Assert.Contains("light Hard", Game.State());
    }
}
