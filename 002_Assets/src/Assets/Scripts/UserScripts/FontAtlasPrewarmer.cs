/*
 * Pre-rasterizes glyphs into TMP font atlases once startup data has loaded, so later text does not
 * have to add characters to the atlas while it is displayed. Prewarm starts a single coroutine.
 * The coroutine polls IsReady once per frame until the table reports ready or the timeout passes.
 * It then builds one string from a fixed base character set plus all cell text of param.tbl, and
 * strips control characters and duplicates. Finally it feeds that string to each resolved font in
 * slices of charsPerFrame characters, waiting one frame between slices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// 起動完了後に TMP フォントアセットのアトラス(SDFテクスチャ)へ
    /// 必要な文字を「事前に」全部ラスタライズしておき、アドベンチャー中に
    /// ランタイムの文字焼き込みによるスパイクが起きないようにするためのコンポーネント。
    ///
    /// 実行タイミング:
    ///   Param の param.tbl にデータが入りきった後（readyTimeoutSeconds を超えたら
    ///   その時点で）、対象フォントへ基本文字セットとテーブルに載っている全文の
    ///   字形を登録する。
    ///
    /// 負荷対策:
    ///   TMP の TryAddCharacters（生成本体）が1回で動かす文字数を
    ///   charsPerFrame 文字ずつに小分けしてコルーチンで処理する。
    /// </summary>
    public class FontAtlasPrewarmer : MonoBehaviour
    {
        [Header("参照")]
        [Tooltip("パラメータ（未割り当てなら自動探索）。テーブルテキストの収集元。param.tbl のデータ読込完了＝AdvEngine起動完了とみなして実行する。")]
        [SerializeField]
        private Param param;

        [Header("プリウォーム対象フォント")]
        [Tooltip("アトラスを事前生成したい TMP フォント。最低でも本文フォント(HitoriGothic SDF)を割り当てる。")]
        [SerializeField]
        private List<TMP_FontAsset> fonts = new List<TMP_FontAsset>();

        [Tooltip("fonts が空のとき TMP デフォルトフォントで代替するか")]
        [SerializeField]
        private bool fallbackToDefaultFont = true;

        [Header("動作設定")]
        [Tooltip("Start で自動実行する")]
        [SerializeField]
        private bool autoRunOnStart = true;

        [Tooltip("1フレームあたりに登録する文字数。小さいほどフレーム落ちしにくい(ロード演出が滑らかに)。")]
        [SerializeField]
        private int charsPerFrame = 256;

        [Tooltip("起動完了を待つ最大秒数。超えたら基本文字セットだけでも実行する。")]
        [SerializeField]
        private float readyTimeoutSeconds = 60f;

        [Tooltip("結果を Console に出す")]
        [SerializeField]
        private bool logResult = true;

        /// <summary>
        /// Set before the coroutine starts and never reset, so Prewarm does its work at most once
        /// per component instance, even if both Start and another caller invoke it.
        /// </summary>
        private bool started;

        private void Start()
        {
            // With autoRunOnStart off, nothing happens until some other code calls Prewarm.
            if (autoRunOnStart)
            {
                Prewarm();
            }
        }

        public void Prewarm()
        {
            if (started)
            {
                return;
            }

            // The flag is set before StartCoroutine, so a second call in the same frame already
            // returns early.
            started = true;
            StartCoroutine(PrewarmRoutine());
        }

        private IEnumerator PrewarmRoutine()
        {
            if (param == null)
            {
                // The lookup runs once when the coroutine begins. If no Param exists then, param
                // stays null, IsReady keeps returning false and the wait ends only at the
                // deadline.
                param = FindFirstObjectByType<Param>();
            }

            // 起動完了(param.tbl にデータが入りきる)を待つ。
            // readyTimeoutSeconds 以内に来なければ基本文字セットだけでも実行する。
            float deadline = Time.realtimeSinceStartup + Mathf.Max(1f, readyTimeoutSeconds);
            // The deadline uses realtimeSinceStartup, so timeScale does not affect it, and
            // Mathf.Max makes a zero or negative timeout still wait one second. For example, 60
            // ends the wait 60 real seconds after the routine started.
            while (!IsReady())
            {
                if (Time.realtimeSinceStartup >= deadline)
                {
                    if (logResult)
                    {
                        Debug.LogWarning("[FontAtlasPrewarmer] 起動完了待ちがタイムアウト。基本文字セットのみで実行します。");
                    }

                    break;
                }

                // Waits one frame per poll, so readiness is checked once per frame.
                yield return null;
            }

            // 収集対象:
            //   基本文字セット＋テーブル(param.tbl)に載っている全ての文章
            StringBuilder b = new StringBuilder(8192);
            // Base characters go in first, so after Dedup they keep the leading positions and the
            // table text adds only characters not already present.
            AppendBaseCharacters(b);
            // After a timeout, param or its table may still be null, and then only the base set is
            // registered.
            if (param != null && param.tbl != null)
            {
                param.tbl.AppendAllCellText(b);
            }

            string chars = Dedup(b.ToString());
            if (chars.Length == 0)
            {
                if (logResult)
                {
                    Debug.LogWarning("[FontAtlasPrewarmer] 収集文字が0件。中断します。");
                }

                yield break;
            }

            List<TMP_FontAsset> targets = ResolveTargetFonts();
            if (targets.Count == 0)
            {
                if (logResult)
                {
                    Debug.LogWarning("[FontAtlasPrewarmer] 対象フォント未設定。fonts を割り当ててください。");
                }

                yield break;
            }

            // step is clamped to at least 1, so a zero or negative charsPerFrame still advances
            // the loop. For example, 1000 unique characters with step 256 are sent to each font as
            // slices of 256, 256, 256 and 232 over four frames.
            int step = Mathf.Max(1, charsPerFrame);
            foreach (TMP_FontAsset font in targets)
            {
                if (font == null)
                {
                    continue;
                }

                // Reset for each font, so each log line counts only that font's missing glyphs.
                int totalMissing = 0;
                for (int i = 0; i < chars.Length; i += step)
                {
                    int len = Mathf.Min(step, chars.Length - i);
                    string slice = chars.Substring(i, len);

                    string missing;

                    // Characters that the font has no glyph for come back in missing, and their
                    // count is summed for the log.
                    font.TryAddCharacters(slice, out missing, false);
                    if (!string.IsNullOrEmpty(missing))
                    {
                        totalMissing += missing.Length;
                    }

                    // 次の小分けまで1フレーム空けてスパイクを均す
                    yield return null;
                }

                if (logResult)
                {
                    Debug.Log($"[FontAtlasPrewarmer] {font.name}: {chars.Length}字を事前登録" + (totalMissing > 0 ? $"（未収録 {totalMissing}字は元フォントに字形なし）" : ""));
                }
            }
        }

        private bool IsReady()
        {
            // param.tbl にデータが入りきったら起動完了。
            if (param == null || param.tbl == null)
            {
                return false;
            }

            // Readiness is decided entirely by the table's IsTableReady.
            return param.tbl.IsTableReady();
        }

        private List<TMP_FontAsset> ResolveTargetFonts()
        {
            var list = new List<TMP_FontAsset>();

            if (fonts != null)
            {
                foreach (TMP_FontAsset font in fonts)
                {
                    // Null entries and repeats are dropped, so a font listed twice is prewarmed
                    // once.
                    if (font != null && !list.Contains(font))
                    {
                        list.Add(font);
                    }
                }
            }

            // The default font is used only when the list produced no usable font; it is never
            // added alongside configured ones.
            if (list.Count == 0 && fallbackToDefaultFont && TMP_Settings.defaultFontAsset != null)
            {
                list.Add(TMP_Settings.defaultFontAsset);
            }

            return list;
        }

        /// <summary>よく使う文字セット（テーブルに無い文字を補う保険）</summary>
        private static void AppendBaseCharacters(StringBuilder sb)
        {
            // ひらがな・カタカナ
            for (char c = '\u3041'; c <= '\u3096'; c++) sb.Append(c);
            // Adds the voiced-sound and iteration marks that lie just after the hiragana range.
            sb.Append('\u309b').Append('\u309c').Append('\u309d').Append('\u309e');
            // Katakana letters, followed by the prolonged-sound mark, middle dot and iteration
            // marks.
            for (char c = '\u30a1'; c <= '\u30fa'; c++) sb.Append(c);
            sb.Append('\u30fc').Append('\u30fb').Append('\u30fd').Append('\u30fe');

            // 約物(禁則系を含む基本のやつ)
            sb.Append("、。「」『』（）〔〕【】〈〉《》！？…‥—―・％＃＆＊＠：；／＼￥＄＋－＝＜＞○●◎◇◆□■△▲▽▼★☆♪♥");

            // 全角英数字
            for (char c = '\uff10'; c <= '\uff19'; c++) sb.Append(c);
            // Full-width Latin capitals, then full-width lowercase letters.
            for (char c = '\uff21'; c <= '\uff3a'; c++) sb.Append(c);
            for (char c = '\uff41'; c <= '\uff5a'; c++) sb.Append(c);

            // ASCII 英数記号
            for (char c = ' '; c <= '~'; c++) sb.Append(c);
        }

        private static string Dedup(string s)
        {
            // Works per UTF-16 char, so each half of a surrogate pair is handled as a separate
            // char.
            var seen = new HashSet<char>();
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                // Newlines, tabs and every other control character are dropped, because they need
                // no glyph in the atlas.
                if (c == '\n' || c == '\r' || c == '\t' || char.IsControl(c))
                {
                    continue;
                }

                // Keeps only the first occurrence in order. For example, "ab\na" becomes "ab".
                if (seen.Add(c))
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
    }
}
