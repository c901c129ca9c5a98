// Stands in for Photon.Pun.PhotonNetwork as PUN's offline mode works: one room on this machine, whose callbacks reach this machine's targets one frame later through the engine loop.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static partial class PhotonNetwork
    {
        // The view IDs of one actor run from actor * MAX_VIEW_IDS + 1; room objects use the actor number 0.
        internal const int MAX_VIEW_IDS = 1000;

        /// <summary>
        /// Every result stays on this machine. The client's state, room and lobby live in a fresh
        /// LoadBalancingClient for each engine run. Requests change that state at once or through
        /// actions queued with Callbacks.Later. Views, instantiated objects and view IDs are
        /// tracked in static collections that Cleanup and Clear empty. An online room can only be
        /// created, never joined, and it holds the local player alone as actor 1.
        /// </summary>
        static bool offlineMode;
        static Player localPlayer;
        static IPunPrefabPool prefabPool;
        static LoadBalancingClient networkingClient;
        // This client's state, room and lobby are kept by its NetworkingClient.
        static ClientState state { get { return networkingClient.State; } set { networkingClient.State = value; } }
        static Room room { get { return networkingClient.CurrentRoom; } set { networkingClient.CurrentRoom = value; } }
        static TypedLobby lobby { get { return networkingClient.CurrentLobby; } set { networkingClient.CurrentLobby = value; } }
        static PhotonHandler handler;
        static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        static readonly List<GameObject> instantiated = new List<GameObject>();

        static PhotonNetwork()
        {
            EngineLoop.EngineReset += Clear;
            Clear();
        }

        // A new engine run starts disconnected, with no room, views or settings of the last run.
        static void Clear()
        {
            networkingClient = new LoadBalancingClient();
            offlineMode = false;
            localPlayer = new Player(-1, true);
            prefabPool = new DefaultPool();
            handler = null;
            views.Clear();
            instantiated.Clear();
            OnPhotonInstantiate = null;
            Callbacks.Clear();
            SerializationRate = 10;
            SendRate = 30;
            EnableCloseConnection = false;
            NetworkStatisticsEnabled = false;
            ServerClockOffset = 0d;
        }

        // ---- settings ----
        public static int SerializationRate { get; set; }
        /// <summary>
        /// Nothing here sends by SendRate, while PUN dispatches outgoing messages that many times a
        /// second.
        /// </summary>
        public static int SendRate { get; set; }
        /// <summary>
        /// NetworkingClient.AppVersion gets the game version as it is, whereas PUN appends its own
        /// version after an underscore.
        /// </summary>
        public static string GameVersion { get { return networkingClient.AppVersion; } set { networkingClient.AppVersion = value; } }
        public static bool EnableCloseConnection { get; set; }
        /// <summary>
        /// This is only a flag here and gathers no traffic statistics, whereas PUN turns on the
        /// peer's traffic stats with it.
        /// </summary>
        public static bool NetworkStatisticsEnabled { get; set; }
        public static IPunPrefabPool PrefabPool { get { return prefabPool; } set { prefabPool = value ?? new DefaultPool(); } }
        public static LoadBalancingClient NetworkingClient { get { return networkingClient; } }

        // Raised with each object that PhotonNetwork.Instantiate made, once its views have their IDs.
        public static event Action<GameObject> OnPhotonInstantiate;

        // ---- state ----
        public static ClientState NetworkClientState { get { return state; } }
        public static bool IsConnected { get { return offlineMode || (state != ClientState.PeerCreated && state != ClientState.Disconnected); } }
        public static bool IsConnectedAndReady
        {
            get { return IsConnected && (state == ClientState.ConnectedToMasterServer || state == ClientState.JoinedLobby || state == ClientState.Joined); }
        }
        public static bool InRoom { get { return state == ClientState.Joined && room != null; } }
        public static bool InLobby { get { return state == ClientState.JoinedLobby; } }
        public static TypedLobby CurrentLobby { get { return InLobby ? lobby : null; } }
        public static Room CurrentRoom { get { return InRoom ? room : null; } }
        // There are no regions or clusters on this machine.
        public static string CloudRegion { get { return null; } }
        public static string CurrentCluster { get { return null; } }

        // Offline, the client is connected to a master at once (OnConnectedToMaster next frame); leaving offline mode disconnects.
        public static bool OfflineMode
        {
            get { return offlineMode; }
            set
            {
                if (value == offlineMode) return;
                if (value && IsConnected)
                {
                    Debug.LogError("Can't start OFFLINE mode while connected!");
                    return;
                }
                offlineMode = value;
                if (value)
                {
                    state = ClientState.ConnectedToMasterServer;
                    Callbacks.Later<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                }
                else
                {
                    Cleanup();
                    state = ClientState.Disconnected;
                }
            }
        }

        // ---- players ----
        public static Player LocalPlayer { get { return localPlayer; } }
        public static string NickName { get { return localPlayer.NickName; } set { localPlayer.NickName = value; } }
        public static bool IsMasterClient { get { return offlineMode || (InRoom && room.MasterClientId == localPlayer.ActorNumber); } }
        public static Player MasterClient
        {
            get { return InRoom ? room.GetPlayer(room.MasterClientId) : offlineMode ? localPlayer : null; }
        }
        public static Player[] PlayerList { get { return InRoom ? room.SortedPlayers() : new Player[0]; } }
        public static Player[] PlayerListOthers { get { return PlayerList.Where(p => !p.IsLocal).ToArray(); } }

        // ---- connection and matchmaking ----
        public static bool ConnectUsingSettings()
        {
            if (IsConnected && !offlineMode)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
                return false;
            }
            Cleanup();
            offlineMode = false;
            state = ClientState.ConnectingToMasterServer;
            EnsureHandler();
            Callbacks.Later<IConnectionCallbacks>(t => t.OnConnected(), () => state = ClientState.ConnectedToMasterServer);
            Callbacks.Later<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            return true;
        }

        public static void Disconnect()
        {
            if (!IsConnected) return;
            Cleanup();
            offlineMode = false;
            state = ClientState.Disconnecting;
            Callbacks.Later<IConnectionCallbacks>(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic), () => state = ClientState.Disconnected);
        }

        public static bool JoinLobby(TypedLobby typedLobby = null)
        {
            if (offlineMode || state != ClientState.ConnectedToMasterServer)
            {
                Debug.LogError("JoinLobby() failed. Can only join a lobby when connected to the master server (not offline). Current state: " + state);
                return false;
            }
            state = ClientState.JoiningLobby;
            Callbacks.Later<ILobbyCallbacks>(t => t.OnJoinedLobby(), () => { lobby = typedLobby ?? TypedLobby.Default; state = ClientState.JoinedLobby; });
            // No room is listed: the only room here is the one this client makes.
            Callbacks.Later<ILobbyCallbacks>(t => t.OnRoomListUpdate(new List<RoomInfo>()));
            return true;
        }

        public static bool LeaveLobby()
        {
            if (!InLobby) return false;
            state = ClientState.ConnectedToMasterServer;
            Callbacks.Later<ILobbyCallbacks>(t => t.OnLeftLobby());
            return true;
        }

        /// <summary>
        /// typedLobby and expectedUsers are ignored here, whereas PUN sends them to the server to
        /// list the room in that lobby and to reserve slots for those users.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            if (!offlineMode && state != ClientState.ConnectedToMasterServer && state != ClientState.JoinedLobby)
            {
                Debug.LogError("CreateRoom failed. Client is on " + (InRoom ? "a game server (in a room)" : "no master server") + ". Current state: " + state);
                return false;
            }
            EnterRoom(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, roomOptions, true);
            return true;
        }

        // Offline, joining makes the offline room; online there is no other room on this machine to join.
        public static bool JoinRoom(string roomName, string[] expectedUsers = null)
        {
            if (!offlineMode && state != ClientState.ConnectedToMasterServer && state != ClientState.JoinedLobby)
            {
                Debug.LogError("JoinRoom failed. Client is on " + (InRoom ? "a game server (in a room)" : "no master server") + ". Current state: " + state);
                return false;
            }
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinRoom failed. A roomname is required.");
                return false;
            }
            if (offlineMode)
            {
                EnterRoom(roomName, null, false);
                return true;
            }
            ClientState before = state;
            state = ClientState.Joining;
            Callbacks.Later<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(32758, "Game does not exist"), () => state = before);
            return true;
        }

        static void EnterRoom(string roomName, RoomOptions options, bool created)
        {
            state = ClientState.Joining;
            EnsureHandler();
            Action enter = () =>
            {
                room = new Room(roomName, options, offlineMode);
                localPlayer.ActorNumber = 1;
                room.Add(localPlayer);
                state = ClientState.Joined;
            };
            if (created) Callbacks.Later<IMatchmakingCallbacks>(t => t.OnCreatedRoom(), enter);
            Callbacks.Later<IMatchmakingCallbacks>(t => t.OnJoinedRoom(), created ? null : enter);
        }

        // The objects this client instantiated go with the room; OnLeftRoom (and, online, OnConnectedToMaster) follow next frame.
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (!InRoom)
            {
                Debug.LogWarning("PhotonNetwork.LeaveRoom() failed. Not in a room. Current state: " + state);
                return false;
            }
            Cleanup();
            state = ClientState.Leaving;
            Callbacks.Later<IMatchmakingCallbacks>(t => t.OnLeftRoom(), () => state = ClientState.ConnectedToMasterServer);
            if (!offlineMode) Callbacks.Later<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            return true;
        }

        // Leaves the room at once, ending what was instantiated in it.
        static void Cleanup()
        {
            foreach (var go in instantiated.ToArray()) if (go != null) UnityEngine.Object.Destroy(go);
            instantiated.Clear();
            if (room != null) foreach (var p in room.Players.Values) p.RoomReference = null;
            room = null;
            lobby = null;
            localPlayer.ActorNumber = -1;
        }

        // Only the master may close a connection, and only another actor's: there is none on this machine.
        public static bool CloseConnection(Player kickPlayer)
        {
            if (!EnableCloseConnection || !IsMasterClient || kickPlayer == null || kickPlayer.IsLocal || !InRoom || room.GetPlayer(kickPlayer.ActorNumber) == null)
            {
                Debug.LogError("CloseConnection: only the master client can kick another player in the room, with EnableCloseConnection set.");
                return false;
            }
            return true;
        }

        // ---- time ----
        // Stand-in only (PUN has no such member): seconds added to this machine's clock to give the server's clock; a test moves it to make the server time jump.
        public static double ServerClockOffset { get; set; }

        // The server's clock in milliseconds: this machine's realtime plus ServerClockOffset, wrapping as a 32-bit counter.
        public static int ServerTimestamp
        {
            get
            {
                if (!IsConnected) return 0;
                double ms = Math.Floor((UnityEngine.Time.realtimeSinceStartupAsDouble + ServerClockOffset) * 1000d);
                return unchecked((int)(uint)(long)ms);
            }
        }

        public static double Time { get { return (uint)ServerTimestamp / 1000d; } }

        // The server is this machine: its clock needs no fetching, and the round trip takes no time.
        public static void FetchServerTimestamp() { }
        public static int GetPing() { return 0; }

        // ---- callback targets ----
        public static void AddCallbackTarget(object target) { Callbacks.Add(target); }
        public static void RemoveCallbackTarget(object target) { Callbacks.Remove(target); }

        // ---- views ----
        public static PhotonView GetPhotonView(int viewID)
        {
            return views.TryGetValue(viewID, out var view) && view != null ? view : null;
        }

        internal static void RegisterView(PhotonView view)
        {
            if (views.TryGetValue(view.ViewID, out var other) && other != null && other != view)
                Debug.LogError("PhotonView ID duplicate found: " + view.ViewID + ". New: " + view.name + " old: " + other.name + ". Maybe one wasn't destroyed on scene load?!");
            views[view.ViewID] = view;
        }

        internal static void UnregisterView(PhotonView view, int viewID)
        {
            if (views.TryGetValue(viewID, out var known) && ReferenceEquals(known, view)) views.Remove(viewID);
        }

        internal static IEnumerable<PhotonView> Views { get { return views.Values.Where(v => v != null).ToArray(); } }

        static int AllocateViewID(int ownerActor)
        {
            for (int i = 1; i < MAX_VIEW_IDS; i++)
            {
                int id = ownerActor * MAX_VIEW_IDS + i;
                if (GetPhotonView(id) == null) return id;
            }
            throw new Exception("AllocateViewID() failed. The client has no free view ID left. Actor: " + ownerActor);
        }

        public static bool AllocateViewID(PhotonView view)
        {
            if (view == null || view.ViewID != 0)
            {
                Debug.LogError("AllocateViewID() can't be used for PhotonViews that already have a viewID. This view is: " + view);
                return false;
            }
            if (!InRoom && !offlineMode)
            {
                Debug.LogError("AllocateViewID() can only be used in a room (or offline). Current state: " + state);
                return false;
            }
            view.ViewID = AllocateViewID(Math.Max(0, localPlayer.ActorNumber));
            return true;
        }

        // ---- instantiation ----
        // Makes the object here from the prefab pool with its views' IDs set before it awakes, owned by this client.
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects when the client is in a room. Client state: " + state);
                return null;
            }
            GameObject go = prefabPool.Instantiate(prefabName, position, rotation);
            if (go == null)
            {
                Debug.LogError("Failed to network-Instantiate: " + prefabName);
                return null;
            }
            var goViews = go.GetComponentsInChildren<PhotonView>(true);
            foreach (var view in goViews)
            {
                view.ViewID = 0;
                view.InstantiationData = data;
                view.OwnerActorNr = localPlayer.ActorNumber;
                view.ViewID = AllocateViewID(localPlayer.ActorNumber);
            }
            instantiated.Add(go);
            if (!go.activeSelf) go.SetActive(true);
            var info = new PhotonMessageInfo(localPlayer, ServerTimestamp, goViews.FirstOrDefault());
            foreach (var callback in go.GetComponentsInChildren<IPunInstantiateMagicCallback>(true)) callback.OnPhotonInstantiate(info);
            OnPhotonInstantiate?.Invoke(go);
            return go;
        }

        // Network-destroys what this client controls (the master also room objects): the views hear OnPreNetDestroy first.
        public static void Destroy(PhotonView targetView)
        {
            if (targetView == null) { Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null."); return; }
            Destroy(targetView.gameObject);
        }

        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null) return;
            var root = targetGo.GetComponent<PhotonView>();
            if (root == null)
            {
                Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo);
                return;
            }
            if (InRoom && !root.IsMine && !(root.OwnerActorNr == 0 && IsMasterClient))
            {
                Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: " + root);
                return;
            }
            RemoveInstantiated(targetGo);
        }

        static void RemoveInstantiated(GameObject go)
        {
            var goViews = go.GetComponentsInChildren<PhotonView>(true);
            foreach (var view in goViews) view.RaisePreNetDestroy(goViews[0]);
            foreach (var view in goViews) UnregisterView(view, view.ViewID);
            instantiated.Remove(go);
            prefabPool.Destroy(go);
        }

        public static void DestroyPlayerObjects(Player targetPlayer)
        {
            if (targetPlayer == null) { Debug.LogError("DestroyPlayerObjects() failed, cause parameter 'targetPlayer' was null."); return; }
            if (!IsMasterClient && !targetPlayer.IsLocal)
            {
                Debug.LogError("DestroyPlayerObjects() failed, cause players can only destroy their own GameObjects. A Master Client can destroy anyone's. This is master: " + IsMasterClient);
                return;
            }
            foreach (var go in instantiated.ToArray())
            {
                var view = go != null ? go.GetComponent<PhotonView>() : null;
                if (view != null && view.OwnerActorNr == targetPlayer.ActorNumber) RemoveInstantiated(go);
            }
        }

        // Only the master may destroy everything that was instantiated in the room.
        public static void DestroyAll()
        {
            if (!IsMasterClient)
            {
                Debug.LogError("Couldn't call DestroyAll() as only the master client is allowed to call this.");
                return;
            }
            foreach (var go in instantiated.ToArray()) if (go != null) RemoveInstantiated(go);
        }

        // ---- RPCs and events ----
        // Events reach this machine's IOnEventCallback targets and NetworkingClient.EventReceived next frame, when this client is among the receivers.
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
            {
                Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room");
                return false;
            }
            var options = raiseEventOptions ?? RaiseEventOptions.Default;
            bool reachesMe = options.TargetActors != null
                ? options.TargetActors.Contains(localPlayer.ActorNumber)
                : options.Receivers == ReceiverGroup.All || options.Receivers == ReceiverGroup.MasterClient && IsMasterClient;
            if (reachesMe)
            {
                var data = new EventData { Code = eventCode, Sender = localPlayer.ActorNumber, CustomData = eventContent };
                Callbacks.Later<IOnEventCallback>(t => t.OnEvent(data), () => networkingClient.RaiseEventReceived(data));
            }
            return true;
        }

        /// <summary>
        /// Buffered targets act here as their unbuffered forms, so nothing is kept for players who
        /// join later, unlike PUN's server-side buffer.
        /// </summary>
        internal static void RPC(PhotonView view, string methodName, RpcTarget target, Player player, object[] parameters)
        {
            if (!InRoom)
            {
                Debug.LogError("RPC method '" + methodName + "' not sent: the client is not in a room. Current state: " + state);
                return;
            }
            bool reachesMe;
            if (player != null) reachesMe = player.IsLocal;
            else reachesMe = target != RpcTarget.Others && target != RpcTarget.OthersBuffered && (target != RpcTarget.MasterClient || IsMasterClient);
            if (!reachesMe) return;
            var info = new PhotonMessageInfo(localPlayer, ServerTimestamp, view);
            if (target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer)
                EngineLoop.Post(() => { if (view != null) view.ExecuteRpc(methodName, parameters, info); });
            else view.ExecuteRpc(methodName, parameters, info);
        }

        // ---- the loop ----
        static void EnsureHandler()
        {
            if (handler != null) return;
            var go = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(go);
            handler = go.AddComponent<PhotonHandler>();
        }

        // Each serialization interval, every view this client controls writes its observed components into a stream (no other machine reads it).
        internal static void RunSerialization()
        {
            if (!InRoom) return;
            foreach (var view in Views)
            {
                if (!view.IsMine || view.Synchronization == ViewSynchronization.Off || !view.isActiveAndEnabled) continue;
                var stream = new PhotonStream(true, null);
                var info = new PhotonMessageInfo(localPlayer, ServerTimestamp, view);
                if (view.ObservedComponents.Count == 0) view.FindObservables();
                foreach (var observed in view.ObservedComponents.OfType<IPunObservable>())
                {
                    if (observed is Behaviour b && !b.isActiveAndEnabled) continue;
                    observed.OnPhotonSerializeView(stream, info);
                }
            }
        }
    }

    // The object PUN keeps in the scene to run its work each frame.
    internal class PhotonHandler : MonoBehaviour
    {
        double untilNextSerialization;

        void LateUpdate()
        {
            int rate = PhotonNetwork.SerializationRate;
            if (rate <= 0) return;
            untilNextSerialization -= UnityEngine.Time.unscaledDeltaTime;
            if (untilNextSerialization > 0d) return;
            untilNextSerialization += 1d / rate;
            if (untilNextSerialization < 0d) untilNextSerialization = 1d / rate;
            PhotonNetwork.RunSerialization();
        }
    }
}
