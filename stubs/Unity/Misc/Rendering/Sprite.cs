// Stand-in for Unity's UnityEngine.Sprite: texture, rect, pivot, border and bounds; nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;

        /// <summary>Public here so hosts can make one (no texture, 100x100 rect); prefer Create.</summary>
        public Sprite()
        {
            m_Rect = new Rect(0f, 0f, 100f, 100f);
            m_Pivot = new Vector2(50f, 50f);
        }

        public Texture2D texture => m_Texture;

        public Rect rect => m_Rect;

        public Rect textureRect => m_Rect;
    }
}
