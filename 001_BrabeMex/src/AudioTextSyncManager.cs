/*
 * Plays a TextSynchronizer's phrases with on-screen text in the selected language. Each phrase is
 * localized by building a runtime PhraseAsset clone whose timing texts come from translation keys
 * in localizationEntries. The clone is swapped into the synchronizer while the audio clip stays
 * the authored phrase's. PlayAudio steps through the serialized phrases, and Update re-localizes
 * the current phrase, keeping the playback position, whenever the language changes or the
 * translation database finishes loading. For the default language the TextMeshProcessorTMP stays
 * enabled; otherwise it is disabled and the TMP mesh is rebuilt by hand. Runtime clones are owned
 * here and destroyed when replaced or on destroy.
 */
using AudioTextSynchronizer;
using AudioTextSynchronizer.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using AudioTextSynchronizer.TextEffects.Components;
using UnityEngine;
using TMPro;

public class AudioTextSyncManager : MonoBehaviour
{
    [Header("Audio Text Synchronizer")]
    [SerializeField] TextSynchronizer textSynchronizer;

    
    /// <summary>
    /// Maps one timing, identified by its index in the authored phrase, to a translation key and
    /// the source text used as fallback.
    /// </summary>
    [Serializable]
    public class TimingLocalizationEntry
    {
        [HideInInspector] public int timingIndex;
        [HideInInspector] public string sourceText;
        [HideInInspector] public string key;
    }

    /// <summary>
    /// Localization data for one phrase, matched by reference; fullTextKey and fullTextSource are
    /// used only when the phrase has no timings.
    /// </summary>
    [Serializable]
    public class PhraseLocalizationEntry
    {
        [HideInInspector] public PhraseAsset phrase;
        [HideInInspector] public string fullTextSource;
        [HideInInspector] public string fullTextKey;
        [HideInInspector] public List<TimingLocalizationEntry> timings = new List<TimingLocalizationEntry>();
    }

    [Header("Phrases")]
    [SerializeField] PhraseAsset[] phraseAssets;
    public PhraseAsset[] PhraseAssets => phraseAssets;
    /// <summary>
    /// Index of the next phrase PlayAudio plays; with the default of 1 the first call plays
    /// phraseAssets[1], and every call that plays advances it by one even when that slot is null.
    /// </summary>
    [SerializeField] int audioTracker = 1;

    [SerializeField] [HideInInspector] List<PhraseLocalizationEntry> localizationEntries = new List<PhraseLocalizationEntry>();
    public List<PhraseLocalizationEntry> LocalizationEntries => localizationEntries;

    /// <summary>
    /// Returns whatever the synchronizer currently holds, which may be a runtime clone rather than
    /// an authored asset.
    /// </summary>
    public PhraseAsset ConfiguredPhrase => textSynchronizer != null ? textSynchronizer.Timings : null;

    [Header("UI")]
    [SerializeField] GameObject UI;

    /// <summary>
    /// The authored phrase being shown; localization always starts from this, never from a clone.
    /// </summary>
    PhraseAsset currentOriginalPhrase;
    /// <summary>
    /// The clone this component created and must destroy; null while the authored phrase is used
    /// directly.
    /// </summary>
    PhraseAsset currentRuntimePhrase;

    /// <summary>
    /// Previous-frame values that Update compares against to detect a language switch or the
    /// database becoming ready.
    /// </summary>
    string lastLanguage = string.Empty;
    bool lastDatabaseLoaded;

    TextMeshProcessorTMP textMeshProcessor;
    TMP_Text synchronizedTMP;
    /// <summary>
    /// Handle of the pending rebuild so that only one runs and a new phrase can cancel it.
    /// </summary>
    Coroutine staticTextRebuildRoutine;

   private void Awake()
   {
       CacheTextComponents();
   }

    /// <summary>
    /// Seeding the last-seen values here means Update reacts only to changes after startup.
    /// </summary>
    private void Start()
    {
        lastLanguage = VXRLTranslationHandler.SelectedLanguage;
        lastDatabaseLoaded = VXRLTranslationRuntimeData.IsLoaded;
        StartCoroutine(InitializeLocalization());
    }
    
