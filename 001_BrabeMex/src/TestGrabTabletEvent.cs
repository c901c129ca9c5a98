/*
 * Publishes a preset SampleTabletEvent whenever this object is grabbed. The grab sends a SendEvent
 * telegram to all clients, and each client publishes the event on its own bus. Tablets subscribe
 * to the bus only on their creator client.
 */
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class TestGrabTabletEvent :MonoBehaviourPun,ILazyTelegram
{

    Grabbable grabbable;

    [SerializeField] EventAggregatorQueued eventBus;
    [SerializeField] SampleTabletEvent eventToPublish;
    private void Start() {
        grabbable=GetComponent<Grabbable>();
        // Needs a Grabbable on the same GameObject; the handler is attached once in Start.
        grabbable.OnGrabEvent += OnGrabEvent;
    }

    void OnGrabEvent(Hand hand, Grabbable grabbable) {
        GrabSendPublishNetworked();
    }

    void GrabSendPublishNetworked()
    {
        photonView.SendTelegram("SendEvent", Photon.Pun.RpcTarget.All);
    }

    void GrabSendPublish()
    {
        eventBus.Publish(eventToPublish);
    }

    public void LazyRegister()
    {
        Telegram.Register("SendEvent", photonView, GrabSendPublish);
    }
}
