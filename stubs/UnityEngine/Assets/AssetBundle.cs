// Stands in for UnityEngine.AssetBundle and AssetBundleCreateRequest. A stand-in bundle file is text: the names of the assets it
// holds, one a line (scene paths end in .unity); a GameObject asset loads as an empty prefab of that name, kept out of the scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loadedBundles = new List<AssetBundle>();
        readonly string[] entries;
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        GameObject holder;

        static AssetBundle() { EngineLoop.EngineReset += () => loadedBundles.Clear(); }

        AssetBundle(string name, byte[] bytes)
        {
            this.name = name;
            string text = bytes == null ? "" : Encoding.UTF8.GetString(bytes);
            entries = text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }

        // The engine refuses a second bundle of the same name while the first is loaded.
        internal static AssetBundle Open(string name, byte[] bytes)
        {
            if (loadedBundles.Any(b => b && b.name == name))
            {
                Debug.LogError("The AssetBundle '" + name + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle(name, bytes);
            loadedBundles.Add(bundle);
            return bundle;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() { return loadedBundles.Where(b => b).ToArray(); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            request.assetBundle = File.Exists(path) ? Open(Path.GetFileName(path), File.ReadAllBytes(path)) : null;
            EngineLoop.Post(() => request.SetDone());
            return request;
        }

        string[] AssetNames { get { return entries.Where(e => !e.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray(); } }

        public string[] GetAllAssetNames() { return AssetNames; }
        public string[] GetAllScenePaths() { return entries.Where(e => e.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray(); }

        public T LoadAsset<T>(string name) where T : Object
        {
            string entry = AssetNames.FirstOrDefault(e => string.Equals(e, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(e), name, StringComparison.OrdinalIgnoreCase));
            return entry == null ? null : Asset(entry, typeof(T)) as T;
        }

        public T[] LoadAllAssets<T>() where T : Object { return AssetNames.Select(e => Asset(e, typeof(T)) as T).Where(a => a != null).ToArray(); }

        Object Asset(string entry, Type type)
        {
            if (assets.TryGetValue(entry, out var kept) && kept) return type.IsInstanceOfType(kept) ? kept : null;
            if (type != typeof(GameObject) && type != typeof(Object)) return null;
            // A prefab is active in itself but kept under an inactive holder, out of the running scene, so its instances start active.
            if (!holder)
            {
                holder = new GameObject("AssetBundle " + name);
                holder.SetActive(false);
                DontDestroyOnLoad(holder);
            }
            var prefab = new GameObject(Path.GetFileNameWithoutExtension(entry));
            prefab.transform.SetParent(holder.transform, false);
            assets[entry] = prefab;
            return prefab;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects && holder) DestroyImmediate(holder);
            assets.Clear();
            loadedBundles.Remove(this);
            destroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}
