/*
 * Tracks which spawnables overlap this node's trigger collider and reports those that pass an
 * optional template filter through enter and exit flows, last-entered and last-exited outputs and
 * a count. Every overlapping spawnable is kept in a tracked map keyed by instance ID. The subset
 * that passes the filter forms the filtered set, which drives the flows and the count. Until the
 * filter socket is registered and resolved the mode stays pending, enters are queued in arrival
 * order and nothing is reported. A start-up coroutine or a wiring change settles the filter once
 * and fires the queued enters that match; later wiring changes recompute the filtered set.
 */
using System.Collections.Generic;
using System.Collections;
using CreatorSpace;
using UnityEngine;
using Pelvotia;

namespace Pelvotia
{
    /// <summary>
    /// Trigger callbacks come from the collider on this object, which the attribute guarantees
    /// exists.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class SpawnableTriggerNode : AbstractNode
    {
        public SpawnableInputSocket filter;
        public FlowOutputSocket onTriggerEnter;
        public FlowOutputSocket onTriggerExit;
        public SpawnableOutputSocket lastEntered;
        public SpawnableOutputSocket lastExited;
        public NumberOutputSocket spawnableCount;

        /// <summary>
        /// ColliderCount holds how many of a spawnable's colliders currently overlap, so a
        /// spawnable with several colliders enters and exits once.
        /// </summary>
        private sealed class TrackedSpawnable
        {
            public SelectionBubble Bubble;
            public int ColliderCount;
        }

        /// <summary>
        /// Pending rejects everything, AllowAll passes every spawnable, and RestrictToTemplate
        /// passes only those whose template ID matches the filter input.
        /// </summary>
        private enum FilterEvalMode
        {
            Pending,
            AllowAll,
            RestrictToTemplate,
        }

        /// <summary>
        /// Every overlapping spawnable, filtered or not, keyed by the bubble's instance ID.
        /// </summary>
        private readonly Dictionary<int, TrackedSpawnable> _tracked = new Dictionary<int, TrackedSpawnable>();
        /// <summary>
        /// Keys of tracked spawnables that pass the filter; its size is the count output, and only
        /// its members produce exit flows.
        /// </summary>
        private readonly HashSet<int> _filtered = new HashSet<int>();
        /// <summary>
        /// Reused buffer for keys to drop in Update, since the map cannot be changed while it is
        /// enumerated.
        /// </summary>
        private readonly List<int> _cleanupKeys = new List<int>();

        /// <summary>
        /// Enters seen while the filter was pending, in arrival order; the set guards the list
        /// against duplicates and lets exits cancel a queued enter.
        /// </summary>
        private readonly List<int> _pendingEnterOrder = new List<int>();
        private readonly HashSet<int> _pendingEnterSet = new HashSet<int>();

        /// <summary>
        /// The socket whose connect and disconnect events are currently handled, so repeated
        /// subscribe calls do not add the handlers twice.
        /// </summary>
        private SpawnableInputSocket _filterSubscription;
        private string _filterCombinedId;
        /// <summary>
        /// This flag and _filterTopologyHasSettled are set together, once, when the filter first
        /// leaves pending.
        /// </summary>
        private bool _allowFilterTransitionFlows;
        private bool _filterTopologyHasSettled;
        private FilterEvalMode _filterMode = FilterEvalMode.Pending;

        private void OnEnable()
        {
            SubscribeFilterSocket();
        }

        private void OnDisable()
        {
            UnsubscribeFilterSocket();
        }

        protected override void Start()
        {
            base.Start();
            SubscribeFilterSocket();
            StartCoroutine(CoSettleFilterWhenReady());
        }

        /// <summary>
        /// Waits up to 600 frames for the filter socket to get a view ID, then tries to settle for
        /// up to 64 frames, with a final attempt after that; with no filter socket both loops end
        /// at once and AllowAll settles immediately.
        /// </summary>
        private IEnumerator CoSettleFilterWhenReady()
        {
            const int maxWaitRegister = 600;
            const int maxSettlePasses = 64;

            var waitRegister = 0;
            while (filter && !filter.GetSocketViewId(out _) && waitRegister < maxWaitRegister)
            {
                waitRegister++;
                yield return null;
            }

            for (var i = 0; i < maxSettlePasses && !_filterTopologyHasSettled; i++)
            {
                RefreshFilterStateFromSocket();
                TryCompleteInitialFilterSettlement();
                if (_filterTopologyHasSettled)
                    yield break;
                yield return null;
            }

            // Last try after the pass limit; if the filter is still pending, a later wiring change
            // can still settle it.
            RefreshFilterStateFromSocket();
            TryCompleteInitialFilterSettlement();
        }

        /// <summary>
        /// Runs before any overlap is tracked, so this only sets the initial mode and writes a
        /// count of 0.
        /// </summary>
        private void Awake()
        {
            RefreshFilterStateFromSocket();
            RebuildFilteredSetSilent();
            UpdateCountSocket();
        }

        /// <summary>
        /// Settles at most once and only after the mode has left pending; the queued enters are
        /// then replayed.
        /// </summary>
        private void TryCompleteInitialFilterSettlement()
        {
            if (_filterTopologyHasSettled || _filterMode == FilterEvalMode.Pending)
                return;

            _filterTopologyHasSettled = true;
            _allowFilterTransitionFlows = true;
            ApplyPendingAndRebuildFilteredOnSettlement();
        }

        /// <summary>
        /// Compared by reference, so calling this from both OnEnable and Start subscribes only
        /// once.
        /// </summary>
        private void SubscribeFilterSocket()
        {
            if (filter == _filterSubscription)
                return;

            UnsubscribeFilterSocket();
            if (!filter)
                return;

            filter.SocketConnected += OnFilterSocketTopologyChanged;
            filter.SocketDisconnected += OnFilterSocketTopologyChanged;
            _filterSubscription = filter;
        }

        private void UnsubscribeFilterSocket()
        {
            if (!_filterSubscription)
                return;

            _filterSubscription.SocketConnected -= OnFilterSocketTopologyChanged;
            _filterSubscription.SocketDisconnected -= OnFilterSocketTopologyChanged;
            _filterSubscription = null;
        }

        /// <summary>
        /// Before settlement, a change may settle the filter; otherwise the filtered set is rebuilt
        /// without flows, which empties it while the mode is pending.
        /// </summary>
        private void OnFilterSocketTopologyChanged()
        {
            RefreshFilterStateFromSocket();

            if (!_filterTopologyHasSettled)
            {
                TryCompleteInitialFilterSettlement();
                if (!_filterTopologyHasSettled)
                    RebuildFilteredSetSilent();
                return;
            }

            // After settlement, newly matching spawnables fire enter flows.
            if (_allowFilterTransitionFlows)
                ApplyFilterChangeWithEnterFlows();
            else
                RebuildFilteredSetSilent();
        }

        /// <summary>
        /// Recomputes the mode from scratch. No filter socket allows all, an unregistered socket
        /// stays pending, and an unwired socket allows all. A wired socket restricts to the
        /// template of its value, but if that value is empty or lacks Info the mode stays pending
        /// and blocks every spawnable.
        /// </summary>
        private void RefreshFilterStateFromSocket()
        {
            _filterMode = FilterEvalMode.Pending;
            _filterCombinedId = null;

            if (!filter)
            {
                _filterMode = FilterEvalMode.AllowAll;
                return;
            }

            if (!filter.GetSocketViewId(out _))
                return;

            if ((filter ? ((ISocket)filter).GetWireCount() : 0) == 0)
            {
                _filterMode = FilterEvalMode.AllowAll;
                return;
            }

            var bubble = filter.GetSocketValue();
            if (bubble && bubble.Info != null)
            {
                _filterMode = FilterEvalMode.RestrictToTemplate;
                _filterCombinedId = bubble.Info.CombinedID;
            }
        }

        /// <summary>
        /// Used for both live events and rebuilds, so a pending mode hides everything from the
        /// count.
        /// </summary>
        private bool BubblePassesFilter(SelectionBubble bubble)
        {
            switch (_filterMode)
            {
                case FilterEvalMode.Pending:
                    return false;
                case FilterEvalMode.AllowAll:
                    return true;
                case FilterEvalMode.RestrictToTemplate:
                    return bubble && bubble.Info != null && string.Equals(bubble.Info.CombinedID, _filterCombinedId);
                default:
                    return false;
            }
        }

        private HashSet<int> ComputeFilteredKeys()
        {
            var result = new HashSet<int>();
            foreach (var pair in _tracked)
            {
                var bubble = pair.Value?.Bubble;
                // The null test catches a missing entry and the implicit bool test a destroyed
                // bubble.
                if (bubble != null && bubble && BubblePassesFilter(bubble))
                    result.Add(pair.Key);
            }
            return result;
        }

        private void RebuildFilteredSetSilent()
        {
            RefreshFilterStateFromSocket();
            _filtered.Clear();
            foreach (var key in ComputeFilteredKeys())
                _filtered.Add(key);
            SanitizeLastOutputsForFilter();
            UpdateCountSocket();
        }

        /// <summary>
        /// Fires an enter flow for each key that passes now but was not in the old set; keys that
        /// no longer pass are dropped from the set without an exit flow.
        /// </summary>
        private void ApplyFilterChangeWithEnterFlows()
        {
            RefreshFilterStateFromSocket();
            var desired = ComputeFilteredKeys();
            var oldSet = new HashSet<int>(_filtered);

            foreach (var key in desired)
            {
                if (oldSet.Contains(key)) continue;
                if (!_tracked.TryGetValue(key, out var t)) continue;
                var b = t?.Bubble;
                if (b is null) continue;
                lastEntered.SetSocketValue(b);
                onTriggerEnter.Flow();
            }

            _filtered.Clear();
            foreach (var key in desired)
                _filtered.Add(key);

            SanitizeLastOutputsForFilter();
            UpdateCountSocket();
        }

        /// <summary>
        /// Clears last-entered or last-exited when it no longer matches the template of a
        /// restricting filter; other modes leave both outputs as they are.
        /// </summary>
        private void SanitizeLastOutputsForFilter()
        {
            if (_filterMode != FilterEvalMode.RestrictToTemplate)
                return;

            if (lastEntered && !OutputMatchesFilter(lastEntered.GetSocketValue()))
                lastEntered.SetSocketValue(null);

            if (lastExited && !OutputMatchesFilter(lastExited.GetSocketValue()))
                lastExited.SetSocketValue(null);
        }

        // A null value is treated as a mismatch.
        private bool OutputMatchesFilter(SelectionBubble bubble) =>
            bubble && bubble.Info != null && string.Equals(bubble.Info.CombinedID, _filterCombinedId);

        /// <summary>
        /// Polls the tracked map for spawnables whose bubble was destroyed while inside, and
        /// removes them in a second pass.
        /// </summary>
        private void Update()
        {
            if (_tracked.Count == 0)
                return;

            _cleanupKeys.Clear();
            foreach (var pair in _tracked)
            {
                var tracked = pair.Value;
                if (tracked == null || !tracked.Bubble)
                    _cleanupKeys.Add(pair.Key);
            }

            if (_cleanupKeys.Count == 0)
                return;

            foreach (var key in _cleanupKeys)
            {
                if (!_tracked.TryGetValue(key, out var tracked))
                    continue;

                _tracked.Remove(key);
                tracked.ColliderCount = 0;

                if (_filtered.Remove(key))
                {
                    // The bubble is destroyed at this point, so last-exited is set to null rather
                    // than to the dead object.
                    lastExited.SetSocketValue(tracked.Bubble ? tracked.Bubble : null);
                    onTriggerExit.Flow();
                }

                // Also drops any queued enter for the removed spawnable.
                _pendingEnterSet.Remove(key);
            }

            SanitizeLastOutputsForFilter();
            UpdateCountSocket();
        }

        /// <summary>
        /// Colliders are mapped to their spawnable through the root transform in the bubble
        /// registry; the bubble's own selection collider and this node's own bubble are ignored.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            var entry = SelectionBubble.Registry[other.transform.root];
            if (entry == null) return;
            if (other == entry.Bubble.BubbleCollider) return;
            if (entry.Bubble == Peer.GetBubble()) return;

            var bubble = entry.Bubble;
            var instanceId = bubble.GetInstanceID();

            // A further collider of an already tracked spawnable only raises its count; no new
            // enter fires.
            if (_tracked.TryGetValue(instanceId, out var existing))
            {
                existing.ColliderCount++;
                return;
            }

            _tracked[instanceId] = new TrackedSpawnable
            {
                Bubble = bubble,
                ColliderCount = 1,
            };

            // Defer enter until filter has validly settled (avoids empty filter wipe).
            if (_filterMode == FilterEvalMode.Pending)
            {
                // The set deduplicates the queue; the count output is written but does not change,
                // since pending entries are not in the filtered set.
                if (_pendingEnterSet.Add(instanceId))
                    _pendingEnterOrder.Add(instanceId);
                UpdateCountSocket();
                return;
            }

            // A spawnable that fails the filter stays tracked, so a later filter change can still
            // admit it with an enter flow.
            if (BubblePassesFilter(bubble))
            {
                _filtered.Add(instanceId);
                lastEntered.SetSocketValue(bubble);
                onTriggerEnter.Flow();
            }

            SanitizeLastOutputsForFilter();
            UpdateCountSocket();
        }

