/*
 * Puts interactables back to their reset pose while they stay outside this trigger. An exit adds
 * the matching controller to a pending list, and re-entry removes it. FixedUpdate resets the
 * transform and kinematic state of every listed controller on each physics step.
 */
using Autohand;
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PropertyBarrier : MonoBehaviour
{
    public List<GrabbableNetworkController> Interactables = new List<GrabbableNetworkController>();

    [SerializeField]
    private PropertyManager propertyManager;

    private readonly List<GrabbableNetworkController> _recentlyLeft = new List<GrabbableNetworkController>();

    public PropertyManager GetPropertyManager => propertyManager;

    void OnTriggerEnter(Collider other)
    {
        // A collider on a GrabbableChild is mapped to its grab parent, because Interactables is
        // matched by the controller's own transform. Colliders with no match are ignored.
        var collTransform = other.transform;
        if (other.TryGetComponent(out GrabbableChild gc))
        {
            collTransform = gc.grabParent.transform;
        }
        var grabC = Interactables.Find(t => t.transform == collTransform);
        if (grabC != null && _recentlyLeft.Contains(grabC))
        {
            _recentlyLeft.Remove(grabC);
        }
    }

    void OnTriggerExit(Collider other)
    {
        var collTransform = other.transform;
        if (other.TryGetComponent(out GrabbableChild gc))
        {
            collTransform = gc.grabParent.transform;
        }
        var grabC = Interactables.Find(t => t.transform == collTransform);
        if (grabC != null)
        {
            // The controller is added even if it is already listed, and each enter removes only
            // one entry. A controller that leaves through two colliders therefore needs two
            // enters.
            _recentlyLeft.Add(grabC);
        }
    }

    private void FixedUpdate()
    {
        if (_recentlyLeft.Count <= 0)
        {
            return;
        }

        foreach (var t in _recentlyLeft)
        {
            t.ResetObjectTransform();
            t.ResetObjectKinematic();
        }
    }

    /// <summary>
    /// Releases any hands first, then resets every controller, whether it is inside the trigger or
    /// outside it.
    /// </summary>
    public void ResetAll()
    {
        foreach (var grabC in Interactables)
        {
            grabC.GetGrabbable.HandsRelease();
            grabC.ResetObjectTransform();
            grabC.ResetObjectKinematic();
        }
    }
}
