using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

/// <summary>
/// Wrapper that adds a flag to any type. flag = false means no value is set.
/// </summary>
[Serializable]
public struct Flaggable<T>
{
    public bool flag;
    public T value;

    // Allows implicit conversion from T to Flaggable<T>
    public static implicit operator Flaggable<T>(T val)
    {
        return new Flaggable<T> { flag = true, value = val };
    }
}

/// <summary>
/// Attribute to specify a label for the Unchanged state of Flaggable fields
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public class FlaggableDefaultAttribute : PropertyAttribute
{
    public string Label { get; }
    public bool PrefixWithUnchanged { get; }
    
    public FlaggableDefaultAttribute(string label, bool prefixWithUnchanged = false)
    {
        // A null label falls back to "Unchanged".
        Label = label ?? "Unchanged";
        PrefixWithUnchanged = prefixWithUnchanged;
    }
}

/// <summary>
/// Attribute to specify that a string field should use a multi-line TextArea
/// </summary>
public class TextAreaFlaggableAttribute : PropertyAttribute
{
    public int MinLines { get; }
    public int MaxLines { get; }

    public TextAreaFlaggableAttribute() : this(3, 3) { }

    public TextAreaFlaggableAttribute(int minLines, int maxLines)
    {
        // Clamped so that there is at least one line and MaxLines is never below MinLines; for
        // example (0, -2) gives 1 and 1.
        MinLines = Mathf.Max(1, minLines);
        MaxLines = Mathf.Max(MinLines, maxLines);
    }
}

public class TextExpandableAttribute : PropertyAttribute
{
    public TextExpandableAttribute() { }
}

/// <summary>
/// JSON converter for Flaggable that writes null when flag is false
/// and the plain inner value when flag is true.
/// 
/// Usage:
///   var settings = FlaggableJsonSettings.Create();
///   var json = JsonConvert.SerializeObject(myData, settings);
///   var obj = JsonConvert.DeserializeObject<MyType>(json, settings);
/// 
/// Result when flag=false: { "name": null, "count": null }
/// Result when flag=true: { "name": "Hello", "count": 42 }
/// </summary>
public class FlaggableJsonConverter : Newtonsoft.Json.JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Flaggable<>);
    }

    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object? value, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        // Use reflection to get flag and value
        FieldInfo? flagField = value.GetType().GetField("flag");
        if (flagField == null)
        {
            writer.WriteNull();
            return;
        }

        // The cast assumes "flag" is a bool, which holds for Flaggable<T>.
        bool flag = (bool)flagField.GetValue(value)!;

        if (flag)
        {
            // Write the actual value
            FieldInfo? valueField = value.GetType().GetField("value");
            if (valueField != null)
            {
                object? actualValue = valueField.GetValue(value);
                serializer.Serialize(writer, actualValue);
            }
            else
            {
                writer.WriteNull();
            }
        }
        else
        {
            // Flag is false, write null
            writer.WriteNull();
        }
    }

    /// <summary>
    /// Any non-null token, including a default value such as 0 or "", reads back with flag set to
    /// true; only null or a missing token gives flag false.
    /// </summary>
    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // Handle null/missing value
        if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.Undefined)
        {
            return Activator.CreateInstance(objectType);
        }

        // Read the inner value
        Type innerType = objectType.GetGenericArguments()[0];
        // The inner value is read with the same serializer, so nested converters still apply.
        object? innerValue = serializer.Deserialize(reader, innerType);

        // Create Flaggable instance
        object? flaggableInstance = Activator.CreateInstance(objectType);

        // Set flag and value using reflection
        FieldInfo? flagField = objectType.GetField("flag");
        FieldInfo? valueField = objectType.GetField("value");

        if (flagField != null && valueField != null)
        {
            flagField.SetValue(flaggableInstance, true);
            valueField.SetValue(flaggableInstance, innerValue);
        }

        return flaggableInstance;
    }
}

/// <summary>
/// Contract resolver that skips serialization of Flaggable fields with flag=false.
/// Use with FlaggableJsonConverter.
/// </summary>
public class FlaggableContractResolver : DefaultContractResolver
{
    /// <summary>
    /// Used with the converter, this leaves unflagged fields out of the output instead of writing
    /// null, so "name": null appears only without this resolver.
    /// </summary>
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        JsonProperty? property = base.CreateProperty(member, memberSerialization);
        Type propertyType = property.PropertyType;
        
        // Check if this is a Flaggable<T> field
        if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Flaggable<>))
        {
            // Set ShouldSerialize to check the flag before writing
            property.ShouldSerialize = instance =>
            {
                if (instance == null) return false;
                
                object? flaggableValue = property.ValueProvider.GetValue(instance);
                if (flaggableValue == null) return false;
                
                FieldInfo? flagField = flaggableValue.GetType().GetField("flag");
                if (flagField == null) return false;
                
                return (bool)flagField.GetValue(flaggableValue)!;
            };
        }
        
        return property;
    }
}

/// <summary>
/// Convenience class for accessing recommended JsonSerializerSettings
/// </summary>
public static class FlaggableJsonSettings
{
    private static JsonSerializerSettings? _settings;

    /// <summary>
    /// Cached like CommaSeparatedArrayJsonSettings: every caller shares one instance.
    /// </summary>
    public static JsonSerializerSettings Create()
    {
        if (_settings == null)
        {
            _settings = new JsonSerializerSettings
            {
                Converters =
                {
                    new FlaggableJsonConverter()
                },
                ContractResolver = new FlaggableContractResolver()
            };
        }
        return _settings;
    }
}
