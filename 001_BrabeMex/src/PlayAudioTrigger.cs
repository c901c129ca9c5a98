using UnityEngine;

public class PlayAudioTrigger : MonoBehaviour
{
    private AudioSource audioSource;

    private void Start()
    {
        // For simplicity, we assume the object has an attached AudioSource
        audioSource = GetComponent<AudioSource>();
    }
    // The public method that we use to trigger the object's audio
    public void PlayAudio()
    {
        // Needs an AudioSource on the same object. Play restarts the clip if it is already
        // playing.
        audioSource.Play();
    }
}
