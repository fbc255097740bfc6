// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture, formats, ImageConversion): size, settings and a CPU pixel buffer; the GPU side draws nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum FilterMode
    {
        Bilinear = 1,
    }

    public enum TextureWrapMode
    {
        Clamp = 1,
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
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
    }

    public sealed class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private TextureFormat m_Format = TextureFormat.RGBA32;
        private int m_MipCount = 1;

        private static Texture2D s_White;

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

        public static Texture2D whiteTexture => s_White ?? (s_White = Solid("UnityWhite", new Color(1f, 1f, 1f, 1f)));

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

        /// <summary>
        /// This only sets a flag and reports success, while Unity allocates the GPU surface here
        /// and can fail.
        /// </summary>
        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public void Release()
        {
            m_Created = false;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            // Reuse ignores readWrite, so an sRGB and a linear request of the same size and format
            // can get the same texture, while Unity's pool matches on every parameter.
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
            // Pooled textures are never freed, unlike Unity, which destroys temporaries left
            // unused for a few frames.
            s_TemporaryPool.Add(created);
            return created;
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
    }
}
