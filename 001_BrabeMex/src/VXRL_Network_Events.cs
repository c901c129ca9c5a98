/*
 * Passes Photon state on to UnityEvents wired in the inspector, in matching pairs: master or not,
 * view is mine or not, owner or not, controller or not. PhotonCheckState fires all four pairs and
 * runs after a module is joined and entered when CheckOnJoin is set; OnOwnershipTransfered fires
 * the three view pairs when CheckOnOwnerChange is set. Each invocation has its own try block, so a
 * failing listener is logged with the object's name and the remaining events still run.
 */
using UnityEngine;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using UMA;
using Photon.Voice.PUN;
using Autohand;
using ExitGames.Client.Photon;
using UnityEngine.Events;
using Newtonsoft.Json;
using BrabeMex.Startup;

public class VXRL_Network_Events : VXRLCallbacksPun, IPunOwnershipCallbacks
{
    /// <summary>
    /// Run PhotonCheckState from OnModuleJoinedAndEntered.
    /// </summary>
    [SerializeField]
    private bool CheckOnJoin = true;
    /// <summary>
    /// Rerun the view checks after ownership moves; off unless set in the inspector.
    /// </summary>
    [SerializeField]
    private bool CheckOnOwnerChange;
    /// <summary>
    /// When false, rooms whose name starts with Singleplayer fire none of the events.
    /// </summary>
    [SerializeField]
    private bool CheckIfSinglePlayer = true;
    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        if (CheckOnJoin) PhotonCheckState();
    }

    /// <summary>
    /// Ownership requests and failed transfers do nothing here; these bodies only satisfy
    /// IPunOwnershipCallbacks.
    /// </summary>
    public void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer)
    {
    }

    public void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest)
    {
    }

    /// <summary>
    /// targetView is never compared with this object's photonView, so any reported transfer reruns
    /// the checks against this object's own view.
    /// </summary>
    public void OnOwnershipTransfered(PhotonView targetView, Player previousOwner)
    {
        // InRoom is tested first so CurrentRoom is read only while in a room.
        if (!CheckIfSinglePlayer && PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name.StartsWith("Singleplayer")) return;
        if (CheckOnOwnerChange)
        {
            try
            {
                if (photonView.IsMine) IsMineEvent?.Invoke();
            }
            catch
            {
                Debug.LogError("IsMineEvent failed on " + this.gameObject.name);
            }
            try
            {
                if (!photonView.IsMine) NotMineEvent?.Invoke();
            }
            catch
            {
                Debug.LogError("NotMineEvent failed on " + this.gameObject.name);
            }
            try
            {
                if (photonView.AmOwner) AmOwnerEvent?.Invoke();
            }
            catch
            {
                Debug.LogError("AmOwnerEvent failed on " + this.gameObject.name);
            }
            try
            {
                if (!photonView.AmOwner) NotOwnedEvent?.Invoke();
            }
            catch
            {
                Debug.LogError("NotOwnedEvent failed on " + this.gameObject.name);
            }
            try
            {
                if (photonView.AmController) ControlledEvent?.Invoke();
            }
            catch
            {
                Debug.LogError("ControlledEvent failed on " + this.gameObject.name);
            }
            try
            {
                if (!photonView.AmController) NotControlledEvent?.Invoke();
            }
            catch
            {
                Debug.LogError("NotControlledEvent failed on " + this.gameObject.name);
            }
        }
    }

    /// <summary>
    /// In each pair one condition is the negation of the other, so one event of each pair fires per
    /// call.
    /// </summary>
    public void PhotonCheckState()
    {
        if (!CheckIfSinglePlayer && PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name.StartsWith("Singleplayer")) return;

        // Master status comes from PhotonNetwork; the other three pairs read this object's
        // photonView.
        try
        {
            if (PhotonNetwork.IsMasterClient) MasterEvent?.Invoke();
        }
        catch
        {
            Debug.LogError("MasterEvent failed on " + this.gameObject.name);
        }
        try
        {
            if (!PhotonNetwork.IsMasterClient) NotMasterEvent?.Invoke();
        }
        catch
        {
            Debug.LogError("NotMasterEvent failed on " + this.gameObject.name);
        }
        try
        {
            if (photonView.IsMine) IsMineEvent?.Invoke();
        }
        catch
        {
            Debug.LogError("IsMineEvent failed on " + this.gameObject.name);
        }
        try
        {
            if (!photonView.IsMine) NotMineEvent?.Invoke();
        }
        catch
        {
            Debug.LogError("NotMineEvent failed on " + this.gameObject.name);
        }
        try
        {
            if (photonView.AmOwner) AmOwnerEvent?.Invoke();
        }
        catch
        {
            Debug.LogError("AmOwnerEvent failed on " + this.gameObject.name);
        }
        try
        {
            if (!photonView.AmOwner) NotOwnedEvent?.Invoke();
        }
        catch
        {
            Debug.LogError("NotOwnedEvent failed on " + this.gameObject.name);
        }
        try
        {
            if (photonView.AmController) ControlledEvent?.Invoke();
        }
        catch
        {
            Debug.LogError("ControlledEvent failed on " + this.gameObject.name);
        }
        try
        {
            if (!photonView.AmController) NotControlledEvent?.Invoke();
        }
        catch
        {
            Debug.LogError("NotControlledEvent failed on " + this.gameObject.name);
        }
    }

    /// <summary>
    /// An event with no instance assigned is skipped by the ?. calls above.
    /// </summary>
    public UnityEvent MasterEvent;
    public UnityEvent NotMasterEvent;
    public UnityEvent IsMineEvent;
    public UnityEvent NotMineEvent;
    public UnityEvent AmOwnerEvent;
    public UnityEvent NotOwnedEvent;
    public UnityEvent ControlledEvent;
    public UnityEvent NotControlledEvent;
}
