using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UtageCustom;
using Utage;
using UtageExtensions;
using TMPro;
using DG.Tweening;
using System;
using CommonLib.View;

namespace UserScripts
{
    /// <summary>
    /// Mission list with tabs. The tab index is used directly as the mission status filter (0, 1,
    /// 2). Show flags are written for a tab when it is left, and for the tabs still marked viewed
    /// on Back.
    /// </summary>
    public class SlgMission : UguiView
    {
        [Header("Ref")]
        [SerializeField]
        protected AdvEngine engine;

        [SerializeField]
        private Slg slg;

        [SerializeField]
        private Param param;

        [SerializeField]
        private Dialog dialog;

        /// <summary>ミッションクリア報酬の柱付きダイアログ</summary>
        [SerializeField]
        private DialogMission dialogMission;

        [SerializeField]
        private CommonLib.Manager.Sound sound;

        [SerializeField]
        private GameObject content;

        [SerializeField]
        private GameObject itemPrefub;

        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private GameObject hotkey;

        /// <summary>タブ切替（表示ミッションデータの更新のみ）</summary>
        [Header("Tabs")]
        [SerializeField]
        private UguiToggleGroupIndexedCustom toggleGroupIndexed;
        [Header("Unread Badge")]
        [SerializeField]
        private TextMeshProUGUI iconProgText; // icon_prog_program
        [SerializeField]
        private TextMeshProUGUI iconWaitText; // icon_wait_program
        [SerializeField]
        private GameObject iconProgRoot; // 表示制御用（任意）
        [SerializeField]
        private GameObject iconWaitRoot; // 表示制御用（任意）
        /// <summary>生成済みアイテム</summary>
        private readonly List<GameObject> spawnedItems = new List<GameObject>();

        /// <summary>現在GridLayoutへ生成している一覧（ソート後のもの）</summary>
        private List<MissionData> missionDataList = new List<MissionData>();

        /// <summary>
        /// Makes the viewed-tab flags be written at most once per enable. OnEnable resets it.
        /// </summary>
        private bool appliedShownTabsOnClose = false;

        /// <summary>
        /// The tab index last handled. The change listener uses it to know which tab was left.
        /// </summary>
        private int currentStatus;
        
        // クローズ時に「見たタブ」の MissionShowFlg 保存に使用
        private bool[] viewedTabs;

        // 初期タブ自動選択（Status==0優先）中フラグ
        private bool isSelectingInitialTab = false;



        public AdvEngine Engine => engine.GetAdvEngineCacheFindIfMissing(ref engine);

        // ==============
        // MonoBehaviour
        // ==============

        protected virtual void Update()
        {
            // The close input goes through Back, so the show flags are saved as well.
            if(InputUtil.IsInputGuiClose())
            {
                Back();
            }
        }



        /// <summary>
        /// The order matters. The listener is hooked up and viewedTabs is reset before the current
        /// tab is read and marked viewed. The list and the badges are then built, and the switch to
        /// tab 0 waits a frame in a coroutine.
        /// </summary>
        private void OnEnable()
        {
            appliedShownTabsOnClose = false;

            // タブ切替はボタンのOnClickで行わず、ToggleGroup（UGUI-Custom）のイベントで処理する
            HookupToggleGroupEvent();
            InitViewedTabs();
            currentStatus = GetCurrentStatusFilter();
            OnTabChange();

            RebuildFromCurrentTab();
            RefreshUnreadBadge();
            slg.manual.Show(this, hotkey);

            StartCoroutine(CoSelectInitialTabByStatus0());
        }

        public override void Back()
        {
            ApplyShownTabsToMissionShowFlg();
            base.Back();
        }

        /// <summary>
        /// 表示状態格納　初期化
        /// </summary>
        private void InitViewedTabs()
        {
            int tabCount = 0;
            if(toggleGroupIndexed != null && toggleGroupIndexed.Toggles != null)
            {
                tabCount = toggleGroupIndexed.Toggles.Count;
            }
            // With no toggles the array is empty, and OnTabChange then records nothing.
            viewedTabs = new bool[tabCount];
        }

