/*
 * Every trigger entry, from any collider, plays one AudioSource, pauses another, then invokes
 * customEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlaySoundOnCollision : MonoBehaviour
{
    [SerializeField]
    private AudioSource AudioSourceToPlay;

    [SerializeField]
    private AudioSource AudioSourceToPause;

    [SerializeField]
    private UnityEvent customEvent;

    void OnTriggerEnter (Collider other)
    {
        AudioSourceToPlay.Play ();
        AudioSourceToPause.Pause ();
        customEvent.Invoke ();
    }
}
