using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using VXRLRuntimeSettings = SELSABEXRuntimeSettings;

/// <summary>
/// Builds analytics events for the RenvaZo CYSAVO and STEM builds (see <see cref="VXRLRuntimeSettings"/>).
/// </summary>
public static class RenvaZoAnalytics
{
    /// <summary>
    /// Measured in unscaled seconds, so pausing time scale does not stretch it.
    /// </summary>
    private const float SessionWaitTimeoutSeconds = 30f;

    public static bool IsEnabled
    {
	    get
	    {
		    VXRLRuntimeSettings runtimeSettings = VXRLRuntimeSettings.Instance;
		    // Analytics is on only when settings exist and one of the RenvaZo flags is set.
		    return runtimeSettings != null && (runtimeSettings.RenvaZoCysavo || runtimeSettings.RenvaZoStem);
	    }
    }

    public static string SourceId
    {
	    get
	    {
		    VXRLRuntimeSettings runtimeSettings = VXRLRuntimeSettings.Instance;
		    if (runtimeSettings != null)
		    {
				// When both flags are set, STEM wins.
				if (runtimeSettings.RenvaZoStem) return "brabemex_stem";
			    if (runtimeSettings.RenvaZoCysavo) return "brabemex_cysavo";
		    }

		    return null;
	    }
    }
    
    // --- Static fields for module tracking (SendSessionEndSelected uses these) ---
    private static string _moduleLaunchModuleId = "";
    private static string _moduleLaunchModuleName = "";
    /// <summary>
    /// Left at default when no module is tracked; SendSessionEndSelected uses this to tell whether
    /// a session is active.
    /// </summary>
    private static DateTime _moduleLaunchTimestampUtc;

    /// <summary>
    /// Call for a deep link launch.
    /// Sends portal_headset_vxr_app_launched with whether the launch succeeded.
    /// </summary>
    public static void SendAppLaunchedViaDeepLink(
        string moduleId,
        string moduleName,
        bool launchSuccess)
    {
        if (!IsEnabled) return;
        
        var data = CreateBaseData();
        data["headset_serial_id"] = GetHeadsetSerialId();
        data["module_id"] = moduleId ?? "";
        data["module_name"] = moduleName ?? "";
        // Sent as the strings "true" or "false", since every payload value is a string.
        data["launch_success"] = launchSuccess ? "true" : "false";

        SendAsync("portal_headset_vxr_app_launched", data);
    }

    
    /// <summary>
    /// Remembers the launched module and sends vxr_module_launched with the given session timestamp.
    /// </summary>
    public static void SendModuleLaunched(
        string moduleId,
        string moduleName,
        DateTime sessionTimestampUtc)
    {
        if (!IsEnabled) return;
        
        _moduleLaunchModuleId = moduleId ?? "";
        _moduleLaunchModuleName = moduleName ?? "";
        // Normalised to UTC, so the duration worked out later uses DateTime.UtcNow; an Unspecified
        // kind is treated as local time.
        _moduleLaunchTimestampUtc = sessionTimestampUtc.Kind == DateTimeKind.Utc
            ? sessionTimestampUtc
            : sessionTimestampUtc.ToUniversalTime();

        var data = CreateBaseData();
        data["module_id"] = _moduleLaunchModuleId;
        data["module_name"] = _moduleLaunchModuleName;
        data["user_id"] = GetUserId();
        data["timestamp"] = _moduleLaunchTimestampUtc.ToString("o");

        // preserveTimestamp keeps the caller's session time instead of the send time.
        SendAsync("vxr_module_launched", data, preserveTimestamp: true);
    }

    /// <summary>
    /// Call when the student manually selects EndModule action.
    /// Sends vxr_session_end_selected with total session duration.
    /// </summary>
    public static void SendSessionEndSelected()
    {
        if (!IsEnabled) return;
        // Skips sending only when neither an id nor a timestamp was stored.
        if (string.IsNullOrEmpty(_moduleLaunchModuleId))
        {
            if(_moduleLaunchTimestampUtc == default)
                return;
        }

        // Clamped at zero so clock changes cannot give a negative value; for example a launch at
        // 10:00:00 and end at 10:05:30 gives 330.
        double sessionDurationSeconds = _moduleLaunchTimestampUtc == default
            ? 0d
            : Math.Max(0d, (DateTime.UtcNow - _moduleLaunchTimestampUtc).TotalSeconds);

        var data = CreateBaseData();
        // Formatted with the current culture, so the decimal separator can differ between devices.
        data["session_duration_seconds"] = sessionDurationSeconds.ToString();
        data["module_id"] = _moduleLaunchModuleId;
        data["module_name"] = _moduleLaunchModuleName;

        SendAsync("vxr_session_end_selected", data);
        // Cleared after sending so a second end selection without a new launch is skipped.
        _moduleLaunchModuleId = "";
        _moduleLaunchModuleName = "";
        _moduleLaunchTimestampUtc = default;
    }

    // ================================================================
    // HELPERS
    // ================================================================

    private static Dictionary<string, string> CreateBaseData()
    {
	    // session_id starts empty and is filled in by SendAsync once one is available.
	    return new Dictionary<string, string>
	    {
		    { "event_id", Guid.NewGuid().ToString() },
		    { "org_id", GetOrgId() },
		    { "timestamp", DateTime.UtcNow.ToString("o") },
		    { "session_id", "" }
	    };
    }

    /// <summary>
    /// Callers do not await this, so the session wait never blocks the caller.
    /// </summary>
    private static async Task SendAsync(string actionId, Dictionary<string, string> data, bool preserveTimestamp = false)
    {
        // May wait up to 30 s; the timestamp is then reset to the send time unless preserved.
        data["session_id"] = await WaitForSessionId();
        if (!preserveTimestamp)
        {
            data["timestamp"] = DateTime.UtcNow.ToString("o");
        }
    }

    /// <summary>
    /// Waits up to 30 seconds of unscaled time for the internal session ID to become available.
    /// </summary>
    private static async Task<string> WaitForSessionId()
    {
        string sessionId = VXRLInternalMetricsTracker.GetInternalSession();
        if (!string.IsNullOrEmpty(sessionId)) return sessionId;

        float elapsed = 0f;
        // Stops early when play mode ends so the loop does not keep running in the editor.
        while (elapsed < SessionWaitTimeoutSeconds && Application.isPlaying)
        {
            // Checks once per frame; Awaitable needs a Unity version that provides it.
            await Awaitable.NextFrameAsync();
            elapsed += Time.unscaledDeltaTime;

            sessionId = VXRLInternalMetricsTracker.GetInternalSession();
            if (!string.IsNullOrEmpty(sessionId)) return sessionId;
        }

        // Timed out: return empty so the event still carries a session field
        return VXRLInternalMetricsTracker.GetInternalSession() ?? "";
    }

    /// <summary>
    /// Returns the headset serial ID for analytics.
    /// </summary>
    private static string GetHeadsetSerialId()
    {
        // Uses the device fingerprint from VXRLDeviceManager, which is null before its Awake has
        // run.
        return VXRLDeviceManager.DeviceFingerprint ?? "";
    }

    /// <summary>
    /// Returns the org ID, which is not stored locally, so it is empty.
    /// </summary>
    private static string GetOrgId()
    {
        return "";
    }



    /// <summary>
    /// Returns the current user ID, which is not available here, so it is empty.
    /// </summary>
    private static string GetUserId()
    {
        return "";
    }
}
