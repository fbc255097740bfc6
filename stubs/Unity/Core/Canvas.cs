// Stand-in for Unity's UnityEngine.Canvas and CanvasGroup: settings kept as state, nothing drawn.
using System;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    [Flags]
    public enum AdditionalCanvasShaderChannels
    {
        None = 0,
        TexCoord1 = 1,
        TexCoord2 = 2,
        TexCoord3 = 4,
        Normal = 8,
        Tangent = 16,
    }

    public enum StandaloneRenderResize
    {
        Enabled = 0,
        Disabled = 1,
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases preWillRenderCanvases;

        public static event WillRenderCanvases willRenderCanvases;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public Camera worldCamera { get; set; }

        public float planeDistance { get; set; } = 100f;

        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public int renderOrder
        {
            get { return sortingOrder; }
        }

        public float scaleFactor { get; set; } = 1f;

        public float referencePixelsPerUnit { get; set; } = 100f;

        public bool pixelPerfect { get; set; }

        public bool overridePixelPerfect { get; set; }

        public int targetDisplay { get; set; }

        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }

        public float normalizedSortingGridSize { get; set; } = 0.1f;

        public bool vertexColorAlwaysGammaSpace { get; set; }

        public bool isRootCanvas
        {
            get { return FindParentCanvas() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas c = this;
                Canvas p = FindParentCanvas();
                while (p != null)
                {
                    c = p;
                    p = p.FindParentCanvas();
                }
                return c;
            }
        }

        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        public Camera cachedWorldCamera
        {
            get { return worldCamera; }
        }

        private Canvas FindParentCanvas()
        {
            Transform t = transform == null ? null : transform.parent;
            while (t != null)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null)
                {
                    return c;
                }
                t = t.parent;
            }
            return null;
        }

        public static void ForceUpdateCanvases()
        {
            preWillRenderCanvases?.Invoke();
            willRenderCanvases?.Invoke();
        }

        public static Material GetDefaultCanvasMaterial()
        {
            return null;
        }

        public static Material GetETC1SupportedCanvasMaterial()
        {
            return null;
        }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

        public bool ignoreParentGroups { get; set; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return blocksRaycasts;
        }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private float m_Alpha = 1f;

        public bool cull { get; set; }

        public bool cullTransparentMesh { get; set; }

        public bool hasPopInstruction { get; set; }

        public int materialCount { get; set; }

        public int popMaterialCount { get; set; }

        public int absoluteDepth
        {
            get { return -1; }
        }

        public bool hasMoved
        {
            get { return false; }
        }

        public int relativeDepth
        {
            get { return -1; }
        }

        public void SetColor(Color color)
        {
            m_Color = color;
        }

        public Color GetColor()
        {
            return m_Color;
        }

        public void SetAlpha(float alpha)
        {
            m_Alpha = alpha;
        }

        public float GetAlpha()
        {
            return m_Alpha;
        }

        public float GetInheritedAlpha()
        {
            return m_Alpha;
        }

        public void Clear()
        {
        }

        public void EnableRectClipping(Rect rect)
        {
        }

        public void DisableRectClipping()
        {
        }
    }
}
