/*
 * Asset holding a part's English name, description and audio clip; it builds translations keyed by
 * its localization id, with the English text as fallback.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Part", menuName = "ScriptableObjects/PartInformation")]
public class PartInformation : ScriptableObject
{
    [SerializeField, HideInInspector]
    private string localizationId = string.Empty;

    public string LocalizationId => localizationId;
    public string Name;
    [TextArea(5, 10)]
    public string Description;
    public AudioClip clip;

    public string GetNameTranslationKey()
    {
        return BuildKey("name");
    }

    public string GetDescriptionTranslationKey()
    {
        return BuildKey("description");
    }

    public VXRLTranslation GetNameTranslation()
    {
        return BuildTranslation(GetNameTranslationKey(), Name);
    }

    public VXRLTranslation GetDescriptionTranslation()
    {
        return BuildTranslation(GetDescriptionTranslationKey(), Description);
    }

    /// <summary>
    /// Example: id lift with suffix name gives partinfo_lift_name; a missing id gives an empty key.
    /// </summary>
    private string BuildKey(string suffix)
    {
        if (string.IsNullOrEmpty(localizationId) || string.IsNullOrEmpty(suffix))
        {
            return string.Empty;
        }

        return $"partinfo_{localizationId}_{suffix}";
    }

    private static VXRLTranslation BuildTranslation(string key, string english)
    {
        english ??= string.Empty;

        // Without a key, or when the English text is blank, the text is shown as plain text
        // instead of being looked up; a null text becomes empty first.
        if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(english))
        {
            return VXRLTranslation.AsPlainText(english);
        }

        return new VXRLTranslation(key).WithFallbackText(english);
    }
}
