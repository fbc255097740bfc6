// Stand-in for Unity's UnityEngine.UI mesh effects, masks, CanvasScaler and GraphicRaycaster: settings only, nothing drawn or hit-tested.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Headless raycaster: hits nothing.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public GraphicRaycaster()
        {
        }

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
    }
}
