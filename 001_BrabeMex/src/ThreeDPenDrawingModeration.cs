/*
 * Bulk deletion of 3D pen drawings, which exist both as Creator Space selection bubbles with the
 * drawing ID and as networked SyncedLinesContainer objects. A host or co-host deletes the Creator
 * Space drawings directly. For the containers, the master client destroys them itself, while any
 * other host sends per-player delete requests plus a sweep request to the master. An optional
 * keepCreator predicate spares drawings whose creator it accepts.
 */
using System;
using System.Linq;
using CreatorSpace;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// Host-only sweep utilities for <see cref="SyncedLinesContainer"/> drawings: Creator Space vs Network ownership.
/// </summary>
public static class ThreeDPenDrawingModeration
{
    /// <summary>
    /// Creator Space bubbles with this combined ID are treated as pen drawings; all other bubbles
    /// are ignored.
    /// </summary>
    public const string DrawingCombinedId = "internal:internal_drawing";

    /// <summary>Host clear from the tablet. Per-player drawing delete (Creator Space + synced lines) is handled by each player.</summary>
    public static void DeleteDrawings(Func<Player, bool> keepCreator = null)
    {
        // Callers who are neither host nor co-host are ignored.
        if (!PhotonPlayerDataHolder.IsLocalHostOrCoHost())
        {
            return;
        }

        DeleteCreatorSpaceDrawings(keepCreator);

        // The master can destroy any view, so it clears the containers in one pass and sends no
        // requests.
        if (PhotonNetwork.IsMasterClient)
        {
            DestroySyncedLineContainers(keepCreator);
            return;
        }

        RequestPlayersDeleteOwnedDrawings(keepCreator);
        // Only whether a filter exists is sent. The master then keeps host and co-host lines
        // rather than applying the caller's predicate.
        RequestMasterSweepSyncedLines(keepCreator != null);
    }

    /// <summary>Delete this client's own drawings only (Creator Space + owned network lines).</summary>
    public static void DeleteLocalOwnedDrawings()
    {
        var local = PhotonNetwork.LocalPlayer;
        if (local == null)
        {
            return;
        }

        // The filter keeps every creator except the local player, so only this client's own
        // drawings are deleted.
        DeleteCreatorSpaceDrawings(creator => !Equals(creator, local));
        DestroySyncedLineContainers(creator => !Equals(creator, local), localOnly: true);
    }

    /// <summary>Master sweeps any leftover Network containers (except host-staff lines when requested).</summary>
    public static void MasterSweepSyncedLineContainers(bool keepHostStaff)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // Passing null as the filter destroys every container; otherwise host and co-host lines
        // are kept.
        DestroySyncedLineContainers(keepHostStaff ? PhotonPlayerDataHolder.IsPlayerHostOrCoHost : null);
    }

    private static void DeleteCreatorSpaceDrawings(Func<Player, bool> keepCreator)
    {
        // The loop walks a snapshot array, so deleting bubbles does not change the sequence being
        // iterated.
        foreach (var bubble in SelectionBubble.Registry.GetBubbles().ToArray())
        {
            if (bubble == null || bubble.Info == null || bubble.Info.CombinedID != DrawingCombinedId)
            {
                continue;
            }

            if (keepCreator != null && keepCreator(bubble.GetInstanceCreator()))
            {
                continue;
            }

            CreatorRoomObjectSpawner.DeleteSpawnable(bubble);
        }
    }

    private static void DestroySyncedLineContainers(Func<Player, bool> keepCreator, bool localOnly = false)
    {
        foreach (var container in UnityEngine.Object.FindObjectsByType<SyncedLinesContainer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (!container)
            {
                continue;
            }

            var pView = container.photonView;
            if (!pView)
            {
                continue;
            }

            // Outside a room, or when the creator has left, the filter receives null.
            var creator = PhotonNetwork.CurrentRoom != null
                ? PhotonNetwork.CurrentRoom.GetPlayer(pView.CreatorActorNr)
                : null;

            if (keepCreator != null && keepCreator(creator))
            {
                continue;
            }

            // A local-only sweep skips views owned by others, even on the master.
            if (localOnly && !pView.IsMine)
            {
                continue;
            }

            // Only the owner or the master client may network-destroy a view, so other views are
            // skipped.
            if (!pView.IsMine && !PhotonNetwork.IsMasterClient)
            {
                continue;
            }

            PhotonNetwork.Destroy(pView);
        }
    }

    /// <summary>
    /// The spawner is taken from the local network player if there is one; otherwise it is searched
    /// for in the scene.
    /// </summary>
    private static NetworkPlayerSpawner GetSpawner()
    {
        if (LocalPlayerManager.NetworkPlayerRef)
        {
            return LocalPlayerManager.NetworkPlayerRef.networkPlayerSpawner;
        }

        return UnityEngine.Object.FindFirstObjectByType<NetworkPlayerSpawner>();
    }

    private static void RequestPlayersDeleteOwnedDrawings(Func<Player, bool> keepCreator)
    {
        var spawner = GetSpawner();
        if (spawner?.NetworkPlayerList == null)
        {
            return;
        }

        foreach (var kvp in spawner.NetworkPlayerList)
        {
            var player = kvp.Key;
            var netPlayer = kvp.Value;
            if (player == null || netPlayer == null || netPlayer.TelegramDispatch == null)
            {
                continue;
            }

            if (keepCreator != null && keepCreator(player))
            {
                continue;
            }

            netPlayer.TelegramDispatch.RequestDeleteDrawings(player);
        }
    }

    private static void RequestMasterSweepSyncedLines(bool keepHostStaff)
    {
        var master = PhotonNetwork.MasterClient;
        if (master == null)
        {
            return;
        }

        var spawner = GetSpawner();
        if (spawner?.NetworkPlayerList == null)
        {
            return;
        }

        // The request goes through the master's own network player, and nothing is sent if that
        // player has no entry.
        if (!spawner.NetworkPlayerList.TryGetValue(master, out var masterPlayer) || masterPlayer == null)
        {
            return;
        }

        masterPlayer.TelegramDispatch.RequestSweepPenDrawings(keepHostStaff);
    }
}
