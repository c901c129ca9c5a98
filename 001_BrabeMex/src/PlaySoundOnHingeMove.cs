/*
 * Plays one random clip from the list when a hinged body moves after touching an object tagged
 * hand.
 */
using System;
using UnityEngine;
using BrabeMex.Misc;
using Random = UnityEngine.Random;

public class PlaySoundOnHingeMove : MonoBehaviour {
    private Rigidbody rb;
    private bool isMovingFromHandTouch;

    [SerializeField]
    private AudioClip[] soundsToPickFrom;
    [SerializeField]
    private AudioSource audioSource;
    
    private void Start() {
        rb = GetComponent<Rigidbody>();
    }

    private void OnCollisionEnter(Collision collision) {
        if (collision.rigidbody && collision.rigidbody.gameObject.IsTaggedAs("hand")) {
            isMovingFromHandTouch = true;
        }
    }

    private void FixedUpdate() {
        // A hand touch arms the sound. The first physics step with speed above 0.1 and a silent
        // source plays one clip and disarms it, so further movement stays quiet until the next
        // touch.
        if (isMovingFromHandTouch && !audioSource.isPlaying) {
            if (rb.linearVelocity.magnitude > 0.1f) {
                audioSource.PlayOneShot(soundsToPickFrom[Random.Range(0, soundsToPickFrom.Length)]);
                isMovingFromHandTouch = false;

            }
        }
    }
}
