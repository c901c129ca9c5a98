/*
 * Stores a value and, on Check, fires exactly one of three events depending on where it falls
 * against acceptedRange, whose x is the lower bound and y the upper bound.
 */
using UnityEngine;
using UnityEngine.Events;

public class FloatInRange : MonoBehaviour
{
    [SerializeField] private Vector2 acceptedRange;
    [SerializeField] private float value;
    public UnityEvent onCheckedInRange;
    public UnityEvent onCheckedTooLow;
    public UnityEvent onCheckedTooHigh;

    public void SetValue(float _value)
    {
        value = _value;
    }
    public void Check()
    {
        // Both bounds are inclusive: with range (2, 5), both 2 and 5 count as in range.
        if (value < acceptedRange.x)
        {
            onCheckedTooLow?.Invoke();
            return;
        }
        if (value > acceptedRange.y)
        {
            onCheckedTooHigh?.Invoke();
            return;
        }
        onCheckedInRange?.Invoke();
    }
}
