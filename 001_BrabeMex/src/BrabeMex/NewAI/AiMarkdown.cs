using System.Text.RegularExpressions;

namespace BrabeMex.NewAI
{
    /// <summary>Markdown to TextMesh Pro rich-text display, plus stripping those tags off again for spoken replies.</summary>
    public static class AiMarkdown
    {
        /// <summary>
        /// Converts markdown to TextMesh Pro rich text supported styling.
        /// </summary>
        public static string ToTranscriptRichText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return System.String.Empty;

            // Double tildes go before single ones; otherwise the subscript rule would match inside
            // a strikethrough.
            text = Regex.Replace(text, @"~~([^~]+)~~", "<s>$1</s>");
            text = Regex.Replace(text, @"\*\*([^*]+)\*\*", "<b>$1</b>");
            text = Regex.Replace(text, @"==([^=]+)==", "<u>$1</u>");
            text = Regex.Replace(text, @"\^([^\^]+)\^", "<sup>$1</sup>");
            text = Regex.Replace(text, @"(?<!~)~([^~]+)~(?!~)", "<sub>$1</sub>");
            // Runs after bold, and the lookarounds keep it off leftover double asterisks.
            text = Regex.Replace(text, @"(?<!\*)\*([^*]+)\*(?!\*)", "<i>$1</i>");

            return text;
        }

        public static string StripRichTextTags(string text)
        {
            if (string.IsNullOrEmpty(text))
                return System.String.Empty;

            // Removes anything between angle brackets, including literal text like "a <b c>", not
            // only tags.
            return Regex.Replace(text, @"<[^>]*>", System.String.Empty);
        }
    }
}
