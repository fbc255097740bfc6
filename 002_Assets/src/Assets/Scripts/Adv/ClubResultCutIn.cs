/*
 * Plays a timed cut-in: a black layer fades in, then a looping sparkle animation and an after
 * image chosen by heroine and count fade in, hold and fade out, and finally the black layer fades
 * away. Play activates the object and restarts CoPlay, which runs its fades through FadeGroup on
 * unscaled time. Two callbacks let the caller act at fixed moments: onDimmed once the screen is
 * fully black, and onComplete once the content has faded out. With the default timings, onDimmed
 * fires after 0.5 s, onComplete after about 4.1 s, and the object deactivates itself about 0.5 s
 * later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// クラブ結果からアフターへ入る前に、黒背景の上に背景キラキラとアフター画像を重ねて表示する
    /// カットイン演出。
    /// <para>
    /// プレハブ例（ClubResultCutIn）:
    /// - 黒1枚（全画面、DimGroup の CanvasGroup・下層）
    /// - CutInContent（CanvasGroup）: 背景エフェクト Image + アフター Image（中央）
    /// 初期状態は DimGroup.alpha=0, CutInContent.alpha=0, 本体非アクティブ。<br/>
    /// raycast: 黒=DimGroupにあたりブロック（interactable=false）/ 背景・アフター Image は透過。
    /// </para>
    /// </summary>
    public class ClubResultCutIn : MonoBehaviour
    {
        [Tooltip("ヒロインA: index0=1回目 … index5=6回目")]
        [SerializeField] private Sprite[] afterA = new Sprite[6];
        [Tooltip("ヒロインB: index0=1回目 … index5=6回目")]
        [SerializeField] private Sprite[] afterB = new Sprite[6];
        [Tooltip("ヒロインC: index0=1回目 … index5=6回目")]
        [SerializeField] private Sprite[] afterC = new Sprite[6];

        [Header("Layers")]
        [Tooltip("全画面の黒(暗転)レイヤーの CanvasGroup。")]
        [SerializeField] private CanvasGroup dimGroup;
        [Tooltip("カットイン内容(背景キラキラ＋アフター画像)をまとめた CanvasGroup。")]
        [SerializeField] private CanvasGroup contentGroup;

        [Header("Background Effect (Kirakira)")]
        [Tooltip("背景 Image に付けた連番アニメーター。frames に Effect_00〜29 を割当。")]
        [SerializeField] private UIImageSpriteSheetAnimator effectAnimator;

        [Header("After Image")]
        [SerializeField] private Image afterImage;

        [Header("Timing")]
        [Tooltip("暗転(黒フェードイン/アウト)にかける秒数。")]
        [SerializeField] private float dimFadeSeconds = 0.5f;
        [Tooltip("カットイン内容のフェードイン/アウト秒数。")]
        [SerializeField] private float contentFadeSeconds = 0.3f;
        [Tooltip("カットイン内容を表示しておく秒数。")]
        [SerializeField] private float displaySeconds = 3f;

        [Header("Sound (任意)")]
        [SerializeField] private CommonLib.Manager.Sound sound;
        [Tooltip("カットイン内容の表示開始時に鳴らす SE キー。空なら無音。")]
        [SerializeField] private string seKey = "";

        /// <summary>
        /// Tracks the running sequence so Play can restart it and CoPlay can tell whether a
        /// callback started a new one.
        /// </summary>
        private Coroutine playCoroutine;

        public void Play(HeroineParam.Heroine heroine, int afterNo, System.Action onDimmed, System.Action onComplete)
        {
            // Activated first because Unity cannot start a coroutine on an inactive object.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            // A second Play cancels the running sequence, so that run's pending callbacks are
            // never invoked.
            if (playCoroutine != null)
            {
                StopCoroutine(playCoroutine);
                playCoroutine = null;
            }

            playCoroutine = StartCoroutine(CoPlay(heroine, afterNo, onDimmed, onComplete));
        }

        private IEnumerator CoPlay(HeroineParam.Heroine heroine, int afterNo, System.Action onDimmed, System.Action onComplete)
        {
            // 1. 表示素材を確定する
            Sprite afterSprite = SelectAfterSprite(heroine, afterNo);
            if (afterImage != null)
            {
                afterImage.sprite = afterSprite;
                afterImage.enabled = afterSprite != null;
            }

            // 2. 初期状態（完全に消した状態）に戻す
            if (dimGroup != null)
            {
                dimGroup.alpha = 0f;
                // The black layer blocks raycasts for the whole sequence, even at alpha 0, so
                // input behind the cut-in is stopped from the start; the content group never
                // blocks.
                dimGroup.blocksRaycasts = true;
                dimGroup.interactable = false;
            }
            if (contentGroup != null)
            {
                contentGroup.alpha = 0f;
                contentGroup.blocksRaycasts = false;
                contentGroup.interactable = false;
            }

            if (effectAnimator != null)
            {
                effectAnimator.Stop(playCompleteHold: false);
            }

            // 3. 黒(DimGroup)を全画面フェードイン
            yield return FadeGroup(dimGroup, 0f, 1f, dimFadeSeconds);

            onDimmed?.Invoke();

            // 4. 内容を出す直前にエフェクトだけ開始（黒フェード中は再生しない）
            if (effectAnimator != null)
            {
                effectAnimator.Play(reset: true);
            }
            if (sound != null && sound.se != null && !string.IsNullOrEmpty(seKey))
            {
                sound.se.PlayByKey(seKey);
            }

            yield return FadeGroup(contentGroup, 0f, 1f, contentFadeSeconds);

            // 7. 少し表示し続ける（アニメはループ中）
            var t = 0f;
            // The hold uses unscaled time, so it lasts displaySeconds even when the time scale is
            // zero.
            while (t < displaySeconds)
            {
                t += Time.unscaledDeltaTime;
                yield return null;
            }

            // 8. 内容をフェードアウト後、エフェクト停止
            yield return FadeGroup(contentGroup, 1f, 0f, contentFadeSeconds);
            if (effectAnimator != null)
            {
                effectAnimator.Stop(playCompleteHold: false);
            }

            // Captured before onComplete because the callback may call Play again; if it does, the
            // new run owns the object and this run exits without fading the black layer or
            // deactivating.
            var current = playCoroutine;
            onComplete?.Invoke();
            if (playCoroutine != current)
            {
                yield break;
            }

            // 9. 黒を消し終えたら本体非表示
            yield return FadeGroup(dimGroup, 1f, 0f, dimFadeSeconds);
            playCoroutine = null;
            gameObject.SetActive(false);
        }

        private Sprite SelectAfterSprite(HeroineParam.Heroine heroine, int afterNo)
        {
            // Any heroine other than B or C uses afterA.
            Sprite[] frames = heroine switch
            {
                HeroineParam.Heroine.C => afterC,
                HeroineParam.Heroine.B => afterB,
                _ => afterA
            };
            if (frames == null || frames.Length == 0)
            {
                return null;
            }
            // afterNo is 1-based and clamped to the array: with 6 sprites, afterNo 1 gives index
            // 0, 0 or less also gives 0, and 9 gives 5.
            int index = Mathf.Clamp(afterNo - 1, 0, frames.Length - 1);
            return frames[index];
        }

        /// <summary>
        /// A missing group is skipped with no wait, which shortens the sequence instead of stopping
        /// it; a non-positive duration jumps straight to the end value.
        /// </summary>
        private IEnumerator FadeGroup(CanvasGroup group, float from, float to, float duration)
        {
            if (group == null)
            {
                yield break;
            }
            if (duration <= 0f)
            {
                group.alpha = to;
                yield break;
            }

            var t = 0f;
            group.alpha = from;
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                // Example: fading from 0 to 1 over 0.5 s gives alpha 0.5 at t = 0.25; the clamp
                // and the final assignment below make it end exactly at the target even if the
                // last frame overshoots.
                group.alpha = Mathf.Lerp(from, to, Mathf.Clamp01(t / duration));
                yield return null;
            }
            group.alpha = to;
        }
    }
}
