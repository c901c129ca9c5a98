using System;
using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// Serializable wrapper for Newtonsoft JObject to make it work with Unity's serialization system
/// Stores the JSON as text so it can be edited in the Unity inspector
/// </summary>
[Serializable]
public class JObjectSerializable : ISerializationCallbackReceiver
{
    /// <summary>
    /// Only this text is serialized by Unity; the parsed object is rebuilt from it on demand.
    /// </summary>
    [SerializeField, TextArea(3, 10)] private string jsonString;
    
    private JObject _jObject;
    
    /// <summary>
    /// Gets or sets the JObject value
    /// </summary>
    public JObject JObject
    {
        get
        {
            // Parsing is lazy and cached: after the first read, later reads return the same
            // instance until JsonString is set or Unity deserializes new text.
            if (_jObject == null)
            {
                Debug.Log("JObjectSerializable: _jObject is null");
                try
                {
                    if (string.IsNullOrEmpty(jsonString))
                    {
                        // Empty or null text is treated as an empty object.
                        jsonString = "{}";
                    }
                    Debug.Log($"JObjectSerializable: Parsing JSON: {jsonString}");
                    _jObject = JObject.Parse(jsonString);
                    Debug.Log($"JObjectSerializable: Parsed JSON: {_jObject}");
                }
                catch (Exception e)
                {
                    // Bad JSON is not kept: both the cache and the stored text are replaced with
                    // an empty object.
                    Debug.LogWarning($"Failed to parse JSON: {e.Message}");
                    _jObject = new JObject();
                    jsonString = "{}";
                }
            }
            else
            {
                Debug.Log("JObjectSerializable: _jObject is not null");
            }
            return _jObject;
        }
        set
        {
            // Assigning null stores "{}" while leaving the cache null, so the next read parses
            // "{}" into a new empty object.
            _jObject = value;
            jsonString = _jObject?.ToString(Newtonsoft.Json.Formatting.Indented) ?? "{}";
        }
    }
    
    /// <summary>
    /// Gets or sets the JSON string representation
    /// </summary>
    public string JsonString
    {
        get => jsonString ?? "{}";
        set
        {
            jsonString = value;
            // Clearing the cache makes the next JObject read parse the new text.
            _jObject = null; // Reset cached object to force re-parse
        }
    }
    
    /// <summary>
    /// Constructor
    /// </summary>
    public JObjectSerializable()
    {
        _jObject = null;
    }
    
    /// <summary>
    /// Constructor with JObject
    /// </summary>
    /// <param name="jObject">The JObject to wrap</param>
    public JObjectSerializable(JObject jObject)
    {
        JObject = jObject;
    }
    
    /// <summary>
    /// Constructor with JSON string
    /// </summary>
    /// <param name="json">The JSON string to parse</param>
    public JObjectSerializable(string json)
    {
        JsonString = json;
    }
    
    // Implicit conversion operators
    public static implicit operator JObject(JObjectSerializable serializable)
    {
        // A null wrapper converts to null instead of throwing.
        return serializable?.JObject;
    }
    
    public static implicit operator JObjectSerializable(JObject jObject)
    {
        // Each conversion makes a new wrapper that holds the same JObject instance.
        return new JObjectSerializable(jObject);
    }
    
    public void OnBeforeSerialize()
    {
        // Write the cached object back so in-place changes reach the stored text.
        if (_jObject != null)
        {
            jsonString = _jObject.ToString(Newtonsoft.Json.Formatting.Indented);
        }
    }
    
    public void OnAfterDeserialize()
    {
        // New text was loaded; the next JObject read parses it.
        _jObject = null;
    }
}
