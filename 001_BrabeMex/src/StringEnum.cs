using Newtonsoft.Json;
using System;
using System.Reflection;

/// <summary>
/// Represents a string-based enum value with type checking.
/// Mimics enum behavior using strings while maintaining type safety.
/// </summary>
/// <typeparam name="T">The enum type that implements IStringEnum</typeparam>
[Serializable]
public struct StringEnum<T> where T : struct, IStringEnum
{
    /// <summary>
    /// Only the raw string is serialized. A default instance holds null, which Value reports as
    /// empty.
    /// </summary>
    [UnityEngine.SerializeField]
    private string value;

    /// <summary>
    /// Gets the string value of this enum instance.
    /// </summary>
    public string Value => value ?? string.Empty;

    /// <summary>
    /// Gets all valid options for this enum type by calling its GetOptions() method.
    /// </summary>
    public static string[] Options
    {
        get
        {
            return GetOptions(typeof(T));
        }
    }

    /// <summary>
    /// T needs exactly one public static GetOptions that takes no arguments and returns string[].
    /// Any other shape, a missing method or a thrown exception yields an empty array. The lookup
    /// runs on every access to Options.
    /// </summary>
    private static string[] GetOptions(Type enumType)
    {
        try
        {
            // Get the parameterless static method named "GetOptions"
            MethodInfo method = enumType.GetMethod("GetOptions", 
                BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            
            if (method != null)
            {
                var result = method.Invoke(null, null);
                if (result is string[] options)
                {
                    return options;
                }
            }
        }
        catch
        {
            // If invocation fails, return empty array
        }

        return Array.Empty<string>();
    }

    /// <summary>
    /// Initializes a new instance with the specified value.
    /// </summary>
    public StringEnum(string value)
    {
        // Null is stored as empty, so new StringEnum<T>(null) equals a default instance and equals
        // "".
        this.value = value ?? string.Empty;
    }

    /// <summary>
    /// Implicitly converts a string to StringEnum.
    /// </summary>
    public static implicit operator StringEnum<T>(string value)
    {
        return new StringEnum<T>(value);
    }

    /// <summary>
    /// Implicitly converts StringEnum to string.
    /// </summary>
    public static implicit operator string(StringEnum<T> enumValue)
    {
        return enumValue.Value;
    }

    /// <summary>
    /// Compares two StringEnum values for equality.
    /// </summary>
    public static bool operator ==(StringEnum<T> left, StringEnum<T> right)
    {
        // Comparison is ordinal and case-sensitive on Value. A value need not appear in Options.
        return left.Value == right.Value;
    }

    /// <summary>
    /// Compares two StringEnum values for inequality.
    /// </summary>
    public static bool operator !=(StringEnum<T> left, StringEnum<T> right)
    {
        return left.Value != right.Value;
    }

    /// <summary>
    /// Compares StringEnum with string for equality.
    /// </summary>
    public static bool operator ==(StringEnum<T> left, string right)
    {
        // Value is never null, so comparing with a null string is false even for a default
        // instance.
        return left.Value == right;
    }

    /// <summary>
    /// Compares StringEnum with string for inequality.
    /// </summary>
    public static bool operator !=(StringEnum<T> left, string right)
    {
        return left.Value != right;
    }

    /// <summary>
    /// Compares string with StringEnum for equality.
    /// </summary>
    public static bool operator ==(string left, StringEnum<T> right)
    {
        return left == right.Value;
    }

    /// <summary>
    /// Compares string with StringEnum for inequality.
    /// </summary>
    public static bool operator !=(string left, StringEnum<T> right)
    {
        return left != right.Value;
    }

    /// <summary>
    /// Checks equality with another object.
    /// </summary>
    public override bool Equals(object obj)
    {
        // Matches both StringEnum<T> and plain strings, consistent with the == overloads.
        if (obj is StringEnum<T> other)
        {
            return Value == other.Value;
        }
        if (obj is string str)
        {
            return Value == str;
        }
        return false;
    }

    /// <summary>
    /// Returns the hash code for this instance.
    /// </summary>
    public override int GetHashCode()
    {
        // Hashes Value, so a null-built and a default instance share the empty string's hash, as
        // Equals requires.
        return Value?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Returns the string representation of this enum value.
    /// </summary>
    public override string ToString()
    {
        return Value;
    }
}
