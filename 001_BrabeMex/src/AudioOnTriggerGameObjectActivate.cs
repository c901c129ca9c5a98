/*
 * On the player's entry, nearly mutes an alarm source, plays a TTS entry, and starts the optional
 * follow-up audio watcher. It then disables the assigned collider, swaps which objects are active
 * and enables grabbing on a third object.
 */
using UnityEngine;

public class AudioOnTriggerGameObjectActivate : MonoBehaviour
{
    [SerializeField] private TTSManager ttsManager;
    [SerializeField] private int index;
    [SerializeField] private TriggerAudioUponCompleteGeneral triggerAudio;
    [SerializeField] private GameObject gameObjectDeactivate;
    [SerializeField] private GameObject gameobjectActivate;
    [SerializeField] private GameObject gameObjectActivateTwo;
    [SerializeField] private AudioSource alarm;
    [SerializeField] private Collider collider;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            alarm.volume = .001f;
            ttsManager.PlayTTS(index);

            if (triggerAudio != null)
            {
                triggerAudio.PlayAudio();
            }
            // When the assigned collider is this trigger's own, disabling it stops the sequence
            // from running again on later entries.
            collider.enabled = false;

            gameObjectDeactivate.SetActive(false);

            if(gameobjectActivate != null)
            {
                gameobjectActivate.SetActive(true);
            }

            // Unlike gameobjectActivate, this object has no null check and must carry an Autohand
            // Grabbable component.
            gameObjectActivateTwo.GetComponent<Autohand.Grabbable>().enabled = true;
        }
    }

}
