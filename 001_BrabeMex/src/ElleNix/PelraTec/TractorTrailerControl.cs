/*
 * Counters tipping of the rigidbody on every physics step. When its roll (Euler Z) passes
 * maxRotation in either direction, it applies a fixed relative torque about local forward.
 */
using UnityEngine;

namespace ElleNix.PelraTec
{
    public class TractorTrailerControl : MonoBehaviour
    {
        [SerializeField] private float maxRotation = 15f;
        [SerializeField] private float torque = 1f;

        private Rigidbody _rigidbody;

        private void OnEnable()
        {
            _rigidbody = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            avoidFlip();
        }

        private float rotationZ;
        private void avoidFlip()
        {
            if (_rigidbody == null)
                return;
            
            // Euler Z lies in the range 0 to 360. With maxRotation 15, a roll of 20 pushes with -1
            // and a roll of 340 pushes with +1. Anything from 345 round through 0 to 15 gets no
            // torque.
            rotationZ = transform.rotation.eulerAngles.z;

            // Each branch pushes back toward upright, about the local forward (roll) axis.
            if (rotationZ > maxRotation && rotationZ < 180)
                RotateForce(-1);
            else if (rotationZ < 360f - maxRotation && rotationZ >= 180)
                RotateForce(1);
        }

        private void RotateForce(int multiplier) => _rigidbody.AddRelativeTorque(Vector3.forward * (torque * multiplier));
    }
}
