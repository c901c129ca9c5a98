/*
 * Runs a placement slot on trigger callbacks and grab events. A held grabbable that enters becomes
 * the one highlighted body, and its release leads to Place. Once placed, its next grab leads back
 * to Remove or, when locked, to forcing the hand off. Each stage subscribes to one grabbable event
 * and unsubscribes when it ends.
 */
using System;
using Autohand;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A trigger zone that holds one rigidbody. A held grabbable entering the trigger highlights the
/// point; let go there, it is placed: snapped to this transform (not parented, see
/// FakeParentDalmebexPlacePoint) and made kinematic. Grabbing it again removes it, unless the point
/// was made non-removable, which keeps it locked until a forced Remove.
/// </summary>
public class DalmebexPlacePoint : MonoBehaviour
{
    [SerializeField] private bool removable = true;

    public UnityEvent onPlace = new UnityEvent();
    public UnityEvent onRemove = new UnityEvent();
    public UnityEvent onHighlight = new UnityEvent();
    public UnityEvent onStopHighlight = new UnityEvent();

    public event Action<Rigidbody> onPlaceRigidbody;
    public event Action<Rigidbody> onRemoveRigidbody;
    public event Action<Rigidbody> onHighlightRigidbody;
    public event Action<Rigidbody> onStopHighlightRigidbody;

    private Rigidbody placedBody;
    private Grabbable placedGrab;
    /// <summary>
    /// Saved on Place and restored on Remove, so a body that was already kinematic stays kinematic.
    /// </summary>
    private bool placedWasKinematic;

    private Rigidbody highlightBody;
    private Grabbable highlightGrab;

    public bool GetIsPlaced => placedBody != null;

    public GameObject GetPlacedObject => placedBody != null ? placedBody.gameObject : null;

    public bool IsRemovable => removable;

    public void SetRemoveable(bool value)
    {
        removable = value;
    }

    public void Place(Grabbable grabbable)
    {
        if (grabbable == null) return;
        Rigidbody body = grabbable.GetComponent<Rigidbody>();
        // A point already holding a body ignores further placements.
        if (body == null || placedBody != null) return;

        // Ending the highlight first drops the release subscription that led here.
        if (highlightBody == body) StopHighlight();
        grabbable.ForceHandsRelease();

        placedBody = body;
        placedGrab = grabbable;
        placedWasKinematic = body.isKinematic;
        // Kinematic, so physics does not move the body away from the snapped pose.
        body.isKinematic = true;
        body.transform.SetPositionAndRotation(transform.position, transform.rotation);
        grabbable.OnGrabEvent += OnPlacedGrabbed;

        PlacePointSubject subject = body.GetComponent<PlacePointSubject>();
        if (subject != null) subject.currentPlace = this;

        onPlace?.Invoke();
        onPlaceRigidbody?.Invoke(body);
    }

    /// <summary>
    /// Lets go of the placed object. A non-removable point only lets go when forced.
    /// </summary>
    public void Remove(bool force)
    {
        if (placedBody == null) return;
        if (!removable && !force) return;

        Rigidbody body = placedBody;
        placedGrab.OnGrabEvent -= OnPlacedGrabbed;
        // The fields are cleared before the events fire, so listeners already see GetIsPlaced as
        // false.
        placedBody = null;
        placedGrab = null;
        body.isKinematic = placedWasKinematic;

        PlacePointSubject subject = body.GetComponent<PlacePointSubject>();
        // Cleared only when the subject still names this point, so a subject already claimed by
        // another point keeps that place.
        if (subject != null && subject.currentPlace == this) subject.currentPlace = null;

        onRemove?.Invoke();
        onRemoveRigidbody?.Invoke(body);
    }

    private void OnPlacedGrabbed(Hand hand, Grabbable grabbable)
    {
        if (removable)
        {
            Remove(false);
            return;
        }
        // Locked in place: the hand can't take it.
        grabbable.ForceHandsRelease();
        // Snaps the body back to the point in case the grab moved it.
        grabbable.transform.SetPositionAndRotation(transform.position, transform.rotation);
    }

    private void OnTriggerEnter(Collider other)
    {
        Rigidbody body = other.attachedRigidbody;
        // Trigger enter fires for each collider, so a body already placed or highlighted here is
        // skipped.
        if (body == null || body == placedBody || body == highlightBody) return;
        Grabbable grabbable = body.GetComponent<Grabbable>();
        if (grabbable == null || !grabbable.IsHeld()) return;

        // A new held body takes over from any earlier highlight.
        StopHighlight();
        highlightBody = body;
        highlightGrab = grabbable;
        grabbable.OnReleaseEvent += OnHighlightReleased;
        onHighlight?.Invoke();
        onHighlightRigidbody?.Invoke(body);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.attachedRigidbody != null && other.attachedRigidbody == highlightBody) StopHighlight();
    }

    private void OnHighlightReleased(Hand hand, Grabbable grabbable)
    {
        // A release from one hand while another hand still holds the body does not place it.
        if (grabbable.IsHeld()) return;
        StopHighlight();
        Place(grabbable);
    }

    private void StopHighlight()
    {
        if (highlightBody == null) return;
        Rigidbody body = highlightBody;
        highlightGrab.OnReleaseEvent -= OnHighlightReleased;
        highlightBody = null;
        highlightGrab = null;
        onStopHighlight?.Invoke();
        onStopHighlightRigidbody?.Invoke(body);
    }

    private void OnDisable()
    {
        // Only the highlight ends here; a placed body stays placed and stays subscribed.
        StopHighlight();
    }
}
