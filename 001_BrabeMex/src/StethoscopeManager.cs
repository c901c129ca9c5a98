/*
 * Relays a kinematic flag for the stethoscope's rigidbody to the other clients through a telegram.
 */
using Autohand;
using UnityEngine;
using Photon.Pun;
using TelegramSystem;

public class StethoscopeManager : MonoBehaviourPun, ILazyTelegram
{
    public Grabbable stethoscopeGrabbable;

    public void RPC_MakeStethoscopeKinematic(bool isKinematic)
    {
        // Returns without change when the grabbable has no body.
        if(stethoscopeGrabbable.body == null)
        {
            return;
        }
        stethoscopeGrabbable.body.isKinematic = isKinematic;
    }

    public void MakeStethoscopeKinematic(bool isKinematic)
    {
        photonView.SendTelegram(
                telegramName: "RPC_MakeStethoscopeKinematic",
                target: RpcTarget.Others,
                isKinematic
            );
    }

    public void LazyRegister()
    {
        // Action<bool> matches the method's single bool parameter, which the telegram carries.
        Telegram.Register("RPC_MakeStethoscopeKinematic", photonView, new System.Action<bool>(RPC_MakeStethoscopeKinematic));
    }
}
