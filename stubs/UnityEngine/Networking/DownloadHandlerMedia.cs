// Stands in for UnityEngine.Networking.DownloadHandlerTexture, DownloadHandlerAudioClip and DownloadHandlerAssetBundle:
// they keep the response's bytes (data, text).
using System.IO;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D _texture;

        public DownloadHandlerTexture() { kept = new MemoryStream(); }

        // The texture loaded from the bytes received (its size from their PNG or JPEG header); null while nothing came.
        public Texture2D texture
        {
            get
            {
                if (_texture != null) return _texture;
                byte[] bytes = data;
                if (bytes == null || bytes.Length == 0) return null;
                _texture = new Texture2D(2, 2);
                _texture.LoadImage(bytes);
                return _texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerTexture handler))
                throw new System.InvalidOperationException("The UnityWebRequest has no DownloadHandlerTexture.");
            return handler.texture;
        }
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
