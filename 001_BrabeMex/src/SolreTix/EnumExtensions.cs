/*
 * Splits an enum value into the declared members whose bits make it up. GetFlags tries every
 * declared member, while GetIndividualFlags tries only members that are single powers of two. Both
 * use a greedy loop that walks candidates from the largest down and subtracts each one whose bits
 * are all set. If any bits remain unexplained, the result is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace SolreTix
{
    static class EnumExtensions
    {
        public static IEnumerable<Enum> GetFlags(this Enum value)
        {
            return GetFlags(value, Enum.GetValues(value.GetType()).Cast<Enum>().ToArray());
        }
        public static IEnumerable<Enum> GetIndividualFlags(this Enum value)
        {
            return GetFlags(value, GetFlagValues(value.GetType()).ToArray());
        }
        private static IEnumerable<Enum> GetFlags(Enum value, Enum[] values)
        {
            // Convert.ToInt32 limits this to enums whose values fit in an int.
            int bits = Convert.ToInt32(value);
            var results = new List<Enum>();
            // Enum.GetValues lists members in ascending unsigned order, so walking backward takes
            // larger combined members before their parts.
            for (int i = values.Length - 1; i >= 0; i--)
            {
                int mask = Convert.ToInt32(values[i]);
                // A zero member at the start is skipped here, because every value passes a zero
                // mask.
                if (i == 0 && mask == 0)
                    break;
                // Example: value 5 with members A=1 and B=4 adds B, then A, and leaves bits at 0.
                if ((bits & mask) == mask)
                {
                    results.Add(values[i]);
                    bits -= mask;
                }
            }
            // Leftover bits mean no candidate covers part of the value, so nothing is returned.
            if (bits != 0)
                return Enumerable.Empty<Enum>();
            if (Convert.ToInt32(value) != 0)
                return results.Reverse<Enum>();
            // For a zero value, the zero-valued member is returned when the enum declares one.
            if (bits == Convert.ToInt32(value) && values.Length > 0 && Convert.ToInt32(values[0]) == 0)
                return values.Take(1);
            return Enumerable.Empty<Enum>();
        }
        private static IEnumerable<Enum> GetFlagValues(Type enumType)
        {
            int flag = 0x1;
            foreach (var value in Enum.GetValues(enumType).Cast<Enum>())
            {
                int bits = Convert.ToInt32(value);
                if (bits == 0L)
                    continue;
                while (flag < bits) { flag <<= 1; };
                if (flag == bits)
                    yield return value;
            }
        }
    }
}
