/*
 * Keeps a cache of this app's remote settings fetched from the Nexus API, readable from anywhere
 * through the static GetSetting. lastReceived acts as the fetch state: zero asks for a fetch, a
 * negative value is a retry delay counting up to zero, and a positive value is the time the last
 * fetch began or finished. Update starts Fetch, which awaits the request across frames, swaps in a
 * new cache, refreshes the AI kill switch and notifies listeners. Focus, module and reload
 * callbacks go through ForceUpdate to ask for a refetch.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Startup;


public class NexusRemoteSettings : VXRLCallbacks
{
    public static NexusRemoteSettings Instance;
    private float lastReceived;

    /// <summary>
    /// Set once a fetch that got past the offline check completes, whether or not settings arrived.
    /// </summary>
    private bool _fetchAttempted;

    private Dictionary<string, object> _cache = new();

    public bool FetchAttempted => _fetchAttempted;

    // killswitches
    public static bool AIKillSwitch;

    /// <summary>
    /// Tries to get the setting from the current remote settings.<br />
    /// Returns the default value if the setting isn't found.
    /// </summary>
    public static T GetSetting<T>(string setting, T defaultReturn = default)
    {
        try
        {
            // A missing Instance or key, or a value Convert.ChangeType can't turn into T, ends in
            // the default; e.g. a cached long 1 or the string "true" read as bool both give true.
            if (Instance._cache.TryGetValue(setting, out object val) && val != null)
            {
                if (val is T t) return t;
                return (T)Convert.ChangeType(val, typeof(T));
            }
        }
        catch {}

        // Missing string settings come back as an empty string rather than null.
        if (typeof(T) == typeof(string) && defaultReturn == null)
            defaultReturn = (T)(object)string.Empty;

        return defaultReturn;
    }

    private void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        } else
        {
            Destroy(gameObject);
        }
    }
    
    [Button]
    public void ForceUpdate()
    {
        // Resets only when over a second has passed since lastReceived, so a burst of callbacks
        // gives one fetch; a pending negative retry delay also passes this test and is cut short.
        if (Time.time - lastReceived > 1f)
            lastReceived = 0f;
    }


    private void Update()
    {
        // when lastReceived is < 0, the value is interpreted as a delay.
        if (lastReceived < 0f)
        {
            lastReceived += Time.deltaTime;
            // Clamping stops the delay overshooting into a positive value, which would read as a
            // timestamp and halt refetching; e.g. -0.02 plus a 0.03 s frame becomes 0.
            lastReceived = Mathf.Min(lastReceived, 0f);
        }
        // when lastReceived is 0, the remote settings are re-fetched.
        if (lastReceived == 0f)
        {
            // Storing the start time first keeps later frames from starting another fetch; the
            // returned Task is not awaited.
            lastReceived = Time.time;
            Fetch();
        }
    }
    
    
    // Pull the latest remote settings file and apply it
    private async Task Fetch()
    {
        // Offline mode returns without touching lastReceived or _fetchAttempted, so no retry is
        // scheduled.
        if (VXRLOfflineLabsSettings.Instance && !VXRLOfflineLabsSettings.ShouldConnectToInternet)
            return;

        JToken remoteSettings = null;
        bool success = await GetRemoteSettingsInNexusAsync((JToken returned) => remoteSettings = returned);
        // Failure sets -5, so Update counts back to zero and retries about five seconds later.
        lastReceived = success ? Time.time : -5f;

        if (remoteSettings == null)
        {
            _fetchAttempted = true;
            return;
        }

        CacheRemoteSettings(remoteSettings);
        // The kill switch is on unless the setting reads as true; a missing setting counts as
        // disabled.
        AIKillSwitch = !GetSetting<bool>("vxrl.ai.enabled", false);
        VXRLCallbackDispatch.TriggerVXRLCallback(
            VXRLCallbackMethod.OnRemoteSettingsReceived,
            vxrlListener => vxrlListener.OnRemoteSettingsReceived()
        );
        
        _fetchAttempted = true;
    }


    private async Task<bool> GetRemoteSettingsInNexusAsync(
        Action<JToken> onSettingsReceived) 
    {
        string nexusSettingsUrl = $"{NorveVikLinks.NexusApiUrl}/remote-settings?app=brabemex";
        UnityWebRequest request = UnityWebRequest.Get(nexusSettingsUrl);

        var asyncOperation = request.SendWebRequest();
        while (!asyncOperation.isDone)
        {
            await Awaitable.NextFrameAsync();
        }

        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            VXRLDebugLogger.Logger?.NexusLog($"Error fetching remote settings': {request.error}", VXRLDebugLogger.LogType.REMOTE_SETTINGS);
            return false;
        } else
        {
            JObject json = JObject.Parse(request.downloadHandler.text);
            // A reply without a top-level "settings" property counts as a failure and triggers the
            // retry delay.
            if (json != null && json["settings"] != null)
            {
                onSettingsReceived?.Invoke(json["settings"]);
                VXRLDebugLogger.Logger?.NexusLog($"Successfully recieved remote settings!\n{json["settings"]}", VXRLDebugLogger.LogType.REMOTE_SETTINGS, LogType.Log);
                return true;
            } else
            {
                VXRLDebugLogger.Logger?.NexusLog($"Could not read remote settings", VXRLDebugLogger.LogType.REMOTE_SETTINGS);
                return false;
            }
        }

    }
    
    private void CacheRemoteSettings(JToken remoteSettings)
    {
        var dict = new Dictionary<string, object>();

        if (remoteSettings is JObject obj)
        {
            foreach (var prop in obj.Properties())
            {
                // Primitives are stored unwrapped, with JSON integers as long; a settings token
                // that isn't an object leaves the cache empty.
                dict[prop.Name] = prop.Value is JValue v ? v.Value : prop.Value?.ToObject<object>();
            }
        }

        _cache = dict;
    }


    #region Callbacks
    
    public override void OnResumeOrGainFocus() => ForceUpdate();
    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module) => ForceUpdate();
    public override void OnModuleExited() => ForceUpdate();
    public override void OnReloadComplete() => ForceUpdate();
    
    #endregion
}
