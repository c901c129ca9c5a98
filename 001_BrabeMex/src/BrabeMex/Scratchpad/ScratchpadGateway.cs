/*
 * Connects a ScratchpadSheet to the networked SelectionBubble. Once the bubble reports ready, it
 * registers itself as the peer and listens for joins, ownership changes and grabs. It also
 * registers named messages for data, strokes, late-join snapshots and history. Local edits go
 * through ApplyData and ApplyStroke, which apply to the sheet first and then send to the other
 * clients; incoming messages take the same local path. Full state is captured with
 * ScratchpadChangePack.PackLayout and installed inside a sheet bulk load. Undo history is recorded
 * only on the history authority, so other clients forward undo, redo and grouping requests and
 * receive can-undo and can-redo flags back.
 */
using System;
using System.Collections.Generic;
using CreatorSpace;
using static CreatorSpace.SelectionBubble;
using UnityEngine;

namespace BrabeMex.Scratchpad
{
    [DisallowMultipleComponent]
    [AddComponentMenu("BrabeMex/Scratchpad Gateway")]
    public class ScratchpadGateway : MonoBehaviour, IPeerSeparateLayout, IPeer
    {
        [SerializeField] ScratchpadSheet sheet;
        [Header("Debug")]
        [SerializeField, Tooltip("Enable the toolbar and local interaction even if this client is not the owner, and even if no SelectionBubble exists.")]
        bool debugAllowAuthoring;

        IPeerSeparateLayout peer;
        SelectionBubble bubble;
        /// <summary>
        /// This is the actor number last seen as owner, and int.MinValue means none has been read
        /// yet. The first ownership event with a readable owner therefore resets the sheet's
        /// stream.
        /// </summary>
        int _streamOwnerActor = int.MinValue;
        bool _bubbleHeld;
        /// <summary>
        /// These scratch lists are reused by captures and loads. Each call overwrites their
        /// contents, so nothing in them is kept between calls.
        /// </summary>
        readonly List<ScratchpadChange> _layoutScratch = new List<ScratchpadChange>(1024);
        readonly List<ScratchpadPageData> _pageScratch = new List<ScratchpadPageData>();
        readonly List<string> _strokeIdScratch = new List<string>(256);
        readonly List<string> _strokePageScratch = new List<string>(256);
        readonly List<byte[]> _strokePayloadScratch = new List<byte[]>(256);

        public IPeerSeparateLayout Peer => peer;

        /// <summary>
        /// Returns true when there is no peer yet, or when the peer throws
        /// InvalidOperationException during the check. Without a working peer, this client records
        /// history itself.
        /// </summary>
        public bool IsHistoryAuthority
        {
            get
            {
                if (peer == null) return true;
                try { return peer.IsInstanceCreator(); }
                catch (InvalidOperationException) { return true; }
            }
        }

        public bool CanUndo => sheet != null && sheet.CanUndo;
        public bool CanRedo => sheet != null && sheet.CanRedo;

        /// <summary>
        /// Ownership is applied once before the bubble exists, while peer is null, so authoring
        /// starts enabled only with debugAllowAuthoring.
        /// </summary>
        void Start()
        {
            ApplyOwnership();
            SelectionBubble.OnBubbleReady(gameObject, ready =>
            {
                // Until this runs, peer is null and every network send in this class is skipped.
                peer = this;
                peer.RegisterPeer();
                bubble = ready;

                bubble.OnPlayerJoined += OnPlayerJoined;
                bubble.PhotonMineEvent += OnOwnershipChanged;
                bubble.PhotonNotMineEvent += OnOwnershipChanged;
                bubble.GrabbedEvent += OnGrabbed;
                bubble.UngrabbedEvent += OnUngrabbed;
                bubble.AutohandGrabEvent += OnGrabbed;
                bubble.AutohandReleaseEvent += OnUngrabbed;

                ApplyOwnership();
                if (sheet) sheet.NotifyPeerReady();
                // Pushes the current undo and redo flags so clients that are already present can
                // update.
                if (IsHistoryAuthority)
                    BroadcastHistoryState();

                // Checked directly so that a grab already in progress when the subscriptions are
                // made also disables authoring.
                if (bubble.IsDistanceGrabbed() || bubble.IsAutoHandGrabbed())
                    OnGrabbed(bubble);
            });
        }

        void OnValidate()
        {
            if (Application.isPlaying) ApplyOwnership();
        }

