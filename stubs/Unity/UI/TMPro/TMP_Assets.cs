// Stand-in for TextMesh Pro assets (TMP_Asset, TMP_FontAsset with its dynamic atlas calls, TMP_SpriteAsset, TMP_Settings): no glyph data; every character counts as available.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public enum AtlasPopulationMode
    {
        Static = 0,
        Dynamic = 1,
        DynamicOS = 2
    }

    public abstract class TMP_Asset : ScriptableObject
    {
        public int instanceID => GetInstanceID();

        public int hashCode;

        public Material material;

        public int materialHashCode;
    }

    public class TMP_FontAsset : TMP_Asset
    {
        private AtlasPopulationMode m_AtlasPopulationMode = AtlasPopulationMode.Dynamic;
        private readonly HashSet<uint> m_Characters = new HashSet<uint>();

        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();

        public AtlasPopulationMode atlasPopulationMode
        {
            get { return m_AtlasPopulationMode; }
            set { m_AtlasPopulationMode = value; }
        }

        public bool isMultiAtlasTexturesEnabled { get; set; }

        public Texture2D atlasTexture => null;

        public Texture2D[] atlasTextures { get; set; } = new Texture2D[0];

        public int atlasWidth { get; set; } = 1024;

        public int atlasHeight { get; set; } = 1024;

        public int atlasPadding { get; set; } = 9;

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

        public bool TryAddCharacters(string characters, bool includeFontFeatures = false)
        {
            string missing;
            return TryAddCharacters(characters, out missing, includeFontFeatures);
        }

        public bool TryAddCharacters(uint[] unicodes, out uint[] missingUnicodes, bool includeFontFeatures = false)
        {
            missingUnicodes = new uint[0];
            if (unicodes == null)
            {
                return false;
            }
            foreach (uint u in unicodes)
            {
                m_Characters.Add(u);
            }
            return true;
        }

        public bool TryAddCharacters(uint[] unicodes, bool includeFontFeatures = false)
        {
            uint[] missing;
            return TryAddCharacters(unicodes, out missing, includeFontFeatures);
        }

        public bool HasCharacter(int character)
        {
            return true;
        }

        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            return true;
        }

        public bool HasCharacter(uint character, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            return true;
        }

        public bool HasCharacters(string text, out List<char> missingCharacters)
        {
            missingCharacters = new List<char>();
            return true;
        }

        public bool HasCharacters(string text, out uint[] missingCharacters, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            missingCharacters = new uint[0];
            return true;
        }

        public bool HasCharacters(string text)
        {
            return true;
        }

        public void ClearFontAssetData(bool setAtlasSizeToZero = false)
        {
            m_Characters.Clear();
        }

        public void ReadFontAssetDefinition()
        {
        }

        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            TMP_FontAsset asset = CreateInstance<TMP_FontAsset>();
            if (font != null)
            {
                asset.name = font.name;
            }
            return asset;
        }
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public Texture spriteSheet;

        public List<TMP_SpriteAsset> fallbackSpriteAssets = new List<TMP_SpriteAsset>();

        public void UpdateLookupTables()
        {
        }

        public int GetSpriteIndexFromName(string name)
        {
            return -1;
        }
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

        public static TMP_SpriteAsset defaultSpriteAsset { get; set; }

        public static List<TMP_FontAsset> fallbackFontAssets { get; set; } = new List<TMP_FontAsset>();

        public static bool enableWordWrapping => true;

        public static float defaultFontSize => 36;

        public static TMP_Settings instance => null;
    }
}
