using TMPro;
using UnityEngine;

/// <summary>
/// The home-visit tablet's report page: the checklist of reportable findings, grouped by subject.
/// A case switch fills every group with that case's entries; a submitted report is scored against
/// the findings in the house (HVRandomCase) and their answers are shown there.
/// </summary>
public class HVReportingPage : BaseTabletPage
{
    [SerializeField] private ReportableSubjectGroup[] subjectGroups;
    [SerializeField] private RectTransform contentRectTransform;
    [SerializeField] private GameObject searchKeyboard;

    [Header("Results")]
    [SerializeField] private HVRandomCase randomCase;
    [SerializeField] private GameObject resultsParent;
    [SerializeField] private TMP_Text positiveResultText;
    [SerializeField] private TMP_Text negativeResultText;
    [SerializeField] private TMP_Text incorrectResultText;

    private HVCaseType currentCase;

    public bool IsKeyboardOpen => searchKeyboard != null && searchKeyboard.activeInHierarchy;

    public override void HandlePageEvent(BaseTabletEvent incomingPageEvent)
    {
        base.HandlePageEvent(incomingPageEvent);

        if (incomingPageEvent is HVCaseSwitchEvent evt)
        {
            SwitchCase(evt.newCaseType);
        }
        else if (incomingPageEvent is TabletSubmitReportEvent)
        {
            SubmitReport();
        }
    }

    private void SwitchCase(HVCaseType caseType)
    {
        if (caseType == HVCaseType.Neither) return;
        currentCase = caseType;

        foreach (ReportableSubjectGroup group in subjectGroups)
        {
            // A group left empty by the previous case hid itself; it gets another chance.
            group.gameObject.SetActive(true);
            group.InitializeReportableEntries(contentRectTransform, caseType);
        }

        if (resultsParent != null) resultsParent.SetActive(false);
    }

    /// <summary>
    /// A finding counts as found when it is reported and correct; a reported entry that is not
    /// correct counts against the report.
    /// </summary>
    private void SubmitReport()
    {
        if (currentCase == HVCaseType.Neither) return;

        int positiveFound = 0, negativeFound = 0, incorrect = 0;
        foreach (ReportableSubjectGroup group in subjectGroups)
        {
            if (group.currentEntryData == null) continue;
            foreach (ReportableEntrySO entry in group.currentEntryData)
            {
                if (!entry.isReported) continue;
                if (!entry.isCorrect) incorrect++;
                else if (entry.isPositiveElement) positiveFound++;
                else negativeFound++;
            }
        }

        bool adult = currentCase == HVCaseType.Adult;
        int positiveTotal = randomCase == null ? 0 : adult ? randomCase.adultPositiveElementTotal : randomCase.childPositiveElementTotal;
        int negativeTotal = randomCase == null ? 0 : adult ? randomCase.adultNegativeElementTotal : randomCase.childNegativeElementTotal;

        if (positiveResultText != null) positiveResultText.text = $"{positiveFound}/{positiveTotal}";
        if (negativeResultText != null) negativeResultText.text = $"{negativeFound}/{negativeTotal}";
        if (incorrectResultText != null) incorrectResultText.text = incorrect.ToString();
        if (resultsParent != null) resultsParent.SetActive(true);

        if (randomCase != null) randomCase.SetAllReportableObjectsToAfterReport();
    }
}
