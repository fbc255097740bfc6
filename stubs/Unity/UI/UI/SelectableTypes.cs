// Stand-in for Unity's UnityEngine.UI Navigation, ColorBlock, SpriteState and AnimationTriggers: plain data.
using System;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        private Mode m_Mode;
        private bool m_WrapAround;
        private Selectable m_SelectOnUp;
        private Selectable m_SelectOnDown;
        private Selectable m_SelectOnLeft;
        private Selectable m_SelectOnRight;

        public Mode mode
        {
            get { return m_Mode; }
            set { m_Mode = value; }
        }

        public bool wrapAround
        {
            get { return m_WrapAround; }
            set { m_WrapAround = value; }
        }

        public Selectable selectOnUp
        {
            get { return m_SelectOnUp; }
            set { m_SelectOnUp = value; }
        }

        public Selectable selectOnDown
        {
            get { return m_SelectOnDown; }
            set { m_SelectOnDown = value; }
        }

        public Selectable selectOnLeft
        {
            get { return m_SelectOnLeft; }
            set { m_SelectOnLeft = value; }
        }

        public Selectable selectOnRight
        {
            get { return m_SelectOnRight; }
            set { m_SelectOnRight = value; }
        }

        public static Navigation defaultNavigation
        {
            get
            {
                var defaultNav = new Navigation();
                defaultNav.m_Mode = Mode.Automatic;
                defaultNav.m_WrapAround = false;
                return defaultNav;
            }
        }

        public bool Equals(Navigation other)
        {
            return mode == other.mode &&
                   selectOnUp == other.selectOnUp &&
                   selectOnDown == other.selectOnDown &&
                   selectOnLeft == other.selectOnLeft &&
                   selectOnRight == other.selectOnRight;
        }
    }

    /// <summary>
    /// Unity's ColorBlock also defines == and != over these fields, but this stub has only the
    /// Equals methods, so == between two ColorBlocks does not compile here.
    /// </summary>
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        private Color m_NormalColor;
        private Color m_HighlightedColor;
        private Color m_PressedColor;
        private Color m_SelectedColor;
        private Color m_DisabledColor;
        private float m_ColorMultiplier;
        private float m_FadeDuration;

        public Color normalColor
        {
            get { return m_NormalColor; }
            set { m_NormalColor = value; }
        }

        public Color highlightedColor
        {
            get { return m_HighlightedColor; }
            set { m_HighlightedColor = value; }
        }

        public Color pressedColor
        {
            get { return m_PressedColor; }
            set { m_PressedColor = value; }
        }

        public Color selectedColor
        {
            get { return m_SelectedColor; }
            set { m_SelectedColor = value; }
        }

        public Color disabledColor
        {
            get { return m_DisabledColor; }
            set { m_DisabledColor = value; }
        }

        public float colorMultiplier
        {
            get { return m_ColorMultiplier; }
            set { m_ColorMultiplier = value; }
        }

        public float fadeDuration
        {
            get { return m_FadeDuration; }
            set { m_FadeDuration = value; }
        }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                var c = new ColorBlock();
                c.m_NormalColor = new Color32(255, 255, 255, 255);
                c.m_HighlightedColor = new Color32(245, 245, 245, 255);
                c.m_PressedColor = new Color32(200, 200, 200, 255);
                c.m_SelectedColor = new Color32(245, 245, 245, 255);
                c.m_DisabledColor = new Color32(200, 200, 200, 128);
                c.m_ColorMultiplier = 1.0f;
                c.m_FadeDuration = 0.1f;
                return c;
            }
        }

        public override bool Equals(object obj)
        {
            return obj is ColorBlock other && Equals(other);
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor &&
                   highlightedColor == other.highlightedColor &&
                   pressedColor == other.pressedColor &&
                   selectedColor == other.selectedColor &&
                   disabledColor == other.disabledColor &&
                   colorMultiplier == other.colorMultiplier &&
                   fadeDuration == other.fadeDuration;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    [Serializable]
    public struct SpriteState : IEquatable<SpriteState>
    {
        private Sprite m_HighlightedSprite;
        private Sprite m_PressedSprite;
        private Sprite m_SelectedSprite;
        private Sprite m_DisabledSprite;

        public Sprite highlightedSprite
        {
            get { return m_HighlightedSprite; }
            set { m_HighlightedSprite = value; }
        }

        public Sprite pressedSprite
        {
            get { return m_PressedSprite; }
            set { m_PressedSprite = value; }
        }

        public Sprite selectedSprite
        {
            get { return m_SelectedSprite; }
            set { m_SelectedSprite = value; }
        }

        public Sprite disabledSprite
        {
            get { return m_DisabledSprite; }
            set { m_DisabledSprite = value; }
        }

        public bool Equals(SpriteState other)
        {
            return highlightedSprite == other.highlightedSprite &&
                   pressedSprite == other.pressedSprite &&
                   selectedSprite == other.selectedSprite &&
                   disabledSprite == other.disabledSprite;
        }
    }
}
