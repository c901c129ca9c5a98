/*
 * Relays the state of the SelectionBubble on the same object to inspector-assigned UnityEvents.
 * Once the bubble reports ready, it subscribes to the grab, ungrab and photon-ownership events,
 * and immediately fires the handlers that match the bubble's current state. The bubble is cached
 * so the same handlers can be removed when this object is destroyed.
 */
using CreatorSpace;
using UnityEngine.Events;
using UnityEngine;

public class SelectionBubbleEvents : MonoBehaviour
{
    public UnityEvent OnGrab, OnUnGrab, OnPhotonMine, OnPhotonNotMine;

    SelectionBubble _bubbleCache;

    /// <summary>
    /// Each access builds a fresh delegate, but delegates for the same method and target compare
    /// equal, so the removals in OnDestroy still match the earlier additions.
    /// </summary>
    System.Action<SelectionBubble> OnGrabAction => new(OnGrabMethod);
    System.Action<SelectionBubble> OnUnGrabAction => new(OnUnGrabMethod);
    System.Action<SelectionBubble> OnPhotonMineAction => new(OnPhotonMineMethod);
    System.Action<SelectionBubble> OnPhotonNotMineAction => new(OnPhotonNotMineMethod);

    void OnGrabMethod(SelectionBubble bubble)
    {
        OnGrab?.Invoke();
    }
    void OnUnGrabMethod(SelectionBubble bubble)
    {
        OnUnGrab?.Invoke();

    }
    void OnPhotonMineMethod(SelectionBubble bubble)
    {
        OnPhotonMine?.Invoke();

    }
    void OnPhotonNotMineMethod(SelectionBubble bubble)
    {
        OnPhotonNotMine?.Invoke();

    }


    void Start()
    {
        SelectionBubble.OnBubbleReady(gameObject, (bubble => {
            this._bubbleCache = bubble;
            bubble.GrabbedEvent += OnGrabAction;
            bubble.UngrabbedEvent += OnUnGrabAction;
            bubble.PhotonMineEvent += OnPhotonMineAction;
            bubble.PhotonNotMineEvent += OnPhotonNotMineAction;
            // Replays the current ownership and grab state, because events raised before this
            // subscription would otherwise never reach the listeners.
            if(bubble.photonView.IsMine)
            {
                OnPhotonMineMethod(bubble);
            }
            else
            {
                OnPhotonNotMineMethod(bubble);
            }
            if (bubble.IsDistanceGrabbed() || bubble.IsAutoHandGrabbed())
                OnGrabMethod(bubble);
        }));
        

    }

    void OnDestroy()
    {
        // Removes the same four handlers added in the ready callback.
        this._bubbleCache.GrabbedEvent -= OnGrabAction;
            _bubbleCache.UngrabbedEvent -= OnUnGrabAction;
            _bubbleCache.PhotonMineEvent -= OnPhotonMineAction;
            _bubbleCache.PhotonNotMineEvent -= OnPhotonNotMineAction;
    }
}
