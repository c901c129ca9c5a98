/*
 * Converts values between a fixed set of type pairs using a table keyed by source and target type.
 * Convert returns the value unchanged when the target type can already hold it, otherwise runs the
 * table entry for the exact runtime type or throws InvalidOperationException. CanConvert answers
 * the same question without converting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CreatorSpace;
using UnityEngine;
using WebSocketSharp;

namespace Pelvotia
{
    public static class Conversions
    {
        // Dual-key dictionary
        private static readonly Dictionary<(Type, Type), Func<object, object>> ConversionTable;

        /// <summary>
        /// Fills the table once, before first use.
        /// </summary>
        static Conversions()
        {
            ConversionTable = new Dictionary<(Type, Type), Func<object, object>>();

            ConversionTable[(typeof(double), typeof(string))] = (toConvert) =>
                ((double)toConvert).ToString(CultureInfo.InvariantCulture);

            // Unparseable text becomes 0 instead of throwing; thousands separators are allowed,
            // e.g. "1,234.5" gives 1234.5.
            ConversionTable[(typeof(string), typeof(double))] = (toConvert) =>
                double.TryParse((string)toConvert, NumberStyles.Float | NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture, out double d) ? d : 0;

            ConversionTable[(typeof(bool), typeof(double))] = (toConvert) => (bool)toConvert ? 1.0 : 0.0;

            ConversionTable[(typeof(double), typeof(bool))] = (toConvert) => (double)toConvert != 0;

            ConversionTable[(typeof(bool), typeof(string))] = (toConvert) =>
                (bool)toConvert ? "true" : "false";

            // Any non-empty text is true, so "false" converts to true.
            ConversionTable[(typeof(string), typeof(bool))] = (toConvert) =>
                !((string)toConvert).IsNullOrEmpty();

            ConversionTable[(typeof(Vector3), typeof(string))] = (toConvert) =>
            {
                Vector3 vec3 = (Vector3)toConvert;
                // Interpolation uses the current culture, so decimal separators depend on the
                // machine.
                return $"(X: {vec3.x}, Y: {vec3.y}, Z: {vec3.z})";
            };

            ConversionTable[(typeof(SelectionBubble), typeof(string))] = (toConvert) =>
            {
                SelectionBubble bub = toConvert as SelectionBubble;
                // A null bubble or missing Info gives "Error".
                return bub?.Info?.SpawnableName ?? "Error";
            };

            // RGB to Color conversion
            ConversionTable[(typeof(Vector3), typeof(Color))] = (toConvert) =>
            {
                Vector3 rgb = (Vector3)toConvert;
                // Clamp to valid 0-255 range and convert to 0-1 range for Unity Color
                float r = Mathf.Clamp(rgb.x, 0, 255) / 255f;
                float g = Mathf.Clamp(rgb.y, 0, 255) / 255f;
                float b = Mathf.Clamp(rgb.z, 0, 255) / 255f;
                return new Color(r, g, b);
            };

            // Color to RGB conversion
            ConversionTable[(typeof(Color), typeof(Vector3))] = (toConvert) =>
            {
                Color c = (Color)toConvert;
                // Clamp color values (0-1) to 0-255 integers represented as floats
                float r = Mathf.Round(Mathf.Clamp01(c.r) * 255f);
                float g = Mathf.Round(Mathf.Clamp01(c.g) * 255f);
                float b = Mathf.Round(Mathf.Clamp01(c.b) * 255f);
                return new Vector3(r, g, b);
            };
        }

        /// <summary>
        /// Lookup uses the exact runtime type, so a subclass of a table key misses its entry. A
        /// null value with a non-null target is looked up under a null source type and throws.
        /// </summary>
        public static object Convert(this object toConvert, Type desiredType)
        {
            Type toConvertType = toConvert?.GetType();
            // Checked first so, e.g., a Vector3 asked for as object comes back unchanged.
            if (toConvert != null && desiredType != null && desiredType.IsAssignableFrom(toConvertType))
            {
                return toConvert;
            }

            if (toConvertType == desiredType)
            {
                return toConvert;
            }

            if (!ConversionTable.TryGetValue((toConvertType, desiredType), out var convertLogic))
            {
                throw new InvalidOperationException(
                    $"No conversion for {toConvertType?.ToString() ?? "null"} -> {desiredType?.ToString() ?? "null"} exists!");
            }

            return convertLogic(toConvert);
        }

        /// <summary>
        /// Mirrors Convert: two null types count as convertible, and a null source with a non-null
        /// target does not.
        /// </summary>
        public static bool CanConvert(Type a, Type b)
        {
            if (a == b) return true;
            if (a == null || b == null) return false;

            if (b.IsAssignableFrom(a))
            {
                return true;
            }

            return ConversionTable.ContainsKey((a, b));
        }
    }
}
