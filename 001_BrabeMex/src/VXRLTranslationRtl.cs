/*
 * Turns logical strings into what TextMeshPro and legacy UI Text need to display right-to-left
 * scripts, and mirrors horizontal alignment for RTL languages. ApplyToTmp gives RTLTMPro
 * components the logical text plus shaping flags, while plain TMP and legacy Text receive strings
 * already shaped by ShapeForTmp or ShapeForUnityText. ApplyToTmpForDetectedScript skips the chosen
 * language and instead scans the text for Hebrew, Arabic or Farsi-only letters, reusing or
 * building a language definition to match. Both shaping methods share one static buffer, and each
 * result is copied out by ToString before the next call clears it.
 */
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Logical strings in DB; display strings are RTL-reshaped.</summary>
public static class VXRLTranslationRtl
{
    /// <summary>
    /// The low byte of a TextAlignmentOptions value holds its horizontal flags; the higher bits
    /// hold the vertical part.
    /// </summary>
    private const int HorizontalAlignmentMask = 0xFF;
    /// <summary>
    /// Shared by both shaping methods and cleared at the start of each call.
    /// </summary>
    private static readonly FastStringBuilder RtlBuffer = new FastStringBuilder(2048);

    public static bool IsRtl(VXRLTranslationDatabase.LanguageDefinition language) => language != null && language.isRTL;

    public static void ApplyToTmp(TMP_Text tmp, string logicalText, TextAlignmentOptions originalAlignment,
        VXRLTranslationDatabase.LanguageDefinition language, bool applyAlignment = true)
    {
        if (tmp == null)
            return;

        bool rtl = IsRtl(language);
        logicalText ??= string.Empty;

        if (tmp is RTLTextMeshPro rtlUgui)
        {
            // The property pattern is false for a null language, so no definition means no Farsi
            // shaping.
            rtlUgui.Farsi = language is { farsi: true };
            rtlUgui.PreserveNumbers = language != null && language.preserveNumbers;
            rtlUgui.FixTags = language != null && language.fixTags;
            // Only the UGUI variant has ForceFix set here; the 3D branch leaves it as it is.
            rtlUgui.ForceFix = rtl;
            rtlUgui.text = logicalText;
        }
        else if (tmp is RTLTextMeshPro3D rtl3d)
        {
            rtl3d.Farsi = language is { farsi: true };
            rtl3d.PreserveNumbers = language != null && language.preserveNumbers;
            rtl3d.FixTags = language != null && language.fixTags;
            rtl3d.text = logicalText;
        }
        else
        {
            // Plain TMP gets its own right-to-left flag plus text already shaped and reversed by
            // ShapeForTmp.
            tmp.isRightToLeftText = rtl;
            tmp.text = ShapeForTmp(logicalText, language);
        }

        if (applyAlignment)
            tmp.alignment = WithRtlHorizontal(originalAlignment, rtl);
    }

    public static void ApplyToUnityText(Text text, string logicalText, TextAnchor originalAlignment,
        VXRLTranslationDatabase.LanguageDefinition language, bool applyAlignment = true)
    {
        if (text == null)
            return;

        bool rtl = IsRtl(language);
        // Legacy Text has no RTL flag, so shaping is its only change; logicalText may be null here
        // and comes back as empty.
        text.text = ShapeForUnityText(logicalText, language);
        if (applyAlignment)
            text.alignment = WithRtlAnchor(originalAlignment, rtl);
    }

    public static void ApplyToTmpForDetectedScript(TMP_Text tmp, string logicalText, TextAlignmentOptions originalAlignment,
        bool applyAlignment = true, string scriptSample = null)
    {
        // scriptSample lets detection inspect different text from what is displayed; an empty
        // sample falls back to the displayed text.
        var scriptText = string.IsNullOrEmpty(scriptSample) ? logicalText : scriptSample;
        var language = DefinitionForDetectedScript(scriptText);
        ApplyToTmp(tmp, logicalText, originalAlignment, language, applyAlignment);
    }

    /// <summary>True when the sample contains logical RTL script (Hebrew, Arabic, or Farsi letters).</summary>
    public static bool TextUsesRightToLeftScript(string text)
    {
        InspectScript(text, out bool hasHebrew, out bool hasArabic, out _);
        return hasHebrew || hasArabic;
    }

    /// <summary>Synthetic RTL definition for any TMP, independent of the global translation language.</summary>
    private static VXRLTranslationDatabase.LanguageDefinition DefinitionForDetectedScript(string text)
    {
        InspectScript(text, out bool hasHebrew, out bool hasArabic, out bool hasFarsiOnly);
        if (!hasHebrew && !hasArabic)
            return null;

        // Mixed Hebrew and Arabic letters choose "arabic"; only Hebrew without any Arabic chooses
        // "hebrew".
        var scriptId = hasHebrew && !hasArabic
            ? "hebrew"
            : "arabic";
        var baseLanguage = VXRLTranslationRuntimeData.GetLanguageDefinition(scriptId);
        // Farsi shaping is on if any Farsi-only letter was seen or the base definition already
        // enables it.
        bool useFarsiShaping = hasFarsiOnly || (baseLanguage != null && baseLanguage.farsi);
        // With no base definition, number preservation and tag fixing default to on.
        bool preserveNumbers = baseLanguage == null || baseLanguage.preserveNumbers;
        bool fixTags = baseLanguage == null || baseLanguage.fixTags;

        // A base definition that is RTL and already matches the Farsi setting is returned as is;
        // otherwise a new definition is built on every call.
        if (baseLanguage != null && baseLanguage.isRTL && baseLanguage.farsi == useFarsiShaping)
            return baseLanguage;

        return new VXRLTranslationDatabase.LanguageDefinition
        {
            id = baseLanguage?.id ?? scriptId,
            name = baseLanguage?.name ?? string.Empty,
            isRTL = true,
            farsi = useFarsiShaping,
            preserveNumbers = preserveNumbers,
            fixTags = fixTags
        };
    }

