/*
 * Builds a room description string for heartbeats. The string is rebuilt on joining, on room
 * property changes and on new players, and reset on leaving.
 */
using UnityEngine;
using static SantaSystem;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;

public class SantaRoomListener : AbstractSource
{
    string _roomInfo = "Not in a Room";

    public override void OnJoinedRoom()
    {
        if (PhotonNetwork.CurrentRoom.IsOffline)
        {
            _roomInfo = "Singleplayer Room";
            return;
        }

        Hashtable props = PhotonNetwork.CurrentRoom.CustomProperties;
        // The "IsPrivate" property is cast to bool directly, so it must hold a bool when present.
        bool isPrivate = props.ContainsKey("IsPrivate") && (bool)props["IsPrivate"];
        bool hasHostName = props.TryGetValue("HostName", out object hostName);

        // Rooms with no "IsPrivate" property are labelled plainly "Multiplayer Room".
        _roomInfo = isPrivate
            ? "Private Multiplayer Room"
            : props.ContainsKey("IsPrivate") ? "Public Multiplayer Room" : "Multiplayer Room";
        if (hasHostName)
        {
            _roomInfo += $"\n   Host: {hostName}";
        }
        _roomInfo += $"\n   Player Count: {PhotonNetwork.CurrentRoom.PlayerCount}";
    }

    /// <summary>
    /// Rebuilds the whole description instead of patching the changed fields.
    /// </summary>
    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }
        OnJoinedRoom();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }
        OnJoinedRoom();
    }

    public override void OnLeftRoom()
    {
        _roomInfo = "Not in a Room";
    }

    protected override void Heartbeat(SantaData data, SantaServerState serverState)
    {
        data.Add("roomInfo", _roomInfo);
    }
}