        // ToggleGroupの値変更（CurrentIndex変更）
        // タブの入れ物（UguiGroupの配下）にあるToggle配列の中で選択されたItemが何番目かを返却
        private void OnToggleGroupIndexChanged(int index)
        {
            // A negative index means no toggle is selected and is ignored.
            if(index < 0)
            {
                return;
            }

            int oldStatus = currentStatus;
            int newStatus = index;

            // 初期タブ自動選択中はMissionShowFlgを書き換えない
            if(!isSelectingInitialTab && oldStatus != newStatus)
            {
                // The missions of the tab being left are marked shown now. Its viewed flag is then
                // cleared so the same tab is not written again on close.
                ApplyMissionShowFlg(oldStatus);

                // フラグを初期化
                if(viewedTabs != null && oldStatus >= 0 && oldStatus < viewedTabs.Length)
                {
                    viewedTabs[oldStatus] = false;
                }
            }

            // タブを切り替え
            currentStatus = newStatus;
            // OnTabChange reads CurrentIndex from the group, not the index argument.
            OnTabChange();
            RefreshUnreadBadge();
            RebuildFromCurrentTab();
        }

        /// <summary>
        /// 初期表示Status==0優先
        /// </summary>
        private IEnumerator CoSelectInitialTabByStatus0()
        {
            // Runs one frame after OnEnable, after the first list and badges have been built.
            yield return null;

            if(toggleGroupIndexed == null)
            {
                yield break;
            }

            if(param == null || param.tbl == null)
            {
                yield break;
            }

            // 常に最新のミッション状態を再取得（前画面での変更を確実に反映）
            param.tbl.RefreshMissionStatus();

            // Status 0 のミッションがあるか
            List<MissionData> zeroList = param.tbl.GetMissionDataByStatus(0);

            if(zeroList == null || zeroList.Count <= 0)
            {
                yield break;
            }

            // すでにタブ0なら何もしない
            if(toggleGroupIndexed.CurrentIndex == 0)
            {
                yield break;
            }

            // The flag covers only listener calls made during SetCurrentIndexWithoutSe itself,
            // because it is cleared right after that call.
            isSelectingInitialTab = true;

            // SEを鳴らさずタブ0へ切り替え
            toggleGroupIndexed.SetCurrentIndexWithoutSe(0);

            isSelectingInitialTab = false;
        }


        /// <summary>
        /// クエスト条件判定の確認表示フラグを更新
        /// </summary>
        /// <param name="status">Missionの表示対象(0,1,2)</param>
        private void ApplyMissionShowFlg(int status)
        {
            if(param == null || param.tbl == null)
            {
                return;
            }
            if(status < 0)
            {
                return;
            }

            param.tbl.SetMissionShowFlg(status);
        }

        /// <summary>
        /// ToggleGroupの変更OnTabChange()：タブを見たことだけ記録する
        /// </summary>
        public void OnTabChange()
        {
            // Initialised lazily in case this is called before OnEnable.
            if(viewedTabs == null)
            {
                InitViewedTabs();
            }
            if(viewedTabs == null || viewedTabs.Length <= 0)
            {
                return;
            }

            if(toggleGroupIndexed == null)
            {
                return;
            }

            int index = toggleGroupIndexed.CurrentIndex;
            if(index < 0 || index >= viewedTabs.Length)
            {
                return;
            }

            viewedTabs[index] = true;
        }

        /// <summary>
        /// スクロールを一番上へ戻して、一番上へ戻してフォーカスもリセットする。
        /// </summary>
        public void Refresh()
        {
            // Rebuilds for the selected tab without marking it viewed.
            currentStatus = GetCurrentStatusFilter();
            RefreshUnreadBadge();
            RebuildFromCurrentTab();
        }
        /// <summary>
        /// 見た状態にしたミッションだけ【Status】をアップデート
        /// </summary>
        public void ApplyShownTabsToMissionShowFlg()
        {
            if(appliedShownTabsOnClose)
            {
                return;
            }
            // Set before the null checks, so an attempt that returns early is not retried until
            // the next OnEnable.
            appliedShownTabsOnClose = true;

            if(param == null || param.tbl == null)
            {
                return;
            }
            if(viewedTabs == null)
            {
                return;
            }

            for(int i = 0; i < viewedTabs.Length; i++)
            {
                if(viewedTabs[i])
                {
                    // The array index is passed as the status, so the tab order must match the
                    // status values.
                    param.tbl.SetMissionShowFlg(i);
                }
            }
        }

