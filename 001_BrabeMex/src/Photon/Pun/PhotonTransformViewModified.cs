using UnityEngine;

namespace Photon.Pun
{
    /// <summary>
    /// Snapshot-buffered transform synchronization for remote Photon objects.
    /// 
    /// Remote clients do not try to follow a live smoothed target forever.
    /// They intentionally render a small, fixed delay behind the owner.  Every
    /// received serialization creates a timestamped pose from the owner's
    /// interpolation clock (PhotonInterpolationClock.Time).  When enough
    /// snapshots exist, the remote object is positioned between the two posts
    /// whose timestamps bracket the delayed render time.
    ///
    /// This intentionally reintroduces about 2 Photon intervals of latency in
    /// exchange for smooth, deterministic motion.
    ///
    /// Keep this class independent from the generic Photon transform. The
    /// snapshot buffer and clock generation must not be shared with any other
    /// transform synchronizer instance.
    /// </summary>
    public class PhotonTransformViewModified : MonoBehaviourPun, IPunObservable
    {
        private struct TransformSnapshot
        {
            public double sentServerTime;

            public bool hasPosition;
            public Vector3 position;

            public bool hasRotation;
            public Quaternion rotation;

            public bool hasScale;
            public Vector3 scale;
        }

        private const int SnapshotBufferCapacity = 32;
        private const double RestGapDetectionIntervals = 5.0;
        private const double RestGapMinimumSeconds = 0.25;

        [Header("Snapshot Interpolation")]
        [Tooltip("How many Photon serialization intervals in the past this remote object is rendered. Keep this value identical to NetworkPlayerTransformSynchronizer so players and networked objects share the same render timeline.")]
        [SerializeField]
        [Min(1f)]
        private float interpolationDelaySnapshotIntervals = 2f;

        private readonly TransformSnapshot[] snapshotBuffer = new TransformSnapshot[SnapshotBufferCapacity];
        private int snapshotStart;
        private int snapshotCount;

        private int interpolationClockGeneration = -1;
        private bool hasLastSerializedState;
        private double lastSerializedSnapshotTime;
        private TransformSnapshot lastSerializedState;

        private bool ownershipStateKnown;
        private bool lastOwnershipWasMine;

        public bool m_SynchronizePosition = true;
        public bool m_SynchronizeRotation = true;
        public bool m_SynchronizeScale;

        [Tooltip("Indicates if localPosition and localRotation should be used. Scale ignores this setting, and always uses localScale to avoid issues with lossyScale.")]
        public bool m_UseLocal;

        bool m_firstTake;
        bool usesParentOnGrab;

        public void Awake()
        {
            // usesParentOnGrab is only used to log a warning when local serialization is combined with
            // parentOnGrab.
            if (m_UseLocal && TryGetComponent(out Autohand.Grabbable gc) && gc.parentOnGrab)
            {
                usesParentOnGrab = true;
            }
        }

        void Reset()
        {
            // When used the first time, activate "use local" automatically to catch the common case of using it on a child object.
            m_UseLocal = true;
        }

        void OnEnable()
        {
            // OnEnable can run before Awake on scene load. Do not depend on script execution order.
            ResetSnapshotState();
            // Forces the current clock generation to be adopted afresh without another reset.
            interpolationClockGeneration = -1;
            ResetSerializedState();
            ownershipStateKnown = false;
        }

        public void Update()
        {
            double ownerTime = PhotonInterpolationClock.Time;

            // Both checks run before the IsMine return, so the owner also clears its serialized
            // state on a clock or ownership change.
            HandleInterpolationClockGeneration();
            HandleOwnershipState();

            // The owner's transform is authoritative. A remote waits for the clock before
            // sampling.
            if (photonView.IsMine || !PhotonInterpolationClock.IsReady)
            {
                return;
            }

            double renderTime = GetInterpolationRenderTime(ownerTime);
            if (TrySampleSnapshot(renderTime, out TransformSnapshot sampled))
            {
                ApplySnapshot(sampled);
            }
        }

        public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            double ownerTime = PhotonInterpolationClock.Time;

            HandleInterpolationClockGeneration();
            HandleOwnershipState();