        /// <summary>
        /// Mirrors OnTriggerEnter: the spawnable leaves only when its last overlapping collider
        /// exits.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            var entry = SelectionBubble.Registry[other.transform.root];
            if (entry == null) return;
            if (other == entry.Bubble.BubbleCollider) return;
            if (entry.Bubble == Peer.GetBubble()) return;

            var bubble = entry.Bubble;
            var instanceId = bubble.GetInstanceID();
            if (!_tracked.TryGetValue(instanceId, out var tracked))
                return;

            tracked.ColliderCount--;
            if (tracked.ColliderCount > 0)
                return;

            _tracked.Remove(instanceId);
            _pendingEnterSet.Remove(instanceId);

            // While pending, leaving cancels any queued enter and reports no exit.
            if (_filterMode == FilterEvalMode.Pending)
            {
                UpdateCountSocket();
                return;
            }

            // Only spawnables that were reported as entered fire an exit flow.
            if (_filtered.Remove(instanceId))
            {
                lastExited.SetSocketValue(bubble);
                onTriggerExit.Flow();
            }

            SanitizeLastOutputsForFilter();
            UpdateCountSocket();
        }

        /// <summary>
        /// Skips the write when the count socket is not assigned.
        /// </summary>
        private void UpdateCountSocket()
        {
            if (!spawnableCount) return;
            spawnableCount.SetSocketValue(_filtered.Count);
        }

        // After settlement: decide filtered vs pending; fire enter flows for pending matches.
        private void ApplyPendingAndRebuildFilteredOnSettlement()
        {
            // Example: queued arrivals 7, 3, 9 with only 3 and 9 matching fire enter for 3 and
            // then 9, leaving 9 as last-entered.
            if (_filterMode == FilterEvalMode.Pending)
                return;

            var desired = ComputeFilteredKeys();
            _filtered.Clear();

            foreach (var key in _pendingEnterOrder)
            {
                if (!desired.Contains(key)) continue;
                if (!_tracked.TryGetValue(key, out var tt)) continue;
                var b = tt?.Bubble;
                if (b is null) continue;
                if (!_filtered.Add(key)) continue;
                lastEntered.SetSocketValue(b);
                onTriggerEnter.Flow();
            }

            // Matching spawnables that were not queued join the filtered set without a flow.
            foreach (var key in desired)
                _filtered.Add(key);

            // The queue is consumed once; later overlaps go straight through the filter.
            _pendingEnterOrder.Clear();
            _pendingEnterSet.Clear();

            SanitizeLastOutputsForFilter();
            UpdateCountSocket();
        }
    }
}
