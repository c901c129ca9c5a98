/*
 * Adds a timestamped entry to the shared LabReport instance for each quiz answer. Correct and
 * incorrect picks take the answer from a UI text label; experience answers take a plain string.
 */
using TMPro;
using UnityEngine;
//used for recording the student's answers in the lab report
public class Stride_ColdWarLabReport : MonoBehaviour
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
