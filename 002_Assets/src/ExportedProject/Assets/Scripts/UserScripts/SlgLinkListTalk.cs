/*
 * Builds a chat-style log panel from a list of link entries given to Open, taking message rows
 * from a talk table in param.tbl. Open keeps only the table commands whose ids match the entries,
 * groups them by id and sorts them, then writes each entry's date header and message bubbles
 * through BuildLogForOneId. BuildLogForOneId picks which rows to show from the select and answer
 * commands and the entry's recorded choice. The components in layoutBehaviours stay disabled while
 * items are created. A coroutine then re-enables them, rebuilds layout over a few frames, scrolls
 * to the bottom, reveals the panel and hides slg.linkList. Close, reached from the back button or
 * the close input, reverses this and restores slg.linkList, and finalizeCoroutine is stopped on
 * every Open, Close and disable, so at most one finalize runs.
 */
using CommonLib.Animator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utage;
using UtageExtensions;

namespace UserScripts
{
    public class SlgLinkListTalk : MonoBehaviour
    {
        [Header("Ref")]
        [SerializeField] protected AdvEngine engine;
        [SerializeField] public Adv adv;
        [SerializeField] public Slg slg;
        [SerializeField] public Param param;

        [Header("UI")]
        [SerializeField] private Button buttonBack;
        /// <summary>
        /// Set from the first entry's ScreenName, or to an empty string when that is null.
        /// </summary>
        [SerializeField] public TextMeshProUGUI screenName;
        [SerializeField] public GameObject content;
        /// <summary>
        /// The left or right talk prefab is chosen for each row by IsRightSideForPrefab; the date
        /// prefab is instantiated once per entry that has a non-blank Date.
        /// </summary>
        [SerializeField] public GameObject prefubTalkLeft;
        [SerializeField] public GameObject prefubTalkRight;
        [SerializeField] public GameObject prefubDate;

        [Header("Scroll")]
        [SerializeField] private ScrollRect messageScrollRect;
        /// <summary>
        /// When true, CoFinalizeOpen scrolls to the bottom twice, with a frame wait and a layout
        /// rebuild in between, before the panel is revealed.
        /// </summary>
        [SerializeField] private bool forceScrollToBottomOnOpen = true;

        [Header("Layout Freeze (重要)")]
        [SerializeField] private List<Behaviour> layoutBehaviours = new List<Behaviour>();

        [Header("Open Animation / Jitter Guard")]
        [SerializeField] private bool hideWhileBuilding = true;
        /// <summary>
        /// Number of frames the finalize coroutine waits, rebuilding layout after each one; values
        /// below 1 are clamped to 1.
        /// </summary>
        [SerializeField] private int stabilizeFrames = 2;
        [Header("Animator")]
        [SerializeField] public DoTweenAnimator slgLinkListFrame;

        /// <summary>
        /// Set in Open to true when any entry in the passed list has ResCompFlg, otherwise false.
        /// </summary>
        public bool resCompFlg = false;   // ★ res.comp_flg を保持（true=終了） 

        /// <summary>
        /// Trimmed Heroine of the first entry passed to Open; it selects the talk table and is
        /// handed to every left-side item.
        /// </summary>
        private string currentHeroine; // "A" "B" "C" or ""
        /// <summary>
        /// Copy of the list last given to Open, emptied again in OnDisable.
        /// </summary>
        private readonly List<LinkData> currentLinkList = new List<LinkData>();
        /// <summary>
        /// Fetched, or added if absent, in Awake and again in Open, so that Open and Close can fade
        /// the panel and block its input.
        /// </summary>
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Holds the running CoFinalizeOpen; it is non-null only while that routine runs, which
        /// lets StopFinalizeRoutine cancel it.
        /// </summary>
        private Coroutine finalizeCoroutine;

        public AdvEngine Engine
        {
            get { return this.GetAdvEngineCacheFindIfMissing(ref engine); }
        }

