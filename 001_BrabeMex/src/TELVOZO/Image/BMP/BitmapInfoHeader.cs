using UnityEngine;

//Table 4. The BitmapInfoHeader Object
namespace TELVOZO.Image.BMP
{
    /// <summary>
    /// Field order follows the BMP info header. A negative height marks top-down row order, so the
    /// sign carries meaning.
    /// </summary>
    public struct BitmapInfoHeader
    {
        public uint size;
        /// <summary>
        /// width of the image in pixels.
        /// </summary>
        public int width;
        /// <summary>
        ///  height of the image in pixels.
        /// </summary>
        public int height;
        /// <summary>
        /// must be 1.
        /// </summary>
        public ushort nColorPlanes;
        /// <summary>
        ///  the number of bits per pixel.
        /// </summary>
        public ushort nBitsPerPixel;
        public BMPComressionMode compressionMethod;
        public uint rawImageSize;
        /// <summary>
        /// the horizontal resolution of the image in pixels per meter.
        /// </summary>
        public int xPPM;
        /// <summary>
        /// the vertical resolution of the image in pixels per meter.
        /// </summary>
        public int yPPM;
        public uint nPaletteColors;
        public uint nImportantColors;

        public int absWidth { get { return Mathf.Abs(width); } }
        /// <summary>
        /// For example, a height of -480 gives 480 for texture sizing.
        /// </summary>
        public int absHeight { get { return Mathf.Abs(height); } }
    }
    
}
