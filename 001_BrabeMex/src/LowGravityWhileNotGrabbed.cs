/*
 * Each physics step, adds a constant vertical acceleration to the rigidbody while it is neither
 * held nor kinematic. Grab and release events from the Grabbable on the same object set and clear
 * the held flag.
 */
using Autohand;
using UnityEngine;

using UnityEngine.Events;

    public class LowGravityWhileNotGrabbed : MonoBehaviour
    {
        [Header("Custom Gravity (m/s^2)")]
        [Tooltip("Moon gravity is ~ -1.62. Negative values fall downward.")]
        [SerializeField] private float customGravityY = -1.62f;

        [Header("Behavior")]
        [Tooltip("If true, uses global Physics.gravity while grabbed (recommended).")]
        [SerializeField] private bool disableCustomGravityWhileGrabbed = true;

        [Header("References")]
        [SerializeField] private Rigidbody rb;

        private Grabbable grabbable;
        private bool isGrabbed;

        private void Awake()
        {
            if (!rb)
                rb = GetComponent<Rigidbody>();

            // Needs a Grabbable on this object; without one, AddListener is called on null.
            grabbable = GetComponent<Grabbable>();
            grabbable.onGrab.AddListener(OnGrabbed);
            grabbable.onRelease.AddListener(OnReleased);
        }

        /// <summary>
        /// Removes the listeners so the Grabbable does not keep calling into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            if (grabbable != null)
            {
                grabbable.onGrab.RemoveListener(OnGrabbed);
                grabbable.onRelease.RemoveListener(OnReleased);
            }
        }

        private void FixedUpdate()
        {
            if (!rb) return;

            if (disableCustomGravityWhileGrabbed && isGrabbed)
                return;

            if (!isGrabbed && !rb.isKinematic)
            {
                // Acceleration mode ignores mass, so with -1.62 every body gains 1.62 m/s of
                // downward speed per second.
                rb.AddForce(new Vector3(0f, customGravityY, 0f), ForceMode.Acceleration);
            }
        }

        private void OnGrabbed(Hand hand, Grabbable grabbed)
        {
            isGrabbed = true;
        }

        private void OnReleased(Hand hand, Grabbable released)
        {
            isGrabbed = false;
        }
    }
