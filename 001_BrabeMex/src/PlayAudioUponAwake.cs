/*
 * Plays one TTS entry the first time an object tagged Player enters the trigger; hasBeenPlayed
 * blocks any replay.
 */
using UnityEngine;

public class PlayAudioUponAwake : MonoBehaviour
{
    [SerializeField] private TTSManager ttsManager;
    [SerializeField] private int index;
    private bool hasBeenPlayed;

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player" & !hasBeenPlayed)
        {
            ttsManager.PlayTTS(index);
            hasBeenPlayed = true;
        }
    }
}
