using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GBRTX;

// Everything the mod does is a single point on a curve: a preset. The sliders below exist so someone
// can push further on, not because a fresh install is supposed to look like a debug menu. Default = High.
public class RTXSettings
{
    /// <summary>
    /// Enum names are written as strings in the JSON files, so renaming a member makes saved files
    /// holding the old name fail to read and fall back to defaults.
    /// </summary>
    public enum Preset { Shitty, Low, Medium, High, Ultra, Photoreal, Custom }
    // Custom renders at ScreenPercent of the window, anywhere from 10% to 200%.
    public enum Upscaler { Native, FsrQuality, FsrBalanced, FsrPerformance, Supersample15, Supersample2, Potato, Custom }

    // --- Look ---------------------------------------------------------
    public Preset CurrentPreset { get; set; } = Preset.High;

    /// <summary>
    /// Defaults to false, so a new or reset settings object starts with the mod off.
    /// </summary>
    public bool Enabled { get; set; }

    // The FSR modes render lower and upscale with AMD FSR, the SSAA modes render above the window resolution.
    public Upscaler UpscaleMode { get; set; } = Upscaler.Native;

    public float FsrSharpness { get; set; } = 0.8f;

    public bool Antialiasing { get; set; } = true;

    // How many percent of the window resolution the game renders at when Image quality is set to Custom.
    public int ScreenPercent { get; set; } = 100;

    // Blows a low resolution image back up into chunky pixels.
    public bool PixelatedUpscale { get; set; }

    // How much of the window resolution the game renders at for the chosen upscaler.
    [JsonIgnore]
    public float RenderScale => UpscaleMode switch
    {
        Upscaler.FsrQuality     => 0.77f,
        Upscaler.FsrBalanced    => 0.67f,
        Upscaler.FsrPerformance => 0.50f,
        Upscaler.Supersample15  => 1.50f,
        Upscaler.Supersample2   => 2.00f,
        Upscaler.Potato         => 0.10f,
        Upscaler.Custom         => UnityEngine.Mathf.Clamp(ScreenPercent, 10, 200) / 100f,
        _                       => 1f,
    };

    // --- Ambient occlusion -------------------------------------------
    // URP's own AO, plugged into the renderer. It's the one that makes the biggest difference here.
    public bool Ssao { get; set; } = true;
    public float SsaoIntensity { get; set; } = 1.2f;
    public float SsaoRadius { get; set; } = 0.35f;
    public float SsaoDirectLighting { get; set; } = 0.35f;  // how much it shows up in sunlight
    public int SsaoSamples { get; set; } = 8;
    public bool SsaoFullResolution { get; set; }

    // --- Bloom --------------------------------------------------------
    public bool Bloom { get; set; } = true;
    public float BloomIntensity { get; set; } = 0.8f;
    public float BloomThreshold { get; set; } = 0.95f;
    public float BloomScatter { get; set; } = 0.7f;

    // --- Tonemapping / colour ------------------------------------------
    public bool AcesTonemapping { get; set; } = true;
    public float Exposure { get; set; } = 0.15f;
    public float Contrast { get; set; } = 12f;
    public float Saturation { get; set; } = 8f;
    public float Temperature { get; set; } = 6f;

    // --- Cinematic grading: bluish shadows and warm highlights, like a movie ------------
    public float CinematicGrade { get; set; } = 0.35f;

    // --- Camera: depth of field the way a real lens does it ---
    public bool DofAutoFocus { get; set; } = true;
    public bool DepthOfField { get; set; }
    public float DofAperture { get; set; } = 4f;            // f-stop, lower = blurrier background
    public float DofFocalLength { get; set; } = 50f;        // how strong the blur is
    public float DofManualDistance { get; set; } = 12f;     // used when auto focus is off

    // --- Motion blur: smears fast camera moves ---
    public bool MotionBlur { get; set; }
    public float MotionBlurIntensity { get; set; } = 0.35f;

