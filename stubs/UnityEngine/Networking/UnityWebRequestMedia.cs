// Stands in for UnityEngine.Networking.UnityWebRequestTexture, UnityWebRequestMultimedia and UnityWebRequestAssetBundle:
// GET requests whose handlers keep the bytes.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerTexture() };
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => Bundle(uri, null);

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash) => Bundle(uri, hash);

        private static UnityWebRequest Bundle(string uri, Hash128? hash)
        {
            var handler = new DownloadHandlerAssetBundle(uri, hash);
            var request = new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = handler };
            handler.owner = request;
            return request;
        }
    }
}
