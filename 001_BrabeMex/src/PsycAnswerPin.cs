/*
 * Shows a correct or wrong marker for an answer and mirrors it to every client in a Photon room.
 * The public Sync methods broadcast one of three telegrams. Their handlers toggle the two marker
 * objects and record the current state, and the Set methods keep exactly one flag true. When a
 * player joins, the master client resends that state to that player alone.
 */
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;

public class PsycAnswerPin : VXRLCallbacksPun, ILazyTelegram
{
    private PhotonView photon_view;

    [SerializeField] private GameObject correct;
    [SerializeField] private GameObject wrong;

    private bool isCorrect;
    private bool isWrong;
    /// <summary>
    /// All three flags start false, so a player who joins before any sync receives no telegram and
    /// keeps the scene default.
    /// </summary>
    private bool isEmpty;

    private void Start()
    {
        photon_view = GetComponent<PhotonView>();
    }

    /// <summary>
    /// Uses photon_view, so this must run after Start.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("sync_answer_correct", photon_view, OnCorrect);
        Telegram.Register("sync_answer_wrong", photon_view, OnWrong);
        Telegram.Register("sync_answer_empty", photon_view, OnEmpty);
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        HandleSyncRequest(newPlayer);
    }

    void HandleSyncRequest(Player newPlayer)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // After any handler has run, the flags are exclusive, so at most one of these sends.
            if (isCorrect)
            {
                photon_view.SendTelegram("sync_answer_correct", newPlayer);
            }
            if (isWrong)
            {
                photon_view.SendTelegram("sync_answer_wrong", newPlayer);
            }
            if (isEmpty)
            {
                photon_view.SendTelegram("sync_answer_empty", newPlayer);
            }
        }
    }

    public void SyncOnCorrect()
    {
        photon_view.SendTelegram("sync_answer_correct", RpcTarget.All);
    }

    public void SyncOnWrong()
    {
        photon_view.SendTelegram("sync_answer_wrong", RpcTarget.All);
    }

    public void SyncOnEmpty()
    {
        photon_view.SendTelegram("sync_answer_empty", RpcTarget.All);
    }

    void OnCorrect()
    {
        correct.SetActive(true);
        wrong.SetActive(false);
        SetCorrect();
    }

    void OnWrong()
    {
        wrong.SetActive(true);
        correct.SetActive(false);
        SetWrong();
    }

    void OnEmpty()
    {
        correct.SetActive(false);
        wrong.SetActive(false);
        SetEmpty();
    }

    private void SetCorrect()
    {
        isCorrect = true;
        isWrong = false;
        isEmpty = false;
    }

    private void SetWrong()
    {
        isWrong = true;
        isCorrect = false;
        isEmpty = false;
    }

    private void SetEmpty()
    {
        isEmpty = true;
        isCorrect = false;
        isWrong = false;
    }

}
