// Stands in for UnityEngine.Caching: the versions of each bundle (by name, the URL's last segment) that a versioned download stored.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Caching
    {
        static readonly Dictionary<string, List<Hash128>> versions = new Dictionary<string, List<Hash128>>();

        static Caching() { EngineLoop.EngineReset += () => versions.Clear(); }

        static string BundleName(string url)
        {
            string path = url ?? "";
            int q = path.IndexOf('?');
            if (q >= 0) path = path.Substring(0, q);
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        internal static void Store(string url, Hash128 hash)
        {
            string name = BundleName(url);
            if (!versions.TryGetValue(name, out var list)) versions[name] = list = new List<Hash128>();
            if (!list.Contains(hash)) list.Add(hash);
        }

        /// <summary>
        /// Only versions recorded through Store count. No bundle data is kept on disk, unlike
        /// Unity's cache.
        /// </summary>
        public static bool IsVersionCached(string url, Hash128 hash)
        {
            return versions.TryGetValue(BundleName(url), out var list) && list.Contains(hash);
        }

        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            outCachedVersions.Clear();
            if (versions.TryGetValue(assetBundleName, out var list)) outCachedVersions.AddRange(list);
        }

        public static bool ClearCache()
        {
            versions.Clear();
            return true;
        }

        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
        {
            if (!versions.TryGetValue(assetBundleName, out var list)) return false;
            list.RemoveAll(h => h != hash);
            return true;
        }
    }
}
