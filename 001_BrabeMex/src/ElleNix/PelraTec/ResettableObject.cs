/*
 * Returns an object to the pose it had when it was enabled. Once it has been moved far enough and
 * has come to rest, it goes back by itself after a delay. Update watches distance and speed,
 * starts one delayed coroutine at a time behind the _resetting flag, and the coroutine calls
 * ResetPosition. ResetPosition clears the flag and runs an OnReset event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace ElleNix.PelraTec
{
    public class ResettableObject : MonoBehaviour
    {
        [SerializeField] private UnityEvent OnReset;

        [SerializeField] bool _resetAfterMovement = true;
        /// <summary>
        /// Distance in world units from the start position. Beyond this distance the object counts
        /// as moved.
        /// </summary>
        [SerializeField] float _movementThreshold = 0.1f;
        /// <summary>
        /// The Rigidbody's speed must be at or below this value for the object to count as at rest.
        /// </summary>
        [SerializeField] float _speedThreshold = 0.01f;
        [SerializeField] float _resetAfterSeconds = 5f;

        private Rigidbody _rb;
        private Vector3 _startPosition;
        private Quaternion _startRotation;
        private bool _startKinematic;

        /// <summary>
        /// Measured from the start position, not from the last frame. An object that was carried
        /// 0.15 units away and is lying still counts as moved with the default threshold of 0.1.
        /// </summary>
        private float _movedAmount => Vector3.Distance(_startPosition, transform.position);
        private bool _hasMoved => _movedAmount > _movementThreshold;
        private bool _isMoving
        {
            get
            {
                // With no Rigidbody the object never counts as moving, so it resets as soon as it
                // leaves the threshold distance.
                if (!_rb) return false;
                return _rb.linearVelocity.magnitude > _speedThreshold;
            }
        }

        private void OnEnable()
        {
            // The home pose is taken again on every enable, so whatever pose the object has when
            // it is re-enabled becomes its new home.
            _startPosition = transform.position;
            _startRotation = transform.rotation;

            _rb = GetComponent<Rigidbody>();
            if (_rb)
            {
                _startKinematic = _rb.isKinematic;
            }
        }

        private bool _resetting = false;

        public void ResetPosition()
        {
            // Clearing the flag makes a pending delayed reset skip its own ResetPosition call, and
            // it lets Update schedule a new one.
            _resetting = false;

            if (_rb)
            {
                // The body is made kinematic and stopped before the teleport so physics does not
                // carry velocity into the new pose. Afterwards its original kinematic setting is
                // restored and it is stopped again.
                _rb.isKinematic = true;
                _rb.linearVelocity = Vector3.zero;
                _rb.angularVelocity = Vector3.zero;
            }

            transform.SetPositionAndRotation(_startPosition, _startRotation);

            if (_rb)
            {
                _rb.isKinematic = _startKinematic;
                _rb.linearVelocity = Vector3.zero;
                _rb.angularVelocity = Vector3.zero;
            }

            OnReset?.Invoke();
        }

        [ContextMenu("ResetItem")]
        private void ResetItem()
        {
            ResetPosition();
        }

        private void Update()
        {
            // With the defaults, an object lying 0.2 units away at a speed of 0.005 starts a 5
            // second countdown. The _resetting flag keeps later frames from starting more
            // countdowns.
            if (_resetAfterMovement && !_resetting && _hasMoved && !_isMoving)
            {
                ResetAfter(_resetAfterSeconds);
            }
        }

        private void ResetAfter(float seconds)
        {
            StartCoroutine(_ResetAfter(seconds));
        }

        private IEnumerator _ResetAfter(float seconds)
        {
            _resetting = true;
            yield return new WaitForSeconds(seconds);

            // This is false if ResetPosition already ran during the wait, so the object is not
            // snapped back a second time.
            if (_resetting)
            {
                ResetPosition();
            }
        }
    }
}
