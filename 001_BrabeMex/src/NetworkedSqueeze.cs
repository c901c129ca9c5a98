/*
 * Turns a local squeeze on the grabbable into a telegram sent to every client, the sender
 * included; each client that registered through LazyRegister then invokes OnSqueezeNetworked.
 */
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Grabbable))]
public class NetworkedSqueeze : MonoBehaviourPun, ILazyTelegram
{
    public UnityEvent OnSqueezeNetworked;

    Grabbable grabbable;
    private void Start()
    {
        grabbable = GetComponent<Grabbable>();
        grabbable.onSqueeze.AddListener(OnSqueezeEventNetworked);
    }

    private void OnSqueezeEventNetworked(Hand hand, Grabbable grabbable)
    {
        photonView.SendTelegram("NetworkedSqueeze", RpcTarget.All);
    }

    private void OnSqueezeEvent()
    {
        OnSqueezeNetworked?.Invoke();
    }

    public void LazyRegister()
    {
        // Binds the telegram name to OnSqueezeEvent for this photonView.
        Telegram.Register("NetworkedSqueeze", photonView, OnSqueezeEvent);
    }
}
