// Stands in for UnityEngine.Texture2D: a real pixel array (made on first use), the image bytes it was loaded from,
// and the size read from a PNG or JPEG header. EncodeToPNG writes a real PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        internal byte[] loadedBytes;
        bool readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount != 1, linear) { }

        public TextureFormat format { get; private set; }
        int mipmapCount;
        public int requestedMipmapLevel { get; set; }
        public override bool isReadable { get { return readable; } }

        static Texture2D s_White;
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4) { name = "UnityWhite" };
                    s_White.SetPixels(Filled(16, Color.white));
                }
                return s_White;
            }
        }

        static Color[] Filled(int n, Color c) { var a = new Color[n]; for (int i = 0; i < n; i++) a[i] = c; return a; }

        Color[] Pixels
        {
            get
            {
                if (!readable) throw new InvalidOperationException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
                return pixels ??= new Color[m_Width * m_Height];
            }
        }
        void Changed() { loadedBytes = null; }

        public Color GetPixel(int x, int y)
        {
            var p = Pixels;
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            // Out-of-range coordinates are always clamped to the edge here, whatever wrapMode is
            // set to, where Unity clamps or repeats them by the wrap mode.
            x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1);
            return p[y * m_Width + x];
        }
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }
        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var p = Pixels;
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(p, (y + j) * m_Width + x, block, j * blockWidth, blockWidth);
            return block;
        }
        public Color32[] GetPixels32() { return Array.ConvertAll(Pixels, c => (Color32)c); }

        public void SetPixel(int x, int y, Color color)
        {
            var p = Pixels;
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            p[y * m_Width + x] = color;
            Changed();
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            var p = Pixels;
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, p, (y + j) * m_Width + x, blockWidth);
            Changed();
        }
        public void SetPixels32(Color32[] colors) { SetPixels(Array.ConvertAll(colors, c => (Color)c)); }

        /// <summary>
        /// Does nothing in this stub, where Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        /// <summary>
        /// updateMipmaps is ignored; only makeNoLongerReadable has an effect, after which every
        /// pixel read, write or PNG encode throws.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) readable = false; }

        public bool Reinitialize(int width, int height) { return Reinitialize(width, height, format, mipmapCount > 1); }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Width = width; m_Height = height; this.format = format;
            pixels = null;
            Changed();
            return true;
        }
        public bool Resize(int width, int height) { return Reinitialize(width, height); }

        // Nothing is ever drawn into a render texture here, so what is read is clear.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var p = Pixels;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int x = destX + i, y = destY + j;
                    if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) p[y * m_Width + x] = Color.clear;
                }
            Changed();
        }

        // ---- image files (ImageConversion) ----
        internal bool Load(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            if (!ReadImageSize(data, out int w, out int h)) { Reinitialize(8, 8); return false; }
            m_Width = w; m_Height = h;
            // The image is not decoded: afterwards the pixels read as clear, where Unity fills
            // them from the file; only the bytes are kept, for Encode.
            pixels = null;
            loadedBytes = (byte[])data.Clone();
            readable = !markNonReadable;
            return true;
        }

        internal static bool IsPng(byte[] d) { return d != null && d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G'; }
        internal static bool IsJpeg(byte[] d) { return d != null && d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8; }

        static bool ReadImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (IsPng(d))
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            if (!IsJpeg(d)) return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte marker = d[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                int length = (d[i + 2] << 8) | d[i + 3];
                bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (sof)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + length;
            }
            return false;
        }

        internal byte[] Encode(bool asPng)
        {
            // Bytes loaded in the requested format come back exactly as loaded rather than
            // re-encoded, until a pixel write clears them.
            if (loadedBytes != null && (asPng ? IsPng(loadedBytes) : IsJpeg(loadedBytes))) return (byte[])loadedBytes.Clone();
            // In every other case PNG bytes are returned, even when JPEG was asked for, where
            // Unity would encode a JPEG.
            return EncodePng();
        }

        // A real PNG of the pixel array (8-bit RGBA, rows from the top as PNG stores them).
        byte[] EncodePng()
        {
            var p = Pixels;
            int w = Math.Max(1, m_Width), h = Math.Max(1, m_Height);
            var raw = new byte[h * (1 + w * 4)];
            for (int y = 0; y < h; y++)
            {
                int row = y * (1 + w * 4);
                for (int x = 0; x < w; x++)
                {
                    Color32 c = m_Width == 0 || m_Height == 0 ? new Color32(0, 0, 0, 0) : (Color32)p[(h - 1 - y) * m_Width + x];
                    int o = row + 1 + x * 4;
                    raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b; raw[o + 3] = c.a;
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, w); WriteBE(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBE(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in data) crc = Crc(crc, b);
            var tail = new byte[4];
            WriteBE(tail, 0, (int)(crc ^ 0xFFFFFFFFu));
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }
}