        /// <summary>
        /// Unsubscribes only when the ready callback ran, because bubble stays null otherwise.
        /// </summary>
        void OnDestroy()
        {
            if (bubble == null) return;
            bubble.OnPlayerJoined -= OnPlayerJoined;
            bubble.PhotonMineEvent -= OnOwnershipChanged;
            bubble.PhotonNotMineEvent -= OnOwnershipChanged;
            bubble.GrabbedEvent -= OnGrabbed;
            bubble.UngrabbedEvent -= OnUngrabbed;
            bubble.AutohandGrabEvent -= OnGrabbed;
            bubble.AutohandReleaseEvent -= OnUngrabbed;
        }

        /// <summary>
        /// Applies to this sheet first, then sends the same values to the other clients; with no
        /// peer, only the local apply happens. Null strings are sent as empty.
        /// </summary>
        public void ApplyData(int key, string id, int i, float a, float b, string s, string pageId, int generation = 0)
        {
            ApplyDataLocal(key, id, i, a, b, s, pageId, generation);
            peer?.Send(BubbleTarget.OTHERS, "apply_data", key, id ?? string.Empty, i, a, b, s ?? string.Empty, pageId ?? string.Empty, generation);
        }

        public void ApplyData(in ScratchpadChange change, int generation = 0)
        {
            ApplyData((int)change.Key, change.Id, change.I, change.A, change.B, change.S, change.PageId, generation);
        }
        public void ApplyStroke(string id, byte[] payload, string pageId, int generation = 0)
        {
            ApplyStrokeLocal(id, payload, pageId, generation);
            peer?.Send(BubbleTarget.OTHERS, "apply_stroke", id ?? string.Empty, payload ?? Array.Empty<byte>(), pageId ?? string.Empty, generation);
        }

        /// <summary>
        /// Each name maps to a handler whose parameter list must match the arguments the sender
        /// passes to Send.
        /// </summary>
        public void RegisterMessages()
        {
            peer.RegisterMessage("apply_data", new Action<int, string, int, float, float, string, string, int>(OnApplyDataMessage));
            peer.RegisterMessage("apply_stroke", new Action<string, byte[], string, int>(OnApplyStrokeMessage));
            peer.RegisterMessage("late_join", new Action<object[]>(OnFullStateMessage));
            peer.RegisterMessage("request_late_join", new Action<int>(SendLateJoin));
            peer.RegisterMessage("undo", new Action(OnUndoMessage));
            peer.RegisterMessage("redo", new Action(OnRedoMessage));
            peer.RegisterMessage("history_begin", new Action(OnHistoryBeginMessage));
            peer.RegisterMessage("history_end", new Action(OnHistoryEndMessage));
            peer.RegisterMessage("history_state", new Action<bool, bool>(OnHistoryStateMessage));
        }

        /// <summary>
        /// The stream hooks delegate to the sheet. The layout hooks use the same packed full state
        /// as late-join snapshots.
        /// </summary>
        public object[] StreamWrite()
        {
            if (sheet == null) return Array.Empty<object>();
            return sheet.WriteStreamState();
        }

        public void StreamRead(object[] data)
        {
            if (sheet) sheet.ReadStreamState(data);
        }

        public object[] LayoutWrite()
        {
            return CaptureFullState();
        }

        public void LayoutRead(object[] data)
        {
            // History from before the layout is dropped. Drafts left without a parent are
            // finalized, whereas a late_join message applies the same state without finalizing
            // them.
            if (sheet) sheet.ClearHistory();
            ApplyFullState(data, finalizeDrafts: true);
        }

        /// <summary>
        /// The authority opens the group on its own sheet. Other clients send history_begin to
        /// every other client, and only the authority acts on it.
        /// </summary>
        public void BeginHistoryGroup()
        {
            if (IsHistoryAuthority) sheet?.ApplyHistoryGroupBegin();
            else peer?.Send(BubbleTarget.OTHERS, "history_begin");
        }

        public void EndHistoryGroup()
        {
            if (IsHistoryAuthority) sheet?.ApplyHistoryGroupEnd();
            else peer?.Send(BubbleTarget.OTHERS, "history_end");
        }

        /// <summary>
        /// A client that is not the authority sends undo to the instance creator only.
        /// </summary>
        public void RequestUndo()
        {
            if (IsHistoryAuthority) sheet?.PerformUndo();
            else SendToInstanceCreator("undo");
        }

        public void RequestRedo()
        {
            if (IsHistoryAuthority) sheet?.PerformRedo();
            else SendToInstanceCreator("redo");
        }

