// Stands in for UnityEngine.Networking.DownloadHandlerTexture, DownloadHandlerAudioClip and DownloadHandlerAssetBundle:
// they keep the response's bytes (data, text).
using System.IO;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture() { kept = new MemoryStream(); }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly AudioType _audioType;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            kept = new MemoryStream();
            _audioType = audioType;
        }

        public bool streamAudio { get; set; }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal DownloadHandlerAssetBundle() { kept = new MemoryStream(); }
    }
}
