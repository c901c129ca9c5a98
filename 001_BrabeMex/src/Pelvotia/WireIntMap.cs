/*
 * Stores directed wire connections between sockets, each identified by an (ID, SocketIndex) int
 * pair. Two indexes are kept in step: ForwardConnections maps each sender to its receivers and
 * ReverseConnections maps each receiver to its senders. AddConnection and RemoveConnection update
 * both indexes together. Serialize writes only the forward index, and Deserialize rebuilds both by
 * replaying AddConnection. Remap builds a translated copy through a Remapper delegate, and Merge
 * adds another map's connections into this one. Because this is a struct whose dictionaries are
 * created on first access, a copy taken before that access gets its own dictionaries, while copies
 * taken afterwards share the same ones.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Pelvotia
{
    /// <summary>
    /// Portable wire mapping class that uses UIDs and socket indices to
    /// store connections between wires.
    /// </summary>
    public struct WireIntMap
    {
        /// <summary>
        /// Serializes a wire map into a byte array.
        /// </summary>
        /// <param name="data">WireIntMap (data) to serialize.</param>
        /// <returns>Binary data of the serialized map.</returns>
        public static byte[] Serialize(object data)
        {
            // Binary layout, all Int32: sender count, then for each sender its ID, SocketIndex and
            // receiver count, followed by an ID and SocketIndex for each receiver. For example,
            // [1:0] wired to [2:0] and [3:1] gives 4+4+4+4+2×8 = 32 bytes.
            WireIntMap wireMap = (WireIntMap)data;
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // Count is the number of distinct senders, not the number of connections, so
                    // it matches the outer loop below.
                    writer.Write(wireMap.Count);
                    foreach ((Socket sender, LoopSet<Socket> receivers) in wireMap.ForwardConnections)
                    {
                        writer.Write(sender.ID);
                        writer.Write(sender.SocketIndex);
                        writer.Write(receivers.Count);
                        foreach (Socket receiver in receivers)
                        {
                            writer.Write(receiver.ID);
                            writer.Write(receiver.SocketIndex);
                        }
                    }
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads a binary set of data and recreates its serialized WireIntMap.
        /// </summary>
        /// <param name="bytes">Serialized data.</param>
        /// <returns>WireIntMap (data) of the serialized data.</returns>
        public static object Deserialize(byte[] bytes)
        {
            WireIntMap connectionMap = new WireIntMap();
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    // This value counts senders, and the inner loop reads each sender's receivers;
                    // a sender written with zero receivers produces no entry. Data that ends early
                    // makes BinaryReader throw EndOfStreamException.
                    int numConnections = reader.ReadInt32();
                    for (int i = 0; i < numConnections; i++)
                    {
                        int senderId = reader.ReadInt32();
                        int senderIndex = reader.ReadInt32();
                        int numReceivers = reader.ReadInt32();
                        for (int j = 0; j < numReceivers; j++)
                        {
                            int receiverId = reader.ReadInt32();
                            int receiverIndex = reader.ReadInt32();
                            // Going through AddConnection fills the reverse index, which the byte
                            // format does not store.
                            connectionMap.AddConnection(new Socket(senderId, senderIndex), new Socket(receiverId, receiverIndex));
                        }
                    }
                    return connectionMap;
                }
            }
        }

        /// <summary>
        /// Represents a connection between wires
        /// by their UID and socket index.
        /// </summary>
        public readonly struct Socket : IEquatable<Socket>
        {
            public readonly int ID;
            public readonly int SocketIndex;

            /// <summary>
            /// Gets the registered socket from the socket view system.
            /// </summary>
            public ISocket GetRegisteredSocket()
            {
                // Looks the socket up first by ID and then by SocketIndex, returning null if
                // either level has no entry.
                if (WiringManager.SocketsByViewId.ContainsKey(ID)
                    && WiringManager.SocketsByViewId[ID].ContainsKey(SocketIndex))
                {
                    return WiringManager.SocketsByViewId[ID][SocketIndex];
                }
                return null;
            }

            public bool RemapId(Remapper remap, out Socket remapped)
            {
                if (!remap(ID, out int next))
                {
                    // On failure the out value is the default socket [0:0], so callers must check
                    // the return value.
                    remapped = default;
                    return false;
                }
                remapped = new Socket(next, SocketIndex);
                return true;
            }

            public Socket(int id, int socketIndex)
            {
                ID = id;
                SocketIndex = socketIndex;
            }

            public bool Equals(Socket other)
            {
                return ID == other.ID && SocketIndex == other.SocketIndex;
            }

            public override string ToString() => $"[{ID}:{SocketIndex}]";
            public override bool Equals(object obj) => obj is Socket other && Equals(other);
            /// <summary>
            /// Hashing and equality both use ID and SocketIndex, which is what lets Socket act as a
            /// dictionary and set key.
            /// </summary>
            public override int GetHashCode() => HashCode.Combine(ID, SocketIndex);
            public static bool operator ==(Socket a, Socket b) => a.ID == b.ID && a.SocketIndex == b.SocketIndex;
            public static bool operator !=(Socket a, Socket b) => !(a == b);
        }

        /// <summary>
        /// Both fields stay null until the matching property is first read, since a default struct
        /// cannot initialise them.
        /// </summary>
        private LoopDictionary<Socket, LoopSet<Socket>> _forwardConnections;
        private LoopDictionary<Socket, LoopSet<Socket>> _reverseConnections;

        public LoopDictionary<Socket, LoopSet<Socket>> ForwardConnections
        {
            get
            {
                if (_forwardConnections == null)
                    _forwardConnections = new LoopDictionary<Socket, LoopSet<Socket>>();
                return _forwardConnections;
            }
        }
        public LoopDictionary<Socket, LoopSet<Socket>> ReverseConnections
        {
            get
            {
                if (_reverseConnections == null)
                    _reverseConnections = new LoopDictionary<Socket, LoopSet<Socket>>();
                return _reverseConnections;
            }
        }

        /// <summary>
        /// Reading ForwardConnections creates the dictionary, so the null fallback here never
        /// applies; an empty map gives 0.
        /// </summary>
        public int Count => ForwardConnections?.Count ?? 0;

        /// <summary>
        /// Iterates through all connections in the map.
        /// </summary>
        /// <returns>IEnumerable of sender&gt;receiver keypairs.</returns>
        public IEnumerable<(Socket sender, Socket receiver)> ForAllConnections()
        {
            // This check runs on first enumeration, not when the method is called, because the
            // method is an iterator.
            if (Count == 0)
                yield break;
            foreach ((Socket sender, LoopSet<Socket> receivers) in ForwardConnections)
            {
                foreach (Socket receiver in receivers)
                {
                    yield return (sender, receiver);
                }
            }
        }

        /// <summary>
        /// Remaps all IDs in the dictionary using a user-defined key/value mapping.
        /// The mapping outputs a 'false' match if the key was not found.
        /// </summary>
        /// <param name="remapper">Remapper</param>
        /// <returns>New using remapped Ids</returns>
        public WireIntMap Remap(Remapper remapper)
        {
            // The source map is left unchanged. For example, with a remapper that maps only 1→10,
            // [1:0]→[1:2] becomes [10:0]→[10:2], and [1:0]→[2:0] is dropped because 2 has no
            // mapping.
            WireIntMap remapped = new WireIntMap();
            foreach ((Socket sender, Socket receiver) connection in ForAllConnections())
            {
                Socket sender = connection.sender;
                Socket receiver = connection.receiver;
                // A connection is kept only if both ends remap; if the sender fails, the receiver
                // is not tried.
                if (sender.RemapId(remapper, out Socket newSender) && receiver.RemapId(remapper, out Socket newReceiver))
                {
                    remapped.AddConnection(newSender, newReceiver);
                }
            }
            return remapped;
        }

        public void AddConnection(Socket sender, Socket receiver)
        {
            // TryAdd keeps an existing receiver set so new receivers join it; the reverse index is
            // updated in the same way so both views agree.
            ForwardConnections.TryAdd(sender, new LoopSet<Socket>());
            ForwardConnections[sender].Add(receiver);

            ReverseConnections.TryAdd(receiver, new LoopSet<Socket>());
            ReverseConnections[receiver].Add(sender);
        }

        public void RemoveConnection(Socket sender, Socket receiver)
        {
            // Sets that become empty are removed so Count, serialization and iteration never see a
            // sender or receiver with no connections. A pair that is not present leaves the
            // dictionaries unchanged.
            if (ForwardConnections.ContainsKey(sender))
            {
                ForwardConnections[sender].Remove(receiver);
                if (ForwardConnections[sender].Count == 0)
                {
                    ForwardConnections.Remove(sender);
                }
            }

            if (ReverseConnections.ContainsKey(receiver))
            {
                ReverseConnections[receiver].Remove(sender);
                if (ReverseConnections[receiver].Count == 0)
                {
                    ReverseConnections.Remove(receiver);
                }
            }
        }

        public void Merge(WireIntMap toMerge)
        {
            // Every connection from toMerge is added to this map; toMerge itself is only read.
            foreach ((Socket sender, Socket receiver) in toMerge.ForAllConnections())
            {
                AddConnection(sender, receiver);
            }
        }

        /// <summary>
        /// Returns false when input has no mapping, and Remap then drops any connection that uses
        /// that ID.
        /// </summary>
        public delegate bool Remapper(int input, out int output);
    }
}
