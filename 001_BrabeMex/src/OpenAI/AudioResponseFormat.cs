/*
 * Strings for the response_format field of OpenAI audio transcription requests: JSON, text, SRT,
 * verbose JSON or VTT.
 */
namespace OpenAI
{
    public static class AudioResponseFormat
    {
        public const string Json = "json";
        public const string Text = "text";
        public const string Srt = "srt";
        public const string VerboseJson = "verbose_json";
        public const string Vtt = "vtt";
    }
}
