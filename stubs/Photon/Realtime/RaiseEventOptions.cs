// Stands in for Photon.Realtime.RaiseEventOptions, ReceiverGroup and EventCaching: who an event raised with PhotonNetwork.RaiseEvent reaches.
namespace Photon.Realtime
{
    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    public enum EventCaching : byte
    {
        DoNotCache = 0,
        MergeCache = 1,
        ReplaceCache = 2,
        RemoveCache = 3,
        AddToRoomCache = 4,
        AddToRoomCacheGlobal = 5,
        RemoveFromRoomCache = 6,
        RemoveFromRoomCacheForActorsLeft = 7,
        SliceIncreaseIndex = 10,
        SliceSetIndex = 11,
        SliceCachePurgeIndex = 12,
        SliceCachePurgeUpToIndex = 13
    }

    /// <summary>
    /// Only these three fields exist here; Photon's class also has others, such as InterestGroup
    /// and Flags.
    /// </summary>
    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();

        public EventCaching CachingOption;
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }
}
