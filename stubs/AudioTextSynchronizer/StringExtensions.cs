// Stands in for Audio Text Synchronizer's string extensions (AudioTextSynchronizer.Tools): ToPascalCase, each word
// upper-cased at its first letter and joined ("mr" -> "Mr").
using System.Linq;

namespace AudioTextSynchronizer.Tools
{
    public static class StringExtensions
    {
        public static string ToPascalCase(this string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return string.Concat(value.Split(' ', '_', '-').Where(w => w.Length > 0)
                .Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
        }
    }
}
