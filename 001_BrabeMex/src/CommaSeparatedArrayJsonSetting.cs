/*
 * Converts CommaSeparatedArray<T> values to and from a single JSON string by reaching the
 * instance's private items array through reflection. Writing turns each element into text and
 * joins the pieces with commas. Reading splits the string, trims each piece, converts it with
 * ConvertStringToType and stores the new array in the items field of a freshly created instance.
 * The settings class hands out one shared JsonSerializerSettings that carries this converter.
 */
using System;
using System.Globalization;
using System.Reflection;
using NaughtyAttributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
public class CommaSeparatedArrayJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        // Matches any type built from the CommaSeparatedArray generic definition, whatever its
        // element type.
        return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(CommaSeparatedArray<>);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        // The array lives in a non-public instance field named "items"; if that field is not
        // found, the value is written as JSON null rather than a string.
        FieldInfo itemsField = value.GetType().GetField("items", BindingFlags.NonPublic | BindingFlags.Instance);
        if (itemsField == null)
        {
            writer.WriteNull();
            return;
        }

        Array? itemsArray = itemsField.GetValue(value) as Array;
        // A null or empty array is written as an empty string, which ReadJson turns back into a
        // zero-length array.
        if (itemsArray == null || itemsArray.Length == 0)
        {
            writer.WriteValue(string.Empty);
            return;
        }

        string[] stringValues = new string[itemsArray.Length];
        for (int i = 0; i < itemsArray.Length; i++)
        {
            object? item = itemsArray.GetValue(i);
            if (item != null)
            {
                Type itemType = item.GetType();
                // StringEnum elements are written through their Value property, falling back to
                // the element's own ToString when that property does not exist.
                if (itemType.IsGenericType && itemType.GetGenericTypeDefinition() == typeof(StringEnum<>))
                {
                    PropertyInfo valueProperty = itemType.GetProperty("Value");
                    if (valueProperty != null)
                    {
                        object? enumValue = valueProperty.GetValue(item);
                        stringValues[i] = enumValue?.ToString() ?? string.Empty;
                    }
                    else
                    {
                        stringValues[i] = item.ToString() ?? string.Empty;
                    }
                }
                else
                {
                    // Other elements are formatted with the invariant culture, so 2.5 is written
                    // as "2.5" on any machine; items {1, 2, 3} become "1,2,3", and null elements
                    // become empty pieces.
                    stringValues[i] = Convert.ToString(item, CultureInfo.InvariantCulture) ?? string.Empty;
                }
            }
            else
            {
                stringValues[i] = string.Empty;
            }
        }

        writer.WriteValue(string.Join(",", stringValues));
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.Undefined)
        {
            // A JSON null gives a new instance from the parameterless constructor, so items stays
            // as that constructor leaves it.
            return Activator.CreateInstance(objectType);
        }

        if (reader.TokenType != JsonToken.String)
        {
            throw new JsonSerializationException($"Unexpected token type {reader.TokenType} when deserializing CommaSeparatedArray. Expected String.");
        }

        string value = reader.Value?.ToString() ?? string.Empty;
        // The element type is the first generic argument, for example int for
        // CommaSeparatedArray<int>.
        Type genericType = objectType.GetGenericArguments()[0];

        // An empty string is handled on its own because Split would return one empty piece and so
        // build a one-element array.
        if (string.IsNullOrEmpty(value))
        {
            // Create empty array
            Array emptyArray = Array.CreateInstance(genericType, 0);
            object? resultEmpty = Activator.CreateInstance(objectType);
            FieldInfo? itemsFieldEmpty = objectType.GetField("items", BindingFlags.NonPublic | BindingFlags.Instance);
            itemsFieldEmpty?.SetValue(resultEmpty, emptyArray);
            return resultEmpty;
        }

        // Example for int elements: " 1, x,3" splits into three pieces, which are trimmed to "1",
        // "x" and "3" and converted to {1, 0, 3}.
        string[] stringValues = value.Split(',');
        Array typedArray = Array.CreateInstance(genericType, stringValues.Length);

        for (int i = 0; i < stringValues.Length; i++)
        {
            string stringValue = stringValues[i].Trim();
            object? convertedValue = ConvertStringToType(stringValue, genericType);
            typedArray.SetValue(convertedValue, i);
        }

        object? result = Activator.CreateInstance(objectType);
        FieldInfo? itemsField = objectType.GetField("items", BindingFlags.NonPublic | BindingFlags.Instance);
        // If the items field is not found, the new instance is returned without the parsed array.
        itemsField?.SetValue(result, typedArray);

        return result;
    }

    /// <summary>
    /// Never throws on bad text: an empty piece becomes the type's default (null for reference
    /// types), and a failed parse falls back to zero, false or the enum's zero value.
    /// </summary>
    private object? ConvertStringToType(string value, Type targetType)
    {
        if (string.IsNullOrEmpty(value))
        {
            return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
        }

        // Handle StringEnum<T> types
        if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(StringEnum<>))
        {
            // Builds the StringEnum through a constructor that takes the raw piece as its single
            // argument.
            return Activator.CreateInstance(targetType, value);
        }

        // Handle standard types
        if (targetType == typeof(string))
        {
            return value;
        }
        else if (targetType == typeof(int))
        {
            // Unparsable text gives 0 rather than an error, so "x" reads as 0.
            return int.TryParse(value, out int intResult) ? (object)intResult : 0;
        }
        else if (targetType == typeof(float))
        {
            return float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float floatResult) ? (object)floatResult : 0f;
        }
        else if (targetType == typeof(double))
        {
            return double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double doubleResult) ? (object)doubleResult : 0.0;
        }
        else if (targetType == typeof(bool))
        {
            // Only text that bool.TryParse accepts as true, such as "true" or "True", gives true;
            // anything else, including "1", gives false.
            return bool.TryParse(value, out bool boolResult) && boolResult;
        }
        else if (targetType == typeof(long))
        {
            return long.TryParse(value, out long longResult) ? (object)longResult : 0L;
        }
        else if (targetType.IsEnum)
        {
            // Names match case-insensitively and numeric text also parses; unknown names give the
            // enum's zero value.
            return Enum.TryParse(targetType, value, true, out object? enumResult) 
                ? enumResult 
                : Activator.CreateInstance(targetType);
        }
        else
        {
            // Try convert using ChangeType
            try
            {
                // Covers other convertible types such as decimal or short; anything ChangeType
                // rejects falls back to the default value.
                return Convert.ChangeType(value, targetType);
            }
            catch
            {
                return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
            }
        }
    }
}

public static class CommaSeparatedArrayJsonSettings
{
    private static JsonSerializerSettings? _settings;
    
    /// <summary>
    /// Builds the settings on the first call and returns the same instance afterwards, so a change
    /// made by one caller is seen by every later caller.
    /// </summary>
    public static JsonSerializerSettings Create()
    {
        if (_settings == null)
        {
            _settings = new JsonSerializerSettings
            {
                Converters =
                {
                    new CommaSeparatedArrayJsonConverter()
                }
            };
        }
        return _settings;
    }
}
