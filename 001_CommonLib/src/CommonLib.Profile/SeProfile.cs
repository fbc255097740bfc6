/*
 * Holds UI sound settings as an asset made from the editor's create menu: clips for click and
 * highlight, a Utage SoundPlayMode for click, highlight and toggle sounds, and switches for which
 * events should play a sound.
 */
using Utage;
using UnityEngine;

namespace CommonLib.Profile
{
    [CreateAssetMenuAttribute(fileName = "SeProfile", menuName = "UtageCustom/UI/Se Profile")]
    public class SeProfile : ScriptableObject
    {
        [Header("SE Clips")]
        public AudioClip clickSe;
        public AudioClip highlightSe;

        [Header("SE PlayMode")]
        public SoundPlayMode clickPlayMode;
        public SoundPlayMode highlightPlayMode;
        public SoundPlayMode togglePlayMode;

        [Header("Play Options")]
        public bool playSeOnPointerEnter        = true;
        public bool playSeOnSelect              = true;
        public bool playSeOnSubmit              = true;
        public bool playSeOnPointerClick        = true;
        public bool playSeOnToggleValueChanged  = true;

        [Header("PointerEnter")]
        public bool suppressPointerEnterSeIfAlreadySelected = true;

        [Header("Click")]
        [Tooltip("Toggle がすでに ON のとき、クリック/Submit で ClickSe を鳴らさない")]
        public bool suppressClickSeIfToggleIsOn = true;
    }
}
