/*
 * Holds a value that is written from outside through SmoothValue after StartSmoothValue. Each
 * write fires OnSmoothUpdate, and a write equal to endValue fires OnSmoothFinish and allows a new
 * start.
 */
using UnityEngine;
using UnityEngine.Events;

public class OutputSmoothValue : MonoBehaviour
{
    [SerializeField] private float startValue;
    [SerializeField] private float endValue;
    [SerializeField] private float timeToReachValue;

    public UnityEvent OnSmoothStart;
    public UnityEvent<float> OnSmoothUpdate;
    public UnityEvent OnSmoothFinish;

    private bool valueBeingSmoothed;
    private float smoothValue;

    public float SmoothValue
    {
        get
        {
            return smoothValue;
        }
        set
        {
            smoothValue = value;
            OnSmoothUpdate?.Invoke(smoothValue);
            // Exact float comparison: a writer that stops at 0.9999 with endValue 1 never
            // finishes.
            if(smoothValue == endValue)
            {
                valueBeingSmoothed = false;
                OnSmoothFinish?.Invoke();
            }
        }
    }

    public void StartSmoothValue()
    {
        if(valueBeingSmoothed)
        {
            Debug.Log("Value is already being smoothed.");
            return;
        }

        valueBeingSmoothed = true;
        // Sets the backing field directly, so the start value is not sent to OnSmoothUpdate.
        smoothValue = startValue;
        OnSmoothStart?.Invoke();
    }
}
