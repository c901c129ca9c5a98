// Stands in for Photon.Realtime.RoomOptions, TypedLobby and TypedLobbyInfo: how a room is made and which lobby lists it.
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public int MaxPlayers;
        public int PlayerTtl;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby = new string[0];
    }

    public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

    public class TypedLobby
    {
        public string Name;
        public LobbyType Type;
        internal static readonly TypedLobby Default = new TypedLobby();
    }

    public class TypedLobbyInfo : TypedLobby { }
}
