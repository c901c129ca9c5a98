/*
 * Turns a grabbable's local Y rotation into a snapped angle and a 0–1 value. On its first Update
 * it records the start pose. While the dial is held, CalculateValue goes through
 * CalculateSnappedAngle and CalculateDialAngle, which counts turns across the 0/360 wrap and
 * rejects rotation outside MinimumAngle..MaximumAngle. While the dial is not held, position and
 * rotation are pinned to the last accepted angle. Grab and release toggle the body's kinematic
 * flag and keep the hand for haptics.
 */
using System;
using Autohand;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

public class NewGrabbableDial : MonoBehaviour
{
    [Header("Snap")]
    [Tooltip("Value will snap to value of nearest angle")]
    [Range(0, 180)] 
    public int snapAngleAmount = 25;

    [Header("Min/Max")]
    [Range(-720f, 0)]
    public float MinimumAngle = -360f;
    [Range(0, 720)]
    public float MaximumAngle = 360;

    [Header("Haptic Feedback")]
    [Range(0, 1)]
    [SerializeField]
    private float HapticForce = .25f;
    [Range(0, 1)]
    [SerializeField]
    private float HapticDuration = .25f;

    [Space]
    public UnityEvent AngleChangedEvent = new UnityEvent();

    private Grabbable _grab;
    [SerializeField]
    private bool invertValue;

    protected float _currentDialAngle;
    private float _currentSnappedAngle;
    private float _currentValue;
    /// <summary>
    /// Counts full turns, so the relative angle can go past ±360 even though localEulerAngles.y
    /// stays within 0..360.
    /// </summary>
    protected int _revolutions;
    protected bool _hasStartAngle;

    protected Vector3 _startAngles;
    protected Vector3 _startPos;

    [ShowNativeProperty]
    private float ShownCurrentAngle => _currentSnappedAngle;
    [ShowNativeProperty]
    private float ShownDialTransformAngle => _currentDialAngle;
    [ShowNativeProperty]
    private float ShownCurrentValue => Mathf.Clamp(_currentValue, 0, 1);
    [ShowNativeProperty]
    private float ShownCurrentValueUnclamped => _currentValue;

    private Hand _currentHand;

    protected virtual void OnEnable()
    {
        if (!_grab)
        {
            _grab = GetComponent<Grabbable>();
        }

        if (!_grab)
        {
            // Without a Grabbable the component disables itself, and the listener block below is
            // skipped.
            enabled = false;
        }
        
        if (_grab)
        {
            _grab.onGrab.AddListener(Grabbed);
            _grab.onRelease.AddListener(Released);
        }
    }

    protected virtual void SetStartAngle()
    {
        _startPos = transform.localPosition;
        _startAngles = transform.localEulerAngles;

        _currentDialAngle = transform.localEulerAngles.y;
        // _currentValue starts at 0, so a nonzero starting value fires AngleChangedEvent here. No
        // hand is set yet, so there is no haptic pulse.
        CalculateValue();

        _hasStartAngle = true;
    }

    private void OnDisable()
    {
        if (_grab)
        {
            _grab.onGrab.RemoveListener(Grabbed);
            _grab.onRelease.RemoveListener(Released);
        }
    }

    public float DialTransformAngle()
    {
        return _currentDialAngle;
    }

    public float GetCurrentAngle()
    {
        return _currentSnappedAngle;
    }

    public float GetCurrentValueUnclamped()
    {
        return _currentValue;
    }

    public float GetCurrentValue()
    {
        return Mathf.Clamp(_currentValue, 0, 1);
    }

    protected float CalculateValue()
    {
        // Example with the defaults: range -360..360, a 25° snap and a dial angle of 90° give
        // round(3.6)*25 = 100, so t = (100+360)/720 ≈ 0.64. When invertValue is set, the value is
        // mirrored to 1 - t.
        float t = (CalculateSnappedAngle() - MinimumAngle) / (MaximumAngle - MinimumAngle);
        t = invertValue ? 1 - t : t;
        // The event and the haptic pulse fire only when the value changes. Because the value comes
        // from the snapped angle, that is once per snap step.
        if (_currentValue != t)
        {
            _currentValue = t;
            AngleChangedEvent.Invoke();
            if (_currentHand)
            {
                _currentHand.PlayHapticVibration(HapticDuration, HapticForce);
            }
        }
        else
        {
            _currentValue = t;
        }

        return t;
    }

    private float CalculateDialAngle()
    {
        var angle = transform.localEulerAngles.y;
        var difference = Mathf.Abs(angle - _currentDialAngle);
        var localRevolutions = _revolutions;
        // A jump over 270° is treated as a wrap. For example, going from 350 to 10 increments the
        // revolutions, giving 370 instead of 10.
        if (difference > 270)
        {
            if (_currentDialAngle < angle)
            {
                localRevolutions--;
            }
            else if (angle < _currentDialAngle)
            {
                localRevolutions++;
            }
        }

        // The angle is measured from the start yaw. For example, with a start yaw of 30, a yaw of
        // 10 after one extra revolution gives 10 + 360 − 30 = 340.
        float currentAngle = angle + (360 * localRevolutions) - _startAngles.y;
        if ((currentAngle) < MinimumAngle || (currentAngle) > MaximumAngle)
        {
            // Out of range, the yaw is forced back to the last accepted value and the revolutions
            // stay unchanged.
            transform.localEulerAngles = new Vector3(_startAngles.x, _currentDialAngle, _startAngles.z);
        }
        else
        {
            _currentDialAngle = angle;
            _revolutions = localRevolutions;
        }

        // This is built from the accepted state, not the raw yaw, so a rejected rotation returns
        // the previous angle.
        return _currentDialAngle + (360 * _revolutions) - _startAngles.y;
    }

    private float CalculateSnappedAngle()
    {
        // A snap of 0 uses the raw angle and avoids dividing by zero. Either branch calls
        // CalculateDialAngle once.
        _currentSnappedAngle = snapAngleAmount > 0 ? Mathf.Round(CalculateDialAngle() / snapAngleAmount) * snapAngleAmount : CalculateDialAngle();
        return _currentSnappedAngle;
    }

    private void Update()
    {
        if (!_hasStartAngle)
        {
            SetStartAngle();
        }

        if (IsGrabbed())
        {
            CalculateValue();

            // Position is pinned so that the hand only contributes rotation.
            transform.transform.localPosition = _startPos;
        }
        else
        {
            if (transform.localPosition != _startPos)
            {
                transform.localPosition = _startPos;
            }

            // Rotation is rebuilt from the start X/Z and the last accepted yaw, so the released
            // dial stays where it was left.
            Vector3 dialRotation = new Vector3(_startAngles.x, _currentDialAngle, _startAngles.z);
            if (transform.localEulerAngles != dialRotation)
            {
                transform.localEulerAngles = dialRotation;
            }
        }
    }

    public virtual bool IsGrabbed()
    {
        return _grab && _grab.IsHeld();
    }

    private void Grabbed(Hand h, Grabbable g)
    {
        _currentHand = h;
        // Grabbing makes the body non-kinematic so the hand can turn it. Release makes it
        // kinematic again so it holds still.
        g.body.isKinematic = false;
    }

    private void Released(Hand h, Grabbable g)
    {
        _currentHand = null;
        g.body.isKinematic = true;
    }
}
