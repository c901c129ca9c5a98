/*
 * Waits for the audio source to stop playing, then hides the optional object and pauses five
 * seconds. Depending on PlayNext, it then plays the configured TTS entry or stops TTS audio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TriggerAudioUponCompleteGeneral : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private TTSManager ttsManager;
    [SerializeField] private int index;
    [SerializeField] private bool PlayNext;
    [SerializeField] private GameObject gameobject1;

    public void PlayAudio()
    {
        StartCoroutine(WaitForAudioCompletion());
    }

    private IEnumerator WaitForAudioCompletion()
    {
        // Checked once per frame; if the source is already silent when PlayAudio is called, the
        // completion step starts at once.
        while (audioSource.isPlaying)
        {
            yield return null;
        }

        StartCoroutine(OnComplete());
    }

    private IEnumerator OnComplete()
    {
        Debug.Log("Audio Clip Complete");

        if(gameobject1 != null)
        {
            gameobject1.SetActive(false);
        }

        // Leaves a five-second gap between the end of the clip and the next TTS action.
        yield return new WaitForSeconds(5f);

        if (PlayNext)
        {
            ttsManager.PlayTTS(index);
        }
        else
        {
            ttsManager.StopAudio();
        }
    }
}
