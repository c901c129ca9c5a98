/*
 * Toggles a book and a UI panel and plays a sound. Each public Networked method calls its handler
 * directly on this client, while LazyRegister also ties the same handlers to telegram names
 * through the PhotonView.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class TKAM_UI_Networked : MonoBehaviour, ILazyTelegram {   [SerializeField]
    private PhotonView photonView;

    [SerializeField]
    private GameObject book;

    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private GameObject UI;    public void LazyRegister() {
        Telegram.Register("SetBookActive", photonView, SetBookActive);
        Telegram.Register("PlayAudioSource", photonView, PlayAudioSource);
        Telegram.Register("SetUIActive", photonView, SetUIActive);
    }

    public void SetBookActiveNetworked(bool active)
    {
        SetBookActive(active);
    }

    private void SetBookActive(bool active)
    {
        book.SetActive(active);
    }

    public void PlayAudioSourceNetworked()
    {
        PlayAudioSource();
    }

    private void PlayAudioSource()
    {
        audioSource.Play();
    }

    public void SetUIActiveNetworked(bool active)
    {
        SetUIActive(active);
    }

    private void SetUIActive(bool active)
    {
        UI.SetActive(active);
    }
}
