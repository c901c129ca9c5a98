using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Serializable description of how a piece of UI text should be resolved.
/// Supports normal key lookup, formatted strings, parameter stacking, and temporary testing mode.
/// </summary>
[Serializable]
public class VXRLTranslation
{
    /// <summary>Stores a content-focused equality helper to compare translation data.</summary>
    public static IEqualityComparer<VXRLTranslation> ContentComparer { get; } = new ContentEqualityComparer();
    /// <summary>
    /// Picks which of Key, Format, FallbackText, Parameters or HardcodedTexts is used when the node
    /// is resolved.
    /// </summary>
    public VXRLTranslationMode Mode;

    /// <summary>Database key to localize when using Key mode.</summary>
    public string Key;

    /// <summary>Format text with {0}, {1}, etc. Duplicate placeholders reuse a single parameter node.</summary>
    public string Format;

    /// <summary>Delimiter used when generating a ParamStack format at edit time.</summary>
    public string ParamStackDelimiter;

    /// <summary>Optional nested translation used as a prefix.</summary>
    [SerializeReference] public VXRLTranslation Prefix;

    /// <summary>Optional nested translation used as a suffix.</summary>
    [SerializeReference] public VXRLTranslation Suffix;

    /// <summary>Nested values used by Format and ParamStack modes.</summary>
    public VXRLTranslation[] Parameters;

    /// <summary>Temporary multilingual values used only when Mode is Hardcoded.</summary>
    public VXRLTranslationDatabase.LanguageString[] HardcodedTexts;

    /// <summary>Skips English when resolving keys. Useful for dynamic category/property names.</summary>
    public bool IgnoreEnglish;

    /// <summary>Allows <see cref="VXRUIRTLLocaliser"/> to skip legacy automatic RTL/alignment handling.</summary>
    public bool IgnoreRtlAlignment;

    /// <summary>Applies a final case transform to the resolved string before it is returned.</summary>
    public VXRLTranslationCase TextCase;

    /// <summary>Explicit fallback text for PlainText, Format, or any mode.</summary>
    public string FallbackText;

    /// <summary>Optional non-serialized action invoked after this translation is successfully resolved.</summary>
    [NonSerialized] public Action<string> OnTranslated;

    /// <summary>Creates an empty translation node for the inspector.</summary>
    public VXRLTranslation()
    {
    }

    /// <summary>Creates a database-key translation. Keys are sanitized by the database/lookup when used.</summary>
    public VXRLTranslation(string key)
    {
        Mode = VXRLTranslationMode.Key;
        Key = key;
    }

    /// <summary>Creates a plain text translation node.</summary>
    public static VXRLTranslation AsPlainText(string text)
    {
        return new VXRLTranslation
        {
            Mode = VXRLTranslationMode.PlainText,
            FallbackText = text
        };
    }

    /// <summary>Creates a Format translation using System.String.Format-style placeholders.</summary>
    public static VXRLTranslation AsFormatting(string format, params VXRLTranslation[] parameters)
    {
        return new VXRLTranslation
        {
            Mode = VXRLTranslationMode.Format,
            Format = format,
            Parameters = parameters
        };
    }

    /// <summary>Creates a ParamStack translation without a delimiter.</summary>
    public static VXRLTranslation AsParamStack(params VXRLTranslation[] parameters)
    {
        // A null delimiter gives placeholders with nothing between them, for example three
        // parameters give "{0}{1}{2}".
        return AsParamStackWithDelimiter(null, parameters);
    }

    /// <summary>Creates a ParamStack translation from an enumerable of parameters.</summary>
    public static VXRLTranslation AsParamStack(IEnumerable<VXRLTranslation> parameters)
    {
        return AsParamStackWithDelimiter(null, parameters);
    }

    /// <summary>Creates a ParamStack translation from plain string parameters.</summary>
    public static VXRLTranslation AsParamStack(IEnumerable<string> parameters)
    {
        return AsParamStackWithDelimiter(null, parameters);
    }

