/*
 * Filters physics trigger and collision contacts on this object by layer mask and, optionally, by
 * tag, and turns them into UnityEvents. Trigger and collision contacts are tracked separately, as
 * sets of distinct colliders. Every accepted enter or exit fires a per-contact event. The change
 * from zero to one tracked collider fires a "first" event, and the change back to zero fires a
 * "last" event. A positive delay also starts a coroutine that fires a delayed event after that
 * many seconds, and destroying the object can flush the remaining exits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;

public class EventTrigger : MonoBehaviour
{
    /// <summary>
    /// When true, OnDestroy fires the exit and last-exit events for every collider still tracked.
    /// </summary>
    [Header("If the trigger is destroyed, fire the Exit.")]
    public bool FireWhenDestroyed = true;

    [Header("Layers and Tags")]
    [SerializeField] private LayerMask DesiredMask;
    [ShowIf("checkTags")]
    [SerializeField] private List<string> desiredTags;
    /// <summary>
    /// Also drives the ShowIf above; when false the tag list is ignored entirely.
    /// </summary>
    public bool checkTags = false;

    [Header("Trigger Events")]
    public float triggerEnterEventDelay = 0f;
    public float triggerExitEventDelay = 0f;

    [Header("Only fires if collider to enter trigger or last collider to exit")]
    public UnityEvent FirstTriggerEnter;
    public UnityEvent LastTriggerExit;

    [Header("Fires every OnTriggerEnter/Exit")]
    public UnityEvent TriggerEntered;
    public UnityEvent TriggerLeft;

    [ShowIf("ShouldTEnterDelay")]
    public UnityEvent delayedTriggerEnterEvent;

    [ShowIf("ShouldTExitDelay")]
    public UnityEvent delayedTriggerExitEvent;

    [Header("Collision Events")]
    public float collisionEnterEventDelay = 0f;
    public float collisionExitEventDelay = 0f;

    [Header("Only fires if collider to collide or last collider to exit")]
    public UnityEvent FirstColliderEnter;
    public UnityEvent LastColliderExit;

    [Header("Fires every OnCollisionEnter/Exit")]
    public UnityEvent CollisionEntered;
    public UnityEvent CollisionExited;

    [ShowIf("ShouldCEnterDelay")]
    public UnityEvent delayedCollisionEnterEvent;

    [ShowIf("ShouldCExitDelay")]
    public UnityEvent delayedCollisionExitEvent;

    [Header("Gizmos")]
    [SerializeField] private bool GizmosOn = true;
    [ShowIf("GizmosOn")]
    [SerializeField] private Color GizmoColor = Color.white;

    /// <summary>
    /// Distinct colliders currently inside the trigger; HashSet.Add and Remove return false for
    /// repeats, which keeps duplicate enters or unmatched exits from firing events.
    /// </summary>
    private readonly HashSet<Collider> _activeTriggerColliders = new HashSet<Collider>();
    private readonly HashSet<Collider> _activeCollisionColliders = new HashSet<Collider>();

    private int TriggerCount { get { return _activeTriggerColliders.Count; } }
    private int ColliderCount { get { return _activeCollisionColliders.Count; } }

    /// <summary>
    /// These also back the ShowIf attributes, so a delayed event is only shown in the inspector
    /// when its delay is positive.
    /// </summary>
    private bool ShouldTEnterDelay {  get { return triggerEnterEventDelay > 0; } }
    private bool ShouldTExitDelay { get { return triggerExitEventDelay > 0; } }
    private bool ShouldCEnterDelay {  get { return collisionEnterEventDelay > 0; } }
    private bool ShouldCExitDelay {  get { return collisionExitEventDelay > 0; } }

    private void OnCollisionEnter(Collision collision) {

        // True only if the object's layer bit is already set in the mask: for layer 8 the bit is
        // 256, and OR-ing it into a mask that contains 256 leaves the mask unchanged. A mask of 0
        // rejects every layer.
        if (DesiredMask == (DesiredMask | (1 << collision.transform.gameObject.layer))) {
            if (checkTags)
            {
                // Layer and tag are read from collision.transform's GameObject, while the set key
                // is the collider itself.
                if (desiredTags.Contains(collision.transform.gameObject.tag))
                {
                    Collider obj = collision.collider;
                    // Events fire in this order: the per-contact event, then the delayed
                    // coroutine, then the first-enter event when this collider made the count one.
                    if (_activeCollisionColliders.Add(obj))
                    {
                        CollisionEntered.Invoke();
                        if (ShouldCEnterDelay) { StartCoroutine(DelayedOnCollisionEnter()); }
                        if (_activeCollisionColliders.Count == 1) { FirstColliderEnter.Invoke(); }
                    }
                }
            }
            else
            {
                Collider obj = collision.collider;
                if (_activeCollisionColliders.Add(obj))
                {
                    CollisionEntered.Invoke();
                    if (ShouldCEnterDelay) { StartCoroutine(DelayedOnCollisionEnter()); }
                    
                    if (_activeCollisionColliders.Count == 1) { FirstColliderEnter.Invoke(); }
                }
            }
        }
    }

    private void OnCollisionExit(Collision collision) {

        if (DesiredMask == (DesiredMask | (1 << collision.transform.gameObject.layer))) {
            if (checkTags)
            {
                if (desiredTags.Contains(collision.transform.gameObject.tag))
                {
                    Collider obj = collision.collider;
                    // A collider not in the set, because it was filtered on enter or cleared by a
                    // force reset, is ignored here, so no exit events fire for it.
                    if (_activeCollisionColliders.Remove(obj))
                    {
                        CollisionExited.Invoke();
                        if (ShouldCExitDelay) { StartCoroutine(DelayedOnCollisionExit()); }
                        
                        // Fires after the per-contact exit, once the last tracked collider has
                        // left.
                        if (_activeCollisionColliders.Count == 0) { LastColliderExit.Invoke(); }
                    }
                }
            }
            else
            {
                Collider obj = collision.collider;
                if (_activeCollisionColliders.Remove(obj))
                {
                    CollisionExited.Invoke();
                    if (ShouldCExitDelay) { StartCoroutine(DelayedOnCollisionExit()); }
                    
                    if (_activeCollisionColliders.Count == 0) { LastColliderExit.Invoke(); }
                }
            }
        }
    }

    /// <summary>
    /// Each accepted enter starts its own coroutine, so three quick enters give three delayed
    /// events. Coroutines stop if this object is destroyed or deactivated, so a pending delayed
    /// event is lost then.
    /// </summary>
    private IEnumerator DelayedOnCollisionEnter()
    {
        yield return new WaitForSeconds(collisionEnterEventDelay);
        delayedCollisionEnterEvent.Invoke();
    }

    private IEnumerator DelayedOnCollisionExit()
    {
        yield return new WaitForSeconds(collisionExitEventDelay);
        delayedCollisionExitEvent.Invoke();
    }

    private void OnTriggerEnter(Collider other) {

        if (DesiredMask == (DesiredMask | (1 << other.transform.gameObject.layer))) {
            if (checkTags)
            {
                // The trigger path reads the tag from the collider's own GameObject.
                if (desiredTags.Contains(other.tag))
                {
                    if (_activeTriggerColliders.Add(other))
                    {
                        TriggerEntered.Invoke();
                        if (ShouldTEnterDelay) { StartCoroutine(DelayedOnTriggerEnter()); }
                        
                        if (_activeTriggerColliders.Count == 1) { FirstTriggerEnter.Invoke(); }
                    }
                }
            }
            else
            {
                if (_activeTriggerColliders.Add(other))
                {
                    TriggerEntered.Invoke();
                    if (ShouldTEnterDelay) { StartCoroutine(DelayedOnTriggerEnter()); }
                    
                    if (_activeTriggerColliders.Count == 1) { FirstTriggerEnter.Invoke(); }
                }
            }
        }
    }

    private void OnTriggerExit(Collider other) {

        if (DesiredMask == (DesiredMask | (1 << other.transform.gameObject.layer))) {
            if (checkTags)
            {
                if (desiredTags.Contains(other.tag))
                {
                    if (_activeTriggerColliders.Remove(other))
                    {
                        TriggerLeft.Invoke();
                        if (ShouldTExitDelay) { StartCoroutine(DelayedOnTriggerExit()); }
                        
                        if (_activeTriggerColliders.Count == 0) { LastTriggerExit.Invoke(); }
                    }
                }
            }
            else
            {
                if (_activeTriggerColliders.Remove(other))
                {
                    TriggerLeft.Invoke();
                    if (ShouldTExitDelay) { StartCoroutine(DelayedOnTriggerExit()); }
                    
                    if (_activeTriggerColliders.Count == 0) { LastTriggerExit.Invoke(); }
                }
            }
        }
    }

    private IEnumerator DelayedOnTriggerEnter()
    {
        yield return new WaitForSeconds(triggerEnterEventDelay);
        delayedTriggerEnterEvent.Invoke();
    }

    private IEnumerator DelayedOnTriggerExit()
    {
        yield return new WaitForSeconds(triggerExitEventDelay);
        delayedTriggerExitEvent.Invoke();
    }

    /// <summary>
    /// With three colliders inside, TriggerLeft fires three times, the set is cleared, then
    /// LastTriggerExit fires once. No delayed exit events are started here.
    /// </summary>
    private void OnDestroy()
    {
        if (!FireWhenDestroyed) { return; }
        if (_activeTriggerColliders.Count > 0)
        {
            for (int i = 0; i < _activeTriggerColliders.Count; i++)
            {
                TriggerLeft.Invoke();
            }
            _activeTriggerColliders.Clear();
            LastTriggerExit.Invoke();
        }
        if (_activeCollisionColliders.Count > 0)
        {
            for (int i = 0; i < _activeCollisionColliders.Count; i++)
            {
                CollisionExited.Invoke();
            }
            _activeCollisionColliders.Clear();
            LastColliderExit.Invoke();
        }
    }

    /// <summary>
    /// Clears tracking without firing any event; exits of the cleared colliders are then ignored,
    /// and the next accepted enter fires the first-enter event again.
    /// </summary>
    public void ForceResetTriggerCount()
    {
        _activeTriggerColliders.Clear();
    }

    /// <summary>
    /// Same as the trigger reset, for the collision set.
    /// </summary>
    public void ForceResetColliderCount()
    {
        _activeCollisionColliders.Clear();
    }
}
