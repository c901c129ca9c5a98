/*
 * Keeps the graph of wires between node sockets, shows those wires as pooled line renderers, and
 * runs the flow and data values that travel along them. The static Connections map is the source
 * of truth and is changed only by telegram handlers (add, remove, merge), so every client applies
 * the same edits. Each frame, Update drops wires whose sockets are gone, builds line renderers for
 * connections whose two sockets are registered and alive, applies queued removals, and moves line
 * endpoints. Sockets enter SocketsByViewId through bubble lifecycle events, and line visibility
 * changes are batched into LateUpdate. Give pushes a sender's value to every connected receiver,
 * while Take pulls one value from every connected sender.
 */
using System;
using System.Collections.Generic;
using CreatorSpace;
using Photon.Pun;
using Photon.Realtime;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace Pelvotia
{
    public class WiringManager : VXRLCallbacksPun
    {
        /// <summary>
        /// Bit flags, so logSettings can turn on any mix of categories. For example, SOCKET | EVAL
        /// is 9.
        /// </summary>
        [Flags]
        private enum WiringManagerLogType
        {
            SOCKET =1,
            WIRES = 2,
            LIFECYCLE = 4,
            EVAL = 8
        }
        
        /// <summary>
        /// Set in the inspector and copied into the logger's filter when the logger is first built,
        /// so changes made after that first use have no effect.
        /// </summary>
        [SerializeField] private WiringManagerLogType logSettings;
        FilteredLogger<WiringManagerLogType> _wiringManagerLogger;
        /// <summary>
        /// Builds the filtered logger lazily on first access, prefixing each message with the
        /// manager's name and using the current logSettings as the filter.
        /// </summary>
        FilteredLogger<WiringManagerLogType> Logger
        {
            get
            {
                if (_wiringManagerLogger != null) return _wiringManagerLogger;
                _wiringManagerLogger = new FilteredLogger<WiringManagerLogType>("Wiring Manager: ",  this);
                _wiringManagerLogger.SetFilter(logSettings);
                return _wiringManagerLogger;
            }
        }
    
        /// <summary>
        /// The single live manager, assigned in Awake. Most static members read it without a null
        /// check, so they need a manager in the scene.
        /// </summary>
        public static WiringManager Instance;
        /// <summary>
        /// Holds forward (sender to receivers) and reverse (receiver to senders) lookups. Line
        /// renderers in WireCache are only a view of this map and are rebuilt from it.
        /// </summary>
        public static WireIntMap Connections;
        public static Action<string> OnNodeMessage;
        public static event Action OnRenderStateUpdate;
        public static event Action<SelectionBubble, Exception> OnNodeError;
        public static event Action<SelectionBubble, int> OnOverflow;
        [SerializeField] private bool debugMode;
        /// <summary>
        /// Reads Instance directly, so calling it before Awake, or after the manager is gone,
        /// throws.
        /// </summary>
        public static bool DebugMode => Instance.debugMode;
        /// <summary>
        /// Smallest number of frames between particle bursts on any one wire, so a busy wire does
        /// not emit every frame.
        /// </summary>
        [SerializeField] private int particleTickInterval = 20;
        [SerializeField] private int poolStartSize = 20;
        [SerializeField] private int poolRefillSize = 10;
    
        [SerializeField] private ParticleSystem connectEffect;
        [SerializeField] private ParticleSystem deleteEffect;
        [SerializeField] private ParticleSystem flowEffect;
        [SerializeField] private ParticleSystem dataEffect;
        [SerializeField] private LineRenderer flowConnectionPrefab;
        [SerializeField] private LineRenderer dataConnectionPrefab;
        /// <summary>
        /// Speed in world units per second of the connect effect as it moves from the sender end to
        /// the receiver end. The minimum keeps the animation moving and finishing.
        /// </summary>
        [SerializeField, Min(0.01f)] private float connectAnimSpeed = 10f;
        /// <summary>
        /// Per-frame budget of Take calls that reach a connected receiver. The counter resets at
        /// the start of every Update, so the limit counts calls per frame, not real recursion
        /// depth.
        /// </summary>
        private const int DataStackDepth = 100;
        private const int FlowStackDepth = 100;
        /// <summary>
        /// Maps a photon view id to its socket indices, then to the registered socket. A connection
        /// gets a line only after both of its ends appear here.
        /// </summary>
        public static readonly LoopDictionary<int, LoopDictionary<int, ISocket>> SocketsByViewId = new LoopDictionary<int, LoopDictionary<int, ISocket>>();
        /// <summary>
        /// Starts with a fixed seed, then OnJoinedRoom reseeds it from the hash of the room name.
        /// </summary>
        public static Random Random = new Random(42);
        /// <summary>
        /// Starts true so the first Update with connections tries to build their lines.
        /// </summary>
        private static bool _connectionVisualsDirty = true;
    
        private static readonly Queue<LineRenderer> LineRendererPool = new Queue<LineRenderer>();
        /// <summary>
        /// Connections waiting to be removed. They are queued by the remove-wires handler and the
        /// liveness scan, and drained in Update.
        /// </summary>
        private readonly Queue<(WireIntMap.Socket, WireIntMap.Socket)> _toRemove = new Queue<(WireIntMap.Socket, WireIntMap.Socket)>();
        /// <summary>
        /// Reused two-point buffer, so updating line positions each frame allocates nothing.
        /// </summary>
        private readonly Vector3[] _points = new Vector3[2];
        /// <summary>
        /// Maps each connection key (sender socket, receiver socket) to its pooled line and the
        /// socket objects it was built from.
        /// </summary>
        private static readonly LoopDictionary<(WireIntMap.Socket, WireIntMap.Socket), Wire> WireCache = new LoopDictionary<(WireIntMap.Socket, WireIntMap.Socket), Wire>();
    
        /// <summary>
        /// Visual state for one connection. It holds the pooled renderer, the frame of its last
        /// particle burst, and the sockets at each end.
        /// </summary>
        private class Wire
        {
            public LineRenderer Renderer;
            /// <summary>
            /// Frame number of the last flow or data particle on this wire. It starts at 0, so the
            /// first burst happens once frameCount passes particleTickInterval.
            /// </summary>
            public int LastParticleTick;
            public ISocket Sender;
            public ISocket Receiver;
        }

        /// <summary>
        /// Particle lifetime in seconds. PlayWireEffect sets velocity so a particle covers the
        /// whole wire in exactly this time.
        /// </summary>
        private const float WireFXDuration = 0.5f;
        /// <summary>
        /// Count of Take calls this frame that found incoming connections, checked against
        /// DataStackDepth.
        /// </summary>
        private static int _tickQueries;
        /// <summary>
        /// Count of Give calls this frame that found outgoing connections, checked against
        /// FlowStackDepth.
        /// </summary>
        private static int _tickInvokes;
        /// <summary>
        /// Stored wish to show lines. The RenderLines getter also ORs in debug mode.
        /// </summary>
        private static bool _renderLines;
        /// <summary>
        /// Set by ScheduleRenderLinesRefresh and consumed in LateUpdate, so many bubble events in
        /// one frame cause only one visibility pass.
        /// </summary>
        private static bool _renderLinesRefreshPending;
        private static bool _telegramsRegistered;
        /// <summary>
        /// End point of the connect animation while it runs; null when no animation is active.
        /// </summary>
        private Vector3? _connectAnimTarget;

        /// <summary>
        /// Accepts the sockets in either order. A sender-then-receiver pair is checked in the
        /// forward map, a receiver-then-sender pair in the reverse map, and any other pair returns
        /// false.
        /// </summary>
        public static bool HasConnection(ISocket a, ISocket b)
        {
            // Returns early when the map is empty, before any socket lookups.
            if (Connections.Count == 0) return false;
        
            if (a is ISender sender && b is IReceiver receiver)
            {
                if (sender.GetStruct( out var socketOut) 
                    && receiver.GetStruct(out var socketIn) 
                    && Connections.ForwardConnections.TryGetValue(socketOut, out var outgoing) 
                    && outgoing.Contains(socketIn)) return true;
            }
        
            if (a is IReceiver receiver2 && b is ISender sender2)
            {
                // Here socketOut holds the receiver's key and socketIn the sender's key, because
                // the reverse map is keyed by the receiver.
                if (receiver2.GetStruct(out var socketOut) 
                    && sender2.GetStruct(out var socketIn) 
                    && Connections.ReverseConnections.TryGetValue(socketOut, out var incoming) 
                    && incoming.Contains(socketIn)) return true;
            }
        
            return false;
        }
    
        /// <summary>
        /// A second manager logs an error and destroys its own GameObject before it subscribes to
        /// anything, so only the first manager handles bubble events.
        /// </summary>
        private void Awake()
        {
            if (Instance) 
            {
                Logger.Log("Multiple wiring managers detected, this is not allowed!", WiringManagerLogType.LIFECYCLE, LogType.Error);
                Destroy(gameObject);
                return;
            }
            Instance = this;
        
            // Fills the pool before any wire is needed. CreateLine adds poolRefillSize more
            // whenever the pool runs dry.
            CreateLines(poolStartSize);

            // Bubble spawns register sockets, bubble destruction deregisters them and queues
            // removal of their wires, lock changes refresh visibility, and bubble registration
            // applies pending layout session ids.
            SelectionBubble.OnPreBubbleDestroyed += OnBubbleDestroyed;
            SelectionBubble.OnLockStateChanged += OnOwnershipUpdate;
            SelectionBubble.OnPostSpawnableDownloaded += OnNewBubbleReady;
            SelectionBubble.OnPostBubbleRegistered += OnPostBubbleRegisteredApplyLayoutInitWireSession;
        }

        /// <summary>
        /// Order matters here. Counters reset first, dead wires are queued, missing lines are
        /// built, queued removals are applied, and only then are endpoints updated, so no line is
        /// positioned from a socket that was removed this frame.
        /// </summary>
        private void Update()
        {
            _tickInvokes = 0;
            _tickQueries = 0;
            // Enqueues wires whose sockets died. The loop below removes them in this same frame.
            ScanWireCacheLiveness();
            if (_connectionVisualsDirty && Connections.Count > 0)
                TryMaterializePendingConnections();
            // Each queued pair is removed from the map, its line goes back to the pool, and both
            // ends, if still registered, are told they were disconnected. Removing a pair that is
            // already gone only skips the line step, because DestroyLine returns when the pair is
            // not cached.
            while (_toRemove.Count > 0)
            {
                var (s, r) = _toRemove.Dequeue();
                if (logSettings.HasFlag(WiringManagerLogType.LIFECYCLE))
                    Logger.Log($"Removing connection from {s} to {r}", WiringManagerLogType.LIFECYCLE);
                Connections.RemoveConnection(s, r);
                DestroyLine((s, r));
                s.GetRegisteredSocket()?.OnSocketDisconnected();
                r.GetRegisteredSocket()?.OnSocketDisconnected();
            }
            // Endpoints are updated every frame while lines are shown, since sockets move. Wires
            // missing either socket are skipped.
            if (RenderLines)
            {
                for (int i = 0; i < WireCache.Count; i++)
                {
                    if (WireCache.TryGetAtIndex(i, out var line))
                    {
                        var wire = line.Value.Value;
                        if (wire.Sender == null || wire.Receiver == null) continue;
                        var (start, end) = GetWirePoints(wire.Sender, wire.Receiver);
                        _points[0] = start;
                        _points[1] = end;
                        wire.Renderer.SetPositions(_points);
                    }
                }
            }

            // Moves the connect effect toward its target by connectAnimSpeed times deltaTime each
            // frame, and stops it within 0.1 units, since the squared check is against 0.01. For
            // example, at speed 10 and a 0.02 s frame it moves 0.2 units per frame.
            if (!_connectAnimTarget.HasValue) return;
            connectEffect.transform.position += (_connectAnimTarget.Value - connectEffect.transform.position).normalized * (Time.deltaTime * connectAnimSpeed);
            if (Vector3.SqrMagnitude(_connectAnimTarget.Value - connectEffect.transform.position) <= 0.01f)
            {
                _connectAnimTarget = null;
                connectEffect.Stop();
            }
        }

        /// <summary>
        /// Applies at most one scheduled visibility refresh per frame, after all of the frame's
        /// bubble events.
        /// </summary>
        private void LateUpdate()
        {
            FlushPendingRenderLinesRefresh();
        }

        /// <summary>
        /// Only the live instance unsubscribes; a duplicate destroyed in Awake never subscribed.
        /// OnLeftRoom also calls this method to detach the bubble handlers.
        /// </summary>
        private void OnDestroy()
        {
            if (Instance != this) return;
            SelectionBubble.OnPreBubbleDestroyed -= OnBubbleDestroyed;
            SelectionBubble.OnLockStateChanged -= OnOwnershipUpdate;
            SelectionBubble.OnPostSpawnableDownloaded -= OnNewBubbleReady;
            SelectionBubble.OnPostBubbleRegistered -= OnPostBubbleRegisteredApplyLayoutInitWireSession;
        }
        
        /// <summary>
        /// Resets static events, maps, pools and session bookkeeping. Instance and Random are left
        /// as they are. Connections becomes default, so it needs a new map before static members
        /// that read it are used again.
        /// </summary>
        public static void ClearStatics()
        {
            OnRenderStateUpdate = null;
            OnNodeError = null;
            OnNodeMessage = null;
            OnOverflow = null;
            Connections = default;
            
            LineRendererPool.Clear();
            WireCache.Clear();
            SocketsByViewId.Clear();
            _telegramsRegistered = false;
            _nextLayoutInitWireSessionId = 0;
            _layoutInitWireSessions.Clear();
            _pendingLayoutInitWireSessionByBubbleViewId.Clear();
            _renderLinesRefreshPending = false;
            _connectionVisualsDirty = true;
        }

        /// <summary>
        /// A downloaded bubble is registered as a socket, which can let waiting connections build
        /// lines, and a visibility refresh is scheduled.
        /// </summary>
        private static void OnNewBubbleReady(SelectionBubble bubble)
        {
            RegisterSocket(bubble);
            ScheduleRenderLinesRefresh();
        }

        /// <summary>
        /// Drops any pending layout session stamp for the bubble, then deregisters it, which queues
        /// removal of all its wires.
        /// </summary>
        private static void OnBubbleDestroyed(SelectionBubble bubble)
        {
            _pendingLayoutInitWireSessionByBubbleViewId.Remove(bubble.photonView.ViewID);
            DeregisterSocket(bubble);
            ScheduleRenderLinesRefresh();
        }
        
        /// <summary>
        /// A change of lock may change IsMine on the sockets, so visibility is recomputed, but only
        /// for bubbles known as sockets.
        /// </summary>
        private static void OnOwnershipUpdate(SelectionBubble bubble)
        {
            if (SocketsByViewId.ContainsKey(bubble.photonView.ViewID))
                ScheduleRenderLinesRefresh();
        }

        private static void OnPostBubbleRegisteredApplyLayoutInitWireSession(SelectionBubble _)
        {
            FlushPendingLayoutInitWireSessionStamps();
        }

        /// <summary>
        /// Makes the next Update scan the connection map again for connections that still lack a
        /// line.
        /// </summary>
        private static void MarkConnectionVisualsDirty()
        {
            _connectionVisualsDirty = true;
        }

        /// <summary>
        /// Queues a removal for any cached wire whose socket references are null, destroyed, or
        /// inactive. The connection is removed from the map too, not only hidden.
        /// </summary>
        private void ScanWireCacheLiveness()
        {
            for (int i = 0; i < WireCache.Count; i++)
            {
                if (!WireCache.TryGetAtIndex(i, out var line) || !line.HasValue) continue;
                var (outSocket, inSocket) = line.Value.Key;
                var wire = line.Value.Value;
                if (wire.Sender == null || wire.Receiver == null
                    || !IsSocketSceneAlive(wire.Sender) || !IsSocketSceneAlive(wire.Receiver))
                {
                    _toRemove.Enqueue((outSocket, inSocket));
                }
            }
        }

        /// <summary>
        /// For each forward connection without a cached line, builds one only when both sockets are
        /// registered and alive, and tells both sockets they are connected. Connections whose
        /// sockets have not arrived yet are skipped and retried on a later frame.
        /// </summary>
        private void TryMaterializePendingConnections()
        {
            bool materializedAny = false;
            var forward = Connections.ForwardConnections;
            for (int f = 0; f < forward.Count; f++)
            {
                if (!forward.TryGetAtIndex(f, out var fKvp) || !fKvp.HasValue) continue;
                var outSocket = fKvp.Value.Key;
                var outgoing = fKvp.Value.Value;
                for (int j = 0; j < outgoing.Count; j++)
                {
                    var inSocket = outgoing[j];
                    var key = (outSocket, inSocket);
                    if (WireCache.ContainsKey(key)) continue;
                    if (!SocketsByViewId.TryGetValue(outSocket.ID, out var outBySocket)
                        || !SocketsByViewId.TryGetValue(inSocket.ID, out var inBySocket)) continue;
                    if (!outBySocket.TryGetValue(outSocket.SocketIndex, out var outRegistered)
                        || !inBySocket.TryGetValue(inSocket.SocketIndex, out var inRegistered)) continue;
                    if (!IsSocketSceneAlive(outRegistered) || !IsSocketSceneAlive(inRegistered)) continue;

                    CreateLine(key, outRegistered, inRegistered);
                    outRegistered.OnSocketConnected();
                    inRegistered.OnSocketConnected();
                    materializedAny = true;
                }
            }

            // A pass that built lines leaves the flag set, so the next frame confirms whether
            // anything is still missing.
            if (materializedAny) return;
            // The flag clears only when no connection lacks a line. While a socket is still
            // missing, this scan repeats every frame.
            if (!AnyConnectionAwaitingWireCache())
                _connectionVisualsDirty = false;
        }

        private static bool AnyConnectionAwaitingWireCache()
        {
            var forward = Connections.ForwardConnections;
            for (int f = 0; f < forward.Count; f++)
            {
                if (!forward.TryGetAtIndex(f, out var fKvp) || !fKvp.HasValue) continue;
                var outSocket = fKvp.Value.Key;
                var outgoing = fKvp.Value.Value;
                for (int j = 0; j < outgoing.Count; j++)
                {
                    var inSocket = outgoing[j];
                    if (!WireCache.ContainsKey((outSocket, inSocket))) return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// False whenever there is no manager. Debug mode forces lines on no matter what was set.
        /// </summary>
        public static bool RenderLines
        {
            get => Instance && (_renderLines || Instance.debugMode);
            set
            {
                _renderLines = Instance && (value || Instance.debugMode);
                // Visibility must apply this frame; a LateUpdate-only batch would otherwise lag
                // by one frame on the same frame as RemoveAllWires/bubble churn.
                _renderLinesRefreshPending = false;
                ApplyRenderLinesState();
            }
        }

        /// <summary>
        /// Only marks the refresh; FlushPendingRenderLinesRefresh does the work in LateUpdate.
        /// </summary>
        private static void ScheduleRenderLinesRefresh()
        {
            if (!Instance) return;
            _renderLinesRefreshPending = true;
        }

        private static void FlushPendingRenderLinesRefresh()
        {
            if (!_renderLinesRefreshPending || !Instance) return;
            _renderLinesRefreshPending = false;
            ApplyRenderLinesState();
        }

        // Toggles per-wire visibility + the node/data flow particle FX gameobjects
        // based on the current _renderLines value.
        private static void ApplyRenderLinesState()
        {
            // Each cached wire is shown only when _renderLines is on and both ends are registered,
            // one as a sender and one as a receiver, and both are owned by this client. Any other
            // wire is hidden.
            if (!Instance) return;
            for (int i = 0; i < WireCache.Count; i++)
            {
                if (!WireCache.TryGetAtIndex(i, out var line) || !line.HasValue) continue;
                var (outSocket, inSocket) = line.Value.Key;
                var wire = line.Value.Value;
                if (outSocket.GetRegisteredSocket() is not ISender sender || inSocket.GetRegisteredSocket() is not IReceiver receiver
                    || !sender.IsMine() || !receiver.IsMine())
                {
                    wire.Renderer.enabled = false;
                    continue;
                }
                wire.Renderer.enabled = _renderLines;
            }
            // The flow and data particle systems are switched on or off with the lines, since
            // their bursts run along the wires.
            if (Instance.flowEffect) Instance.flowEffect.gameObject.SetActive(_renderLines);
            if (Instance.dataEffect) Instance.dataEffect.gameObject.SetActive(_renderLines);
            Instance.Logger.Log($"Set wire and node visibility to {_renderLines}", WiringManagerLogType.WIRES);
            OnRenderStateUpdate?.Invoke();
        }

        /// <summary>
        /// Each end's attach point is worked out from the direction toward the other end, so a
        /// socket can place the wire on the side facing its partner.
        /// </summary>
        private static (Vector3, Vector3) GetWirePoints(ISocket a, ISocket b)
        {
            var aTransform = a.GetSocketTransform();
            var bTransform = b.GetSocketTransform();
            var bDelta = bTransform.position - aTransform.position;
            var aDelta = aTransform.position - bTransform.position;
            var aAttach = a.GetAttachPosition(bDelta);
            var bAttach = b.GetAttachPosition(aDelta);
            
            return (aAttach, bAttach);
        }

        /// <summary>
        /// Counts only live, active MonoBehaviour sockets. The Unity null check catches objects
        /// that were destroyed but are still referenced, and sockets that are not MonoBehaviours
        /// count as dead.
        /// </summary>
        private static bool IsSocketSceneAlive(ISocket socket)
        {
            return socket is MonoBehaviour mb && mb != null && mb.isActiveAndEnabled;
        }
        
        /// <summary>
        /// Takes a line from the pool, refilling it first if it is empty, then caches it under the
        /// connection key. It returns without effects when the line is hidden.
        /// </summary>
        private static void CreateLine((WireIntMap.Socket, WireIntMap.Socket) connection, ISocket sender, ISocket receiver)
        {
            if (LineRendererPool.Count == 0)
            {
                Instance.Logger.Log("Line renderer pool empty! Refilling with fresh lines...", WiringManagerLogType.WIRES);
                CreateLines(Instance.poolRefillSize);
            }
        
            Instance.Logger.Log("Drawing line from pool", WiringManagerLogType.WIRES);
            LineRenderer line = LineRendererPool.Dequeue();
            line.enabled = RenderLines;
            
            // The line is shown only when this client owns both the sender and the receiver and
            // rendering is on.
            bool showLine = sender is ISender senderEnd && senderEnd.IsMine() && receiver is IReceiver receiverEnd && receiverEnd.IsMine();
            line.enabled = showLine && RenderLines; 
            
            line.gameObject.SetActive(true);

            // Styling is copied from the flow prefab when the sender's socket type is IFlow, and
            // from the data prefab otherwise.
            line.CopyFromTemplate(sender is ISender s && s.GetSocketType() == typeof(IFlow) ? Instance.flowConnectionPrefab : Instance.dataConnectionPrefab); 

            WireCache.Add(connection, new Wire
            {
                Renderer = line,
                Sender = sender,
                Receiver = receiver
            });
            
            // The connect animation runs only for a visible line. It starts at the sender's attach
            // point, and Update moves it toward the receiver's.
            if (!showLine || !RenderLines) return;
            var pos = GetWirePoints(sender, receiver);
            Instance.connectEffect.transform.position = pos.Item1;
            Instance._connectAnimTarget = pos.Item2;
            Instance.connectEffect.Clear();
            Instance.connectEffect.Play();
        }

        /// <summary>
        /// Returns the line to the pool and drops it from the cache. The delete effect plays only
        /// when both ends still exist with their roles and are owned locally.
        /// </summary>
        private static void DestroyLine((WireIntMap.Socket, WireIntMap.Socket) connection)
        {
            if (!WireCache.TryGetValue(connection, out var line)) return;
        
            Instance.Logger.Log("Returning line to pool", WiringManagerLogType.WIRES);
            line.Renderer.gameObject.SetActive(false);
            LineRendererPool.Enqueue(line.Renderer);
            WireCache.Remove(connection);

            if (line.Sender is not ISender sender || line.Receiver is not IReceiver receiver)
            {
                Instance.Logger.Log("Can't play delete effect, socket no longer exists", WiringManagerLogType.WIRES);
                return;
            }
            if (!sender.IsMine() || !receiver.IsMine()) return;
        
            var senderTransform = sender.GetSocketTransform();
            var receiverTransform = receiver.GetSocketTransform();
        
            Instance.deleteEffect.transform.position = senderTransform.position;
            Instance.deleteEffect.transform.LookAt(receiverTransform);
            // LookAt points the effect's forward axis at the receiver, and the z scale stretches
            // it to the wire length. For example, ends 3 units apart give a scale of (1, 1, 3).
            Instance.deleteEffect.transform.localScale = new Vector3(1f, 1f, Vector3.Distance(senderTransform.position, receiverTransform.position));
            Instance.deleteEffect.Play();
        }

        /// <summary>
        /// Creates inactive two-point world-space line renderers parented to the manager. Their
        /// styling is applied later, in CreateLine.
        /// </summary>
        private static void CreateLines(int count)
        {
            Instance.Logger.Log($"Populating line renderer pool with {count} lines", WiringManagerLogType.WIRES);
            
            for (int i = 0; i < count; i++)
            {
                GameObject noodleGO = new GameObject() {name = "PoolNoodle"};
            
                LineRenderer line = noodleGO.AddComponent<LineRenderer>();
                line.useWorldSpace = true;
                line.positionCount = 2;
            
                LineRendererPool.Enqueue(line);
            
                noodleGO.transform.parent = Instance.transform;
                noodleGO.SetActive(false);
            }
        }
    
        /// <summary>
        /// Needs both a view id and a socket index. A socket whose slot is already taken is
        /// ignored, and only a new entry marks the visuals dirty.
        /// </summary>
        public static void RegisterSocket(ISocket socket)
        {
            if (!Instance) return;
            
            if (!socket.GetSocketViewId(out int id))
            {
                Instance.Logger.Log("Problem registering socket: could not get id", WiringManagerLogType.SOCKET, LogType.Error);
                return;
            }
            
            if (!socket.GetSocketIndex(out int index))
            {
                Instance.Logger.Log("Problem registering socket: could not resolve index", WiringManagerLogType.SOCKET, LogType.Error);
                return;
            }
        
            // The inner map is created the first time a view id is seen.
            if (SocketsByViewId.TryAdd(id, new LoopDictionary<int, ISocket>()))
                Instance.Logger.Log($"Added id {id} to socket registry", WiringManagerLogType.SOCKET);


            if (SocketsByViewId[id].TryAdd(index, socket))
            {
                Instance.Logger.Log($"Added a socket with id {id} and index {index} to the socket registry", WiringManagerLogType.SOCKET);
                MarkConnectionVisualsDirty();
            }
        }
    
        /// <summary>
        /// Calls the remove handler locally, not by telegram, so only this client queues removal of
        /// the socket's wires. It then drops the registry entry, and the whole view id once it has
        /// no sockets left.
        /// </summary>
        public static void DeregisterSocket(ISocket socket) 
        {
            if (!Instance) return;
            // The single & evaluates both lookups before the result is tested.
            if (!(socket.GetSocketViewId(out var id) 
                & socket.GetSocketIndex(out var index))) return;
        
            Instance.Logger.Log($"Removing socket with id {id} and index {index}", WiringManagerLogType.SOCKET);
            RemoveAllWiresRPC(id, index, socket is ISender);

            if (!SocketsByViewId.ContainsKey(id)) return;
            SocketsByViewId[id].Remove(index);
            if (SocketsByViewId[id].Count == 0)
                SocketsByViewId.Remove(id);
        }

        /// <summary>
        /// Binds the telegram names to their handlers once. A second call does nothing until
        /// InvalidateAndRegisterTelegrams or ClearStatics resets the flag.
        /// </summary>
        public static void RegisterTelegrams()
        {
            if (_telegramsRegistered) return;
            TelegramSystem.Telegram.RegisterStatic("wiring_merge_map", new Action<WireIntMap>(MergeMapRPC));
            TelegramSystem.Telegram.RegisterStatic("wiring_layout_init_session", new Action<int, WireIntMap, int[]>(LayoutInitWireSessionRPC));
            TelegramSystem.Telegram.RegisterStatic("wiring_add_wire", new Action<int, int, int, int>(AddWireRPC));
            TelegramSystem.Telegram.RegisterStatic("wiring_remove_wires", new Action<int, int, bool>(RemoveAllWiresRPC));
            _telegramsRegistered = true;
        }

        /// <summary>
        /// Forces a fresh registration, for example when the telegram system was reset.
        /// </summary>
        public static void InvalidateAndRegisterTelegrams()
        {
            _telegramsRegistered = false;
            RegisterTelegrams();
        }

        // --- Collab wire layout: atomic session (edges + all l-bubble spawns) ---

        public static void RegisterLayoutInitWireSessionAndNotifyOthers(WireIntMap edgeSubset, int[] layoutBubbleViewIds)
        {
            // Pre-increment keeps session ids non-zero, because HasLayoutInitWireSession
            // treats 0 as "no session"; the local actor number keeps ids from different clients apart.
            int sessionId = ++_nextLayoutInitWireSessionId * PhotonNetwork.MAX_VIEW_IDS + PhotonNetwork.LocalPlayer.ActorNumber;
            // The edge subset is stored as a serialized round-trip copy, so later changes to the
            // caller's map do not alter the session.
            _layoutInitWireSessions[sessionId] = CloneWireIntMap(edgeSubset);
            QueueLayoutInitWireSessionStamps(sessionId, layoutBubbleViewIds);
            // Goes only to the other clients; this client has already stored the session and
            // queued its stamps above.
            TelegramSystem.Telegram.SendStaticTelegram(
                "wiring_layout_init_session",
                new RaiseEventOptions { Receivers = ReceiverGroup.Others },
                sessionId,
                edgeSubset,
                layoutBubbleViewIds);
        }

        /// <summary>
        /// An id of 0 means no session, which is why generated ids start at one multiple of the
        /// view-id range.
        /// </summary>
        public static bool HasLayoutInitWireSession(int sessionId) =>
            sessionId != 0 && _layoutInitWireSessions.ContainsKey(sessionId);

        /// <summary>
        /// True only when every edge in the session has both sockets registered and alive and is
        /// present in Connections. A session with no edges counts as complete.
        /// </summary>
        public static bool AreLayoutInitWireSessionEdgesFullyMaterialized(int sessionId)
        {
            if (!HasLayoutInitWireSession(sessionId)) return false;
            foreach (var (o, i) in _layoutInitWireSessions[sessionId].ForAllConnections())
            {
                if (!IsSocketPairReadyForWireLine(o, i)) return false;
                if (!HasConnection(o, i)) return false;
            }
            return true;
        }

        /// <summary>
        /// Looks only at the forward map, keyed by the sender's socket.
        /// </summary>
        public static bool HasConnection(WireIntMap.Socket sender, WireIntMap.Socket receiver)
        {
            if (!Connections.ForwardConnections.TryGetValue(sender, out var outgoing)) return false;
            return outgoing.Contains(receiver);
        }

        /// <summary>
        /// Receives a session from another client and stores it the same way the sender did, copied
        /// and with its bubble stamps queued.
        /// </summary>
        private static void LayoutInitWireSessionRPC(int sessionId, WireIntMap edgeSubset, int[] layoutBubbleViewIds)
        {
            _layoutInitWireSessions[sessionId] = CloneWireIntMap(edgeSubset);
            QueueLayoutInitWireSessionStamps(sessionId, layoutBubbleViewIds);
        }

        /// <summary>
        /// Each bubble view id is mapped to the session, overwriting any older session for it. The
        /// flush then stamps whichever bubbles already exist.
        /// </summary>
        private static void QueueLayoutInitWireSessionStamps(int sessionId, int[] layoutBubbleViewIds)
        {
            if (layoutBubbleViewIds == null || layoutBubbleViewIds.Length <= 0) return;
            foreach (int viewId in layoutBubbleViewIds)
                _pendingLayoutInitWireSessionByBubbleViewId[viewId] = sessionId;
            FlushPendingLayoutInitWireSessionStamps();
        }

        /// <summary>
        /// Copies the keys first because entries are removed during the loop. Bubbles whose photon
        /// view or registry entry is not present yet stay pending until a later bubble registration
        /// calls this again.
        /// </summary>
        private static void FlushPendingLayoutInitWireSessionStamps()
        {
            if (_pendingLayoutInitWireSessionByBubbleViewId.Count == 0) return;
            var pendingViewIds = new List<int>(_pendingLayoutInitWireSessionByBubbleViewId.Keys);
            foreach (int bubbleViewId in pendingViewIds)
            {
                if (!_pendingLayoutInitWireSessionByBubbleViewId.TryGetValue(bubbleViewId, out int sessionId))
                    continue;
                var pv = PhotonNetwork.GetPhotonView(bubbleViewId);
                if (!pv) continue;
                // Registry is indexed by the root transform of the photon view's object.
                var socket = SelectionBubble.Registry[pv.transform.root];
                var bubble = socket?.Bubble;
                if (bubble is null) continue;
                bubble.LayoutInitWireSessionId = sessionId;
                _pendingLayoutInitWireSessionByBubbleViewId.Remove(bubbleViewId);
            }
        }

        /// <summary>
        /// Checks the same conditions TryMaterializePendingConnections needs before it can draw a
        /// line.
        /// </summary>
        private static bool IsSocketPairReadyForWireLine(WireIntMap.Socket s, WireIntMap.Socket r)
        {
            if (!SocketsByViewId.TryGetValue(s.ID, out var so)) return false;
            if (!SocketsByViewId.TryGetValue(r.ID, out var ro)) return false;
            if (!so.TryGetValue(s.SocketIndex, out var so2)) return false;
            if (!ro.TryGetValue(r.SocketIndex, out var ro2)) return false;
            return IsSocketSceneAlive(so2) && IsSocketSceneAlive(ro2);
        }

        private static WireIntMap CloneWireIntMap(WireIntMap source) =>
            (WireIntMap)WireIntMap.Deserialize(WireIntMap.Serialize(source));

        #region Room Events

        /// <summary>
        /// Reseeds the shared Random from the hash of the room name when joining a room.
        /// </summary>
        public override void OnJoinedRoom()
        {
            base.OnJoinedRoom();
            Random = new Random((uint)PhotonNetwork.CurrentRoom.Name.GetHashCode());
        }

        /// <summary>
        /// Sends the whole connection map only to the newcomer, who merges it with its own through
        /// the merge handler.
        /// </summary>
        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            base.OnPlayerEnteredRoom(newPlayer);
            TelegramSystem.Telegram.SendStaticTelegram("wiring_merge_map",
                new RaiseEventOptions { TargetActors = new [] {newPlayer.ActorNumber}}, Connections);
        }

        /// <summary>
        /// Reuses OnDestroy to unsubscribe from bubble events when leaving the room.
        /// </summary>
        public override void OnLeftRoom()
        {
            base.OnLeftRoom();
            OnDestroy();
        }
        #endregion
        
        /// <summary>
        /// Merges on this client only, without a telegram.
        /// </summary>
        public static void MergeMapLocal(WireIntMap newMap)
        {
            Connections.Merge(newMap);
            MarkConnectionVisualsDirty();
        }
        
        /// <summary>
        /// Receivers include this client, so the local merge happens when the telegram comes back
        /// to MergeMapRPC, not at once.
        /// </summary>
        public static void MergeNewMap(WireIntMap newMap)
        {
            TelegramSystem.Telegram.SendStaticTelegram("wiring_merge_map",
                new RaiseEventOptions { Receivers = ReceiverGroup.All},
                newMap);
        }

        private static void MergeMapRPC(WireIntMap newMap)
        {
            Connections.Merge(newMap);
            MarkConnectionVisualsDirty();
        }

        /// <summary>
        /// Sends the two socket keys to every client, this one included. Connections changes only
        /// when the telegram is handled in AddWireRPC, and the line appears in a later Update.
        /// </summary>
        public static void AddWire(ISender sender, IReceiver receiver)
        {
            if (!sender.GetStruct(out var senderSocket))
            {
                Instance.Logger.Log($"Could not get struct for s-socket {sender}", WiringManagerLogType.WIRES, LogType.Error);
                return;
            }
            if (!receiver.GetStruct(out var receiverSocket))
            {
                Instance.Logger.Log($"Could not get struct for r-socket {receiver}", WiringManagerLogType.WIRES, LogType.Error);
                return;
            }
            TelegramSystem.Telegram.SendStaticTelegram("wiring_add_wire",
                new RaiseEventOptions { Receivers = ReceiverGroup.All},
                senderSocket.ID, senderSocket.SocketIndex, receiverSocket.ID, receiverSocket.SocketIndex);
        }

        /// <summary>
        /// Rebuilds the socket keys from the four ints, adds the connection, and marks the visuals
        /// dirty so Update builds the line once both sockets are registered.
        /// </summary>
        private static void AddWireRPC(int senderId, int senderSocket, int receiverId, int receiverSocket)
        {
            WireIntMap.Socket sender = new WireIntMap.Socket(senderId, senderSocket);
            WireIntMap.Socket receiver = new WireIntMap.Socket(receiverId, receiverSocket);

            Instance.Logger.Log($"Added connection to int map with signature {senderId}:{senderSocket} -> {receiverId}:{receiverSocket}", WiringManagerLogType.WIRES);
            Connections.AddConnection(sender, receiver);
            MarkConnectionVisualsDirty();
        }
        
        /// <summary>
        /// Sends to every client, this one included, along with whether the socket is a sender, so
        /// each client picks the right side of the map.
        /// </summary>
        public static void RemoveAllWires(ISocket socket)
        {
            if (!socket.GetStruct(out var sendingSocket)) return;
            TelegramSystem.Telegram.SendStaticTelegram("wiring_remove_wires", 
                new RaiseEventOptions { Receivers = ReceiverGroup.All }, 
                sendingSocket.ID, sendingSocket.SocketIndex, socket is ISender);
        }
        

        /// <summary>
        /// Only queues removals; the map changes in the next Update. A sender socket is looked up
        /// in the forward map, and a receiver socket in the reverse map with the pair ordered
        /// sender first.
        /// </summary>
        private static void RemoveAllWiresRPC(int ownerId, int socketIndex, bool isSender)
        {
            var targetSocket = new WireIntMap.Socket(ownerId, socketIndex);
            if (Connections.Count == 0) return;
            if (isSender)
            {
                if (Connections.ForwardConnections.TryGetValue(targetSocket, out var outgoing))
                {
                    foreach (var receiver in outgoing) 
                        Instance._toRemove.Enqueue((targetSocket, receiver));
                    Instance.Logger.Log($"Marked connections from {targetSocket} for removal", WiringManagerLogType.SOCKET);
                }
            }
            else
            {
                if (Connections.ReverseConnections.TryGetValue(targetSocket, out var incoming))
                {
                    foreach (var sender in incoming) 
                        Instance._toRemove.Enqueue((sender, targetSocket));
                    Instance.Logger.Log($"Marked connections to {targetSocket} for removal", WiringManagerLogType.SOCKET);
                }
            }
        }
        
        private void PlayFlow(Vector3 start, Vector3 end) => PlayWireEffect(start, end, flowEffect);
        private void PlayData(Vector3 start, Vector3 end) => PlayWireEffect(start, end, dataEffect);

        /// <summary>
        /// Emits one particle at start whose velocity crosses the wire in WireFXDuration. For
        /// example, a wire 2 units long gives a speed of 4 units per second over 0.5 s.
        /// </summary>
        private static void PlayWireEffect(Vector3 start, Vector3 end, ParticleSystem effect)
        {
            Vector3 delta = end - start;
            float distance = delta.magnitude;
            Vector3 velocity = delta.normalized * (distance / WireFXDuration);

            effect.transform.position = start;

            var emitParams = new ParticleSystem.EmitParams
            {
                startLifetime = WireFXDuration,
                velocity = velocity
            };
            effect.Emit(emitParams, 1);
        }

        /// <summary>
        /// Chooses the overload by how many values were gathered: more than one passes the array,
        /// exactly one passes the single value, and none passes null.
        /// </summary>
        private static void Consume(IReceiver consumer, object[] data)
        {
            if (consumer == null)
            {
                Instance.Logger.Log("Null consumer in consume", WiringManagerLogType.SOCKET, LogType.Error);
            }
            else switch (data.Length)
            {
                case > 1:
                    consumer.Consume(data);
                    break;
                case 1:
                    consumer.Consume(data[0]);
                    break;
                case <= 0:
                    consumer.Consume(null);
                    break;
            }
        }
        
        /// <summary>
        /// Produces the sender's value once and passes each connected receiver its own conversion.
        /// A sender with no outgoing connections returns before the per-frame budget counts it.
        /// </summary>
        public static void Give(ISender iSender)
        {
            if (!iSender.GetStruct(out var socketOut)) return;
            try
            {
                if (!Connections.ForwardConnections.TryGetValue(socketOut, out var outgoing)) return;
                _tickInvokes++;
                // The 101st Give call in one frame that has outgoing connections aborts and raises
                // OnOverflow with the sender's bubble and socket index.
                if (_tickInvokes > FlowStackDepth)
                {
                    SelectionBubble bubble = SelectionBubble.Registry[PhotonNetwork.GetPhotonView(socketOut.ID).transform].Bubble;
                    Instance.Logger.Log($"Flow stack depth exceeded by a sender from {bubble.Info.CombinedID} (ID: {socketOut.ID}:{socketOut.SocketIndex}), aborting flow invoke!", WiringManagerLogType.EVAL);
                    OnOverflow?.Invoke(bubble, socketOut.SocketIndex);
                    return;
                }
                object data = iSender.Produce();
                foreach (var socketIn in outgoing)
                {
                    var receiver = (IReceiver)socketIn.GetRegisteredSocket();
                    if (receiver == null)
                    {
                        Instance.Logger.Log("Null consumer in consume", WiringManagerLogType.SOCKET, LogType.Error);
                        continue;
                    }
                    // A null value is passed as it is, without conversion, and wrapping it in a
                    // one-element array means the receiver gets the single-value Consume.
                    Consume(receiver, new object[]{data == null ? null : data.Convert(receiver.GetSocketType())});
                    // The flow particle plays only when lines are shown, both ends are owned
                    // locally, the wire has a line, and more than particleTickInterval frames have
                    // passed since its last burst.
                    if(RenderLines && iSender.IsMine() && receiver.IsMine() && WireCache.TryGetValue((socketOut, socketIn), out var connectionLine)
                            && (Time.frameCount - connectionLine.LastParticleTick > Instance.particleTickInterval))
                    {
                        var (start, end) = GetWirePoints(iSender, receiver);
                        Instance.PlayFlow(start, end);
                        connectionLine.LastParticleTick = Time.frameCount;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from producing, converting or consuming stops delivery to the
                // remaining receivers and is raised through OnNodeError for the sender's bubble.
                SelectionBubble bubble = SelectionBubble.Registry[PhotonNetwork.GetPhotonView(socketOut.ID).transform].Bubble;
                Instance.Logger.Log($"Exception caught while evaluating flow connection from {bubble.Info.CombinedID}: {e}", WiringManagerLogType.EVAL, LogType.Exception);
                OnNodeError?.Invoke(bubble, e);
            }
        }
        
        /// <summary>
        /// Pulls from every sender connected to this receiver and delivers them all in one Consume
        /// call. Receivers with no incoming connections return before the per-frame budget counts
        /// them.
        /// </summary>
        public static void Take(IReceiver iReceiver)
        {
            if (!iReceiver.GetStruct(out var socketIn)) return;
            try
            {
                if (!Connections.ReverseConnections.TryGetValue(socketIn, out var outgoing)) return;
                _tickQueries++;
                if (_tickQueries > DataStackDepth)
                {
                    SelectionBubble bubble = SelectionBubble.Registry[PhotonNetwork.GetPhotonView(socketIn.ID).transform].Bubble;
                    Instance.Logger.Log($"Data stack depth exceeded by a receiver from {bubble.Info.CombinedID} (ID: {socketIn.ID}:{socketIn.SocketIndex}), aborting data query!", WiringManagerLogType.EVAL, LogType.Error);
                    OnOverflow?.Invoke(bubble, socketIn.SocketIndex);
                    return;
                }
                
                // The array has one slot per incoming connection. A slot stays null when its
                // sender is missing or has no socket key, so the count passed to Consume still
                // matches the number of connections.
                var queriedData = new object[outgoing.Count];
                var receiveType = iReceiver.GetSocketType();
                for (int i = 0; i < outgoing.Count; i++)
                {
                    var outSocket = outgoing[i];
                    var registeredSocket = outSocket.GetRegisteredSocket();
                    if (registeredSocket is not ISender sender)
                    {
                        Instance.Logger.Log($"Null sender {registeredSocket} in data connection eval!", WiringManagerLogType.EVAL);
                        continue;
                    }
                    if (!sender.GetStruct(out var socketOut)) continue;
                    queriedData[i] = sender.Produce().Convert(receiveType);
                    // Continues to the next sender unless lines are shown, both ends are owned
                    // locally, the wire has a line, and more than particleTickInterval frames have
                    // passed since its last particle.
                    if (!RenderLines || !sender.IsMine() || !iReceiver.IsMine() || !WireCache.TryGetValue((socketOut, socketIn), out var connectionLine) || !(Time.frameCount - connectionLine.LastParticleTick > Instance.particleTickInterval)) continue;
                    var (start, end) = GetWirePoints(sender, iReceiver);
                    Instance.PlayData(start, end);
                    connectionLine.LastParticleTick = Time.frameCount;
                }
                
                Consume(iReceiver, queriedData);
            }
            catch (Exception e)
            {
                // Any exception while producing, converting or consuming skips the Consume call
                // and is raised through OnNodeError for the receiver's bubble.
                SelectionBubble bubble = SelectionBubble.Registry[PhotonNetwork.GetPhotonView(socketIn.ID).transform].Bubble;
                Instance.Logger.Log($"Exception caught while evaluating data connection to {bubble.Info.CombinedID}: {e}", WiringManagerLogType.EVAL, LogType.Exception);
                OnNodeError?.Invoke(bubble, e);
            }
        }
        
        #region Collab Wire Layout Init Session

        /// <summary>
        /// Counter behind generated session ids, pre-incremented so the first id is one view-id
        /// range plus the actor number.
        /// </summary>
        private static int _nextLayoutInitWireSessionId;
        /// <summary>
        /// Session id to a private copy of that session's edge subset, filled both by this client
        /// and by sessions received from others.
        /// </summary>
        private static readonly Dictionary<int, WireIntMap> _layoutInitWireSessions = new Dictionary<int, WireIntMap>();

        // ViewIds queued for a session, flushed after bubbles register (OnPostBubbleRegistered).
        // Collab participants may register the RPC before some l-bubbles exist locally.
        private static readonly Dictionary<int, int> _pendingLayoutInitWireSessionByBubbleViewId = new Dictionary<int, int>();
        #endregion
    }
}
