/*
 * Keeps TMP and Unity UI text, and translation callbacks, in the selected language. Each Translate
 * call records its target in a per-target buffer, resolves the text through
 * VXRLTranslationRuntimeData and writes it through VXRLTranslationRtl; a language or database
 * change then re-applies the whole buffer. Calls made before the singleton wakes are held in
 * static caches and replayed after the coroutine FinishDatabaseInitialization has awaited the
 * remote database upgrade. Before that, regular calls are buffered and left to Update in batches,
 * then flushed together when initialization ends. Immediate calls apply as soon as a database is
 * loaded. The language lives in the static SelectedLanguage, is checked against the database and
 * is mirrored to VXRSettingsManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Startup;

/// <summary>
/// Derives from VXRLCallbacks so that module-entry and user-settings events reach this handler
/// through the overrides further down.
/// </summary>
public class VXRLTranslationHandler : VXRLCallbacks
{
    /// <summary>
    /// Gates LogDebug, LogDebugStatic and LogRuntimeDatabaseState; LogAlways writes regardless of
    /// this flag.
    /// </summary>
    [SerializeField] private bool showDebugLog;
    /// <summary>
    /// Currently selected language ID; falls back to the database default when no valid selection exists.
    /// User settings (<see cref="VXRSettingsManager"/>) are the restore + persist path.
    /// </summary>
    public static string SelectedLanguage = string.Empty;
    /// <summary>
    /// Resources path used by Awake and by EnsureRuntimeDatabaseLoaded when the runtime database
    /// has to be reloaded; SetDatabaseResourcePath overwrites it.
    /// </summary>
    [SerializeField] private string resourcesDatabasePath = "VXRLTranslationDatabase";
    /// <summary>
    /// Upper bound on buffered entries that Update applies in one frame; with 45 queued entries and
    /// the default of 20, the work spreads over three frames.
    /// </summary>
    [SerializeField] private int replacementsPerFrame = 20;

    /// <summary>
    /// Holds at most one entry per TMP_Text, one per Text, and one per action-only translation,
    /// because UpsertBufferedEntry replaces matches in place. The only removals happen in
    /// FlushBufferedTranslations, which drops action-only entries without a delegate. Every refresh
    /// replays this list.
    /// </summary>
    private readonly List<BufferedTranslation> _buffer = new List<BufferedTranslation>();
    /// <summary>
    /// Count of entries at the end of _buffer that Update still has to apply; Update reads index
    /// Count minus this value, so setting it to Count restarts from index 0.
    /// </summary>
    private int _remaining;
    /// <summary>
    /// True only for the synchronous body of RefreshAll; while set, Update, QueueTranslation and
    /// immediate applies all hold off.
    /// </summary>
    private bool _isLanguageChanging;
    /// <summary>
    /// Becomes true only at the end of FinishDatabaseInitialization and is reset in OnDestroy;
    /// QueueTranslation applies entries straight away only after this is set.
    /// </summary>
    private bool _databaseInitializationComplete;
    /// <summary>
    /// Records a module-entry SetLanguage request that arrived before initialization finished, so
    /// the coroutine can replay it once.
    /// </summary>
    private bool _pendingLanguageRefreshAfterInit;
    private const string LogPrefix = "[VXRLTranslation]";

    // Pre-Awake caches. Translate* calls from other Awake() methods (which run before this component's Awake)
    // are queued here and drained once the database has finished loading.
    private static readonly List<(TMP_Text tmp, VXRLTranslation t)> PreAwakeTmpCache = new List<(TMP_Text, VXRLTranslation)>();
    private static readonly List<(Text text, VXRLTranslation t)> PreAwakeTextCache = new List<(Text, VXRLTranslation)>();
    private static readonly List<VXRLTranslation> PreAwakeActionCache = new List<VXRLTranslation>();

    /// <summary>
    /// Set by the first Awake and cleared by that same instance's OnDestroy; the static Translate
    /// helpers branch on whether it is null.
    /// </summary>
    public static VXRLTranslationHandler Instance { get; private set; }

    /// <summary>
    /// One buffered request: a target (TMP, Unity Text, or neither for callback-only work), the
    /// translation to resolve, and the alignment captured from the target before the first
    /// RTL-aware write.
    /// </summary>
    private struct BufferedTranslation
    {
        public TMP_Text TmpText;
        public Text UnityText;
        public VXRLTranslation Translation;
        /// <summary>
        /// When set, TryResolveText yields an empty string without consulting Translation, so Clear
        /// survives later refreshes.
        /// </summary>
        public bool ForceBlank;
        /// <summary>
        /// Marks an entry that has no text target and only re-invokes Translation.OnTranslated with
        /// the resolved text on each refresh.
        /// </summary>
        public bool ActionOnly;
        /// <summary>
        /// Set once the original alignment fields hold the target's value; it is carried over
        /// whenever the entry for that target is replaced.
        /// </summary>
        public bool CapturedOriginalAlignment;
        public TextAlignmentOptions OriginalTmpAlignment;
        public TextAnchor OriginalUnityAlignment;

        /// <summary>
        /// An action-only entry needs a delegate; any other entry needs one target, and Unity's
        /// overloaded == also treats a destroyed component as null here.
        /// </summary>
        public bool IsValid => ActionOnly ? Translation?.OnTranslated != null
            : (TmpText != null || UnityText != null);

        /// <summary>
        /// Used only in log messages; it prefers Key and falls back to Format.
        /// </summary>
        public string DebugKey => Translation?.Key ?? Translation?.Format;
    }
    
    private void Awake()
    {
        // Only the first handler becomes the singleton; later copies remove themselves so the
        // shared static caches and SelectedLanguage have a single owner.
        if (Instance != null && Instance != this)
        {
            if (showDebugLog)
            {
                Debug.LogWarning($"{LogPrefix} Destroying duplicate TranslationHandler on {name}.");
            }

            // Destroys only this component, not its GameObject; OnDestroy sees Instance != this
            // and leaves the live singleton alone.
            Destroy(this);
            return;
        }

        Instance = this;
        // Reset in case a previous instance left these set, so calls during this Awake are
        // buffered rather than treated as ready.
        _databaseInitializationComplete = false;
        _pendingLanguageRefreshAfterInit = false;

        // Bundled Resources database is the single synchronous source available in Awake.
        VXRLTranslationDatabase bundled = Resources.Load<VXRLTranslationDatabase>(resourcesDatabasePath);
        if (bundled != null)
        {
            // Normalizes the loaded asset before FinalizeSessionDatabase hands it to the runtime,
            // matching the reload path in EnsureRuntimeDatabaseLoaded.
            bundled.NormalizeAll();
        }
        else
        {
            LogAlways($"Awake: Resources.Load failed for '{resourcesDatabasePath}'.");
        }

        LogDebug($"Awake on {name}. resourcesPath='{resourcesDatabasePath}', {DescribeDatabase("Bundled load", bundled)}");

        // The database must be finalized first so EnsureSelectedLanguage can check the ID against
        // it; the saved user choice is applied afterwards so it overrides the default fallback.
        VXRLTranslationRuntimeData.FinalizeSessionDatabase(bundled);
        EnsureSelectedLanguage();
        ApplySavedLanguage();
        LogRuntimeDatabaseState("After bundled FinalizeSessionDatabase");

        // Remote may replace the database asset; pre-Awake queue must drain AFTER that
        // so it resolves against the FINAL session database (not the bundled one we loaded above).
        StartCoroutine(FinishDatabaseInitialization(bundled));
    }

    /// <summary>
    /// Coroutine that waits for the remote upgrade, re-checks the language, replays the pre-Awake
    /// queues, marks initialization complete, then flushes the buffer and runs any deferred
    /// SetLanguage.
    /// </summary>
    private IEnumerator FinishDatabaseInitialization(VXRLTranslationDatabase bundled)
    {
        LogDebug("FinishDatabaseInitialization started.");

        // Wait for remote upgrade AND its final FinalizeSessionDatabase before draining
        // pre-Awake caches, so any pre-Awake queue resolves against the FINAL database.
        yield return VXRLTranslationDatabaseResolver.TryUpgradeFromRemoteIfNewer(bundled, showDebugLog);

        // Repeated because the remote step may have swapped the session database, and an ID that
        // was valid in the bundled copy may no longer be known.
        EnsureSelectedLanguage();
        ApplySavedLanguage();
        LogRuntimeDatabaseState("After remote upgrade attempt");

        int tmpCount = PreAwakeTmpCache.Count;
        int textCount = PreAwakeTextCache.Count;
        int actionCount = PreAwakeActionCache.Count;
        LogDebug($"Draining pre-awake cache: tmp={tmpCount}, text={textCount}, action={actionCount}");

        // Instance is set by now, so these calls go into _buffer instead of back into the static
        // caches. Because _databaseInitializationComplete is still false, QueueTranslation only
        // queues them, and the flush after the flag is set applies them.
        foreach ((TMP_Text tmp, VXRLTranslation t) in PreAwakeTmpCache)
        {
            Translate(tmp, t);
        }

        foreach ((Text text, VXRLTranslation t) in PreAwakeTextCache)
        {
            Translate(text, t);
        }

        foreach (VXRLTranslation t in PreAwakeActionCache)
        {
            Translate(t);
        }

        // Cleared only after all three loops finish, so no entry is dropped while being replayed.
        PreAwakeTmpCache.Clear();
        PreAwakeTextCache.Clear();
        PreAwakeActionCache.Clear();

        // Must be set before the flush, so translations requested from OnTranslated callbacks
        // during it are applied straight away rather than queued.
        _databaseInitializationComplete = true;
        LogDebug($"Initialization complete. bufferCount={_buffer.Count}, remaining={_remaining}");

        // Regular translate calls issued before init completed are in _buffer but only count toward
        // _remaining (deferred to Update). Apply them now so self-init UI (e.g. keyboard) resolves.
        FlushBufferedTranslations(nameof(FinishDatabaseInitialization));

        // Runs after the flush so that a module entry which arrived during startup triggers one
        // full refresh against the final database.
        if (_pendingLanguageRefreshAfterInit)
        {
            _pendingLanguageRefreshAfterInit = false;
            LogDebug("Applying deferred SetLanguage after database initialization.");
            SetLanguage(SelectedLanguage);
        }
    }

    /// <summary>
    /// Applies every buffered entry to its live TMP/UI target. Used after database init,
    /// language change, or database swap when regular (non-Immediate) calls were queued
    /// before the handler was ready.
    /// </summary>
    private void FlushBufferedTranslations(string context)
    {
        // A database unloaded since the last refresh is reloaded from Resources first; if that
        // also fails the buffer is left untouched for a later flush.
        EnsureRuntimeDatabaseLoaded(context);

        if (!VXRLTranslationRuntimeData.IsLoaded)
        {
            LogAlways($"{context}: Flush skipped because runtime database is not loaded.");
            return;
        }

        int applied = 0;
        int skipped = 0;
        LogDebug($"{context}: Flushing {_buffer.Count} buffered translation(s).");

        // Applies every entry in order, not just the _remaining tail, so this also covers entries
        // Update has not reached yet.
        for (int i = 0; i < _buffer.Count; i++)
        {
            if (ApplyBufferedEntry(_buffer[i], out string skipReason))
            {
                applied++;
            }
            else
            {
                skipped++;
                LogDebug($"{context}: Skip buffer[{i}] key='{_buffer[i].DebugKey}': {skipReason}");
                // Only action-only entries without a delegate are removed; text entries whose
                // target is gone stay in the buffer and are skipped again on every flush.
                if (_buffer[i].ActionOnly && _buffer[i].Translation?.OnTranslated == null)
                {
                    // Action-only nodes without a delegate cannot ever resolve; drop them.
                    _buffer.RemoveAt(i);
                    // Steps back after RemoveAt so the element shifted into slot i is not skipped.
                    i--;
                }
            }
        }

        // Every entry was just visited, so the Update batch work is cancelled.
        _remaining = 0;
        LogDebug($"{context}: Flush complete. applied={applied}, skipped={skipped}, remaining={_remaining}");
    }

    /// <summary>
    /// Drops static singleton references so a scene reload never reuses this instance
    /// (whose Update/MonoBehaviour callbacks are dead) or a stale <see cref="SelectedLanguage"/>.
    /// </summary>
    private void OnDestroy()
    {
        // A duplicate destroyed in Awake must not clear state owned by the live singleton.
        if (Instance != this)
        {
            // A duplicate we self-destroyed in Awake; don't clear the live singleton.
            return;
        }

        // Clearing Instance sends later static Translate calls back to the pre-Awake caches until
        // a new handler wakes.
        Instance = null;
        _databaseInitializationComplete = false;
        _pendingLanguageRefreshAfterInit = false;

        // Static pre-Awake queues may still hold references to objects from the unloading scene.
        PreAwakeTmpCache.Clear();
        PreAwakeTextCache.Clear();
        PreAwakeActionCache.Clear();

        // Don't overwrite the new scene's session database while it's already resolved.
        // Domain reload (Application.isPlaying == false) still clears everything.
        if (!Application.isPlaying)
        {
            // The shared session database is unloaded only outside play mode; in play mode the
            // next scene keeps using it.
            VXRLTranslationRuntimeData.Unload();
        }
    }

    /// <summary>
    /// Module entry always triggers a full re-application of the current language; before
    /// initialization finishes it is only flagged and replayed by FinishDatabaseInitialization.
    /// </summary>
    public override void OnModuleJoinedAndEntered(VXRLModuleInfo moduleID)
    {
        if (!_databaseInitializationComplete)
        {
            _pendingLanguageRefreshAfterInit = true;
            LogDebug($"{nameof(OnModuleJoinedAndEntered)} deferred SetLanguage until database initialization completes.");
            return;
        }

        SetLanguage(SelectedLanguage);
    }

    /// <summary>
    /// Validates the ID, stores it, persists it only when it changed, then re-applies every
    /// buffered entry and notifies listeners. Re-selecting the current language still refreshes and
    /// notifies.
    /// </summary>
    public void SetLanguage(string languageId)
    {
        if (!Application.isPlaying)
        {
            Debug.LogError("Scene can only be translated while in play mode to prevent scene corruption");
            return;
        }

        string previous = SelectedLanguage;
        // Resolution happens before validation, so the stored and broadcast ID is the resolved
        // form rather than the caller's input.
        languageId = VXRLTranslationDatabase.ResolveLanguageId(languageId);
        if (string.IsNullOrEmpty(languageId))
        {
            LogAlways("SetLanguage ignored because language ID is empty.");
            return;
        }

        VXRLTranslationDatabase db = VXRLTranslationRuntimeData.Database;
        // With no runtime database loaded the ID cannot be checked and is accepted as resolved.
        if (db != null && !db.IsKnownLanguageId(languageId))
        {
            LogAlways($"SetLanguage ignored unknown language ID '{languageId}'.");
            return;
        }

        LogDebug($"SetLanguage {previous} -> {languageId}");

        // Ordinal comparison, so IDs that differ only in letter case count as a change.
        bool languageChanged = !string.Equals(SelectedLanguage, languageId, StringComparison.Ordinal);
        SelectedLanguage = languageId;
        if (languageChanged)
        {
            // If resolution altered the ID, RememberSelectedLanguage also writes the resolved form
            // over the raw value kept in settings.
            RememberSelectedLanguage(languageId);
        }

        // Runs before the broadcast, so listeners reading text in OnLanguageChanged see it already
        // in the new language.
        RefreshAll(nameof(SetLanguage));

        // Dispatches to every registered VXRL listener through the startup callback hub, passing
        // the ID that was just stored.
        BrabeMex.Startup.VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnLanguageChanged,
            vxrlListener => vxrlListener.OnLanguageChanged(SelectedLanguage));
    }

    public override void OnUserSettingsUpdated()
    {
        base.OnUserSettingsUpdated();
        // Lets a settings load or change switch the language without a direct SetLanguage call.
        ApplySavedLanguage();
    }

    /// <summary>
    /// Applies the persisted user language after settings load/change.
    /// </summary>
    private void ApplySavedLanguage()
    {
        // Nothing happens until the settings manager reports ready; OnUserSettingsUpdated calls
        // this again later.
        if (!VXRSettingsManager.IsReady)
        {
            return;
        }

        string savedId = VXRSettingsManager.Instance.SelectedLanguage;
        if (string.IsNullOrEmpty(savedId))
        {
            return;
        }

        // Compared in resolved form so a saved alias of the current language does not cause a
        // needless refresh.
        string resolved = VXRLTranslationDatabase.ResolveLanguageId(savedId);
        if (string.Equals(SelectedLanguage, resolved, StringComparison.Ordinal))
        {
            return;
        }

        VXRLTranslationDatabase db = VXRLTranslationRuntimeData.Database;
        if (db != null && !db.IsKnownLanguageId(resolved))
        {
            return;
        }

        // The raw saved ID is passed on; SetLanguage resolves it again and validates it once more.
        SetLanguage(savedId);
    }

    /// <summary>
    /// Persists the runtime language to user settings (not PlayerPrefs).
    /// </summary>
    private static void RememberSelectedLanguage(string languageId)
    {
        // Skipped when settings are not ready, so a language chosen before that point is not
        // written to settings by this call.
        if (!VXRSettingsManager.IsReady || string.IsNullOrEmpty(languageId))
        {
            return;
        }

        VXRSettingsManager settings = VXRSettingsManager.Instance;
        // Saving only on a real difference avoids a write on every refresh.
        if (string.Equals(settings.SelectedLanguage, languageId, StringComparison.Ordinal))
        {
            return;
        }

        settings.SelectedLanguage = languageId;
        settings.SaveSettings();
    }

    /// <summary>
    /// Ensures <see cref="SelectedLanguage"/> is valid after a database load or swap.
    /// </summary>
    private void EnsureSelectedLanguage()
    {
        // Without a database nothing can be validated, so the current value stays, even if empty.
        VXRLTranslationDatabase db = VXRLTranslationRuntimeData.Database;
        if (db == null)
        {
            return;
        }

        // A known, non-empty selection is kept; anything else falls back to the database default.
        if (!string.IsNullOrEmpty(SelectedLanguage) && db.IsKnownLanguageId(SelectedLanguage))
        {
            return;
        }

        string fallback = db.GetDefaultLanguageId();
        if (string.IsNullOrEmpty(fallback))
        {
            LogAlways("Default language ID is empty; cannot select a language.");
            // Cleared rather than left stale, so later resolves do not use an ID the database no
            // longer knows.
            SelectedLanguage = string.Empty;
            return;
        }

        SelectedLanguage = fallback;
    }

    /// <summary>
    /// Works through the _remaining tail of the buffer a batch per frame; paused while RefreshAll
    /// runs or while no database is loaded, with progress kept in _remaining.
    /// </summary>
    private void Update()
    {
        if (_isLanguageChanging || _remaining <= 0)
        {
            return;
        }

        if (!VXRLTranslationRuntimeData.IsLoaded)
        {
            return;
        }

        // Stops at replacementsPerFrame or when no work is left, whichever comes first.
        for (int i = 0; i < replacementsPerFrame && _remaining > 0; i++)
        {
            // With 45 entries and _remaining 45, the first frame applies indices 0 to 19, the
            // second 20 to 39, and the third 40 to 44.
            int idx = _buffer.Count - _remaining;
            // If the buffer shrank below _remaining, the index goes negative; the pending work is
            // then dropped rather than read out of range.
            if (idx < 0 || idx >= _buffer.Count)
            {
                _remaining = 0;
                return;
            }

            // Result ignored; a failed entry is simply passed and left for the next flush.
            ApplyBufferedEntry(_buffer[idx]);
            _remaining--;
        }
    }

    /// <summary>
    /// Switches to another bundled database by path, re-checks the selected language against it,
    /// then re-applies every buffered entry.
    /// </summary>
    public void SetDatabaseResourcePath(string resourcePath)
    {
        resourcesDatabasePath = resourcePath;
        VXRLTranslationRuntimeData.FinalizeSessionDatabase(Resources.Load<VXRLTranslationDatabase>(resourcePath));
        EnsureSelectedLanguage();
        RefreshAll(nameof(SetDatabaseResourcePath));
    }

    /// <summary>
    /// Live target of <paramref name="t"/>&apos;s <see cref="VXRLTranslation.OnTranslated"/> (not a snapshot).
    /// </summary>
    public static string Translate(VXRLTranslation t)
    {
        // Resolved against the current SelectedLanguage; an IgnoreEnglish translation yields an
        // empty string when the selected language is the database default.
        string text = ShouldIgnoreEnglish(t)
            ? string.Empty
            : VXRLTranslationRuntimeData.Resolve(t, SelectedLanguage);
        // Registers the translation so its OnTranslated delegate is re-invoked on later refreshes;
        // once initialization is complete this registration also invokes it straight away.
        TryBufferActionOnly(t);
        return text;
    }

    /// <summary>
    /// Builds a keyed translation with parameters and returns its text resolved now; every overload
    /// below builds its translation the same way before routing it.
    /// </summary>
    public static string Translate(string key, params VXRLTranslation[] parameters)
    {
        return Translate(new VXRLTranslation(key).WithParameters(parameters));
    }

    public static string TranslateFormatted(string format, params VXRLTranslation[] parameters)
    {
        return Translate(VXRLTranslation.AsFormatting(format, parameters));
    }

    public static string ParamStack(params VXRLTranslation[] parameters)
    {
        return Translate(VXRLTranslation.AsParamStack(parameters));
    }

    public static string ParamStack(string delimiter, VXRLTranslation[] parameters)
    {
        return Translate(VXRLTranslation.AsParamStackWithDelimiter(delimiter, parameters));
    }

    // ---- Deferred TMP_Text (restores alignment from first applied translation) ----

    public static void Clear(TMP_Text tmp)
    {
        // Blanking is buffered per target, so this target stays empty through later refreshes
        // until it is translated again.
        ForceBlank(tmp);
    }

    /// <summary>
    /// Deferred path: after initialization this applies at once; before it, the request is queued
    /// for Update or the initialization flush.
    /// </summary>
    public static void Translate(TMP_Text tmp, VXRLTranslation t, params VXRLTranslation[] parameters)
    {
        ApplyToTarget(tmp, null, t, parameters, immediate: false);
    }

    public static void Translate(TMP_Text tmp, string key, params VXRLTranslation[] parameters)
    {
        Translate(tmp, new VXRLTranslation(key).WithParameters(parameters));
    }

    public static void TranslateFormatted(TMP_Text tmp, string format, params VXRLTranslation[] parameters)
    {
        Translate(tmp, VXRLTranslation.AsFormatting(format, parameters));
    }

    public static void ParamStack(TMP_Text tmp, params VXRLTranslation[] parameters)
    {
        Translate(tmp, VXRLTranslation.AsParamStack(parameters));
    }

    public static void ParamStack(TMP_Text tmp, string delimiter, VXRLTranslation[] parameters)
    {
        Translate(tmp, VXRLTranslation.AsParamStackWithDelimiter(delimiter, parameters));
    }

    /// <summary>
    /// Same buffered blanking as the TMP overload, for a Unity Text target.
    /// </summary>
    public static void Clear(Text text)
    {
        ForceBlank(text);
    }

    public static void Translate(Text text, VXRLTranslation t, params VXRLTranslation[] parameters)
    {
        ApplyToTarget(null, text, t, parameters, immediate: false);
    }

    public static void Translate(Text text, string key, params VXRLTranslation[] parameters)
    {
        Translate(text, new VXRLTranslation(key).WithParameters(parameters));
    }

    public static void TranslateFormatted(Text text, string format, params VXRLTranslation[] parameters)
    {
        Translate(text, VXRLTranslation.AsFormatting(format, parameters));
    }

    public static void ParamStack(Text text, params VXRLTranslation[] parameters)
    {
        Translate(text, VXRLTranslation.AsParamStack(parameters));
    }

    public static void ParamStack(Text text, string delimiter, VXRLTranslation[] parameters)
    {
        Translate(text, VXRLTranslation.AsParamStackWithDelimiter(delimiter, parameters));
    }

    // ---- Immediate TMP_Text (restores alignment from first applied translation) ----

    public static void ClearImmediate(TMP_Text tmp)
    {
        ForceBlankImmediate(tmp);
    }

    /// <summary>
    /// Immediate path: writes the target now whenever the handler is live, not in RefreshAll, and a
    /// database is loaded; it is still buffered so later refreshes repeat it.
    /// </summary>
    public static void TranslateImmediate(TMP_Text tmp, VXRLTranslation t, params VXRLTranslation[] parameters)
    {
        ApplyToTarget(tmp, null, t, parameters, immediate: true);
    }

    public static void TranslateImmediate(TMP_Text tmp, string key, params VXRLTranslation[] parameters)
    {
        TranslateImmediate(tmp, new VXRLTranslation(key).WithParameters(parameters));
    }

    public static void TranslateFormattedImmediate(TMP_Text tmp, string format, params VXRLTranslation[] parameters)
    {
        TranslateImmediate(tmp, VXRLTranslation.AsFormatting(format, parameters));
    }

    public static void ParamStackImmediate(TMP_Text tmp, params VXRLTranslation[] parameters)
    {
        TranslateImmediate(tmp, VXRLTranslation.AsParamStack(parameters));
    }

    public static void ParamStackImmediate(TMP_Text tmp, string delimiter, VXRLTranslation[] parameters)
    {
        TranslateImmediate(tmp, VXRLTranslation.AsParamStackWithDelimiter(delimiter, parameters));
    }

    public static void ClearImmediate(Text text)
    {
        ForceBlankImmediate(text);
    }

    public static void TranslateImmediate(Text text, VXRLTranslation t, params VXRLTranslation[] parameters)
    {
        ApplyToTarget(null, text, t, parameters, immediate: true);
    }

    public static void TranslateImmediate(Text text, string key, params VXRLTranslation[] parameters)
    {
        TranslateImmediate(text, new VXRLTranslation(key).WithParameters(parameters));
    }

    public static void TranslateFormattedImmediate(Text text, string format, params VXRLTranslation[] parameters)
    {
        TranslateImmediate(text, VXRLTranslation.AsFormatting(format, parameters));
    }

    public static void ParamStackImmediate(Text text, params VXRLTranslation[] parameters)
    {
        TranslateImmediate(text, VXRLTranslation.AsParamStack(parameters));
    }

    public static void ParamStackImmediate(Text text, string delimiter, VXRLTranslation[] parameters)
    {
        TranslateImmediate(text, VXRLTranslation.AsParamStackWithDelimiter(delimiter, parameters));
    }

    /// <summary>
    /// Returns t itself when there are no extra parameters; otherwise the parameters go onto
    /// t.Clone(), or onto a new translation holding only them when t is null.
    /// </summary>
    private static VXRLTranslation WithOptionalParameters(VXRLTranslation t, VXRLTranslation[] parameters)
    {
        if (parameters == null || parameters.Length == 0)
        {
            return t;
        }

        return t != null
            ? t.Clone().WithParameters(parameters)
            : new VXRLTranslation { Parameters = parameters };
    }

    /// <summary>
    /// A call with neither target does nothing, so every entry built below has at least one target.
    /// </summary>
    private static void ApplyToTarget(TMP_Text tmp, Text text, VXRLTranslation t, VXRLTranslation[] parameters, bool immediate)
    {
        if (tmp == null && text == null)
        {
            return;
        }

        QueueOrApply(tmp, text, WithOptionalParameters(t, parameters), immediate);
    }

    /// <summary>
    /// Routes one request: empty translations become blanking, pre-Awake requests go to the static
    /// caches or resolve on the spot, and later requests are upserted into the buffer and applied
    /// or queued.
    /// </summary>
    private static void QueueOrApply(TMP_Text tmp, Text text, VXRLTranslation translation, bool immediate)
    {
        // A null translation, or one with no Key, Format, FallbackText or hardcoded texts, clears
        // the target instead of resolving.
        if (ShouldClear(translation))
        {
            if (immediate)
            {
                if (tmp != null)
                {
                    ClearImmediate(tmp);
                }
                else
                {
                    // ApplyToTarget guarantees that when tmp is null, text is not.
                    ClearImmediate(text);
                }
            }
            else
            {
                if (tmp != null)
                {
                    Clear(tmp);
                }
                else
                {
                    Clear(text);
                }
            }

            return;
        }

        // Before VXRLTranslationHandler awakes we have no live access to it, so we cache the request in
        // statics. Once the handler is ready, these are drained in FinishDatabaseInitialization so the
        // queued entries resolve against the final database.
        if (Instance == null)
        {
            if (immediate)
            {
                // Resolved against whatever runtime data and language exist right now and not
                // stored anywhere, so this target is not refreshed on later language changes.
                string resolvedText = ShouldIgnoreEnglish(translation)
                    ? string.Empty
                    : VXRLTranslationRuntimeData.Resolve(translation, SelectedLanguage);
                InvokeOnTranslated(translation, resolvedText);
                ApplyPresentation(tmp, text, resolvedText, ShouldIgnoreRtlAlignment(translation));
            }
            else if (tmp != null)
            {
                // Kept with its translation so FinishDatabaseInitialization can replay it against
                // the final database.
                PreAwakeTmpCache.Add((tmp, translation));
                LogDebugStatic($"Pre-awake TMP queued: key='{translation.Key}', target='{tmp.name}', cacheCount={PreAwakeTmpCache.Count}");
            }
            else
            {
                PreAwakeTextCache.Add((text, translation));
                LogDebugStatic($"Pre-awake Text queued: key='{translation.Key}', target='{text.name}', cacheCount={PreAwakeTextCache.Count}");
            }

            return;
        }

        // The entry is built without captured alignment; UpsertBufferedEntry takes it from an
        // existing entry or from the target.
        BufferedTranslation entry = CreateBufferedEntry(tmp, text, translation);
        // The returned copy carries the alignment fields, so the apply below uses the original
        // alignment rather than the target's current one.
        BufferedTranslation queuedEntry = UpsertBufferedEntry(entry);

        if (immediate)
        {
            // A translation with neither Key nor Format is applied even without a loaded database.
            // If the condition fails the entry only waits in the buffer, and _remaining is not
            // raised, so the next flush applies it.
            if (!Instance._isLanguageChanging && (VXRLTranslationRuntimeData.IsLoaded || (string.IsNullOrEmpty(translation.Key) && string.IsNullOrEmpty(translation.Format))))
            {
                Instance.ApplyBufferedEntry(queuedEntry);
            }
        }
        else
        {
            // QueueTranslation upserts again; the match already holds the captured alignment, so
            // that repeat changes nothing.
            QueueTranslation(queuedEntry);
        }
    }

    /// <summary>
    /// Also used by TryBufferActionOnly so empty translations never register callbacks.
    /// </summary>
    private static bool ShouldClear(VXRLTranslation t)
    {
        return t == null
               || (string.IsNullOrEmpty(t.Key) && string.IsNullOrEmpty(t.Format)
                                               && string.IsNullOrEmpty(t.FallbackText) && !t.HasHardcodedTexts);
    }

    /// <summary>
    /// Alignment fields start unset; only UpsertBufferedEntry fills them.
    /// </summary>
    private static BufferedTranslation CreateBufferedEntry(
        TMP_Text tmp,
        Text unityText,
        VXRLTranslation translation = null,
        bool forceBlank = false,
        bool actionOnly = false)
    {
        return new BufferedTranslation
        {
            TmpText = tmp,
            UnityText = unityText,
            Translation = translation,
            ForceBlank = forceBlank,
            ActionOnly = actionOnly
        };
    }

    /// <summary>
    /// Stores the entry, then either applies it now, if initialization is complete and a database
    /// is loaded, or points Update at the whole buffer. Callers have already checked that Instance
    /// is not null.
    /// </summary>
    private static void QueueTranslation(BufferedTranslation entry)
    {
        // Upserting first means a deferred entry is still refreshed by the next RefreshAll or
        // initialization flush.
        UpsertBufferedEntry(entry);

        // Inside RefreshAll the stored entry is enough, because the flush that ends RefreshAll
        // applies it.
        if (Instance._isLanguageChanging)
        {
            Instance.LogDebug($"QueueTranslation deferred (language changing): key='{entry.DebugKey}'");
            return;
        }

        // Handler is live. If the database has already initialized, apply to the
        // live target NOW. Otherwise the entry is buffered until FinishDatabaseInitialization
        // drains _buffer for the initial language refresh.
        if (Instance._databaseInitializationComplete && VXRLTranslationRuntimeData.IsLoaded)
        {
            Instance.LogDebug($"QueueTranslation applying immediately: key='{entry.DebugKey}'");
            // Applies the caller's entry, not the upserted copy, so alignment captured on this
            // upsert is not used for this first write.
            Instance.ApplyBufferedEntry(entry);
        }
        else
        {
            Instance.LogDebug(
                $"QueueTranslation queued for later: key='{entry.DebugKey}', " +
                $"initComplete={Instance._databaseInitializationComplete}, " +
                $"runtimeLoaded={VXRLTranslationRuntimeData.IsLoaded}");
            // Resets _remaining to the full buffer count, so Update re-walks every entry, not just
            // this one.
            QueueForProcessing();
        }
    }

    /// <summary>
    /// Finds the entry for the same target, or the same translation for action-only work, replaces
    /// it keeping the first captured alignment, or appends a new entry; the stored version is
    /// returned.
    /// </summary>
    private static BufferedTranslation UpsertBufferedEntry(BufferedTranslation entry)
    {
        int existingIndex;
        // Action-only entries match on Translation through ==, so two different translation
        // objects with the same key remain separate entries.
        if (entry.ActionOnly)
        {
            existingIndex = Instance._buffer.FindIndex(e =>
                e.ActionOnly && e.Translation == entry.Translation);
        }
        else if (entry.TmpText != null)
        {
            // Unity's == means an entry whose target has been destroyed does not match a live
            // target.
            existingIndex = Instance._buffer.FindIndex(e => e.TmpText == entry.TmpText);
        }
        else
        {
            existingIndex = Instance._buffer.FindIndex(e => e.UnityText == entry.UnityText);
        }

        if (existingIndex >= 0)
        {
            BufferedTranslation existing = Instance._buffer[existingIndex];
            // Carrying the old alignment forward keeps the pre-translation value even after
            // earlier RTL writes changed the target's current alignment.
            if (existing.CapturedOriginalAlignment)
            {
                entry.OriginalTmpAlignment = existing.OriginalTmpAlignment;
                entry.OriginalUnityAlignment = existing.OriginalUnityAlignment;
                entry.CapturedOriginalAlignment = true;
            }
            else
            {
                // The earlier entry had no captured alignment, for example because it ignored RTL
                // alignment, so this entry tries capturing now.
                CaptureOriginalAlignment(ref entry);
            }

            // Replacing in place keeps the entry's position, which the index arithmetic in Update
            // depends on.
            Instance._buffer[existingIndex] = entry;
        }
        else
        {
            CaptureOriginalAlignment(ref entry);
            Instance._buffer.Add(entry);
        }

        // The caller gets the stored version, including alignment fields filled here.
        return entry;
    }

    /// <summary>
    /// Records the target's alignment once, before this handler writes to it, so each later apply
    /// can start from that original value.
    /// </summary>
    private static void CaptureOriginalAlignment(ref BufferedTranslation entry)
    {
        // Entries that ignore RTL alignment are not captured, so a later normal translation for
        // the same target still captures then.
        if (entry.ActionOnly || entry.CapturedOriginalAlignment || ShouldIgnoreRtlAlignment(entry.Translation))
        {
            return;
        }

        if (entry.TmpText != null)
        {
            entry.OriginalTmpAlignment = entry.TmpText.alignment;
        }
        else if (entry.UnityText != null)
        {
            entry.OriginalUnityAlignment = entry.UnityText.alignment;
        }

        // Set even when neither target is present, so capture is not retried for such an entry.
        entry.CapturedOriginalAlignment = true;
    }

    /// <summary>
    /// Does nothing before the handler exists; pre-Awake work lives in the static caches instead.
    /// </summary>
    private static void QueueForProcessing()
    {
        if (Instance == null)
        {
            return;
        }

        // Raising the count to the full buffer makes Update start again at index 0.
        Instance._remaining = Instance._buffer.Count;
        Instance.LogDebug($"QueueForProcessing: bufferCount={Instance._buffer.Count}, remaining={Instance._remaining}");
    }

    /// <summary>
    /// Re-applies every buffered entry after a language or database change, with queued Update work
    /// cancelled and the lookup rebuilt first.
    /// </summary>
    private void RefreshAll(string context)
    {
        LogDebug($"{context}: RefreshAll start. bufferCount={_buffer.Count}");
        EnsureRuntimeDatabaseLoaded(context);
        // Blocks Update and QueueTranslation during the lookup rebuild; it is cleared before the
        // flush so callbacks fired by the flush are applied normally.
        _isLanguageChanging = true;
        _remaining = 0;

        if (VXRLTranslationRuntimeData.IsLoaded)
        {
            // Rebuilt only when data is loaded; the flush below returns early if it is not.
            VXRLTranslationRuntimeData.RebuildLookup();
        }

        _isLanguageChanging = false;
        // The flush ends by zeroing _remaining, so Update has nothing left to do afterwards.
        FlushBufferedTranslations(context);
    }

    /// <summary>
    /// Falls back to the bundled Resources database when no runtime database is loaded, so
    /// refreshes and flushes have something to resolve against.
    /// </summary>
    private void EnsureRuntimeDatabaseLoaded(string context)
    {
        if (VXRLTranslationRuntimeData.IsLoaded)
        {
            return;
        }

        VXRLTranslationDatabase bundled = Resources.Load<VXRLTranslationDatabase>(resourcesDatabasePath);
        if (bundled == null)
        {
            LogAlways(
                $"{context}: Resources.Load failed for '{resourcesDatabasePath}'. " +
                $"Runtime translations will not work until a bundled database is available.");
            // A failed load still finalizes the session, with null, instead of leaving the
            // previous state in place.
            VXRLTranslationRuntimeData.FinalizeSessionDatabase(null);
            return;
        }

        // Normalized before finalizing, as in Awake.
        bundled.NormalizeAll();
        VXRLTranslationRuntimeData.FinalizeSessionDatabase(bundled);
        LogAlways($"{context}: Reloaded bundled runtime database from Resources/'{resourcesDatabasePath}' " +
                  $"(entries={bundled.entries?.Length ?? 0}).");
        LogRuntimeDatabaseState($"EnsureRuntimeDatabaseLoaded ({context})");
    }

    /// <summary>
    /// Resolves one entry and writes it to its target or callback; returns false with a reason for
    /// invalid entries or failed resolution, which FlushBufferedTranslations logs.
    /// </summary>
    private bool ApplyBufferedEntry(BufferedTranslation entry, out string skipReason)
    {
        skipReason = string.Empty;

        // Invalid entries are skipped before resolution, so no lookup is made for a destroyed
        // target.
        if (!entry.IsValid)
        {
            skipReason = entry.ActionOnly ? "action-only entry has no OnTranslated" : "entry has no TMP_Text or Unity Text target";
            return false;
        }

        if (!TryResolveText(entry, out string text, out string textReason))
        {
            skipReason = textReason;
            return false;
        }

        // Action-only entries have no target, so only the callback runs.
        if (entry.ActionOnly)
        {
            LogDebug($"Apply action-only key='{entry.DebugKey}': \"{text}\"");
            InvokeOnTranslated(entry.Translation, text);
            return true;
        }

        string targetName = entry.TmpText != null ? entry.TmpText.name :
            entry.UnityText != null ? entry.UnityText.name : "<unknown>";
        LogDebug($"Apply key='{entry.DebugKey}' target='{targetName}': \"{GetCurrentText(entry)}\" -> \"{text}\"");

        // The callback runs before the text is written, so it sees the old target text.
        InvokeOnTranslated(entry.Translation, text);
        ApplyPresentation(entry, text);
        return true;
    }

    /// <summary>
    /// Used where skip reasons are not logged: Update and the immediate paths.
    /// </summary>
    private void ApplyBufferedEntry(BufferedTranslation entry)
    {
        ApplyBufferedEntry(entry, out _);
    }

    /// <summary>
    /// Reads the target's current text only for the debug log line; an entry without a target logs
    /// an empty string.
    /// </summary>
    private static string GetCurrentText(BufferedTranslation entry)
    {
        if (entry.TmpText != null)
        {
            return entry.TmpText.text;
        }

        if (entry.UnityText != null)
        {
            return entry.UnityText.text;
        }

        return string.Empty;
    }

    /// <summary>
    /// Works out the base alignment for an entry and passes it, together with the selected
    /// language's definition, to VXRLTranslationRtl for the target that is set.
    /// </summary>
    private static void ApplyPresentation(BufferedTranslation entry, string logicalText)
    {
        VXRLTranslationDatabase.LanguageDefinition lang = VXRLTranslationRuntimeData.GetLanguageDefinition(SelectedLanguage);
        bool ignoreRtl = ShouldIgnoreRtlAlignment(entry.Translation);
        bool applyRtl = !ignoreRtl;
        // When RTL handling applies, the captured original wins, then the target's current
        // alignment; when RTL is ignored the helper gets the default value and applyRtl false.
        TextAlignmentOptions tmpAlign = !applyRtl ? default(TextAlignmentOptions) :
            entry.CapturedOriginalAlignment ? entry.OriginalTmpAlignment :
                entry.TmpText != null ? entry.TmpText.alignment : default(TextAlignmentOptions);
        // Unity Text uses the same order, with UpperLeft as the value when RTL is ignored or no
        // target is set.
        TextAnchor uiAnchor = !applyRtl ? TextAnchor.UpperLeft :
            entry.CapturedOriginalAlignment ? entry.OriginalUnityAlignment :
                entry.UnityText != null ? entry.UnityText.alignment : TextAnchor.UpperLeft;

        if (entry.TmpText != null)
        {
            VXRLTranslationRtl.ApplyToTmp(entry.TmpText, logicalText, tmpAlign, lang, applyRtl);
            return;
        }

        if (entry.UnityText != null)
        {
            VXRLTranslationRtl.ApplyToUnityText(entry.UnityText, logicalText, uiAnchor, lang, applyRtl);
        }
    }

    /// <summary>
    /// Used when no buffer entry exists, before the handler wakes; it always takes the target's
    /// current alignment, since nothing was captured.
    /// </summary>
    private static void ApplyPresentation(TMP_Text tmp, Text unityText, string logicalText, bool ignoreRtlAlignment = false)
    {
        VXRLTranslationDatabase.LanguageDefinition lang = VXRLTranslationRuntimeData.GetLanguageDefinition(SelectedLanguage);
        bool applyRtl = !ignoreRtlAlignment;
        if (tmp != null)
        {
            VXRLTranslationRtl.ApplyToTmp(tmp, logicalText,
                applyRtl ? tmp.alignment : default(TextAlignmentOptions), lang, applyRtl);
            return;
        }

        if (unityText != null)
        {
            VXRLTranslationRtl.ApplyToUnityText(unityText, logicalText,
                applyRtl ? unityText.alignment : TextAnchor.UpperLeft, lang, applyRtl);
        }
    }

    /// <summary>
    /// Before the handler exists the target is blanked on the spot and not remembered; afterwards a
    /// forceBlank entry replaces any translation for that target.
    /// </summary>
    private static void ForceBlank(TMP_Text tmp)
    {
        if (tmp == null)
        {
            return;
        }

        // Blanking before the handler exists writes once and is not replayed by later refreshes.
        if (Instance == null)
        {
            ApplyPresentation(tmp, null, string.Empty);
            return;
        }

        // The forceBlank entry takes the place of any earlier translation for this target in the
        // buffer.
        var entry = CreateBufferedEntry(tmp, null, forceBlank: true);
        QueueTranslation(entry);
    }

    private static void ForceBlank(Text text)
    {
        if (text == null)
        {
            return;
        }

        if (Instance == null)
        {
            ApplyPresentation(null, text, string.Empty);
            return;
        }

        var entry = CreateBufferedEntry(null, text, forceBlank: true);
        QueueTranslation(entry);
    }

    /// <summary>
    /// Like ForceBlank but writes at once, ignoring _isLanguageChanging and database state, since
    /// forceBlank resolution never reads the database.
    /// </summary>
    private static void ForceBlankImmediate(TMP_Text tmp)
    {
        if (tmp == null)
        {
            return;
        }

        if (Instance == null)
        {
            ApplyPresentation(tmp, null, string.Empty);
            return;
        }

        var entry = CreateBufferedEntry(tmp, null, forceBlank: true);
        BufferedTranslation queuedEntry = UpsertBufferedEntry(entry);
        Instance.ApplyBufferedEntry(queuedEntry);
    }

    private static void ForceBlankImmediate(Text text)
    {
        if (text == null)
        {
            return;
        }

        if (Instance == null)
        {
            ApplyPresentation(null, text, string.Empty);
            return;
        }

        var entry = CreateBufferedEntry(null, text, forceBlank: true);
        BufferedTranslation queuedEntry = UpsertBufferedEntry(entry);
        Instance.ApplyBufferedEntry(queuedEntry);
    }

    /// <summary>
    /// Returns empty text with success for forceBlank entries and for IgnoreEnglish translations on
    /// the default language; fails only on a null translation; otherwise resolves against
    /// SelectedLanguage.
    /// </summary>
    private static bool TryResolveText(BufferedTranslation entry, out string text, out string failureReason)
    {
        text = string.Empty;
        failureReason = string.Empty;

        if (entry.ForceBlank)
        {
            return true;
        }

        VXRLTranslation t = entry.Translation;
        if (t == null)
        {
            failureReason = "translation is null";
            return false;
        }

        if (ShouldIgnoreEnglish(t))
        {
            text = string.Empty;
            return true;
        }

        text = VXRLTranslationRuntimeData.Resolve(t, SelectedLanguage);
        return true;
    }

    /// <summary>
    /// Convenience overload that discards the failure reason.
    /// </summary>
    private static bool TryResolveText(BufferedTranslation entry, out string text)
    {
        return TryResolveText(entry, out text, out _);
    }

    /// <summary>
    /// A null translation counts as not ignoring RTL alignment.
    /// </summary>
    private static bool ShouldIgnoreRtlAlignment(VXRLTranslation translation)
    {
        return translation is { IgnoreRtlAlignment: true };
    }

    /// <summary>
    /// True only when the translation sets IgnoreEnglish and the resolved selected language equals
    /// the database default ID; a missing database, empty default or empty selection gives false.
    /// </summary>
    private static bool ShouldIgnoreEnglish(VXRLTranslation translation)
    {
        if (translation is not { IgnoreEnglish: true })
        {
            return false;
        }

        // Null when no runtime database is loaded, which lands in the false branch below.
        string fallbackId = VXRLTranslationRuntimeData.Database?.GetDefaultLanguageId();
        if (string.IsNullOrEmpty(fallbackId) || string.IsNullOrEmpty(SelectedLanguage))
        {
            return false;
        }

        // The selected ID is resolved before comparing, while the default ID is compared exactly
        // as the database returns it.
        return string.Equals(
            VXRLTranslationDatabase.ResolveLanguageId(SelectedLanguage),
            fallbackId, StringComparison.Ordinal);
    }

    /// <summary>
    /// Registers a translation whose OnTranslated delegate should re-run on every refresh;
    /// translations without a delegate, or empty ones, are ignored.
    /// </summary>
    private static void TryBufferActionOnly(VXRLTranslation translation)
    {
        if (translation?.OnTranslated == null || ShouldClear(translation))
        {
            return;
        }

        if (Instance == null)
        {
            // Deduplicates by reference, so the same translation object is queued once however
            // often Translate is called before Awake.
            int existingIndex = PreAwakeActionCache.FindIndex(t => ReferenceEquals(t, translation));
            if (existingIndex >= 0)
            {
                PreAwakeActionCache[existingIndex] = translation;
            }
            else
            {
                PreAwakeActionCache.Add(translation);
            }

            LogDebugStatic($"Pre-awake action queued: key='{translation.Key}', cacheCount={PreAwakeActionCache.Count}");
            return;
        }

        // Has no text target; UpsertBufferedEntry matches it by its translation instead.
        BufferedTranslation entry = CreateBufferedEntry(null, null, translation, actionOnly: true);
        QueueTranslation(entry);
    }

    /// <summary>
    /// Used for every callback invocation, so a null translation or delegate is a no-op.
    /// </summary>
    private static void InvokeOnTranslated(VXRLTranslation translation, string text)
    {
        if (translation == null || translation.OnTranslated == null)
        {
            return;
        }

        // Exceptions are logged and swallowed so one failing callback does not stop a flush or
        // Update batch over the rest of the buffer.
        try
        {
            translation.OnTranslated(text);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Passes this as the log context object for the Unity console.
    /// </summary>
    private void LogDebug(string message)
    {
        if (!showDebugLog)
        {
            return;
        }

        Debug.Log($"{LogPrefix} {message}", this);
    }

    /// <summary>
    /// For failures and database reloads that should be visible even with debug logging off.
    /// </summary>
    private void LogAlways(string message)
    {
        Debug.Log($"{LogPrefix} {message}", this);
    }

    /// <summary>
    /// Logs only once a handler exists with debug logging on, so messages issued while Instance is
    /// null produce no output.
    /// </summary>
    private static void LogDebugStatic(string message)
    {
        if (Instance == null || !Instance.showDebugLog)
        {
            return;
        }

        Debug.Log($"{LogPrefix} {message}", Instance);
    }

    /// <summary>
    /// One-line snapshot of the runtime database and buffer counters, written only when debug
    /// logging is on.
    /// </summary>
    private void LogRuntimeDatabaseState(string context)
    {
        if (!showDebugLog)
        {
            return;
        }

        string runtimeState = VXRLTranslationRuntimeData.IsLoaded ? "loaded" : "not loaded";
        Debug.Log(
            $"{LogPrefix} {context}: runtimeDatabase={runtimeState}, " +
            $"sessionResolved={VXRLTranslationRuntimeData.SessionDatabaseResolved}, " +
            $"entries={VXRLTranslationRuntimeData.EntryCount}, " +
            $"initComplete={_databaseInitializationComplete}, " +
            $"bufferCount={_buffer.Count}, remaining={_remaining}, " +
            $"language={SelectedLanguage}", this);
    }

    /// <summary>
    /// Summarizes a database for the Awake log line; a missing asset prints as &lt;null&gt; and
    /// missing entries count as zero.
    /// </summary>
    private static string DescribeDatabase(string label, VXRLTranslationDatabase database)
    {
        if (database == null)
        {
            return $"{label}=<null>";
        }

        return $"{label}: entries={database.entries?.Length ?? 0}, " +
               $"lastUpdatedUtc='{database.lastUpdatedUtc}', " +
               $"fingerprint='{database.ContentFingerprint}'";
    }
}