    /// <summary>
    /// Waits until the database is loaded and a language is selected, then waits one more frame
    /// before localizing whatever phrase the synchronizer was configured with.
    /// </summary>
    private IEnumerator InitializeLocalization()
    {
        yield return new WaitUntil(() =>
            VXRLTranslationRuntimeData.IsLoaded &&
            !string.IsNullOrEmpty(VXRLTranslationHandler.SelectedLanguage));

        yield return null;

        if (textSynchronizer == null)
        {
            yield break;
        }

        // Every non-null input comes back as the same reference, so this only stops when the
        // synchronizer has no Timings.
        var configured = FindOriginalPhrase(textSynchronizer.Timings);
        if (configured == null)
        {
            yield break;
        }

        currentOriginalPhrase = configured;
        RefreshCurrentPhraseForLanguage();
    }

    /// <summary>
    /// Refreshes only once a phrase is known; because the last values are stored every frame, each
    /// change triggers a single refresh.
    /// </summary>
    private void Update()
    {
        bool databaseLoaded = VXRLTranslationRuntimeData.IsLoaded;
        string currentLanguage = VXRLTranslationHandler.SelectedLanguage ;

        bool languageChanged = !string.Equals(lastLanguage, currentLanguage, StringComparison.Ordinal);
        bool databaseBecameReady = databaseLoaded && !lastDatabaseLoaded;

        if ((languageChanged || databaseBecameReady) && currentOriginalPhrase != null)
        {
            RefreshCurrentPhraseForLanguage();
        }

        lastLanguage = currentLanguage;
        lastDatabaseLoaded = databaseLoaded;
    }  

    /// <summary>
    /// With three phrases and the tracker at 1, calls play [1] and then [2]; the third call hides
    /// the UI and returns without advancing.
    /// </summary>
    public void PlayAudio()
    {
        if (textSynchronizer == null)
        {
            return;
        }

        if (phraseAssets == null || phraseAssets.Length == 0)
        {

            return;
        }

        if (audioTracker >= phraseAssets.Length)
        {
            if (UI != null)
            {
                UI.SetActive(false);
            }

            return;
        }

        var currentPhrase = phraseAssets[audioTracker];
        if (currentPhrase != null)
        {
            PlayPhrase(currentPhrase);
        }

        audioTracker += 1;
    }

    /// <summary>
    /// Plays from the start: no position is kept and playback always begins.
    /// </summary>
    public void PlayPhrase(PhraseAsset phrase)
    {
        if (phrase == null || textSynchronizer == null)
        {
            return;
        }

        currentOriginalPhrase = phrase;
        bool useAnimatedEnglish = IsDefaultLanguageSelected();
        PrepareTextProcessorForLanguage(useAnimatedEnglish);

        var localizedPhrase = BuildPhraseForSelectedLanguage(phrase, out var createdRuntimeClone);
        SwapRuntimePhrase(localizedPhrase, createdRuntimeClone, false, true, 0f, useAnimatedEnglish);
    }

    void RefreshCurrentPhraseForLanguage()
    {
        if (textSynchronizer == null || currentOriginalPhrase == null)
        {
            return;
        }

        // Captures play state and time so a language switch resumes at the same point and leaves a
        // paused source paused.
        AudioSource source = textSynchronizer.Source;
        bool wasPlaying = source != null && source.isPlaying;
        float previousTime = source != null ? source.time : 0f;

        bool useAnimatedEnglish = IsDefaultLanguageSelected();
        PrepareTextProcessorForLanguage(useAnimatedEnglish);

        var localizedPhrase = BuildPhraseForSelectedLanguage(currentOriginalPhrase, out var createdRuntimeClone);
        SwapRuntimePhrase(localizedPhrase, createdRuntimeClone, true, wasPlaying, previousTime, useAnimatedEnglish);
    }

