/*
 * Keeps the current room's list of exiled actor numbers in the "ExiledActors" room property and in
 * a local set. Kick lets a host or co-host mute a target and send a leave request. On the master
 * client, Kick also records the exile, destroys the target's objects and closes its connection.
 * Only the master client writes the room list; other clients refresh their set through
 * RoomKickModerationCallbacks, which Bootstrap creates after the first scene load.
 * ExileListChanged tells listeners when the list changes.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// Per-room exile list keyed on Photon actor number.
///
/// The list is stored in the room custom property "ExiledActors" (int[]) and mirrored
/// in a local cache.
/// </summary>
public static class RoomKickModeration
{
    /// <summary>
    /// On the master client this set is edited directly. Elsewhere it is replaced from the room
    /// property on join, on property update and on master switch, and it is emptied on leaving.
    /// </summary>
    static readonly HashSet<int> LocalExileCache = new HashSet<int>();

    public static event Action ExileListChanged;

    // Creates a persistent, hidden object that hosts the Photon callbacks.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Bootstrap()
    {
        // DontDestroyOnLoad keeps the callbacks alive across scene loads, and HideAndDontSave
        // keeps the object out of the hierarchy and out of saved scenes.
        GameObject go = new GameObject("RoomKickModerationCallbacks");
        UnityEngine.Object.DontDestroyOnLoad(go);
        go.hideFlags = HideFlags.HideAndDontSave;
        go.AddComponent<RoomKickModerationCallbacks>();
    }

    public static bool IsExiled(Player player)
    {
        return player != null && IsExiled(player.ActorNumber);
    }

    public static bool IsExiled(int actorNumber)
    {
        // Actor numbers of zero or below are never treated as exiled.
        if (actorNumber <= 0)
            return false;

        // The local set is checked first, then the room property, so a number already in the room
        // but not yet synced still counts.
        if (LocalExileCache.Contains(actorNumber))
            return true;

        if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null)
            return false;

        foreach (int exiled in GetExiledActorsFromRoom())
        {
            if (exiled == actorNumber)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Local cache of exiled actor numbers for the current room.
    /// </summary>
    public static int[] GetExiledActors()
    {
        // Returns a copy, so changing the array does not change the set.
        return ToArray(LocalExileCache);
    }

    static int[] GetExiledActorsFromRoom()
    {
        if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null)
            return Array.Empty<int>();

        Hashtable custom = PhotonNetwork.CurrentRoom.CustomProperties;
        // A missing key or a value that is not int[] gives an empty list.
        if (custom.TryGetValue("ExiledActors", out object value))
        {
            if (value is int[] arr)
                return arr;
        }

        return Array.Empty<int>();
    }

    public static void Kick(Player target, RoomKickReason reason, string details = "")
    {
        // The caller must be host or co-host, and the target must be a remote, active player who
        // is not the master client.
        if (!PhotonNetwork.InRoom || !PhotonPlayerDataHolder.IsLocalHostOrCoHost())
            return;
        if (target == null || target.IsLocal || target.IsInactive || target.IsMasterClient)
            return;

        // Photon refuses CloseConnection unless EnableCloseConnection is true.
        PhotonNetwork.EnableCloseConnection = true;

        string suffix = string.IsNullOrEmpty(details) ? "" : " " + details;
        VXRLDebugLogger.Logger?.NexusLog(
            $"Kick: {target.NickName}#{target.ActorNumber} reason={reason}{suffix}",
            VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO);

        PhotonPlayerDataHolder.SetPlayerData(target, "IsMuted", true);
        PhotonPlayerDataHolder.SetPlayerData(target, "CanUnmute", false);

        // A co-host that is not master only mutes the target and sends the leave request.
        if (PhotonNetwork.IsMasterClient)
        {
            AddExiledActor(target.ActorNumber);
            PhotonNetwork.DestroyPlayerObjects(target);
        }

        if (LocalPlayerManager.NetworkPlayerRef != null &&
            LocalPlayerManager.NetworkPlayerRef.TelegramDispatch != null)
        {
            // The leave request is sent before the master closes the connection.
            LocalPlayerManager.NetworkPlayerRef.TelegramDispatch.SendKickLeaveRpc(target,
                reason.ToString(), details ?? "");
        }

        if (PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.CloseConnection(target);
        }
    }

    /// <summary>
    /// Listeners are told only when the number is new, but the whole set is written to the room
    /// each time.
    /// </summary>
    public static void AddExiledActor(int actorNumber)
    {
        if (!PhotonNetwork.IsMasterClient || actorNumber <= 0)
            return;

        if (LocalExileCache.Add(actorNumber))
            NotifyExileListChanged();
        SetExiledActors(ToArray(LocalExileCache));
    }

    public static void RemoveExiledActor(int actorNumber)
    {
        if (!PhotonNetwork.IsMasterClient || actorNumber <= 0)
            return;

        if (LocalExileCache.Remove(actorNumber))
            NotifyExileListChanged();
        SetExiledActors(ToArray(LocalExileCache));
    }

    /// <summary>
    /// A null array is stored as an empty one.
    /// </summary>
    static void SetExiledActors(int[] actors)
    {
        if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null || !PhotonNetwork.IsMasterClient)
            return;

        Room room = PhotonNetwork.CurrentRoom;
        Hashtable roomProps = new Hashtable
        {
            { "ExiledActors", actors ?? Array.Empty<int>() }
        };

        room.SetCustomProperties(roomProps, null, null);
    }

    /// <summary>
    /// Replaces the whole set and raises no event; callers notify when needed.
    /// </summary>
    internal static void SyncCacheFromRoomProperties()
    {
        int[] fromRoom = GetExiledActorsFromRoom();
        LocalExileCache.Clear();
        foreach (int actor in fromRoom)
            LocalExileCache.Add(actor);
    }

    /// <summary>
    /// An empty set raises no event.
    /// </summary>
    internal static void ClearCache()
    {
        if (LocalExileCache.Count == 0)
            return;
        LocalExileCache.Clear();
        NotifyExileListChanged();
    }

    internal static void NotifyExileListChanged()
    {
        ExileListChanged?.Invoke();
    }

    static int[] ToArray(HashSet<int> set)
    {
        if (set.Count == 0)
            return Array.Empty<int>();
        int[] arr = new int[set.Count];
        set.CopyTo(arr);
        return arr;
    }
}

/// <summary>
/// Keeps the local exile cache in step with the room's "ExiledActors" property.
/// </summary>
public class RoomKickModerationCallbacks : MonoBehaviourPunCallbacks
{
    public override void OnEnable()
    {
        base.OnEnable();

        // Set again on join and on master switch.
        PhotonNetwork.EnableCloseConnection = true;
    }

    public override void OnJoinedRoom()
    {
        PhotonNetwork.EnableCloseConnection = true;
        RoomKickModeration.SyncCacheFromRoomProperties();
        RoomKickModeration.NotifyExileListChanged();
    }

    public override void OnLeftRoom()
    {
        RoomKickModeration.ClearCache();
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        if (propertiesThatChanged == null || !propertiesThatChanged.ContainsKey("ExiledActors"))
            return;

        RoomKickModeration.SyncCacheFromRoomProperties();
        RoomKickModeration.NotifyExileListChanged();
    }

    /// <summary>
    /// The master drops a departing player's number from the list, so the list only holds players
    /// who are still present.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (PhotonNetwork.IsMasterClient && otherPlayer != null)
        {
            RoomKickModeration.RemoveExiledActor(otherPlayer.ActorNumber);
        }
    }

    /// <summary>
    /// The new master reloads the set from the room, so its later adds and removes start from the
    /// room's list; no event is raised here.
    /// </summary>
    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        PhotonNetwork.EnableCloseConnection = true;
        RoomKickModeration.SyncCacheFromRoomProperties();
    }
}
