/*
 * Turns a hinge's rotation into discrete steps and end-stop events. Start divides the joint's
 * angle limit into evenly spaced step markers and fires the event for the starting step. Each
 * frame, AdjustStep uses the base class's normalised angle to switch between the max, mid and min
 * states. It then finds the step window that holds the raw angle and raises enter and exit events
 * when that step changes.
 */
using UnityEngine;
using UnityEngine.Events;
using Autohand;

public class PhysicsGadgetRotator : PhysicsGadgetConfigurableAngleReader
{
    [Min(0)] public int stepCount;
    public int startStep;

    [Min(0.01f)]
    public float threshold = 0.05f;

    public UnityEvent OnMax;
    public UnityEvent OnMid;
    public UnityEvent OnMin;

    public StepEvent[] stepEvents;

    /// <summary>
    /// After Start with stepCount above 1, exactly one of these is true; Max and Min are entered
    /// only from mid.
    /// </summary>
    private bool min;
    private bool max;
    private bool mid;
    private int currStep = -1;
    private int prevStep = -1;

    private float[] stepMarkers;
    private float minAngle;
    private float maxAngle;
    private float prevValue;

    protected override void Start()
    {
        base.Start();

        if (stepCount <= 0) return;

        FindSteps();

        startStep = Mathf.Clamp(startStep, 0, stepCount - 1);
        SetInitialState(startStep);
        SetSpring(startStep);
    }

    private void SetInitialState(int step)
    {
        currStep = step;
        prevStep = step;

        if (stepCount <= 1)
        {
            min = false;
            max = false;
            mid = true;
        }
        else
        {
            min = step == 0;
            max = step == stepCount - 1;
            mid = !min && !max;

            if (min)
                OnMin?.Invoke();
            else if (max)
                OnMax?.Invoke();
            else
                OnMid?.Invoke();
        }
    }

    private void Update()
    {
        AdjustStep();
    }

    private void AdjustStep()
    {
        if (stepCount <= 0) return;

        // GetValue is clamped to -1 to 1. With threshold 0.05, max fires at 0.95 or above and min
        // at -0.95 or below. Mid returns only once the value falls back to 0.05, or rises to
        // -0.05, so the states don't flicker near the ends.
        float value = GetValue();

        // Max condition check
        if (!max && mid && value + threshold >= 1)
            Max();

        // Min condition check
        if (!min && mid && value - threshold <= -1)
            Min();

        // Mid condition check from max or min
        if ((value <= threshold && max && !mid) || (value >= -threshold && min && !mid))
            Mid();

        SetSpring(FindCurrentStep());
    }

    /// <summary>
    /// Returns the first step whose window holds the raw angle. Neighbouring windows share their
    /// edges, so an angle on a boundary goes to the lower index. An angle outside every window
    /// keeps the last step.
    /// </summary>
    private int FindCurrentStep()
    {
        float newValue = GetLocalZAngleDelta();

        for (int i = 0; i < stepCount; i++)
        {
            if (newValue >= GetMinimumStep(i) && newValue <= GetMaximumStep(i))
            {
                currStep = i;
                if (currStep != prevStep)
                {
                    Step();
                    prevStep = currStep;
                }
                return currStep;
            }
        }

        return currStep;
    }

    /// <summary>
    /// Example: a limit of 90 with 5 steps gives a range of 180, a step size of 45 and markers at
    /// -90, -45, 0, 45 and 90. Each window spans half a step either side, so 30 degrees falls in
    /// index 3 (22.5 to 67.5).
    /// </summary>
    private void FindSteps()
    {
        minAngle = -joint.highAngularXLimit.limit;
        maxAngle = joint.highAngularXLimit.limit;

        // Calculate the total range and step size
        float totalRange = Mathf.Abs(minAngle) + Mathf.Abs(maxAngle);
        float stepSize = totalRange / (stepCount - 1); // -1 to evenly include the endpoints

        stepMarkers = new float[stepCount];

        // Assign calculated markers
        for (int i = 0; i < stepCount; i++)
        {
            stepMarkers[i] = minAngle + (i * stepSize);
        }
    }

    private void SetSpring(int step)
    {
    }

    private float GetStep()
    { return (Mathf.Abs(minAngle) + Mathf.Abs(maxAngle)) / (stepCount - 1); }


    private float GetMinimumStep(int index) {
        return stepMarkers[index] - (GetStep() / 2f); }

    private float GetMaximumStep(int index)
    { 
        return stepMarkers[index] + (GetStep() / 2f); 
    }

    private void Max()
    {
        mid = false;
        max = true;
        OnMax?.Invoke();
    }

    private void Min()
    {
        mid = false;
        min = true;
        OnMin?.Invoke();
    }

    private void Mid()
    {
        min = false;
        max = false;
        mid = true;
        OnMid?.Invoke();
    }

    /// <summary>
    /// StepEvent.step counts from 1. On a move from index 1 to index 2, events numbered 3 fire
    /// OnStepEnter and events numbered 2 fire OnStepExit, because prevStep still holds the old
    /// index here.
    /// </summary>
    private void Step()
    {
        foreach (var ev in stepEvents)
        {
            if (ev.step == currStep + 1)
                ev.OnStepEnter?.Invoke();
            else if (ev.step == prevStep + 1)
                ev.OnStepExit?.Invoke();
        }
    }
}
