// Stand-in for Unity's UnityEngine.UI mesh effects, masks, CanvasScaler and GraphicRaycaster: settings only, nothing drawn or hit-tested.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    /// <summary>Headless vertex stream: counts only.</summary>
    public class VertexHelper : System.IDisposable
    {
        public int currentVertCount => 0;

        public int currentIndexCount => 0;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        private Graphic m_Graphic;

        protected Graphic graphic
        {
            get
            {
                if (m_Graphic == null)
                {
                    m_Graphic = GetComponent<Graphic>();
                }
                return m_Graphic;
            }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        private bool m_UseGraphicAlpha = true;

        public Shadow()
        {
        }

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set { m_EffectDistance = value; }
        }

        public bool useGraphicAlpha
        {
            get { return m_UseGraphicAlpha; }
            set { m_UseGraphicAlpha = value; }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
        }
    }

    public class Outline : Shadow
    {
        public Outline()
        {
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, IMaterialModifier
    {
        private bool m_ShowMaskGraphic = true;
        private Graphic m_Graphic;

        public Mask()
        {
        }

        public RectTransform rectTransform => transform as RectTransform;

        public bool showMaskGraphic
        {
            get { return m_ShowMaskGraphic; }
            set { m_ShowMaskGraphic = value; }
        }

        public Graphic graphic => m_Graphic != null ? m_Graphic : (m_Graphic = GetComponent<Graphic>());

        public virtual bool MaskEnabled()
        {
            return IsActive() && graphic != null;
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return true;
        }

        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            return baseMaterial;
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public RectMask2D()
        {
        }

        public Vector4 padding { get; set; }

        public Vector2Int softness { get; set; }

        public Rect canvasRect => new Rect();

        public RectTransform rectTransform => transform as RectTransform;

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return true;
        }

        public void AddClippable(IClippable clippable)
        {
        }

        public void RemoveClippable(IClippable clippable)
        {
        }

        public virtual void PerformClipping()
        {
        }
    }

    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        public enum Unit
        {
            Centimeters,
            Millimeters,
            Inches,
            Points,
            Picas
        }

        public CanvasScaler()
        {
        }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;

        public float referencePixelsPerUnit { get; set; } = 100;

        public float scaleFactor { get; set; } = 1;

        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);

        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;

        public float matchWidthOrHeight { get; set; }

        public Unit physicalUnit { get; set; } = Unit.Points;

        public float fallbackScreenDPI { get; set; } = 96;

        public float defaultSpriteDPI { get; set; } = 96;

        public float dynamicPixelsPerUnit { get; set; } = 1;
    }

    /// <summary>Headless raycaster: hits nothing.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects
        {
            None = 0,
            TwoD = 1,
            ThreeD = 2,
            All = 3
        }

        public GraphicRaycaster()
        {
        }

        public bool ignoreReversedGraphics { get; set; } = true;

        public BlockingObjects blockingObjects { get; set; } = BlockingObjects.None;

        public override Camera eventCamera
        {
            get
            {
                Canvas canvas = GetComponent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    return null;
                }
                return canvas.worldCamera;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
        }
    }
}
