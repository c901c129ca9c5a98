/*
 * Image result choices: a URL or base64-encoded JSON data.
 */
namespace OpenAI
{
    public static class ImageResponseFormat
    {
        public const string Url = "url";
        public const string Base64Json = "b64_json";
    }
}
