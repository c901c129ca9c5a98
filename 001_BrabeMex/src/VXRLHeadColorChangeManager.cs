/*
 * Tints the player's view while the head sphere overlaps ColorFadeTrigger volumes. Each check runs
 * every frame or every checkInterval seconds of unscaled time. It performs a non-allocating sphere
 * overlap at the detection transform and maps hit colliders to triggers, through an optional
 * cache. Triggers still touched stay in activeTriggers in order of entry. The first trigger
 * entered sets the filter; after removals the newest remaining one takes over, and with none left
 * the filter returns to ColorFilter_Controller.CurrentColor. Each trigger's revision number lets
 * colour and fade changes reach the filter while inside.
 */
using UnityEngine;
using System.Collections.Generic;
using NaughtyAttributes;

public class VXRLHeadColorChangeManager : MonoBehaviour
{
    [Header("Detection")]
    [SerializeField]
    private UnityEngine.LayerMask ColorTriggerLayer;

    [SerializeField]
    private float HeadCollsionRadius = 0.25f;

    [Tooltip("Optional source transform for the overlap check. If not assigned, this component's transform is used.")]
    [SerializeField]
    private UnityEngine.GameObject HeadCollisionObjectRoot;

    /// <summary>
    /// Zero runs the check every frame.
    /// </summary>
    [Tooltip("0 = check every frame, preserving the original behavior. Try 0.025 or 0.05 if this is still expensive.")]
    [SerializeField, Min(0f)]
    private float checkInterval = 0f;

    /// <summary>
    /// The query fills at most this many entries, so a trigger whose colliders are all left out
    /// counts as unseen and is removed on that check.
    /// </summary>
    [Tooltip("Maximum colliders returned by the non-alloc overlap query. Increase if your head can overlap many color triggers at once.")]
    [SerializeField, Min(1)]
    private int colliderBufferSize = 16;

    /// <summary>
    /// Both hits and misses are stored and the cache is never cleared, so a component added to a
    /// collider after its first lookup isn't seen.
    /// </summary>
    [Tooltip("Caches Collider -> ColorFadeTrigger lookups. Leave enabled for static trigger volumes.")]
    [SerializeField]
    private bool cacheTriggerLookups = true;

    [Tooltip("UseGlobal preserves the original OverlapSphereNonAlloc behavior. Collide is usually best if color volumes are trigger colliders.")]
    [SerializeField]
    private QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal;

    /// <summary>
    /// Snapshot of a trigger's colour and fade time; LastSeenFrame marks the last check that
    /// touched it. Being a struct, an edited copy must be written back into the list.
    /// </summary>
    private struct TriggerInfo
    {
        public ColorFadeTrigger Trigger;
        public UnityEngine.Color Color;
        public float FadeTime;
        public int LastSeenFrame;
        public uint LiveUpdateRevision;
    }

    /// <summary>
    /// Ordered by entry; the last element is the one that takes control after removals.
    /// </summary>
    private readonly List<TriggerInfo> activeTriggers = new List<TriggerInfo>();
    private readonly Dictionary<UnityEngine.Collider, ColorFadeTrigger> triggerCache = new Dictionary<UnityEngine.Collider, ColorFadeTrigger>();
    private UnityEngine.Collider[] colliderBuffer;

    private UnityEngine.Transform selfTransform;
    private UnityEngine.Transform detectionTransform;
    private float nextCheckTime;

    /// <summary>
    /// Set when the first trigger enters and after removals. A trigger entering while others are
    /// active is listed but gets control only once a removal leaves it at the end of the list.
    /// </summary>
    private ColorFadeTrigger controllingTrigger;

    private void Awake()
    {
        selfTransform = transform;
        detectionTransform = (HeadCollisionObjectRoot != null) ? HeadCollisionObjectRoot.transform : selfTransform;
        // Max(1, …) keeps the buffer non-empty whatever size was serialized; the list's starting
        // capacity is at most 8.
        colliderBuffer = new UnityEngine.Collider[UnityEngine.Mathf.Max(1, colliderBufferSize)];
        activeTriggers.Capacity = UnityEngine.Mathf.Min(colliderBuffer.Length, 8);
    }

    private void OnValidate()
    {
        if (colliderBufferSize < 1)
            colliderBufferSize = 1;

        if (HeadCollsionRadius < 0f)
            HeadCollsionRadius = 0f;
    }

    /// <summary>
    /// Restores the filter with the newest entry's fade time, using the same call as when the last
    /// trigger is left.
    /// </summary>
    private void OnDisable()
    {
        // Restore the filter when disabled while a trigger is still active, so it does not stay stuck.
        if (activeTriggers.Count > 0)
        {
            float fadeTime = activeTriggers[activeTriggers.Count - 1].FadeTime;
            activeTriggers.Clear();
            controllingTrigger = null;
            VXRLPlayerColorFilter.ColorFilterChange(ColorFilter_Controller.CurrentColor, fadeTime, false);
        }
        else
        {
            controllingTrigger = null;
        }
    }

    private void Update()
    {
        if (checkInterval > 0f)
        {
            float now = UnityEngine.Time.unscaledTime;
            if (now < nextCheckTime)
                return;

            nextCheckTime = now + checkInterval;
        }

        DetectHitColorTrigger();
    }

