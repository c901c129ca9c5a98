using System.Text;
using System.Text.RegularExpressions;

// The text side of NewVXRLInputField: its input rules, what it shows, and its change event.
public partial class NewVXRLInputField
{
    /// <summary>
    /// Takes the text through the field's rules (characters not allowed are dropped, then the
    /// character limit cuts it), shows it (as asterisks while hidden, padded with blanks up to the
    /// limit), and with notify raises onValueChanged. Text that does not match the field's regex
    /// is refused and the field keeps what it had.
    /// </summary>
    public void SetText(string text, bool notify = true)
    {
        var allowed = new StringBuilder();
        foreach (char c in text ?? "")
        {
            if (HasRule(InputRules.NoSpacesAllowed) && c == ' ') continue;
            if (HasRule(InputRules.NoLettersAllowed) && char.IsLetter(c)) continue;
            if (HasRule(InputRules.NoIntegersAllowed) && char.IsDigit(c)) continue;
            if (HasRule(InputRules.NoSymbolsAllowed) && !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c)) continue;
            allowed.Append(c);
        }
        if (charLimit > 0 && allowed.Length > charLimit) allowed.Length = charLimit;
        string result = allowed.ToString();
        if (matchesRegex && !string.IsNullOrEmpty(regexPatternToMatch) && result.Length > 0 && !Regex.IsMatch(result, regexPatternToMatch))
            return;

        InternalText = result;
        DisplayedText = HasRule(InputRules.HideWithAsterisks) && !_revealAsterisks ? new string('*', result.Length) : result;
        if (HasRule(InputRules.FillWithBlanks) && charLimit > 0) DisplayedText = DisplayedText.PadRight(charLimit, '_');
        if (mainTextField) mainTextField.text = DisplayedText;
        if (placeholderHint) placeholderHint.gameObject.SetActive(result.Length == 0);
        if (notify) onValueChanged?.Invoke(InternalText);
    }
}
