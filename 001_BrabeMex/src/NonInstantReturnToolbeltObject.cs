using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A tool that can leave the toolbelt and only returns when released overtop the toolbelt.
/// </summary>
public class NonInstantReturnToolbeltObject : ToolbeltObject
{
    [Header("Non-Return Settings")]
    [SerializeField] private AudioSource beltClipSound; //used like a custom music note soundfx here instead. Because being overlapped despite being in hand is prevented.

    public UnityEvent onEnterToolbeltZone;
    public UnityEvent onExitToolbeltZone;
    public UnityEvent onReturnedToToolbelt;

    /// <summary>
    /// Starts true because the tool begins on the belt.
    /// </summary>
    public bool IsInsideToolbeltTrigger { get; private set; } = true;
    public bool IsGrabbed { get; private set; } = false;
    protected override void OnToolGrabbed()
    {
        base.OnToolGrabbed();

        IsGrabbed = true;
    }

    protected override void OnToolReleased()
    {
        IsGrabbed = false;

        // Releasing while still over the belt snaps it back; released elsewhere it stays where
        // dropped.
        if (IsInsideToolbeltTrigger)
        {
            ReturnToToolbelt();
        }
        else
        {
            // Tool intentionally removed from the basket.
            // It is unparented and will not return.
            transform.parent = null;
        }
    }

    /// <summary>
    /// Returns the tool to its original toolbelt/basket pose.
    /// </summary>
    public void ReturnToToolbelt()
    {
        if (grabbable)
        {
            // Forcing release may raise the release callback again while still over the belt.
            grabbable.ForceHandsRelease();
        }

        if (body != null)
        {
            body.isKinematic = true;
        }

        if (preserveLocation != null)
        {
            preserveLocation.ResetToInitial();
        }

        if(beltClipSound != null)
            beltClipSound.Play();

        onReturnedToToolbelt?.Invoke();

    }
    //function to call when it enters the place point
    public void OnEnterPlacePoint()
    {
        // Guards make repeated enter or exit calls raise their event only once per change.
        if (IsInsideToolbeltTrigger)
            return;

        IsInsideToolbeltTrigger = true;

        onEnterToolbeltZone?.Invoke();
    }

    //function to call when it exits the place point
    public void OnExitPlacePoint()
    {
        if (!IsInsideToolbeltTrigger)
            return;

        IsInsideToolbeltTrigger = false;
        onExitToolbeltZone?.Invoke();
    }
}
