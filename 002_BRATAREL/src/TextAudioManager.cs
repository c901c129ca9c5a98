/*
 * Turns per-agent dialog texts from a JSON file into speech clips and keeps them cached in memory
 * and on disk. Awake builds the agent lookup and loads the last saved JSON as the baseline, and
 * CheckForUpdates then fetches the remote JSON. It compares each "agent_subkey" text against that
 * baseline, generates speech only for texts that differ, and saves the new JSON. Clips are stored
 * as 16-bit PCM WAV files with a shared cache_info.json index, and lookups try memory, then disk,
 * then a fallback asset. The full key "agent_subkey" ties together the JSON entries, the WAV file
 * names, the memory cache and playback.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Threading.Tasks;
using NaughtyAttributes;
using System.Linq;
using BrabeMex.AI;
using BRATAREL;

/// <summary>
/// Manages text to speech for AI agents, caching audio clips and handling updates
/// </summary>
public class TextAudioManager : MonoBehaviour
{
    /// <summary>
    /// Folder under persistentDataPath that holds the saved JSON copy, one .wav per full key and
    /// the cache index file.
    /// </summary>
    private const string CACHE_DIRECTORY = "AudioCache";
    /// <summary>
    /// Index mapping each full key to the text, agent and voice settings that produced its .wav; it
    /// is rewritten whole on every update.
    /// </summary>
    private const string CACHE_INFO_FILE = "cache_info.json";
    
    /// <summary>
    /// Besides locating the remote file, its file-name part also names the local JSON copy, so
    /// changing it also changes which cached copy is read.
    /// </summary>
    [SerializeField]
    [Tooltip("Relative path to the JSON file on Nexus (e.g., 'content/texts.json')")]
    private string jsonRelativePath = "content/texts.json";
    
    [SerializeField]
    [Tooltip("Whether to check for updates when the scene starts")]
    private bool checkOnStart = true;
    
    /// <summary>
    /// This class never reads this asset itself; it is only handed to NexusFileLoader together with
    /// the path.
    /// </summary>
    [SerializeField]
    [Tooltip("Optional TextAsset to use as fallback if loading from Nexus fails")]
    private TextAsset fallbackJsonAsset;
    
    /// <summary>
    /// Third and last source tried by GetCachedAudioClip, after the memory cache and the .wav files
    /// on disk.
    /// </summary>
    [SerializeField]
    [Tooltip("Fallback audio cache containing pre-generated clips")]
    private AudioCacheInfoAsset fallbackAudioCache;
    
    [SerializeField, ReadOnly, ResizableTextArea]
    [Foldout("Cached JSON Preview")]
    private string cachedJsonPreview = "No cached JSON data available";
    
    /// <summary>
    /// Inspector display only; Awake replaces it with the real runtime path.
    /// </summary>
    [SerializeField, ReadOnly]
    [Foldout("Cache Information")]
    private string cacheDirectoryPath = "Editor Path: AudioCache";

    /// <summary>
    /// Example: "Kaz_option_1" plays through the agent registered as "Kaz", using the clip stored
    /// under the whole key.
    /// </summary>
    [SerializeField]
    [Tooltip("Key to test play audio clip (format: agentName_textKey)")]
    private string testAudioKey;

    [Foldout("Cache Information")]
    [SerializeField]
    private bool _openCacheDirectory;
    /// <summary>
    /// Example: "content/texts.json" gives "texts.json", which is stored inside the cache folder.
    /// </summary>
    private string CachedJsonFilename => Path.GetFileName(jsonRelativePath);
    
    /// <summary>
    /// Builds the folder path itself rather than using cachePath, so it does not depend on Awake
    /// having run, and creates the folder if needed.
    /// </summary>
    [Button("Open Cache Directory")]
    private void OpenCacheDirectory()
    {
        string openDirectory = Path.Combine(Application.persistentDataPath, CACHE_DIRECTORY);
        
        if (!Directory.Exists(openDirectory))
        {
            Directory.CreateDirectory(openDirectory);
        }
        
        // Makes every separator uniform before the path is handed to the platform's file browser
        // command.
        string normalizedPath = openDirectory.Replace('/', Path.DirectorySeparatorChar);
        
        try
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                    System.Diagnostics.Process.Start("explorer.exe", normalizedPath);
                    break;
                    
                case RuntimePlatform.OSXEditor:
                    System.Diagnostics.Process.Start("open", normalizedPath);
                    break;
                    
                case RuntimePlatform.LinuxEditor:
                    System.Diagnostics.Process.Start("xdg-open", normalizedPath);
                    break;
                    
                default:
                    Debug.LogWarning($"Opening file explorer not supported on {Application.platform}");
                    break;
            }
            
            Debug.Log($"Opened cache directory: {normalizedPath}");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to open cache directory: {e.Message}");
        }
    }
    
    /// <summary>
    /// Inspector-only text; it is called after every change to currentJsonData so the preview
    /// matches the data used for comparisons.
    /// </summary>
    [Button("Refresh JSON Preview")]
    private void RefreshJsonPreview()
    {
        if (currentJsonData != null)
        {
            cachedJsonPreview = currentJsonData.ToString(Newtonsoft.Json.Formatting.Indented);
        }
        else
        {
            cachedJsonPreview = "No cached JSON data available";
        }
    }

    // Agent mapping dictionary
    private Dictionary<string, Agent> agentMap = new Dictionary<string, Agent>();
    
    /// <summary>
    /// Serialized source of agent keys; it is copied into agentMap in Awake, so later edits to this
    /// list are not seen until the map is rebuilt.
    /// </summary>
    [SerializeField]
    [Tooltip("Map JSON keys to their corresponding agents")]
    private List<AgentMapping> agentMappings = new List<AgentMapping>();

    // Cache dictionary to store audio clips by their JSON key
    private Dictionary<string, AudioClip> audioCache = new Dictionary<string, AudioClip>();
    
    // Current JSON data
    private JObject currentJsonData;
    
    // Cache paths
    private string cachePath;
    /// <summary>
    /// This path and cachePath are set in Awake, and every method that touches disk relies on that
    /// having happened.
    /// </summary>
    private string cacheInfoPath;
    
    /// <summary>
    /// Raised with the number of distinct changed keys after all their generation attempts, failed
    /// ones included; it is not raised when nothing changed.
    /// </summary>
    public event System.Action<int> OnUpdatesFound;

    /// <summary>
    /// One playable text entry as returned by GetDialogOptionsSnapshot, with the key split into its
    /// agent part.
    /// </summary>
    public class DialogOptionInfo
    {
        public string fullKey; // e.g., "Kaz_option_1"
        public string agentKey; // e.g., "Kaz"
        public string text;     // dialog text
    }

    /// <summary>
    /// Value type of the cache_info.json dictionary, keyed by full key.
    /// </summary>
    [System.Serializable]
    private class AudioCacheInfo
    {
        public string jsonKey;
        public string text;
        public string agentName;
        public string voice;
        public string voiceInstructions;
        /// <summary>
        /// UTC time in the round-trip "o" format, so it sorts and parses without ambiguity.
        /// </summary>
        public string lastModified;
    }
    
    /// <summary>
    /// Inspector row linking a top-level JSON key to the agent whose voice speaks its texts.
    /// </summary>
    [System.Serializable]
    public class AgentMapping
    {
        public string jsonKey;
        public Agent agent;
    }

    /// <summary>
    /// Resolves the agent from the key prefix and the clip from the whole key, then awaits
    /// playback; every failure is logged and returned as false.
    /// </summary>
    public async Task<bool> PlayAudioForKey(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            Debug.LogError("Audio key is empty. Please provide a key in the format: agentName_textKey");
            return false;
        }

        // Split the key into agent name and text key
        string[] parts = key.Split('_');
        // A key with no underscore, such as "Kaz", yields one part and is rejected.
        if (parts.Length < 2)
        {
            Debug.LogError($"Invalid key format: {key}. Expected format: agentName_textKey");
            return false;
        }

        // The agent is the text before the first underscore, so "Kaz_option_1" needs an agent
        // registered as "Kaz", and an agent key that itself contains '_' can never match here.
        string agentKey = parts[0];
        if (!agentMap.TryGetValue(agentKey, out Agent agent))
        {
            Debug.LogError($"No agent found for key: {agentKey}");
            return false;
        }

        // This may load the clip from disk or the fallback asset and keep it in memory for the
        // next call.
        AudioClip clip = GetCachedAudioClip(key);
        if (clip == null)
        {
            Debug.LogError($"No cached audio found for key: {key}");
            return false;
        }

        try
        {
            // Exceptions thrown by playback become a false result instead of reaching the caller.
            await agent.PlayResponse(clip, true);
            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error playing audio for key {key}: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// An async void Inspector button; PlayAudioForKey already logs its own failures, so only
    /// success is reported here.
    /// </summary>
    [Button("Play Test Audio")]
    private async void PlayTestAudio()
    {
        if (string.IsNullOrEmpty(testAudioKey))
        {
            Debug.LogError("Test audio key is empty. Please provide a key in the format: agentName_textKey");
            return;
        }

        bool success = await PlayAudioForKey(testAudioKey);
        if (success)
        {
            Debug.Log($"Playing audio for key: {testAudioKey}");
        }
    }

    /// <summary>
    /// Lists only .wav files on disk, so clips held only in memory or only in the fallback asset do
    /// not appear.
    /// </summary>
    [Button("List Available Keys")]
    private void ListAvailableKeys()
    {
        List<string> availableKeys = new List<string>();
        string[] files = Directory.GetFiles(cachePath, "*.wav");
        foreach (string file in files)
        {
            string key = Path.GetFileNameWithoutExtension(file);
            availableKeys.Add(key);
        }

        if (availableKeys.Count > 0)
        {
            Debug.Log("Available audio keys:\n" + string.Join("\n", availableKeys));
        }
        else
        {
            Debug.Log("No cached audio clips found.");
        }
    }

    /// <summary>
    /// The order matters: paths must exist before any disk access, and the agent map must be filled
    /// before any comparison skips unknown agents.
    /// </summary>
    private void Awake()
    {
        // Set up cache paths
        cachePath = Path.Combine(Application.persistentDataPath, CACHE_DIRECTORY);
        cacheInfoPath = Path.Combine(cachePath, CACHE_INFO_FILE);
        
        // Ensure cache directory exists
        if (!Directory.Exists(cachePath))
        {
            Directory.CreateDirectory(cachePath);
        }
        
        // Update cache directory path display
        cacheDirectoryPath = "Runtime Path:\n" + cachePath;
        
        // Later RegisterAgent calls add to the map that this call builds.
        InitializeAgentMap();
        // Sets the baseline that texts are compared against.
        LoadCachedJson(); // Load cached JSON first
        RefreshJsonPreview(); // Initial preview
    }

    /// <summary>
    /// The whole check runs only when checkOnStart is set, and CheckForUpdates logs its own errors,
    /// so none escape this async void method.
    /// </summary>
    private async void Start()
    {
        if (checkOnStart)
        {
            await CheckForUpdates();
        }
    }

    /// <summary>
    /// Example: "/content/texts.json" becomes "content/texts.json". Nothing is fetched here; the
    /// new path takes effect on the next CheckForUpdates.
    /// </summary>
    public void SetJsonPath(string newPath)
    {
        if (string.IsNullOrEmpty(newPath))
        {
            Debug.LogError("JSON path cannot be empty");
            return;
        }

        // Remove any leading slashes
        newPath = newPath.TrimStart('/');
        
        // Update the relative path
        jsonRelativePath = newPath;
        
        Debug.Log($"JSON relative path updated to: {newPath}");
    }

    /// <summary>
    /// Entries missing a key or an agent are skipped, and on duplicate keys the first valid entry
    /// wins.
    /// </summary>
    private void InitializeAgentMap()
    {
        agentMap.Clear();
        foreach (var mapping in agentMappings)
        {
            if (mapping.agent != null && !string.IsNullOrEmpty(mapping.jsonKey))
            {
                // Check for duplicate keys before adding
                if (!agentMap.ContainsKey(mapping.jsonKey))
                {
                    agentMap.Add(mapping.jsonKey, mapping.agent);
                    Debug.Log($"Initialized agent {mapping.agent.Name} with key {mapping.jsonKey}");
                }
                else
                {
                    Debug.LogWarning($"Duplicate agent key found: {mapping.jsonKey}. Skipping duplicate entry.");
                }
            }
            else
            {
                Debug.LogWarning("Invalid agent mapping found. Make sure both the key and agent are set.");
            }
        }
    }

    /// <summary>
    /// A key already in the map is ignored without a log, and the serialized list is then left
    /// untouched too. Registration must happen before CheckForUpdates for that key's texts to be
    /// compared.
    /// </summary>
    public void RegisterAgent(string agentKey, Agent agent, bool addToSerializedList = false)
    {
        if (!agentMap.ContainsKey(agentKey))
        {
            agentMap.Add(agentKey, agent);
            Debug.Log($"Registered agent {agent.Name} with key {agentKey}");

            if (addToSerializedList)
            {
                var mapping = new AgentMapping
                {
                    jsonKey = agentKey,
                    agent = agent
                };
                // Keeps the serialized list free of duplicate keys even when the map and the list
                // have drifted apart.
                if (!agentMappings.Any(m => m.jsonKey == agentKey))
                {
                    agentMappings.Add(mapping);
                }
            }
        }
    }

    /// <summary>
    /// Checks for updates to the JSON file on Nexus and updates the cache if needed
    /// </summary>
    public async Task CheckForUpdates()
    {
        // The baseline is reloaded from disk on every check. A key whose old text was restored
        // after a failed generation therefore differs again and is retried.
        try
        {
            // Load cached JSON first if available
            await LoadCachedJson();
            
            // Then try to fetch and compare with remote JSON
            await FetchAndCompareJson();
        }
        catch (System.Exception e)
        {
            // This also catches errors rethrown by FetchAndCompareJson and CacheJson, so callers
            // never receive an exception.
            Debug.LogError($"Error checking for updates: {e.Message}");
        }
    }

    /// <summary>
    /// Loads the locally cached JSON file if it exists
    /// </summary>
    private async Task LoadCachedJson()
    {
        // This local shadows the field; it is the saved JSON copy inside the cache folder.
        string cachePath = Path.Combine(this.cachePath, CachedJsonFilename);
        
        if (File.Exists(cachePath))
        {
            try
            {
                string cachedContent = await File.ReadAllTextAsync(cachePath);
                // Invalid or missing content leaves an empty object, so every text in the next
                // fetch counts as new and gets generated.
                if (NexusFileLoader.IsValidJson(cachedContent))
                {
                    currentJsonData = JObject.Parse(cachedContent);
                    Debug.Log($"Loaded cached JSON data from {CachedJsonFilename}");
                    RefreshJsonPreview();
                }
                else
                {
                    Debug.LogWarning("Cached JSON is invalid, will create new");
                    currentJsonData = new JObject();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"Error loading cached JSON, will create new: {e.Message}");
                currentJsonData = new JObject();
            }
        }
        else
        {
            Debug.Log($"No cached JSON found at {CachedJsonFilename}, will create new");
            currentJsonData = new JObject();
        }
    }

    /// <summary>
    /// Fetches the JSON file from Nexus and compares it with the cached version
    /// </summary>
    private async Task FetchAndCompareJson()
    {
        // Work is done in a fixed order: compare and generate, then save the adjusted copy, then
        // replace currentJsonData. Both CompareAndUpdateTexts and RestoreOldText read
        // currentJsonData as the old version, so it must not be replaced earlier.
        try
        {
            // Load JSON from Nexus with retry logic
            string jsonContent = await NexusFileLoader.LoadJsonFromNexusWithRetry(
                jsonRelativePath, 
                fallbackJsonAsset
            );

            // Stopping here leaves both currentJsonData and the saved copy as they were.
            if (string.IsNullOrEmpty(jsonContent))
            {
                Debug.LogError("Failed to fetch JSON from Nexus and no valid fallback content available");
                return;
            }

            // After this check, the copy that gets saved starts as a clone of the new data. It is
            // then edited only for keys whose audio failed, while the in-memory data keeps the
            // full new text.
            if (!NexusFileLoader.IsValidJson(jsonContent))
            {
                Debug.LogError("Invalid JSON content received");
                return;
            }

            // Parse the new JSON
            JObject newJsonData = JObject.Parse(jsonContent);
            // The cached copy keeps the old text of a key whose audio failed, so the next check
            // finds it changed again.
            JObject cachedJsonData = (JObject)newJsonData.DeepClone();
            
            // Compare with current JSON
            await CompareAndUpdateTexts(newJsonData, cachedJsonData);

            // Cache the new data
            await CacheJson(cachedJsonData);
            
            // Update current data
            currentJsonData = newJsonData;

            // Refresh preview after updates
            RefreshJsonPreview();
        }
        catch (System.Exception e)
        {
            // Rethrown to CheckForUpdates. If saving failed, clips were already generated and the
            // event raised, but currentJsonData keeps its old value.
            Debug.LogError($"Error fetching or comparing JSON: {e.Message}");
            throw;
        }
    }

    /// <summary>
    /// Overwrites the saved copy; write errors are rethrown so the caller skips replacing
    /// currentJsonData.
    /// </summary>
    private async Task CacheJson(JObject jsonData)
    {
        try
        {
            await File.WriteAllTextAsync(
                Path.Combine(cachePath, CachedJsonFilename), 
                jsonData.ToString());
            Debug.Log($"Cached new JSON data to {CachedJsonFilename}");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error caching JSON: {e.Message}");
            throw;
        }
    }

    /// <summary>
    /// Only keys present in the new JSON are examined. The list keeps each change with its agent in
    /// JSON order for generation, and the set counts distinct keys for the log and the event.
    /// </summary>
    private async Task CompareAndUpdateTexts(JObject newJson, JObject cachedJson)
    {
        List<(string key, string newText, Agent agent)> updatedTexts = new List<(string, string, Agent)>();
        HashSet<string> updatedKeys = new HashSet<string>();

        // Compare each key in the new JSON
        foreach (var agentKeyValue in newJson)
        {
            string agentKey = agentKeyValue.Key;

            // Look up agent in dictionary
            if (!agentMap.TryGetValue(agentKey, out Agent agent))
            {
                Debug.LogWarning($"No agent registered for key {agentKey}");
                continue;
            }

            JObject textsObject = agentKeyValue.Value as JObject;
            // Baseline from the saved copy; null when this agent had no texts before.
            JObject oldTextsObject = currentJsonData[agentKey] as JObject;

            if (textsObject == null)
            {
                Debug.LogWarning($"Invalid or empty texts for agent {agentKey} in new JSON");
                continue;
            }
            
            // Check each text entry for changes
            if (oldTextsObject == null)
            {
                // With no baseline for this agent, every non-empty text is treated as new.
                foreach (var text in textsObject)
                {
                    string subKey = text.Key;
                    string newTextValue = text.Value?.ToString();

                    if (!string.IsNullOrEmpty(newTextValue))
                    {
                        string fullKey = $"{agentKey}_{subKey}";
                        updatedTexts.Add((fullKey, newTextValue, agent));
                        updatedKeys.Add(fullKey);
                    }
                }
                continue;
            }

            foreach (var text in textsObject)
            {
                string subKey = text.Key;
                string newTextValue = text.Value?.ToString();
                // A sub-key missing from the baseline gives null, which never equals the new text,
                // so added entries count as changed.
                string oldTextValue = oldTextsObject[subKey]?.ToString();
                
                // If text is new or changed, add it to updates
                if (newTextValue != oldTextValue)
                {
                    string fullKey = $"{agentKey}_{subKey}";
                    updatedTexts.Add((fullKey, newTextValue, agent));
                    updatedKeys.Add(fullKey);
                }
            }
        }

        // If there are any updates, notify and generate audio clips
        if (updatedKeys.Count > 0)
        {
            Debug.Log($"Found {updatedKeys.Count} texts that need updating: {string.Join(", ", updatedKeys)}");
            
            foreach (var (key, text, agent) in updatedTexts)
            {
                // GenerateAndCacheAudioClip leaves the memory entry untouched on failure, so an
                // unchanged reference afterwards means this attempt failed.
                audioCache.TryGetValue(key, out AudioClip previousClip);
                // Await each audio generation task
                await GenerateAndCacheAudioClip(key, text, agent);
                if (!audioCache.TryGetValue(key, out AudioClip newClip) || ReferenceEquals(newClip, previousClip))
                {
                    // Puts the old text back into the copy that will be saved, so the next check
                    // sees this key as changed again and retries it.
                    RestoreOldText(cachedJson, key);
                }
            }

            // Invoke event with the number of updates
            OnUpdatesFound?.Invoke(updatedKeys.Count);
        }
        else
        {
            Debug.Log("No text updates found");
        }
    }
    
    /// <summary>
    /// Splits at the first underscore, the same way PlayAudioForKey does: "Kaz_option_1" gives
    /// agent "Kaz" and sub-key "option_1". With no old text the entry is removed, so it counts as
    /// new next time.
    /// </summary>
    private void RestoreOldText(JObject cachedJson, string fullKey)
    {
        int split = fullKey.IndexOf('_');
        string agentKey = fullKey.Substring(0, split);
        string subKey = fullKey.Substring(split + 1);
        if (cachedJson[agentKey] is JObject texts)
        {
            JToken oldText = (currentJsonData?[agentKey] as JObject)?[subKey];
            if (oldText != null)
            {
                // Copied rather than moved, so currentJsonData keeps its own token.
                texts[subKey] = oldText.DeepClone();
            }
            else
            {
                texts.Remove(subKey);
            }
        }
    }

    /// <summary>
    /// Generates speech for every text of every registered agent regardless of changes, one at a
    /// time, in JSON order.
    /// </summary>
    private async Task GenerateAllAudioClips(JObject jsonData)
    {
        // Iterate through each agent
        foreach (var agentKeyValue in jsonData)
        {
            string agentKey = agentKeyValue.Key;

            // Get the agent using dictionary lookup
            if (!agentMap.TryGetValue(agentKey, out Agent agent))
            {
                Debug.LogWarning($"No agent registered for key {agentKey}");
                continue;
            }

            JObject textsObject = agentKeyValue.Value as JObject;
            if (textsObject == null)
            {
                continue;
            }

            // Process each text for this agent
            foreach (var text in textsObject)
            {
                string subKey = text.Key;
                string value = text.Value?.ToString();
                string key = $"{agentKey}_{subKey}";

                await GenerateAndCacheAudioClip(key, value, agent);
            }
        }
    }

    /// <summary>
    /// Never throws; failures are logged and leave the memory cache as it was. The file is written
    /// before the memory entry, so a save error also counts as a failure.
    /// </summary>
    private async Task GenerateAndCacheAudioClip(string key, string text, Agent agent)
    {
        try
        {
            // Generate audio clip using OpenAIAPI with agent's voice
            AudioClip clip = await OpenAIAPI.TextToSpeech(text, agent.voice, agent.voiceInstructions);
            
            if (clip != null)
            {
                // Save to file system
                SaveAudioClip(key, clip, text, agent);
                
                // Update runtime cache
                if (audioCache.ContainsKey(key))
                {
                    audioCache[key] = clip;
                }
                else
                {
                    audioCache.Add(key, clip);
                }
            }
            else
            {
                Debug.LogError($"Failed to generate audio clip for key {key}");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error generating audio clip for key {key}: {e.Message}");
        }
    }

    private void SaveAudioClip(string key, AudioClip clip, string text, Agent agent)
    {
        // Convert AudioClip to WAV bytes
        float[] samples = new float[clip.samples * clip.channels];
        // clip.samples counts frames per channel, so the buffer holds interleaved samples; 1000
        // stereo frames need 2000 floats.
        clip.GetData(samples, 0);
        
        byte[] wavData = ConvertToWav(samples, clip.channels, clip.frequency);
        
        // Save WAV file
        string audioPath = Path.Combine(cachePath, $"{key}.wav");
        // Replaces any earlier .wav for the same key.
        File.WriteAllBytes(audioPath, wavData);
        
        // Update cache info
        UpdateCacheInfo(key, text, agent.Name, agent.voice, agent.voiceInstructions, audioPath);
    }

    /// <summary>
    /// Does a full read-modify-write of the index for each clip; an entry for the same key is
    /// replaced.
    /// </summary>
    private void UpdateCacheInfo(string key, string text, string agentName, string voice, string voiceInstructions, string audioPath)
    {
        var cacheInfo = new AudioCacheInfo
        {
            jsonKey = key,
            text = text,
            agentName = agentName,
            voice = voice,
            voiceInstructions = voiceInstructions,
            lastModified = System.DateTime.UtcNow.ToString("o")
        };
        
        Dictionary<string, AudioCacheInfo> cacheDict;
        if (File.Exists(cacheInfoPath))
        {
            string existingJson = File.ReadAllText(cacheInfoPath);
            // A file holding JSON null deserializes to null, which is replaced with an empty
            // dictionary.
            cacheDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, AudioCacheInfo>>(existingJson)
                ?? new Dictionary<string, AudioCacheInfo>();
        }
        else
        {
            cacheDict = new Dictionary<string, AudioCacheInfo>();
        }
        
        cacheDict[key] = cacheInfo;
        
        // Save cache info
        string cacheJson = Newtonsoft.Json.JsonConvert.SerializeObject(cacheDict, Newtonsoft.Json.Formatting.Indented);
        File.WriteAllText(cacheInfoPath, cacheJson);
    }

    /// <summary>
    /// Tries memory first, then the .wav on disk, then the fallback asset, and stores any hit in
    /// memory. A fallback hit is also written to disk and indexed, so the next run finds it on
    /// disk.
    /// </summary>
    public AudioClip GetCachedAudioClip(string key)
    {
        // Check runtime cache first
        if (audioCache.TryGetValue(key, out AudioClip cachedClip))
        {
            // Unity's overloaded null check also treats destroyed clips as null, so they are
            // dropped and reloaded.
            if (cachedClip != null)
            {
                return cachedClip;
            }
            // Remove null entries
            audioCache.Remove(key);
        }
        
        // Try to load from file system
        string audioPath = Path.Combine(cachePath, $"{key}.wav");
        if (File.Exists(audioPath))
        {
            AudioClip clip = LoadWavFromFile(audioPath);
            if (clip != null)
            {
                audioCache[key] = clip;
                return clip;
            }
        }

        // Fallback to ScriptableObject cache if available
        if (fallbackAudioCache != null)
        {
            var cacheInfo = fallbackAudioCache.GetCacheInfoByKey(key);
            // Only entries that actually carry WAV bytes are used.
            if (cacheInfo != null && cacheInfo.audioData != null)
            {
                // Convert fallback data into a runtime AudioClip
                byte[] wavBytes = cacheInfo.audioData.bytes;
                AudioClip fallbackClip = LoadWavFromBytes(wavBytes, key);
                if (fallbackClip != null)
                {
                    // Cache in memory and also to persistent path for speed on next run
                    audioCache[key] = fallbackClip;
                    try
                    {
                        // A failed write is only logged; the clip is still returned and indexed.
                        File.WriteAllBytes(audioPath, wavBytes);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogWarning($"Failed to write fallback WAV to persistent path for {key}: {e.Message}");
                    }
                    UpdateCacheInfo(key, cacheInfo.text, cacheInfo.agentName, cacheInfo.voice, cacheInfo.voiceInstructions, audioPath);
                    return fallbackClip;
                }
            }
        }
        
        return null;
    }

    /// <summary>
    /// Accepts only 16-bit PCM, the format ConvertToWav writes. Every failure is logged and returns
    /// null.
    /// </summary>
    private AudioClip LoadWavFromBytes(byte[] wavBytes, string clipName)
    {
        try
        {
            // Parse WAV header
            if (!TryParseWavHeader(wavBytes, out int channels, out int sampleRate, out int bitsPerSample, out int dataStartOffset, out int dataSize))
            {
                Debug.LogError("Unsupported or invalid WAV format");
                return null;
            }

            if (bitsPerSample != 16)
            {
                Debug.LogError($"Only 16-bit PCM WAV supported. Found {bitsPerSample}-bit");
                return null;
            }

            int bytesPerSample = bitsPerSample / 8;
            // Example: 48000 data bytes of stereo audio are 48000 / 2 / 2 = 12000 frames. The
            // header parser guarantees channels is above zero.
            int totalFrames = dataSize / bytesPerSample / channels;
            float[] samples = new float[totalFrames * channels];

            // Convert PCM16 to float [-1, 1]
            int sampleIndex = 0;
            for (int frame = 0; frame < totalFrames; frame++)
            {
                for (int ch = 0; ch < channels; ch++)
                {
                    // Samples are interleaved, so frame 3, channel 1 in stereo starts at
                    // dataStartOffset + (3*2+1)*2 = dataStartOffset + 14.
                    int byteOffset = dataStartOffset + (frame * channels + ch) * bytesPerSample;
                    short sample16 = System.BitConverter.ToInt16(wavBytes, byteOffset);
                    // Dividing by 32768 maps -32768 to exactly -1.0 and 32767 to about 0.99997.
                    samples[sampleIndex++] = Mathf.Clamp(sample16 / 32768f, -1f, 1f);
                }
            }

            // The length is given in frames per channel, and false creates a non-streamed clip
            // filled by SetData.
            AudioClip clip = AudioClip.Create(string.IsNullOrEmpty(clipName) ? "WavClip" : clipName, totalFrames, channels, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error loading WAV from bytes: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Walks the RIFF chunk list instead of assuming fixed offsets, so extra chunks before or
    /// between fmt and data are skipped. Any exception yields false.
    /// </summary>
    private bool TryParseWavHeader(byte[] data, out int channels, out int sampleRate, out int bitsPerSample, out int dataStartOffset, out int dataSize)
    {
        channels = 0;
        sampleRate = 0;
        bitsPerSample = 0;
        dataStartOffset = 0;
        dataSize = 0;

        try
        {
            // 44 bytes is the size of the smallest standard header, with one fmt chunk and one
            // data chunk header.
            if (data.Length < 44)
            {
                return false;
            }

            // Validate RIFF header
            if (!(data[0] == (byte)'R' && data[1] == (byte)'I' && data[2] == (byte)'F' && data[3] == (byte)'F'))
            {
                return false;
            }

            // Validate WAVE format
            if (!(data[8] == (byte)'W' && data[9] == (byte)'A' && data[10] == (byte)'V' && data[11] == (byte)'E'))
            {
                return false;
            }

            // Chunks start after the 12 bytes of "RIFF", the total size and "WAVE".
            int offset = 12;
            bool foundFmt = false;
            bool foundData = false;

            // Each chunk header is 8 bytes: a 4-byte id and a 4-byte little-endian size.
            while (offset + 8 <= data.Length)
            {
                // Read chunk id and size
                uint chunkIdLE = System.BitConverter.ToUInt32(data, offset);
                int chunkSize = System.BitConverter.ToInt32(data, offset + 4);
                offset += 8;

                // 'fmt ' chunk id = 0x20746D66 (little-endian interpretation of bytes: 'f','m','t',' ')
                if (chunkIdLE == 0x20746D66u)
                {
                    // The fmt fields are read at offsets 0, 2, 4 and 14; byte rate at 8 and block
                    // align at 12 are not needed.
                    if (chunkSize < 16 || offset + chunkSize > data.Length)
                    {
                        return false;
                    }

                    ushort audioFormat = System.BitConverter.ToUInt16(data, offset + 0);
                    ushort fmtChannels = System.BitConverter.ToUInt16(data, offset + 2);
                    uint fmtSampleRate = System.BitConverter.ToUInt32(data, offset + 4);
                    ushort fmtBitsPerSample = System.BitConverter.ToUInt16(data, offset + 14);

                    if (audioFormat != 1) // PCM only
                    {
                        return false;
                    }

                    channels = fmtChannels;
                    sampleRate = (int)fmtSampleRate;
                    bitsPerSample = fmtBitsPerSample;
                    foundFmt = true;
                }
                // 'data' chunk id = 0x61746164
                else if (chunkIdLE == 0x61746164u)
                {
                    // The data chunk must fit inside the buffer, so the sample loop cannot read
                    // past its end.
                    if (offset + chunkSize > data.Length)
                    {
                        return false;
                    }

                    dataStartOffset = offset;
                    dataSize = chunkSize;
                    foundData = true;
                }

                // Advance to next chunk (account for padding if odd size)
                offset += chunkSize;
                // RIFF pads odd-sized chunks to an even length, so the next chunk starts one byte
                // later.
                if (chunkSize % 2 == 1)
                {
                    offset += 1;
                }

                if (foundFmt && foundData)
                {
                    break;
                }
            }

            // All three values must be positive, so later divisions by channels are safe.
            return foundFmt && foundData && channels > 0 && sampleRate > 0 && bitsPerSample > 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Writes a 44-byte header followed by 16-bit PCM samples, the exact layout TryParseWavHeader
    /// and LoadWavFromBytes read back.
    /// </summary>
    private byte[] ConvertToWav(float[] samples, int channels, int frequency)
    {
        using (var stream = new MemoryStream())
        {
            using (var writer = new BinaryWriter(stream))
            {
                // RIFF header
                writer.Write("RIFF".ToCharArray());
                // The RIFF size counts everything after this field: 36 header bytes plus 2 bytes
                // per sample, so 1000 samples give 2036.
                writer.Write(36 + samples.Length * 2);
                writer.Write("WAVE".ToCharArray());
                
                // fmt chunk
                writer.Write("fmt ".ToCharArray());
                // fmt chunk of 16 bytes, format 1 (PCM), then channels, sample rate, byte rate
                // (rate * channels * 2), block align (channels * 2) and 16 bits per sample.
                writer.Write(16);
                writer.Write((ushort)1);
                writer.Write((ushort)channels);
                writer.Write(frequency);
                writer.Write(frequency * channels * 2);
                writer.Write((ushort)(channels * 2));
                writer.Write((ushort)16);
                
                // data chunk
                writer.Write("data".ToCharArray());
                // Data size in bytes, 2 per interleaved sample.
                writer.Write(samples.Length * 2);
                
                // Convert float samples to 16-bit PCM
                foreach (float sample in samples)
                {
                    // The cast truncates toward zero, so 0.5 becomes 16383.
                    writer.Write((short)(sample * 32767f));
                }
            }
            
            // ToArray still works after the writer has closed the stream, and disposing the writer
            // first flushes all bytes.
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Read errors are logged and returned as null, so GetCachedAudioClip falls through to the
    /// fallback asset.
    /// </summary>
    private AudioClip LoadWavFromFile(string filePath)
    {
        try
        {
            byte[] fileData = File.ReadAllBytes(filePath);
            return LoadWavFromBytes(fileData, Path.GetFileNameWithoutExtension(filePath));
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error loading WAV file {filePath}: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Clips created with AudioClip.Create are not freed with this component, so each one in the
    /// memory cache is destroyed explicitly.
    /// </summary>
    private void OnDestroy()
    {
        // Clean up audio clips to prevent memory leaks
        foreach (var clip in audioCache.Values)
        {
            if (clip != null)
            {
                Destroy(clip);
            }
        }
        audioCache.Clear();
    }

    // Editor-friendly snapshot of dialog options for UI consumption
    public List<DialogOptionInfo> GetDialogOptionsSnapshot()
    {
        // Builds the list from currentJsonData only, so it reflects the last loaded or fetched
        // texts, not what has audio. Errors are logged and the entries gathered so far are
        // returned.
        List<DialogOptionInfo> options = new List<DialogOptionInfo>();
        try
        {
            if (currentJsonData == null)
            {
                return options;
            }

            foreach (var agentKeyValue in currentJsonData)
            {
                string agentKey = agentKeyValue.Key;
                JObject textsObject = agentKeyValue.Value as JObject;
                if (textsObject == null)
                {
                    continue;
                }

                foreach (var text in textsObject)
                {
                    string subKey = text.Key;
                    string value = text.Value?.ToString();
                    // Empty texts are left out, so they never show up as playable options.
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }

                    options.Add(new DialogOptionInfo
                    {
                        fullKey = $"{agentKey}_{subKey}",
                        agentKey = agentKey,
                        text = value
                    });
                }
            }

            // Sort for stable UI order (by agent then subkey)
            options = options.OrderBy(o => o.fullKey).ToList();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"Failed building dialog options snapshot: {e.Message}");
        }

        return options;
    }

    // Public runtime utilities
    public async Task RegenerateAudioForKey(string fullKey)
    {
        // Regenerates speech from the text already in currentJsonData, without fetching or
        // comparing.
        if (string.IsNullOrEmpty(fullKey))
        {
            Debug.LogWarning("RegenerateAudioForKey called with empty key");
            return;
        }

        // Split key into agent and sub-key
        string[] parts = fullKey.Split('_');
        if (parts.Length < 2)
        {
            Debug.LogWarning($"Invalid key format: {fullKey}");
            return;
        }

        string agentKey = parts[0];
        // Only the first underscore splits the key: "Kaz_option_1" gives agent "Kaz" and sub-key
        // "option_1".
        string subKey = string.Join("_", parts.Skip(1));

        // Find agent
        if (!agentMap.TryGetValue(agentKey, out Agent agent))
        {
            Debug.LogWarning($"No agent registered for key {agentKey}");
            return;
        }

        // Get latest text from current JSON
        string text = null;
        try
        {
            // Any lookup error just leaves text null, which the next check reports.
            var textsObject = currentJsonData?[agentKey] as JObject;
            text = textsObject?[subKey]?.ToString();
        }
        catch { }

        if (string.IsNullOrEmpty(text))
        {
            Debug.LogWarning($"No text found in current JSON for {fullKey}");
            return;
        }

        // Failures are only logged inside the call, and the saved JSON is not adjusted, so the
        // following log line appears either way.
        await GenerateAndCacheAudioClip(fullKey, text, agent);
        Debug.Log($"Regenerated audio for {fullKey}");
    }

    /// <summary>
    /// Fire-and-forget wrapper for UI callers; PlayAudioForKey already logs the specific reason
    /// before this general warning.
    /// </summary>
    public async void PreviewAudioForKey(string fullKey)
    {
        bool success = await PlayAudioForKey(fullKey);
        if (!success)
        {
            Debug.LogWarning($"Failed to preview audio for {fullKey}");
        }
    }
}
