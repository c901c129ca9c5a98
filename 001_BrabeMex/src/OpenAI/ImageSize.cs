/*
 * Square image dimensions written as width-by-height strings.
 */
namespace OpenAI
{
    public static class ImageSize
    {
        public const string Size256 = "256x256";
        public const string Size512 = "512x512";
        public const string Size1024 = "1024x1024";
    }
}
