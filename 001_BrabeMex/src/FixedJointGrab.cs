/*
 * Attaches a rigidbody through an unbreakable FixedJoint on this object and destroys the last
 * joint it created.
 */
using UnityEngine;

public class FixedJointGrab : MonoBehaviour
{
    public FixedJoint joint;

    public void AddJoint(Rigidbody rb)
    {
        joint = gameObject.AddComponent<FixedJoint>();
        joint.breakForce = float.PositiveInfinity;
        joint.connectedBody = rb;
    }

    public void RemoveJoint()
    {
        Destroy(joint);
    }
}