    // --- Lens ----------------------------------------------------------
    public float Vignette { get; set; } = 0.30f;
    public float VignetteSmoothness { get; set; } = 0.45f;
    public float ChromaticAberration { get; set; } = 0.12f;
    public float LensDistortion { get; set; }
    public float FilmGrain { get; set; } = 0.15f;

    // --- Fog ----------------------------------------------------------
    public bool Fog { get; set; } = true;
    public float FogDensity { get; set; } = 0.004f;
    public float FogR { get; set; } = 0.62f;
    public float FogG { get; set; } = 0.70f;
    public float FogB { get; set; } = 0.80f;

    // --- Shadows -------------------------------------------------------
    public bool EnhancedShadows { get; set; } = true;
    // Turns shadows off entirely.
    public bool NoShadows { get; set; }
    public float ShadowDistance { get; set; } = 120f;

    // --- Performance ------------------------------------------------
    // Each step up takes another mip off the top of the pyramid: 1 halves texture resolution, 2 quarters
    // it, and so on. 0 is off.
    public int TextureMipLimit { get; set; }
    public bool LowDetailModels { get; set; }   // models drop to their lowest detail

    /// <summary>
    /// Defaults to 0.
    /// </summary>
    public int FpsCap { get; set; }

    public static string UpscalerLabel(Upscaler u) => u switch
    {
        Upscaler.FsrQuality     => "FSR Quality",
        Upscaler.FsrBalanced    => "FSR Balanced",
        Upscaler.FsrPerformance => "FSR Perf.",
        Upscaler.Supersample15  => "SSAA 1.5x",
        Upscaler.Supersample2   => "SSAA 2x",
        Upscaler.Potato         => "Potato",
        Upscaler.Custom         => "Custom",
        _                       => "Native",
    };

