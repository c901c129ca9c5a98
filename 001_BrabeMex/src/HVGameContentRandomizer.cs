/*
 * Keeps two inspector-set arrays of ReportableEntrySO assets, one for the adult case and one for
 * the child case.
 */
using UnityEngine;

public class HVGameContentRandomizer : MonoBehaviour
{
    [SerializeField] private ReportableEntrySO[] adultCaseEntrySOs;
    [SerializeField] private ReportableEntrySO[] childCaseEntrySOs;

    public void RandomizeCaseReportObjects()
    {
    }
}