    /// <summary>
    /// The order matters: the new phrase is installed before the old clone is destroyed, so the
    /// synchronizer never holds a destroyed asset.
    /// </summary>
    void SwapRuntimePhrase(PhraseAsset nextPhrase, bool nextIsRuntimeClone, bool preservePlaybackPosition,
                           bool shouldPlay, float previousTime = 0f, bool useAnimatedEnglish = true)
    {
        if (nextPhrase == null || textSynchronizer == null)
        {
            return;
        }

        var previousRuntimePhrase = currentRuntimePhrase;
        textSynchronizer.Timings = nextPhrase;

        if (textSynchronizer.Source != null)
        {
            // The clip always comes from the authored phrase; a clone copies that same clip.
            textSynchronizer.Source.clip = currentOriginalPhrase != null
                ? currentOriginalPhrase.Clip
                : nextPhrase.Clip;
        }

        currentRuntimePhrase = nextIsRuntimeClone ? nextPhrase : null;

        if (preservePlaybackPosition && textSynchronizer.Source != null && textSynchronizer.Source.clip != null)
        {
            // Keeps the seek just inside the clip; for a 10 s clip and previousTime 12 the time
            // becomes 9.999, and a negative time becomes 0.
            float maxTime = Mathf.Max(0f, textSynchronizer.Source.clip.length - 0.001f);
            textSynchronizer.Source.time = Mathf.Clamp(previousTime, 0f, maxTime);
        }

        if (shouldPlay)
        {
            textSynchronizer.Play(true);
        }

        // Non-default languages run without the text processor, so the TMP mesh has to be rebuilt
        // after the synchronizer applies the new text.
        if (!useAnimatedEnglish)
        {
            QueueStaticTextRebuild();
        }

        // The inequality check avoids destroying the phrase that was just installed when the same
        // clone is passed in again.
        if (previousRuntimePhrase != null && previousRuntimePhrase != nextPhrase)
        {
            Destroy(previousRuntimePhrase);
        }
    }

    /// <summary>
    /// A missing database or an empty language counts as default, so text falls back to the
    /// authored phrase.
    /// </summary>
    bool IsDefaultLanguageSelected()
    {
        var database = VXRLTranslationRuntimeData.Database;
        if (database == null)
        {
            return true;
        }

        string selectedLanguage = VXRLTranslationHandler.SelectedLanguage;
        if (string.IsNullOrEmpty(selectedLanguage))
        {
            return true;
        }

        return database.IsDefaultLanguageId(selectedLanguage);
    }

    /// <summary>
    /// Called again before each use, so a text object assigned later is still found; it prefers
    /// GameObjectWithTextComponent and falls back to the TextComponent's own GameObject and cast.
    /// </summary>
    void CacheTextComponents()
    {
        if (textSynchronizer == null)
        {
            return;
        }

        var targetObject = textSynchronizer.GameObjectWithTextComponent;
        if (targetObject == null && textSynchronizer.TextComponent != null)
        {
            targetObject = textSynchronizer.TextComponent.gameObject;
        }

        if (targetObject == null)
        {
            return;
        }

        textMeshProcessor = targetObject.GetComponent<TextMeshProcessorTMP>();
        synchronizedTMP = targetObject.GetComponent<TMP_Text>();

        if (synchronizedTMP == null)
        {
            synchronizedTMP = textSynchronizer.TextComponent as TMP_Text;
        }
    }

    /// <summary>
    /// Any pending rebuild is cancelled first. Re-enabling the processor for the default language
    /// is preceded by a full mesh rebuild; other languages switch the processor off.
    /// </summary>
    void PrepareTextProcessorForLanguage(bool useAnimatedEnglish)
    {
        CacheTextComponents();

        if (staticTextRebuildRoutine != null)
        {
            StopCoroutine(staticTextRebuildRoutine);
            staticTextRebuildRoutine = null;
        }

        if (textMeshProcessor == null)
        {
            return;
        }

        if (useAnimatedEnglish)
        {
            if (!textMeshProcessor.enabled)
            {
                ForceStaticTMPRebuild();
                textMeshProcessor.enabled = true;
            }
        }
        else
        {
            textMeshProcessor.enabled = false;
        }
    }

    /// <summary>
    /// Coroutines cannot start on an inactive component, so no rebuild is queued then; a pending
    /// rebuild is restarted rather than run twice.
    /// </summary>
    void QueueStaticTextRebuild()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (staticTextRebuildRoutine != null)
        {
            StopCoroutine(staticTextRebuildRoutine);
        }

