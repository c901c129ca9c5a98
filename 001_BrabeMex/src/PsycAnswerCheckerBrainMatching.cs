/*
 * Checks whether the object on the parent PlacePoint matches an expected name, and shows a right
 * or wrong marker on every client in a Photon room. CheckAnswer runs the local UnityEvents, then
 * broadcasts a telegram. The telegram's handlers set one of three exclusive states (empty,
 * correct, wrong) and toggle the two UI objects. The master client replays the current state to
 * each joining player, so late joiners see the same marker.
 */
using Autohand;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;

public class PsycAnswerCheckerBrainMatching : VXRLCallbacksPun, ILazyTelegram
{
    private PhotonView photon_view;

    [SerializeField] private string answer;
    private string selected_answer;

    private PlacePoint place_point;

    [SerializeField] private GameObject right_ui, wrong_ui;

    [SerializeField]
    private UnityEvent OnRight, OnWrong;

    /// <summary>
    /// Starts true, so a player who joins before any check is sent a reset.
    /// </summary>
    bool isEmpty = true;
    bool isCorrect;
    bool isWrong;

    public void LazyRegister()
    {
        Telegram.Register("answer_check_right", photon_view, Correct);
        Telegram.Register("answer_check_wrong", photon_view, Wrong);
        Telegram.Register("answer_reset", photon_view, ResetDropZone);
    }
    private void Awake()
    {
        photon_view = GetComponent<PhotonView>();
        // Requires the parent to carry a PlacePoint, because CheckAnswer dereferences it.
        place_point = transform.parent.GetComponent<PlacePoint>();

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
            if (isCorrect)
            {
                photon_view.SendTelegram("answer_check_right", newPlayer);
            }
            else if (isWrong)
            {
                photon_view.SendTelegram("answer_check_wrong", newPlayer);
            }
            // The Set methods keep the three flags exclusive, so at most one telegram goes to the
            // joiner.
            if (isEmpty)
            {
                photonView.SendTelegram("answer_reset", newPlayer);
            }
        }
    }

    public void CheckAnswer()
    {
        // With nothing placed, no event fires and no state changes.
        if (place_point.placedObject != null)
        {
            selected_answer = place_point.placedObject.name;
            // This is an exact, case-sensitive match on the GameObject name; an instance named
            // Brain(Clone) would not equal Brain.
            if (selected_answer == answer)
            {
                // The UnityEvents fire only on the client that ran the check, while the marker
                // change reaches everyone.
                OnRight?.Invoke();
                SyncAnswerCheckRight();
            }
            else
            {
                OnWrong?.Invoke();
                SyncAnswerCheckWrong();
            }
        }
    }
    public void SyncAnswerCheckRight()
    {
        photon_view.SendTelegram("answer_check_right", RpcTarget.All);
    }

    public void SyncAnswerCheckWrong()
    {
        photon_view.SendTelegram("answer_check_wrong", RpcTarget.All);
    }

    public void SyncReset()
    {
        photon_view.SendTelegram("answer_reset", RpcTarget.All);
    }

    void Correct()
    {
        SetCorrect();
        right_ui.SetActive(true);
        wrong_ui.SetActive(false);
    }

    void Wrong()
    {
        SetWrong();
        wrong_ui.SetActive(true);
        right_ui.SetActive(false);
    }

    public void ResetDropZone()
    {
        SetEmpty();
        right_ui.SetActive(false);
        wrong_ui.SetActive(false);
    }

    void SetEmpty()
    {
        isEmpty = true;
        isWrong = false;
        isCorrect = false;
    }
    void SetCorrect()
    {
        isCorrect = true;
        isWrong = false;
        isEmpty = false;
    }
    void SetWrong()
    {
        isWrong = true;
        isEmpty = false;
        isCorrect = false;
    }
}