    /// <summary>Creates a ParamStack translation with one placeholder per parameter, separated by the delimiter.</summary>
    public static VXRLTranslation AsParamStackWithDelimiter(string delimiter, params VXRLTranslation[] parameters)
    {
        return new VXRLTranslation
        {
            Mode = VXRLTranslationMode.ParamStack,
            Format = BuildParamStackFormat(parameters != null ? parameters.Length : 0, delimiter),
            ParamStackDelimiter = delimiter ?? string.Empty,
            Parameters = parameters
        };
    }

    /// <summary>Creates a ParamStack translation with one placeholder per parameter, separated by the delimiter.</summary>
    public static VXRLTranslation AsParamStackWithDelimiter(string delimiter, IEnumerable<VXRLTranslation> parameters)
    {
        return AsParamStackWithDelimiter(delimiter, ToArray(parameters));
    }

    /// <summary>Creates a ParamStack translation from plain string parameters, separated by the delimiter.</summary>
    public static VXRLTranslation AsParamStackWithDelimiter(string delimiter, IEnumerable<string> parameters)
    {
        return AsParamStackWithDelimiter(delimiter, ToTranslationArray(parameters));
    }

    private static VXRLTranslation[] ToArray(IEnumerable<VXRLTranslation> parameters)
    {
        if (parameters == null)
            return null;

        // An array passed in is used as it is, not copied, so later changes to it show up in this
        // node's Parameters.
        if (parameters is VXRLTranslation[] existing)
            return existing;

        var list = new List<VXRLTranslation>();
        foreach (var parameter in parameters)
            list.Add(parameter);

        return list.ToArray();
    }

    private static VXRLTranslation[] ToTranslationArray(IEnumerable<string> parameters)
    {
        if (parameters == null)
            return null;

        var list = new List<VXRLTranslation>();
        // Each string goes through the implicit operator, so it becomes a PlainText node with the
        // string as FallbackText.
        foreach (var parameter in parameters)
            list.Add(parameter);

        return list.ToArray();
    }

    /// <summary>Creates a Hardcoded translation from C# tuples of (languageId, text).</summary>
    public static VXRLTranslation AsHardcoded(params (string language, string text)[] texts)
    {
        // A null tuple array gives an empty HardcodedTexts array rather than null, so
        // HasHardcodedTexts is false.
        var items = new VXRLTranslationDatabase.LanguageString[texts != null ? texts.Length : 0];
        for (int i = 0; i < items.Length; i++)
        {
            items[i] = new VXRLTranslationDatabase.LanguageString
            {
                language = VXRLTranslationDatabase.ResolveLanguageId(texts[i].language),
                text = texts[i].text
            };
        }

        return new VXRLTranslation
        {
            Mode = VXRLTranslationMode.Hardcoded,
            HardcodedTexts = items
        };
    }

    /// <summary>Returns true if this node has hardcoded language string data available.</summary>
    public bool HasHardcodedTexts => Mode == VXRLTranslationMode.Hardcoded && HardcodedTexts != null && HardcodedTexts.Length > 0;

    /// <summary>Returns the hardcoded string for a language id, or an empty string if not found.</summary>
    public string GetHardcodedText(string languageId)
    {
        if (HardcodedTexts == null)
            return string.Empty;

        // When the id resolves to null or empty, the result is empty even if an entry has an empty
        // language.
        var resolved = VXRLTranslationDatabase.ResolveLanguageId(languageId);
        if (string.IsNullOrEmpty(resolved))
            return string.Empty;

        // The first matching entry wins, so a duplicate language later in the array is never
        // returned.
        foreach (var item in HardcodedTexts)
        {
            if (item == null)
                continue;

            if (string.Equals(VXRLTranslationDatabase.ResolveLanguageId(item.language), resolved, StringComparison.Ordinal))
                return item.text ?? string.Empty;
        }

        return string.Empty;
    }

    /// <summary>Sets the supplied parameter array and returns this instance for fluent setup in code.</summary>
    public VXRLTranslation WithParameters(params VXRLTranslation[] parameters)
    {
        Parameters = parameters;
        return this;
    }

    /// <summary>Sets explicit fallback text and returns this instance for fluent setup.</summary>
    public VXRLTranslation WithFallbackText(string fallbackText)
    {
        FallbackText = fallbackText;
        return this;
    }

