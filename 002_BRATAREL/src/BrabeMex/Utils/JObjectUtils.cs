using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrabeMex.Utils {
    /// <summary>
    /// Utility methods for working with JObject (Newtonsoft.Json)
    /// </summary>
    public static class JObjectUtils {
        /// <summary>
        /// Gets a value from a JObject with a fallback default value
        /// </summary>
        /// <typeparam name="T">The type to retrieve</typeparam>
        /// <param name="jObject">The JObject to get the value from</param>
        /// <param name="key">The key to look for</param>
        /// <param name="defaultValue">The default value to return if key not found</param>
        /// <returns>The value or default</returns>
        public static T GetValue<T>(this JObject jObject, string key, T defaultValue = default(T)) {
            // A null object or an empty key yields the default without logging; only conversion
            // failures inside the try are logged.
            if (jObject == null || string.IsNullOrEmpty(key))
                return defaultValue;

            try {
                var token = jObject[key];
                // A key present with JSON null is a JValue, not a C# null, so it passes this check
                // and goes to the conversion below.
                if (token == null)
                    return defaultValue;
                
                // Value<T> converts the token, so a key holding "12" read as int returns 12, while
                // a key holding an object read as int throws and falls back to the default with a
                // warning.
                return token.Value<T>();
            }
            catch (Exception e) {
                Debug.LogWarning($"Failed to get value for key '{key}' from JObject: {e.Message}");
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets a value in a JObject
        /// </summary>
        /// <typeparam name="T">The type of value to set</typeparam>
        /// <param name="jObject">The JObject to set the value in</param>
        /// <param name="key">The key to set</param>
        /// <param name="value">The value to set</param>
        public static void SetValue<T>(this JObject jObject, string key, T value) {
            // Null object or empty key is ignored silently, so callers get no signal that nothing
            // was written.
            if (jObject == null || string.IsNullOrEmpty(key))
                return;

            try {
                // FromObject serializes the value into a fresh token, so later edits to a plain C#
                // value do not reach the JObject.
                jObject[key] = JToken.FromObject(value);
            }
            catch (Exception e) {
                Debug.LogError($"Failed to set value for key '{key}' in JObject: {e.Message}");
            }
        }

        /// <summary>
        /// Gets a nested value from a JObject using a path like "user.profile.name"
        /// </summary>
        /// <typeparam name="T">The type to retrieve</typeparam>
        /// <param name="jObject">The JObject to get the value from</param>
        /// <param name="path">The dot-separated path to the value</param>
        /// <param name="defaultValue">The default value to return if path not found</param>
        /// <returns>The value or default</returns>
        public static T GetNestedValue<T>(this JObject jObject, string path, T defaultValue = default(T)) {
            if (jObject == null || string.IsNullOrEmpty(path))
                return defaultValue;

            try {
                // Keys that themselves contain dots cannot be addressed, since every dot is
                // treated as a separator. "a..b" looks up an empty key in the middle.
                var parts = path.Split('.');
                JToken current = jObject;

                foreach (var part in parts) {
                    if (current is JObject obj) {
                        current = obj[part];
                        if (current == null)
                            return defaultValue;
                    }
                    else {
                        // Stepping into an array or a scalar before the path ends counts as not
                        // found, so "items.0" never indexes into an array.
                        return defaultValue;
                    }
                }

                return current.Value<T>();
            }
            catch (Exception e) {
                Debug.LogWarning($"Failed to get nested value for path '{path}' from JObject: {e.Message}");
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets a nested value in a JObject using a path like "user.profile.name"
        /// </summary>
        /// <typeparam name="T">The type of value to set</typeparam>
        /// <param name="jObject">The JObject to set the value in</param>
        /// <param name="path">The dot-separated path to the value</param>
        /// <param name="value">The value to set</param>
        public static void SetNestedValue<T>(this JObject jObject, string path, T value) {
            if (jObject == null || string.IsNullOrEmpty(path))
                return;

            try {
                var parts = path.Split('.');
                JObject current = jObject;

                // Every segment but the last is forced to be an object. An existing scalar or
                // array at an intermediate segment is overwritten with an empty object, discarding
                // its data.
                for (int i = 0; i < parts.Length - 1; i++) {
                    if (current[parts[i]] == null || !(current[parts[i]] is JObject)) {
                        current[parts[i]] = new JObject();
                    }
                    current = (JObject)current[parts[i]];
                }

                // The last segment is always replaced, whatever type it held before.
                current[parts[parts.Length - 1]] = JToken.FromObject(value);
            }
            catch (Exception e) {
                Debug.LogError($"Failed to set nested value for path '{path}' in JObject: {e.Message}");
            }
        }

        /// <summary>
        /// Checks if a JObject contains a key
        /// </summary>
        /// <param name="jObject">The JObject to check</param>
        /// <param name="key">The key to check for</param>
        /// <returns>True if the key exists</returns>
        public static bool HasKey(this JObject jObject, string key) {
            // Returns true for a key whose value is JSON null, because ContainsKey only checks
            // presence.
            return jObject != null && !string.IsNullOrEmpty(key) && jObject.ContainsKey(key);
        }

        /// <summary>
        /// Checks if a JObject contains a nested key using a path like "user.profile.name"
        /// </summary>
        /// <param name="jObject">The JObject to check</param>
        /// <param name="path">The dot-separated path to check</param>
        /// <returns>True if the nested path exists</returns>
        public static bool HasNestedKey(this JObject jObject, string path) {
            if (jObject == null || string.IsNullOrEmpty(path))
                return false;

            try {
                var parts = path.Split('.');
                JToken current = jObject;

                foreach (var part in parts) {
                    if (current is JObject obj) {
                        current = obj[part];
                        if (current == null)
                            return false;
                    }
                    else {
                        return false;
                    }
                }

                // Reaching the end means every segment resolved; a final JSON null still counts as
                // present, as in HasKey.
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Removes a key from a JObject
        /// </summary>
        /// <param name="jObject">The JObject to remove the key from</param>
        /// <param name="key">The key to remove</param>
        /// <returns>True if the key was removed</returns>
        public static bool RemoveKey(this JObject jObject, string key) {
            if (jObject == null || string.IsNullOrEmpty(key))
                return false;

            return jObject.Remove(key);
        }

        /// <summary>
        /// Removes a nested key from a JObject using a path like "user.profile.name"
        /// </summary>
        /// <param name="jObject">The JObject to remove the key from</param>
        /// <param name="path">The dot-separated path to remove</param>
        /// <returns>True if the key was removed</returns>
        public static bool RemoveNestedKey(this JObject jObject, string path) {
            if (jObject == null || string.IsNullOrEmpty(path))
                return false;

            try {
                var parts = path.Split('.');
                JObject current = jObject;

                // Unlike SetNestedValue, a missing or non-object intermediate segment aborts
                // without creating anything.
                for (int i = 0; i < parts.Length - 1; i++) {
                    if (current[parts[i]] == null || !(current[parts[i]] is JObject)) {
                        return false;
                    }
                    current = (JObject)current[parts[i]];
                }

                return current.Remove(parts[parts.Length - 1]);
            }
            catch (Exception e) {
                Debug.LogError($"Failed to remove nested key '{path}' from JObject: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Merges another JObject into this one
        /// </summary>
        /// <param name="target">The target JObject to merge into</param>
        /// <param name="source">The source JObject to merge from</param>
        /// <param name="overwrite">Whether to overwrite existing keys</param>
        public static void Merge(this JObject target, JObject source, bool overwrite = true) {
            if (target == null || source == null)
                return;

            // The merge is shallow: a nested object in source replaces the whole nested object in
            // target rather than merging key by key.
            foreach (var property in source) {
                if (overwrite || !target.ContainsKey(property.Key)) {
                    // Cloning keeps source and target from sharing tokens, so editing one after
                    // the merge leaves the other unchanged.
                    target[property.Key] = property.Value.DeepClone();
                }
            }
        }

        /// <summary>
        /// Creates a deep clone of a JObject
        /// </summary>
        /// <param name="jObject">The JObject to clone</param>
        /// <returns>A deep clone of the JObject</returns>
        public static JObject DeepClone(this JObject jObject) {
            // Returns null for null input instead of throwing.
            return jObject?.DeepClone() as JObject;
        }

        /// <summary>
        /// Converts a JObject to a Dictionary
        /// </summary>
        /// <param name="jObject">The JObject to convert</param>
        /// <returns>A Dictionary representation of the JObject</returns>
        public static Dictionary<string, object> ToDictionary(this JObject jObject) {
            if (jObject == null)
                return new Dictionary<string, object>();

            var dictionary = new Dictionary<string, object>();
            foreach (var property in jObject) {
                // Nested values come back as Dictionary or List trees, integers as long and floats
                // as double, so callers must cast with those types.
                dictionary[property.Key] = ConvertJTokenToObject(property.Value);
            }
            return dictionary;
        }

        /// <summary>
        /// Creates a JObject from a Dictionary
        /// </summary>
        /// <param name="dict">The Dictionary to convert</param>
        /// <returns>A JObject representation of the Dictionary</returns>
        public static JObject FromDictionary(Dictionary<string, object> dict) {
            if (dict == null)
                return new JObject();

            // Serializes through FromObject, so values must be types Json.NET can serialize or
            // this throws to the caller.
            return JObject.FromObject(dict);
        }

        /// <summary>
        /// Validates if a JSON string is a properly formed JObject
        /// </summary>
        /// <param name="json">The JSON string to validate</param>
        /// <returns>True if the JSON is valid</returns>
        public static bool IsValidJson(string json) {
            if (string.IsNullOrEmpty(json))
                return false;

            try {
                // Only a top-level object passes; a valid JSON array or scalar string returns
                // false here.
                JObject.Parse(json);
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Safely parses a JSON string to JObject with error handling
        /// </summary>
        /// <param name="json">The JSON string to parse</param>
        /// <returns>The parsed JObject or null if parsing failed</returns>
        public static JObject TryParseJson(string json) {
            if (string.IsNullOrEmpty(json))
                return null;

            try {
                return JObject.Parse(json);
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Gets all keys from a JObject as a list
        /// </summary>
        /// <param name="jObject">The JObject to get keys from</param>
        /// <returns>List of all keys</returns>
        public static List<string> GetKeys(this JObject jObject) {
            if (jObject == null)
                return new List<string>();

            return new List<string>(jObject.Properties().Select(p => p.Name));
        }

        /// <summary>
        /// Gets all nested keys from a JObject using dot notation
        /// </summary>
        /// <param name="jObject">The JObject to get nested keys from</param>
        /// <param name="prefix">The prefix to add to all keys</param>
        /// <returns>List of all nested keys</returns>
        public static List<string> GetNestedKeys(this JObject jObject, string prefix = "") {
            var keys = new List<string>();
            
            if (jObject == null)
                return keys;

            foreach (var property in jObject) {
                // With prefix "a" and keys b, c, this gives "a.b" and "a.c". A nested object's own
                // key is listed before its children.
                var key = string.IsNullOrEmpty(prefix) ? property.Key : $"{prefix}.{property.Key}";
                keys.Add(key);

                if (property.Value is JObject nestedObj) {
                    keys.AddRange(GetNestedKeys(nestedObj, key));
                }
            }

            return keys;
        }

        /// <summary>
        /// Converts a JToken to its appropriate C# object representation
        /// </summary>
        /// <param name="token">The JToken to convert</param>
        /// <returns>The converted object</returns>
        private static object ConvertJTokenToObject(JToken token) {
            // The default branch covers other token types such as dates, which come back as their
            // string form.
            switch (token.Type) {
                case JTokenType.Object:
                    return JObjectUtils.ToDictionary((JObject)token);
                case JTokenType.Array:
                    return token.Children().Select(t => ConvertJTokenToObject(t)).ToList();
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.String:
                    return token.Value<string>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                    return null;
                default:
                    return token.ToString();
            }
        }
    }
}
