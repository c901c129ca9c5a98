using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the player's head trigger and tells whether the head is inside solid geometry (its
/// trigger overlaps a collider of <see cref="collisionLayers"/> that is not itself a trigger).
/// Teleporting is refused while <see cref="HeadColliding"/> is true.
/// </summary>
public class HeadCollisionManager : MonoBehaviour
{
    private static readonly HashSet<Collider> overlapping = new HashSet<Collider>();

    public static bool HeadColliding
    {
        get
        {
            overlapping.RemoveWhere(c => c == null || !c.enabled || !c.gameObject.activeInHierarchy);
            return overlapping.Count > 0;
        }
    }

    [SerializeField] private LayerMask collisionLayers = ~0;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.isTrigger && (collisionLayers.value & (1 << other.gameObject.layer)) != 0)
            overlapping.Add(other);
    }

    private void OnTriggerExit(Collider other)
    {
        overlapping.Remove(other);
    }

    private void OnDisable()
    {
        overlapping.Clear();
    }
}
