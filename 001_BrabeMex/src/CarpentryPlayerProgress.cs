/*
 * Holds eleven completion flags, indexed 0 to 10, that callers set or clear by activity ID; any
 * other ID throws.
 */
using NaughtyAttributes;
using UnityEngine;

public class CarpentryPlayerProgress : MonoBehaviour
{
    [ReadOnly] public bool[] activityIsComplete = new bool[11];

    public void SetActivityComplete(int activityID) 
        => activityIsComplete[activityID] = true;
    public void SetActivityIncomplete(int activityID)
        => activityIsComplete[activityID] = false;
}
