// Stand-in for the Unity engine's scene environment and quality settings (UnityEngine): RenderSettings (fog, ambient
// light, skybox), FogMode, AmbientMode, QualitySettings, DynamicGI and Gizmos. Plain: the settings keep the values
// written to them (starting at a new scene's values); nothing is lit, fogged or drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static float ambientIntensity { get; set; } = 1f;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Material skybox { get; set; }

        /// <summary>Back to a new scene's values (for the host's Reset).</summary>
        internal static void ResetState()
        {
            fog = false;
            fogMode = FogMode.ExponentialSquared;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogDensity = 0.01f;
            ambientMode = AmbientMode.Skybox;
            ambientIntensity = 1f;
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
            skybox = null;
        }
    }

    public static class QualitySettings
    {
        /// <summary>Vertical blanks to wait per frame (0 = off); kept, frames are not paced by it.</summary>
        public static int vSyncCount { get; set; } = 1;
        internal static void ResetState() { vSyncCount = 1; }
    }

    public static class DynamicGI
    {
        /// <summary>Would recompute the ambient probe from the skybox; nothing to do here.</summary>
        public static void UpdateEnvironment() { }
    }

    /// <summary>Editor gizmos: the colour is kept, the drawing calls do nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}
