/*
 * Plays the loader and the game around the mod. The constructor resets the engine, points the
 * loader at a UserData folder and loads the GBRTX assembly as the mod. It then installs a URP
 * asset and game settings and loads the Menu scene. LoadScene replaces the camera, sun and fog,
 * and only then calls the mod's OnSceneWasInitialized, so the mod sees these objects already in
 * place. State and Screen read back what the mod changed: pipeline, camera, SSAO feature, the
 * mod's volume, fog, quality, cursor, and the controls drawn last frame.
 */
using System.Globalization;
using System.Reflection;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using static System.FormattableString;

/// <summary>
/// The loader's and the game's part, which neither can play here: loads the mod the way the loader
/// does, and builds the game's scene and settings the way the game has them.
/// </summary>
public sealed class Game
{
    public Game(string userData)
    {
        // Host.Start must come first. It clears every object, the EarlyUpdate hook and all
        // settings, so the mod's frame hook added by LoadMod would be wiped if the order were
        // reversed.
        Host.Start();
        // Set before LoadMod, because the mod's OnInitializeMelon runs inside LoadMod, and any use
        // of the folder there needs it already set.
        MelonEnvironment.UserDataDirectory = userData;
        Mod = MelonAssembly.LoadMod(Assembly.Load("GBRTX"));

        Urp = new UniversalRenderPipelineAsset
        {
            renderScale = 1f,
            upscalingFilter = UpscalingFilterSelection.Auto,
            fsrSharpness = 0.92f,
            supportsHDR = true,
            shadowDistance = 50f,
            shadowCascadeCount = 2,
            mainLightShadowmapResolution = 2048,
            scriptableRendererData = new ScriptableRendererData(),
        };
        GraphicsSettings.defaultRenderPipeline = Urp;
        QualitySettings.lodBias = 2f;
        Application.targetFrameRate = 120;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        // The first scene goes through the same path as later ones, so the mod is told of Menu
        // too; the build index counts from -1, so Menu gets 0.
        LoadScene("Menu");
    }

    public MelonMod Mod { get; }
    public UniversalRenderPipelineAsset Urp { get; }
    public Camera Camera { get; private set; } = null!;
    public Light Light { get; private set; } = null!;

    /// <summary>Loads a scene with its own camera, sun and fog, and tells the mod.</summary>
    public void LoadScene(string name)
    {
        // Loading destroys the previous camera and sun, since nothing here keeps them with
        // DontDestroyOnLoad, so each load makes new ones.
        SceneManager.LoadScene(name);
        // Fog is reapplied on every load, which overwrites fog the mod set in the previous scene
        // before the mod hears of the new one.
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogDensity = 0.02f;
        RenderSettings.fogColor = new Color(0.4f, 0.45f, 0.5f);

        // The MainCamera tag is what lets Camera.main find this camera.
        var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        Camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<UniversalAdditionalCameraData>().renderPostProcessing = true;
        Light = new GameObject("Sun").AddComponent<Light>();
        Light.type = LightType.Directional;
        Light.shadows = LightShadows.Hard;

        // Read after SceneManager.LoadScene, so the index and name are the new scene's.
        Scene scene = SceneManager.GetActiveScene();
        Mod.OnSceneWasInitialized(scene.buildIndex, scene.name);
    }

    /// <summary>One line of the game's rendering state.</summary>
    public string State()
    {
        UniversalRenderPipelineAsset u = Urp;
        // A destroyed camera compares equal to null, so data stays null and the camera fields
        // print empty.
        UniversalAdditionalCameraData? data = Camera == null ? null : Camera.GetComponent<UniversalAdditionalCameraData>();
        ScreenSpaceAmbientOcclusion? ssao = u.scriptableRendererData!.rendererFeatures.OfType<ScreenSpaceAmbientOcclusion>().FirstOrDefault();
        // The mod's volume is found by its object name; a missing object, a missing component or a
        // disabled volume all print "off".
        Volume? volume = GameObject.Find("[Mod] RTX Volume")?.GetComponent<Volume>();
        string effects = volume != null && volume.enabled
            ? "on " + string.Join(",", volume.sharedProfile!.components.Where(c => c.active).Select(c => c.GetType().Name))
            : "off";
        // Invariant keeps a dot as the decimal mark whatever the machine culture, so fsrSharpness
        // prints fsr=0.92, never 0,92.
        return string.Join(" | ",
            Invariant($"URP scale={u.renderScale} filter={u.upscalingFilter} fsr={u.fsrSharpness} hdr={u.supportsHDR} depth={u.supportsCameraDepthTexture} shadows={u.shadowDistance}/{u.shadowCascadeCount}/{u.mainLightShadowmapResolution}/soft={u.supportsSoftShadows}"),
            $"camera post={data?.renderPostProcessing} aa={data?.antialiasing} depth={data?.requiresDepthTexture}",
            $"SSAO {(ssao == null ? "none" : ssao.isActive ? "on" : "off")}",
            $"volume {effects}",
            Invariant($"fog {RenderSettings.fog} {RenderSettings.fogMode} {RenderSettings.fogDensity}"),
            Invariant($"quality tex={QualitySettings.masterTextureLimit} lod={QualitySettings.lodBias} aniso={QualitySettings.anisotropicFiltering} vsync={QualitySettings.vSyncCount} fps={Application.targetFrameRate}"),
            $"light {(Light == null ? "none" : Light.shadows)}",
            $"cursor visible={Cursor.visible} {Cursor.lockState}");
    }

    /// <summary>The screen: one line for each control drawn in the last frame.</summary>
    public static string Screen()
    {
        // Each control prints kind, x, y, width, height, its quoted text with newlines escaped,
        // and its background as #RRGGBBAA, or "-" when it has none.
        return string.Concat(GUI.Drawn.Select(c => string.Format(CultureInfo.InvariantCulture,
            "{0} {1} {2} {3} {4} \"{5}\" {6}\n", c.Kind, c.Rect.x, c.Rect.y, c.Rect.width, c.Rect.height,
            c.Text.Replace("\n", "\\n"), c.Background is { } b ? $"#{Byte(b.r)}{Byte(b.g)}{Byte(b.b)}{Byte(b.a)}" : "-")));
    }

    /// <summary>
    /// Clamps to 0..1 and scales to two hex digits: 0.5 gives 127.5, which rounds to even as 128,
    /// or "80"; 1.2 gives "FF".
    /// </summary>
    private static string Byte(float f) => ((int)Math.Round(Mathf.Clamp01(f) * 255f)).ToString("X2");
}
