/*
 * Sweeps a sphere or box around this transform with a non-allocating physics query each check.
 * Every hit collider is mapped to a tracked object and kept when its collider, tracked object or
 * rigidbody carries the legacy tag or one of the extra rule tags. The check's matches are compared
 * with those remembered from the last check: new ones fire enter events and ones that are gone
 * fire exit events, with enters handled first. When acting as a place point, entering grabbables
 * are highlighted and may be placed (moved, parented and frozen) until they leave, a child is
 * grabbed or RemovePlacedObject is called.
 */
using System;
using System.Collections.Generic;
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Misc;

public class TaggedOverlapChecker : MonoBehaviour
{
    public enum OverlapShape
    {
        Sphere,
        Box
    }

    [System.Serializable]
    public class GameObjectUnityEvent : UnityEvent<GameObject> { }

    [System.Serializable]
    public class TaggedEventRule
    {
        [SerializeField] private string targetTag = "Player";
        public GameObjectUnityEvent onEnter;
        public GameObjectUnityEvent onExit;

        public string TargetTag => targetTag;
        public bool HasValidTag => !string.IsNullOrWhiteSpace(targetTag);

        public void InvokeEnter(GameObject obj)
        {
            onEnter?.Invoke(obj);
        }

        public void InvokeExit(GameObject obj)
        {
            onExit?.Invoke(obj);
        }
    }

    /// <summary>
    /// Match recorded per tracked object; AdditionalRuleIndex is -1 when the legacy targetTag
    /// matched, otherwise the index into additionalTagEvents of the first rule that matched.
    /// </summary>
    protected struct MatchedOverlap
    {
        public GameObject Object;
        public int AdditionalRuleIndex;
        public string MatchedTag;

        public bool HasAdditionalRule => AdditionalRuleIndex >= 0;

        public MatchedOverlap(GameObject obj, int additionalRuleIndex, string matchedTag)
        {
            Object = obj;
            AdditionalRuleIndex = additionalRuleIndex;
            MatchedTag = matchedTag;
        }
    }

    [Header("Detection")]
    [SerializeField] protected OverlapShape overlapShape = OverlapShape.Box;
    [Tooltip("Legacy single target tag. Checked first.")]
    [SerializeField] protected string targetTag = "Player";
    [SerializeField] protected LayerMask detectionLayers = ~0;
    [SerializeField] protected QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.Collide;

    [Header("Additional Tag Events")]
    [Tooltip("Optional extra accepted tags. Checked in list order after the legacy target tag.")]
    [SerializeField] protected List<TaggedEventRule> additionalTagEvents = new List<TaggedEventRule>();

    [Header("Acceptance Rules")]
    [SerializeField] protected bool acceptIfSelfOrAttachedRbIsTagged = true;

    [Header("Sphere Settings")]
    [SerializeField] protected float sphereRadius = 0.5f;

    [Header("Box Settings")]
    [SerializeField] protected Vector3 boxHalfExtents = new Vector3(0.5f, 0.5f, 0.5f);

    [Header("PlacePoint Behavior")]
    [SerializeField] protected bool actsAsPlacePoint = false;
    [SerializeField] protected Transform placedOffset;
    [Tooltip("If true, held hands are forced to release the grabbable when placed.")]
    [SerializeField] protected bool forceHandRelease = true;
    [Tooltip("If true, the detected grabbable will be placed immediately when highlighted.")]
    [SerializeField] protected bool forcePlaceOnHighlight = false;
    [SerializeField] protected bool onlyAllowOnePlacedObject = true;
    [SerializeField] protected bool parentOnPlace = true;
    [SerializeField] protected bool matchPosition = true;
    [SerializeField] protected bool matchRotation = true;
    [Tooltip("If true, the placed object's rigidbody is deactivated through AutoHand.")]
    [SerializeField] protected bool disableRigidbodyOnPlace = false;
    [Tooltip("If true, the placed object's rigidbody becomes kinematic while placed.")]
    [SerializeField] protected bool makePlacedKinematic = true;
    [Tooltip("If true, the grabbable cannot be grabbed while placed.")]
    [SerializeField] protected bool disableGrabOnPlace = false;

