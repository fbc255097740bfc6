/*
 * Holds serialized references to four audio managers. Its single method forwards a BGM data label
 * to the assigned BgmManager's PlayIfNotPlaying.
 */
using UnityEngine;

namespace CommonLib.Manager
{
    public class Sound : MonoBehaviour
    {
        [SerializeField] public BgmManager bgm;
        [SerializeField] public SeManager se;
        [SerializeField] public VoiceManager voice;
        [SerializeField] public AmbienceManager ambience;

        /// <summary>
        /// BGM が未再生の場合だけ再生する
        /// </summary>
        public void PlayBgmIfNotPlaying(string dataLabel)
        {
            // When no manager is assigned, the call only logs a warning.
            if (bgm == null)
            {
                Debug.LogWarning("[Sound] BgmManager が未設定です。");
                return;
            }

            bgm.PlayIfNotPlaying(dataLabel);
        }
    }
}
