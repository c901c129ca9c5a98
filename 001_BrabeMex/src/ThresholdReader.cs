/*
 * Tracks a float Value against a threshold using a chosen comparison. It raises OnThresholdReached
 * or OnThresholdLost only when a new value flips the result while the component is enabled. The
 * comparison is picked lazily on first use, and that pick also overwrites value with a starting
 * value. Every set also reports a clamped progress figure through OnValueChanged.
 */
using UnityEngine;
using UnityEngine.Events;
using SolreTix;
using ExtensionMethods;
using System;
using NaughtyAttributes;

public class ThresholdReader : MonoBehaviour
{

    /// <summary>
    /// When true, Awake raises OnThresholdReached if the starting value already passes.
    /// </summary>
    [SerializeField] protected bool allowThresholdReachedOnEnable = true;
    [SerializeField] protected Evaluator evaluator = Evaluator.GEqual;

    [SerializeField]
    internal float threshold = 1;
    [SerializeField]
    internal float error = .05f;

    public UnityEvent OnThresholdReached = new UnityEvent();
    public UnityEvent OnThresholdLost = new UnityEvent();
    public FloatEvent OnValueChanged = new FloatEvent();

    [SerializeField]
    private bool IncommingValueIsAxis;
    [SerializeField]
    private bool AbsIncomingValue;

    [SerializeField, ReadOnly]
    protected float value;

    private Func<float, float, float, bool> evaluateThreshold;

    private Func<float, float, float, bool> EvaluateThreshold
    {
        get
        {
            if (evaluateThreshold == null)
            {
                // The out argument writes the field, so the first evaluation resets value to -1 or
                // 2. Example: GEqual with threshold 1 starts at -1, and -1 >= 1 is false, so the
                // reader starts unmet.
                evaluateThreshold = GetEvaluateFunction(evaluator, out value);
            }
            return evaluateThreshold;
        }
    }

    /// <summary>
    /// Matches the starting values of GetEvaluateFunction, with Less falling through to the default
    /// 2.
    /// </summary>
    protected static float GetDefaultValue(Evaluator evaluator)
    {
        switch (evaluator)
        {
            case Evaluator.GEqual:
                return -1;
            case Evaluator.Equal:
                return -1;
            case Evaluator.Greater:
                return -1;
            case Evaluator.Between:
                return -1;
            case Evaluator.LEqual:
            default:
                return 2;
        }
        
    }

    protected static Func<float, float, float, bool> GetEvaluateFunction(Evaluator evaluator, out float value)
    {
        switch (evaluator)
        {
            case Evaluator.Less:
                value = 2;
                return Less;
            case Evaluator.GEqual:
                value = -1;
                return GEqual;
            case Evaluator.Equal:
                value = -1;
                return Equal;
            case Evaluator.Greater:
                value = -1;
                return Greater;
            case Evaluator.Between:
                value = -1;
                return Between;
            case Evaluator.LEqual:
            default:
                value = 2;
                return LEqual;
        }
    }

    private static bool LEqual(float value, float threshold, float error)
    {
        return value <= threshold;
    }

    private static bool Equal(float value, float threshold, float error)
    {
        return value == threshold;

    }
    private static bool GEqual(float value, float threshold, float error)
    {
        return value >= threshold;
    }
    private static bool Greater(float value, float threshold, float error)
    {
        return value > threshold;
    }
    private static bool Less(float value, float threshold, float error)
    {
        return value < threshold;
    }
    private static bool Between(float value, float threshold, float error)
    {
        // Inclusive band: a threshold of 1 and an error of 0.05 accept 0.95 through 1.05.
        return value <= threshold + error && value >= threshold - error;
    }


    protected enum Evaluator
    {
        LEqual,
        Less,
        Greater,
        GEqual,
        Equal,
        Between,
    }

    protected bool enableCalledThreshold;

    public bool OnEnableCalledThresholdReached => enableCalledThreshold;

    protected bool awakeCalled = false;
    internal virtual void Awake()
    {
        // Reading ThresholdReached here triggers the lazy evaluator choice, so value is reset
        // before it is checked.
        if (allowThresholdReachedOnEnable && ThresholdReached)
        {
            OnThresholdReached?.Invoke();
            enableCalledThreshold = true;
        }
    }

    public bool ThresholdReached
    {
        get
        {
            return EvaluateThreshold(value, threshold, error);
        }
    }

    public float Value
    {
        get => value;
        internal set
        {
            // Captured before value changes; this first read also performs the lazy evaluator
            // setup.
            var thresholdWasMet = ThresholdReached;

            // Abs runs before the axis normalization when both flags are set.
            if (AbsIncomingValue)
            {
                value = Mathf.Abs(value);
            }

            if (IncommingValueIsAxis)
            {
                value = value.NormalizeBetween(-1, 1);
            }

            this.value = value;
            // Example: a threshold of 0.8 and a value of 0.5 report 0.7; any value at or above the
            // threshold reports 1.
            OnValueChanged?.Invoke(Mathf.Clamp01(value + (1 - threshold)));
            var thresholdTest = thresholdWasMet != ThresholdReached;

            // While disabled, value still changes without events, so the next enabled change
            // compares against that silently updated state.
            bool lostThreshold = thresholdWasMet && thresholdTest && this.enabled;
            bool achievedThreshold = ThresholdReached && thresholdTest && this.enabled;
            
            if (lostThreshold){
                Debug.Log($"CompareAlignment: Threshold Lost{this.gameObject.name} ", this);
                OnThresholdLost?.Invoke();
            }else if (achievedThreshold)
            {
                if(this is CompareAlignment){
                    Debug.Log($"CompareAlignment: Threshold Reached{this.gameObject.name} ", this);
                }
                OnThresholdReached?.Invoke();
            }
        }
    }
}
