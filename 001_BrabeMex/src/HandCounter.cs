/*
 * Counts hand rigidbodies inside this trigger and raises events on each entry and exit. Separate
 * events fire on the first entry into an empty list and on the exit that empties it.
 */
using System;
using System.Collections.Generic;
using Autohand;
using UnityEngine;
using BrabeMex.Misc;

public class HandCounter : MonoBehaviour
{
    public readonly List<Hand> Hands = new List<Hand>();

    public event Action OnHandAdded;
    public event Action OnFirstHandAdded;
    public event Action OnHandRemoved;
    public event Action OnLastHandRemoved;

    protected void OnDisable()
    {
        // Each event is passed to Scrub when the component is disabled.
        OnHandAdded.Scrub();
        OnFirstHandAdded.Scrub();
        OnHandRemoved.Scrub();
        OnLastHandRemoved.Scrub();
    }
    protected void OnTriggerEnter(Collider other)
    {
        Rigidbody body = other.attachedRigidbody;
        if (!body || !body.gameObject.IsTaggedAs("hand")) return;
        // OnTriggerEnter runs per entering collider, and the list allows duplicates. A hand with
        // two colliders is added twice and needs two exits before the count drops to 0.
        Hands.Add(body.gameObject.GetComponent<Hand>());
        // OnFirstHandAdded fires before OnHandAdded, and in exit OnLastHandRemoved fires before
        // OnHandRemoved.
        if (Hands.Count == 1) OnFirstHandAdded?.Invoke();

        OnHandAdded?.Invoke();
    }

    protected void OnTriggerExit(Collider other)
    {
        Rigidbody body = other.attachedRigidbody;
        if (!body || !body.gameObject.IsTaggedAs("hand")) return;
        Hands.Remove(body.gameObject.GetComponent<Hand>());
        if (Hands.Count == 0) OnLastHandRemoved?.Invoke();
        OnHandRemoved?.Invoke();
    }
}