    [Header("Update")]
    [SerializeField] protected bool checkEveryFrame = true;

    [Header("Debug")]
    [SerializeField] protected Color gizmoColor = new Color(1f, 0.2f, 0.2f, 0.35f);
    [SerializeField] protected bool logEnterExit = true;

    [Header("Events")]
    [SerializeField] protected GameObjectUnityEvent onEnter;
    [SerializeField] protected GameObjectUnityEvent onExit;

    public event Action<GameObject> ObjectEntered;
    public event Action<GameObject> ObjectExited;

    /// <summary>
    /// Shared buffer for the physics query, so a single check reports at most 32 colliders and
    /// further hits are not returned.
    /// </summary>
    protected readonly Collider[] overlapResults = new Collider[32];
    /// <summary>
    /// Objects inside the volume as of the last check, with the match recorded when they entered;
    /// that recorded rule is kept while they stay inside, even if their tags change.
    /// </summary>
    protected readonly Dictionary<GameObject, MatchedOverlap> currentOverlaps = new Dictionary<GameObject, MatchedOverlap>();
    /// <summary>
    /// Scratch map rebuilt by every CheckOverlap, keyed by tracked object so several colliders of
    /// one rigidbody count once.
    /// </summary>
    protected readonly Dictionary<GameObject, MatchedOverlap> frameOverlaps = new Dictionary<GameObject, MatchedOverlap>();
    /// <summary>
    /// Reused list of keys to drop, because currentOverlaps cannot be changed while it is being
    /// enumerated.
    /// </summary>
    protected readonly List<GameObject> exitedObjects = new List<GameObject>();

    protected Grabbable highlightingObj;
    protected Grabbable placedObject;

    /// <summary>
    /// Only one mode is saved, matching the single placement held in placedObject.
    /// </summary>
    protected CollisionDetectionMode placedObjDetectionMode;

    public Grabbable HighlightingObj => highlightingObj;
    public Grabbable PlacedObject => placedObject;
    public bool HasPlacedObject => placedObject != null;

    /// <summary>
    /// Falls back to this object's own transform when no offset is assigned.
    /// </summary>
    protected Transform PlacedOffset => placedOffset != null ? placedOffset : transform;

    private void Update()
    {
        // With per-frame checking off, detection and events only happen when CheckOverlap is
        // called from code or from the context menu.
        if (!checkEveryFrame)
            return;

        CheckOverlap();
    }

    [ContextMenu("Check Overlap")]
    public void CheckOverlap()
    {
        // Rebuilt from empty on every check so that an object missing from this check counts as
        // exited.
        frameOverlaps.Clear();

        int count = GetOverlapHits();

        for (int i = 0; i < count; i++)
        {
            Collider hit = overlapResults[i];
            if (hit == null)
                continue;

            GameObject trackedObject = GetTrackedObject(hit);
            if (trackedObject == null)
                continue;

            if (!TryGetMatchedOverlap(hit, trackedObject, out MatchedOverlap matchedOverlap))
                continue;

            // The first accepted collider of an object decides its match; later colliders of the
            // same object are ignored.
            if (frameOverlaps.ContainsKey(trackedObject))
                continue;

            frameOverlaps.Add(trackedObject, matchedOverlap);
        }

        // Enters run before exits. New entries are also in frameOverlaps, so they can never be
        // treated as exited in the same call.
        ProcessEnterEvents();
        ProcessExitEvents();
    }

