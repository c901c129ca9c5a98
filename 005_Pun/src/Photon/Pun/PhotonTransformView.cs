/*
 * Synchronizes a transform over a PhotonView using buffered snapshot interpolation. On the owner,
 * OnPhotonSerializeView captures position, rotation and scale and writes them with a timestamp
 * from PhotonInterpolationClock. On other clients, received snapshots go into a fixed ring buffer,
 * oldest first. Update then samples that buffer at a render time a few serialization intervals
 * behind the clock and applies the result. A change in clock generation or in ownership clears
 * both the buffer and the last-sent state, so data from before the change is never mixed with
 * newer data.
 */
using UnityEngine;


namespace Photon.Pun
{
    [AddComponentMenu("Photon Networking/Photon Transform View")]
    [HelpURL("https://doc.photonengine.com/en-us/pun/v2/gameplay/synchronization-and-state")]
    public class PhotonTransformView : MonoBehaviourPun, IPunObservable
    {
        /// <summary>
        /// With RestGapMinimumSeconds, this sets how long a gap between received timestamps must be
        /// before TryInsertStationaryGapBridge treats it as a rest rather than normal spacing.
        /// </summary>
        private const double RestGapDetectionIntervals = 5.0;
        private const double RestGapMinimumSeconds = 0.25;
        /// <summary>
        /// Fixed size of the ring buffer. When it is full, AppendSnapshot overwrites the oldest
        /// entry.
        /// </summary>
        private const int SnapshotBufferCapacity = 32;

        [Header("Snapshot Interpolation")]
        [Tooltip("How many Photon serialization intervals in the past this remote object is rendered. Keep this value identical to NetworkPlayerTransformSynchronizer and PhotonTransformViewModified so all remote transforms share the same render timeline.")]
        [SerializeField]
        [Min(1)]
        private float interpolationDelaySnapshotIntervals = 2f;
        private readonly TransformSnapshot[] snapshotBuffer = new TransformSnapshot[SnapshotBufferCapacity];
        /// <summary>
        /// snapshotStart is the physical index of the oldest buffered snapshot, and snapshotCount
        /// is how many entries are valid. Logical index i lives at (snapshotStart + i) % capacity.
        /// </summary>
        private int snapshotStart;
        private int snapshotCount;
        /// <summary>
        /// -1 means no generation is recorded yet. The next HandleInterpolationClockGeneration call
        /// adopts the current generation without resetting anything.
        /// </summary>
        private int interpolationClockGeneration = -1;
        private bool hasLastSerializedState;
        /// <summary>
        /// The timestamp last written. It is reused while an UnreliableOnChange view stays
        /// unchanged.
        /// </summary>
        private double lastSerializedSnapshotTime;
        private TransformSnapshot lastSerializedState;
        private bool ownershipStateKnown;
        private bool lastOwnershipWasMine;
        public bool m_SynchronizeScale;
        [Tooltip("Indicates if localPosition and localRotation should be used. Scale ignores this setting, and always uses localScale to avoid issues with lossyScale.")]
        public bool m_UseLocal;
        public bool m_SynchronizePosition = true;
        public bool m_SynchronizeRotation = true;
        /// <summary>
        /// Set by ResetSnapshotState. The first snapshot received after a reset is applied straight
        /// away in OnPhotonSerializeView.
        /// </summary>
        private bool m_firstTake;
        /// <summary>
        /// One sample of the transform. Each has-flag tells whether its field was captured or
        /// received, and only flagged fields are interpolated or applied.
        /// </summary>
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

        private void Reset()
        {
            // Related to PhotonView Component settings
            this.m_UseLocal = true;
        }

        /// <summary>
        /// Clears all buffers on enable. Setting the generation to -1 makes the next clock check
        /// only record the generation, not reset again.
        /// </summary>
        void OnEnable()
        {
            this.ResetSnapshotState();
            this.interpolationClockGeneration = -1;
            this.ResetSerializedState();
            this.ownershipStateKnown = false;
        }

        public void Update()
        {
            double currentTime = PhotonInterpolationClock.Time;
            // Runs before sampling so that a clock generation change or an ownership change
            // empties the buffer before it can be read.
            this.HandleInterpolationClockGeneration();
            this.HandleOwnershipState();

            // Keep local motion responsive. This component only buffers and interpolates remote puppet transforms.
            if (this.photonView.IsMine || !PhotonInterpolationClock.IsReady)
            {
                return;
            }

            double renderTime = this.GetInterpolationRenderTime(currentTime);
            TransformSnapshot sampledSnapshot;
            // TrySampleSnapshot returns false only when the buffer is empty. In that case the
            // transform is left unchanged.
            if (this.TrySampleSnapshot(renderTime, out sampledSnapshot))
            {
                this.ApplySnapshot(sampledSnapshot);
            }
        }

