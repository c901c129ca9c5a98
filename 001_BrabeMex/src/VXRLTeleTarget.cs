using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Marker script you can drop on any GameObject to use its transform as a teleport
/// target, with per-target events
/// (<see cref="onBeforeTeleport"/> / <see cref="onTeleport"/> / <see cref="onAfterTeleport"/> /
/// <see cref="onHighlightStart"/> / <see cref="onHighlightEnd"/>).
/// </summary>
public class VXRLTeleTarget : MonoBehaviour
{
    /// <summary> Whether the player should be rotated to match this target when
    /// teleporting to it. </summary>
    public bool rotatePlayerOnTeleport;

    /// <summary> When true, teleport to this target regardless of the step angle. </summary>
    public bool teleportRegardlessOfStepAngle;

    [SerializeField, Space] bool showUnityEvents;
    [ShowIf(nameof(showUnityEvents)),] public UnityEvent onBeforeTeleport;
    [ShowIf(nameof(showUnityEvents)),] public UnityEvent onTeleport;
    [ShowIf(nameof(showUnityEvents)),] public UnityEvent onAfterTeleport;
    [ShowIf(nameof(showUnityEvents)),] public UnityEvent onHighlightStart;
    [ShowIf(nameof(showUnityEvents)),] public UnityEvent onHighlightEnd;

    // Visual marker for the scene view — small red sphere at the target's position so
    // you can see WHERE the teleport will deposit the player.
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // 0.05 is the sphere's radius in world units, so about 10 cm across.
        Gizmos.DrawSphere(transform.position, 0.05f);
    }
}