        protected virtual void Awake()
        {
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
                if (canvasGroup == null) canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            // With no ScrollRect assigned, the search starts at content and goes up through its
            // parents, inactive ones included.
            if (messageScrollRect == null)
            {
                messageScrollRect = FindScrollRectFromContent();
            }
        }

        protected virtual void Update()
        {
            // Checked every frame while the panel is active, so the close input works whether or
            // not a back button is assigned.
            if (InputUtil.IsInputGuiClose()) Close();
        }

        public void OnTapBack()
        {
            Close();
        }

        public void Close()
        {
            // Cancelling first keeps a pending finalize from revealing the panel or hiding
            // slg.linkList after the panel has closed.
            StopFinalizeRoutine();

            if (slgLinkListFrame != null) slgLinkListFrame.enabled = false;

            // リスト戻し
            if (slg != null && slg.linkList != null)
            {
                // Reactivated and made the last sibling so that it draws above this panel, then
                // refreshed.
                slg.linkList.gameObject.SetActive(true);
                slg.linkList.transform.SetAsLastSibling();
                slg.linkList.Refresh();
            }

            if (canvasGroup != null)
            {
                // The panel is left hidden and non-interactive before it is deactivated.
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
                canvasGroup.interactable = false;
            }

            gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            // Stops any finalize in progress and drops the stored entries.
            StopFinalizeRoutine();
            currentLinkList.Clear();
        }

        // === 表示名 → LinkTalkTable === 
        private bool TryHeroineToLinkTalkTable(string heroine, out LinkTalkTable table)
        {
            // Every path returns true. Empty or unrecognised names fall back to table A, and
            // letters match ignoring case and surrounding whitespace, so " b" gives table B.
            table = LinkTalkTable.A;

            if (string.IsNullOrEmpty(heroine)) return true;

            string h = heroine.Trim();
            if (h.Equals("A", StringComparison.OrdinalIgnoreCase))
            {
                table = LinkTalkTable.A;
                return true;
            }
            else if (h.Equals("B", StringComparison.OrdinalIgnoreCase))
            {
                table = LinkTalkTable.B;
                return true;
            }
            else if (h.Equals("C", StringComparison.OrdinalIgnoreCase))
            {
                table = LinkTalkTable.C;
                return true;
            }

            table = LinkTalkTable.A;
            return true;
        }

        // === リンク（起承転結）を開く ===
        // トーク再構築は1回に集約し、テンプレ有効化と再構築が単一経路で直列に行われるようにする。
        public void Open(System.Collections.Generic.List<LinkData> linkData)
        {
            // Does nothing when slg or the param table is missing, or when the list is null or
            // empty, so the panel keeps its previous state.
            if (slg == null || param.tbl == null) return;
            if (linkData == null || linkData.Count == 0) return;

            // Cancels a finalize left from an earlier Open, so it cannot reveal or scroll this
            // half-built content.
            StopFinalizeRoutine();

            gameObject.SetActive(true);
            transform.SetAsLastSibling();

            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
                if (canvasGroup == null) canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            // ビルド完了まで、見た目のジャンプを隠す
            if (hideWhileBuilding)
            {
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
                canvasGroup.interactable = false;
            }

            // ★重要：中身を作る前にレイアウトOFF（ビルド中の再計算を止める）
            SetLayoutEnabled(false);

            // In play mode ClearContent uses Destroy, which removes the old items only at the end
            // of the frame; layout is first rebuilt after the coroutine's first yield, when they
            // are already gone.
            ClearContent();
            currentLinkList.Clear();
            currentLinkList.AddRange(linkData);
            // The heroine and the screen name come from the first entry only.
            currentHeroine = (linkData[0].Heroine ?? "").Trim();
            

            if (screenName != null) screenName.text = linkData[0].ScreenName ?? "";

            // ★ここ：この LINK が終了状態かを保持（buttonBack が無くても大丈夫）
            resCompFlg = linkData.Any(d => d.ResCompFlg);
            
            if (buttonBack != null) buttonBack.gameObject.SetActive(true);

            // ❶ heroine → table
            LinkTalkTable table;
            if (!TryHeroineToLinkTalkTable(currentHeroine, out table))
            {
                SetLayoutEnabled(true);
                ShowTalkAndHideList();
                return;
            }

            // ❷ Table から raw コマンド取得
            List<LinkCommandData> raw = param.tbl.GetLinkTalkData(table);
            // When the table has no rows, layout is restored and the panel is shown at once,
            // empty, because ClearContent has already run.
            if (raw == null || raw.Count == 0)
            {
                SetLayoutEnabled(true);
                ShowTalkAndHideList();
                return;
            }

            // ❸ id でフィルタ（Open対象の id だけ残す）
            // linkData は 起承転結が入っている
            var wantIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var d in linkData)
            {
                string id = NormalizeId(d.Id);
                if (!string.IsNullOrEmpty(id)) wantIds.Add(id);
            }

