/*
 * Extends ConfigurableJoint with the rotation of its body relative to the connected body, or to
 * world space when none is connected, measured in the frame built from axis and secondaryAxis.
 */
using UnityEngine;

public static class JointExtensions
{
    public static Vector3 Angles(this ConfigurableJoint joint)
    {
        Quaternion Inverse(Quaternion rot) =>
            Quaternion.Inverse(rot);

        float to180(float v)
        {
            if (v > 180)
                v -= 360;

            return v;
        }

        // Builds the joint frame: forward along secondaryAxis, up along axis crossed with
        // secondaryAxis.
        var secondaryRot = Quaternion.LookRotation(joint.secondaryAxis, Vector3.Cross(
            joint.axis, joint.secondaryAxis));

        var inversePrimaryRot = Inverse(secondaryRot);

        Vector3 joinRotationAngles;
        if (joint.connectedBody != null)
        {
            joinRotationAngles = (inversePrimaryRot *
                Inverse(joint.connectedBody.rotation) *
                joint.GetComponent<Rigidbody>().transform.rotation * secondaryRot).eulerAngles;
        }
        else
        {
            joinRotationAngles = (inversePrimaryRot *
                joint.GetComponent<Rigidbody>().transform.rotation * secondaryRot).eulerAngles;
        }

        // eulerAngles come in 0 to 360; to180 maps 270 to -90 and leaves 180 as 180. The z and y
        // angles swap places in the result.
        return new Vector3(to180(joinRotationAngles.x), to180(joinRotationAngles.z), to180(joinRotationAngles.y));
    }
}
