using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;


namespace BrabeMex.AI
{
    /// <summary>
    /// Helper class for loading files from the remote blob hosting service
    /// </summary>
    public static class NexusFileLoader
    {
        /// <summary>
        /// Loads a file from the remote blob hosting service
        /// </summary>
        /// <param name="relativePath">Relative path from the NexusAIDefinitions.BlobPath</param>
        /// <param name="placeholderAsset">Placeholder TextAsset to return if loading fails</param>
        /// <returns>File content as string, or placeholder content if loading fails</returns>
        public static async Task<string> LoadFileFromNexus(string relativePath, TextAsset placeholderAsset = null)
        {
            // Null and empty paths never reach the network; the caller gets the placeholder text,
            // or an empty string when no placeholder is given.
            if (string.IsNullOrEmpty(relativePath))
            {
                Debug.LogError("NexusFileLoader: Relative path cannot be null or empty");
                return GetPlaceholderContent(placeholderAsset);
            }

            try
            {
                // Plain string concatenation with no separator handling, so the slash between the
                // base path and the relative path must sit on exactly one side.
                string fullUrl = NexusAIDefinitions.BlobPath + relativePath;
                Debug.Log($"NexusFileLoader: Loading file from {fullUrl}");

                // The using block disposes the request on every return path, including the
                // placeholder returns.
                using (UnityWebRequest request = UnityWebRequest.Get(fullUrl))
                {
                    // Send the request asynchronously
                    var asyncOperation = request.SendWebRequest();
                    
                    // Wait for completion
                    while (!asyncOperation.isDone)
                    {
                        // Polls once per frame rather than awaiting the operation, so the
                        // continuation always runs on the Unity main thread and this method must
                        // be called from it.
                        await Awaitable.NextFrameAsync();
                    }

                    // Check for errors
                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        // The body is decoded as text, so binary files do not come through intact.
                        string content = request.downloadHandler.text;
                        Debug.Log($"NexusFileLoader: Successfully loaded file from {relativePath}");
                        return content;
                    }
                    else
                    {
                        Debug.LogError($"NexusFileLoader: Failed to load file from {relativePath}. Error: {request.error}, Response Code: {request.responseCode}");
                        // Any non-success result, whether a connection, protocol or
                        // data-processing error, falls back to the placeholder instead of
                        // throwing, so callers cannot tell a failure from a placeholder that
                        // happens to match.
                        return GetPlaceholderContent(placeholderAsset);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"NexusFileLoader: Exception while loading file from {relativePath}: {ex.Message}");
                return GetPlaceholderContent(placeholderAsset);
            }
        }

