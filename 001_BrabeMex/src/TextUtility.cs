using System.Text.RegularExpressions;


public static class TextUtility
{
    private static readonly Regex EmojiRegex = new Regex(
        @"[\uD83C-\uD83E][\uDC00-\uDFFF]|" +  // Emojis in surrogate pairs
        @"[\uD83D][\uDE00-\uDE4F]|" +         // Emoticons
        @"[\uD83D][\uDE80-\uDEFF]|" +         // Transport and map symbols
        @"[\uD83E][\uDD00-\uDDFF]|" +         // Supplemental symbols and pictographs
        @"[\uD83E][\uDE00-\uDEFF]|" +         // Extended pictographs
        @"[\u2300-\u23FF]|" +                  // Miscellaneous technical
        @"[\u2460-\u24FF]|" +                  // Enclosed alphanumerics
        @"[\u2600-\u26FF]|" +                  // Miscellaneous symbols
        @"[\u2700-\u27BF]|" +                  // Dingbats
        @"[\u2900-\u297F]|" +                  // Supplemental arrows
        @"[\u2B00-\u2BFF]|" +                  // Miscellaneous symbols and arrows
        @"[\u00A9\u00AE\u203C\u2049\u2122\u2139\u3030\u303D\u3297\u3299]|" + // Single-char emojis
        @"[\uFE00-\uFE0F]|" +                  // Variation selectors
        @"\u200D",                             // Zero Width Joiner (used in multi-part emojis)
        RegexOptions.Compiled
    );
  


    public static string NormalizeText(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        // Order matters: emojis are removed and the text trimmed before the bold markers are
        // turned into spaces.
        input = StripEmojis(input);
        input = RemoveCurlyApostrophes(input);
        input = RemoveBoldTags(input);

        return input;
    }

    public static string StripEmojis(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;
        // Trim also removes spaces left at the ends where emojis were removed.
        return EmojiRegex.Replace(input, string.Empty).Trim();
    }

    public static string RemoveBoldTags(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;
        var result = "";
        bool isBold = false;
        for (int i = 0; i < input.Length; i++)
        {
            if (i + 1 < input.Length && input[i] == '*' && input[i + 1] == '*')
            {
                // Each "**" pair becomes one space whether it opens or closes, so "a**b**c"
                // becomes "a b c".
                result += isBold ? " " : " ";
                isBold = !isBold;
                // Skips the second asterisk; a lone "*" is kept as is.
                i++;
            }
            else
            {
                result += input[i];
            }
        }
        return result;
    }

    public static string RemoveCurlyApostrophes(string input)
    {
        // Unlike the other helpers, this one has no null check, so null input throws.
        return input.Replace("’", "'").Replace("‘", "'");
    }

    /// <summary>
    /// Detects if a string contains any right-to-left script characters (e.g., Arabic, Hebrew).
    /// </summary>
    public static bool IsRightToLeft(string text)
    {
        if (string.IsNullOrEmpty(text)) return false;

        // Arabic / Hebrew / RTL presentation forms
        foreach (char c in text)
        {
            if ((c >= '\u0600' && c <= '\u06FF') || // Arabic
                (c >= '\u0750' && c <= '\u077F') || // Arabic Supplement
                (c >= '\u08A0' && c <= '\u08FF') || // Arabic Extended-A
                (c >= '\uFB50' && c <= '\uFDFF') || // Arabic Presentation Forms-A
                (c >= '\uFE70' && c <= '\uFEFF'))   // Arabic Presentation Forms-B
            {
                return true;
            }

            if ((c >= '\u0590' && c <= '\u05FF') || // Hebrew
                (c >= '\uFB1D' && c <= '\uFB4F'))   // Hebrew presentation forms
            {
                return true;
            }
        }

        return false;
    }
}
