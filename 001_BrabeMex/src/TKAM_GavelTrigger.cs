/*
 * Plays a gavel sound for everyone: an object named Gavel entering the trigger sends a telegram to
 * RpcTarget.All, and each client's registered handler plays the audio.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class TKAM_GavelTrigger : MonoBehaviour, ILazyTelegram {   [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private PhotonView photonView;

    public void LazyRegister() {
        Telegram.Register("PlayAudioSource", photonView, PlayAudioSource);
    }

    private void PlayAudioSource()
    {
        audioSource.Play();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "Gavel")
        {
            this.photonView.SendTelegram("PlayAudioSource", RpcTarget.All);
        }
    }
}
