/*
 * SendRPC sends a Telegram named rpcName through this object's PhotonView to the chosen RpcTarget,
 * carrying the local player. LazyRegister registers DoRPC under the same name, and DoRPC passes
 * its Player on to onRPC.
 */
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;

public class MonoRPC : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField]
    private string rpcName;
    [SerializeField]
    private RpcTarget target;

    public UnityEvent<Player> onRPC;

    public void SendRPC()
    {
        photonView.SendTelegram(rpcName, target, PhotonNetwork.LocalPlayer);
    }

    private void DoRPC(Player player)
    {
        onRPC?.Invoke(player);
    }

    public void LazyRegister()
    {
        Telegram.Register(rpcName, photonView, DoRPC);
    }
}
