using System;
using System.Collections.Generic;
using UnityEngine;

namespace CommonLib.Manager
{
    /// <summary>
    /// ボイスをキーで再生するマネージャ。
    /// AudioSource は 1 つで、次の再生は前のボイスを止めてから鳴らす。音量は Config のボイス音量に追従する。
    /// </summary>
    [AddComponentMenu("UtageCustom/Audio/VoiceManager")]
    public class VoiceManager : AudioManagerBase
    {
        [Header("Voice Table")]
        [Tooltip("キー名で選択再生するボイス")]
        [SerializeField] private List<VoiceEntry> table = new List<VoiceEntry>();

        [Serializable]
        public class VoiceEntry
        {
            public string key;
            public AudioClip clip;
        }

        private AudioSource source;

        // =====================
        // overrides
        // =====================
        protected override float GetCategoryVolumeFromConfig()
        {
            // Without an engine or config, voices play at full category volume.
            if (Engine != null && Engine.Config != null)
            {
                return Engine.Config.VoiceVolume;
            }

            return 1.0f;
        }

        protected override IEnumerable<AudioSource> EnumerateManagedSources()
        {
            // Yields nothing until the first PlayByKey has found or added the source.
            if (source != null)
            {
                yield return source;
            }
        }

        // =====================
        // Public API
        // =====================

        /// <summary>keyで検索して再生（大文字小文字無視）</summary>
        public void PlayByKey(string key)
        {
            var entry = FindEntryByKey(key);
            if (entry == null || entry.clip == null) return;

            var src = EnsureSource();
            // Stopping first cuts off the previous voice, so only one voice sounds at a time.
            src.Stop();
            src.clip = entry.clip;
            src.loop = false;
            // Volume is set before Play so the new clip starts at the current config level.
            ApplyVolume(src);
            src.Play();
        }

        /// <summary>再生中のボイスを停止する</summary>
        public void Stop()
        {
            if (source != null)
            {
                source.Stop();
            }
        }

        /// <summary>keyのクリップ長（秒）。見つからなければ 0</summary>
        public float GetClipLengthByKey(string key)
        {
            var entry = FindEntryByKey(key);
            if (entry == null || entry.clip == null) return 0f;

            return entry.clip.length;
        }

        // =====================
        // Internal
        // =====================
        private VoiceEntry FindEntryByKey(string key)
        {
            // Both sides are trimmed before comparing. A whitespace-only key trims to empty and
            // matches the first null or blank-keyed entry. With duplicate keys the first entry
            // wins.
            if (string.IsNullOrEmpty(key)) return null;
            return table.Find(x =>
                string.Equals(((x != null ? x.key : null) ?? "").Trim(), key.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private AudioSource EnsureSource()
        {
            if (source == null)
            {
                // Reuses an AudioSource already on this object before adding one, so every call
                // shares a single source.
                source = GetComponent<AudioSource>();
                if (source == null)
                {
                    source = gameObject.AddComponent<AudioSource>();
                }
            }

            return source;
        }
    }
}
