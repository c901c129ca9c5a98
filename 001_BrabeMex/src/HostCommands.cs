/*
 * Host-side room control panel. When the module is entered, it initializes each configured room
 * command button. On joining a room or on a room property change, it refreshes the commands tied
 * to the changed properties. When a regular player's co-host flag changes, it re-syncs that
 * player's room-tied and staff-exempt properties. It also exposes button actions: teleport all,
 * mute all, toggle nametags, and deleting spawnables and 3D pen drawings, most of which return
 * silently unless the local player is host or co-host.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

public class HostCommands : VXRLCallbacksPun
{
    public RoomAndPlayerCommands.RoomCommand[] hostCommands;

    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        foreach (RoomAndPlayerCommands.RoomCommand c in hostCommands)
        {
            c.InitButton();
        }
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        RefreshCommandTexts(propertiesThatChanged);
    }

    public override void OnJoinedRoom()
    {
        RefreshCommandTexts(null);
    }

    public override void OnPlayerPropertiesUpdate(Photon.Realtime.Player targetPlayer, Hashtable changedProps)
    {
        // When a player's co-host property changes, re-sync their Room-Tied and Staff-Exempt properties
        if (targetPlayer == null || changedProps == null || !changedProps.ContainsKey("IsCoHost"))
        {
            return;
        }

        // Don't sync for co-hosts or the master client/host
        if (PhotonPlayerDataHolder.IsPlayerCoHost(targetPlayer) || targetPlayer.IsMasterClient)
        {
            return;
        }

        // Only sync if we're the master client (host) or setting our own properties
        if (!PhotonNetwork.IsMasterClient && !targetPlayer.IsLocal)
        {
            return;
        }

        // Sync Room-Tied and Staff-Exempt properties to ensure player matches room state
        RoomAndPlayerCommands.SyncPlayerToRoomTiedStaffExemptProperties(targetPlayer, hostCommands);
    }

    /// <summary>
    /// A null table means refresh everything, as on joining a room. Commands with an empty property
    /// string refresh on every update; the rest refresh only when their own key appears in the
    /// changed table.
    /// </summary>
    void RefreshCommandTexts(Hashtable propertiesThatChanged)
    {
        if (hostCommands == null)
        {
            return;
        }

        foreach (RoomAndPlayerCommands.RoomCommand command in hostCommands)
        {
            if (command == null)
            {
                continue;
            }

            if (propertiesThatChanged == null ||
                string.IsNullOrEmpty(command.propertyString) ||
                propertiesThatChanged.ContainsKey(command.propertyString))
            {
                command.RefreshFromProperties();
            }
        }
    }

    // ------ TELEGRAM COMMANDS HERE

    public void TeleportAll()
    {
        LocalPlayerManager.NetworkPlayerRef.TelegramDispatch.RequestTeleportAllToYou();
    }

    public void TeleportAllToSpawn()
    {
        // The destination is the spawn point cached on the local player manager, and the request
        // goes out through the local network player's telegram dispatch.
        Transform spawnPoint = LocalPlayerManager.GetInstance.spawnPointCache;
        LocalPlayerManager.NetworkPlayerRef.TelegramDispatch.RequestTeleportAllToPoint(spawnPoint.position, spawnPoint.rotation);
    }

    public void MuteAll()
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
        {
            return;
        }
        // Writes the shared "IsMuted" player data for every player in the room except hosts and
        // co-hosts, so staff are never muted by this command.
        foreach (var p in PhotonNetwork.PlayerList)
        {
            if (!PhotonPlayerDataHolder.IsPlayerHostOrCoHost(p))
            {
                PhotonPlayerDataHolder.SetPlayerData(p, "IsMuted", true);
            }
        }
    }

    public void ToggleNametags()
    {
        // Only flips a local flag and writes no network property, so the change affects this
        // client alone.
        LocalPlayerManager.GetInstance.HideNameTags = !LocalPlayerManager.GetInstance.HideNameTags;
    }

    public void SpawnableDeleteAll()
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
        {
            return;
        }

        if (VXRLMenu.Initialized)
        {
            VXRLMenu.NonLobby.SpawnableMenuLinker.DeleteAll(true);
        }
    }

    public void SpawnableDeleteNonHost()
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
        {
            return;
        }

        // The registry is copied to an array first, so deleting spawnables inside the loop does
        // not alter the sequence being iterated.
        CreatorSpace.SelectionBubble[] bubbles = CreatorSpace.SelectionBubble.Registry.GetBubbles().ToArray();
        foreach (var bubble in bubbles)
        {
            if (!PhotonPlayerDataHolder.IsPlayerHostOrCoHost(bubble.GetInstanceCreator()))
            {
                CreatorSpace.CreatorRoomObjectSpawner.DeleteSpawnable(bubble);
            }
        }
    }

    public void ThreeDPenDeleteAll()
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
        {
            return;
        }

        // Passes null here, while the non-host variant below passes the host-or-co-host check as
        // the argument.
        ThreeDPenDrawingModeration.DeleteDrawings(null);
    }

    public void ThreeDPenDeleteNonHost()
    {
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
        {
            return;
        }

        ThreeDPenDrawingModeration.DeleteDrawings(PhotonPlayerDataHolder.IsPlayerHostOrCoHost);
    }
}
