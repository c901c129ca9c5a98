// Stands in for ExitGames.Client.Photon.PhotonPeer (with ConnectionProtocol and TrafficStatsGameLevel): a connection's settings, and the custom types Protocol may serialize.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1, WebSocket = 4, WebSocketSecure = 5 }

    public delegate byte[] SerializeMethod(object customObject);
    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    public class PhotonPeer
    {
        public ConnectionProtocol UsedProtocol { get; } = ConnectionProtocol.Udp;
        public ConnectionProtocol TransportProtocol { get; set; } = ConnectionProtocol.Udp;
        public int TimePingInterval { get; set; } = 1000;
        // Nothing is sent over a network here: the server is this machine, and the counters stay at zero.
        public string ServerAddress { get { return null; } }
        public TrafficStatsGameLevel TrafficStatsGameLevel { get; } = new TrafficStatsGameLevel();

        internal static readonly Dictionary<Type, CustomType> TypeDict = new Dictionary<Type, CustomType>();
        internal static readonly Dictionary<byte, CustomType> CodeDict = new Dictionary<byte, CustomType>();

        // A type and a code can each be registered once; false when either is taken.
        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            if (customType == null || serializeMethod == null || constructor == null) return false;
            lock (TypeDict)
            {
                if (TypeDict.ContainsKey(customType) || CodeDict.ContainsKey(code)) return false;
                var entry = new CustomType { Type = customType, Code = code, Serialize = serializeMethod, Deserialize = constructor };
                TypeDict[customType] = entry;
                CodeDict[code] = entry;
                return true;
            }
        }

        internal class CustomType
        {
            public Type Type;
            public byte Code;
            public SerializeMethod Serialize;
            public DeserializeMethod Deserialize;
        }
    }

    public class TrafficStatsGameLevel
    {
        public int TotalIncomingByteCount { get; }
        public int TotalIncomingMessageCount { get; }
        public int TotalOutgoingByteCount { get; }
        public int TotalOutgoingMessageCount { get; }
    }
}
