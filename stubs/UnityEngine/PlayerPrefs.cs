// Stands in for the Unity engine's PlayerPrefs: kept in memory, read from and written on Save to PlayerPrefs.json in the data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.DataRoot, "PlayerPrefs.json");

        // Loaded on first use, and again when the data folder setting names another folder.
        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values != null && path == loadedFrom)
                    return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    foreach (var pair in JObject.Parse(File.ReadAllText(path)))
                    {
                        if (pair.Value.Type == JTokenType.String)
                            values[pair.Key] = (string)pair.Value;
                        else if (pair.Value.Type == JTokenType.Float || pair.Value.Type == JTokenType.Integer)
                            values[pair.Key] = (float)pair.Value;
                    }
                }
                return values;
            }
        }

        // A key set with another type answers the default, as in the engine.
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var value) && value is float f ? f : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void SetString(string key, string value) => Values[key] = value;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            var json = new JObject();
            foreach (var pair in Values)
                json[pair.Key] = pair.Value is float f ? new JValue(f) : new JValue((string)pair.Value);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, json.ToString());
        }
    }
}
