/*
 * Sends usage metrics as JSON POSTs to the Nexus metrics endpoint. On Start it retries an
 * open_brabemex event every 5 s until the server returns a session id, then stores that id. Module
 * enter/exit and pause/resume callbacks route through the static Send. Send only fires once an
 * instance exists, tracking is on and a session is set. Each request's payload shape depends on
 * whether a session id and event data are present.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Startup;

public class VXRLInternalMetricsTracker : VXRLCallbacks
{
    public string Session { get; private set; }
    public bool IsTracking { get; private set; }
    [SerializeField] private bool shouldTrackInEditorMode = false;

    public List<InternalMetricsDebugPair> DebugPairs = new();

    public static VXRLInternalMetricsTracker Instance;
    private string lastModule;

    private void Awake()
    {
        // The first instance wins; later ones destroy their whole GameObject.
        if (!Instance)
            Instance = this;
        else
            Destroy(gameObject);
    }

    private void Start()
    {
        // Tracking is enabled only when the run began in the lobby or starting scene.
        // OpenLabsEvent is started without being awaited.
        IsTracking = VXRLJoinState.Instance.BeganInLobbyOrStartingScene;
        OpenLabsEvent();
    }

    async Task OpenLabsEvent()
    {
        // Waits up to 5 real-time seconds for the settings instance. On timeout it returns with
        // Session unset, so later Send calls log an error while tracking stays on.
        var settingsDeadline = Time.realtimeSinceStartup + 5;
        while (!VXRLOfflineLabsSettings.Instance)
        {
            if (!Application.isPlaying || Time.realtimeSinceStartup >= settingsDeadline)
                return;
            await Awaitable.NextFrameAsync();
        }
        if (!VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            IsTracking = false;
            return;
        }

        string resultedSession = "";
        var platformAndBuild = GetPlatformAndBuild();
        SerializableDictionary<string, object> openLabsData = new()
        {
            { "platform", platformAndBuild.platform },
            { "build", platformAndBuild.build },
        };

        // Retries stop once a session arrives, tracking is turned off, or play mode ends. A
        // successful response without a session field also counts as empty and is retried.
        while (IsTracking && Application.isPlaying && string.IsNullOrEmpty(resultedSession))
        {
            resultedSession = await InternalSendToNexus("open_brabemex", openLabsData);

            if (string.IsNullOrEmpty(resultedSession))
                await Awaitable.WaitForSecondsAsync(5);
        }

        // A session obtained after tracking was switched off is discarded.
        if (IsTracking)
            Session = resultedSession;

        VXRLDebugLogger.Logger?.NexusLog("BrabeMex: Opened BrabeMex", VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO);
    }

    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        SerializableDictionary<string, object> eventData = new() {
            { "moduleID", module.ModuleID },
            {
                "vxrEmployee",
                VXRAccount.Instance.IsLoggedInEmployee || VXRAccount.Instance.OneOfTheDevThingsEnabled
            },
            { "isPrivateModule", module.IsHidden && module.UnhideViaOrg }
        };
        Send("enter_module", eventData);
        // Remembered so OnModuleExited can report which module was left; it is cleared after the
        // exit event so a second exit sends nothing.
        lastModule = module.ModuleID;
    }


    public override void OnModuleExited()
    {
        if (string.IsNullOrEmpty(lastModule))
            return;

        SerializableDictionary<string, object> eventData = new() { { "moduleID", lastModule } };
        Send("exit_module", eventData);

        lastModule = "";
    }

    public override void OnPauseOrLoseFocus()
    {
        Send("pause_brabemex");
    }

    public override void OnResumeOrGainFocus()
    {
        Send("resume_brabemex");
    }

    public static void Send(string eventKey,
        SerializableDictionary<string, object> metrics = null)
    {
        if (!Instance)
            return;

        if (!Instance.IsTracking)
            return;

        // Tracking without a session, for example before the open event has succeeded, is logged
        // as an error and the event is dropped.
        if (string.IsNullOrEmpty(Instance.Session))
        {
            Debug.LogError("Could not send Internal Metrics: \"Session\" was not set.");
            return;
        }

        // Fire-and-forget: any failure is only logged inside InternalSendToNexus.
        _ = Instance.InternalSendToNexus(eventKey, metrics);
    }

    class SessionResult
    {
        public string session;
    }

    private async Task<string> InternalSendToNexus(string @event, SerializableDictionary<string, object> eventData = null)
    {
        if (!IsTracking)
            return "";

        var deviceType = "brabemex";
        var deviceFingerprint = VXRLDeviceManager.DeviceFingerprint;
        var session = Session;

        // Serialize event data if provided
        var eventDataJson = eventData != null ? JsonConvert.SerializeObject(eventData) : null;

        // Construct JSON payload based on whether sessionId is present
        byte[] jsonBody;
        // sessionId is included only when known, which is why the open event goes out without one.
        // eventData travels as a JSON string nested inside the outer JSON rather than as an
        // object.
        if (string.IsNullOrEmpty(session))
        {
            if (eventDataJson == null)
            {
                var openLabs = new
                {
                    deviceType,
                    @event,
                    deviceFingerprint,
                };
                jsonBody = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(openLabs));
            }
            else
            {
                var openLabsWithPayload = new
                {
                    deviceType,
                    @event,
                    eventData = eventDataJson,
                    deviceFingerprint,
                };
                jsonBody = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(openLabsWithPayload));
            }
        }
        else if (eventDataJson == null)
        {
            var payloadWithSession = new
            {
                deviceType,
                @event,
                sessionId = session,
                deviceFingerprint
            };
            jsonBody = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payloadWithSession));
        }
        else
        {
            var payloadWithSession = new
            {
                deviceType,
                @event,
                eventData = eventDataJson,
                sessionId = session,
                deviceFingerprint
            };
            jsonBody = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payloadWithSession));
        }

        var url = NorveVikLinks.NexusApiUrl + "/metrics/event";
        // The form body set here is replaced by the raw JSON upload handler below, so the JSON is
        // what gets posted.
        var request = UnityWebRequest.PostWwwForm(url, "POST");

        // The bearer token is attached only for logged-in accounts with a non-empty token;
        // otherwise the request is sent without Authorization.
        if (VXRAccount.Instance.IsLoggedIn && !string.IsNullOrEmpty(VXRAccount.Instance.apiKey.token))
        {
            request.SetRequestHeader("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);
        }

        request.SetRequestHeader("Content-Type", "application/json");
        request.uploadHandler = new UploadHandlerRaw(jsonBody);

        var asyncOperation = request.SendWebRequest();
        // Polls once per frame rather than awaiting the operation directly.
        while (!asyncOperation.isDone)
        {
            await Awaitable.NextFrameAsync();
        }

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error: " + request.error);
            return "";
        }

        // Only the session field is read. Callers other than the open loop ignore the returned
        // value.
        var result = JsonUtility.FromJson<SessionResult>(request.downloadHandler.text);
        return result.session;
    }

    public static string GetInternalSession()
    {
        if (Instance && Instance.IsTracking && !string.IsNullOrEmpty(Instance.Session))
            return Instance.Session;

        return "";
    }

    public static (string platform, string build) GetPlatformAndBuild()
    {
        // platform is always Windows; only build varies.
        string platform = "Windows", build;

        if (Application.isEditor)
        {
            build = "Editor";
        }
        else
        {
            var appVersion = Application.version;
            // The first matching suffix wins, so a version containing both "-dev" and "-s" reports
            // DevBuild. "-s" catches any remaining version with that substring.
            if (appVersion.Contains("-dev"))
                build = "DevBuild";
            else if (appVersion.Contains("-pre"))
                build = "PreRelease";
            else if (appVersion.Contains("-offline"))
                build = "Offline";
            else if (appVersion.Contains("-s"))
                build = "StandaloneLive";
            else if (VXRLJoinState.Instance.BeganInStartingScene)
                build = "Live";
            else
                build = "Other";
        }

        return (platform, build);
    }

    public class InternalMetricsDebugPair
    {
        public string @event;
        public SerializableDictionary<string, object> data;

        public InternalMetricsDebugPair(string @event,
            SerializableDictionary<string, object> data)
        {
            this.@event = @event;
            this.data = data;
        }
    }
}
