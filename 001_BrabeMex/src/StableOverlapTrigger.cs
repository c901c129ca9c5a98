/*
 * Keeps a set of accepted colliders inside a trigger. A collider must pass the name blacklist and
 * then the layer or tag filter, checked on the chosen target object. The first accepted entry
 * marks the trigger occupied. When the set empties, a coroutine waits out the grace time and then
 * fires OnVacated, and any new entry cancels it. Update and the coroutine drop colliders that were
 * destroyed, disabled or deactivated while inside. When recovery is on, OnTriggerStay registers
 * colliders whose enter was missed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fires occupied as soon as an accepted collider enters, and vacated only after
/// the collider overlap set has stayed empty through the configured grace window.
/// </summary>
public class StableOverlapTrigger : MonoBehaviour
{
    [Serializable]
    public class ColliderEvent : UnityEvent<Collider> { }

    [Serializable]
    public class IntEvent : UnityEvent<int> { }

    [Header("Filtering")]
    [SerializeField]
    private FilterMode filterMode = FilterMode.Layer;

    [SerializeField]
    private FilterTarget filterTarget = FilterTarget.ColliderObject;

    /// <summary>
    /// ~0 sets every bit, so all layers are accepted by default.
    /// </summary>
    [SerializeField]
    private LayerMask acceptedLayers = ~0;

    /// <summary>
    /// Used only by the tag modes; an empty list matches nothing.
    /// </summary>
    [SerializeField]
    private List<string> acceptedTags = new();

    [SerializeField, Tooltip("Makes blacklist name comparison case-sensitive.")]
    private bool caseSensitiveBlacklist;

    [Header("Name Blacklist")]
    [SerializeField, Tooltip("Objects with these names will be ignored.")]
    private List<string> blacklistedObjectNames = new();

    [SerializeField, Tooltip("Checks the collider object and all of its parents for blacklisted names.")]
    private bool checkParentNames = true;

    [SerializeField, Tooltip("Treats MyObject and MyObject(Clone) as the same name.")]
    private bool ignoreCloneSuffix = true;

    [Header("Stability")]
    [SerializeField, Min(0), Tooltip("How long the trigger must remain empty before On Vacated fires.")]
    private float exitGraceTime = 0.08f;

    [SerializeField, Tooltip("Uses real time for the exit delay, even when Time.timeScale is zero.")]
    private bool useUnscaledTime = true;

    [SerializeField, Tooltip("Recovers colliders that were enabled or spawned while already inside.")]
    private bool recoverMissedEnters = true;

    [SerializeField, Tooltip("Invokes On Vacated when this component is disabled while occupied.")]
    private bool invokeVacatedOnDisable = true;

    [Header("Stable State Events")]
    public UnityEvent OnOccupied = new();
    public UnityEvent OnVacated = new();

    [Header("Individual Collider Events")]
    public ColliderEvent OnColliderEntered = new();
    public ColliderEvent OnColliderExited = new();

    [Header("Count Events")]
    public IntEvent OnOverlapCountChanged = new();

    /// <summary>
    /// Being a set, repeated enters of the same collider are no-ops.
    /// </summary>
    private readonly HashSet<Collider> overlappingColliders = new();
    /// <summary>
    /// Holds the pending grace timer, so at most one runs at a time.
    /// </summary>
    private Coroutine vacateRoutine;
    /// <summary>
    /// Separate from the count, because during the grace window the set is empty but the trigger
    /// still counts as occupied.
    /// </summary>
    private bool logicallyOccupied;

    public bool IsOccupied => logicallyOccupied;
    public int OverlapCount => overlappingColliders.Count;

    private void OnTriggerEnter(Collider other)
    {
        RegisterCollider(other);
    }

    /// <summary>
    /// Runs each physics step for every overlap. Known colliders return early; rejected ones go
    /// through the filters again on every step.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (!recoverMissedEnters)
        {
            return;
        }

        if (overlappingColliders.Contains(other))
        {
            return;
        }

        RegisterCollider(other);
    }

    private void OnTriggerExit(Collider other)
    {
        UnregisterCollider(other);
    }

    /// <summary>
    /// Returns early when empty to keep the per-frame pruning cheap.
    /// </summary>
    private void Update()
    {
        if (overlappingColliders.Count == 0)
        {
            return;
        }

        int previousCount = overlappingColliders.Count;

        overlappingColliders.RemoveWhere(IsColliderInvalid);

        if (overlappingColliders.Count == previousCount)
        {
            return;
        }

        // The count event fires only when pruning actually removed something.
        OnOverlapCountChanged?.Invoke(overlappingColliders.Count);

        if (overlappingColliders.Count == 0)
        {
            BeginVacate();
        }
    }

    /// <summary>
    /// Runs null, blacklist, filter and duplicate checks in that order, so events fire only for a
    /// new, accepted collider.
    /// </summary>
    private void RegisterCollider(Collider other)
    {
        if (other == null)
        {
            return;
        }

        if (IsBlacklisted(other))
        {
            return;
        }

        if (!IsAccepted(other))
        {
            return;
        }

        if (!overlappingColliders.Add(other))
        {
            return;
        }

        // Cancelling before the events means a re-entry during the grace window keeps the trigger
        // occupied without any OnVacated.
        CancelVacate();

        OnColliderEntered?.Invoke(other);
        OnOverlapCountChanged?.Invoke(overlappingColliders.Count);

        // OnOccupied fires only on the change from empty, not for each extra collider.
        if (logicallyOccupied)
        {
            return;
        }

        logicallyOccupied = true;
        OnOccupied?.Invoke();
    }

    private void UnregisterCollider(Collider other)
    {
        if (other == null)
        {
            return;
        }

        // Colliders that were never registered, such as filtered ones, leave without any event.
        if (!overlappingColliders.Remove(other))
        {
            return;
        }

        OnColliderExited?.Invoke(other);
        OnOverlapCountChanged?.Invoke(overlappingColliders.Count);

        if (overlappingColliders.Count == 0)
        {
            BeginVacate();
        }
    }

    /// <summary>
    /// Ignored when not occupied or when a timer is already running. A grace time of zero or less
    /// vacates straight away.
    /// </summary>
    private void BeginVacate()
    {
        if (!logicallyOccupied || vacateRoutine != null)
        {
            return;
        }

        if (exitGraceTime <= 0)
        {
            CompleteVacate();
            return;
        }

        vacateRoutine = StartCoroutine(VacateAfterDelay());
    }

    private IEnumerator VacateAfterDelay()
    {
        if (useUnscaledTime)
        {
            yield return new WaitForSecondsRealtime(exitGraceTime);
        }
        else
        {
            yield return new WaitForSeconds(exitGraceTime);
        }

        vacateRoutine = null;

        // Prunes again after the wait, since colliders may have become invalid without an exit. If
        // any remain, the trigger stays occupied until a later exit or prune.
        overlappingColliders.RemoveWhere(IsColliderInvalid);

        if (overlappingColliders.Count == 0)
        {
            CompleteVacate();
        }
    }

    private void CompleteVacate()
    {
        // Guards against a second OnVacated when already vacated.
        if (!logicallyOccupied)
        {
            return;
        }

        logicallyOccupied = false;
        OnVacated?.Invoke();
    }

    private void CancelVacate()
    {
        if (vacateRoutine == null)
        {
            return;
        }

        StopCoroutine(vacateRoutine);
        vacateRoutine = null;
    }

    private bool IsAccepted(Collider other)
    {
        GameObject target = GetFilterTarget(other);

        // Tests the target's layer bit; layer 8, for example, checks the bit with value 256.
        bool layerMatches = (acceptedLayers.value & (1 << target.layer)) != 0;
        // Both matches are computed before the switch, even in AcceptAll.
        bool tagMatches = HasAcceptedTag(target);

        switch (filterMode)
        {
            case FilterMode.AcceptAll:
                return true;

            case FilterMode.Layer:
                return layerMatches;

            case FilterMode.Tag:
                return tagMatches;

            case FilterMode.LayerAndTag:
                return layerMatches && tagMatches;

            case FilterMode.LayerOrTag:
                return layerMatches || tagMatches;

            default:
                // Any unrecognised mode rejects the collider.
                return false;
        }
    }

    private bool IsBlacklisted(Collider other)
    {
        if (blacklistedObjectNames == null || blacklistedObjectNames.Count == 0)
        {
            return false;
        }

        Transform current = other.transform;

        // Walks from the collider's object up to the root. With checkParentNames, a child of a
        // blacklisted "Hand" is rejected as well.
        while (current != null)
        {
            if (IsNameBlacklisted(current.name))
            {
                return true;
            }

            if (!checkParentNames)
            {
                break;
            }

            current = current.parent;
        }

        return false;
    }

    private bool IsNameBlacklisted(string objectName)
    {
        string normalizedObjectName = NormalizeName(objectName);

        StringComparison comparison = caseSensitiveBlacklist
            ? StringComparison.Ordinal
            : StringComparison.OrdinalIgnoreCase;

        for (int i = 0; i < blacklistedObjectNames.Count; i++)
        {
            string blacklistedName = blacklistedObjectNames[i];

            if (string.IsNullOrWhiteSpace(blacklistedName))
            {
                continue;
            }

            // Entries are trimmed and normalised the same way as object names, so "Cup(Clone)" in
            // the list matches an object named "Cup".
            blacklistedName = NormalizeName(blacklistedName.Trim());

            if (string.Equals(normalizedObjectName, blacklistedName, comparison))
            {
                return true;
            }
        }

        return false;
    }

    private string NormalizeName(string objectName)
    {
        if (string.IsNullOrEmpty(objectName))
        {
            return string.Empty;
        }

        if (ignoreCloneSuffix && objectName.EndsWith("(Clone)", StringComparison.Ordinal))
        {
            // Drops the seven characters of "(Clone)" plus any trailing spaces, so "Cup (Clone)"
            // becomes "Cup".
            return objectName[..^7].TrimEnd();
        }

        return objectName;
    }

    private GameObject GetFilterTarget(Collider other)
    {
        switch (filterTarget)
        {
            case FilterTarget.AttachedRigidbodyObject:
                // Falls back to the collider's own object when it has no attached Rigidbody.
                return other.attachedRigidbody != null
                    ? other.attachedRigidbody.gameObject
                    : other.gameObject;

            case FilterTarget.RootObject:
                return other.transform.root.gameObject;

            default:
                return other.gameObject;
        }
    }

    private bool HasAcceptedTag(GameObject target)
    {
        if (acceptedTags == null || acceptedTags.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < acceptedTags.Count; i++)
        {
            string tagName = acceptedTags[i];

            // Blank entries are skipped rather than compared.
            if (string.IsNullOrWhiteSpace(tagName))
            {
                continue;
            }

            if (target.CompareTag(tagName))
            {
                return true;
            }
        }

        return false;
    }

    private bool IsColliderInvalid(Collider collider)
    {
        // A collider counts as gone once it is destroyed, disabled or inside an inactive
        // hierarchy.
        return collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Clears all overlaps, cancels any pending grace timer and invokes OnVacated immediately if occupied.
    /// </summary>
    public void ClearOverlaps()
    {
        ClearOverlaps(true);
    }

    /// <summary>
    /// Resets the state with no OnVacated, for silent resets.
    /// </summary>
    public void ClearOverlapsWithoutEvents()
    {
        ClearOverlaps(false);
    }

    /// <summary>
    /// Sends a count of 0 even when the set was already empty. No OnColliderExited fires for the
    /// cleared colliders.
    /// </summary>
    public void ClearOverlaps(bool invokeVacated)
    {
        CancelVacate();

        overlappingColliders.Clear();
        OnOverlapCountChanged?.Invoke(0);

        if (!logicallyOccupied)
        {
            return;
        }

        logicallyOccupied = false;

        if (invokeVacated)
        {
            OnVacated?.Invoke();
        }
    }

    /// <summary>
    /// Clears the set so a re-enabled trigger starts empty, and always ends logically vacated,
    /// whether or not the event fired.
    /// </summary>
    private void OnDisable()
    {
        CancelVacate();

        overlappingColliders.Clear();

        if (logicallyOccupied && invokeVacatedOnDisable)
        {
            OnVacated?.Invoke();
        }

        logicallyOccupied = false;
    }

    public enum FilterMode
    {
        AcceptAll,
        Layer,
        Tag,
        LayerAndTag,
        LayerOrTag
    }

    public enum FilterTarget
    {
        ColliderObject,
        AttachedRigidbodyObject,
        RootObject
    }
}
