/*
 * Tracks which player has claimed a networked property and which players may use it.
 * PropertyManager syncs its owner through Photon's observed serialization and transfers PhotonView
 * ownership on a claim. PropertyPermissionHandler keeps whitelist and blacklist membership and
 * keeps the two lists exclusive: adding a player to one list removes them from the other.
 */
using Autohand;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PropertyManager : MonoBehaviour, IPunObservable
{
    public PhotonView PView;
    public PropertyPermissionHandler PermissionHandler = new PropertyPermissionHandler();

    public UnityEvent OnClaimed;

    public UnityEvent<Player> OnClaim;
    public UnityEvent<Player> OnUnclaim;

    private Player owner;

    /// <summary>
    /// Photon writes on the view's owner and reads on the other clients, so the owner's value
    /// overwrites everyone else's.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(owner);
        }
        else if (stream.IsReading)
        {
            owner = (Player)stream.ReceiveNext();
        }
    }

    public void ClaimProperty()
    {
        // A claim succeeds only while no owner is known locally.
        if (owner != null)
            return;

        // Ownership moves first, so this client becomes the writer of the owner value it sets
        // next.
        PView.TransferOwnership(PhotonNetwork.LocalPlayer);
        owner = PhotonNetwork.LocalPlayer;
        PermissionHandler.WhitelistPlayer(PhotonNetwork.LocalPlayer);
        OnClaim?.Invoke(PhotonNetwork.LocalPlayer);
    }

    public void UnClaimProperty(Player player)
    {
        // Clears the owner whichever player is passed, but removes permissions only for that
        // player.
        owner = null;
        PermissionHandler.RemovePlayerFromAllLists(player);
        OnUnclaim?.Invoke(player);
    }

    public void AddPlayer(Player player)
    {
        PermissionHandler.WhitelistPlayer(player);
    }

    public void RemovePlayer(Player player)
    {
        PermissionHandler.RemovePlayerFromAllLists(player);
    }
}

public class PropertyPermissionHandler
{
    public PlayerList players;

    public bool IsWhitelisted(Player player)
    {
        // Lists are created on first use, so a handler whose lists were never set answers false.
        players.Whitelist ??= new List<Player>();

        return players.Whitelist.Contains(player);
    }

    public bool IsBlacklisted(Player player)
    {
        players.Blacklist ??= new List<Player>();

        return players.Blacklist.Contains(player);
    }

    public void WhitelistPlayer(Player player)
    {
        players.Whitelist ??= new List<Player>();
        players.Blacklist ??= new List<Player>();

        // Does nothing if the player is already whitelisted; otherwise it moves the player out of
        // the blacklist first.
        if (!players.Whitelist.Contains(player))
        {
            if (players.Blacklist.Contains(player))
            {
                players.Blacklist.Remove(player);
            }

            players.Whitelist.Add(player);
        }
    }

    public void RemovePlayerFromAllLists(Player player)
    {
        players.Whitelist ??= new List<Player>();
        players.Blacklist ??= new List<Player>();

        if (players.Blacklist.Contains(player))
        {
            players.Blacklist.Remove(player);
        }

        if (players.Whitelist.Contains(player))
        {
            players.Whitelist.Remove(player);
        }
    }

    public void BlacklistPlayer(Player player)
    {
        players.Whitelist ??= new List<Player>();
        players.Blacklist ??= new List<Player>();

        // Mirrors WhitelistPlayer, so a blacklisted player is never also whitelisted.
        if (!players.Blacklist.Contains(player))
        {
            if (players.Whitelist.Contains(player))
            {
                players.Whitelist.Remove(player);
            }

            players.Blacklist.Add(player);
        }
    }
}
