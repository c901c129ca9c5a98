using UnityEngine;

namespace DorsaVel
{
    /// <summary>
    /// This is the voice recognition detection radius for the AI system.
    /// </summary>
    public class DetectionRadius : MonoBehaviour
    {
        public delegate void RadiusDelegate();
        public RadiusDelegate OnEnterRadius;
        public RadiusDelegate OnExitRadius;

        /// <summary>
        /// Tracks whether a Player-tagged collider is inside, using the same enter and exit events.
        /// </summary>
        [SerializeField] private MonoFlag inTrigger;

        private void Start()
        {
            // Assigned with += in Start, so handlers added earlier also stay attached.
            OnEnterRadius += () => inTrigger.Set(true);
            OnExitRadius += () => inTrigger.Set(false);
        }


        /// <summary>
        /// When something enters, we should invoke our event actions.
        /// </summary>
        /// <param name="other">Collider that triggered</param>
        private void OnTriggerEnter(Collider other)
        {
            // if the other collider is the player
            if (other.CompareTag("Player"))
            {
                // invoke are events
                OnEnterRadius?.Invoke();
            }
        }

        /// <summary>
        /// When something leaves.
        /// </summary>
        /// <param name="other">Collider that triggerred</param>
        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                // invoke our events.
                OnExitRadius?.Invoke();
            }
        }

        /// <summary>
        /// Enables collider detection.
        /// This will call the OnEnterRadius delegate
        /// </summary>
        public void EnableDetection()
        {
            // Re-enabling the collider lets the physics engine report trigger enter again for a
            // player already inside.
            GetComponent<Collider>().enabled = true;
        }

        /// <summary>
        /// Disables collider detection.
        /// This will call the OnLeaveRadius delegate
        /// </summary>
        public void DisableDetection()
        {
            GetComponent<Collider>().enabled = false;
        }
    }
}
