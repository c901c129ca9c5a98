/*
 * Switches a stationary player between backdrop locations by enabling and disabling GameObjects
 * per location. It can also shift and turn a world root so the chosen location's anchor lands on
 * the player pivot. Every public command goes through RequestTeleport, which resolves a planned
 * index as a dry run for the request event, then starts TeleportRoutine after stopping any routine
 * already running. The routine waits out the optional delays, resolves the index again, fires its
 * events and calls ActivateLocation. It then stores the index in currentIndex, which Next and
 * Previous step from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Portable tag teleporter for 360 backdrop "worlds" / desks / spheres.
///
/// Build hierarchy:
/// - Player Pivot
/// - World Visual Root   <-- assign this as worldVisualRoot if possible
///   - Sphere A / Desk A
///   - Sphere B / Desk B
///   - ...
///
/// The teleporter toggles object visibility per location and can optionally
/// move the whole visual world inversely so an anchor appears to snap to the
/// player pivot.
/// </summary>
public class VXRL_World_Teleporter : MonoBehaviour
{
    /// <summary>
    /// Ways to pick the destination: the nearest anchor, one step forward or back from
    /// currentIndex, or an explicit index.
    /// </summary>
    public enum TeleportCommand
    {
        Closest,
        Next,
        Previous,
        SpecificIndex
    }

    /// <summary>
    /// One destination: the objects to switch on and off, plus an optional anchor transform.
    /// </summary>
    [Serializable]
    public class BackdropLocation
    {
        [Tooltip("Optional reference transform for this location. Used for Closest calculations, and optionally for inverse environment alignment if enabled.")]
        public Transform anchor;

        [Tooltip("GameObjects to enable when this location becomes active.")]
        public List<GameObject> enableObjects = new List<GameObject>();

        [Tooltip("GameObjects to disable when this location becomes active.")]
        public List<GameObject> disableObjects = new List<GameObject>();
    }

    /// <summary>
    /// The arguments are the command, the resolved index and that location's anchor, which is null
    /// when unset.
    /// </summary>
    [Serializable]
    public class TeleportEvent : UnityEvent<TeleportCommand, int, Transform> { }

    [Header("References")]
    [Tooltip("The stationary player pivot.")]
    [SerializeField] private Transform playerPivot;

    [Tooltip("Optional environment root to move inversely if anchor alignment is desired.")]
    [SerializeField] private Transform environmentRoot;

    [Tooltip("Optional override root. If assigned, this is used instead of environmentRoot.")]
    [SerializeField] private Transform worldVisualRoot;

    [Tooltip("If true, activating a location also inversely aligns the environment root to that location's anchor.")]
    [SerializeField] private bool alignToAnchorOnTeleport = false;

    [Tooltip("If true, anchor alignment affects rotation.")]
    [SerializeField] private bool applyRotation = false;

    [Header("Locations")]
    [SerializeField] private List<BackdropLocation> locations = new List<BackdropLocation>();

    [Header("Options")]
    [SerializeField] private bool loop = true;

    [Tooltip("If true, Closest updates the current index used by Next/Previous.")]
    [SerializeField] private bool setIndexOnClosest = true;

    [Tooltip("If true, anchor alignment affects position.")]
    [SerializeField] private bool applyPosition = true;

    [Tooltip("If true, only yaw rotation is applied during anchor alignment.")]
    [SerializeField] private bool yawOnly = true;

    [Tooltip("If true, disables all objects from all other locations before enabling the selected location's objects.")]
    [SerializeField] private bool forceExclusiveActivation = true;

    [Header("Delays")]
    [Min(0f)]
    [SerializeField] private float requestDelaySeconds = 0f;
    [Min(0f)]
    [SerializeField] private float executionDelaySeconds = 0f;

    [Header("Events")]
    [SerializeField] private TeleportEvent onTeleportRequested;
    [SerializeField] private TeleportEvent onTeleportRequestProcessed;
    [SerializeField] private TeleportEvent onTeleportWillExecute;
    [SerializeField] private TeleportEvent onTeleported;

    [Header("State")]
    [SerializeField] private int currentIndex = 0;

    /// <summary>
    /// Handle to the running TeleportRoutine, replaced by each new request.
    /// </summary>
    private Coroutine activeRoutine;

    /// <summary>
    /// worldVisualRoot is used whenever it is assigned; the result is null when neither root is
    /// set.
    /// </summary>
    private Transform MoveRoot => worldVisualRoot != null ? worldVisualRoot : environmentRoot;

    /// <summary>
    /// Editor-time check: an empty list pins currentIndex to 0; otherwise it is clamped, so 7 with
    /// 3 locations becomes 2.
    /// </summary>
    private void OnValidate()
    {
        if (locations == null)
            locations = new List<BackdropLocation>();

        if (locations.Count == 0)
        {
            currentIndex = 0;
            return;
        }

        currentIndex = Mathf.Clamp(currentIndex, 0, locations.Count - 1);
    }

    #region Public Commands

    public void TeleportToClosest() => RequestTeleport(TeleportCommand.Closest);
    public void TeleportToNext() => RequestTeleport(TeleportCommand.Next);
    public void TeleportToPrevious() => RequestTeleport(TeleportCommand.Previous);
    public void TeleportToIndex(int index) => RequestTeleport(TeleportCommand.SpecificIndex, index);

    /// <summary>
    /// requestedIndex only matters for SpecificIndex; the other commands ignore it.
    /// </summary>
    public void RequestTeleport(TeleportCommand command, int requestedIndex = -1)
    {
        if (!ValidateBasicSetup())
            return;

        // Dry run, so an out-of-range SpecificIndex is not logged here. The planned index can
        // differ from the final one if the pivot moves or currentIndex changes during the request
        // delay.
        int plannedIndex = GetPlannedIndex(command, requestedIndex);
        Transform plannedTarget = GetAnchorAt(plannedIndex);

        onTeleportRequested?.Invoke(command, plannedIndex, plannedTarget);

        // onTeleportRequested fires for every request, but a routine stopped here never reaches
        // ActivateLocation or onTeleported. In a burst of requests, only the last one completes.
        if (activeRoutine != null)
        {
            StopCoroutine(activeRoutine);
            activeRoutine = null;
        }

        activeRoutine = StartCoroutine(TeleportRoutine(command, requestedIndex));
    }

    #endregion

    #region Core Routine

    private IEnumerator TeleportRoutine(TeleportCommand command, int requestedIndex)
    {
        if (requestDelaySeconds > 0f)
            yield return new WaitForSeconds(requestDelaySeconds);

        // Resolved again after the delay, so Closest and the stepping commands use the state at
        // this moment.
        int selectedIndex = ResolveIndex(command, requestedIndex, locations.Count);
        Transform target = GetAnchorAt(selectedIndex);

        onTeleportRequestProcessed?.Invoke(command, selectedIndex, target);
        // Both events fire back to back, before the execution delay.
        onTeleportWillExecute?.Invoke(command, selectedIndex, target);

        if (executionDelaySeconds > 0f)
            yield return new WaitForSeconds(executionDelaySeconds);

        ActivateLocation(selectedIndex);

        // Closest moves currentIndex only when setIndexOnClosest is true; Next, Previous and
        // SpecificIndex always store the result.
        if (command == TeleportCommand.Closest && setIndexOnClosest)
            currentIndex = selectedIndex;
        else if (command == TeleportCommand.Next || command == TeleportCommand.Previous || command == TeleportCommand.SpecificIndex)
            currentIndex = selectedIndex;

        onTeleported?.Invoke(command, selectedIndex, target);
        // Reached only when the routine finishes; a routine stopped early is cleared by
        // RequestTeleport instead.
        activeRoutine = null;
    }

    private void ActivateLocation(int index)
    {
        // Indices outside the list do nothing.
        if (index < 0 || index >= locations.Count)
            return;

        // Disables run before enables, so an object listed in the selected location's
        // enableObjects ends up active even if it also appears in a disable list.
        BackdropLocation selected = locations[index];

        // Exclusive mode switches off only other locations' enableObjects; objects not listed in
        // any location are left as they are.
        if (forceExclusiveActivation)
        {
            for (int i = 0; i < locations.Count; i++)
            {
                if (i == index)
                    continue;

                BackdropLocation loc = locations[i];
                SetObjectsActive(loc.enableObjects, false);
            }
        }

        // Also disable any objects explicitly listed as disable targets for this location.
        SetObjectsActive(selected.disableObjects, false);

        // Enable target objects.
        SetObjectsActive(selected.enableObjects, true);

        // Optional inverse alignment.
        if (alignToAnchorOnTeleport && selected.anchor != null && playerPivot != null && MoveRoot != null)
        {
            // Alignment needs an anchor, a pivot and a root. If any one is missing, alignment is
            // skipped, while the object switching above still happens.
            AlignEnvironmentToAnchor(selected.anchor);
        }
    }

    /// <summary>
    /// Position is moved first, then rotation is applied about the pivot. Once the anchor sits on
    /// the pivot, turning around the pivot keeps it there.
    /// </summary>
    private void AlignEnvironmentToAnchor(Transform anchor)
    {
        Transform root = MoveRoot;

        if (applyPosition)
        {
            // Move the entire visual world inversely so the anchor lands on the player pivot.
            Vector3 offset = anchor.position - playerPivot.position;
            // Example: with the anchor at (5,0,2) and the pivot at (1,0,0), the offset is (4,0,2).
            // The root moves by (-4,0,-2), and an anchor parented under the root ends at (1,0,0).
            root.position -= offset;
        }

        if (applyRotation)
        {
            Quaternion anchorRot = anchor.rotation;
            Quaternion playerRot = playerPivot.rotation;

            if (yawOnly)
            {
                // Keeps only the heading, so pitch and roll of either transform are ignored.
                anchorRot = Quaternion.Euler(0f, anchorRot.eulerAngles.y, 0f);
                playerRot = Quaternion.Euler(0f, playerRot.eulerAngles.y, 0f);
            }

            // Equals playerRot * Inverse(anchorRot), which turns the anchor's facing onto the
            // player's. With yaw only, an anchor at 90° and a player at 0° give a -90° turn about
            // Y.
            Quaternion deltaRot = Quaternion.Inverse(anchorRot * Quaternion.Inverse(playerRot));
            RotateAroundPivot(root, playerPivot.position, deltaRot);
        }
    }

    /// <summary>
    /// Applies one world-space delta to both the root's offset from the pivot and the root's own
    /// rotation. A root 2 m in front of the pivot, turned 90° about Y, ends up 2 m to the side.
    /// </summary>
    private static void RotateAroundPivot(Transform root, Vector3 pivotWorldPos, Quaternion worldDeltaRotation)
    {
        Vector3 rootOffset = root.position - pivotWorldPos;
        rootOffset = worldDeltaRotation * rootOffset;

        root.position = pivotWorldPos + rootOffset;
        root.rotation = worldDeltaRotation * root.rotation;
    }

    /// <summary>
    /// Null lists and null entries are skipped.
    /// </summary>
    private void SetObjectsActive(List<GameObject> objects, bool state)
    {
        if (objects == null)
            return;

        for (int i = 0; i < objects.Count; i++)
        {
            GameObject go = objects[i];
            if (go == null)
                continue;

            go.SetActive(state);
        }
    }

    #endregion

    #region Resolution

    /// <summary>
    /// Only checks that locations exist; playerPivot and the roots are checked where they are used.
    /// </summary>
    private bool ValidateBasicSetup()
    {
        if (locations == null || locations.Count == 0)
        {
            Debug.LogWarning($"{nameof(VXRL_World_Teleporter)}: No locations assigned.", this);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns -1 when there are no locations, which GetAnchorAt turns into a null anchor.
    /// </summary>
    private int GetPlannedIndex(TeleportCommand command, int requestedIndex)
    {
        if (locations == null || locations.Count == 0)
            return -1;

        return ResolveIndex(command, requestedIndex, locations.Count, dryRun: true);
    }

    private int ResolveIndex(TeleportCommand command, int requestedIndex, int count, bool dryRun = false)
    {
        // Clamps currentIndex into range before resolving, even on a dry run, so a stale index
        // left by a shortened list is corrected here.
        currentIndex = count == 0 ? 0 : Mathf.Clamp(currentIndex, 0, count - 1);

        int resolved;
        switch (command)
        {
            case TeleportCommand.Closest:
                resolved = FindClosestIndex();
                break;

            case TeleportCommand.Next:
                resolved = StepIndex(1, count);
                break;

            case TeleportCommand.Previous:
                resolved = StepIndex(-1, count);
                break;

            case TeleportCommand.SpecificIndex:
                resolved = ResolveSpecificIndex(requestedIndex, count, dryRun);
                break;

            default:
                resolved = currentIndex;
                break;
        }

        // Final clamp into 0 to count-1; when count is 0 the result is 0.
        return Mathf.Clamp(resolved, 0, Mathf.Max(0, count - 1));
    }

    private int ResolveSpecificIndex(int requestedIndex, int count, bool dryRun)
    {
        if (count <= 0)
            return 0;

        if (loop)
        {
            // Wraps in both directions. With 4 locations, 5 gives 1 and -1 gives 3; the added
            // count offsets C#'s negative remainder.
            return ((requestedIndex % count) + count) % count;
        }

        if (requestedIndex < 0 || requestedIndex >= count)
        {
            // The dry run from RequestTeleport stays silent, so this warning comes only from the
            // routine.
            if (!dryRun)
            {
                Debug.LogWarning(
                    $"{nameof(VXRL_World_Teleporter)}: Requested index {requestedIndex} is out of range. Valid range is 0 to {count - 1}.",
                    this
                );
            }

            // Without loop, -2 becomes 0, and 9 with 4 locations becomes 3.
            return Mathf.Clamp(requestedIndex, 0, count - 1);
        }

        return requestedIndex;
    }

    private int StepIndex(int delta, int count)
    {
        if (count <= 0)
            return 0;

        int result = currentIndex + delta;

        if (loop)
        {
            // With loop, Next from the last index wraps to 0 and Previous from 0 goes to count-1;
            // without loop, both stop at the ends.
            result = ((result % count) + count) % count;
        }
        else
        {
            result = Mathf.Clamp(result, 0, count - 1);
        }

        return result;
    }

    /// <summary>
    /// Picks the anchor nearest the pivot by squared distance and skips locations without an
    /// anchor. The strict comparison means a tie keeps the earlier index. With no pivot or no
    /// anchors, it returns currentIndex.
    /// </summary>
    private int FindClosestIndex()
    {
        if (playerPivot == null)
            return currentIndex;

        int bestIndex = currentIndex;
        float bestDistanceSq = float.PositiveInfinity;
        bool foundAny = false;

        Vector3 pivotPos = playerPivot.position;

        for (int i = 0; i < locations.Count; i++)
        {
            Transform anchor = locations[i].anchor;
            if (anchor == null)
                continue;

            float distanceSq = (anchor.position - pivotPos).sqrMagnitude;
            if (distanceSq < bestDistanceSq)
            {
                bestDistanceSq = distanceSq;
                bestIndex = i;
                foundAny = true;
            }
        }

        if (!foundAny)
            return currentIndex;

        return bestIndex;
    }

    #endregion

    #region Utility / Accessors

    /// <summary>
    /// Returns null for an out-of-range index, including the -1 from GetPlannedIndex.
    /// </summary>
    private Transform GetAnchorAt(int index)
    {
        if (index < 0 || index >= locations.Count)
            return null;

        return locations[index].anchor;
    }

    /// <summary>
    /// Returns the last selected/current index.
    /// </summary>
    public int GetCurrentIndex()
    {
        return currentIndex;
    }

    /// <summary>
    /// Sets the current index without teleporting.
    /// </summary>
    public void SetCurrentIndexWithoutTeleport(int index)
    {
        if (locations == null || locations.Count == 0)
        {
            currentIndex = 0;
            return;
        }

        // Clamps rather than wraps even when loop is on, so 10 with 3 locations gives 2.
        currentIndex = Mathf.Clamp(index, 0, locations.Count - 1);
    }

    /// <summary>
    /// Activates the current stored index immediately without any delays.
    /// Useful if you want to sync the visuals after editing the index manually.
    /// </summary>
    public void ActivateCurrentIndexImmediately()
    {
        if (locations == null || locations.Count == 0)
            return;

        // Skips delays and events, and leaves any running TeleportRoutine going.
        ActivateLocation(Mathf.Clamp(currentIndex, 0, locations.Count - 1));
    }

    #endregion
}
