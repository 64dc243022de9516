// Stand-in for the Universal Render Pipeline package (UnityEngine.Rendering.Universal): the post-processing volume
// components the game drives (ColorAdjustments, Bloom, WhiteBalance, Vignette, ShadowsMidtonesHighlights,
// Tonemapping), the URP asset's quality settings and DecalProjector. Plain: parameters start at URP's defaults and
// hold what is written; nothing is post-processed or projected.
namespace UnityEngine.Rendering.Universal
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ColorParameter colorFilter = new ColorParameter(Color.white);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
        public ColorParameter tint = new ColorParameter(Color.white);
    }

    public sealed class WhiteBalance : VolumeComponent
    {
        public ClampedFloatParameter temperature = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter tint = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public sealed class Vignette : VolumeComponent
    {
        public ColorParameter color = new ColorParameter(Color.black);
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
    }

    /// <summary>Shadows, midtones and highlights as (r, g, b, offset); the ranges as start/end values.</summary>
    public sealed class ShadowsMidtonesHighlights : VolumeComponent
    {
        public Vector4Parameter shadows = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
        public Vector4Parameter midtones = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
        public Vector4Parameter highlights = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
        public MinFloatParameter shadowsStart = new MinFloatParameter(0f, 0f);
        public MinFloatParameter shadowsEnd = new MinFloatParameter(0.3f, 0f);
        public MinFloatParameter highlightsStart = new MinFloatParameter(0.55f, 0f);
        public MinFloatParameter highlightsEnd = new MinFloatParameter(1f, 0f);
    }

    public enum TonemappingMode { None, Neutral, ACES }

    public sealed class TonemappingModeParameter : VolumeParameter<TonemappingMode>
    {
        public TonemappingModeParameter(TonemappingMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public sealed class Tonemapping : VolumeComponent
    {
        public TonemappingModeParameter mode = new TonemappingModeParameter(TonemappingMode.None);
    }

    /// <summary>The URP asset: the quality settings the game changes at run time (values of a new asset).</summary>
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] int m_MSAA = 1;
        [SerializeField] float m_RenderScale = 1f;
        [SerializeField] float m_ShadowDistance = 50f;
        [SerializeField] bool m_RequireDepthTexture;
        [SerializeField] bool m_RequireOpaqueTexture;

        public int msaaSampleCount { get => m_MSAA; set => m_MSAA = value; }
        public float renderScale { get => m_RenderScale; set => m_RenderScale = Mathf.Clamp(value, 0.1f, 2f); }
        public float shadowDistance { get => m_ShadowDistance; set => m_ShadowDistance = Mathf.Max(0f, value); }
        public bool supportsCameraDepthTexture { get => m_RequireDepthTexture; set => m_RequireDepthTexture = value; }
        public bool supportsCameraOpaqueTexture { get => m_RequireOpaqueTexture; set => m_RequireOpaqueTexture = value; }
    }

    /// <summary>Projects a decal material (nothing is projected; the material is kept).</summary>
    public class DecalProjector : MonoBehaviour
    {
        [SerializeField] Material m_Material;
        public Material material { get => m_Material; set => m_Material = value; }
    }
}
