// Stands in for Unity Visual Scripting's StringUtility (namespace Unity.VisualScripting): whether a string holds another, case aside.
using System;

namespace Unity.VisualScripting
{
    public static class StringUtility
    {
        public static bool ContainsInsensitive(this string haystack, string needle)
        {
            return haystack.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
