namespace AIPlayer
{
    /// <summary>
    /// Static class for formatting text by standardizing quotes and removing bold markers
    /// </summary>
    public static class TextFormatter
    {
        /// <summary>
        /// Replaces typographic single quotes with plain apostrophes and
        /// replaces "**" bold markers with a space
        /// </summary>
        /// <param name="input">The string to format</param>
        /// <returns>Formatted string</returns>
        public static string FormatText(string input)
        {
            // Null and empty input come back unchanged.
            if (string.IsNullOrEmpty(input))
                return input;

            // Standardize quotes first
            input = input.Replace("’", "'").Replace("‘", "'");

            // Handle bold markers by replacing with space
            string result = "";
            bool inBoldSection = false;

            for (int i = 0; i < input.Length; i++)
            {
                // Check for a bold marker
                if (i + 1 < input.Length && input[i] == '*' && input[i + 1] == '*')
                {
                    // Both branches add one space, so each "**" becomes exactly one space. For
                    // example, "a **b** c" becomes "a  b  c".
                    result += inBoldSection ? " " : " ";
                    inBoldSection = !inBoldSection;
                    // Markers are matched left to right without overlap, so "***" becomes a space
                    // followed by "*".
                    i++; // Skip the second asterisk
                }
                else
                {
                    // String concatenation copies the result on every character, so the time grows
                    // with the square of the input length.
                    result += input[i];
                }
            }

            return result;
        }
    }
}
