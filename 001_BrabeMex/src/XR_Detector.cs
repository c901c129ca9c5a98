/*
 * Detects at startup which platform, environment and headset family the app is running on, then
 * applies a matching runtime profile of background, sleep, frame pacing and physics timestep
 * settings. On standalone headsets it can also apply fixed foveation and request a refresh rate.
 * Start or RefreshAndApplyNow runs one coroutine: it waits three frames, runs a detection phase
 * that fills the Current* and Last* properties and raises UnityEvents, optionally asks an Android
 * headset for a new refresh rate and waits for it, then re-detects and applies settings. Meta and
 * Vive SDK calls are found through reflection by type name, and each lookup returns false when the
 * type or method is not loaded. The static IsXRRunning and setup flag are shared by all instances.
 * A per-instance snapshot, saved after each successful apply, lets events fire only when something
 * changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.XR;
using UnityEngine.XR.Management;
using UnityEngine.XR.OpenXR;
using VXRLRuntimeSettings = SELSABEXRuntimeSettings;

/// <summary>
/// The very low execution order makes this component's Start, and so the start of the coroutine,
/// run before scripts with the default order of 0. Detection itself still waits three frames after
/// that.
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(-10000)]
public sealed class XR_Detector : MonoBehaviour
{
    /// <summary>
    /// A coarse OS grouping taken from Application.platform in DeterminePlatformFamily.
    /// </summary>
    public enum PlatformFamily
    {
        Unknown = 0,
        Windows = 1,
        MacOS = 2,
        Android = 3
    }

    /// <summary>
    /// Combines the platform with whether an OpenXR display is running. macOS maps to desktop even
    /// when XR runs, and an Unknown platform always gives Unknown.
    /// </summary>
    public enum RuntimeEnvironment
    {
        Unknown = 0,
        WindowsDesktop = 1,
        WindowsVR = 2,
        MacOSDesktop = 3,
        AndroidVRHeadset = 4,
        AndroidPhoneTablet = 5
    }

    /// <summary>
    /// The desktop and phone values follow directly from the environment. Meta, Vive and Pico come
    /// from keyword matching on the device model and HMD strings, and the generic VR values are the
    /// fallbacks when no keyword matched.
    /// </summary>
    public enum DeviceFamily
    {
        Unknown = 0,

        // Desktop families
        WindowsPC = 1,
        WindowsVRGeneric = 2,
        MacOSDesktop = 3,

        // Mobile / standalone families
        AndroidPhoneTablet = 4,
        AndroidVRGenericHeadset = 5,

        // Standalone vendors
        Meta = 6,
        Vive = 7,
        Pico = 8
    }

    /// <summary>
    /// Mapped to a 0..1 level for Meta in steps of 0.25, and to an HTC enum name for Vive, where
    /// High and Maximum both become the high level.
    /// </summary>
    public enum FixedFoveationStrength
    {
        Off = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Maximum = 4
    }

    /// <summary>
    /// There is one profile per RuntimeEnvironment, chosen in ApplyRuntimeSettings, and inspector
    /// values replace these initialisers. With 60 Hz and the default fixedUpdateMultiplier of 1,
    /// fixedDeltaTime becomes about 0.016667 s, and a maximumDeltaMultiplier of 3 makes
    /// maximumDeltaTime about 0.05 s.
    /// </summary>
    [Header("Environment Profiles")]
    public RuntimeProfile windowsDesktop = new RuntimeProfile
    {
        runInBackground = true,
        preventScreenSleep = false,
        vSyncCount = 1,
        targetFrameRate = -1,
        fixedUpdateRateHz = 60f,
        maximumDeltaMultiplier = 3f
    };

    /// <summary>
    /// ApplyProfile's WindowsVR branch never writes vSyncCount or targetFrameRate to the engine, so
    /// on Windows VR only the sleep, background and physics values of this profile take effect.
    /// </summary>
    public RuntimeProfile windowsVR = new RuntimeProfile
    {
        runInBackground = true,
        preventScreenSleep = true,
        vSyncCount = 0,
        targetFrameRate = -1,
        fixedUpdateRateHz = 0f, // 0 = do not force; derive from XR instead
        maximumDeltaMultiplier = 3f
    };

    public RuntimeProfile macOSDesktop = new RuntimeProfile
    {
        runInBackground = true,
        preventScreenSleep = false,
        vSyncCount = 1,
        targetFrameRate = -1,
        fixedUpdateRateHz = 60f,
        maximumDeltaMultiplier = 3f
    };

    public RuntimeProfile androidVRHeadset = new RuntimeProfile
    {
        runInBackground = true,
        preventScreenSleep = true,
        vSyncCount = 0,
        targetFrameRate = -1,
        fixedUpdateRateHz = 0f, // 0 = do not force; derive from XR / device request
        maximumDeltaMultiplier = 3f
    };

    /// <summary>
    /// runInBackground false lets the player pause when the app loses focus. A targetFrameRate of
    /// -1 combined with the forceNativeAndroidRefresh argument makes ApplyProfile use the screen's
    /// native refresh rate instead.
    /// </summary>
    public RuntimeProfile androidPhoneTablet = new RuntimeProfile
    {
        runInBackground = false,
        preventScreenSleep = false,
        vSyncCount = 0,
        targetFrameRate = -1,
        fixedUpdateRateHz = 60f,
        maximumDeltaMultiplier = 3f
    };

    /// <summary>
    /// When this is on and a refresh rate above 1 Hz was resolved, that rate wins over both the
    /// profile rate and the fallback. For example, a 72 Hz headset gives a fixedDeltaTime of about
    /// 0.013889 s.
    /// </summary>
    [Header("XR Physics Options")]
    [Tooltip("If true, VR profiles derive their physics rate from the final resolved XR refresh rate when available.")]
    public bool deriveVRFixedTimestepFromXRDisplayRefreshRate = true;

    /// <summary>
    /// Used only when the derived XR rate is unavailable or disabled and the profile's
    /// fixedUpdateRateHz is not positive.
    /// </summary>
    [Tooltip("Fallback fixed physics rate for Windows VR when XR refresh could not be resolved.")]
    public float fallbackWindowsVRFixedRateHz = 90f;

    [Tooltip("Fallback fixed physics rate for Android VR when XR refresh could not be resolved.")]
    public float fallbackAndroidVRFixedRateHz = 72f;

    [Tooltip("If true, refresh values are snapped to a nearby common XR rate.")]
    public bool snapXRRefreshToCommonRates = true;

    /// <summary>
    /// Snapping picks the entry with the smallest absolute difference, and on a tie the earlier
    /// entry is kept. For example, 89.9 becomes 90, and 73.5 is 1.5 from both 72 and 75 and so
    /// becomes 72.
    /// </summary>
    [Tooltip("Common XR refresh rates used when snapping reported values.")]
    public float[] commonXRRefreshRates = new float[] { 60f, 72f, 75f, 80f, 90f, 120f, 144f };

    /// <summary>
    /// Only Android VR headsets are affected, and only Meta and Vive have a request path. The
    /// desired rate comes from HeadsetTargetFPS on VXRLRuntimeSettings.
    /// </summary>
    [Header("Android VR Refresh Rate")]
    [Tooltip("If true, tries to request a headset refresh rate on Android VR after XR is running.")]
    public bool requestAndroidVRRefreshRateOnStartup = true;

    /// <summary>
    /// Read only when enableStandaloneFixedFoveatedRendering is on and an Android VR headset is
    /// detected as Meta or Vive.
    /// </summary>
    [Tooltip("Requested fixed foveation strength.")]
    public FixedFoveationStrength fixedFoveationStrength = FixedFoveationStrength.Maximum;

    [Header("Standalone Fixed Foveated Rendering")]
    [Tooltip("If true, applies fixed foveated rendering on supported standalone headsets.")]
    public bool enableStandaloneFixedFoveatedRendering = false;

    /// <summary>
    /// When this is false, the Windows editor maps to PlatformFamily.Unknown, so the environment is
    /// Unknown and no profile is applied at all.
    /// </summary>
    [Header("General Options")]
    [Tooltip("If true, Windows Editor is treated like Windows Player for detection.")]
    public bool includeWindowsEditor = true;

    [Tooltip("If true, logs detection and settings info to the Console.")]
    public bool verboseLogging = true;

    /// <summary>
    /// Changes are judged against the snapshot saved at the end of the last successful apply. The
    /// first run, or any run after a failed apply on a fresh component, fires every event.
    /// </summary>
    [Tooltip("If true, detection result events only fire when the detected state changes.")]
    public bool onlyFireStateChangeEvents = false;

    /// <summary>
    /// On success the order is OnRefreshStarted, the detection events, OnDetectionComplete, then
    /// OnSettingsApplied, OnSetupCompleted and OnRefreshComplete. An exception in either phase
    /// raises OnRefreshFailed with its message instead of the remaining events.
    /// </summary>
    [Header("Operation Events")]
    public UnityEvent OnRefreshStarted;
    public UnityEvent OnDetectionComplete;
    public UnityEvent OnSettingsApplied;
    public UnityEvent OnRefreshComplete;
    public StringEvent OnRefreshFailed;
    public UnityEvent OnSetupCompleted;

    [Header("Generic Detection Events")]
    public PlatformFamilyEvent OnPlatformDetected;
    public RuntimeEnvironmentEvent OnEnvironmentDetected;
    public DeviceFamilyEvent OnDeviceFamilyDetected;

    public BoolEvent OnXRRunningStateDetected;
    public BoolEvent OnOpenXRLoaderStateDetected;
    public FloatEvent OnXRRefreshRateDetected;

    public StringEvent OnDeviceModelDetected;
    public StringEvent OnHmdNameDetected;
    public StringEvent OnHmdManufacturerDetected;

    [Header("Platform Events")]
    public UnityEvent OnWindowsDetected;
    public UnityEvent OnMacDetected;
    public UnityEvent OnAndroidDetected;
    public UnityEvent OnUnknownPlatformDetected;

    [Header("Mode Events")]
    public UnityEvent OnVRDetected;
    public UnityEvent OnNonVRDetected;

    [Header("Environment Events")]
    public UnityEvent OnWindowsDesktopDetected;
    public UnityEvent OnWindowsVRDetected;
    public UnityEvent OnMacOSDesktopDetected;
    public UnityEvent OnAndroidVRHeadsetDetected;
    public UnityEvent OnAndroidPhoneTabletDetected;
    public UnityEvent OnUnknownEnvironmentDetected;

    [Header("Device Family Events")]
    public UnityEvent OnMetaDeviceDetected;
    public UnityEvent OnViveDeviceDetected;
    public UnityEvent OnPicoDeviceDetected;
    public UnityEvent OnWindowsPCDetected;
    public UnityEvent OnWindowsVRGenericDetected;
    public UnityEvent OnMacOSDesktopDetectedDevice;
    public UnityEvent OnAndroidPhoneTabletDetectedDevice;
    public UnityEvent OnAndroidVRGenericHeadsetDetected;
    public UnityEvent OnUnknownDeviceDetected;

    /// <summary>
    /// Written by DetectEnvironmentAndDevice in both the detection and apply phases. They stay
    /// Unknown until the first detection, three frames after Start.
    /// </summary>
    public PlatformFamily CurrentPlatformFamily { get; private set; } = PlatformFamily.Unknown;
    public RuntimeEnvironment CurrentEnvironment { get; private set; } = RuntimeEnvironment.Unknown;
    public DeviceFamily CurrentDeviceFamily { get; private set; } = DeviceFamily.Unknown;

    public bool IsUsingOpenXR { get; private set; } = false;

    /// <summary>
    /// Static, so it is shared by every detector instance and holds whatever the most recent
    /// detection wrote.
    /// </summary>
    public static bool IsXRRunning { get; private set; }
    /// <summary>
    /// Before setup completes, including while a refresh is in progress because the flag is cleared
    /// at its start, this polls the OpenXR display directly. Afterwards it returns the cached value
    /// from the last detection.
    /// </summary>
    public static bool IsVRSessionActive()
    {
        if( !IsSetupComplete ) return IsXRDisplayRunning();
        return IsXRRunning;
    }


    /// <summary>
    /// This is 0 when XR is not running or no rate above 1 Hz was reported. The Vive settle wait
    /// can overwrite it between the two phases, and the apply phase then re-detects it.
    /// </summary>
    public float LastXRDisplayRefreshRateHz { get; private set; }
    /// <summary>
    /// Both request values are reset at the start of each request attempt.
    /// LastRequestedXRRefreshRateHz stays 0 when the request is skipped before a desired rate is
    /// read.
    /// </summary>
    public bool LastXRRefreshRequestSucceeded { get; private set; }
    public float LastRequestedXRRefreshRateHz { get; private set; }
    public bool LastFoveationApplySucceeded { get; private set; }

    /// <summary>
    /// These start empty, and detection replaces null sources with empty strings, so the
    /// comparisons and log lines never see null.
    /// </summary>
    public string LastReportedDeviceModel { get; private set; } = string.Empty;
    public string LastReportedHmdName { get; private set; } = string.Empty;
    public string LastReportedHmdManufacturer { get; private set; } = string.Empty;

    /// <summary>
    /// A reusable buffer for the head-mounted device query, cleared before each call.
    /// </summary>
    private readonly List<InputDevice> hmdDevices = new List<InputDevice>();

    /// <summary>
    /// Static because the static TryGetRunningOpenXRDisplay fills it, so every instance shares the
    /// same list.
    /// </summary>
    private static readonly List<XRDisplaySubsystem> sharedXrDisplays = new List<XRDisplaySubsystem>();

    // True once RefreshAndApplyNow completes successfully for at least one session.
    // Reset to false at the start of every coroutine run so external scripts
    // can await this flag rather than relying on a coroutine reference.
    private static bool setupCompleted = false;

    /// <summary>
    /// Returns true once XR detection and settings have been applied this session.
    /// </summary>
    public static bool IsSetupComplete => setupCompleted;

    /// <summary>
    /// Values from the last successful apply, compared by PublishDetectionEvents. While
    /// hasPreviousSnapshot is false, every change flag evaluates to true.
    /// </summary>
    private bool hasPreviousSnapshot = false;
    private PlatformFamily previousPlatformFamily = PlatformFamily.Unknown;
    private RuntimeEnvironment previousEnvironment = RuntimeEnvironment.Unknown;
    private DeviceFamily previousDeviceFamily = DeviceFamily.Unknown;
    private bool previousIsXRRunning = false;
    private bool previousIsUsingOpenXR = false;
    private float previousXRRefreshRateHz = 0f;
    private string previousDeviceModel = string.Empty;
    private string previousHmdName = string.Empty;
    private string previousHmdManufacturer = string.Empty;

    private void Start()
    {
        StartCoroutine(RefreshAndApplyCoroutine());
    }

    [ContextMenu("Refresh And Apply Now")]
    public void RefreshAndApplyNow()
    {
        // Stopping every coroutine on this component cancels a run that is still in flight,
        // including a Vive settle wait, so two runs never interleave writes to the same
        // properties.
        StopAllCoroutines();
        StartCoroutine(RefreshAndApplyCoroutine());
    }

    private IEnumerator RefreshAndApplyCoroutine()
    {
        // Cleared before anything else, so pollers of IsSetupComplete and IsVRSessionActive treat
        // the run in progress as not ready. It stays false if either phase fails.
        setupCompleted = false;
        OnRefreshStarted?.Invoke();

        // Give XR/platform systems a few frames to settle.
        yield return null;
        yield return null;
        yield return null;

        // A detection failure ends the run here with setupCompleted false and no settings applied.
        if (!RunDetectionPhase())
            yield break;

        // Android VR refresh request only after XR is confirmed running.
        yield return TryRequestAndroidVRRefreshRateCoroutine();

        // The apply phase detects again, so a refresh rate changed by the request above is the one
        // used for the physics timestep.
        RunApplyPhase();
    }

    /// <summary>
    /// Detection and event publishing share one try block, so an exception from either ends the run
    /// at this phase and is reported through OnRefreshFailed.
    /// </summary>
    private bool RunDetectionPhase()
    {
        try
        {
            DetectEnvironmentAndDevice();
            PublishDetectionEvents();
            OnDetectionComplete?.Invoke();
            return true;
        }
        catch (Exception e)
        {
            setupCompleted = false;
            Debug.LogException(e, this);
            OnRefreshFailed?.Invoke(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Foveation is applied before the runtime profile. The snapshot is saved only after both
    /// succeed, so a failed apply leaves the previous snapshot in place for the next run's change
    /// checks.
    /// </summary>
    private bool RunApplyPhase()
    {
        try
        {
            // Re-detect just before applying so late values like refresh rate are refreshed.
            DetectEnvironmentAndDevice();

            ApplyStandaloneFixedFoveatedRendering();
            ApplyRuntimeSettings();
             
            OnSettingsApplied?.Invoke();

            SavePreviousSnapshot();
            setupCompleted = true;
            OnSetupCompleted?.Invoke();
            OnRefreshComplete?.Invoke();
            return true;
        }
        catch (Exception e)
        {
            setupCompleted = false;
            Debug.LogException(e, this);
            OnRefreshFailed?.Invoke(e.Message);
            return false;
        }
    }

    /// <summary>
    /// The order matters. The environment needs IsXRRunning, the device family needs the
    /// environment and the HMD strings, and the refresh resolution reads IsXRRunning and
    /// CurrentDeviceFamily, so the Vive override only applies once the family is known.
    /// </summary>
    private void DetectEnvironmentAndDevice()
    {
        // Platform family
        CurrentPlatformFamily = DeterminePlatformFamily();

        // Find which XR runtime is already running.
        IsXRRunning = TryGetRunningOpenXRDisplay( out float loadedGenericXRRefreshRateHz );

        // Broad runtime environment
        CurrentEnvironment = DetermineEnvironment( CurrentPlatformFamily, IsXRRunning );

        // Device model for logging / future tuning
        GetCurrentHmdInfo( out string hmdName, out string hmdManufacturer );
        // Both strings are empty when no valid head-mounted input device exists, as on a desktop
        // or phone.
        LastReportedHmdName = hmdName;
        LastReportedHmdManufacturer = hmdManufacturer;

        LastReportedDeviceModel = GetBestDeviceModelString();


        // Device family
        CurrentDeviceFamily = DetermineDeviceFamily( CurrentEnvironment, LastReportedDeviceModel,
                                                    LastReportedHmdName, LastReportedHmdManufacturer);


        // Refresh rate: first resolve generic XR, then vendor-specific if available.
        LastXRDisplayRefreshRateHz = ResolveBestCurrentXRRefreshRate( loadedGenericXRRefreshRateHz );
    }

    /// <summary>
    /// Checks run in order and the first match wins. Any other platform, including the macOS
    /// editor, gives Unknown.
    /// </summary>
    private PlatformFamily DeterminePlatformFamily()
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            (includeWindowsEditor && Application.platform == RuntimePlatform.WindowsEditor))
        {
            return PlatformFamily.Windows;
        }

        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            return PlatformFamily.MacOS;
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            return PlatformFamily.Android;
        }

        return PlatformFamily.Unknown;
    }

    /// <summary>
    /// XR state only splits Windows and Android. On macOS a running XR display is ignored.
    /// </summary>
    private RuntimeEnvironment DetermineEnvironment(PlatformFamily platformFamily, bool isXRRunning)
    {
        switch (platformFamily)
        {
            case PlatformFamily.Windows:
                return isXRRunning ? RuntimeEnvironment.WindowsVR : RuntimeEnvironment.WindowsDesktop;

            case PlatformFamily.MacOS:
                return RuntimeEnvironment.MacOSDesktop;

            case PlatformFamily.Android:
                return isXRRunning ? RuntimeEnvironment.AndroidVRHeadset : RuntimeEnvironment.AndroidPhoneTablet;
            
	        default:
                return RuntimeEnvironment.Unknown;
        }
    }

    /// <summary>
    /// A static live check with no snapping that writes no detector property. IsVRSessionActive
    /// uses it before setup has finished.
    /// </summary>
    public static bool IsXRDisplayRunning()
    {
        return TryGetRunningOpenXRDisplay( out float _, null, out bool _ );
    }

    /// <summary>
    /// The instance wrapper passes the snap table only when snapping is on. It records whether the
    /// active loader is OpenXR even when no display turns out to be running.
    /// </summary>
    private bool TryGetRunningOpenXRDisplay( out float refreshRateHz )
    {
        bool result = TryGetRunningOpenXRDisplay( out refreshRateHz,
                                                 snapXRRefreshToCommonRates ? commonXRRefreshRates : null,
                                                 out bool isUsingOpenXR );
        IsUsingOpenXR = isUsingOpenXR;
        return result;
    }

    /// <summary>
    /// Returns true only when XR management has finished initialising, the active loader is an
    /// OpenXRLoader and at least one display subsystem is running. Any other loader counts as not
    /// running. The result can be true with a rate of 0 when the running display reports nothing
    /// above 1 Hz.
    /// </summary>
    private static bool TryGetRunningOpenXRDisplay( out float refreshRateHz,
                                                   float[] snapRates,
                                                   out bool isUsingOpenXR )
    {
        refreshRateHz = 0f;
        isUsingOpenXR = false;

        XRManagerSettings manager = XRGeneralSettings.Instance != null
            ? XRGeneralSettings.Instance.Manager
            : null;

        if (manager == null || !manager.isInitializationComplete || manager.activeLoader == null)
            return false;

        isUsingOpenXR = manager.activeLoader is OpenXRLoader;
        if (!isUsingOpenXR)
            return false;

        sharedXrDisplays.Clear();
        SubsystemManager.GetSubsystems(sharedXrDisplays);

        // Only the first running display is used; the method returns as soon as it finds one.
        for (int i = 0; i < sharedXrDisplays.Count; i++)
        {
            XRDisplaySubsystem dsp = sharedXrDisplays[i];
            if (dsp == null || !dsp.running)
                continue;

            if (dsp.TryGetDisplayRefreshRate( out float hz) && hz > 1f)
                refreshRateHz = snapRates != null ? SnapToNearest(hz, snapRates) : hz;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts from the generic rate, replaces it with a Vive readback above 1 Hz when the family is
    /// Vive, and then snaps. Snapping an already snapped value gives the same value. For example, a
    /// generic 0 with a Vive readback of 89.6 yields 90.
    /// </summary>
    private float ResolveBestCurrentXRRefreshRate( float genericXRRefreshRateHz )
    {
        // If XR is not running then there is no meaningful XR refresh
        if (!IsXRRunning) return 0f;

        float result = genericXRRefreshRateHz;

        // Vendor-specific overrides if available
        switch (CurrentDeviceFamily)
        {
            case DeviceFamily.Vive:
                if (TryGetViveCurrentRefreshRate(out float viveHz) && viveHz > 1f)
                    result = viveHz;
                break;
            
            default:
                break;
        }

        // Values of 1 Hz or less, including the 0 that means no rate, are never snapped, so 0 is
        // not turned into 60.
        if (result > 1f && snapXRRefreshToCommonRates)
            result = SnapToNearest(result, commonXRRefreshRates);

        return result;
    }

    /// <summary>
    /// Takes the first valid head-mounted device and skips invalid entries. Both outputs stay empty
    /// when none is found.
    /// </summary>
    private void GetCurrentHmdInfo(out string hmdName, out string hmdManufacturer)
    {
        hmdName = string.Empty;
        hmdManufacturer = string.Empty;

        hmdDevices.Clear();
        InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.HeadMounted, hmdDevices);

        // Pull out the first HeadMounted device we can find
        for (int i = 0; i < hmdDevices.Count; i++)
        {
            InputDevice d = hmdDevices[i];
            if (!d.isValid) continue;

            hmdName = d.name ?? string.Empty;
            hmdManufacturer = d.manufacturer ?? string.Empty;
            return;
        }
    }

    /// <summary>
    /// The result feeds the keyword matching in DetermineDeviceFamily, so its contents decide the
    /// headset family when the HMD strings are empty.
    /// </summary>
    private string GetBestDeviceModelString()
    {
        // Unity generally
        return SystemInfo.deviceModel ?? string.Empty;
    }

    /// <summary>
    /// Desktop and phone environments return without looking at any string. VR and Unknown
    /// environments join the three strings with spaces, lower-case them, and try the keyword sets
    /// in the order Meta, Vive, Pico, so an Unknown environment can still yield a vendor family.
    /// Matching is by substring, so when keywords from two sets both appear, the earlier set wins.
    /// </summary>
    private DeviceFamily DetermineDeviceFamily(RuntimeEnvironment environment,
                                               string deviceModel,
                                               string hmdName,
                                               string hmdManufacturer)
    {
        switch (environment)
        {
            case RuntimeEnvironment.WindowsDesktop:
                return DeviceFamily.WindowsPC;

            case RuntimeEnvironment.MacOSDesktop:
                return DeviceFamily.MacOSDesktop;

            case RuntimeEnvironment.AndroidPhoneTablet:
                return DeviceFamily.AndroidPhoneTablet;

            default:
                string combined = $"{deviceModel} {hmdName} {hmdManufacturer}".ToLowerInvariant();

                if (ContainsAny(combined, "meta", "quest", "oculus"))
                    return DeviceFamily.Meta;

                if (ContainsAny(combined, "vive", "htc", "focus vision", "focus 3"))
                    return DeviceFamily.Vive;

                if (ContainsAny(combined, "pico"))
                    return DeviceFamily.Pico;

                if (environment == RuntimeEnvironment.WindowsVR)
                    return DeviceFamily.WindowsVRGeneric;

                if (environment == RuntimeEnvironment.AndroidVRHeadset)
                    return DeviceFamily.AndroidVRGenericHeadset;

                return DeviceFamily.Unknown;
        }
    }

    /// <summary>
    /// Each group fires its generic event first, then exactly one specific event from its switch.
    /// The groups run in this order: platform, XR running, OpenXR, environment, device, refresh,
    /// model, HMD name and manufacturer. The refresh rate counts as changed only when it moved by
    /// more than 0.01 Hz.
    /// </summary>
    private void PublishDetectionEvents()
    {
        bool platformChanged = !hasPreviousSnapshot || !(previousPlatformFamily == CurrentPlatformFamily);
        bool envChanged = !hasPreviousSnapshot || !(previousEnvironment == CurrentEnvironment);
        bool deviceChanged = !hasPreviousSnapshot || !(previousDeviceFamily == CurrentDeviceFamily);
        bool xrChanged = !hasPreviousSnapshot || !(previousIsXRRunning == IsXRRunning);
        bool openXRChanged = !hasPreviousSnapshot || !(previousIsUsingOpenXR == IsUsingOpenXR);
        bool refreshChanged = !hasPreviousSnapshot || Mathf.Abs(previousXRRefreshRateHz - LastXRDisplayRefreshRateHz) > 0.01f;

        bool modelChanged = !hasPreviousSnapshot || !StringEquals(previousDeviceModel, LastReportedDeviceModel);
        bool hmdNameChanged = !hasPreviousSnapshot || !StringEquals(previousHmdName, LastReportedHmdName);
        bool hmdManufacturerChanged = !hasPreviousSnapshot || !StringEquals(previousHmdManufacturer, LastReportedHmdManufacturer);

        if (ShouldFire(platformChanged))
        {
            OnPlatformDetected?.Invoke(CurrentPlatformFamily);
            switch (CurrentPlatformFamily)
            {
                case PlatformFamily.Windows:
                    OnWindowsDetected?.Invoke(); break;
                case PlatformFamily.MacOS:
                    OnMacDetected?.Invoke(); break;
                case PlatformFamily.Android:
                    OnAndroidDetected?.Invoke(); break;
                default:
                    OnUnknownPlatformDetected?.Invoke(); break;
            }
        }

        if (ShouldFire(xrChanged))
        {
            OnXRRunningStateDetected?.Invoke(IsXRRunning);
            if (IsXRRunning) OnVRDetected?.Invoke();
            else OnNonVRDetected?.Invoke();
        }

        if (ShouldFire(openXRChanged))
        {
            OnOpenXRLoaderStateDetected?.Invoke(IsUsingOpenXR);
        }

        if (ShouldFire(envChanged))
        {
            OnEnvironmentDetected?.Invoke(CurrentEnvironment);
            switch (CurrentEnvironment)
            {
                case RuntimeEnvironment.WindowsDesktop:
                    OnWindowsDesktopDetected?.Invoke(); break;
                case RuntimeEnvironment.WindowsVR:
                    OnWindowsVRDetected?.Invoke(); break;
                case RuntimeEnvironment.MacOSDesktop:
                    OnMacOSDesktopDetected?.Invoke(); break;
                case RuntimeEnvironment.AndroidVRHeadset:
                    OnAndroidVRHeadsetDetected?.Invoke(); break;
                case RuntimeEnvironment.AndroidPhoneTablet:
                    OnAndroidPhoneTabletDetected?.Invoke(); break;
                default:
                    OnUnknownEnvironmentDetected?.Invoke(); break;
            }
        }

        if (ShouldFire(deviceChanged))
        {
            OnDeviceFamilyDetected?.Invoke(CurrentDeviceFamily);
            switch (CurrentDeviceFamily)
            {
                case DeviceFamily.Meta:
                    OnMetaDeviceDetected?.Invoke(); break;
                case DeviceFamily.Vive:
                    OnViveDeviceDetected?.Invoke(); break;
                case DeviceFamily.Pico:
                    OnPicoDeviceDetected?.Invoke(); break;
                case DeviceFamily.WindowsPC:
                    OnWindowsPCDetected?.Invoke(); break;
                case DeviceFamily.WindowsVRGeneric:
                    OnWindowsVRGenericDetected?.Invoke(); break;
                case DeviceFamily.MacOSDesktop:
                    OnMacOSDesktopDetectedDevice?.Invoke(); break;
                case DeviceFamily.AndroidPhoneTablet:
                    OnAndroidPhoneTabletDetectedDevice?.Invoke(); break;
                case DeviceFamily.AndroidVRGenericHeadset:
                    OnAndroidVRGenericHeadsetDetected?.Invoke(); break;
                default:
                    OnUnknownDeviceDetected?.Invoke(); break;
            }
        }

        if (ShouldFire(refreshChanged))
            OnXRRefreshRateDetected?.Invoke(LastXRDisplayRefreshRateHz);

        if (ShouldFire(modelChanged))
            OnDeviceModelDetected?.Invoke(LastReportedDeviceModel);

        if (ShouldFire(hmdNameChanged))
            OnHmdNameDetected?.Invoke(LastReportedHmdName);

        if (ShouldFire(hmdManufacturerChanged))
            OnHmdManufacturerDetected?.Invoke(LastReportedHmdManufacturer);
    }

    /// <summary>
    /// Desktop and phone use their own profile's fixed rate, while VR environments resolve it
    /// through ResolveVRPhysicsRate. The summary log reads the engine values after application, so
    /// it shows what is currently set rather than what the profile contains.
    /// </summary>
    private void ApplyRuntimeSettings()
    {
        switch( CurrentEnvironment )
        {
            case RuntimeEnvironment.WindowsDesktop:
                ApplyProfile(windowsDesktop, windowsDesktop.fixedUpdateRateHz, false);
                break;

            case RuntimeEnvironment.WindowsVR:
                float windowsVrRate = ResolveVRPhysicsRate(
                    fallbackWindowsVRFixedRateHz,
                    windowsVR.fixedUpdateRateHz
                );
                ApplyProfile(windowsVR, windowsVrRate, false);
                break;

            case RuntimeEnvironment.MacOSDesktop:
                ApplyProfile(macOSDesktop, macOSDesktop.fixedUpdateRateHz, false);
                break;

            case RuntimeEnvironment.AndroidVRHeadset:
                float androidVrRate = ResolveVRPhysicsRate(
                    fallbackAndroidVRFixedRateHz,
                    androidVRHeadset.fixedUpdateRateHz
                );
                ApplyProfile(androidVRHeadset, androidVrRate, false);
                break;

            case RuntimeEnvironment.AndroidPhoneTablet:
                ApplyProfile(androidPhoneTablet, androidPhoneTablet.fixedUpdateRateHz, true);
                break;

            default:
                // An Unknown environment changes no engine setting, including the physics
                // timestep.
                if (verboseLogging)
                    Debug.LogWarning("[XR_Detector] Unknown environment. No runtime settings were applied.");
                break;
        }

        if (verboseLogging)
        {
            Debug.Log(
                "[XR_Detector] " +
                $"Platform={CurrentPlatformFamily}, " +
                $"Environment={CurrentEnvironment}, " +
                $"DeviceFamily={CurrentDeviceFamily}, " +
                $"OpenXR={IsUsingOpenXR}, " +
                $"XRRunning={IsXRRunning}, " +
                $"XRRefreshHz={(LastXRDisplayRefreshRateHz > 0 ? LastXRDisplayRefreshRateHz.ToString("0.##") : "n/a")}, " +
                $"DeviceModel='{LastReportedDeviceModel}', " +
                $"HMDName='{LastReportedHmdName}', " +
                $"HMDManufacturer='{LastReportedHmdManufacturer}', " +
                $"runInBackground={Application.runInBackground}, " +
                $"sleepTimeout={Screen.sleepTimeout}, " +
                $"vSyncCount={QualitySettings.vSyncCount}, " +
                $"targetFrameRate={Application.targetFrameRate}, " +
                $"fixedDeltaTime={Time.fixedDeltaTime:0.######}, " +
                $"maximumDeltaTime={Time.maximumDeltaTime:0.######}"
            );
        }
    }

    /// <summary>
    /// Background and sleep settings are written for every environment. vSync and frame rate are
    /// written only in the macOS, Android phone and Android VR branches. The switch uses
    /// CurrentEnvironment, not the profile passed in. A non-positive overrideFixedHz leaves
    /// fixedDeltaTime and maximumDeltaTime unchanged.
    /// </summary>
    private void ApplyProfile(RuntimeProfile profile, float overrideFixedHz, bool forceNativeAndroidRefresh)
    {
        Application.runInBackground = profile.runInBackground;

        Screen.sleepTimeout = profile.preventScreenSleep ?
            SleepTimeout.NeverSleep :
            SleepTimeout.SystemSetting;

        switch (CurrentEnvironment)
        {
            case RuntimeEnvironment.WindowsDesktop:
                // Needs LocalPlayerManager's instance, its aHPlayer and its headCamera to exist at
                // apply time. An exception here is caught by RunApplyPhase and reported through
                // OnRefreshFailed before the physics timestep is set.
                LocalPlayerManager.GetInstance.aHPlayer.headCamera.eventMask = 0;
                break;

            case RuntimeEnvironment.MacOSDesktop:
                // Negative profile values are clamped to 0 before they reach QualitySettings.
                QualitySettings.vSyncCount = Mathf.Max(0, profile.vSyncCount);
                Application.targetFrameRate = profile.targetFrameRate;
                break;

            case RuntimeEnvironment.AndroidPhoneTablet:
                QualitySettings.vSyncCount = 0;

                // With targetFrameRate -1, the native refresh is rounded: a 59.94 Hz panel gives
                // 60 and a 120 Hz panel gives 120. A reported rate of 1 Hz or less falls back to
                // 60.
                if (forceNativeAndroidRefresh && profile.targetFrameRate <= 0)
                {
                    float nativeRefresh = (float)Screen.currentResolution.refreshRateRatio.value;
                    Application.targetFrameRate = nativeRefresh > 1f ? Mathf.RoundToInt(nativeRefresh) : 60;
                }
                else
                {
                    Application.targetFrameRate = profile.targetFrameRate;
                }
                break;

            case RuntimeEnvironment.WindowsVR:
                LocalPlayerManager.GetInstance.aHPlayer.headCamera.eventMask = 0;
                // Keep normal VSync at desktop mirror level; Unity still states headset timing
                // is determined by the XRDisplaySubsystem, not QualitySettings vSync.
                break;

            case RuntimeEnvironment.AndroidVRHeadset:
                QualitySettings.vSyncCount = Mathf.Max(0, profile.vSyncCount);
                Application.targetFrameRate = profile.targetFrameRate;
                LocalPlayerManager.GetInstance.aHPlayer.headCamera.eventMask = 0;
                break;
        }

        if (overrideFixedHz > 0f)
        {
            // For example, 72 Hz with a multiplier of 1 gives 0.013889 s, and a multiplier of 2
            // gives 0.027778 s, which is 36 physics steps per second.
            Time.fixedDeltaTime = (1f / overrideFixedHz) * profile.fixedUpdateMultiplier;

            // Derived from the fixedDeltaTime just set, so 72 Hz with a multiplier of 3 caps
            // Time.deltaTime at about 0.041667 s. A non-positive multiplier keeps the previous
            // maximumDeltaTime.
            if (profile.maximumDeltaMultiplier > 0f)
                Time.maximumDeltaTime = Time.fixedDeltaTime * profile.maximumDeltaMultiplier;
        }
    }

    /// <summary>
    /// The priority is a derived XR rate above 1 Hz when derivation is on, then a positive profile
    /// rate, then the fallback. For example, Android VR with no reported rate and the default
    /// profile value of 0 gets the 72 Hz fallback.
    /// </summary>
    private float ResolveVRPhysicsRate(float fallbackHz, float explicitProfileRateHz)
    {
        if (deriveVRFixedTimestepFromXRDisplayRefreshRate)
        {
            if (LastXRDisplayRefreshRateHz > 1f)
                return LastXRDisplayRefreshRateHz;
        }

        if (explicitProfileRateHz > 0f)
            return explicitProfileRateHz;

        return fallbackHz;
    }

    /// <summary>
    /// Returns 0 when the settings instance is missing, and the caller treats 0 as a reason to skip
    /// the request.
    /// </summary>
    private float GetRequestedHeadsetRefreshRateHz()
    {
        if (VXRLRuntimeSettings.Instance == null)
        {
            if (verboseLogging)
                Debug.LogWarning("[XR_Detector] VXRLRuntimeSettings.Instance was null. Cannot read HeadsetTargetFPS.");
            return 0f;
        }

        return VXRLRuntimeSettings.Instance.HeadsetTargetFPS;
    }

    /// <summary>
    /// Runs as a nested coroutine of RefreshAndApplyCoroutine, so the apply phase waits for it,
    /// including up to 12 frames of Vive settling. Both request properties are reset first so a
    /// skipped request never leaves earlier values behind.
    /// </summary>
    private IEnumerator TryRequestAndroidVRRefreshRateCoroutine()
    {
        LastXRRefreshRequestSucceeded = false;
        LastRequestedXRRefreshRateHz = 0f;

        if (!requestAndroidVRRefreshRateOnStartup)
            yield break;

        if (CurrentEnvironment != RuntimeEnvironment.AndroidVRHeadset)
            yield break;

        float desiredHz = GetRequestedHeadsetRefreshRateHz();
        if (desiredHz <= 0f)
        {
            if (verboseLogging)
                Debug.LogWarning("[XR_Detector] HeadsetTargetFPS was <= 0. Skipping XR refresh request.");
            yield break;
        }

        // Families without a case here leave this false, yet the desired rate is still recorded
        // below.
        bool requestSucceeded = false;

        switch (CurrentDeviceFamily)
        {
            case DeviceFamily.Meta:
                requestSucceeded = TryRequestMetaRefreshRate(desiredHz);
                break;

            case DeviceFamily.Vive:
                requestSucceeded = TryRequestViveRefreshRate(desiredHz);
                break;

            case DeviceFamily.Pico:
                requestSucceeded = TryRequestPicoRefreshRate(desiredHz);
                break;

            case DeviceFamily.AndroidVRGenericHeadset:
                if (verboseLogging)
                    Debug.LogWarning("[XR_Detector] Android VR headset detected, but no vendor-specific refresh request path exists.");
                break;
        }

        LastRequestedXRRefreshRateHz = desiredHz;
        LastXRRefreshRequestSucceeded = requestSucceeded;

        if (verboseLogging)
        {
            Debug.Log($"[XR_Detector] XR refresh request {desiredHz} Hz on {CurrentDeviceFamily} => {requestSucceeded}");
        }

        // A failed request skips the settle wait below.
        if (!requestSucceeded)
            yield break;

        // Give the headset runtime time to settle.
        switch (CurrentDeviceFamily)
        {
            case DeviceFamily.Meta:
                yield return null;
                yield return null;
                break;

            case DeviceFamily.Vive:
                yield return WaitForViveRefreshRateToSettle(desiredHz, 12);
                break;

            default:
                yield return null;
                break;
        }
    }

    /// <summary>
    /// Looks up the extension method by full type name and by the exact signature
    /// (XRDisplaySubsystem, float), so no compile-time reference to that package is needed. Any
    /// missing piece returns false, and only a boxed true counts as success.
    /// </summary>
    private bool TryRequestMetaRefreshRate(float desiredHz)
    {
        XRDisplaySubsystem display = GetActiveXRDisplaySubsystem();
        if (display == null || !display.running)
            return false;

        Type extType = FindTypeByFullName("UnityEngine.XR.OpenXR.Features.Meta.MetaOpenXRDisplaySubsystemExtensions");
        if (extType == null)
            return false;

        MethodInfo method = extType.GetMethod(
            "TryRequestDisplayRefreshRate",
            BindingFlags.Public | BindingFlags.Static,
            null,
            new Type[] { typeof(XRDisplaySubsystem), typeof(float) },
            null
        );

        if (method == null)
            return false;

        object result = method.Invoke(null, new object[] { display, desiredHz });

        return result is bool b && b;
    }

    /// <summary>
    /// Always returns false after an optional warning, so Pico never reaches the settle wait.
    /// </summary>
    private bool TryRequestPicoRefreshRate(float desiredHz)
    {
        if (verboseLogging)
        {
            Debug.LogWarning("[XR_Detector] Pico refresh-rate request was skipped. This project is using the minimum PICO XR plugin only, and no official Pico SDK API for setting refresh rate is available in the current integration.");
        }

        return false;
    }

    /// <summary>
    /// Success requires the result's string form to be exactly XR_SUCCESS, as an enum value of that
    /// name prints. A null result is a failure here, unlike in InterpretPossibleSuccessResult.
    /// </summary>
    private bool TryRequestViveRefreshRate(float desiredHz)
    {
        Type type = FindTypeByFullName("VIVE.OpenXR.XR_FB_display_refresh_rate");
        if (type == null)
            return false;

        MethodInfo method = type.GetMethod(
            "RequestDisplayRefreshRate",
            BindingFlags.Public | BindingFlags.Static,
            null,
            new Type[] { typeof(float) },
            null
        );

        if (method == null)
            return false;

        object result = method.Invoke(null, new object[] { desiredHz });
        if (result == null)
            return false;

        return string.Equals(result.ToString(), "XR_SUCCESS", StringComparison.Ordinal);
    }

    /// <summary>
    /// Polls once per frame for up to maxFrames frames and stores each snapped readback in
    /// LastXRDisplayRefreshRateHz. It stops early when the raw readback is within 0.5 Hz of the
    /// request, so requesting 90 and reading 89.7 ends the wait. The check uses the raw value, not
    /// the snapped one.
    /// </summary>
    private IEnumerator WaitForViveRefreshRateToSettle(float desiredHz, int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (TryGetViveCurrentRefreshRate(out float currentHz) && currentHz > 1f)
            {
                float resolved = snapXRRefreshToCommonRates ? SnapToNearest(currentHz, commonXRRefreshRates) : currentHz;
                LastXRDisplayRefreshRateHz = resolved;

                if (verboseLogging)
                    Debug.Log($"[XR_Detector] Vive current refresh readback: {currentHz} Hz");

                if (Mathf.Abs(currentHz - desiredHz) < 0.5f)
                    yield break;
            }

            yield return null;
        }

        // Final best-effort read after attempts are exhausted.
        if (TryGetViveCurrentRefreshRate(out float finalHz) && finalHz > 1f)
        {
            LastXRDisplayRefreshRateHz = snapXRRefreshToCommonRates ? SnapToNearest(finalHz, commonXRRefreshRates) : finalHz;
            if (verboseLogging)
                Debug.Log($"[XR_Detector] Vive final refresh readback: {finalHz} Hz");
        }
    }

    /// <summary>
    /// Only readbacks above 1 Hz count as success. Exceptions thrown by the invoked method are
    /// caught and logged, and the method then returns false.
    /// </summary>
    private bool TryGetViveCurrentRefreshRate(out float refreshHz)
    {
        refreshHz = 0f;

        Type type = FindTypeByFullName("VIVE.OpenXR.XR_FB_display_refresh_rate");
        if (type == null)
            return false;

        // Current documented shape:
        // GetDisplayRefreshRate(out float refresh_rate)
        MethodInfo outMethod = type.GetMethod(
            "GetDisplayRefreshRate",
            BindingFlags.Public | BindingFlags.Static,
            null,
            new Type[] { typeof(float).MakeByRefType() },
            null
        );

        // Fallback in case some runtime/plugin form is zero-arg
        if (outMethod == null)
        {
            outMethod = type.GetMethod(
                "GetDisplayRefreshRate",
                BindingFlags.Public | BindingFlags.Static
            );
        }

        if (outMethod == null)
            return false;

        try
        {
            ParameterInfo[] parameters = outMethod.GetParameters();

            // Real docs shape: single out float
            if (parameters.Length == 1 && parameters[0].ParameterType == typeof(float).MakeByRefType())
            {
                // Reflection writes the out value back into args[0], which is why the value is
                // read from the array after the call.
                object[] args = new object[] { 0f };
                object result = outMethod.Invoke(null, args);

                // A null return, as from a void method, counts as success here.
                if (!InterpretPossibleSuccessResult(result))
                    return false;

                object value = args[0];
                if (value is float f && f > 1f)
                {
                    refreshHz = f;
                    return true;
                }

                return false;
            }

            // Defensive fallback if some build exposes it differently
            if (parameters.Length == 0)
            {
                object value = outMethod.Invoke(null, null);
                if (value is float f && f > 1f)
                {
                    refreshHz = f;
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            if (verboseLogging)
                Debug.LogWarning("[XR_Detector] Vive GetDisplayRefreshRate threw: " + e.Message);
        }

        return false;
    }

    /// <summary>
    /// Null gives true and a bool gives itself. Otherwise the text must be XR_SUCCESS exactly or
    /// Success in any case, so a value printed as SUCCESS passes and XR_ERROR_RUNTIME_FAILURE
    /// fails.
    /// </summary>
    private bool InterpretPossibleSuccessResult(object result)
    {
        if (result == null)
            return true;

        if (result is bool b)
            return b;

        string s = result.ToString();
        return string.Equals(s, "XR_SUCCESS", StringComparison.Ordinal) ||
               string.Equals(s, "Success", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Runs in the apply phase before the runtime settings. The success flag is reset first, so
    /// disabled runs and runs on non-headset environments report false.
    /// </summary>
    private void ApplyStandaloneFixedFoveatedRendering()
    {
        LastFoveationApplySucceeded = false;

        if (!enableStandaloneFixedFoveatedRendering)
            return;

        if (CurrentEnvironment != RuntimeEnvironment.AndroidVRHeadset)
            return;

        switch (CurrentDeviceFamily)
        {
            case DeviceFamily.Meta:
                LastFoveationApplySucceeded = ApplyMetaFixedFoveatedRendering();
                break;

            case DeviceFamily.Vive:
                LastFoveationApplySucceeded = ApplyViveFixedFoveatedRendering();
                break;

            default:
                if (verboseLogging)
                    Debug.Log($"[XR_Detector] Fixed foveated rendering skipped for device family {CurrentDeviceFamily}.");
                break;
        }
        
        if (verboseLogging)
        {
            Debug.Log($"[XR_Detector] Fixed foveated rendering apply on {CurrentDeviceFamily} => {LastFoveationApplySucceeded}");
        }
    }

    /// <summary>
    /// Sets foveation through Unity's XRDisplaySubsystem properties rather than a vendor SDK,
    /// clearing the flags first. Success is judged only by SystemInfo.foveatedRenderingCaps being
    /// something other than None, not by the read-back level. The before and after logs are written
    /// even when verboseLogging is off.
    /// </summary>
    private bool ApplyMetaFixedFoveatedRendering()
    {
        XRDisplaySubsystem display = GetActiveXRDisplaySubsystem();
        if (display == null || !display.running)
        {
            Debug.LogWarning("[XR_Detector] Cannot apply Meta foveation: XRDisplaySubsystem is null or not running.");
            return false;
        }

        float requestedLevel = MapMetaFoveationLevel( fixedFoveationStrength );

        FoveatedRenderingCaps caps = SystemInfo.foveatedRenderingCaps;

        Debug.Log(
            "[XR_Detector] BEFORE Foveation Apply\n" +
            $"  FoveatedRenderingCaps = {caps}\n" +
            $"  Graphics API = {SystemInfo.graphicsDeviceType}\n" +
            $"  GPU = {SystemInfo.graphicsDeviceName}\n" +
            $"  Display Running = {display.running}\n" +
            $"  Existing Level = {display.foveatedRenderingLevel}\n" +
            $"  Existing Flags = {display.foveatedRenderingFlags}"
        );

        display.foveatedRenderingFlags = XRDisplaySubsystem.FoveatedRenderingFlags.None;
        display.foveatedRenderingLevel = requestedLevel;

        Debug.Log(
            "[XR_Detector] AFTER Foveation Apply\n" +
            $"  Requested Level = {requestedLevel}\n" +
            $"  Readback Level = {display.foveatedRenderingLevel}\n" +
            $"  Flags = {display.foveatedRenderingFlags}\n" +
            $"  FoveatedRenderingCaps = {SystemInfo.foveatedRenderingCaps}"
        );

        if (caps == FoveatedRenderingCaps.None)
        {
            Debug.LogError(
                "[XR_Detector] Unity reports FoveatedRenderingCaps.None. " +
                "The foveation level property can still accept a value, but the active graphics/XR configuration " +
                "does not expose a usable foveated rendering implementation."
            );
        }

        return caps != FoveatedRenderingCaps.None;
    }

    /// <summary>
    /// Spreads the five strengths in equal 0.25 steps over the 0..1 range of
    /// foveatedRenderingLevel. An out-of-range enum value gives 0.
    /// </summary>
    private float MapMetaFoveationLevel(FixedFoveationStrength strength)
    {
        switch (strength)
        {
            case FixedFoveationStrength.Off: return 0.0f;
            case FixedFoveationStrength.Low: return 0.25f;
            case FixedFoveationStrength.Medium: return 0.5f;
            case FixedFoveationStrength.High: return 0.75f;
            case FixedFoveationStrength.Maximum: return 1.0f;
            default: return 0.0f;
        }
    }

    /// <summary>
    /// Builds the HTC call entirely through reflection. It parses the fixed mode, fills a
    /// two-element configuration array with the mapped level and a clear field of view of 0, then
    /// invokes ApplyFoveationHTC with a count of 2, plus a trailing 0 for a four-parameter
    /// overload. Enum.Parse runs outside the try, so an unknown name throws to RunApplyPhase.
    /// </summary>
    private bool ApplyViveFixedFoveatedRendering()
    {
        Type viveFoveationType = FindTypeByFullName("VIVE.OpenXR.ViveFoveation.ViveFoveation");
        Type modeType = FindTypeByFullName("VIVE.OpenXR.ViveFoveation.XrFoveationModeHTC");
        Type configType = FindTypeByFullName("VIVE.OpenXR.ViveFoveation.XrFoveationConfigurationHTC");
        Type levelType = FindTypeByFullName("VIVE.OpenXR.ViveFoveation.XrFoveationLevelHTC");

        if (viveFoveationType == null || modeType == null || configType == null || levelType == null)
            return false;

        MethodInfo applyMethod = viveFoveationType.GetMethod(
            "ApplyFoveationHTC",
            BindingFlags.Public | BindingFlags.Static
        );

        if (applyMethod == null)
            return false;

        object mode = Enum.Parse(modeType, "XR_FOVEATION_MODE_FIXED_HTC");

        // 2 XRFoveationConfigurationHTC[2]
        Array configArray = Array.CreateInstance(configType, 2);

        string levelName = MapViveFoveationLevelName(fixedFoveationStrength);
        object level = Enum.Parse(levelType, levelName);

        for (int i = 0; i < 2; i++)
        {
            object config = Activator.CreateInstance(configType);

            // config is a boxed object, so FieldInfo.SetValue changes the same box that is then
            // stored into the array. A field that is not found is simply left at its default.
            FieldInfo levelField = configType.GetField("level");
            FieldInfo clearFovDegreeField = configType.GetField("clearFovDegree");

            if (levelField != null)
                levelField.SetValue(config, level);

            // The literal is a uint so it matches an unsigned field without any conversion by
            // reflection.
            if (clearFovDegreeField != null)
                clearFovDegreeField.SetValue(config, 0u);

            configArray.SetValue(config, i); // eyeIndex = 0 or 1
        }

        ParameterInfo[] parameters = applyMethod.GetParameters();

        try
        {
            // Any other parameter count returns false without invoking anything.
            if (parameters.Length == 3)
            {
                object result = applyMethod.Invoke(null, new object[] { mode, 2u, configArray });
                return InterpretPossibleBoolResult(result);
            }

            if (parameters.Length == 4)
            {
                object result = applyMethod.Invoke(null, new object[] { mode, 2u, configArray, 0UL });
                return InterpretPossibleBoolResult(result);
            }
        }
        catch (Exception e)
        {
            if (verboseLogging)
                Debug.LogWarning("[XR_Detector] Vive foveation apply threw: " + e.Message);
        }

        return false;
    }

    /// <summary>
    /// Only three non-none level names are used, so High and Maximum both map to the high level.
    /// </summary>
    private string MapViveFoveationLevelName(FixedFoveationStrength strength)
    {
        switch (strength)
        {
            case FixedFoveationStrength.Off: return "XR_FOVEATION_LEVEL_NONE_HTC";
            case FixedFoveationStrength.Low: return "XR_FOVEATION_LEVEL_LOW_HTC";
            case FixedFoveationStrength.Medium: return "XR_FOVEATION_LEVEL_MEDIUM_HTC";
            case FixedFoveationStrength.High:
            case FixedFoveationStrength.Maximum:
                return "XR_FOVEATION_LEVEL_HIGH_HTC";
            default:
                return "XR_FOVEATION_LEVEL_NONE_HTC";
        }
    }

    /// <summary>
    /// Unlike InterpretPossibleSuccessResult, the text Success is not accepted here, while null
    /// still counts as success.
    /// </summary>
    private bool InterpretPossibleBoolResult(object result)
    {
        if (result == null)
            return true;

        if (result is bool b)
            return b;

        string s = result.ToString();
        return string.Equals(s, "XR_SUCCESS", StringComparison.Ordinal);
    }

    /// <summary>
    /// With onlyFireStateChangeEvents off, every event fires on every run whether or not anything
    /// changed.
    /// </summary>
    private bool ShouldFire(bool changed)
    {
        return !onlyFireStateChangeEvents || changed;
    }

    /// <summary>
    /// Called only after a fully successful apply phase.
    /// </summary>
    private void SavePreviousSnapshot()
    {
        hasPreviousSnapshot = true;
        previousPlatformFamily = CurrentPlatformFamily;
        previousEnvironment = CurrentEnvironment;
        previousDeviceFamily = CurrentDeviceFamily;
        previousIsXRRunning = IsXRRunning;
        previousIsUsingOpenXR = IsUsingOpenXR;
        previousXRRefreshRateHz = LastXRDisplayRefreshRateHz;

        previousDeviceModel = LastReportedDeviceModel ?? string.Empty;
        previousHmdName = LastReportedHmdName ?? string.Empty;
        previousHmdManufacturer = LastReportedHmdManufacturer ?? string.Empty;
    }

    /// <summary>
    /// Unlike the detection scan, this asks the active loader for its display whatever the loader
    /// type. Callers still check that the display is running.
    /// </summary>
    private XRDisplaySubsystem GetActiveXRDisplaySubsystem()
    {
        XRManagerSettings manager = XRGeneralSettings.Instance != null
            ? XRGeneralSettings.Instance.Manager
            : null;

        if (manager == null || !manager.isInitializationComplete || manager.activeLoader == null)
            return null;

        XRDisplaySubsystem display = manager.activeLoader.GetLoadedSubsystem<XRDisplaySubsystem>();
        return display;
    }

    /// <summary>
    /// A null or empty table returns the input unchanged. Otherwise there is no distance limit, so
    /// with the default table 200 becomes 144 and 30 becomes 60.
    /// </summary>
    private static float SnapToNearest(float value, float[] candidates)
    {
        if (candidates == null || candidates.Length == 0)
            return value;

        float best = candidates[0];
        float bestDelta = Mathf.Abs(value - best);

        for (int i = 1; i < candidates.Length; i++)
        {
            float delta = Mathf.Abs(value - candidates[i]);
            if (delta < bestDelta)
            {
                best = candidates[i];
                bestDelta = delta;
            }
        }

        return best;
    }

    /// <summary>
    /// The substring matching is case-sensitive, so callers lower-case the text first. Empty
    /// needles are ignored.
    /// </summary>
    private static bool ContainsAny(string haystack, params string[] needles)
    {
        if (string.IsNullOrEmpty(haystack) || needles == null)
            return false;

        for (int i = 0; i < needles.Length; i++)
        {
            if (!string.IsNullOrEmpty(needles[i]) && haystack.Contains(needles[i]))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Treats null and empty as equal and compares the rest ordinally.
    /// </summary>
    private static bool StringEquals(string a, string b)
    {
        return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.Ordinal);
    }

    /// <summary>
    /// Scans every loaded assembly and returns the first match. It returns null when no loaded
    /// assembly defines the type, which is how the vendor paths detect that their package is
    /// absent.
    /// </summary>
    private static Type FindTypeByFullName(string fullName)
    {
        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

        for (int i = 0; i < assemblies.Length; i++)
        {
            Type type = assemblies[i].GetType(fullName, false);
            if (type != null)
                return type;
        }

        return null;
    }

    /// <summary>
    /// Concrete subclasses of the generic UnityEvent, so these events can be serialised and wired
    /// up in the inspector.
    /// </summary>
    [Serializable] public class BoolEvent : UnityEvent<bool> { }
    [Serializable] public class FloatEvent : UnityEvent<float> { }
    [Serializable] public class StringEvent : UnityEvent<string> { }
    [Serializable] public class PlatformFamilyEvent : UnityEvent<PlatformFamily> { }
    [Serializable] public class RuntimeEnvironmentEvent : UnityEvent<RuntimeEnvironment> { }
    [Serializable] public class DeviceFamilyEvent : UnityEvent<DeviceFamily> { }

    /// <summary>
    /// A serialisable settings holder read only by ApplyProfile. Which of its fields take effect
    /// depends on the environment branch taken there.
    /// </summary>
    [Serializable]
    public class RuntimeProfile
    {
        [Header("General")]
        [Tooltip("Whether the player should continue running when it loses focus.")]
        public bool runInBackground = true;

        [Tooltip("If true, prevents the device from sleeping.")]
        public bool preventScreenSleep = true;

        [Header("Frame Pacing")]
        [Tooltip("Primarily for non-XR desktop. 1 = sync to monitor refresh, 0 = do not sync.")]
        [Range(0, 4)]
        public int vSyncCount = 1;

        [Tooltip("Primarily for non-XR mobile. -1 means use platform default behavior.")]
        public int targetFrameRate = -1;

        /// <summary>
        /// For VR environments this is only a second choice after the derived XR rate. For the
        /// others it is passed straight through as the fixed rate.
        /// </summary>
        [Header("Physics")]
        [Tooltip("If > 0, explicitly sets Time.fixedDeltaTime = 1 / fixedUpdateRateHz.")]
        public float fixedUpdateRateHz = 0f;

        /// <summary>
        /// Applied after the rate, so 60 Hz with 0.5 gives 0.008333 s, which is 120 physics steps
        /// per second.
        /// </summary>
        [Tooltip("Can be used to scale the fixed update by a factor.")]
        public float fixedUpdateMultiplier = 1f;

        [Tooltip("If > 0 and a fixed timestep is applied, sets Time.maximumDeltaTime = Time.fixedDeltaTime * this multiplier.")]
        public float maximumDeltaMultiplier = 3f;
    }
}
