// Stand-in for Utage's gallery views: UtageUguiGallery (the gallery root view) and the CG/scene gallery items with their thumbnail.
using UnityEngine;
using UnityEngine.UI;

namespace Utage
{
    public class UtageUguiGallery : UguiView
    {
    }

    public class UtageUguiCgGalleryItem : MonoBehaviour
    {
        // The thumbnail; its GameObject is active when the CG is unlocked.
        [SerializeField]
        public RawImage texture;
    }

    public class UtageUguiSceneGalleryItem : MonoBehaviour
    {
        // The thumbnail; its GameObject is active when the scene is unlocked.
        [SerializeField]
        public RawImage texture;
    }
}
