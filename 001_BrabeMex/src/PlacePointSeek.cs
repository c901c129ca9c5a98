/*
 * Sorts objects placed on the sibling PlacePoint. A Grabbable found in the accepted list raises
 * onAccept, and any other raises onDeny. Every removal raises onRemove, whether the object was
 * accepted or not.
 */
using Autohand;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(PlacePoint))]
public class PlacePointSeek : MonoBehaviour
{
    public UnityEvent<Grabbable> onRemove;

    public UnityEvent<Grabbable> onAccept;

    public UnityEvent<Grabbable> onDeny;

    [SerializeField]
    private List<Grabbable> accepted = new List<Grabbable>();

    private PlacePoint placePoint;

    private void Awake()
    {
        placePoint = GetComponent<PlacePoint>();
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps one subscription while enabled, so
    /// re-enabling doesn't fire the events twice.
    /// </summary>
    private void OnEnable()
    {
        placePoint = GetComponent<PlacePoint>();

        placePoint.OnPlaceEvent += Check;
        placePoint.OnRemoveEvent += Remove;
    }

    private void OnDisable()
    {
        placePoint.OnPlaceEvent -= Check;
        placePoint.OnRemoveEvent -= Remove;
    }

    private void Check(PlacePoint point, Grabbable grabbable)
    {
        // An empty accepted list sends every placement to Deny.
        if (accepted.Contains(grabbable))
        {
            Accept(grabbable);
        } else
        {
            Deny(grabbable);
        }
    }

    private void Remove(PlacePoint point, Grabbable grabbable)
    {
        onRemove?.Invoke(grabbable);
    }

    /// <summary>
    /// Public, so other code can raise onAccept or onDeny without a placement.
    /// </summary>
    public void Accept(Grabbable grabbable)
    {
        onAccept?.Invoke(grabbable);
    }

    public void Deny(Grabbable grabbable)
    {
        onDeny?.Invoke(grabbable);
    }

}
