using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VXRLTranslateOnEvent : MonoBehaviour
{
    private const int MaxEquivalenceDepth = 8;

    [SerializeField] protected bool translateOnEnable = true;

    public TmpTranslationPair[] tmpTranslations = Array.Empty<TmpTranslationPair>();
    [SerializeField] protected TextTranslationPair[] textTranslations = Array.Empty<TextTranslationPair>();

    [SerializeField] [HideInInspector] protected LegacyTmpPair[] tmpPairs = Array.Empty<LegacyTmpPair>();
    [SerializeField] [HideInInspector] protected LegacyTextPair[] textPairs = Array.Empty<LegacyTextPair>();
    [SerializeField] [HideInInspector] protected bool ignoreEnglish;
    
    
    public bool HasLegacyData => HasArrayData(tmpPairs) || HasArrayData(textPairs);

    public void SetUpForCreatorToolkit(TMP_Text tmp, Text unityText, VXRLTranslation translation)
    {
        if (tmp != null)
        {
            tmpTranslations = new[]
            {
                new TmpTranslationPair
                {
                    text = tmp,
                    translation = translation
                }
            };
            return;
        }

        if (unityText != null)
        {
            textTranslations = new[]
            {
                new TextTranslationPair
                {
                    text = unityText,
                    translation = translation
                }
            };
        }
    }

    protected virtual void OnEnable()
    {
        if (translateOnEnable)
            Translate();
    }

    public void SetTranslationKey(string key)
    {
        if (tmpTranslations.Length == 0)
            return;

        Debug.LogError("Key is " + key);
        tmpTranslations[0].translation.Key = key;

        Translate();
    }

    public virtual void Translate()
    {
        EnsureLegacyConverted();

        if (tmpTranslations != null)
        {
            foreach (var item in tmpTranslations)
            {
                if (item.text == null || HasNothingToTranslate(item.translation))
                    continue;

                VXRLTranslationHandler.Translate(item.text, item.translation);
            }
        }

        if (textTranslations != null)
        {
            foreach (var item in textTranslations)
            {
                if (item.text == null || HasNothingToTranslate(item.translation))
                    continue;

                VXRLTranslationHandler.Translate(item.text, item.translation);
            }
        }
    }



    public void ClearLegacyData()
    {
        if (!HasLegacyData)
            return;

        RecordLegacyMigrationUndo();

        tmpPairs = Array.Empty<LegacyTmpPair>();
        textPairs = Array.Empty<LegacyTextPair>();

        MarkConvertedDirty();
    }


    public void EnsureLegacyConverted()
    {
        if (ConvertLegacyInPlace())
            MarkConvertedDirty();
    }

    private bool ConvertLegacyInPlace()
    {
        bool changed = false;

        changed |= ConvertOrClearTmpPairs();
        changed |= ConvertOrClearTextPairs();

        return changed;
    }

    private bool ConvertOrClearTmpPairs()
    {
        if (!HasArrayData(tmpPairs))
            return false;

        var converted = ConvertLegacyTmpPairs(tmpPairs);

        if (!HasArrayData(tmpTranslations))
        {
            RecordLegacyMigrationUndo();
            tmpTranslations = converted;
            tmpPairs = Array.Empty<LegacyTmpPair>();
            return true;
        }

        // Safe cleanup when modern data already exists and matches legacy.
        if (TmpPairsEquivalent(tmpTranslations, converted))
        {
            RecordLegacyMigrationUndo();
            tmpPairs = Array.Empty<LegacyTmpPair>();
            return true;
        }

        return false;
    }

    private bool ConvertOrClearTextPairs()
    {
        if (!HasArrayData(textPairs))
            return false;

        var converted = ConvertLegacyTextPairs(textPairs);

        if (!HasArrayData(textTranslations))
        {
            RecordLegacyMigrationUndo();
            textTranslations = converted;
            textPairs = Array.Empty<LegacyTextPair>();
            return true;
        }

        // Safe cleanup when modern data already exists and matches legacy.
        if (TextPairsEquivalent(textTranslations, converted))
        {
            RecordLegacyMigrationUndo();
            textPairs = Array.Empty<LegacyTextPair>();
            return true;
        }

        return false;
    }

    private TmpTranslationPair[] ConvertLegacyTmpPairs(LegacyTmpPair[] legacy)
    {
        var converted = new TmpTranslationPair[legacy.Length];
        for (int i = 0; i < legacy.Length; i++)
        {
            var item = legacy[i];
            converted[i] = new TmpTranslationPair
            {
                text = item.text,
                translation = ConvertLegacyTranslation(
                    item.key,
                    item.prefix,
                    item.suffix,
                    item.parameters,
                    item.paramsAreKeys,
                    item.affixesAreKeys
                )
            };
        }

        return converted;
    }

    private TextTranslationPair[] ConvertLegacyTextPairs(LegacyTextPair[] legacy)
    {
        var converted = new TextTranslationPair[legacy.Length];
        for (int i = 0; i < legacy.Length; i++)
        {
            var item = legacy[i];
            converted[i] = new TextTranslationPair
            {
                text = item.text,
                translation = ConvertLegacyTranslation(
                    item.key,
                    item.prefix,
                    item.suffix,
                    item.parameters,
                    item.paramsAreKeys,
                    item.affixesAreKeys
                )
            };
        }

        return converted;
    }

    private VXRLTranslation ConvertLegacyTranslation(
        string key,
        Flaggable<string> prefix,
        Flaggable<string> suffix,
        OldParam[] parameters,
        bool paramsAreKeys,
        bool affixesAreKeys)
    {
        return new VXRLTranslation(
            VXRLTranslationDatabase.SanitizeKey(key))
        {
            IgnoreEnglish = ignoreEnglish,
            Prefix = ConvertLegacyAffix(prefix, affixesAreKeys),
            Suffix = ConvertLegacyAffix(suffix, affixesAreKeys),
            Parameters = ConvertLegacyParameters(parameters, paramsAreKeys)
        };
    }

    private static VXRLTranslation ConvertLegacyAffix(Flaggable<string> affix, bool affixesAreKeys)
    {
        if (!affix.flag || string.IsNullOrEmpty(affix.value))
            return null;

        if (!affixesAreKeys)
            return VXRLTranslation.AsPlainText(affix.value);

        var key = VXRLTranslationDatabase.SanitizeKey(affix.value);
        return string.IsNullOrEmpty(key)
            ? null
            : new VXRLTranslation(key);
    }

    private static VXRLTranslation[] ConvertLegacyParameters(OldParam[] parameters, bool paramsAreKeys)
    {
        if (parameters == null || parameters.Length == 0)
            return null;

        var converted = new VXRLTranslation[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            var value = parameters[i].value;
            converted[i] = paramsAreKeys
                ? new VXRLTranslation(VXRLTranslationDatabase.SanitizeKey(value))
                : VXRLTranslation.AsPlainText(value);
        }

        return converted;
    }

    private static bool TmpPairsEquivalent(TmpTranslationPair[] modern, TmpTranslationPair[] converted)
    {
        if (modern.Length != converted.Length)
            return false;

        for (int i = 0; i < modern.Length; i++)
        {
            if (modern[i].text != converted[i].text)
                return false;

            if (!TranslationsEquivalent(modern[i].translation, converted[i].translation, 0))
                return false;
        }

        return true;
    }

    private static bool TextPairsEquivalent(TextTranslationPair[] modern, TextTranslationPair[] converted)
    {
        if (modern.Length != converted.Length)
            return false;

        for (int i = 0; i < modern.Length; i++)
        {
            if (modern[i].text != converted[i].text)
                return false;

            if (!TranslationsEquivalent(modern[i].translation, converted[i].translation, 0))
                return false;
        }

        return true;
    }

    private static bool TranslationsEquivalent(VXRLTranslation a, VXRLTranslation b, int depth)
    {
        // Guard runaway recursion if Prefix/Suffix/Parameters ever form a cycle.
        if (depth > MaxEquivalenceDepth)
            return true;

        if (ReferenceEquals(a, b)) return true;
        if (a == null || b == null) return false;

        if (a.Mode != b.Mode ||
            a.IgnoreEnglish != b.IgnoreEnglish ||
            a.IgnoreRtlAlignment != b.IgnoreRtlAlignment ||
            a.TextCase != b.TextCase ||
            !StringsEquivalent(a.Key, b.Key) ||
            !StringsEquivalent(a.Format, b.Format) ||
            !StringsEquivalent(a.ParamStackDelimiter, b.ParamStackDelimiter) ||
            !StringsEquivalent(a.FallbackText, b.FallbackText) ||
            !TranslationsEquivalent(a.Prefix, b.Prefix, depth + 1) ||
            !TranslationsEquivalent(a.Suffix, b.Suffix, depth + 1) ||
            !HardcodedTextsEquivalent(a.HardcodedTexts, b.HardcodedTexts))
        {
            return false;
        }

        return TranslationArraysEquivalent(a.Parameters, b.Parameters, depth + 1);
    }

    private static bool HardcodedTextsEquivalent(
        VXRLTranslationDatabase.LanguageString[] a,
        VXRLTranslationDatabase.LanguageString[] b)
    {
        int leftLength = a != null ? a.Length : 0;
        int rightLength = b != null ? b.Length : 0;
        if (leftLength != rightLength)
            return false;

        for (int i = 0; i < leftLength; i++)
        {
            if (!StringsEquivalent(a[i]?.language, b[i]?.language))
                return false;

            if (!StringsEquivalent(a[i]?.text, b[i]?.text))
                return false;
        }

        return true;
    }

    private static bool TranslationArraysEquivalent(VXRLTranslation[] a, VXRLTranslation[] b, int depth)
    {
        int leftLength = a != null ? a.Length : 0;
        int rightLength = b != null ? b.Length : 0;
        if (leftLength != rightLength)
            return false;

        for (int i = 0; i < leftLength; i++)
        {
            if (!TranslationsEquivalent(a[i], b[i], depth))
                return false;
        }

        return true;
    }

    private static bool StringsEquivalent(string a, string b)
    {
        return string.Equals(
            a ?? string.Empty,
            b ?? string.Empty,
            StringComparison.Ordinal
        );
    }

    
    
    private static bool HasArrayData<T>(T[] array)
    {
        return array != null && array.Length > 0;
    }
    
    protected static bool HasNothingToTranslate(VXRLTranslation translation)
    {
        return translation == null ||
               (string.IsNullOrEmpty(translation.Key) &&
                string.IsNullOrEmpty(translation.Format) &&
                string.IsNullOrEmpty(translation.FallbackText) &&
                !translation.HasHardcodedTexts);
    }
    
    private void RecordLegacyMigrationUndo()
    {
#if UNITY_EDITOR
        UnityEditor.Undo.RecordObject(this, "Convert Legacy Translation Data");
#endif
    }

    private void MarkConvertedDirty()
    {
#if UNITY_EDITOR
        if (!Application.isPlaying)
        {
            UnityEditor.EditorUtility.SetDirty(this);
            UnityEditor.SceneManagement.EditorSceneManager.MarkSceneDirty(gameObject.scene);
        }
#endif
    }

    
    
    
    
    
    
    
    [Serializable]
    public struct LegacyTextPair
    {
        public Text text;
        public string key;
        public Flaggable<string> prefix;
        public Flaggable<string> suffix;
        public OldParam[] parameters;
        public bool paramsAreKeys;
        public bool affixesAreKeys;
    }

    [Serializable]
    public struct LegacyTmpPair
    {
        public TMP_Text text;
        public string key;
        public Flaggable<string> prefix;
        public Flaggable<string> suffix;
        public OldParam[] parameters;
        public bool paramsAreKeys;
        public bool affixesAreKeys;
    }

    [Serializable]
    public struct OldParam
    {
        public string value;
    }

    [Serializable]
    public struct TextTranslationPair
    {
        public Text text;
        public VXRLTranslation translation;
    }

    [Serializable]
    public struct TmpTranslationPair
    {
        public TMP_Text text;
        public VXRLTranslation translation;
    }
}
