// Stands in for UnityEngine.Resources: loads the data files that the parts ship in their Resources folders
// (copied beside the program as Resources/): a ScriptableObject from JSON, a TextAsset from text; other assets are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        static string FindFile(string path)
        {
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem || Path.GetFileName(f) == stem)
                .OrderBy(f => Path.GetExtension(f) == ".json" ? 0 : 1).FirstOrDefault();
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = path + "|" + systemTypeInstance.FullName;
            if (loaded.TryGetValue(key, out var cached) && cached) return cached;
            string file = FindFile(path);
            if (file == null) return null;
            Object result = Read(file, systemTypeInstance);
            if (result != null)
            {
                result.name = Path.GetFileName(path);
                loaded[key] = result;
            }
            return result;
        }

        static Object Read(string file, Type type)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                string json = File.ReadAllText(file);
                so.RunCreated(() => JsonUtility.FromJsonOverwrite(json, so));
                return so;
            }
            if (type == typeof(TextAsset) || type == typeof(Object)) return new TextAsset(File.ReadAllBytes(file));
            // Prefabs (GameObject) and abstract types come back null here, where Unity would load
            // the stored prefab or asset of that type.
            if (type == typeof(GameObject) || type.IsAbstract) return null;
            return (Object)Activator.CreateInstance(type, true);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Select(f => Path.GetFileNameWithoutExtension(f)).Distinct()
                .Select(n => Load<T>(string.IsNullOrEmpty(path) ? n : path.TrimEnd('/') + "/" + n)).Where(x => x != null).ToArray();
        }
        public static Object[] LoadAll(string path) { return LoadAll<Object>(path); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { asset = Load(path, type) };
            EngineLoop.Post(() => request.SetDone());
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.SetDone(); return op; }
        /// <summary>
        /// Does nothing in this stub, where Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// Ignores the path and makes a new blank instance on every call, unlike Unity, which
        /// returns its built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object { return (T)Activator.CreateInstance(typeof(T), true); }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
