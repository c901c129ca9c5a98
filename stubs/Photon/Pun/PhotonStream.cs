// Stands in for Photon.Pun.PhotonStream: the values one side of OnPhotonSerializeView writes, read back in the same order by the other.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonStream
    {
        readonly List<object> data;
        int readIndex;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            data = incomingData != null ? new List<object>(incomingData) : new List<object>();
        }

        public bool IsWriting { get; private set; }
        public bool IsReading { get { return !IsWriting; } }

        public void SendNext(object obj)
        {
            if (!IsWriting) { Debug.LogError("Error: you cannot write/send to a stream that is in reading mode"); return; }
            data.Add(obj);
        }

        public object ReceiveNext()
        {
            if (IsWriting) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
            // Reading past the end logs an error and gives null here, while PUN indexes its read
            // buffer directly and throws.
            if (readIndex >= data.Count) { Debug.LogError("Error: read past the end of the stream (" + data.Count + " values)"); return null; }
            return data[readIndex++];
        }

        public object[] ToArray() { return data.ToArray(); }
    }
}
