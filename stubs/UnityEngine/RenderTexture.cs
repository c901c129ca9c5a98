// Stands in for UnityEngine.RenderTexture, RenderTextureDescriptor, RenderTextureFormat and RenderTextureReadWrite:
// size and settings kept; nothing renders into it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            autoGenerateMips = true;
        }
        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        static RenderTexture()
        {
            EngineLoop.EngineReset += () => { pool.Clear(); active = null; };
        }

        RenderTextureDescriptor desc;
        bool created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(new RenderTextureDescriptor(width, height, format, depth)) { }
        /// <summary>
        /// Default always leaves sRGB off here, whereas Unity chooses it from the project's color
        /// space.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format)
        {
            desc.sRGB = readWrite == RenderTextureReadWrite.sRGB;
        }
        public RenderTexture(RenderTextureDescriptor desc) { this.desc = desc; }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.descriptor) { }

        public static RenderTexture active { get; set; }

        public override int width { get { return desc.width; } set { desc.width = value; } }
        public override int height { get { return desc.height; } set { desc.height = value; } }
        public int depth { get { return desc.depthBufferBits; } set { desc.depthBufferBits = value; } }
        public RenderTextureFormat format { get { return desc.colorFormat; } set { desc.colorFormat = value; } }
        public int antiAliasing { get { return desc.msaaSamples; } set { desc.msaaSamples = value; } }
        public bool useMipMap { get { return desc.useMipMap; } set { desc.useMipMap = value; } }
        public bool autoGenerateMips { get { return desc.autoGenerateMips; } set { desc.autoGenerateMips = value; } }
        public bool sRGB { get { return desc.sRGB; } }
        public RenderTextureDescriptor descriptor { get { return desc; } set { desc = value; } }

        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        public bool IsCreated() { return created; }

        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            // A reused texture only has to match width, height, color format and depth bits, so
            // one with a different sample count, sRGB or mip setting can come back. Pooled
            // textures also stay until the engine reset, whereas Unity frees temporaries that go
            // unused for a few frames.
            var rt = pool.Find(t => t.desc.width == desc.width && t.desc.height == desc.height && t.desc.colorFormat == desc.colorFormat && t.desc.depthBufferBits == desc.depthBufferBits);
            if (rt != null) { pool.Remove(rt); return rt; }
            rt = new RenderTexture(desc);
            rt.Create();
            return rt;
        }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            return GetTemporary(new RenderTextureDescriptor(width, height, format, depthBuffer) { sRGB = readWrite == RenderTextureReadWrite.sRGB });
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null && !pool.Contains(temp)) pool.Add(temp); }
    }
}
