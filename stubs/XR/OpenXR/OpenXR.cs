// Stands in for the OpenXR plug-in (UnityEngine.XR.OpenXR: OpenXRLoader, OpenXRRuntime, OpenXRFeature, NativeTypes.XrEnvironmentBlendMode; OpenXRNative.Session_State): no runtime is present; a feature keeps the blend mode it sets.
using UnityEngine.XR.Management;

namespace UnityEngine.XR.OpenXR
{
    public class OpenXRLoader : XRLoader
    {
    }

    public static class OpenXRRuntime
    {
        public static string name { get { return ""; } }
    }
}

namespace UnityEngine.XR.OpenXR.NativeTypes
{
    public enum XrEnvironmentBlendMode { None = 0, Opaque = 1, Additive = 2, AlphaBlend = 3 }
}

namespace UnityEngine.XR.OpenXR.Features
{
    using UnityEngine.XR.OpenXR.NativeTypes;

    public abstract class OpenXRFeature : ScriptableObject
    {
        static XrEnvironmentBlendMode blendMode = XrEnvironmentBlendMode.Opaque;
        static OpenXRFeature() { EngineLoop.EngineReset += () => blendMode = XrEnvironmentBlendMode.Opaque; }

        protected static void SetEnvironmentBlendMode(XrEnvironmentBlendMode mode) { blendMode = mode; }
        protected static XrEnvironmentBlendMode GetEnvironmentBlendMode() { return blendMode; }

        protected virtual void OnSessionCreate(ulong xrSession) { }
        protected virtual void OnSessionBegin(ulong xrSession) { }
        protected virtual void OnSessionStateChange(int oldState, int newState) { }
        protected virtual void OnSessionEnd(ulong xrSession) { }
        protected virtual void OnSessionExiting(ulong xrSession) { }
    }
}

// The OpenXR session states that the parts compare against (values as in the OpenXR specification's XrSessionState).
public static class OpenXRNative
{
    public enum Session_State { SESSION_STATE_VISIBLE = 4, SESSION_STATE_FOCUSED = 5 }
}
