/*
 * Small shared helpers: mapping runtime types to C# keyword names, float remapping, range checks
 * and truncated formatting, and a reversible per-character XOR on strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine.XR;

namespace BrabeMex.Misc
{
    public class Aliases
    {
        /// <summary>
        /// The lookup covers only built-in keyword types and their nullable forms. Any other type
        /// makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Type, string> aliases = new Dictionary<Type, string>()
        {
            { typeof(byte), "byte" },
            { typeof(sbyte), "sbyte" },
            { typeof(short), "short" },
            { typeof(ushort), "ushort" },
            { typeof(int), "int" },
            { typeof(uint), "uint" },
            { typeof(long), "long" },
            { typeof(ulong), "ulong" },
            { typeof(float), "float" },
            { typeof(double), "double" },
            { typeof(decimal), "decimal" },
            { typeof(object), "object" },
            { typeof(bool), "bool" },
            { typeof(char), "char" },
            { typeof(string), "string" },
            { typeof(void), "void" }, 
            { typeof(byte?), "byte?" },
            { typeof(sbyte?), "sbyte?" },
            { typeof(short?), "short?" },
            { typeof(ushort?), "ushort?" },
            { typeof(int?), "int?" },
            { typeof(uint?), "uint?" },
            { typeof(long?), "long?" },
            { typeof(ulong?), "ulong?" },
            { typeof(float?), "float?" },
            { typeof(double?), "double?" },
            { typeof(decimal?), "decimal?" },
            { typeof(bool?), "bool?" },
            { typeof(char?), "char?" }
        };

        public static Aliases Instance { get; } = new Aliases();

        public string this[Type key] => aliases[key];
    }

    public static class FloatExtensions
    {
        public static float Remap(this float input, float inputMin, float inputMax, float outputMin, float outputMax)
        {
            // This is linear interpolation between the ranges. Example: Remap(5, 0, 10, 0, 100)
            // gives 0 + 5·100/10 = 50. Inputs outside the range extrapolate, and equal input
            // bounds divide by zero, which gives infinity or NaN under float rules.
            return outputMin + (input - inputMin) * (outputMax - outputMin) / (inputMax - inputMin);
        }

        public static bool IsWithin(this float input, float min, float max)
        {
            // Both bounds are inclusive.
            return input >= min && input <= max;
        }

        private static string[] parts;

        /// <summary>
        /// The fraction is cut, not rounded: 1.999 gives "1.99", 3.14159 gives "3.14", and 2 gives
        /// "2". The split happens only where ToString produced a '.' separator.
        /// </summary>
        public static string GetTruncatedDecimalString(this float input)
        {
            // Convert the float to a string and split at the decimal point
            parts = input.ToString().Split('.');

            // If there is a decimal part and it is longer than 2 digits, truncate it
            if (parts.Length > 1 && parts[1].Length > 2) parts[1] = parts[1].Substring(0, 2);

            // Combine the parts back together
            return parts.Length > 1 ? parts[0] + "." + parts[1] : parts[0];
        }
    }

    public static class ObjectExtensions
    {
        public static string GetAlias(this object o)
        {
            // The lookup uses the runtime type, so a boxed int yields "int". A null receiver
            // throws from GetType.
            return Aliases.Instance[o.GetType()];
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        ///     Applies XOR on every character in the string.
        /// </summary>
        /// <param name="input">The string to be XOR'd</param>
        /// <param name="key">The key to be used for XOR'ing, default is 90</param>
        public static string ApplyXor(this string input, byte key = 90)
        {
            // Null and empty strings come back unchanged.
            if (string.IsNullOrEmpty(input))
                return input;

            var chars = input.ToCharArray();

            for (var i = 0; i < chars.Length; i++)
                chars[i] = (char)(chars[i] ^ key);

            return new string(chars);
        }
    }
}