            Transform tr = transform;
            if (stream.IsWriting)
            {
                // No clock means no timestamp, so nothing is written.
                if (!PhotonInterpolationClock.IsReady)
                {
                    return;
                }

                TransformSnapshot current = CaptureSerializedState(tr);

                bool changed = !hasLastSerializedState || !HasSameSerializedState(lastSerializedState, current);

                // Unreliable-on-change serialization keeps repeating the most
                // recently serialized pose while the owner is at rest.  Reusing
                // the recorded owner time for that repeated state is what allows
                // remotes to recognize the rest pose and relax the snapshot
                // delay.  If the pose changes between packets, we advance to
                // the current clock so the packet carries the most recent data
                // available.  With unreliable serialization, information that
                // changed between two serializations may still be skipped.
                bool unreliableSynchronization = photonView.Synchronization == ViewSynchronization.UnreliableOnChange;
                // With UnreliableOnChange, an unchanged pose keeps the owner time it was first
                // sent with, so rest packets repeat one timestamp. Any other mode, or a changed
                // pose, stamps the current clock.
                if (!hasLastSerializedState || changed || !unreliableSynchronization)
                {
                    lastSerializedSnapshotTime = ownerTime;
                }

                // Updated on every write, even when unchanged, so the next comparison is against
                // the last sent pose.
                lastSerializedState = current;
                hasLastSerializedState = true;

                // The reader consumes time, position, rotation and scale in this order. The
                // m_Synchronize flags must match on both ends or the values get misread.
                stream.SendNext(lastSerializedSnapshotTime);

                if (m_SynchronizePosition)
                {
                    stream.SendNext(current.position);
                    if (m_UseLocal && usesParentOnGrab)
                    {
                        Debug.LogError("It is recommended to NOT use ParentOnGrab for LOCAL Transform serialization. You should disable ParentOnGrab OR disable Local PTransformView for object: " + gameObject.name);
                    }
                }

                if (m_SynchronizeRotation)
                {
                    stream.SendNext(current.rotation);
                }

                if (m_SynchronizeScale)
                {
                    stream.SendNext(current.scale);
                }
            }
            else
            {
                TransformSnapshot incoming = new TransformSnapshot
                {
                    sentServerTime = (double)stream.ReceiveNext(),
                    hasPosition = m_SynchronizePosition,
                    hasRotation = m_SynchronizeRotation,
                    hasScale = m_SynchronizeScale
                };

                if (m_SynchronizePosition)
                {
                    incoming.position = (Vector3)stream.ReceiveNext();
                }

                if (m_SynchronizeRotation)
                {
                    // Normalizing after transport keeps Slerp working on unit quaternions.
                    incoming.rotation = Quaternion.Normalize((Quaternion)stream.ReceiveNext());
                }

                if (m_SynchronizeScale)
                {
                    incoming.scale = (Vector3)stream.ReceiveNext();
                }

                // The whole record is read before this check. Zero, the reset value of the owner's
                // time, NaN and infinity are rejected.
                if (!IsValidSnapshotTime(incoming.sentServerTime))
                {
                    return;
                }

                PushSnapshot(incoming);

                // The first valid snapshot after enable or a reset is applied at once, so the
                // object does not wait at its spawn pose for the delayed timeline.
                if (m_firstTake)
                {
                    ApplySnapshot(incoming);
                    m_firstTake = false;
                }
            }
        }

        private double GetInterpolationRenderTime(double interpolationClockTime)
        {
            int serializationRate = PhotonNetwork.SerializationRate;
            // A rate of zero or less would divide by zero. Render at the clock time with no delay.
            if (serializationRate <= 0)
            {
                return interpolationClockTime;
            }

            // 2 intervals at rate 10 give a 0.2 s delay, so render time = clock − 0.2.
            double delaySeconds = interpolationDelaySnapshotIntervals / serializationRate;
            return interpolationClockTime - delaySeconds;
        }

        private TransformSnapshot CaptureSerializedState(Transform tr)
        {
            TransformSnapshot current = new TransformSnapshot
            {
                hasPosition = m_SynchronizePosition,
                hasRotation = m_SynchronizeRotation,
                hasScale = m_SynchronizeScale
            };

            if (current.hasPosition)
            {
                current.position = m_UseLocal ? tr.localPosition : tr.position;
            }

            if (current.hasRotation)
            {
                current.rotation = m_UseLocal ? tr.localRotation : tr.rotation;
            }

            if (current.hasScale)
            {
                // Scale ignores m_UseLocal because lossyScale is global.
                current.scale = tr.localScale;
            }

            return current;
        }

        private static bool HasSameSerializedState(TransformSnapshot previous, TransformSnapshot current)
        {
            // A change in which channels are synced counts as a change of state.
            if (previous.hasPosition != current.hasPosition ||
                previous.hasRotation != current.hasRotation ||
                previous.hasScale != current.hasScale)
            {
                return false;
            }

            // Equals compares components exactly, unlike the approximate == operator, so any float
            // change counts as movement.
            if (current.hasPosition && !previous.position.Equals(current.position))
            {
                return false;
            }

            if (current.hasRotation && !previous.rotation.Equals(current.rotation))
            {
                return false;
            }

            if (current.hasScale && !previous.scale.Equals(current.scale))
            {
                return false;
            }

            return true;
        }

