using System;
using UnityEngine;
using BrabeMex.Startup;

public class VXRLDeviceManager : MonoBehaviour
{
    public static VXRLDeviceManager Instance;
    public static string DeviceFingerprint;
    
    /// <summary>
    /// Reports true when no manager exists, so callers behave as if the headset is worn.
    /// </summary>
    public static bool HeadsetOn => (!Instance) || Instance.headsetOn;

    private bool headsetOn;
    
    private void Awake()
    {
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        headsetOn = true;
        // FOCUSED to VISIBLE is treated as the headset coming off, and VISIBLE to FOCUSED as it
        // going back on; the headsetOn checks keep each callback from firing twice in a row.
        VXRLOpenXRCallbacks.onSessionStateChange += (previousState, newState) =>
        {
            if (headsetOn && previousState == (int)OpenXRNative.Session_State.SESSION_STATE_FOCUSED && newState == (int)OpenXRNative.Session_State.SESSION_STATE_VISIBLE)
            {
                MarkAsPaused(true);
            }
            else if (!headsetOn && previousState == (int)OpenXRNative.Session_State.SESSION_STATE_VISIBLE && newState == (int)OpenXRNative.Session_State.SESSION_STATE_FOCUSED)
            {
                MarkAsPaused(false);
            }
        };

        // Old key was to get the PC Headset's GUID, this changed to PC's GUID so we must rename this key
        if (PlayerPrefs.HasKey("HeadsetGUID"))
        {
            // Moves the stored value under the new key so an existing install keeps its
            // fingerprint.
            PlayerPrefs.SetString("DeviceFingerprint", PlayerPrefs.GetString("HeadsetGUID"));
            PlayerPrefs.DeleteKey("HeadsetGUID");
        }

        // Create Device Fingerprint if not exist
        // If does not exist it is a new installation or they reset the app therefore it is a new device
        if (!PlayerPrefs.HasKey("DeviceFingerprint"))
        {
            // A fresh GUID is made only when no fingerprint is stored, so it stays the same across
            // launches.
            PlayerPrefs.SetString("DeviceFingerprint", Guid.NewGuid().ToString());
        }
        
        // Read back from PlayerPrefs so the static always matches what is stored.
        DeviceFingerprint = PlayerPrefs.GetString("DeviceFingerprint");
    }

    /// <summary>
    /// headsetOn is updated before dispatch, so listeners that read HeadsetOn see the new state.
    /// </summary>
    private void MarkAsPaused(bool paused)
    {
        headsetOn = !paused;
        if (headsetOn)
        {
            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnResumeOrGainFocus, i => i.OnResumeOrGainFocus());
        }
        else
        {
            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnPauseOrLoseFocus, i => i.OnPauseOrLoseFocus());
        }
    }
}
