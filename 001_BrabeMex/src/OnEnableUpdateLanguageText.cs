/*
 * Sets a text component to one of five per-language strings each time the object is enabled, so
 * the text follows a language chosen while it was hidden.
 */
using UnityEngine;
using TMPro;

public class OnEnableUpdateLanguageText : MonoBehaviour
{
    [Header("Text")]
    [Multiline]
    public string enText;
    [Multiline]
    public string arText;
    [Multiline]
    public string deText;
    [Multiline]
    public string esText;
    [Multiline]
    public string frText;

    [Header("Component")]
    public TextMeshProUGUI textComp;

    private void OnEnable()
    {
        switch (MenuManager_FieldTripsVTT.Instance.Language)
        {
            case "English":
                textComp.text = enText;
                break;
            case "Arabic":
                textComp.text = arText;
                break;
            case "German":
                textComp.text = deText;
                break;
            case "Spanish":
                textComp.text = esText;
                break;
            case "French":
                textComp.text = frText;
                break;
            // Any language name not listed falls back to the English text.
            default:
                textComp.text = enText;
                break;
        }
    }
}
