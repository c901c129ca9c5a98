/*
 * Plays confetti on all clients when a ball enters the rim trigger. Only the client that owns the
 * ball sends the telegram, so one basket gives one confetti burst rather than one per client.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

public class BasketballHoop : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] TriggerDelegateObject trigger;
    [SerializeField] ParticleSystem confettiParticle;
    // Start is called before the first frame update
    void Start()
    {
        trigger.OnTriggerEnterEvent += OnBasketballEnterRim;
    }

    void OnBasketballEnterRim(Collider other)
    {
        if (other.attachedRigidbody.gameObject.IsTaggedAs("Ball") && other.attachedRigidbody.gameObject.GetPhotonView().IsMine)
            PlayConfettiNetworked();
    }

    private void PlayConfettiNetworked()
    {
        photonView.SendTelegram(nameof(PlayConfetti), RpcTarget.All);
    }
    void PlayConfetti()
    {
        confettiParticle.Play();
    }

    public void LazyRegister()
    {
        // Registers PlayConfetti by name so the telegram sent in PlayConfettiNetworked reaches it.
        Telegram.Register(nameof(PlayConfetti), photonView, PlayConfetti);
    }
}
