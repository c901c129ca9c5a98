using UnityEngine.XR.OpenXR.Features;

#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.XR.OpenXR.Features;
#endif
#if UNITY_EDITOR
[OpenXRFeature(UiName = "Generic Passthrough",
    BuildTargetGroups = new[] { BuildTargetGroup.Android, BuildTargetGroup.Standalone },
    Company = "Ellarix",
    Version = "1.0.0")]
#endif
public class GenericPassthroughFeature : OpenXRFeature
{
    public static void EnablePassthrough()
    {
        SetEnvironmentBlendMode(UnityEngine.XR.OpenXR.NativeTypes.XrEnvironmentBlendMode.AlphaBlend);
    }
    public static void DisablePassthrough()
    {
        SetEnvironmentBlendMode(UnityEngine.XR.OpenXR.NativeTypes.XrEnvironmentBlendMode.Opaque);
    }
}
