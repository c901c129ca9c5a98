/*
 * Turns a grabbed object's local rotation about one chosen axis into a value from 0 to 1 and
 * raises events from it. Start hooks the Grabbable's grab and release events, records the starting
 * rotation and derives angle limits and the snap step in value units. While grabbed, Update reads
 * the angle, shifts it by 360 to fit the limits, computes the value, optionally snaps, pins the
 * transform at a crossed limit, then fires change and specific-value events.
 */
using UnityEngine;
using UnityEngine.Events;
using Autohand;
using NaughtyAttributes;

public class AutohandDial : MonoBehaviour
{
    [Tooltip("Axis to rotate. Lock all other rotations on rigidbody.")]
    [Header("Axis Values")]
    public RotationAxis selectedAxis;

    [Tooltip("Set the maximum increasing value of the dial from the starting rotation.")]
    [Range(0, 360)]
    public float maxIncrease = 180;

    [Tooltip("Set the minimum decreasing value of the dial from the starting starting rotation.")]
    [Range(-360, 0)]
    public float minDecrease = -180;

    public bool useSnapping;

    [Tooltip("Sets snapping increments.")]
    [Range(1, 360)]
    public float snapIncrement = 1.0f;

    [Header("Events On Max Value Reached")]
    [SerializeField] private UnityEvent onMaxValueReached;

    [Header("Events On Min Value Reached")]
    [SerializeField] private UnityEvent onMinValueReached;

    [Header("Events On Specific Values Reached")]
    [SerializeField] private SpecifiedValueEvent[] SpecifiedValueEvents;

    [Header("Events On Value Changed")]
    [SerializeField] private bool usingOnValueChanged;
    [SerializeField] private UnityEvent onValueChanged;

    [ShowNonSerializedField]
    private Vector3 startingRotation;

    [ShowNonSerializedField]
    private float currentAngle;

    [ShowNonSerializedField]
    private float currentValue;

    /// <summary>
    /// Starting axis angle plus minDecrease or maxIncrease, so a limit can fall below 0 or above
    /// 360.
    /// </summary>
    [ShowNonSerializedField]
    private float minRotation;

    [ShowNonSerializedField]
    private float maxRotation;

    /// <summary>
    /// The snap step as a share of the whole range, used as the match tolerance for specific-value
    /// events.
    /// </summary>
    [ShowNonSerializedField]
    private float snapIncrementValue;

    [ShowNonSerializedField]
    private bool isGrabbed;

    private Grabbable grabbable;

    private void Start()
    {
        grabbable = GetComponent<Grabbable>();
        grabbable.OnGrabEvent += OnHandGrab;
        grabbable.OnReleaseEvent += OnHandRelease;

        // Recorded before any SetAxisValue call, since that method rebuilds the other two axes
        // from it.
        startingRotation = transform.localEulerAngles;
        SetLimits(GetAxisValue());
        CalculateValueIncrement();
    }

    private void Destroy()
    {
        //Unsubs
        grabbable.OnGrabEvent -= OnHandGrab;
        grabbable.OnReleaseEvent -= OnHandRelease;
    }

    private void Update()
    {
        if(isGrabbed == false)
        {
            return;
        }

        currentAngle = GetAxisValue();
        // Example: start 90 gives limits -90 and 270; a reading of 350 becomes -10.
        if (currentAngle > maxRotation && currentAngle - 360f >= minRotation) currentAngle -= 360f;
        if (currentAngle < minRotation && currentAngle + 360f <= maxRotation) currentAngle += 360f;
        // The value uses the angle before snapping; for the example, (-10 + 90) / 360 gives about
        // 0.22.
        CalculateValue();

        if(useSnapping == true)
        {
            SetSnapAngle();
        }

        // The transform is written back to the limit, but currentAngle keeps the reading, and the
        // event fires every frame the dial stays there.
        if(currentAngle <= minRotation)
        {
            SetAxisValue(minRotation);
            onMinValueReached.Invoke();
        }
        
        if(currentAngle >= maxRotation)
        {
            SetAxisValue(maxRotation);
            onMaxValueReached.Invoke();
        }

        if(usingOnValueChanged == true)
        {
            onValueChanged.Invoke();
        }

        // An event fires every frame the value stays within one snap step of its target; a 1
        // degree step over 360 degrees gives about 0.0028.
        for(int i = 0; i < SpecifiedValueEvents.Length; i++)
        {
            if(Mathf.Abs(currentValue - SpecifiedValueEvents[i].eventValue) < snapIncrementValue)
            {
                SpecifiedValueEvents[i].onValueReached?.Invoke(SpecifiedValueEvents[i].eventValue);
            }
        }
    }

