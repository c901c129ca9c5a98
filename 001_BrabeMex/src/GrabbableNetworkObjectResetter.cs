/*
 * Resets a fixed set of networked grabbables on every client. ResetTransforms and
 * ResetTransformsLocal send the reset_transforms telegram to all clients, and InternalReset,
 * registered in LazyRegister, releases each object and restores its stored start pose and start
 * kinematic state.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class GrabbableNetworkObjectResetter : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField]
    private GrabbableNetworkController[] objectsToReset;

    public void LazyRegister()
    {
        Telegram.Register("reset_transforms", photonView, InternalReset);
    }

    public void ResetTransforms()
    {
        // The flag picks the pose: false uses the world-space start pose and true the local one.
        photonView.SendTelegram("reset_transforms", RpcTarget.All, false);
    }

    public void ResetTransformsLocal()
    {
        photonView.SendTelegram("reset_transforms", RpcTarget.All, true);
    }
    
    private void InternalReset(bool local)
    {
        foreach(var controller in objectsToReset)
        {
            controller.GetGrabbable.HandsRelease();
            if (local)
                controller.ResetObjectTransformLocal();
            else
                controller.ResetObjectTransform();
            controller.ResetObjectKinematic();
        }
    }
}
