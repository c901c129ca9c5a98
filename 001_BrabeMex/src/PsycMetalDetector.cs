/*
 * Plays a detector sound when a collider tagged Interactable enters its trigger, and can also play
 * it on every client in a Photon room through a telegram.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class PsycMetalDetector : MonoBehaviour, ILazyTelegram
{
    [SerializeField] private AudioSource audioSource;
    private PhotonView photon_view;

    private void Awake()
    {
        photon_view = GetComponent<PhotonView>();
    }

    public void LazyRegister()
    {
        Telegram.Register("request_sync_sound", photon_view, PlaySound);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Interactable"))
        {
            // Local only: no telegram is sent, so each client plays the sound from its own
            // physics.
            PlaySound();
        }
    }

    public void SyncToggleWatch()
    {
        photon_view.SendTelegram("request_sync_sound", RpcTarget.All);
    }

    void PlaySound()
    {
        audioSource.PlayOneShot(audioSource.clip);
    }
}
