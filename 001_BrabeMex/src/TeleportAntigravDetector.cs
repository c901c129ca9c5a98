/*
 * Reports through value whether this trigger currently overlaps any anti-gravity volume, tracking
 * qualifying colliders as they enter and leave.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TeleportAntigravDetector : MonoBehaviour
{
    public LayerMask antigravLayer;

    private readonly HashSet<Collider> collidersInTrigger = new ();

    public bool value
    {
        get { return collidersInTrigger.Count > 0; }
    }

    /// <summary>
    /// Places the detector on local forward at a fixed distance scaled by multiplier.
    /// </summary>
    public void SetPosition(float multiplier)
    {
        transform.localPosition = 2.82353f * multiplier * Vector3.forward;
    }

    /// <summary>
    /// Counts a collider only if it is a trigger, its layer bit is set in antigravLayer (layer 8
    /// tests 1 &lt;&lt; 8 = 256), and a PlayerZeroG_Linker is on it or a parent.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // anti gravity zone
        if (other.isTrigger && (antigravLayer.value & (1 << other.gameObject.layer)) > 0 && other.GetComponentInParent<PlayerZeroG_Linker>() != null)
        {
            collidersInTrigger.Add(other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (collidersInTrigger.Contains(other))
        {
            collidersInTrigger.Remove(other);
        }
    }

    private void Update()
    {
        // Destroyed colliders compare equal to null in Unity, so entries for colliders destroyed
        // inside the trigger stop counting.
        collidersInTrigger.RemoveWhere(collider => collider == null);
    }
}
