/*
 * Raises onFirstTimeGrabbed only on the first grab of the Grabbable on this object, and ignores
 * later grabs until ResetFirstTimeGrabbed clears the flag. The grab listener is added in OnEnable
 * and removed in OnDisable.
 */
using System;
using Autohand;
using UnityEngine;
using UnityEngine.Events;

public sealed class VXRLGrabEvents : MonoBehaviour
{
    [Serializable]
    private class FirstTimeGrabbedEvent : UnityEvent<Hand, Grabbable> { }

    [SerializeField] private FirstTimeGrabbedEvent onFirstTimeGrabbed;

    private Grabbable grabbable;
    private bool hasBeenGrabbed;

    private void Reset()
    {
        CacheReferences();
    }

    private void Awake()
    {
        CacheReferences();
    }

    private void OnEnable()
    {
        // If no Grabbable was found, no listener is attached and the event never fires.
        if (grabbable == null)
        {
            return;
        }

        grabbable.OnGrabEvent += OnGrabbed;
    }

    private void OnDisable()
    {
        if (grabbable == null)
        {
            return;
        }

        grabbable.OnGrabEvent -= OnGrabbed;
    }

    /// <summary>
    /// Reset and Awake both call this, and the lookup runs only while the field is empty.
    /// </summary>
    private void CacheReferences()
    {
        if (grabbable == null)
        {
            grabbable = GetComponent<Grabbable>();
        }
    }

    private void OnGrabbed(Hand hand, Grabbable grabbedObject)
    {
        if (hasBeenGrabbed)
        {
            return;
        }

        hasBeenGrabbed = true;
        onFirstTimeGrabbed?.Invoke(hand, grabbedObject);
    }

    public void ResetFirstTimeGrabbed()
    {
        hasBeenGrabbed = false;
    }
}