        private static bool IsValidSnapshotTime(double snapshotTime)
        {
            return snapshotTime > 0.0 && !double.IsNaN(snapshotTime) && !double.IsInfinity(snapshotTime);
        }

        private void HandleInterpolationClockGeneration()
        {
            int generation = PhotonInterpolationClock.Generation;

            // The -1 sentinel makes the first generation seen after enable be adopted without a
            // reset.
            if (interpolationClockGeneration < 0)
            {
                interpolationClockGeneration = generation;
                return;
            }

            if (interpolationClockGeneration == generation)
            {
                return;
            }

            // The local client rejoined or another new owner anchored the
            // shared Photon clock. Old snapshot numbers are meaningless now.
            interpolationClockGeneration = generation;
            // Buffered snapshot times and the owner's stored send time both belong to the old
            // generation.
            ResetSnapshotState();
            ResetSerializedState();
        }

        private void ResetSnapshotState()
        {
            m_firstTake = true;
            snapshotStart = 0;
            snapshotCount = 0;
        }

        private void ResetSerializedState()
        {
            hasLastSerializedState = false;
            lastSerializedSnapshotTime = 0.0;
            lastSerializedState = default;
        }

        private void HandleOwnershipState()
        {
            bool isMine = photonView.IsMine;

            // The first observation only records ownership, so enabling does not count as a
            // transfer.
            if (!ownershipStateKnown)
            {
                ownershipStateKnown = true;
                lastOwnershipWasMine = isMine;
                return;
            }

            if (lastOwnershipWasMine == isMine)
            {
                return;
            }

            lastOwnershipWasMine = isMine;
            // A transfer in either direction clears the buffer and sets m_firstTake, so the next
            // received pose is applied immediately.
            ResetSnapshotState();
            ResetSerializedState();
        }

        private void PushSnapshot(TransformSnapshot snapshot)
        {
            if (snapshotCount > 0)
            {
                TransformSnapshot previous = GetSnapshot(snapshotCount - 1);

                // Timestamps stay strictly increasing. Repeated rest packets carry the same time
                // and are dropped here, so a resting owner adds no entries.
                if (snapshot.sentServerTime <= previous.sentServerTime)
                {
                    // Out-of-order or duplicate snapshot.
                    return;
                }

                // This must run before AppendSnapshot so the bridge lands between the previous and
                // the incoming snapshot in time order.
                TryInsertStationaryGapBridge(previous, snapshot);
            }

            AppendSnapshot(snapshot);
        }

        private void TryInsertStationaryGapBridge(TransformSnapshot previousSnapshot, TransformSnapshot incomingSnapshot)
        {
            int serializationRate = PhotonNetwork.SerializationRate;
            if (serializationRate <= 0)
            {
                return;
            }

            double expectedPacketSeconds = 1.0 / serializationRate;
            double actualPacketSeconds = incomingSnapshot.sentServerTime - previousSnapshot.sentServerTime;
            // At rate 10: 0.1 s × 5 = 0.5 s threshold. At rate 30: 0.033 s × 5 ≈ 0.167 s, so the
            // 0.25 s floor applies.
            double restGapThresholdSeconds = System.Math.Max(expectedPacketSeconds * RestGapDetectionIntervals, RestGapMinimumSeconds);

            if (actualPacketSeconds <= restGapThresholdSeconds)
            {
                return;
            }

            // Photon only sends changed transform data on unreliable sends.  If
            // the sender was resting long enough to trigger the normal long
            // snapshot delay and then starts moving again, the previously rendered
            // remote pose is still the last thing Photon told us.  Backdate that
            // exact pose to one Photon packet interval before the moving pose.
            //
            // A tiny two-pose timeline keeps the resting object glued exactly to
            // the last received stationary pose until the first movement sample,
            // while avoiding the old delayed wake-up where the object could hold
            // still and then suddenly snap backward when the clock entered the
            // second buffered transition.
            double stationaryPoseTime = incomingSnapshot.sentServerTime - expectedPacketSeconds;
            // Keeps the bridge strictly later than the previous snapshot, so buffer times stay
            // increasing.
            if (stationaryPoseTime <= previousSnapshot.sentServerTime)
            {
                return;
            }

            // Previous 10.0, incoming 11.0, rate 10: the copy of the rest pose is stamped 10.9, so
            // the motion blends only over the last 0.1 s.
            TransformSnapshot stationaryBridge = previousSnapshot;
            stationaryBridge.sentServerTime = stationaryPoseTime;
            AppendSnapshot(stationaryBridge);
        }

