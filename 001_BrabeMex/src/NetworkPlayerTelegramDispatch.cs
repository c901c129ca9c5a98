/*
 * Routes host moderation actions to other players' clients as named telegrams carried over this
 * object's photonView. LazyRegister binds each telegram name to a private handler. The public
 * Request and Send methods check the local player's role before sending to one player, to everyone
 * else, to all, or to the master client. Each receiving handler checks the sender's role again
 * before acting. A handler is reached only through the name it was registered under, so each
 * registered name must match the string used by the sending call.
 */
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Startup;

public class NetworkPlayerTelegramDispatch : MonoBehaviourPun, ILazyTelegram
{
    /// <summary>
    /// Each delegate's parameter types must match the arguments its sending call passes; for
    /// example, RequestTeleport sends a position and a rotation, matching Action&lt;Vector3,
    /// Quaternion&gt;.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("RequestTeleport", photonView, new System.Action<Vector3, Quaternion>(TeleportRPC));
        Telegram.Register("RequestPoliteLeave", photonView, new System.Action(PoliteLeaveRPC));
        Telegram.Register("RequestKickLeave", photonView, new System.Action<string, string>(KickLeaveRPC));
        Telegram.Register("RequestDeleteSpawnables", photonView, new System.Action(DeleteSpawnablesRPC));
        Telegram.Register("RequestDeleteDrawings", photonView, new System.Action(DeleteDrawingsRPC));
        Telegram.Register("RequestSweepPenDrawings", photonView, new System.Action<bool>(SweepPenDrawingsRPC));
        Telegram.Register("RequestStartDownload", photonView, new System.Action<string>(StartDownloadRPC));
        Telegram.Register("RequestAbortDownload", photonView, new System.Action(AbortDownloadRPC));
    }

    /// <summary>
    /// Takes the body position but the head rotation, so the target lands where the caller stands
    /// and faces the way the caller is looking.
    /// </summary>
    public void RequestTeleportToYou(Player player)
    {
        var pos = LocalPlayerManager.GetInstance.aHPlayer.transform.position;
        var rot = LocalPlayerManager.GetInstance.GetLocalHead.rotation;
        RoomPoseModeration.TeleportPlayer(player, pos, rot, true);
    }

    public void RequestTeleportAllToYou()
    {
        var pos = LocalPlayerManager.GetInstance.aHPlayer.transform.position;
        var rot = LocalPlayerManager.GetInstance.GetLocalHead.rotation;
        RoomPoseModeration.TeleportOthers(pos, rot);
    }

    public void RequestTeleportToPoint(Vector3 pos, Quaternion rot, Player player)
    {
        RoomPoseModeration.TeleportPlayer(player, pos, rot, true);
    }

    public void RequestTeleportAllToPoint(Vector3 pos, Quaternion rot)
    {
        RoomPoseModeration.TeleportAll(pos, rot);
    }

    /// <summary>
    /// Returns silently unless the local player is host or co-host; TeleportRPC repeats the role
    /// check on the receiving side.
    /// </summary>
    public void SendTeleportRpc(Player player, Vector3 pos, Quaternion rot)
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
            return;
        photonView.SendTelegram("RequestTeleport", player, pos, rot);
    }

    public void SendTeleportRpcToOthers(Vector3 pos, Quaternion rot)
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
            return;
        photonView.SendTelegram("RequestTeleport", RpcTarget.Others, pos, rot);
    }

    /// <summary>
    /// With RpcTarget.All, the caller's own TeleportRPC also runs, so the caller is moved to the
    /// point too; the Others variant above leaves the caller in place.
    /// </summary>
    public void SendTeleportRpcToAll(Vector3 pos, Quaternion rot)
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
            return;
        photonView.SendTelegram("RequestTeleport", RpcTarget.All, pos, rot);
    }

    /// <summary>
    /// Ignores telegrams from plain clients, even when they reach this handler.
    /// </summary>
    private void TeleportRPC(Vector3 pos, Quaternion rot) // RequestTeleport
    {
        if (!Telegram.WasSentByHostOrCoHost)
            return;
        LocalPlayerManager.GetInstance.ManualTeleportPlayer(pos, rot);
    }

    /// <summary>
    /// Only the master client may send this, and only to Others, so the host remains in the room
    /// while everyone else leaves.
    /// </summary>
    public void RequestPoliteLeave()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;
        photonView.SendTelegram("RequestPoliteLeave", RpcTarget.Others, System.Array.Empty<object>());
    }

    /// <summary>
    /// This method does no local role check itself; the kick is handed to RoomKickModeration.
    /// </summary>
    public void RequestKickLeave(Player player)
    {
        RoomKickModeration.Kick(player, RoomKickReason.HostMenu, "");
    }

    public void SendKickLeaveRpc(Player player, string reason, string details)
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
            return;
        // Null reason or details are sent as empty strings, so KickLeaveRPC always receives two
        // non-null strings.
        photonView.SendTelegram("RequestKickLeave", player, reason ?? "", details ?? "");
    }

    private void PoliteLeaveRPC() // RequestPoliteLeave
    {
        if (!Telegram.WasSentByMasterClient)
            return;

        VXRLJoinState.Instance.EnterI_Leaving("common_room_closed", "Host closed the room");
    }

    private void KickLeaveRPC(string reason, string details) // RequestKickLeave
    {
        if (!Telegram.WasSentByHostOrCoHost)
            return;

        Player sender = Telegram.LastTelegramSender;
        // A sender with NickName "P1" and ActorNumber 4 gives "P1#4"; details are appended after a
        // space only when non-empty.
        string senderInfo = sender != null ? $"{sender.NickName}#{sender.ActorNumber}" : "unknown";
        string logDetails = $"Kick Leave RPC reason={reason} by={senderInfo}";
        if (!string.IsNullOrEmpty(details))
            logDetails += $" {details}";

        VXRLJoinState.Instance.EnterI_Leaving("vxrl_download_lobby_reason_kicked", logDetails);
    }

    public void RequestDeleteSpawnables(Player player)
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
            return;
        photonView.SendTelegram("RequestDeleteSpawnables", player);
    }

    private void DeleteSpawnablesRPC() // RequestDeleteSpawnables
    {
        if (!Telegram.WasSentByHostOrCoHost)
            return;
        // If the menu is not initialized yet, the request is dropped rather than kept for later.
        if (VXRLMenu.Initialized)
            VXRLMenu.NonLobby.SpawnableMenuLinker.DeleteAll(false);
    }

    public void RequestDeleteDrawings(Player player)
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
            return;
        photonView.SendTelegram("RequestDeleteDrawings", player);
    }

    private void DeleteDrawingsRPC() // RequestDeleteDrawings
    {
        if (!Telegram.WasSentByHostOrCoHost)
            return;
        ThreeDPenDrawingModeration.DeleteLocalOwnedDrawings();
    }

    public void RequestSweepPenDrawings(bool keepHostStaff)
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
            return;
        // Sent only to the master client, which runs the sweep for the room; keepHostStaff is
        // passed through unchanged.
        photonView.SendTelegram("RequestSweepPenDrawings", PhotonNetwork.MasterClient, keepHostStaff);
    }

    private void SweepPenDrawingsRPC(bool keepHostStaff) // RequestSweepPenDrawings
    {
        if (!Telegram.WasSentByHostOrCoHost)
            return;
        ThreeDPenDrawingModeration.MasterSweepSyncedLineContainers(keepHostStaff);
    }

    public void RequestStartDownload(LabPageItem item)
    {
        RequestStartDownload(item.GetModuleInfo);
    }
    public void RequestStartDownload(VXRLModuleInfo moduleInfo)
    {
        if (!PhotonNetwork.IsMasterClient)
            return;
        // Only the module ID travels; receivers look it up in OfficialModuleListHolder.Modules, so
        // every client needs the same ID in its list.
        photonView.SendTelegram("RequestStartDownload", RpcTarget.Others, moduleInfo.ModuleID);
    }

    public void RequestAbortDownload()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;
        photonView.SendTelegram("RequestAbortDownload", RpcTarget.Others);
    }

    private void StartDownloadRPC(string moduleID) // RequestStartDownload
    {
        if (!Telegram.WasSentByMasterClient)
            return;
        OfficialModuleListHolder.Modules[moduleID].Download();
    }

    private void AbortDownloadRPC() // RequestAbortDownload
    {
        if (!Telegram.WasSentByMasterClient)
            return;
        VXRLDownloadState.Instance.AbortCurrentDownload("AbortDownloadRPC");
    }
}
