/*
 * Exposes objective completion and report logging as instance methods that forward to the static
 * completion API and the `LabReport` singleton.
 */
using UnityEngine;

public class LabReportEventUtility : MonoBehaviour
{
    public void CompleteObjective(int i)
    {
        VXRLModuleCompletion.CompleteObjective(i);
    }
    public void CompletePersistentObjective(string key)
    {
        VXRLModuleCompletion.CompletePersistentObjective(key);
    }
    public void AddToReport(LabReportTemplate template)
    {
        AddToReport(template.GetString());

    }
    public void AddToReport(string str)
    {
        LabReport.Instance.AddWithTimeStamp(str);
    }
}
