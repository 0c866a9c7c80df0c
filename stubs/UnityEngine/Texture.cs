// Stand-in for Unity: Texture, Texture2D (a pixel buffer with a real PNG encoder) and RenderTexture
// (size only: the renderer is a stand-in, so reading one gives a blank image).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0, DefaultHDR = 9 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Bilinear }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Depth and format are ignored and only the size is kept, unlike Unity, whose texture
        /// holds rendered data in that format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        /// <summary>
        /// Frees nothing here; Unity releases the texture's GPU memory.
        /// </summary>
        public void Release() { }
    }

    public class Texture2D : Texture
    {
        readonly Color[] px;
        readonly bool alpha;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height;
            alpha = textureFormat != TextureFormat.RGB24;
            px = new Color[width * height];
            if (!alpha) Array.Fill(px, Color.black);
        }

        static Texture2D white;
        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null) { white = new Texture2D(4, 4, TextureFormat.RGBA32, false); Array.Fill(white.px, Color.white); }
                return white;
            }
        }

        public void SetPixels(Color[] colors) { for (int i = 0; i < px.Length; i++) px[i] = alpha ? colors[i] : new Color(colors[i].r, colors[i].g, colors[i].b); }
        public void Apply() { }

        // Copies from RenderTexture.active; the stand-in renderer leaves that blank, i.e. opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x < width && destY + y < height) px[(destY + y) * width + destX + x] = Color.black;
        }

        /// <summary>A real PNG: 8-bit RGB (RGB24) or RGBA, rows stored top first (Unity's row 0 is the bottom).</summary>
        public byte[] EncodeToPNG()
        {
            int ch = alpha ? 4 : 3;
            var raw = new byte[(width * ch + 1) * height];
            for (int y = 0, o = 0; y < height; y++)
            {
                raw[o++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = px[(height - 1 - y) * width + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(raw);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var hdr = new byte[13];
            BE(hdr, 0, (uint)width); BE(hdr, 4, (uint)height);
            hdr[8] = 8; hdr[9] = (byte)(alpha ? 6 : 2);
            Chunk(png, "IHDR", hdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BE(byte[] b, int i, uint v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            BE(b, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            data.CopyTo(b, 8);
            BE(b, 8 + data.Length, Crc(b, 4, 4 + data.Length));
            s.Write(b);
        }

        static uint[] crcTable;
        static uint Crc(byte[] b, int start, int len)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = start; i < start + len; i++) crc = crcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
