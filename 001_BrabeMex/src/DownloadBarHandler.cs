/*
 * Drives the registered progress bars and an optional shader material from one shared snapshot of
 * download progress. The static calls (UpdateBar, SetAdditionalStatus, HidePercentage,
 * HideDownloadBar) go through the single Instance. They rebuild or patch the cached
 * DownloadBarData, copy it into VXRLDownloadState so a handler loaded later can restore it in
 * Start, and then redraw. Redrawing is skipped while the optional gate Canvas is hidden, and
 * OnEnable redraws from the cache so skipped updates catch up. Display flags set before the first
 * UpdateBar are kept in fields and folded into the snapshot at that call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Startup;

/// <summary>
/// The main object that controls the visuals of the download bar.
/// ModuleDownloadBar rect/slider/percentage/status/title can be changed to change values.
/// </summary>
public class DownloadBarHandler : MonoBehaviour
{
    /// <summary>
    /// One bar's UI references. SetBarInternal skips the bar when slider is unset and skips any
    /// text field left null.
    /// </summary>
    [System.Serializable]
    public class ModuleDownloadBar
    {
        public Slider slider;
        public RectTransform rect;
        public TextMeshProUGUI percentage;
        public TextMeshProUGUI status;
        public TextMeshProUGUI title;
    }

    // Instance check
    public static DownloadBarHandler Instance { get; private set; }

    [Header("Visibility Gate")]
    [Tooltip("Optional. If assigned, expensive UI/material updates only run while this Canvas is enabled and active in the hierarchy. If left empty, graphics update normally.")]
    [SerializeField] private Canvas graphicsCanvas;

    /// <summary>
    /// Each entry is redrawn in array order on every visible update, before temporaryBar.
    /// </summary>
    [SerializeField] private ModuleDownloadBar[] sliderBars;

    /// <summary>
    /// Set by a duplicate handler's Awake to that handler's first bar, so the surviving Instance
    /// also drives it. It is redrawn only when it has a slider.
    /// </summary>
    [HideInInspector] public ModuleDownloadBar temporaryBar;

    [SerializeField] private Material downloadMat;

    // Material properties (cached)
    private static readonly int Progress1 = Shader.PropertyToID("Progress");
    /// <summary>
    /// Progress takes the 0..1 value. DownloadComplete ramps from 0 to 1 once the download
    /// completes or fails. EndingColor is copied from SuccessColor or FailColor.
    /// </summary>
    private static readonly int DownloadComplete = Shader.PropertyToID("DownloadComplete");
    private static readonly int EndingColor = Shader.PropertyToID("EndingColor");
    private static readonly int FailColor = Shader.PropertyToID("FailColor");
    private static readonly int SuccessColor = Shader.PropertyToID("SuccessColor");

    /// <summary>
    /// These display settings live outside the snapshot so they persist across UpdateBar calls,
    /// each of which copies them into the new snapshot.
    /// </summary>
    private string _additionalStatus;
    private bool _hidePercentage;
    private bool _hideBar;

    // Percentage text cache
    private static readonly string[] PercentageTextCache = BuildPercentageTextCache();

    /// <summary>
    /// Everything a redraw needs, also stored in VXRLDownloadState.CachedDownloadBar so it outlives
    /// this component.
    /// </summary>
    public struct DownloadBarData
    {
        public float Percentage;          // 0..1
        public bool Complete;
        public bool Failed;
        /// <summary>
        /// When true, the second status line is wrapped in parentheses.
        /// </summary>
        public bool Parenthetical;
        /// <summary>
        /// Entry 0 is the main translation key. Entry 1 is used only when AdditionalStatus is
        /// empty, and later entries are ignored.
        /// </summary>
        public string[] Status;
        public string AdditionalStatus;
        public bool HidePercentage;
        public bool HideBar;
    }

    private DownloadBarData _cachedData;
    /// <summary>
    /// Blocks redraws until UpdateBar or a restore has produced a snapshot, so a default struct is
    /// never drawn.
    /// </summary>
    private bool _hasCachedData;

    // Download Percent & Calculation
    public float DownloadPercent => _downloadPercent01 * 100f;
    /// <summary>
    /// Stored as 0..1 and scaled by DownloadPercent, so 0.25 reads as 25.
    /// </summary>
    private float _downloadPercent01;

    /// <summary>
    /// Builds 101 strings from "0%" to "100%" so redraws index a prebuilt string instead of
    /// allocating one per update.
    /// </summary>
    private static string[] BuildPercentageTextCache()
    {
        var cache = new string[101];
        for (int i = 0; i <= 100; i++)
        {
            cache[i] = i + "%";
        }
        return cache;
    }

    private void Awake()
    {
        // The first handler becomes Instance. A later one gives its first bar to Instance as
        // temporaryBar and then destroys only its own component, not the GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Preserve existing behavior: default to first bar (if present)
            Instance.temporaryBar = (sliderBars != null && sliderBars.Length > 0) ? sliderBars[0] : null;
            Destroy(this);
        }
    }

    private void Start()
    {
        // Restores only once a download has started, so a handler created mid-download shows the
        // last progress instead of staying blank.
        if (VXRLDownloadState.Instance && VXRLDownloadState.Instance.HasStarted)
        {
            LoadCachedData(VXRLDownloadState.Instance.CachedDownloadBar);
            ApplyGraphicsIfVisible();
        }
    }

    private void OnEnable()
    {
        ApplyGraphicsIfVisible();
    }

    // Call via Instance
    public static void UpdateBar(float percentage = 1f, bool complete = false, bool failed = false, bool parenthetical = false, params string[] status)
    {
        // Every static entry point is a no-op when no handler exists.
        if (!Instance) return;

        Instance._downloadPercent01 = percentage;

        // The whole snapshot is replaced, with the current additional status and hide flags
        // carried over, so callers pass only progress and status.
        Instance._cachedData = new DownloadBarData
        {
            Percentage = percentage,
            Complete = complete,
            Parenthetical = parenthetical,
            Failed = failed,
            Status = status,
            AdditionalStatus = Instance._additionalStatus,
            HidePercentage = Instance._hidePercentage,
            HideBar = Instance._hideBar
        };
        Instance._hasCachedData = true;

        if (VXRLDownloadState.Instance)
            VXRLDownloadState.Instance.CachedDownloadBar = Instance._cachedData;

        Instance.ApplyGraphicsIfVisible();
    }

    /// <summary>
    /// Restores the separate fields as well as the snapshot, so later setter and UpdateBar calls
    /// keep the restored flags.
    /// </summary>
    private void LoadCachedData(DownloadBarData cached)
    {
        _cachedData = cached;
        _hasCachedData = true;

        _downloadPercent01 = cached.Percentage;
        _additionalStatus = cached.AdditionalStatus;
        _hidePercentage = cached.HidePercentage;
        _hideBar = cached.HideBar;
    }

    private bool ShouldUpdateGraphics()
    {
        // With no gate canvas the bars always redraw; with one, the canvas must be both enabled
        // and active in the hierarchy.
        if (!graphicsCanvas) return true;
        return graphicsCanvas.enabled && graphicsCanvas.gameObject.activeInHierarchy;
    }

    private void ApplyGraphicsIfVisible()
    {
        if (!_hasCachedData) return;
        if (!ShouldUpdateGraphics()) return;

        for (int i = 0; i < sliderBars.Length; i++)
        {
            SetBarInternal(sliderBars[i], _cachedData);
        }

        if (temporaryBar != null && temporaryBar.slider)
        {
            SetBarInternal(temporaryBar, _cachedData);
        }

        // The material is updated once per redraw, not once per bar.
        UpdateMaterialGraphics(_cachedData);
    }

    private void SetBarInternal(ModuleDownloadBar bar, DownloadBarData data)
    {
        if (bar == null || !bar.slider) return;

        // HideBar deactivates only the slider's GameObject; the text fields below are still
        // written.
        bar.slider.gameObject.SetActive(!data.HideBar);

        // Title
        if (bar.title)
        {
            // The title is cleared on every redraw and refilled only in the intermediary scene. It
            // shows "vxrl_lobby" when returning to the lobby, or else the queued module's
            // translation key with its module name as fallback.
            VXRLTranslationHandler.ClearImmediate(bar.title);
            if (VXRLJoinState.Instance && VXRLJoinState.Instance.IsInIntermediaryScene)
            {
                if (VXRLJoinState.CurrentState == "ReturningToLobby")
                    VXRLTranslationHandler.TranslateImmediate(bar.title, "vxrl_lobby");
                else if (VXRLDownloadState.Instance && VXRLDownloadState.Instance.OnTheDocketToDownload != null)
                    VXRLTranslationHandler.TranslateImmediate(
                        bar.title,
                        new VXRLTranslation(VXRLDownloadState.Instance.OnTheDocketToDownload.TranslationKey)
                            .WithFallbackText(VXRLDownloadState.Instance.OnTheDocketToDownload.ModuleName));
            }
        }

        // Status
        if (bar.status)
        {
            // A null or empty array, or an empty first entry, clears the status text.
            if (data.Status == null || data.Status.Length == 0 || string.IsNullOrEmpty(data.Status[0]))
            {
                VXRLTranslationHandler.ClearImmediate(bar.status);
            }
            else
            {
                // The result is two lines, with the second one in parentheses when Parenthetical
                // is set.
                string format = data.Parenthetical ? "{0}\n({1})" : "{0}\n{1}";

                // AdditionalStatus takes precedence over Status[1] as the second line.
                if (!string.IsNullOrEmpty(data.AdditionalStatus))
                {
                    VXRLTranslationHandler.TranslateFormattedImmediate(
                        bar.status,
                        format,
                        new VXRLTranslation(data.Status[0]),
                        new VXRLTranslation(data.AdditionalStatus));
                }
                else if (data.Status.Length > 1)
                {
                    VXRLTranslationHandler.TranslateFormattedImmediate(
                        bar.status,
                        format,
                        new VXRLTranslation(data.Status[0]),
                        new VXRLTranslation(data.Status[1]));
                }
                else
                {
                    VXRLTranslationHandler.TranslateImmediate(bar.status, data.Status[0]);
                }
            }
        }

        // Slider
        bar.slider.value = data.Percentage;

        // Percentage text
        if (bar.percentage)
        {
            if (data.HidePercentage)
            {
                bar.percentage.text = "";
            }
            else
            {
                // Example: 0.456 gives 45.6, which rounds to 46 and shows "46%". 1.3 gives 130,
                // clamped to "100%", and negative values show "0%".
                int intPct = Mathf.Clamp(Mathf.RoundToInt(data.Percentage * 100f), 0, 100);
                bar.percentage.text = PercentageTextCache[intPct];
            }
        }
    }

    private void UpdateMaterialGraphics(DownloadBarData data)
    {
        if (!downloadMat) return;

        downloadMat.SetFloat(Progress1, data.Percentage);

        // While in progress, DownloadComplete is reset to 0 so the next completion ramps again
        // from the start.
        if (!data.Complete && !data.Failed)
        {
            if (downloadMat.GetFloat(DownloadComplete) > 0)
                downloadMat.SetFloat(DownloadComplete, 0);
            return;
        }

        // Each redraw while complete or failed adds that frame's delta time, clamped at 1. At 60
        // fps one call moves 0 to about 0.017, so the ramp advances only as often as redraws
        // happen.
        float completeValue = downloadMat.GetFloat(DownloadComplete);
        if (completeValue < 1)
        {
            completeValue = Mathf.Clamp01(completeValue + Time.deltaTime);
            downloadMat.SetFloat(DownloadComplete, completeValue);
        }

        // Success colour wins when both Complete and Failed are set.
        if (data.Complete)
        {
            downloadMat.SetColor(EndingColor, downloadMat.GetColor(SuccessColor));
        }
        else if (data.Failed)
        {
            downloadMat.SetColor(EndingColor, downloadMat.GetColor(FailColor));
        }
    }

    /// <summary>
    /// Before the first snapshot exists, the value is only stored and takes effect at the next
    /// UpdateBar. The same holds for both hide setters.
    /// </summary>
    public static void SetAdditionalStatus(string incomingAdditionalStatus)
    {
        if (!Instance) return;

        Instance._additionalStatus = incomingAdditionalStatus;
        Instance.UpdateCachedDisplaySettings();
        Instance.ApplyGraphicsIfVisible();
    }

    public static void HidePercentage(bool hide)
    {
        if (!Instance) return;

        Instance._hidePercentage = hide;
        Instance.UpdateCachedDisplaySettings();
        Instance.ApplyGraphicsIfVisible();
    }

    public static void HideDownloadBar(bool hide)
    {
        if (!Instance) return;

        Instance._hideBar = hide;
        Instance.UpdateCachedDisplaySettings();
        Instance.ApplyGraphicsIfVisible();
    }

    /// <summary>
    /// Patches the display settings into the existing snapshot, leaving progress and status
    /// untouched, and does nothing before the first snapshot exists.
    /// </summary>
    private void UpdateCachedDisplaySettings()
    {
        if (!_hasCachedData) return;

        _cachedData.AdditionalStatus = _additionalStatus;
        _cachedData.HidePercentage = _hidePercentage;
        _cachedData.HideBar = _hideBar;

        if (VXRLDownloadState.Instance)
            VXRLDownloadState.Instance.CachedDownloadBar = _cachedData;
    }
}
