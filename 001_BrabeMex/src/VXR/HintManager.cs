/*
 * Keeps an index into parallel arrays of hints, translation keys and lab report entries. Every
 * change of index, whether a step forward through UpdateHint() or a jump through GoToHint or
 * UpdateHint(int), shows the matching text and logs the matching entry. Start jumps to index 0.
 */
using UnityEngine;
using TMPro;
using VXR;

namespace VXR{
public class HintManager : MonoBehaviour
{
    [SerializeField] private string[] hints;
    [SerializeField] private string[] hintTranslationKeys; // If totally empty, hints will be used.
    [SerializeField] private int currentHint;
    [SerializeField] private TextMeshPro hintTextBox;
    [SerializeField] private string[] LabReportEntries;

    void Start()
    {
       UpdateHintInternal(goTo: 0);
    }

    public void UpdateHint() => UpdateHintInternal();

    public void UpdateHint(int hintIndex) => GoToHint(hintIndex);

    public void GoToHint(int hintIndex) => UpdateHintInternal(goTo: hintIndex);


    private void UpdateHintInternal(int? goTo = null)
    {
        if (goTo != null)
        {
            currentHint = goTo.Value;
        }
        else
        {
            // There is no upper bound; past the end of the arrays, the text stays unchanged and
            // nothing is logged.
            currentHint += 1;
        }

        SetTheText(currentHint);
        SendLabReportEntry(currentHint);
    }

    private void SetTheText(int currentHint)
    {
        // A translation key takes priority when one exists at this index; a null array makes the
        // comparison false. With 3 keys and 5 hints, index 4 shows hints[4], and index 5 changes
        // nothing.
        if(hintTranslationKeys?.Length > currentHint)
        {
            VXRLTranslationHandler.Translate(hintTextBox, hintTranslationKeys[currentHint]);
        }
        else if (hints?.Length > currentHint)
        {
            hintTextBox.text = hints[currentHint];
        }
    }

    public void SendLabReportEntry(int currentHint)
    {
        // Indices without a matching entry log nothing.
        if (LabReportEntries?.Length > currentHint)
        {
            LabReport.Instance.AddWithTimeStamp(LabReportEntries[currentHint]);
        }
    }
}
}