        public void BroadcastHistoryState()
        {
            if (sheet == null || !IsHistoryAuthority) return;
            peer?.Send(BubbleTarget.OTHERS, "history_state", sheet.HistoryCanUndo, sheet.HistoryCanRedo);
        }

        /// <summary>
        /// Packs RGBA into one int, with red in the highest byte and alpha in the lowest.
        /// Components pass through Color32, so they are quantized to 0..255. Example: opaque white
        /// packs to 0xFFFFFFFF, which is -1 as an int.
        /// </summary>
        public static int PackColor(Color color)
        {
            var c32 = (Color32)color;
            return (c32.r << 24) | (c32.g << 16) | (c32.b << 8) | c32.a;
        }

        /// <summary>
        /// Each byte is masked after the shift, so the sign of a negative packed value does not
        /// spread into red.
        /// </summary>
        public static Color UnpackColor(int packed)
        {
            return new Color32((byte)((packed >> 24) & 0xFF), (byte)((packed >> 16) & 0xFF),
                (byte)((packed >> 8) & 0xFF), (byte)(packed & 0xFF));
        }

        /// <summary>
        /// A non-owner relays the join to the owner with the new actor's number, so the owner sends
        /// the snapshot. The owner sends it directly.
        /// </summary>
        void OnPlayerJoined(int actorNumber)
        {
            if (peer != null && !peer.IsOwner())
            {
                peer.Send(peer.GetOwnerId(), "request_late_join", actorNumber);
                return;
            }
            SendLateJoin(actorNumber);
        }

        /// <summary>
        /// Also the handler for request_late_join. Snapshots shorter than LayoutLength, such as the
        /// empty array returned without a sheet, are not sent.
        /// </summary>
        void SendLateJoin(int actorNumber)
        {
            var snapshot = CaptureFullState();
            if (snapshot == null || snapshot.Length < ScratchpadChangePack.LayoutLength) return;
            peer.Send(actorNumber, "late_join", snapshot);
        }

        /// <summary>
        /// If GetOwnerId throws, owner stays int.MinValue. Both the mine and the not-mine events
        /// route here, so the stream is reset only when the owner actually changes.
        /// </summary>
        void OnOwnershipChanged(SelectionBubble _)
        {
            int owner = int.MinValue;
            try { owner = peer.GetOwnerId(); }
            catch (InvalidOperationException) { }
            if (owner != _streamOwnerActor)
            {
                _streamOwnerActor = owner;
                if (sheet) sheet.ResetStreamAfterOwnershipChange();
            }
            ApplyOwnership();
            if (IsHistoryAuthority) BroadcastHistoryState();
        }

        void OnGrabbed(SelectionBubble _)
        {
            // While the bubble is held, authoring is disabled regardless of ownership.
            _bubbleHeld = true;
            ApplyOwnership();
        }

        void OnUngrabbed(SelectionBubble _)
        {
            _bubbleHeld = false;
            // The toolbar is restored before authoring is re-enabled.
            if (sheet) sheet.RestoreToolbar();
            ApplyOwnership();
        }

        void ApplyOwnership()
        {
            if (sheet == null) return;
            // Authoring needs the bubble not to be held, and either the debug flag or ownership.
            var enabled = !_bubbleHeld && (debugAllowAuthoring || (peer != null && peer.IsOwner()));
            sheet.SetLocalAuthoringEnabled(enabled);
        }

        void OnFullStateMessage(object[] data)
        {
            ApplyFullState(data, finalizeDrafts: false);
        }

        /// <summary>
        /// Nothing changes when the layout fails to unpack. EndBulkLoad runs in finally, so an
        /// exception while installing does not leave the sheet in a bulk load.
        /// </summary>
        void ApplyFullState(object[] data, bool finalizeDrafts)
        {
            if (!ScratchpadChangePack.TryUnpackLayout(data, _pageScratch, _layoutScratch,
                out var strokeIds, out var strokePageIds, out var strokePayloads, out var activePage))
                return;
            if (sheet == null) return;

            sheet.BeginBulkLoad();
            try
            {
                // Pages are installed before the changes and strokes that refer to them by page
                // id.
                sheet.InstallPages(_pageScratch, activePage);
                for (var i = 0; i < _layoutScratch.Count; i++)
                {
                    var change = _layoutScratch[i];
                    // Snapshot changes are applied with generation 0.
                    ApplyDataLocal(in change, 0);
                }

                // Stroke ids without a matching payload are skipped, and a missing page id reads
                // as empty.
                var count = Mathf.Min(strokeIds.Length, strokePayloads.Length);
                for (var i = 0; i < count; i++)
                {
                    var strokePageId = i < strokePageIds.Length ? strokePageIds[i] : string.Empty;
                    sheet.ReceiveStroke(strokeIds[i], strokePayloads[i], strokePageId, createIfMissing: true);
                }

                sheet.RefreshDrawingParents();
                if (finalizeDrafts) sheet.FinalizeUnparentedStrokesLocal();
            }
            finally
            {
                sheet.EndBulkLoad();
            }
        }

