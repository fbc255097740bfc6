/*
 * Plays sound effects through Utage's SoundManager, using the clip name as the key, from a default
 * clip, a clip passed in, or a serialized table looked up by index or key. Every play call ends in
 * PlayInternal, which drops requests while the AdvEngine is skipping, applies a cooldown, and
 * records the last clip so the Stop methods can address it. Without a SoundManager it falls back
 * to a one-shot sound at the world origin. Stops also go through SoundManager by clip name and
 * clear the remembered clip and entry.
 */
using UnityEngine;
using UnityEngine.Events;
using Utage;
using UtageExtensions;

using System;
using System.Collections.Generic;


namespace CommonLib.Manager
{
    /// <summary>
    /// SEを「物」で再生するマネージャ。
    /// UnityEventで各GameObjectから Play() を呼べる。
    /// 任意でテーブル化（キー/インデックス）も可能。
    /// </summary>
    [AddComponentMenu("UtageCustom/Audio/SeManager")]
    public class SeManager:MonoBehaviour
    {
        /// <summary>AdvEngine参照（任意）</summary>
        [SerializeField] protected AdvEngine engine;

        /// <summary>遅延初期化用のプロパティ。未設定なら現在オブジェクトから1回だけ探して保存。</summary>
        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        // =============================
        // Serialized
        // ============================

        [Header("Default SE")]
        [Tooltip("Play() で再生する既定のSE")]
        [SerializeField] private AudioClip defaultClip;

        [Tooltip("既定SEの再生モード")]
        [SerializeField] private SoundPlayMode defaultPlayMode;

        [Header("Debounce")]
        [Tooltip("多重再生抑止のクールダウン秒（unscaledTime）")]
        [Utage.Min(0f)]
        [SerializeField] private float cooldownSeconds = 0.0f;

        [Header("SE Table (任意)")]
        [Tooltip("キー名やインデックスで選択再生したい場合に使用")]
        [SerializeField] private List<SeEntry> table = new List<SeEntry>();

        [Header("Stop")]
        [Tooltip("停止時のフェード時間")]
        [Utage.Min(0f)]
        [SerializeField] private float stopFadeTime = 0.0f;

        [Header("Events")]
        [SerializeField] private UnityEvent onPlayed;
        /// <summary>
        /// _lastPlayedEntry is set only by table plays, while _lastPlayedClip is set by every sound
        /// actually requested and is what Stop uses.
        /// </summary>
        private SeEntry _lastPlayedEntry;
        private AudioClip _lastPlayedClip;


        // ランタイム
        private float _lastPlayTime = -999f;

        // ========================
        //  外部公開API（UnityEvent向け）
        // ===========================

        /// <summary>
        /// Utageでシナリオからこのメソッドを呼んでSE再生する場合の注意点
        /// 必ずInspectorから引数を設定して呼んでください、そうしないとコルーチンのスレッドから呼ばれるようで
        /// null値と認識されるようです。
        /// </summary>
        public void Play()
        {
            PlayInternal(defaultClip, defaultPlayMode);
        }

        /// <summary>任意クリップを指定して再生（Inspector配線時でも引数入力可）</summary>
        public void PlayWithClip(AudioClip clip)
        {
            PlayInternal(clip, defaultPlayMode);
        }

        /// <summary>任意クリップ＆再生モードを指定</summary>
        public void PlayWithClipAndMode(AudioClip clip, SoundPlayMode mode)
        {
            PlayInternal(clip, mode);
        }

        /// <summary>テーブル[index]で再生</summary>
        public void PlayByIndex(int index)
        {
            // Out-of-range indexes and null entries are ignored; the entry is recorded before
            // PlayInternal, so it stays set even when skip or the cooldown prevents playback.
            if (index < 0 || index >= table.Count) return;
            var e = table[index];
            if (e == null) return;
            _lastPlayedEntry = e;
            PlayInternal(e.clip, e.playMode);
        }

