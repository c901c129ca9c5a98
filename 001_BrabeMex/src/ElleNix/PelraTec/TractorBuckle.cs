/*
 * A grabbable seatbelt buckle. Grabbing it marks the tractor as buckled, plays a sound, flips the
 * animator's IsActive bool and releases the hand. It also turns off grabbing, so the buckle works
 * once per enable. OnEnable makes it grabbable again and subscribes the handler, and OnDisable
 * unsubscribes it.
 */
using Autohand;
using UnityEngine;

namespace ElleNix.PelraTec
{
    public class TractorBuckle : Grabbable
    {

        public bool m_GazeOver { get; private set; } = false;


        [SerializeField] private TractorControl tractor;

        private Animator m_animator;


        [Header("Audio")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip audioClip;

        private void OnEnable()
        {
            m_animator = GetComponent<Animator>();

            // Pairs with the removal in OnDisable, so toggling the component does not stack
            // handlers.
            OnGrabEvent += HandleClick;

            isGrabbable = true;
        }


        protected override void OnDisable()
        {
            base.OnDisable();
            OnGrabEvent -= HandleClick;
        }

        private void HandleClick(Hand hand, Grabbable grabbable)
        {
            tractor?.BuckleUp();
            PlaySound();
            
            if(m_animator != null)
            {
                // This toggles the bool instead of setting it, so each accepted grab flips the
                // buckle animation state.
                m_animator.SetBool("IsActive", !m_animator.GetBool("IsActive") );
            }

            // Turning off grabbing and letting go right away makes the buckle act like a button
            // instead of an object the player carries.
            isGrabbable = false;
            HandsRelease();
        }

        private void PlaySound()
        {
            if (audioSource == null) return;
            if (audioClip == null) return;

            audioSource.PlayOneShot(audioClip);
        }

    }
}
