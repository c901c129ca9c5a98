using Newtonsoft.Json;
using System;
using System.Reflection;

/// <summary>
/// JSON converter for StringEnum types.
/// Serializes StringEnum instances as strings (just like the inner string).
/// </summary>
public class StringEnumJsonConverter : JsonConverter
{
    /// <summary>
    /// Matches every closed StringEnum&lt;T&gt;, whatever T is.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(StringEnum<>);
    }

    /// <summary>
    /// Serializes StringEnum as a string.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        // Get the Value property from the StringEnum instance
        var valueProperty = value.GetType().GetProperty("Value");
        if (valueProperty == null)
        {
            writer.WriteNull();
            return;
        }

        // Value is read by reflection because this non-generic converter cannot name T. A default
        // instance writes an empty string.
        var stringValue = valueProperty.GetValue(value)?.ToString() ?? string.Empty;
        writer.WriteValue(stringValue);
    }

    /// <summary>
    /// Deserializes a string into StringEnum.
    /// </summary>
    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.None)
        {
            // A null or missing token yields a default StringEnum whose Value is empty, never a
            // null object.
            return Activator.CreateInstance(objectType);
        }

        // Numbers, booleans and objects are rejected rather than converted to text.
        if (reader.TokenType != JsonToken.String)
        {
            throw new JsonSerializationException(
                $"Unexpected token type {reader.TokenType} when deserializing StringEnum. Expected String.");
        }

        // The string constructor then runs, so a null value also becomes empty.
        var stringValue = reader.Value?.ToString() ?? string.Empty;

        // Create a new StringEnum instance with the string value
        return Activator.CreateInstance(objectType, stringValue);
    }
}
