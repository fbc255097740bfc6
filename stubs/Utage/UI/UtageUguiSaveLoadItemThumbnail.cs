// Stand-in for Utage's UtageUguiSaveLoadItemThumbnail: puts a save slot's thumbnail into its RawImage.
using UnityEngine;
using UnityEngine.UI;

namespace Utage
{
    public class UtageUguiSaveLoadItemThumbnail : MonoBehaviour
    {
        [SerializeField]
        protected RawImage thumbnail;

        public virtual bool TrySetThumbnail(AdvSaveData data)
        {
            if (data == null || data.Texture == null)
            {
                return false;
            }
            RawImage image = thumbnail != null ? thumbnail : GetComponentInChildren<RawImage>(true);
            if (image == null)
            {
                return false;
            }
            image.texture = data.Texture;
            return true;
        }
    }
}
