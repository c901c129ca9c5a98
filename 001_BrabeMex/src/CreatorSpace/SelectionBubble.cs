using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace CreatorSpace
{
    /// <summary>
    /// The networked handle of one spawned object in a creator room. The bubble is the
    /// PhotonView-carrying root; the spawned object (Spawnable) is its child. Components of the
    /// spawnable take part in the bubble's networking as peers: they register with the bubble once
    /// it is ready, send keyed messages to the other clients' copies of themselves, stream their
    /// state, and give the data that a saved layout keeps for them.
    /// </summary>
    public partial class SelectionBubble : MonoBehaviourPunCallbacks, IPunObservable, IOnPhotonViewOwnerChange
    {
        /// <summary>
        /// A component of a spawnable that talks to its copies on the other clients through the
        /// bubble. StreamWrite/StreamRead carry its state, which is also what a layout saves for it.
        /// </summary>
        public interface IPeer
        {
            void RegisterMessages();
            object[] StreamWrite();
            void StreamRead(object[] data);

            /// <summary>
            /// Joins the bubble above this component; call it once the bubble is ready.
            /// </summary>
            void RegisterPeer()
            {
                var bubble = (this as Component) ? ((Component)this).GetComponentInParent<SelectionBubble>(true) : null;
                if (!bubble || !Registry.IsBubbleRegistered(bubble))
                    throw new InvalidOperationException("RegisterPeer needs a ready SelectionBubble above " + this);
                bubble.AddPeer(this);
            }

            /// <summary>
            /// Registers the handler that a message of this key calls; its parameters are the
            /// values the sender passes after the key.
            /// </summary>
            void RegisterMessage(string key, Delegate handler) => Entry().RegisterMessage(this, key, handler);
            void RegisterMessage(string key, Action handler) => RegisterMessage(key, (Delegate)handler);
            void RegisterMessage<T1>(string key, Action<T1> handler) => RegisterMessage(key, (Delegate)handler);
            void RegisterMessage<T1, T2>(string key, Action<T1, T2> handler) => RegisterMessage(key, (Delegate)handler);
            void RegisterMessage<T1, T2, T3>(string key, Action<T1, T2, T3> handler) => RegisterMessage(key, (Delegate)handler);
            void RegisterMessage<T1, T2, T3, T4>(string key, Action<T1, T2, T3, T4> handler) => RegisterMessage(key, (Delegate)handler);

            /// <summary>
            /// Sends to every client, this one included.
            /// </summary>
            void Send(string key, params object[] args) => Send(BubbleTarget.ALL, key, args);
            void Send(BubbleTarget target, string key, params object[] args) => Entry().Bubble.SendPeerMessage(Entry().PeerId(this), target, 0, key, args);
            void Send(int actorNumber, string key, params object[] args) => Entry().Bubble.SendPeerMessage(Entry().PeerId(this), BubbleTarget.ALL, actorNumber, key, args);

            /// <summary>
            /// The bubble this peer registered with; null before RegisterPeer.
            /// </summary>
            SelectionBubble GetBubble() => Registry.EntryOfPeer(this)?.Bubble;

            bool IsOwner() => Entry().Bubble.HasOwnership();
            int GetOwnerId() => Entry().Bubble.photonView.Controller.ActorNumber;
            bool IsMaster() => PhotonNetwork.IsMasterClient;
            int GetMasterClientId() => PhotonNetwork.MasterClient.ActorNumber;
            int GetLocalPlayerId() => PhotonNetwork.LocalPlayer.ActorNumber;
            bool IsInstanceCreator() => Entry().Bubble.IsInstanceCreator();
            int GetInstanceCreatorId() => Entry().Bubble.photonView.CreatorActorNr;
            Player[] GetPlayersInRoom() => PhotonNetwork.PlayerList;
            void AddPlayerEnteredRoomListener(Action<Player> listener) => Entry().Bubble.PlayerEntered += listener;
            void RemovePlayerEnteredRoomListener(Action<Player> listener) => Entry().Bubble.PlayerEntered -= listener;

            private RegistryEntry Entry()
            {
                return Registry.EntryOfPeer(this) ?? throw new InvalidOperationException(this + " is not registered with a SelectionBubble");
            }
        }

        /// <summary>
        /// A peer whose state a layout does not save.
        /// </summary>
        public interface IPeerNoLayout : IPeer { }

        /// <summary>
        /// A peer whose layout data differs from its stream state.
        /// </summary>
        public interface IPeerSeparateLayout : IPeer
        {
            object[] LayoutWrite();
            void LayoutRead(object[] data);
        }

        /// <summary>
        /// One ready bubble: its peers, their message handlers, and the typed data it was spawned
        /// with (a layout's or a spawner's), keyed by the peer type it is meant for.
        /// </summary>
        public class RegistryEntry
        {
            public SelectionBubble Bubble { get; }
            public Dictionary<Type, object[]> Data { get; } = new Dictionary<Type, object[]>();

            readonly List<IPeer> peers = new List<IPeer>();
            readonly Dictionary<IPeer, string> peerIds = new Dictionary<IPeer, string>();
            readonly Dictionary<string, Dictionary<string, Delegate>> handlers = new Dictionary<string, Dictionary<string, Delegate>>();

            internal RegistryEntry(SelectionBubble bubble) { Bubble = bubble; }

            internal IReadOnlyList<IPeer> Peers => peers;
            internal bool HasPeer(IPeer peer) => peerIds.ContainsKey(peer);
            internal string PeerId(IPeer peer) => peerIds[peer];

            /// <summary>
            /// The first registered peer of exactly this type.
            /// </summary>
            public IPeer GetPeer(Type type) => peers.FirstOrDefault(p => p.GetType() == type);

            /// <summary>
            /// The data a layout keeps for this bubble: what it was spawned with, refreshed for
            /// each peer by ManualSerialize.
            /// </summary>
            public IEnumerable<KeyValuePair<Type, object[]>> GetLayoutData() => Data.ToArray();

            // A peer's ID is its type and its rank among the peers of that type, which every client
            // registers in the same order from the same prefab.
            internal void AddPeer(IPeer peer)
            {
                if (peerIds.ContainsKey(peer)) return;
                string id = peer.GetType().FullName + "#" + peers.Count(p => p.GetType() == peer.GetType());
                peers.Add(peer);
                peerIds[peer] = id;
                handlers[id] = new Dictionary<string, Delegate>();
                peer.RegisterMessages();
                if (peer is IPeerNoLayout || !Data.TryGetValue(peer.GetType(), out var data)) return;
                if (peer is IPeerSeparateLayout separate) separate.LayoutRead(data);
                else peer.StreamRead(data);
            }

            internal void RegisterMessage(IPeer peer, string key, Delegate handler)
            {
                handlers[PeerId(peer)][key] = handler;
            }

            internal void Receive(string peerId, string key, object[] args)
            {
                if (!handlers.TryGetValue(peerId, out var keyed) || !keyed.TryGetValue(key, out var handler))
                {
                    Debug.LogWarning($"SelectionBubble {Bubble.name}: no handler for message \"{key}\" of peer {peerId}");
                    return;
                }
                args ??= Array.Empty<object>();
                // A handler of one object[] takes the values sent (Send(key, array) passes the array as the values).
                var parameters = handler.Method.GetParameters();
                if (parameters.Length == 1 && parameters[0].ParameterType == typeof(object[]) && !(args.Length == 1 && args[0] is object[]))
                    args = new object[] { args };
                try { handler.DynamicInvoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                catch (ArgumentException e) { Debug.LogError($"SelectionBubble {Bubble.name}: message \"{key}\" of peer {peerId} does not fit its handler: {e.Message}"); }
            }
        }

        /// <summary>
        /// The ready bubbles, found by the bubble, by any transform of a bubble or its spawnable,
        /// or by the bubble's view ID.
        /// </summary>
        public class BubbleRegistry : IEnumerable<RegistryEntry>
        {
            readonly List<RegistryEntry> entries = new List<RegistryEntry>();

            IEnumerable<RegistryEntry> Live => entries.Where(e => e.Bubble);

            public RegistryEntry this[SelectionBubble bubble] => bubble ? Live.FirstOrDefault(e => e.Bubble == bubble) : null;
            public RegistryEntry this[GameObject gameObject] => gameObject ? this[gameObject.transform] : null;
            public RegistryEntry this[int viewId] => Live.FirstOrDefault(e => e.Bubble.photonView && e.Bubble.photonView.ViewID == viewId);

            public RegistryEntry this[Transform transform]
            {
                get
                {
                    for (var t = transform; t; t = t.parent)
                    {
                        var entry = Live.FirstOrDefault(e => e.Bubble.transform == t || (e.Bubble.Spawnable && e.Bubble.Spawnable.transform == t));
                        if (entry != null) return entry;
                    }
                    return null;
                }
            }

            public IEnumerable<SelectionBubble> GetBubbles() => Live.Select(e => e.Bubble).ToArray();
            public bool IsBubbleRegistered(SelectionBubble bubble) => this[bubble] != null;

            public IEnumerator<RegistryEntry> GetEnumerator() => Live.ToList().GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            internal void Add(RegistryEntry entry) => entries.Add(entry);
            internal void Remove(SelectionBubble bubble) => entries.RemoveAll(e => e.Bubble == bubble || !e.Bubble);
            internal RegistryEntry EntryOfPeer(IPeer peer) => Live.FirstOrDefault(e => e.HasPeer(peer));
        }

        public static BubbleRegistry Registry { get; } = new BubbleRegistry();

        /// <summary>Raised for every bubble when its spawnable has been made, before it registers.</summary>
        public static event Action<SelectionBubble> OnPostSpawnableDownloaded;
        /// <summary>Raised for every bubble once it is ready (registered).</summary>
        public static event Action<SelectionBubble> OnPostBubbleRegistered;
        public static event Action<SelectionBubble> OnPreBubbleDestroyed;
        public static event Action<SelectionBubble> OnPostBubbleDestroyed;
        public static event Action<SelectionBubble> OnLockStateChanged;

        public event Action<SelectionBubble> PhotonMineEvent;
        public event Action<SelectionBubble> PhotonNotMineEvent;
        /// <summary>Raised on a distance grab (and its hover) of this bubble.</summary>
        public event Action<SelectionBubble> GrabbedEvent;
        public event Action<SelectionBubble> UngrabbedEvent;
        /// <summary>Raised when a hand takes or lets go of the bubble's grabbable.</summary>
        public event Action<SelectionBubble> AutohandGrabEvent;
        public event Action<SelectionBubble> AutohandReleaseEvent;
        /// <summary>The actor number of each player who enters the room while this bubble exists.</summary>
        public event Action<int> OnPlayerJoined;
        event Action<Player> PlayerEntered;

        static readonly List<(GameObject gameObject, Action<SelectionBubble> callback)> pendingReady = new List<(GameObject, Action<SelectionBubble>)>();

        /// <summary>The spawned object, a child of the bubble.</summary>
        public GameObject Spawnable { get; private set; }
        public string overriddenPrettyName;
        /// <summary>The spawnable's scale as its prefab has it.</summary>
        public Vector3 originalScale = Vector3.one;
        /// <summary>A scale to give the spawnable once it exists; cleared when applied.</summary>
        public Vector3? NewScale;
        public int LayoutInitWireSessionId;
        /// <summary>The device and account that first spawned this object (kept through layouts).</summary>
        public (string DeviceFingerprint, string UserID) OriginalCreator { get; private set; }
        public bool IsLocked { get; private set; }

        /// <summary>
        /// Calls back once the bubble above the object is ready: at once if it already is, else
        /// when it registers. Returns whether it called back at once.
        /// </summary>
        public static bool OnBubbleReady(GameObject gameObject, Action<SelectionBubble> callback)
        {
            var bubble = gameObject ? gameObject.GetComponentInParent<SelectionBubble>(true) : null;
            if (bubble && Registry.IsBubbleRegistered(bubble))
            {
                callback(bubble);
                return true;
            }
            pendingReady.Add((gameObject, callback));
            return false;
        }

        public static bool OnBubbleReady(SelectionBubble bubble, Action<SelectionBubble> callback)
        {
            return OnBubbleReady(bubble ? bubble.gameObject : null, callback);
        }

        public bool HasOwnership() => photonView.IsMine;

        public void MakeMeOwner()
        {
            if (!photonView.IsMine) photonView.RequestOwnership();
        }

        /// <summary>The player whose client instantiated this bubble.</summary>
        public Player GetInstanceCreator()
        {
            int actor = photonView.CreatorActorNr;
            if (actor == PhotonNetwork.LocalPlayer.ActorNumber) return PhotonNetwork.LocalPlayer;
            return PhotonNetwork.CurrentRoom?.GetPlayer(actor);
        }

        public bool IsInstanceCreator() => photonView.CreatorActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        public Player GetController() => photonView.Controller;

        /// <summary>
        /// Takes each layout-saved peer's current state into the bubble's data, so that the layout
        /// data read next is current.
        /// </summary>
        public void ManualSerialize()
        {
            var entry = Registry[this];
            if (entry == null) return;
            foreach (var peer in entry.Peers)
            {
                if (peer is IPeerNoLayout) continue;
                entry.Data[peer.GetType()] = peer is IPeerSeparateLayout separate ? separate.LayoutWrite() : peer.StreamWrite();
            }
        }

        public (Type type, object[] data)[] GetLayoutData()
        {
            var entry = Registry[this];
            return entry == null ? Array.Empty<(Type, object[])>() : entry.GetLayoutData().Select(kvp => (kvp.Key, kvp.Value)).ToArray();
        }

        protected virtual void Awake()
        {
            photonView.AddCallbackTarget(this);
        }

        protected virtual void OnDestroy()
        {
            if (photonView) photonView.RemoveCallbackTarget(this);
            if (!Registry.IsBubbleRegistered(this)) return;
            OnPreBubbleDestroyed?.Invoke(this);
            Registry.Remove(this);
            OnPostBubbleDestroyed?.Invoke(this);
        }

        /// <summary>
        /// Sets the spawn state; locking or unlocking raises OnLockStateChanged.
        /// </summary>
        void SetSpawnState(string prettyName, (string, string) creator, bool locked)
        {
            overriddenPrettyName = prettyName;
            OriginalCreator = creator;
            if (IsLocked == locked) return;
            IsLocked = locked;
            OnLockStateChanged?.Invoke(this);
        }

        /// <summary>
        /// Makes the bubble ready once its spawnable is there: a given scale is applied, the
        /// spawn data is kept for the peers, and everything waiting for the bubble is called.
        /// </summary>
        void Register(GameObject spawnable, IEnumerable<(Type type, object[] data)> spawnData)
        {
            Spawnable = spawnable;
            if (spawnable)
            {
                originalScale = spawnable.transform.localScale;
                if (NewScale.HasValue)
                {
                    spawnable.transform.localScale = NewScale.Value;
                    NewScale = null;
                }
            }
            OnPostSpawnableDownloaded?.Invoke(this);

            var entry = new RegistryEntry(this);
            foreach (var (type, data) in spawnData ?? Enumerable.Empty<(Type, object[])>())
                if (type != null) entry.Data[type] = data;
            Registry.Add(entry);
            OnPostBubbleRegistered?.Invoke(this);

            foreach (var pending in pendingReady.ToArray())
            {
                if (!pending.gameObject) { pendingReady.Remove(pending); continue; }
                if (pending.gameObject.GetComponentInParent<SelectionBubble>(true) != this) continue;
                pendingReady.Remove(pending);
                pending.callback(this);
            }
        }

        void AddPeer(IPeer peer) => Registry[this].AddPeer(peer);

        void SendPeerMessage(string peerId, BubbleTarget target, int actorNumber, string key, object[] args)
        {
            args ??= Array.Empty<object>();
            if (actorNumber != 0)
            {
                var player = actorNumber == PhotonNetwork.LocalPlayer.ActorNumber ? PhotonNetwork.LocalPlayer : PhotonNetwork.CurrentRoom?.GetPlayer(actorNumber);
                if (player == null)
                {
                    Debug.LogWarning($"SelectionBubble {name}: no player {actorNumber} in the room for message \"{key}\"");
                    return;
                }
                photonView.RPC(nameof(RPC_PeerMessage), player, peerId, key, args);
                return;
            }
            var rpcTarget = target switch
            {
                BubbleTarget.OTHERS => RpcTarget.Others,
                BubbleTarget.MASTER => RpcTarget.MasterClient,
                _ => RpcTarget.All,
            };
            photonView.RPC(nameof(RPC_PeerMessage), rpcTarget, peerId, key, args);
        }

        [PunRPC]
        void RPC_PeerMessage(string peerId, string key, object[] args)
        {
            var entry = Registry[this];
            if (entry == null) return;
            entry.Receive(peerId, key, args);
        }

        /// <summary>
        /// The owner writes each peer's stream state; the others read it into their copies.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            var entry = Registry[this];
            if (stream.IsWriting)
            {
                var peers = entry?.Peers ?? Array.Empty<IPeer>();
                stream.SendNext(peers.Count);
                foreach (var peer in peers)
                {
                    stream.SendNext(entry.PeerId(peer));
                    stream.SendNext(peer.StreamWrite());
                }
                return;
            }
            int count = (int)stream.ReceiveNext();
            for (int i = 0; i < count; i++)
            {
                var peerId = (string)stream.ReceiveNext();
                var data = (object[])stream.ReceiveNext();
                var peer = entry?.Peers.FirstOrDefault(p => entry.PeerId(p) == peerId);
                peer?.StreamRead(data);
            }
        }

        public void OnOwnerChange(Player newOwner, Player previousOwner)
        {
            if (photonView.IsMine) PhotonMineEvent?.Invoke(this);
            else PhotonNotMineEvent?.Invoke(this);
        }

        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            OnPlayerJoined?.Invoke(newPlayer.ActorNumber);
            PlayerEntered?.Invoke(newPlayer);
        }

        void RaiseGrabbed() => GrabbedEvent?.Invoke(this);
        void RaiseUngrabbed() => UngrabbedEvent?.Invoke(this);
        void RaiseAutohandGrab() => AutohandGrabEvent?.Invoke(this);
        void RaiseAutohandRelease() => AutohandReleaseEvent?.Invoke(this);
    }

    public static class SelectionBubbleExtensions
    {
        /// <summary>
        /// SelectionBubble.OnBubbleReady for this object.
        /// </summary>
        public static bool OnBubbleReady(this GameObject gameObject, Action<SelectionBubble> callback)
        {
            return SelectionBubble.OnBubbleReady(gameObject, callback);
        }
    }
}
