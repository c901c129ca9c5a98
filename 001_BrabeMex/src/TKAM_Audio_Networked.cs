/*
 * Plays open and close book sounds, with both private handlers also registered under telegram
 * names through the PhotonView. The public Networked methods call those handlers directly, so they
 * play the sound on this client without sending a telegram.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class TKAM_Audio_Networked : MonoBehaviour, ILazyTelegram {   [SerializeField]
    private PhotonView photonView;

    [SerializeField]
    private AudioSource OpenBook;    [SerializeField]
    private AudioSource CloseBook;    public void LazyRegister() {
        Telegram.Register("PlayOpenBookAudio", photonView, PlayOpenBookAudio);
        Telegram.Register("PlayCloseBookAudio", photonView, PlayCloseBookAudio);
    }

    public void PlayOpenBookAudioNetworked()
    {
        PlayOpenBookAudio();
    }

    private void PlayOpenBookAudio()
    {
        OpenBook.Play();
    }

    public void PlayCloseBookAudioNetworked()
    {
        PlayCloseBookAudio();
    }

    private void PlayCloseBookAudio()
    {
        CloseBook.Play();
    }
}
