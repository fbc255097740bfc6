// Stand-in for TextMesh Pro assets (TMP_Asset, TMP_FontAsset with its dynamic atlas calls, TMP_SpriteAsset, TMP_Settings): no glyph data; every character counts as available.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset
    {
        private readonly HashSet<uint> m_Characters = new HashSet<uint>();

        /// <summary>Headless: every character can be added; none is reported missing.</summary>
        public bool TryAddCharacters(string characters, out string missingCharacters, bool includeFontFeatures = false)
        {
            missingCharacters = string.Empty;
            if (characters == null)
            {
                return false;
            }
            foreach (char c in characters)
            {
                m_Characters.Add(c);
            }
            return true;
        }
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
    }

    /// <summary>TMP project settings: the default font of TMP Essentials (no glyphs); no other default assets.</summary>
    public class TMP_Settings : ScriptableObject
    {
        private static TMP_FontAsset s_DefaultFont;

        public static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (s_DefaultFont == null)
                {
                    s_DefaultFont = CreateInstance<TMP_FontAsset>();
                    s_DefaultFont.name = "LiberationSans SDF";
                }
                return s_DefaultFont;
            }
            set { s_DefaultFont = value; }
        }
    }
}
