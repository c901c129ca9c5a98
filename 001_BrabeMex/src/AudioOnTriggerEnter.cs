/*
 * When an object tagged Player enters this trigger, plays the configured TTS entry, starts the
 * optional follow-up audio watcher, and then deactivates its own GameObject, which stops further
 * trigger callbacks while it stays inactive.
 */
using UnityEngine;

public class AudioOnTriggerEnter : MonoBehaviour
{
    [SerializeField] private TTSManager ttsManager;
    [SerializeField] private int index;
    [SerializeField] private TriggerAudioUponCompleteGeneral triggerAudio;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            ttsManager.PlayTTS(index);

            if (triggerAudio != null)
            {
                triggerAudio.PlayAudio();
            }

            gameObject.SetActive(false);
        }
    }
}
