// Stand-in for TextMesh Pro (TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_TextInfo): keeps the text and its settings; textInfo counts the visible characters.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        /// <summary>
        /// Only Normal is defined in this stub, whereas TextMesh Pro also has flags such as Bold
        /// and Italic.
        /// </summary>
        Normal = 0,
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
        private FontStyles m_fontStyle = FontStyles.Normal;
        private bool m_isRichText = true;
        private TMP_SpriteAsset m_spriteAsset;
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

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial != null ? m_sharedMaterial : (m_fontAsset != null ? m_fontAsset.material : null); }
            set { m_sharedMaterial = value; }
        }

        public override Material material
        {
            get { return fontSharedMaterial; }
            set { fontSharedMaterial = value; }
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

        public TMP_SpriteAsset spriteAsset
        {
            get { return m_spriteAsset; }
            set { m_spriteAsset = value; }
        }

        public bool havePropertiesChanged { get; set; }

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
                    // Any body that starts with a letter or '#', or is a bare '/', is stripped as
                    // a tag, whereas TextMesh Pro strips only tags it recognizes and shows unknown
                    // ones as text.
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
                // Lines end only at '\n' here, with no word wrapping by width as TextMesh Pro
                // does.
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
            // visibleCharacterCount is set to the full character count with spaces included,
            // whereas TextMesh Pro counts only visible characters.
            info.lineInfo[line] = new TMP_LineInfo
            {
                characterCount = Math.Max(0, last - first + 1),
                visibleCharacterCount = Math.Max(0, last - first + 1),
                firstCharacterIndex = first,
                lastCharacterIndex = last,
                lineHeight = m_fontSize
            };
        }

        /// <summary>
        /// Both arguments are ignored and no mesh is built, and the text is always reparsed.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            m_textInfoDirty = true;
            ParseText();
            havePropertiesChanged = false;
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
    }
}
