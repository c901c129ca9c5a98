using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;

namespace CYSAVO.Drones
{
    /// <summary>
    /// ObstacleRing is a component for controlling the trigger and reset of an object via trigger collision against anything containing a rigidbody. 
    /// More Information: https://doi.org/10.1109/VR46266.2020.1580227141122
    /// </summary>
    public class ObstacleRing : MonoBehaviour
    {
        /// <summary>
        /// Lets code subscribe without a UnityEvent; RingCourse listens through this event.
        /// </summary>
        public delegate void RingNotify();
        public event RingNotify OnRingTriggeredEvent;

        [Tooltip("Ring visuals to be displayed when the ring hasn't been passed through.")]
        [SerializeField] private GameObject _offRing;

        [Tooltip("Ring visuals to be displayed when the ring has been passed through.")]
        [SerializeField] private GameObject _onRing;

        [Tooltip("Gameobject to be instatiated on when the ring has been passed through.")]
        [SerializeField] private GameObject _activationPrefab;

        public UnityEvent OnRingTriggeredUEvent;

        public UnityEvent OnRingReset;

        public bool IsActivated;

        private void OnTriggerEnter(Collider other)
        {
            // Both events fire only on the first pass until RingReset; the visuals and effect
            // repeat on every entry.
            if (!IsActivated)
            {
                OnRingTriggeredUEvent.Invoke();
                OnRingTriggeredEvent?.Invoke();
            }
            IsActivated = true;
            _offRing.SetActive(false);
            _onRing.SetActive(true);
            GameObject dismiss = Instantiate(_activationPrefab, this.transform.position, this.transform.rotation);
            // Each activation effect is destroyed after 3 seconds.
            Destroy(dismiss, 3f);
        }

        /// <summary>
        /// RingReset is called to call the OnRingReset UnityEvent and the reset the ring to it's original non-activated state.
        /// </summary>
        public void RingReset() 
        {
            OnRingReset.Invoke();
            IsActivated = false;
            _offRing.SetActive(true);
            _onRing.SetActive(false);
        }
    }
}
