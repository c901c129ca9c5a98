// Stands in for Photon.Realtime.LoadBalancingClient (with AppSettings, EnterRoomParams and ServerConnection): a client on this machine, PhotonNetwork's own or Photon Voice's; its state changes take a frame, as a server's answer would.
using System;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon.Realtime
{
    public enum ServerConnection { MasterServer, GameServer, NameServer }

    public class AppSettings { }

    public class EnterRoomParams
    {
        public string RoomName;
        public RoomOptions RoomOptions;
    }

    public class LoadBalancingClient
    {
        ClientState state = ClientState.PeerCreated;

        public LoadBalancingPeer LoadBalancingPeer { get; } = new LoadBalancingPeer();
        public string AppVersion { get; set; }
        public bool EnableProtocolFallback { get; set; } = true;
        public event Action<EventData> EventReceived;
        public event Action<ClientState, ClientState> StateChanged;

        public ClientState State
        {
            get { return state; }
            set
            {
                if (value == state) return;
                ClientState previous = state;
                state = value;
                StateChanged?.Invoke(previous, value);
            }
        }

        public Room CurrentRoom { get; internal set; }
        public TypedLobby CurrentLobby { get; internal set; }
        public bool IsConnected { get { return state != ClientState.PeerCreated && state != ClientState.Disconnected; } }
        public bool IsConnectedAndReady { get { return state == ClientState.ConnectedToMasterServer || state == ClientState.JoinedLobby || state == ClientState.Joined; } }
        public bool InRoom { get { return state == ClientState.Joined && CurrentRoom != null; } }
        public bool InLobby { get { return state == ClientState.JoinedLobby; } }
        public ServerConnection Server { get { return InRoom ? ServerConnection.GameServer : ServerConnection.MasterServer; } }
        // There are no regions or clusters on this machine.
        public string CloudRegion { get { return null; } }
        public string CurrentCluster { get { return null; } }

        internal void RaiseEventReceived(EventData data) { EventReceived?.Invoke(data); }

        // Next frame, the state changes to the one the server's answer would bring (and the room is set or cleared with it).
        void Later(ClientState next, Room room)
        {
            EngineLoop.Post(() => { CurrentRoom = room; State = next; });
        }

        public bool ConnectUsingSettings(AppSettings appSettings)
        {
            if (IsConnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
                return false;
            }
            State = ClientState.ConnectingToMasterServer;
            Later(ClientState.ConnectedToMasterServer, null);
            return true;
        }

        // On this machine there is no other room to join: joining makes the room.
        public bool OpJoinOrCreateRoom(EnterRoomParams enterRoomParams)
        {
            if (state != ClientState.ConnectedToMasterServer && state != ClientState.JoinedLobby)
            {
                Debug.LogError("OpJoinOrCreateRoom failed. Client is not on the master server. Current state: " + state);
                return false;
            }
            var room = new Room(enterRoomParams.RoomName ?? Guid.NewGuid().ToString(), enterRoomParams.RoomOptions, false);
            room.Add(new Player(1, true));
            State = ClientState.Joining;
            Later(ClientState.Joined, room);
            return true;
        }

        public bool OpLeaveRoom(bool becomeInactive, bool sendAuthCookie = false)
        {
            if (!InRoom) return false;
            State = ClientState.Leaving;
            Later(ClientState.ConnectedToMasterServer, null);
            return true;
        }

        public void Disconnect()
        {
            if (!IsConnected) return;
            State = ClientState.Disconnecting;
            Later(ClientState.Disconnected, null);
        }
    }

    // Stands in for Photon.Realtime.LoadBalancingPeer: the connection under a client.
    public class LoadBalancingPeer : PhotonPeer { }
}
