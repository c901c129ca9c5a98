/*
 * Tallies the reportable objects placed in a scene and toggles whether they show their answers.
 * Start sorts each object's entry asset into one of four totals, by positive or negative and by
 * adult or child; any entry not marked as an adult case counts as child. The two public methods
 * call ShowAnswer or HideAnswer on every object in the array.
 */
using UnityEngine;

public class HVRandomCase : MonoBehaviour
{
    public HVReportableObject[] reportableObjects;

    [HideInInspector]
    public int adultPositiveElementTotal;
    [HideInInspector]
    public int adultNegativeElementTotal;

    [HideInInspector]
    public int childPositiveElementTotal;
    [HideInInspector]
    public int childNegativeElementTotal;

    private void Start()
    {
        SetTotals();
    }

    private void SetTotals()
    {
        foreach(var obj in reportableObjects)
        {
            // Example: two positive adult entries and one negative child entry give an adult
            // positive total of 2 and a child negative total of 1, with the other two totals at 0.
            ReportableEntrySO SO = obj.so;

            if(SO.isPositiveElement)
            {
                if(SO.isAdultCase)
                {
                    adultPositiveElementTotal++;
                }
                else
                {
                    childPositiveElementTotal++;
                }
            }
            else
            {
                if(SO.isAdultCase)
                {
                    adultNegativeElementTotal++;
                }
                else
                {
                    childNegativeElementTotal++;
                }
            }
        }
    }

    public void SetAllReportableObjectsToAfterReport()
    {
        foreach(var obj in reportableObjects)
        {
            obj.ShowAnswer();
        }
    }

    public void SetAllReportableObjectsToPreReport()
    {
        foreach (var obj in reportableObjects)
        {
            obj.HideAnswer();
        }
    }
}
