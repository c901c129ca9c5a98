/*
 * Counts lifting reps through a trigger. On the master client, a collider for which
 * IsTaggedAs("weight") holds sends the SendRepsNetworked telegram to all clients on entering. Each
 * client's SendReps then increments reps and raises OnRepComplete and onRep. Leaving the trigger
 * raises onRepExit locally on every client, without the master check.
 */
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using BrareVioToolkit;
using BrabeMex.Misc;
using Photon.Pun;

[RequireComponent(typeof(BoxCollider))]
public class RepCounter : MonoBehaviour, ILazyTelegram
{

    public delegate void RepComplete();
    public UnityEvent onRep;
    public UnityEvent onRepExit;

    public RepComplete OnRepComplete;

    public int reps = 0;

    #region Network
    private PhotonView photonView;

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }

    public void LazyRegister()
    {
        if (!photonView) Awake();
        Telegram.Register("SendRepsNetworked", photonView, SendReps);
    }
    #endregion
    private void SendReps()
    {
        reps = reps + 1;
        // Invoked without a null check, so it needs a subscriber such as the one
        // NutritionGameManager adds in Start.
        OnRepComplete();
        onRep?.Invoke();
    }

    private void SendRepsNetworked()
    {
        photonView.SendTelegram("SendRepsNetworked", RpcTarget.All);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.IsTaggedAs("weight") && PhotonNetwork.IsMasterClient)
        {
            SendRepsNetworked();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.IsTaggedAs("weight"))
        {
            onRepExit?.Invoke();
        }
    }
}