        /// <summary>
        /// Serializes this PhotonView's transform, or sets the transform according to the serialized values.
        /// </summary>
        /// <remarks>
        /// This method will be called automatically if this component is assigned to a PhotonView's <i>Observed Components</i> list
        /// and that PhotonView has a <i>Synchronization</i> setting of either <i>UnreliableOnChange</i> or <i>ReliableDeltaCompressed</i>.
        /// Note that the <i>ViewSynchronization</i> also contributes to whether this method is called and that updates do not have to be sent every frame.
        ///
        /// Unity will call this method automatically when it is time to send an update.
        ///
        /// This method will also be called when a PhotonView's ownership is transferred to a new client.
        /// When this happens, it's possible that the serialization reverses; that the component owned by the new client will read and the component
        /// owned by the prior owner will write.
        /// </remarks>
        /// <param name="stream">Read and write target.</param>
        /// <param name="info">Metadata about this update.</param>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            double Time = PhotonInterpolationClock.Time;
            this.HandleInterpolationClockGeneration();
            this.HandleOwnershipState();

            if (stream.IsWriting)
            {
                // Nothing is written while the clock is not ready, so the receiver gets no values
                // to read for this update.
                if (!PhotonInterpolationClock.IsReady)
                {
                    return;
                }

                TransformSnapshot currentState = this.CaptureSerializedState(transform);
                // The first capture always counts as changed, because there is no earlier state to
                // compare against.
                bool stateChanged = !this.hasLastSerializedState || !HasSameSerializedState(this.lastSerializedState, currentState);
                bool ownerRefreshHeartbeat = this.photonView.Synchronization == ViewSynchronization.UnreliableOnChange;
                // The timestamp advances unless the view is UnreliableOnChange and the state is
                // unchanged. In that case the old timestamp is resent, and the receiver's
                // PushSnapshot drops it as not newer. A stationary object therefore leaves a gap
                // in received times, which TryInsertStationaryGapBridge handles.
                if (!this.hasLastSerializedState || stateChanged || !ownerRefreshHeartbeat)
                {
                    this.lastSerializedSnapshotTime = Time;
                }

                this.lastSerializedState = currentState;
                this.hasLastSerializedState = true;

                stream.SendNext(this.lastSerializedSnapshotTime);

                // Only the enabled parts are written, in the order position, rotation, scale. The
                // reader uses its own flags to decide what to read, so both sides need the same
                // flag settings.
                if (this.m_SynchronizePosition)
                {
                    stream.SendNext(currentState.position);
                }

                if (this.m_SynchronizeRotation)
                {
                    stream.SendNext(currentState.rotation);
                }

                if (this.m_SynchronizeScale)
                {
                    stream.SendNext(currentState.scale);
                }
            }
            else
            {
                // Every value is read before the time check below. This consumes the stream in the
                // same order it was written, even when the snapshot is then discarded.
                TransformSnapshot newSnapshot = new TransformSnapshot
                {
                    sentServerTime = (double)stream.ReceiveNext(),
                    hasPosition = this.m_SynchronizePosition,
                    hasRotation = this.m_SynchronizeRotation,
                    hasScale = this.m_SynchronizeScale
                };

                if (this.m_SynchronizePosition)
                {
                    newSnapshot.position = (Vector3)stream.ReceiveNext();
                }

                if (this.m_SynchronizeRotation)
                {
                    // Normalized on receipt so that Slerp and the transform always get a unit
                    // quaternion.
                    newSnapshot.rotation = Quaternion.Normalize((Quaternion)stream.ReceiveNext());
                }

                if (this.m_SynchronizeScale)
                {
                    newSnapshot.scale = (Vector3)stream.ReceiveNext();
                }

                // Rejects zero, negative, NaN and infinite timestamps. A zero time is what the
                // owner's reset state would carry.
                if (!IsValidSnapshotTime(newSnapshot.sentServerTime))
                {
                    return;
                }

                this.PushSnapshot(newSnapshot);

                if (this.m_firstTake)
                {
                    this.ApplySnapshot(newSnapshot);
                    this.m_firstTake = false;
                }
            }
        }

