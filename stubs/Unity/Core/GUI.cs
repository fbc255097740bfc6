// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin) and the text enums (TextAnchor, FontStyle, wrap modes):
// nothing is drawn and no control is ever clicked.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only MiddleLeft is declared here, with Unity's value 3; Unity's enum has nine anchors from
    /// UpperLeft to LowerRight.
    /// </summary>
    public enum TextAnchor
    {
        MiddleLeft = 3,
    }

    /// <summary>
    /// Empty here, so only the default value exists; Unity declares Normal, Bold, Italic and
    /// BoldAndItalic.
    /// </summary>
    public enum FontStyle
    {
    }

    public enum TextClipping
    {
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            if (other != null)
            {
                name = other.name;
                alignment = other.alignment;
                fontSize = other.fontSize;
                fontStyle = other.fontStyle;
                font = other.font;
                wordWrap = other.wordWrap;
                richText = other.richText;
                clipping = other.clipping;
                fixedWidth = other.fixedWidth;
                fixedHeight = other.fixedHeight;
                stretchWidth = other.stretchWidth;
                stretchHeight = other.stretchHeight;
                padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
                margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            }
        }

        public string name { get; set; } = "";

        public TextAnchor alignment { get; set; }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public Font font { get; set; }

        public bool wordWrap { get; set; }

        public bool richText { get; set; }

        public TextClipping clipping { get; set; }

        public float fixedWidth { get; set; }

        public float fixedHeight { get; set; }

        public bool stretchWidth { get; set; }

        public bool stretchHeight { get; set; }

        public RectOffset padding { get; set; } = new RectOffset();

        public RectOffset margin { get; set; } = new RectOffset();
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };

        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };

        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };

        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };

        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
    }

    public sealed class GUILayoutOption
    {
        internal readonly string m_Type;
        internal readonly object m_Value;

        internal GUILayoutOption(string type, object value)
        {
            m_Type = type;
            m_Value = value;
        }
    }

    public class GUI
    {
        private static GUISkin s_Skin;

        public static GUISkin skin
        {
            get
            {
                if (s_Skin == null)
                {
                    s_Skin = ScriptableObject.CreateInstance<GUISkin>();
                }
                return s_Skin;
            }
            set { s_Skin = value; }
        }

        public static void DragWindow(Rect position)
        {
        }
    }

    public class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption("ExpandHeight", expand); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
        /// <summary>
        /// Returns the text unchanged because no typing reaches this stub; Unity returns the text
        /// as the user has edited it.
        /// </summary>
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        /// <summary>
        /// Returns the position as given, where Unity returns it after any scrolling by the user.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}
