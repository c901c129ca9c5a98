// Stands in for UnityEngine.Networking.DownloadHandler, DownloadHandlerBuffer, DownloadHandlerScript and DownloadHandlerFile:
// what becomes of a response body.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal MemoryStream kept;

        internal DownloadHandler() { }

        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData()
        {
            if (kept == null) return null;
            lock (kept) return kept.ToArray();
        }

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            if (kept != null) lock (kept) kept.Write(data, 0, dataLength);
            return true;
        }

        protected virtual void CompleteContent() { }

        public virtual void Dispose() { }

        internal virtual int ChunkSize => 65536;
        internal virtual void Open() { }
        internal virtual void Close(bool complete) { }
        internal bool Receive(byte[] data, int dataLength) => ReceiveData(data, dataLength);
        internal void Complete() => CompleteContent();
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { kept = new MemoryStream(); }
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        private readonly int _chunkSize = 65536;

        public DownloadHandlerScript() { }

        /// <summary>
        /// Only the array's length is kept, as the chunk size; the array is never filled, and
        /// ReceiveData gets a new array each time, whereas Unity passes this same buffer to
        /// ReceiveData.
        /// </summary>
        public DownloadHandlerScript(byte[] preallocatedBuffer) { _chunkSize = preallocatedBuffer.Length; }

        internal override int ChunkSize => _chunkSize;
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;
        private FileStream _file;

        public DownloadHandlerFile(string path) { _path = path; }

        public bool removeFileOnAbort { get; set; }

        internal override void Open() { _file = new FileStream(_path, FileMode.Create, FileAccess.Write); }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            _file.Write(data, 0, dataLength);
            return true;
        }

        internal override void Close(bool complete)
        {
            if (_file == null) return;
            _file.Dispose();
            _file = null;
            if (!complete && removeFileOnAbort) File.Delete(_path);
        }
    }
}
