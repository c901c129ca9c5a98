/*
 * Logs a question and whether it was answered correctly as two separate timestamped lab report
 * entries, with the question first.
 */
using UnityEngine;

public class Stride_WW2LabReport : MonoBehaviour
{
    public void SendLabReportEntryCorrect(string question)
    {
        LabReport.Instance.AddWithTimeStamp("Question: " + question);
        LabReport.Instance.AddWithTimeStamp("Student answered correctly.");
    }

    public void SendLabReportEntryIncorrect(string question)
    {
        LabReport.Instance.AddWithTimeStamp("Question: " + question);
        LabReport.Instance.AddWithTimeStamp("Student answered incorrectly.");
    }
}
