using System;
using System.Collections.Generic;
using NaughtyAttributes;
using Newtonsoft.Json.Linq;
using UnityEngine;
using BrabeMex.AI;

namespace BrabeMex.AI
{
    /// <summary>
    /// MonoBehaviour component for parsing JSON content into JToken structure
    /// </summary>
    public class NexusJsonParserComponent : MonoBehaviour
    {
        [Header("File Loader Reference")]
        [SerializeField] private NexusFileLoaderComponent fileLoader;
        
        [Header("Debug")]
        [SerializeField] private bool enableDebugLogs = true;
        
        [Header("Parsed Data")]
        [SerializeField] private bool isJsonValid = false;
        [SerializeField] private bool isParsed = false;
        [SerializeField] private int keyCount = 0;
        
        private JObject parsedJsonObject;
        private string lastError = "";
        
        // Events
        public event Action<JObject> OnJsonParsed;
        public event Action<string> OnJsonParseFailed;
        public event Action<string, object> OnValueRetrieved;
        public event Action<string> OnValueNotFound;

        #region Unity Lifecycle

        private void Awake()
        {
            // Auto-find file loader if not assigned
            if (fileLoader == null)
            {
                // Looks on the same GameObject first, then falls back to the first loader found in
                // the scene.
                fileLoader = GetComponent<NexusFileLoaderComponent>();
                if (fileLoader == null)
                {
                    fileLoader = FindObjectOfType<NexusFileLoaderComponent>();
                }
            }
            
            // Subscribe to file loaded event
            if (fileLoader != null)
            {
                // Subscribes in Awake. If the loader's own Awake runs first and that load finishes
                // before this point, its events are missed; ParseCurrentJson can pick the content
                // up afterwards.
                fileLoader.OnFileLoaded += OnFileLoaded;
                fileLoader.OnFileLoadFailed += OnFileLoadFailed;
            }
        }

        private void OnDestroy()
        {
            // Unsubscribe from events
            if (fileLoader != null)
            {
                fileLoader.OnFileLoaded -= OnFileLoaded;
                fileLoader.OnFileLoadFailed -= OnFileLoadFailed;
            }
        }

        #endregion

        #region Event Handlers

        private void OnFileLoaded(string content)
        {
            ParseJsonContent(content);
        }

