/*
 * Plays voice clips by index on one audio source. PlayTTS stops the source and then plays the
 * chosen clip as a one-shot, and StopAudio only stops the source.
 */
using System.Collections;
using UnityEngine;

public class TTSManager : MonoBehaviour {

	[SerializeField] private AudioClip[] audioClips;
    [SerializeField] private AudioSource audioSource;

    
     // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// index must fall inside audioClips. InternalDialogueTracker uses 7 and 8, so that caller
    /// needs at least nine clips.
    /// </summary>
    public void PlayTTS(int index)
    {
        audioSource.Stop();
        audioSource.PlayOneShot(audioClips[index]);
    }

    private IEnumerator PlayAudioWithDelay(float delayInSeconds)
    {
        yield return new WaitForSeconds(delayInSeconds);

        audioSource.clip = audioClips[0];
        audioSource.Play();

    }

    public void StopAudio()
    {
        audioSource.Stop();
    }


}
