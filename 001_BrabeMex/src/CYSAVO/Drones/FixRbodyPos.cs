/*
 * Each LateUpdate, moves the rigidbody to a point near this object and turns the arrows to face
 * the rigidbody's level heading.
 */
using UnityEngine;

namespace CYSAVO.Drones
{
    public class FixRbodyPos : MonoBehaviour
    {
        public Rigidbody rbody;
        public Transform arrows;
        void LateUpdate()
        {
            // The target is two units above this object plus one 0.02-second step of velocity, so
            // velocity (5,0,0) gives an offset of (0.1,2,0).
            rbody.position = transform.position + (rbody.linearVelocity * 0.02f) + (Vector3.up * 2);
            // Zeroing y keeps the arrows level whatever the pitch.
            Vector3 dir = new Vector3(rbody.transform.forward.x, 0, rbody.transform.forward.z);
            arrows.rotation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }
}
