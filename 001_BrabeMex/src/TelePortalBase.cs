using System;
using Autohand;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Portal that teleports when the player walks into its trigger. The destination
/// is decided by <see cref="GetTeleportDestination"/>; on-screen effects come from
/// <see cref="BeforeTeleport"/> / <see cref="OnTeleport"/> / <see cref="AfterTeleport"/>.
/// </summary>
public class TelePortalBase : MonoBehaviour
{
    public bool hideTeleportCircle;
    [SerializeField] protected Transform defaultDestination;
    /// <summary>
    /// Only shown in the inspector while releasing held objects is on; it is passed to the
    /// teleporter as destroyObjectsInHand.
    /// </summary>
    [SerializeField, ShowIf(nameof(shouldReleaseHeldObjects)), Label("    Should Destroy Held Objects")] protected bool shouldDestroyHeldObjects;

    [Header("Base"), SerializeField] protected bool portalEnabled = true;
    [SerializeField] protected bool shouldReleaseHeldObjects = true;

    /// <summary>
    /// Default mask is layer 26 alone; only colliders on layers in this mask trigger the portal.
    /// </summary>
    [SerializeField] LayerMask playerLayer = (1 << 26);

    [SerializeField, Space] bool showUnityEvents;
    [ShowIf(nameof(showUnityEvents)),] public UnityEvent onBeforeTeleport;
    [ShowIf(nameof(showUnityEvents)),] public UnityEvent onTeleport;
    [ShowIf(nameof(showUnityEvents)),] public UnityEvent onAfterTeleport;
    [ShowIf(nameof(showUnityEvents)),] public UnityEvent onHighlightStart;
    [ShowIf(nameof(showUnityEvents)),] public UnityEvent onHighlightEnd;

    protected bool readyToTeleport;
    protected bool isTeleporting;
    

    /// <summary>
    /// async void so Start can wait frame by frame for the local player; until it exists,
    /// readyToTeleport stays false and every teleport request is ignored.
    /// </summary>
    protected virtual async void Start()
    {
        
        readyToTeleport = false;
        while (LocalPlayerManager.GetInstance == null) //prob not great to wait, but we need the player present
        {
            await Awaitable.NextFrameAsync();
        }

        readyToTeleport = true;
    }

    /// <summary> Unity's trigger callback — fires when a Collider enters the portal's
    /// trigger volume. Gates on <see cref="playerLayer"/> so only colliders on the
    /// player layer trigger a teleport. </summary>
    private void OnTriggerEnter(Collider other)
    {
        
        // Bit test of the collider's layer against the mask, e.g. layer 26 gives 1 << 26, which
        // matches the default mask.
        if (((playerLayer.value & (1 << other.transform.gameObject.layer)) != 0))
            InternalTeleport();
    }

    public virtual void SkipTriggerTeleport()
    {
        InternalTeleport();
    }

    protected virtual void InternalTeleport()
    {
        // isTeleporting acts as a latch so repeated trigger entries during one teleport are
        // dropped; it is cleared only by AfterTeleport or FailedTeleport.
        if (!portalEnabled || !readyToTeleport || isTeleporting) return;

        isTeleporting = true;

        var destination = GetTeleportDestination();
        // Returning here leaves isTeleporting set, so after a null destination this portal ignores
        // all further teleports.
        if (destination == null)
        {
            Debug.LogError("null destination for teleportation");
            return;
        }

        LocalPlayerManager.GetInstance.Teleporter.InternalTeleport(
            destination.position, true, destination.rotation,
            shouldReleaseHeldObjects: shouldReleaseHeldObjects,
            shouldDestroyHeldObjects: shouldDestroyHeldObjects,
            startEvent: BeforeTeleport,
            midEvent: OnTeleport,
            endEvent: AfterTeleport,
            failedEvent: FailedTeleport);
    }

    /// <summary> Override to compute the destination transform. Default returns
    /// <see cref="defaultDestination"/>. <see cref="TwoWayTelePortal"/> picks the
    /// farther side relative to the player. </summary>
    protected virtual Transform GetTeleportDestination()
    {
        return defaultDestination;
    }

    /// <summary> Pre-teleport hook, fires just before the player is moved. Override
    /// for portal-specific UX (e.g. flash the screen, play a sound). </summary>
    protected virtual void BeforeTeleport()
    {
        onBeforeTeleport?.Invoke();
    }

    protected virtual void OnTeleport()
    {
        onTeleport?.Invoke();
    }

    /// <summary> Post-teleport hook — fires after the player has been moved. Clears
    /// the <see cref="isTeleporting"/> latch so the next trigger can fire. </summary>
    protected virtual void AfterTeleport()
    {
        onAfterTeleport?.Invoke();
        isTeleporting = false;
    }

    /// <summary> Called when the teleport fails — clears the teleport latch so the
    /// portal can be retriggered. </summary>
    protected virtual void FailedTeleport()
    {
        isTeleporting = false;
    }
}
