// Stands in for Photon.Realtime's callback interfaces: what a target registered with PhotonNetwork.AddCallbackTarget hears.
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(RegionHandler regionHandler);
        void OnCustomAuthenticationResponse(Dictionary<string, object> data);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
        void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    public interface IWebRpcCallback
    {
        void OnWebRpcResponse(OperationResponse response);
    }

    public interface IErrorInfoCallback
    {
        void OnErrorInfo(ErrorInfo errorInfo);
    }

    // The region list (there are no regions on this machine), an error the server sent and a friend's state: carried by the callbacks above.
    public class RegionHandler { }
    /// <summary>
    /// These are empty here, unlike Photon.Realtime, where ErrorInfo carries the server's message
    /// in Info and FriendInfo carries UserId, IsOnline and Room.
    /// </summary>
    public class ErrorInfo { }
    public class FriendInfo { }
}
