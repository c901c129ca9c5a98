using System.Collections;
using UnityEngine;

/// <summary>
/// Plays each assigned source one after another, timing the gap from clip length rather than
/// watching isPlaying, so a source with no clip stops the sequence.
/// </summary>
public class AudioLoopDynamic : MonoBehaviour
{
    public AudioSource[] audioSources; // Array of AudioSources to loop through

    // Call this to start playing the AudioSources in sequence
    public void PlayAudio()
    {
        // Each call starts a separate coroutine, so calling again mid-sequence plays two sequences
        // at once.
        StartCoroutine(PlayAudioSourcesInSequence());
    }

    // Coroutine to play each AudioSource and wait for it to finish
    private IEnumerator PlayAudioSourcesInSequence()
    {
        foreach (AudioSource source in audioSources)
        {
            source.Play(); // Play the AudioSource
            yield return new WaitForSeconds(source.clip.length); // Wait for the audio clip to finish
        }
    }

    
}
