/*
 * Wraps the static NexusFileLoader calls in a component that reads the path, placeholder and retry
 * settings from the Inspector. It stores the result in loadedFileContent and reports progress
 * through events. LoadFileAsync and LoadJsonAsType share the isLoading flag. Each sets it before
 * its first await and clears it in finally, so only one load runs at a time. OnLoadStarted and
 * OnLoadCompleted bracket every load that passes the busy and path checks. The path and
 * placeholder setters can start a fresh raw-text load.
 */
using System;
using System.Threading.Tasks;
using NaughtyAttributes;
using UnityEngine;
using BrabeMex.AI;

namespace BrabeMex.AI
{
    /// <summary>
    /// MonoBehaviour component for loading files from NexusAI blob storage
    /// </summary>
    public class NexusFileLoaderComponent : MonoBehaviour
    {
        [Header("File Configuration")]
        [SerializeField] private string fileRelativePath = "config/settings.json";
        /// <summary>
        /// When the download fails, NexusFileLoader returns this asset's text, and LoadFileAsync
        /// counts any non-empty text as a success, so OnFileLoaded then receives the placeholder
        /// text.
        /// </summary>
        [SerializeField] private TextAsset placeholderAsset;
        
        [Header("Loading Options")]
        [SerializeField] private bool loadOnAwake = true;
        [SerializeField] private bool useRetryLogic;
        /// <summary>
        /// Counts retries after the first attempt, so 3 gives 4 attempts in total, and 0 gives a
        /// single attempt with no wait.
        /// </summary>
        [SerializeField] private int maxRetries = 3;
        /// <summary>
        /// Divided by 1000f before waiting, so 1000 becomes a 1 second pause before each retry.
        /// </summary>
        [SerializeField] private int retryDelayMs = 1000;
        
        [Header("Debug")]
        [SerializeField] private bool enableDebugLogs = true;
        
        [Header("Loaded Data")]
        [SerializeField, TextArea(5, 10)] private string loadedFileContent;
        /// <summary>
        /// Shared busy flag between both load methods and the only guard against overlapping loads.
        /// </summary>
        [SerializeField] private bool isLoading = false;
        [SerializeField] private bool loadSuccessful = false;
        
        // Events
        public event Action<string> OnFileLoaded;
        public event Action<string> OnFileLoadFailed;
        public event Action OnLoadStarted;
        public event Action OnLoadCompleted;

        #region Unity Lifecycle

