/*
 * Holds toggle appearance settings as an asset made from the editor's create menu: optional
 * sprites for on and off states, and background, text and icon colors for on, off, off-highlight
 * and disabled.
 */
using UnityEngine;

namespace CommonLib.Profile
{
    [CreateAssetMenu(fileName = "ToggleProfile", menuName = "UtageCustom/UI/Toggle Profile")]
    public class ToggleProfile : ScriptableObject
    {
        [Header("Sprite - ON")]
        public bool swapSprite = false;
        public Sprite onSprite;

        [Header("Sprite - OFF")]
        public Sprite offSprite;
        /// <summary>
        /// The off state has its own highlight and disabled sprites, while the on state has one
        /// sprite.
        /// </summary>
        public Sprite offHighlightSprite;
        public Sprite offDisabledSprite;

        [Header("Normal")]
        public Color onColor          = Color.white;
        public Color offColor         = new Color(1f, 1f, 1f, 0.5f); 
        public Color onTextColor      = Color.white;
        public Color offTextColor     = new Color(1f, 1f, 1f, 0.5f); 
        public Color onIconColor      = Color.white;
        public Color offIconColor     = new Color(1f, 1f, 1f, 0.5f); 

        [Header("Highlight")]
        public Color offHighlightColor      = Color.white;
        public Color offHighlightTextColor  = Color.white;
        public Color offHighlightIconColor  = Color.white;
        
        [Header("Disabled")]
        public Color disabledColor = new Color(1f, 1f, 1f, 0.3f);
        public Color disabledTextColor = new Color(1f, 1f, 1f, 0.5f); 
        public Color disabledIconColor = new Color(1f, 1f, 1f, 0.5f); 
    }
}
