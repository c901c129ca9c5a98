using UnityEngine;
using Newtonsoft.Json.Linq;
using System;
using BrabeMex.Utils;

/// <summary>
        /// Example script demonstrating the proper methods for JObjectSerializable
/// Shows how to initialize, store, and use JObjectSerializable data
/// </summary>
public class JObjectExample : MonoBehaviour
{
    /// <summary>
    /// Fields are created inline so that the Count checks in Start always have a wrapper to call
    /// into.
    /// </summary>
    [Header("JObject with Rich Editor")]
    [SerializeField] private JObjectSerializable configData = new JObjectSerializable();
    
    [Header("JObject with Custom Attribute")]
    [JObjectEditor(true, true)]
    [SerializeField]
    private JObjectSerializable userPreferences = new JObjectSerializable();
    
    [Header("Simple JObject (Read-only)")]
    [JObjectEditor]
    [SerializeField] private JObjectSerializable simpleData = new JObjectSerializable();
    
    [Header("Runtime JObject")]
    private JObject runtimeData = new JObject();
    
    /// <summary>
    /// Each seed block runs only when its object is empty, so data saved in the inspector is kept
    /// and never overwritten on play.
    /// </summary>
    private void Start()
    {
        // Initialize with some example data
        if (configData.JObject.Count == 0)
        {
            // Assigning through the property also rewrites the stored text, so the seeded data
            // shows up in the inspector text area.
            configData.JObject = new JObject
            {
                ["gameSettings"] = new JObject
                {
                    ["volume"] = 0.8f,
                    ["fullscreen"] = true,
                    ["resolution"] = "1920x1080",
                    ["vsync"] = true,
                    ["antialiasing"] = "MSAA",
                    ["maxFPS"] = 60,
                    ["gamma"] = 2.2f,
                    ["nullValue"] = null
                },
                ["playerData"] = new JObject
                {
                    ["name"] = "Player1",
                    ["level"] = 5,
                    ["score"] = 1250,
                    ["isVIP"] = false,
                    ["lastLogin"] = DateTime.Now.ToString(),
                    ["guid"] = Guid.NewGuid().ToString(),
                    ["website"] = "https://example.com",
                    ["playTime"] = "02:30:15"
                },
                ["features"] = new JArray
                {
                    "multiplayer",
                    "achievements", 
                    "leaderboard",
                    "cloud_save"
                },
                ["metadata"] = new JObject
                {
                    ["version"] = "1.2.3",
                    ["buildNumber"] = 456,
                    ["releaseDate"] = "2024-01-15",
                    ["isBeta"] = false,
                    ["downloadSize"] = 2048.5f
                }
            };
        }
        
        // Reading JObject here may parse the stored text; text that fails to parse comes back
        // empty and gets seeded.
        if (userPreferences.JObject.Count == 0)
        {
            userPreferences.JObject = new JObject
            {
                ["theme"] = "dark",
                ["language"] = "en",
                ["notifications"] = true,
                ["autoSave"] = true
            };
        }
        
        if (simpleData.JObject.Count == 0)
        {
            simpleData.JObject = new JObject
            {
                ["message"] = "Hello World",
                ["timestamp"] = DateTime.Now.ToString()
            };
        }
        
        // Initialize runtime data
        runtimeData = new JObject
        {
            ["sessionId"] = Guid.NewGuid().ToString(),
            ["startTime"] = DateTime.Now.ToString(),
            ["isActive"] = true
        };
        
        // Logging runs before the utility demo, so the first dump shows the data as seeded,
        // without masterVolume or the merge.
        Debug.Log("JObject Example initialized");
        LogAllData();
        
        // Demonstrate utility methods
        DemonstrateUtilityMethods();
    }
    
    /// <summary>
    /// Demonstrate the utility methods with examples
    /// </summary>
    private void DemonstrateUtilityMethods()
    {
        // This can also run from the context menu, so it must tolerate data that Reset All Data
        // has already emptied.
        Debug.Log("=== Demonstrating Utility Methods ===");
        
        // Safe value extraction
        var volume = configData.JObject.GetValue<float>("gameSettings.volume", 1.0f);
        Debug.Log($"Volume (using utility): {volume}");
        
        // The defaults passed here are returned when the path or its parent object is absent.
        var playerName = configData.JObject.GetNestedValue<string>("playerData.name", "Unknown");
        Debug.Log($"Player name (nested): {playerName}");
        
        // Key existence check
        var hasVolumeSetting = configData.JObject.HasNestedKey("gameSettings.volume");
        Debug.Log($"Has volume setting: {hasVolumeSetting}");
        
        // Setting nested values
        configData.JObject.SetNestedValue("gameSettings.masterVolume", 0.9f);
        Debug.Log("Set master volume using utility method");
        
        // Get all nested keys
        var allKeys = configData.JObject.GetNestedKeys("");
        // An empty prefix asks for keys from the root down.
        Debug.Log($"All nested keys: {string.Join(", ", allKeys)}");
        
        // Merge with additional settings
        var additionalSettings = new JObject
        {
            ["gameSettings"] = new JObject
            {
                ["vsync"] = true,
                ["antialiasing"] = "MSAA"
            }
        };
        
        // The merged values equal the seeded ones, so the result only changes if they were edited
        // before.
        configData.JObject.Merge(additionalSettings);
        Debug.Log("Merged additional settings");
    }
    
