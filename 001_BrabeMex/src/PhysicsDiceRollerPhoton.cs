/*
 * Sends the die's settle result over Photon. Only the PhotonView owner sends the "settle" telegram
 * to all clients, and each client registered through LazyRegister raises OnDieSettled when it
 * arrives.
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

public class PhysicsDiceRollerPhoton : PhysicsDiceRoller, ILazyTelegram
{
    public void LazyRegister()
    {
        Telegram.Register("settle", photonView, (int result) => DoSettleEvent(result));
    }

    protected override void TryDoSettleEvent(int result)
    {
        if (photonView.IsMine) photonView.SendTelegram("settle", Photon.Pun.RpcTarget.All, result);
    }
}
