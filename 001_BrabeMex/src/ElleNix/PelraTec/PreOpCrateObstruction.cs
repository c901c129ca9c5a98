/*
 * Knocks a crate aside once. The first TossAsside call applies forceDirection and plays the
 * optional clip, and later calls do nothing. A context-menu entry runs the same toss from the
 * editor.
 */
using UnityEngine;
using BrabeMex.Misc;
using static UnityEngine.Random;

namespace ElleNix.PelraTec
{
    public class PreOpCrateObstruction : MonoBehaviour
    {
        [SerializeField] Vector3 forceDirection;
        [SerializeField] AudioClip audioClip;

        Rigidbody _rigidbody;
        AudioSource _audioSource;

        bool _hasBeenTossed;

        void Start()
        {
            _rigidbody = GetComponent<Rigidbody>();
            _audioSource = GetComponent<AudioSource>();
            _hasBeenTossed = false;
        }

        public void TossAsside()
        {
            if(_hasBeenTossed) return;
            // ForceMode.Acceleration ignores the body's mass, and a single call adds this
            // acceleration for one physics step.
            _rigidbody.AddForce(forceDirection, ForceMode.Acceleration);
            if(_audioSource && audioClip)
            {
                _audioSource.PlayOneShot(audioClip);
            }
            _hasBeenTossed = true;
        }

        [ContextMenu("Toss Box")]
        void TossTheBox()
        {
            TossAsside();
        }
    }
}
