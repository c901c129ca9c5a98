using System;
using System.Collections.Generic;
using BrabeMex.Misc;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Reports what enters and leaves this object's trigger colliders: every collider through
/// anyColliderEvents; with tag checking on, colliders that carry a listed tag (the engine's tag,
/// or a Caltavel tag) through that tag's events; and each rigidbody once, when the first of its
/// counted colliders enters and when the last one leaves. With tag checking on only tagged
/// colliders count for the bodies. Colliders with TriggerHandlerIgnoreThisCollider are ignored.
/// </summary>
public class TriggerHandler : MonoBehaviour
{
    [Serializable]
    public class TriggerEventWrapper
    {
        public UnityEvent<Collider> onTriggerEnter = new UnityEvent<Collider>();
        public UnityEvent<Collider> onTriggerExit = new UnityEvent<Collider>();
        public UnityEvent<Collider> onTriggerStay = new UnityEvent<Collider>();
    }

    [Serializable]
    public class String_TriggerEventWrapperDictionary : Dictionary<string, TriggerEventWrapper>
    {
    }

    public TriggerEventWrapper anyColliderEvents = new TriggerEventWrapper();
    public String_TriggerEventWrapperDictionary tags = new String_TriggerEventWrapperDictionary();
    public UnityEvent<Rigidbody> onBodyEnterTrigger = new UnityEvent<Rigidbody>();
    public UnityEvent<Rigidbody> onBodyExitTrigger = new UnityEvent<Rigidbody>();

    [SerializeField] private bool checkByTag;
    [SerializeField] private bool checkByCaltavelTag;

    // The counted colliders of each body inside.
    private readonly Dictionary<Rigidbody, HashSet<Collider>> bodiesInside = new Dictionary<Rigidbody, HashSet<Collider>>();

    public void SetCheckByTag(bool value)
    {
        checkByTag = value;
    }

    public void SetCheckByCaltavelTag(bool value)
    {
        checkByCaltavelTag = value;
    }

    private bool TagChecking => checkByTag || checkByCaltavelTag;

    private bool HasTag(Collider other, string tag)
    {
        GameObject body = other.attachedRigidbody != null ? other.attachedRigidbody.gameObject : null;
        if (checkByTag && (other.CompareTag(tag) || (body != null && body.CompareTag(tag)))) return true;
        if (checkByCaltavelTag && (other.gameObject.IsTaggedAs(tag) || (body != null && body.IsTaggedAs(tag)))) return true;
        return false;
    }

    // The events of the listed tags this collider carries; none while tag checking is off.
    private List<TriggerEventWrapper> MatchingTags(Collider other)
    {
        List<TriggerEventWrapper> matching = new List<TriggerEventWrapper>();
        if (!TagChecking || tags == null) return matching;
        foreach (KeyValuePair<string, TriggerEventWrapper> entry in tags)
        {
            if (entry.Value != null && HasTag(other, entry.Key)) matching.Add(entry.Value);
        }
        return matching;
    }

    private static bool Ignored(Collider other)
    {
        return other == null || other.GetComponent<TriggerHandlerIgnoreThisCollider>() != null;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (Ignored(other)) return;
        anyColliderEvents?.onTriggerEnter?.Invoke(other);
        List<TriggerEventWrapper> matching = MatchingTags(other);
        foreach (TriggerEventWrapper wrapper in matching) wrapper.onTriggerEnter?.Invoke(other);

        Rigidbody body = other.attachedRigidbody;
        if (body == null || (TagChecking && matching.Count == 0)) return;
        if (!bodiesInside.TryGetValue(body, out HashSet<Collider> colliders))
        {
            bodiesInside[body] = colliders = new HashSet<Collider>();
        }
        bool first = colliders.Count == 0;
        colliders.Add(other);
        if (first) onBodyEnterTrigger?.Invoke(body);
    }

    private void OnTriggerStay(Collider other)
    {
        if (Ignored(other)) return;
        anyColliderEvents?.onTriggerStay?.Invoke(other);
        foreach (TriggerEventWrapper wrapper in MatchingTags(other)) wrapper.onTriggerStay?.Invoke(other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (Ignored(other)) return;
        anyColliderEvents?.onTriggerExit?.Invoke(other);
        foreach (TriggerEventWrapper wrapper in MatchingTags(other)) wrapper.onTriggerExit?.Invoke(other);

        Rigidbody body = other.attachedRigidbody;
        if (body == null || !bodiesInside.TryGetValue(body, out HashSet<Collider> colliders)) return;
        if (!colliders.Remove(other)) return;
        if (colliders.Count == 0)
        {
            bodiesInside.Remove(body);
            onBodyExitTrigger?.Invoke(body);
        }
    }
}