        // ==============
        // ToggleGroup event
        // ==============
        private void HookupToggleGroupEvent()
        {
            if(toggleGroupIndexed == null)
            {
                return;
            }

            // listeners が増えないように付け外し
            toggleGroupIndexed.OnValueChanged.RemoveListener(OnToggleGroupIndexChanged);
            toggleGroupIndexed.OnValueChanged.AddListener(OnToggleGroupIndexChanged);
        }

        /// <summary>
        /// 現在のタブ状態を取得（ToggleGroup）
        /// </summary>
        /// <returns></returns>
        private int GetCurrentStatusFilter()
        {
            if(toggleGroupIndexed == null)
            {
                return 0;
            }

            int idx = toggleGroupIndexed.CurrentIndex;
            // A negative CurrentIndex, meaning nothing is selected, falls back to tab 0.
            return Mathf.Max(0, idx);
        }

        /// <summary>
        /// タブのアイコンの数字を更新する
        /// </summary>
        private void RefreshUnreadBadge()
        {
            if(param == null || param.tbl == null)
            {
                SetBadge(iconProgRoot, iconProgText, 0);
                SetBadge(iconWaitRoot, iconWaitText, 0);
                return;
            }

            // The progress badge counts status 1 and the waiting badge counts status 0.
            int progUnread = param.tbl.GetMissionUnreadCount(1);
            int waitUnread = param.tbl.GetMissionUnreadCount(0);

            // 表示個数
            SetBadge(iconProgRoot, iconProgText, progUnread);
            SetBadge(iconWaitRoot, iconWaitText, waitUnread);
        }

        private void SetBadge(GameObject root, TextMeshProUGUI label, int count)
        {
            // root は「0件なら非表示」にしたい時だけ使う
            if(root != null)
            {
                // The label is still written when root is missing, so "0" can be shown.
                root.SetActive(count > 0);
            }
            if(label != null)
            {
                label.text = count.ToString();
            }
        }

        // ==============
        // Build Items
        // ==============

        /// <summary>
        /// 一覧再生成（表示中タブの生成）
        /// </summary>
        private void RebuildFromCurrentTab()
        {
            int curStatus = GetCurrentStatusFilter();

            // Param側：表示対象リストを取得
            if(param != null && param.tbl != null)
            {
                // Status is recomputed before fetching, so each tab lists current values.
                param.tbl.RefreshMissionStatus();
                missionDataList = param.tbl.GetMissionDataByStatus(curStatus);
            }
            else
            {
                missionDataList = new List<MissionData>();
            }

            // 既存アイテム破棄
            ClearContent();

            // 再生成
            BuildItemsFromList(missionDataList);

            // スクロールをリセット・フォーカスも先頭へ
            StartCoroutine(CoResetScrollAndFocusTop());
        }

        /// <summary>
        /// タブ切替で生成し終わってから一番上にスクロールしないのでフレーム待ってから
        /// スクロールを一番上まで移動／一番上にフォーカスを明示的に戻す
        /// </summary>
        /// <returns></returns>
        private IEnumerator CoResetScrollAndFocusTop()
        {
            // レイアウト確定を1フレーム待つ
            yield return null;

            // Forces a layout pass so the ScrollRect uses the size of the rebuilt content before
            // it is moved.
            Canvas.ForceUpdateCanvases();

            // scrollbar位置を先頭へ
            if(scrollRect != null)
            {
                scrollRect.StopMovement();
                // For the vertical normalized position, 1 is the top and 0 is the bottom.
                scrollRect.verticalNormalizedPosition = 1f; // 上端
            }

            Selectable first = GetFirstSelectableItem();

            if(EventSystem.current != null)
            {
                // "変更"を通知して、下へ遷移しない対策
                EventSystem.current.SetSelectedGameObject(null);
                if(first != null)
                {
                    EventSystem.current.SetSelectedGameObject(first.gameObject);
                }
            }

            // もう一フレーム待って、再度反映
            yield return null;
            Canvas.ForceUpdateCanvases();
            if(scrollRect != null)
            {
                scrollRect.StopMovement();
                scrollRect.verticalNormalizedPosition = 1f; // 上端
            }
        }

