using UnityEngine;




namespace ObjectReset
{
    /// <summary>
    /// The snapshot is stored on the body of gObject, which is the same object as TargetBody, so
    /// SetSavePoint copies velocity onto itself and ResetToSavePoint reads values already zeroed by
    /// Clear.
    /// </summary>
    public class RigidbodySavePoint : BaseSavePoint
    {
        public Rigidbody TargetBody;


        public GameObject gObject;
        public override void Clear() {
            // Making the body kinematic first stops physics moving it while velocities are
            // cleared.
            TargetBody.isKinematic = true; // make sure not to lose static properties
            TargetBody.linearVelocity = Vector3.zero;
            TargetBody.angularVelocity = Vector3.zero;
        }

        public override void SetSavePoint() {
            gObject.GetComponent<Rigidbody>().linearVelocity = TargetBody.linearVelocity;
            gObject.GetComponent<Rigidbody>().angularVelocity = TargetBody.angularVelocity;
        }

        public override void ResetToSavePoint() {
            Clear();
            TargetBody.linearVelocity = gObject.GetComponent<Rigidbody>().linearVelocity;
            TargetBody.angularVelocity = gObject.GetComponent<Rigidbody>().angularVelocity;
            // Always leaves the body non-kinematic, whatever its setting before the reset.
            TargetBody.isKinematic = false;
        }

        public RigidbodySavePoint(Rigidbody r)
        {
            TargetBody = r;
            gObject = r.gameObject;
        }
    }
}
