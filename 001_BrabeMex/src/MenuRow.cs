/*
 * Shows a row heading in the current menu language, with the text looked up by subject code,
 * keeping the Arabic text component visible for Arabic and the other component for every other
 * language.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MenuRow : MonoBehaviour
{
    [SerializeField] public Transform horizontalGroup;
    [SerializeField] public TextMeshProUGUI rowTitle;
    [SerializeField] public TextMeshProUGUI rowTitleArabic;
    [SerializeField] public HorizontalMover mover;
    [SerializeField] public int subjectCode;

    public void UpdateTitleLanguage()
    {
        // Only the exact string "Arabic" selects the Arabic component.
        if (MenuManager_FieldTripsVTT.Instance.Language == "Arabic")
        {
            rowTitleArabic.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageRowTitle(subjectCode);
            rowTitleArabic.gameObject.SetActive(true);
            rowTitle.gameObject.SetActive(false);
        }
        else
        {
            rowTitle.text = MenuManager_FieldTripsVTT.Instance.GetCurrentLanguageRowTitle(subjectCode);
            rowTitle.gameObject.SetActive(true);
            rowTitleArabic.gameObject.SetActive(false);
        }
    }
}
