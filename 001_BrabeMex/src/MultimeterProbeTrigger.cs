/*
 * A TaggedOverlapChecker that reports objects entering and leaving through UnityEvents carrying
 * the terminal polarity. It replaces the base placement logic: Place snaps, releases and
 * optionally freezes a grabbable, and marks a MultimeterProbe as inside. RemovePlacedObject undoes
 * those changes. placedObject and placedObjDetectionMode are shared between the two, so removal
 * restores the collision mode saved when the object was placed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MultimeterProbeTrigger : TaggedOverlapChecker
{
    [Header("Probe")]
    [SerializeField] private bool isPositiveTerminal = true;

    [Header("Probe Events")]
    public MultimeterProbeUnityEvent onProbeEnter;
    public MultimeterProbeUnityEvent onProbeExit;

    /// <summary>
    /// A concrete serializable subclass so the two-argument event can be set up in the Inspector.
    /// </summary>
    [System.Serializable]
    public class MultimeterProbeUnityEvent : UnityEvent<GameObject, bool> { }

    public bool IsPositiveTerminal => isPositiveTerminal;

    protected override void OnObjectEntered(GameObject obj)
    {
        onProbeEnter?.Invoke(obj, isPositiveTerminal);
    }

    protected override void OnObjectExited(GameObject obj)
    {
        onProbeExit?.Invoke(obj, isPositiveTerminal);
    }

    //this overrides, to make sure the multimeter probes can be placed in the points. because they override the "canPlace" bool to not work with custom placepoints.
    public override void Place(Autohand.Grabbable grabbable)
    {
        if (!actsAsPlacePoint)
            return;

        if (grabbable == null)
            return;

        // With onlyAllowOnePlacedObject set, a second object is refused; otherwise the earlier one
        // is released below.
        if (onlyAllowOnePlacedObject  && placedObject != null)
            return;

        // Only one placement is tracked, so an object already placed is released before another
        // takes its place.
        if (placedObject != null)
            RemovePlacedObject();

        // Detaches the grabbable from any previous place point so it is not held by two points at
        // once.
        if (grabbable.placePoint != null)
            grabbable.placePoint.Remove(grabbable);

        if (grabbable.GetComponent<MultimeterProbe>())
            grabbable.GetComponent<MultimeterProbe>().isInsideCustomMultimeterPlacepoint = true;

        placedObject = grabbable;
        placedObject.SetPlacePoint(null);

        if (forceHandRelease || disableRigidbodyOnPlace)
        {
            // Forces a release only when something is holding it, and releases its grabbable
            // children too.
            if (grabbable.HeldCount(true, true, true) > 0)
            {
                grabbable.ForceHandsRelease();
                foreach (var child in grabbable.grabbableChildren)
                    child.ForceHandsRelease();
            }
        }

        if (parentOnPlace)
        {
            Debug.LogError("Set parent trigger");
            grabbable.transform.parent = transform;
        }

        if (matchPosition)
            grabbable.transform.position = PlacedOffset.position;

        if (matchRotation)
            grabbable.transform.rotation = PlacedOffset.rotation;

        if (grabbable.body != null)
        {
            grabbable.body.linearVelocity = Vector3.zero;
            grabbable.body.angularVelocity = Vector3.zero;
            // Saved before any change so RemovePlacedObject can put the original mode back.
            placedObjDetectionMode = grabbable.body.collisionDetectionMode;

            // Made kinematic only when the rigidbody is not about to be deactivated anyway.
            if (makePlacedKinematic && !disableRigidbodyOnPlace)
            {
                grabbable.body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                grabbable.body.isKinematic = true;
            }
        }

        StopHighlight();

        // RemovePlacedObject unsubscribes from the same child list.
        foreach (var child in grabbable.grabbableChildren)
            child.OnGrabEvent += OnPlacedObjectChildGrabbed;

        if (disableRigidbodyOnPlace)
            grabbable.DeactivateRigidbody();

        if (disableGrabOnPlace)
            grabbable.isGrabbable = false;
    }
    

    /// <summary>
    /// Restores the rigidbody, collision mode, probe flag and grabbability, then clears
    /// placedObject; parent and kinematic state are left as they are.
    /// </summary>
    public override void RemovePlacedObject()
    {
        if (placedObject == null)
            return;

        // Kept in a local because placedObject is cleared at the end.
        Autohand.Grabbable removedObject = placedObject;

        foreach (var child in removedObject.grabbableChildren)
            child.OnGrabEvent -= OnPlacedObjectChildGrabbed;

        if (disableRigidbodyOnPlace)
            removedObject.ActivateRigidbody();

        if (removedObject.body != null)
            removedObject.body.collisionDetectionMode = placedObjDetectionMode;

        if (removedObject.GetComponent<MultimeterProbe>())
            removedObject.GetComponent<MultimeterProbe>().isInsideCustomMultimeterPlacepoint = false;

        if (disableGrabOnPlace)
            removedObject.isGrabbable = true;

        placedObject = null;
 }
}