        staticTextRebuildRoutine = StartCoroutine(RebuildStaticTextRoutine());
    }

    IEnumerator RebuildStaticTextRoutine()
    {
        // Give the synchronizer one tick to apply the new phrase/clip state,
        // then rebuild once more after layout.
        yield return null;
        ForceStaticTMPRebuild();

        yield return new WaitForEndOfFrame();
        ForceStaticTMPRebuild();

        // Clearing the handle marks that no rebuild is pending.
        staticTextRebuildRoutine = null;
    }

    void ForceStaticTMPRebuild()
    {
        CacheTextComponents();
        if (synchronizedTMP == null)
        {
            return;
        }

        // Alpha is forced to 1 both before and after the mesh rebuild, around the dirty flags,
        // canvas update and mesh update.
        synchronizedTMP.canvasRenderer.SetAlpha(1f);
        synchronizedTMP.havePropertiesChanged = true;
        synchronizedTMP.SetLayoutDirty();
        synchronizedTMP.SetVerticesDirty();
        Canvas.ForceUpdateCanvases();
        synchronizedTMP.ForceMeshUpdate(true, true);
        synchronizedTMP.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
        synchronizedTMP.canvasRenderer.SetAlpha(1f);
    }

    /// <summary>
    /// Returns the authored phrase, with createdRuntimeClone false, for the default language, a
    /// phrase without an entry, or an unloaded database. Otherwise it builds a clone whose timings
    /// carry translated text and whose Text joins them with spaces: "Hello" and "world" translated
    /// to "Hola" and "mundo" give "Hola mundo". If any timing cannot be cloned or written, the
    /// partial clone is destroyed and the authored phrase returned.
    /// </summary>
    PhraseAsset BuildPhraseForSelectedLanguage(PhraseAsset original, out bool createdRuntimeClone)
    {
        createdRuntimeClone = false;
        if (original == null)
        {
            return null;
        }

        if (IsDefaultLanguageSelected())
        {
            return original;
        }

        var localization = FindLocalizationEntry(original);
        if (localization == null || !VXRLTranslationRuntimeData.IsLoaded)
        {
            return original;
        }

        var runtimePhrase = ScriptableObject.CreateInstance<PhraseAsset>();
        runtimePhrase.name = $"{original.name} (Runtime Localized)";
        // DontSave keeps the runtime clone out of saved scenes and assets.
        runtimePhrase.hideFlags = HideFlags.DontSave;
        runtimePhrase.Clip = original.Clip;

        if (original.Timings != null && original.Timings.Count > 0)
        {
            runtimePhrase.Timings = new List<Timing>(original.Timings.Count);
            StringBuilder fullText = new StringBuilder();

            for (int i = 0; i < original.Timings.Count; i++)
            {
                var sourceTiming = original.Timings[i];
                if (sourceTiming == null)
                {
                    // Null timings are dropped, so clone indices can shift, but localization
                    // lookups below still use the authored index i.
                    continue;
                }

                var runtimeTiming = CloneTiming(sourceTiming);
                if (runtimeTiming == null)
                {
                    Debug.LogWarning($"[Phrase Localization] Could not clone Timing {i} on '{original.name}'. Falling back to English.", this);
                    Destroy(runtimePhrase);
                    return original;
                }

                string sourceText = sourceTiming.Text ?? string.Empty;
                var timingLocalization = FindTimingLocalization(localization, i);
                string key = timingLocalization?.key;
                // A stored source text takes precedence over the timing's current text as the
                // fallback.
                string sourceForTranslation = timingLocalization?.sourceText ?? sourceText;
                string translatedText = ResolveTranslation(key, sourceForTranslation);

                if (!SetTimingText(runtimeTiming, translatedText))
                {
                    Debug.LogWarning($"[Phrase Localization] Could not set Timing.Text for Timing {i} on '{original.name}'. Falling back to English.", this);
                    Destroy(runtimePhrase);
                    return original;
                }

                runtimePhrase.Timings.Add(runtimeTiming);

                // Adds a separator only between entries, so the joined text has no leading space.
                if (fullText.Length > 0)
                {
                    fullText.Append(' ');
                }

                fullText.Append(translatedText);
            }

            runtimePhrase.Text = fullText.ToString();
        }
        else
        {
            runtimePhrase.Timings = new List<Timing>();
            // A phrase without timings is translated as one block using the entry's full-text key.
            runtimePhrase.Text = ResolveTranslation(localization.fullTextKey, localization.fullTextSource ?? original.Text ?? string.Empty);
        }

        createdRuntimeClone = true;
        return runtimePhrase;
    }

    /// <summary>
    /// Returns the first entry whose phrase is this exact reference; later duplicates are ignored.
    /// </summary>
    PhraseLocalizationEntry FindLocalizationEntry(PhraseAsset phrase)
    {
        if (phrase == null || localizationEntries == null)
        {
            return null;
        }

        foreach (var entry in localizationEntries)
        {
            if (entry != null && entry.phrase == phrase)
            {
                return entry;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first entry with the matching index; later duplicates are ignored.
    /// </summary>
    static TimingLocalizationEntry FindTimingLocalization(PhraseLocalizationEntry phrase, int timingIndex)
    {
        if (phrase?.timings == null)
        {
            return null;
        }

        foreach (var timing in phrase.timings)
        {
            if (timing != null && timing.timingIndex == timingIndex)
            {
                return timing;
            }
        }

        return null;
    }

    /// <summary>
    /// A blank key returns the fallback without asking the handler; a null fallback becomes an
    /// empty string.
    /// </summary>
    static string ResolveTranslation(string key, string fallbackText)
    {
        if (fallbackText == null)
        {
            fallbackText = string.Empty;
        }

        if (string.IsNullOrWhiteSpace(key))
        {
            return fallbackText;
        }

        var tr = new VXRLTranslation(key) { FallbackText = fallbackText };
        return VXRLTranslationHandler.Translate(tr);
    }

    /// <summary>
    /// Returns the serialized phrase asset matching the given phrase, or the
    /// phrase itself when no serialized slot or localization entry matches.
    /// </summary>
    PhraseAsset FindOriginalPhrase(PhraseAsset phrase)
    {
        if (phrase == null)
        {
            return null;
        }

        if (phraseAssets != null)
        {
            foreach (var asset in phraseAssets)
            {
                if (asset == phrase)
                {
                    return asset;
                }
            }
        }

        if (localizationEntries != null)
        {
            foreach (var entry in localizationEntries)
            {
                if (entry?.phrase == phrase)
                {
                    return entry.phrase;
                }
            }
        }

        // Each branch returns a reference equal to the argument, so the result differs from the
        // input only for null.
        return phrase;
    }

    /// <summary>
    /// Clone a Timing via JSON round-trip so the runtime phrase owns independent
    /// timing metadata (Text, boundaries, effect settings, etc.).
    /// </summary>
    static Timing CloneTiming(Timing source)
    {
        if (source == null)
        {
            return null;
        }

        try
        {
            string json = JsonUtility.ToJson(source);
            var clone = JsonUtility.FromJson<Timing>(json);
            if (clone != null)
            {
                return clone;
            }
        }
        catch
        {
        }

        // If JSON fails or yields null, a shallow copy is made by reflection; reference-type
        // fields are then shared with the source.
        try
        {
            var memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return memberwiseClone?.Invoke(source, null) as Timing;
        }
        catch
        {
            // A null here makes BuildPhraseForSelectedLanguage fall back to the authored phrase.
            return null;
        }
    }

    /// <summary>
    /// Tries a string field named Text or text, then a writable string property with either name;
    /// null values are written as empty strings. False makes the caller abandon localization for
    /// the phrase.
    /// </summary>
    static bool SetTimingText(Timing timing, string value)
    {
        if (timing == null)
        {
            return false;
        }

        var type = timing.GetType();

        var textField = type.GetField("Text", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? type.GetField("text", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (textField != null && textField.FieldType == typeof(string))
        {
            textField.SetValue(timing, value ?? string.Empty);
            return true;
        }

        var textProp = type.GetProperty("Text", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                       ?? type.GetProperty("text", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (textProp != null && textProp.CanWrite && textProp.PropertyType == typeof(string))
        {
            textProp.SetValue(timing, value ?? string.Empty);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only the clone this component owns is destroyed; authored phrase assets are left alone.
    /// </summary>
    private void OnDestroy()
    {
        if (staticTextRebuildRoutine != null)
        {
            StopCoroutine(staticTextRebuildRoutine);
            staticTextRebuildRoutine = null;
        }

        if (currentRuntimePhrase != null)
        {
            Destroy(currentRuntimePhrase);
            currentRuntimePhrase = null;
        }
    }
}
