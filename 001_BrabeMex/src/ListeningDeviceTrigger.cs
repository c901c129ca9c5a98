/*
 * When the earpiece enters the trigger, hides it and the device UI, reveals the puzzle pieces and
 * plays clip 0. PlayAudio plays a clip by index. If asked, it waits for the source to fall silent
 * and then plays the next clip in the array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ListeningDeviceTrigger : MonoBehaviour
{
    [SerializeField] GameObject listeningDeviceUI;
    [SerializeField] GameObject[] PuzzlePieces;
    [SerializeField] AudioSource audioSource;
    [SerializeField] AudioClip[] clips;
     
    //disable the listening device UI, and enable the 4 puzzle pieces

    private void OnTriggerEnter(Collider col)
    {
       if(col.name == "Stride_ColdWar_Earpiece")
        {
            col.gameObject.SetActive(false);
            listeningDeviceUI.SetActive(false);
            foreach (GameObject piece in PuzzlePieces)
            {
                piece.SetActive(true);
            }
            audioSource.PlayOneShot(clips[0]);
        }
    }

    //funtcions to play specific audio clips
    public void PlayAudio(int index, bool playNext)
    {
        // index must lie within clips, and with playNext so must index + 1, or the array access
        // throws.
        audioSource.PlayOneShot(clips[index]);

        if (playNext)
        {
            StartCoroutine(WaitForAudioCompletion(index));
        }
    }

    private IEnumerator WaitForAudioCompletion(int index)
    {
        // isPlaying covers every one-shot on this source, so the follow-up clip waits until all
        // overlapping sounds end.
        while (audioSource.isPlaying)
        {
            yield return null;
        }

        OnComplete(index);
    }

    private void OnComplete(int index)
    {
        Debug.Log("Audio Clip Complete");
        audioSource.PlayOneShot(clips[index + 1]);
    }
}