    /// <summary>Sets the prefix translation and returns this instance for fluent setup.</summary>
    public VXRLTranslation WithPrefix(VXRLTranslation prefix)
    {
        Prefix = prefix;
        return this;
    }

    /// <summary>Sets the suffix translation and returns this instance for fluent setup.</summary>
    public VXRLTranslation WithSuffix(VXRLTranslation suffix)
    {
        Suffix = suffix;
        return this;
    }

    /// <summary>Requests an uppercase result and returns this instance for fluent setup.</summary>
    public VXRLTranslation WithUppercase()
    {
        TextCase = VXRLTranslationCase.Upper;
        return this;
    }

    /// <summary>Requests a lowercase result and returns this instance for fluent setup.</summary>
    public VXRLTranslation WithLowercase()
    {
        TextCase = VXRLTranslationCase.Lower;
        return this;
    }

    /// <summary>Sets an optional action to be invoked after resolution and returns this instance for fluent setup.</summary>
    public VXRLTranslation WithAction(Action<string> onTranslated)
    {
        // This assigns and does not combine, so there is at most one listener, and passing null
        // removes it.
        OnTranslated = onTranslated;
        return this;
    }

    /// <summary>Applies the requested final text case. Returns empty string for null text.</summary>
    public static string ApplyTextCase(string text, VXRLTranslationCase textCase)
    {
        switch (textCase)
        {
            case VXRLTranslationCase.Upper:
                // Invariant casing keeps the result the same on every device locale.
                return text?.ToUpperInvariant() ?? string.Empty;
            case VXRLTranslationCase.Lower:
                return text?.ToLowerInvariant() ?? string.Empty;
            default:
                return text ?? string.Empty;
        }
    }

    /// <summary>Allows plain strings to be used where a VXRLTranslation is expected.</summary>
    public static implicit operator VXRLTranslation(string value)
    {
        return AsPlainText(value);
    }

    /// <summary>Builds a Format string like {0}, {0}{1}, or {0}DELIM{1} for the supplied parameter count.</summary>
    public static string BuildParamStackFormat(int count, string delimiter)
    {
        if (count <= 0)
            return string.Empty;

        // Braces in the delimiter are doubled so string.Format reads them as literal text. For
        // example, with delimiter "}" and count 2 the result is "{0}}}{1}".
        var safeDelimiter = string.IsNullOrEmpty(delimiter) ? null : delimiter.Replace("{", "{{").Replace("}", "}}");
        // This is only a capacity hint, 4 characters per placeholder plus one delimiter between
        // each pair. Indices of 100 or more simply make the builder grow.
        var builder = new System.Text.StringBuilder(count * 4 + (safeDelimiter?.Length ?? 0) * Math.Max(count - 1, 0));
        for (int i = 0; i < count; i++)
        {
            if (i > 0 && safeDelimiter != null)
                builder.Append(safeDelimiter);

            builder.Append('{').Append(i).Append('}');
        }

        return builder.ToString();
    }

    /// <summary>Returns a shallow copy of this node; nested prefix/suffix/parameters are shared.</summary>
    public VXRLTranslation Clone()
    {
        // Going through the key constructor sets Mode to Key first. The Mode initializer below
        // then overwrites it with this node's own mode.
        return new VXRLTranslation(Key)
        {
            Mode = Mode,
            Format = Format,
            ParamStackDelimiter = ParamStackDelimiter,
            Prefix = Prefix,
            Suffix = Suffix,
            Parameters = Parameters,
            HardcodedTexts = HardcodedTexts,
            IgnoreEnglish = IgnoreEnglish,
            IgnoreRtlAlignment = IgnoreRtlAlignment,
            TextCase = TextCase,
            FallbackText = FallbackText,
            OnTranslated = OnTranslated
        };
    }

    private sealed class ContentEqualityComparer : IEqualityComparer<VXRLTranslation>
    {
        public bool Equals(VXRLTranslation x, VXRLTranslation y)
        {
            return ContentEquals(x, y);
        }

        public int GetHashCode(VXRLTranslation obj)
        {
            return ContentHash(obj);
        }

