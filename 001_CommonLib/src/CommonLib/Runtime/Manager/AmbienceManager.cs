/*
 * Plays ambience clips through a pool of Voice slots, each owning one AudioSource, and fades them
 * in and out with coroutines driven by unscaled time. Every Play entry point ends in PlayInternal,
 * which debounces the request, picks a slot through ResolveVoiceForPlay and starts CoPlayVoice.
 * Stop paths go through StopVoice into CoStopVoice. Each Voice tracks its running coroutine in
 * fadeCoroutine, and both PlayInternal and StopVoice stop the old coroutine before they start a
 * new one. Volume comes from the base class, which combines baseVolume with the config's ambience
 * volume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CommonLib.Manager
{
    /// <summary>
    /// アンビエント（効果音・環境音）再生を一元管理するクラス
    /// </summary>
    [AddComponentMenu("UtageCustom/Audio/AmbienceManager")]
    public class AmbienceManager : AudioManagerBase
    {
        /// <summary>
        /// 既定Ambience
        /// </summary>
        [Header("Default Ambience")]
        [Tooltip("Play() で再生する既定のAmbience")]
        [SerializeField] private AudioClip defaultClip;

        [Tooltip("既定Ambienceのループ")]
        [SerializeField] private bool defaultLoop = true;

        /// <summary>
        /// Seconds to ramp from silence to the final volume; zero starts the clip at full volume
        /// immediately.
        /// </summary>
        [Tooltip("既定Ambienceのフェードイン秒")]
        [Utage.MinAttribute(0)]
        [SerializeField] private float defaultFadeInTime = 0.0f;

        /// <summary>
        /// Used by Stop(), and by StopByKey when the key has no table entry; SetDefaultClip clamps
        /// it to zero or more.
        /// </summary>
        [Tooltip("既定Ambienceのフェードアウト秒")]
        [Utage.MinAttribute(0)]
        [SerializeField] private float defaultFadeOutTime = 0.2f;

        /// <summary>
        /// 多重再生抑止
        /// </summary>
        [Header("Debounce")]
        [Tooltip("多重再生抑止のクールダウン秒（unscaledTime）")]
        [Utage.MinAttribute(0)]
        [SerializeField] private float cooldownSeconds = 0.0f;

        /// <summary>
        /// Ambience エントリ
        /// </summary>
        [Header("Ambience Table (任意)")]
        [Tooltip("キー名やインデックスで選択再生したい場合に使用")]
        [SerializeField] private List<AmbienceEntry> table = new List<AmbienceEntry>();

        /// <summary>
        /// Table row chosen by PlayByIndex, or by PlayByKey using a trimmed, case-sensitive key
        /// match; the row's loop and fade values replace the defaults.
        /// </summary>
        [Serializable]
        public class AmbienceEntry
        {
            /// <summary>
            /// Compared after trimming on both sides and case-sensitively, so " Rain" and "Rain"
            /// match but "rain" does not.
            /// </summary>
            public string key;
            public AudioClip clip;

            [Header("Fade")]
            [Utage.MinAttribute(0)]
            public float fadeInTime = 0.0f;

            [Header("Playback")]
            public bool loop = true;
            /// <summary>
            /// Used when this key is stopped through StopByKey, and also as the fade-out for
            /// whatever the chosen voice was playing before this clip replaces it.
            /// </summary>
            [Utage.MinAttribute(0)]
            public float fadeOutTime = 0.2f;
        }

        /// <summary>
        /// Voice Pool
        /// </summary>
        [Header("Voice Pool")]
        [Tooltip("同時再生できる最大バッファ数")]
        [Utage.MinAttribute(1)]
        [SerializeField] private int maxVoices = 4;

        /// <summary>
        /// Awake clamps this to 0..maxVoices; ResolveVoiceForPlay creates further voices on demand,
        /// up to maxVoices.
        /// </summary>
        [Tooltip("初期生成するバッファ数")]
        [Utage.MinAttribute(0)]
        [SerializeField] private int initialVoices = 1;

        /// <summary>
        /// When false and every slot is busy with other clips, the play request is dropped.
        /// </summary>
        [Tooltip("空きがないとき、最も古い再生中バッファを自動で奪って再利用する")]
        [SerializeField] private bool stealOldestWhenFull = true;

        /// <summary>
        /// AudioSourceの生成設定（推奨）
        /// 子オブジェクトを作って AudioSource を分離（操作感が良い）
        /// </summary>
        [Header("AudioSource Create")]
        [Tooltip("子Objectとして AudioSource を生成する")]
        [SerializeField] private bool createChildAudioSources = true;

        /// <summary>
        /// Children are named prefix_index, for example _AmbienceVoice_0, and a child that already
        /// has that name is reused instead of duplicated.
        /// </summary>
        [Tooltip("生成する子Object名の接頭辞")]
        [SerializeField] private string childNamePrefix = "_AmbienceVoice";

        /// <summary>
        /// AudioSourceの生成前に適用できる設定
        /// </summary>
        [Header("AudioSource Settings")]
        [Tooltip("3Dではなく2Dとして再生")]
        [Range(0.0f, 1.0f)]
        [SerializeField] private float spatialBlend = 0.0f; // 0=2D

        [Tooltip("優先度（小さいほど優先）")]
        [Range(0, 256)]
        [SerializeField] private int priority = 128;

        // ===== イベント =====
        /// <summary>
        /// イベント
        /// </summary>
        [Header("Events")]
        [SerializeField] private UnityEvent onPlayed;
        [SerializeField] private UnityEvent onStopped;

        /// <summary>
        /// Slots in creation order; each Voice's index equals its position here and the suffix of
        /// its child name. Slots are only ever added, never removed.
        /// </summary>
        private readonly List<Voice> _voices = new List<Voice>();

        /// <summary>
        /// Last clip and key accepted by PlayInternal. Only StopAllInternal clears them, so
        /// StopByKey or a natural end can leave them naming a clip that no longer plays.
        /// </summary>
        private AudioClip _currentClip;
        private string _currentKey;

        /// <summary>
        /// Unscaled time of the last accepted play; it starts far in the past so the first call is
        /// never debounced.
        /// </summary>
        float _lastPlayTime = -999f;

        // =====================
        // Public API
        // =====================

        /// <summary>
        /// 現在のAmbienceが再生中かどうか
        /// </summary>
        public bool IsPlaying
        {
            // Reads each Voice's own isPlaying flag rather than AudioSource.isPlaying, so a voice
            // that is still fading out counts as playing until CoStopVoice finishes.
            get
            {
                for (int i = 0; i < _voices.Count; i++)
                {
                    if (_voices[i] != null && _voices[i].isPlaying)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// 現在のAmbienceのキー
        /// </summary>
        public string CurrentKey => _currentKey;

        /// <summary>
        /// 現在のAmbienceのクリップ
        /// </summary>
        public AudioClip CurrentClip => _currentClip;

        // =====================
        // overrides
        // =====================
        /// <summary>
        /// Configからカテゴリ音量を取得
        /// </summary>
        protected override float GetCategoryVolumeFromConfig()
        {
            // Configが無い環境でも動くようにフォールバック
            if (Engine != null && Engine.Config != null)
            {
                // Reached only when Engine and Config exist; without them the category volume
                // falls back to 1.
                return Engine.Config.AmbienceVolume;
            }

            return 1.0f;
        }

        /// <summary>
        /// 管理対象のAudioSourceを列挙
        /// </summary>
        protected override IEnumerable<AudioSource> EnumerateManagedSources()
        {
            // Skips empty slots and slots whose AudioSource is gone, so the base class applies
            // volume only to live sources.
            for (int i = 0; i < _voices.Count; i++)
            {
                if (_voices[i] != null && _voices[i].source != null)
                {
                    yield return _voices[i].source;
                }
            }
        }

        // =====================
        // Unity Lifecycle
        // =====================
        void Awake()
        {
            // Example: initialVoices 6 with maxVoices 4 becomes 4; a negative value becomes 0.
            initialVoices = Mathf.Clamp(initialVoices, 0, maxVoices);

            // Voice pool 初期生成
            for (int i = 0; i < initialVoices; i++)
            {
                CreateVoice();
            }
        }

        void OnDestroy()
        {
            // Cancels any running fade or natural-end wait so that none keeps driving its
            // AudioSource after this component is destroyed.
            for (int i = 0; i < _voices.Count; i++)
            {
                if (_voices[i] != null && _voices[i].fadeCoroutine != null)
                {
                    StopCoroutine(_voices[i].fadeCoroutine);
                    _voices[i].fadeCoroutine = null;
                }
            }
        }

        // =====================
        // Play API
        // =====================

        /// <summary>
        /// 既定Ambienceを再生
        /// </summary>
        public void Play()
        {
            // If defaultClip is null this does nothing, because PlayInternal rejects null clips.
            PlayInternal(defaultClip, null, defaultLoop, defaultFadeInTime, defaultFadeOutTime);
        }

        /// <summary>
        /// 任意クリップを再生（既定の loop / fade は default を使用）
        /// </summary>
        public void PlayWithClip(AudioClip clip)
        {
            PlayInternal(clip, null, defaultLoop, defaultFadeInTime, defaultFadeOutTime);
        }

        /// <summary>
        /// 任意クリップを再生（明示指定）
        /// </summary>
        public void PlayWithClipAndParams(AudioClip clip, bool loop, float fadeInTime = 0.0f, float fadeOutTime = 0.2f)
        {
            // PlayInternal clamps the fade values to zero or more. The key is null, so StopByKey
            // and IsPlayingKey will not match this voice.
            PlayInternal(clip, null, loop, fadeInTime, fadeOutTime);
        }

        /// <summary>
        /// table のインデックスを指定して再生
        /// </summary>
        public void PlayByIndex(int index)
        {
            // Out-of-range indexes and null rows are ignored silently; a row with no clip is
            // ignored later by PlayInternal.
            if (index < 0 || index >= table.Count) return;
            var entry = table[index];
            if (entry == null) return;

            PlayInternal(entry.clip, entry.key, entry.loop, entry.fadeInTime, entry.fadeOutTime);
        }

        /// <summary>
        /// キー指定 + table から再生
        /// </summary>
        public void PlayByKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return;

            // The voice stores the entry's own key, not the caller's string, so any surrounding
            // spaces come from the table.
            var entry = FindEntryByKey(key);
            if (entry == null) return;

            PlayInternal(entry.clip, entry.key, entry.loop, entry.fadeInTime, entry.fadeOutTime);
        }

        /// <summary>
        /// 既定Ambience設定を差し替える
        /// </summary>
        public void SetDefaultClip(AudioClip clip, bool loop = true, float fadeInTime = 0.0f, float fadeOutTime = 0.2f)
        {
            // Takes effect on the next Play(); a clip that is already playing is not touched.
            defaultClip = clip;
            defaultLoop = loop;
            defaultFadeInTime = Mathf.Max(0.0f, fadeInTime);
            defaultFadeOutTime = Mathf.Max(0.0f, fadeOutTime);
        }

        // =====================
        // Stop API
        // =====================

        /// <summary>
        /// 停止（既定フェードアウト秒）
        /// </summary>
        public void Stop()
        {
            StopAllInternal(defaultFadeOutTime);
        }

        /// <summary>
        /// 停止（フェードアウト秒指定）
        /// </summary>
        public void Stop(float fadeOutTime)
        {
            // Negative values are clamped to zero, so a negative fade stops the voice immediately.
            StopAllInternal(Mathf.Max(0.0f, fadeOutTime));
        }

        /// <summary>
        /// キー指定で停止
        /// </summary>
        public void StopByKey(string key)
        {
            // Fires no onStopped event and leaves CurrentKey and CurrentClip unchanged; only
            // StopAllInternal does those.
            if (string.IsNullOrEmpty(key)) return;
            var normalized = key.Trim();

            for (int i = 0; i < _voices.Count; i++)
            {
                var v = _voices[i];
                if (v == null || !v.isPlaying) continue;

                // Every matching voice is stopped, not just the first one found.
                if (string.Equals((v.key ?? "").Trim(), normalized, StringComparison.Ordinal))
                {
                    // The fade comes from the table entry for this key when one exists, otherwise
                    // from defaultFadeOutTime.
                    float fade = defaultFadeOutTime;
                    var entry = FindEntryByKey(normalized);
                    if (entry != null) fade = entry.fadeOutTime;

                    StopVoice(v, Mathf.Max(0.0f, fade));
                }
            }
        }

        // =====================
        // Query
        // =====================
        /// <summary>
        /// キー指定でAmbienceが再生中かどうか
        /// </summary>
        public bool IsPlayingKey(string key)
        {
            // Uses the same trimmed, case-sensitive match as StopByKey and ResolveVoiceForPlay.
            if (string.IsNullOrEmpty(key)) return false;
            var normalized = key.Trim();

            for (int i = 0; i < _voices.Count; i++)
            {
                var v = _voices[i];
                if (v == null || !v.isPlaying) continue;

                if (string.Equals((v.key ?? "").Trim(), normalized, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// クリップ指定でAmbienceが再生中かどうか
        /// </summary>
        public bool IsPlayingClip(AudioClip clip)
        {
            if (clip == null) return false;
            for (int i = 0; i < _voices.Count; i++)
            {
                var v = _voices[i];
                // Matches the same AudioClip object, so it reports only clips started through this
                // manager whose voice is still flagged as playing.
                if (v != null && v.isPlaying && v.clip == clip)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 再生中の Ambience 数を取得
        /// </summary>
        public int GetPlayingVoiceCount()
        {
            // Counts flagged voices, including voices in the middle of a fade-out.
            int n = 0;
            for (int i = 0; i < _voices.Count; i++)
            {
                if (_voices[i] != null && _voices[i].isPlaying) n++;
            }
            return n;
        }

        // =====================
        // Internal
        // =====================

        AmbienceEntry FindEntryByKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            var normalized = key.Trim();
            // List.Find returns the first match, so duplicate keys in the table resolve to the
            // earliest row; null rows compare as an empty key.
            return table.Find(x =>
            {
                var k = x != null ? x.key : null;
                if (k == null) k = "";          // null を空文字に
                k = k.Trim();            // 比較用に正規化
                return string.Equals(k, normalized, StringComparison.Ordinal);
            });
        }

        void PlayInternal(AudioClip clip, string key, bool loop, float fadeInTime, float fadeOutTime)
        {
            // Null clips are rejected before the debounce check, so they do not restart the
            // cooldown.
            if (clip == null) return;

            // Debounce: 多重再生（イベント多重発火）抑止
            if (cooldownSeconds > 0f && (Time.unscaledTime - _lastPlayTime) < cooldownSeconds)
            {
                // Example: cooldownSeconds 0.5, last accepted play at 10.0, call at 10.3: 0.3 <
                // 0.5, so the call is dropped; a call at 10.6 passes. The cooldown is shared by
                // all keys and clips.
                return;
            }

            fadeInTime = Mathf.Max(0.0f, fadeInTime);
            fadeOutTime = Mathf.Max(0.0f, fadeOutTime);

            // Null when every slot is busy, the pool is at maxVoices and stealing is off, or when
            // no slot is flagged as playing.
            Voice voice = ResolveVoiceForPlay(clip, key);
            if (voice == null) return;

            // フェード中の同一slotならコルーチン停止して上書き
            if (voice.fadeCoroutine != null)
            {
                // Stopping the old coroutine first keeps one coroutine writing this voice's volume
                // and state. Otherwise a pending fade-out or stop would run alongside the new
                // play.
                StopCoroutine(voice.fadeCoroutine);
                voice.fadeCoroutine = null;
            }

            // The coroutine itself decides whether to restart the clip or only refresh the voice's
            // settings.
            voice.fadeCoroutine = StartCoroutine(CoPlayVoice(voice, clip, key, loop, fadeInTime, fadeOutTime));

            _currentClip = clip;
            _currentKey = key;

            // Set only after a voice was found, so dropped requests do not extend the cooldown.
            _lastPlayTime = Time.unscaledTime;
            onPlayed?.Invoke();
        }

        /// <summary>
        /// Search order: a playing voice with the same trimmed key, then a playing voice with the
        /// same clip, then an idle voice, then a new voice while under maxVoices, then the playing
        /// voice that started earliest. Example: maxVoices 2, both slots playing A and B, request
        /// C. Steps 1 to 4 fail, so the slot with the smaller startedAtUnscaledTime is taken, and
        /// CoPlayVoice fades it out before switching to C.
        /// </summary>
        Voice ResolveVoiceForPlay(AudioClip clip, string key)
        {
            // 1) 同一キー再生中なら、そのVoiceを優先（キー連打安全）
            if (!string.IsNullOrEmpty(key))
            {
                var normalized = key.Trim();
                for (int i = 0; i < _voices.Count; i++)
                {
                    var v = _voices[i];
                    if (v == null || !v.isPlaying) continue;
                    if (string.Equals((v.key ?? "").Trim(), normalized, StringComparison.Ordinal))
                        return v;
                }
            }

            // 2) 同一クリップ再生中なら、そのVoiceを優先（クリップ指定も連打有効）
            for (int i = 0; i < _voices.Count; i++)
            {
                var v = _voices[i];
                if (v == null || !v.isPlaying) continue;
                if (v.clip == clip)
                    return v;
            }

            // 3) 空きVoice
            for (int i = 0; i < _voices.Count; i++)
            {
                var v = _voices[i];
                if (v == null) continue;
                // Both the flag and the AudioSource must be idle, so a slot whose source is still
                // sounding is never handed out as free.
                if (!v.isPlaying && (v.source == null || !v.source.isPlaying))
                    return v;
            }

            // 4) 新規生成（上限未満なら）
            if (_voices.Count < maxVoices)
            {
                return CreateVoice();
            }

            // 5) 奪う（最も古い再生開始のVoice）
            if (stealOldestWhenFull)
            {
                Voice oldest = null;
                for (int i = 0; i < _voices.Count; i++)
                {
                    var v = _voices[i];
                    if (v == null || !v.isPlaying) continue;

                    if (oldest == null || v.startedAtUnscaledTime < oldest.startedAtUnscaledTime)
                        oldest = v;
                }
                // Null if no slot is flagged as playing, for example when the flags are false but
                // every source is still sounding.
                return oldest;
            }

            return null; // めったに来ない
        }

        Voice CreateVoice()
        {
            // The index is read before Add, so it equals the new voice's position in _voices.
            int voiceIndex = _voices.Count;

            AudioSource src;
            if (createChildAudioSources)
            {
                string objName = $"{childNamePrefix}_{voiceIndex}";
                // Reuses a child that already has this name, and adds an AudioSource only if that
                // child lacks one.
                var child = transform.Find(objName);
                GameObject go;
                if (child != null)
                {
                    go = child.gameObject;
                }
                else
                {
                    go = new GameObject(objName);
                    go.transform.SetParent(transform, false);
                }

                src = go.GetComponent<AudioSource>();
                if (src == null) src = go.AddComponent<AudioSource>();
            }
            else
            {
                // Without child objects, each new voice adds another AudioSource to this
                // GameObject.
                src = gameObject.AddComponent<AudioSource>();
            }

            // Ambience 用の基本設定（必要なら調整してください）
            src.playOnAwake = false;
            src.spatialBlend = spatialBlend;
            // CoPlayVoice replaces this with the requested loop value on every play that switches
            // clips.
            src.loop = true;               // clip単位では差し替えるので基本はtrue固定
            src.priority = priority;       // 小さいほど優先

            ApplyVolume(src);

            var voice = new Voice
            {
                index = voiceIndex,
                source = src,
                fadeCoroutine = null,

                clip = null,
                key = null,
                isPlaying = false,

                loop = true,
                fadeOutTime = defaultFadeOutTime,
                startedAtUnscaledTime = -999f,
                lastUsedAtUnscaledTime = -999f,
            };

            _voices.Add(voice);
            return voice;
        }

        /// <summary>
        /// Stops every flagged voice with the same fade, then always clears CurrentClip and
        /// CurrentKey; onStopped fires only if at least one voice was playing.
        /// </summary>
        void StopAllInternal(float fadeOutTime)
        {
            bool anyStopped = false;

            for (int i = 0; i < _voices.Count; i++)
            {
                Voice v = _voices[i];
                if (v == null) continue;
                if (!v.isPlaying) continue;

                StopVoice(v, fadeOutTime);
                anyStopped = true;
            }

            _currentClip = null;
            _currentKey = null;

            if (anyStopped)
            {
                onStopped?.Invoke();
            }
        }

        /// <summary>
        /// Voiceを停止
        /// </summary>
        void StopVoice(Voice voice, float fadeOutTime)
        {
            // A voice whose AudioSource is gone is left as it is, with its flags unchanged.
            if (voice == null || voice.source == null) return;

            // フェード中ならコルーチン停止
            if (voice.fadeCoroutine != null)
            {
                StopCoroutine(voice.fadeCoroutine);
                voice.fadeCoroutine = null;
            }

            // The fade is clamped again here because both StopByKey and StopAllInternal route
            // through this method.
            voice.fadeCoroutine = StartCoroutine(CoStopVoice(voice, Mathf.Max(0.0f, fadeOutTime)));
        }

        // =====================
        // Coroutines
        // =====================

        /// <summary>
        /// Voiceを再生
        /// </summary>
        IEnumerator CoPlayVoice(Voice voice, AudioClip newClip, string newKey, bool newLoop, float fadeInTime, float fadeOutTime)
        {
            // This early exit changes no voice state.
            if (voice == null || voice.source == null || newClip == null) yield break;

            var src = voice.source;
            // The target is read once at the start, so config changes during the fade are not
            // picked up by this coroutine.
            float targetVolume = GetFinalVolume();

            // ★同一voice & 同一クリップが再生中なら → 再スタートしない
            bool alreadyPlayingThis =
                voice.isPlaying &&
                src.isPlaying &&
                voice.clip == newClip;

            // The same voice is already playing the same clip, so the clip is not restarted; only
            // its settings and volume are refreshed. This happens when ResolveVoiceForPlay matched
            // by key or by clip.
            if (alreadyPlayingThis)
            {
                // ループ設定などメタだけ更新（必要なら）
                voice.key = newKey ?? voice.key; // keyは呼び出し側が解決済みなので更新OK
                voice.loop = newLoop;
                voice.fadeOutTime = fadeOutTime;
                voice.lastUsedAtUnscaledTime = Time.unscaledTime;

                // 音量を最新に（Config追従）
                ApplyVolume(src);

                // PlayInternal stopped the earlier coroutine that was waiting for this non-looping
                // clip to end, so the wait is restarted here to free the slot when playback ends.
                if (!src.loop)
                    yield return CoWaitForNaturalEnd(voice, src);

                voice.fadeCoroutine = null;
                yield break;
            }

            // ★別クリップ（または未再生）なら、まずフェードアウトして終了してから切替
            float startVol;
            // Fades only when the source is actually sounding, for example a stolen voice, or a
            // voice matched by key that now gets a different clip.
            if (src.isPlaying && src.clip != null)
            {
                startVol = src.volume;
                if (fadeOutTime > 0.0f)
                {
                    float t = 0.0f;
                    // Example: fadeOutTime 0.2 at 0.05 s per frame gives 75%, 50%, 25% and 0% of
                    // startVol over four frames. Lerp clamps its t, so an overshoot on the last
                    // frame still lands at 0.
                    while (t < fadeOutTime)
                    {
                        if (src == null) yield break;

                        t += Time.unscaledDeltaTime;
                        src.volume = Mathf.Lerp(startVol, 0.0f, t / fadeOutTime);
                        yield return null;
                    }
                }
                if (src != null)
                {
                    src.Stop();
                    src.volume = 0.0f;
                }
            }

            // clip差し替え
            src.clip = newClip;
            src.loop = newLoop;                 // 基本true
            // With a fade-in the clip starts silent; without one it starts at the target volume.
            src.volume = (fadeInTime > 0.0f) ? 0.0f : targetVolume;

            src.Play();

            // 状態更新
            voice.clip = newClip;
            voice.key = newKey;
            voice.isPlaying = true;
            voice.loop = newLoop;
            voice.fadeOutTime = fadeOutTime;
            // ResolveVoiceForPlay compares this value to pick the oldest voice when it has to
            // steal one.
            voice.startedAtUnscaledTime = Time.unscaledTime;
            voice.lastUsedAtUnscaledTime = Time.unscaledTime;

            // フェードイン
            if (fadeInTime > 0.0f)
            {
                float elapsed = 0f;
                while (elapsed < fadeInTime)
                {
                    if (src == null) yield break;

                    elapsed += Time.unscaledDeltaTime;
                    // Example: targetVolume 0.8, fadeInTime 1.0 and elapsed 0.25 give 0.2.
                    src.volume = Mathf.Lerp(0.0f, targetVolume, elapsed / fadeInTime);
                    yield return null;
                }
            }

            if (src != null)
                src.volume = targetVolume;

            // A looping clip keeps the voice flagged as playing until a Stop; a non-looping clip
            // frees the voice when playback ends.
            if (src != null && !src.loop)
                yield return CoWaitForNaturalEnd(voice, src);

            // Cleared only at the end, so while this waits for a natural end the voice still holds
            // a coroutine that the next play or stop will cancel.
            voice.fadeCoroutine = null;
        }

        /// <summary>
        /// Voiceを停止
        /// </summary>
        IEnumerator CoStopVoice(Voice voice, float fadeOutTime)
        {
            if (voice == null || voice.source == null) yield break;

            var src = voice.source;
            // A source that has already gone quiet is released at once, without fading or
            // resetting its volume.
            if (!src.isPlaying)
            {
                voice.clip = null;
                voice.key = null;
                voice.isPlaying = false;
                voice.fadeCoroutine = null;
                yield break;
            }

            float startVol = src.volume;

            if (fadeOutTime > 0.0f)
            {
                float t = 0.0f;
                while (t < fadeOutTime)
                {
                    if (src == null) yield break;

                    t += Time.unscaledDeltaTime;
                    src.volume = Mathf.Lerp(startVol, 0.0f, t / fadeOutTime);
                    yield return null;
                }
            }

            if (src != null)
            {
                src.Stop();
                src.clip = null;
                ApplyVolume(src); // 念のため最終値に戻す（次回再生のため）
            }

            voice.clip = null;
            voice.key = null;
            voice.isPlaying = false;
            voice.fadeCoroutine = null;

            voice.lastUsedAtUnscaledTime = Time.unscaledTime;
        }

        /// <summary>
        /// 非ループ再生の自然終了を待ち、Voiceを空きに戻す
        /// </summary>
        private IEnumerator CoWaitForNaturalEnd(Voice voice, AudioSource src)
        {
            while (src != null && src.isPlaying) yield return null;

            // fadeCoroutine is left set here; CoPlayVoice clears it after this wait returns.
            voice.clip = null;
            voice.key = null;
            voice.isPlaying = false;
            voice.lastUsedAtUnscaledTime = Time.unscaledTime;
        }

        /// <summary>
        /// Per-slot state. isPlaying is this manager's own flag and stays true through a fade-out,
        /// while source.isPlaying is Unity's playback state.
        /// </summary>
        [Serializable]
        class Voice
        {
            public int index;
            public AudioSource source;
            public Coroutine fadeCoroutine;

            // current
            public AudioClip clip;
            public string key;
            public bool isPlaying;

            // fade params (フェードインターバルに使用しているため、再度Playされて新しく設定されるため運用時は使用しない暫定参考値扱い)
            public bool loop;
            public float fadeOutTime;

            // times
            public float startedAtUnscaledTime;
            public float lastUsedAtUnscaledTime;
        }
    }
}
