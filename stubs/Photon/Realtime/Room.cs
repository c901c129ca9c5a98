// Stands in for Photon.Realtime.RoomInfo and Room: the room on this machine, its actors and its custom properties.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class RoomInfo
    {
        protected internal Hashtable customProperties = new Hashtable();

        public string Name { get; internal set; }
        public virtual int PlayerCount { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public bool IsOpen { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public Hashtable CustomProperties { get { return customProperties; } }
        // True when a lobby's room list drops the room; no room is listed on this machine.
        public bool RemovedFromList { get; internal set; }

        public override string ToString() { return "Room: '" + Name + "' " + (IsVisible ? "visible" : "hidden") + "," + (IsOpen ? "open" : "closed") + " " + MaxPlayers + " players."; }
    }

    public class Room : RoomInfo
    {
        internal Room(string name, RoomOptions options, bool isOffline)
        {
            Name = name;
            IsOffline = isOffline;
            if (options != null)
            {
                MaxPlayers = options.MaxPlayers;
                IsOpen = options.IsOpen;
                IsVisible = options.IsVisible;
                if (options.CustomRoomProperties != null) PropertyTable.Merge(customProperties, options.CustomRoomProperties);
            }
        }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }
        public bool IsOffline { get; }
        public override int PlayerCount { get { return Players.Count; } internal set { } }

        public Player GetPlayer(int id)
        {
            return Players.TryGetValue(id, out var player) ? player : null;
        }

        internal void Add(Player player)
        {
            Players[player.ActorNumber] = player;
            player.RoomReference = this;
            // The first player added becomes master client here, while in Photon the server names
            // the master client.
            if (MasterClientId == 0) MasterClientId = player.ActorNumber;
        }

        internal Player[] SortedPlayers() { return Players.Values.OrderBy(p => p.ActorNumber).ToArray(); }

        // The changes merge into CustomProperties (a null value removes its key); OnRoomPropertiesUpdate follows next frame.
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, WebFlags webFlags = null)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            if (!PropertyTable.Matches(customProperties, expectedProperties)) return false;
            Hashtable changed = PropertyTable.Merge(customProperties, propertiesToSet);
            PhotonNetwork.Callbacks.Later<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed));
            return true;
        }
    }
}
