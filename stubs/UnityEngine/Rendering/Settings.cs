// Stands in for UnityEngine.QualitySettings and RenderSettings: they keep what they are set to (cleared on an engine reset).
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}

namespace UnityEngine
{
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static class QualitySettings
    {
        static QualitySettings() { EngineLoop.EngineReset += Reset; }
        static void Reset() { renderPipeline = null; vSyncCount = 1; realtimeReflectionProbes = true; }

        public static RenderPipelineAsset renderPipeline { get; set; }
        public static int vSyncCount { get; set; } = 1;
        /// <summary>
        /// Always Linear here, whatever the project is set to, where Unity reports the color space
        /// chosen in Player settings.
        /// </summary>
        public static ColorSpace activeColorSpace { get { return ColorSpace.Linear; } }
        public static bool realtimeReflectionProbes { get; set; } = true;
    }

    public static class RenderSettings
    {
        static RenderSettings() { EngineLoop.EngineReset += Reset; }
        static void Reset()
        {
            skybox = null; fog = false; fogDensity = 0.01f;
            ambientMode = AmbientMode.Skybox; ambientSkyColor = new Color(0.212f, 0.227f, 0.259f); ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f);
            ambientGroundColor = new Color(0.047f, 0.043f, 0.035f);
        }

        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static float fogDensity { get; set; } = 0.01f;
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f);
    }
}
