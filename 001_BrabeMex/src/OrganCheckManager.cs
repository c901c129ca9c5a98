using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// This class manages all of the OrganSystem Checkers and gives out the checking function
/// 
/// ***IMPORTANT*** make sure to add each Check Organ to the list
/// </summary>
public class OrganCheckManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Set in Start, so other scripts calling through instance before the first frame find it
        // null.
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public static OrganCheckManager instance;

    /// <summary>
    /// List of Organ Checkers in order from top left to bottom right
    /// </summary>
    public List<CheckOrgan> checkPlacements;

    public GameObject activateOnComplete;

    /// <summary>
    /// Checks each checker on the list checkPlacements and if every part is correct then the grayed out side of the schematic
    /// will activate giving the user a hint on the systems sorted.
    /// </summary>
    public void CheckAllOrgans()
    {
        // Any checker not yet correct stops the check, so completion is logged once every checker
        // is correct, and again on each later call while all stay correct.
        foreach (var item in checkPlacements)
        {
            if (!item.correct)
            {                            
                return;
            }
        }

        activateOnComplete.SetActive(true);
        LabReport.Instance.AddWithTimeStamp("Student completed the Organ Identification Lesson!\n");
    }
}
