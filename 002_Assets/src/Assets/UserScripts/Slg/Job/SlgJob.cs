/*
 * Runs the job board of the simulation screen: it builds a capped list of jobs from the job table,
 * lets the player pick one they can afford, and then either hands off to a scenario or plays a
 * short wait animation. It then computes pay, spends action points, applies status and item
 * results, and shows a result panel. The chosen list is saved into engine string parameters, so
 * the same jobs come back on later visits. Scenario hand-offs go through slg.JumpScenario with a
 * return tag, and OnScenarioReturn sends each tag back to the result panel or on to the next-turn
 * checks. Job "w21" has a pre-rolled outcome kept in param.slg.W21Result, with two cash results
 * and two scenario results.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CommonLib.Manager;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;
using UtageCustom;
using UtageExtensions;

namespace UserScripts
{
    /// <summary>
    /// Works both as a UGUI view, opened and closed by slg, and as the receiver that slg calls back
    /// through OnScenarioReturn once a jumped-to scenario ends.
    /// </summary>
    public class SlgJob : UguiView, IScenarioReturnReceiver
    {
        [Header("Ref")]
        [SerializeField]
        protected AdvEngine engine;
        /// <summary>
        /// Every engine access in this class goes through this property, which passes the
        /// serialized field by reference to the extension helper.
        /// </summary>
        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);
        [SerializeField]
        public Adv adv;
        [SerializeField]
        public Slg slg;
        [SerializeField]
        public Param param;
        [SerializeField]
        public Sound sound;
        [SerializeField]
        public SlgMoney money;

        [Header("UI-JobList")]
        [SerializeField]
        public GameObject jobList;
        [SerializeField]
        public GameObject content;
        [SerializeField]
        public GameObject itemPrefub;
        [SerializeField]
        private ScrollRect scrollRect;

        [Header("UI-JobProg")]
        [SerializeField]
        public GameObject jobProg;
        [SerializeField]
        public Image jobAnim;
        /// <summary>
        /// Frames for the wait animation; Co_JobFlow shows one frame per second, so three sprites
        /// give a three-second wait.
        /// </summary>
        [SerializeField]
        public List<Sprite> jobAnimSprite = new List<Sprite>();

        [Header("UI-JobResult")]
        [SerializeField]
        public GameObject jobResult;
        [SerializeField]
        public Image resultFrame;
        /// <summary>
        /// Index 0 is the normal result frame and index 1 the great-success frame, as used by
        /// ShowResult and SetNormalResultFrame.
        /// </summary>
        [SerializeField]
        public List<Sprite> frameSprite;
        [SerializeField]
        public TextMeshProUGUI resultBasePrice;
        [SerializeField]
        public TextMeshProUGUI resultStatusBounus;
        [SerializeField]
        public TextMeshProUGUI resultCompleteBouns;
        [SerializeField]
        public TextMeshProUGUI resultTotal;
        [SerializeField]
        public TextMeshProUGUI resultItem;
        [SerializeField]
        public TextMeshProUGUI resultAction;
        [SerializeField]
        public Button buttonOk;

        [Header("UI Layout")]
        [SerializeField]
        private SlgUiLayoutApplier uiLayoutApplier;

        [Header("Result Setting")]
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float greatSuccessRate = 0.15f;

        [Header("Job Filter")]
        [SerializeField]
        [Utage.Min(1)]
        private int randomDisplayCount = 5;

        [SerializeField]
        public CommonLib.EventSystem.InputActionManager inputActionManager;
        [SerializeField]
        public CommonLib.EventSystem.InputDeviceHotkey inputDeviceHotkey;
        [SerializeField]
        public GameObject hotkey;
        /// <summary>
        /// Slot keys are this prefix plus an index, so slot 2 is read and written under
        /// "jon_job_display_id_2".
        /// </summary>
        private const string JobDisplayIdPrefix = "jon_job_display_id_";

        /// <summary>
        /// The list-item instances created by the last RefreshJobList; ClearJobList destroys them
        /// before a rebuild.
        /// </summary>
        private readonly List<GameObject> spawnedItems = new();

        JobData jobData;
        /// <summary>
        /// Kept from Open so OpenJobResultViewAfterScenario can reopen this view with the same
        /// previous view after a scenario returns.
        /// </summary>
        UguiView cachedPrevView;
        /// <summary>
        /// Handle to the pending CoFocusButtonOk, kept so Close, OnDisable or a new focus request
        /// can cancel it.
        /// </summary>
        private Coroutine focusButtonOkCoroutine;

        /// <summary>
        /// Each tag is passed to slg.JumpScenario and matched in OnScenarioReturn to choose what
        /// follows the scenario; "JobWait" is also used as the key of the wait sound effect.
        /// </summary>
        private const string ReturnTagJobWait = "JobWait";
        private const string ReturnTagShowResult = "ShowResult";
        private const string ReturnTagResult = "Result";
        private const string ReturnTagW21LoseAll = "W21LoseAll";
        private const string ReturnTagW21NoReward = "W21NoReward";

        /// <summary>
        /// Guards against double input: jobStarting blocks a second OnClickJob and resultConfirming
        /// blocks a second OnTapOk, and only OnEnable clears them.
        /// </summary>
        private bool jobStarting = false;
        private bool resultConfirming = false;

        protected virtual void Update()
        {
            // The close input only backs out while the hotkey component is enabled, and the wait
            // and result screens turn it off, so the player cannot leave mid-job.
            if (InputUtil.IsInputGuiClose() && inputDeviceHotkey.enabled)
            {
                Back();
            }
        }

        protected virtual void OnEnable()
        {
            jobStarting = false;
            resultConfirming = false;

            // The list is rebuilt on every enable, and that rebuild also rewrites the saved
            // display slots.
            RefreshJobList();

            if (jobList != null)
            {
                jobList.SetActive(true);
            }
            if (jobProg != null)
            {
                jobProg.SetActive(false);
            }
            if (jobResult != null)
            {
                jobResult.SetActive(false);
            }
            // Turns the hotkey back on, because Co_JobFlow and OpenJobResultViewAfterScenario
            // leave it disabled.
            inputDeviceHotkey.enabled = true;
            hotkey.SetActive(true);
            StartCoroutine(ScrollToTop());

            slg.manual.Show(this, hotkey);
        }

        protected virtual void OnDisable()
        {
            StopFocusButtonOkCoroutine();
        }

        /// <summary>
        /// Scrolls the rebuilt list to its top once the new items have been laid out; it does
        /// nothing when there is no scroll rect or content.
        /// </summary>
        private System.Collections.IEnumerator ScrollToTop()
        {
            if (scrollRect == null || scrollRect.content == null)
            {
                yield break;
            }

            // Waits one frame so the items instantiated in RefreshJobList are present before the
            // layout is forced.
            yield return null;

            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
            scrollRect.verticalNormalizedPosition = 1f;

            // Sets the position again one frame later, so a layout pass that runs after the first
            // assignment does not leave the list away from the top.
            yield return null;

            scrollRect.verticalNormalizedPosition = 1f;
        }
        /// <summary>
        /// Saves prevView before base.Open so a later reopen after a scenario can pass the same
        /// view back.
        /// </summary>
        public override void Open(UguiView prevView)
        {
            cachedPrevView = prevView;
            if (slg != null)
            {
                slg.SubUiSetActive(true, this, uiLayoutApplier, false);
            }
            base.Open(prevView);
        }

        /// <summary>
        /// Stops a pending focus first, so the coroutine cannot select the OK button of a view that
        /// is being hidden.
        /// </summary>
        public override void Close()
        {
            StopFocusButtonOkCoroutine();

            if (slg != null)
            {
                slg.SubUiSetActive(false, this);
            }
            base.Close();
        }

        /// <summary>
        /// The order matters: old items are destroyed, first-run slot clearing happens before the
        /// list is fetched, and GetDisplayJobList both picks and saves the jobs before any item is
        /// instantiated.
        /// </summary>
        public void RefreshJobList()
        {
            ClearJobList();

            PrepareJobDataBeforeFetch();

            List<JobData> displayJobList = GetDisplayJobList();
            if (displayJobList == null || displayJobList.Count <= 0)
            {
                inputActionManager?.ForceReselect();
                return;
            }

            foreach (JobData data in displayJobList)
            {
                var itemGameObj = Instantiate(itemPrefub, content.transform, false);
                var item = itemGameObj.GetComponent<JobItem>();
                if (item != null)
                {
                    // An entry can be taken only if its ApplyCond is true and the current action
                    // points cover its cost; for example 3 points left against a cost of 4 gives a
                    // disabled entry.
                    bool can = EvaluateApplyCond(data)
                        && param.status.Action >= data.Action;

                    item.SetItem(data, can);

                    Button itemButton = item.GetComponent<Button>();
                    if (itemButton != null)
                    {
                        // Listeners are cleared first so the prefab's own listeners do not fire;
                        // entries that cannot be taken end up with no listener at all.
                        itemButton.onClick.RemoveAllListeners();

                        if (can)
                        {
                            // The click stores this job's id in param.slg.JobSelect, which
                            // Co_JobFlow and ShowResult read back to find the job.
                            string jobId = data.Id;
                            itemButton.onClick.AddListener(() =>
                            {
                                param.slg.JobSelect = jobId;
                                OnClickJob();
                            });
                        }
                    }
                }

                spawnedItems.Add(itemGameObj);
            }

            // Called on both the empty and the filled path, so the input manager moves its
            // selection onto the new items or off the destroyed ones.
            inputActionManager?.ForceReselect();
        }

        /// <summary>
        /// 求人一覧を一度取得する前に、初回起動かどうかを判定する。
        ///
        /// 初回起動:
        /// - Slg.JobInit=false
        /// - JoN固有の保存済み表示ID jon_job_display_id_0 ... jon_job_display_id_4 を消す
        ///
        /// 2回目以降:
        /// - Slg.JobInit=true
        /// - 保存済み表示IDを消さない
        /// </summary>
        private void PrepareJobDataBeforeFetch()
        {
            // If any of these tables is missing the saved slots are left untouched, and
            // GetDisplayJobList still runs.
            if (param == null || param.slg == null || param.tbl == null)
            {
                return;
            }

            if (param.slg.JobInit)
            {
                return;
            }

            ClearSavedDisplayJobIds();
        }

        /// <summary>
        /// Builds the list in three passes: priority jobs first, then previously saved IDs that can
        /// still be shown, then a shuffled fill from the random pool, stopping at
        /// randomDisplayCount. Example with a cap of 5, two priority jobs p1 and p2, and saved
        /// slots a, b, c, d, e where c is now hidden: the result is p1, p2, a, b, d, and that list
        /// is saved back into the slots.
        /// </summary>
        private List<JobData> GetDisplayJobList()
        {
            var allJobs = param?.tbl?.GetJobData();
            if (allJobs == null || allJobs.Count <= 0)
            {
                return new List<JobData>();
            }

            // Lookup for resolving saved IDs; when two rows share an Id, the later row wins.
            Dictionary<string, JobData> jobById = new Dictionary<string, JobData>();
            foreach (JobData data in allJobs)
            {
                if (string.IsNullOrEmpty(data.Id))
                {
                    continue;
                }
                jobById[data.Id] = data;
            }

            // Jobs that fail CanShowJob are left out of both lists here, so neither list can
            // supply a hidden job.
            List<JobData> priorityJobs = new List<JobData>();
            List<JobData> randomPool = new List<JobData>();

            foreach (JobData data in allJobs)
            {
                if (string.IsNullOrEmpty(data.Id))
                {
                    continue;
                }
                if (!CanShowJob(data))
                {
                    continue;
                }

                if (IsPriorityJob(data))
                {
                    priorityJobs.Add(data);
                }
                else
                {
                    randomPool.Add(data);
                }
            }

            // ---------------------------------------------
            // 表示する求人を最大 randomDisplayCount 件決定して保存する。
            // ---------------------------------------------
            List<JobData> selected = new List<JobData>();
            // Tracks the IDs already chosen, so a job that is both a priority job and a saved job
            // is listed once.
            HashSet<string> selectedIds = new HashSet<string>();

            // 優先求人（Random=false または w30）を先に入れる。
            foreach (JobData data in priorityJobs)
            {
                if (selected.Count >= randomDisplayCount)
                {
                    break;
                }
                if (string.IsNullOrEmpty(data.Id))
                {
                    continue;
                }
                if (selectedIds.Add(data.Id))
                {
                    selected.Add(data);
                }
            }

            // 次に保存済みJOBを読む。
            // 2回目以降は保存済みJOBを優先して表示する。
            foreach (string savedId in LoadSavedDisplayJobIds())
            {
                // Saved jobs are checked again with CanShowJob, because a job saved on an earlier
                // visit may have hit its count limit or failed its Cond since then.
                if (selected.Count >= randomDisplayCount)
                {
                    break;
                }
                if (string.IsNullOrEmpty(savedId))
                {
                    continue;
                }
                if (!jobById.TryGetValue(savedId, out JobData savedJob))
                {
                    continue;
                }
                if (!CanShowJob(savedJob))
                {
                    continue;
                }
                if (!selectedIds.Add(savedId))
                {
                    continue;
                }
                selected.Add(savedJob);
            }

            // 枠が埋まらない場合は通常プールからランダムに補充する。
            if (selected.Count < randomDisplayCount)
            {
                // The pool is shuffled only when free slots remain, so a full list of priority and
                // saved jobs does not use the random generator.
                Shuffle(randomPool);
                foreach (JobData data in randomPool)
                {
                    if (selected.Count >= randomDisplayCount)
                    {
                        break;
                    }
                    if (string.IsNullOrEmpty(data.Id))
                    {
                        continue;
                    }
                    if (selectedIds.Add(data.Id))
                    {
                        selected.Add(data);
                    }
                }
            }

            // Saved even when empty, so all slots are rewritten on every rebuild.
            SaveDisplayJobIds(selected);

            // W21漁が一覧にある場合は、結果を先に抽選しておく。
            if (selected.Exists(d => string.Equals(d.Id, "w21", System.StringComparison.OrdinalIgnoreCase)))
            {
                // Rolled at list time, so the w21 outcome is already fixed before the player picks
                // the job and stays the same across rebuilds while a valid value is stored.
                EnsureW21ResultRolled();
            }

            // 一覧を作成したので、次回からは保存済み表示IDを消さない
            if (selected.Count > 0)
            {
                if (param?.slg != null)
                {
                    // Set only when at least one job was selected; an empty list leaves JobInit
                    // false, so the next refresh clears the saved slots again.
                    param.slg.JobInit = true;
                }
            }

            return selected;
        }

        private bool IsPriorityJob(JobData data)
        {
            // Random=0: 優先対象
            // Random=1: 通常プール（w30 は優先対象）
            if (!data.Random)
            {
                return true;
            }

            return string.Equals(data.Id, "w30", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the non-blank slot values in slot order, so GetDisplayJobList keeps the earlier
        /// display order; it returns an empty list when the engine or its parameters are missing.
        /// </summary>
        private List<string> LoadSavedDisplayJobIds()
        {
            List<string> result = new List<string>();
            if (Engine == null || Engine.Param == null)
            {
                return result;
            }

            for (int i = 0; i < randomDisplayCount; i++)
            {
                string key = JobDisplayIdPrefix + i;
                string id = GetStringParam(key, "");
                if (!string.IsNullOrWhiteSpace(id))
                {
                    result.Add(id);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes every slot from 0 to randomDisplayCount-1. Slots past the list end are blanked,
        /// so with three jobs and a cap of 5, slots 3 and 4 become empty and no older ID survives
        /// there.
        /// </summary>
        private void SaveDisplayJobIds(List<JobData> list)
        {
            if (Engine == null || Engine.Param == null)
            {
                return;
            }
            for (int i = 0; i < randomDisplayCount; i++)
            {
                string key = JobDisplayIdPrefix + i;
                string value = "";

                // A job with a null Id is saved as an empty string, which LoadSavedDisplayJobIds
                // then skips.
                if (list != null && i < list.Count)
                {
                    value = list[i].Id ?? "";
                }

                SetStringParam(key, value);
            }
        }

        /// <summary>
        /// Blanks all slots, so the next GetDisplayJobList starts with no saved jobs and fills from
        /// the priority jobs and the random pool.
        /// </summary>
        private void ClearSavedDisplayJobIds()
        {
            if (Engine == null || Engine.Param == null)
            {
                return;
            }
            for (int i = 0; i < randomDisplayCount; i++)
            {
                SetStringParam(JobDisplayIdPrefix + i, "");
            }
        }

        private string GetStringParam(string key, string defaultValue)
        {
            if (Engine == null || Engine.Param == null || string.IsNullOrEmpty(key))
            {
                return defaultValue;
            }
            // Any exception from the engine lookup falls back to defaultValue instead of stopping
            // the list build.
            try
            {
                return Engine.Param.GetParameterString(key);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A null value is stored as an empty string; a rejected write is only logged, so the
        /// caller carries on.
        /// </summary>
        private void SetStringParam(string key, string value)
        {
            if (Engine == null || Engine.Param == null || string.IsNullOrEmpty(key))
            {
                return;
            }
            if (!Engine.Param.TrySetParameter(key, value ?? ""))
            {
                Debug.LogWarning("[SlgJob] パラメータ更新失敗: " + key + "=" + value);
            }
        }

        private bool CanShowJob(JobData data)
        {
            // CountMax 0 means no total limit, but the job stays hidden for the rest of the day
            // once MarkJobExecuted sets SameDayDone.
            if (data.CountMax == 0 && data.SameDayDone)
            {
                return false;
            }
            // With a positive limit the job hides when the limit is reached, for example CountMax
            // 3 and Count 3; a negative CountMax matches neither rule.
            if (data.CountMax > 0 && data.Count >= data.CountMax)
            {
                return false;
            }

            // An empty Cond counts as true, so only the count rules can hide such a job.
            return EvaluateBoolExpressionSafe(data.Cond, true, $"Cond / JobId={data.Id}");
        }

        /// <summary>
        /// An empty ApplyCond counts as true, so the entry is enabled when the action cost alone
        /// can be paid.
        /// </summary>
        private bool EvaluateApplyCond(JobData data)
        {
            return EvaluateBoolExpressionSafe(data.ApplyCond, true, $"ApplyCond / JobId={data.Id}");
        }

        /// <summary>
        /// Turns a table condition into a bool. Blank text and "default" return emptyDefault; "0",
        /// "1", "true" and "false" (case-insensitive) are decided here without the engine; anything
        /// else goes to the engine's boolean calculator. When the engine is missing or evaluation
        /// throws, the result is false, not emptyDefault.
        /// </summary>
        private bool EvaluateBoolExpressionSafe(
            string expression,
            bool emptyDefault = true,
            string logLabel = ""
        )
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return emptyDefault;
            }

            // Trimming lets a cell such as " 1 " match the "1" literal.
            string trimmed = expression.Trim();

            if (trimmed == "0") return false;
            if (trimmed == "1") return true;

            if (string.Equals(trimmed, "true", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (string.Equals(trimmed, "false", System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (string.Equals(trimmed, "default", System.StringComparison.OrdinalIgnoreCase))
            {
                return emptyDefault;
            }

            if (Engine == null || Engine.Param == null)
            {
                Debug.LogWarning("[SlgJob] Engine または Engine.Param が null のため式を評価できません: " + logLabel + " / [" + trimmed + "]");
                return false;
            }

            try
            {
                return Engine.Param.CalcExpressionBoolean(trimmed);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"[SlgJob] bool式の評価に失敗しました: {logLabel} / [{trimmed}]\n{e}");
                return false;
            }
        }

        /// <summary>
        /// In-place Fisher–Yates shuffle; lists with fewer than two items are left as they are.
        /// </summary>
        private void Shuffle(List<JobData> list)
        {
            if (list == null || list.Count <= 1)
            {
                return;
            }

            for (int i = list.Count - 1; i > 0; i--)
            {
                // Unity's integer Random.Range excludes its upper bound, so passing i + 1 lets
                // position i keep its own item.
                int rnd = Random.Range(0, i + 1);
                (list[i], list[rnd]) = (list[rnd], list[i]);
            }
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame; the list is cleared at once so the
        /// rebuild does not track the old objects.
        /// </summary>
        private void ClearJobList()
        {
            foreach (var obj in spawnedItems)
            {
                if (obj != null)
                {
                    Destroy(obj);
                }
            }
            spawnedItems.Clear();
        }

        /// <summary>
        /// Entry point for a job click. The job counters go up first; then, if any "SlgJob" sub
        /// event exists, the first one is run as a scenario that returns with JobWait; otherwise
        /// Co_JobFlow plays the normal wait and result. jobStarting stays set until the view is
        /// enabled again.
        /// </summary>
        private void OnClickJob()
        {
            if (jobStarting)
            {
                return;
            }
            jobStarting = true;

            // Only the first entry of this list is used; the foreach below simply takes it and
            // breaks.
            var jobEventList = param.tbl.GetSubEventList("SlgJob");
            SubEventData jobEvent = default;

            // Both counters are raised before the branch, so they count the job whether a sub
            // event or the normal flow follows.
            param.slg.JobCount++;
            TryIncrementJobShopCountAfterE19();

            if (jobEventList.Count > 0)
            {
                foreach (var subEvent in jobEventList)
                {
                    jobEvent = subEvent;
                    break;
                }

                Close();

                // Raising the sub event's count lets table conditions tell whether it has already
                // played.
                param.tbl.SetSubEventCount(jobEvent.Id, jobEvent.Count + 1);
                slg.ExecuteResultExpression(jobEvent.ResultParam);
                slg.ExecuteResultExpression(jobEvent.ResultItem);

                // The cash result for this path is shown only when the scenario returns with
                // JobWait, which leads to ShowResult.
                slg.JumpScenario(jobEvent.Id, this, ReturnTagJobWait);
                return;
            }

            StartCoroutine(Co_JobFlow());
        }

        /// <summary>
        /// Raises JobShopCount by one, capped at 3, once Map[e19].Count&gt;=1 is true; for example
        /// 2 becomes 3 and 3 stays 3.
        /// </summary>
        private void TryIncrementJobShopCountAfterE19()
        {
            if (param == null || param.slg == null)
            {
                return;
            }

            // emptyDefault is false and a failed evaluation also gives false, so the counter does
            // not move when the expression cannot be evaluated.
            if (!EvaluateBoolExpressionSafe("Map[e19].Count>=1", false, "ShopJobCount / Map[e19].Count"))
            {
                return;
            }

            int next = Mathf.Min(param.slg.JobShopCount + 1, 3);
            param.slg.JobShopCount = next;
        }


        private void SetIntParam(string key, int value)
        {
            if (Engine == null || Engine.Param == null || string.IsNullOrEmpty(key))
            {
                return;
            }
            Engine.Param.TrySetParameter(key, value);
        }


        /// <summary>
        /// Runs the visible job: it turns off the hotkey, shows the progress panel and waits, then
        /// sends job "w21" to its own flow. Otherwise a job with a result scenario whose condition
        /// passes plays that scenario, and any other job opens the result panel and checks for a
        /// "SlgJobResult" sub event.
        /// </summary>
        private System.Collections.IEnumerator Co_JobFlow()
        {
            // Turning the hotkey off makes Update ignore the close input until the view is enabled
            // again.
            inputDeviceHotkey.enabled = false;
            hotkey.SetActive(false);

            // The job is looked up by the id the item's click handler stored in JobSelect.
            var data = param.tbl.GetJobData(param.slg.JobSelect);

            StopFocusButtonOkCoroutine();
            if (jobList != null)
            {
                jobList.SetActive(false);
            }
            if (jobProg != null)
            {
                jobProg.SetActive(true);
            }
            if (jobResult != null)
            {
                jobResult.SetActive(false);
            }

            if (jobAnimSprite != null && jobAnimSprite.Count > 0)
            {
                sound.se.PlayByKey(ReturnTagJobWait);

                // Each frame is held for one second, so the wait lasts as many seconds as there
                // are sprites; with no sprites it lasts one second.
                for (int i = 0; i < jobAnimSprite.Count; i++)
                {
                    if (jobAnim != null)
                    {
                        jobAnim.sprite = jobAnimSprite[i];
                    }
                    yield return new WaitForSeconds(1.0f);
                }
            }
            else
            {
                yield return new WaitForSeconds(1.0f);
            }

            // The progress panel is hidden before any branch, so neither the scenario path nor the
            // result path leaves it visible.
            if (jobProg != null)
            {
                jobProg.SetActive(false);
            }

            // ---------------------------------------------
            // W21漁は専用の結果処理へ進む。
            // ---------------------------------------------
            if (data.Id == "w21")
            {
                // ExecuteW21Flow applies the costs itself and then shows cash or jumps to a
                // scenario, so nothing below runs for this job.
                ExecuteW21Flow(data);
                yield break;
            }

            // The job is read again by Id before its result scenario fields are checked.
            var jobData = param.tbl.GetJobData(data.Id);
            // A result scenario plays only when its label is non-blank and its condition passes;
            // an empty ResultScenarioCond counts as true.
            if (!string.IsNullOrWhiteSpace(jobData.ResultScenario) && EvaluateResultScenarioCond(jobData))
            {
                StopJobSe();
                Close();
                PlayResultScenario(jobData);
                yield break;
            }

            // The panel is made visible before CheckJobResultScenario, so ShowResult fills a panel
            // that is already showing.
            ForceShowJobResult();
            CheckJobResultScenario();
        }

        private bool EvaluateResultScenarioCond(JobData data)
        {
            return EvaluateBoolExpressionSafe(data.ResultScenarioCond, true, $"ResultScenarioCond / JobId={data.Id}");
        }

        /// <summary>
        /// Returns the stored w21 outcome when it is already 0 to 3, and otherwise rolls a new one.
        /// Integer Random.Range excludes 4, so the roll is 0, 1, 2 or 3; a stored -1, for example,
        /// is replaced. If param.slg is missing, the roll is returned but not stored.
        /// </summary>
        private int EnsureW21ResultRolled()
        {
            int current = (param != null && param.slg != null) ? param.slg.W21Result : -1;
            if (current < 0 || current > 3)
            {
                current = Random.Range(0, 4);
                if (param != null && param.slg != null)
                {
                    param.slg.W21Result = current;
                }
            }
            return current;
        }

        /// <summary>
        /// Every case first applies the same count and action cost. Outcome 0 pays 20000 and
        /// outcome 1 pays 70000 on the result panel; outcome 2 zeroes money and outcome 3 advances
        /// two weeks, and both of those close the view and play their own scenario.
        /// </summary>
        private void ExecuteW21Flow(JobData data)
        {
            sound.se.Stop();

            // Usually returns the value rolled when the list was built, so the outcome matches
            // what was decided before the job was chosen.
            int result = EnsureW21ResultRolled();

            switch (result)
            {
                case 0:
                    ApplyCommonJobConsumption(data);
                    sound.se.PlayByKey("MoneyUp");
                    ShowW21MoneyResult(data, 20000);
                    break;

                case 1:
                    ApplyCommonJobConsumption(data);
                    sound.se.PlayByKey("JobSuccess");
                    ShowW21MoneyResult(data, 70000);
                    break;

                case 2:
                    ApplyCommonJobConsumption(data);
                    LoseAllMoney();
                    Close();
                    PlayScenarioDirect("w21Result1", ReturnTagW21LoseAll);
                    break;

                case 3:
                    ApplyCommonJobConsumption(data);
                    AdvanceTwoWeeksForW21();
                    Close();
                    PlayScenarioDirect("w21Result2", ReturnTagW21NoReward);
                    break;
            }
        }

        /// <summary>
        /// Fills the result panel for a w21 cash outcome: the reward is the base amount, both
        /// bonuses show zero, and no status or item results apply. The money is added here, and the
        /// OK button leads to OnTapOk.
        /// </summary>
        private void ShowW21MoneyResult(JobData data, int rewardMoney)
        {
            // W21漁の金額結果を表示する。
            // OnTapOk 側で NextCheckOpenMapIfNoNextWeek まで戻す。
            if (jobResult != null)
            {
                jobResult.SetActive(true);
            }

            // The great-success frame is not used for w21, so the normal frame is set.
            SetNormalResultFrame();

            if (resultBasePrice != null)
            {
                resultBasePrice.text = rewardMoney.ToString("N0") + LanguageManagerBase.Instance.LocalizeText("MoneyUnit");
            }
            if (resultStatusBounus != null)
            {
                resultStatusBounus.text = "0" + LanguageManagerBase.Instance.LocalizeText("MoneyUnit");
            }
            if (resultCompleteBouns != null)
            {
                resultCompleteBouns.text = "0" + LanguageManagerBase.Instance.LocalizeText("MoneyUnit");
            }
            if (resultTotal != null)
            {
                // Like ShowResult, the total field shows the number without the currency unit.
                resultTotal.text = rewardMoney.ToString("N0");
            }
            if (resultItem != null)
            {
                resultItem.text = "なし";
            }
            if (resultAction != null)
            {
                resultAction.text = data.Action.ToString();
            }

            AddMoney(rewardMoney);

            if (buttonOk != null)
            {
                buttonOk.onClick.RemoveAllListeners();
                buttonOk.onClick.AddListener(OnTapOk);
            }

            FocusButtonOk();
        }

        /// <summary>
        /// The shared cost of running a job: its count and same-day state are recorded, its action
        /// cost is spent, and the status display is refreshed.
        /// </summary>
        private void ApplyCommonJobConsumption(JobData data)
        {
            MarkJobExecuted(data);
            AddStatusAction(-data.Action);

            if (slg != null && slg.status != null)
            {
                slg.status.Refresh();
            }
        }

        /// <summary>
        /// Adds amount to the engine's "status_action" value and keeps it within 0 and ActionMax;
        /// for example 5 with -3 and a max of 10 gives 2, and 5 with -8 gives 0.
        /// </summary>
        private void AddStatusAction(int amount)
        {
            if (Engine == null || Engine.Param == null)
            {
                return;
            }

            int current = Engine.Param.GetParameterInt("status_action");
            // When the status table is missing the upper bound is 0, so the result is 0 whatever
            // the amount.
            int max = (param != null && param.status != null) ? param.status.ActionMax : 0;
            int next = Mathf.Clamp(current + amount, 0, max);
            Engine.Param.TrySetParameter("status_action", next);
        }

        /// <summary>
        /// Sets money to zero and refreshes the money display, if there is one.
        /// </summary>
        private void LoseAllMoney()
        {
            if (param != null && param.manage != null)
            {
                param.manage.Money = 0;
            }
            money?.Refresh();
        }

        /// <summary>
        /// Moves the calendar two weeks ahead with four weeks per month, records the previous date
        /// on both param.manage and slg.next, and raises WeekCount by 2. Example: month 5, week 3
        /// becomes week 5, which the loop turns into month 6, week 1.
        /// </summary>
        private void AdvanceTwoWeeksForW21()
        {
            if (Engine == null || Engine.Param == null)
            {
                Debug.LogWarning("[SlgJob] Engine.Param が null のため、2週間経過を反映できません。");
                return;
            }

            // This flag and the Prev/Next fields are set on slg.next for the NextJobBlack step
            // that follows the w21Result2 scenario.
            slg.next.CurrentDateUse = true;
            param.manage.MonthPrev = param.manage.Month;
            param.manage.WeekPrev = param.manage.Week;
            slg.next.CurrentMonthPrev = param.manage.Month;
            slg.next.CurrentWeekPrev = param.manage.Week;
            slg.next.CurrentMonthNext = slg.next.CurrentMonthPrev;
            slg.next.CurrentWeekNext = slg.next.CurrentWeekPrev + 2;

            // A loop handles any overflow of the week; with +2 from a week of 1 to 4 it runs at
            // most once, and the month is only increased.
            while (slg.next.CurrentWeekNext > 4)
            {
                slg.next.CurrentWeekNext -= 4;
                slg.next.CurrentMonthNext += 1;
            }

            param.manage.Month = slg.next.CurrentMonthNext;
            param.manage.Week = slg.next.CurrentWeekNext;
            param.manage.WeekCount = param.manage.WeekCount + 2;
        }

        /// <summary>
        /// Adds to the money on param.manage and refreshes the money display when one is assigned.
        /// </summary>
        private void AddMoney(int amount)
        {
            if (param != null && param.manage != null)
            {
                param.manage.Money += amount;
            }

            money?.Refresh();
        }

        /// <summary>
        /// Uses frame 0 only when the list has one and that sprite is set; otherwise the current
        /// frame stays.
        /// </summary>
        private void SetNormalResultFrame()
        {
            if (resultFrame == null || frameSprite == null || frameSprite.Count <= 0)
            {
                return;
            }
            if (frameSprite[0] != null)
            {
                resultFrame.sprite = frameSprite[0];
            }
        }

        private void PlayScenarioDirect(string scenarioName, string returnTag)
        {
            // An empty name skips the scenario and continues as if it had already returned with
            // this tag.
            if (string.IsNullOrEmpty(scenarioName))
            {
                Debug.LogWarning("[SlgJob] scenarioName is null or empty");
                ReturnToMainAfterScenario(returnTag);
                return;
            }

            slg.JumpScenario(scenarioName, this, returnTag);
        }

        /// <summary>
        /// Resolves the job's result scenario label and jumps to it with the Result tag; a blank
        /// label or a blank resolved choice is only logged.
        /// </summary>
        private void PlayResultScenario(JobData data)
        {
            if (string.IsNullOrWhiteSpace(data.ResultScenario))
            {
                Debug.LogWarning("[SlgJob] ResultScenario is null or empty. JobId=" + data.Id);
                return;
            }

            string scenario = GetResultScenarioLabel(data.ResultScenario);
            if (string.IsNullOrWhiteSpace(scenario))
            {
                Debug.LogWarning($"[SlgJob] 再生するResultScenarioが空です。JobId={data.Id}, Count={data.Count}, ResultScenario={data.ResultScenario}");
                return;
            }

            Debug.Log($"[SlgJob] PlayResultScenario JobId={data.Id}, Count={data.Count}, Scenario={scenario}");

            slg.JumpScenario(scenario, this, ReturnTagResult);
        }

        private void StopJobSe()
        {
            if (sound != null && sound.se != null)
            {
                sound.se.Stop();
            }
        }

        private void OpenJobResultViewAfterScenario()
        {
            // Reopening goes through Open, so slg shows this view again with the same previous
            // view.
            Open(cachedPrevView);

            if (inputDeviceHotkey != null)
            {
                inputDeviceHotkey.enabled = false;
            }
            if (hotkey != null)
            {
                hotkey.SetActive(false);
            }
            if (jobList != null)
            {
                jobList.SetActive(false);
            }
            if (jobProg != null)
            {
                jobProg.SetActive(false);
            }

            ForceShowJobResult();
        }

        /// <summary>
        /// Example: "Intro|Repeat" returns "Intro" until that scenario has been read, then
        /// "Repeat"; a single label is returned trimmed, and tokens after the second are ignored.
        /// </summary>
        private string GetResultScenarioLabel(string resultScenario)
        {
            // 書式:
            //   通常:「Label」
            //   分岐:「LabelA|LabelB」
            //
            // LabelA が未読なら LabelA、既読なら LabelB を再生する。
            string[] tokens = resultScenario.Split('|');

            if (tokens.Length <= 1)
            {
                return resultScenario.Trim();
            }

            // A blank first token is returned as is, and PlayResultScenario then logs it and plays
            // nothing.
            string scenarioA = tokens[0].Trim();
            string scenarioB = tokens[1].Trim();

            // Flag=ReadScenario[scenarioA].ReadFlg

            if (string.IsNullOrWhiteSpace(scenarioA) || !IsScenarioRead(scenarioA))
            {
                return scenarioA;
            }

            return scenarioB;
        }

        private bool IsScenarioRead(string label)
        {
            if (string.IsNullOrWhiteSpace(label))
            {
                return false;
            }

            // A failed evaluation counts as not read, so the first label plays again.
            return EvaluateBoolExpressionSafe($"ReadScenario[{label}].ReadFlg==true", false, $"ResultScenarioRead / {label}");
        }

        /// <summary>
        /// Called when a scenario started here ends. Each branch clears auto page and skip, stops
        /// the job sound and reopens the result panel, or for w21 moves on to the main flow. Tags
        /// not listed here are ignored.
        /// </summary>
        public void OnScenarioReturn(string returnTag)
        {
            if (returnTag == ReturnTagJobWait)
            {
                // Auto page and skip are turned off so the result screen does not inherit the
                // scenario's playback settings.
                Engine.Config.IsAutoBrPage = false;
                Engine.Config.IsSkip = false;

                StopJobSe();
                // Only the SlgJob sub-event path restarts the background music, with "Bgm04".
                sound.bgm.Stop();
                sound.bgm.Play("Bgm04");

                OpenJobResultViewAfterScenario();
                ShowResult();
                return;
            }

            // Returned from the SlgJobResult sub event; ShowResult is called directly, so that sub
            // event is not checked a second time.
            if (returnTag == ReturnTagShowResult)
            {
                Engine.Config.IsAutoBrPage = false;
                Engine.Config.IsSkip = false;

                StopJobSe();
                OpenJobResultViewAfterScenario();
                ShowResult();
                return;
            }

            // Returned from a job's own result scenario; the SlgJobResult sub event is still
            // checked before the cash result is shown.
            if (returnTag == ReturnTagResult)
            {
                Engine.Config.IsAutoBrPage = false;
                Engine.Config.IsSkip = false;

                StopJobSe();
                OpenJobResultViewAfterScenario();
                // This may jump to the sub-event scenario, which returns with ShowResult, or call
                // ShowResult at once.
                CheckJobResultScenario();
                return;
            }

            if (returnTag == ReturnTagW21LoseAll || returnTag == ReturnTagW21NoReward)
            {
                StopJobSe();
                ReturnToMainAfterScenario(returnTag);
                return;
            }
        }

        private void ReturnToMainAfterScenario(string returnTag)
        {
            // Only the two-week w21 outcome goes to NextJobBlack; the lose-all tag and the
            // empty-name fallback go to NextCheck.
            if (returnTag == ReturnTagW21NoReward)
            {
                Close();
                // 2週間経過後は SlgNext へ直接戻して black で締める。
                slg.NextJobBlack();
                return;
            }

            // 求人結果から求人リストへは戻らず、NextCheck へ進む。
            Close();
            slg.NextCheck();
        }

        /// <summary>
        /// Besides activating the panel, sets any CanvasGroup on it fully visible and interactive,
        /// so a leftover alpha or interactability setting cannot hide or lock the result.
        /// </summary>
        private void ForceShowJobResult()
        {
            if (jobResult == null)
            {
                return;
            }

            jobResult.SetActive(true);

            var cg = jobResult.GetComponent<CanvasGroup>();
            if (cg != null)
            {
                cg.alpha = 1.0f;
                cg.interactable = true;
                cg.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// Before the cash result, plays the first "SlgJobResult" sub event if one exists, raising
        /// its count and running its result expressions, and returns through ShowResult; with no
        /// such event, it shows the result directly.
        /// </summary>
        private void CheckJobResultScenario()
        {
            var jobEventList = param.tbl.GetSubEventList("SlgJobResult");
            SubEventData jobEvent = default;

            if (jobEventList.Count > 0)
            {
                foreach (var subEvent in jobEventList)
                {
                    jobEvent = subEvent;
                    break;
                }

                StopJobSe();

                Close();

                param.tbl.SetSubEventCount(jobEvent.Id, jobEvent.Count + 1);
                slg.ExecuteResultExpression(jobEvent.ResultParam);
                slg.ExecuteResultExpression(jobEvent.ResultItem);

                slg.JumpScenario(jobEvent.Id, this, ReturnTagShowResult);
                return;
            }

            ShowResult();
        }

        /// <summary>
        /// Computes and applies the pay for the selected job. Pay is the base price, plus base
        /// times the bonus parameter as a percentage, plus one more base on a great success.
        /// Example: base 1000, bonus parameter 20 and a great success give 1000 + 200 + 1000 =
        /// 2200; without the great success the total is 1200. Counts, action cost, status changes
        /// and item grants are applied here too.
        /// </summary>
        private void ShowResult()
        {
            var jobData = param.tbl.GetJobData(param.slg.JobSelect);

            sound.se.Stop();

            // Unity's Random.value lies in 0 to 1 inclusive, so a rate of 1 makes every result a
            // great success.
            bool isGreatSuccess = Random.value <= greatSuccessRate;
            // w21 never gets a great success here, which keeps its pay fixed.
            if (jobData.Id == "w21")
            {
                isGreatSuccess = false;
            }

            // SlgJobResult フレーム切替
            if (resultFrame != null && frameSprite != null)
            {
                // The sound plays only inside this block, so with no frame image or sprite list
                // the result shows in silence.
                if (isGreatSuccess)
                {
                    sound.se.PlayByKey("JobSuccess");

                    if (frameSprite.Count > 1 && frameSprite[1] != null)
                    {
                        resultFrame.sprite = frameSprite[1];
                    }
                    else if (frameSprite.Count > 0)
                    {
                        resultFrame.sprite = frameSprite[0];
                    }
                }
                else
                {
                    sound.se.PlayByKey("MoneyUp");

                    if (frameSprite.Count > 0 && frameSprite[0] != null)
                    {
                        resultFrame.sprite = frameSprite[0];
                    }
                }
            }

            // Kept as a float so the percentage bonus can be fractional before the total is
            // floored.
            float baseMoney = jobData.BasePrice;

            // ResultStatusBounusParam の値を % として基本給に加算する。
            // 空なら 0%。
            float bonusRate = 0.0f;
            if (!string.IsNullOrEmpty(jobData.ResultStatusBounusParam) &&
                Engine != null &&
                Engine.Param != null)
            {
                try
                {
                    // The parameter is read as an int percentage, so 15 means a bonus of 15% of
                    // the base price.
                    bonusRate = Engine.Param.GetParameterInt(jobData.ResultStatusBounusParam);
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning($"[SlgJob] ResultStatusBounusParam 取得失敗: {jobData.ResultStatusBounusParam}\n{e}");
                }
            }
            float statusBonus = baseMoney * (bonusRate / 100.0f);

            float frameBonus = baseMoney * (isGreatSuccess ? 1.0f : 0.0f);
            float totalMoney = baseMoney + statusBonus + frameBonus;

            // SlgJobResult 表示
            if (resultBasePrice != null)
            {
                resultBasePrice.text = baseMoney.ToString("N0") + LanguageManagerBase.Instance.LocalizeText("MoneyUnit");
            }
            if (resultStatusBounus != null)
            {
                resultStatusBounus.text = statusBonus.ToString("N0") + LanguageManagerBase.Instance.LocalizeText("MoneyUnit");
            }

            // 結果反映
            MarkJobExecuted(jobData);
            // Action is deducted and clamped before ResultStatus runs, so a statement that changes
            // status_action works from the reduced value.
            AddStatusAction(-jobData.Action);
            ApplyResultStatus(jobData.ResultStatus);
            ApplyResultItem(jobData.ResultItem, jobData.ResultItemNum);

            if (resultCompleteBouns != null)
            {
                resultCompleteBouns.text = frameBonus.ToString("N0") + LanguageManagerBase.Instance.LocalizeText("MoneyUnit");
            }
            if (resultTotal != null)
            {
                resultTotal.text = totalMoney.ToString("N0");
            }
            if (resultItem != null)
            {
                resultItem.text = string.IsNullOrEmpty(jobData.ResultItemDetail) ? "-" : jobData.ResultItemDetail;
            }
            if (resultAction != null)
            {
                resultAction.text = jobData.Action.ToString();
            }

            // The money added is floored while the labels use N0 formatting; for example a total
            // of 1419.1 adds 1419.
            AddMoney(Mathf.FloorToInt(totalMoney));

            if (slg != null && slg.status != null)
            {
                slg.status.Refresh();
            }

            if (buttonOk != null)
            {
                buttonOk.onClick.RemoveAllListeners();
                buttonOk.onClick.AddListener(OnTapOk);
            }

            FocusButtonOk();
        }

        /// <summary>
        /// Confirms the result: jumps to the "SlgJob*Return" scenario, closes the view, waits 600
        /// ms and asks slg for the next-week check that may open the map. resultConfirming stays
        /// set until the view is enabled again.
        /// </summary>
        public async void OnTapOk()
        {
            if (resultConfirming) return;
            resultConfirming = true;

            slg.JumpScenario("SlgJob*Return");
            Close();
            // The method is async void, so the caller does not wait for this delay, and errors
            // after it are not returned to the caller.
            await System.Threading.Tasks.Task.Delay(600);
            slg.NextCheckOpenMapIfNoNextWeek();
        }

        /// <summary>
        /// Clears the handle after stopping the coroutine, so a later call does not try to stop the
        /// same coroutine again.
        /// </summary>
        private void StopFocusButtonOkCoroutine()
        {
            if (focusButtonOkCoroutine != null)
            {
                StopCoroutine(focusButtonOkCoroutine);
                focusButtonOkCoroutine = null;
            }
        }

        private void FocusButtonOk()
        {
            StopFocusButtonOkCoroutine();

            // StartCoroutine cannot run on an inactive object, so a hidden view skips the focus.
            if (buttonOk == null || !isActiveAndEnabled)
            {
                return;
            }

            focusButtonOkCoroutine = StartCoroutine(CoFocusButtonOk());
        }

        /// <summary>
        /// Sets the EventSystem selection to the OK button so controller input can confirm the
        /// result. It gives up when the panel or the button is inactive or the button is not
        /// interactable.
        /// </summary>
        private System.Collections.IEnumerator CoFocusButtonOk()
        {
            // 結果表示・active/interactable更新後に2フレーム待ってからフォーカスする。
            yield return null;
            yield return null;

            // The handle is cleared on every exit path, so StopFocusButtonOkCoroutine never holds
            // a finished coroutine.
            if (jobResult == null || !jobResult.activeInHierarchy)
            {
                focusButtonOkCoroutine = null;
                yield break;
            }

            if (buttonOk == null || !buttonOk.gameObject.activeInHierarchy || !buttonOk.interactable)
            {
                focusButtonOkCoroutine = null;
                yield break;
            }

            // Forcing the layout places the button before it is selected.
            RectTransform resultRect = jobResult.GetComponent<RectTransform>();
            if (resultRect != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(resultRect);
            }

            if (EventSystem.current != null)
            {
                // Clearing the selection first makes the button count as newly selected even if it
                // was already selected.
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(buttonOk.gameObject);
            }

            focusButtonOkCoroutine = null;
        }

        /// <summary>
        /// Writes Count+1 into the job table and, for jobs with CountMax 0, sets SameDayDone; the
        /// passed data is updated only when the table reports that the write succeeded.
        /// </summary>
        private void MarkJobExecuted(JobData data)
        {

            if (param == null || param.tbl == null)
            {
                Debug.LogWarning("[SlgJob] Job Count を更新できません。");
                return;
            }

            // Example: a job with Count 2 is written as 3, which hides it in CanShowJob when its
            // CountMax is 3.
            int nextCount = data.Count + 1;

            if (param.tbl.SetJobData(data.Id, "Count", nextCount))
            {
                data.Count = nextCount;
                Debug.Log($"[SlgJob] Job Count 更新: JobId={data.Id} Count={nextCount}");
            }
            else
            {
                Debug.LogWarning($"[SlgJob] Job Count 更新失敗: JobId={data.Id} Count={nextCount}");
            }

            // SameDayDone は CountMax=0 の求人だけで使用する。
            // 実行したら同日中は非表示にする。
            // CountMax>0 の求人はここでは触らない。
            if (data.CountMax == 0)
            {
                if (param.tbl.SetJobData(data.Id, "SameDayDone", true))
                {
                    data.SameDayDone = true;
                    Debug.Log($"[SlgJob] SameDayDone=true: JobId={data.Id}");
                }
                else
                {
                    Debug.LogWarning($"[SlgJob] SameDayDone 更新失敗: JobId={data.Id}");
                }
            }
        }

        /// <summary>
        /// Runs each statement of a ResultStatus cell through the engine, then keeps each assigned
        /// parameter within 0 and its maximum. A failing statement is logged and the rest still
        /// run. Example: "status_talk+=5; status_looks-=2" changes both values, then clamps
        /// status_talk to TalkMax and status_looks to LooksMax, with 0 as the floor.
        /// </summary>
        private void ApplyResultStatus(string resultStatus)
        {
            if (string.IsNullOrWhiteSpace(resultStatus))
            {
                return;
            }

            if (Engine == null || Engine.Param == null)
            {
                Debug.LogWarning("[SlgJob] Engine または Engine.Param が null のため、ResultStatus を実行できません。");
                return;
            }

            var statements = SplitResultExpressions(resultStatus);

            // A set, so a key assigned by several statements is clamped once, after all of them
            // have run.
            var changedKeys = new HashSet<string>();

            foreach (var statement in statements)
            {
                if (string.IsNullOrWhiteSpace(statement))
                    continue;

                try
                {
                    string key = ExtractTargetKey(statement);
                    if (!string.IsNullOrEmpty(key))
                    {
                        changedKeys.Add(key);
                    }
                    ExpressionParser expression = Engine.Param.CreateExpression(statement);
                    Engine.Param.CalcExpression(expression);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(
                        $"[SlgJob] ResultStatus 実行エラー: {statement}\n" +
                        $"元データ: {resultStatus}\n" +
                        $"{e}"
                    );
                }
            }

            foreach (var key in changedKeys)
            {
                ClampStatusToMax(key);
            }
        }

        /// <summary>
        /// Splits on line breaks of any style and then on ';', trimming each piece and dropping
        /// empty ones; for example "a=1;b=2\r\nc+=3" gives three statements.
        /// </summary>
        private List<string> SplitResultExpressions(string source)
        {
            var result = new List<string>();

            if (string.IsNullOrWhiteSpace(source))
                return result;

            var normalized = source
                .Replace("\r\n", "\n")
                .Replace('\r', '\n');

            var lines = normalized.Split('\n');

            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                var parts = line.Split(';');
                foreach (var part in parts)
                {
                    var s = part.Trim();
                    if (!string.IsNullOrEmpty(s))
                    {
                        result.Add(s);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Captures a leading plain identifier followed by =, +=, -=, *= or /=; a target such as
        /// "Map[x].Count=1" does not match, so it is not clamped.
        /// </summary>
        private static readonly Regex AssignRegex =
            new Regex(@"^\s*([a-zA-Z_][a-zA-Z0-9_]*)\s*([\+\-\*/]?=)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns null for blank text or a statement without a plain assignment target, and
        /// ApplyResultStatus then does not record a key.
        /// </summary>
        private string ExtractTargetKey(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return null;
            }

            var match = AssignRegex.Match(expression);
            if (!match.Success)
            {
                return null;
            }

            return match.Groups[1].Value;
        }

        /// <summary>
        /// Reads the parameter and writes it back only when it lies outside 0 to its maximum; a
        /// failed read leaves the value unchanged.
        /// </summary>
        private void ClampStatusToMax(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            if (Engine == null || Engine.Param == null)
            {
                return;
            }

            // Keys other than the four status keys get a maximum of 100, so any parameter assigned
            // in ResultStatus is also kept within 0 to 100.
            int max = GetStatusMaxValue(key);

            int current;
            try
            {
                current = Engine.Param.GetParameterInt(key);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"[SlgJob] パラメータ取得失敗: {key}\n{e}");
                return;
            }

            // Example: status_talk at 120 with TalkMax 100 is written back as 100, and -4 becomes
            // 0.
            int next = Mathf.Clamp(current, 0, max);

            if (current != next)
            {
                if (!Engine.Param.TrySetParameter(key, next))
                {
                    Debug.LogWarning($"[SlgJob] clamp 失敗: {key} => {next}");
                }
            }
        }

        /// <summary>
        /// Returns the live maximum for a status key from param.status; it returns 100 when that
        /// table is missing or the key is not a status key.
        /// </summary>
        private int GetStatusMaxValue(string key)
        {
            // SlgStatus の runtime max を使う。
            if (param == null || param.status == null)
            {
                return 100;
            }

            // Mathf.Max keeps the maximum at 0 or more, so the Mathf.Clamp call gets a range that
            // does not start above its end.
            switch (key)
            {
                case "status_action":
                    return Mathf.Max(0, param.status.ActionMax);

                case "status_talk":
                    return Mathf.Max(0, param.status.TalkMax);

                case "status_looks":
                    return Mathf.Max(0, param.status.LooksMax);

                case "status_sake":
                    return Mathf.Max(0, param.status.SakeMax);

                default:
                    return 100;
            }
        }

        /// <summary>
        /// Adds resultItemNum to the first item whose Id matches, capping at NumMax when it is
        /// above zero; if no item matches, it logs a warning.
        /// </summary>
        private void ApplyResultItem(string resultItemId, int resultItemNum)
        {
            // Excelの ResultItem列は、表示用ではなく付与処理用のItem IDとして読む。
            // 詳細表示は ResultItemDetail列を使う。
            if (string.IsNullOrWhiteSpace(resultItemId))
            {
                return;
            }

            if (param == null || param.tbl == null)
            {
                Debug.LogWarning("[SlgJob] param または param.tbl が null のため、ResultItem を反映できません。");
                return;
            }

            List<ItemData> itemList = param.tbl.GetItemData();

            for (int i = 0; i < itemList.Count; i++)
            {
                ItemData item = itemList[i];

                if (item.Id != resultItemId)
                {
                    continue;
                }

                // Example: Num 8 plus 5 with NumMax 10 is saved as 10; with NumMax 0 the sum is
                // saved as 13.
                int nextNum = item.Num + resultItemNum;

                if (item.NumMax > 0)
                {
                    nextNum = Mathf.Min(nextNum, item.NumMax);
                }

                // The loop ends on the first match, whether or not the write succeeds, so a
                // duplicate Id further down is never updated.
                if (!param.tbl.SetItemData(item.Id, "Num", nextNum))
                {
                    Debug.LogWarning("[SlgJob] アイテム付与失敗: " + item.Id);
                    return;
                }

                Debug.Log($"[SlgJob] アイテム付与: {item.Id} +{resultItemNum} => {nextNum}");
                return;
            }

            Debug.LogWarning("[SlgJob] ResultItem に該当する ItemData が見つかりません: " + resultItemId);
        }
    }
}