            var byId = new Dictionary<string, List<LinkCommandData>>(StringComparer.OrdinalIgnoreCase);

            // Groups the table commands by normalised id and keeps only the requested ids; within
            // each group the rows keep table order until the sort below.
            foreach (var cmd in raw)
            {
                string id = NormalizeId(cmd.Id);
                if (string.IsNullOrEmpty(id)) continue;
                if (!wantIds.Contains(id)) continue;

                if (!byId.TryGetValue(id, out var list))
                {
                    list = new List<LinkCommandData>();
                    byId.Add(id, list);
                }
                list.Add(cmd);
            }

            // 各 id 内を SortOrder 昇順に
            foreach (var kv in byId)
                kv.Value.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));

            // 起承転結入力順（linkData 順）で Date を出しつつ、セリフも入れる
            for (int i = 0; i < linkData.Count; i++)
            {
                var target = linkData[i];

                // 起承転結ごとの日付ラベル
                if (string.IsNullOrEmpty(target.Date)) continue;

                string targetId = NormalizeId(target.Id);
                if (string.IsNullOrEmpty(targetId)) continue;

                if (!byId.TryGetValue(targetId, out var rows)) continue;
                if (rows == null || rows.Count == 0) continue;

                BuildLogForOneId(target, rows);
                // The key uses the raw, unnormalised Id, so Id "x" gives "Link[x].ReadFlg", and it
                // is set only for entries that produced a log.
                Engine.Param.SetParameterBoolean("Link[" + target.Id + "].ReadFlg", true);
            }

            // ★重要：ここから先（レイアウト再構築）は、必ず「この場の1回」だけで行う。
            finalizeCoroutine = StartCoroutine(CoFinalizeOpen());
        }

        // 演出は、安定化のための待ち処理。リフレッシュ中は何も表示しないようにして演出でカバー。
        private void ShowTalkAndHideList()
        {
            // Reveals the panel only when Open hid it; the forced canvas update flushes pending
            // changes before the list is deactivated.
            if (hideWhileBuilding && canvasGroup != null)
            {
                canvasGroup.alpha = 1f;
                canvasGroup.blocksRaycasts = true;
                canvasGroup.interactable = true;
            }

            Canvas.ForceUpdateCanvases();
            if (slg != null && slg.linkList != null)
                slg.linkList.gameObject.SetActive(false);

        }

        private IEnumerator CoFinalizeOpen()
        {
            // 構築完了（アニメ演出はブレ防止の安定化待ちであってロード待ちではない）
            SetLayoutEnabled(true);

            // With stabilizeFrames 2 the routine yields twice and rebuilds after each yield; with
            // 0 or a negative value it still waits one frame.
            int frames = Mathf.Max(1, stabilizeFrames);
            for (int i = 0; i < frames; i++)
            {
                yield return null;
                ForceRebuildLayout();
            }

            // 最下部へ → もう一度だけ再構築して確定
            if (forceScrollToBottomOnOpen)
            {
                // The first scroll uses the layout from the loop. The content height can still
                // change after one more frame and rebuild, so the second scroll pins the view to
                // the bottom again.
                ScrollToBottomImmediate();
                yield return null;
                ForceRebuildLayout();
                ScrollToBottomImmediate();
            }

            // 仕上げ後に表示
            ShowTalkAndHideList();

            finalizeCoroutine = null;
        }

        private void StopFinalizeRoutine()
        {
            if (finalizeCoroutine != null)
            {
                StopCoroutine(finalizeCoroutine);
                finalizeCoroutine = null;
            }

        }

        private void SetLayoutEnabled(bool enabled)
        {
            if (layoutBehaviours == null) return;
            for (int i = 0; i < layoutBehaviours.Count; i++)
            {
                var b = layoutBehaviours[i];
                if (b != null) b.enabled = enabled;
            }
        }

        // ===============================
        // ② id + date を1つのまとまりに作る
        // （プレハブ判定は「セリフ1行ごと」にする）
        // ===============================

        private void CreateDateItem(LinkData data)
        {
            // No header is made when the prefab or content is missing or Date is blank. A Date of
            // only spaces passes Open's empty check but stops here, so its rows appear without a
            // header.
            if (prefubDate == null || content == null) return;
            if (string.IsNullOrWhiteSpace(data.Date)) return;

            var go = Instantiate(prefubDate, content.transform, false);
            go.transform.SetAsLastSibling();

            var dateItem = go.GetComponent<LinkTalkDateItem>();
            if (dateItem != null)
                dateItem.SetItem(data);
        }

        /// <param name="link">id + Date を持つヘッダー</param>
        /// <param name="rows">id の行だけを SortOrder 昇順に並べたもの</param>
        private void BuildLogForOneId(LinkData link, List<LinkCommandData> rows)
        {
            if (rows == null || rows.Count == 0) return;

            Debug.Log(link.Id);
            Debug.Log(link.Date);
            // The header is placed before any message row of this entry.
            CreateDateItem(link);

            // ==========================================
            // WeekendReadFlg == true なら最初の通常行だけ出して終わる
            // ==========================================
            if (link.WeekendReadFlg)
            {
                // Shows only the first row that has a message and is neither a select nor an
                // answer row; when none exists, the entry shows just its header.
                var firstMsgRow = FindFirstDisplayMessageRow(rows);
                if (firstMsgRow.HasValue)
                    TryCreateRowPreserveCommand(firstMsgRow.Value);

                return;
            }

            // ==========================================
            // WeekendReadFlg == false の本処理だよ
            // ==========================================

            // 1) 「S1/S2/S3」を含む selectNode（先頭）を探す
            int selectNodeIndex = FindFirstSelectNodeIndex(rows);

            // 2) ユーザーの選択（ResSelect）
            string choiceCmd = NormalizeChoiceCommand(link.ResSelect);

            if (selectNodeIndex < 0)
            {
                // With no S1/S2/S3 row, every row that has a message is shown, answer rows
                // included, and each row's own command picks its side.
                for (int i = 0; i < rows.Count; i++)
                    TryCreateRowPreserveCommand(rows[i]);
                return;
            }
            // ----------------------------------
            // 3) 選択ノードより前は通常行だけ（Select/Answer は出さない）
            // ----------------------------------
            for (int i = 0; i < selectNodeIndex; i++)
            {
                var cmd = rows[i].Command;
                if (IsAnySelectOrAnswerCommand(cmd)) continue;
                TryCreateRowPreserveCommand(rows[i]);
            }

            // With no valid choice (empty, NONE, or no S1/S2/S3 inside ResSelect), only the rows
            // before the select node are shown.
            if (string.IsNullOrEmpty(choiceCmd))
                return;
            // ----------------------------------
            // 4) 選択ノード本体 S1/S2/S3
            // ----------------------------------
            var firstSelectNode = FindFirstByCommand(rows, choiceCmd);
            if (firstSelectNode.HasValue)
            {
                // Forced to "R" so the chosen option is drawn with the right-side prefab.
                var chosenSelectNode = CloneWithCommand(firstSelectNode.Value, "R");
                TryCreateRowPreserveCommand(chosenSelectNode);
            }

            var answerRows = FindAllAnswerRowsForChoice(rows, choiceCmd);
            if (answerRows != null && answerRows.Count > 0)
            {
                for (int i = 0; i < answerRows.Count; i++)
                {
                    // An S1AR row becomes "R" and an S1A row becomes "L"; answers keep their table
                    // order.
                    string outCmd = EndsWithR(answerRows[i].Command) ? "R" : "L";
                    var chosen = CloneWithCommand(answerRows[i], outCmd);
                    TryCreateRowPreserveCommand(chosen);
                }
            }

            // ----------------------------------
            // 6) 最後の Answer の後ろにある通常行を出す
            // ----------------------------------
            int lastAnswerIndex = FindLastAnswerIndex(rows);
            if (lastAnswerIndex >= 0)
            {
                for (int i = lastAnswerIndex + 1; i < rows.Count; i++)
                {
                    var cmd = rows[i].Command;

                    // Stops at the next select row, so rows belonging to later choices are left
                    // out.
                    if (IsSelectCommand(cmd)) break;              // 次選択点は出さない（保険）
                    if (IsAnySelectOrAnswerCommand(cmd)) continue;

                    TryCreateRowPreserveCommand(rows[i]);
                }
            }

        }// end BuildLogForOneId

        // ★コマンド（R/Left等）を保持して生成
        private void TryCreateRowPreserveCommand(LinkCommandData row)
        {
            // Rows with an empty Message create nothing, cloned select and answer rows included.
            if (string.IsNullOrEmpty(row.Message)) return;

            bool isRight = IsRightSideForPrefab(row.Command);
            CreateItem(isRight, row);
        }

        // prefabの左右判定だけは R/Left の意味のゆれを吸収
        // 右プレハブの判定（s1ar / s2ar / s3ar を含む）
        private bool IsRightSideForPrefab(string command)
        {
            if (string.IsNullOrEmpty(command)) return false;

            // For example, " player " normalises to "PLAYER" and goes right; any other command,
            // including "L" and an empty one, goes left.
            string c = NormalizeCommand(command);

            // 右扱い（主人公側）
            if (c == "R" || c == "RIGHT" || c == "PLAYER" || c == "ME" || c == "MINE")
                return true;

            // Answer 右扱いコマンド（採用された解答（左にならないのを防ぐ）
            if (c == "S1AR" || c == "S2AR" || c == "S3AR")
                return true;

            return false;
        }

        private void CreateItem(bool isRight, LinkCommandData cmdData)
        {
            if (content == null) return;

            GameObject prefab = isRight ? prefubTalkRight : prefubTalkLeft;
            // A missing prefab skips the row without creating anything.
            if (prefab == null) return;

            var go = Instantiate(prefab, content.transform, false);
            go.transform.SetAsLastSibling();

            // スキン切替
            if (isRight)
            {
                var item = go.GetComponent<LinkTalkRightItem>();
                if (item != null)
                    item.SetItem(cmdData);
            }
            else
            {
                // Left items also receive the heroine taken from the first entry given to Open.
                var item = go.GetComponent<LinkTalkLeftItem>();
                if (item != null)
                    item.SetItem(cmdData, currentHeroine);
            }
        }



        // ===============================
        // 補助メソッド
        // ===============================

        private void ScrollToBottomImmediate()
        {
            if (messageScrollRect == null)
            {
                messageScrollRect = FindScrollRectFromContent();
            }

            if (messageScrollRect == null) return;

            // Stopping movement and zeroing velocity keeps inertia from carrying the view away
            // after the position is set; in a ScrollRect, a normalised vertical position of 0 is
            // the bottom.
            messageScrollRect.StopMovement();
            messageScrollRect.velocity = Vector2.zero;
            messageScrollRect.verticalNormalizedPosition = 0f;

            Canvas.ForceUpdateCanvases();

        }

        private void ForceRebuildLayout()
        {
            if (content == null) return;
            // The canvases are updated before the rebuild so child sizes are current, and after it
            // so the rebuilt sizes are applied.
            Canvas.ForceUpdateCanvases();

            var rt = content.transform as RectTransform;
            if (rt != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(rt);

            Canvas.ForceUpdateCanvases();
        }

        private ScrollRect FindScrollRectFromContent()
        {
            if (content == null) return null;
            // Searches content itself and then its parents, inactive ones included, and returns
            // null when content is unassigned.
            return content.GetComponentInParent<ScrollRect>(true);
        }

        // ===============================
        // マーク・文字列処理
        // ===============================

        private static string NormalizeId(string id)
        {
            // Null or empty gives an empty string. FormKC turns full-width letters and digits into
            // their ASCII forms, so a full-width "１" matches "1".
            if (string.IsNullOrEmpty(id)) return "";

            // CSV経由で “全角スペース/タブ”が混ざるケースがあるので剥がす
            return id
                .Normalize(NormalizationForm.FormKC)
                .Trim()
                .Replace("\u3000", "")
                .Replace(" ", "")
                .Replace("\t", "");
        }

        // 文字列表記ゆれを吸収（正規化）
        private static string NormalizeCommand(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";

            // Cleans like NormalizeId and also upper-cases, so " s1ar\t" becomes "S1AR".
            return s
                .Normalize(NormalizationForm.FormKC)
                .Trim()
                .Replace(" ", "")
                .Replace("\t", "")
                .Replace("\u3000", "")
                .ToUpperInvariant();
        }

        private static void ClearChildren(Transform parent)
        {
            if (parent == null) return;

            // Walks from the last child so that removal during the loop, which DestroyImmediate
            // does at once, never shifts the indices still to be visited.
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                var child = parent.GetChild(i);

                if (Application.isPlaying)
                    Destroy(child.gameObject);
                else
                    UnityEngine.Object.DestroyImmediate(child.gameObject);
            }
        }

        private void ClearContent()
        {
            if (content == null) return;
            ClearChildren(content.transform);
        }

        // ===============================
        // 選択点・Answer・Right の判定ヘルパー
        // ===============================

        // S1/S2/S3 本体だけ
        private static bool IsSelectCommand(string command)
        {
            // Exact match after normalisation, so "s1" counts as a select command but "S1A" does
            // not.
            var c = NormalizeCommand(command);
            return c == "S1" || c == "S2" || c == "S3";
        }

        // Answer だけ（S1A/S2A/S3A と、S1AR/S2AR/S3AR）
        private static bool IsAnswerCommand(string command)
        {
            var c = NormalizeCommand(command);
            return c == "S1A" || c == "S2A" || c == "S3A" || c == "S1AR" || c == "S2AR" || c == "S3AR";
        }

        // S/Answer の両方（通常行判定から外すため）
        private static bool IsAnySelectOrAnswerCommand(string command)
        {
            return IsSelectCommand(command) || IsAnswerCommand(command);
        }

        // 選択ノード（S1/S2/S3）は1行だけある前提、なので先頭1件だけを採用
        private static int FindFirstSelectNodeIndex(List<LinkCommandData> rows)
        {
            if (rows == null || rows.Count == 0) return -1;

            // Returns the index of the first select row in sorted order, or -1 when there is none
            // or the list is null or empty.
            for (int i = 0; i < rows.Count; i++)
            {
                if (IsSelectCommand(rows[i].Command))
                    return i; // ★先頭の S 行だけ採用
            }
            return -1;
        }

        // ResSelect の表記ゆれ（s1 など）を吸収。S1/S2/S3 以外は空とみなす
        private static string NormalizeChoiceCommand(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return "";

            var n = NormalizeCommand(raw); // s1 -> S1 など

            // 未選択・空
            if (n == "NONE") return "";

            // Substrings are checked in the order S1, S2, S3, so "select_s2" gives "S2" and a
            // value containing both S1 and S3 gives "S1".
            if (n.Contains("S1")) return "S1";
            if (n.Contains("S2")) return "S2";
            if (n.Contains("S3")) return "S3";

            return "";
        }

        // ----------------------------------------------------------
        // 追加ヘルパー関数（chosenSelectNode と chosenAnswerLine だけ出す）
        // ----------------------------------------------------------

        // Command が R で終わるか（S1AR など）
        private static bool EndsWithR(string command)
        {
            if (string.IsNullOrEmpty(command)) return false;
            // "S1AR" gives true, "S1A" gives false, and a lone "R" gives false because of the
            // length check.
            var c = NormalizeCommand(command);
            return c.EndsWith("R", StringComparison.Ordinal) &&
                   c.Length > 1; // S1AR などを想定（単独Rは無い前提）
        }

        // 元データを汚さないように、Command だけ差し替えたコピーを作る
        private static LinkCommandData CloneWithCommand(LinkCommandData src, string command)
        {
            // Builds a new value that copies each listed field and replaces Command; any field not
            // listed here takes its default.
            return new LinkCommandData
            {
                Id = src.Id,
                SortOrder = src.SortOrder,
                Command = command,
                Message = src.Message,
                Time = src.Time,
                WaitTime = src.WaitTime,
                Point = src.Point
            };
        }

        // 最初の通常行（S1/S2/S3/A* は除外）
        private static LinkCommandData? FindFirstDisplayMessageRow(List<LinkCommandData> rows)
        {
            if (rows == null || rows.Count == 0) return null;

            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                // Rows with an empty Message are skipped here too, since
                // TryCreateRowPreserveCommand would draw nothing for them; returns null when no
                // row qualifies.
                if (string.IsNullOrEmpty(row.Message)) continue;
                if (IsAnySelectOrAnswerCommand(row.Command)) continue;
                return row;
            }

            return null;
        }

        // 「前日談」など “特定 command を探す”用
        private static LinkCommandData? FindFirstByCommand(List<LinkCommandData> rows, string command)
        {
            if (rows == null || rows.Count == 0) return null;

            // Both sides are normalised, so a row command "s2 " matches "S2"; the first match in
            // sorted order wins.
            string k = NormalizeCommand(command);

            for (int i = 0; i < rows.Count; i++)
            {
                if (NormalizeCommand(rows[i].Command) == k)
                    return rows[i];
            }

            return null;
        }

        // S1/S2/S3 に対する Answer 行（S1A / S1AR など）をすべて集める
        private static List<LinkCommandData> FindAllAnswerRowsForChoice(
            List<LinkCommandData> rows,
            string choiceCmd)
        {
            var result = new List<LinkCommandData>();

            if (rows == null || rows.Count == 0) return result;

            // Passing "s1" gives "S1", so the answer keys become "S1A" and "S1AR"; an invalid
            // choice returns an empty list, never null.
            string c = NormalizeChoiceCommand(choiceCmd); // "S1","S2","S3"
            if (string.IsNullOrEmpty(c)) return result;

            string answer = c + "A";         // "S1A"
            string answerRight = answer + "R"; // "S1AR"

            for (int i = 0; i < rows.Count; i++)
            {
                string cmd = NormalizeCommand(rows[i].Command);
                if (cmd == answer || cmd == answerRight)
                    result.Add(rows[i]);
            }

            return result;
        }

        // 「最後の Answer 行」を探して「その後ろ」だけを出す
        private static int FindLastAnswerIndex(List<LinkCommandData> rows)
        {
            if (rows == null || rows.Count == 0) return -1;

            // Scans backwards from the end and returns -1 when there is no answer row, in which
            // case no trailing rows are shown.
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                if (IsAnswerCommand(rows[i].Command))
                    return i; // ★最後の Answer だけ採用（出力は「後ろ」にする）
            }
            return -1;
        }
    }
}
