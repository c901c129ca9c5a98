using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Keeps the TriggerAreaMembers whose colliders are inside this trigger, and tells when one comes
/// in or goes out.
/// </summary>
public class TriggerArea : MonoBehaviour
{
    public UnityEvent<TriggerAreaMember> onAdded;
    public UnityEvent<TriggerAreaMember> onRemoved;

    private readonly List<TriggerAreaMember> members = new List<TriggerAreaMember>();

    public List<TriggerAreaMember> GetMembers()
    {
        return new List<TriggerAreaMember>(members);
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        var member = other.GetComponentInParent<TriggerAreaMember>();
        if (member == null || members.Contains(member)) { return; }
        members.Add(member);
        onAdded?.Invoke(member);
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        var member = other.GetComponentInParent<TriggerAreaMember>();
        if (member == null || !members.Remove(member)) { return; }
        onRemoved?.Invoke(member);
    }
}
