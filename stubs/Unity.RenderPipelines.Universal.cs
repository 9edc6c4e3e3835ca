// Stand-in for the Universal Render Pipeline package (Unity.RenderPipelines.Universal.Runtime): the
// pipeline asset, its renderer data and features, SSAO, the camera data and the post-processing
// volume components. Nothing is rendered; each holds the values it is given.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// These enums hold only some of URP's members, so their numbers can differ: URP's
    /// AntialiasingMode also has FXAA before SMAA, and UpscalingFilterSelection has Linear before
    /// Point.
    /// </summary>
    public enum AntialiasingMode { None, SubpixelMorphologicalAntiAliasing }
    public enum AntialiasingQuality { Low, High }
    public enum UpscalingFilterSelection { Auto, Point, FSR }
    public enum TonemappingMode { None, ACES }
    public enum DepthOfFieldMode { Off, Bokeh }
    public enum MotionBlurMode { CameraOnly }
    public enum MotionBlurQuality { Low, High }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        /// <summary>
        /// URP clamps renderScale to 0.1..2 when it is set; here any value is kept.
        /// </summary>
        public float renderScale { get; set; } = 1f;
        public UpscalingFilterSelection upscalingFilter { get; set; }
        public bool fsrOverrideSharpness { get; set; }
        public float fsrSharpness { get; set; }
        public bool supportsHDR { get; set; }
        public bool supportsCameraDepthTexture { get; set; }
        public float shadowDistance { get; set; }
        /// <summary>
        /// URP throws when shadowCascadeCount is set outside 1..4; this stub keeps any value.
        /// </summary>
        public int shadowCascadeCount { get; set; }
        public int mainLightShadowmapResolution { get; set; }
        public bool supportsSoftShadows { get; set; }
        public ScriptableRendererData? scriptableRendererData { get; set; }
    }

    public class ScriptableRendererData : ScriptableObject
    {
        public List<ScriptableRendererFeature> rendererFeatures { get; } = new();

        /// <summary>Tells the pipeline to rebuild the renderer; there is none to rebuild here.</summary>
        public void SetDirty() { }
    }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        public bool isActive { get; private set; } = true;

        public void SetActive(bool active) => isActive = active;
    }

    public class ScreenSpaceAmbientOcclusion : ScriptableRendererFeature
    {
        public ScreenSpaceAmbientOcclusionSettings? m_Settings = new();
    }

    public class ScreenSpaceAmbientOcclusionSettings
    {
        public enum DepthSource { Depth, DepthNormals }
        public enum NormalQuality { Low, High }

        public float Intensity { get; set; } = 3f;
        public float Radius { get; set; } = 0.035f;
        public float DirectLightingStrength { get; set; } = 0.25f;
        public int SampleCount { get; set; } = 4;
        public bool Downsample { get; set; }
        public DepthSource Source { get; set; }
        public NormalQuality NormalSamples { get; set; }
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public AntialiasingMode antialiasing { get; set; }
        public AntialiasingQuality antialiasingQuality { get; set; }
        /// <summary>
        /// In URP, requiresDepthTexture follows the pipeline asset's supportsCameraDepthTexture
        /// until it is set; here it is a plain flag, false by default.
        /// </summary>
        public bool requiresDepthTexture { get; set; }
    }

    public class Bloom : VolumeComponent
    {
        public VolumeParameter<float> intensity = new(0f), threshold = new(0.9f), scatter = new(0.7f);
        public VolumeParameter<bool> highQualityFiltering = new(false);
    }

    public class Tonemapping : VolumeComponent
    {
        public VolumeParameter<TonemappingMode> mode = new(TonemappingMode.None);
    }

    public class ColorAdjustments : VolumeComponent
    {
        public VolumeParameter<float> postExposure = new(0f), contrast = new(0f), saturation = new(0f);
    }

    public class WhiteBalance : VolumeComponent
    {
        public VolumeParameter<float> temperature = new(0f);
    }

    public class SplitToning : VolumeComponent
    {
        public VolumeParameter<Color> shadows = new(new Color(0.5f, 0.5f, 0.5f)), highlights = new(new Color(0.5f, 0.5f, 0.5f));
        public VolumeParameter<float> balance = new(0f);
    }

    public class LiftGammaGain : VolumeComponent
    {
        public VolumeParameter<Vector4> lift = new(new Vector4(1f, 1f, 1f, 0f)), gamma = new(new Vector4(1f, 1f, 1f, 0f)), gain = new(new Vector4(1f, 1f, 1f, 0f));
    }

    public class ShadowsMidtonesHighlights : VolumeComponent
    {
        public VolumeParameter<Vector4> shadows = new(new Vector4(1f, 1f, 1f, 0f)), midtones = new(new Vector4(1f, 1f, 1f, 0f)), highlights = new(new Vector4(1f, 1f, 1f, 0f));
    }

    public class DepthOfField : VolumeComponent
    {
        public VolumeParameter<DepthOfFieldMode> mode = new(DepthOfFieldMode.Off);
        public VolumeParameter<float> focusDistance = new(10f), aperture = new(5.6f), focalLength = new(50f), bladeCurvature = new(1f);
        public VolumeParameter<int> bladeCount = new(5);
    }

    public class MotionBlur : VolumeComponent
    {
        public VolumeParameter<MotionBlurMode> mode = new(MotionBlurMode.CameraOnly);
        public VolumeParameter<MotionBlurQuality> quality = new(MotionBlurQuality.Low);
        public VolumeParameter<float> intensity = new(0f), clamp = new(0.05f);
    }

    public class Vignette : VolumeComponent
    {
        public VolumeParameter<float> intensity = new(0f), smoothness = new(0.2f);
    }

    public class ChromaticAberration : VolumeComponent
    {
        public VolumeParameter<float> intensity = new(0f);
    }

    public class LensDistortion : VolumeComponent
    {
        public VolumeParameter<float> intensity = new(0f), scale = new(1f);
    }

    public class FilmGrain : VolumeComponent
    {
        public VolumeParameter<float> intensity = new(0f);
    }
}
