// Stand-in for Unity's UnityEngine.UI Graphic family (Graphic, MaskableGraphic, Image, RawImage, Text): visual state only, no rendering.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ICanvasElement
    {
    }

    public interface IMaterialModifier
    {
    }

    public interface IMaskable
    {
    }

    public interface IClippable
    {
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        private static Material s_DefaultUI;

        protected Material m_Material;
        private Color m_Color = Color.white;
        private bool m_RaycastTarget = true;

        [NonSerialized] protected UnityAction m_OnDirtyLayoutCallback;
        [NonSerialized] protected UnityAction m_OnDirtyVertsCallback;
        [NonSerialized] protected UnityAction m_OnDirtyMaterialCallback;

        protected Graphic()
        {
        }

        /// <summary>
        /// Always null in this stub, since nothing assigns s_DefaultUI, whereas Unity returns the
        /// default canvas material.
        /// </summary>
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

        public RectTransform rectTransform => transform as RectTransform;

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

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// These dirty methods only run their callbacks and queue nothing for a layout or graphic
        /// rebuild, unlike Unity.
        /// </summary>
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

        /// <summary>Headless: the tween completes at once.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        /// <summary>
        /// The body is empty, so no colour is ever applied, whereas Unity tweens the CanvasRenderer
        /// colour over the duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
        }

        /// <summary>
        /// The body is empty, so the alpha is never applied, whereas Unity tweens the
        /// CanvasRenderer alpha.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }
    }

    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        private Sprite m_Sprite;
        private Sprite m_OverrideSprite;
        private float m_AlphaHitTestMinimumThreshold;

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

        public float alphaHitTestMinimumThreshold
        {
            get { return m_AlphaHitTestMinimumThreshold; }
            set { m_AlphaHitTestMinimumThreshold = value; }
        }

        public override Material material
        {
            // Unity also picks an ETC1 material when the active sprite has an alpha-split texture,
            // and this getter does not.
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { base.material = value; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;

        public RawImage()
        {
        }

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
    }

    /// <summary>Legacy UI text: keeps the string and its settings.</summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        protected string m_Text = string.Empty;

        public Text()
        {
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
    }
}
