/*
 * Shows the assigned UI and starts the sync manager's phrase playback the first time an object
 * tagged Player enters this trigger.
 */
using UnityEngine;

public class ActivateAudioUponTrigger : MonoBehaviour
{
    [SerializeField] AudioTextSyncManager audioTextManager;

    [SerializeField] GameObject UI;
    bool hasBeenPlayed;

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player" && !hasBeenPlayed)
        {
            UI.SetActive(true);
            audioTextManager.PlayAudio();
            hasBeenPlayed = true;
        }
    }
}
