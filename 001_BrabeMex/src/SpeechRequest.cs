using System;

/// <summary>
/// Serializable request for starting one streaming speech session.
/// </summary>
[Serializable]
public class SpeechRequest
{
    public string Text;
    public string VoiceId;
    public string VoiceInstructions;
    public string LanguageCode;
    public string ModelId;

    /// <summary>
    /// Only text and voice are required; language and model may be left empty.
    /// </summary>
    public bool IsValid()
    {
        return !string.IsNullOrWhiteSpace(Text) && !string.IsNullOrWhiteSpace(VoiceId);
    }
}
