/*
 * Turns the motion of an AutoHand hand around a kinematic wheel into a wheel angle, draws that
 * angle on a bone, and sends a normalized steer value to a ForkliftMotherboard and an optional
 * event. Each Update re-reads the holding hands from the Grabbable and picks one active steering
 * hand. It then either adds that hand's per-frame angle change around the steering axis or eases
 * the wheel back to zero. FixedUpdate pushes the output, and LateUpdate rotates the bone from the
 * neutral pose cached at Awake. Squeeze handlers only forward to the motherboard.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class KinematicAutoHandSteeringWheel : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform wheelBone;
    [SerializeField] private Transform wheelCenterOverride;
    [SerializeField] private Transform stableReferenceOverride;
    [SerializeField] private Autohand.Grabbable grabbable;
    [SerializeField] private Rigidbody wheelRigidbody;
    [SerializeField] private ForkliftMotherboard motherboard;

    [Header("Steering Axis")]
    [Tooltip("The local bone axis the wheel rotates around. For many wheel bones this is Forward/Z, but it depends on the rig.")]
    [SerializeField] private Vector3 localSteeringAxis = Vector3.forward;
    [Tooltip("A local direction on the wheel plane used as 0 degrees. This must not be parallel to Local Steering Axis.")]
    [SerializeField] private Vector3 localZeroDirection = Vector3.up;

    [Header("Steering")]
    [SerializeField] private float maxWheelAngle = 180f;
    /// <summary>
    /// Multiplies each frame's hand delta: at 2, a hand sweep of 10 degrees turns the wheel 20.
    /// </summary>
    [SerializeField] private float handRotationSensitivity = 1f;
    [SerializeField] private bool invertHandRotation = false;
    /// <summary>
    /// When false the angle can grow past maxWheelAngle, but UpdateNormalizedSteerValue still
    /// clamps the output to ±1.
    /// </summary>
    [SerializeField] private bool clampWheelAngle = true;
    [SerializeField] private bool invertSteeringOutput = false;

    [Header("Grab Behavior")]
    [SerializeField] private bool requireGrabToSteer = true;
    [Tooltip("If true, the first grabbed hand steers. If that hand releases while another hand is still holding, steering transfers to another held hand.")]
    [SerializeField] private bool allowSteeringHandTransfer = true;
    [Tooltip("If true, releasing a hand also tells the motherboard that this hand stopped squeezing, preventing stuck drive/brake if AutoHand does not fire unsqueeze first.")]
    [SerializeField] private bool forceUnsqueezeOnRelease = true;

    [Header("Return To Center")]
    [SerializeField] private bool returnToCenterWhenReleased = true;
    /// <summary>
    /// At 120, a wheel at 90 degrees needs 0.75 s to reach center.
    /// </summary>
    [SerializeField] private float returnToCenterDegreesPerSecond = 120f;

    [Header("Output")]
    [SerializeField] private bool sendSteerToMotherboard = true;
    [SerializeField] private bool invokeSteerEvent = false;
    [SerializeField] private UnityEvent<float> OnSteerValueChanged;

    [Header("Safety")]
    [SerializeField] private bool forceRigidbodyKinematicOnAwake = true;
    [SerializeField] private bool zeroSteerOnDisable = true;
    /// <summary>
    /// A hand nearer the steering axis than this, measured on the wheel plane, gives no angle,
    /// because the direction from center swings wildly close to it.
    /// </summary>
    [SerializeField] private float minimumHandRadius = 0.025f;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;
    [SerializeField] private float currentWheelAngle = 0f;
    [SerializeField] private float normalizedSteerValue = 0f;
    [SerializeField] private bool isGrabbed = false;
    [SerializeField] private string activeSteeringHandName;

    /// <summary>
    /// When a Grabbable is set, UpdateGrabStateFromGrabbable rebuilds this list from GetHeldBy, so
    /// entries from AddGrabbedHand last only until the next refresh.
    /// </summary>
    private readonly List<Autohand.Hand> grabbedHands = new List<Autohand.Hand>();
    private Autohand.Hand activeSteeringHand;
    /// <summary>
    /// Set when the active hand lets go. With transfer off it stops another hand from taking over
    /// until every hand has released, which resets it.
    /// </summary>
    private bool steeringHandReleased;
    private Quaternion neutralLocalRotation;
    private Quaternion neutralWorldRotation;
    /// <summary>
    /// The last sampled hand angle. While hasPreviousRawHandAngle is false, the next sample only
    /// seeds it, so a new or changed hand never makes the wheel jump.
    /// </summary>
    private float previousRawHandAngle;
    private bool hasPreviousRawHandAngle;
    private bool cached;

    public float CurrentWheelAngle => currentWheelAngle;
    public float NormalizedSteerValue => normalizedSteerValue;
    public bool IsGrabbed => isGrabbed;

    private void Awake()
    {
        CacheReferences();
        CacheNeutralRotation();

        // Kinematic so physics never moves the wheel; only ApplyWheelVisualRotation sets its
        // rotation.
        if (forceRigidbodyKinematicOnAwake && wheelRigidbody != null)
        {
            wheelRigidbody.isKinematic = true;
            wheelRigidbody.useGravity = false;
        }
    }

    private void OnEnable()
    {
        CacheReferences();

        if (!cached)
            CacheNeutralRotation();

        ApplyWheelVisualRotation();
        SendSteerOutput();
    }

    private void Update()
    {
        UpdateGrabStateFromGrabbable();

        // When requireGrabToSteer is false and no hand can steer, the second condition is true and
        // the wheel still recenters.
        if (CanSteerFromActiveHand())
        {
            UpdateAngleFromHand();
        }
        else if (returnToCenterWhenReleased && (!requireGrabToSteer || !isGrabbed))
        {
            ReturnWheelToCenter();
        }

        UpdateDebugState();
    }

    private void FixedUpdate()
    {
        // Sent every physics step, even when the value has not changed.
        SendSteerOutput();
    }

    private void LateUpdate()
    {
        // Applied after Update, so this frame's angle change is on the bone before rendering.
        ApplyWheelVisualRotation();
    }

    private void OnDisable()
    {
        // Tells the motherboard every held hand stopped squeezing, so drive or brake does not stay
        // on while the wheel is disabled.
        if (forceUnsqueezeOnRelease && motherboard != null)
        {
            for (int i = 0; i < grabbedHands.Count; i++)
            {
                if (grabbedHands[i] != null)
                    motherboard.HandleSteeringWheelSqueezeStopped(grabbedHands[i], grabbable);
            }
        }

        grabbedHands.Clear();
        activeSteeringHand = null;
        steeringHandReleased = false;
        hasPreviousRawHandAngle = false;
        isGrabbed = false;

        if (zeroSteerOnDisable)
        {
            currentWheelAngle = 0f;
            UpdateNormalizedSteerValue();
            ApplyWheelVisualRotation();

            if (motherboard != null)
                motherboard.SteerValue = 0f;

            if (invokeSteerEvent && OnSteerValueChanged != null)
                OnSteerValueChanged.Invoke(0f);
        }
    }

    /// <summary>
    /// Takes the bone's current pose as center; calling it while the wheel is turned makes that
    /// turned pose the new zero.
    /// </summary>
    [ContextMenu("Cache Neutral Rotation Now")]
    public void CacheNeutralRotation()
    {
        CacheReferences();

        if (wheelBone == null)
            return;

        neutralLocalRotation = wheelBone.localRotation;
        neutralWorldRotation = wheelBone.rotation;
        cached = true;
    }

    [ContextMenu("Reset Wheel To Center")]
    public void ResetWheelToCenter()
    {
        currentWheelAngle = 0f;
        hasPreviousRawHandAngle = false;
        UpdateNormalizedSteerValue();
        ApplyWheelVisualRotation();
        SendSteerOutput();
    }

    /// <summary>
    /// The inverse of UpdateNormalizedSteerValue. With invertSteeringOutput on, 0.5 and max 180
    /// give an angle of -90, which normalizes to -0.5 and flips back to 0.5.
    /// </summary>
    public void SetSteerValue(float normalizedValue)
    {
        normalizedValue = Mathf.Clamp(SafeFloat(normalizedValue), -1f, 1f);

        float outputValue = invertSteeringOutput
            ? -normalizedValue
            : normalizedValue;

        currentWheelAngle = outputValue * Mathf.Max(0.0001f, maxWheelAngle);

        if (clampWheelAngle)
            currentWheelAngle = Mathf.Clamp(currentWheelAngle, -maxWheelAngle, maxWheelAngle);

        // Drops the old hand sample so the next hand reading re-seeds instead of adding a delta
        // across this jump.
        hasPreviousRawHandAngle = false;
        UpdateNormalizedSteerValue();
        ApplyWheelVisualRotation();
        SendSteerOutput();
    }

    public void HardSetSteerValue(float normalizedValue)
    {
        SetSteerValue(normalizedValue);
    }

    /// <summary>
    /// The first hand becomes the steering hand; later hands are only recorded.
    /// </summary>
    public void HandleGrabbed(Autohand.Hand hand, Autohand.Grabbable grabbed)
    {
        if (grabbed != null)
            grabbable = grabbed;

        AddGrabbedHand(hand);

        if (activeSteeringHand == null)
            SetActiveSteeringHand(hand);

        Log($"Grabbed by {GetHandName(hand)}");
    }

    public void HandleGrabbed(Autohand.Hand hand)
    {
        HandleGrabbed(hand, grabbable);
    }

    /// <summary>
    /// Without a hand argument the held hands come from the Grabbable alone.
    /// </summary>
    public void HandleGrabbed()
    {
        UpdateGrabStateFromGrabbable();

        if (activeSteeringHand == null)
            TryChooseAnotherHeldHand();

        Log("Grabbed with no hand parameter");
    }

    public void HandleReleased(Autohand.Hand hand, Autohand.Grabbable released)
    {
        if (released != null)
            grabbable = released;

        // If the Grabbable no longer lists this hand, the refresh inside RemoveGrabbedHand has
        // already cleared or transferred the active hand, and the check below does not match.
        RemoveGrabbedHand(hand);

        if (forceUnsqueezeOnRelease && motherboard != null && hand != null)
            motherboard.HandleSteeringWheelSqueezeStopped(hand, grabbable);

        if (hand == activeSteeringHand)
        {
            activeSteeringHand = null;
            steeringHandReleased = true;
            hasPreviousRawHandAngle = false;

            if (allowSteeringHandTransfer)
                TryChooseAnotherHeldHand();
        }

        Log($"Released by {GetHandName(hand)}");
    }

    public void HandleReleased(Autohand.Hand hand)
    {
        HandleReleased(hand, grabbable);
    }

    public void HandleReleased()
    {
        // Only clears steering once no hand holds the wheel; a remaining active hand keeps
        // steering.
        UpdateGrabStateFromGrabbable();

        if (!isGrabbed)
        {
            activeSteeringHand = null;
            hasPreviousRawHandAngle = false;
        }

        Log("Released with no hand parameter");
    }

    public void HandleSqueezeStarted(Autohand.Hand hand, Autohand.Grabbable squeezed)
    {
        if (squeezed != null)
            grabbable = squeezed;

        if (motherboard != null)
            motherboard.HandleSteeringWheelSqueezeStarted(hand, grabbable);

        Log($"Squeeze started by {GetHandName(hand)}");
    }

    public void HandleSqueezeStarted(Autohand.Hand hand)
    {
        HandleSqueezeStarted(hand, grabbable);
    }

    public void HandleSqueezeStarted()
    {
        if (motherboard != null)
            motherboard.HandleSteeringWheelSqueezeStarted();

        Log("Squeeze started with no hand parameter");
    }

    public void HandleSqueezeStopped(Autohand.Hand hand, Autohand.Grabbable squeezed)
    {
        if (squeezed != null)
            grabbable = squeezed;

        if (motherboard != null)
            motherboard.HandleSteeringWheelSqueezeStopped(hand, grabbable);

        Log($"Squeeze stopped by {GetHandName(hand)}");
    }

    public void HandleSqueezeStopped(Autohand.Hand hand)
    {
        HandleSqueezeStopped(hand, grabbable);
    }

    public void HandleSqueezeStopped()
    {
        if (motherboard != null)
            motherboard.HandleSteeringWheelSqueezeStopped();

        Log("Squeeze stopped with no hand parameter");
    }

    /// <summary>
    /// Missing references fall back to this object's own Transform, Grabbable and Rigidbody.
    /// </summary>
    private void CacheReferences()
    {
        if (wheelBone == null)
            wheelBone = transform;

        if (grabbable == null)
            grabbable = GetComponent<Autohand.Grabbable>();

        if (wheelRigidbody == null)
            wheelRigidbody = GetComponent<Rigidbody>();
    }

    private void UpdateAngleFromHand()
    {
        // A failed sample leaves previousRawHandAngle unchanged, so the next valid sample is
        // measured against the last good one.
        if (!TryGetRawHandAngle(activeSteeringHand, out float rawHandAngle))
            return;

        if (!hasPreviousRawHandAngle)
        {
            previousRawHandAngle = rawHandAngle;
            hasPreviousRawHandAngle = true;
            return;
        }

        // DeltaAngle takes the shortest signed difference: from 170 to -170 it gives 20, not -340,
        // so crossing ±180 does not spin the wheel.
        float deltaAngle = Mathf.DeltaAngle(previousRawHandAngle, rawHandAngle);
        previousRawHandAngle = rawHandAngle;

        if (invertHandRotation)
            deltaAngle = -deltaAngle;

        deltaAngle *= handRotationSensitivity;
        deltaAngle = SafeFloat(deltaAngle);

        currentWheelAngle += deltaAngle;

        if (clampWheelAngle)
            currentWheelAngle = Mathf.Clamp(currentWheelAngle, -maxWheelAngle, maxWheelAngle);

        currentWheelAngle = SafeFloat(currentWheelAngle);
        UpdateNormalizedSteerValue();
    }

    /// <summary>
    /// MoveTowards never overshoots zero; at 120 degrees per second and 60 fps each frame moves
    /// about 2 degrees.
    /// </summary>
    private void ReturnWheelToCenter()
    {
        if (Mathf.Approximately(currentWheelAngle, 0f))
            return;

        currentWheelAngle = Mathf.MoveTowards(
            currentWheelAngle,
            0f,
            Mathf.Max(0f, returnToCenterDegreesPerSecond) * Time.deltaTime
        );

        currentWheelAngle = SafeFloat(currentWheelAngle);
        UpdateNormalizedSteerValue();
    }

    private void ApplyWheelVisualRotation()
    {
        if (wheelBone == null)
            return;

        if (!cached)
            CacheNeutralRotation();

        Vector3 safeAxis = GetSafeDirection(localSteeringAxis, Vector3.forward);

        // The turn is applied in the bone's local frame after its neutral pose, so angle 0 always
        // restores the cached rotation.
        wheelBone.localRotation =
            neutralLocalRotation *
            Quaternion.AngleAxis(currentWheelAngle, safeAxis);
    }

    private void SendSteerOutput()
    {
        // Recomputed first so the sent value matches the latest angle.
        UpdateNormalizedSteerValue();

        if (sendSteerToMotherboard && motherboard != null)
            motherboard.SteerValue = normalizedSteerValue;

        if (invokeSteerEvent && OnSteerValueChanged != null)
            OnSteerValueChanged.Invoke(normalizedSteerValue);
    }

    private void UpdateNormalizedSteerValue()
    {
        // Abs and the small minimum keep a zero or negative limit from dividing by zero or
        // flipping the sign. With max 180, an angle of 90 gives 0.5, and 270 (clamping off) gives
        // 1.
        float safeMaxAngle = Mathf.Max(0.0001f, Mathf.Abs(maxWheelAngle));
        normalizedSteerValue = Mathf.Clamp(currentWheelAngle / safeMaxAngle, -1f, 1f);

        if (invertSteeringOutput)
            normalizedSteerValue = -normalizedSteerValue;

        normalizedSteerValue = SafeFloat(normalizedSteerValue);
    }

    private bool CanSteerFromActiveHand()
    {
        if (wheelBone == null)
            return false;

        if (requireGrabToSteer && !isGrabbed)
            return false;

        // With transfer off, once the steering hand has released no other hand is picked until all
        // hands let go.
        if (activeSteeringHand == null)
        {
            if (allowSteeringHandTransfer || !steeringHandReleased)
                TryChooseAnotherHeldHand();

            if (activeSteeringHand == null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Finds the hand's angle around the steering axis, measured in the wheel's unturned frame.
    /// Measuring in the turning bone would rotate the frame along with the hand.
    /// </summary>
    private bool TryGetRawHandAngle(Autohand.Hand hand, out float angle)
    {
        angle = 0f;

        if (hand == null || wheelBone == null)
            return false;

        Transform handTransform = GetHandInputTransform(hand);

        if (handTransform == null)
            return false;

        Vector3 wheelCenter = GetWheelCenterPosition();
        Quaternion stableRotation = GetStableReferenceRotation();

        Vector3 handRelativeToWheel = handTransform.position - wheelCenter;
        Vector3 handInWheelSpace = Quaternion.Inverse(stableRotation) * handRelativeToWheel;

        Vector3 steeringAxis = GetSafeDirection(localSteeringAxis, Vector3.forward);

        // The zero direction is flattened onto the wheel plane; if it lies along the axis, a
        // perpendicular is built instead.
        Vector3 zero = Vector3.ProjectOnPlane(localZeroDirection, steeringAxis);
        if (zero.sqrMagnitude <= 0.000001f)
            zero = BuildPerpendicularDirection(steeringAxis);
        else
            zero.Normalize();

        // Perpendicular to the axis and to zero, so zero and positiveAxis span the wheel plane as
        // x and y.
        Vector3 positiveAxis = Vector3.Cross(steeringAxis, zero);
        if (positiveAxis.sqrMagnitude <= 0.000001f)
            positiveAxis = BuildPerpendicularDirection(steeringAxis);
        else
            positiveAxis.Normalize();

        Vector3 projectedHand = Vector3.ProjectOnPlane(handInWheelSpace, steeringAxis);

        // Squared lengths are compared to avoid a square root.
        if (projectedHand.sqrMagnitude < minimumHandRadius * minimumHandRadius)
            return false;

        projectedHand.Normalize();

        float x = Vector3.Dot(projectedHand, zero);
        float y = Vector3.Dot(projectedHand, positiveAxis);

        // Atan2 gives -180 to 180: a hand along zero reads 0, along positiveAxis 90.
        angle = Mathf.Atan2(y, x) * Mathf.Rad2Deg;
        angle = SafeFloat(angle);

        return true;
    }

    /// <summary>
    /// Falls back through follow, moveTo and palmTransform, using the first that is set, and lastly
    /// the hand's own transform.
    /// </summary>
    private Transform GetHandInputTransform(Autohand.Hand hand)
    {
        if (hand == null)
            return null;

        if (hand.follow != null)
            return hand.follow;

        if (hand.moveTo != null)
            return hand.moveTo;

        if (hand.palmTransform != null)
            return hand.palmTransform;

        return hand.transform;
    }

    private Vector3 GetWheelCenterPosition()
    {
        if (wheelCenterOverride != null)
            return wheelCenterOverride.position;

        if (stableReferenceOverride != null)
            return stableReferenceOverride.position;

        if (wheelBone != null)
            return wheelBone.position;

        return transform.position;
    }

    /// <summary>
    /// Parent rotation times the neutral local rotation is where the bone would sit at angle 0. It
    /// tracks a moving parent but ignores the wheel's own turn.
    /// </summary>
    private Quaternion GetStableReferenceRotation()
    {
        if (stableReferenceOverride != null)
            return stableReferenceOverride.rotation;

        if (wheelBone == null)
            return transform.rotation;

        if (!cached)
            CacheNeutralRotation();

        if (wheelBone.parent != null)
            return wheelBone.parent.rotation * neutralLocalRotation;

        return neutralWorldRotation;
    }

    private void AddGrabbedHand(Autohand.Hand hand)
    {
        // A null hand cannot be stored, so the state is rebuilt from the Grabbable instead.
        if (hand == null)
        {
            UpdateGrabStateFromGrabbable();
            return;
        }

        if (!grabbedHands.Contains(hand))
            grabbedHands.Add(hand);

        isGrabbed = grabbedHands.Count > 0;
    }

    private void RemoveGrabbedHand(Autohand.Hand hand)
    {
        if (hand != null)
            grabbedHands.Remove(hand);

        UpdateGrabStateFromGrabbable();
    }

    /// <summary>
    /// Seeds the previous angle at once, so the first delta is measured from where this hand took
    /// over.
    /// </summary>
    private void SetActiveSteeringHand(Autohand.Hand hand)
    {
        activeSteeringHand = hand;

        if (hand != null)
            steeringHandReleased = false;
        hasPreviousRawHandAngle = false;

        if (activeSteeringHand != null && TryGetRawHandAngle(activeSteeringHand, out float rawHandAngle))
        {
            previousRawHandAngle = rawHandAngle;
            hasPreviousRawHandAngle = true;
        }
    }

    /// <summary>
    /// Picks the first non-null held hand. The nested refresh cannot recurse back here, because the
    /// active hand is already null whenever this is reached from it.
    /// </summary>
    private void TryChooseAnotherHeldHand()
    {
        UpdateGrabStateFromGrabbable();

        for (int i = 0; i < grabbedHands.Count; i++)
        {
            if (grabbedHands[i] != null)
            {
                SetActiveSteeringHand(grabbedHands[i]);
                return;
            }
        }

        activeSteeringHand = null;
        hasPreviousRawHandAngle = false;
    }

    private void UpdateGrabStateFromGrabbable()
    {
        if (grabbable == null)
        {
            // Without a Grabbable, isGrabbed depends only on hands added and removed through the
            // handlers.
            isGrabbed = grabbedHands.Count > 0;

            if (!isGrabbed)
                steeringHandReleased = false;
            return;
        }

        List<Autohand.Hand> currentHands = grabbable.GetHeldBy();
        grabbedHands.Clear();

        if (currentHands != null)
        {
            for (int i = 0; i < currentHands.Count; i++)
            {
                // Skips nulls and duplicates, so each hand appears once.
                if (currentHands[i] != null && !grabbedHands.Contains(currentHands[i]))
                    grabbedHands.Add(currentHands[i]);
            }
        }

        isGrabbed = grabbedHands.Count > 0;

        if (!isGrabbed)
        {
            activeSteeringHand = null;
            steeringHandReleased = false;
            hasPreviousRawHandAngle = false;
            return;
        }

        // Covers an active hand that stopped holding without a release call reaching this
        // component.
        if (activeSteeringHand != null && !grabbedHands.Contains(activeSteeringHand))
        {
            activeSteeringHand = null;
            steeringHandReleased = true;

            if (allowSteeringHandTransfer)
                TryChooseAnotherHeldHand();
        }
    }

    private void UpdateDebugState()
    {
        isGrabbed = grabbedHands.Count > 0;
        activeSteeringHandName = activeSteeringHand != null ? activeSteeringHand.name : "None";
    }

    private Vector3 GetSafeDirection(Vector3 value, Vector3 fallback)
    {
        if (value.sqrMagnitude <= 0.000001f)
            return fallback.normalized;

        return value.normalized;
    }

    private Vector3 BuildPerpendicularDirection(Vector3 axis)
    {
        axis = GetSafeDirection(axis, Vector3.forward);

        Vector3 reference = Vector3.up;

        // Vector3.up is swapped for right when it is within about 18 degrees of the axis (|dot| >
        // 0.95), where its projection would be short.
        if (Mathf.Abs(Vector3.Dot(axis, reference)) > 0.95f)
            reference = Vector3.right;

        Vector3 perpendicular = Vector3.ProjectOnPlane(reference, axis);

        if (perpendicular.sqrMagnitude <= 0.000001f)
            perpendicular = Vector3.forward;

        return perpendicular.normalized;
    }

    /// <summary>
    /// NaN or infinity becomes 0, so one bad frame cannot poison the accumulated angle.
    /// </summary>
    private float SafeFloat(float value)
    {
        if (float.IsNaN(value) || float.IsInfinity(value))
            return 0f;

        return value;
    }

    private string GetHandName(Autohand.Hand hand)
    {
        return hand != null ? hand.name : "Null Hand";
    }

    private void Log(string message)
    {
        if (!debugLogs)
            return;

        Debug.Log($"[KinematicAutoHandSteeringWheel] {message}", this);
    }
}
