// Stands in for UnityEngine.XR.XRDisplaySubsystem, XRInputSubsystem, TrackingOriginModeFlags and XRSettings: no headset is loaded; subsystems a host adds keep what they are set to.
using System;

namespace UnityEngine.XR
{
    public abstract class XRSubsystemBase : ISubsystem
    {
        public bool running { get; private set; }
        public void Start() { running = true; }
        public void Stop() { running = false; }
    }

    public class XRDisplaySubsystem : XRSubsystemBase
    {
        [Flags] public enum FoveatedRenderingFlags { None = 0, GazeAllowed = 1 }

        public float foveatedRenderingLevel { get; set; }
        public FoveatedRenderingFlags foveatedRenderingFlags { get; set; }
        // Stand-in: the refresh rate the display reports (0: it reports none).
        public float displayRefreshRate { get; set; }
        public bool TryGetDisplayRefreshRate(out float refreshRate) { refreshRate = displayRefreshRate; return running && displayRefreshRate > 0f; }
    }

    [Flags]
    public enum TrackingOriginModeFlags { Unknown = 0, Device = 1, Floor = 2, TrackingReference = 4, Unbounded = 8 }

    public class XRInputSubsystem : XRSubsystemBase
    {
        TrackingOriginModeFlags currentMode = TrackingOriginModeFlags.Device;
        public event Action<XRInputSubsystem> trackingOriginUpdated;

        // A headset tracks from the device or the floor.
        public bool TrySetTrackingOriginMode(TrackingOriginModeFlags origin)
        {
            if (origin != TrackingOriginModeFlags.Device && origin != TrackingOriginModeFlags.Floor) return false;
            if (currentMode != origin) { currentMode = origin; trackingOriginUpdated?.Invoke(this); }
            return true;
        }
    }

    public static class XRSettings
    {
        static XRSettings() { EngineLoop.EngineReset += () => loadedDeviceName = ""; }
        // Stand-in: empty while no headset is loaded.
        public static string loadedDeviceName { get; set; } = "";
    }
}