        /// <summary>
        /// Loads a JSON file from the remote blob hosting service and deserializes it to the specified type
        /// </summary>
        /// <typeparam name="T">Type to deserialize the JSON to</typeparam>
        /// <param name="relativePath">Relative path from the NexusAIDefinitions.BlobPath</param>
        /// <param name="placeholderAsset">Placeholder TextAsset to return if loading fails</param>
        /// <returns>Deserialized object, or default(T) if loading fails</returns>
        public static async Task<T> LoadJsonFromNexus<T>(string relativePath, TextAsset placeholderAsset = null) where T : class
        {
            // A failed download has already been replaced by the placeholder here, so the
            // placeholder JSON is what gets deserialized on failure.
            string jsonContent = await LoadFileFromNexus(relativePath, placeholderAsset);
            
            // An empty string means both the download failed and no placeholder was set.
            if (string.IsNullOrEmpty(jsonContent))
            {
                return null;
            }

            try
            {
                // Valid JSON whose content is the literal null also yields null, which callers
                // cannot tell apart from a failure.
                T deserializedObject = JsonConvert.DeserializeObject<T>(jsonContent);
                Debug.Log($"NexusFileLoader: Successfully deserialized JSON from {relativePath} to type {typeof(T).Name}");
                return deserializedObject;
            }
            catch (JsonException ex)
            {
                Debug.LogError($"NexusFileLoader: Failed to deserialize JSON from {relativePath} to type {typeof(T).Name}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Loads a JSON file from the remote blob hosting service and deserializes it to the specified type with custom settings
        /// </summary>
        /// <typeparam name="T">Type to deserialize the JSON to</typeparam>
        /// <param name="relativePath">Relative path from the NexusAIDefinitions.BlobPath</param>
        /// <param name="settings">JSON serializer settings</param>
        /// <param name="placeholderAsset">Placeholder TextAsset to return if loading fails</param>
        /// <returns>Deserialized object, or default(T) if loading fails</returns>
        public static async Task<T> LoadJsonFromNexus<T>(string relativePath, JsonSerializerSettings settings, TextAsset placeholderAsset = null) where T : class
        {
            // Same flow as the overload above, except that the caller's serializer settings are
            // passed through to deserialization.
            string jsonContent = await LoadFileFromNexus(relativePath, placeholderAsset);
            
            if (string.IsNullOrEmpty(jsonContent))
            {
                return null;
            }

            try
            {
                T deserializedObject = JsonConvert.DeserializeObject<T>(jsonContent, settings);
                Debug.Log($"NexusFileLoader: Successfully deserialized JSON from {relativePath} to type {typeof(T).Name} with custom settings");
                return deserializedObject;
            }
            catch (JsonException ex)
            {
                Debug.LogError($"NexusFileLoader: Failed to deserialize JSON from {relativePath} to type {typeof(T).Name} with custom settings: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Gets placeholder content from the provided TextAsset
        /// </summary>
        /// <param name="placeholderAsset">Placeholder asset</param>
        /// <returns>Placeholder content as string</returns>
        private static string GetPlaceholderContent(TextAsset placeholderAsset)
        {
            if (placeholderAsset != null)
            {
                Debug.Log("NexusFileLoader: Using placeholder TextAsset content");
                // Returns the asset's text as is, even when it is empty.
                return placeholderAsset.text;
            }
            else
            {
                Debug.LogWarning("NexusFileLoader: No placeholder TextAsset provided, returning empty string");
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks if a string contains valid JSON
        /// </summary>
        /// <param name="jsonString">String to check</param>
        /// <returns>True if valid JSON, false otherwise</returns>
        public static bool IsValidJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
                return false;

            try
            {
                // Accepts any JSON value, including a bare number or string at the top level, so
                // true here does not mean the parser component's JObject.Parse will succeed.
                JsonConvert.DeserializeObject(jsonString);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads a file with retry logic
        /// </summary>
        /// <param name="relativePath">Relative path from the NexusAIDefinitions.BlobPath</param>
        /// <param name="placeholderAsset">Placeholder TextAsset to return if loading fails</param>
        /// <param name="maxRetries">Maximum number of retries (default: 3)</param>
        /// <param name="retryDelayMs">Delay between retries in milliseconds (default: 1000)</param>
        /// <returns>File content as string, or placeholder content if all retries fail</returns>
        public static async Task<string> LoadFileFromNexusWithRetry(string relativePath, TextAsset placeholderAsset = null, int maxRetries = 3, int retryDelayMs = 1000)
        {
            // maxRetries counts extra attempts, so the defaults give 4 attempts in all: 1 first
            // try plus 3 retries, with about 3 seconds of waiting in total at 1000 ms each.
            int attempt = 0;
            
            while (attempt <= maxRetries)
            {
                if (attempt > 0)
                {
                    Debug.Log($"NexusFileLoader: Retry attempt {attempt} for path: {relativePath}");
                    // The delay is in seconds for Awaitable, so 1000 ms becomes 1.0 f.
                    await Awaitable.WaitForSecondsAsync(retryDelayMs / 1000f);
                }

                string result = await LoadFileFromNexus(relativePath, placeholderAsset);
                
                // If we got content that's not the placeholder, return it
                if (!string.IsNullOrEmpty(result) && (placeholderAsset == null || result != placeholderAsset.text))
                {
                    return result;
                }
                
                // If this is the last attempt, return the result (might be placeholder)
                if (attempt == maxRetries)
                {
                    // The result returned here is either the placeholder text or an empty string.
                    Debug.LogWarning($"NexusFileLoader: All {maxRetries + 1} attempts failed for path: {relativePath}, using placeholder");
                    return result;
                }
                
                attempt++;
            }
            
            // Only reached when maxRetries is negative, because the loop body then never runs.
            return GetPlaceholderContent(placeholderAsset);
        }

        /// <summary>
        /// Loads a JSON file with retry logic
        /// </summary>
        /// <param name="relativePath">Relative path from the NexusAIDefinitions.BlobPath</param>
        /// <param name="placeholderAsset">Placeholder TextAsset to return if loading fails</param>
        /// <param name="maxRetries">Maximum number of retries (default: 3)</param>
        /// <param name="retryDelayMs">Delay between retries in milliseconds (default: 1000)</param>
        /// <returns>File content as string, or placeholder content if all retries fail</returns>
        public static async Task<string> LoadJsonFromNexusWithRetry(string relativePath, TextAsset placeholderAsset = null, int maxRetries = 3, int retryDelayMs = 1000)
        {
            // Returns raw text with no deserialization; it is identical to
            // LoadFileFromNexusWithRetry.
            return await LoadFileFromNexusWithRetry(relativePath, placeholderAsset, maxRetries, retryDelayMs);
        }
    }
}
