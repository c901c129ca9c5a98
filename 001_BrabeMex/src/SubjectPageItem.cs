/*
 * A subject entry in a filter list that keeps its key/name pair and a categorization tag set by
 * callers, and shows the translated subject name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SubjectPageItem : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private TextMeshProUGUI displayName;
    [SerializeField] private Button button; public Button GetButton { get { return button; }}

    private (string keyOrID, string name) subjectInfo; public (string keyOrID, string name) GetSubjectInfo { get {  return subjectInfo; } }

    public enum Categorization
    {
        Hidden,
        CategoricalSubject,
        DetailedSubject,
        BothSubjects,
        ModuleType,
        Availablility,
        AllOfTheAbove
    }

    public Categorization GetCategorization { get; private set; }
    public void SetCategorization(Categorization toSet)
    {
        GetCategorization = toSet;
    }

    public void SetName((string key, string name) subjectInfo)
    {
        this.subjectInfo = subjectInfo;

        // The key becomes a translation key. For "internal_org" the name is passed into the
        // translated text as a parameter; for any other key it is only the fallback when no
        // translation exists.
        VXRLTranslation translation = new VXRLTranslation("vxrl_subject_" + subjectInfo.key);
        if (subjectInfo.key == "internal_org")
            translation = translation.WithParameters(subjectInfo.name);
        else
            translation = translation.WithFallbackText(subjectInfo.name);

        VXRLTranslationHandler.TranslateImmediate(displayName, translation);

        // Setting the name also shows the entry.
        gameObject.SetActive(true);
    }

    public void DestroyItem() => Destroy(gameObject);

    /// <summary>
    /// Deselecting only makes the button clickable again and leaves the stored subject and
    /// categorization unchanged.
    /// </summary>
    public void DeSelect()
    {
        button.interactable = true;
    }
}
