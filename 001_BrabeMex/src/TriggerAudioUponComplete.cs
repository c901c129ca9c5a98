using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// At start, waits for this object's audio to stop, pauses 5 seconds, then asks the listening
/// device to play clip index, chaining to index + 1 when PlayNext is set.
/// </summary>
public class TriggerAudioUponComplete : MonoBehaviour
{
    private AudioSource audioSource;

    // Typically a reference to the ListeningDevice game object so we can call a method on it when complete.
    [SerializeField] private ListeningDeviceTrigger listeningDevice;

    // The index value for the audio clip array we're using
    [SerializeField] private int index;

    // To indicate if this is just a leading statement or a response statement
    [SerializeField] private bool PlayNext;

    private void Start()
    {
        // For simplicity, we assume the object has an attached AudioSource
        audioSource = GetComponent<AudioSource>();
        // If the source is not playing at Start, the wait ends at once.
        PlayAudio();
    }

    void PlayAudio()
    {
            StartCoroutine(WaitForAudioCompletion());
    }

    private IEnumerator WaitForAudioCompletion()
    {
        // Wait until the audio finishes playing
        while (audioSource.isPlaying)
        {
            yield return null;
        }

        // Audio has completed; trigger the event
        StartCoroutine(OnComplete());
    }

    private IEnumerator OnComplete()
    {
        Debug.Log("Audio Clip Complete");
        // Uses scaled time.
        yield return new WaitForSeconds(5f);
          // Both branches amount to PlayAudio(index, PlayNext).
          if(PlayNext) { 
            listeningDevice.PlayAudio(index, true); }
        else
        {
             listeningDevice.PlayAudio(index, false);
	    }
    }
}
