/*
 * Fires OnBothTrue once TriggerFirst and TriggerSecond have both been called, in either order. It
 * then clears both flags, so the pair must happen again before it fires a second time.
 */
using UnityEngine;
using UnityEngine.Events;

public class DualTrigger : MonoBehaviour
{
    private bool firstTriggered = false;
    private bool secondTriggered = false;

    [Header("Event to call when both are true")]
    public UnityEvent OnBothTrue;

    public void TriggerFirst()
    {
        firstTriggered = true;
        CheckConditions();
    }

    public void TriggerSecond()
    {
        secondTriggered = true;
        CheckConditions();
    }

    private void CheckConditions()
    {
        if (firstTriggered && secondTriggered)
        {
            OnBothTrue?.Invoke();
            firstTriggered = false;  // Reset firstTriggered
            secondTriggered = false; // Reset secondTriggered
        }
    }
}
