/*
 * MIME type strings for multipart form uploads and JSON bodies.
 */
namespace OpenAI
{
    public static class ContentType
    {
        public const string MultipartFormData = "multipart/form-data";
        public const string ApplicationJson = "application/json";
    }
}