        void OnApplyDataMessage(int key, string id, int i, float a, float b, string s, string pageId, int generation)
        {
            ApplyDataLocal(key, id, i, a, b, s, pageId, generation);
        }

        void OnApplyStrokeMessage(string id, byte[] payload, string pageId, int generation)
        {
            ApplyStrokeLocal(id, payload, pageId, generation);
        }

        /// <summary>
        /// Clears and refills the scratch lists from the sheet, then packs them. ToArray copies the
        /// stroke lists, so the packed arrays do not share the scratch storage.
        /// </summary>
        object[] CaptureFullState()
        {
            if (sheet == null) return Array.Empty<object>();
            _layoutScratch.Clear();
            _pageScratch.Clear();
            _strokeIdScratch.Clear();
            _strokePageScratch.Clear();
            _strokePayloadScratch.Clear();
            sheet.CopyPages(_pageScratch);
            sheet.CollectFullState(_layoutScratch);
            sheet.CollectStrokePayloads(_strokeIdScratch, _strokePageScratch, _strokePayloadScratch);
            return ScratchpadChangePack.PackLayout(_pageScratch, _layoutScratch,
                _strokeIdScratch.ToArray(), _strokePageScratch.ToArray(), _strokePayloadScratch.ToArray(),
                sheet.ActivePageIndex);
        }

        void ApplyDataLocal(in ScratchpadChange change, int generation)
        {
            ApplyDataLocal((int)change.Key, change.Id, change.I, change.A, change.B, change.S, change.PageId, generation);
        }

        /// <summary>
        /// ShouldRecord is evaluated at this call, so whether the change enters history depends on
        /// authority and sheet state at that moment.
        /// </summary>
        void ApplyDataLocal(int key, string id, int i, float a, float b, string s, string pageId, int generation)
        {
            if (sheet == null) return;
            sheet.ApplyCommittedData(key, id ?? string.Empty, i, a, b, s ?? string.Empty, pageId ?? string.Empty, generation, ShouldRecord);
        }
        void ApplyStrokeLocal(string id, byte[] payload, string pageId, int generation)
        {
            if (sheet == null) return;
            sheet.ApplyCommittedStroke(id, payload, pageId ?? string.Empty, generation, ShouldRecord);
        }

        /// <summary>Only the history authority records committed changes, and only
        /// user-originated ones — replays and bulk loads must not feed back into history.</summary>
        bool ShouldRecord => sheet != null && IsHistoryAuthority && !sheet.ApplyingHistory && !sheet.BulkLoad;

        void OnUndoMessage()
        {
            if (IsHistoryAuthority) sheet?.PerformUndo();
        }

        void OnRedoMessage()
        {
            if (IsHistoryAuthority) sheet?.PerformRedo();
        }

        void OnHistoryBeginMessage()
        {
            if (IsHistoryAuthority) sheet?.ApplyHistoryGroupBegin();
        }

        void OnHistoryEndMessage()
        {
            if (IsHistoryAuthority) sheet?.ApplyHistoryGroupEnd();
        }

        /// <summary>
        /// The authority takes its own flags from its sheet, so it ignores this broadcast.
        /// </summary>
        void OnHistoryStateMessage(bool canUndo, bool canRedo)
        {
            if (IsHistoryAuthority) return;
            sheet?.SetRemoteHistoryState(canUndo, canRedo);
        }

        /// <summary>
        /// Exceptions from the peer while finding or messaging the creator are swallowed, so the
        /// request is dropped without notice.
        /// </summary>
        void SendToInstanceCreator(string message)
        {
            if (peer == null) return;
            try { peer.Send(peer.GetInstanceCreatorId(), message); }
            catch (InvalidOperationException) { }
            catch (NullReferenceException) { }
        }
    }
}
