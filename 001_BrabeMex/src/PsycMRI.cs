/*
 * Plays an MRI enter or exit animation on every client in a Photon room, and only the master
 * client may broadcast the change. isActive records the last telegram received, so the master can
 * replay the enter trigger to a player who joins while it is active.
 */
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;

public class PsycMRI : VXRLCallbacksPun, ILazyTelegram
{
    /// <summary>
    /// Set in the inspector, so LazyRegister does not wait on Awake or Start.
    /// </summary>
    [SerializeField] private PhotonView photon_view;
    [SerializeField] private Animator animator;

    private bool isActive;

    public void LazyRegister()
    {
        Telegram.Register("request_sync", photon_view, ActivateMRI);
        Telegram.Register("request_sync_out", photon_view, DeactivateMRI);
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        HandleSyncRequest(newPlayer);
    }

    void HandleSyncRequest(Player newPlayer)
    {
        if (PhotonNetwork.IsMasterClient && isActive)
        {
            photon_view.SendTelegram("request_sync", newPlayer);
        }
    }

    public void ActivateMRI()
    {
        isActive = true;
        animator.SetTrigger("enter");
    }

    public void DeactivateMRI()
    {
        isActive = false;
        animator.SetTrigger("exit");
    }

    public void SyncAnimation()
    {
        // On other clients the call does nothing.
        if (PhotonNetwork.IsMasterClient) photon_view.SendTelegram("request_sync", RpcTarget.All);
    }

    public void SyncAnimationOut()
    {
        if (PhotonNetwork.IsMasterClient) photon_view.SendTelegram("request_sync_out", RpcTarget.All);
    }
}
