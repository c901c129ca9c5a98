using TMPro;
using UnityEngine;

public class Stride_PresidentNixonLabReport : MonoBehaviour
{
    //used to append lab report for president nixon, answers that are correct or incorrect
    public void SendLabReportEntryCorrect(TextMeshProUGUI answer)
    {
        // The answer is read from the chosen button's label at the moment of the call.
        LabReport.Instance.AddWithTimeStamp("Student answered correctly. They chose answer: " + answer.text);
    }
    public void SendLabReportEntryIncorrect(TextMeshProUGUI answer)
    {
        LabReport.Instance.AddWithTimeStamp("Student answered incorrectly. They chose answer: " + answer.text);
    }

    /// <summary>
    /// Free-form answers are logged without a correct or incorrect verdict.
    /// </summary>
    public void SendLabReportEntryExperience(string answer)
    {
        LabReport.Instance.AddWithTimeStamp("Student answered: " + answer);
    }
}
