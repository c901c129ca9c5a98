/*
 * Swaps an object between the poses of TransA and TransB, tweening position and rotation to the
 * opposite pose over TransitionTime and keeping a list of objects active meanwhile.
 * MoveObjectOnNetwork sends a telegram that LazyRegister binds to MoveObject on each client;
 * arrivals during a move are counted in PendingNetworkMoves and replayed by the coroutine once
 * IsMoving clears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;

// A simpler, generic way of moving objects between transforms over a TransitionTime
// Optionally, set objects to be active during the transition and not active when the transition is complete
public class GenericMovable : MonoBehaviour, ILazyTelegram
{
    [ShowIf("IsNetworked")]
    [SerializeField] private PhotonView photonView;

    [Header("Object to Move")]
    [SerializeField] private GameObject GO;

    [Header("Move between Transforms")]
    [SerializeField] private Transform TransA;
    [SerializeField] private Transform TransB;

    [Header("Time to complete Transition")]
    [SerializeField] private float TransitionTime = 1f;

    [Header("Enable object while moving")]
    [SerializeField] private List<GameObject> SetObjectsActiveIfMoving;

    [Header("Follow fule of Animation; Slow In, Slow Out")]
    [SerializeField] private bool IsSlowInSlowOut = true;


    private bool IsMoving;

    /// <summary>
    /// Telegrams that arrived while a move was running, each waiting to be replayed.
    /// </summary>
    private int PendingNetworkMoves;

    private const string TelegramName = "GenericMovable_MoveObject";

    /// <summary>
    /// A received telegram runs MoveObject locally on each client, after any transition in progress.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register(TelegramName, photonView, () => { if (IsMoving) { PendingNetworkMoves++; return; } MoveObject(); });
    }

    public void MoveObject()
    {
        if (IsMoving) return;

        // Unity's == on Vector3 and Quaternion allows only tiny error, so the object must rest at
        // one pose; anywhere else the call returns and nothing moves.
        if (GO.transform.position == TransA.position && GO.transform.rotation == TransA.rotation)
        {
            if (IsSlowInSlowOut)
            {
                LeanTween.move(GO, TransB.position, TransitionTime).setEaseInOutCubic();
                LeanTween.rotate(GO, TransB.eulerAngles, TransitionTime).setEaseInOutCubic();
            }
            else
            {
                LeanTween.move(GO, TransB.position, TransitionTime);
                LeanTween.rotate(GO, TransB.eulerAngles, TransitionTime);
            }
        }
        else if (GO.transform.position == TransB.position && GO.transform.rotation == TransB.rotation)
        {
            if (IsSlowInSlowOut)
            {
                LeanTween.move(GO, TransA.position, TransitionTime).setEaseInOutCubic();
                LeanTween.rotate(GO, TransA.eulerAngles, TransitionTime).setEaseInOutCubic();
            }
            else
            {
                LeanTween.move(GO, TransA.position, TransitionTime);
                LeanTween.rotate(GO, TransA.eulerAngles, TransitionTime);
            }
        }
        else
        {
            return;
        }

        // StartCoroutine runs up to the first yield at once, so IsMoving is already true before
        // this method returns.
        StartCoroutine(EnableObjectsWhileMoving());
    }

    public void MoveObjectOnNetwork()
    {
        photonView.SendTelegram(TelegramName, RpcTarget.AllBuffered);
    }

    IEnumerator EnableObjectsWhileMoving()
    {
        IsMoving = true;

        // set objects active while moving
        foreach (GameObject obj in SetObjectsActiveIfMoving)
        {
            obj.SetActive(true);
        }

        // The end of a move is timed by this wait, not reported by LeanTween, so it relies on both
        // lasting TransitionTime.
        yield return new WaitForSeconds(TransitionTime);

        // set objects to not active when done moving
        foreach (GameObject obj in SetObjectsActiveIfMoving)
        {
            obj.SetActive(false);
        }

        IsMoving = false;

        if (PendingNetworkMoves > 0)
        {
            PendingNetworkMoves--;
            // Replays one queued move; that move's own coroutine replays the next, so queued moves
            // run in turn, each reversing direction.
            MoveObject();
        }
    }
}
