/*
 * Shows one entry in the language list. Initialize stores the parent selector and the language id,
 * shows the language name (or the id when the name is blank) through the right-to-left aware text
 * helper, and makes a click ask the selector to select that id; SetSelected only toggles the
 * border.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VXRLMenuLanguageButton : MonoBehaviour
{
    [SerializeField] private TMP_Text langText;
    [SerializeField] private GameObject border;
    [SerializeField] private Button button;

    private VXRLMenuLanguageSelector selector;
    private string languageId;

    public string LanguageId => languageId;

    public void Initialize(VXRLMenuLanguageSelector parentSelector, VXRLTranslationDatabase.LanguageDefinition language)
    {
        selector = parentSelector;
        // A null language leaves the id null, and a click then passes null on to the selector.
        languageId = language != null ? language.id : null;

        if (langText)
        {
            string displayName = language == null || string.IsNullOrEmpty(language.name)
                ? languageId
                : language.name;
            VXRLTranslationRtl.ApplyToTmp(langText, displayName, langText.alignment, language, true);
        }

        if (button)
        {
            // Each Initialize call adds another listener; the selector calls it once per spawned
            // clone.
            button.onClick.AddListener(OnClick);
        }

        SetSelected(false);
    }

    public void SetSelected(bool selected)
    {
        if (border)
        {
            border.SetActive(selected);
        }
    }

    private void OnClick()
    {
        if (selector)
        {
            selector.SelectLanguage(languageId);
        }
    }
}
