// Stand-in for Unity's UnityEngine.Font: a named font with size metrics; no glyphs are rasterized.
using System;

namespace UnityEngine
{
    public sealed class Font : Object
    {
        public delegate void FontTextureRebuildCallback();

        public static event Action<Font> textureRebuilt;

        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name ?? "";
            fontNames = new[] { this.name };
        }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            return CreateDynamicFontFromOSFont(new[] { fontname }, size);
        }

        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            Font font = new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "");
            font.fontNames = fontnames ?? new string[0];
            font.m_FontSize = size;
            font.dynamic = true;
            return font;
        }

        public static string[] GetOSInstalledFontNames()
        {
            return new[] { "Arial" };
        }

        public static string[] GetPathsToOSFonts()
        {
            return new string[0];
        }

        private int m_FontSize = 16;

        public Material material { get; set; }

        public string[] fontNames { get; set; } = new string[0];

        public bool dynamic { get; private set; }

        public int fontSize => m_FontSize;

        public int ascent => (int)Math.Round(m_FontSize * 0.8);

        public int lineHeight => (int)Math.Round(m_FontSize * 1.15);

        public bool HasCharacter(char c)
        {
            return true;
        }

        public void RequestCharactersInTexture(string characters)
        {
        }

        public void RequestCharactersInTexture(string characters, int size)
        {
        }

        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
        }

        internal static void RaiseRebuilt(Font f)
        {
            textureRebuilt?.Invoke(f);
        }
    }
}
