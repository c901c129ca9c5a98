/*
 * Forwards Next to the last step manager in the list that is active in the hierarchy; if none is
 * active, nothing happens.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateCorrectStepManager : MonoBehaviour
{
    public List<StepsManager> stepManagers;

    public void Next()
    {
        for (int i = stepManagers.Count - 1; i >= 0; i--)
        {
            if (stepManagers[i].gameObject.activeInHierarchy)
            {
                stepManagers[i].Next();
                return;
            }
        }
    }
}
