/*
 * Shows a hidden diagnostics panel with a live text snapshot of device, memory, frame rate, app,
 * account, Photon and voice state, and can upload that snapshot with a six-character code. Five
 * quick SpecialOpen calls open the panel. While it is visible and not paused, Update rebuilds the
 * text each frame from the smoothed frame time and the ram and ping strings, which two
 * InvokeRepeating timers refresh. BuildDebugSnapshotText is the shared builder: BuildDebugDataJson
 * strips its rich-text tags and puts it first in a JSON list ahead of
 * DebugLogAdditionalInfo.AdditionalInfos. SubmitData posts that JSON and then swaps the original
 * screen for a success or error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using System.Text.RegularExpressions;
using BrabeMex;
using UnityEngine;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Voice.PUN;
using UnityEngine.Networking;
using BrabeMex.Startup;
using UnityEngine.Profiling;
using System.Threading.Tasks;
using System.Text;

public class MenuDebugLogHandler : MonoBehaviour
{

    #region Private Variables
    [SerializeField]
    private GameObject debugScreen, submittedScreen, originalScreen;
    [SerializeField]
    private TextMeshProUGUI debugText, successText, errorText;

    /// <summary>
    /// While true, the displayed text is frozen and the ram and ping timers skip their refresh, but
    /// the panel stays open.
    /// </summary>
    bool pause = false;
    /// <summary>
    /// Both start null and are appended as empty text until the first timer tick that runs while
    /// the panel is visible.
    /// </summary>
    string ram, ping;
    /// <summary>
    /// Exponential moving average of unscaled frame time in seconds; its inverse is the FPS shown
    /// on the panel.
    /// </summary>
    float delta;
    #endregion

    #region Special Open
    int specialOpen = 0;
    float specialOpenCountdown = 0;
    /// <summary>
    /// Each call adds one tap and restarts a one-second window. Update clears the count when the
    /// window runs out and opens the panel at five, so five calls each within a second of the
    /// previous one are needed. Calls are ignored while the panel is already open.
    /// </summary>
    public void SpecialOpen()
    {
        if (debugScreen.activeSelf)
            return;

        specialOpen++;
        specialOpenCountdown = 1f;
    }
    #endregion

    #region Private Methods
    [NaughtyAttributes.Button]
    public void ShowError()
    {
        debugScreen.SetActive(true);
    }

    [NaughtyAttributes.Button]
    public void HideError()
    {
        debugScreen.SetActive(false);
    }

    [NaughtyAttributes.Button]
    public void Pause()
    {
        pause = true;
    }

    [NaughtyAttributes.Button]
    public void Resume()
    {
        pause = false;
    }

    private void Update()
    {
        //Special Open
        if (specialOpenCountdown > 0)
        {
            // Uses scaled time, so the one-second tap window follows Time.timeScale.
            specialOpenCountdown -= Time.deltaTime;
        }
        else if (specialOpenCountdown <= 0 && specialOpen > 0)
        {
            specialOpen = 0;
        }

        if (specialOpen >= 5)
        {
            // Clearing both counters lets the gesture start fresh after the panel is closed again.
            specialOpen = 0;
            specialOpenCountdown = 0;
            ShowError();
        }

        //Used for smoothing between frames
        delta += (Time.unscaledDeltaTime - delta) * 0.1f;

        // The smoothing above runs even while the panel is hidden, so FPS has already settled when
        // it opens. Each frame moves delta 10% toward the latest frame time: a delta of 0.0167 and
        // a 0.0333 s frame give 0.0183, which shows as 55 FPS.
        if (!debugScreen.activeSelf || pause)
            return;

        debugText.text = BuildDebugSnapshotText(ram, ping, Mathf.RoundToInt(1.0f / delta));
    }

    private void Start()
    {
        // RAM refreshes every second and ping every five seconds, both starting after one second.
        // The methods are looked up by name, so renaming them stops the timers.
        InvokeRepeating("LogRAMUsage", 1, 1);
        InvokeRepeating("GetThePing", 1, 5);
    }

    private void GetThePing()
    {
        if (!debugScreen.activeSelf || pause)
            return;

        // Stores a fallback text instead of a number when Photon is not connected.
        ping = PhotonNetwork.IsConnected ? PhotonNetwork.GetPing().ToString() : "Not Connected to Photon";
    }

    private void LogRAMUsage()
    {
        if (!debugScreen.activeSelf || pause)
            return;

        ram = FormatRamUsage();
    }

    /// <summary>
    /// SystemInfo.systemMemorySize is in megabytes, so it is converted to bytes before the
    /// percentage. With 8192 MB of system memory and 2 GiB allocated, this gives "25.0% 2048/8192
    /// MB" with the reserved amount on a second line.
    /// </summary>
    private static string FormatRamUsage()
    {
        // The long literals keep the multiplication in 64-bit, so large memory sizes cannot
        // overflow int.
        long totalMemoryBytes = SystemInfo.systemMemorySize * 1024L * 1024L;
        long reservedMemoryBytes = Profiler.GetTotalReservedMemoryLong();
        long allocatedMemoryBytes = Profiler.GetTotalAllocatedMemoryLong();
        float usagePercentage = (float)allocatedMemoryBytes / totalMemoryBytes * 100f;

        return $"{usagePercentage:F1}% {allocatedMemoryBytes / (1024 * 1024)}/{totalMemoryBytes / (1024 * 1024)} MB\nReserved: {reservedMemoryBytes / (1024 * 1024)} MB";
    }

    /// <summary>
    /// Static and independent of the panel: it reads RAM and ping fresh instead of using the cached
    /// fields, and takes FPS from the current frame alone. It returns an indented JSON array whose
    /// first entry is the plain-text snapshot titled "Debug Log".
    /// </summary>
    public static string BuildDebugDataJson()
    {
        string ram = FormatRamUsage();
        string ping = PhotonNetwork.IsConnected ? PhotonNetwork.GetPing().ToString() : "Not Connected to Photon";
        // Clamping the frame time to at least 0.0001 s avoids dividing by zero and caps the value
        // at 10000.
        int fps = Mathf.RoundToInt(1.0f / Mathf.Max(Time.unscaledDeltaTime, 0.0001f));
        // Removes every TextMeshPro rich-text tag, such as the margin and color tags, so only the
        // readable text reaches the JSON.
        string plainText = Regex.Replace(BuildDebugSnapshotText(ram, ping, fps), "<[^>]*>", "");
        // A new list is built so that inserting at index 0 leaves the shared AdditionalInfos list
        // unchanged.
        List<AdditionalInfo> infos = new List<AdditionalInfo>(DebugLogAdditionalInfo.AdditionalInfos);
        infos.Insert(0, new AdditionalInfo("Debug Log", plainText));
        return JsonConvert.SerializeObject(infos, Formatting.Indented);
    }

    /// <summary>
    /// Builds the multi-line report as TextMeshPro rich text, one "Label: value" entry per line,
    /// with "-" lines between sections. Sections that rely on join, download, menu or voice state
    /// print N/A or a notice, or are left out, when that state is not ready.
    /// </summary>
    public static string BuildDebugSnapshotText(string ram, string ping, int fps)
    {
        StringBuilder sb = new StringBuilder();

        // The margin and negative line-indent give wrapped lines a hanging indent.
        sb.Append($"<margin-left=5%><line-indent=-5%>Debug Log: {DateTime.UtcNow:G} UTC");

        //Device Info
        sb.Append($"\nPlatform & Build: {VXRLInternalMetricsTracker.GetPlatformAndBuild()}");
        sb.Append("\nDevice: " + SystemInfo.deviceModel);

        if (!string.IsNullOrEmpty(UnityEngine.XR.XRSettings.loadedDeviceName))
            sb.Append("\nXR Device: " + UnityEngine.XR.XRSettings.loadedDeviceName);
        sb.Append("\nDevice Fingerprint: " + VXRLDeviceManager.DeviceFingerprint);

        sb.Append("\nCPU: " + SystemInfo.processorType);
        sb.Append($"\nGPU: {SystemInfo.graphicsDeviceName} : {SystemInfo.graphicsDeviceID}");
        sb.Append("\nRAM: " + ram);
        sb.Append($"\nFPS: {fps}");

        //App Info
        sb.Append("\n-\nBrabeMex Version: " + Application.version);
        // Uptime is shown in seconds and minutes, so 150 s appears as 150.0000 seconds (2.50min).
        sb.Append($"\nApp open for: {Time.time:F4} seconds ({Time.time / 60:F2}min)<pos=-5%>");

        // Join state is read only once the instance exists and has started; otherwise N/A is
        // shown.
        if (!VXRLJoinState.Instance || !VXRLJoinState.Instance.HasStarted)
        {
            sb.Append("\nJoin State: N/A");
        }
        else
        {
            sb.Append("\nJoin State: " + VXRLJoinState.Instance.GetCurrentState);
        }

        // The current build target is shown only together with a started download state.
        if (!VXRLDownloadState.Instance || !VXRLDownloadState.Instance.HasStarted)
        {
            sb.Append("\nDownload State: N/A");
        }
        else
        {
            sb.Append("\nDownload State: " + VXRLDownloadState.Instance.GetCurrentState);
            sb.Append("\nCurrent Build Target: " + VXRLDownloadState.CurrentBuild);
        }

        if (VXRLMenu.Initialized)
        {
            // Reported as connected only when internet use is allowed and at least one official
            // module has been listed.
            sb.Append($"\nConnected to Nexus: {VXRLOfflineLabsSettings.ShouldConnectToInternet && OfficialModuleListHolder.Modules.Count > 0}");
            sb.Append($"\nModules loaded: {OfficialModuleListHolder.Modules.Count}");
        }
        else
        {
            sb.Append("\n<color=red>VXRL" + "Menu.Initialized not found</color>");
        }

        if (VXRLMenu.Initialized)
        {
            // DateTime.MinValue marks a timestamp that was never set. No start means no reload was
            // attempted. A start without a completion shows only the attempt time. When both are
            // set, the duration from start to completion is shown.
            if (LabsDontDestroyOnLoad.Instance.OtherData.lastLoadStart == DateTime.MinValue)
            {
                sb.Append("\nAttempted Lobby Reload: Reload was never attempted");
            }
            else if (LabsDontDestroyOnLoad.Instance.OtherData.lastLoadComplete == DateTime.MinValue)
            {
                sb.Append($"\nAttempted Lobby Reload: {LabsDontDestroyOnLoad.Instance.OtherData.lastLoadStart:G} UTC");
            }
            else
            {
                sb.Append($"\nLast Lobby Reload: {LabsDontDestroyOnLoad.Instance.OtherData.lastLoadComplete:G} UTC");
                sb.Append($"\nLast Reload Duration: {(LabsDontDestroyOnLoad.Instance.OtherData.lastLoadComplete - LabsDontDestroyOnLoad.Instance.OtherData.lastLoadStart).TotalSeconds} seconds");
            }
            if (OfficialRoomListHolder.Instance.lastRoomListUpdate == DateTime.MinValue)
            {
                sb.Append("\nRoom List: Room list was never received");
            }
            else
            {
                sb.Append($"\nRoom List Updated: {OfficialRoomListHolder.Instance.lastRoomListUpdate:G} UTC");
                // The private count is derived: 12 available rooms with 9 public gives 3 private.
                sb.Append($"\nPublic rooms: {OfficialRoomListHolder.Instance.GetPublicRoomList.Count}, Private rooms: {OfficialRoomListHolder.Instance.GetAllAvailableRoomList.Count - OfficialRoomListHolder.Instance.GetPublicRoomList.Count}");
            }
        }

        //Account Info
        sb.Append("\n-\nLogged in: " + VXRAccount.Instance.IsLoggedIn);
        if (VXRAccount.Instance.IsLoggedIn)
        {
            sb.Append("\nAccount: " + VXRAccount.Instance.accountInfo.email);
            sb.Append($"\nDemo: {VXRAccount.Instance.IsLoggedInDemoAccount}");
            // Reports only whether a remember-me token key exists in PlayerPrefs, never its value.
            sb.Append($"\nRemember Me Enabled: {PlayerPrefs.HasKey("RememberMeToken")}");

            // A null purchase list and an empty one both print "None".
            if (VXRAccount.Instance.purchases != null && VXRAccount.Instance.purchases.Count > 0)
                sb.Append("\nProducts: " + string.Join(", ", VXRAccount.Instance.purchases.Select(p => p.productID)));
            else
                sb.Append("\nProducts: None");

            sb.Append("\nAccount Role: " + VXRAccount.Instance.accountInfo.role);

            if (string.IsNullOrEmpty(VXRAccount.Instance.accountInfo.current_group.id))
                sb.Append("\nAccount Group: None");
            else
                sb.Append("\nAccount Group: " + VXRAccount.Instance.accountInfo.current_group.id + " (" + VXRAccount.Instance.accountInfo.current_group.name + ")");
        }

        //Local Player Stats
        sb.Append("\nDisplay Name: " + PhotonNetwork.NickName);
        sb.Append($"\nDisplay Name Length: {PhotonNetwork.NickName.Length}");
        // These two lines print "Loading" until the settings manager reports it is ready.
        sb.Append("\nSelected Height: " + (VXRSettingsManager.IsReady ? (VXRSettingsManager.Instance.HeightSetting.ToString() + "m") : "Loading"));
        sb.Append("\nSelected Tracking Mode: " + (VXRSettingsManager.IsReady ? (VXRSettingsManager.Instance.SeatedSetting ? "Seated" : "Standing") : "Loading"));

        //Nexus & Photon States
        sb.Append($"\n-\nOffline Nexus Mode: {!VXRLOfflineLabsSettings.ShouldConnectToInternet}");
        sb.Append($"\nOffline Photon Mode: {!VXRLOfflineLabsSettings.ShouldConnectToPhoton}");
        sb.Append($"\nDisplaying Tutorial Popup: {!VXRSettingsManager.Instance.AlreadySeenTutorial}");

        if (VXRSettingsManager.Instance.UnlockAll)
            sb.Append("\nUnlockAll enabled");

        if (VXRSettingsManager.Instance.DevBundles)
        {
            sb.Append("\nDevBundles enabled");
            // Counts the comma-separated entries, so "a,b,c" gives "3 names cached".
            sb.Append("\nDevBundleList: " + (PlayerPrefs.HasKey("DevBundleList") ? (PlayerPrefs.GetString("DevBundleList").Split(',', StringSplitOptions.None).Length.ToString() + " names cached") : "N/A"));
        }

        if (!string.IsNullOrEmpty(VXRSettingsManager.Instance.DevPrivateOrg))
        {
            sb.Append("\nDevPrivateOrg: " + VXRSettingsManager.Instance.DevPrivateOrg);
        }

        //Photon
        sb.Append("\n-\nPhoton:");
        sb.Append($"\nIs Connected: {PhotonNetwork.IsConnected}");
        sb.Append($"\nIs Connected and Ready: {PhotonNetwork.IsConnectedAndReady}");
        // These extra null checks appear only when connected but not ready. The second one is
        // guarded so it never reads through a null client.
        if (PhotonNetwork.IsConnected && !PhotonNetwork.IsConnectedAndReady) sb.Append($"\nNetworkingClient==null: {(PhotonNetwork.NetworkingClient == null)}");
        if (PhotonNetwork.IsConnected && !PhotonNetwork.IsConnectedAndReady && PhotonNetwork.NetworkingClient != null) sb.Append($"\nLoadBalancingPeer==null: {(PhotonNetwork.NetworkingClient.LoadBalancingPeer == null)}");
        sb.Append($"\nIn Lobby: {PhotonNetwork.InLobby}");
        sb.Append("\nCurrent Lobby: " + (PhotonNetwork.InLobby ? $"{PhotonNetwork.CurrentLobby.Type} {PhotonNetwork.CurrentLobby.Name}" : "None"));
        sb.Append($"\nIn Room: {PhotonNetwork.InRoom}");
        if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null) sb.Append("\nCurrent Room: " + PhotonNetwork.CurrentRoom.Name);
        sb.Append("\nCloud Region: " + PhotonNetwork.CloudRegion);
        sb.Append("\nPhoton Cluster: " + PhotonNetwork.CurrentCluster);
        // A false fallback flag is reported as the fallback having been used.
        sb.Append("\nPhoton Protocol Fallback: " + (PhotonNetwork.NetworkingClient != null ? (PhotonNetwork.NetworkingClient.EnableProtocolFallback ? "Still Available" : "Has Been Used") : "No NetworkingClient"));
        sb.Append("\nPhoton Ping: " + ping);
        sb.Append($"\nConnection State: {PhotonNetwork.NetworkClientState}");
        if (PhotonNetwork.NetworkingClient != null) sb.Append($"\nConnected Server: {PhotonNetwork.NetworkingClient.Server}");
        else sb.Append($"\nNo LoadBalancingClient");
        sb.Append("\nPhoton GameVersion: " + PhotonNetwork.GameVersion);
        sb.Append("\nLoadBalancingClient AppVersion: " + (PhotonNetwork.NetworkingClient != null ? PhotonNetwork.NetworkingClient.AppVersion : "null"));

        //Photon Voice
        sb.Append("\n-\nPhoton Voice:" + (PhotonVoiceFixer.InUse ? "" : " null"));
        if (PhotonVoiceFixer.InUse)
        {
            sb.Append($"\nPunVoiceClient==null: {(PunVoiceClient.Instance.Client == null)}");
            if (PunVoiceClient.Instance.Client != null)
            {
                sb.Append($"\nVoice Is Connected: {PunVoiceClient.Instance.Client.IsConnected}");
                sb.Append($"\nVoice Is Connected and Ready: {PunVoiceClient.Instance.Client.IsConnectedAndReady}");
                sb.Append($"\nVoice LoadBalancingPeer==null: {(PunVoiceClient.Instance.Client.LoadBalancingPeer == null)}");
                sb.Append($"\nIn Voice Lobby: {PunVoiceClient.Instance.Client.InLobby}");
                sb.Append("\nCurrent Voice Lobby: " + (PunVoiceClient.Instance.Client.InLobby ? $"{PunVoiceClient.Instance.Client.CurrentLobby.Type} {PunVoiceClient.Instance.Client.CurrentLobby.Name}" : "None"));
                sb.Append($"\nIn Voice Room: {PunVoiceClient.Instance.Client.InRoom}");
                if (PunVoiceClient.Instance.Client.InRoom && PunVoiceClient.Instance.Client.CurrentRoom != null)
                    sb.Append("\nCurrent Voice Room: " + PunVoiceClient.Instance.Client.CurrentRoom.Name);
                sb.Append("\nVoice Cloud Region: " + PunVoiceClient.Instance.Client.CloudRegion);
                sb.Append("\nPhoton Voice Cluster: " + PunVoiceClient.Instance.Client.CurrentCluster);
                sb.Append($"\nVoice Connection State: {PunVoiceClient.Instance.Client.State}");
                sb.Append($"\nVoice Connected Server: {PunVoiceClient.Instance.Client.Server}");
            }

        }

        //Nexus Networking
        if (VXRLMenu.Initialized)
        {
            sb.Append("\n-\n" + VXRLMenu.Main.NetworkManager.NetworkConnectionString);
        }

        return sb.ToString();
    }
    #endregion

    #region Submit Methods
    /// <summary>
    /// Entry point for UI events. It starts the async submission without awaiting it, so it returns
    /// at once and the result appears on screen later.
    /// </summary>
    public void SubmitData(NewVXRLInputField inputField)
    {
        SubmitDataInternal(inputField);
    }
    
    /// <summary>
    /// After the upload finishes, shows exactly one of the success or error texts and replaces the
    /// original screen with the submitted screen.
    /// </summary>
    async Task SubmitDataInternal(NewVXRLInputField inputField)
    {
        bool worked = await SubmitDataInternalTask(inputField);

        successText.gameObject.SetActive(worked);
        errorText.gameObject.SetActive(!worked);
        submittedScreen.SetActive(true);
        originalScreen.SetActive(false);
    }

    /// <summary>
    /// Returns false without sending anything unless the entered code is exactly 6 characters.
    /// Otherwise it POSTs JSON holding the fixed id, the code and the debug JSON nested as a string
    /// field, and returns true only on a successful result.
    /// </summary>
    async Task<bool> SubmitDataInternalTask(NewVXRLInputField inputField)
    {
        string id = "brabemex";
        string code = inputField.InputFieldText;

        string data = BuildDebugDataJson();

        if (code.Length != 6)
        {
            return false;
        }

        string debugDataUrl = NorveVikLinks.NexusApiUrl + "/debug";

        UnityWebRequest debugDataRequest = new UnityWebRequest(debugDataUrl, "POST")
        {
            uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { CompanyID = id, Code = code, Json = data }))),
            downloadHandler = new DownloadHandlerBuffer()
        };
        debugDataRequest.SetRequestHeader("Content-Type", "application/json");

        // The bearer header is added only for a non-empty account token; without one, the request
        // is still sent with no Authorization header.
        if (!string.IsNullOrEmpty(BrabeMex.Startup.VXRAccount.Instance.apiKey.token))
        {
            debugDataRequest.SetRequestHeader("Authorization", "Bearer " + BrabeMex.Startup.VXRAccount.Instance.apiKey.token);
        }

        UnityWebRequestAsyncOperation asyncOperation = debugDataRequest.SendWebRequest();

        // Polls once per frame instead of blocking the main thread until the request completes.
        while (asyncOperation.isDone == false)
        {
            await Awaitable.NextFrameAsync();
        }

        if (debugDataRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error sending debug data: " + debugDataRequest.error);
            return false;
        }

        VXRLDebugLogger.Logger?.NexusLog("Submitted debug data", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, LogType.Log);
        return true;
    }

    /// <summary>
    /// Produces the same shape as BuildDebugDataJson, with mainInfo first. The list is copied, so
    /// the caller's list is not modified.
    /// </summary>
    public string FormatDataToJson(AdditionalInfo mainInfo, List<AdditionalInfo> additionalInfos)
    {
        List<AdditionalInfo> infos = new List<AdditionalInfo>(additionalInfos);
        infos.Insert(0, mainInfo);
        return JsonConvert.SerializeObject(infos, Formatting.Indented);
    }
    #endregion
}
/// <summary>
/// A title and data pair serialized as one entry of the debug JSON; data defaults to an empty
/// string.
/// </summary>
[Serializable]
public class AdditionalInfo
{
    public string title;
    public string data;

    public AdditionalInfo(string title, string data = "")
    {
        this.title = title;
        this.data = data;
    }
}
