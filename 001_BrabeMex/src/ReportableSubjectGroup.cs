using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReportableSubjectGroup : MonoBehaviour
{

    #region References

    [SerializeField] private Transform subjectChildrenParent;

    /// <summary>
    /// These assets keep isReported across sessions, so it is cleared once per group.
    /// </summary>
    [SerializeField] private List<ReportableEntrySO> childCaseEntryData, adultCaseEntryData;
    public List<ReportableEntrySO> currentEntryData;

    public ReportableEntry[] reportableEntries;
    
    public bool hasInitializedSOReportStatus { get; set; }

    #endregion

    private void ResetSODataToDefault()
    {
        foreach(var entry in childCaseEntryData)
        {
            entry.isReported = false;
        }

        foreach(var entry in adultCaseEntryData)
        {
            entry.isReported = false;
        }
    }

    #region Initialize

    public void InitializeReportableEntries(RectTransform contentRectTransform, HVCaseType caseType)
    {
        if(!hasInitializedSOReportStatus)
        {
            ResetSODataToDefault();
            hasInitializedSOReportStatus = true;
        }

        switch(caseType)
        {
            case HVCaseType.Adult:
                currentEntryData = adultCaseEntryData;
                break;
            case HVCaseType.Child:
                currentEntryData = childCaseEntryData;
                break;
        }

        //run through and make sure everyone's off first
        foreach(var entry in reportableEntries)
        {
            if(entry)
            {
                entry.gameObject.SetActive(false);
            }
        }

        //just because we have no data, squash and close this out - a subject with nothing is a plug in subject that we may fill in later!
        if(currentEntryData.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        //initialize all entries will all necessary data and enable them
        for (int i= 0; i < currentEntryData.Count; ++i)
        {
            // The pool must hold at least as many entries as the chosen list, matched by index.
            reportableEntries[i].InitializeEntry(currentEntryData[i].sprite, currentEntryData[i].title, currentEntryData[i]);
            
            //if the entry was already reported due to a previous sync, mark it automatically
            if(currentEntryData[i].isReported)
            {
                reportableEntries[i].ForceSelectEntry();
            }
            else
            {
                reportableEntries[i].ForceDeselectEntry();
            }

            reportableEntries[i].gameObject.SetActive(true);
        }

        //finally repopulate the list correctly to ensre a proper scroll height
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentRectTransform);
    }

    #endregion

    public void ReturnEntriesToMe()
    {
        foreach(var entry in reportableEntries)
        {
            if(!entry) continue;
            //return to the sender
            entry.transform.parent = subjectChildrenParent.transform;
            // Only rows filled by InitializeEntry are shown again.
            if(entry && entry.isInitialized)
            {
                entry.gameObject.SetActive(true);
            }
        }
    }

}
