using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// The host's hold on players' poses. A frozen player (player property "IsMovementFrozen") has their
/// own pose stream ignored by everyone; the pose others show for them is the one the host forced
/// (player properties "ForcedPose": position and rotation as seven floats, "ForcedPoseSeq": bumped
/// each time a pose is forced, so each is applied once). The host forces a pose by teleporting a
/// player, or by latching where a frozen player stood when frozen.
/// </summary>
public static class RoomPoseModeration
{
    const string FrozenKey = "IsMovementFrozen";
    const string PoseKey = "ForcedPose";
    const string SeqKey = "ForcedPoseSeq";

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
        return player != null && player.CustomProperties.TryGetValue(FrozenKey, out object value) && value is bool frozen && frozen;
    }

    /// <summary>A frozen player's own pose stream is not followed.</summary>
    public static bool ShouldIgnorePoseStream(Player player)
    {
        return IsMovementFrozen(player);
    }

    public static int GetForcedPoseSeq(Player player)
    {
        return player != null && player.CustomProperties.TryGetValue(SeqKey, out object value) && value is int seq ? seq : 0;
    }

    public static bool TryGetForcedPose(Player player, out Vector3 position, out Quaternion rotation)
    {
        position = default;
        rotation = Quaternion.identity;
        if (player == null || !player.CustomProperties.TryGetValue(PoseKey, out object value) || !(value is float[] pose) || pose.Length != 7)
            return false;
        position = new Vector3(pose[0], pose[1], pose[2]);
        rotation = new Quaternion(pose[3], pose[4], pose[5], pose[6]);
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
            Debug.Log($"Latched the frozen pose of {player.NickName} at {networkPlayer.root.position}");
        return true;
    }

    /// <summary>
    /// Moves a player: a frozen player is held at the new pose, and with <paramref name="sendTeleport"/>
    /// the player's own client is told to move there.
    /// </summary>
    public static void TeleportPlayer(Player player, Vector3 position, Quaternion rotation, bool sendTeleport)
    {
        if (player == null)
            return;
        if (IsMovementFrozen(player))
            SetForcedPose(player, position, rotation);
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
        player.SetCustomProperties(new Hashtable
        {
            { PoseKey, new[] { position.x, position.y, position.z, rotation.x, rotation.y, rotation.z, rotation.w } },
            { SeqKey, GetForcedPoseSeq(player) + 1 }
        });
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
        if (changedProps.ContainsKey("IsMovementFrozen") || changedProps.ContainsKey("ForcedPose") || changedProps.ContainsKey("ForcedPoseSeq"))
            RoomPoseModeration.RaisePoseAuthorityChanged();
    }

    public override void OnLeftRoom()
    {
        RoomPoseModeration.RaisePoseAuthorityChanged();
    }
}
