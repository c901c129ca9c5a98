/*
 * Forwards a teleporter's four C# events to inspector UnityEvents. Awake wraps each UnityEvent in
 * a stored Action, so the same delegate instance can be both added and removed. Listening is
 * either tied to enable/disable or limited to one DoTeleport call. That call subscribes,
 * teleports, waits until the teleporter stops teleporting, then unsubscribes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class TeleportUnityEvents : MonoBehaviour
{
    [SerializeField] private AutohandTeleporter teleporter;

    /// <summary>
    /// Selects when the forwarding delegates are attached; only OnEnable and OnDisable read it.
    /// </summary>
    public enum SubscriptionType
    {
        SubscribeOnEnableUnsubscribeOnDisable,
        SubscribeBeforeTeleportUnsubscribeAfterTeleport
    }

    public UnityEvent onStartTeleport;
    public UnityEvent onFinishTeleport;
    public UnityEvent onScreenBlack;
    public UnityEvent onFailedTeleport;

    [SerializeField] private Transform teleportTransform;
    public SubscriptionType subscriptionType;

    private Action onStartTeleportAction;
    private Action onFinishTeleportAction;
    private Action onScreenBlackAction;
    private Action onFailedAction;

    /// <summary>
    /// Falls back to a teleporter on the same object when none is assigned in the inspector.
    /// </summary>
    private void Awake()
    {
        if (teleporter == null)
        {
            teleporter = GetComponent<AutohandTeleporter>();
        }

        // The wrappers look up the UnityEvent at call time, so listeners added in the inspector or
        // later at runtime are still reached.
        onStartTeleportAction = () => onStartTeleport?.Invoke();
        onFinishTeleportAction = () => onFinishTeleport?.Invoke();
        onScreenBlackAction = () => onScreenBlack?.Invoke();
        onFailedAction = () => onFailedTeleport?.Invoke();
    }

    private void OnEnable()
    {
        // In the per-teleport mode, enabling the component attaches nothing; the listeners are
        // only attached inside TeleportRoutine.
        if (subscriptionType != SubscriptionType.SubscribeOnEnableUnsubscribeOnDisable)
        {
            return;
        }

        Subscribe();
    }

    private void OnDisable()
    {
        if (subscriptionType != SubscriptionType.SubscribeOnEnableUnsubscribeOnDisable)
        {
            return;
        }

        Unsubscribe();
    }

    /// <summary>
    /// The null checks guard against use before Awake has created the wrappers.
    /// </summary>
    private void Subscribe()
    {
        if (onStartTeleportAction != null)
        {
            teleporter.onStartTeleport += onStartTeleportAction;
        }

        if (onFinishTeleportAction != null)

        {
            teleporter.onFinishTeleport += onFinishTeleportAction;
        }

        if (onScreenBlackAction != null)
        {
            teleporter.onScreenBlack += onScreenBlackAction;
        }

        if (onFailedAction != null)
        {
            teleporter.onFailedTeleport += onFailedAction;
        }
    }

    /// <summary>
    /// Removal only succeeds with the same delegate instances that Subscribe added, which is why
    /// the wrappers are stored in fields.
    /// </summary>
    private void Unsubscribe()
    {
        if (onStartTeleportAction != null)
        {
            teleporter.onStartTeleport -= onStartTeleportAction;
        }

        if (onFinishTeleportAction != null)

        {
            teleporter.onFinishTeleport -= onFinishTeleportAction;
        }

        if (onScreenBlackAction != null)
        {
            teleporter.onScreenBlack -= onScreenBlackAction;
        }

        if (onFailedAction != null)
        {
            teleporter.onFailedTeleport -= onFailedAction;
        }
    }

    /// <summary>
    /// Detaches in either mode, so a destroyed component is not left on a longer-lived teleporter.
    /// </summary>
    private void OnDestroy()
    {
        Unsubscribe();
    }

    /// <summary>
    /// Call this to teleport. This will subscribe & unsubscribe automatically for you before and after teleport respectively.
    /// </summary>
    public void DoTeleport()
    {
        StartCoroutine(TeleportRoutine());
    }

    /// <summary>
    /// Attaches nothing itself; the UnityEvents fire only if OnEnable already subscribed.
    /// </summary>
    public void DoTeleportWithoutRoutine()
    {
        teleporter.TeleportPlayerWithRotation(teleportTransform);
    }

    private IEnumerator TeleportRoutine()
    {
        // Subscribing before the teleport starts lets events raised from its start be forwarded.
        Subscribe();

        Debug.Log("Subscribed!");

        teleporter.TeleportPlayerWithRotation(teleportTransform);

        // Polls once per frame; listeners stay attached until CurrentlyTeleporting reads false.
        yield return new WaitUntil(() => !teleporter.CurrentlyTeleporting);

        Debug.Log("Finished!");
        Unsubscribe();

        Debug.Log("Unsubscribed!");
    }
}