        private void OnFileLoadFailed(string error)
        {
            lastError = error;
            isJsonValid = false;
            isParsed = false;
            parsedJsonObject = null;
            keyCount = 0;
            
            if (enableDebugLogs)
                Debug.LogError($"NexusJsonParserComponent: File load failed: {error}");
            
            OnJsonParseFailed?.Invoke(error);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Parses the loaded JSON content using Newtonsoft.Json
        /// </summary>
        /// <param name="jsonContent">JSON content to parse</param>
        /// <returns>True if parsing successful, false otherwise</returns>
        public bool ParseJsonContent(string jsonContent)
        {
            if (string.IsNullOrEmpty(jsonContent))
            {
                lastError = "JSON content is null or empty";
                isJsonValid = false;
                isParsed = false;
                parsedJsonObject = null;
                keyCount = 0;
                
                if (enableDebugLogs)
                    Debug.LogError("NexusJsonParserComponent: JSON content is null or empty");
                
                OnJsonParseFailed?.Invoke(lastError);
                return false;
            }

            try
            {
                // Use Newtonsoft.Json to parse the JSON content
                parsedJsonObject = Newtonsoft.Json.Linq.JObject.Parse(jsonContent);
                isJsonValid = true;
                isParsed = true;
                // Counts every property at every depth. For {"a":{"b":1},"c":[{"d":2}]} the count
                // is 3: a, b and d.
                keyCount = CountJsonKeys(parsedJsonObject);
                
                if (enableDebugLogs)
                    Debug.Log($"NexusJsonParserComponent: Successfully parsed JSON with {keyCount} keys");
                
                OnJsonParsed?.Invoke(parsedJsonObject);
                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                isJsonValid = false;
                isParsed = false;
                parsedJsonObject = null;
                keyCount = 0;
                
                if (enableDebugLogs)
                    Debug.LogError($"NexusJsonParserComponent: Failed to parse JSON: {ex.Message}");
                
                OnJsonParseFailed?.Invoke(lastError);
                return false;
            }
        }

        /// <summary>
        /// Retrieves a value from the parsed JSON using JPath
        /// </summary>
        /// <param name="keyPath">JPath to the value (e.g., "config.api.default_translated_model", "items[0].name", etc.)</param>
        /// <returns>Value as object, or null if not found</returns>
        public object GetValue(string keyPath)
        {
            // Both flags are checked because parsedJsonObject is cleared together with isParsed on
            // every failure path.
            if (!isParsed || parsedJsonObject == null)
            {
                if (enableDebugLogs)
                    Debug.LogWarning("NexusJsonParserComponent: JSON not parsed yet or is null");
                
                OnValueNotFound?.Invoke(keyPath);
                return null;
            }

            try
            {
                // Use JPath to navigate the JSON structure
                JToken token = parsedJsonObject.SelectToken(keyPath);
                
                if (token != null)
                {
                    // A JSON null maps to a null value, so a key that exists with a null value
                    // also comes back as null, and the typed getters then fall back to their
                    // defaults.
                    object value = GetTokenValue(token);
                    
                    if (enableDebugLogs)
                        Debug.Log($"NexusJsonParserComponent: Retrieved value for key '{keyPath}': {value}");
                    
                    OnValueRetrieved?.Invoke(keyPath, value);
                    return value;
                }
                else
                {
                    if (enableDebugLogs)
                        Debug.LogWarning($"NexusJsonParserComponent: Key '{keyPath}' not found in JSON");
                    
                    OnValueNotFound?.Invoke(keyPath);
                    return null;
                }
            }
            catch (Exception ex)
            {
                if (enableDebugLogs)
                    Debug.LogError($"NexusJsonParserComponent: Error retrieving value for key '{keyPath}': {ex.Message}");
                
                OnValueNotFound?.Invoke(keyPath);
                return null;
            }
        }

        /// <summary>
        /// Gets a string value from the parsed JSON using JPath
        /// </summary>
        /// <param name="keyPath">JPath to the value (e.g., "config.api.default_translated_model", "items[0].name", etc.)</param>
        /// <param name="defaultValue">Default value if key not found or conversion fails</param>
        /// <returns>String value</returns>
        public string GetStringValue(string keyPath, string defaultValue = null)
        {
            object value = GetValue(keyPath);
            // Object values come back as the Dictionary type name from ToString(), not as JSON
            // text.
            return value?.ToString() ?? defaultValue;
        }

        /// <summary>
        /// Gets an int value from the parsed JSON using JPath
        /// </summary>
        /// <param name="keyPath">JPath to the value (e.g., "config.api.max_retries", "items[0].count", etc.)</param>
        /// <param name="defaultValue">Default value if key not found or conversion fails</param>
        /// <returns>Int value</returns>
        public int GetIntValue(string keyPath, int defaultValue = 0)
        {
            object value = GetValue(keyPath);
            // Parsing uses the current culture. A value read as a float is stringified here and
            // fails int parsing, so 3.0 gives the default.
            return int.TryParse(value?.ToString(), out int result) ? result : defaultValue;
        }

        /// <summary>
        /// Gets a float value from the parsed JSON using JPath
        /// </summary>
        /// <param name="keyPath">JPath to the value (e.g., "config.api.timeout", "items[0].price", etc.)</param>
        /// <param name="defaultValue">Default value if key not found or conversion fails</param>
        /// <returns>Float value</returns>
        public float GetFloatValue(string keyPath, float defaultValue = 0f)
        {
            object value = GetValue(keyPath);
            // Culture-dependent: under a locale that uses a comma as the decimal separator, "1.5"
            // does not parse and the default is returned.
            return float.TryParse(value?.ToString(), out float result) ? result : defaultValue;
        }

        /// <summary>
        /// Gets a bool value from the parsed JSON using JPath
        /// </summary>
        /// <param name="keyPath">JPath to the value (e.g., "config.api.enable_team_features", "items[0].active", etc.)</param>
        /// <param name="defaultValue">Default value if key not found or conversion fails</param>
        /// <returns>Bool value</returns>
        public bool GetBoolValue(string keyPath, bool defaultValue = false)
        {
            object value = GetValue(keyPath);
            // A JSON true comes back as a bool whose ToString() gives "True", which bool.TryParse
            // accepts.
            return bool.TryParse(value?.ToString(), out bool result) ? result : defaultValue;
        }

        /// <summary>
        /// Gets all available keys from the parsed JSON (top-level keys only)
        /// </summary>
        /// <returns>List of top-level keys</returns>
        public List<string> GetAllKeys()
        {
            List<string> keys = new List<string>();
            
            if (!isParsed || parsedJsonObject == null)
            {
                if (enableDebugLogs)
                    Debug.LogWarning("NexusJsonParserComponent: JSON not parsed yet or is null");
                
                return keys;
            }

            foreach (var property in parsedJsonObject.Properties())
            {
                keys.Add(property.Name);
            }
            
            return keys;
        }

        /// <summary>
        /// Gets all available JPaths from the parsed JSON (all nested keys)
        /// </summary>
        /// <returns>List of all available JPaths</returns>
        public List<string> GetAllKeyPaths()
        {
            List<string> keyPaths = new List<string>();
            
            if (!isParsed || parsedJsonObject == null)
            {
                if (enableDebugLogs)
                    Debug.LogWarning("NexusJsonParserComponent: JSON not parsed yet or is null");
                
                return keyPaths;
            }

            CollectKeyPaths(parsedJsonObject, "", keyPaths);
            
            return keyPaths;
        }

        /// <summary>
        /// Checks if a specific key/JPath exists in the parsed JSON
        /// </summary>
        /// <param name="keyPath">JPath to check (e.g., "config.api.default_translated_model", "items[0].name", etc.)</param>
        /// <returns>True if key exists, false otherwise</returns>
        public bool HasKey(string keyPath)
        {
            if (!isParsed || parsedJsonObject == null)
                return false;

            // Unlike GetValue, no try/catch here, so a malformed path or a path matching several
            // tokens throws to the caller.
            return parsedJsonObject.SelectToken(keyPath) != null;
        }

        /// <summary>
        /// Parses the currently loaded JSON content
        /// </summary>
        [ContextMenu("Parse JSON")]
        public void ParseCurrentJson()
        {
            if (fileLoader == null)
            {
                Debug.LogError("NexusJsonParserComponent: No file loader reference found");
                return;
            }

            string jsonContent = fileLoader.GetLoadedFileContent();
            ParseJsonContent(jsonContent);
        }

        /// <summary>
        /// Gets the parsed JSON object
        /// </summary>
        /// <returns>Parsed JSON object or null if not parsed</returns>
        public JObject GetParsedJsonObject()
        {
            return parsedJsonObject;
        }

        /// <summary>
        /// Gets the last error message
        /// </summary>
        /// <returns>Last error message</returns>
        public string GetLastError()
        {
            return lastError;
        }

        /// <summary>
        /// Checks if the JSON is valid and parsed
        /// </summary>
        /// <returns>True if JSON is valid and parsed</returns>
        public bool IsJsonValid()
        {
            return isJsonValid && isParsed;
        }

        /// <summary>
        /// Gets the number of keys in the parsed JSON (recursive count of all nested keys)
        /// </summary>
        /// <returns>Total number of keys</returns>
        public int GetKeyCount()
        {
            return keyCount;
        }

        /// <summary>
        /// Sets a new file loader reference
        /// </summary>
        /// <param name="loader">New file loader</param>
        public void SetFileLoader(NexusFileLoaderComponent loader)
        {
            // Unsubscribe from old loader
            if (fileLoader != null)
            {
                fileLoader.OnFileLoaded -= OnFileLoaded;
                fileLoader.OnFileLoadFailed -= OnFileLoadFailed;
            }
            
            fileLoader = loader;
            
            // Subscribe to new loader
            if (fileLoader != null)
            {
                fileLoader.OnFileLoaded += OnFileLoaded;
                fileLoader.OnFileLoadFailed += OnFileLoadFailed;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the appropriate value from a JToken based on its type
        /// </summary>
        /// <param name="token">JToken to extract value from</param>
        /// <returns>Extracted value</returns>
        private object GetTokenValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.String:
                    return token.Value<string>();
                case JTokenType.Integer:
                    // Integers outside the int range throw during conversion; GetValue catches
                    // this and reports the key as not found.
                    return token.Value<int>();
                case JTokenType.Float:
                    return token.Value<float>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                    return null;
                case JTokenType.Array:
                    return token.ToObject<object[]>();
                case JTokenType.Object:
                    return token.ToObject<Dictionary<string, object>>();
                default:
                    return token.ToString();
            }
        }

        /// <summary>
        /// Recursively counts all keys in a JSON object
        /// </summary>
        /// <param name="jsonObject">JSON object to count keys in</param>
        /// <returns>Total number of keys</returns>
        private int CountJsonKeys(JObject jsonObject)
        {
            int count = 0;
            CountKeysRecursive(jsonObject, ref count);
            return count;
        }

        /// <summary>
        /// Recursively counts keys in nested objects and arrays
        /// </summary>
        /// <param name="token">Token to analyze</param>
        /// <param name="count">Reference to count variable</param>
        private void CountKeysRecursive(JToken token, ref int count)
        {
            if (token is JObject obj)
            {
                foreach (var property in obj.Properties())
                {
                    count++; // Count this key
                    CountKeysRecursive(property.Value, ref count); // Recursively count nested keys
                }
            }
            else if (token is JArray arr)
            {
                foreach (var item in arr)
                {
                    CountKeysRecursive(item, ref count); // Recursively count keys in array items
                }
            }
        }

        /// <summary>
        /// Recursively collects all available JPaths from a JSON structure
        /// </summary>
        /// <param name="token">JToken to analyze</param>
        /// <param name="currentPath">Current JPath being built</param>
        /// <param name="keyPaths">List to store collected JPaths</param>
        private void CollectKeyPaths(JToken token, string currentPath, List<string> keyPaths)
        {
            if (token is JObject obj)
            {
                foreach (var property in obj.Properties())
                {
                    // Property names are joined with dots and not escaped, so names containing
                    // dots or spaces produce paths that SelectToken will not resolve.
                    string newPath = string.IsNullOrEmpty(currentPath) ? property.Name : $"{currentPath}.{property.Name}";
                    keyPaths.Add(newPath); // Add this JPath
                    
                    // Recursively collect nested JPaths
                    CollectKeyPaths(property.Value, newPath, keyPaths);
                }
            }
            else if (token is JArray arr)
            {
                for (int i = 0; i < arr.Count; i++)
                {
                    // Arrays add no path of their own. For {"a":[{"b":1}]} the paths are "a" and
                    // "a[0].b", but not "a[0]".
                    string arrayPath = $"{currentPath}[{i}]";
                    CollectKeyPaths(arr[i], arrayPath, keyPaths); // Handle array items
                }
            }
        }

        #endregion
    }
}
