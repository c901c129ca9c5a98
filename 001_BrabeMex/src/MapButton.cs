/*
 * On Interact, raises the networked or the local UnityEvent depending on the museum manager's
 * isMapNetworked flag. It then plays the click sound and, if one is assigned, the location sound.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class MapButton : MonoBehaviour
{
    public UnityEvent NetworkedInteractionEvent;
    public UnityEvent LocalInteractionEvent;
    [SerializeField] private AudioSource clickAudio;
    [SerializeField] private AudioSource locationAudio;
    [SerializeField] private MuseumInteractionManager museumInteractionManager;
    public void Interact()
    {
        if (museumInteractionManager.isMapNetworked)
        {
            NetworkedInteractionEvent.Invoke();
        }
        else
        {
            LocalInteractionEvent.Invoke();
        }

        clickAudio.Play();
        // The location sound is optional. Only the click sound is played unconditionally.
        if (locationAudio != null)
        {
            locationAudio.Play();
        }
    }
}
