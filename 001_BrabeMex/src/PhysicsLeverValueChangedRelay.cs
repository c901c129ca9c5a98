/*
 * Each LateUpdate it computes one value from whichever source Awake resolved. It raises OnChanged
 * only when that value differs from the last one sent, and the Debug fields record which branch
 * ran and its result.
 */
using Autohand;
using UnityEngine;

/// Relays PhysicsGadgetLever output as a stable normalized value.
///
/// Preferred path:
/// - If this GameObject has a PhysicsGadgetLever with stepCount > 0, this relay reads
///   PhysicsGadgetLever.CurrStep and emits an integer-like value.
/// - Otherwise it falls back to angle reader normalized value and outputs continuous 0..1.
///
/// This avoids noisy threshold behavior around the center dead zone, especially with
/// stepped levers where the physical joint can overshoot before returning.
public class PhysicsLeverValueChangedRelay : MonoBehaviour
{
    [Header("Source")]
    [SerializeField] private PhysicsGadgetHingeAngleReader angleReader;
    [SerializeField] private PhysicsGadgetLever stepLever;

    [Header("Output")]
    [SerializeField] private bool invertControl;
    [Tooltip("Only used when this is NOT a stepped PhysicsGadgetLever. Converts 0..1 output into -1..1 output.")]
    [SerializeField] private bool axisOutput;

    [Header("Continuous Fallback")]
    [Tooltip("Used only if this object is not a PhysicsGadgetLever with stepCount > 0.")]
    [SerializeField] private bool useThresholdWhenNoSteps;
    [Tooltip("If normalized value is equal or above this, fallback output becomes 1. Otherwise output becomes 0.")]
    [SerializeField, Range(0f, 1f)] private float onThreshold = 0.5f;

    [Header("Events")]
    public FloatEvent OnChanged;

    [Header("Debug")]
    [SerializeField, Unity.Collections.ReadOnly] private bool usingStepOutput;
    [SerializeField, Unity.Collections.ReadOnly] private int detectedStepCount;
    [SerializeField, Unity.Collections.ReadOnly] private int currentStep;
    [SerializeField, Unity.Collections.ReadOnly] private float outputValue;

    /// <summary>
    /// NaN makes the first comparison in Mathf.Approximately fail, so the first computed value is
    /// always sent.
    /// </summary>
    private float previousOutput = float.NaN;

    /// <summary>
    /// Lookup order is the inspector reference, then this object, then, for the lever, the angle
    /// reader's object.
    /// </summary>
    private void Awake()
    {
        if (angleReader == null)
        {
            angleReader = GetComponent<PhysicsGadgetHingeAngleReader>();
        }

        if (stepLever == null)
        {
            stepLever = GetComponent<PhysicsGadgetLever>();
        }

        if (stepLever == null && angleReader != null)
        {
            stepLever = angleReader.GetComponent<PhysicsGadgetLever>();
        }
    }

    private void LateUpdate()
    {
        if (angleReader == null && stepLever == null)
        {
            return;
        }

        float output = GetProcessedOutput();
        if (Mathf.Approximately(output, previousOutput))
        {
            return;
        }

        previousOutput = output;
        outputValue = output;
        OnChanged?.Invoke(output);
    }

    private float GetProcessedOutput()
    {
        if (stepLever != null && stepLever.stepCount > 0)
        {
            usingStepOutput = true;
            detectedStepCount = stepLever.stepCount;

            int rawStep = stepLever.CurrStep;
            if (rawStep < 0)
            {
                // A negative CurrStep falls back to startStep minus one, so startStep 3 gives step
                // 2. Clamping then keeps the step within 0 to stepCount - 1.
                rawStep = stepLever.startStep > 0 ? stepLever.startStep - 1 : 0;
            }

            rawStep = Mathf.Clamp(rawStep, 0, detectedStepCount - 1);
            if (invertControl)
            {
                // Mirrors the step, so with 5 steps, step 1 becomes 3. axisOutput and the
                // threshold do not apply to stepped output.
                rawStep = (detectedStepCount - 1) - rawStep;
            }

            currentStep = rawStep;
            return rawStep;
        }

        usingStepOutput = false;
        detectedStepCount = 0;
        currentStep = -1;

        if (angleReader == null)
        {
            return 0f;
        }

        float rawValue = angleReader.GetValue();
        // Maps a reader value of -1..1 onto 0..1, clamped; for example, -0.5 gives 0.25 and 0
        // gives 0.5.
        float normalized = Mathf.InverseLerp(-1f, 1f, rawValue);

        if (invertControl)
        {
            normalized = 1f - normalized;
        }

        float output = normalized;
        // The threshold sees the already inverted value, so inverting also flips which side reads
        // 1.
        if (useThresholdWhenNoSteps)
        {
            output = normalized >= onThreshold ? 1f : 0f;
        }

        if (axisOutput)
        {
            // Turns 0..1 into -1..1, so 0.25 becomes -0.5, and a thresholded 0 or 1 becomes -1 or
            // 1.
            output = output * 2f - 1f;
        }

        return output;
    }
}
