/*
 * Applies and reverts visual and performance overrides on a Universal Render Pipeline game running
 * under IL2CPP, using the RTXSettings passed to each Apply call. Apply works through a fixed
 * sequence: it builds or re-enables one global post-processing volume, then adjusts the pipeline
 * asset, the main camera's additional data, the volume components, an SSAO renderer feature,
 * RenderSettings fog and QualitySettings. It also rescans directional lights, at most once per
 * second of unscaled time. Each area saves the game's values into its old fields the first time it
 * writes, guarded by a saved flag or a cached reference. Its Restore counterpart writes those
 * values back and clears the guard, so the next Apply saves them again. Destroy restores first and
 * then frees the volume and its profile, and OnSceneChanged drops the fog save and the light table
 * so the new scene's values get captured.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Il2CppInterop.Runtime;
using Object = UnityEngine.Object;

namespace GBRTX;

/// <summary>
/// Post processing + render pipeline tuning driven by RTXSettings.
/// </summary>
public partial class RTXRenderer
{
    // Global volume
    private GameObject? volumeGo;
    /// <summary>
    /// Built once by SetupVolume and reused afterwards; Restore only disables the volume, and only
    /// Destroy frees it.
    /// </summary>
    private Volume? volume;
    private VolumeProfile? profile;

    // Components (look dev)
    private Bloom? bloom;
    /// <summary>
    /// Filled by SetupVolume from the profile and dereferenced with ! in UpdateVolume, which is
    /// safe only because Apply calls SetupVolume first.
    /// </summary>
    private Tonemapping? tonemap;
    private ColorAdjustments? color;
    private WhiteBalance? whiteBalance;
    private SplitToning? split;
    private LiftGammaGain? lgg;
    private ShadowsMidtonesHighlights? smh;
    private DepthOfField? dof;
    private MotionBlur? motionBlur;
    private Vignette? vignette;
    private ChromaticAberration? chroma;
    private LensDistortion? lens;
    private FilmGrain? grain;

    // Per-camera overrides
    private Camera? cam;
    /// <summary>
    /// Native pointer of the tracked camera, or zero when none is tracked; compared with
    /// Camera.main's pointer on each Apply.
    /// </summary>
    private IntPtr camPtr;
    private UniversalAdditionalCameraData? camData;
    /// <summary>
    /// The game's camera values, meaningful only while camData is non-null.
    /// </summary>
    private bool oldPost;
    private bool oldNeedsDepth;
    private AntialiasingMode oldAa;
    private AntialiasingQuality oldAaQuality;

    // URP asset (shadows + depth texture shared by DoF)
    private UniversalRenderPipelineAsset? urp;
    /// <summary>
    /// True once the old fields below hold the asset's own values; cleared together with urp in
    /// RestoreUrp.
    /// </summary>
    private bool urpSaved;
    private float oldShadowDist;
    private float oldRenderScale;
    private float oldFsrSharpness;
    private int oldCascades;
    private int oldShadowRes;
    private bool oldSoftShadows;
    private bool oldHdr;
    private bool oldFsrOverride;
    private bool oldDepthTex;
    private UpscalingFilterSelection oldUpscaler;

    // Screen-space ambient occlusion (URP renderer feature)
    private ScriptableRendererData? rendererData;
    private ScreenSpaceAmbientOcclusion? ssao;
    /// <summary>
    /// True when the SSAO feature was created here and must be removed and destroyed on restore;
    /// false when it was found on the renderer and only its saved settings are put back.
    /// </summary>
    private bool ssaoIsOurs;
    private bool ssaoSaved;
    private bool oldSsaoActive;
    private bool oldSsaoDownsample;
    private float oldSsaoIntensity;
    private float oldSsaoRadius;
    private float oldSsaoDirect;
    private int oldSsaoSamples;
    private ScreenSpaceAmbientOcclusionSettings.DepthSource oldSsaoSource;
    private ScreenSpaceAmbientOcclusionSettings.NormalQuality oldSsaoNormals;

    // Distance fog (RenderSettings, built in unless the pipeline overrides it)
    private bool fogSaved;
    private bool oldFog;
    private FogMode oldFogMode;
    private float oldFogDensity;
    private Color oldFogColor;

    // Quality of life knobs
    private bool qualitySaved;
    private int oldMipLimit;
    private int oldMaxLod;
    private int oldFrameRate;
    private int oldVSync;
    private float oldLodBias;
    private AnisotropicFiltering oldAniso;

    // Dynamic shadow lights
    private readonly Dictionary<IntPtr, (Light light, LightShadows shadows)> lights = new();
    private float nextLightScan;
    /// <summary>
    /// Smoothed depth-of-field focus distance; starts at 10 and is also the target when the
    /// autofocus ray finds nothing.
    /// </summary>
    private float focus = 10f;

    public bool Active { get; private set; }

    /// <summary>
    /// The sequence matters: UpdateUrp must run before UpdateSsao, which returns while urp is null,
    /// and UpdateCamera must run before UpdateVolume, whose depth-of-field autofocus casts from
    /// cam.
    /// </summary>
    public void Apply(RTXSettings s)
    {
        Active = true;
        SetupVolume();
        UpdateUrp(s);
        UpdateCamera(s);
        UpdateVolume(s);
        UpdateSsao(s);
        UpdateFog(s);
        UpdateQuality(s);

        // Throttles the scene-wide light search; for example a scan at 3.2 s sets the next one to
        // 4.2 s, so an Apply at 3.9 s skips it.
        if (Time.unscaledTime >= nextLightScan)
        {
            nextLightScan = Time.unscaledTime + 1f;
            UpdateLights(s);
        }
    }

    /// <summary>
    /// Does nothing unless Apply has run since the last Restore. The volume is disabled rather than
    /// destroyed, so the next SetupVolume takes its early re-enable path.
    /// </summary>
    public void Restore()
    {
        if (!Active)
        {
            return;
        }
        Active = false;

        if (volume != null)
        {
            volume.enabled = false;
        }
        RestoreSsao();
        RestoreCamera();
        RestoreUrp();
        RestoreFog();
        RestoreLights();
        RestoreQuality();
    }

    public void Destroy()
    {
        // Restore runs first so the game's values are written back while the references are still
        // live.
        Restore();
        if (volumeGo != null)
        {
            Object.Destroy(volumeGo);
        }
        // The profile is kept from unloads and holds the components, so all of them go with the volume.
        if (profile != null)
        {
            foreach (var component in profile.components)
            {
                Object.Destroy(component);
            }
            Object.Destroy(profile);
        }
        // Clearing these makes the next SetupVolume build a fresh volume and profile.
        volumeGo = null;
        volume = null;
        profile = null;
    }

    /// <summary>Scene prep rebuilds lighting, so our saves are stale afterwards.</summary>
    public void OnSceneChanged()
    {
        // The old fog is not written back; the next UpdateFog takes the new scene's fog as its
        // baseline. The light entries are dropped without restoring them, and the next scan
        // records the new scene's lights.
        fogSaved = false;
        lights.Clear();
    }

    private void SetupVolume()
    {
        // All three present means setup already ran, so the volume is only switched back on after
        // a Restore.
        if (volumeGo != null && volume != null && profile != null)
        {
            volume.enabled = true;
            return;
        }

        // The hide flag and DontDestroyOnLoad keep the object alive across scene loads and
        // unused-asset sweeps.
        volumeGo = new GameObject("[Mod] RTX Volume") { hideFlags = HideFlags.DontUnloadUnusedAsset };
        Object.DontDestroyOnLoad(volumeGo);
        volume = volumeGo.AddComponent<Volume>();
        volume.isGlobal = true;
        // High priority lets this global volume win blending against game volumes of lower
        // priority, and weight 1 applies it fully.
        volume.priority = 1000f;
        volume.weight = 1f;

        // Created through the IL2CPP type handle and cast back to the managed wrapper type.
        profile = ScriptableObject.CreateInstance(Il2CppType.Of<VolumeProfile>()).Cast<VolumeProfile>();
        profile.hideFlags = HideFlags.DontUnloadUnusedAsset;
        volume.sharedProfile = profile;

        // The components start with no parameter overridden; only values later passed through Set
        // take part in blending.
        bloom = Add<Bloom>();
        tonemap = Add<Tonemapping>();
        color = Add<ColorAdjustments>();
        whiteBalance = Add<WhiteBalance>();
        split = Add<SplitToning>();
        lgg = Add<LiftGammaGain>();
        smh = Add<ShadowsMidtonesHighlights>();
        dof = Add<DepthOfField>();
        motionBlur = Add<MotionBlur>();
        vignette = Add<Vignette>();
        chroma = Add<ChromaticAberration>();
        lens = Add<LensDistortion>();
        grain = Add<FilmGrain>();
    }

    private T Add<T>() where T : VolumeComponent
    {
        // The false argument leaves every parameter's overrideState off; profile is assigned
        // before SetupVolume calls this.
        return profile!.Add(Il2CppType.Of<T>(), false)!.Cast<T>();
    }

    /// <summary>
    /// Recomputes each component's active flag on every call, using the same conditions AnyPost
    /// checks, and writes parameter values even while a component is inactive.
    /// </summary>
    private void UpdateVolume(RTXSettings s)
    {
        bloom!.active = s.Bloom && s.BloomIntensity > 0f;
        Set(bloom.intensity, Mathf.Max(0f, s.BloomIntensity));
        Set(bloom.threshold, Mathf.Max(0f, s.BloomThreshold));
        Set(bloom.scatter, Mathf.Clamp01(s.BloomScatter));
        Set(bloom.highQualityFiltering, true);
        // Set has no enum overload, so the mode's overrideState and value are written directly.
        tonemap!.active = s.AcesTonemapping;
        tonemap.mode.overrideState = true;
        tonemap.mode.value = TonemappingMode.ACES;

        // Exposure passes through unclamped, while contrast and saturation are held to -100..100.
        color!.active = s.Exposure != 0f || s.Contrast != 0f || s.Saturation != 0f;
        Set(color.postExposure, s.Exposure);
        Set(color.contrast, Mathf.Clamp(s.Contrast, -100f, 100f));
        Set(color.saturation, Mathf.Clamp(s.Saturation, -100f, 100f));

        whiteBalance!.active = Mathf.Abs(s.Temperature) > 0.01f;
        Set(whiteBalance.temperature, Mathf.Clamp(s.Temperature, -100f, 100f));

        // Grade receives a value already clamped to 0..1.
        Grade(Mathf.Clamp01(s.CinematicGrade));

        UpdateDof(s);

        motionBlur!.active = s.MotionBlur && s.MotionBlurIntensity > 0f;
        motionBlur.mode.overrideState = true;
        motionBlur.mode.value = MotionBlurMode.CameraOnly;
        motionBlur.quality.overrideState = true;
        motionBlur.quality.value = MotionBlurQuality.High;
        Set(motionBlur.intensity, Mathf.Clamp01(s.MotionBlurIntensity));
        // Fixed clamp; only the intensity comes from settings.
        Set(motionBlur.clamp, 0.05f);

        vignette!.active = s.Vignette > 0f;
        Set(vignette.intensity, Mathf.Clamp01(s.Vignette));
        // Smoothness has a floor of 0.01 even when the setting is 0.
        Set(vignette.smoothness, Mathf.Clamp(s.VignetteSmoothness, 0.01f, 1f));

        chroma!.active = s.ChromaticAberration > 0f;
        Set(chroma.intensity, Mathf.Clamp01(s.ChromaticAberration));

        lens!.active = Mathf.Abs(s.LensDistortion) > 0.001f;
        Set(lens.intensity, Mathf.Clamp(s.LensDistortion, -1f, 1f));
        // Scale shrinks as distortion grows, for example a distortion of 0.6 gives 1 - 0.09 =
        // 0.91.
        Set(lens.scale, 1f - Mathf.Abs(s.LensDistortion) * 0.15f);

        grain!.active = s.FilmGrain > 0f;
        Set(grain.intensity, Mathf.Clamp01(s.FilmGrain));
    }

    /// <summary>Teal and orange toning.</summary>
    private void Grade(float g)
    {
        // Lift-gamma-gain, shadows-midtones-highlights and split toning switch together; when off,
        // their parameters keep the last values but have no effect.
        bool on = g > 0.001f;
        lgg!.active = smh!.active = split!.active = on;
        if (!on)
        {
            return;
        }

        // Split toning blends from neutral by g; at g = 0.5 the shadows are (0.43, 0.5, 0.56), the
        // highlights are (0.58, 0.515, 0.45), and the balance is -5.
        var neutral = new Color(0.5f, 0.5f, 0.5f);
        Color cool = new Color(0.36f, 0.50f, 0.62f);
        Color warm = new Color(0.66f, 0.53f, 0.40f);
        Set(split.shadows, Color.Lerp(neutral, cool, g));
        Set(split.highlights, Color.Lerp(neutral, warm, g));
        Set(split.balance, -10f * g);

        // The xyz parts tint and w shifts the level; at g = 1 the lift is (0.98, 1, 1.03, -0.02),
        // giving bluer, darker shadows, and the gain is (1.03, 1.01, 0.98, 0), giving warmer
        // highlights.
        Set(lgg.lift, new Vector4(1f - 0.02f * g, 1f, 1f + 0.03f * g, -0.02f * g));
        Set(lgg.gamma, new Vector4(1f, 1f, 1f, 0f));
        Set(lgg.gain, new Vector4(1f + 0.03f * g, 1f + 0.01f * g, 1f - 0.02f * g, 0f));

        // The w parts darken shadows by 0.08·g and lift highlights by 0.03·g, leaving midtones
        // neutral.
        Set(smh.shadows, new Vector4(1f, 1f, 1f, -0.08f * g));
        Set(smh.midtones, new Vector4(1f, 1f, 1f, 0f));
        Set(smh.highlights, new Vector4(1f, 1f, 1f, 0.03f * g));
    }

    private void UpdateDof(RTXSettings s)
    {
        dof!.active = s.DepthOfField;
        if (!s.DepthOfField)
        {
            return;
        }

        // The manual distance is used unless autofocus is on and a camera is tracked.
        float target = s.DofManualDistance;
        if (s.DofAutoFocus && cam != null)
        {
            // Casts through the screen center up to 1000 units on all layers, ignoring triggers; a
            // hit at 0.3 or closer counts as a miss and keeps the current focus as the target.
            var ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            target = Physics.Raycast(ray, out var hit, 1000f, -1, QueryTriggerInteraction.Ignore) && hit.distance > 0.3f
                ? hit.distance
                : focus;
        }
        // Frame-rate independent smoothing on unscaled time: at 60 fps the factor is 1 - e^-0.1 ≈
        // 0.095, so a focus of 10 moving toward 2 becomes about 9.24 in one frame. The target is
        // floored at 0.1.
        focus = Mathf.Lerp(focus, Mathf.Max(0.1f, target), 1f - Mathf.Exp(-6f * Time.unscaledDeltaTime));

        dof.mode.overrideState = true;
        dof.mode.value = DepthOfFieldMode.Bokeh;
        Set(dof.focusDistance, focus);
        // Aperture is held to 1..32 and focal length to 1..300; blade count has no Set overload,
        // so it is written directly.
        Set(dof.aperture, Mathf.Clamp(s.DofAperture, 1f, 32f));
        Set(dof.focalLength, Mathf.Clamp(s.DofFocalLength, 1f, 300f));
        dof.bladeCount.overrideState = true;
        dof.bladeCount.value = 7;
        Set(dof.bladeCurvature, 0.85f);
    }

    /// <summary>
    /// overrideState must be true, or the volume system ignores the value when blending.
    /// </summary>
    private static void Set(VolumeParameter<float> p, float v) { p.overrideState = true; p.value = v; }
    private static void Set(VolumeParameter<bool> p, bool v) { p.overrideState = true; p.value = v; }
    private static void Set(VolumeParameter<Color> p, Color v) { p.overrideState = true; p.value = v; }
    private static void Set(VolumeParameter<Vector4> p, Vector4 v) { p.overrideState = true; p.value = v; }

    private static bool AnyPost(RTXSettings s)
    {
        // Mirrors the active conditions in UpdateVolume and Grade; if an effect could be active
        // while this returns false, the camera would not render it.
        return (s.Bloom && s.BloomIntensity > 0f)
            || s.AcesTonemapping
            || s.Exposure != 0f || s.Contrast != 0f || s.Saturation != 0f
            || Mathf.Abs(s.Temperature) > 0.01f
            || (s.CinematicGrade > 0.001f)
            || s.DepthOfField
            || (s.MotionBlur && s.MotionBlurIntensity > 0f)
            || s.Vignette > 0f
            || s.ChromaticAberration > 0f
            || Mathf.Abs(s.LensDistortion) > 0.001f
            || s.FilmGrain > 0f;
    }

    #region Per camera

    /// <summary>
    /// Tracks Camera.main, saving its values before the first write and restoring a previous camera
    /// when the main camera changes.
    /// </summary>
    private void UpdateCamera(RTXSettings s)
    {
        Camera? main = Camera.main;
        // With no main camera, nothing is written and any tracked camera stays tracked.
        if (main == null)
        {
            return;
        }

        // IL2CPP hands out a new wrapper on each lookup, so the camera is told apart by its native
        // pointer. The game's values are saved once per camera, before anything is written; a new
        // camera gets the old one's values back first.
        if (cam == null || camPtr != main.Pointer)
        {
            RestoreCamera();
            cam = main;
            camPtr = main.Pointer;
            camData = main.GetComponent<UniversalAdditionalCameraData>();
            // A camera without URP additional data is still tracked, but nothing is saved or
            // written for it.
            if (camData != null)
            {
                oldPost = camData.renderPostProcessing;
                oldAa = camData.antialiasing;
                oldAaQuality = camData.antialiasingQuality;
                oldNeedsDepth = camData.requiresDepthTexture;
            }
        }
        if (camData == null)
        {
            return;
        }

        // Post processing is off when no effect of ours is on, which turns off the game's own
        // effects too.
        camData.renderPostProcessing = AnyPost(s);
        // When antialiasing is off, only the mode is set and the quality stays as it was.
        if (s.Antialiasing)
        {
            camData.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
            camData.antialiasingQuality = AntialiasingQuality.High;
        }
        else
        {
            camData.antialiasing = AntialiasingMode.None;
        }
        // Combined with the game's own need, so depth of field gets a depth texture without
        // dropping one the game required.
        camData.requiresDepthTexture = s.DepthOfField || oldNeedsDepth;
    }

    private void RestoreCamera()
    {
        // Unity's null check also covers a destroyed camera; the tracking fields are cleared
        // either way.
        if (cam != null && camData != null)
        {
            camData.renderPostProcessing = oldPost;
            camData.antialiasing = oldAa;
            camData.antialiasingQuality = oldAaQuality;
            camData.requiresDepthTexture = oldNeedsDepth;
        }
        cam = null;
        camData = null;
        camPtr = IntPtr.Zero;
    }

    #endregion

    #region Render pipeline

    private void UpdateUrp(RTXSettings s)
    {
        if (urp == null)
        {
            // Null when no pipeline is active or it is not URP, and then the URP and SSAO steps
            // both skip. The asset stays cached until RestoreUrp.
            urp = GraphicsSettings.currentRenderPipeline?.TryCast<UniversalRenderPipelineAsset>();
            urpSaved = false;
            if (urp == null)
            {
                return;
            }
        }

        if (!urpSaved)
        {
            oldShadowDist = urp.shadowDistance;
            oldCascades = urp.shadowCascadeCount;
            oldShadowRes = urp.mainLightShadowmapResolution;
            oldSoftShadows = urp.supportsSoftShadows;
            oldHdr = urp.supportsHDR;
            oldRenderScale = urp.renderScale;
            oldUpscaler = urp.upscalingFilter;
            oldFsrOverride = urp.fsrOverrideSharpness;
            oldFsrSharpness = urp.fsrSharpness;
            oldDepthTex = urp.supportsCameraDepthTexture;
            urpSaved = true;
        }

        // Potato mode turns off HDR and forces point upscaling at any render scale.
        bool potato = s.UpscaleMode == RTXSettings.Upscaler.Potato;

        urp.supportsHDR = !potato;
        urp.supportsCameraDepthTexture = s.DepthOfField || oldDepthTex;

        float scale = s.RenderScale;
        // Filter choice, for example: at scale 0.75 the filter is FSR, or Point when pixelated; at
        // 1.0 it is Auto even when pixelated; in potato mode it is always Point.
        urp.renderScale = scale;
        // Pixelated caps below native (Nearest).
        urp.upscalingFilter = potato || (s.PixelatedUpscale && scale < 0.999f)
            ? UpscalingFilterSelection.Point
            : scale < 0.999f
                ? UpscalingFilterSelection.FSR
                : UpscalingFilterSelection.Auto;
        // Sharpness is always overridden and clamped to 0..1; it only matters when FSR is the
        // chosen filter.
        urp.fsrOverrideSharpness = true;
        urp.fsrSharpness = Mathf.Clamp01(s.FsrSharpness);

        // NoShadows takes precedence over EnhancedShadows. Enhanced never lowers the game's
        // distance: a saved distance of 50 with a setting of 120 gives 120, and a setting of 30
        // gives 50.
        if (s.NoShadows)
        {
            urp.supportsSoftShadows = false;
            urp.mainLightShadowmapResolution = 256;
            urp.shadowCascadeCount = 1;
            urp.shadowDistance = 0f;
        }
        else if (s.EnhancedShadows)
        {
            urp.supportsSoftShadows = true;
            urp.mainLightShadowmapResolution = 4096;
            urp.shadowCascadeCount = 4;
            urp.shadowDistance = Mathf.Max(oldShadowDist, s.ShadowDistance);
        }
        else
        {
            // Writing the saved values on every call means turning both options off reverts
            // shadows immediately.
            urp.supportsSoftShadows = oldSoftShadows;
            urp.mainLightShadowmapResolution = oldShadowRes;
            urp.shadowCascadeCount = oldCascades;
            urp.shadowDistance = oldShadowDist;
        }
    }

    private void RestoreUrp()
    {
        if (urp != null && urpSaved)
        {
            urp.shadowDistance = oldShadowDist;
            urp.shadowCascadeCount = oldCascades;
            urp.mainLightShadowmapResolution = oldShadowRes;
            urp.supportsSoftShadows = oldSoftShadows;
            urp.supportsHDR = oldHdr;
            urp.renderScale = oldRenderScale;
            urp.upscalingFilter = oldUpscaler;
            urp.fsrOverrideSharpness = oldFsrOverride;
            urp.fsrSharpness = oldFsrSharpness;
            urp.supportsCameraDepthTexture = oldDepthTex;
        }
        // Clearing both makes the next Apply fetch the current pipeline again and save fresh
        // values.
        urpSaved = false;
        urp = null;
    }

    #endregion

    #region Screen space ambient occlusion

    /// <summary>
    /// SSAO runs as a renderer feature rather than in the volume. Use the one
    /// already on the URP renderer if it has one, otherwise append
    /// our own and take it off again on restore.
    /// </summary>
    private void UpdateSsao(RTXSettings s)
    {
        // Depends on urp from UpdateUrp; rendererData is cached until RestoreSsao.
        if (urp == null)
        {
            return;
        }

        if (rendererData is null)
        {
            rendererData = urp.scriptableRendererData;
        }
        if (rendererData == null)
        {
            return;
        }

        // A found feature is saved and treated as borrowed. If none is found and SSAO is on, one
        // is created here; if none is found and SSAO is off, nothing is created, and the next call
        // searches again.
        if (ssao == null)
        {
            ssao = FindSsao(rendererData);
            if (ssao != null && !ssaoSaved)
            {
                var set = ssao.m_Settings!;
                oldSsaoActive = ssao.isActive;
                oldSsaoIntensity = set.Intensity;
                oldSsaoRadius = set.Radius;
                oldSsaoDirect = set.DirectLightingStrength;
                oldSsaoSamples = set.SampleCount;
                oldSsaoDownsample = set.Downsample;
                oldSsaoSource = set.Source;
                oldSsaoNormals = set.NormalSamples;
                ssaoSaved = true;
                ssaoIsOurs = false;
            }
            else if (ssao == null && s.Ssao)
            {
                // Configured before it joins the renderer's feature list; SetDirty then marks the
                // renderer data changed.
                ssao = ScriptableObject.CreateInstance(Il2CppType.Of<ScreenSpaceAmbientOcclusion>()).Cast<ScreenSpaceAmbientOcclusion>();
                ssao.name = "GBRTX SSAO";
                ssao.hideFlags = HideFlags.DontUnloadUnusedAsset;
                SsaoSettings(s);
                rendererData.rendererFeatures.Add(ssao);
                rendererData.SetDirty();
                ssaoIsOurs = true;
            }
        }

        if (ssao == null)
        {
            return;
        }

        // Settings are written on every call, and the active state is flipped only when it
        // differs, so a borrowed game feature is switched off while SSAO is off in the settings.
        SsaoSettings(s);
        if (ssao.isActive != s.Ssao)
        {
            ssao.SetActive(s.Ssao);
        }
    }

    private void SsaoSettings(RTXSettings s)
    {
        // Held to these ranges: intensity 0..4, radius 0.05..2, samples 2..20. Downsample is the
        // inverse of full resolution, and the source is forced to depth plus normals.
        var set = ssao!.m_Settings;
        if (set == null)
        {
            return;
        }

        set.Intensity = Mathf.Clamp(s.SsaoIntensity, 0f, 4f);
        set.Radius = Mathf.Clamp(s.SsaoRadius, 0.05f, 2f);
        set.DirectLightingStrength = Mathf.Clamp01(s.SsaoDirectLighting);
        set.SampleCount = Mathf.Clamp(s.SsaoSamples, 2, 20);
        set.Downsample = !s.SsaoFullResolution;
        set.Source = ScreenSpaceAmbientOcclusionSettings.DepthSource.DepthNormals;
        set.NormalSamples = ScreenSpaceAmbientOcclusionSettings.NormalQuality.High;
    }

    private static ScreenSpaceAmbientOcclusion? FindSsao(ScriptableRendererData data)
    {
        // Returns the first SSAO feature in list order, skipping null entries.
        var features = data.rendererFeatures;
        if (features == null)
        {
            return null;
        }
        for (int i = 0; i < features.Count; i++)
        {
            var ssao = features[i]?.TryCast<ScreenSpaceAmbientOcclusion>();
            if (ssao != null)
            {
                return ssao;
            }
        }
        return null;
    }

    private void RestoreSsao()
    {
        // An SSAO feature created here is removed and destroyed; a borrowed one gets its saved
        // settings and active state back.
        if (ssao != null)
        {
            if (ssaoIsOurs)
            {
                if (rendererData != null)
                {
                    rendererData.rendererFeatures.Remove(ssao);
                    rendererData.SetDirty();
                }
                Object.Destroy(ssao);
            }
            else if (ssaoSaved)
            {
                var set = ssao.m_Settings;
                if (set != null)
                {
                    set.Intensity = oldSsaoIntensity;
                    set.Radius = oldSsaoRadius;
                    set.DirectLightingStrength = oldSsaoDirect;
                    set.SampleCount = oldSsaoSamples;
                    set.Downsample = oldSsaoDownsample;
                    set.Source = oldSsaoSource;
                    set.NormalSamples = oldSsaoNormals;
                }
                ssao.SetActive(oldSsaoActive);
            }
        }
        // Clearing these makes the next Apply search the renderer again and save afresh.
        ssao = null;
        ssaoIsOurs = false;
        ssaoSaved = false;
        rendererData = null;
    }

    #endregion

    #region Fog

    private void UpdateFog(RTXSettings s)
    {
        // Saved once per cycle; OnSceneChanged or RestoreFog clear the flag so the next call saves
        // again.
        if (!fogSaved)
        {
            oldFog = RenderSettings.fog;
            oldFogMode = RenderSettings.fogMode;
            oldFogDensity = RenderSettings.fogDensity;
            oldFogColor = RenderSettings.fogColor;
            fogSaved = true;
        }

        if (!s.Fog)
        {
            // Writing the saved fog on every call keeps the game's fog while the option is off.
            PutFogBack();
            return;
        }

        RenderSettings.fog = true;
        // Density has a floor of 0, and the three-argument Color constructor gives alpha 1.
        RenderSettings.fogMode = FogMode.ExponentialSquared;
        RenderSettings.fogDensity = Mathf.Max(0f, s.FogDensity);
        RenderSettings.fogColor = new Color(s.FogR, s.FogG, s.FogB);
    }

    private void RestoreFog()
    {
        if (fogSaved)
        {
            PutFogBack();
        }
        fogSaved = false;
    }

    private void PutFogBack()
    {
        RenderSettings.fog = oldFog;
        RenderSettings.fogMode = oldFogMode;
        RenderSettings.fogDensity = oldFogDensity;
        RenderSettings.fogColor = oldFogColor;
    }

    #endregion

    #region Quality of life

    private void UpdateQuality(RTXSettings s)
    {
        if (!qualitySaved)
        {
            oldMipLimit = QualitySettings.masterTextureLimit;
            oldLodBias = QualitySettings.lodBias;
            oldMaxLod = QualitySettings.maximumLODLevel;
            oldAniso = QualitySettings.anisotropicFiltering;
            oldFrameRate = Application.targetFrameRate;
            oldVSync = QualitySettings.vSyncCount;
            qualitySaved = true;
        }

        // A positive limit is capped at 4, so 6 becomes 4; zero or a negative value keeps the
        // saved limit.
        QualitySettings.masterTextureLimit = s.TextureMipLimit > 0 ? Mathf.Clamp(s.TextureMipLimit, 0, 4) : oldMipLimit;

        if (s.LowDetailModels)
        {
            // A tiny LOD bias switches models to their lower-detail levels almost at once, and
            // anisotropic filtering is turned off.
            QualitySettings.lodBias = 0.01f;
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
        }
        else
        {
            QualitySettings.lodBias = oldLodBias;
            QualitySettings.maximumLODLevel = oldMaxLod;
            QualitySettings.anisotropicFiltering = oldAniso;
        }

        if (s.FpsCap > 0)
        {
            // Unity ignores targetFrameRate while vSyncCount is above 0, so vsync is turned off
            // first; caps below 5 become 5.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = Mathf.Max(5, s.FpsCap);
        }
        else
        {
            QualitySettings.vSyncCount = oldVSync;
            Application.targetFrameRate = oldFrameRate;
        }
    }

    private void RestoreQuality()
    {
        // Only writes back after UpdateQuality has saved; then it clears the flag so the next
        // Apply saves again.
        if (!qualitySaved)
        {
            return;
        }
        QualitySettings.masterTextureLimit = oldMipLimit;
        QualitySettings.lodBias = oldLodBias;
        QualitySettings.maximumLODLevel = oldMaxLod;
        QualitySettings.anisotropicFiltering = oldAniso;
        QualitySettings.vSyncCount = oldVSync;
        Application.targetFrameRate = oldFrameRate;
        qualitySaved = false;
    }

    #endregion

    #region Dynamic shadows

    private void UpdateLights(RTXSettings s)
    {
        // With enhanced shadows off, every changed light is put back and the table emptied.
        if (!s.EnhancedShadows)
        {
            RestoreLights();
            return;
        }

        foreach (var light in Object.FindObjectsOfType<Light>())
        {
            // Only directional lights with hard shadows are changed; a light already made soft no
            // longer matches, and the pointer check skips lights already recorded.
            if (light == null || light.type != LightType.Directional || light.shadows != LightShadows.Hard)
            {
                continue;
            }
            if (lights.ContainsKey(light.Pointer))
            {
                continue;
            }
            lights[light.Pointer] = (light, light.shadows);
            light.shadows = LightShadows.Soft;
        }
    }

    private void RestoreLights()
    {
        // Lights destroyed since they were recorded fail Unity's null check and are skipped.
        foreach (var (light, shadows) in lights.Values)
        {
            if (light != null)
            {
                light.shadows = shadows;
            }
        }
        lights.Clear();
    }

    #endregion
}
