// Stands in for UnityEngine.ImageConversion: Texture2D.LoadImage / EncodeToPNG / EncodeToJPG as the engine's extension methods.
namespace UnityEngine
{
    public static class ImageConversion
    {
        // Keeps the bytes and takes the size from the PNG or JPEG header; false for anything else.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) { return tex.Load(data, markNonReadable); }
        public static bool LoadImage(this Texture2D tex, byte[] data) { return tex.Load(data, false); }
        // The bytes it was loaded from while unchanged, else a real PNG of its pixels.
        public static byte[] EncodeToPNG(this Texture2D tex) { return tex.Encode(true); }
        // The JPEG it was loaded from while unchanged; there is no JPEG encoder here, so else a PNG of its pixels.
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) { return tex.Encode(false); }
        public static byte[] EncodeToJPG(this Texture2D tex) { return tex.Encode(false); }
    }
}
