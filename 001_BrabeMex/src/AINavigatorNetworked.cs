/*
 * Turns the master client's navigator arrival into an event on every client. Once connected, only
 * the master hooks AINavigator.onArrived so that it sends "notify_arrival" to RpcTarget.All. Each
 * client that handles that telegram raises onArrivedNetworked.
 */
using CW.Common;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;
using Autohand;
using Photon.Realtime;
using Photon.Voice.PUN;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using TelegramSystem;

[RequireComponent(typeof(AINavigator))]

public class AINavigatorNetworked : MonoBehaviourPunCallbacks, ILazyTelegram
{
    AINavigator navigator;
    public UnityEvent onArrivedNetworked;

    public void LazyRegister()
    {
        Telegram.Register("notify_arrival", photonView, OnArrived);
    }

    void Awake()
    {
        StartCoroutine(NetworkInit());
    }

    private IEnumerator NetworkInit()
    {
        // Both waits must finish so that the master check below is made against a known master
        // client.
        yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady);
        yield return new WaitUntil(() => PhotonNetwork.MasterClient != null);

        // This is checked only once at startup, so only the client that was master at that moment
        // adds the listener.
        if (!PhotonNetwork.IsMasterClient)
        {
            yield break;
        }

        navigator = GetComponent<AINavigator>();
        navigator.onArrived.AddListener((target) =>
        {
            photonView.SendTelegram("notify_arrival", RpcTarget.All);
        });
    }

    private void OnArrived()
    {
        Debug.Log("OnArrivedNetworked");
        onArrivedNetworked?.Invoke();
    }
}
