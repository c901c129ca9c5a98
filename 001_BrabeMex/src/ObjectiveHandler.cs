/*
 * Marks numbered objectives complete or incomplete, raising one event when an objective completes
 * and another when none remain open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


public class ObjectiveHandler : MonoBehaviour
{
    [SerializeField] private List<Objective> objectiveList;

    public UnityEvent OnObjectiveComplete;
    public UnityEvent AllObjectivesComplete;

    public void CompleteObjective(int value)
    {
        // Find returns the first objective with that Index, so entries with duplicate indexes
        // after it are left untouched.
        Objective getObjective = objectiveList.Find(t => t.Index == value);

        if (getObjective != null)
        {
            getObjective.IsComplete = true;

            OnObjectiveComplete?.Invoke();
        }
        else
        {
            Debug.Log(string.Format("The Objective with Value:{0} was not found.", value));
        }

        // Runs even when the index was not found or was already complete, so every call while all
        // are done raises AllObjectivesComplete again. An empty list counts as all complete.
        if (!objectiveList.Exists(t => t.IsComplete == false))
        {
            //All Objectives are Complete
            AllObjectivesComplete?.Invoke();
        }
    }

    /// <summary>
    /// Reopens an objective without raising any event.
    /// </summary>
    public void ResetObjective(int value)
    {
        Objective getObjective = objectiveList.Find(t => t.Index == value);

        if (getObjective != null)
        {
            getObjective.IsComplete = false;
        }
        else
        {
            Debug.Log(string.Format("The Objective with Value:{0} was not found.", value));
        }
    }
}

[System.Serializable] public class Objective
{
    public int Index;
    public bool IsComplete;
}
