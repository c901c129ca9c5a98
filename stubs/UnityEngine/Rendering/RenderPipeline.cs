// Stands in for UnityEngine.Rendering's pipeline settings and the Universal pipeline's asset and camera data: plain values that are kept.
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        static GraphicsSettings() { EngineLoop.EngineReset += () => defaultRenderPipeline = null; }
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        public static RenderPipelineAsset currentRenderPipeline { get { return QualitySettings.renderPipeline != null ? QualitySettings.renderPipeline : defaultRenderPipeline; } }
    }

    // The debug window's UI types; the parts only import the class statically.
    public class DebugUI { }
}

namespace UnityEngine.Rendering.Universal
{
    public enum CameraOverrideOption { Off, On, UsePipelineSettings }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale { get; set; } = 1f;
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public bool allowXRRendering { get; set; } = true;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
