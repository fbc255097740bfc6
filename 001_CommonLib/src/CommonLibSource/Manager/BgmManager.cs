/*
 * Plays and stops background music chosen by a sound-setting label through the engine's sound
 * manager. It tracks a logical playing state that turns true as soon as a request is accepted,
 * before the asset has loaded. Play checks the engine, the component's active state and the label,
 * records the label, then starts a coroutine that resolves the file path, loads the asset, waits
 * for it and hands it to the sound manager. currentLabel, isPlayingOrLoading and playCoroutine are
 * shared by Play, the coroutine and both Stop overloads, and a new Play or a Stop cancels any
 * pending load coroutine.
 */
using System.Collections;
using UnityEngine;
using Utage;
using UtageExtensions;

namespace CommonLib.Manager
{
    /// <summary>
    /// SoundSettingからラベル名を指定してBGMを再生するためのクラス。<br />
    /// 再生を要求したBGMは、読み込み中も含めて「鳴っている扱い」として管理する。
    /// </summary>
    public class BgmManager : MonoBehaviour
    {
        [SerializeField]
        protected AdvEngine engine;

        /// <summary>
        /// Every method below reads the engine through this property and logs and returns, or
        /// clears the flag, when it yields null.
        /// </summary>
        public AdvEngine Engine
        {
            get { return this.GetAdvEngineCacheFindIfMissing(ref engine); }
        }

        /// <summary>
        /// 再生中 or 読み込み中（意図的な扱い）かどうか。<br />
        /// 実際に鳴っているかはゲーム側制御に左右されるため、<br />
        /// ここでは「鳴っている扱い」かどうかを返す。
        /// </summary>
        public bool IsPlaying
        {
            // Stays true after the track ends or if the engine stops it some other way; only Stop,
            // or an engine or path failure inside the coroutine, resets it.
            get { return isPlayingOrLoading; }
        }

        /// <summary>
        /// 現在の論理BGMラベル
        /// </summary>
        public string CurrentLabel
        {
            get { return currentLabel; }
        }

        /// <summary>
        /// 鳴っていなければ（読み込み中も含めて未実行なら）再生する。
        /// 既に同じBGMを「鳴っている扱い」で持っていれば何もしない。
        /// </summary>
        public void PlayIfNotPlaying(string dataLabel)
        {
            if (string.IsNullOrEmpty(dataLabel))
            {
                return;
            }

            // Example: with "Title" requested, PlayIfNotPlaying("Title") returns here even while
            // still loading, while PlayIfNotPlaying("Battle") falls through to Play.
            if (isPlayingOrLoading && currentLabel == dataLabel)
            {
                return;
            }

            Play(dataLabel);
        }

        /// <summary>
        /// BGMを再生する。
        /// </summary>
        public void Play(string dataLabel)
        {
            AdvEngine engine = Engine;
            if (engine == null)
            {
                Debug.LogWarning("[BgmManager] AdvEngine が取得できません。再生できません。");
                return;
            }

            // The request is refused before any state is touched, so a rejected call leaves the
            // previous label and flag as they were.
            if (!gameObject.activeInHierarchy || !enabled)
            {
                Debug.LogWarning("[BgmManager] BgmManager が非アクティブのため再生できません: " + dataLabel);
                return;
            }

            AdvSoundSettingData data = engine.DataManager.SettingDataManager.SoundSetting.FindData(dataLabel);
            if (data == null)
            {
                Debug.LogWarning("[BgmManager] 指定のラベルが見つかりませんでした: " + dataLabel);
                return;
            }

            // State is set before the coroutine starts, so IsPlaying and CurrentLabel already
            // report the new track during loading.
            currentLabel = dataLabel;
            isPlayingOrLoading = true;

            // Cancelling the earlier coroutine keeps at most one load in flight, so a slower
            // earlier load cannot start its track after this one.
            if (playCoroutine != null)
            {
                StopCoroutine(playCoroutine);
                playCoroutine = null;
            }

            playCoroutine = StartCoroutine(CoPlayBgm(dataLabel, data));
        }

        /// <summary>
        /// 非同期で読み込んでBGM再生（完了まで待つ）
        /// </summary>
        private IEnumerator CoPlayBgm(string dataLabel, AdvSoundSettingData data)
        {
            AdvEngine advEngine = Engine;
            if (advEngine == null)
            {
                isPlayingOrLoading = false;
                yield break;
            }

            AdvSoundSetting soundSetting = advEngine.DataManager.SettingDataManager.SoundSetting;
            // The path is built from the setting's key and type; an empty result aborts and clears
            // the flag but leaves currentLabel set.
            string path = soundSetting.LabelToFilePath(data.Key, data.Type);
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogWarning("[BgmManager] BGMパスが取得できません: " + dataLabel);
                isPlayingOrLoading = false;
                yield break;
            }

            // The asset is registered with this component as its user, and Unuse below releases
            // that once the file is handed over or discarded.
            AssetFile file = AssetFileManager.Load(path, this);

            // Polls once per frame until loading finishes.
            while (!file.IsLoadEnd)
            {
                yield return null;
            }

            // 読み込み中に Stop() / 次のPlayで上書きされていたら終了
            if (currentLabel != dataLabel)
            {
                file.Unuse(this);
                yield break;
            }

            // After the file is handed to the sound manager, clearing playCoroutine marks that no
            // load is pending.
            advEngine.SoundManager.PlayBgm(file);
            file.Unuse(this);
            playCoroutine = null;
        }

        /// <summary>
        /// BGMを停止する
        /// </summary>
        public void Stop()
        {
            AdvEngine advEngine = Engine;
            if (advEngine == null)
            {
                Debug.LogWarning("[BgmManager] AdvEngine が取得できません。停止できません。");
                return;
            }

            // Clearing the label means a later PlayIfNotPlaying with the same label starts
            // playback again.
            currentLabel = null;
            isPlayingOrLoading = false;

            if (playCoroutine != null)
            {
                StopCoroutine(playCoroutine);
                playCoroutine = null;
            }

            advEngine.SoundManager.StopBgm();
        }

        /// <summary>
        /// 指定した時間でフェードアウトしながらBGMを停止する
        /// </summary>
        /// <param name="fadeTime">フェードアウトにかかる時間（秒）</param>
        public void Stop(float fadeTime)
        {
            AdvEngine advEngine = Engine;
            if (advEngine == null)
            {
                Debug.LogWarning("[BgmManager] AdvEngine が取得できません。停止できません。");
                return;
            }

            currentLabel = null;
            isPlayingOrLoading = false;

            if (playCoroutine != null)
            {
                StopCoroutine(playCoroutine);
                playCoroutine = null;
            }

            // fadeTime in seconds is forwarded unchanged; the logical state is already cleared, so
            // IsPlaying reads false while the fade is still audible.
            advEngine.SoundManager.StopBgm(fadeTime);
        }

        /// <summary>
        /// Handle of the pending load coroutine, or null when none is running.
        /// </summary>
        private Coroutine playCoroutine;
        private string currentLabel;
        private bool isPlayingOrLoading;
    }
}
