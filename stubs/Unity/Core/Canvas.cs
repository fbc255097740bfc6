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

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public Camera worldCamera { get; set; }

        public int sortingOrder { get; set; }

        /// <summary>
        /// Does nothing here; in Unity it forces a layout and geometry rebuild of all canvases.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public interface ICanvasRaycastFilter
    {
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

        public bool ignoreParentGroups { get; set; }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;

        public void SetColor(Color color)
        {
            m_Color = color;
        }
    }
}
