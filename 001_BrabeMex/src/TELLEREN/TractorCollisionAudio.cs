/*
 * Plays a clip when hit by a collider whose attached Rigidbody's GameObject passes
 * IsTaggedAs("drivable_tractor"). Colliders without a Rigidbody are ignored, and nothing plays
 * without a clip and an AudioSource.
 */
using BrabeMex.Misc;
using UnityEngine;

namespace TELLEREN
{
    public class TractorCollisionAudio : MonoBehaviour
    {
        [SerializeField]
        private AudioClip collisionSound;
        
        private AudioSource audioSource;


        void OnEnable()
        {
            audioSource = GetComponent<AudioSource>();
        }

        void OnCollisionEnter(Collision c) 
        {
            if (!c.collider.attachedRigidbody || !c.collider.attachedRigidbody.gameObject.IsTaggedAs("drivable_tractor"))
                return;

            if (collisionSound && audioSource)
            {
                audioSource.PlayOneShot(collisionSound);
            }
        }
    }
}     
