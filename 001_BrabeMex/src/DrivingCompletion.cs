/*
 * Fires OnComplete when the tractor enters the trigger, but only after SetHasLeftTriggerTrue has
 * been called. Nothing here clears the flag, so each later entry fires it again.
 */
using UnityEngine;
using UnityEngine.Events;

public class DrivingCompletion : MonoBehaviour
{
    bool tractorHasLeftTrigger;

    public UnityEvent OnComplete;

    public void SetHasLeftTriggerTrue()
    {
        tractorHasLeftTrigger = true;
    }

    public void TractorEnterTrigger()
    {
        if (tractorHasLeftTrigger)
        {
            OnComplete?.Invoke();
        }
    }
}
