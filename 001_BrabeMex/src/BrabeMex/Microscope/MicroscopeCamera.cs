/*
 * Moves this object 10 units down in local space whenever an entering collider's local position
 * lies within 10 units of its own.
 */
using UnityEngine;

namespace BrabeMex.Microscope
{
    public class MicroscopeCamera: MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            if (Vector3.Distance(other.transform.localPosition, transform.localPosition) < 10f)
                transform.localPosition += Vector3.down * 10f;
        }
    }
}
