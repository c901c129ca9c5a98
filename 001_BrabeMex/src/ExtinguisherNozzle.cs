/*
 * Lets the nozzle be held apart from the extinguisher: releasing the nozzle puts it back under its
 * starting parent, and releasing the extinguisher body while the nozzle is held forces the nozzle
 * out of the hand.
 */
using UnityEngine;
using UnityEngine.Events;
using Autohand;

public class ExtinguisherNozzle : MonoBehaviour
{
    Grabbable grabbable;
    [SerializeField] private FireExtinguisher extinguisher;
    private Transform originalParent;

    void Start()
    {
        grabbable = GetComponent<Grabbable>();
        grabbable.OnReleaseEvent += OnRelease;
        extinguisher.grabComponent.OnReleaseEvent += OnExtinguisherRelease;
        originalParent = transform.parent;
    }

    private void OnExtinguisherRelease(Hand hand, Grabbable grabbable)
    {
        // Only acts while the nozzle is held; otherwise releasing the body leaves the nozzle
        // alone.
        if (!this.grabbable.IsHeld())
            return;

        this.grabbable.ForceHandsRelease();
        extinguisher.transform.parent = null;
    }

    void OnRelease(Hand hand, Grabbable grabbable)
    {
        transform.parent = originalParent;
    }

    void OnSqueeze(Hand hand, Grabbable grabbable)
    {
        extinguisher.SqueezeHandle();
    }

    void OnUnSqueeze(Hand hand, Grabbable grabbable)
    {
        extinguisher.UnSqueezeHandle();
    }
}
