/*
 * Syncs a place point across Photon clients through named telegrams. The client that owns the
 * placed object's PhotonView fires the local events and sends "placepoint_place" or
 * "placepoint_remove" with that view's ID. The other clients reach Place or Remove on their copy
 * through the handlers bound in LazyRegister. Non-master clients, once in a room, ask the master
 * for its current placed object. Grabbing this object's own Grabbable starts a loop that requests
 * ownership of the placed object.
 */
using System.Collections;
using Autohand;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using BrabeMex.Misc;

[RequireComponent(typeof(PhotonView))]
public class PlacePointNetworked : PlacePoint, IInit, ILazyTelegram, IPunInstantiateMagicCallback
{
    /// <summary>
    /// When false, CanPlace also matches the Unity tag through CompareTag, and because that test is
    /// joined with ||, it applies whatever nameCompareType is.
    /// </summary>
    public bool ignoreUnityTags;
    private PhotonView photonView;
    /// <summary>
    /// Set only on non-master clients once the sync request is sent, so later Awake or OnEnable
    /// calls don't ask again.
    /// </summary>
    private bool successfulInit;
    private WaitForSeconds ownershipCheckDelay;

    /// <summary>
    /// The local events fire only on the client that owns the placed object, before the telegram
    /// goes out.
    /// </summary>
    public UnityEvent OnPlaceLocal;
    public UnityEvent OnRemoveLocal;
    public UnityPlacePointEvent OnPlaceLocalWithRefs;
    
    public UnityPlacePointEvent OnRemoveLocalWithRefs;
    private bool disableWithoutRemoving;

    protected override void Awake()
    {
        ownershipCheckDelay = new WaitForSeconds(0.05f);
        // The view may already have been cached by LazyRegister, and Awake can run again through
        // Init or OnPhotonInstantiate.
        if (photonView == null)
        {
            photonView = GetComponent<PhotonView>();
        }
        
        if (!successfulInit)
        {
            StartCoroutine(RequestWhenReady());
        }

        base.Awake();
    }

    protected override void OnEnable()
    {
        // Listeners are added on every enable and removed in OnDisable, so they don't pile up
        // across enable cycles.
        if (TryGetComponent(out Grabbable grab))
        {
            grab.onGrab.AddListener(GetOwnershipOfPlacedObject);
        }
        
        OnPlace.AddListener(PlaceObject);
        OnRemove.AddListener(RemoveObject);
        base.OnEnable();
        
        if (!successfulInit)
        {
            StartCoroutine(RequestWhenReady());
        }
    }

    protected override void OnDisable()
    {
        if (TryGetComponent(out Grabbable grab))
        {
            grab.onGrab.RemoveListener(GetOwnershipOfPlacedObject);
        }

        OnPlace.RemoveListener(PlaceObject);
        OnRemove.RemoveListener(RemoveObject);
        // Disabling without removing skips the base OnDisable and only stops checkRoutine; the
        // flag is then cleared so the next disable runs normally.
        if (disableWithoutRemoving)
        {
            StopCoroutine(checkRoutine);
        }
        else
        {
            base.OnDisable();
        }

        disableWithoutRemoving = false;
    }
    
    public void DisableWithoutRemoving()
    {
        // The flag must be set before enabled is cleared, because Unity calls OnDisable during
        // that assignment.
        disableWithoutRemoving = true;
        enabled = false;
    }

