/*
 * Holds the key strings used in Photon room custom properties and reads the mute-new-users flag
 * from them. The parameterless overload checks the current room and gives false when not in a
 * room.
 */
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using BrabeMex.Startup;

public class RoomProperty
{
    public const string CustomName = "CustomName";
    public const string HostName = "HostName";
    public const string RoomCode = "RoomCode";
    public const string RoomPIN = "RoomPIN";
    public const string IsPrivate = "IsPrivate";
    public const string Version = "Version";
    public const string ModuleID = "ModuleID";
    public const string SceneIndex = "SceneIndex";
    public const string MuteNewUsers = "MuteNewUsers";
    public const string ExiledActors = "ExiledActors";

    public static bool MuteNewUsersEnabled()
    {
        return PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null &&
               MuteNewUsersEnabled(PhotonNetwork.CurrentRoom.CustomProperties);
    }

    public static bool MuteNewUsersEnabled(Hashtable properties)
    {
        // Only a stored boolean true counts. A null table, a missing key or a non-bool value such
        // as the string "true" gives false.
        return properties != null && properties.TryGetValue(MuteNewUsers, out var rawValue) && rawValue is bool flag &&
               flag;
    }
}
