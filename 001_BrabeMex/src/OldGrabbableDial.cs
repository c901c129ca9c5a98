/*
 * Sets a hinge dial's joint limits to the min-to-max angle span centred on zero, then turns the
 * joint angle into a value from 0 to 1, with optional snapping, inversion and a dead zone. Each
 * read of the value fires angleChangedEvent when the value differs from the previous read, so the
 * event only fires while callers keep polling.
 */
using Autohand;
using BrabeMex.Misc;
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;

public class OldGrabbableDial : PhysicsGadgetHingeAngleReader, IPunObservable
{
    [Tooltip("Value will snap to value of nearest angle")]
    public float snapAngleAmount = 0;
    public float minAngle;
    public float maxAngle;
    
    public Transform knobRoot;
    
    public UnityEvent angleChangedEvent = new UnityEvent();

    private float _currentValue;

    protected override void Start()
    {
        // For minAngle 0 and maxAngle 180 the joint limits become -90 to 90.
        float halfAngleRange = (maxAngle - minAngle) / 2;
        
        JointLimits gadgetLimits = GetJoint().limits;
        gadgetLimits.min = -halfAngleRange;
        gadgetLimits.max = halfAngleRange;
        GetJoint().limits = gadgetLimits;

        float valueDegrees = FloatExtensions.Remap(0, -halfAngleRange, halfAngleRange, minAngle, maxAngle);
        transform.localEulerAngles += Vector3.up * (-valueDegrees + 1);
        knobRoot.localEulerAngles += Vector3.forward * valueDegrees;
    }

    private void Update()
    {
    }

    public float GetCurrentAngle ()
    {
        // Snapping rounds to the nearest multiple: an angle of 37 with snapAngleAmount 15 gives
        // round(2.47) × 15 = 30.
        if(snapAngleAmount <= 0)
            return GetJoint().angle;
        else
            return Mathf.Round(GetJoint().angle/ snapAngleAmount) * snapAngleAmount;
    }

    public float GetCurrentValueUnclamped()
    {
        // With limits -90 to 90, an angle of 45 gives (45 + 90) / 180 = 0.75, or 0.25 when
        // inverted.
        value = (GetCurrentAngle() - GetJoint().limits.min) / (GetJoint().limits.max - GetJoint().limits.min);
        value = invertValue ? 1 - value : value;
        
        if (Mathf.Abs(value) < playRange)
            value = 0;
        
        if (_currentValue != value)
        {
            _currentValue = value;
            angleChangedEvent.Invoke();
        }
        else
        {
            _currentValue = value;
        }

        return value;
    }

    public float GetCurrentValue()
    {
        return Mathf.Clamp(GetCurrentValueUnclamped(), 0f, 1f);
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }
}
