/*
 * Pairs a whitelist and a blacklist of Photon Realtime players.
 */
using System.Collections.Generic;
using Photon.Realtime;

public struct PlayerList
{
    public List<Player> Whitelist;
    public List<Player> Blacklist;
}
