/*
 * Builds the required ReportMonoFlag's success and failure texts from label in Start, so any label
 * value set before then is used.
 */
using UnityEngine;

[RequireComponent(typeof(ReportMonoFlag))]
public class AgricultureHandToolPlaceReport : MonoBehaviour
{
    private ReportMonoFlag reportFlag;
    private DalmebexPlacePoint placePoint;
    public string label;

    private void Awake()
    {
        reportFlag = GetComponent<ReportMonoFlag>();
    }

    private void Start()
    {
        reportFlag.trueDesc = label + " placed in correct spot";
        reportFlag.falseDesc = label + " placed in incorrect spot";
    }
}
