/*
 * Saves and restores a Rigidbody's motion and its isKinematic flag. ResetToSavePoint first calls
 * Clear, which makes the body kinematic and zeroes both velocities. It then assigns velocities
 * read from gObject's Rigidbody. Last, it restores the isKinematic value taken at the latest save
 * or at construction.
 */
using UnityEngine;




namespace ObjectReset
{
    public class RigidbodySavePoint : BaseSavePoint
    {
        public Rigidbody TargetBody;


        public GameObject gObject;
        private bool savedIsKinematic;
        public override void Clear() {
            TargetBody.isKinematic = true; // make sure not to lose static properties
            TargetBody.linearVelocity = Vector3.zero;
            TargetBody.angularVelocity = Vector3.zero;
        }

        public override void SetSavePoint() {
            gObject.GetComponent<Rigidbody>().linearVelocity = TargetBody.linearVelocity;
            gObject.GetComponent<Rigidbody>().angularVelocity = TargetBody.angularVelocity;
            // The flag is also captured in the constructor, so a reset before any SetSavePoint
            // restores the flag from construction time.
            savedIsKinematic = TargetBody.isKinematic;
        }

        public override void ResetToSavePoint() {
            Clear();
            TargetBody.linearVelocity = gObject.GetComponent<Rigidbody>().linearVelocity;
            TargetBody.angularVelocity = gObject.GetComponent<Rigidbody>().angularVelocity;
            // Restores the kinematic setting the body had when the save point was taken.
            TargetBody.isKinematic = savedIsKinematic;
        }

        public RigidbodySavePoint(Rigidbody r)
        {
            TargetBody = r;
            gObject = r.gameObject;
            savedIsKinematic = r.isKinematic;
        }
    }
}