    private static void InspectScript(string text, out bool hasHebrew, out bool hasArabic, out bool hasFarsiOnlyLetters)
    {
        hasHebrew = false;
        hasArabic = false;
        hasFarsiOnlyLetters = false;

        if (string.IsNullOrEmpty(text))
            return;

        // Characters between '<' and '>' are skipped, so rich-text tag names are not scanned; an
        // unmatched '<' hides the rest of the text.
        bool insideTag = false;
        foreach (char character in text)
        {
            if (character == '<')
            {
                insideTag = true;
                continue;
            }

            if (character == '>')
            {
                insideTag = false;
                continue;
            }

            if (insideTag)
                continue;

            // Farsi-only letters are checked first and also count as Arabic, so they select the
            // Arabic script.
            if (IsFarsiOnlyLetter(character))
            {
                hasArabic = true;
                hasFarsiOnlyLetters = true;
                continue;
            }

            if (TextUtils.IsArabicCharacter(character))
            {
                hasArabic = true;
                continue;
            }

            if (TextUtils.IsHebrewCharacter(character))
                hasHebrew = true;
        }
    }

    private static bool IsFarsiOnlyLetter(char character)
    {
        return character == '\u067E'   // پ
            || character == '\u0686'   // چ
            || character == '\u0698'   // ژ
            || character == '\u06A9' || character == '\u06AF'; // ک / گ
    }

    /// <summary>RTL-shaped, visually reversed string for TMP_Text.text (core or RTLTMPro).</summary>
    public static string ShapeForTmp(string logicalText, VXRLTranslationDatabase.LanguageDefinition language)
    {
        if (string.IsNullOrEmpty(logicalText) || !IsRtl(language))
            return logicalText ?? string.Empty;

        RtlBuffer.Clear();
        RTLSupport.FixRTL(logicalText, RtlBuffer, language.farsi, language.fixTags, language.preserveNumbers);
        // Reversed into visual order for TMP; ShapeForUnityText returns the shaped text without
        // this step.
        RtlBuffer.Reverse();
        return RtlBuffer.ToString();
    }

    /// <summary>RTL-shaped string for legacy UnityEngine.UI.Text (no core RTL pipeline).</summary>
    public static string ShapeForUnityText(string logicalText, VXRLTranslationDatabase.LanguageDefinition language)
    {
        if (string.IsNullOrEmpty(logicalText) || !IsRtl(language))
            return logicalText ?? string.Empty;

        RtlBuffer.Clear();
        RTLSupport.FixRTL(logicalText, RtlBuffer, language.farsi, language.fixTags, language.preserveNumbers);
        return RtlBuffer.ToString();
    }

    public static TextAlignmentOptions WithRtlHorizontal(TextAlignmentOptions original, bool isRtl)
    {
        if (!isRtl)
            return original;

        // Example: TopLeft is 0x101, so horizontal is Left (0x1) and rest is 0x100; mirrored Right
        // (0x4) gives 0x104, which is TopRight.
        var horizontal = (HorizontalAlignmentOptions)((int)original & HorizontalAlignmentMask);
        int rest = (int)original & ~HorizontalAlignmentMask;
        HorizontalAlignmentOptions mirrored;
        switch (horizontal)
        {
            case HorizontalAlignmentOptions.Left: mirrored = HorizontalAlignmentOptions.Right; break;
            case HorizontalAlignmentOptions.Right: mirrored = HorizontalAlignmentOptions.Left; break;
            // Center, Justified, Flush and other horizontal values are kept unchanged.
            default: mirrored = horizontal; break;
        }

        return (TextAlignmentOptions)((int)mirrored | rest);
    }

    public static TextAnchor WithRtlAnchor(TextAnchor original, bool isRtl)
    {
        if (!isRtl)
            return original;

        // Center anchors have no mirror and fall through to default unchanged.
        switch (original)
        {
            case TextAnchor.UpperLeft:    return TextAnchor.UpperRight;
            case TextAnchor.UpperRight:   return TextAnchor.UpperLeft;
            case TextAnchor.MiddleLeft:   return TextAnchor.MiddleRight;
            case TextAnchor.MiddleRight:  return TextAnchor.MiddleLeft;
            case TextAnchor.LowerLeft:    return TextAnchor.LowerRight;
            case TextAnchor.LowerRight:   return TextAnchor.LowerLeft;
            default:                      return original;
        }
    }
}
