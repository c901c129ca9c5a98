/*
 * Streams one avatar's pose over Photon PUN and replays it on remote copies. On the owning client,
 * OnPhotonSerializeView packs head, body and hand transforms into a single int array with a
 * version/flag header and a server timestamp. Finger transforms are packed into one int each and
 * are added only when the Update timer has set shouldSerialize. On other clients the payload is
 * decoded into the received* fields, and head, body and hands are pushed as a timestamped snapshot
 * into a ring buffer. Update then samples that buffer at a delayed render time and applies the
 * pose, while fingers ease toward their latest values every frame. The Set*Ref methods must run
 * first, because each section is only sent or applied once its flag is set.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Photon.Pun;

public class NetworkPlayerTransformSynchronizer : MonoBehaviourPun, IPunObservable
{
    /// <summary>
    /// Set by SetHeadTransformRef. It decides whether the head section is written, decoded and
    /// applied on this instance.
    /// </summary>
    public bool hasReceivedHeadBone = false;
    private Transform remoteHeadBone;
    private Vector3 receivedHeadPosition;
    private Quaternion receivedHeadRotation;
    private Vector3 lastHeadPosition;
    private Quaternion lastHeadRotation;

    /// <summary>
    /// Set by SetBodyFollowerRef. The body section takes its position from bodyFollower and its
    /// rotation from bodySitTarget.
    /// </summary>
    public bool hasReceivedBodyFollower = false;
    private Transform bodyFollower;
    private Transform bodySitTarget;
    private Vector3 receivedBodyPosition;
    private Quaternion receivedBodySitRotation;
    private Vector3 lastBodyPosition;
    private Quaternion lastBodySitRotation;

    public bool hasReceivedHandBones = false;
    /// <summary>
    /// Index 0 is the right hand and index 1 is the left, both in the payload and in PoseSnapshot.
    /// </summary>
    private Transform[] remoteHandBones = new Transform[2];
    private Vector3[] receivedHandPositions = new Vector3[2];
    private Quaternion[] receivedHandRotations = new Quaternion[2];
    private Vector3[] lastHandPositions = new Vector3[2];
    private Quaternion[] lastHandRotations = new Quaternion[2];

    public bool hasReceivedFingerBones = false;
    private Transform[] remoteRightFingerBones;
    private Transform[] remoteLeftFingerBones;
    /// <summary>
    /// Right fingers fill the first slots and left fingers follow. This matches the sender's write
    /// order, so index i here lines up with the i-th packed finger value.
    /// </summary>
    private Vector3[] receivedFingerPositions;
    private Quaternion[] receivedFingerRotations;
    /// <summary>
    /// Per-bone values that were last chosen for sending. They only change when a bone moves past
    /// the thresholds, so small jitter resends the previous value.
    /// </summary>
    private Vector3[] lastRightFingerPositions;
    private Quaternion[] lastRightFingerRotations;
    private Vector3[] lastLeftFingerPositions;
    private Quaternion[] lastLeftFingerRotations;

    /// <summary>
    /// Update sets shouldSerialize once every serializeInterval seconds of Time.time. The next
    /// write callback clears it, so fingers go out at most once per interval (5 times a second at
    /// 0.2) while the other sections go out on every callback.
    /// </summary>
    private float nextSerializeTime = 0f;
    private bool shouldSerialize = false;
    /// <summary>
    /// Positions are multiplied by this and truncated to int. At 1000 the step is 1 mm, so 1.2345 m
    /// is sent as 1234 and read back as 1.234.
    /// </summary>
    [SerializeField] private int PositionPrecision = 1000;
    [SerializeField] private int RotationPrecision = 1000;
    /// <summary>
    /// At 1000, finger local positions are limited to +0.255 m and -0.255 m per axis by the 9-bit
    /// packing.
    /// </summary>
    private readonly int FingerPositionPrecision = 1000;
    /// <summary>
    /// Rotation components are multiplied by 100 and clamped to a signed byte. Unit quaternion
    /// components stay within -100..100, which fits the 8-bit slots.
    /// </summary>
    private readonly int FingerRotationPrecision = 100;
    /// <summary>
    /// Both thresholds are deadbands on the sender. The position test compares squared distance
    /// against PositionThreshold squared, and the rotation test compares |1 - dot| against
    /// RotationThreshold.
    /// </summary>
    public float PositionThreshold = 0.001f;
    public float RotationThreshold = 0.001f;
    public float serializeInterval = 0.2f;

    [Header("Snapshot Interpolation")]
    [Tooltip("How many Photon serialization intervals in the past remote body/head/hand pose is rendered. Keep this value identical to PhotonTransformViewModified so players and networked objects share the same render timeline.")]
    [SerializeField][Min(1f)] private float interpolationDelaySnapshotIntervals = 2f;
    /// <summary>
    /// Ring buffer of head/body/hand snapshots in ascending sentServerTime. poseSnapshotStart is
    /// the oldest physical slot and poseSnapshotCount is how many follow it.
    /// </summary>
    private const int PoseSnapshotBufferCapacity = 32;
    private readonly PoseSnapshot[] poseSnapshotBuffer = new PoseSnapshot[PoseSnapshotBufferCapacity];
    /// <summary>
    /// -1 means no generation has been seen yet. The first Update adopts the current one, and any
    /// later change clears the buffer.
    /// </summary>
    private int interpolationClockGeneration = -1;
    private int poseSnapshotStart;
    private int poseSnapshotCount;
    /// <summary>
    /// Recomputed in Update just before the finger pass and read by InterpolateFingerTransform.
    /// </summary>
    private float cachedFingerLerpFactor;

    /// <summary>
    /// One received pose. The has* flags say whether a section should be blended and applied, and
    /// sentServerTime orders snapshots and drives interpolation.
    /// </summary>
    private struct PoseSnapshot
    {
        public double sentServerTime;
        public bool hasHead;
        public Vector3 headPosition;
        public Quaternion headRotation;
        public bool hasBody;
        public Vector3 bodyPosition;
        public Quaternion bodySitRotation;
        public bool hasHands;
        public Vector3 rightHandPosition;
        public Quaternion rightHandRotation;
        public Vector3 leftHandPosition;
        public Quaternion leftHandRotation;
    }

    // Payload layout (sections after the timestamp are present only when flagged in the header):
    // [0] Header: protocol version, section flags, and packed finger transform count
    // [1-2] Photon interpolation timestamp as the two halves of a double
    // Head position and rotation precision ints (3 + 4)
    // Body position and sit rotation precision ints (3 + 4)
    // Right hand, then left hand position and rotation precision ints (7 each)
    // Finger transform packed ints (one int per position, one int per rotation with 8-bit components)
    private const int PayloadProtocolVersion = 2;
    /// <summary>
    /// Flag bits 0-7, finger count bits 8-23 and version bits 24-31 share the header int. With all
    /// four sections and 30 fingers the header is (2&lt;&lt;24)|(30&lt;&lt;8)|0x0F and the payload
    /// is 1+2+7+7+14+60 = 91 ints.
    /// </summary>
    private const int HeaderHasFingerPayload = 1 << 0;
    private const int HeaderHasHead = 1 << 1;
    private const int HeaderHasBody = 1 << 2;
    private const int HeaderHasHands = 1 << 3;
    /// <summary>
    /// Also reused as a plain 8-bit mask in PackRotation and ReadPackedRotation.
    /// </summary>
    private const int HeaderFlagMask = 0xFF;
    private const int HeaderFingerCountShift = 8;
    /// <summary>
    /// The finger count must fit in 16 bits. A larger count shifted by 8 would spill into the
    /// version byte and make readers reject the payload.
    /// </summary>
    private const int HeaderFingerCountMask = 0xFFFF;
    private const int HeaderVersionShift = 24;
    private const int PositionValueCount = 3;
    private const int RotationValueCount = 4;
    private const int TransformValueCount = PositionValueCount + RotationValueCount;
    private const int TimestampValueCount = 2;
    private const int HandCount = 2;

    /// <summary>
    /// Found lazily on the first decoded payload. GetComponent is retried on each payload while it
    /// is still null.
    /// </summary>
    private NetworkPlayer cachedNetworkPlayer;

    /// <summary>
    /// Receive and write diagnostics exposed read-only below. The timing fields are measured from
    /// the first valid payload after a baseline reset.
    /// </summary>
    private long diagnosticWriteCallbackCount;
    private long diagnosticReadCallbackCount;
    private long diagnosticValidPayloadCount;
    private long diagnosticAcceptedSnapshotCount;
    private long diagnosticRejectedSnapshotCount;
    private long diagnosticInvalidPayloadCount;
    private int diagnosticLastWritePayloadIntCount;
    private int diagnosticLastReadPayloadIntCount;
    private bool diagnosticReceiveTimingBaselineValid;
    private bool diagnosticPreviousReceiveTimingValid;
    private double diagnosticFirstReceiveRealtime;
    private double diagnosticFirstReceivePhotonTime;
    private double diagnosticFirstReceiveSentServerTime;
    private double diagnosticLastReceiveRealtime;
    private double diagnosticLastReceivePhotonTime;
    private double diagnosticLastReceiveSentServerTime;
    private double diagnosticLastReceiveInterarrivalMs;
    private double diagnosticMaxReceiveInterarrivalMs;
    private double diagnosticLastSentServerIntervalMs;
    private double diagnosticMaxSentServerIntervalMs;
    private double diagnosticReceivePhotonMinusSentMs;
    private double diagnosticSentVsReceiveRealtimeDriftMs;
    private double diagnosticReceiverPhotonVsRealtimeDriftMs;
    private double diagnosticSentVsReceiverPhotonDriftMs;
    private double diagnosticLastWriteRealtime;
    private double diagnosticLastWritePhotonTime;

    public long DiagnosticWriteCallbackCount => diagnosticWriteCallbackCount;
    public long DiagnosticReadCallbackCount => diagnosticReadCallbackCount;
    public long DiagnosticValidPayloadCount => diagnosticValidPayloadCount;
    public long DiagnosticAcceptedSnapshotCount => diagnosticAcceptedSnapshotCount;
    public long DiagnosticRejectedSnapshotCount => diagnosticRejectedSnapshotCount;
    public long DiagnosticInvalidPayloadCount => diagnosticInvalidPayloadCount;
    public int DiagnosticLastWritePayloadIntCount => diagnosticLastWritePayloadIntCount;
    public int DiagnosticLastReadPayloadIntCount => diagnosticLastReadPayloadIntCount;
    public bool DiagnosticReceiveTimingBaselineValid => diagnosticReceiveTimingBaselineValid;
    public double DiagnosticFirstReceiveRealtime => diagnosticFirstReceiveRealtime;
    public double DiagnosticFirstReceivePhotonTime => diagnosticFirstReceivePhotonTime;
    public double DiagnosticFirstReceiveSentServerTime => diagnosticFirstReceiveSentServerTime;
    public double DiagnosticLastReceiveRealtime => diagnosticLastReceiveRealtime;
    public double DiagnosticLastReceivePhotonTime => diagnosticLastReceivePhotonTime;
    public double DiagnosticLastReceiveSentServerTime => diagnosticLastReceiveSentServerTime;
    public double DiagnosticLastReceiveInterarrivalMs => diagnosticLastReceiveInterarrivalMs;
    public double DiagnosticMaxReceiveInterarrivalMs => diagnosticMaxReceiveInterarrivalMs;
    public double DiagnosticLastSentServerIntervalMs => diagnosticLastSentServerIntervalMs;
    public double DiagnosticMaxSentServerIntervalMs => diagnosticMaxSentServerIntervalMs;
    public double DiagnosticReceivePhotonMinusSentMs => diagnosticReceivePhotonMinusSentMs;
    public double DiagnosticSentVsReceiveRealtimeDriftMs => diagnosticSentVsReceiveRealtimeDriftMs;
    public double DiagnosticReceiverPhotonVsRealtimeDriftMs => diagnosticReceiverPhotonVsRealtimeDriftMs;
    public double DiagnosticSentVsReceiverPhotonDriftMs => diagnosticSentVsReceiverPhotonDriftMs;
    public double DiagnosticLastWriteRealtime => diagnosticLastWriteRealtime;
    public double DiagnosticLastWritePhotonTime => diagnosticLastWritePhotonTime;
    /// <summary>
    /// These five read PhotonInterpolationClock's shared state directly, so they read the same for
    /// every synchronizer.
    /// </summary>
    public int DiagnosticServerTimestampRefreshCount => PhotonInterpolationClock.TimestampRefreshCount;
    public double DiagnosticLastServerTimestampRefreshRealtime => PhotonInterpolationClock.LastTimestampRefreshRealtime;
    public double DiagnosticInterpolationClockTime => PhotonInterpolationClock.LastStableTime;
    public double DiagnosticInterpolationClockRawErrorMs => PhotonInterpolationClock.RawCorrectionErrorMs;
    public double DiagnosticInterpolationClockPlaybackSpeed => PhotonInterpolationClock.PlaybackSpeed;
    /// <summary>
    /// When true, Update skips applying snapshots and smoothing fingers. Payloads are still decoded
    /// and buffered.
    /// </summary>
    public bool SuppressRemotePoseApplication { get; set; }

    /// <summary>
    /// Marks the head section as available. From then on it is sent when this instance owns the
    /// view and applied when it does not.
    /// </summary>
    public void SetHeadTransformRef(Transform head)
    {
        remoteHeadBone = head;
        hasReceivedHeadBone = true;
    }
    public void SetBodyFollowerRef(Transform body, Transform bodySit)
    {
        bodyFollower = body;
        bodySitTarget = bodySit;
        hasReceivedBodyFollower = true;
    }
    /// <summary>
    /// The order matters: the right hand goes to slot 0 and the left to slot 1, the same order used
    /// for writing, reading and snapshots.
    /// </summary>
    public void SetHandTransformRefs(Transform rightHand, Transform leftHand)
    {
        remoteHandBones[0] = rightHand;
        remoteHandBones[1] = leftHand;
        hasReceivedHandBones = true;
    }
    /// <summary>
    /// Both arrays must be non-null, since their lengths are read at once. Calling this again
    /// reallocates every finger buffer, dropping any previously received finger values.
    /// </summary>
    public void SetFingerTransformRefs(Transform[] rightFingerTransforms, Transform[] leftFingerTransforms)
    {
        remoteRightFingerBones = rightFingerTransforms;
        remoteLeftFingerBones = leftFingerTransforms;

        // Receive arrays hold both hands in one run (right then left), while the sender keeps
        // separate last-sent arrays per hand.
        int totalFingerCount = rightFingerTransforms.Length + leftFingerTransforms.Length;
        receivedFingerPositions = new Vector3[totalFingerCount];
        receivedFingerRotations = new Quaternion[totalFingerCount];

        lastRightFingerPositions = new Vector3[rightFingerTransforms.Length];
        lastRightFingerRotations = new Quaternion[rightFingerTransforms.Length];
        lastLeftFingerPositions = new Vector3[leftFingerTransforms.Length];
        lastLeftFingerRotations = new Quaternion[leftFingerTransforms.Length];

        hasReceivedFingerBones = true;
    }

    private void Update()
    {
        double interpolationClockTime = PhotonInterpolationClock.Time;
        int interpolationClockGenerationSnapshot = PhotonInterpolationClock.Generation;
        // The first frame only records the generation.
        if (interpolationClockGeneration < 0)
        {
            interpolationClockGeneration = interpolationClockGenerationSnapshot;
        }
        else if (interpolationClockGeneration != interpolationClockGenerationSnapshot)
        {
            interpolationClockGeneration = interpolationClockGenerationSnapshot;
            ResetPoseSnapshotBuffer();
            ResetDiagnosticReceiveTimingBaseline();
        }

        float unityTime = Time.time;
        // This runs on every instance, but the flag only matters on the owner, where
        // SerializePosePayload consumes it.
        if (unityTime >= nextSerializeTime)
        {
            nextSerializeTime = unityTime + serializeInterval;
            shouldSerialize = true;
        }

        // Remote copies render only once the interpolation clock is ready. Owners never apply
        // received data to their own transforms.
        if (!photonView.IsMine && !SuppressRemotePoseApplication && PhotonInterpolationClock.IsReady)
        {
            double renderTime = GetInterpolationRenderTime(interpolationClockTime);
            // When the buffer is empty nothing is applied, and the transforms keep their last
            // pose.
            if (TrySamplePose(renderTime, out PoseSnapshot pose))
            {
                ApplyPoseSnapshot(pose);
            }

            if (hasReceivedFingerBones)
            {
                // Frame-rate independent exponential smoothing. At rate 10 and 60 fps the factor
                // is 1 - e^-0.167 ≈ 0.15, so each frame closes about 15% of the remaining gap to
                // the latest received finger pose.
                cachedFingerLerpFactor = 1f - Mathf.Exp(-PhotonNetwork.SerializationRate * Time.deltaTime);
                InterpolateFingerTransforms(receivedFingerPositions, receivedFingerRotations,
                    remoteRightFingerBones, remoteLeftFingerBones);
            }
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Keep the serializer payload tied to the same server-time-backed snapshot timeline displayed by subscribers.
        double interpolationClockTime = PhotonInterpolationClock.Time;
        // The owner writes and remote copies read. Each callback carries exactly one int array in
        // either direction.
        if (stream.IsWriting)
        {
            // Write
            diagnosticWriteCallbackCount++;
            diagnosticLastWriteRealtime = Time.realtimeSinceStartupAsDouble;
            diagnosticLastWritePhotonTime = interpolationClockTime;
            // Until the clock is ready, an empty array is sent in place of a pose.
            // DeserializePosePayload ignores it without counting it as invalid.
            if (!PhotonInterpolationClock.IsReady)
            {
                diagnosticLastWritePayloadIntCount = 0;
                stream.SendNext(Array.Empty<int>());
                return;
            }

            SerializePosePayload(stream, interpolationClockTime);
        }
        else
        {
            // Read
            diagnosticReadCallbackCount++;
            DeserializePosePayload(stream);
        }
    }

    /// <summary>
    /// The array is sized exactly from the section flags before writing, so the write order below
    /// must match both that sizing and the read order in DeserializePosePayload.
    /// </summary>
    private void SerializePosePayload(PhotonStream stream, double snapshotTime)
    {
        // Build a compact integer array instead of many PhotonStream floats.
        bool writeFingerPayload = shouldSerialize && hasReceivedFingerBones;
        // The timer flag is cleared even when no finger refs are set, so the next finger send
        // waits for the next interval.
        if (shouldSerialize)
        {
            shouldSerialize = false;
        }

        int fingerCount = writeFingerPayload
            ? remoteRightFingerBones.Length + remoteLeftFingerBones.Length
            : 0;
        int headerFlags = 0;
        // One header int plus two timestamp ints are always present. Each finger adds two ints:
        // one packed position and one packed rotation.
        int payloadValueCount = 1 + TimestampValueCount;

        if (writeFingerPayload)
        {
            headerFlags |= HeaderHasFingerPayload;
            payloadValueCount += fingerCount * 2;
        }

        if (hasReceivedHeadBone)
        {
            headerFlags |= HeaderHasHead;
            payloadValueCount += TransformValueCount;
        }

        if (hasReceivedBodyFollower)
        {
            headerFlags |= HeaderHasBody;
            payloadValueCount += TransformValueCount;
        }

        if (hasReceivedHandBones)
        {
            headerFlags |= HeaderHasHands;
            payloadValueCount += TransformValueCount * HandCount;
        }

        int[] payload = new int[payloadValueCount];
        int payloadIndex = 0;
        // Version in the top byte, finger count in the middle 16 bits, flags in the low byte. The
        // count is zero whenever fingers are skipped this time.
        payload[payloadIndex++] = (PayloadProtocolVersion << HeaderVersionShift) |
                                  (fingerCount << HeaderFingerCountShift) |
                                  headerFlags;
        // The clock time read at the start of this callback is the timestamp receivers order and
        // interpolate on.
        WriteTimestamp(payload, ref payloadIndex, snapshotTime);

        float positionThresholdSquared = PositionThreshold * PositionThreshold;

        // Head and hands pass useLocal false, so world position and rotation are read from the
        // bones.
        if ((headerFlags & HeaderHasHead) != 0)
        {
            WriteTransform(payload, ref payloadIndex, false, remoteHeadBone, ref lastHeadPosition, ref lastHeadRotation,
                          PositionPrecision, RotationPrecision, positionThresholdSquared, RotationThreshold);
        }
        // The body section combines bodyFollower's world position with bodySitTarget's world
        // rotation in one 7-int block.
        if ((headerFlags & HeaderHasBody) != 0)
        {
            WritePosition(payload, ref payloadIndex, bodyFollower.position, ref lastBodyPosition,
                         PositionPrecision, positionThresholdSquared);
            WriteRotation(payload, ref payloadIndex, bodySitTarget.rotation, ref lastBodySitRotation,
                         RotationPrecision, RotationThreshold);
        }

        if ((headerFlags & HeaderHasHands) != 0)
        {
            // Right hand (slot 0) first, then left (slot 1). Each reuses its own last-sent slot
            // for the deadband.
            for (int boneIndex = 0; boneIndex < HandCount; boneIndex++)
            {
                WriteTransform(payload, ref payloadIndex, false, remoteHandBones[boneIndex],
                              ref lastHandPositions[boneIndex], ref lastHandRotations[boneIndex],
                              PositionPrecision, RotationPrecision, positionThresholdSquared, RotationThreshold);
            }
        }

        if (writeFingerPayload)
        {
            // Finger bones are sent in local space with one packed int per position and per rotation.
            WritePackedTransforms(payload, ref payloadIndex, true, remoteRightFingerBones, lastRightFingerPositions, lastRightFingerRotations,
                FingerPositionPrecision, FingerRotationPrecision, positionThresholdSquared, RotationThreshold);
            // Left fingers follow right fingers with no separator. The reader relies only on the
            // combined count in the header.
            WritePackedTransforms(payload, ref payloadIndex, true, remoteLeftFingerBones, lastLeftFingerPositions, lastLeftFingerRotations,
                FingerPositionPrecision, FingerRotationPrecision, positionThresholdSquared, RotationThreshold);
        }

        diagnosticLastWritePayloadIntCount = payload.Length;
        stream.SendNext(payload);
    }

    private void DeserializePosePayload(PhotonStream stream)
    {
        // Decode one self-describing array. The header tells us exactly how many payload values follow.
        int[] payload = stream.ReceiveNext() as int[];
        diagnosticLastReadPayloadIntCount = payload != null ? payload.Length : 0;
        if (payload == null)
        {
            diagnosticInvalidPayloadCount++;
            return;
        }
        if (payload.Length == 0)
        {
            // Writers send an empty array while the interpolation clock is not ready yet.
            return;
        }

        int header = payload[0];
        // The version byte is checked before anything else. A different version is rejected whole,
        // since the section layout cannot be trusted.
        if (((header >> HeaderVersionShift) & HeaderFlagMask) != PayloadProtocolVersion)
        {
            diagnosticInvalidPayloadCount++;
            return;
        }

        // expectedLength is rebuilt from the flags the same way the sender sized the array. Arrays
        // longer than this are accepted and the extra values are ignored.
        int headerFlags = header & HeaderFlagMask;
        int fingerCount = (header >> HeaderFingerCountShift) & HeaderFingerCountMask;
        int expectedLength = 1 + TimestampValueCount;
        if ((headerFlags & HeaderHasHead) != 0)
        {
            expectedLength += TransformValueCount;
        }

        if ((headerFlags & HeaderHasBody) != 0)
        {
            expectedLength += TransformValueCount;
        }

        if ((headerFlags & HeaderHasHands) != 0)
        {
            expectedLength += TransformValueCount * HandCount;
        }

        if ((headerFlags & HeaderHasFingerPayload) != 0)
        {
            expectedLength += fingerCount * 2;
        }
        else
        {
            fingerCount = 0;
        }

        if (payload.Length < expectedLength)
        {
            diagnosticInvalidPayloadCount++;
            return;
        }

        int payloadIndex = 1;
        double sentServerTime = ReadTimestamp(payload, ref payloadIndex);
        // Zero, negative, NaN and infinite timestamps are rejected before any received field is
        // touched.
        if (sentServerTime <= 0d || double.IsNaN(sentServerTime) || double.IsInfinity(sentServerTime))
        {
            diagnosticInvalidPayloadCount++;
            return;
        }
        // Timing is recorded for every payload that gets this far, including ones whose snapshot
        // is later rejected as out of order.
        RecordValidReceiveTiming(sentServerTime);

        // A section the sender included but this instance has no refs for is skipped by advancing
        // the index by its 7 ints per transform. This keeps later sections aligned.
        if ((headerFlags & HeaderHasHead) != 0)
        {
            if (hasReceivedHeadBone)
            {
                ReadPosition(payload, ref payloadIndex, ref receivedHeadPosition, PositionPrecision);
                ReadRotation(payload, ref payloadIndex, ref receivedHeadRotation, RotationPrecision);
            }
            else
            {
                payloadIndex += TransformValueCount;
            }
        }

        if ((headerFlags & HeaderHasBody) != 0)
        {
            if (hasReceivedBodyFollower)
            {
                ReadPosition(payload, ref payloadIndex, ref receivedBodyPosition, PositionPrecision);
                ReadRotation(payload, ref payloadIndex, ref receivedBodySitRotation, RotationPrecision);
            }
            else
            {
                payloadIndex += TransformValueCount;
            }
        }

        if ((headerFlags & HeaderHasHands) != 0)
        {
            if (hasReceivedHandBones)
            {
                for (int boneIndex = 0; boneIndex < HandCount; boneIndex++)
                {
                    ReadPosition(payload, ref payloadIndex, ref receivedHandPositions[boneIndex], PositionPrecision);
                    ReadRotation(payload, ref payloadIndex, ref receivedHandRotations[boneIndex], RotationPrecision);
                }
            }
            else
            {
                payloadIndex += TransformValueCount * HandCount;
            }
        }

        // The snapshot copies the received fields decoded above. It is pushed before fingers are
        // read, and fingers never enter the snapshot buffer.
        bool snapshotAccepted = PushPoseSnapshot(sentServerTime);
        if (snapshotAccepted)
        {
            diagnosticAcceptedSnapshotCount++;
        }
        else
        {
            diagnosticRejectedSnapshotCount++;
        }

        // Finger values are stored even when the snapshot was rejected. Update smooths toward
        // whatever arrived last, regardless of timestamp order.
        if (fingerCount > 0)
        {
            // If the receiver has no finger refs, or fewer slots than the sender sent, only the
            // overlapping prefix is decoded. With 30 sent and 20 local slots, 20 are read and 10
            // pairs are skipped.
            int matchedFingerCount = hasReceivedFingerBones &&
                                     receivedFingerPositions != null &&
                                     receivedFingerRotations != null
                ? Mathf.Min(fingerCount, Mathf.Min(receivedFingerPositions.Length, receivedFingerRotations.Length))
                : 0;
            for (int fingerIndex = 0; fingerIndex < matchedFingerCount; fingerIndex++)
            {
                ReadPackedPosition(payload, ref payloadIndex, ref receivedFingerPositions[fingerIndex], FingerPositionPrecision);
                ReadPackedRotation(payload, ref payloadIndex, ref receivedFingerRotations[fingerIndex], FingerRotationPrecision);
            }

            // If the receiver has fewer finger bone refs than the sender, skip the extra values.
            payloadIndex += (fingerCount - matchedFingerCount) * 2;
        }

        if (cachedNetworkPlayer == null)
        {
            cachedNetworkPlayer = GetComponent<NetworkPlayer>();
        }
        if (cachedNetworkPlayer != null)
        {
            // Called once per payload that passed version, length and timestamp checks, whether or
            // not its snapshot was accepted.
            cachedNetworkPlayer.NotifyBonePoseReceived();
        }
    }

    /// <summary>
    /// The low 32 bits are written first, then the high 32, into two consecutive ints.
    /// </summary>
    private static void WriteTimestamp(int[] payload, ref int index, double timestamp)
    {
        // Two ints are enough for 64 bits.
        long timestampBits = BitConverter.DoubleToInt64Bits(timestamp);
        payload[index++] = (int)timestampBits;
        payload[index++] = (int)(timestampBits >> 32);
    }

    private static double ReadTimestamp(int[] payload, ref int index)
    {
        // Casting through uint keeps the low half from sign-extending. Otherwise a negative low
        // int would set all of the high 32 bits when ORed.
        ulong low = (uint)payload[index++];
        ulong high = (uint)payload[index++];
        return BitConverter.Int64BitsToDouble((long)(low | (high << 32)));
    }

    /// <summary>
    /// Writes 3 position ints then 4 rotation ints. Each passes through the deadband against its
    /// own last-sent value.
    /// </summary>
    private static void WriteTransform(int[] payload, ref int index, bool useLocal, Transform bone,
    ref Vector3 lastPosition, ref Quaternion lastRotation,
        int positionPrecision, int rotationPrecision, float positionThresholdSquared, float rotationThreshold)
    {
        Vector3 position = useLocal ? bone.localPosition : bone.position;
        Quaternion rotation = useLocal ? bone.localRotation : bone.rotation;
        WritePosition(payload, ref index, position, ref lastPosition, positionPrecision, positionThresholdSquared);
        WriteRotation(payload, ref index, rotation, ref lastRotation, rotationPrecision, rotationThreshold);
    }

    /// <summary>
    /// Writes two ints per bone in array order. The last-sent arrays must be at least as long as
    /// bones.
    /// </summary>
    private static void WritePackedTransforms(int[] payload, ref int index, bool useLocal, Transform[] bones,
        Vector3[] lastPositions, Quaternion[] lastRotations,
        int positionPrecision, int rotationPrecision, float positionThresholdSquared, float rotationThreshold)
    {
        for (int boneIndex = 0; boneIndex < bones.Length; boneIndex++)
        {
            Transform bone = bones[boneIndex];
            Vector3 position = useLocal ? bone.localPosition : bone.position;
            Quaternion rotation = useLocal ? bone.localRotation : bone.rotation;
            WritePackedPosition(payload, ref index, position, ref lastPositions[boneIndex],
                positionPrecision, positionThresholdSquared);
            WritePackedRotation(payload, ref index, rotation, ref lastRotations[boneIndex],
                rotationPrecision, rotationThreshold);
        }
    }

    private static void WritePosition(int[] payload, ref int index, Vector3 position, ref Vector3 lastPosition,
        int precision, float thresholdSquared)
    {
        // Squared distance avoids a square root. The stored value moves only when the jump is
        // larger than the threshold, and whatever is stored is what gets sent.
        if ((position - lastPosition).sqrMagnitude > thresholdSquared)
        {
            lastPosition = position;
        }

        // The (int) cast truncates toward zero, so 0.0019 m at 1000 is sent as 1, and -0.0019 as
        // -1.
        payload[index++] = (int)(lastPosition.x * precision);
        payload[index++] = (int)(lastPosition.y * precision);
        payload[index++] = (int)(lastPosition.z * precision);
    }

    private static void WriteRotation(int[] payload, ref int index, Quaternion rotation, ref Quaternion lastRotation,
        int precision, float threshold)
    {
        // The last-sent rotation starts as the all-zero default quaternion, whose dot with any
        // unit rotation is 0, so the first write always replaces it.
        if (Mathf.Abs(1f - Quaternion.Dot(rotation, lastRotation)) > threshold)
        {
            lastRotation = rotation;
        }

        // Components are truncated rather than rounded. The reader renormalizes the result.
        payload[index++] = (int)(lastRotation.x * precision);
        payload[index++] = (int)(lastRotation.y * precision);
        payload[index++] = (int)(lastRotation.z * precision);
        payload[index++] = (int)(lastRotation.w * precision);
    }

    private static void WritePackedPosition(int[] payload, ref int index, Vector3 position, ref Vector3 lastPosition,
        int precision, float thresholdSquared)
    {
        // Same deadband as WritePosition, but the stored value is packed into a single int.
        if ((position - lastPosition).sqrMagnitude > thresholdSquared)
        {
            lastPosition = position;
        }

        payload[index++] = PackPosition(lastPosition.x, lastPosition.y, lastPosition.z, precision);
    }

    private static void WritePackedRotation(int[] payload, ref int index, Quaternion rotation, ref Quaternion lastRotation,
        int precision, float threshold)
    {
        if (Mathf.Abs(1f - Quaternion.Dot(rotation, lastRotation)) > threshold)
        {
            lastRotation = rotation;
        }

        payload[index++] = PackRotation(lastRotation.x, lastRotation.y, lastRotation.z, lastRotation.w, precision);
    }

    private static int PackPosition(float x, float y, float z, int precision)
    {
        // Rounded rather than truncated here. At 1000, 0.0124 m becomes 12, and anything past
        // 0.255 m on an axis is clamped to 255.
        int packedX = Mathf.Clamp(Mathf.RoundToInt(x * precision), -255, 255);
        int packedY = Mathf.Clamp(Mathf.RoundToInt(y * precision), -255, 255);
        int packedZ = Mathf.Clamp(Mathf.RoundToInt(z * precision), -255, 255);

        // Negative values are stored as sign-magnitude in 9 bits: bit 8 is the sign, bits 0-7 the
        // magnitude. Because of this values are clamped to ±255, so the sign bit is never set by a
        // positive value.
        int xBits = packedX < 0 ? 0x100 | -packedX : packedX; // Sign-magnitude encoding.
        int yBits = packedY < 0 ? 0x100 | -packedY : packedY;
        int zBits = packedZ < 0 ? 0x100 | -packedZ : packedZ;
        // x takes bits 0-8, y bits 10-18 and z bits 20-28. Bits 9, 19 and 29-31 stay zero.
        return (xBits & 0x1FF) | ((yBits & 0x1FF) << 10) | ((zBits & 0x1FF) << 20);
    }

    private static int PackRotation(float x, float y, float z, float w, int precision)
    {
        // Clamping to -128..127 and masking to 8 bits stores two's complement bytes. At precision
        // 100, -0.5 becomes -50 and is stored as 0xCE.
        int packedX = Mathf.Clamp(Mathf.RoundToInt(x * precision), sbyte.MinValue, sbyte.MaxValue) & HeaderFlagMask;
        int packedY = Mathf.Clamp(Mathf.RoundToInt(y * precision), sbyte.MinValue, sbyte.MaxValue) & HeaderFlagMask;
        int packedZ = Mathf.Clamp(Mathf.RoundToInt(z * precision), sbyte.MinValue, sbyte.MaxValue) & HeaderFlagMask;
        int packedW = Mathf.Clamp(Mathf.RoundToInt(w * precision), sbyte.MinValue, sbyte.MaxValue) & HeaderFlagMask;
        // w sits in the top byte, so a negative w makes the whole int negative. The reader's
        // shift-and-mask still recovers the byte.
        return packedX | (packedY << 8) | (packedZ << 16) | (packedW << HeaderVersionShift);
    }

    private static void ReadPosition(int[] payload, ref int index, ref Vector3 position, int precision)
    {
        // Dividing by the same precision the writer used recovers the value to within one step.
        position.x = payload[index++] / (float)precision;
        position.y = payload[index++] / (float)precision;
        position.z = payload[index++] / (float)precision;
    }

    private static void ReadRotation(int[] payload, ref int index, ref Quaternion rotation, int precision)
    {
        rotation.x = payload[index++] / (float)precision;
        rotation.y = payload[index++] / (float)precision;
        rotation.z = payload[index++] / (float)precision;
        rotation.w = payload[index++] / (float)precision;
        // Truncated components no longer form a unit quaternion, so the result is renormalized
        // before use.
        rotation = Quaternion.Normalize(rotation);
    }

    private static void ReadPackedPosition(int[] payload, ref int index, ref Vector3 position, int precision)
    {
        int packed = payload[index++];
        int xBits = packed & 0x1FF;
        int yBits = (packed >> 10) & 0x1FF;
        int zBits = (packed >> 20) & 0x1FF;
        // This reverses the 9-bit sign-magnitude encoding. When the sign bit is clear, all 9 bits
        // are kept as the value (0 to 255). When it is set, only the low 8 bits are negated, so
        // the smallest value is -255. At precision 1000, -0.2 m packs to 0x100|200 and reads back
        // as -0.2, while +0.3 m is clamped to 255 and reads back as 0.255.
        int x = (xBits & 0x100) != 0 ? -(xBits & 0xFF) : xBits;
        int y = (yBits & 0x100) != 0 ? -(yBits & 0xFF) : yBits;
        int z = (zBits & 0x100) != 0 ? -(zBits & 0xFF) : zBits;

        position.x = x / (float)precision;
        position.y = y / (float)precision;
        position.z = z / (float)precision;
    }

    private static void ReadPackedRotation(int[] payload, ref int index, ref Quaternion rotation, int precision)
    {
        int packed = payload[index++];
        // Casting each byte to sbyte restores the sign: 0xCE reads back as -50, or -0.5 at
        // precision 100.
        rotation.x = (sbyte)(packed & HeaderFlagMask) / (float)precision;
        rotation.y = (sbyte)((packed >> 8) & HeaderFlagMask) / (float)precision;
        rotation.z = (sbyte)((packed >> 16) & HeaderFlagMask) / (float)precision;
        rotation.w = (sbyte)((packed >> HeaderVersionShift) & HeaderFlagMask) / (float)precision;
        rotation = Quaternion.Normalize(rotation);
    }

    private double GetInterpolationRenderTime(double interpolationClockTime)
    {
        // A non-positive rate would divide by zero, so render time then equals clock time with no
        // delay.
        int sendRate = PhotonNetwork.SerializationRate;
        if (sendRate <= 0)
        {
            return interpolationClockTime;
        }

        double delaySeconds = interpolationDelaySnapshotIntervals / sendRate;
        return interpolationClockTime - delaySeconds;
    }

    private bool PushPoseSnapshot(double sentServerTime)
    {
        // Only timestamps strictly newer than the newest buffered one are accepted. Duplicates and
        // out-of-order payloads return false and leave the buffer as it was.
        if (poseSnapshotCount > 0)
        {
            double newestTime = GetPoseSnapshot(poseSnapshotCount - 1).sentServerTime;
            if (sentServerTime <= newestTime)
            {
                return false;
            }
        }

        var snapshot = new PoseSnapshot
        {
            sentServerTime = sentServerTime,

            hasHead = hasReceivedHeadBone,
            headPosition = receivedHeadPosition,
            headRotation = receivedHeadRotation,

            hasBody = hasReceivedBodyFollower,
            bodyPosition = receivedBodyPosition,
            bodySitRotation = receivedBodySitRotation,

            hasHands = hasReceivedHandBones,
            rightHandPosition = receivedHandPositions != null && receivedHandPositions.Length > 0 ? receivedHandPositions[0] : Vector3.zero,
            rightHandRotation = receivedHandRotations != null && receivedHandRotations.Length > 0 ? receivedHandRotations[0] : Quaternion.identity,
            leftHandPosition = receivedHandPositions != null && receivedHandPositions.Length > 1 ? receivedHandPositions[1] : Vector3.zero,
            leftHandRotation = receivedHandRotations != null && receivedHandRotations.Length > 1 ? receivedHandRotations[1] : Quaternion.identity
        };

        AppendPoseSnapshot(snapshot);
        return true;
    }

    /// <summary>
    /// Elapsed times are measured from the first valid payload since the last baseline reset. For
    /// example, 10 s of real time against 9.99 s of sent time gives a SentVsReceiveRealtime drift
    /// of -10 ms.
    /// </summary>
    private void RecordValidReceiveTiming(double sentServerTime)
    {
        double receiveRealtime = Time.realtimeSinceStartupAsDouble;
        double receiverPhotonTime = PhotonInterpolationClock.Time;
        diagnosticValidPayloadCount++;

        if (!diagnosticReceiveTimingBaselineValid)
        {
            diagnosticReceiveTimingBaselineValid = true;
            diagnosticFirstReceiveRealtime = receiveRealtime;
            diagnosticFirstReceivePhotonTime = receiverPhotonTime;
            diagnosticFirstReceiveSentServerTime = sentServerTime;
        }

        // Interval figures need a previous payload, so the first payload after a reset only sets
        // the baseline.
        if (diagnosticPreviousReceiveTimingValid)
        {
            diagnosticLastReceiveInterarrivalMs = (receiveRealtime - diagnosticLastReceiveRealtime) * 1000.0;
            diagnosticLastSentServerIntervalMs = (sentServerTime - diagnosticLastReceiveSentServerTime) * 1000.0;
            if (diagnosticLastReceiveInterarrivalMs > diagnosticMaxReceiveInterarrivalMs)
            {
                diagnosticMaxReceiveInterarrivalMs = diagnosticLastReceiveInterarrivalMs;
            }
            if (diagnosticLastSentServerIntervalMs > diagnosticMaxSentServerIntervalMs)
            {
                diagnosticMaxSentServerIntervalMs = diagnosticLastSentServerIntervalMs;
            }
        }

        diagnosticLastReceiveRealtime = receiveRealtime;
        diagnosticLastReceivePhotonTime = receiverPhotonTime;
        diagnosticLastReceiveSentServerTime = sentServerTime;
        diagnosticPreviousReceiveTimingValid = true;

        diagnosticReceivePhotonMinusSentMs = (receiverPhotonTime - sentServerTime) * 1000.0;

        double receiveRealtimeDelta = receiveRealtime - diagnosticFirstReceiveRealtime;
        double receiverPhotonDelta = receiverPhotonTime - diagnosticFirstReceivePhotonTime;
        double sentServerDelta = sentServerTime - diagnosticFirstReceiveSentServerTime;
        diagnosticSentVsReceiveRealtimeDriftMs = (sentServerDelta - receiveRealtimeDelta) * 1000.0;
        diagnosticReceiverPhotonVsRealtimeDriftMs = (receiverPhotonDelta - receiveRealtimeDelta) * 1000.0;
        diagnosticSentVsReceiverPhotonDriftMs = (sentServerDelta - receiverPhotonDelta) * 1000.0;
    }

    /// <summary>
    /// Only the indices are reset. Stale structs stay in the array but are never read while count
    /// is 0.
    /// </summary>
    private void ResetPoseSnapshotBuffer()
    {
        poseSnapshotStart = 0;
        poseSnapshotCount = 0;
    }

    private void ResetDiagnosticReceiveTimingBaseline()
    {
        diagnosticReceiveTimingBaselineValid = false;
        diagnosticPreviousReceiveTimingValid = false;
        diagnosticFirstReceiveRealtime = 0.0;
        diagnosticFirstReceivePhotonTime = 0.0;
        diagnosticFirstReceiveSentServerTime = 0.0;
        diagnosticLastReceiveRealtime = 0.0;
        diagnosticLastReceivePhotonTime = 0.0;
        diagnosticLastReceiveSentServerTime = 0.0;
        diagnosticLastReceiveInterarrivalMs = 0.0;
        diagnosticMaxReceiveInterarrivalMs = 0.0;
        diagnosticLastSentServerIntervalMs = 0.0;
        diagnosticMaxSentServerIntervalMs = 0.0;
        diagnosticReceivePhotonMinusSentMs = 0.0;
        diagnosticSentVsReceiveRealtimeDriftMs = 0.0;
        diagnosticReceiverPhotonVsRealtimeDriftMs = 0.0;
        diagnosticSentVsReceiverPhotonDriftMs = 0.0;
    }

    private void AppendPoseSnapshot(PoseSnapshot snapshot)
    {
        int writeIndex;
        // Below capacity, the new snapshot goes right after the newest. When full, it overwrites
        // the oldest and advances start: with start 5 and count 32 it writes slot 5 and start
        // becomes 6.
        if (poseSnapshotCount < PoseSnapshotBufferCapacity)
        {
            writeIndex = (poseSnapshotStart + poseSnapshotCount) % PoseSnapshotBufferCapacity;
            poseSnapshotCount++;
        }
        else
        {
            writeIndex = poseSnapshotStart;
            poseSnapshotStart = (poseSnapshotStart + 1) % PoseSnapshotBufferCapacity;
        }
        poseSnapshotBuffer[writeIndex] = snapshot;
    }

    private PoseSnapshot GetPoseSnapshot(int logicalIndex)
    {
        // Logical index 0 is the oldest snapshot, and count - 1 is the newest.
        return poseSnapshotBuffer[(poseSnapshotStart + logicalIndex) % PoseSnapshotBufferCapacity];
    }

    /// <summary>
    /// Returns false only when the buffer is empty. Otherwise it always produces a pose, holding
    /// the oldest or newest snapshot when render time falls outside the buffered range.
    /// </summary>
    private bool TrySamplePose(double renderTime, out PoseSnapshot sampledPose)
    {
        sampledPose = default;
        if (poseSnapshotCount == 0)
        {
            return false;
        }

        // Snapshots are dropped for good once render time passes the second one, leaving "from" as
        // the latest snapshot at or before renderTime. Render time therefore has to be
        // non-decreasing between calls.
        while (poseSnapshotCount > 1 && renderTime > GetPoseSnapshot(1).sentServerTime)
        {
            poseSnapshotStart = (poseSnapshotStart + 1) % PoseSnapshotBufferCapacity;
            poseSnapshotCount--;
        }

        PoseSnapshot from = GetPoseSnapshot(0);
        // With one snapshot left, or render time still before the oldest, that snapshot is held
        // without extrapolation.
        if (poseSnapshotCount == 1 || renderTime <= from.sentServerTime)
        {
            sampledPose = from;
            return true;
        }

        PoseSnapshot to = GetPoseSnapshot(1);
        if (renderTime >= to.sentServerTime)
        {
            sampledPose = to;
            return true;
        }

        double delta = to.sentServerTime - from.sentServerTime;
        // Guards the division below against near-identical timestamps.
        if (delta <= 0.000001d)
        {
            sampledPose = to;
            return true;
        }

        // With from at 10.0 s, to at 10.1 s and render time 10.025 s, t = 0.25.
        float t = Mathf.Clamp01((float)((renderTime - from.sentServerTime) / delta));
        sampledPose = InterpolatePose(from, to, t);
        sampledPose.sentServerTime = renderTime;
        return true;
    }

    private static PoseSnapshot InterpolatePose(PoseSnapshot from, PoseSnapshot to, float t)
    {
        // Starting from "to" means a section present in only the newer snapshot is taken as is.
        // Sections present in both are blended.
        PoseSnapshot result = to;

        if (from.hasHead && to.hasHead)
        {
            result.hasHead = true;
            result.headPosition = Vector3.LerpUnclamped(from.headPosition, to.headPosition, t);
            result.headRotation = Quaternion.Slerp(from.headRotation, to.headRotation, t);
        }

        if (from.hasBody && to.hasBody)
        {
            result.hasBody = true;
            result.bodyPosition = Vector3.LerpUnclamped(from.bodyPosition, to.bodyPosition, t);
            result.bodySitRotation = Quaternion.Slerp(from.bodySitRotation, to.bodySitRotation, t);
        }

        if (from.hasHands && to.hasHands)
        {
            result.hasHands = true;
            result.rightHandPosition = Vector3.LerpUnclamped(from.rightHandPosition, to.rightHandPosition, t);
            result.rightHandRotation = Quaternion.Slerp(from.rightHandRotation, to.rightHandRotation, t);
            result.leftHandPosition = Vector3.LerpUnclamped(from.leftHandPosition, to.leftHandPosition, t);
            result.leftHandRotation = Quaternion.Slerp(from.leftHandRotation, to.leftHandRotation, t);
        }

        return result;
    }

    private void ApplyPoseSnapshot(PoseSnapshot pose)
    {
        // Each section needs both the snapshot flag and a live transform. A destroyed or unset
        // transform is skipped without affecting the others.
        if (pose.hasHead && hasReceivedHeadBone && remoteHeadBone != null)
        {
            remoteHeadBone.SetLocalPositionAndRotation(pose.headPosition, pose.headRotation);
        }

        if (pose.hasBody && hasReceivedBodyFollower)
        {
            if (bodyFollower != null)
            {
                // Body position and sit rotation go to two separate transforms, each checked for
                // null on its own.
                bodyFollower.localPosition = pose.bodyPosition;
            }

            if (bodySitTarget != null)
            {
                bodySitTarget.localRotation = pose.bodySitRotation;
            }
        }

        if (pose.hasHands && hasReceivedHandBones)
        {
            if (remoteHandBones != null && remoteHandBones.Length > 0 && remoteHandBones[0] != null)
            {
                remoteHandBones[0].SetLocalPositionAndRotation(pose.rightHandPosition, pose.rightHandRotation);
            }

            if (remoteHandBones != null && remoteHandBones.Length > 1 && remoteHandBones[1] != null)
            {
                remoteHandBones[1].SetLocalPositionAndRotation(pose.leftHandPosition, pose.leftHandRotation);
            }
        }
    }

    /// <summary>
    /// Moves a bone a fixed fraction of the way toward its target each frame, so it approaches the
    /// latest received value without a snapshot timeline.
    /// </summary>
    private void InterpolateFingerTransform(Transform bone, Vector3 targetPosition, Quaternion targetRotation)
    {
        if (bone == null)
        {
            return;
        }

        bone.SetLocalPositionAndRotation(
            Vector3.Lerp(bone.localPosition, targetPosition, cachedFingerLerpFactor),
            Quaternion.Slerp(bone.localRotation, targetRotation, cachedFingerLerpFactor));
    }

    private void InterpolateFingerTransforms(Vector3[] targetPositions, Quaternion[] targetRotations,
        Transform[] rightBones, Transform[] leftBones)
    {
        if (targetPositions == null || targetRotations == null)
        {
            return;
        }

        // A shared index walks right bones then left bones, matching the combined layout of the
        // receive arrays.
        int fingerIndex = 0;
        if (rightBones != null)
        {
            for (int boneIndex = 0; boneIndex < rightBones.Length; boneIndex++)
            {
                // Stops early if there are fewer receive slots than bones.
                if (fingerIndex >= targetPositions.Length || fingerIndex >= targetRotations.Length)
                {
                    return;
                }

                InterpolateFingerTransform(rightBones[boneIndex], targetPositions[fingerIndex], targetRotations[fingerIndex]);
                fingerIndex++;
            }
        }

        if (leftBones != null)
        {
            for (int boneIndex = 0; boneIndex < leftBones.Length; boneIndex++)
            {
                if (fingerIndex >= targetPositions.Length || fingerIndex >= targetRotations.Length)
                {
                    return;
                }

                InterpolateFingerTransform(leftBones[boneIndex], targetPositions[fingerIndex], targetRotations[fingerIndex]);
                fingerIndex++;
            }
        }
    }
}
