/*
 * Builds a per-frame snapshot of one hand's state for gesture code. Each LateUpdate it asks
 * HandTrackingLinker for the tracking source matching its role, then resets and refills one reused
 * HandGestureFrameData with hand references, holding state, palm orientation and local rotations
 * of up to three joints per finger. Readers all get that same instance, so its contents change
 * every frame; isValid is set only when a hand and a reference transform were found.
 * SetTrackingRole refreshes immediately so a role change shows within the same frame.
 */
using UnityEngine;

[System.Serializable]
public class HandGestureFrameData
{
    public Autohand.Hand hand;
    public Autohand.OpenXRAutoHandTracking handTracking;
    public Transform handTransform;

    public bool handTrackingActive;
    public bool isHoldingObject;
    public bool isValid;

    public Quaternion palmWorldRotation;
    public Vector3 palmRight;
    public Vector3 palmUp;
    public Vector3 palmForward;

    /// <summary>
    /// Indexed [finger, joint], with finger order from GetFingerIndex: index 0, middle 1, ring 2,
    /// pinky 3, thumb 4.
    /// </summary>
    public Quaternion[,] fingerBoneLocalRotations = new Quaternion[5, 3];
    /// <summary>
    /// Marks which slots were filled this frame; unfilled slots hold identity and must not be read
    /// as real poses.
    /// </summary>
    public bool[,] hasFingerBoneRotation = new bool[5, 3];

    /// <summary>
    /// Called at the start of every refresh so stale data from a lost hand never survives into a
    /// new frame.
    /// </summary>
    public void ResetPerFrame()
    {
        hand = null;
        handTracking = null;
        handTransform = null;

        handTrackingActive = false;
        isHoldingObject = false;
        isValid = false;

        palmWorldRotation = Quaternion.identity;
        palmRight = Vector3.zero;
        palmUp = Vector3.zero;
        palmForward = Vector3.zero;

        for (int f = 0; f < 5; f++)
        {
            for (int b = 0; b < 3; b++)
            {
                fingerBoneLocalRotations[f, b] = Quaternion.identity;
                hasFingerBoneRotation[f, b] = false;
            }
        }
    }
}

/// <summary>
/// Central hand tracking broker for gestures.
///
/// HandTrackingLinker decides which tracking source is currently valid.
/// Gesture systems read from this manager instead of directly choosing between
/// teleport and non-teleport hand GameObjects.
/// </summary>
public class HandGestureTrackingManager : MonoBehaviour
{
    [Header("Role")]
    [SerializeField] private HandTrackingRole trackingRole = HandTrackingRole.NonTeleportHand;

    [Header("References")]
    [SerializeField] private HandTrackingLinker handTrackingLinker;

    private Autohand.OpenXRAutoHandTracking activeTrackingHand;
    private Autohand.Hand activeHand;

    /// <summary>
    /// A single instance is handed out by reference to every reader rather than copied.
    /// </summary>
    private readonly HandGestureFrameData frameData = new HandGestureFrameData();

    public Autohand.OpenXRAutoHandTracking TrackingHand => activeTrackingHand;
    public Autohand.Hand Hand => activeHand;
    public HandTrackingRole TrackingRole => trackingRole;

    private void Awake()
    {
        if (handTrackingLinker == null)
            handTrackingLinker = FindFirstObjectByType<HandTrackingLinker>();
    }

    private void LateUpdate()
    {
        RefreshActiveTrackingSource();
        RefreshFrameData();
    }

    public bool IsTrackingActive()
    {
        return activeTrackingHand != null
            && activeHand != null
            && activeTrackingHand.handTrackingActive;
    }

    /// <summary>
    /// Hands out the instance even when invalid; callers must honor the returned flag.
    /// </summary>
    public bool TryGetFrameData(out HandGestureFrameData data)
    {
        data = frameData;
        return frameData.isValid;
    }

    public HandGestureFrameData GetFrameData()
    {
        return frameData;
    }

    public void SetTrackingRole(HandTrackingRole role)
    {
        if (trackingRole == role)
            return;

        trackingRole = role;
        RefreshActiveTrackingSource();
        RefreshFrameData();
    }

    private void RefreshActiveTrackingSource()
    {
        // A missing linker leaves both tracking references null, which makes the frame invalid.
        activeTrackingHand = handTrackingLinker != null
            ? handTrackingLinker.GetTrackingForRole(trackingRole)
            : null;

        activeHand = activeTrackingHand != null
            ? activeTrackingHand.hand
            : null;
    }

    private void RefreshFrameData()
    {
        frameData.ResetPerFrame();

        // Leaving early keeps isValid false from the reset.
        if (activeTrackingHand == null || activeHand == null)
            return;

        frameData.hand = activeHand;
        frameData.handTracking = activeTrackingHand;
        frameData.handTrackingActive = activeTrackingHand.handTrackingActive;
        // Holding any object marks the frame, which makes the resolver drop all gestures.
        frameData.isHoldingObject = activeHand.holdingObj != null;

        // Uses the hand's own transform when no palm transform is assigned.
        Transform referenceTransform = activeHand.palmTransform != null
            ? activeHand.palmTransform
            : activeHand.transform;

        if (referenceTransform == null)
            return;

        frameData.handTransform = referenceTransform;
        frameData.palmWorldRotation = referenceTransform.rotation;
        frameData.palmRight = referenceTransform.right;
        frameData.palmUp = referenceTransform.up;
        frameData.palmForward = referenceTransform.forward;

        CacheFingerRotations(activeHand);

        frameData.isValid = true;
    }

    private void CacheFingerRotations(Autohand.Hand hand)
    {
        if (hand == null || hand.fingers == null)
            return;

        for (int i = 0; i < hand.fingers.Length; i++)
        {
            Autohand.Finger finger = hand.fingers[i];

            if (finger == null)
                continue;

            // Finger types other than the five mapped ones give -1 and are skipped.
            int fingerIndex = GetFingerIndex(finger.fingerType);

            if (fingerIndex < 0)
                continue;

            Transform[] joints = finger.FingerJoints;

            if (joints == null)
                continue;

            // At most three joints are cached; extra joints are ignored and missing ones stay
            // flagged false.
            int count = Mathf.Min(3, joints.Length);

            for (int b = 0; b < count; b++)
            {
                Transform joint = joints[b];

                if (joint == null)
                    continue;

                frameData.fingerBoneLocalRotations[fingerIndex, b] = joint.localRotation;
                frameData.hasFingerBoneRotation[fingerIndex, b] = true;
            }
        }
    }

    private int GetFingerIndex(Autohand.FingerEnum fingerType)
    {
        switch (fingerType)
        {
            case Autohand.FingerEnum.index:
                return 0;

            case Autohand.FingerEnum.middle:
                return 1;

            case Autohand.FingerEnum.ring:
                return 2;

            case Autohand.FingerEnum.pinky:
                return 3;

            case Autohand.FingerEnum.thumb:
                return 4;

            default:
                return -1;
        }
    }
}
