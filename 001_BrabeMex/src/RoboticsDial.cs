/*
 * Turns a grabbed object's local Y rotation into a dial value from 0 to 1. Each held frame, Update
 * calls CalculateValue, which goes through CalculateSnappedAngle to CalculateDialAngle. The dial
 * angle counts full turns, stays within MinimumAngle and MaximumAngle, is rounded to the snap step
 * and is then mapped to the range. A change in value raises AngleChangedEvent and pulses the
 * holding hand. When released, the dial is held at its start position and last accepted angle.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

public class RoboticsDial : MonoBehaviour
{
    GrabbableController _grab;
    float _currentDialAngle;
    float _currentSnappedAngle;
    float _currentValue;
    /// <summary>
    /// Count of full turns past the start, adjusted whenever the Y angle wraps through 0/360.
    /// </summary>
    int _revolutions;
    bool _hasStartAngle;
    Vector3 _startAngles, _startPos;
    Hand _currentHand;

    [Space]
    public UnityEvent AngleChangedEvent = new UnityEvent();

    [Header("Snap")]

    [Tooltip("Value will snap to value of nearest angle")]
    [Range(0, 180)]
    [SerializeField]
    int snapAngleAmount = 25;

    [Tooltip("The hand has to rotate this much to make the dial turn")]
    [Range(5, 90)]
    [SerializeField]
    float angleTolerance = 5;

    [Header("Min/Max")]
    [Range(-720, 0)]
    [SerializeField]
    float MinimumAngle = -360;

    [Range(0, 720)]
    [SerializeField]
    float MaximumAngle = 360;

    [Header("Haptic Feedback")]
    [Range(0, 1)]
    [SerializeField]
    float HapticForce = .25f;

    [Range(0, 1)]
    [SerializeField]
    float HapticDuration = .25f;

    [SerializeField] private bool invertValue;

    void Start()
    {
        if (!_grab)
            _grab = GetComponent<GrabbableController>();

        if (!_grab)
            enabled = false;

        // Freezing position and X/Z rotation leaves the rigidbody free to spin only about Y.
        if (_grab)
        {
            _grab.grabComponent.onGrab.AddListener(Grabbed);
            _grab.grabComponent.onRelease.AddListener(Released);
            _grab.grabComponent.body.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        }

        if (!_hasStartAngle)
        {
            _startPos = transform.localPosition;
            _startAngles = transform.localEulerAngles;
            _currentDialAngle = transform.localEulerAngles.y;
            CalculateValue();
            _hasStartAngle = true;
        }
    }

    /// <summary>
    /// On first enable this runs before Start, while _grab is still null, so only Start subscribes
    /// then; later re-enables subscribe here.
    /// </summary>
    void OnEnable()
    {
        if (_grab)
        {
            _grab.grabComponent.onGrab.AddListener(Grabbed);
            _grab.grabComponent.onRelease.AddListener(Released);
        }
    }

    void OnDisable()
    {
        if (_grab)
        {
            _grab.grabComponent.onGrab.RemoveListener(Grabbed);
            _grab.grabComponent.onRelease.RemoveListener(Released);
        }
    }

    public float DialTransformAngle() => _currentDialAngle;

    public float GetCurrentAngle() => _currentSnappedAngle;

    public float GetCurrentValueUnclamped() => _currentValue;

    public float GetCurrentValue() => Mathf.Clamp(_currentValue, 0, 1);

    float CalculateValue()
    {
        // With the default range of -360 to 360, a snapped angle of 0 gives 0.5, 180 gives 0.75
        // and -360 gives 0.
        float value = (CalculateSnappedAngle() - MinimumAngle) / (MaximumAngle - MinimumAngle);
        value = invertValue ? 1 - value : value;
        // Dead zone: with angleTolerance 5, any value whose magnitude is under 5/90, about 0.056,
        // becomes 0.
        if (Mathf.Abs(value) < angleTolerance/90)
        {
            value = 0;
        }
        if (_currentValue != value)
        {
            _currentValue = value;
            AngleChangedEvent.Invoke();
            if (_currentHand)
            {
                _currentHand.PlayHapticVibration(HapticDuration, HapticForce);
            }
        }
        else
        {
            _currentValue = value;
        }
        return value;
    }

    float CalculateDialAngle()
    {
        float yAngle = transform.localEulerAngles.y;
        float angleDiff = Mathf.Abs(yAngle - _currentDialAngle);
        int revos = _revolutions;

        // A jump of more than 270 degrees in one step is read as wrapping through 0/360. For
        // example, going from 350 to 10 puts yAngle below the old angle, so one more revolution is
        // counted.
        if (angleDiff > angleTolerance && angleDiff > 270)
        {
            if (_currentDialAngle < yAngle)
            {
                revos--;
            }
            else
            if (yAngle < _currentDialAngle)
            {
                revos++;
            }
        }

        float newAngle = (yAngle + (360f * revos)) - _startAngles.y;
        // A turn out of range snaps the transform back to the last accepted angle and leaves
        // _revolutions unchanged, so the returned angle keeps its previous value.
        if (newAngle < MinimumAngle || newAngle > MaximumAngle)
        {
            transform.localEulerAngles = new Vector3(_startAngles.x, _currentDialAngle, _startAngles.z);
        }
        else
        {
            _currentDialAngle = yAngle;
            _revolutions = revos;
        }
        return (_currentDialAngle + (360f * _revolutions)) - _startAngles.y;
    }

    float CalculateSnappedAngle()
    {
        // Rounds to the nearest multiple of snapAngleAmount: 37 with a step of 25 gives
        // round(1.48) = 1, so 25. A step of 0 uses the raw angle.
        _currentSnappedAngle = snapAngleAmount > 0 ? (Mathf.Round(CalculateDialAngle() / snapAngleAmount) * snapAngleAmount) : CalculateDialAngle();
        return _currentSnappedAngle;
    }

    void Update()
    {
        if (_grab.IsHeld)
        {
            CalculateValue();
            transform.transform.localPosition = _startPos;
        }
        else
        {
            // While not held, the dial is pinned to its start position and last accepted Y angle,
            // with X and Z taken from the start pose.
            if (transform.localPosition != _startPos) transform.localPosition = _startPos;

            Vector3 newEulerAngles = new Vector3(_startAngles.x, _currentDialAngle, _startAngles.z);
            if (transform.localEulerAngles != newEulerAngles) transform.localEulerAngles = newEulerAngles;
        }


    }

    void Grabbed(Hand h, Grabbable g)
    {
        _currentHand = h;
        // The body is non-kinematic while held so the hand can rotate it physically; Released
        // makes it kinematic again.
        g.body.isKinematic = false;
    }

    void Released(Hand h, Grabbable g)
    {
        _currentHand = null;
        g.body.isKinematic = true;
    }
}
