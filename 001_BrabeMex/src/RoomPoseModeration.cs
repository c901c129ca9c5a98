using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// The host's hold on players' poses, kept in each player's custom properties
/// (<see cref="RoomAndPlayerProperty"/>): a frozen player ("IsMovementFrozen") has their own pose stream
/// ignored by everyone, and so has a teleported one until "IgnorePoseStreamUntil" (room time) has
/// passed; meanwhile others show them at the pose the host forced ("ForcedPosePos", "ForcedPoseRot"),
/// whose "ForcedPoseSeq" goes up with each forced pose so that each is applied once.
/// </summary>
public static class RoomPoseModeration
{
    /// <summary>How long a teleported player's own stream is ignored, for the teleport to reach them.</summary>
    const double TeleportHoldSeconds = 2.0;

    /// <summary>Raised when a player's freeze or forced pose changes.</summary>
    public static event Action PoseAuthorityChanged;

    // Creates a persistent, hidden object that hosts the Photon callbacks.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Bootstrap()
    {
        GameObject go = new GameObject("RoomPoseModerationCallbacks");
        UnityEngine.Object.DontDestroyOnLoad(go);
        go.hideFlags = HideFlags.HideAndDontSave;
        go.AddComponent<RoomPoseModerationCallbacks>();
    }

    public static bool IsMovementFrozen(Player player)
    {
        return player != null && player.CustomProperties.TryGetValue(RoomAndPlayerProperty.IsMovementFrozen, out object value) && value is bool frozen && frozen;
    }

    /// <summary>A frozen player's own pose stream is not followed, nor a teleported one's for a moment.</summary>
    public static bool ShouldIgnorePoseStream(Player player)
    {
        if (IsMovementFrozen(player))
            return true;
        return player != null && player.CustomProperties.TryGetValue(RoomAndPlayerProperty.IgnorePoseStreamUntil, out object until)
            && until is double time && PhotonNetwork.Time < time;
    }

    public static int GetForcedPoseSeq(Player player)
    {
        return player != null && player.CustomProperties.TryGetValue(RoomAndPlayerProperty.ForcedPoseSeq, out object value) && value is int seq ? seq : 0;
    }

    public static bool TryGetForcedPose(Player player, out Vector3 position, out Quaternion rotation)
    {
        position = default;
        rotation = Quaternion.identity;
        if (player == null
            || !player.CustomProperties.TryGetValue(RoomAndPlayerProperty.ForcedPosePos, out object pos) || !(pos is Vector3 p)
            || !player.CustomProperties.TryGetValue(RoomAndPlayerProperty.ForcedPoseRot, out object rot) || !(rot is Quaternion r))
            return false;
        position = p;
        rotation = r;
        return true;
    }

    /// <summary>
    /// The host records where a frozen player stands as their forced pose, once their avatar is in
    /// this room; false while it is not, or when not the host or the player is not frozen.
    /// </summary>
    public static bool TryLatchFrozenPose(Player player, bool log = false)
    {
        if (!PhotonNetwork.IsMasterClient || !IsMovementFrozen(player))
            return false;
        NetworkPlayerSpawner spawner = UnityEngine.Object.FindFirstObjectByType<NetworkPlayerSpawner>();
        if (!spawner || spawner.NetworkPlayerList == null || !spawner.NetworkPlayerList.TryGetValue(player, out NetworkPlayer networkPlayer)
            || !networkPlayer || !networkPlayer.root)
            return false;
        SetForcedPose(player, networkPlayer.root.position, networkPlayer.root.rotation);
        if (log)
            Debug.Log($"[RoomPoseModeration] Latched the frozen pose of {player.NickName} at {networkPlayer.root.position}");
        return true;
    }

    /// <summary>
    /// Moves a player: others hold them at the new pose (while frozen, or until the teleport reaches
    /// them), and with <paramref name="sendTeleport"/> the player's own client is told to move there.
    /// </summary>
    public static void TeleportPlayer(Player player, Vector3 position, Quaternion rotation, bool sendTeleport)
    {
        if (player == null || !PhotonPlayerDataHolder.IsLocalHostOrCoHost())
            return;
        SetForcedPose(player, position, rotation);
        if (!IsMovementFrozen(player))
            PhotonPlayerDataHolder.SetPlayerData(player, RoomAndPlayerProperty.IgnorePoseStreamUntil, PhotonNetwork.Time + TeleportHoldSeconds);
        if (sendTeleport)
            LocalPlayerManager.NetworkPlayerRef.TelegramDispatch.SendTeleportRpc(player, position, rotation);
    }

    public static void TeleportOthers(Vector3 position, Quaternion rotation)
    {
        foreach (Player player in PhotonNetwork.PlayerListOthers)
            TeleportPlayer(player, position, rotation, false);
        LocalPlayerManager.NetworkPlayerRef.TelegramDispatch.SendTeleportRpcToOthers(position, rotation);
    }

    public static void TeleportAll(Vector3 position, Quaternion rotation)
    {
        foreach (Player player in PhotonNetwork.PlayerList)
            TeleportPlayer(player, position, rotation, false);
        LocalPlayerManager.NetworkPlayerRef.TelegramDispatch.SendTeleportRpcToAll(position, rotation);
    }

    static void SetForcedPose(Player player, Vector3 position, Quaternion rotation)
    {
        int seq = GetForcedPoseSeq(player) + 1;
        PhotonPlayerDataHolder.SetPlayerData(player, RoomAndPlayerProperty.ForcedPosePos, position);
        PhotonPlayerDataHolder.SetPlayerData(player, RoomAndPlayerProperty.ForcedPoseRot, rotation);
        PhotonPlayerDataHolder.SetPlayerData(player, RoomAndPlayerProperty.ForcedPoseSeq, seq);
    }

    internal static void RaisePoseAuthorityChanged()
    {
        PoseAuthorityChanged?.Invoke();
    }
}

/// <summary>
/// Tells <see cref="RoomPoseModeration"/> listeners when a player's freeze or forced pose changes.
/// </summary>
public class RoomPoseModerationCallbacks : MonoBehaviourPunCallbacks
{
    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        if (changedProps.ContainsKey(RoomAndPlayerProperty.IsMovementFrozen) || changedProps.ContainsKey(RoomAndPlayerProperty.ForcedPoseSeq)
            || changedProps.ContainsKey(RoomAndPlayerProperty.IgnorePoseStreamUntil))
            RoomPoseModeration.RaisePoseAuthorityChanged();
    }

    public override void OnLeftRoom()
    {
        RoomPoseModeration.RaisePoseAuthorityChanged();
    }
}
