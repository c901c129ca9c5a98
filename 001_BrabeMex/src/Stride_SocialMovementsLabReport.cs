/*
 * Writes timestamped lab report lines for a chosen answer, taking the text from the answer's
 * TextMeshPro label. Example: an answer labelled "B" marked correct logs "Student answered
 * correctly. They chose answer: B".
 */
using UnityEngine;
using TMPro;

public class Stride_SocialMovementsLabReport : MonoBehaviour
{
    public void SendLabReportEntryCorrect(TextMeshProUGUI answer)
    {
        LabReport.Instance.AddWithTimeStamp("Student answered correctly. They chose answer: " + answer.text);
    }

    public void SendLabReportEntryIncorrect(TextMeshProUGUI answer)
    {
        LabReport.Instance.AddWithTimeStamp("Student answered incorrectly. They chose answer: " + answer.text);
    }

    public void SendLabReportEntryExperience(string answer)
    {
        LabReport.Instance.AddWithTimeStamp("Student answered: " + answer);
    }
}
