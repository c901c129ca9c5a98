using UnityEngine;

/// <summary>
/// A finding in the home-visit house; its entry asset says which case it belongs to and whether
/// it is a positive or a negative element. Its answer marker shows once the report is in.
/// </summary>
public class HVReportableObject : MonoBehaviour
{
    public ReportableEntrySO so;

    [SerializeField] private GameObject answer;

    public void ShowAnswer()
    {
        if (answer != null) answer.SetActive(true);
    }

    public void HideAnswer()
    {
        if (answer != null) answer.SetActive(false);
    }
}