        /// <summary>keyで検索して再生（大文字小文字無視）</summary>
        public void PlayByKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return;
            // Both sides are trimmed and compared ignoring case, and a null key counts as empty;
            // Find returns the first match, so with duplicate keys the later entries are never
            // reached.
            var e = table.Find(x =>
                string.Equals(((x != null ? x.key : null) ?? "").Trim(), key.Trim(), StringComparison.OrdinalIgnoreCase));
            if (e == null) return;
            _lastPlayedEntry = e;
            PlayInternal(e.clip, e.playMode);
        }

        /// <summary>keyで指定したSEを停止する</summary>
        public void StopByKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;

            var e = table.Find(x =>
                string.Equals(((x != null ? x.key : null) ?? "").Trim(), key.Trim(), StringComparison.OrdinalIgnoreCase));

            if (e == null || e.clip == null)
                return;

            // Stops by the entry clip's name, the same key PlayInternal passed to PlaySe.
            StopClipInternal(e.clip);
        }

        /// <summary>Inspectorで指定した既定SEを停止する</summary>
        public void StopDefault()
        {
            if (defaultClip == null)
                return;

            StopClipInternal(defaultClip);
        }

        /// <summary>既定SE / 任意SE / テーブルSEの停止用の汎用Stop</summary>
        public void Stop()
        {
            if (_lastPlayedClip == null)
            {
                return;
            }

            StopClipInternal(_lastPlayedClip);
        }

        public void StopAll()
        {
            var sm = SoundManager.GetInstance();
            if (sm)
            {
                sm.StopSeAll(stopFadeTime);
            }

            // Both remembered fields are cleared even when no SoundManager exists.
            _lastPlayedClip = null;
            _lastPlayedEntry = null;
        }
        /// <summary>ランタイムから既定クリップを差し替えたいとき（任意）。</summary>
        public void SetDefaultClip(AudioClip clip, SoundPlayMode mode = default(SoundPlayMode))
        {
            defaultClip = clip;
            // mode falls back to the enum's default value, so leaving it out also replaces any
            // previously set play mode.
            defaultPlayMode = mode;
        }
        private void StopClipInternal(AudioClip clip)
        {
            if (clip == null)
                return;

            var sm = SoundManager.GetInstance();
            if (sm)
            {
                // Two different clips with the same name share this key.
                sm.StopSe(clip.name, stopFadeTime);
            }

            if (_lastPlayedClip == clip)
            {
                _lastPlayedClip = null;
            }

            if (_lastPlayedEntry != null && _lastPlayedEntry.clip == clip)
            {
                _lastPlayedEntry = null;
            }
        }

        // ========================
        //  内部処理
        // ========================
        
        #region 内部処理

        private void PlayInternal(AudioClip clip, SoundPlayMode mode)
        {
            if (clip == null) return;

            // While Utage is skipping, requests are dropped entirely: no sound, no cooldown update
            // and no onPlayed.
            if (Engine != null && Engine.Config != null && Engine.Config.IsSkip)
            {
                return;
            }

            // クールダウン（多重再生抑止）
            if (cooldownSeconds > 0f)
            {
                // Unscaled time keeps the cooldown running while paused. Example: with 0.2 s, a
                // second call 0.15 s after the last play returns early.
                float now = Time.unscaledTime;
                if (now - _lastPlayTime < cooldownSeconds) return;
            }

            // UTAGEの SoundManager を優先。未初期化なら従来の簡易再生へフォールバック。
            var sm = SoundManager.GetInstance();
            if (sm)
            {
                // isLoop=false. クリップ名をキーに。
                sm.PlaySe(clip, clip.name, mode, false);
            }
            else
            {
                // The fallback plays at the world origin, and the Stop methods, which only go
                // through SoundManager, do not address it.
                AudioSource.PlayClipAtPoint(clip, Vector3.zero);
            }
            _lastPlayedClip = clip;

            // The cooldown clock and onPlayed advance only after a sound has actually been
            // requested.
            _lastPlayTime = Time.unscaledTime;
            onPlayed?.Invoke();
        }

        #endregion

        // ========================
        //  データ構造（任意テーブル用）
        // ========================
        
        #region データ構造（任意テーブル用）

        [Serializable]
        public class SeEntry
        {
            /// <summary>例: "decide", "cancel"</summary>
            public string key;

            public AudioClip clip;

            public SoundPlayMode playMode;
        }

        #endregion
    }


}
