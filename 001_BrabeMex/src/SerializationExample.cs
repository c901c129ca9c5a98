using UnityEngine;
using NaughtyAttributes;
using Newtonsoft.Json;
using VXRLParsedInfo = SELSABEXParsedInfo;

/// <summary>
/// Example component demonstrating JSON serialization of VXRLParsedInfo.
/// Add this to a GameObject to test serialization functionality.
/// </summary>
public class SerializationExample : MonoBehaviour
{
    public VXRLParsedInfo exampleData;

    /// <summary>
    /// Serializes the VXRLParsedInfo component to JSON with flags converted to strings.
    /// </summary>
    [Button("Serialize To JSON", EButtonEnableMode.Always)]
    private void SerializeToJSON()
    {
        // Serialization uses these settings, while deserialization uses
        // VXRLParsedInfo.GetJsonSettings(). A round trip relies on the two agreeing.
        var settings = new JsonSerializerSettings
        {
            Converters = { 
                new FlaggableJsonConverter(),
                new CommaSeparatedArrayJsonConverter(),
                new IGuidReferenceJsonConverter()
            },
            ContractResolver = new FlaggableContractResolver(),
            Formatting = Formatting.Indented
        };

        // The result is also written into jsonInput so that Deserialize can read it straight back.
        string json = JsonConvert.SerializeObject(exampleData, settings);
        
        Debug.Log("=== Serialized JSON ===");
        Debug.Log(json);
        
        // Copy to clipboard-friendly format below
        jsonInput = json;
    }

    /// <summary>
    /// Deserializes JSON from the input field and applies values to the VXRLParsedInfo component.
    /// </summary>
    [Button("Deserialize From JSON", EButtonEnableMode.Always)]
    private void DeserializeFromJSON()
    {
        // Null or empty input is rejected here. Whitespace-only input still reaches the parser.
        if (string.IsNullOrEmpty(jsonInput))
        {
            Debug.LogWarning("JSON input is empty! Please paste JSON into the 'jsonInput' field first.");
            return;
        }

        try
        {
            // Deserialize the JSON
            VXRLParsedInfo deserialized = JsonConvert.DeserializeObject<VXRLParsedInfo>(jsonInput, VXRLParsedInfo.GetJsonSettings());
            
            // Newtonsoft returns null without throwing for input such as the literal null.
            if (deserialized == null)
            {
                Debug.LogError("Failed to deserialize JSON. The structure may be invalid.");
                return;
            }

            // Apply deserialized values to the example data
            exampleData = deserialized;
            
            Debug.Log("Successfully deserialized and applied values from JSON!");
            return ;

        }
        catch (System.Exception ex)
        {
            // On any parse error, exampleData keeps its previous value.
            Debug.LogError($"Failed to deserialize JSON: {ex.Message}\n{ex.StackTrace}");
        }
    }

    /// <summary>
    /// Input field for pasting JSON to deserialize.
    /// </summary>
    [Header("JSON Serialization")]
    [TextArea(10, 20)]
    [Tooltip("Paste JSON here and click 'Deserialize From JSON' to load values")]
    public string jsonInput = "";
}
