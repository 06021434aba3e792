// Stand-in for Unity's engine (UnityEngine.Texture, Texture2D, Sprite, ImageConversion and the
// texture enums): textures hold their size, settings and the image file they were loaded from;
// nothing is decoded or drawn. LoadImage reads the size from a PNG or JPEG header and keeps the
// bytes; EncodeToPNG gives those bytes back, or a real blank PNG of the texture's size.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public partial class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
    }

    public partial class Texture2D : Texture
    {
        internal byte[] m_imageData;

        /// <summary>
        /// A blank texture, as Resources hands out for art nobody put.
        /// </summary>
        Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public static partial class ImageConversion
    {
        /// <summary>
        /// Takes the size of a PNG or JPEG image and keeps its bytes; false (texture unchanged) for
        /// data that is neither.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || !TryReadSize(data, out int width, out int height))
            {
                return false;
            }
            tex.width = width;
            tex.height = height;
            tex.m_imageData = (byte[])data.Clone();
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex.m_imageData != null)
            {
                return (byte[])tex.m_imageData.Clone();
            }
            return BlankPng(Math.Max(tex.width, 1), Math.Max(tex.height, 1));
        }

        static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            // PNG: the signature, then the IHDR chunk with width and height (big-endian).
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return true;
            }
            // JPEG: walk the segments to a start-of-frame marker, which holds height and width.
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    int marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = BigEndian(data, i + 5, 2);
                        width = BigEndian(data, i + 7, 2);
                        return true;
                    }
                    i += 2 + BigEndian(data, i + 2, 2);
                }
            }
            return false;
        }

        static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        /// <summary>
        /// A PNG of transparent black RGBA pixels.
        /// </summary>
        static byte[] BlankPng(int width, int height)
        {
            var output = new MemoryStream();
            output.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8; // bits per channel
            header[9] = 6; // RGBA
            WriteChunk(output, "IHDR", header);
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                // Each row: filter type 0, then 4 zero bytes a pixel.
                var row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++)
                {
                    zlib.Write(row, 0, row.Length);
                }
            }
            WriteChunk(output, "IDAT", pixels.ToArray());
            WriteChunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        static void WriteChunk(Stream output, string type, byte[] data)
        {
            var chunk = new byte[8 + data.Length + 4];
            WriteBigEndian(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }
            Array.Copy(data, 0, chunk, 8, data.Length);
            WriteBigEndian(chunk, 8 + data.Length, (int)Crc32(chunk, 4, 4 + data.Length));
            output.Write(chunk, 0, chunk.Length);
        }

        static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static uint Crc32(byte[] data, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }

    public partial class Sprite : Object
    {
        Texture2D m_texture;
        Rect m_rect;
        Vector2 m_pivot;
        float m_pixelsPerUnit = 100f;

        /// <summary>
        /// A blank sprite over a blank texture, as Resources hands out for art nobody put.
        /// </summary>
        Sprite()
        {
            m_texture = new Texture2D(2, 2);
            m_rect = new Rect(0f, 0f, 2f, 2f);
            m_pivot = new Vector2(1f, 1f);
        }

        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            m_texture = texture;
            m_rect = rect;
            m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            m_pixelsPerUnit = pixelsPerUnit;
        }

        /// <summary>
        /// A sprite of a region of a texture; the pivot is given as a fraction of the region.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null)
            {
                Debug.LogError("Sprite.Create: the texture is null.");
                return null;
            }
            return new Sprite(texture, rect, pivot, pixelsPerUnit);
        }

        public Texture2D texture
        {
            get { return m_texture; }
        }

        public Rect textureRect
        {
            get { return m_rect; }
        }

        /// <summary>
        /// The pivot in pixels from the region's corner.
        /// </summary>
        public Vector2 pivot
        {
            get { return m_pivot; }
        }

        public float pixelsPerUnit
        {
            get { return m_pixelsPerUnit; }
        }
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }
}
