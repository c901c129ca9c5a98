using System;
using System.Reflection;
using Newtonsoft.Json;

/// <summary>
/// Generic JSON converter for types that implement IGuidReference (like GuidReference, SceneAssetReference, etc.)
/// Serializes as just the GUID string and reconstructs the object on deserialization.
/// </summary>
public class IGuidReferenceJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        // Check if this type implements IGuidReference
        return typeof(IGuidReference).IsAssignableFrom(objectType) && !objectType.IsAbstract;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        // Use interface to get GUID, NEVER reflection
        IGuidReference guidRef = (IGuidReference)value;
        string guid = guidRef.GUID;
        
        // An empty GUID is written as null, so it reads back as a default instance and not as an
        // empty string.
        if (string.IsNullOrEmpty(guid))
        {
            writer.WriteNull();
            return;
        }

        writer.WriteValue(guid);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.Undefined)
        {
            // Return default instance
            return Activator.CreateInstance(objectType);
        }

        if (reader.TokenType != JsonToken.String)
        {
            throw new JsonSerializationException($"Unexpected token type {reader.TokenType} when deserializing {objectType.Name}. Expected String (GUID).");
        }

        string guid = reader.Value?.ToString() ?? string.Empty;
        
        // Create instance and use interface to set GUID, NEVER reflection
        object result = Activator.CreateInstance(objectType)!;
        IGuidReference? guidRef = result as IGuidReference;
        guidRef?.SetFromGUID(guid);
        
        return result;
    }
}
