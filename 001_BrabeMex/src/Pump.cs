/*
 * Holds a value that DoPump raises and that drains at fallRate per second, clamped to the range 0
 * to maxValue. Listeners receive the normalized and raw values whenever the normalized value
 * changes.
 */
using UnityEngine;
using UnityEngine.Events;

public class Pump : MonoBehaviour
{
    public float maxValue = 1f;
    public float fallRate = 1f;
    [SerializeField] private float currentVal = 0;

    /// <summary>
    /// Starting at -1, a value the normalized result never takes when maxValue is positive, makes
    /// the first Update fire both events.
    /// </summary>
    private float lastNormalizedValue = -1f;

    public UnityEvent<float> onPump;
    public UnityEvent<float> onPumpReturnCurrentValue;

    public void DoPump(float val)
    {
        currentVal = Mathf.Clamp(currentVal + val, 0, maxValue);
        // Resetting to -1 makes the next Update fire both events even when the value has not
        // changed, for example when pumping while already at maxValue.
        lastNormalizedValue = -1f; // Force update on next Update
    }

    void Update()
    {
        if (currentVal > 0)
        {
            currentVal = Mathf.Clamp(currentVal - Time.deltaTime * fallRate, 0, maxValue);
        }

        // With maxValue 2 and currentVal 0.5 this is 0.25. Once the value rests at 0, it stays 0
        // and the events stop firing.
        float normalized = currentVal / maxValue;
        if (normalized != lastNormalizedValue)
        {
            onPump?.Invoke(normalized);
            onPumpReturnCurrentValue?.Invoke(currentVal);
            lastNormalizedValue = normalized;
        }
    }
}
