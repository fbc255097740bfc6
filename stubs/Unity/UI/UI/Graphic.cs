// Stand-in for Unity's UnityEngine.UI Graphic family (Graphic, MaskableGraphic, Image, RawImage, Text): visual state only, no rendering.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ICanvasElement
    {
        Transform transform { get; }

        void Rebuild(CanvasUpdate executing);

        void LayoutComplete();

        void GraphicUpdateComplete();

        bool IsDestroyed();
    }

    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4,
        MaxUpdateValue = 5
    }

    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }

    public interface IMaskable
    {
        void RecalculateMasking();
    }

    public interface IClippable
    {
        GameObject gameObject { get; }

        void RecalculateClipping();

        RectTransform rectTransform { get; }

        void Cull(Rect clipRect, bool validRect);

        void SetClipRect(Rect value, bool validRect);

        void SetClipSoftness(Vector2 clipSoftness);
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        private static Material s_DefaultUI;

        protected Material m_Material;
        private Color m_Color = Color.white;
        private bool m_RaycastTarget = true;
        private Vector4 m_RaycastPadding;

        [NonSerialized] protected UnityAction m_OnDirtyLayoutCallback;
        [NonSerialized] protected UnityAction m_OnDirtyVertsCallback;
        [NonSerialized] protected UnityAction m_OnDirtyMaterialCallback;

        protected Graphic()
        {
        }

        public static Material defaultGraphicMaterial => s_DefaultUI;

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color != value)
                {
                    m_Color = value;
                    SetVerticesDirty();
                }
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public Vector4 raycastPadding
        {
            get { return m_RaycastPadding; }
            set { m_RaycastPadding = value; }
        }

        public int depth => 0;

        public RectTransform rectTransform => transform as RectTransform;

        public Canvas canvas => GetComponentInParent<Canvas>();

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                if (r == null)
                {
                    r = gameObject.AddComponent<CanvasRenderer>();
                }
                return r;
            }
        }

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value)
                {
                    return;
                }
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Material materialForRendering => material;

        public virtual Texture mainTexture => null;

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty()
        {
            m_OnDirtyLayoutCallback?.Invoke();
        }

        public virtual void SetVerticesDirty()
        {
            m_OnDirtyVertsCallback?.Invoke();
        }

        public virtual void SetMaterialDirty()
        {
            m_OnDirtyMaterialCallback?.Invoke();
        }

        public void RegisterDirtyLayoutCallback(UnityAction action)
        {
            m_OnDirtyLayoutCallback += action;
        }

        public void UnregisterDirtyLayoutCallback(UnityAction action)
        {
            m_OnDirtyLayoutCallback -= action;
        }

        public void RegisterDirtyVerticesCallback(UnityAction action)
        {
            m_OnDirtyVertsCallback += action;
        }

        public void UnregisterDirtyVerticesCallback(UnityAction action)
        {
            m_OnDirtyVertsCallback -= action;
        }

        public void RegisterDirtyMaterialCallback(UnityAction action)
        {
            m_OnDirtyMaterialCallback += action;
        }

        public void UnregisterDirtyMaterialCallback(UnityAction action)
        {
            m_OnDirtyMaterialCallback -= action;
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
        }

        public virtual void LayoutComplete()
        {
        }

        public virtual void GraphicUpdateComplete()
        {
        }

        public virtual void SetNativeSize()
        {
        }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return isActiveAndEnabled && raycastTarget;
        }

        public Vector2 PixelAdjustPoint(Vector2 point)
        {
            return point;
        }

        public Rect GetPixelAdjustedRect()
        {
            return rectTransform != null ? rectTransform.rect : new Rect();
        }

        /// <summary>Headless: the tween completes at once.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }

        public virtual void OnCullingChanged()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {
        [Serializable]
        public class CullStateChangedEvent : UnityEvent<bool>
        {
        }

        private bool m_Maskable = true;
        private CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();

        public CullStateChangedEvent onCullStateChanged
        {
            get { return m_OnCullStateChanged; }
            set { m_OnCullStateChanged = value; }
        }

        public bool maskable
        {
            get { return m_Maskable; }
            set { m_Maskable = value; }
        }

        public bool isMaskingGraphic { get; set; }

        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            return baseMaterial;
        }

        public virtual void Cull(Rect clipRect, bool validRect)
        {
        }

        public virtual void SetClipRect(Rect clipRect, bool validRect)
        {
        }

        public virtual void SetClipSoftness(Vector2 clipSoftness)
        {
        }

        public virtual void RecalculateClipping()
        {
        }

        public virtual void RecalculateMasking()
        {
        }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        public enum OriginHorizontal
        {
            Left,
            Right
        }

        public enum OriginVertical
        {
            Bottom,
            Top
        }

        public enum Origin90
        {
            BottomLeft,
            TopLeft,
            TopRight,
            BottomRight
        }

        public enum Origin180
        {
            Bottom,
            Left,
            Top,
            Right
        }

        public enum Origin360
        {
            Bottom,
            Right,
            Top,
            Left
        }

        private Sprite m_Sprite;
        private Sprite m_OverrideSprite;
        private Type m_Type = Type.Simple;
        private bool m_PreserveAspect;
        private bool m_FillCenter = true;
        private FillMethod m_FillMethod = FillMethod.Radial360;
        private float m_FillAmount = 1.0f;
        private bool m_FillClockwise = true;
        private int m_FillOrigin;
        private float m_AlphaHitTestMinimumThreshold;
        private bool m_UseSpriteMesh;
        private float m_PixelsPerUnitMultiplier = 1.0f;

        public Image()
        {
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                {
                    return;
                }
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public void DisableSpriteOptimizations()
        {
        }

        public Sprite overrideSprite
        {
            get { return activeSprite; }
            set
            {
                if (m_OverrideSprite == value)
                {
                    return;
                }
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        private Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : sprite;

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; }
        }

        public bool fillCenter
        {
            get { return m_FillCenter; }
            set { m_FillCenter = value; }
        }

        public FillMethod fillMethod
        {
            get { return m_FillMethod; }
            set
            {
                if (m_FillMethod != value)
                {
                    m_FillMethod = value;
                    m_FillOrigin = 0;
                }
            }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public bool fillClockwise
        {
            get { return m_FillClockwise; }
            set { m_FillClockwise = value; }
        }

        public int fillOrigin
        {
            get { return m_FillOrigin; }
            set { m_FillOrigin = value; }
        }

        public float alphaHitTestMinimumThreshold
        {
            get { return m_AlphaHitTestMinimumThreshold; }
            set { m_AlphaHitTestMinimumThreshold = value; }
        }

        public bool useSpriteMesh
        {
            get { return m_UseSpriteMesh; }
            set { m_UseSpriteMesh = value; }
        }

        public float pixelsPerUnitMultiplier
        {
            get { return m_PixelsPerUnitMultiplier; }
            set { m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); }
        }

        public float pixelsPerUnit => 1.0f;

        public bool hasBorder => false;

        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : null;

        public override Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { base.material = value; }
        }

        public override void SetNativeSize()
        {
            if (activeSprite != null && rectTransform != null)
            {
                Rect r = activeSprite.rect;
                rectTransform.sizeDelta = new Vector2(r.width, r.height);
            }
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => 0;

        public virtual float preferredWidth => activeSprite != null ? activeSprite.rect.width : 0;

        public virtual float flexibleWidth => -1;

        public virtual float minHeight => 0;

        public virtual float preferredHeight => activeSprite != null ? activeSprite.rect.height : 0;

        public virtual float flexibleHeight => -1;

        public virtual int layoutPriority => 0;

        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            return true;
        }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public RawImage()
        {
        }

        public override Texture mainTexture => m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value)
                {
                    return;
                }
                m_Texture = value;
                SetAllDirty();
            }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { m_UVRect = value; }
        }

        public override void SetNativeSize()
        {
            if (m_Texture != null && rectTransform != null)
            {
                rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
            }
        }
    }

    /// <summary>Legacy UI text: keeps the string and its settings.</summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        private Font m_Font;
        protected string m_Text = string.Empty;
        private int m_FontSize = 14;
        private bool m_RichText = true;
        private bool m_BestFit;
        private float m_LineSpacing = 1.0f;

        public Text()
        {
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_Text != v)
                {
                    m_Text = v;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }

        public bool alignByGeometry { get; set; }

        public bool supportRichText
        {
            get { return m_RichText; }
            set { m_RichText = value; }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { m_BestFit = value; }
        }

        public int resizeTextMinSize { get; set; } = 10;

        public int resizeTextMaxSize { get; set; } = 40;

        public HorizontalWrapMode horizontalOverflow { get; set; }

        public VerticalWrapMode verticalOverflow { get; set; }

        public float lineSpacing
        {
            get { return m_LineSpacing; }
            set { m_LineSpacing = value; }
        }

        public override Texture mainTexture => null;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => 0;

        public virtual float preferredWidth => m_Text.Length * m_FontSize;

        public virtual float flexibleWidth => -1;

        public virtual float minHeight => 0;

        public virtual float preferredHeight => (m_Text.Split('\n').Length) * m_FontSize * m_LineSpacing;

        public virtual float flexibleHeight => -1;

        public virtual int layoutPriority => 0;
    }
}
