/*
 * Holds gallery item appearance settings as an asset made from the editor's create menu: one
 * background sprite per state, background and thumbnail tint colors for normal, highlight and
 * disabled, and blink timing.
 */
using UnityEngine;

namespace CommonLib.Profile
{
    [CreateAssetMenu(fileName = "GalleryProfile", menuName = "UtageCustom/UI/Gallery Profile")]
    public class GalleryProfile : ScriptableObject
    {
        [Header("State Sprites")]
        public Sprite NormalBgSprite;
        public Sprite HighlightBgSprite;
        public Sprite DisableBgSprite;
        public Sprite BlinkSprite;

        [Header("Normal")]
        public Color NormalBg      = new Color(1f, 1f, 1f, 0.157f);
        public Color NormalThumnail  = new Color(1f, 1f, 1f, 0.39f);
        [Header("Highlight")]
        public Color HighlightBg     = new Color(1f, 1f, 1f, 0.157f);
        public Color HighlighThumnail  = new Color(1f, 1f, 1f, 1f);

        [Header("Disable")]
        public Color DisableBg     = new Color(1f, 1f, 1f, 0.039f);
        public Color DisableThumnail = new Color(0.51f, 0.51f, 0.51f, 0.39f);

        [Header("Blink")]
        public float BlinkDuration  = 1f;
        /// <summary>
        /// Range clamps these only in the Inspector; by default the blink alpha drops from 0.15 to
        /// 0.05.
        /// </summary>
        [Range(0f, 1f)] public float BlinkFromAlpha = 0.15f;
        [Range(0f, 1f)] public float BlinkToAlpha   = 0.05f;
    }
}
