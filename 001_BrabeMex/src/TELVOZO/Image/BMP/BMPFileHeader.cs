/*
 * BMP file header fields: signature, total file size, reserved word and offset to pixel data.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;
using BigInteger = System.Numerics.BigInteger;

namespace TELVOZO.Image.BMP
{
    public struct BMPFileHeader
    {
        public ushort magic;
        public uint filesize;
        public uint reserved;
        public uint offset;
    }// 14 bytes
}