        /// <summary>
        /// 先頭の選択可能なアイテムを取得
        /// </summary>
        /// <returns></returns>
        private Selectable GetFirstSelectableItem()
        {
            for(int i = 0; i < spawnedItems.Count; i++)
            {
                GameObject go = spawnedItems[i];
                if(go == null)
                {
                    continue;
                }

                // Prefers a Selectable on the row root, otherwise takes the first one in its
                // children, including inactive ones. Inactive and non-interactable ones are
                // skipped below.
                Selectable s = go.TryGetComponent(out Selectable ownSelectable) ? ownSelectable : go.GetComponentInChildren<Selectable>(true);

                if(s == null)
                {
                    continue;
                }
                if(!s.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if(!s.IsInteractable())
                {
                    continue;
                }
                return s;
            }
            return null;
        }

        /// <summary>
        /// 生成済みアイテムを破棄する
        /// </summary>
        private void ClearContent()
        {
            spawnedItems.Clear();

            if(content == null)
            {
                return;
            }

            // Goes backwards because DestroyImmediate detaches the child at once, which would
            // shift the indices of a forward loop.
            for(int i = content.transform.childCount - 1; i >= 0; i--)
            {
                Transform childTransform = content.transform.GetChild(i);
                // Destroy is not allowed outside play mode, so DestroyImmediate is used there.
                if(Application.isPlaying)
                {
                    Destroy(childTransform.gameObject);
                }
                else
                {
                    DestroyImmediate(childTransform.gameObject);
                }
            }
        }

        /// <summary>
        /// MissionData から MissionItem を生成して content に並べる
        /// </summary>
        private void BuildItemsFromList(List<MissionData> source)
        {
            if(content == null || itemPrefub == null)
            {
                return;
            }
            if(source == null)
            {
                return;
            }

            for(int i = 0; i < source.Count; i++)
            {
                MissionData data = source[i];

                GameObject obj = Instantiate(itemPrefub, content.transform);
                // Forces unit local scale whatever scale the prefab was stored with.
                obj.transform.localScale = Vector3.one;
                MissionItem missionItem = obj.GetComponent<MissionItem>();
                Button button = obj.TryGetComponent(out Button ownButton) ? ownButton : obj.GetComponentInChildren<Button>(true);

                if(missionItem != null)
                {
                    // 進捗取得
                    float currentValue = 0f;
                    float maxValue = 0f;

                    if(param != null && param.tbl != null)
                    {
                        // Without param the progress stays 0/0, which SetItem shows as an empty
                        // count and an empty gauge.
                        param.tbl.GetMissionProgress(data, out currentValue, out maxValue);
                    }

                    missionItem.SetItem(data, currentValue, maxValue);
                    ApplyItemVisualState(missionItem, data.Status);
                }

                if(button != null)
                {
                    // Removes only listeners added from script. Listeners set in the inspector
                    // stay on the button.
                    button.onClick.RemoveAllListeners();

                    // 有効（押せる）にする
                    button.interactable = true;

                    // A separate variable per iteration, so each lambda keeps its own row's data.
                    MissionData captured = data; // クロージャ用コピー

                    // ボタン押下処理
                    button.onClick.AddListener(() =>
                    {
                        OnTapItem(captured);
                    });
                }
                else
                {
                    Debug.LogWarning("[SlgMission] Button component not found in item prefab.");
                }

                spawnedItems.Add(obj);
            }
        }
        /// <summary>
        /// タブStatus値によってUIデザインを変化させる
        /// </summary>
        private void ApplyItemVisualState(MissionItem item, int status)
        {
            if(item == null)
            {
                return;
            }

            // Status 1 shows the gauge and the long line. Status 0 shows the get button and the
            // short line. Any other status shows only the long line.
            if(status == 1)
            {
                if(item.buttonGet != null)
                {
                    item.buttonGet.gameObject.SetActive(false);
                }
                if(item.missionBer != null)
                {
                    item.missionBer.gameObject.SetActive(true);
                }
                if(item.missionBerNum != null)
                {
                    item.missionBerNum.gameObject.SetActive(true);
                }
                if(item.line != null)
                {
                    item.line.gameObject.SetActive(false);
                }
                if(item.lineLong != null)
                {
                    item.lineLong.gameObject.SetActive(true);
                }
            }
            else if(status == 0)
            {
                // 取得ボタン表示
                if(item.buttonGet != null)
                {
                    item.buttonGet.gameObject.SetActive(true);
                }

                if(item.missionBer != null)
                {
                    item.missionBer.gameObject.SetActive(false);
                }
                if(item.missionBerNum != null)
                {
                    item.missionBerNum.gameObject.SetActive(false);
                }
                if(item.line != null)
                {
                    item.line.gameObject.SetActive(true);
                }
                if(item.lineLong != null)
                {
                    item.lineLong.gameObject.SetActive(false);
                }
            }
            else
            {
                if(item.buttonGet != null)
                {
                    item.buttonGet.gameObject.SetActive(false);
                }
                if(item.missionBer != null)
                {
                    item.missionBer.gameObject.SetActive(false);
                }
                if(item.missionBerNum != null)
                {
                    item.missionBerNum.gameObject.SetActive(false);
                }
                if(item.line != null)
                {
                    item.line.gameObject.SetActive(false);
                }
                if(item.lineLong != null)
                {
                    item.lineLong.gameObject.SetActive(true);
                }
            }
        }
        /// <summary>
        /// ミッションタップ
        /// </summary>
        public void OnTapItem(MissionData data)
        {
            // Only a mission with Status 0 can be claimed. Taps on other rows do nothing.
            if(data.Status != 0)
            {
                return;
            }
            // 報酬表示メッセージが無いならそのまま実行
            if(IsNoneOrEmpty(data.ResultDialogMessage))
            {
                ExecuteMissionResult(data);
                return;
            }

            bool useMissionDialog = IsRewardResult(data.ResultExe);

            // dialogMission is preferred over dialog, and sound must be assigned in both branches.
            // With a dialog, the result runs only from its callback.
            if(dialogMission != null)
            {
                sound.se.PlayByKey("MissionClear");
                dialogMission.Alert(data.ResultDialogMessage, () =>
                {
                    ExecuteMissionResult(data);
                }, useMissionDialog);
            }
            else if(dialog != null)
            {
                sound.se.PlayByKey("MissionClear");
                dialog.Alert(data.ResultDialogMessage, () =>
                {
                    ExecuteMissionResult(data);
                });
            }
            else
            {
                ExecuteMissionResult(data);
            }
        }

        /// <summary>
        /// 報酬受取のダイアログ柱追加判定（Money / Item のみ対象）
        /// </summary>
        private bool IsRewardResult(string resultExe)
        {
            if(string.IsNullOrWhiteSpace(resultExe))
            {
                return false;
            }

            string v = resultExe.Trim();
            // Trimmed and case-insensitive, so " money " also counts as a reward.
            return string.Equals(v, "Money", StringComparison.OrdinalIgnoreCase)
                || string.Equals(v, "Item", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// ミッション結果の実行のみ：対象ミッションのStatusを2へ更新
        /// </summary>
        private void ExecuteMissionResult(MissionData data)
        {
            // 結果実行
            if(slg == null)
            {
                // Looked up once and stored in the field for later calls.
                slg = UnityEngine.Object.FindFirstObjectByType<Slg>();
            }

            if(slg != null)
            {
                slg.ExecResult(data.ResultDetailExe, data.Id, "SlgMission");
            }
            else
            {
                Debug.LogWarning($"[SlgMission] Slg が見つからないため ResultDetailExe を実行できません Id={data.Id}");
            }

            // 変数最終化
            if(Engine != null && Engine.Param != null && !string.IsNullOrEmpty(data.Id))
            {
                // For example, Id "M01" gives the key "Mission[M01].Status".
                string key = $"Mission[{data.Id}].Status";

                bool ok = false;
                try
                {
                    // An exception from the write is logged and treated like a failed write, so
                    // Refresh still runs below.
                    ok = Engine.Param.TrySetParameter(key, (int)MissionStatus.Completed); // 報告完了
                }
                catch(Exception e)
                {
                    Debug.LogWarning($"[SlgMission] Status 書き込み中に例外 Id={data.Id}, key={key} : {e.Message}");
                }

                if(!ok)
                {
                    Debug.LogWarning($"[SlgMission] Status 書き込み失敗 Id={data.Id}, key={key}");

                }
            }
            // Runs whether or not the status write succeeded.
            Refresh();
        }


        private bool IsNoneOrEmpty(string s)
        {
            if(string.IsNullOrWhiteSpace(s))
            {
                return true;
            }
            // "None" in any case, with surrounding spaces, counts as no message.
            return string.Equals(s.Trim(), "None", StringComparison.OrdinalIgnoreCase);
        }
    }
}
