/*
 * Animates talking from audio playback: a coroutine started in Start checks the AudioSource every
 * 0.1 seconds and fires the Animator's start or stop talking trigger only when playback begins or
 * ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AIPlayer
{
    public class AgentTalkingAnimation : MonoBehaviour
    {
        /// <summary>
        /// Taken from this object in Start, or replaced through SetAudioSource; while it is null
        /// the loop just waits.
        /// </summary>
        AudioSource audioSource = null;
        Animator animator = null;
        /// <summary>
        /// Remembers the last trigger fired, so each trigger is set once per change instead of on
        /// every poll.
        /// </summary>
        bool isTalking = false;


        // Start is called before the first frame update
        void Start()
        {
            audioSource = GetComponent<AudioSource>();
            animator = GetComponentInChildren<Animator>();

            StartCoroutine(StartTalkingAnimation());
        }


        public void SetAudioSource(AudioSource _audioSource)
        {
            audioSource = _audioSource;
        }

        IEnumerator StartTalkingAnimation()
        {
            while(true)
            {
                yield return new WaitForSeconds(0.1f);
                
                if(audioSource == null)
                {
                    continue;
                }

                if(audioSource.isPlaying)
                {
                    if (!isTalking)
                    {
                        isTalking = true;
                        // Clearing the opposite trigger keeps a pending stop from playing after
                        // the start.
                        animator.ResetTrigger("StopTalkingAction");
                        animator.SetTrigger("StartTalkingAction");
                    }
                }
                else if(isTalking)
                {
                    isTalking = false;
                    animator.ResetTrigger("StartTalkingAction");
                    animator.SetTrigger("StopTalkingAction");
                }
            }
        }
    }
}
