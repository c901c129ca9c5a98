/*
 * Shows or hides a book and plays a sound on every client: the public Networked methods send
 * telegrams addressed to RpcTarget.All, and the handlers registered in LazyRegister under the same
 * names carry out the change.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class TKAM_Networked : MonoBehaviour, ILazyTelegram {   [SerializeField]
    private PhotonView photonView;

    [SerializeField]
    private GameObject book;

    [SerializeField]
    private AudioSource audioSource;    public void LazyRegister() {
        Telegram.Register("SetBookActive", photonView, SetBookActive);
        Telegram.Register("PlayAudioSource", photonView, PlayAudioSource);
    }

    public void SetBookActiveNetworked(bool active)
    {
        // The bool travels with the telegram so each receiver applies the same state.
        this.photonView.SendTelegram("SetBookActive", RpcTarget.All, active);
    }

    private void SetBookActive(bool active)
    {
        this.book.SetActive(active);
    }

    public void PlayAudioSourceNetworked()
    {
        this.photonView.SendTelegram("PlayAudioSource", RpcTarget.All);
    }

    private void PlayAudioSource()
    {
        audioSource.Play();
    }
}