        private double GetInterpolationRenderTime(double interpolationClockTime)
        {
            int serializationRate = PhotonNetwork.SerializationRate;
            // A non-positive rate would divide by zero, so the clock time is used with no delay.
            if (serializationRate <= 0)
            {
                return interpolationClockTime;
            }

            double interpolationDelaySeconds = this.interpolationDelaySnapshotIntervals / serializationRate;
            return interpolationClockTime - interpolationDelaySeconds;
        }

        private TransformSnapshot CaptureSerializedState(Transform tr)
        {
            TransformSnapshot snapshot = new TransformSnapshot
            {
                hasPosition = this.m_SynchronizePosition,
                hasRotation = this.m_SynchronizeRotation,
                hasScale = this.m_SynchronizeScale
            };

            if (snapshot.hasPosition)
            {
                // Scale below always uses localScale, whatever m_UseLocal is set to.
                snapshot.position = this.m_UseLocal ? tr.localPosition : tr.position;
            }

            if (snapshot.hasRotation)
            {
                snapshot.rotation = this.m_UseLocal ? tr.localRotation : tr.rotation;
            }

            if (snapshot.hasScale)
            {
                snapshot.scale = tr.localScale;
            }

            return snapshot;
        }

        /// <summary>
        /// Returns true only when the same parts are present and each present part matches exactly
        /// by Equals, so any tiny movement counts as a change.
        /// </summary>
        private static bool HasSameSerializedState(TransformSnapshot previous, TransformSnapshot current)
        {
            if (previous.hasPosition != current.hasPosition ||
                previous.hasRotation != current.hasRotation ||
                previous.hasScale != current.hasScale)
            {
                return false;
            }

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

        /// <summary>
        /// On the first call it records the generation. After that, any difference from the
        /// recorded generation resets both the receive buffer and the send state.
        /// </summary>
        private void HandleInterpolationClockGeneration()
        {
            int currentGeneration = PhotonInterpolationClock.Generation;
            if (this.interpolationClockGeneration < 0)
            {
                this.interpolationClockGeneration = currentGeneration;
                return;
            }

            if (this.interpolationClockGeneration == currentGeneration)
            {
                return;
            }

            this.interpolationClockGeneration = currentGeneration;
            this.ResetSnapshotState();
            this.ResetSerializedState();
        }

        private void ResetSnapshotState()
        {
            this.m_firstTake = true;
            this.snapshotStart = 0;
            this.snapshotCount = 0;
        }

        private void ResetSerializedState()
        {
            this.hasLastSerializedState = false;
            this.lastSerializedSnapshotTime = 0.0;
            this.lastSerializedState = default;
        }

        /// <summary>
        /// Same pattern as the generation check. When IsMine flips, say when ownership moves to or
        /// from this client, stale snapshots and the last-sent timestamp are discarded.
        /// </summary>
        private void HandleOwnershipState()
        {
            bool isMine = this.photonView.IsMine;
            if (!this.ownershipStateKnown)
            {
                this.ownershipStateKnown = true;
                this.lastOwnershipWasMine = isMine;
                return;
            }

            if (this.lastOwnershipWasMine == isMine)
            {
                return;
            }

            this.lastOwnershipWasMine = isMine;
            this.ResetSnapshotState();
            this.ResetSerializedState();
        }

        private void PushSnapshot(TransformSnapshot snapshot)
        {
            // Snapshots must arrive in strictly increasing time. An equal or older timestamp, such
            // as an unchanged resend, is ignored.
            if (this.snapshotCount > 0)
            {
                TransformSnapshot previousSnapshot = this.GetSnapshot(this.snapshotCount - 1);
                if (snapshot.sentServerTime <= previousSnapshot.sentServerTime)
                {
                    return;
                }

                this.TryInsertStationaryGapBridge(previousSnapshot, snapshot);
            }

            this.AppendSnapshot(snapshot);
        }

        private void TryInsertStationaryGapBridge(TransformSnapshot previousSnapshot, TransformSnapshot incomingSnapshot)
        {
            int serializationRate = PhotonNetwork.SerializationRate;
            if (serializationRate <= 0)
            {
                return;
            }

            // Example: at rate 10 the interval is 0.1 s, so minimumGap = max(0.5, 0.25) = 0.5 s.
            // At rate 40, max(0.125, 0.25) = 0.25 s.
            double interval = 1.0 / serializationRate;
            double observedGap = incomingSnapshot.sentServerTime - previousSnapshot.sentServerTime;
            double minimumGap = System.Math.Max(interval * RestGapDetectionIntervals, RestGapMinimumSeconds);
            if (observedGap <= minimumGap)
            {
                return;
            }

            // A rest-like gap is discretely missing data, not stale repeated data. Insert the previous
            // transform immediately before the incoming snapshot so interpolation follows the old value
            // until the resumed snapshot arrives, then moves smoothly to it. Never interpolate through
            // the absent transforms or copy the incoming value into the gap.
            double bridgeTime = incomingSnapshot.sentServerTime - interval;
            // If the gap is shorter than one interval, the bridge would not fall after the
            // previous snapshot, so none is added.
            if (bridgeTime <= previousSnapshot.sentServerTime)
            {
                return;
            }

            TransformSnapshot bridgeSnapshot = previousSnapshot;
            bridgeSnapshot.sentServerTime = bridgeTime;
            this.AppendSnapshot(bridgeSnapshot);
        }

        private void AppendSnapshot(TransformSnapshot snapshot)
        {
            int writeIndex;
            // When there is room, the new entry goes just past the last valid one. When the buffer
            // is full, it replaces the oldest and the start advances, so the count stays at
            // capacity.
            if (this.snapshotCount < SnapshotBufferCapacity)
            {
                writeIndex = (this.snapshotStart + this.snapshotCount) % SnapshotBufferCapacity;
                this.snapshotCount++;
            }
            else
            {
                writeIndex = this.snapshotStart;
                this.snapshotStart = (this.snapshotStart + 1) % SnapshotBufferCapacity;
            }

            this.snapshotBuffer[writeIndex] = snapshot;
        }

        /// <summary>
        /// Does not check logicalIndex against snapshotCount. Callers only pass indices below the
        /// current count.
        /// </summary>
        private TransformSnapshot GetSnapshot(int logicalIndex)
        {
            int bufferIndex = (this.snapshotStart + logicalIndex) % SnapshotBufferCapacity;
            return this.snapshotBuffer[bufferIndex];
        }

        private bool TrySampleSnapshot(double renderTime, out TransformSnapshot sampled)
        {
            sampled = default;
            if (this.snapshotCount <= 0)
            {
                return false;
            }

            // Drops leading snapshots while the second one is already at or behind renderTime.
            // Afterwards, either one snapshot remains or snapshot 1's time is at least renderTime.
            while (this.snapshotCount > 1)
            {
                TransformSnapshot secondSnapshot = this.GetSnapshot(1);
                if (renderTime <= secondSnapshot.sentServerTime)
                {
                    break;
                }

                this.snapshotStart = (this.snapshotStart + 1) % SnapshotBufferCapacity;
                this.snapshotCount--;
            }

            TransformSnapshot fromSnapshot = this.GetSnapshot(0);
            // If the render time is before the oldest snapshot, or only one snapshot is left, the
            // oldest is held as it is. There is no extrapolation in either direction.
            if (this.snapshotCount == 1 || renderTime <= fromSnapshot.sentServerTime)
            {
                sampled = fromSnapshot;
                return true;
            }

            TransformSnapshot toSnapshot = this.GetSnapshot(1);
            if (renderTime >= toSnapshot.sentServerTime)
            {
                sampled = toSnapshot;
                return true;
            }

            double span = toSnapshot.sentServerTime - fromSnapshot.sentServerTime;
            // Guards against dividing by a near-zero span, which could come from timestamps only
            // microseconds apart.
            if (span <= 0.000001)
            {
                sampled = toSnapshot;
                return true;
            }

            // Example: from at 1.0, to at 1.1, render at 1.04 gives t = 0.04 / 0.1 = 0.4.
            float interpolationAmount = Mathf.Clamp01((float)((renderTime - fromSnapshot.sentServerTime) / span));
            sampled = InterpolateSnapshot(fromSnapshot, toSnapshot, interpolationAmount);
            sampled.sentServerTime = renderTime;
            return true;
        }

        private static TransformSnapshot InterpolateSnapshot(TransformSnapshot from, TransformSnapshot to, float t)
        {
            // Starts from the later snapshot, so a part present in only one side keeps the later
            // snapshot's value or flag. t is already clamped to 0..1, so the unclamped lerps stay
            // in range.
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
            Transform tr = this.transform;
            // Only flagged parts are written. m_UseLocal picks local or world space for position
            // and rotation, and scale is always set as localScale.
            if (snapshot.hasPosition)
            {
                if (this.m_UseLocal)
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
                if (this.m_UseLocal)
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
                tr.localScale = snapshot.scale;
            }
        }
    }
}
