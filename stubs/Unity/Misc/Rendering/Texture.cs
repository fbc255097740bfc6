// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture, formats, ImageConversion): size, settings and a CPU pixel buffer; the GPU side draws nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3,
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        YUY2 = 21,
        RGB9e5Float = 22,
        BC4 = 26,
        BC5 = 27,
        BC6H = 24,
        BC7 = 25,
        DXT1Crunched = 28,
        DXT5Crunched = 29,
        ETC_RGB4 = 34,
        EAC_R = 41,
        ETC2_RGB = 45,
        ETC2_RGBA8 = 47,
        ASTC_4x4 = 48,
        ASTC_6x6 = 50,
        ASTC_8x8 = 51,
        R8 = 63,
        RG16 = 62,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGB64 = 10,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16,
        ARGBInt = 17,
        RGInt = 18,
        RInt = 19,
        BGRA32 = 20,
        RGB111110Float = 22,
        RG32 = 23,
        RGBAUShort = 24,
        RG16 = 25,
        BGRA10101010_XR = 26,
        BGR101010_XR = 27,
        R16 = 28,
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2,
    }

    public enum RenderTextureMemoryless
    {
        None = 0,
        Color = 1,
        Depth = 2,
        MSAA = 4,
    }

    public enum TextureDimension
    {
        Unknown = -1,
        None = 0,
        Any = 1,
        Tex2D = 2,
        Tex3D = 3,
        Cube = 4,
        Tex2DArray = 5,
        CubeArray = 6,
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode
        {
            get { return wrapModeU; }
            set
            {
                wrapModeU = value;
                wrapModeV = value;
                wrapModeW = value;
            }
        }

        public TextureWrapMode wrapModeU { get; set; }

        public TextureWrapMode wrapModeV { get; set; }

        public TextureWrapMode wrapModeW { get; set; }

        public int anisoLevel { get; set; } = 1;

        public float mipMapBias { get; set; }

        public virtual int mipmapCount => 1;

        public virtual bool isReadable => true;

        public virtual TextureDimension dimension
        {
            get { return TextureDimension.Tex2D; }
            set { }
        }

        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f);

        public uint updateCount { get; protected set; }

        public void IncrementUpdateCount()
        {
            updateCount++;
        }

        public IntPtr GetNativeTexturePtr()
        {
            return IntPtr.Zero;
        }

        public static int masterTextureLimit { get; set; }

        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

        public static void SetGlobalAnisotropicFilteringLimits(int forcedMin, int globalMax)
        {
        }
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2,
    }

    public sealed class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private TextureFormat m_Format = TextureFormat.RGBA32;
        private int m_MipCount = 1;

        private static Texture2D s_White;
        private static Texture2D s_Black;
        private static Texture2D s_Gray;
        private static Texture2D s_Red;
        private static Texture2D s_Normal;

        /// <summary>Public here so hosts can make one; a 0x0 texture.</summary>
        public Texture2D()
            : this(0, 0)
        {
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Format = textureFormat;
            m_MipCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1;
            m_Pixels = new Color[m_Width * m_Height];
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
            : this(width, height, textureFormat, mipCount > 1, linear)
        {
        }

        public static Texture2D whiteTexture => s_White ?? (s_White = Solid("UnityWhite", new Color(1f, 1f, 1f, 1f)));

        public static Texture2D blackTexture => s_Black ?? (s_Black = Solid("UnityBlack", new Color(0f, 0f, 0f, 1f)));

        public static Texture2D grayTexture => s_Gray ?? (s_Gray = Solid("UnityGrey", new Color(0.5f, 0.5f, 0.5f, 1f)));

        public static Texture2D redTexture => s_Red ?? (s_Red = Solid("UnityRed", new Color(1f, 0f, 0f, 1f)));

        public static Texture2D linearGrayTexture => grayTexture;

        public static Texture2D normalTexture => s_Normal ?? (s_Normal = Solid("UnityNormalMap", new Color(0.5f, 0.5f, 1f, 1f)));

        private static Texture2D Solid(string name, Color c)
        {
            Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            t.name = name;
            for (int i = 0; i < t.m_Pixels.Length; i++)
            {
                t.m_Pixels[i] = c;
            }
            return t;
        }

        public TextureFormat format => m_Format;

        public override int mipmapCount => m_MipCount;

        public override int width
        {
            get { return m_Width; }
            set { throw new Exception("not implemented: Texture2D.width is read-only"); }
        }

        public override int height
        {
            get { return m_Height; }
            set { throw new Exception("not implemented: Texture2D.height is read-only"); }
        }

        public bool alphaIsTransparency { get; set; }

        public int requestedMipmapLevel { get; set; }

        public bool Reinitialize(int width, int height)
        {
            return Reinitialize(width, height, m_Format, m_MipCount > 1);
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Format = format;
            m_Pixels = new Color[m_Width * m_Height];
            return true;
        }

        public bool Resize(int width, int height)
        {
            return Reinitialize(width, height);
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            return Reinitialize(width, height, format, hasMipMap);
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            x = WrapCoord(x, m_Width, wrapModeU);
            y = WrapCoord(y, m_Height, wrapModeV);
            return m_Pixels[y * m_Width + x];
        }

        public Color GetPixel(int x, int y, int mipLevel)
        {
            return GetPixel(x, y);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            return GetPixel((int)(u * m_Width), (int)(v * m_Height));
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
            {
                return;
            }
            m_Pixels[y * m_Width + x] = color;
        }

        public void SetPixel(int x, int y, Color color, int mipLevel)
        {
            SetPixel(x, y, color);
        }

        public Color[] GetPixels()
        {
            return (Color[])m_Pixels.Clone();
        }

        public Color[] GetPixels(int miplevel)
        {
            return GetPixels();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[Math.Max(0, blockWidth) * Math.Max(0, blockHeight)];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
                }
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null)
            {
                throw new ArgumentNullException(nameof(colors));
            }
            Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length));
        }

        public void SetPixels(Color[] colors, int miplevel)
        {
            SetPixels(colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null)
            {
                throw new ArgumentNullException(nameof(colors));
            }
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    int src = j * blockWidth + i;
                    if (src < colors.Length)
                    {
                        SetPixel(x + i, y + j, colors[src]);
                    }
                }
            }
        }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[m_Pixels.Length];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                result[i] = m_Pixels[i];
            }
            return result;
        }

        public Color32[] GetPixels32(int miplevel)
        {
            return GetPixels32();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null)
            {
                throw new ArgumentNullException(nameof(colors));
            }
            for (int i = 0; i < colors.Length && i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = colors[i];
            }
        }

        public void SetPixels32(Color32[] colors, int miplevel)
        {
            SetPixels32(colors);
        }

        /// <summary>Copies pixels of the active RenderTexture (or the screen); the stand-in GPU holds no image, so the pixels become transparent black.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    Color c = src != null ? src.GetStubPixel((int)source.x + x, (int)source.y + y) : new Color(0f, 0f, 0f, 0f);
                    SetPixel(destX + x, destY + y, c);
                }
            }
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, true);
        }

        public void Apply()
        {
            Apply(true, false);
        }

        public void Apply(bool updateMipmaps)
        {
            Apply(updateMipmaps, false);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            updateCount++;
        }

        public void Compress(bool highQuality)
        {
        }

        public byte[] GetRawTextureData()
        {
            byte[] data = new byte[m_Pixels.Length * 4];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                data[i * 4] = c.r;
                data[i * 4 + 1] = c.g;
                data[i * 4 + 2] = c.b;
                data[i * 4 + 3] = c.a;
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            for (int i = 0; i < m_Pixels.Length && i * 4 + 3 < data.Length; i++)
            {
                m_Pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
            }
        }

        private static int WrapCoord(int v, int size, TextureWrapMode mode)
        {
            if (mode == TextureWrapMode.Repeat)
            {
                v %= size;
                return v < 0 ? v + size : v;
            }
            return Math.Max(0, Math.Min(size - 1, v));
        }

        internal void SetFromEncoded(int width, int height, Color32[] pixels)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
            if (pixels != null)
            {
                for (int i = 0; i < pixels.Length && i < m_Pixels.Length; i++)
                {
                    m_Pixels[i] = pixels[i];
                }
            }
        }
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public int mipCount { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public TextureDimension dimension { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool enableRandomWrite { get; set; }

        public RenderTextureDescriptor(int width, int height)
            : this(width, height, RenderTextureFormat.Default, 0)
        {
        }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat)
            : this(width, height, colorFormat, 0)
        {
        }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            volumeDepth = 1;
            mipCount = -1;
            dimension = TextureDimension.Tex2D;
            sRGB = true;
            useMipMap = false;
            autoGenerateMips = true;
            enableRandomWrite = false;
        }
    }

    public class RenderTexture : Texture
    {
        private static RenderTexture s_Active;
        private static readonly List<RenderTexture> s_TemporaryPool = new List<RenderTexture>();

        private bool m_Created;
        private bool m_InTemporaryUse;
        private Color m_ClearColor = new Color(0f, 0f, 0f, 0f);

        /// <summary>Public here so hosts can make one (256x256).</summary>
        public RenderTexture()
            : this(256, 256, 0, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
            sRGB = readWrite != RenderTextureReadWrite.Linear;
            antiAliasing = 1;
        }

        public RenderTexture(RenderTextureDescriptor desc)
            : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat)
        {
            antiAliasing = Math.Max(1, desc.msaaSamples);
            useMipMap = desc.useMipMap;
            autoGenerateMips = desc.autoGenerateMips;
            enableRandomWrite = desc.enableRandomWrite;
        }

        public RenderTexture(RenderTexture textureToCopy)
            : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format)
        {
        }

        public static RenderTexture active
        {
            get { return s_Active; }
            set { s_Active = value; }
        }

        public override int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public override int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public bool sRGB { get; private set; }

        public int antiAliasing { get; set; }

        public bool useMipMap { get; set; }

        public bool autoGenerateMips { get; set; } = true;

        public bool enableRandomWrite { get; set; }

        public bool useDynamicScale { get; set; }

        public bool bindTextureMS { get; set; }

        public int volumeDepth { get; set; } = 1;

        public RenderTextureMemoryless memorylessMode { get; set; }

        public RenderTextureDescriptor descriptor
        {
            get
            {
                return new RenderTextureDescriptor(m_Width, m_Height, format, depth)
                {
                    msaaSamples = antiAliasing,
                    useMipMap = useMipMap,
                    autoGenerateMips = autoGenerateMips,
                    enableRandomWrite = enableRandomWrite,
                };
            }
            set
            {
                m_Width = value.width;
                m_Height = value.height;
                format = value.colorFormat;
                depth = value.depthBufferBits;
                antiAliasing = Math.Max(1, value.msaaSamples);
                useMipMap = value.useMipMap;
                autoGenerateMips = value.autoGenerateMips;
                enableRandomWrite = value.enableRandomWrite;
            }
        }

        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public void Release()
        {
            m_Created = false;
        }

        public bool IsCreated()
        {
            return m_Created;
        }

        public void DiscardContents()
        {
        }

        public void DiscardContents(bool discardColor, bool discardDepth)
        {
        }

        public void MarkRestoreExpected()
        {
        }

        public void GenerateMips()
        {
        }

        public static bool SupportsStencil(RenderTexture rt)
        {
            return true;
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return GetTemporary(width, height, depthBuffer, format, readWrite, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            foreach (RenderTexture rt in s_TemporaryPool)
            {
                if (!rt.m_InTemporaryUse && rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format
                    && rt.antiAliasing == Math.Max(1, antiAliasing) && rt)
                {
                    rt.m_InTemporaryUse = true;
                    return rt;
                }
            }
            RenderTexture created = new RenderTexture(width, height, depthBuffer, format, readWrite)
            {
                antiAliasing = Math.Max(1, antiAliasing),
                name = "TempBuffer " + (s_TemporaryPool.Count + 1) + " " + width + "x" + height,
            };
            created.m_InTemporaryUse = true;
            created.Create();
            s_TemporaryPool.Add(created);
            return created;
        }

        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            return GetTemporary(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat, RenderTextureReadWrite.Default, desc.msaaSamples);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null)
            {
                temp.m_InTemporaryUse = false;
            }
        }

        internal static void ResetState()
        {
            s_Active = null;
            s_TemporaryPool.Clear();
        }

        internal void StubClear(Color color)
        {
            m_ClearColor = color;
        }

        internal Color GetStubPixel(int x, int y)
        {
            return m_ClearColor;
        }
    }

    public static class ImageConversion
    {
        private static readonly byte[] s_Magic = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>Encodes as a stand-in PNG: the PNG signature and an IHDR with the size (so PNG readers see the size), followed by the raw RGBA pixels.</summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null)
            {
                throw new ArgumentNullException(nameof(tex));
            }
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(s_Magic, 0, s_Magic.Length);
                WriteInt(ms, 13);
                ms.Write(new byte[] { (byte)'I', (byte)'H', (byte)'D', (byte)'R' }, 0, 4);
                WriteInt(ms, tex.width);
                WriteInt(ms, tex.height);
                ms.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
                WriteInt(ms, 0);
                byte[] raw = tex.GetRawTextureData();
                WriteInt(ms, raw.Length);
                ms.Write(new byte[] { (byte)'s', (byte)'T', (byte)'U', (byte)'B' }, 0, 4);
                ms.Write(raw, 0, raw.Length);
                WriteInt(ms, 0);
                return ms.ToArray();
            }
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            return EncodeToPNG(tex);
        }

        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            return EncodeToPNG(tex);
        }

        public static byte[] EncodeToTGA(this Texture2D tex)
        {
            return EncodeToPNG(tex);
        }

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        /// <summary>Reads the size from a PNG header (and the pixels if written by EncodeToPNG); false for other data.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null)
            {
                throw new ArgumentNullException(nameof(tex));
            }
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < s_Magic.Length; i++)
            {
                if (data[i] != s_Magic[i])
                {
                    return false;
                }
            }
            int width = ReadInt(data, 16);
            int height = ReadInt(data, 20);
            if (width <= 0 || height <= 0 || (long)width * height > 64L * 1024 * 1024)
            {
                return false;
            }
            Color32[] pixels = null;
            if (data.Length >= 45 && data[37] == 's' && data[38] == 'T' && data[39] == 'U' && data[40] == 'B')
            {
                int len = ReadInt(data, 33);
                pixels = new Color32[width * height];
                for (int i = 0; i < pixels.Length && 41 + i * 4 + 3 < data.Length && i * 4 < len; i++)
                {
                    int o = 41 + i * 4;
                    pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
                }
            }
            tex.SetFromEncoded(width, height, pixels);
            return true;
        }

        private static void WriteInt(Stream s, int v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }

        private static int ReadInt(byte[] d, int o)
        {
            return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
        }
    }
}
