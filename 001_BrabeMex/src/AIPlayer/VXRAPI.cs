using UnityEngine;

namespace AIPlayer
{
    /// <summary>
    /// Addresses of the AI experience platform: the REST API base (lessons, their resources and
    /// saved session files), the folder of versioning files (v1_keymaps.json) and the asset
    /// bundle store, laid out by bundle type, platform and bundle version.
    /// </summary>
    public static class VXRAPI
    {
        // Ends with "/" so callers append "lessons/...", "files/..." directly.
        public static string baseURL = "https://api.learnlab.example/api/v1/";

        public static string versioningUrl = "https://cdn.example/ai/Versioning/";

        public static string bundlesBaseURL = "https://cdn.example/ai/Bundles/";

        public static string bundlesVersion = "v1";

        // "Objects" bundles are kept under this subfolder; every other type under labsSubdirectory.
        public static string internalObjectsSubdirectory = "Internal";

        public static string labsSubdirectory = "Labs";

        /// <summary>
        /// The bundle folder of the running player; editors and other platforms use the Windows
        /// bundles.
        /// </summary>
        public static string platform
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.Android: return "Android";
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.OSXEditor: return "OSX";
                    case RuntimePlatform.LinuxPlayer:
                    case RuntimePlatform.LinuxEditor: return "Linux";
                    case RuntimePlatform.WebGLPlayer: return "WebGL";
                    default: return "Windows";
                }
            }
        }
    }
}
