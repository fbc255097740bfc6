// Stand-in for Unity's UnityEngine.Sprite: texture, rect, pivot, border and bounds; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1,
    }

    public enum SpritePackingMode
    {
        Tight = 0,
        Rectangle = 1,
    }

    public enum SpritePackingRotation
    {
        None = 0,
        FlipHorizontal = 1,
        FlipVertical = 2,
        Rotate180 = 3,
        Any = 15,
    }

    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit = 100f;
        private Vector4 m_Border;

        /// <summary>Public here so hosts can make one (no texture, 100x100 rect); prefer Create.</summary>
        public Sprite()
        {
            m_Rect = new Rect(0f, 0f, 100f, 100f);
            m_Pivot = new Vector2(50f, 50f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero, false);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero, false);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero, false);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero, false);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false);
        }

        /// <summary>pivot is normalized (0..1) relative to rect, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if (texture == null)
            {
                return null;
            }
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a "
                    + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            Sprite sprite = new Sprite();
            sprite.m_Texture = texture;
            sprite.m_Rect = rect;
            sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.m_PixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
            sprite.m_Border = border;
            return sprite;
        }

        public Texture2D texture => m_Texture;

        public Texture2D associatedAlphaSplitTexture => null;

        public Rect rect => m_Rect;

        public Rect textureRect => m_Rect;

        public Vector2 textureRectOffset => Vector2.zero;

        /// <summary>Pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot => m_Pivot;

        public float pixelsPerUnit => m_PixelsPerUnit;

        public float spriteAtlasTextureScale => 1f;

        public Vector4 border => m_Border;

        public bool packed => false;

        public SpritePackingMode packingMode => SpritePackingMode.Rectangle;

        public SpritePackingRotation packingRotation => SpritePackingRotation.None;

        public Bounds bounds
        {
            get
            {
                float w = m_Rect.width / m_PixelsPerUnit;
                float h = m_Rect.height / m_PixelsPerUnit;
                Vector3 center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, new Vector3(w, h, 0.2f));
            }
        }

        public Vector2[] vertices
        {
            get
            {
                float l = -m_Pivot.x / m_PixelsPerUnit;
                float b = -m_Pivot.y / m_PixelsPerUnit;
                float r = (m_Rect.width - m_Pivot.x) / m_PixelsPerUnit;
                float t = (m_Rect.height - m_Pivot.y) / m_PixelsPerUnit;
                return new[] { new Vector2(l, b), new Vector2(l, t), new Vector2(r, t), new Vector2(r, b) };
            }
        }

        public ushort[] triangles => new ushort[] { 0, 1, 2, 2, 3, 0 };

        public Vector2[] uv
        {
            get
            {
                float tw = m_Texture != null && m_Texture.width > 0 ? m_Texture.width : Math.Max(1f, m_Rect.width);
                float th = m_Texture != null && m_Texture.height > 0 ? m_Texture.height : Math.Max(1f, m_Rect.height);
                float u0 = m_Rect.x / tw;
                float v0 = m_Rect.y / th;
                float u1 = m_Rect.xMax / tw;
                float v1 = m_Rect.yMax / th;
                return new[] { new Vector2(u0, v0), new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0) };
            }
        }

        public int GetPhysicsShapeCount()
        {
            return 0;
        }
    }
}