        private void Awake()
        {
            // LoadFileAsync is async void and is not awaited, so Awake returns before the download
            // completes and the result arrives only through the events. An empty path is the
            // exception: it raises OnFileLoadFailed synchronously inside Awake.
            if (loadOnAwake)
            {
                LoadFileAsync();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the file asynchronously
        /// </summary>
        [ContextMenu("Load File")]
        public async void LoadFileAsync()
        {
            // A request made while busy is dropped rather than queued, and no event fires for it.
            if (isLoading)
            {
                if (enableDebugLogs)
                    Debug.LogWarning("NexusFileLoaderComponent: Already loading, ignoring request");
                return;
            }

            // This failure raises OnFileLoadFailed without OnLoadStarted or OnLoadCompleted and
            // leaves isLoading untouched.
            if (string.IsNullOrEmpty(fileRelativePath))
            {
                Debug.LogError("NexusFileLoaderComponent: File relative path is not set");
                OnFileLoadFailed?.Invoke("File relative path is not set");
                return;
            }

            // The flag is set before OnLoadStarted fires, so a handler that calls LoadFileAsync
            // again is ignored.
            isLoading = true;
            loadSuccessful = false;
            OnLoadStarted?.Invoke();

            if (enableDebugLogs)
                Debug.Log($"NexusFileLoaderComponent: Starting to load file from path: {fileRelativePath}");

            try
            {
                string result;
                
                if (useRetryLogic)
                {
                    result = await NexusFileLoader.LoadFileFromNexusWithRetry(fileRelativePath, placeholderAsset, maxRetries, retryDelayMs);
                }
                else
                {
                    result = await NexusFileLoader.LoadFileFromNexus(fileRelativePath, placeholderAsset);
                }

                loadedFileContent = result;
                // Success means only non-empty text, which includes placeholder text.
                loadSuccessful = !string.IsNullOrEmpty(result);

                if (loadSuccessful)
                {
                    if (enableDebugLogs)
                        Debug.Log($"NexusFileLoaderComponent: Successfully loaded file from {fileRelativePath}");
                    
                    // Handlers run inside the try block, so an exception thrown by an OnFileLoaded
                    // handler is caught below and also raises OnFileLoadFailed.
                    OnFileLoaded?.Invoke(result);
                }
                else
                {
                    if (enableDebugLogs)
                        Debug.LogWarning($"NexusFileLoaderComponent: Failed to load file from {fileRelativePath}");
                    
                    OnFileLoadFailed?.Invoke("Failed to load file content");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"NexusFileLoaderComponent: Exception while loading file from {fileRelativePath}: {ex.Message}");
                OnFileLoadFailed?.Invoke($"Exception: {ex.Message}");
            }
            finally
            {
                // Runs on success, failure and exception alike, so OnLoadCompleted fires exactly
                // once per started load, after the success or failure event.
                isLoading = false;
                OnLoadCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Loads the JSON file asynchronously and returns the deserialized object
        /// </summary>
        /// <typeparam name="T">Type to deserialize to</typeparam>
        /// <returns>Deserialized object or null if failed</returns>
        public async Task<T> LoadJsonAsType<T>() where T : class
        {
            if (isLoading)
            {
                if (enableDebugLogs)
                    Debug.LogWarning("NexusFileLoaderComponent: Already loading, cannot load as type");
                // A busy call returns null, which callers cannot tell apart from a failed load.
                return null;
            }

            if (string.IsNullOrEmpty(fileRelativePath))
            {
                Debug.LogError("NexusFileLoaderComponent: File relative path is not set");
                return null;
            }

            // loadSuccessful keeps its previous value until the await below completes.
            isLoading = true;
            OnLoadStarted?.Invoke();

            try
            {
                T result;
                
                // The retry case uses the local typed loop because NexusFileLoader's retry methods
                // return a string, not T.
                if (useRetryLogic)
                {
                    result = await LoadJsonAsTypeWithRetry<T>();
                }
                else
                {
                    result = await NexusFileLoader.LoadJsonFromNexus<T>(fileRelativePath, placeholderAsset);
                }

                loadSuccessful = result != null;
                // Because the stored text is rebuilt from T, JSON fields that T does not declare
                // are absent from loadedFileContent.
                loadedFileContent = result != null ? Newtonsoft.Json.JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented) : "";

                if (loadSuccessful)
                {
                    if (enableDebugLogs)
                        Debug.Log($"NexusFileLoaderComponent: Successfully loaded and deserialized JSON from {fileRelativePath} to type {typeof(T).Name}");
                }
                else
                {
                    if (enableDebugLogs)
                        Debug.LogWarning($"NexusFileLoaderComponent: Failed to load or deserialize JSON from {fileRelativePath}");
                }

                // The finally block runs before the task completes, so OnLoadCompleted fires
                // before the awaiting caller resumes with this value.
                return result;
            }
            catch (Exception ex)
            {
                Debug.LogError($"NexusFileLoaderComponent: Exception while loading JSON as type {typeof(T).Name} from {fileRelativePath}: {ex.Message}");
                return null;
            }
            finally
            {
                isLoading = false;
                OnLoadCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Loads JSON file with retry logic and type deserialization
        /// </summary>
        private async Task<T> LoadJsonAsTypeWithRetry<T>() where T : class
        {
            // Attempts run from 0 to maxRetries inclusive. With 3 and 1000 ms that is 4 tries with
            // three 1 second waits.
            for (int attempt = 0; attempt <= maxRetries; attempt++)
            {
                if (attempt > 0)
                {
                    if (enableDebugLogs)
                        Debug.Log($"NexusFileLoaderComponent: Retry attempt {attempt} for type {typeof(T).Name} from path: {fileRelativePath}");
                    
                    await Awaitable.WaitForSecondsAsync(retryDelayMs / 1000f);
                }

                // A failed download deserializes the placeholder text instead, so a placeholder
                // that parses ends the loop on the first attempt. Retries happen only when both
                // the download and the placeholder yield null.
                T result = await NexusFileLoader.LoadJsonFromNexus<T>(fileRelativePath, placeholderAsset);
                
                if (result != null)
                {
                    return result;
                }
                
                // The warning is logged only on the final attempt, and then the loop exits to
                // return null.
                if (attempt == maxRetries && enableDebugLogs)
                {
                    Debug.LogWarning($"NexusFileLoaderComponent: All {maxRetries + 1} attempts failed for type {typeof(T).Name} from path: {fileRelativePath}");
                }
            }
            
            return null;
        }

        /// <summary>
        /// Gets the currently loaded file content
        /// </summary>
        /// <returns>Currently loaded file content</returns>
        public string GetLoadedFileContent()
        {
            return loadedFileContent;
        }

        /// <summary>
        /// Gets the currently loaded JSON content (for backward compatibility)
        /// </summary>
        /// <returns>Currently loaded file content</returns>
        public string GetLoadedJsonContent()
        {
            // Returns the same field as GetLoadedFileContent.
            return loadedFileContent;
        }

        /// <summary>
        /// Checks if the last load was successful
        /// </summary>
        /// <returns>True if last load was successful, false otherwise</returns>
        public bool IsLoadSuccessful()
        {
            return loadSuccessful;
        }

        /// <summary>
        /// Checks if currently loading
        /// </summary>
        /// <returns>True if currently loading</returns>
        public bool IsLoading()
        {
            return isLoading;
        }

        /// <summary>
        /// Checks if the current loaded content is valid JSON
        /// </summary>
        /// <returns>True if loaded content is valid JSON</returns>
        public bool IsLoadedJsonValid()
        {
            // Returns false for null or empty content, which is the case before any load and after
            // a failed typed load.
            return NexusFileLoader.IsValidJson(loadedFileContent);
        }

        /// <summary>
        /// Sets a new file path
        /// </summary>
        /// <param name="newPath">New file path</param>
        /// <param name="reload">Whether to reload immediately</param>
        public void SetFilePath(string newPath, bool reload = false)
        {
            // The path changes even during a load in progress. A reload requested then is ignored
            // by the busy check, and the new path is used only on the next call.
            fileRelativePath = newPath;
            
            if (reload)
            {
                LoadFileAsync();
            }
        }

        /// <summary>
        /// Sets a new file path (for backward compatibility)
        /// </summary>
        /// <param name="newPath">New file path</param>
        /// <param name="reload">Whether to reload immediately</param>
        public void SetJsonPath(string newPath, bool reload = false)
        {
            SetFilePath(newPath, reload);
        }

        /// <summary>
        /// Sets a new placeholder asset
        /// </summary>
        /// <param name="newPlaceholder">New placeholder asset</param>
        /// <param name="reload">Whether to reload immediately</param>
        public void SetPlaceholderAsset(TextAsset newPlaceholder, bool reload = false)
        {
            placeholderAsset = newPlaceholder;
            
            if (reload)
            {
                // The reload is always a raw-text LoadFileAsync, never a typed load.
                LoadFileAsync();
            }
        }

        #endregion

        #region Context Menu Methods

        [ContextMenu("Load JSON")]
        public void LoadJsonAsync()
        {
            // Context-menu alias that runs the same raw-text load as LoadFileAsync.
            LoadFileAsync();
        }

        #endregion
    }
}
