/*
 * Decides, on each enable or ManualDetect call, whether the app runs with or without VR on
 * Android, or with or without VR on Windows or macOS, and raises the matching UnityEvent. The
 * coroutine waits for XR_Detector's setup or a timeout. It then reads the loaded XR device name
 * and, in VR, records a connected controller's name. DeviceName and ControllerDeviceName stay on
 * the component for listeners that subscribe later. On other platforms no event fires and both
 * names keep their previous values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR;

public class UniversalPlatformDetector : MonoBehaviour
{
    /// <summary>
    /// Counted in unscaled time, so a zero time scale can't stretch the wait.
    /// </summary>
    private const float PlayerBodyDecisionTimeoutSeconds = 15f;

    // Note that the below serialized variables are updated for any
    // late coming event listeners
    public string DeviceName;

    public string ControllerDeviceName;

    public UnityEvent NoVRDesktopDetector;
    public UnityEvent NoVRAndroidDetector;
    public UnityEvent GenericStandaloneVRDetector;
    public UnityEvent GenericPCVRDetector;

    void OnEnable()
    {
        StartCoroutine(ControllerTypeDetect());
    }

    /// <summary>
    /// Can be invoked by UI Button if going VR without restarting, for example
    /// </summary>
    public void ManualDetect()
    {
        // Starts a separate coroutine; one still running from OnEnable keeps going, so both can
        // raise events.
        StartCoroutine(ControllerTypeDetect());
    }

    IEnumerator ControllerTypeDetect()
    {
        yield return new WaitForEndOfFrame();

        // Wait for the XR setup decision (or the timeout) before reading
        // XRSettings.loadedDeviceName.
        float decisionElapsed = 0f;
        // When the timeout passes with setup unfinished, detection proceeds with whatever
        // IsVRSessionActive reports at that moment.
        while (!XR_Detector.IsSetupComplete && decisionElapsed < PlayerBodyDecisionTimeoutSeconds)
        {
            decisionElapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        bool isVR = XR_Detector.IsVRSessionActive();

        string platformName;

        if (Application.platform == RuntimePlatform.Android)
        {
            if (isVR)
            {
                // An empty loaded device name becomes "OPENXR", which the mapping below also
                // reports as "OPENXR".
                DeviceName = string.IsNullOrEmpty(XRSettings.loadedDeviceName) ? "OPENXR" : XRSettings.loadedDeviceName;
                GenericStandaloneVRDetector.Invoke();
                CacheControllerDeviceName();

                // The lowercased name is tested in order and the first match wins: "Oculus" gives
                // "QUEST", "PICO Device" gives "PICO". The label only goes to the log.
                platformName = DeviceName.ToLower() switch
                {
                    var n when n.Contains("oculus") => "QUEST",
                    var n when n.Contains("vive") => "VIVE",
                    var n when n.Contains("pico") => "PICO",
                    var n when n.Contains("lenovo") => "VRX",
                    _ => "OPENXR"
                };
                VXRLDebugLogger.Logger?.NexusLog("UPD Detected: " + platformName, VXRLDebugLogger.LogType.PLATFORM_DETECTION);
            }
            else
            {
                DeviceName = "ANDROID DEVICE";
                NoVRAndroidDetector.Invoke();
                VXRLDebugLogger.Logger?.NexusLog("UPD Detected: ANDROID DEVICE", VXRLDebugLogger.LogType.PLATFORM_DETECTION);
            }
        }

        // Android and these desktop platforms exclude each other, so at most one branch runs; any
        // other platform runs neither.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            if (isVR)
            {
                DeviceName = string.IsNullOrEmpty(XRSettings.loadedDeviceName) ? "OPENXR" : XRSettings.loadedDeviceName;
                GenericPCVRDetector.Invoke();
                CacheControllerDeviceName();

                platformName = DeviceName.ToLower() switch
                {
                    var n when n.Contains("oculus") => "QUEST",
                    var n when n.Contains("vive") => "VIVE",
                    var n when n.Contains("pico") => "PICO",
                    var n when n.Contains("lenovo") => "VRX",
                    _ => "OPENXR"
                };
                VXRLDebugLogger.Logger?.NexusLog("UPD Detected: " + platformName, VXRLDebugLogger.LogType.PLATFORM_DETECTION);
            }
            else
            {
                DeviceName = "DESKTOP PC";
                NoVRDesktopDetector.Invoke();
                VXRLDebugLogger.Logger?.NexusLog("UPD Detected: DESKTOP PC", VXRLDebugLogger.LogType.PLATFORM_DETECTION);
            }
        }
    }

    /// <summary>
    /// Logs every XR input device. The last controller enumerated sets ControllerDeviceName; with
    /// no controller the old value stays.
    /// </summary>
    void CacheControllerDeviceName()
    {
        List<InputDevice> devices = new List<InputDevice>();
        InputDevices.GetDevices(devices);
        foreach (var device in devices)
        {
            VXRLDebugLogger.Logger?.NexusLog("DEVICE: " + device.ToString(), VXRLDebugLogger.LogType.PLATFORM_DETECTION);
            if (device.characteristics.HasFlag(InputDeviceCharacteristics.Controller))
            {
                Debug.Log("Adding Controller device: " + device.name);
                ControllerDeviceName = device.name;
            }
        }
    }

    /// <summary>
    /// Evaluates to True on stuff like Emulator tests, Desktop non-VR games and Editor
    /// InputUI works differently depending on whether its in Desktop or VR Platform
    /// </summary>
    public static bool IsDesktopNonVR()
    {
        // Reads the platform and the live VR session directly rather than the detected fields, so
        // it gives an answer before detection finishes.
        return (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer) && !XR_Detector.IsVRSessionActive();
    }
}
