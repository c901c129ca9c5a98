/*
 * Holds one slide's English title and body text plus an optional sprite, and builds localization
 * requests for them. Keys take the form info_slide_{localizationId}_{suffix}, so an id of "pump"
 * gives "info_slide_pump_title". Without an id the English text is used as plain text. Blank text
 * always yields an empty plain-text result.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Info Slide", menuName = "Info Slideshow/Info Slide")]
public class TextSlide : ScriptableObject
{
    [SerializeField, HideInInspector] private string localizationId = "";
    [TextArea(1, 5)]
    public string slide_title_text;
    [TextArea(3, 10)]
    public string slide_text;
    public Sprite sprite;

    public string LocalizationId => localizationId;

    public string GetTitleTranslationKey()
    {
        return BuildKey("title");
    }

    public string GetTextTranslationKey()
    {
        return BuildKey("text");
    }

    public VXRLTranslation GetTitleTranslation()
    {
        return BuildTranslation(GetTitleTranslationKey(), slide_title_text);
    }

    public VXRLTranslation GetTextTranslation()
    {
        return BuildTranslation(GetTextTranslationKey(), slide_text);
    }

    /// <summary>
    /// A title that is only whitespace counts as no title.
    /// </summary>
    public bool HasTitle => !string.IsNullOrWhiteSpace(slide_title_text);

    private string BuildKey(string suffix)
    {
        if (string.IsNullOrEmpty(localizationId) || string.IsNullOrEmpty(suffix))
        {
            return string.Empty;
        }

        return $"info_slide_{localizationId}_{suffix}";
    }

    private static VXRLTranslation BuildTranslation(string key, string english)
    {
        english ??= string.Empty;
        if (string.IsNullOrWhiteSpace(english))
        {
            return VXRLTranslation.AsPlainText(string.Empty);
        }

        if (string.IsNullOrEmpty(key))
        {
            return VXRLTranslation.AsPlainText(english);
        }

        // Looks up the key, with the English text as the fallback.
        return new VXRLTranslation(key).WithFallbackText(english);
    }
}
