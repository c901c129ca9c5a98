// Stands in for Photon.Realtime.Player: an actor in the room on this machine, with its nickname and custom properties.
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class Player
    {
        internal Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        // The room this actor is in (null outside a room).
        internal Room RoomReference;

        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public string NickName { get; set; } = "";
        // Actors here never leave the room inactive: the room is on this machine.
        public bool IsInactive { get { return false; } }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        public bool IsMasterClient { get { return RoomReference != null && RoomReference.MasterClientId == ActorNumber; } }

        // The changes merge into CustomProperties (a null value removes its key); in a room OnPlayerPropertiesUpdate follows next frame.
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, WebFlags webFlags = null)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            if (!PropertyTable.Matches(CustomProperties, expectedProperties)) return false;
            Hashtable changed = PropertyTable.Merge(CustomProperties, propertiesToSet);
            if (RoomReference != null)
            {
                Player target = this;
                PhotonNetwork.Callbacks.Later<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(target, changed));
            }
            return true;
        }

        public override string ToString() { return "#" + ActorNumber.ToString("00") + " '" + NickName + "'"; }
    }

    // Stands in for Photon.Realtime.WebFlags: how a property change is forwarded to web hooks (there are none here).
    public class WebFlags { }

    // Merges property changes as the server does: a null value removes its key; an expected value must match first.
    static class PropertyTable
    {
        internal static bool Matches(Hashtable current, Hashtable expected)
        {
            if (expected == null) return true;
            foreach (var pair in expected)
                if (!Equals(current[pair.Key], pair.Value)) return false;
            return true;
        }

        internal static Hashtable Merge(Hashtable target, Hashtable changes)
        {
            var changed = new Hashtable();
            foreach (var pair in changes)
            {
                if (pair.Key == null) continue;
                if (pair.Value == null) target.Remove(pair.Key);
                else target[pair.Key] = pair.Value;
                changed[pair.Key] = pair.Value;
            }
            return changed;
        }
    }
}
