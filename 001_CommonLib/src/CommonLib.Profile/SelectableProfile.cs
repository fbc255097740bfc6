/*
 * Holds the color tint and fade settings for a Unity UI Selectable as an asset made from the
 * editor's create menu, and turns them into a ColorBlock.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonLib.Profile
{
    [CreateAssetMenu(fileName = "SelectableProfile", menuName = "UtageCustom/UI/Selectable Profile")]
    public class SelectableProfile : ScriptableObject
    {
        [Header("Color Tint")]
        public Color normalColor      = new Color(1, 1, 1, 5/255f);
        public Color highlightedColor = new Color(1, 1, 1, 20/255f);
        public Color pressedColor     = new Color(1, 1, 1, 20/255f);
        public Color selectedColor    = new Color(1, 1, 1, 20/255f);
        public Color disabledColor    = new Color(1, 1, 1, 5/255f);

        [Header("Transition")]
        public float colorMultiplier  = 1f;
        public float fadeDuration     = 0.1f;

        /// <summary>
        /// Builds a new ColorBlock from the current field values on each call; ColorBlock is a
        /// struct, so a copy handed out earlier does not pick up later edits to this asset.
        /// </summary>
        public ColorBlock ToColorBlock() => new ColorBlock
        {
            normalColor      = normalColor,
            highlightedColor = highlightedColor,
            pressedColor     = pressedColor,
            selectedColor    = selectedColor,
            disabledColor    = disabledColor,
            colorMultiplier  = colorMultiplier,
            fadeDuration     = fadeDuration
        };
    }
}
