/*
 * Caps a non-kinematic Rigidbody's speed at maximum on each physics step, shrinking the velocity
 * vector while keeping its direction.
 */
using UnityEngine;

namespace ElleNix
{
    [RequireComponent(typeof(Rigidbody))]
    public class LimitVelocity : MonoBehaviour
    {
        public float maximum = 500;
        private Rigidbody _rb;

        void Start()
        {
            _rb = GetComponent<Rigidbody>();
        }

        void FixedUpdate()
        {
            if (!_rb.isKinematic)
                _rb.linearVelocity = Vector3.ClampMagnitude(_rb.linearVelocity, maximum);
        }


    }
}     
