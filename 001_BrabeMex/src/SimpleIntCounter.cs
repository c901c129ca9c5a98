using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Keeps an integer counter between minValue and endValue, raising events when it changes and when
/// it reaches the top.
/// </summary>
public class SimpleIntCounter : MonoBehaviour
{
    public int startValue = 0;
    public int endValue = 6;
    public int minValue = 0;
    public int CurrentValue
    {
        get { return currentValue; }
    }
    private int currentValue;
    public UnityEvent OnValueMaxed;
    public UnityEvent<int> OnValueUpdated;

    void Start()
    {
        // Until Start runs, the counter holds 0 rather than startValue.
        currentValue = startValue;
    }

    public void ResetValue()
    {
        // No event fires here, so listeners keep showing the old value.
        currentValue = startValue;
    }

    public void CountUp()
    {
        if (currentValue >= endValue)
        {
            Debug.Log($"Cannot count higher, max value has been reached.");
            return;
        }

        currentValue += 1;
        OnValueUpdated?.Invoke(currentValue);

        // With start 0 and end 6, the sixth CountUp reports 6 and then fires OnValueMaxed; a
        // seventh only logs.
        if (currentValue >= endValue)
        {
            OnValueMaxed?.Invoke();

        }
    }

    public void CountDown()
    {
        if (currentValue <= minValue)
        {
            Debug.Log($"Cannot count lower, minimum value has been reached.");
            return;
        }

        // Reaching minValue raises only OnValueUpdated; there is no matching minimum event.
        currentValue -= 1;
        OnValueUpdated?.Invoke(currentValue);
    }
}
