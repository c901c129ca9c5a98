using System.IO;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace BrabeMex.Startup
{
    /// <summary>
    /// The module download flow, as a state machine on the persistent object. A module asked for
    /// (<see cref="DownloadOrLoadModule"/>) goes on the docket; the cache check then keeps the bundle
    /// already held when it is the same module and version, takes an installed offline bundle from
    /// StreamingAssets, or downloads the bundle from the labs' blob storage. A locked module is never
    /// fetched. The bundle that came in is kept with its module (<see cref="CurrentStoredModule"/>) for
    /// the join state to load the module's scenes from.
    /// </summary>
    public class VXRLDownloadState : PunStateMachine
    {
        public static VXRLDownloadState Instance { get; private set; }

        /// <summary>Null until the download state exists.</summary>
        public static string CurrentState => Instance ? Instance.GetCurrentState : null;

        /// <summary>
        /// The build target folder the bundles are published under for this platform.
        /// </summary>
        public static string CurrentBuild
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.Android: return "Android";
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor: return "StandaloneWindows64";
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.OSXEditor: return "StandaloneOSX";
                    case RuntimePlatform.WebGLPlayer: return "WebGL";
                    default: return "StandaloneLinux64";
                }
            }
        }

        /// <summary>The module most recently asked for, whose bundle is being checked or fetched.</summary>
        public VXRLModuleInfo OnTheDocketToDownload { get; private set; }

        /// <summary>The module the current download is for; it stays set while that module is played.</summary>
        public VXRLModuleInfo CurrentModule { get; private set; }

        /// <summary>The module whose bundle is held, ready to load.</summary>
        public VXRLModuleInfo CurrentStoredModule { get; private set; }

        /// <summary>The bundle of <see cref="CurrentStoredModule"/>.</summary>
        public AssetBundle StoredBundle { get; private set; }

        /// <summary>The download bar as last shown, for a bar handler of a later scene to pick up.</summary>
        public DownloadBarHandler.DownloadBarData CachedDownloadBar { get; set; }

        private Hash128 storedVersion;
        private UnityWebRequest request;
        private AssetBundleCreateRequest loading;

        public override void Awake()
        {
            if (Instance && Instance != this)
            {
                Destroy(this);
                return;
            }
            Instance = this;
            base.Awake();

            RegisterState("NothingToDownload");
            // The check runs on the next frame, so the state is seen by those who wait for it to pass.
            RegisterState("CheckingForCache", onUpdate: CheckForCache);
            RegisterState("DownloadingModule", onEnter: StartDownload, onUpdate: FollowDownload);
            RegisterState("DownloadsComplete", onEnter: () => DownloadBarHandler.UpdateBar(1f, true));
            RegisterState("DownloadsFailed", onEnter: () => DownloadBarHandler.UpdateBar(1f, true, true));

            StartMachine("NothingToDownload", autoSync: false, onBeforeRender: false);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Puts the module on the docket and checks the cache for it. Asking again for the module whose
        /// bundle is held, or the one being fetched, changes nothing.
        /// </summary>
        public void DownloadOrLoadModule(VXRLModuleInfo module)
        {
            if (module == null) return;
            if (OnTheDocketToDownload == module && (GetCurrentState == "CheckingForCache" || GetCurrentState == "DownloadingModule"))
                return;
            if (CurrentStoredModule?.ModuleID == module.ModuleID && StoredBundle && storedVersion == module.NexusVersionHash && GetCurrentState == "DownloadsComplete")
            {
                OnTheDocketToDownload = module;
                CurrentModule = module;
                return;
            }

            DisposeRequest();
            OnTheDocketToDownload = module;
            CurrentModule = module;
            SetState("CheckingForCache");
        }

        private void CheckForCache()
        {
            VXRLModuleInfo module = OnTheDocketToDownload;
            if (module == null)
            {
                SetState("NothingToDownload");
                return;
            }

            // The licence gate: a module that is neither free, bought, unlocked by a launch link nor by
            // developer settings is not fetched.
            if (!module.Unlocked)
            {
                VXRLDebugLogger.Logger?.NexusLog($"Download refused: {module.ModuleID} is locked", VXRLDebugLogger.LogType.MODULE_INFO, LogType.Warning);
                SetState("DownloadsFailed");
                return;
            }

            if (CurrentStoredModule?.ModuleID == module.ModuleID && StoredBundle && storedVersion == module.NexusVersionHash)
            {
                SetState("DownloadsComplete");
                return;
            }

            SetState("DownloadingModule");
        }

        private void StartDownload()
        {
            VXRLModuleInfo module = OnTheDocketToDownload;
            DownloadBarHandler.UpdateBar(0f);
            // Offline, a module installed with the build is read from StreamingAssets; anything else comes
            // through the web request, which the bundle cache answers for a version already downloaded.
            string installed = VXRLOfflineLabsSettings.ShouldConnectToInternet ? null : InstalledBundlePath(module.ModuleID);
            if (installed != null)
            {
                loading = AssetBundle.LoadFromFileAsync(installed);
                return;
            }
            request = UnityWebRequestAssetBundle.GetAssetBundle(module.DownloadBundleLocation, module.NexusVersionHash);
            request.SendWebRequest();
        }

        private static string InstalledBundlePath(string moduleID)
        {
            string folder = Path.Combine(Application.streamingAssetsPath, "OfflineModules");
            if (!Directory.Exists(folder)) return null;
            foreach (string file in Directory.GetFiles(folder))
                if (string.Equals(Path.GetFileName(file), moduleID, System.StringComparison.OrdinalIgnoreCase))
                    return file;
            return null;
        }

        private void FollowDownload()
        {
            VXRLModuleInfo module = OnTheDocketToDownload;
            if (loading != null)
            {
                if (!loading.isDone) return;
                AssetBundle installed = loading.assetBundle;
                loading = null;
                SetState(Store(module, installed, module.NexusVersionHash) ? "DownloadsComplete" : "DownloadsFailed");
                return;
            }
            if (request == null) return;
            if (!request.isDone)
            {
                DownloadBarHandler.UpdateBar(request.downloadProgress);
                return;
            }

            UnityWebRequest done = request;
            request = null;
            AssetBundle bundle = done.result == UnityWebRequest.Result.Success ? DownloadHandlerAssetBundle.GetContent(done) : null;
            if (bundle == null)
                VXRLDebugLogger.Logger?.NexusLog($"Download of {module.ModuleID} failed: {done.error}", VXRLDebugLogger.LogType.MODULE_INFO, LogType.Error);
            done.Dispose();
            SetState(Store(module, bundle, module.NexusVersionHash) ? "DownloadsComplete" : "DownloadsFailed");
        }

        private bool Store(VXRLModuleInfo module, AssetBundle bundle, Hash128 version)
        {
            if (bundle == null) return false;
            if (StoredBundle && StoredBundle != bundle) StoredBundle.Unload(true);
            StoredBundle = bundle;
            storedVersion = version;
            CurrentStoredModule = module;
            return true;
        }

        /// <summary>
        /// Stops a download under way; the docket empties and the bundle already held stays.
        /// </summary>
        public void AbortCurrentDownload(string reason)
        {
            VXRLDebugLogger.Logger?.NexusLog($"Download aborted ({reason})", VXRLDebugLogger.LogType.MODULE_INFO, LogType.Log);
            DisposeRequest();
            OnTheDocketToDownload = null;
            CurrentModule = null;
            SetState("NothingToDownload");
        }

        /// <summary>
        /// Drops the held bundle and the downloaded bundles cache, then runs the given event.
        /// </summary>
        public void ClearCache(UnityEvent afterClear)
        {
            DisposeRequest();
            if (StoredBundle) StoredBundle.Unload(true);
            StoredBundle = null;
            storedVersion = default;
            CurrentStoredModule = null;
            OnTheDocketToDownload = null;
            CurrentModule = null;
            Caching.ClearCache();
            SetState("NothingToDownload");
            afterClear?.Invoke();
        }

        /// <summary>
        /// Back in the lobby: nothing is on the docket nor played; the held bundle stays for the next visit.
        /// </summary>
        internal void ReturnedToLobby()
        {
            DisposeRequest();
            OnTheDocketToDownload = null;
            CurrentModule = null;
            SetState("NothingToDownload");
        }

        private void DisposeRequest()
        {
            loading = null;
            if (request == null) return;
            request.Abort();
            request.Dispose();
            request = null;
        }
    }
}