        private void AppendSnapshot(TransformSnapshot snapshot)
        {
            int insertIndex;
            if (snapshotCount < SnapshotBufferCapacity)
            {
                // Start 30, count 5: the next slot is (30 + 5) % 32 = 3.
                insertIndex = (snapshotStart + snapshotCount) % SnapshotBufferCapacity;
                snapshotCount++;
            }
            else
            {
                // Ring buffer: when full, drop the oldest snapshot.
                insertIndex = snapshotStart;
                // When full, the oldest slot is overwritten and the start moves one place, so
                // count stays 32.
                snapshotStart = (snapshotStart + 1) % SnapshotBufferCapacity;
            }

            snapshotBuffer[insertIndex] = snapshot;
        }

        private TransformSnapshot GetSnapshot(int logicalIndex)
        {
            // Logical index 0 is the oldest buffered snapshot.
            int index = (snapshotStart + logicalIndex) % SnapshotBufferCapacity;
            return snapshotBuffer[index];
        }

        private bool TrySampleSnapshot(double renderTime, out TransformSnapshot sampled)
        {
            sampled = default;

            if (snapshotCount <= 0)
            {
                return false;
            }

            // Keep the last pre-roll snapshot. This preserves a pose from
            // before spawn/enable until the local client reaches its intended
            // two-interval render timeline, avoiding a first-frame origin pop.
            while (snapshotCount > 1)
            {
                TransformSnapshot second = GetSnapshot(1);
                if (renderTime <= second.sentServerTime)
                {
                    break;
                }

                snapshotStart = (snapshotStart + 1) % SnapshotBufferCapacity;
                snapshotCount--;
            }

            TransformSnapshot first = GetSnapshot(0);

            // There is not yet a later snapshot to interpolate toward.  Hold the
            // remote object at the first received pose rather than extrapolating.
            if (snapshotCount == 1 || renderTime <= first.sentServerTime)
            {
                sampled = first;
                return true;
            }

            TransformSnapshot second2 = GetSnapshot(1);

            // Once the render time reaches/passes the second snapshot, that post
            // is the best faithful sample. We do not predict past the end of the
            // buffer because that can overshoot when an object stops suddenly.
            if (renderTime >= second2.sentServerTime)
            {
                sampled = second2;
                return true;
            }

            double segmentDuration = second2.sentServerTime - first.sentServerTime;
            // Avoids dividing by a near-zero span between nearly equal timestamps.
            if (segmentDuration <= 0.000001)
            {
                sampled = second2;
                return true;
            }

            // First 10.0, second 10.1, render 10.04: t = 0.4.
            float t = Mathf.Clamp01((float)((renderTime - first.sentServerTime) / segmentDuration));
            sampled = InterpolateSnapshot(first, second2, t);
            // The blended sample is stamped with the render time it was taken at.
            sampled.sentServerTime = renderTime;
            return true;
        }

        private static TransformSnapshot InterpolateSnapshot(TransformSnapshot from, TransformSnapshot to, float t)
        {
            // Starting from `to` keeps its flags and values for any channel that only one side
            // carries.
            TransformSnapshot result = to;

            if (from.hasPosition && to.hasPosition)
            {
                result.hasPosition = true;
                result.position = Vector3.LerpUnclamped(from.position, to.position, t);
            }

            if (from.hasRotation && to.hasRotation)
            {
                result.hasRotation = true;
                result.rotation = Quaternion.Slerp(from.rotation, to.rotation, t);
            }

            if (from.hasScale && to.hasScale)
            {
                result.hasScale = true;
                result.scale = Vector3.LerpUnclamped(from.scale, to.scale, t);
            }

            return result;
        }

        private void ApplySnapshot(TransformSnapshot snapshot)
        {
            Transform tr = transform;

            if (snapshot.hasPosition)
            {
                if (m_UseLocal)
                {
                    tr.localPosition = snapshot.position;
                }
                else
                {
                    tr.position = snapshot.position;
                }
            }

            if (snapshot.hasRotation)
            {
                if (m_UseLocal)
                {
                    tr.localRotation = snapshot.rotation;
                }
                else
                {
                    tr.rotation = snapshot.rotation;
                }
            }

            if (snapshot.hasScale)
            {
                // Scale ignores m_UseLocal, matching the original component.
                tr.localScale = snapshot.scale;
            }
        }
    }
}
