/*
 * Keeps a demonstration object's visibility and an animation trigger in step across a Photon room
 * by sending named telegrams that each client handles locally. SyncDangers and SyncAnimation
 * broadcast to all clients, and the handlers registered in LazyRegister flip visibility or fire
 * the Play trigger. When a player joins, the master client replays the toggle only while it is on.
 */
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;

public class Psyc3DAnimation : VXRLCallbacksPun, ILazyTelegram
{
    private PhotonView photon_view;

    [SerializeField] private GameObject demonstration_object;
    private Animator anim;

    private bool toggle;

    private void Start()
    {
        photon_view = GetComponent<PhotonView>();
        anim = demonstration_object.GetComponent<Animator>();
    }

    public void LazyRegister()
    {
        // Uses photon_view, so this must run after Start has assigned it.
        Telegram.Register("request_sync_dangers", photon_view, ToggleDemonstration);
        Telegram.Register("request_sync_animation", photon_view, PlayAnimation);
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        HandleSyncRequest(newPlayer);
    }

    void HandleSyncRequest(Player newPlayer)
    {
        if (PhotonNetwork.IsMasterClient && toggle)
        {
            photon_view.SendTelegram("request_sync_dangers", newPlayer);
        }
    }

    public void SyncAnimation()
    {
        photon_view.SendTelegram("request_sync_animation", RpcTarget.All);
    }

    public void SyncDangers()
    {
        photon_view.SendTelegram("request_sync_dangers", RpcTarget.All);
    }

    void PlayAnimation()
    {
        anim.SetTrigger("Play");
    }

    void ToggleDemonstration()
    {
        // Each telegram inverts the state, so two deliveries cancel out.
        toggle = !toggle;
        demonstration_object.SetActive(toggle);
    }
}