        private static bool ContentEquals(VXRLTranslation x, VXRLTranslation y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x == null || y == null)
                return false;

            // IgnoreRtlAlignment is left out, so two nodes that differ only in that flag compare
            // equal here.
            return x.Mode == y.Mode
                   && x.TextCase == y.TextCase
                   && x.IgnoreEnglish == y.IgnoreEnglish
                   && string.Equals(x.Key, y.Key, StringComparison.Ordinal)
                   && string.Equals(x.Format, y.Format, StringComparison.Ordinal)
                   && string.Equals(x.ParamStackDelimiter, y.ParamStackDelimiter, StringComparison.Ordinal)
                   && string.Equals(x.FallbackText, y.FallbackText, StringComparison.Ordinal)
                   && ContentEquals(x.Prefix, y.Prefix)
                   && ContentEquals(x.Suffix, y.Suffix)
                   && ArrayEquals(x.Parameters, y.Parameters, ContentEquals)
                   && HardcodedEquals(x.HardcodedTexts, y.HardcodedTexts);
        }

        /// <summary>
        /// Recurses into Prefix, Suffix and Parameters with no depth limit, so a cycle between
        /// nodes would overflow the stack.
        /// </summary>
        private static int ContentHash(VXRLTranslation translation)
        {
            if (translation == null)
                return 0;

            var hash = new HashCode();
            hash.Add((int)translation.Mode);
            hash.Add((int)translation.TextCase);
            hash.Add(translation.IgnoreEnglish);
            AddString(ref hash, translation.Key);
            AddString(ref hash, translation.Format);
            AddString(ref hash, translation.ParamStackDelimiter);
            AddString(ref hash, translation.FallbackText);
            // Every field read by ContentEquals feeds into the hash, so nodes that compare equal
            // get equal hashes.
            hash.Add(ContentHash(translation.Prefix));
            hash.Add(ContentHash(translation.Suffix));
            AddArray(ref hash, translation.Parameters, ContentHash);
            AddArray(ref hash, translation.HardcodedTexts, HardcodedHash);
            return hash.ToHashCode();
        }

        private static bool ArrayEquals<T>(T[] left, T[] right, Func<T, T, bool> itemEquals)
        {
            int leftLength = left != null ? left.Length : 0;
            int rightLength = right != null ? right.Length : 0;
            if (leftLength != rightLength)
                return false;

            for (int i = 0; i < leftLength; i++)
            {
                if (!itemEquals(left[i], right[i]))
                    return false;
            }

            return true;
        }

        private static void AddArray<T>(ref HashCode hash, T[] items, Func<T, int> itemHash)
        {
            // The length goes in first, so a null array and an empty array hash the same, matching
            // ArrayEquals, which treats both as length 0.
            hash.Add(items != null ? items.Length : 0);
            if (items == null)
                return;

            foreach (var item in items)
                hash.Add(itemHash(item));
        }

        private static void AddString(ref HashCode hash, string value)
        {
            hash.Add(value == null ? 0 : StringComparer.Ordinal.GetHashCode(value));
        }

        private static bool HardcodedEquals(
            VXRLTranslationDatabase.LanguageString[] left,
            VXRLTranslationDatabase.LanguageString[] right)
        {
            // Language ids are compared as they are stored, without resolving them, so two ids
            // that mean the same language but are written differently are not equal.
            return ArrayEquals(left, right, (a, b) =>
                ReferenceEquals(a, b)
                || (a != null && b != null
                              && string.Equals(a.language, b.language, StringComparison.Ordinal)
                              && string.Equals(a.text, b.text, StringComparison.Ordinal)));
        }

        private static int HardcodedHash(VXRLTranslationDatabase.LanguageString entry)
        {
            if (entry == null)
                return 0;

            // Null fields hash as empty strings, but HardcodedEquals tells null and empty apart.
            // Only the hash treats them as the same, which is allowed.
            return HashCode.Combine(
                StringComparer.Ordinal.GetHashCode(entry.language ?? string.Empty),
                StringComparer.Ordinal.GetHashCode(entry.text ?? string.Empty));
        }
    }

}
