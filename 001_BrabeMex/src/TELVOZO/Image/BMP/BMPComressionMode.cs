using UnityEngine;

namespace TELVOZO.Image.BMP
{
    /// <summary>
    /// Values must equal the compression field in the BMP header, so they are not sequential and
    /// must not be renumbered.
    /// </summary>
    public enum BMPComressionMode
    {
        BI_RGB = 0,// none
        BI_RLE8 = 1,// RLE 8-bit/pixel
        BI_RLE4 = 2,// RLE 4-bit/pixel
        BI_BITFIELDS = 3,// Bit field or Huffman 1D compression for BITMAPCOREHEADER2
        BI_JPEG = 4,// JPEG or RLE-24 compression for BITMAPCOREHEADER2
        BI_PNG = 5,// PNG
        BI_ALPHABITFIELDS = 6,// Bit field
        BI_CMYK = 11,// none
        BI_CMYKRLE8 = 12,// RLE-8
        BI_CMYKRLE4 = 13,// RLE-4
    };
}
