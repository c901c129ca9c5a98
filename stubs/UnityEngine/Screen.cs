// Stands in for UnityEngine.Screen, Cursor, SystemInfo, Resolution, RefreshRate and SleepTimeout: a fixed plain display and device
// (no foveated rendering, no graphics API).
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }
    public struct RefreshRate { public uint numerator; public uint denominator; public double value { get { return denominator == 0 ? 0 : (double)numerator / denominator; } } }
    public struct Resolution { public int width; public int height; public int refreshRate; public RefreshRate refreshRateRatio; }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
    public enum FoveatedRenderingCaps { None = 0, FoveationImage = 1, NonUniformRaster = 2, ModeChangeOnlyBeforeRenderTargetSet = 4 }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        /// <summary>
        /// Fixed at 96 here, whatever the monitor, where Unity reports the display's real DPI.
        /// </summary>
        public static float dpi { get { return 96f; } }
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; }
        /// <summary>
        /// The refresh rate is fixed at 60 Hz here, whatever the display.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } }; } }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in"; } }
        public static string deviceName { get { return "Stand-in"; } }
        public static string deviceUniqueIdentifier { get { return "00000000000000000000000000000000"; } }
        public static string graphicsDeviceName { get { return "None"; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static string processorType { get { return "Stand-in"; } }
        public static int systemMemorySize { get { return 8192; } }
        public static FoveatedRenderingCaps foveatedRenderingCaps { get { return FoveatedRenderingCaps.None; } }
        /// <summary>
        /// Always Null here, as if no graphics device existed, where Unity reports the graphics API
        /// in use.
        /// </summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
    }
}
