using UnityEngine;

public class PhysicsGadgetConfigurableAngleReader : MonoBehaviour
{
    public float playRange = 0.025f;
    public bool invertValue;

    protected ConfigurableJoint joint;
    protected Quaternion startRotation;



    protected virtual void Start()
    {
        joint = GetComponent<ConfigurableJoint>();
        startRotation = transform.localRotation;
    }



    /// <summary>
    /// Maps the local Z angle to -1..1 using the joint's high X angular limit; values within
    /// playRange of 0 read as 0.
    /// </summary>
    public float GetValue()
    {
        float originalValue = GetLocalZAngleDelta();
        // A limit of 0 divides by zero.
        float limit = joint.highAngularXLimit.limit;

        // Normalize the angle to be between -1 and 1
        float normalizedValue = Mathf.Clamp(originalValue / limit, -1f, 1f);

        // Check if the normalized value is within the play range from zero
        if (Mathf.Abs(normalizedValue) < playRange)
        {
            return 0f;
        }

        // Return the normalized value, respecting the invert flag
        return invertValue ? -normalizedValue : normalizedValue;
    }

    protected float GetLocalZAngleDelta()
    {
        float localAngle = transform.localEulerAngles.z;
        // Convert angle to a range of -180 to 180
        localAngle = localAngle > 180f ? localAngle - 360f : localAngle;

        return localAngle;
    }

    public ConfigurableJoint GetJoint()
    {
        return joint;
    }
}