    private void DetectHitColorTrigger()
    {
        // An empty layer mask or non-positive radius skips the check; activeTriggers keeps its
        // entries.
        if (ColorTriggerLayer.value == 0 || HeadCollsionRadius <= 0f)
            return;

        // Resolved again when the transform has been destroyed, falling back to this component's
        // own transform.
        if (detectionTransform == null)
            detectionTransform = (HeadCollisionObjectRoot != null) ? HeadCollisionObjectRoot.transform : selfTransform;

        // Hits are tagged with this frame number and removal compares against it within the same
        // call, so the interval setting doesn't change which entries count as seen.
        int frame = UnityEngine.Time.frameCount;

        // The head sphere is cast from the configured transform with HeadCollsionRadius,
        // filling the preallocated collider buffer.
        int hitCount = UnityEngine.Physics.OverlapSphereNonAlloc(
            detectionTransform.position,
            HeadCollsionRadius,
            colliderBuffer,
            ColorTriggerLayer,
            queryTriggerInteraction);

        for (int i = 0; i < hitCount; i++)
        {
            UnityEngine.Collider hitCollider = colliderBuffer[i];
            if (hitCollider == null)
                continue;

            ColorFadeTrigger trigger = GetColorFadeTrigger(hitCollider);
            if (trigger == null)
                continue;

            // Several colliders of one trigger land on the same entry, so each trigger is listed
            // once.
            int existingIndex = FindActiveTriggerIndex(trigger);
            if (existingIndex >= 0)
            {
                TriggerInfo info = activeTriggers[existingIndex];
                info.LastSeenFrame = frame;

                // Picks up live changes of the trigger's color and fade time.
                uint revision = trigger.LiveUpdateRevision;
                // A changed revision refreshes the stored colour and fade time, but the filter is
                // reapplied only when this trigger is in control.
                if (info.LiveUpdateRevision != revision)
                {
                    info.Color = trigger.HeadsetFadeColor;
                    info.FadeTime = trigger.ColorFadeTime;
                    info.LiveUpdateRevision = revision;

                    if (controllingTrigger == trigger)
                        VXRLPlayerColorFilter.ColorFilterChange(info.Color, info.FadeTime, true);
                }

                activeTriggers[existingIndex] = info;
            }
            else
            {
                TriggerInfo info = new TriggerInfo
                {
                    Trigger = trigger,
                    Color = trigger.HeadsetFadeColor,
                    FadeTime = trigger.ColorFadeTime,
                    LastSeenFrame = frame,
                    LiveUpdateRevision = trigger.LiveUpdateRevision
                };

                activeTriggers.Add(info);

                // A count of one means the list was empty before, so the new trigger takes
                // control; otherwise it only waits in the list.
                if (activeTriggers.Count == 1)
                {
                    controllingTrigger = trigger;
                    VXRLPlayerColorFilter.ColorFilterChange(info.Color, info.FadeTime, true);
                }
            }
        }

        RemoveTriggersNotSeenThisFrame(frame);
    }

    private ColorFadeTrigger GetColorFadeTrigger(UnityEngine.Collider hitCollider)
    {
        if (!cacheTriggerLookups)
        {
            return hitCollider.TryGetComponent<ColorFadeTrigger>(out ColorFadeTrigger directTrigger) ? directTrigger : null;
        }

        if (triggerCache.TryGetValue(hitCollider, out ColorFadeTrigger cachedTrigger))
            return cachedTrigger;

        // Caches both positive and null lookups. If your colliders may receive ColorFadeTrigger at runtime,
        // disable cacheTriggerLookups.
        hitCollider.TryGetComponent<ColorFadeTrigger>(out cachedTrigger);
        // Add can't meet a duplicate key here because the lookup just missed.
        triggerCache.Add(hitCollider, cachedTrigger);
        return cachedTrigger;
    }

    private int FindActiveTriggerIndex(ColorFadeTrigger trigger)
    {
        for (int i = 0; i < activeTriggers.Count; i++)
        {
            if (activeTriggers[i].Trigger == trigger)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Drops entries not touched by this check or whose trigger was destroyed, then hands control
    /// to the newest remaining entry or restores the base colour.
    /// </summary>
    private void RemoveTriggersNotSeenThisFrame(int frame)
    {
        if (activeTriggers.Count == 0)
            return;

        bool removedAny = false;
        float restoreFadeTime = 0f;

        // Walking backwards keeps indices valid while removing. restoreFadeTime ends with the
        // lowest-index removed entry: removing entries 2 and 0 keeps entry 0's fade time.
        for (int i = activeTriggers.Count - 1; i >= 0; i--)
        {
            TriggerInfo info = activeTriggers[i];
            if (info.Trigger == null || info.LastSeenFrame != frame)
            {
                restoreFadeTime = info.FadeTime;
                activeTriggers.RemoveAt(i);
                removedAny = true;
            }
        }

        if (!removedAny)
            return;

        // With nothing left, the base colour returns, faded over the time of the removed entry
        // chosen above.
        if (activeTriggers.Count == 0)
        {
            controllingTrigger = null;
            VXRLPlayerColorFilter.ColorFilterChange(ColorFilter_Controller.CurrentColor, restoreFadeTime, false);
            return;
        }

        // Example: A enters, then B, and A controls. When A leaves, B is last and takes over. If B
        // leaves instead, A is last and its colour is applied again.
        TriggerInfo top = activeTriggers[activeTriggers.Count - 1];
        controllingTrigger = top.Trigger;
        VXRLPlayerColorFilter.ColorFilterChange(top.Color, top.FadeTime, true);
    }
}
