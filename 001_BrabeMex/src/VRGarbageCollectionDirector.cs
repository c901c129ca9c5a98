/*
 * Drives garbage collection from one long-lived MonoBehaviour that is reached through a lazily
 * created singleton. On enable it records the current GC mode and Unity's automatic incremental
 * time slice, then optionally overrides them; on disable it puts back only what it changed itself.
 * Each LateUpdate re-reads the XR display refresh rate on a timer and spots the start of a safe
 * window. During a safe window it runs large incremental slices; otherwise it runs small gameplay
 * slices, gated by frame health and spacing. Safe windows come from a nesting counter fed by the
 * static Begin/End calls or the using scope, or from an Inspector flag, and every slice passes
 * through one method that allows one slice per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.Profiling;
using UnityEngine.Scripting;
using UnityEngine.XR;

/// <summary>
/// Central VR-aware manual incremental GC driver.
///
/// Purpose:
/// - Keeps automatic GC from firing at arbitrary times.
/// - Uses normal incremental GC as a budgeted background cleanup mechanism.
/// - Can run even tiny gameplay slices outside safe windows when headroom exists.
/// - Grants larger incremental slices during safe windows:
///   loading/fade/main-menu/pause/sign-in/shop/other hidden or acceptable-stall moments.
/// - Competes with other managers for the single global Unity/.NET GC budget.
///
/// This is a single-scene VR performance helper, not a full .NET runtime replacement.
/// 
/// NEW in this version:
/// - Adaptive gameplay GC budget based on detected XR refresh rate.
/// - 90 Hz gets a smaller per-eligible-frame GC slice than 72 Hz.
/// - 120 Hz gets a smaller still.
/// - Optional decimation requiring several healthy frames between slices.
/// </summary>
[DefaultExecutionOrder(10000)]
public class VRGarbageCollectionDirector : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, cleared in OnDestroy, and filled lazily by Instance when no director has woken
    /// yet.
    /// </summary>
    private static VRGarbageCollectionDirector instance;

    [Header("Lifetime")]
    [Tooltip("Keep this director alive between scenes.")]
    [SerializeField] private bool dontDestroyOnLoad = true;

    [Header("GC Mode")]
    [Tooltip("If true, switches Unity GC to Manual mode while this director is active. Automatic GC will not run, so you must schedule enough collections yourself. Do not enable this first. Start with automatic incremental GC.")]
    [SerializeField] private bool useManualGCMode = false;

    [Tooltip("Restore the previous GC mode when this director is disabled.")]
    [SerializeField] private bool restoreGCModeOnDisable = true;

    [Header("Unity Incremental GC Step")]
    [Tooltip("If true, overrides Unity's automatic incremental GC time slice. This can reduce surprise automatic incremental GC cost during gameplay. Your safe windows should then do most of the cleanup.")]
    [SerializeField] private bool overrideUnityIncrementalTimeSlice = true;

    [Tooltip("Unity's automatic incremental GC slice budget in microseconds. 100 = 0.1 ms. Use small values for VR if overriding.")]
    [SerializeField] private int unityIncrementalTimeSliceMicroseconds = 100;

    [Header("Normal Gameplay Slices")]
    [Tooltip("Run tiny incremental GC slices during normal gameplay.")]
    [SerializeField] private bool runSmallSlicesDuringGameplay = true;

    [Tooltip("Fallback gameplay slice budget in microseconds when adaptive mode is disabled. 250 = 0.25 ms. For VR, this may be too high unless used infrequently.")]
    [SerializeField] private int gameplaySliceMicroseconds = 100;

    [Tooltip("If true, only runs gameplay slices when the previous CollectIncremental call reported that more GC work remains. If false, runs proactive tiny slices when frames are healthy.")]
    [SerializeField] private bool onlyContinueGameplaySlicesWhenWorkRemains = false;

    [Tooltip("Do not run non-adaptive gameplay slices if the previous frame was slower than this. Adaptive mode uses target refresh rate instead.")]
    [SerializeField] private float maxFrameTimeForGameplaySlice = 1f / 90f;

    [Header("Adaptive Gameplay Slices")]
    [Tooltip("Adaptive mode prevents the smooth/stutter/smooth/stutter pattern caused by running a fixed GC slice every eligible gameplay frame.")]
    [SerializeField] private bool useAdaptiveGameplaySlices = true;

    [Tooltip("Automatically scales gameplay GC slice size based on XR display refresh rate. Higher refresh rates get smaller budgets.")]
    [SerializeField] private bool autoScaleGameplayBudgetToXRRefreshRate = true;

    [Tooltip("Fallback refresh rate if XR refresh rate cannot be read.")]
    [SerializeField] private float fallbackRefreshRate = 90f;

    [Tooltip("How often to re-check XR refresh rate in seconds. Useful for PCVR runtimes where refresh rate can settle after startup.")]
    [SerializeField] private float refreshRateRecheckInterval = 3f;

    [Tooltip("Gameplay slice size as a fraction of the current frame budget. 0.005 = 0.5% of frame budget. At 90 Hz, that is about 55 microseconds.")]
    [SerializeField, Range(0.001f, 0.02f)] private float gameplaySliceFrameBudgetFraction = 0.005f;

    [Tooltip("Minimum adaptive gameplay slice budget in microseconds.")]
    [SerializeField] private int minGameplaySliceMicroseconds = 25;

    [Tooltip("Maximum adaptive gameplay slice budget in microseconds.")]
    [SerializeField] private int maxGameplaySliceMicroseconds = 75;

    [Tooltip("How many healthy frames must pass before a gameplay slice is allowed.")]
    [SerializeField] private int requiredHealthyFramesBeforeGameplaySlice = 3;

    [Tooltip("Minimum frames between gameplay slices. Higher values reduce rhythmic GC-induced stutter.")]
    [SerializeField] private int minFramesBetweenGameplaySlices = 5;

    [Tooltip("Frame-time tolerance above the refresh period within which a frame still counts as healthy for gameplay slices. 0.00075 = 0.75 ms. Lower values are stricter.")]
    [SerializeField] private float frameSafetyMarginSeconds = 0.00075f;

    [Header("Safe Window Slices")]
    [Tooltip("Safe-window slice budget in microseconds. 2000 = 2 ms.")]
    [SerializeField] private int safeWindowSliceMicroseconds = 2000;

    [Tooltip("If true, runs one safe-window incremental slice every frame while a safe window is active.")]
    [SerializeField] private bool drainIncrementalGCDuringSafeWindow = true;

    [Tooltip("Manual inspector override. Static BeginSafeWindow/EndSafeWindow calls use a separate counter. GC safe window is active if either this is true or the static safe-window counter is greater than zero.")]
    [SerializeField] private bool inspectorSafeWindowActive = false;

    [Header("Full Blocking Collection")]
    [Tooltip("Allow full blocking GC.Collect calls. Use only under hard fade, loading screen, pause menu, etc.")]
    [SerializeField] private bool allowFullBlockingCollection = false;

    [Tooltip("If true, runs a full blocking collection once when entering a safe window. Only use when the safe window is visually hidden.")]
    [SerializeField] private bool fullCollectOnSafeWindowStart = false;

    [Header("Debug")]
    [SerializeField] private bool logWarnings = true;
    [Tooltip("Logs every GC slice. This allocates strings, so leave it off unless debugging.")]
    [SerializeField] private bool logSlices = false;
    [Tooltip("Logs safe-window begin/end calls.")]
    [SerializeField] private bool logSafeWindows = false;
    [Tooltip("Logs detected XR refresh rate changes.")]
    [SerializeField] private bool logRefreshRate = false;

    /// <summary>
    /// Captured only once, so enabling again later never records the director's own Manual setting
    /// as the previous mode.
    /// </summary>
    private GarbageCollector.Mode previousGCMode;
    private bool capturedPreviousGCMode;
    /// <summary>
    /// True only while the director itself switched to Manual, so restoring never undoes a mode
    /// that other code chose.
    /// </summary>
    private bool gcModeAppliedByDirector;

    /// <summary>
    /// Same capture-once scheme as the GC mode, in nanoseconds as Unity stores it.
    /// </summary>
    private ulong previousUnityIncrementalTimeSliceNanoseconds;
    private bool capturedUnityIncrementalTimeSlice;
    private bool unityIncrementalTimeSliceAppliedByDirector;

    /// <summary>
    /// Nesting count from the static API. EndSafeWindowInstance clamps it at zero, so it is never
    /// negative.
    /// </summary>
    private int safeWindowDepth = 0;
    /// <summary>
    /// Last frame's safe-window state, compared in LateUpdate to find the frame a window starts.
    /// </summary>
    private bool wasSafeWindowActive = false;
    /// <summary>
    /// Result of the last CollectIncremental call. A full collection sets it to false, and it
    /// starts false.
    /// </summary>
    private bool incrementalWorkRemaining = false;

    /// <summary>
    /// Consecutive frames that met the adaptive headroom test. Any slice or safe window sets it
    /// back to zero.
    /// </summary>
    private int healthyFrameCount = 0;
    /// <summary>
    /// Starts far in the past so that the first spacing check passes at once: frame 0 minus -9999
    /// is 9999 frames.
    /// </summary>
    private int lastGameplaySliceFrame = -9999;
    /// <summary>
    /// Starts at a value no real frame number can equal, so the one-slice-per-frame guard never
    /// blocks the first slice.
    /// </summary>
    private int lastAnySliceFrame = -9999;

    /// <summary>
    /// Holds 90 Hz only until Awake calls RefreshTargetFrameTime. After that it is the detected
    /// rate, or the fallback rate.
    /// </summary>
    private float targetRefreshRate = 90f;
    private float targetFrameSeconds = 1f / 90f;
    private float nextRefreshRateCheckTime = 0f;

    /// <summary>
    /// Kept as a field and cleared before each fill, so every re-check reuses one list.
    /// </summary>
    private readonly List<XRDisplaySubsystem> xrDisplays = new List<XRDisplaySubsystem>(4);


    /// <summary>
    /// Lookup order is the cached field, then any director in the scene, then a new GameObject.
    /// AddComponent runs Awake at once, which also assigns instance. Any static call can therefore
    /// create a director that uses default settings.
    /// </summary>
    public static VRGarbageCollectionDirector Instance
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }

            instance = FindFirstObjectByType<VRGarbageCollectionDirector>();

            if (instance != null)
            {
                return instance;
            }

            GameObject go = new GameObject("VRGarbageCollectionDirector");
            instance = go.AddComponent<VRGarbageCollectionDirector>();

            return instance;
        }
    }

    /// <summary>
    /// Checks without creating anything. Unity's overloaded != also treats a destroyed director as
    /// absent.
    /// </summary>
    public static bool HasInstance
    {
        get
        {
            return instance != null;
        }
    }

    /// <summary>
    /// Either source is enough. Ending all static windows leaves the Inspector flag's window open,
    /// except in ForceEndAllSafeWindows, which clears both.
    /// </summary>
    public bool IsSafeWindowActive
    {
        get
        {
            return inspectorSafeWindowActive || safeWindowDepth > 0;
        }
    }

    public bool IncrementalWorkRemaining
    {
        get
        {
            return incrementalWorkRemaining;
        }
    }

    public int SafeWindowDepth
    {
        get
        {
            return safeWindowDepth;
        }
    }

    public float TargetRefreshRate
    {
        get
        {
            return targetRefreshRate;
        }
    }

    public float TargetFrameSeconds
    {
        get
        {
            return targetFrameSeconds;
        }
    }


    /// <summary>
    /// A second director destroys its whole GameObject, not just this component, and leaves the
    /// first one in place.
    /// </summary>
    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        if (dontDestroyOnLoad)
        {
            DontDestroyOnLoad(gameObject);
        }

        // Capture must run before apply, so the values recorded are the ones in effect before the
        // director touched them.
        CaptureAndApplyGCMode();
        CaptureAndApplyUnityIncrementalTimeSlice();
        // Forces a log of the starting rate when logRefreshRate is on.
        RefreshTargetFrameTime(true);

        if (logWarnings && !GarbageCollector.isIncremental)
        {
            Debug.LogWarning("VRGarbageCollectionDirector: Incremental GC is not enabled or not supported. CollectIncremental will do nothing. Enable Incremental GC in Player Settings.", this);
        }
    }

    /// <summary>
    /// On the first enable this repeats Awake's work. The capture flags keep the recorded
    /// originals, and reapplying matching settings changes nothing.
    /// </summary>
    private void OnEnable()
    {
        CaptureAndApplyGCMode();
        CaptureAndApplyUnityIncrementalTimeSlice();
    }

    /// <summary>
    /// Restoring here keeps a disabled director from leaving Manual mode or the custom time slice
    /// in place.
    /// </summary>
    private void OnDisable()
    {
        RestoreGCModeIfNeeded();
        RestoreUnityIncrementalTimeSliceIfNeeded();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// DefaultExecutionOrder(10000) puts this after scripts with a lower order, so their Begin/End
    /// calls made this frame are already counted.
    /// </summary>
    private void LateUpdate()
    {
        MaybeRefreshTargetFrameTime();

        bool safeWindowActive = IsSafeWindowActive;

        // Runs only on the frame the window turns on, not on every frame while it stays active.
        if (safeWindowActive && !wasSafeWindowActive)
        {
            OnSafeWindowStarted();
        }

        wasSafeWindowActive = safeWindowActive;

        if (safeWindowActive)
        {
            // Gameplay slices after the window must again earn their healthy-frame streak.
            healthyFrameCount = 0;

            if (drainIncrementalGCDuringSafeWindow)
            {
                // One large slice per frame. The per-frame guard blocks it if a manual slice
                // already ran this frame.
                RunIncrementalSliceInternal(safeWindowSliceMicroseconds, "safe window", false);
            }

            // Returns so that a gameplay slice never runs in the same frame as a safe-window
            // slice.
            return;
        }

        if (!runSmallSlicesDuringGameplay)
        {
            return;
        }

        if (useAdaptiveGameplaySlices)
        {
            TryRunAdaptiveGameplaySlice();
        }
        else
        {
            TryRunSimpleGameplaySlice();
        }
    }

    /// <summary>
    /// Switches to Manual only if the mode differs, and records that it did. With Manual turned
    /// off, it undoes an earlier switch, but only when restoreGCModeOnDisable allows it.
    /// </summary>
    private void CaptureAndApplyGCMode()
    {
        if (!capturedPreviousGCMode)
        {
            previousGCMode = GarbageCollector.GCMode;
            capturedPreviousGCMode = true;
        }

        if (useManualGCMode)
        {
            if (GarbageCollector.GCMode != GarbageCollector.Mode.Manual)
            {
                GarbageCollector.GCMode = GarbageCollector.Mode.Manual;
                gcModeAppliedByDirector = true;
            }
        }
        else
        {
            RestoreGCModeIfNeeded();
        }
    }

    /// <summary>
    /// All three guards must pass. Restoring is allowed, an original was captured, and the director
    /// made the change itself.
    /// </summary>
    private void RestoreGCModeIfNeeded()
    {
        if (!restoreGCModeOnDisable)
        {
            return;
        }

        if (!capturedPreviousGCMode)
        {
            return;
        }

        if (!gcModeAppliedByDirector)
        {
            return;
        }

        GarbageCollector.GCMode = previousGCMode;
        gcModeAppliedByDirector = false;
    }

    /// <summary>
    /// Converts microseconds to nanoseconds: 100 µs becomes 100 × 1000 = 100,000 ns. Negative
    /// settings clamp to 0.
    /// </summary>
    private void CaptureAndApplyUnityIncrementalTimeSlice()
    {
        if (!capturedUnityIncrementalTimeSlice)
        {
            previousUnityIncrementalTimeSliceNanoseconds = GarbageCollector.incrementalTimeSliceNanoseconds;
            capturedUnityIncrementalTimeSlice = true;
        }

        // With the override off, any earlier override made by the director is undone.
        if (!overrideUnityIncrementalTimeSlice)
        {
            RestoreUnityIncrementalTimeSliceIfNeeded();
            return;
        }

        GarbageCollector.incrementalTimeSliceNanoseconds = (ulong)Mathf.Max(0, unityIncrementalTimeSliceMicroseconds) * 1000UL;
        unityIncrementalTimeSliceAppliedByDirector = true;
    }

    private void RestoreUnityIncrementalTimeSliceIfNeeded()
    {
        if (!capturedUnityIncrementalTimeSlice)
        {
            return;
        }

        if (!unityIncrementalTimeSliceAppliedByDirector)
        {
            return;
        }

        GarbageCollector.incrementalTimeSliceNanoseconds = previousUnityIncrementalTimeSliceNanoseconds;
        unityIncrementalTimeSliceAppliedByDirector = false;
    }

    /// <summary>
    /// Called from LateUpdate on the rising edge of a safe window.
    /// </summary>
    private void OnSafeWindowStarted()
    {
        healthyFrameCount = 0;

        if (logSafeWindows)
        {
            Debug.Log("VRGarbageCollectionDirector: safe window started.", this);
        }

        // Both flags are needed. A blocking collection only happens at a window start that was
        // explicitly allowed.
        if (allowFullBlockingCollection && fullCollectOnSafeWindowStart)
        {
            FullCollectNowInternal("safe window start");
        }
    }

    /// <summary>
    /// Uses no healthy-frame streak and no spacing, so it can slice on every frame at or under
    /// maxFrameTimeForGameplaySlice. The comparison is strict, so a frame exactly at the limit
    /// still qualifies.
    /// </summary>
    private void TryRunSimpleGameplaySlice()
    {
        if (Time.unscaledDeltaTime > maxFrameTimeForGameplaySlice)
        {
            healthyFrameCount = 0;
            return;
        }

        if (onlyContinueGameplaySlicesWhenWorkRemains && !incrementalWorkRemaining)
        {
            return;
        }

        RunIncrementalSliceInternal(gameplaySliceMicroseconds, "simple gameplay", false);
    }

    /// <summary>
    /// Counts the streak before any other check, so frames skipped for spacing or lack of work
    /// still build it up.
    /// </summary>
    private void TryRunAdaptiveGameplaySlice()
    {
        float frameSeconds = Time.unscaledDeltaTime;

        // The compositor paces frame time to the refresh period, so a frame within the margin of
        // it kept up with the display. Example at 90 Hz: frames under 11.11 ms + 0.75 ms ≈ 11.86 ms
        // count as healthy; a dropped frame does not.
        bool frameHasHeadroom =
            frameSeconds < targetFrameSeconds + frameSafetyMarginSeconds;

        if (frameHasHeadroom)
        {
            healthyFrameCount++;
        }
        else
        {
            healthyFrameCount = 0;
        }

        // Max(1) keeps a zero or negative setting from allowing slices on unhealthy frames. For
        // example, with 3 required and 5 between: after a slice at frame 100, the count reaches 3
        // at frame 103, but 103 − 100 = 3 is under 5. The next slice comes at frame 105 if every
        // frame was healthy.
        if (healthyFrameCount < Mathf.Max(1, requiredHealthyFramesBeforeGameplaySlice))
        {
            return;
        }

        int framesSinceGameplaySlice =
            Time.frameCount - lastGameplaySliceFrame;

        if (framesSinceGameplaySlice < Mathf.Max(1, minFramesBetweenGameplaySlices))
        {
            return;
        }

        // Tested after the streak and spacing checks, so when no work remains the streak keeps
        // counting and a slice can run as soon as work appears.
        if (onlyContinueGameplaySlicesWhenWorkRemains && !incrementalWorkRemaining)
        {
            return;
        }

        // Stamped before the call. If RunIncrementalSliceInternal declines, for example because a
        // slice already ran this frame, the spacing and the streak reset still take effect.
        lastGameplaySliceFrame = Time.frameCount;
        healthyFrameCount = 0;

        RunIncrementalSliceInternal(GetAdaptiveGameplaySliceMicroseconds(), "adaptive gameplay", false);
    }

    /// <summary>
    /// When auto-scaling is off, this returns the fixed budget clamped only at zero, without the
    /// min and max limits. The upper bound uses Max(min, max) so Clamp still gets a valid range if
    /// max is set below min.
    /// </summary>
    private int GetAdaptiveGameplaySliceMicroseconds()
    {
        if (!autoScaleGameplayBudgetToXRRefreshRate)
        {
            return Mathf.Max(0, gameplaySliceMicroseconds);
        }

        // Examples with the defaults of 0.005, 25 and 75: 72 Hz gives 13,889 µs × 0.005 = 69 µs,
        // 90 Hz gives 56 µs and 120 Hz gives 42 µs. 60 Hz gives 83 µs, which clamps to 75 µs.
        float budgetSeconds = targetFrameSeconds * gameplaySliceFrameBudgetFraction;
        int budgetMicroseconds = Mathf.RoundToInt(budgetSeconds * 1000000f);

        return Mathf.Clamp(
            budgetMicroseconds,
            Mathf.Max(0, minGameplaySliceMicroseconds),
            Mathf.Max(minGameplaySliceMicroseconds, maxGameplaySliceMicroseconds));
    }

    /// <summary>
    /// Returns whether collection work remains. It returns false without touching any state when
    /// incremental GC is off or the budget is zero or less.
    /// </summary>
    private bool RunIncrementalSliceInternal(
        int microseconds,
        string reason,
        bool allowMultipleSlicesThisFrame)
    {
        if (!GarbageCollector.isIncremental)
        {
            return false;
        }

        if (microseconds <= 0)
        {
            return false;
        }

        // Prevent accidental double-stepping if both static manual calls and LateUpdate run.
        if (!allowMultipleSlicesThisFrame && lastAnySliceFrame == Time.frameCount)
        {
            // A second request in one frame collects nothing and reports the cached result. Only
            // allowMultipleSlicesThisFrame skips this guard.
            return incrementalWorkRemaining;
        }

        // Stamped before collecting, so any later request this frame is blocked even if this one
        // is the first.
        lastAnySliceFrame = Time.frameCount;

        // Converts microseconds to nanoseconds: the 2000 µs safe-window default becomes 2,000,000
        // ns.
        ulong nanoseconds = (ulong)Mathf.Max(0, microseconds) * 1000UL;

        bool moreWorkRemaining = GarbageCollector.CollectIncremental(nanoseconds);
        incrementalWorkRemaining = moreWorkRemaining;

        if (logSlices)
        {
            Debug.Log(
                "VRGarbageCollectionDirector: incremental GC slice. " +
                $"Reason:{reason}, Budget:{microseconds}us, MoreWork:{incrementalWorkRemaining}, " +
                $"Frame:{Time.frameCount}, Refresh:{targetRefreshRate:F1}Hz",
                this);
        }

        return incrementalWorkRemaining;
    }

    /// <summary>
    /// It does not stamp lastAnySliceFrame, so an incremental slice can still run later in the same
    /// frame.
    /// </summary>
    private void FullCollectNowInternal(string reason)
    {
        if (!allowFullBlockingCollection)
        {
            if (logWarnings)
            {
                Debug.LogWarning("VRGarbageCollectionDirector: FullCollectNow was requested, but allowFullBlockingCollection is false.", this);
            }

            return;
        }

        System.GC.Collect();
        // Treats the full collection as completing any pending incremental cycle, so work-only
        // gameplay slicing waits for a later slice to report work.
        incrementalWorkRemaining = false;
        healthyFrameCount = 0;

        if (logSlices)
        {
            Debug.Log("VRGarbageCollectionDirector: full blocking GC.Collect. Reason:" + reason, this);
        }
    }

    /// <summary>
    /// Uses unscaled time, so a time scale of 0, as a pause menu might set, does not stop the
    /// re-checks.
    /// </summary>
    private void MaybeRefreshTargetFrameTime()
    {
        if (Time.unscaledTime < nextRefreshRateCheckTime)
        {
            return;
        }

        RefreshTargetFrameTime(false);
    }

    private void RefreshTargetFrameTime(bool forceLog)
    {
        // Schedules the next check first, and never less than 0.25 s ahead.
        nextRefreshRateCheckTime = Time.unscaledTime + Mathf.Max(0.25f, refreshRateRecheckInterval);

        float oldRefreshRate = targetRefreshRate;

        // Starts from the fallback, never below 1 Hz, so when no display is running or reporting,
        // the fallback is what remains.
        targetRefreshRate = Mathf.Max(1f, fallbackRefreshRate);
        targetFrameSeconds = 1f / targetRefreshRate;

        xrDisplays.Clear();
        SubsystemManager.GetSubsystems(xrDisplays);

        for (int i = 0; i < xrDisplays.Count; i++)
        {
            XRDisplaySubsystem display = xrDisplays[i];

            if (display == null)
            {
                continue;
            }

            if (!display.running)
            {
                continue;
            }

            // Takes the first running display that reports a rate above 1 Hz and ignores the rest.
            if (display.TryGetDisplayRefreshRate(out float refreshRate))
            {
                if (refreshRate > 1f)
                {
                    targetRefreshRate = refreshRate;
                    targetFrameSeconds = 1f / targetRefreshRate;
                    break;
                }
            }
        }

        if (logRefreshRate)
        {
            // Approximately avoids logging tiny float differences between identical rates.
            bool changed = !Mathf.Approximately(oldRefreshRate, targetRefreshRate);

            if (forceLog || changed)
            {
                Debug.Log(
                    $"VRGarbageCollectionDirector: target refresh {targetRefreshRate:F2} Hz, " +
                    $"frame budget {targetFrameSeconds * 1000f:F2} ms, " +
                    $"adaptive gameplay GC budget {GetAdaptiveGameplaySliceMicroseconds()} us.",
                    this);
            }
        }
    }


    // -------------------------
    // Public static API
    // -------------------------

    /// <summary>
    /// Begins a safe window where larger incremental GC slices are allowed.
    /// Nest-safe: every BeginSafeWindow should later match an EndSafeWindow.
    /// </summary>
    public static void BeginSafeWindow()
    {
        // Goes through Instance, so calling this with no director in the scene creates one.
        Instance.BeginSafeWindowInstance();
    }

    /// <summary>
    /// Ends a safe window started with BeginSafeWindow.
    /// </summary>
    public static void EndSafeWindow()
    {
        Instance.EndSafeWindowInstance();
    }

    /// <summary>
    /// Emergency reset in case a window imbalance gets stuck.
    /// </summary>
    public static void ForceEndAllSafeWindows()
    {
        // Also clears the Inspector flag, so no safe window of either kind stays active.
        Instance.ForceEndAllSafeWindowsInstance();
    }

    /// <summary>
    /// C# using scope for safe windows.
    /// </summary>
    public static SafeWindowScope SafeWindow()
    {
        // The window has already begun when the scope is returned. Disposing it at the end of a
        // using block ends it, and a default SafeWindowScope ends nothing.
        BeginSafeWindow();
        return new SafeWindowScope(true);
    }

    /// <summary>
    /// Manually runs one incremental GC slice now.
    /// Use this only at hidden/acceptable-stall moments.
    /// </summary>
    public static bool RunSliceNow(int microseconds)
    {
        // Shares the one-slice-per-frame guard with LateUpdate. Because this director's LateUpdate
        // runs late, a manual call earlier in the frame usually takes that frame's slice.
        return Instance.RunIncrementalSliceInternal(microseconds, "manual static call", false);
    }

    /// <summary>
    /// Passing true runs a slice even if one already ran this frame.
    /// </summary>
    public static bool RunSliceNow(int microseconds, bool allowMultipleSlicesThisFrame)
    {
        return Instance.RunIncrementalSliceInternal(microseconds, "manual static call", allowMultipleSlicesThisFrame);
    }

    /// <summary>
    /// Manually runs one adaptive gameplay-sized slice now.
    /// The size is based on XR refresh rate.
    /// </summary>
    public static bool RunGameplaySliceNow()
    {
        VRGarbageCollectionDirector director = Instance;

        // When adaptive mode is off, the raw field is used. A value of zero or less makes the
        // slice method return false without collecting.
        int budgetMicroseconds = director.useAdaptiveGameplaySlices
            ? director.GetAdaptiveGameplaySliceMicroseconds()
            : director.gameplaySliceMicroseconds;

        return director.RunIncrementalSliceInternal(budgetMicroseconds, "manual gameplay slice", false);
    }

    /// <summary>
    /// Manually runs one safe-window sized slice now.
    /// </summary>
    public static bool RunSafeWindowSliceNow()
    {
        VRGarbageCollectionDirector director = Instance;
        return director.RunIncrementalSliceInternal(director.safeWindowSliceMicroseconds, "manual safe-window slice", false);
    }

    /// <summary>
    /// Performs a full blocking GC.Collect if allowFullBlockingCollection is true.
    /// Use only under hard hidden/blocking moments.
    /// </summary>
    public static void FullCollectNow()
    {
        Instance.FullCollectNowInternal("manual static call");
    }

    /// <summary>
    /// Takes effect at once. Turning Manual off restores the previous mode only if the director
    /// made the switch and restoring is allowed.
    /// </summary>
    public static void SetManualGCMode(bool enabled)
    {
        VRGarbageCollectionDirector director = Instance;
        director.useManualGCMode = enabled;
        director.CaptureAndApplyGCMode();
    }

    /// <summary>
    /// Only sets the flag, which is read at the next FullCollectNow or safe-window start.
    /// </summary>
    public static void SetAllowFullBlockingCollection(bool allowed)
    {
        Instance.allowFullBlockingCollection = allowed;
    }

    /// <summary>
    /// Clamped at zero. A zero budget makes gameplay slices that use this value do nothing.
    /// </summary>
    public static void SetGameplaySliceMicroseconds(int microseconds)
    {
        Instance.gameplaySliceMicroseconds = Mathf.Max(0, microseconds);
    }

    public static void SetSafeWindowSliceMicroseconds(int microseconds)
    {
        Instance.safeWindowSliceMicroseconds = Mathf.Max(0, microseconds);
    }

    /// <summary>
    /// Max is raised to at least min, so the clamp range in GetAdaptiveGameplaySliceMicroseconds
    /// stays valid.
    /// </summary>
    public static void SetAdaptiveGameplaySliceLimits(int minMicroseconds, int maxMicroseconds)
    {
        VRGarbageCollectionDirector director = Instance;
        director.minGameplaySliceMicroseconds = Mathf.Max(0, minMicroseconds);
        director.maxGameplaySliceMicroseconds = Mathf.Max(director.minGameplaySliceMicroseconds, maxMicroseconds);
    }

    /// <summary>
    /// Uses the same floors of 1 frame and 0 seconds that TryRunAdaptiveGameplaySlice applies when
    /// it reads these values.
    /// </summary>
    public static void SetAdaptiveGameplaySliceCadence(int requiredHealthyFrames, int minFramesBetweenSlices, float frameSafetyMarginSeconds)
    {
        VRGarbageCollectionDirector director = Instance;
        director.requiredHealthyFramesBeforeGameplaySlice = Mathf.Max(1, requiredHealthyFrames);
        director.minFramesBetweenGameplaySlices = Mathf.Max(1, minFramesBetweenSlices);
        director.frameSafetyMarginSeconds = Mathf.Max(0f, frameSafetyMarginSeconds);
    }

    /// <summary>
    /// Like the other static getters, this creates a director if none exists. HasInstance checks
    /// without creating one.
    /// </summary>
    public static bool IsInSafeWindow()
    {
        return Instance.IsSafeWindowActive;
    }

    public static bool HasIncrementalWorkRemaining()
    {
        return Instance.incrementalWorkRemaining;
    }

    public static float GetTargetRefreshRate()
    {
        return Instance.targetRefreshRate;
    }

    public static int GetCurrentAdaptiveGameplaySliceMicroseconds()
    {
        return Instance.GetAdaptiveGameplaySliceMicroseconds();
    }

    /// <summary>
    /// Forces an immediate XR refresh rate check.
    /// Usually not necessary, but useful after changing display settings.
    /// </summary>
    public static void RefreshXRRefreshRateNow()
    {
        // Always logs the result when logRefreshRate is on, even if the rate has not changed.
        Instance.RefreshTargetFrameTime(true);
    }

    /// <summary>
    /// LateUpdate notices the change on this frame or the next one and starts the safe window on
    /// that rising edge.
    /// </summary>
    private void BeginSafeWindowInstance()
    {
        safeWindowDepth++;
        healthyFrameCount = 0;

        if (logSafeWindows)
        {
            Debug.Log($"VRGarbageCollectionDirector: BeginSafeWindow. Depth:{safeWindowDepth}", this);
        }
    }

    /// <summary>
    /// An unmatched End leaves the depth at zero and only warns, so the count cannot go negative.
    /// </summary>
    private void EndSafeWindowInstance()
    {
        if (safeWindowDepth <= 0)
        {
            safeWindowDepth = 0;

            if (logWarnings)
            {
                Debug.LogWarning("VRGarbageCollectionDirector: EndSafeWindow called when no safe window was active.", this);
            }

            return;
        }

        safeWindowDepth--;

        if (logSafeWindows)
        {
            Debug.Log($"VRGarbageCollectionDirector: EndSafeWindow. Depth:{safeWindowDepth}", this);
        }
    }

    private void ForceEndAllSafeWindowsInstance()
    {
        safeWindowDepth = 0;
        inspectorSafeWindowActive = false;
        healthyFrameCount = 0;

        if (logSafeWindows)
        {
            Debug.Log("VRGarbageCollectionDirector: ForceEndAllSafeWindows.", this);
        }
    }

    /// <summary>
    /// Holds whether Dispose should end a window. SafeWindow() creates it with true.
    /// </summary>
    public readonly struct SafeWindowScope : System.IDisposable
    {
        private readonly bool active;

        public SafeWindowScope(bool active)
        {
            this.active = active;
        }

        /// <summary>
        /// Each Dispose on a scope with active set to true ends one window.
        /// </summary>
        public void Dispose()
        {
            if (active)
            {
                VRGarbageCollectionDirector.EndSafeWindow();
            }
        }
    }
}