    /// <summary>
    /// Example method to log all data
    /// </summary>
    private void LogAllData()
    {
        Debug.Log("=== Config Data ===");
        Debug.Log(configData.JObject.ToString(Newtonsoft.Json.Formatting.Indented));
        
        Debug.Log("=== User Preferences ===");
        Debug.Log(userPreferences.JObject.ToString(Newtonsoft.Json.Formatting.Indented));
        
        Debug.Log("=== Simple Data ===");
        Debug.Log(simpleData.JObject.ToString(Newtonsoft.Json.Formatting.Indented));
        
        Debug.Log("=== Runtime Data ===");
        Debug.Log(runtimeData.ToString(Newtonsoft.Json.Formatting.Indented));
    }
    
    #region Example Context Menu Methods
    
    /// <summary>
    /// Update runtime data with new information
    /// </summary>
    [ContextMenu("Update Runtime Data")]
    private void UpdateRuntimeData()
    {
        // Both keys are written only here, so a fresh runtime object has neither key until this
        // runs.
        runtimeData["lastUpdate"] = DateTime.Now.ToString();
        // A missing counter counts as 0, so the first call stores 1, the next stores 2.
        runtimeData["updateCount"] = (runtimeData["updateCount"]?.Value<int>() ?? 0) + 1;
        
        Debug.Log("Runtime data updated");
    }
    
    /// <summary>
    /// Export all data to JSON
    /// </summary>
    [ContextMenu("Export All Data")]
    private void ExportAllData()
    {
        // The four objects are placed under one parent for a single indented dump.
        var exportData = new JObject
        {
            ["configData"] = configData.JObject,
            ["userPreferences"] = userPreferences.JObject,
            ["simpleData"] = simpleData.JObject,
            ["runtimeData"] = runtimeData
        };
        
        string json = exportData.ToString(Newtonsoft.Json.Formatting.Indented);
        Debug.Log("=== Exported All Data ===");
        Debug.Log(json);
        
        // Copy to clipboard
        GUIUtility.systemCopyBuffer = json;
        Debug.Log("Data copied to clipboard");
    }
    
    /// <summary>
    /// Reset all data to defaults
    /// </summary>
    [ContextMenu("Reset All Data")]
    private void ResetAllData()
    {
        // Assigning empty objects through the property also sets the stored text, so the inspector
        // shows the cleared state.
        configData.JObject = new JObject();
        userPreferences.JObject = new JObject();
        simpleData.JObject = new JObject();
        runtimeData = new JObject();
        
        Debug.Log("All data reset");
    }
    
    /// <summary>
    /// Test the utility methods
    /// </summary>
    [ContextMenu("Test Utility Methods")]
    private void TestUtilityMethods()
    {
        DemonstrateUtilityMethods();
    }
    
    #endregion
    
    #region Example Methods for Usage
    
    /// <summary>
    /// Example method to get volume setting
    /// </summary>
    public float GetVolume()
    {
        // Each ?. step returns the 1.0 default when gameSettings or volume is missing.
        return configData.JObject["gameSettings"]?["volume"]?.Value<float>() ?? 1.0f;
    }
    
    /// <summary>
    /// Example method to set volume setting
    /// </summary>
    public void SetVolume(float volume)
    {
        // gameSettings is created first so the indexer write below has an object to write into.
        if (configData.JObject["gameSettings"] == null)
            configData.JObject["gameSettings"] = new JObject();
            
        configData.JObject["gameSettings"]["volume"] = volume;
    }
    
    /// <summary>
    /// Example method to get player name
    /// </summary>
    public string GetPlayerName()
    {
        // Falls back to "Unknown" when playerData or name is missing.
        return configData.JObject["playerData"]?["name"]?.Value<string>() ?? "Unknown";
    }
    
    /// <summary>
    /// Example method to set player name
    /// </summary>
    public void SetPlayerName(string name)
    {
        // playerData is created first, for the same reason as in SetVolume.
        if (configData.JObject["playerData"] == null)
            configData.JObject["playerData"] = new JObject();
            
        configData.JObject["playerData"]["name"] = name;
    }
    
    /// <summary>
    /// Example method showing how to use utility methods
    /// </summary>
    public float GetVolumeUsingUtility()
    {
        return configData.JObject.GetNestedValue<float>("gameSettings.volume", 1.0f);
    }
    
    /// <summary>
    /// Example method showing how to set nested values using utility
    /// </summary>
    public void SetVolumeUsingUtility(float volume)
    {
        configData.JObject.SetNestedValue("gameSettings.volume", volume);
    }
    
    /// <summary>
    /// Example method showing how to get nested values using utility
    /// </summary>
    public string GetPlayerNameUsingUtility()
    {
        return configData.JObject.GetNestedValue<string>("playerData.name", "Unknown");
    }
    
    /// <summary>
    /// Example method showing how to set nested values using utility
    /// </summary>
    public void SetPlayerNameUsingUtility(string name)
    {
        configData.JObject.SetNestedValue("playerData.name", name);
    }

    #endregion
}