    public override bool CanPlace(Grabbable placeObj, bool checkRoot = true)
    {
        //Check the grabbable root object if this component doesn't allow holding
        if (checkRoot)
        {
            // The root is checked with checkRoot false, so the recursion goes one level only, and
            // a root that fits is enough even if placeObj itself would not fit.
            if (CanPlace(placeObj.rootGrabbable, false))
                return true;
        }
        
        //Check if placeObj is placeable in this
        if (placedObject != null)
            return false;
        if (!placeObj.parentOnGrab && parentGrabbable != null)
            return false;
        if (heldPlaceOnly && placeObj.HeldCount() == 0)
            return false;
        if (onlyAllows.Count > 0 && onlyAllows.Contains(placeObj) == false)
            return false;
        if (dontAllows.Count > 0 && dontAllows.Contains(placeObj) == true)
            return false;
        if (placeNames.Length == 0 && blacklistNames.Length == 0)
            return true;
        
        
        // The blacklist is checked first, so a name that appears in both lists is rejected.
        if (blacklistNames.Length != 0)
        {
            foreach (var blacklist in blacklistNames)
            {
                if (nameCompareType == PlacePointNameType.name && placeObj.name.Contains(blacklist))
                    return false;
                if (nameCompareType == PlacePointNameType.tag &&
                    placeObj.gameObject.IsTaggedAs(blacklist) ||
                    !ignoreUnityTags && placeObj.CompareTag(blacklist))
                    return false;
            }
        }

        // For example, an object named "Key_01" fits placeNames {"Key"} under name comparison; an
        // empty placeNames list accepts anything not blacklisted.
        if (placeNames.Length != 0)
        {
            foreach (var compareName in placeNames)
            {
                if (nameCompareType == PlacePointNameType.name && placeObj.name.Contains(compareName))
                    return true;
                if (nameCompareType == PlacePointNameType.tag &&
                    placeObj.gameObject.IsTaggedAs(compareName) ||
                    !ignoreUnityTags && placeObj.CompareTag(compareName))
                    return true;
            }
        }
        else
            return true;

        return false;

    }

    void PlaceObject(PlacePoint p, Grabbable g)
    {
        // Only the owner of the placed object's view broadcasts, so each placement is sent once
        // rather than by every client.
        PhotonView pV = g.gameObject.GetPhotonView();
        if (!pV.IsMine) return;
        
        // Outside a room, the events and the telegram wait in a coroutine, but the
        // IPlacePointEvents handlers below are still told at once.
        if (!PhotonNetwork.InRoom)
        {
            StartCoroutine(WaitUntilConnectedToPlace(RpcTarget.Others, g, pV.ViewID));
        }
        else
        {
            OnPlaceLocal?.Invoke();
            OnPlaceLocalWithRefs?.Invoke(p, g);
            photonView.SendTelegram("placepoint_place", RpcTarget.Others, pV.ViewID);
        }
        

        // Objects tagged "child_grabbable" also collect handlers from their parents; other objects
        // collect them only from their own GameObject.
        IPlacePointEvents[] attachedToPlacePointKit = g.gameObject.IsTaggedAs("child_grabbable")
            ? g.GetComponentsInParent<IPlacePointEvents>()
            : g.GetComponents<IPlacePointEvents>();
        
        foreach (IPlacePointEvents placePointEvents in attachedToPlacePointKit)
        {
            placePointEvents.AttachedToPlacePoint(g, this);
        }
    }

    void RemoveObject(PlacePoint p, Grabbable g)
    {
        // The kinematic reset runs on every client, while the events and the telegram below run
        // only for the owner.
        if (g.TryGetComponent(out GrabbableNetworkController gc))
        {
            gc.ResetObjectKinematic();
        }

        PhotonView pV = g.gameObject.GetPhotonView();
        
        if (pV.IsMine)
        {
            OnRemoveLocal?.Invoke();
            OnRemoveLocalWithRefs?.Invoke(p, g);
            photonView.SendTelegram("placepoint_remove", RpcTarget.Others, pV.ViewID);
            
            IPlacePointEvents[] attachedToPlacePointKit = g.gameObject.IsTaggedAs("child_grabbable")
                ? g.GetComponentsInParent<IPlacePointEvents>()
                : g.GetComponents<IPlacePointEvents>();
            
            foreach (IPlacePointEvents placePointEvents in attachedToPlacePointKit)
            {
                placePointEvents.RemovedFromPlacePoint(g, this);
            }
        }
    }
    
    private void PlaceOnNetwork(int viewID)
    {
        // This is the receiving side of "placepoint_place": it looks up the grabbable by view ID,
        // places it locally and tells its handlers.
        if (PhotonNetwork.GetPhotonView(viewID).TryGetComponent(out Grabbable g))
        {
            Place(g);
            
            IPlacePointEvents[] attachedToPlacePointKit = g.gameObject.IsTaggedAs("child_grabbable")
                ? g.GetComponentsInParent<IPlacePointEvents>()
                : g.GetComponents<IPlacePointEvents>();
            
            foreach (IPlacePointEvents placePointEvents in attachedToPlacePointKit)
            {
                placePointEvents.AttachedToPlacePoint(g, this);
            }
        }
    }

