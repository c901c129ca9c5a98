/*
 * Keeps a Rigidbody's chosen local axis pointing at world up. Each physics step it measures the
 * tilt, and once the body has stayed past the tolerance for a set time it shows a button. The
 * button starts a coroutine that saves the Rigidbody settings and turns off interfering
 * behaviours. It makes the body kinematic, can detach it from its parent, lifts it slightly,
 * applies an upright rotation that keeps its heading, and pushes it out of overlapping environment
 * colliders over several physics frames. It then hands the body back to physics with rotation
 * frozen and speed capped, checks for support below it to pick the final parent, and restores
 * settings and behaviours, which OnDisable also does if the coroutine is cut short.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RigidbodyRighter : MonoBehaviour
{
    /// <summary>
    /// Picks which local direction of the body counts as its up. GetLocalAxisVector turns it into a
    /// unit vector and falls back to up for any other value.
    /// </summary>
    public enum LocalAxis
    {
        PositiveX,
        NegativeX,
        PositiveY,
        NegativeY,
        PositiveZ,
        NegativeZ
    }

    /// <summary>
    /// Awake fills an unassigned target from this GameObject, and fills either button reference
    /// from the other when only one is set.
    /// </summary>
    [Header("References")]
    [SerializeField] private Rigidbody targetRigidbody;
    /// <summary>
    /// This is the object that gets shown and hidden. It must not be this GameObject or one of its
    /// ancestors, because hiding it would deactivate this component.
    /// </summary>
    [SerializeField] private GameObject rightButtonObject;
    [SerializeField] private Button rightButton;

    [Header("Upright Detection")]
    [SerializeField] private LocalAxis localUpAxis = LocalAxis.PositiveY;
    [Tooltip("The selected local axis must be within this many degrees of world up for the object to count as upright.")]
    [Range(0f, 90f)]
    [SerializeField] private float uprightTolerance = 25f;
    /// <summary>
    /// This is compared against time accumulated in fixed steps, and that time resets to zero
    /// whenever the body is upright.
    /// </summary>
    [Min(0f)]
    [SerializeField] private float secondsBeforeShowingButton = 3f;

    [Header("Righting")]
    [Tooltip("The object is raised this far before being rotated. Keep this fairly small.")]
    [Min(0f)]
    [SerializeField] private float rightingLift = 0.03f;
    [Tooltip("How long the object remains completely kinematic after rotation.")]
    [Min(0f)]
    [SerializeField] private float kinematicSettleTime = 0.15f;
    [Tooltip("How long rotation remains frozen after dynamic physics resumes. This allows the object to fall vertically onto its support.")]
    [Min(0f)]
    [SerializeField] private float controlledReleaseTime = 0.5f;
    /// <summary>
    /// Caps the linear speed on every physics frame of the controlled release.
    /// </summary>
    [Min(0f)]
    [SerializeField] private float releaseMaxLinearSpeed = 2.5f;
    /// <summary>
    /// Combined with Mathf.Min against the body's own value, so it can only lower the depenetration
    /// speed during release and never raise it.
    /// </summary>
    [Min(0f)]
    [SerializeField] private float releaseMaxDepenetrationVelocity = 1.5f;
    [Tooltip("While settling, the script corrects the object again if something changes its upright angle by more than this amount.")]
    [Range(0.01f, 10f)]
    [SerializeField] private float correctionAngleThreshold = 0.5f;

    [Header("Parent Handling")]
    [Tooltip("Temporarily removes the Rigidbody from its parent while righting. This prevents a rotating or moving parent from affecting it.")]
    [SerializeField] private bool detachWhileRighting = true;
    [Tooltip("After righting, restore the previous parent when the object is not resting on anything.")]
    [SerializeField] private bool restoreParentWhenUnsupported = true;
    [Tooltip("When the object is resting on the ground or another collider, leave it unparented. This matches ForkCollision's ground behavior.")]
    [SerializeField] private bool leaveUnparentedWhenSupported = true;

    [Header("Interfering Behaviours")]
    [Tooltip("Automatically disables any component named ForkCollision on the target while righting.")]
    [SerializeField] private bool automaticallyDisableForkCollision = true;
    [Tooltip("Add other scripts here if they move, rotate, parent, grab, or otherwise control the object.")]
    [SerializeField] private Behaviour[] additionalBehavioursToDisable;

    /// <summary>
    /// Both the penetration and support queries use this mask. The default ~0 includes every layer.
    /// </summary>
    [Header("Penetration Resolution")]
    [SerializeField] private LayerMask environmentLayers = ~0;
    /// <summary>
    /// Sets the most push-out passes in one ResolvePenetrations call; zero turns correction off.
    /// </summary>
    [Range(0, 20)]
    [SerializeField] private int depenetrationIterations = 8;
    /// <summary>
    /// Added to each push so the colliders end slightly apart instead of exactly touching.
    /// </summary>
    [Min(0f)]
    [SerializeField] private float depenetrationPadding = 0.002f;
    /// <summary>
    /// Grows each own collider's bounds box when searching for overlap candidates, so contacts just
    /// at the surface are found.
    /// </summary>
    [Min(0f)]
    [SerializeField] private float overlapSearchPadding = 0.01f;

    [Header("Support Detection")]
    [Tooltip("How far beneath the object's collider bounds to check for support.")]
    [Min(0.001f)]
    [SerializeField] private float supportCheckDistance = 0.08f;
    /// <summary>
    /// Scales the x and z size of the support box relative to the collider bounds, so edges that
    /// only graze a wall do not count as support.
    /// </summary>
    [Range(0.1f, 1f)]
    [SerializeField] private float supportCheckWidthMultiplier = 0.8f;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLogs = true;

    /// <summary>
    /// Shared by the penetration and support queries. OverlapBoxNonAlloc returns at most 128 hits
    /// into it, and any further overlaps are not examined.
    /// </summary>
    private readonly Collider[] overlapBuffer = new Collider[128];
    /// <summary>
    /// Holds only behaviours this script switched off itself, so restoring never turns on something
    /// that was already disabled.
    /// </summary>
    private readonly List<Behaviour> temporarilyDisabledBehaviours = new();

    /// <summary>
    /// Collected once in Awake, including inactive children. Colliders added later are not
    /// included.
    /// </summary>
    private Collider[] ownColliders;
    /// <summary>
    /// The same colliders in a set, for quick lookups when ignoring self-overlaps.
    /// </summary>
    private HashSet<Collider> ownColliderSet;
    private float notUprightTimer;
    /// <summary>
    /// Stops FixedUpdate from touching the button and blocks a second righting while one is
    /// running.
    /// </summary>
    private bool isRighting;
    private Coroutine rightingRoutine;

    /// <summary>
    /// Written in SaveRigidbodyState and again when detaching. HandleFinalParent uses it to
    /// reparent.
    /// </summary>
    private Transform originalParent;
    private int originalSiblingIndex;

    /// <summary>
    /// Lets EmergencyRestore know there are saved values to put back. It is cleared when righting
    /// finishes normally.
    /// </summary>
    private bool rigidbodyStateSaved;
    private bool originalIsKinematic;
    private bool originalUseGravity;
    private RigidbodyConstraints originalConstraints;
    private float originalMaxAngularVelocity;
    private float originalMaxDepenetrationVelocity;

    /// <summary>
    /// Reports upright when there is no target. Otherwise it compares the tilt with the tolerance,
    /// so with a tolerance of 25, a tilt of 30 degrees is not upright.
    /// </summary>
    public bool IsUpright
    {
        get
        {
            if (targetRigidbody == null)
                return true;

            return GetCurrentUprightAngle() <= uprightTolerance;
        }
    }

    private void Reset()
    {
        targetRigidbody = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Colliders are cached before anything queries them. The button starts hidden.
    /// </summary>
    private void Awake()
    {
        if (targetRigidbody == null)
            targetRigidbody = GetComponent<Rigidbody>();

        if (rightButtonObject == null && rightButton != null)
            rightButtonObject = rightButton.gameObject;

        if (rightButton == null && rightButtonObject != null)
            rightButton = rightButtonObject.GetComponentInChildren<Button>(true);

        CacheColliders();
        ValidateSetup();
        SetButtonVisible(false);
    }

    /// <summary>
    /// Removing the listener before adding it keeps repeated enables from registering RightObject
    /// more than once.
    /// </summary>
    private void OnEnable()
    {
        if (rightButton != null)
        {
            rightButton.onClick.RemoveListener(RightObject);
            rightButton.onClick.AddListener(RightObject);
        }
    }

    /// <summary>
    /// Stopping the coroutine midway would leave the body kinematic with behaviours off.
    /// EmergencyRestore puts back the saved Rigidbody settings and behaviours, but not the parent
    /// or the pose.
    /// </summary>
    private void OnDisable()
    {
        if (rightButton != null)
            rightButton.onClick.RemoveListener(RightObject);

        if (rightingRoutine != null)
        {
            StopCoroutine(rightingRoutine);
            rightingRoutine = null;
        }

        EmergencyRestore();
        isRighting = false;
        notUprightTimer = 0f;
    }

    /// <summary>
    /// Tilt time builds up in fixed steps. With 3 seconds and a 0.02 step, the button appears after
    /// roughly 150 consecutive tilted steps, and any upright step hides it again.
    /// </summary>
    private void FixedUpdate()
    {
        if (targetRigidbody == null || isRighting)
            return;

        if (IsUpright)
        {
            notUprightTimer = 0f;
            SetButtonVisible(false);
            return;
        }

        notUprightTimer += Time.fixedDeltaTime;

        if (notUprightTimer >= secondsBeforeShowingButton)
            SetButtonVisible(true);
    }

    /// <summary>
    /// This is the public entry wired to the button's onClick. It refuses to start with no target,
    /// while disabled, or while a righting is already running.
    /// </summary>
    public void RightObject()
    {
        Log("RightObject was called.");

        if (targetRigidbody == null)
        {
            Debug.LogError(GetPrefix() + "Cannot right the object because Target Rigidbody is null.", this);
            return;
        }

        if (!isActiveAndEnabled)
        {
            Debug.LogError(GetPrefix() + "Cannot right the object because RigidbodyRighter is disabled.", this);
            return;
        }

        if (isRighting)
        {
            Log("A righting operation is already active.");
            return;
        }

        rightingRoutine = StartCoroutine(RightObjectRoutine());
    }

    private IEnumerator RightObjectRoutine()
    {
        isRighting = true;
        notUprightTimer = 0f;

        Log(
            "Beginning righting. Current angle: " +
             $"{GetCurrentUprightAngle():F2} degrees. " +
             $"Selected local up axis: {localUpAxis}.");

        // The saving happens before anything is changed, so restoring later brings back the
        // settings from before righting rather than the temporary ones.
        SaveRigidbodyState();
        DisableInterferingBehaviours();

        Transform targetTransform = targetRigidbody.transform;

        // A kinematic body with no constraints and no velocity can have its pose set directly
        // without physics fighting back.
        targetRigidbody.linearVelocity = Vector3.zero;
        targetRigidbody.angularVelocity = Vector3.zero;
        targetRigidbody.useGravity = false;
        targetRigidbody.isKinematic = true;
        targetRigidbody.constraints = RigidbodyConstraints.None;

        // SetParent with worldPositionStays true keeps the world pose, so a moving parent no
        // longer carries the body.
        if (detachWhileRighting)
        {
            originalParent = targetTransform.parent;
            originalSiblingIndex = targetTransform.GetSiblingIndex();

            if (originalParent != null)
            {
                Log($"Temporarily detaching from parent '{originalParent.name}'.");
                targetTransform.SetParent(null, true);
            }
        }

        SetButtonVisible(false);
        // Waiting one physics step lets the kinematic, unparented state take effect before the
        // pose is written.
        yield return new WaitForFixedUpdate();

        // The target is worked out from the current tilted pose, before the lift.
        Quaternion desiredUprightRotation = CalculateExactUprightRotation();

        // The lift comes before the rotation so the rotated shape is less likely to start inside
        // the support. SyncTransforms lets the following queries see the new pose.
        targetRigidbody.position += Vector3.up * rightingLift;
        targetRigidbody.rotation = desiredUprightRotation;
        Physics.SyncTransforms();

        float uprightAngleAfterApplying = GetCurrentUprightAngle();

        Log(
            "Applied upright rotation. Angle immediately afterward: " +
            $"{uprightAngleAfterApplying:F3} degrees. " +
            $"World rotation: {targetRigidbody.rotation.eulerAngles}.");

        // The tight correction threshold is used here rather than the tolerance, because directly
        // after an exact write the angle should be near zero.
        if (uprightAngleAfterApplying > correctionAngleThreshold)
        {
            Debug.LogError(
                GetPrefix() +
                "The exact upright rotation was applied, but the selected " +
                $"axis is still {uprightAngleAfterApplying:F2} degrees from world " +
                "up immediately afterward. Another component may be writing the transform, " +
                "or Target Rigidbody may be incorrect.",
                this);
        }

        ResolvePenetrations();

        // Turns seconds into physics frames, with at least one. For example, 0.15 / 0.02 = 7.5
        // rounds up to 8 frames.
        int kinematicFrames = Mathf.Max(
            1,
            Mathf.CeilToInt(kinematicSettleTime / Time.fixedDeltaTime));

        // The rotation and push-out are applied again each frame, so changes made by other code
        // between steps are undone while the body is still kinematic.
        for (int i = 0; i < kinematicFrames; i++)
        {
            ForceExactRotation(desiredUprightRotation);
            ResolvePenetrations();
            yield return new WaitForFixedUpdate();
        }

        ForceExactRotation(desiredUprightRotation);
        ResolvePenetrations();

        // Release at the exact upright orientation.
        targetRigidbody.maxDepenetrationVelocity = Mathf.Min(
            originalMaxDepenetrationVelocity,
            releaseMaxDepenetrationVelocity);

        // Preserve axis locks while adding rotation locks. This prevents
        // the object from immediately picking up angular velocity.
        targetRigidbody.constraints =
            originalConstraints |
            RigidbodyConstraints.FreezeRotation;

        // Resume gravity while rotation remains frozen
        targetRigidbody.useGravity = originalUseGravity;

        // Return from kinematic to dynamic
        targetRigidbody.isKinematic = originalIsKinematic;

        // A body that was kinematic before righting skips the release loop and goes straight to
        // the support check.
        if (!originalIsKinematic)
        {
            targetRigidbody.linearVelocity = Vector3.zero;
            targetRigidbody.angularVelocity = Vector3.zero;
            targetRigidbody.WakeUp();

            // For example, 0.5 seconds at a 0.02 step gives 25 frames of falling with rotation
            // frozen.
            int releaseFrames = Mathf.Max(
                1,
                Mathf.CeilToInt(controlledReleaseTime / Time.fixedDeltaTime));

            Log(
                $"Beginning controlled release for {releaseFrames} " +
                "physics frames with rotation frozen.");

            for (int i = 0; i < releaseFrames; i++)
            {
                yield return new WaitForFixedUpdate();

                // The target can be destroyed while waiting. In that case the routine ends without
                // touching it, leaving the saved state for EmergencyRestore.
                if (targetRigidbody == null)
                {
                    Debug.LogError(
                        GetPrefix() +
                        "Target Rigidbody was destroyed during release.",
                        this);

                    FinishRighting();
                    yield break;
                }

                // Capping the speed limits the jump that penetration correction or the lift might
                // cause when dynamic physics resumes.
                targetRigidbody.linearVelocity = Vector3.ClampMagnitude(
                    targetRigidbody.linearVelocity,
                    releaseMaxLinearSpeed);

                targetRigidbody.angularVelocity = Vector3.zero;

                float releaseAngle = GetCurrentUprightAngle();

                if (releaseAngle > correctionAngleThreshold)
                {
                    Debug.LogWarning(
                        GetPrefix() +
                        "Something changed the rotation during controlled " +
                        $"release. Angle reached {releaseAngle:F2} degrees. " +
                        "Correcting it again.",
                        this);

                    ForceExactRotation(desiredUprightRotation);
                }
            }
        }

        // Support is measured after the fall, once the body has had time to land.
        bool supported = IsSupported();

        Log(
            $"Controlled release complete. Supported: {supported}. " +
            "Parent before righting: " +
            (originalParent != null ? originalParent.name : "None") + ".");

        // The parent is chosen while rotation is still frozen. The normal constraints come back
        // only afterwards.
        HandleFinalParent(supported);

        // Only after the parent has been handled are the normal
        // constraints restored.
        if (targetRigidbody != null)
        {
            // This restores the caps and constraints from before righting, then writes the upright
            // rotation one last time.
            targetRigidbody.constraints = originalConstraints;
            targetRigidbody.maxAngularVelocity = originalMaxAngularVelocity;
            targetRigidbody.maxDepenetrationVelocity = originalMaxDepenetrationVelocity;
            targetRigidbody.angularVelocity = Vector3.zero;
            ForceExactRotation(desiredUprightRotation);
        }

        RestoreDisabledBehaviours();

        // The final check uses the looser upright tolerance, the same one that decides whether the
        // button is shown.
        float finalAngle = GetCurrentUprightAngle();

        if (finalAngle <= uprightTolerance)
        {
            Log(
                "Righting completed successfully. Final angle: " +
                $"{finalAngle:F2} degrees. Final parent: " +
                GetCurrentParentName() + ".");
        }
        else
        {
            Debug.LogError(
                GetPrefix() +
                "Righting finished, but the selected inspector axis is " +
                $"still {finalAngle:F2} degrees from world up. " +
                "Final parent: " + GetCurrentParentName() + ". " +
                "A script that was not included in the interference list " +
                "may still be controlling this object.",
                this);
        }

        // Clearing the flag stops a later OnDisable from reapplying settings that are already
        // restored.
        rigidbodyStateSaved = false;
        FinishRighting();
    }

    /// <summary>
    /// First the smallest rotation is found that carries the chosen local axis onto world up. Then
    /// a yaw about world up turns the heading axis's horizontal direction back to where it pointed
    /// before. For a body lying with +Y along world +X, the first step stands it up, and the yaw
    /// keeps its forward facing the same compass direction. When either horizontal heading is
    /// shorter than 0.01, which happens when it is close to vertical, the yaw step is skipped.
    /// </summary>
    private Quaternion CalculateExactUprightRotation()
    {
        Quaternion currentRotation = targetRigidbody.rotation;

        Vector3 localUp = GetLocalAxisVector(localUpAxis);
        Vector3 currentWorldUp = currentRotation * localUp;

        // Step 1: rotate the selected local axis onto world up.
        Quaternion uprightRotation =
            Quaternion.FromToRotation(currentWorldUp, Vector3.up) *
            currentRotation;

        // Preserve yaw around world up for axis-aligned objects.
        Vector3 localHeading = GetStableLocalHeadingAxis(localUp);

        Vector3 currentHeading = Vector3.ProjectOnPlane(
            currentRotation * localHeading,
            Vector3.up);

        Vector3 uprightHeading = Vector3.ProjectOnPlane(
            uprightRotation * localHeading,
            Vector3.up);

        if (currentHeading.sqrMagnitude > 0.0001f &&
            uprightHeading.sqrMagnitude > 0.0001f)
        {
            currentHeading.Normalize();
            uprightHeading.Normalize();

            float yawCorrection = Vector3.SignedAngle(
                uprightHeading,
                currentHeading,
                Vector3.up);

            uprightRotation =
                Quaternion.AngleAxis(yawCorrection, Vector3.up) *
                uprightRotation;
        }

        return uprightRotation;
    }

    /// <summary>
    /// Sets the rotation, clears angular velocity, and syncs transforms so later queries and
    /// transform reads see the new rotation.
    /// </summary>
    private void ForceExactRotation(Quaternion desiredRotation)
    {
        if (targetRigidbody == null)
            return;

        targetRigidbody.rotation = desiredRotation;

        // Kinematic rotations bypass normal angular-velocity behavior, but
        // clearing this value prevents a stale velocity from appearing later.
        targetRigidbody.angularVelocity = Vector3.zero;

        Physics.SyncTransforms();
    }

    /// <summary>
    /// The name match checks only components on the target's own GameObject, not its children.
    /// Listed behaviours can be anywhere.
    /// </summary>
    private void DisableInterferingBehaviours()
    {
        if (automaticallyDisableForkCollision)
        {
            foreach (Behaviour behaviour in targetRigidbody.GetComponents<Behaviour>())
            {
                if (behaviour != null && behaviour.GetType().Name == "ForkCollision")
                    DisableBehaviourTemporarily(behaviour);
            }
        }

        if (additionalBehavioursToDisable != null)
        {
            foreach (Behaviour behaviour in additionalBehavioursToDisable)
                DisableBehaviourTemporarily(behaviour);
        }
    }

    /// <summary>
    /// Skips nulls, this component, behaviours already disabled (so they stay off after restore)
    /// and duplicates.
    /// </summary>
    private void DisableBehaviourTemporarily(Behaviour behaviour)
    {
        if (behaviour == null || behaviour == this || !behaviour.enabled)
            return;

        if (temporarilyDisabledBehaviours.Contains(behaviour))
            return;

        behaviour.enabled = false;
        temporarilyDisabledBehaviours.Add(behaviour);

        Log(
            $"Temporarily disabled '{behaviour.GetType().Name}' on " +
            $"'{behaviour.gameObject.name}'.");
    }

    /// <summary>
    /// Behaviours destroyed in the meantime are skipped. The list is always cleared, so each
    /// righting starts with an empty list.
    /// </summary>
    private void RestoreDisabledBehaviours()
    {
        foreach (Behaviour behaviour in temporarilyDisabledBehaviours)
        {
            if (behaviour == null)
                continue;

            behaviour.enabled = true;

            Log(
                $"Restored '{behaviour.GetType().Name}' on " +
                $"'{behaviour.gameObject.name}'.");
        }

        temporarilyDisabledBehaviours.Clear();
    }

    /// <summary>
    /// Does nothing when detaching is off. A supported body stays unparented when that option is
    /// set. An unsupported body goes back to its old parent when that option is set and the parent
    /// still exists. In every other case it stays detached, including a supported body with the
    /// leave-unparented option off.
    /// </summary>
    private void HandleFinalParent(bool supported)
    {
        if (!detachWhileRighting || targetRigidbody == null)
            return;

        Transform targetTransform = targetRigidbody.transform;

        if (supported && leaveUnparentedWhenSupported)
        {
            targetTransform.SetParent(null, true);
            Log("The object is supported, so it was left unparented.");
            return;
        }

        if (!supported && restoreParentWhenUnsupported && originalParent != null)
        {
            targetTransform.SetParent(originalParent, true);

            // The sibling index is clamped because the parent's children may have changed. An
            // original index of 5 with 3 children now gives 2.
            int siblingIndex = Mathf.Clamp(
                originalSiblingIndex,
                0,
                originalParent.childCount - 1);

            targetTransform.SetSiblingIndex(siblingIndex);

            Log(
                $"The object is unsupported, so parent '{originalParent.name}' was restored.");
        }
    }

    /// <summary>
    /// Casts a box whose top sits at the bottom of the combined bounds, extending
    /// supportCheckDistance downward. With min.y 1.0 and a distance of 0.08, its centre is at 0.96
    /// and it spans 0.92 to 1.0. The first non-ignored hit counts as support. With no usable
    /// colliders, the body counts as unsupported.
    /// </summary>
    private bool IsSupported()
    {
        if (!TryGetCombinedBounds(out Bounds combinedBounds))
            return false;

        float widthMultiplier = Mathf.Clamp01(supportCheckWidthMultiplier);

        Vector3 supportCenter = new Vector3(
            combinedBounds.center.x,
            combinedBounds.min.y - supportCheckDistance * 0.5f,
            combinedBounds.center.z);

        // Half widths never go below 0.01, so a very thin body still gets a usable box.
        Vector3 supportHalfExtents = new Vector3(
            Mathf.Max(0.01f, combinedBounds.extents.x * widthMultiplier),
            supportCheckDistance * 0.5f,
            Mathf.Max(0.01f, combinedBounds.extents.z * widthMultiplier));

        int overlapCount = Physics.OverlapBoxNonAlloc(
            supportCenter,
            supportHalfExtents,
            overlapBuffer,
            Quaternion.identity,
            environmentLayers,
            QueryTriggerInteraction.Ignore);

        for (int i = 0; i < overlapCount; i++)
        {
            Collider otherCollider = overlapBuffer[i];

            if (ShouldIgnoreCollider(otherCollider))
                continue;

            Log(
                $"Support detected beneath the object: '{otherCollider.gameObject.name}'.");

            return true;
        }

        return false;
    }

    /// <summary>
    /// Each pass finds the single deepest penetration across all of the body's colliders and moves
    /// the body out of it by that depth plus padding. It stops when a pass finds nothing or the
    /// iteration limit is reached, and returns how many moves it made. A depth of 0.05 with padding
    /// 0.002 moves the body 0.052 along the separation direction.
    /// </summary>
    private int ResolvePenetrations()
    {
        if (targetRigidbody == null || ownColliders == null)
            return 0;

        int totalCorrections = 0;

        for (int iteration = 0;
             iteration < depenetrationIterations;
             iteration++)
        {
            // Transforms lag direct Rigidbody writes, so each pass first sets the pose it reads.
            targetRigidbody.transform.SetPositionAndRotation(
                targetRigidbody.position,
                targetRigidbody.rotation);

            bool correctedThisIteration = false;

            float greatestPenetrationDistance = 0f;
            Vector3 correctionDirection = Vector3.zero;

            foreach (Collider ownCollider in ownColliders)
            {
                if (ownCollider == null ||
                    !ownCollider.enabled ||
                    ownCollider.isTrigger ||
                    !ownCollider.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Bounds bounds = ownCollider.bounds;

                Vector3 halfExtents =
                    bounds.extents + Vector3.one * overlapSearchPadding;

                int overlapCount = Physics.OverlapBoxNonAlloc(
                    bounds.center,
                    halfExtents,
                    overlapBuffer,
                    Quaternion.identity,
                    environmentLayers,
                    QueryTriggerInteraction.Ignore);

                for (int j = 0; j < overlapCount; j++)
                {
                    Collider otherCollider = overlapBuffer[j];

                    if (ShouldIgnoreCollider(otherCollider))
                        continue;

                    bool penetrationFound = Physics.ComputePenetration(
                        ownCollider,
                        ownCollider.transform.position,
                        ownCollider.transform.rotation,
                        otherCollider,
                        otherCollider.transform.position,
                        otherCollider.transform.rotation,
                        out Vector3 direction,
                        out float distance);

                    // Only a strictly deeper hit replaces the current choice, so the earliest of
                    // equal depths is kept.
                    if (!penetrationFound || distance <= greatestPenetrationDistance)
                        continue;

                    correctedThisIteration = true;
                    greatestPenetrationDistance = distance;
                    correctionDirection = direction;
                }
            }

            if (!correctedThisIteration)
                break;

            targetRigidbody.position += correctionDirection *
                (greatestPenetrationDistance + depenetrationPadding);

            // Without this, the next pass's overlap queries would still see the colliders at their
            // old positions.
            Physics.SyncTransforms();
            totalCorrections++;
        }

        if (totalCorrections > 0)
            Log($"Applied {totalCorrections} penetration correction(s).");

        return totalCorrections;
    }

    /// <summary>
    /// Combines the world-space axis-aligned bounds of enabled, active, non-trigger colliders. It
    /// returns false when none qualify.
    /// </summary>
    private bool TryGetCombinedBounds(out Bounds combinedBounds)
    {
        combinedBounds = default;
        bool foundCollider = false;

        if (ownColliders == null)
            return false;

        foreach (Collider ownCollider in ownColliders)
        {
            if (ownCollider == null ||
                !ownCollider.enabled ||
                ownCollider.isTrigger ||
                !ownCollider.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!foundCollider)
            {
                combinedBounds = ownCollider.bounds;
                foundCollider = true;
            }
            else
            {
                combinedBounds.Encapsulate(ownCollider.bounds);
            }
        }

        return foundCollider;
    }

    /// <summary>
    /// Removes the body's own colliders, anything on the same Rigidbody, disabled colliders and
    /// triggers, so the body never counts as supporting or penetrating itself.
    /// </summary>
    private bool ShouldIgnoreCollider(Collider otherCollider)
    {
        if (otherCollider == null ||
            !otherCollider.enabled ||
            otherCollider.isTrigger)
        {
            return true;
        }

        if (ownColliderSet != null && ownColliderSet.Contains(otherCollider))
            return true;

        if (otherCollider.attachedRigidbody == targetRigidbody)
            return true;

        return false;
    }

    /// <summary>
    /// With no target, the arrays are left empty instead of null, so later loops run zero times.
    /// </summary>
    private void CacheColliders()
    {
        if (targetRigidbody == null)
        {
            ownColliders = new Collider[0];
            ownColliderSet = new HashSet<Collider>();
            return;
        }

        ownColliders = targetRigidbody.GetComponentsInChildren<Collider>(true);
        ownColliderSet = new HashSet<Collider>(ownColliders);

        Log($"Cached {ownColliders.Length} target collider(s).");
    }

    /// <summary>
    /// The parent is recorded here as well, so it is known even when detaching is turned off.
    /// </summary>
    private void SaveRigidbodyState()
    {
        originalIsKinematic = targetRigidbody.isKinematic;
        originalUseGravity = targetRigidbody.useGravity;
        originalConstraints = targetRigidbody.constraints;
        originalMaxAngularVelocity = targetRigidbody.maxAngularVelocity;
        originalMaxDepenetrationVelocity =
            targetRigidbody.maxDepenetrationVelocity;

        originalParent = targetRigidbody.transform.parent;
        originalSiblingIndex = targetRigidbody.transform.GetSiblingIndex();

        rigidbodyStateSaved = true;
    }

    /// <summary>
    /// Behaviours are restored even when no Rigidbody state was saved. Velocities are zeroed so the
    /// body does not resume with leftover motion.
    /// </summary>
    private void EmergencyRestore()
    {
        RestoreDisabledBehaviours();

        if (!rigidbodyStateSaved || targetRigidbody == null)
            return;

        targetRigidbody.constraints = originalConstraints;
        targetRigidbody.maxAngularVelocity = originalMaxAngularVelocity;
        targetRigidbody.maxDepenetrationVelocity = originalMaxDepenetrationVelocity;
        targetRigidbody.useGravity = originalUseGravity;
        targetRigidbody.isKinematic = originalIsKinematic;
        targetRigidbody.linearVelocity = Vector3.zero;
        targetRigidbody.angularVelocity = Vector3.zero;

        rigidbodyStateSaved = false;
    }

    private void FinishRighting()
    {
        isRighting = false;
        rightingRoutine = null;
    }

    /// <summary>
    /// Returns 0 to 180 degrees. A missing target reports 180. Choosing NegativeY on a body
    /// standing normally also gives 180.
    /// </summary>
    private float GetCurrentUprightAngle()
    {
        if (targetRigidbody == null)
            return 180f;

        Vector3 localUp = GetLocalAxisVector(localUpAxis);

        return Vector3.Angle(
            targetRigidbody.rotation * localUp,
            Vector3.up);
    }

    /// <summary>
    /// Refuses to hide an object whose deactivation would disable this component. SetActive is
    /// called only when the state actually changes.
    /// </summary>
    private void SetButtonVisible(bool visible)
    {
        if (rightButtonObject == null)
            return;

        if (!visible && ButtonObjectWouldDisableThisComponent())
        {
            Debug.LogError(
                GetPrefix() +
                $"Right Button Object '{rightButtonObject.name}' cannot be disabled because " +
                "it contains RigidbodyRighter or is one of its parents. Assign only the button's child visual root.",
                this);

            return;
        }

        if (rightButtonObject.activeSelf != visible)
            rightButtonObject.SetActive(visible);
    }

    private bool ButtonObjectWouldDisableThisComponent()
    {
        if (rightButtonObject == null)
            return false;

        Transform buttonTransform = rightButtonObject.transform;

        return transform == buttonTransform ||
               transform.IsChildOf(buttonTransform);
    }

    /// <summary>
    /// Problems are only logged; setup continues either way.
    /// </summary>
    private void ValidateSetup()
    {
        if (targetRigidbody == null)
        {
            Debug.LogError(GetPrefix() + "Target Rigidbody is not assigned.", this);
        }

        if (rightButtonObject == null)
        {
            Debug.LogWarning(GetPrefix() + "Right Button Object is not assigned.", this);
        }

        if (ButtonObjectWouldDisableThisComponent())
        {
            Debug.LogError(
                GetPrefix() +
                "Right Button Object would disable RigidbodyRighter when hidden. " +
                "Assign a separate child object.",
                this);
        }
    }

    private string GetCurrentParentName()
    {
        if (targetRigidbody == null ||
            targetRigidbody.transform.parent == null)
        {
            return "None";
        }

        return targetRigidbody.transform.parent.name;
    }

    private void Log(string message)
    {
        if (!enableDebugLogs)
            return;

        Debug.Log(GetPrefix() + message, this);
    }

    private string GetPrefix()
    {
        return $"[RigidbodyRighter: {gameObject.name}] ";
    }

    /// <summary>
    /// Gives a horizontal reference direction that is perpendicular to the local up. Forward is
    /// used unless it is nearly parallel to up (|dot| ≥ 0.9), which is the case for ±Z, where right
    /// is used instead.
    /// </summary>
    private static Vector3 GetStableLocalHeadingAxis(Vector3 localUp)
    {
        Vector3 referenceAxis = Mathf.Abs(Vector3.Dot(
            localUp, Vector3.forward)) < 0.9f ?
            Vector3.forward :
            Vector3.right;

        return Vector3.ProjectOnPlane(referenceAxis, localUp).normalized;
    }

    private static Vector3 GetLocalAxisVector(LocalAxis axis)
    {
        return axis switch
        {
            LocalAxis.PositiveX => Vector3.right,
            LocalAxis.NegativeX => Vector3.left,
            LocalAxis.PositiveY => Vector3.up,
            LocalAxis.NegativeY => Vector3.down,
            LocalAxis.PositiveZ => Vector3.forward,
            LocalAxis.NegativeZ => Vector3.back,
            _ => Vector3.up,
        };
    }
}
