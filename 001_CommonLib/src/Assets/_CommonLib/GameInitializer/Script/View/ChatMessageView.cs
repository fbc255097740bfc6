/*
 * Shows a chat log as a vertical stack of left and right message bubbles that appear one at a
 * time. Callers first call Begin or OpenAndBegin, which clear the scroll content and the pending
 * queue, then queue texts with AddLeft, AddRight or Add, and finally call Play. Play copies the
 * queue and starts a coroutine that instantiates one prefab per entry, waiting before each bubble
 * for a time based on that bubble's own text. A click or the hotkey InputAction cuts a wait short,
 * and two lists of GameObjects swap visibility depending on whether bubbles are still being added.
 * Each bubble's height is measured and pinned through a LayoutElement so the VerticalLayoutGroup
 * stacks them without overlap, and the view scrolls to the bottom after each one.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Serialization; 
using Utage;

namespace CommonLib.View
{
    // チャット（メッセージ欄）を表示するView（※監獄：レターボックス置き場はもう絶対踏まない）
    // ① Scroll 指定の「ContentはPrefab」を廃止して、上から詰める Content（VerticalLayoutGroup）を使う。
    // ② 各ルートの ContentSizeFitter / LayoutElement が潰れて重なる問題を抑える（必要なら）。
    // ③ 自動送り：次の吹き出しの文字数・改行数から待ち時間を決め、「次へ」入力で待ちをスキップできる。
    // ④ InputSystem の complete（Esc / A / Jump 等）でも「次へ＝早送り」扱いにする
    //   └ ただし view が開いた直後に read が拾ってしまうケースがあるので、
    //     OnEnable 後の最初の performed は “次へ扱い無効化” する。
    public class ChatMessageView : UguiView
    {
        /// <summary>
        /// When left unassigned, CacheScrollRefs searches children and then parents; Play stops
        /// with a warning if it is still null.
        /// </summary>
        [Header("Scroll")]
        [Tooltip("★ScrollViewのScrollRectをここに必ずアサイン推奨")]
        [SerializeField] protected ScrollRect scrollRect;

        /// <summary>
        /// When set, this takes precedence over scrollRect.content as the parent of new bubbles.
        /// </summary>
        [Tooltip("空なら scrollRect.content を使う。Contentを直接指定したい場合は入れる")]
        [SerializeField] protected RectTransform contentRootOverride;

        /// <summary>
        /// Add(false, ...) uses this prefab; if the chosen prefab is null, AddOneBubble adds
        /// nothing for that entry.
        /// </summary>
        [Header("Prefabs")]
        [Tooltip("左（相手）吹き出しのPrefab")]
        [FormerlySerializedAs("messaggeLeftPrefub")]
        [SerializeField] protected GameObject messageLeftPrefab;

        [Tooltip("右（自分）吹き出しのPrefab")]
        [FormerlySerializedAs("messaggeRightPrefub")]
        [SerializeField] protected GameObject messageRightPrefab;

        /// <summary>
        /// Only its performed callback is used, and only while advanceByInputActions is true;
        /// BindHotkey enables it if it is not already enabled.
        /// </summary>
        [Tooltip("「次へ」用のInputAction（Bindingは複数割当可能）")]
        [SerializeField] protected InputAction hotkey;

        /// <summary>
        /// OnBubbleAdded plays bubbleSeKey through sound.se.PlayByKey.
        /// </summary>
        [Header("Sound (任意)")]
        [Tooltip("吹き出し追加時のSE再生に使う（未設定なら鳴らさない）")]
        [SerializeField] protected CommonLib.Manager.Sound sound;

        /// <summary>
        /// The first setting also covers the first bubble when it is shown immediately.
        /// </summary>
        [Header("Scroll Behavior")]
        [SerializeField] protected bool snapToBottomOnEachMessage = true;
        /// <summary>
        /// Does one more rebuild and snap after the last bubble, whatever the per-message setting
        /// is.
        /// </summary>
        [SerializeField] protected bool snapToBottomAtEnd = true;

        [Header("Layout Stabilize")]
        [Tooltip("ルート(メッセージ1個の最上位)の ContentSizeFitter だけ無効化してズレを抑えます。")]
        [SerializeField] protected bool disableRootContentSizeFitterOnly = true;

        [Tooltip("ルートの LayoutElement に固定高さを入れてズレを防止します")]
        [SerializeField] protected bool fixRootPreferredHeight = true;

        /// <summary>
        /// Added below the measured bubble height in its LayoutElement; negative values count as
        /// zero.
        /// </summary>
        [Tooltip("★吹き出し同士の間隔（見た目の余白）")]
        [SerializeField] protected float perMessageGap = 20f;

        /// <summary>
        /// The click is polled each frame through the legacy Input class, while the action arrives
        /// as an event that sets advanceRequested.
        /// </summary>
        [Header("Advance Input")]
        [SerializeField] protected bool advanceByLeftClick = true;
        /// <summary>
        /// When false, BindHotkey does not subscribe and ConsumeAdvanceInputIfAny ignores
        /// advanceRequested.
        /// </summary>
        [SerializeField] protected bool advanceByInputActions = true;

        [Header("Auto Advance + Skippable Wait")]
        [SerializeField] protected bool showFirstMessageImmediately = true;
        [SerializeField] protected bool skipWaitByAdvanceInput = true;
        /// <summary>
        /// Unscaled time keeps the waits running while Time.timeScale is zero.
        /// </summary>
        [SerializeField] protected bool waitUseUnscaledTime = true;

        /// <summary>
        /// The wait is base + length × perCharacter + newlines × perLineBreak, clamped to [min,
        /// max]. With these defaults, 11 characters holding one newline give 0.35 + 0.33 + 0.25 =
        /// 0.93 s, and 200 characters give 6.35 s, clamped to 6.
        /// </summary>
        [Header("Wait By NEXT Text Length")]
        [SerializeField] protected float baseWaitSeconds = 0.35f;
        [SerializeField] protected float secondsPerCharacter = 0.03f;
        [SerializeField] protected float secondsPerLineBreak = 0.25f;
        [SerializeField] protected float minWaitSeconds = 0.25f;
        [SerializeField] protected float maxWaitSeconds = 6f;

        [Header("Playback")]
        [Tooltip("true=Play()の再生完了後、自動的にビューを閉じる")]
        [FormerlySerializedAs("closeAfterCommandPlayback")]
        [SerializeField] protected bool closeAfterPlayback = true;

        /// <summary>
        /// An empty or null key turns the sound off even when sound is assigned.
        /// </summary>
        [Tooltip("吹き出し追加時に鳴らすSEキー（空なら鳴らさない）")]
        [SerializeField] protected string bubbleSeKey = "SmartMessage";

        // ★戻る：ボタンをInspectorでゴリゴリ積む方式（List<GameObject>）
        [Header("Hotkey UI (Multiple)")]
        [SerializeField] protected List<GameObject> hotkeys = new List<GameObject>();

        /// <summary>
        /// nextHotkeys are shown while bubbles are being added and hotkeys at all other times;
        /// Update, StopBuild and the build coroutine all switch them.
        /// </summary>
        [Header("Next Hotkey UI (Multiple)")]
        [SerializeField] protected List<GameObject> nextHotkeys = new List<GameObject>();

        /// <summary>
        /// Not raised when Play finds no bubbles or gives up on a missing ScrollRect or content.
        /// </summary>
        [Header("Events")]
        [Tooltip("Play() の自動送り再生が完了した時")]
        public UnityEngine.Events.UnityEvent onPlaybackFinished = new UnityEngine.Events.UnityEvent();

        [Tooltip("CloseChat() でビューを閉じた時")]
        public UnityEngine.Events.UnityEvent onClosed = new UnityEngine.Events.UnityEvent();

        /// <summary>
        /// Parent for bubble instances, taken from contentRootOverride or scrollRect.content each
        /// time CacheScrollRefs runs.
        /// </summary>
        protected RectTransform contentRoot;
        /// <summary>
        /// Filled by Add between Begin and Play. Play runs a copy, so the entries stay here until
        /// the next PrepareCollecting or CloseChat, and a second Play replays them.
        /// </summary>
        protected readonly List<BubbleData> pendingBubbles = new List<BubbleData>();

        /// <summary>
        /// Handle of the running CoPlay, kept so StopBuild can stop it.
        /// </summary>
        protected Coroutine coBuild;
        /// <summary>
        /// True only inside CoBuildMessagesAuto, from its start until the last bubble is placed;
        /// waits and input handling check it.
        /// </summary>
        protected bool isBuilding;

        /// <summary>
        /// Set by OnHotkeyPerformed and cleared whenever an advance is consumed, so one press skips
        /// at most one wait.
        /// </summary>
        protected bool advanceRequested;

        // OnEnable 後の最初の performed は「次へ扱い無効化」する
        // 理由：ビューが開いた瞬間に Hotkey(Return) や UI Submit が入ってきて早送り誤爆するのを防ぐ
        protected bool ignoreNextHotkeyPerformed = false;

        // ★Play()成功前は再生中扱いにしない（前回メッセージ残留対策）
        protected bool isCollecting = false;

        /// <summary>
        /// One queued bubble: Right selects messageRightPrefab. Text is never null because Add
        /// replaces null with an empty string.
        /// </summary>
        protected struct BubbleData
        {
            public bool Right;
            public string Text;
        }

        /// <summary>
        /// Stays false while collecting, and after the last bubble is placed, even if CloseChat has
        /// not run yet.
        /// </summary>
        public bool IsPlaying => isBuilding;

        protected virtual void Awake()
        {
            CacheScrollRefs();
        }

        protected virtual void OnEnable()
        {
            // Stops any playback left from a previous opening. StopBuild shows hotkeys, so the
            // lines below hide both lists again; the next Update shows hotkeys once more because
            // nothing is building.
            StopBuild();
            CacheScrollRefs();
            BindHotkey();

            // ★ここが重要：open直後の “誤爆入力” を1回だけ捨てる
            ignoreNextHotkeyPerformed = true;

            SetHotkeysActive(hotkeys, false);
            SetHotkeysActive(nextHotkeys, false);
        }

        protected virtual void OnDisable()
        {
            UnbindHotkey();
            // Resets coBuild, isBuilding and advanceRequested so the next OnEnable starts from an
            // idle state.
            StopBuild();

            // ★閉じたらhotkeyは戻す
            SetHotkeysActive(hotkeys, false);
            SetHotkeysActive(nextHotkeys, false);
        }

        protected virtual void Update()
        {
            // ★buildが無い時も表示しておく（Play直後のフレームでこっち到達することがある）
            SetHotkeysActive(hotkeys, !isBuilding);
            // Runs every frame; SetHotkeysActive skips objects already in the wanted state, so
            // this costs little once they match.
            SetHotkeysActive(nextHotkeys, isBuilding);
        }

        // ★「開く＋受信開始」
        public virtual void OpenAndBegin()
        {
            // Open is inherited; Begin then clears the content so the view appears empty.
            Open();
            Begin();
        }

        // ★「受信開始」＝まだPlayしない / 再生中にしない
        public virtual void Begin()
        {
            // Collecting does not set isBuilding, so IsPlaying stays false until Play starts the
            // coroutine.
            PrepareCollecting();
        }

        public void AddLeft(string text) => Add(false, text);
        public void AddRight(string text) => Add(true, text);

        public virtual void Add(bool right, string text)
        {
            // The first Add after Play or CloseChat starts a new batch: PrepareCollecting stops
            // any playback still running, destroys the shown bubbles and empties the queue.
            if (!isCollecting) PrepareCollecting();
            pendingBubbles.Add(new BubbleData { Right = right, Text = text ?? "" });
        }

        // ★Commandから呼ばれる Play の本体
        public virtual void Play()
        {
            // これ以降は “再生” 扱い
            isCollecting = false;

            // Looked up again in case the ScrollRect or content were assigned after OnEnable.
            CacheScrollRefs();

            if (scrollRect == null)
            {
                Debug.LogWarning("[ChatMessageView] ScrollRect not found. InspectorでScrollRectを割り当ててください。");
                DumpHierarchyHint();
                return;
            }

            if (contentRoot == null)
            {
                Debug.LogWarning("[ChatMessageView] ScrollRect.content is null（Inspectorで設定してください）。");
                DumpHierarchyHint();
                return;
            }

            // Makes the VerticalLayoutGroup size its children from their LayoutElement heights
            // before any bubble is added.
            EnsureContentLayoutSettings();

            // An empty queue returns here without raising onPlaybackFinished; with
            // closeAfterPlayback set, the view closes at once.
            if (pendingBubbles.Count == 0)
            {
                Debug.LogWarning("[ChatMessageView] 表示する吹き出しが1件もありません（AddLeft/AddRight未呼び出しの可能性）。");
                if (closeAfterPlayback) CloseChat();
                return;
            }

            // The coroutine plays this snapshot, so entries added to pendingBubbles later do not
            // reach it.
            var copy = new List<BubbleData>(pendingBubbles);
            coBuild = StartCoroutine(CoPlay(copy));
        }

        // ★閉じる（View自体を閉じる）
        public virtual void CloseChat()
        {
            // Stops playback first so no bubble is added after the view starts closing.
            StopBuild();

            // 閉じたら残りは消す（次回Beginで初期化もされる）
            pendingBubbles.Clear();
            isCollecting = false;

            Close();
            onClosed?.Invoke();
        }

        // -------------------------
        // internal
        // -------------------------

        protected virtual void PrepareCollecting()
        {
            // Stopping first keeps a running coroutine from adding bubbles into the content that
            // is about to be cleared.
            StopBuild();
            CacheScrollRefs();

            // Without a content root only the queue is reset; Play later reports the missing
            // content.
            if (contentRoot != null)
            {
                EnsureContentLayoutSettings();
                ClearContent();
                ForceRebuildAndSnapBottom();
            }

            pendingBubbles.Clear();
            isCollecting = true;

            // 受信モード中はhotkey消す
            SetHotkeysActive(hotkeys, false);
            SetHotkeysActive(nextHotkeys, false);
        }

        /// <summary>
        /// Completion handling runs only when every bubble has been placed; if StopBuild stops the
        /// coroutine, neither the event nor the automatic close happens.
        /// </summary>
        protected IEnumerator CoPlay(List<BubbleData> list)
        {
            yield return CoBuildMessagesAuto(list);

            // Cleared before the event and CloseChat, so a StopBuild reached through them does not
            // try to stop this same coroutine.
            coBuild = null;

            onPlaybackFinished?.Invoke();

            if (closeAfterPlayback)
            {
                CloseChat();
            }
        }

        /// <summary>
        /// Adds the entries in order. The first appears at once when showFirstMessageImmediately is
        /// set, and each later one appears after a wait sized by its own text; for three entries
        /// with that flag on, there are two waits.
        /// </summary>
        protected IEnumerator CoBuildMessagesAuto(List<BubbleData> list)
        {
            isBuilding = true;
            advanceRequested = false;

            // 再生中はhotkey消して、次へhotkeyを出す
            SetHotkeysActive(hotkeys, false);
            SetHotkeysActive(nextHotkeys, true);

            // Clears whatever is shown, so a replay starts from an empty list.
            ClearContent();
            ForceRebuildAndSnapBottom();

            int index = 0;

            // 最初の1件は待たずに出す
            if (showFirstMessageImmediately && list.Count > 0)
            {
                AddOneBubble(list[0]);

                if (snapToBottomOnEachMessage)
                    ForceRebuildAndSnapBottom();

                index = 1;
            }

            while (index < list.Count)
            {
                // 次に出す吹き出しの長さで待ち時間を決める（入力でスキップ可）
                float wait = CalculateWaitSecondsByText(list[index].Text);
                // Returns early on an advance input, and returns at once if isBuilding has been
                // cleared.
                yield return WaitAdvanceOrTimeout(wait);

                AddOneBubble(list[index]);
                index++;

                if (snapToBottomOnEachMessage)
                    ForceRebuildAndSnapBottom();

                // A frame always passes between bubbles, so a zero or skipped wait never places
                // two bubbles in one frame and one click cannot skip two waits.
                yield return null;
            }

            if (snapToBottomAtEnd)
                ForceRebuildAndSnapBottom();

            isBuilding = false;

            // 再生終わったらhotkey戻す（Update側でも戻るが即時）
            SetHotkeysActive(nextHotkeys, false);
            SetHotkeysActive(hotkeys, true);
        }

        protected virtual void AddOneBubble(BubbleData data)
        {
            // The sound plays before the prefab check, so an entry whose prefab is missing still
            // sounds but adds no bubble.
            OnBubbleAdded();

            GameObject prefab = data.Right ? messageRightPrefab : messageLeftPrefab;
            if (prefab == null) return;

            // worldPositionStays false keeps the prefab's local layout values under the content
            // root.
            var go = Instantiate(prefab, contentRoot, false);
            // Activated in case the prefab asset is stored inactive.
            go.SetActive(true);

            ApplyText(go, data.Text);
            // Must follow ApplyText so the measured height reflects the final text.
            StabilizeItemLayout(go);
        }

        // 吹き出し追加時のSE
        protected virtual void OnBubbleAdded()
        {
            if (sound != null && sound.se != null && !string.IsNullOrEmpty(bubbleSeKey))
            {
                sound.se.PlayByKey(bubbleSeKey);
            }
        }

        // 文字数・改行数から待ち時間を計算（min〜maxに収める）
        protected float CalculateWaitSecondsByText(string text)
        {
            // Empty text still waits the base time, clamped like any other result.
            if (string.IsNullOrEmpty(text))
                return Mathf.Clamp(baseWaitSeconds, minWaitSeconds, maxWaitSeconds);

            // Length counts UTF-16 code units with newlines included, so each newline adds both
            // secondsPerCharacter and secondsPerLineBreak.
            int charCount = text.Length;
            int lineBreaks = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n') lineBreaks++;
            }

            return Mathf.Clamp(
                baseWaitSeconds + charCount * secondsPerCharacter + lineBreaks * secondsPerLineBreak,
                minWaitSeconds, maxWaitSeconds);
        }

        // 指定秒数待つ（「次へ」入力があれば途中で抜ける）
        protected IEnumerator WaitAdvanceOrTimeout(float seconds)
        {
            // Outside playback there is nothing to wait for.
            if (!isBuilding) yield break;

            // A zero or negative wait still clears a pending press, so the press cannot skip the
            // following wait.
            if (seconds <= 0f)
            {
                ConsumeAdvanceInputIfAny();
                yield break;
            }

            float t = 0f;
            while (t < seconds)
            {
                if (!isBuilding) yield break;

                if (skipWaitByAdvanceInput && ConsumeAdvanceInputIfAny())
                    yield break;

                // Time is added after the input check, so a press in the first frame ends the wait
                // with no time elapsed.
                t += waitUseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                yield return null;
            }

            // 待ち終わりに残った入力は捨てる
            ConsumeAdvanceInputIfAny();
        }

        // 左クリック / Hotkey の「次へ」を消費する
        protected bool ConsumeAdvanceInputIfAny()
        {
            // Returns false outside playback and leaves advanceRequested as it is.
            if (!isBuilding) return false;

            // GetMouseButtonDown is true only in the frame the button went down, so a held button
            // skips a single wait.
            bool mouse = advanceByLeftClick && Input.GetMouseButtonDown(0);

            // ★Hotkeyは events で advanceRequested を立てた時だけ true
            bool action = false;
            if (advanceByInputActions)
                action = advanceRequested;

            // A non-short-circuit or, so both sources are read; either one clears
            // advanceRequested, which drops a hotkey press made in the same frame as a click.
            if (mouse | action)
            {
                // 押した瞬間だけ消費
                advanceRequested = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// With nothing running it only resets the flags, shows hotkeys and hides nextHotkeys.
        /// </summary>
        protected void StopBuild()
        {
            if (coBuild != null)
            {
                StopCoroutine(coBuild);
                coBuild = null;
            }

            isBuilding = false;
            advanceRequested = false;

            SetHotkeysActive(hotkeys, true);
            SetHotkeysActive(nextHotkeys, false);
        }

        // ★プレハブ内の第一階層にある ScrollRect を掴む（ルート上下も一応チェック）
        protected void CacheScrollRefs()
        {
            // includeInactive finds a ScrollRect on a disabled child; the parent search runs only
            // when no child has one.
            if (scrollRect == null)
                scrollRect = GetComponentInChildren<ScrollRect>(true);

            if (scrollRect == null)
                scrollRect = GetComponentInParent<ScrollRect>(true);

            // ★ContentはPrefabやめて、Scroll側contentか指定contentを使う
            if (contentRootOverride != null)
            {
                contentRoot = contentRootOverride;
            }
            else if (scrollRect != null)
            {
                // With no override and no scrollRect, contentRoot keeps its previous value.
                contentRoot = scrollRect.content;
            }
        }

        protected void EnsureContentLayoutSettings()
        {
            if (contentRoot == null) return;

            // 上から詰める定番（VerticalLayoutGroup）
            var vlg = contentRoot.GetComponent<VerticalLayoutGroup>();
            // childControlHeight lets the group apply each bubble's LayoutElement height set by
            // StabilizeItemLayout, and turning off childForceExpandHeight keeps spare space from
            // being shared among the bubbles.
            if (vlg != null)
            {
                vlg.childForceExpandHeight = false;
                vlg.childControlHeight = true;
            }

            // ContentSizeFitter もあるなら触らない（好みで調整）
        }

        protected void ClearContent()
        {
            if (contentRoot == null) return;

            // Runs from the last child down; Unity's Destroy removes the objects at the end of the
            // frame.
            for (int i = contentRoot.childCount - 1; i >= 0; i--)
                Destroy(contentRoot.GetChild(i).gameObject);
        }

        protected virtual void ApplyText(GameObject go, string text)
        {
            if (go == null) return;

            // A ChatMessageItem with an assigned itemText takes precedence; otherwise the first
            // TextMeshProUGUI found, inactive ones included, gets the text.
            var item = go.GetComponent<ChatMessageItem>();
            if (item != null && item.itemText != null)
            {
                item.itemText.text = text ?? "";
                return;
            }

            var tmp = go.GetComponentInChildren<TextMeshProUGUI>(true);
            if (tmp != null)
            {
                tmp.text = text ?? "";
                return;
            }

            Debug.LogWarning("[ChatMessageView] TextMeshProUGUI not found in prefab instance");
        }

        // ★重要：レターボックス（ズレ）防止
        // Prefabの作りが甘いと、TMPの量で高さを決める要素と、LayoutElement固定を決める要素が
        // 喧嘩して ScrollView の Content を無駄に伸ばし、結果「最下部へ寄せ」で見上げる事故になります。
        //
        // ここでは「内部レイアウト（ルート子）」を強制してから、
        // ルートに対しては “ContentSizeFitter をオフ” or “LayoutElementを子からの距離で固定” します。
        protected void StabilizeItemLayout(GameObject root)
        {
            if (root == null) return;

            // 1) まず子のText/その他を強制更新（隠れてるTMPも）
            var tmps = root.GetComponentsInChildren<TextMeshProUGUI>(true);
            // ForceMeshUpdate builds the text geometry now rather than at the next canvas update,
            // so the rebuild below sees the real text size.
            for (int i = 0; i < tmps.Length; i++)
                tmps[i].ForceMeshUpdate(true, true);

            // 2) ルート内の全RectTransformを再構築（内部レイアウトを確定させる）
            var rts = root.GetComponentsInChildren<RectTransform>(true);
            // Every RectTransform in the bubble is rebuilt, including inactive ones, so nested
            // layout groups are settled before measuring.
            for (int i = 0; i < rts.Length; i++)
                LayoutRebuilder.ForceRebuildLayoutImmediate(rts[i]);

            Canvas.ForceUpdateCanvases();

            // 3) 「子の外接矩形」からルート高さを計算し、LayoutElementに入れる（ズレ防止）
            if (fixRootPreferredHeight)
            {
                var rootRT = root.GetComponent<RectTransform>();
                if (rootRT != null)
                {
                    // Measured from the direct children, because the root rect may still hold the
                    // prefab's own size.
                    float childHeight = MeasureChildrenWorldHeight(rootRT);
                    // 子から測れなければルート自身の高さを使う
                    if (childHeight <= 0.01f) childHeight = rootRT.rect.height;
                    // A child area spanning local y from -50 to 30 gives 80; with perMessageGap
                    // 20, the LayoutElement gets 100 as both its min and preferred height.
                    float height = childHeight + Mathf.Max(0f, perMessageGap);


                    var le = root.GetComponent<LayoutElement>();
                    if (le == null) le = root.AddComponent<LayoutElement>();

                    le.minHeight = height;
                    le.preferredHeight = height;
                    // Keeps the group from growing the bubble beyond that height.
                    le.flexibleHeight = 0f;
                }
            }

            // 4) ルートのContentSizeFitterだけオフ（子のは残す）※これおすすめ
            if (disableRootContentSizeFitterOnly)
            {
                // Only the root's fitter is turned off; fitters on children keep sizing the text
                // and background.
                var csf = root.GetComponent<ContentSizeFitter>();
                if (csf != null) csf.enabled = false;
            }

            // 5) もう一度クリーン
            {
                // Rebuilt once more so the root picks up the new LayoutElement and the disabled
                // fitter before the content is rebuilt.
                var rootRT = root.GetComponent<RectTransform>();
                if (rootRT != null) LayoutRebuilder.ForceRebuildLayoutImmediate(rootRT);
                Canvas.ForceUpdateCanvases();
            }
        }

        /// <summary>
        /// Returns the height of the box around the corners of the active direct children, in the
        /// root's local units, or 0 when no child is active. Grandchildren are not visited, so a
        /// deeper child that extends outside its parent is not counted.
        /// </summary>
        protected float MeasureChildrenWorldHeight(RectTransform root)
        {
            if (root == null) return 0f;

            bool has = false;
            float minY = 0f;
            float maxY = 0f;

            var corners = new Vector3[4];
            int n = root.childCount;

            for (int i = 0; i < n; i++)
            {
                var c = root.GetChild(i) as RectTransform;
                if (c == null) continue;
                if (!c.gameObject.activeInHierarchy) continue;

                c.GetWorldCorners(corners);

                for (int k = 0; k < 4; k++)
                {
                    // ★子の座標を「root ローカル」で持つ
                    var local = root.InverseTransformPoint(corners[k]);

                    if (!has)
                    {
                        has = true;
                        minY = local.y;
                        maxY = local.y;
                    }
                    else
                    {
                        if (local.y < minY) minY = local.y;
                        if (local.y > maxY) maxY = local.y;
                    }
                }
            }

            if (!has) return 0f;

            // 外接矩形の高さ
            return (maxY - minY);
        }

        protected void ForceRebuildAndSnapBottom()
        {
            if (scrollRect == null || contentRoot == null) return;

            // Rebuilding first updates the content height; otherwise 0 would refer to the old size
            // and the newest bubble could sit below the view.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRoot);
            Canvas.ForceUpdateCanvases();

            // 0 is the bottom of the scroll range in a vertical ScrollRect.
            scrollRect.verticalNormalizedPosition = 0f;
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Logs paths only for diagnosis after Play gives up.
        /// </summary>
        protected void DumpHierarchyHint()
        {
            string selfPath = GetPath(this.transform);
            Debug.LogWarning("[ChatMessageView] This component path: " + selfPath);

            if (scrollRect != null)
                Debug.LogWarning("[ChatMessageView] Found ScrollRect: " + GetPath(scrollRect.transform) + " content=" + (scrollRect.content ? GetPath(scrollRect.content) : "NULL"));
        }

        /// <summary>
        /// Builds the path from the root down; for example, an object named Scroll View under Chat
        /// under Canvas gives Canvas/Chat/Scroll View.
        /// </summary>
        protected static string GetPath(Transform t)
        {
            if (t == null) return "NULL";
            string s = t.name;
            while (t.parent != null)
            {
                t = t.parent;
                s = t.name + "/" + s;
            }
            return s;
        }

        // =========================
        // ★ Hotkey UI 切替
        // =========================

        protected void SetHotkeysActive(List<GameObject> list, bool active)
        {
            if (list == null || list.Count == 0) return;

            for (int i = 0; i < list.Count; i++)
            {
                var go = list[i];
                if (go == null) continue;                  // ★Nullならスキップ
                if (go.activeSelf == active) continue;     // ★毎フレーム再代入しない
                go.SetActive(active);
            }
        }

        // =========================
        // ★ hotkey Bind/Unbind
        // =========================

        protected void BindHotkey()
    {
        // ★view開いた直後に残ってる入力を拾わないための保険
        advanceRequested = false;

        // advanceRequested is reset before this check, so a stale flag is cleared even when action
        // input is off.
        if (!advanceByInputActions) return;
        if (hotkey == null) return;

        // 二重登録防止
        hotkey.performed -= OnHotkeyPerformed;
        hotkey.performed += OnHotkeyPerformed;

        // UnbindHotkey only removes the handler, so the action stays enabled after the view
        // closes.
        if (!hotkey.enabled)
            hotkey.Enable();
    }

        protected void UnbindHotkey()
        {
            if (hotkey == null) return;
            hotkey.performed -= OnHotkeyPerformed;
        }

        // ★ここがInputSystemの「performed」で確実に拾うメソッド
        protected void OnHotkeyPerformed(InputAction.CallbackContext ctx)
        {
            // A performed callback can still arrive while the component is inactive; such presses
            // are dropped here.
            if (!this.isActiveAndEnabled) return;

            // ★direct open 直後の誤爆を1回だけ捨てる
            if (ignoreNextHotkeyPerformed)
            {
                // The first performed after each OnEnable is dropped whenever it arrives, even
                // during playback, and any pending request is cleared with it.
                ignoreNextHotkeyPerformed = false;
                advanceRequested = false;
                return;
            }

            // Presses outside playback are ignored, so none is stored for a later wait.
            if (!isBuilding) return;
            advanceRequested = true;
        }
    }
}
