/*
 * Keeps an action log for the current lab module session and stamps each entry with time elapsed
 * on the Photon clock. When online, entries also go to the Abxr and Portico analytics. After each
 * entry the whole log is rewritten as one JSON file in a cache folder. Entering a module resets
 * the log, picks the file path and starts an Abxr assessment. Exiting ends that assessment once,
 * with a status derived from module completion. A separate pass over the cache folder later
 * uploads files belonging to the logged-in user, or moves them to a saved folder. One instance is
 * kept in `Instance`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Startup;
using GarbeNix;
using GarbeNix.Reporting;
using GarbeNix.Reporting.Statements;

public class LabReport : VXRLCallbacks
{
    /// <summary>
    /// Cleared at each session start and serialized in full on every save, so the file on disk
    /// always holds all entries so far.
    /// </summary>
    readonly List<string> actionLog = new List<string>();

    [SerializeField] private bool logTakeOffHeadset;

    string sessionUserID;
    string sessionPath;
    public DateTime sessionTimestamp;
    /// <summary>
    /// Photon time taken as zero for the session; elapsed times are measured from it.
    /// </summary>
    double initialPhotonTimestamp;
    /// <summary>
    /// Local realtime at session start, used to back-date the baseline when Photon time becomes
    /// available late.
    /// </summary>
    double sessionStartRealtime;

    public static LabReport Instance { get; private set; }

    string BasePath => Path.Combine(Application.persistentDataPath, "ActivityLogs");
    string CachedPath => Path.Combine(BasePath, "Cached");
    string SavedPath => Path.Combine(BasePath, "Saved");
    /// <summary>
    /// Assigning through this setter is what marks the baseline as set; writing the field directly
    /// would leave the gate closed.
    /// </summary>
    public double InitialPhotonTimestamp
    {
        get => initialPhotonTimestamp;
        set
        {
            hasInitialTimestampBeenSet = true;
            initialPhotonTimestamp = value;
        }
    }
    /// <summary>
    /// Gates both file writes and elapsed-time stamps. Cleared at session start and on module exit.
    /// </summary>
    public bool hasInitialTimestampBeenSet { get; set; } = false;
    /// <summary>
    /// Holds the module ID, or "UNKNOWN" when there is none; `EndAbxr` does nothing while it is
    /// empty.
    /// </summary>
    string abxrStartID;
    /// <summary>
    /// Keeps assessment completion to one send per session. It is reset only when a module is
    /// entered while online.
    /// </summary>
    bool alreadySentAbxr = false;

    /// <summary>
    /// Non-null while an upload pass runs, which stops a second pass from starting.
    /// </summary>
    Coroutine uploadingCoroutine;

    [SerializeField] private bool ShowDebug = false;
    int sessionPointsTotal = 0;
    public int SessionPointsTotal
    {
        get { return sessionPointsTotal; }
        set { sessionPointsTotal = value; }
    }

    void Awake()
    {
        // Keeps the first instance. A later duplicate removes only its component, not its
        // GameObject.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }
    void Start()
    {
        if (!Directory.Exists(CachedPath))
        {
            Directory.CreateDirectory(CachedPath);
        }
        if(!Directory.Exists(SavedPath))
        {
            Directory.CreateDirectory(SavedPath);
        }
        if (VXRAccount.Instance == null)
        {
            Debug.LogError("VXRAccount object not found in scene!");
        }
    }

    /// <summary>
    /// Returns null when no session has started, "" when Photon time is unavailable, and otherwise
    /// the elapsed time.
    /// </summary>
    public string GetServerTimestamp()
    {
        if (string.IsNullOrEmpty(sessionPath))
        {
            return null;
        }

        // Back-dates a late baseline. For example, a session that started at realtime 100, checked
        // at realtime 130 with Photon time 5000, gets a baseline of 4970, so the stamp reads
        // 00h:00m:30s.
        if (!hasInitialTimestampBeenSet
            && PhotonInterpolationClock.TryGetTime(out var stamp))
        {
            double localElapsed = Math.Max(0, Time.realtimeSinceStartupAsDouble - sessionStartRealtime);
            InitialPhotonTimestamp = stamp - localElapsed;
        }

        if (hasInitialTimestampBeenSet
            && PhotonInterpolationClock.TryGetTime(out var time))
        {
            // Negative differences clamp to zero. Only the hours, minutes and seconds components
            // are printed, so 25 hours shows as "01h".
            var timeSpan = TimeSpan.FromSeconds(Math.Max(0, time - InitialPhotonTimestamp));
            return string.Format("{0:D2}h:{1:D2}m:{2:D2}s",
                timeSpan.Hours,
                timeSpan.Minutes,
                timeSpan.Seconds);
        }

        // The error is logged only while internal metrics are being tracked; the entry is still
        // written with an empty stamp.
        if (VXRLInternalMetricsTracker.Instance && VXRLInternalMetricsTracker.Instance.IsTracking)
        {
            Debug.LogError("Couldn't log server timestamp to nexus: protected Photon time is not ready. Are you sure you're connected to Photon and are in a room?");
        }

        return "";
    }

    /// <summary>
    /// Logged-out and demo users get "". That sends their session files to the local saved folder
    /// instead of an upload.
    /// </summary>
    public string GetCurrentUserID()
    {
        //Use this method instead of VXRAccount.NexusUserId.
        if (VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount)
        {
            return VXRAccount.NexusUserId;
        }
        else
        {
            return "";
        }
    }
    public virtual void AddWithTimeStamp(string message)
    {
        InternalAdd(message, GetServerTimestamp());
    }
    /// <summary>
    /// A null timestamp means an untimestamped entry that stays local. Any other value, including
    /// "", is appended in brackets and, when online, sent to Abxr and, if Portico is initialized,
    /// to Portico.
    /// </summary>
    private void InternalAdd(string message, string timestamp)
    {
        if (timestamp == null)
        {
            actionLog.Add(message ?? "");
        }
        else
        {
            actionLog.Add(message + " [" + timestamp + "]");
            if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
            {
                Abxr.Event(message, null, true);
                if (Portico.IsInitialized)
                {
                    PorticoReporting.Send(new Statement[]
                    {
                        Statement.CreateAction(
                            PorticoReporting.Module,
                            Verb.Interacted.ToObject(),
                            message)
                    });
                }
            }
        }

        if (ShowDebug)
        {
            Debug.Log("ACTIVITY LOG: \"" + message + "\"");
        }

        // Runs after every entry, whichever branch was taken.
        SaveLogToFile();
    }

    private void SaveLogToFile()
    {
        // Until a baseline exists, entries stay only in memory and reach the file with the first
        // save after the baseline is set.
        if(!hasInitialTimestampBeenSet) { return;  }

        if (!Directory.Exists(CachedPath))
        {
            Directory.CreateDirectory(CachedPath);
        }

        // The live list is serialized directly, so the file matches `actionLog` at the moment of
        // writing.
        SessionLog sessionLog = new SessionLog
        {
            userID = sessionUserID,
            internalSession = VXRLInternalMetricsTracker.GetInternalSession(),
            timestamp = sessionTimestamp.ToString("o"),
            logEntries = actionLog
        };
        // Overwrites the whole file each time instead of appending.
        File.WriteAllText(sessionPath, JsonConvert.SerializeObject(sessionLog,Formatting.Indented));
    }

    /// <summary>
    /// The reset order matters: the clock gate is cleared before an immediate baseline attempt, so
    /// a stale baseline from the previous session is never reused.
    /// </summary>
    void StartSession()
    {
        actionLog.Clear();

        sessionTimestamp = DateTime.UtcNow;

        sessionStartRealtime = Time.realtimeSinceStartupAsDouble;
        hasInitialTimestampBeenSet = false;
        if (PhotonInterpolationClock.TryGetTime(out var timestamp))
        {
            InitialPhotonTimestamp = timestamp;
        }

        sessionUserID = GetCurrentUserID();
        string safeUserID = string.IsNullOrEmpty(sessionUserID) ? "user" : sessionUserID;
        // The UTC start time is formatted to the second, so two sessions for the same user
        // starting in the same second get the same path, and the later one overwrites the earlier.
        string fileName = $"session_{safeUserID}_{sessionTimestamp:yyyyMMdd_HHmmss}.json";

        sessionPath = Path.Combine(CachedPath, fileName);
    }

    /// <summary>
    /// Picks the Abxr outcome. With no completion component, or nothing to complete, the status is
    /// Browsed with score 100. At 100 percent it is Complete. Otherwise it is Incomplete with the
    /// amount, so 60 percent sends Incomplete with 60.
    /// </summary>
    public override void OnModuleExited()
    {
        hasInitialTimestampBeenSet = false; // the module has exited, so we no longer care about the timestamp
        RenvaZoAnalytics.SendSessionEndSelected();
        if (!alreadySentAbxr)
        {
            VXRLModuleCompletion moduleCompletion = VXRLModuleCompletion.Instance;
            if (moduleCompletion == null)
            {
                moduleCompletion = FindFirstObjectByType<VXRLModuleCompletion>();
            }

            if (moduleCompletion == null || moduleCompletion.AreNoneToComplete())
            {
                EndAbxr(Abxr.EventStatus.Browsed, 100);
                return;
            }
            else
            {
                int amount = moduleCompletion.AmountComplete();
                if (amount == 100)
                {
                    EndAbxr(Abxr.EventStatus.Complete, 100);
                    return;
                }
                else
                {
                    EndAbxr(Abxr.EventStatus.Incomplete, amount);
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Each guard returns without setting the flag, so only an actual send marks the assessment as
    /// finished.
    /// </summary>
    public void EndAbxr(Abxr.EventStatus eventStatus, int score)
    {
        if (alreadySentAbxr)
        {
            return;
        }

        if (!VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            return;
        }

        if (string.IsNullOrEmpty(abxrStartID))
        {
            return;
        }

        Abxr.EventAssessmentComplete(
            abxrStartID, score, eventStatus);

        alreadySentAbxr = true;
    }

    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        // The session starts first so the entry log is cleared before the "Entered module" line is
        // added.
        StartSession();

        string report = "Entered module";
        if (module != null)
        {
            report += ": " + module.ModuleName;
        }

        if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            alreadySentAbxr = false;

            abxrStartID = module != null ? module.ModuleID : "UNKNOWN"; // for abxr, start IDs should be unique, since we already know they're intended to be unique, it makes our lives easier to just make the start ID the module ID already, and then we don't need to save start IDs separately for each activity DB

            Abxr.Register("sceneName", module != null ? module.ModuleName : "UNKNOWN", true);


            Abxr.EventAssessmentStart(abxrStartID);
            
        }

        // Sent whether online or not, with empty ID and name when `module` is null.
        RenvaZoAnalytics.SendModuleLaunched(module != null ? module.ModuleID : "", module != null ? module.ModuleName : "", sessionTimestamp);

        // Added with a null timestamp, so this line is saved but not sent to Abxr or Portico.
        InternalAdd(report, null);
    }
    /// <summary>
    /// Calls made while a pass is running are ignored, not queued.
    /// </summary>
    public void SaveCachedLabReports()
    {
        if (uploadingCoroutine != null)
        {
            return;
        }
        
        uploadingCoroutine = StartCoroutine(UploadAllPendingLogs());
        
    }
    IEnumerator UploadAllPendingLogs()
    {
        // Waits a frame so the handle is stored before a pass with no upload ends and clears it.
        yield return null;

        // Only session files in the cache folder are scanned; files already moved to the saved
        // folder are never picked up again.
        string[] files = Directory.GetFiles(CachedPath, "session_*.json");

        string currentUserID = GetCurrentUserID();

        foreach (string file in files)
        {
            bool success = false;

            string json = File.ReadAllText(file);
            SessionLog sessionLog = JsonConvert.DeserializeObject<SessionLog>(json);

            // When online, a file with a user ID is uploaded only if that same user is logged in;
            // otherwise it is skipped and kept for a later pass. Files without a user ID, and
            // every file while offline, are moved to the saved folder instead, which takes them
            // out of later uploads.
            if (VXRLOfflineLabsSettings.ShouldConnectToInternet && !string.IsNullOrEmpty(sessionLog.userID))
            {
                if (string.IsNullOrEmpty(currentUserID) || sessionLog.userID != currentUserID) // we may be logged off currently, so avoid uploading the data
                {
                    continue;
                }
                else
                {
                    // Waits for the request to finish; the callback writes its result into
                    // `success`.
                    yield return StartCoroutine(SetPlayerMetricsInNexus(sessionLog, result => success = result));
                }

            }
            else
            {
                SetPlayerMetricsLocally(file);
                success = true;
            }

            // Delete only if the metrics report is successfully updated

            if (success)
            {
                // After a local move the file is already gone from this path, and File.Delete does
                // not throw for a missing file.
                File.Delete(file);
            }

        }
        uploadingCoroutine = null;
    }
    /// <summary>
    /// Without a token it reports failure and sends nothing. Otherwise it posts the log as JSON
    /// with a bearer token. Success means only that the transfer itself succeeded.
    /// </summary>
    IEnumerator SetPlayerMetricsInNexus(SessionLog logData, Action<bool> callback)
    {
        if (string.IsNullOrEmpty(VXRAccount.Instance.apiKey.token))
        {
            callback(false);
            yield break;
        }

        string[] logEntriesArray = logData.logEntries.ToArray();
        string internalSession = string.IsNullOrEmpty(logData.internalSession) ? "" : logData.internalSession;

        string data = JsonConvert.SerializeObject(new
        {
            applicationName = "brabemex",
            logEntries = logEntriesArray,
            internalSession,
            timestamp = logData.timestamp
        });

        byte[] jsonToSend = new UTF8Encoding().GetBytes(data);

        string url = $"{NorveVikLinks.NexusApiUrl}/metrics/goals";

        // PostWwwForm only builds the request here; its upload handler is replaced below with the
        // raw JSON bytes and a JSON content type.
        var metricsRequest = UnityWebRequest.PostWwwForm(url, "POST");
        metricsRequest.SetRequestHeader("Content-Type", "application/json");
        metricsRequest.SetRequestHeader("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);
        metricsRequest.uploadHandler = new UploadHandlerRaw(jsonToSend);

        yield return metricsRequest.SendWebRequest();

        if (metricsRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("Error: " + metricsRequest.error);
            callback(false);
        }
        else
        {
            string response = metricsRequest.downloadHandler.text;
            callback(true);
        }
    }
    /// <summary>
    /// Moves a cached session file into the saved folder under the same file name.
    /// </summary>
    void SetPlayerMetricsLocally(string file)
    {
        if (!Directory.Exists(SavedPath))
        {
            Directory.CreateDirectory(SavedPath);
        }

        string newPath = Path.Combine(SavedPath, Path.GetFileName(file));
        // File.Move throws if a file with the same name already exists in Saved, so the older copy
        // is replaced; the cached file always holds the full session.
        if (File.Exists(newPath))
        {
            File.Delete(newPath);
        }
        File.Move(file, newPath);
    }

    /// <summary>
    /// Pause and resume entries are logged only when `logTakeOffHeadset` is enabled in the
    /// inspector.
    /// </summary>
    public override void OnPauseOrLoseFocus()
    {
        if (logTakeOffHeadset)
            AddWithTimeStamp("Student paused or took off headset");
    }

    public override void OnResumeOrGainFocus()
    {
        if (logTakeOffHeadset)
            AddWithTimeStamp("Student resumed or put on headset");
    }

    /// <summary>
    /// The JSON shape written to each cache file, which is read back during upload.
    /// </summary>
    [System.Serializable]
    public class SessionLog
    {
        public string userID;
        public string internalSession;
        public string timestamp;
        public List<string> logEntries;
    }
}
