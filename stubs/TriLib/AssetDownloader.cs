// Stands in for TriLib's model loading from a URI (TriLibCore: AssetDownloader, AssetLoaderContext, AssetLoaderOptions,
// IContextualizedError): the file is downloaded for real; no model format is read here, so the loaded model is an
// empty GameObject named after the file under the given wrapper object.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace TriLibCore
{
    public class AssetLoaderOptions : ScriptableObject { }

    public class AssetLoaderContext
    {
        public GameObject RootGameObject;
    }

    public interface IContextualizedError
    {
        Exception GetInnerException();
    }

    class ContextualizedError : IContextualizedError
    {
        readonly Exception inner;
        public ContextualizedError(Exception inner) { this.inner = inner; }
        public Exception GetInnerException() => inner;
    }

    public static class AssetDownloader
    {
        public enum HttpRequestMethod { Get }

        public static UnityWebRequest CreateWebRequest(string uri, HttpRequestMethod httpRequestMethod = HttpRequestMethod.Get, string data = null, int timeout = 2000)
        {
            // The data argument is ignored, and the request is always a plain GET.
            var request = UnityWebRequest.Get(uri);
            request.timeout = timeout;
            return request;
        }

        public static Coroutine LoadModelFromUri(UnityWebRequest unityWebRequest, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null)
        {
            var host = new GameObject("~TriLibDownload").AddComponent<Host>();
            return host.StartCoroutine(Load(host.gameObject, unityWebRequest, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions));
        }

        static IEnumerator Load(GameObject host, UnityWebRequest request, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError, GameObject wrapper, AssetLoaderOptions options)
        {
            using (request)
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                    onError?.Invoke(new ContextualizedError(new Exception(request.error)));
                else
                {
                    var root = new GameObject(System.IO.Path.GetFileNameWithoutExtension(new Uri(request.url).AbsolutePath));
                    if (wrapper != null) root.transform.SetParent(wrapper.transform, false);
                    var context = new AssetLoaderContext { RootGameObject = root };
                    // Progress is reported only once, at 1, after the whole download, while TriLib
                    // reports it repeatedly as downloading and loading advance.
                    onProgress?.Invoke(context, 1f);
                    onLoad?.Invoke(context);
                    onMaterialsLoad?.Invoke(context);
                }
            }
            UnityEngine.Object.Destroy(host);
        }

        class Host : MonoBehaviour { }
    }
}

namespace TriLibCore.Extensions { internal static class NamespaceMarker { } }
namespace TriLibCore.Utils { internal static class NamespaceMarker { } }
namespace TriLibCore.Samples { internal static class NamespaceMarker { } }
