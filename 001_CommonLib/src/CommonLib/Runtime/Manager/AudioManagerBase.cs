/*
 * Base for audio managers that own a set of AudioSources. Subclasses supply those sources and a
 * config category volume, and this class combines them with baseVolume into one final volume. When
 * applyVolumeRealtime is on, Update writes that volume to every managed source each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UtageExtensions;

namespace CommonLib.Manager
{
    /// <summary>
    /// オーディオ管理のベースクラス
    /// </summary>
    public abstract class AudioManagerBase : MonoBehaviour
    {
        /// <summary>
        /// Volume
        /// </summary>
        [Header("Volume")]
        [Range(0.0f, 1.0f)]
        [SerializeField] protected float baseVolume = 1.0f;

        /// <summary>
        /// 再生中の音量をConfig変更に追従させる（イベント駆動ではなく維持コスト低めの方式）
        /// </summary>
        [Header("Realtime Apply")]
        [Tooltip("Config変更時に再生中AudioSourceの音量へ毎フレーム反映する")]
        [SerializeField] private bool applyVolumeRealtime = true;

        /// <summary>
        /// Engine
        /// </summary>
        [Header("Engine")]
        [SerializeField] Utage.AdvEngine engine;
        /// <summary>
        /// Resolved through an extension method that receives the serialized engine field by
        /// reference.
        /// </summary>
        protected Utage.AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        protected abstract float GetCategoryVolumeFromConfig();
        protected abstract IEnumerable<AudioSource> EnumerateManagedSources();

        protected virtual void Update()
        {
            if (!applyVolumeRealtime) return;
            ApplyVolumeToAllActiveSources();
        }
        protected float GetFinalVolume()
        {
            float catVol = 1.0f;
            // The subclass's category volume is consulted only when an engine with a config is
            // available; otherwise it counts as 1.
            if (Engine != null && Engine.Config != null)
            {
                catVol = Mathf.Clamp01(GetCategoryVolumeFromConfig());
            }

            // Example: baseVolume 0.8 and a category volume of 0.5 give 0.4; the result is clamped
            // to 0..1.
            return Mathf.Clamp01(baseVolume * catVol);
        }

        /// <summary>
        /// 既存AudioSourceの音量を最新化
        /// </summary>
        protected void ApplyVolume(AudioSource source)
        {
            if (source == null) return;
            source.volume = GetFinalVolume();
        }

        /// <summary>
        /// 管理対象の全AudioSourceに最新音量を適用（主にAmbience/Bgmなど用）
        /// </summary>
        protected void ApplyVolumeToAllActiveSources()
        {
            foreach (var src in EnumerateManagedSources())
            {
                if (src == null) continue;
                src.volume = GetFinalVolume();
            }
        }
    }
}
