// Stands in for UnityEngine.Application: the data folders under one folder that PROGRAM_DATA names, log events and Quit.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum SystemLanguage { English = 10, Unknown = 42 }

    public static class Application
    {
        static string dataRoot;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();

        internal static string DataRoot
        {
            get
            {
                if (dataRoot == null)
                {
                    string env = Environment.GetEnvironmentVariable("PROGRAM_DATA");
                    dataRoot = Path.GetFullPath(string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "program-data") : env);
                }
                return dataRoot;
            }
        }
        static string Folder(string name) { string p = Path.Combine(DataRoot, name); Directory.CreateDirectory(p); return p; }

        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string dataPath { get { return Folder("Data"); } }
        public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }
        /// <summary>
        /// isPlaying and IsPlaying always return true here. isEditor, isMobilePlatform, platform,
        /// systemLanguage and internetReachability are fixed whatever machine runs the code,
        /// whereas Unity reports the real player and device.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool IsPlaying(Object obj) { return true; }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isFocused { get; internal set; } = true;
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>
        /// version, productName and companyName can be set in this stub; in Unity they are
        /// read-only and come from the player settings.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Program";
        public static string companyName { get; set; } = "Program";
        public static string identifier { get; set; } = "com.program.app";
        public static string unityVersion { get { return "2022.3.0f1"; } }
        public static string absoluteURL { get; set; } = "";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        public static event Action<string> deepLinkActivated;
        public static event LowMemoryCallback lowMemory;
        public static event Action onBeforeRender;

        public static void Quit() { Quit(0); }
        /// <summary>
        /// exitCode is ignored here. As in Unity, any wantsToQuit handler that returns false
        /// cancels the quit. Otherwise the quit is only requested of EngineLoop, which finishes it
        /// later.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            EngineLoop.RequestQuit();
        }
        internal static void FinishQuit()
        {
            foreach (var go in EngineLoop.AllGameObjects())
                foreach (var c in go.ComponentList.ToArray()) if (c is MonoBehaviour) EngineLoop.Call(c, "OnApplicationQuit");
            quitting?.Invoke();
        }
        /// <summary>
        /// The URL is only logged here, whereas Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        internal static void RaiseBeforeRender() { onBeforeRender?.Invoke(); }
        internal static void RaiseFocusChanged(bool hasFocus) { focusChanged?.Invoke(hasFocus); }
        internal static void RaiseDeepLink(string url) { absoluteURL = url; deepLinkActivated?.Invoke(url); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        internal static void Reset(string root)
        {
            dataRoot = root == null ? null : Path.GetFullPath(root);
            logMessageReceived = null; logMessageReceivedThreaded = null; quitting = null; wantsToQuit = null;
            focusChanged = null; deepLinkActivated = null; lowMemory = null; onBeforeRender = null;
            absoluteURL = ""; isFocused = true;
        }
    }
}
