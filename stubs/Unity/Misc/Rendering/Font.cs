// Stand-in for Unity's UnityEngine.Font: a named font with size metrics; no glyphs are rasterized.
using System;

namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name ?? "";
            fontNames = new[] { this.name };
        }

        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            Font font = new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "");
            font.fontNames = fontnames ?? new string[0];
            font.m_FontSize = size;
            font.dynamic = true;
            return font;
        }

        /// <summary>
        /// The size is kept but never exposed, while Unity's Font reports its size through
        /// fontSize.
        /// </summary>
        private int m_FontSize = 16;

        public string[] fontNames { get; set; } = new string[0];

        public bool dynamic { get; private set; }
    }
}
