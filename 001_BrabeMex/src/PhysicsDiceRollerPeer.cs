/*
 * Sends the die's settle result through a SelectionBubble peer. Once the bubble is ready, the
 * component registers itself. Only the bubble owner sends "settle" to all peers, and each peer
 * then raises OnDieSettled from the message handler.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.Events;
using TMPro;
using CreatorSpace;
using TelegramSystem;
using NaughtyAttributes;
using Newtonsoft.Json;


public class PhysicsDiceRollerPeer : PhysicsDiceRoller, SelectionBubble.IPeerNoLayout
{
    SelectionBubble.IPeerNoLayout peer;

    private void Start()
    {
        SelectionBubble.OnBubbleReady(this.gameObject, (bubble) =>
        {
            // peer is assigned only inside this callback, so RegisterMessages and TryDoSettleEvent
            // rely on the callback having run first.
            peer = this;
            peer.RegisterPeer();
        });
    }

    public void RegisterMessages()
    {
        peer.RegisterMessage("settle", (int result) => DoSettleEvent(result));
    }

    protected override void TryDoSettleEvent(int result)
    {
        if (peer.GetBubble().HasOwnership()) peer.Send(BubbleTarget.ALL, "settle", result);
    }


    /// <summary>
    /// No continuous state is streamed; the interface is met with an empty payload.
    /// </summary>
    public object[] StreamWrite() { return new object[] { }; }
    public void StreamRead(object[] data) { }
}