    /// <summary>
    /// Starts from the property defaults, which are the High preset, and each case only overrides
    /// what differs; High itself needs no case and Custom returns plain defaults tagged Custom.
    /// </summary>
    public static RTXSettings FromPreset(Preset preset)
    {
        // CurrentPreset is set before the overrides so the result always reports the preset it
        // came from.
        var s = new RTXSettings { CurrentPreset = preset };

        switch (preset)
        {
            // Renders at 10% of the screen with every effect switched off.
            case Preset.Shitty:
                // Potato gives a RenderScale of 0.10, so a 1920x1080 window renders at 192x108.
                s.UpscaleMode        = Upscaler.Potato;
                s.FsrSharpness       = 0f;
                s.Antialiasing       = false;
                s.Ssao               = false;
                s.Bloom              = false;
                s.AcesTonemapping    = false;
                s.Exposure           = 0f;
                s.Contrast           = 0f;
                s.Saturation         = 0f;
                s.Temperature        = 0f;
                s.CinematicGrade     = 0f;
                s.DepthOfField       = false;
                s.MotionBlur         = false;
                s.Vignette           = 0f;
                s.ChromaticAberration= 0f;
                s.LensDistortion     = 0f;
                s.FilmGrain          = 0f;
                s.Fog                = false;
                s.EnhancedShadows    = false;
                // NoShadows is set alongside EnhancedShadows off so both shadow switches agree on
                // this preset.
                s.NoShadows          = true;
                // Four steps down the mip pyramid leaves 1/16 of the texture width, e.g. 2048
                // becomes 128.
                s.TextureMipLimit    = 4;           // textures as small as the game will load them
                s.LowDetailModels    = true;
                break;

            case Preset.Low:
                // FsrBalanced renders at 0.67 of the window, so 1920x1080 becomes about 1286x724.
                s.UpscaleMode        = Upscaler.FsrBalanced;
                s.Ssao               = false;
                s.BloomIntensity     = 0.5f;
                s.Contrast           = 6f;
                s.Saturation         = 4f;
                s.CinematicGrade     = 0f;
                s.Vignette           = 0.2f;
                s.ChromaticAberration= 0f;
                s.FilmGrain          = 0f;
                s.Fog                = false;
                s.EnhancedShadows    = false;
                break;

            case Preset.Medium:
                // FsrQuality renders at 0.77 of the window, so 1920x1080 becomes about 1478x832.
                s.UpscaleMode        = Upscaler.FsrQuality;
                s.SsaoIntensity      = 0.9f;
                s.SsaoSamples        = 6;
                s.BloomIntensity     = 0.65f;
                s.Contrast           = 9f;
                s.CinematicGrade     = 0.2f;
                s.ChromaticAberration= 0.06f;
                s.FilmGrain          = 0.08f;
                s.FogDensity         = 0.003f;
                s.ShadowDistance     = 90f;
                break;

            case Preset.Ultra:
                s.SsaoIntensity      = 1.5f;
                s.SsaoSamples        = 12;
                s.SsaoFullResolution = true;
                s.BloomIntensity     = 1.0f;
                s.BloomThreshold     = 0.9f;
                s.Contrast           = 16f;
                s.Saturation         = 12f;
                s.CinematicGrade     = 0.5f;
                s.Vignette           = 0.35f;
                s.ChromaticAberration= 0.18f;
                s.FilmGrain          = 0.2f;
                s.FogDensity         = 0.005f;
                s.ShadowDistance     = 160f;
                break;

            case Preset.Photoreal:
                s.SsaoIntensity      = 1.8f;
                s.SsaoRadius         = 0.45f;
                s.SsaoDirectLighting = 0.5f;
                s.SsaoSamples        = 16;
                s.SsaoFullResolution = true;
                s.BloomIntensity     = 1.1f;
                s.BloomThreshold     = 0.85f;
                s.BloomScatter       = 0.75f;
                s.Exposure           = 0.1f;
                s.Contrast           = 18f;
                s.Saturation         = 6f;
                s.Temperature        = 8f;
                s.CinematicGrade     = 0.65f;
                s.DepthOfField       = true;
                s.DofAperture        = 2.8f;
                s.MotionBlur         = true;
                s.MotionBlurIntensity= 0.3f;
                s.Vignette           = 0.38f;
                s.ChromaticAberration= 0.2f;
                s.LensDistortion     = -0.06f;
                s.FilmGrain          = 0.22f;
                s.FogDensity         = 0.006f;
                s.ShadowDistance     = 200f;
                break;
        }

        return s;
    }

    #region Persistence

    /// <summary>
    /// Shared with RTXSlots so both files write enums the same way; a change here changes both file
    /// formats.
    /// </summary>
    internal static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    private static string FilePath => Path.Combine(MelonLoader.Utils.MelonEnvironment.UserDataDirectory, "GBRTX.json");

    /// <summary>
    /// Any read or parse failure gives defaults instead of an exception, and a JSON null also falls
    /// back to defaults. Fields missing from the file keep their property defaults.
    /// </summary>
    public static RTXSettings Load()
    {
        try
        {
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<RTXSettings>(File.ReadAllText(FilePath), Json) ?? new RTXSettings();
        }
        catch (Exception ex) { Mod.Logger.Warning($"Couldn't read {FilePath}, using defaults ({ex.Message})"); }
        return new RTXSettings();
    }

    /// <summary>
    /// The folder is created first so a fresh install can save; failures are logged and swallowed,
    /// so callers never see them.
    /// </summary>
    public void Save()
    {
        try
        {
            Directory.CreateDirectory(MelonLoader.Utils.MelonEnvironment.UserDataDirectory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, Json));
        }
        catch (Exception ex) { Mod.Logger.Warning($"Couldn't save {FilePath} ({ex.Message})"); }
    }

    /// <summary>
    /// Deep copy via a JSON round trip, so the copy shares nothing with this instance. Any property
    /// marked JsonIgnore, like RenderScale, is recomputed instead of copied.
    /// </summary>
    public RTXSettings Clone() => JsonSerializer.Deserialize<RTXSettings>(JsonSerializer.Serialize(this, Json), Json)!;

    #endregion
}
