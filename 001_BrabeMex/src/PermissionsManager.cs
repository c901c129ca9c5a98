/*
 * Keeps one static table of Permissions flags for each player in the Photon room. The master
 * client fills it. On creating the room it grants itself every flag. For each player who enters,
 * it stores defaultPermissions and sends that value over the sync_perms telegram, which
 * ReceivePermissions handles on the receiving client. The static helpers then test flags against
 * this table.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class PermissionsManager : MonoBehaviourPunCallbacks, ILazyTelegram
{
    /// <summary>
    /// This table is static, so all instances and callers share it. The helpers index it directly,
    /// so a player with no entry throws KeyNotFoundException. HasPermissions needs every requested
    /// bit: holding SPAWN_ITEMS|PLAY_MEDIA and asking for SPAWN_ITEMS|KICK_OTHERS leaves
    /// SPAWN_ITEMS after the AND, which differs, so the result is false. Asking for no flags is
    /// always true.
    /// </summary>
    static readonly Dictionary<Player, Permissions> globalPermissions = new Dictionary<Player, Permissions>();
    public Permissions defaultPermissions;

    public void LazyRegister()
    {
        Telegram.Register("sync_perms", photonView, (System.Action<int>)ReceivePermissions);
    }

    public override void OnCreatedRoom()
    {
        if (!PhotonNetwork.IsMasterClient) return;

        // when we create the room, set our permissions to max
        globalPermissions[PhotonNetwork.MasterClient] = Permissions.SPAWN_ITEMS | Permissions.ELEVATE_OTHERS | Permissions.KICK_OTHERS | Permissions.EDIT_WHITEBOARDS | Permissions.USE_3D_PEN | Permissions.PLAY_MEDIA | Permissions.LOAD_PLOT_DATA | Permissions.END_SESSION | Permissions.PASS_ADMIN_BARRIERS;
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        // Only the master assigns permissions, so other clients hold just their own entry and the
        // master's.
        if (!PhotonNetwork.IsMasterClient) return;

        globalPermissions[newPlayer] = defaultPermissions;

        // send the new permissions
        photonView.SendTelegram("sync_perms", newPlayer, defaultPermissions);
    }

    /// <summary>
    /// The creator is the only client that runs OnCreatedRoom, so a receiving client rebuilds the
    /// master's full set here. The int is cast back to Permissions.
    /// </summary>
    static void ReceivePermissions(int myPerms)
    {
        // the master client always has full permissions
        globalPermissions[PhotonNetwork.MasterClient] = Permissions.SPAWN_ITEMS | Permissions.ELEVATE_OTHERS | Permissions.KICK_OTHERS | Permissions.EDIT_WHITEBOARDS | Permissions.USE_3D_PEN | Permissions.PLAY_MEDIA | Permissions.LOAD_PLOT_DATA | Permissions.END_SESSION | Permissions.PASS_ADMIN_BARRIERS;

        // set my permissions
        globalPermissions[PhotonNetwork.LocalPlayer] = (Permissions) myPerms;
    }


    // check if the given player has the given permissions
    public static bool HasPermissions(Player player, Permissions permissions) => (globalPermissions[player] & permissions) == permissions;


    // check if the local client has the given permissions
    public static bool LocalHasPermissions(Permissions permissions) => HasPermissions(PhotonNetwork.LocalPlayer, permissions);

    // get the permissions for the given player
    public static Permissions GetPermissions(Player player) => globalPermissions[player];

    // get the permissions for the local player
    public static Permissions GetLocalPermissions() => GetPermissions(PhotonNetwork.LocalPlayer);
}