    private void RemoveOnNetwork(int viewId)
    {
        // Remove runs before the lookup, so the point is cleared even when the view has no
        // Grabbable.
        Remove();
        if (PhotonNetwork.GetPhotonView(viewId).TryGetComponent(out Grabbable g))
        {
            IPlacePointEvents[] attachedToPlacePointKit = g.gameObject.IsTaggedAs("child_grabbable")
                ? g.GetComponentsInParent<IPlacePointEvents>()
                : g.GetComponents<IPlacePointEvents>();
            
            foreach (IPlacePointEvents placePointEvents in attachedToPlacePointKit)
            {
                placePointEvents.RemovedFromPlacePoint(g, this);
            }   
        }
    }

    void ProcessSyncRequest(Player player)
    {
        // Only the master answers sync requests; it replies to the asking player alone and sends
        // nothing when the point is empty.
        if (!PhotonNetwork.IsMasterClient)
        {
            Debug.LogError($"Tried to process request from {player} while not on  master! Aborting...");
            return;
        }
        
        if (!placedObject) return;
        
        PhotonView pV = placedObject.gameObject.GetPhotonView();
        if (!pV) return;
        
        if (!PhotonNetwork.InRoom)
        {
            StartCoroutine(WaitUntilConnectedToPlace(player, pV.ViewID));
        }
        else
        {
            photonView.SendTelegram("placepoint_place", player, pV.ViewID);
        }
    }

    private IEnumerator WaitUntilConnectedToPlace(Player player, int viewID)
    {
        while (!PhotonNetwork.InRoom)
        {
            yield return null;
        }
        
        photonView.SendTelegram("placepoint_place", player, viewID);
    }

    private IEnumerator WaitUntilConnectedToPlace(RpcTarget rpcTarget, Grabbable grabbable, int viewID)
    {
        while (!PhotonNetwork.InRoom)
        {
            yield return null;
        }
        
        // Fires the same local events as the in-room branch of PlaceObject before sending.
        OnPlaceLocal?.Invoke();
        OnPlaceLocalWithRefs?.Invoke(this, grabbable);
        photonView.SendTelegram("placepoint_place", rpcTarget, viewID);
    }

    public void LazyRegister()
    {
        if (photonView == null)
        {
            photonView = GetComponent<PhotonView>();
        }
        // The view is looked up here if Awake has not cached it yet; each telegram name maps to
        // the handler whose parameter type matches what the sender passes.
        Telegram.Register("placepoint_place", photonView, new System.Action<int>(PlaceOnNetwork));
        Telegram.Register("placepoint_remove", photonView, new System.Action<int>(RemoveOnNetwork));
        Telegram.Register("request_sync_placepoint", photonView, new System.Action<Player>(ProcessSyncRequest));
    }

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        // Awake is run by hand only while the component is disabled, and its sync request is
        // skipped once successfulInit is set.
        if (!enabled)
        {
            Awake();
        }
    }

    public void Init()
    {
        if (!enabled)
        {
            Awake();
        }
    }

    private IEnumerator RequestWhenReady()
    {
        // The local player is sent so the master can address its reply; the master itself sends no
        // request.
        yield return new WaitUntil(() => PhotonNetwork.InRoom);
        
        if (!PhotonNetwork.IsMasterClient)
        {
            successfulInit = true;
            photonView.SendTelegram("request_sync_placepoint", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer);
        }
    }
    
    private void GetOwnershipOfPlacedObject(Hand h, Grabbable g)
    {
        StartCoroutine(AttemptPlacedObjectOwnership());
    }
    
    private IEnumerator AttemptPlacedObjectOwnership()
    {
        if (!placedObject)
        {
            yield break;
        }
        
        PhotonView pV = placedObject.gameObject.GetPhotonView();
        
        if (!pV)
        {
            yield break;
        }
        
        // Requests ownership every 0.05 seconds until this client owns the view or the placed
        // object stops being grabbable.
        while (placedObject.isGrabbable && !pV.IsMine)
        {
            pV.RequestOwnership();
            yield return ownershipCheckDelay;
        }

        if (pV.OwnershipTransfer != OwnershipOption.Takeover)
        {
            Debug.LogError($"Grabbing may not work properly on {pV.gameObject.name} because its Ownership Transfer is not set to 'Takeover'");
        }
    }
}
