/*
 * Keeps a watch object's visibility in step across clients. Each "request_sync_watch" received
 * flips toggle and sets the watch active to match, and SyncToggleWatch sends that telegram to
 * every client. A player who joins while the watch is shown gets one toggle from the master, which
 * flips the joiner's starting false to true.
 */
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;

public class PsycToggleWristWatch : VXRLCallbacksPun, ILazyTelegram
{
    private PhotonView photon_view;
    public void LazyRegister()
    {
        Telegram.Register("request_sync_watch", photon_view, ToggleWatch);
    }

    private bool toggle;
    [SerializeField] private GameObject watch;
    // Start is called before the first frame update
    void Start()
    {
        photon_view = GetComponent<PhotonView>();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        HandleSyncRequest(newPlayer);
    }
    private void HandleSyncRequest(Player newPlayer)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            if (toggle)
            {
                photon_view.SendTelegram("request_sync_watch", newPlayer);
            }
        }
    }

    public void SyncToggleWatch()
    {
        photon_view.SendTelegram("request_sync_watch", RpcTarget.All);

    }

    private void ToggleWatch()
    {
        // This flips rather than sets, so each delivery changes the state and a duplicate delivery
        // undoes the one before it.
        toggle = !toggle;
        watch.SetActive(toggle);
    }

}
