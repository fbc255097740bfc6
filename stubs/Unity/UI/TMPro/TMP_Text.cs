// Stand-in for TextMesh Pro (TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_TextInfo): keeps the text and its settings; textInfo counts the visible characters.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        TopJustified = 264,
        TopFlush = 272,
        TopGeoAligned = 288,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520,
        Flush = 528,
        CenterGeoAligned = 544,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        BottomJustified = 1032,
        BottomFlush = 1040,
        BottomGeoAligned = 1056,
        BaselineLeft = 2049,
        Baseline = 2050,
        BaselineRight = 2052,
        BaselineJustified = 2056,
        BaselineFlush = 2064,
        BaselineGeoAligned = 2080,
        MidlineLeft = 4097,
        Midline = 4098,
        MidlineRight = 4100,
        MidlineJustified = 4104,
        MidlineFlush = 4112,
        MidlineGeoAligned = 4128,
        CaplineLeft = 8193,
        Capline = 8194,
        CaplineRight = 8196,
        CaplineJustified = 8200,
        CaplineFlush = 8208,
        CaplineGeoAligned = 8224,
        Converted = 65535
    }

    public enum HorizontalAlignmentOptions
    {
        Left = 1,
        Center = 2,
        Right = 4,
        Justified = 8,
        Flush = 16,
        Geometry = 32
    }

    public enum VerticalAlignmentOptions
    {
        Top = 256,
        Middle = 512,
        Bottom = 1024,
        Baseline = 2048,
        Geometry = 4096,
        Capline = 8192
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    public enum FontWeight
    {
        Thin = 100,
        ExtraLight = 200,
        Light = 300,
        Regular = 400,
        Medium = 500,
        SemiBold = 600,
        Bold = 700,
        Heavy = 800,
        Black = 900
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
        ScrollRect = 4,
        Page = 5,
        Linked = 6
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1,
        PreserveWhitespace = 2,
        PreserveWhitespaceNoWrap = 3
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int stringLength;
        public int lineNumber;
        public int pageNumber;
        public bool isVisible;
        public Color32 color;
        public FontStyles style;
        public float pointSize;
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int visibleCharacterCount;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float lineHeight;
    }

    /// <summary>Character/line counts of the parsed text (rich-text tags removed).</summary>
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spriteCount;
        public int spaceCount;
        public int wordCount;
        public int linkCount;
        public int lineCount;
        public int pageCount;
        public int materialCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[2];

        public TMP_TextInfo()
        {
        }

        public TMP_TextInfo(TMP_Text textComponent)
        {
            this.textComponent = textComponent;
        }

        public void Clear()
        {
            characterCount = 0;
            spaceCount = 0;
            wordCount = 0;
            linkCount = 0;
            lineCount = 0;
            pageCount = 0;
            spriteCount = 0;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = string.Empty;
        private TMP_FontAsset m_fontAsset;
        private Material m_sharedMaterial;
        private float m_fontSize = 36;
        private float m_fontSizeMin = 18;
        private float m_fontSizeMax = 72;
        private bool m_enableAutoSizing;
        private FontStyles m_fontStyle = FontStyles.Normal;
        private FontWeight m_fontWeight = FontWeight.Regular;
        private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        private bool m_isRichText = true;
        private int m_maxVisibleCharacters = 99999;
        private int m_maxVisibleWords = 99999;
        private int m_maxVisibleLines = 99999;
        private int m_firstVisibleCharacter;
        private int m_pageToDisplay = 1;
        private TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        private TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        private TMP_SpriteAsset m_spriteAsset;
        private Vector4 m_margin;
        private float m_characterSpacing;
        private float m_wordSpacing;
        private float m_lineSpacing;
        private float m_paragraphSpacing;
        private Color32 m_faceColor = new Color32(255, 255, 255, 255);
        private Color32 m_outlineColor = new Color32(0, 0, 0, 255);
        private float m_outlineWidth;
        private TMP_TextInfo m_textInfo;
        private bool m_textInfoDirty = true;

        protected TMP_Text()
        {
        }

        public virtual string text
        {
            get { return m_text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_text == v)
                {
                    return;
                }
                m_text = v;
                MarkTextChanged();
            }
        }

        private void MarkTextChanged()
        {
            m_textInfoDirty = true;
            havePropertiesChanged = true;
            SetVerticesDirty();
            SetLayoutDirty();
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void SetText(string sourceText, bool syncTextInputBox)
        {
            text = sourceText;
        }

        public void SetText(string sourceText, float arg0)
        {
            SetText(sourceText, arg0, 0, 0, 0, 0, 0, 0, 0);
        }

        public void SetText(string sourceText, float arg0, float arg1)
        {
            SetText(sourceText, arg0, arg1, 0, 0, 0, 0, 0, 0);
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            SetText(sourceText, arg0, arg1, arg2, 0, 0, 0, 0, 0);
        }

        /// <summary>TMP formatting: {0} .. {7}, with optional :N decimals (e.g. {0:2}).</summary>
        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4, float arg5, float arg6, float arg7)
        {
            float[] args = { arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7 };
            var sb = new StringBuilder();
            for (int i = 0; i < sourceText.Length; i++)
            {
                char c = sourceText[i];
                int close = c == '{' ? sourceText.IndexOf('}', i) : -1;
                if (close > i + 1)
                {
                    string spec = sourceText.Substring(i + 1, close - i - 1);
                    string[] parts = spec.Split(':');
                    int index;
                    if (int.TryParse(parts[0], out index) && index >= 0 && index < args.Length)
                    {
                        int decimals = 0;
                        if (parts.Length > 1)
                        {
                            int.TryParse(parts[1], out decimals);
                        }
                        sb.Append(args[index].ToString("F" + decimals, System.Globalization.CultureInfo.InvariantCulture));
                        i = close;
                        continue;
                    }
                }
                sb.Append(c);
            }
            text = sb.ToString();
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText != null ? sourceText.ToString() : string.Empty;
        }

        public void SetText(char[] sourceText)
        {
            text = sourceText != null ? new string(sourceText) : string.Empty;
        }

        public void SetCharArray(char[] sourceText)
        {
            SetText(sourceText);
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set
            {
                if (m_fontAsset == value)
                {
                    return;
                }
                m_fontAsset = value;
                MarkTextChanged();
            }
        }

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial != null ? m_sharedMaterial : (m_fontAsset != null ? m_fontAsset.material : null); }
            set { m_sharedMaterial = value; }
        }

        public virtual Material fontMaterial
        {
            get { return fontSharedMaterial; }
            set { m_sharedMaterial = value; }
        }

        public virtual Material[] fontSharedMaterials
        {
            get { return new[] { fontSharedMaterial }; }
            set { m_sharedMaterial = value != null && value.Length > 0 ? value[0] : null; }
        }

        public override Material material
        {
            get { return fontSharedMaterial; }
            set { fontSharedMaterial = value; }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public Color32 faceColor
        {
            get { return m_faceColor; }
            set { m_faceColor = value; }
        }

        public Color32 outlineColor
        {
            get { return m_outlineColor; }
            set { m_outlineColor = value; }
        }

        public float outlineWidth
        {
            get { return m_outlineWidth; }
            set { m_outlineWidth = value; }
        }

        public bool enableVertexGradient { get; set; }

        public bool overrideColorTags { get; set; }

        public float fontSize
        {
            get { return m_fontSize; }
            set
            {
                m_fontSize = value;
                havePropertiesChanged = true;
            }
        }

        public float fontScale => 1.0f;

        public float fontSizeMin
        {
            get { return m_fontSizeMin; }
            set { m_fontSizeMin = value; }
        }

        public float fontSizeMax
        {
            get { return m_fontSizeMax; }
            set { m_fontSizeMax = value; }
        }

        public bool enableAutoSizing
        {
            get { return m_enableAutoSizing; }
            set { m_enableAutoSizing = value; }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
        }

        public FontWeight fontWeight
        {
            get { return m_fontWeight; }
            set { m_fontWeight = value; }
        }

        public bool isUsingBold => (m_fontStyle & FontStyles.Bold) != 0;

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public HorizontalAlignmentOptions horizontalAlignment
        {
            get { return (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF); }
            set { m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value); }
        }

        public VerticalAlignmentOptions verticalAlignment
        {
            get { return (VerticalAlignmentOptions)((int)m_textAlignment & 0xFF00); }
            set { m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF) | (int)value); }
        }

        public bool richText
        {
            get { return m_isRichText; }
            set
            {
                if (m_isRichText == value)
                {
                    return;
                }
                m_isRichText = value;
                MarkTextChanged();
            }
        }

        public bool parseCtrlCharacters { get; set; } = true;

        public bool isRightToLeftText { get; set; }

        public int maxVisibleCharacters
        {
            get { return m_maxVisibleCharacters; }
            set { m_maxVisibleCharacters = value; }
        }

        public int maxVisibleWords
        {
            get { return m_maxVisibleWords; }
            set { m_maxVisibleWords = value; }
        }

        public int maxVisibleLines
        {
            get { return m_maxVisibleLines; }
            set { m_maxVisibleLines = value; }
        }

        public int firstVisibleCharacter
        {
            get { return m_firstVisibleCharacter; }
            set { m_firstVisibleCharacter = value; }
        }

        public int pageToDisplay
        {
            get { return m_pageToDisplay; }
            set { m_pageToDisplay = value; }
        }

        public TextOverflowModes overflowMode
        {
            get { return m_overflowMode; }
            set { m_overflowMode = value; }
        }

        public bool isTextOverflowing => false;

        public bool isTextTruncated => false;

        public TextWrappingModes textWrappingMode
        {
            get { return m_TextWrappingMode; }
            set { m_TextWrappingMode = value; }
        }

        [Obsolete("The enabledWordWrapping property is now obsolete. Please use the textWrappingMode property instead.")]
        public bool enableWordWrapping
        {
            get { return m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace; }
            set { m_TextWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        }

        public bool autoSizeTextContainer { get; set; }

        public TMP_SpriteAsset spriteAsset
        {
            get { return m_spriteAsset; }
            set { m_spriteAsset = value; }
        }

        public Vector4 margin
        {
            get { return m_margin; }
            set { m_margin = value; }
        }

        public float characterSpacing
        {
            get { return m_characterSpacing; }
            set { m_characterSpacing = value; }
        }

        public float wordSpacing
        {
            get { return m_wordSpacing; }
            set { m_wordSpacing = value; }
        }

        public float lineSpacing
        {
            get { return m_lineSpacing; }
            set { m_lineSpacing = value; }
        }

        public float paragraphSpacing
        {
            get { return m_paragraphSpacing; }
            set { m_paragraphSpacing = value; }
        }

        public bool havePropertiesChanged { get; set; }

        public bool isVolumetricText => false;

        /// <summary>Parsed text info; kept current on every read (no mesh to wait for).</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null)
                {
                    m_textInfo = new TMP_TextInfo(this);
                    m_textInfoDirty = true;
                }
                if (m_textInfoDirty)
                {
                    ParseText();
                }
                return m_textInfo;
            }
        }

        /// <summary>Text without rich-text tags (when richText is on).</summary>
        public string GetParsedText()
        {
            if (!m_isRichText || string.IsNullOrEmpty(m_text))
            {
                return m_text ?? string.Empty;
            }
            var sb = new StringBuilder(m_text.Length);
            for (int i = 0; i < m_text.Length; i++)
            {
                char c = m_text[i];
                if (c == '<')
                {
                    int close = m_text.IndexOf('>', i + 1);
                    if (close > i + 1 && IsTag(m_text.Substring(i + 1, close - i - 1)))
                    {
                        string tag = m_text.Substring(i + 1, close - i - 1);
                        // An inline sprite counts as one character.
                        if (tag.StartsWith("sprite", StringComparison.OrdinalIgnoreCase))
                        {
                            sb.Append('\u25A1');
                        }
                        i = close;
                        continue;
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        private static bool IsTag(string body)
        {
            if (body.Length == 0 || body.Length > 128)
            {
                return false;
            }
            char first = body[0] == '/' ? (body.Length > 1 ? body[1] : ' ') : body[0];
            return char.IsLetter(first) || first == '#' || (body[0] == '/' && body.Length == 1);
        }

        private void ParseText()
        {
            m_textInfoDirty = false;
            TMP_TextInfo info = textInfo;
            info.Clear();
            string parsed = GetParsedText();
            int count = parsed.Length;
            if (info.characterInfo.Length < count)
            {
                info.characterInfo = new TMP_CharacterInfo[Math.Max(count, info.characterInfo.Length * 2)];
            }
            int line = 0;
            int lineStart = 0;
            int words = 0;
            bool inWord = false;
            int spaces = 0;
            for (int i = 0; i < count; i++)
            {
                char c = parsed[i];
                bool visible = !char.IsWhiteSpace(c) && !char.IsControl(c);
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = c,
                    index = i,
                    stringLength = 1,
                    lineNumber = line,
                    pageNumber = 0,
                    isVisible = visible,
                    color = (Color32)color,
                    style = m_fontStyle,
                    pointSize = m_fontSize
                };
                if (char.IsWhiteSpace(c))
                {
                    spaces++;
                    inWord = false;
                }
                else if (!inWord)
                {
                    inWord = true;
                    words++;
                }
                if (c == '\n')
                {
                    SetLine(info, line, lineStart, i);
                    line++;
                    lineStart = i + 1;
                }
            }
            SetLine(info, line, lineStart, count - 1);
            info.characterCount = count;
            info.spaceCount = spaces;
            info.wordCount = words;
            info.lineCount = count == 0 ? 0 : line + 1;
            info.pageCount = count == 0 ? 0 : 1;
        }

        private void SetLine(TMP_TextInfo info, int line, int first, int last)
        {
            if (info.lineInfo.Length <= line)
            {
                Array.Resize(ref info.lineInfo, Math.Max(line + 1, info.lineInfo.Length * 2));
            }
            info.lineInfo[line] = new TMP_LineInfo
            {
                characterCount = Math.Max(0, last - first + 1),
                visibleCharacterCount = Math.Max(0, last - first + 1),
                firstCharacterIndex = first,
                lastCharacterIndex = last,
                lineHeight = m_fontSize
            };
        }

        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            m_textInfoDirty = true;
            ParseText();
            havePropertiesChanged = false;
        }

        public TMP_TextInfo GetTextInfo(string text)
        {
            string saved = m_text;
            m_text = text ?? string.Empty;
            ParseText();
            var copy = new TMP_TextInfo(this)
            {
                characterCount = m_textInfo.characterCount,
                lineCount = m_textInfo.lineCount,
                pageCount = m_textInfo.pageCount,
                wordCount = m_textInfo.wordCount,
                spaceCount = m_textInfo.spaceCount,
                characterInfo = (TMP_CharacterInfo[])m_textInfo.characterInfo.Clone(),
                lineInfo = (TMP_LineInfo[])m_textInfo.lineInfo.Clone()
            };
            m_text = saved;
            m_textInfoDirty = true;
            return copy;
        }

        public virtual void UpdateMeshPadding()
        {
        }

        public virtual void UpdateVertexData()
        {
        }

        public virtual void ClearMesh()
        {
        }

        // Headless metrics: half the font size per character, one font size per line.
        private Vector2 Measure(string s, float width)
        {
            string parsed = s ?? string.Empty;
            float charW = m_fontSize * 0.5f + m_characterSpacing;
            float maxLine = 0;
            int lines = 0;
            foreach (string raw in parsed.Split('\n'))
            {
                float w = raw.Length * charW;
                int wrapped = 1;
                if (width > 0 && width < float.PositiveInfinity && m_TextWrappingMode != TextWrappingModes.NoWrap && w > width && charW > 0)
                {
                    wrapped = (int)Math.Ceiling(w / width);
                    w = width;
                }
                maxLine = Math.Max(maxLine, w);
                lines += wrapped;
            }
            float lineHeight = m_fontSize * (1f + m_lineSpacing / 100f);
            return new Vector2(maxLine + m_margin.x + m_margin.z, lines * lineHeight + m_margin.y + m_margin.w);
        }

        private string ParsedOf(string s)
        {
            string saved = m_text;
            m_text = s ?? string.Empty;
            string parsed = GetParsedText();
            m_text = saved;
            return parsed;
        }

        private float ContainerWidth
        {
            get
            {
                RectTransform rt = rectTransform;
                return rt != null ? rt.rect.width : 0;
            }
        }

        public virtual float preferredWidth => Measure(GetParsedText(), 0).x;

        public virtual float preferredHeight => Measure(GetParsedText(), ContainerWidth).y;

        public virtual float renderedWidth => preferredWidth;

        public virtual float renderedHeight => preferredHeight;

        public virtual float flexibleHeight => -1;

        public virtual float flexibleWidth => -1;

        public virtual float minWidth => 0;

        public virtual float minHeight => 0;

        public virtual float maxWidth => 10000;

        public virtual float maxHeight => 10000;

        public virtual int layoutPriority => 0;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(preferredWidth, preferredHeight, 0));

        public Bounds textBounds => bounds;

        public Vector2 GetPreferredValues()
        {
            return Measure(GetParsedText(), ContainerWidth);
        }

        public Vector2 GetPreferredValues(float width, float height)
        {
            return Measure(GetParsedText(), width);
        }

        public Vector2 GetPreferredValues(string text)
        {
            return Measure(ParsedOf(text), 0);
        }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            return Measure(ParsedOf(text), width);
        }

        public Vector2 GetRenderedValues()
        {
            return GetPreferredValues();
        }

        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            return GetPreferredValues();
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public TextMeshProUGUI()
        {
        }
    }

    [DisallowMultipleComponent]
    public class TextMeshPro : TMP_Text, ILayoutElement
    {
        public TextMeshPro()
        {
        }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }
    }
}
