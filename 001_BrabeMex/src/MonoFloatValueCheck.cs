/*
 * Compares a float with correctVal within tolerance and raises onCorrect or onIncorrect. Example:
 * correctVal 1 and val 1.0005 count as correct.
 */
using UnityEngine;
using UnityEngine.Events;

public class MonoFloatValueCheck : MonoBehaviour
{
    public float correctVal;
    public float tolerance = 0.001f;
    public UnityEvent onCorrect;
    public UnityEvent onIncorrect;

    public void Check(float val)
    {
        if (!gameObject.activeInHierarchy) { return; }
        UnityEvent toCall = Mathf.Abs(correctVal - val) <= tolerance ? onCorrect : onIncorrect;
        toCall?.Invoke();
    }
}
