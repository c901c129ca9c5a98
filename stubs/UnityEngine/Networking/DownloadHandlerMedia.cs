// Stands in for UnityEngine.Networking.DownloadHandlerTexture, DownloadHandlerAudioClip and DownloadHandlerAssetBundle:
// they keep the response's bytes (data, text); the audio handler decodes WAV bytes into a clip (other formats give silence of
// about the same length), the asset bundle handler opens a stand-in bundle and records a versioned download in Caching.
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
        /// <summary>
        /// Kept but never read: the bytes are decoded as WAV whatever the type, where Unity decodes
        /// the format the type names.
        /// </summary>
        private readonly AudioType _audioType;
        private readonly string _url;
        private AudioClip _clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            kept = new MemoryStream();
            _url = url;
            _audioType = audioType;
        }

        /// <summary>
        /// Kept but never read here; in Unity, setting it lets the clip play before the download
        /// completes.
        /// </summary>
        public bool streamAudio { get; set; }

        private AudioClip audioClip
        {
            get
            {
                if (_clip == null)
                {
                    byte[] bytes = GetData();
                    if (bytes == null || bytes.Length == 0) return null;
                    _clip = WavDecoder.Decode(bytes, Path.GetFileNameWithoutExtension(_url ?? ""));
                }
                return _clip;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string _url;
        private readonly Hash128? _hash;
        private AssetBundle _bundle;
        internal UnityWebRequest owner;

        internal DownloadHandlerAssetBundle(string url, Hash128? hash)
        {
            kept = new MemoryStream();
            _url = url;
            _hash = hash;
        }

        private AssetBundle assetBundle
        {
            get
            {
                if (_bundle == null && owner != null && owner.result == UnityWebRequest.Result.Success)
                    _bundle = AssetBundle.Open(BundleName(_url), GetData());
                return _bundle;
            }
        }

        protected override void CompleteContent()
        {
            if (_hash.HasValue && owner != null && owner.responseCode < 400) Caching.Store(_url, _hash.Value);
        }

        private static string BundleName(string url)
        {
            string path = url ?? "";
            int q = path.IndexOf('?');
            if (q >= 0) path = path.Substring(0, q);
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }
}