    /// <summary>
    /// localEulerAngles reports angles from 0 to 360. The limits may lie outside that range, so
    /// Update shifts the angle by 360 when that brings it within them.
    /// </summary>
    private float GetAxisValue()
    {
        switch(selectedAxis)
        {
            case RotationAxis.X:
            {
                return transform.localEulerAngles.x;
            }

            case RotationAxis.Y:
            {
                return transform.localEulerAngles.y;
            }

            case RotationAxis.Z:
            {
                return transform.localEulerAngles.z;
            }
       
            default:
            {
                Debug.Log("No Axis Selected");
                return 0.0f;
            }
            
        }
    }

    private void SetAxisValue(float rotationAxisValue)
    {
        switch (selectedAxis)
        {
            case RotationAxis.X:
            {
                // Rebuilds all three angles, so the unselected axes return to their starting
                // values on every write.
                transform.localEulerAngles = new Vector3(rotationAxisValue, startingRotation.y, startingRotation.z);
                break;
            }

            case RotationAxis.Y:
            {
                transform.localEulerAngles = new Vector3(startingRotation.x, rotationAxisValue, startingRotation.z);
                break;
            }

            case RotationAxis.Z:
            {
                transform.localEulerAngles = new Vector3(startingRotation.x, startingRotation.y, rotationAxisValue);
                break;
            }

            default:
            {
                Debug.Log("No Axis Selected");
                break;
            }

        }
    }

    private void SetSnapAngle()
    {
        // Rounds to a multiple counted from 0 degrees, not from the lower limit: with a 15 step,
        // 52 becomes 45.
        currentAngle = Mathf.Round(currentAngle / snapIncrement) * snapIncrement;

        if (maxRotation - currentAngle <= snapIncrement)
        {
            currentAngle = maxRotation;
        }

        // Runs after the max check, so when the range is two steps or less this pin to the minimum
        // wins.
        if (currentAngle - minRotation <= snapIncrement)
        {
            currentAngle = minRotation;
        }

        SetAxisValue(currentAngle);
    }

    private float CalculateValue()
    {
        float totalRotations = maxRotation - minRotation;

        float rotationToValue = (currentAngle - minRotation) / totalRotations;

        currentValue = Mathf.Clamp(rotationToValue, 0.0f, 1.0f);

        return currentValue;
    }

    private void CalculateValueIncrement()
    {
        float totalRotations = maxRotation - minRotation;

        snapIncrementValue = snapIncrement / totalRotations;
    }

    private void OnHandGrab(Hand hand, Grabbable grabbable)
    {
        isGrabbed = true;
    }

    private void OnHandRelease(Hand hand, Grabbable grabbable)
    {
        isGrabbed = false;

        // Uses the angle last read by Update rather than a fresh reading.
        if (currentAngle <= minRotation)
        {
            SetAxisValue(minRotation);
        }

        if (currentAngle >= maxRotation)
        {
            SetAxisValue(maxRotation);
        }
    }

    /// <summary>
    /// The parameter is the starting axis angle and hides the Vector3 field of the same name.
    /// </summary>
    private void SetLimits(float startingRotation)
    {
        minRotation = startingRotation + minDecrease;

        maxRotation = startingRotation + maxIncrease;
    }

    public float GetCurrentValue()
    {
        return currentValue;
    }

    public enum RotationAxis
    {
        X,
        Y,
        Z
    }
}
