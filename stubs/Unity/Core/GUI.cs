// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin) and the text enums (TextAnchor, FontStyle, wrap modes):
// nothing is drawn and no control is ever clicked.
using System;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3,
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1,
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1,
    }

    public enum TextClipping
    {
        Overflow = 0,
        Clip = 1,
    }

    public enum ImagePosition
    {
        ImageLeft = 0,
        ImageAbove = 1,
        ImageOnly = 2,
        TextOnly = 3,
    }

    public class GUIContent
    {
        public static GUIContent none = new GUIContent("");

        public GUIContent()
        {
            text = "";
            tooltip = "";
        }

        public GUIContent(string text)
        {
            this.text = text;
            tooltip = "";
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public GUIContent(GUIContent src)
        {
            text = src.text;
            tooltip = src.tooltip;
        }

        public string text { get; set; }

        public string tooltip { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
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

        public static GUIStyle none
        {
            get { return new GUIStyle(); }
        }

        public string name { get; set; } = "";

        public TextAnchor alignment { get; set; }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public Font font { get; set; }

        public bool wordWrap { get; set; }

        public bool richText { get; set; }

        public TextClipping clipping { get; set; }

        public ImagePosition imagePosition { get; set; }

        public float fixedWidth { get; set; }

        public float fixedHeight { get; set; }

        public bool stretchWidth { get; set; }

        public bool stretchHeight { get; set; }

        public Vector2 contentOffset { get; set; }

        public RectOffset padding { get; set; } = new RectOffset();

        public RectOffset margin { get; set; } = new RectOffset();

        public RectOffset border { get; set; } = new RectOffset();

        public RectOffset overflow { get; set; } = new RectOffset();

        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public GUIStyleState hover { get; set; } = new GUIStyleState();

        public GUIStyleState active { get; set; } = new GUIStyleState();

        public GUIStyleState focused { get; set; } = new GUIStyleState();

        public float lineHeight
        {
            get { return fontSize > 0 ? fontSize : 13f; }
        }

        public Vector2 CalcSize(GUIContent content)
        {
            int n = content == null || content.text == null ? 0 : content.text.Length;
            return new Vector2(n * lineHeight * 0.6f, lineHeight);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            return lineHeight;
        }

        public static implicit operator GUIStyle(string str)
        {
            return new GUIStyle { name = str };
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }

        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };

        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };

        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };

        public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea" };

        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };

        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };

        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };

        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };

        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };

        public GUIStyle scrollView { get; set; } = new GUIStyle { name = "scrollview" };

        public GUIStyle GetStyle(string styleName)
        {
            return new GUIStyle { name = styleName };
        }

        public GUIStyle FindStyle(string styleName)
        {
            return new GUIStyle { name = styleName };
        }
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

        public delegate void WindowFunction(int id);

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

        public static Color color { get; set; } = Color.white;

        public static Color backgroundColor { get; set; } = Color.white;

        public static Color contentColor { get; set; } = Color.white;

        public static bool enabled { get; set; } = true;

        public static bool changed { get; set; }

        public static int depth { get; set; }

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static void Box(Rect position, string text)
        {
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
        }

        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return false;
        }

        public static string TextField(Rect position, string text)
        {
            return text;
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            return value;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            return clientRect;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            return clientRect;
        }

        public static void DragWindow()
        {
        }

        public static void DragWindow(Rect position)
        {
        }

        public static void FocusControl(string name)
        {
        }

        public static void SetNextControlName(string name)
        {
        }
    }

    public class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }
        public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption("MaxHeight", maxHeight); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption("ExpandHeight", expand); }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return false; }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return value; }
        public static string TextField(string text, params GUILayoutOption[] options) { return text; }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
        public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            return screenRect;
        }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return screenRect;
        }
    }
}