    private int GetOverlapHits()
    {
        Vector3 center = transform.position;
        Vector3 lossyScale = transform.lossyScale;

        switch (overlapShape)
        {
            case OverlapShape.Sphere:
            {
                // The radius grows with the largest scale axis: radius 0.5 with lossy scale (1, 2,
                // 0.5) gives 1.0.
                float maxAxis = Mathf.Max(lossyScale.x, lossyScale.y, lossyScale.z);
                float scaledRadius = sphereRadius * maxAxis;
                return Physics.OverlapSphereNonAlloc(
                    center,
                    scaledRadius,
                    overlapResults,
                    detectionLayers,
                    triggerInteraction);
            }

            case OverlapShape.Box:
            {
                // Each half extent is scaled by its own axis: (0.5, 0.5, 0.5) with lossy scale (2,
                // 1, 1) gives (1, 0.5, 0.5). The box also follows this transform's rotation.
                Vector3 scaledHalfExtents = Vector3.Scale(boxHalfExtents, lossyScale);

                return Physics.OverlapBoxNonAlloc(
                    center,
                    scaledHalfExtents,
                    overlapResults,
                    transform.rotation,
                    detectionLayers,
                    triggerInteraction);
            }

            default:
                return 0;
        }
    }

    /// <summary>
    /// Checks the legacy tag first, then the extra rules in list order, and the first accepted tag
    /// wins. An object that passes for several tags, for example a collider and its rigidbody
    /// tagged differently, gets only the first tag's events.
    /// </summary>
    private bool TryGetMatchedOverlap(Collider hit, GameObject trackedObject, out MatchedOverlap matchedOverlap)
    {
        matchedOverlap = default;

        if (IsColliderAcceptedForTag(hit, trackedObject, targetTag))
        {
            matchedOverlap = new MatchedOverlap(trackedObject, -1, targetTag);
            return true;
        }

        for (int i = 0; i < additionalTagEvents.Count; i++)
        {
            TaggedEventRule rule = additionalTagEvents[i];
            if (rule == null || !rule.HasValidTag)
                continue;

            if (IsColliderAcceptedForTag(hit, trackedObject, rule.TargetTag))
            {
                matchedOverlap = new MatchedOverlap(trackedObject, i, rule.TargetTag);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tests the hit collider's object, then the tracked object, then optionally the attached
    /// rigidbody's object, returning true at the first one that carries the tag.
    /// </summary>
    private bool IsColliderAcceptedForTag(Collider hit, GameObject trackedObject, string tagToCheck)
    {
        if (hit == null || string.IsNullOrWhiteSpace(tagToCheck))
            return false;

        // Check tag directly on the collider's object
        if (hit.gameObject.IsTaggedAs(tagToCheck))
            return true;

        // Check tag from the tracked object (could be attachedRigidbody fallback or the hit object)
        if (trackedObject != null && trackedObject.IsTaggedAs(tagToCheck))
            return true;

        // Optional: accept based on the attached rigidbody's tag (for when the collider belongs to a child of the rigidbody owner)
        if (!acceptIfSelfOrAttachedRbIsTagged)
            return false;

        // With the default GetTrackedObject the tracked object already is this rigidbody's object,
        // so this step only adds matches when a subclass tracks something else.
        Rigidbody attachedRb = hit.attachedRigidbody;
        if (attachedRb != null && attachedRb.gameObject.IsTaggedAs(tagToCheck))
            return true;

        return false;
    }

    /// <summary>
    /// The returned object becomes the key for enter and exit tracking, so by default all colliders
    /// under one rigidbody share a single enter and a single exit.
    /// </summary>
    protected virtual GameObject GetTrackedObject(Collider hit)
    {
        return hit.attachedRigidbody != null
            ? hit.attachedRigidbody.gameObject
            : hit.gameObject;
    }

    private void ProcessEnterEvents()
    {
        foreach (var pair in frameOverlaps)
        {
            GameObject obj = pair.Key;
            MatchedOverlap matchedOverlap = pair.Value;

            if (currentOverlaps.ContainsKey(obj))
                continue;

            currentOverlaps.Add(obj, matchedOverlap);

            // While one placement is allowed and occupied, entering grabbables are not
            // highlighted; they are not retried until they exit and enter again.
            if (actsAsPlacePoint)
            {
                if (!onlyAllowOnePlacedObject || placedObject == null)
                    TryHighlight(obj);
            }

            if (logEnterExit)
                Debug.Log($"[ENTER: {matchedOverlap.MatchedTag}] {obj.name}", obj);

            // Callbacks run in this order: log, inspector event, C# event, the matched rule's
            // event, then the OnObjectEntered hook; exits follow the same order.
            onEnter?.Invoke(obj);
            ObjectEntered?.Invoke(obj);

            InvokeAdditionalEnterIfNeeded(matchedOverlap);
            OnObjectEntered(obj);
        }
    }

    private void ProcessExitEvents()
    {
        exitedObjects.Clear();

        foreach (var pair in currentOverlaps)
        {
            GameObject obj = pair.Key;
            if (!frameOverlaps.ContainsKey(obj))
                exitedObjects.Add(obj);
        }

        for (int i = 0; i < exitedObjects.Count; i++)
        {
            GameObject obj = exitedObjects[i];

            if (!currentOverlaps.TryGetValue(obj, out MatchedOverlap matchedOverlap))
                continue;

            // The leaving grabbable is unplaced or unhighlighted before any exit callback runs.
            if (actsAsPlacePoint)
                TryStopHighlightOrRemovePlacedFromObject(obj);

            // A destroyed object drops out of the query and exits here; only its log line is
            // skipped, and the events still receive the reference.
            if (logEnterExit && obj != null)
                Debug.Log($"[EXIT: {matchedOverlap.MatchedTag}] {obj.name}", obj);

            onExit?.Invoke(obj);
            ObjectExited?.Invoke(obj);

            InvokeAdditionalExitIfNeeded(matchedOverlap);
            OnObjectExited(obj);

            // Removed last, after every callback for this object has run.
            currentOverlaps.Remove(obj);
        }
    }

    private void InvokeAdditionalEnterIfNeeded(MatchedOverlap matchedOverlap)
    {
        if (!matchedOverlap.HasAdditionalRule)
            return;

        // The rule is looked up by its stored index when the event fires and is skipped if the
        // list no longer has that index.
        TaggedEventRule rule = GetTaggedRule(matchedOverlap.AdditionalRuleIndex);
        if (rule == null)
            return;

        rule.InvokeEnter(matchedOverlap.Object);
    }

    private void InvokeAdditionalExitIfNeeded(MatchedOverlap matchedOverlap)
    {
        if (!matchedOverlap.HasAdditionalRule)
            return;

        TaggedEventRule rule = GetTaggedRule(matchedOverlap.AdditionalRuleIndex);
        if (rule == null)
            return;

        rule.InvokeExit(matchedOverlap.Object);
    }

    private TaggedEventRule GetTaggedRule(int ruleIndex)
    {
        if (ruleIndex < 0 || ruleIndex >= additionalTagEvents.Count)
            return null;

        return additionalTagEvents[ruleIndex];
    }

    private bool TryGetGrabbable(GameObject obj, out Grabbable grabbable)
    {
        grabbable = null;

        if (obj == null)
            return false;

        // Searches the object and its parents, so a tracked child of a grabbable still resolves to
        // that grabbable.
        grabbable = obj.GetComponentInParent<Grabbable>();
        return grabbable != null;
    }

    private void TryHighlight(GameObject obj)
    {
        if (!TryGetGrabbable(obj, out Grabbable grabbable))
            return;

        Highlight(grabbable);
    }

    private void TryStopHighlightOrRemovePlacedFromObject(GameObject obj)
    {
        if (!TryGetGrabbable(obj, out Grabbable grabbable))
            return;

        // The placed grabbable leaving the volume ends its placement; a highlighted one is only
        // unhighlighted when nothing is placed.
        if (placedObject == grabbable)
        {
            RemovePlacedObject();
            return;
        }

        if (highlightingObj == grabbable && placedObject == null)
            StopHighlight();
    }

    /// <summary>
    /// Ignored while something is placed. Otherwise it replaces any other highlighted grabbable,
    /// and with forcePlaceOnHighlight it places this one at once.
    /// </summary>
    public virtual void Highlight(Grabbable grabbable)
    {
        if (!actsAsPlacePoint)
            return;

        if (grabbable == null)
            return;

        if (placedObject != null)
            return;

        if (highlightingObj != null && highlightingObj != grabbable)
            StopHighlight();

        if (highlightingObj == grabbable)
            return;

        highlightingObj = grabbable;
        highlightingObj.SetPlacePoint(null);

        if (forcePlaceOnHighlight)
            Place(grabbable);
    }

    public virtual void StopHighlight()
    {
        if (highlightingObj == null)
            return;

        if (placedObject == null)
            highlightingObj.SetPlacePoint(null);

        highlightingObj = null;
    }

    /// <summary>
    /// Detaches the grabbable from any other place point and records it. It then releases holding
    /// hands, snaps the grabbable to PlacedOffset, stops its motion and may freeze it. Finally it
    /// clears the highlight, watches child grabbables and applies parenting, rigidbody deactivation
    /// and grab blocking as configured.
    /// </summary>
    public virtual void Place(Grabbable grabbable)
    {
        if (!actsAsPlacePoint)
            return;

        if (grabbable == null)
            return;

        if (onlyAllowOnePlacedObject && placedObject != null)
            return;

        // Only one placement is tracked, so an object already placed is released before another
        // takes its place.
        if (placedObject != null)
            RemovePlacedObject();

        if (grabbable.placePoint != null)
            grabbable.placePoint.Remove(grabbable);

        placedObject = grabbable;
        placedObject.SetPlacePoint(null);

        // Hands are also released when the rigidbody is about to be deactivated, even if
        // forceHandRelease is off; child grabbables are released along with the parent.
        if (forceHandRelease || disableRigidbodyOnPlace)
        {
            if (grabbable.HeldCount() > 0)
            {
                grabbable.ForceHandsRelease();

                foreach (Grabbable child in grabbable.grabbableChildren)
                    child.ForceHandsRelease();
            }
        }

        // Pose is set before parenting, so the object lands at PlacedOffset in world space and
        // keeps that pose relative to this transform afterwards.
        if (matchPosition)
            grabbable.transform.position = PlacedOffset.position;

        if (matchRotation)
            grabbable.transform.rotation = PlacedOffset.rotation;

        if (grabbable.body != null)
        {
            // Clearing velocities keeps the object from drifting with the momentum it had before
            // placement.
            grabbable.body.linearVelocity = Vector3.zero;
            grabbable.body.angularVelocity = Vector3.zero;

            // The original mode is saved so RemovePlacedObject can restore it.
            placedObjDetectionMode = grabbable.body.collisionDetectionMode;

            // Kinematic freezing is skipped when the rigidbody is deactivated instead.
            if (makePlacedKinematic && !disableRigidbodyOnPlace)
            {
                // ContinuousSpeculative is the continuous mode Unity supports on kinematic bodies,
                // so it is set before the body turns kinematic.
                grabbable.body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                grabbable.body.isKinematic = true;
            }
        }

        StopHighlight();

        // Grabbing any child grabbable triggers OnPlacedObjectChildGrabbed, which ends the
        // placement; RemovePlacedObject unsubscribes these handlers again.
        foreach (Grabbable child in grabbable.grabbableChildren)
            child.OnGrabEvent += OnPlacedObjectChildGrabbed;

        if (parentOnPlace)
            grabbable.transform.parent = transform;

        if (disableRigidbodyOnPlace)
            grabbable.DeactivateRigidbody();

        if (disableGrabOnPlace)
            grabbable.isGrabbable = false;
    }

    [ContextMenu("Remove Placed Object")]
    public virtual void RemovePlacedObject()
    {
        if (placedObject == null)
            return;

        Grabbable objToRemove = placedObject;

        foreach (Grabbable child in objToRemove.grabbableChildren)
            child.OnGrabEvent -= OnPlacedObjectChildGrabbed;

        if (disableRigidbodyOnPlace)
            objToRemove.ActivateRigidbody();

        if (objToRemove.body != null)
        {
            // Kinematic is undone only under the same condition Place used to set it.
            if (makePlacedKinematic && !disableRigidbodyOnPlace)
                objToRemove.body.isKinematic = false;

            // Restores the mode saved in Place.
            objToRemove.body.collisionDetectionMode = placedObjDetectionMode;
        }

        // Reparenting is skipped while this object is inactive in the hierarchy, for example when
        // removal runs during deactivation; the object then stays a child here.
        if (parentOnPlace && gameObject.activeInHierarchy)
            objToRemove.transform.parent = objToRemove.originalParent;

        if (disableGrabOnPlace)
            objToRemove.isGrabbable = true;

        placedObject = null;
    }

    protected void OnPlacedObjectChildGrabbed(Hand hand, Grabbable grabbable)
    {
        RemovePlacedObject();
    }

    /// <summary>
    /// Hooks for subclasses, called after all other enter or exit callbacks for the object.
    /// </summary>
    protected virtual void OnObjectEntered(GameObject obj)
    {
        
    }

    protected virtual void OnObjectExited(GameObject obj)
    {
        
    }

    /// <summary>
    /// With parentOnPlace the placed object stays placed as a child; otherwise it is removed.
    /// Objects still inside then get exit events without the per-object place-point handling. Every
    /// set is cleared, so after re-enabling, the next check fires enter again for whatever is
    /// inside.
    /// </summary>
    private void OnDisable()
    {
        if (actsAsPlacePoint)
        {
            StopHighlight();

            if (!parentOnPlace)
                RemovePlacedObject();
        }

        if (currentOverlaps.Count == 0)
            return;

        foreach (var pair in currentOverlaps)
        {
            GameObject obj = pair.Key;
            MatchedOverlap matchedOverlap = pair.Value;

            // Destroyed entries get no exit events here.
            if (obj == null)
                continue;

            if (logEnterExit)
                Debug.Log($"[EXIT: {matchedOverlap.MatchedTag}] {obj.name}", obj);

            onExit?.Invoke(obj);
            ObjectExited?.Invoke(obj);

            InvokeAdditionalExitIfNeeded(matchedOverlap);
            OnObjectExited(obj);
        }

        currentOverlaps.Clear();
        frameOverlaps.Clear();
        exitedObjects.Clear();
    }

    /// <summary>
    /// Draws the same scaled volume that GetOverlapHits queries, as a translucent fill with an
    /// opaque outline.
    /// </summary>
    private void OnDrawGizmos()
    {
        Vector3 lossyScale = transform.lossyScale;

        Gizmos.color = gizmoColor;

        switch (overlapShape)
        {
            case OverlapShape.Sphere:
            {
                float maxAxis = Mathf.Max(lossyScale.x, lossyScale.y, lossyScale.z);
                float scaledRadius = sphereRadius * maxAxis;

                Gizmos.DrawSphere(transform.position, scaledRadius);

                Gizmos.color = new Color(gizmoColor.r, gizmoColor.g, gizmoColor.b, 1f);
                Gizmos.DrawWireSphere(transform.position, scaledRadius);
                break;
            }

            case OverlapShape.Box:
            {
                Vector3 scaledHalfExtents = Vector3.Scale(boxHalfExtents, lossyScale);

                Matrix4x4 oldMatrix = Gizmos.matrix;
                // Unit scale in the matrix because the extents are already multiplied by
                // lossyScale.
                Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

                Gizmos.DrawCube(Vector3.zero, scaledHalfExtents * 2f);

                Gizmos.color = new Color(gizmoColor.r, gizmoColor.g, gizmoColor.b, 1f);
                Gizmos.DrawWireCube(Vector3.zero, scaledHalfExtents * 2f);

                Gizmos.matrix = oldMatrix;
                break;
            }
        }
    }
}
