/*
 * Builds the weekly map screen, where the player picks one of two spot events or a shop, and
 * carries the chosen spot event through its scenario. Each Open runs SetupMapData, which filters
 * the sub-event table by map slot and by ids already used under the current week key. It then
 * restores saved picks or draws new ones, removes character overlaps between spot1, spot2 and the
 * shop, and persists the ids into scenario parameters; ApplyMapIcons then shows the icons. Tapping
 * a spot spends an action, records counts, runs the event's result expressions, stores love-point
 * deltas and a message, and jumps to the scenario; OnScenarioReturn dispatches on the return tag
 * to show the love-point dialog, replay the map label and restore BGM. Update handles close input,
 * gated for a few frames after the backlog opens, and swaps icon sprites when button focus
 * changes.
 */
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;
using CommonLib.View;

namespace UserScripts
{
    public class SlgMap : UguiView, IScenarioReturnReceiver
    {
        /// <summary>
        /// Scenario engine host; every GetAdv and SetAdv helper reads or writes its parameter store
        /// and does nothing, or returns a default, when it or its Engine is null.
        /// </summary>
        [Header("Ref")] [SerializeField] public Adv adv;
        /// <summary>
        /// Owner of the shared sub-UI, scenario jumps, shop, job, map and sound; much of the flow
        /// below calls it directly.
        /// </summary>
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;

        [SerializeField] public Param param;
        [SerializeField] public CommonLib.Manager.Sound sound;
        /// <summary>
        /// Dialog for the love-point summary after a spot scenario returns; when it is null the
        /// summary is skipped and the continuation runs at once.
        /// </summary>
        [SerializeField] public Dialog dialogLovePoint;

        [Header("UI")] [SerializeField] public Button buttonSpot1;
        [SerializeField] public Button buttonSpot2;
        [SerializeField] public Button buttonShop;
        /// <summary>
        /// Per-character sprite lists indexed by focus state: index 0 is used while the button is
        /// unfocused and 1 while focused, and GetSprite falls back to index 0 when index 1 is
        /// missing.
        /// </summary>
        [SerializeField] public List<Sprite> charaA;
        [SerializeField] public List<Sprite> charaB;
        [SerializeField] public List<Sprite> charaC;
        [SerializeField] public List<Sprite> charaE;
        [SerializeField] public GameObject spot1Chara;
        [SerializeField] public GameObject spot2Chara;
        [SerializeField] public GameObject shopChara;
        /// <summary>
        /// Icon slots per map location; slot i shows the i-th comma-separated character key of that
        /// location's icon string, and extra slots are hidden.
        /// </summary>
        [SerializeField] public List<Image> spot1IconImage;
        [SerializeField] public List<Image> spot2IconImage;
        [SerializeField] public List<Image> shopIconImage;

        /// <summary>
        /// Placeholder put into hidden icon images so no stale character sprite remains on them.
        /// </summary>
        [SerializeField] public Sprite transparent;
        [Header("UI Layout")] [SerializeField] private UtageCustom.SlgUiLayoutApplier uiLayoutApplier;

        /// <summary>
        /// Prefers the directly assigned Sound and falls back to the one on slg, so the BGM and SE
        /// helpers still work when only slg is wired.
        /// </summary>
        private CommonLib.Manager.Sound GetSound()
        {
            if (sound != null)
            {
                return sound;
            }

            if (slg != null)
            {
                return slg.sound;
            }

            return null;
        }


        private AdvUguiManager cachedUguiManager;
        /// <summary>
        /// Fetched lazily from slg and cached; while slg is missing or returns null, it stays null
        /// and is queried again on each access.
        /// </summary>
        private AdvUguiManager UguiManager
        {
            get
            {
                if (cachedUguiManager != null)
                {
                    return cachedUguiManager;
                }

                if (slg == null)
                {
                    return null;
                }

                cachedUguiManager = slg.GetUguiManager();
                return cachedUguiManager;
            }
        }
        /// <summary>
        /// isBacking and pendingReturnView make Back a two-step close: Back records the previous
        /// view and closes, and OnDisable reopens that view once this object is actually disabled.
        /// </summary>
        private bool isBacking;
        private UguiView pendingReturnView;

        // SubUi で逐次割り当てた地点データ（Open 時に作り直す）
        private SubEventData spot1Data;
        private SubEventData spot2Data;
        private SubEventData shopData;

        /// <summary>
        /// Refresh runs before base.Open so icons and button states are already correct when the
        /// view becomes visible; the UI status subscription made here is paired with the
        /// unsubscribe in OnDisable.
        /// </summary>
        public override void Open(UguiView prevView)
        {
            Refresh();
            if (slg != null)
            {
                slg.SubUiSetActive(true, this, uiLayoutApplier, true);
            }
            SubscribeUiStatusEvent();
            base.Open(prevView);
            slg.manual.Show(this, inputDeviceHotkey.gameObject);
        }

        /// <summary>
        /// マップデータをセットアップして表示する。
        /// </summary>
        public void Refresh()
        {
            SetupMapData();
            ApplyMapIcons();
        }

        private const string MapBgmKey = "Bgm04";

        private const string SlgMapScenarioLabel = "SlgMap";

        /// <summary>
        /// Return tags passed to slg.JumpScenario; OnScenarioReturn switches on these same strings,
        /// so changing one side alone breaks the dispatch.
        /// </summary>
        private const string ReturnTagOpenShop = "OpenShop";

        private const string ReturnTagSpotNext = "Next";

        private const string ReturnTagAfterSlgMapLabel = "AfterSlgMapLabel";

        private const string ReturnTagShopMapEvent = "ShopMapEvent";

        private const string ReturnTagAfterShopMapLabel = "AfterShopMapLabel";

        /// <summary>
        /// Scenario parameter names that persist map state across openings: the chosen id per slot,
        /// the week key of the last selection, and a comma-separated list of ids already used under
        /// that key.
        /// </summary>
        private const string ParamMapSpot1Id = "map_spot1_id";
        private const string ParamMapSpot2Id = "map_spot2_id";
        private const string ParamMapShopId = "map_shop_id";
        private const string ParamMapSelected = "map_selected";
        private const string ParamMapSpotSelectedDate = "map_spot_selected_date";
        private const string ParamMapUsedTodayIds = "map_spot_used_today_ids";

        /// <summary>
        /// Event chosen by the last spot tap; it is read within that tap and cleared at its end.
        /// </summary>
        private SubEventData target;


        /// <summary>
        /// Display names used as line prefixes in the love-point message, in the same A, B, C order
        /// as the heroine ids passed to AddHeroineLovePoint.
        /// </summary>
        private const string LovePointNameA = "のの";
        private const string LovePointNameB = "みく";
        private const string LovePointNameC = "ゆい";
        private const string HeroineIdA = "A";
        private const string HeroineIdB = "B";
        private const string HeroineIdC = "C";

        /// <summary>
        /// Message and deltas captured at tap time and consumed once by ShowLovePointDialogThen,
        /// which resets them so a repeated return adds nothing.
        /// </summary>
        private string pendingLovePointMessage;
        private int pendingLovePointDeltaA;
        private int pendingLovePointDeltaB;
        private int pendingLovePointDeltaC;

        /// <summary>
        /// Icon key strings currently shown per slot, and the focus state seen on the previous
        /// frame; UpdateSpotIconFocus reapplies sprites only when a focus flag flips.
        /// </summary>
        private string currentSpot1IconKeys;
        private string currentSpot2IconKeys;
        private string currentShopIconKeys;
        private bool wasSpot1Focused;
        private bool wasSpot2Focused;
        private bool wasShopFocused;

        /// <summary>
        /// Spot event ids that win both the fixed-pick ordering and the duplicate-character
        /// resolution, regardless of icon count or id order.
        /// </summary>
        private static readonly HashSet<string> TopPrioritySpotEventIds = new HashSet<string>
        {
            "e90", "e92", "e96"
        };
        [SerializeField] public CommonLib.EventSystem.InputDeviceHotkey inputDeviceHotkey;

        /// <summary>
        /// Excluded from the spot2 candidate pool entirely in SetupMapData.
        /// </summary>
        private const string FallbackSpot2Id = "e115";

        /// <summary>
        /// Builds the three slot selections. The week key is Month_Week, so month 4, week 2 gives
        /// "4_2"; when it differs from the stored key, or either is empty, the used list is cleared
        /// and every saved pick is redrawn. The shop is chosen first because its icon keys become
        /// the reserved set that both spots must avoid.
        /// </summary>
        private void SetupMapData()
        {
            target = default;
            ResetSpotIcons();

            // Without param the key is empty, so isSameDay is false and selection always starts
            // over.
            string curDateKey = (param != null && param.manage != null)
                ? string.Format("{0}_{1}", param.manage.Month, param.manage.Week)
                : "";
            string storedDateKey = GetAdvString(ParamMapSpotSelectedDate);
            bool isSameDay = !string.IsNullOrEmpty(storedDateKey) && storedDateKey == curDateKey;
            if (!isSameDay)
            {
                SetAdvString(ParamMapUsedTodayIds, "");
            }
            HashSet<string> usedTodayIds = ParseIdSet(GetAdvString(ParamMapUsedTodayIds));

            List<SubEventData> list = null;
            if (param != null && param.tbl != null)
            {
                list = param.tbl.GetSubEventList(SlgMapScenarioLabel);
                // Events tapped under the current week key are removed before the slot lists are
                // built, so the same event is not offered twice in one week.
                if (usedTodayIds.Count > 0)
                {
                    list = list.FindAll(e => !usedTodayIds.Contains(e.Id));
                }
            }

            spot1Data = default;
            spot2Data = default;
            shopData = default;

            var spot1List = new List<SubEventData>();
            var spot2List = new List<SubEventData>();
            var shopList = new List<SubEventData>();

            // Entries are split by their Map column; entries with no Map or an unrecognised value
            // are dropped.
            if (list != null && list.Count > 0)
            {
                foreach (var e in list)
                {
                    if (string.IsNullOrEmpty(e.Map))
                        continue;
                    if (e.Map == "spot1")
                        spot1List.Add(e);
                    else if (e.Map == "spot2")
                    {
                        if (e.Id == FallbackSpot2Id)
                            continue;
                        spot2List.Add(e);
                    }
                    else if (e.Map == "shop")
                        shopList.Add(e);
                }
            }

            string savedShopId = GetAdvString(ParamMapShopId);
            string savedSpot1Id = GetAdvString(ParamMapSpot1Id);
            string savedSpot2Id = GetAdvString(ParamMapSpot2Id);
            // 日付が替われば前回の保存値を復元せず必ず再抽選する
            bool shouldReselectShop = !isSameDay || string.IsNullOrEmpty(savedShopId);
            // Spots are redrawn together: one missing saved spot id forces both slots to be
            // reselected.
            bool shouldReselectSpot = !isSameDay || string.IsNullOrEmpty(savedSpot1Id) || string.IsNullOrEmpty(savedSpot2Id);

            // The shop id is persisted at once; when there is no shop candidate, the default null
            // Id is stored as an empty string.
            shopData = SelectShopData(list, shopList, savedShopId, shouldReselectShop);
            SetAdvString(ParamMapShopId, shopData.Id);
            // With no shop chosen the reserved set is empty, which HasSameChara treats as never
            // overlapping.
            string reservedShopIconKeys = !string.IsNullOrEmpty(shopData.Id) ? shopData.SpotShop : "";

            // Each spot is chosen against the shop only; overlaps between spot1 and spot2 are
            // handled in the next step.
            spot1Data = RestoreOrSelectSpotData(list, spot1List, savedSpot1Id, GetSpot1IconKeys, reservedShopIconKeys, shouldReselectSpot);
            spot2Data = RestoreOrSelectSpotData(list, spot2List, savedSpot2Id, GetSpot2IconKeys, reservedShopIconKeys, shouldReselectSpot);

            // Top群は常に優先、それ以外はアイコン数が多い方を優先し、同数ならイベントIDが小さい方を優先する。
            ResolveDuplicateByIdOrder(spot1List, spot2List, reservedShopIconKeys, ref spot1Data, ref spot2Data);

            // Final guard: a spot still sharing a character with the shop is redrawn from its own
            // list, or cleared when no non-conflicting candidate exists.
            spot1Data = RemoveSpotConflictWithReservedIcon(spot1Data, spot1List, GetSpot1IconKeys, reservedShopIconKeys);
            spot2Data = RemoveSpotConflictWithReservedIcon(spot2Data, spot2List, GetSpot2IconKeys, reservedShopIconKeys);

            // Storing the ids together with the week key makes the next Open in the same week
            // restore these picks instead of drawing again.
            SetAdvString(ParamMapSpot1Id, spot1Data.Id);
            SetAdvString(ParamMapSpot2Id, spot2Data.Id);
            SetAdvString(ParamMapSpotSelectedDate, curDateKey);
            SetAdvBool(ParamMapSelected, true);
        }

        /// <summary>
        /// Splits a comma list into a set of trimmed, non-empty ids; " e1, ,e2,e1" gives {e1, e2}.
        /// Null or empty input yields an empty set.
        /// </summary>
        private HashSet<string> ParseIdSet(string csv)
        {
            var set = new HashSet<string>();
            if (string.IsNullOrEmpty(csv)) return set;
            string[] ids = csv.Split(',');
            foreach (var id in ids)
            {
                string trimmed = id.Trim();
                if (!string.IsNullOrEmpty(trimmed)) set.Add(trimmed);
            }
            return set;
        }

        /// <summary>
        /// Read-modify-write of the used list; the set drops duplicates, so marking an id twice
        /// stores it once. Order in the joined string follows HashSet enumeration and carries no
        /// meaning.
        /// </summary>
        internal void MarkUsedToday(string id)
        {
            if (string.IsNullOrEmpty(id)) return;
            HashSet<string> set = ParseIdSet(GetAdvString(ParamMapUsedTodayIds));
            set.Add(id);
            SetAdvString(ParamMapUsedTodayIds, string.Join(",", set));
        }

        /// <summary>
        /// A saved same-week shop is restored if its id is still in the filtered table list.
        /// Otherwise the non-random shop entry with the lowest id wins, and a random entry is drawn
        /// only when there is no such entry.
        /// </summary>
        private SubEventData SelectShopData(List<SubEventData> allList, List<SubEventData> shopList, string savedShopId, bool shouldReselect)
        {
            if (!shouldReselect && !string.IsNullOrEmpty(savedShopId))
            {
                SubEventData saved = FindSubEventDataById(allList, savedShopId);
                if (!string.IsNullOrEmpty(saved.Id)) return saved;
            }

            SubEventData fixedData = SelectFixedSubEventData(shopList);
            SubEventData selected = SelectSubEventData(shopList);
            if (!string.IsNullOrEmpty(fixedData.Id) && fixedData.Id != selected.Id)
            {
                selected = fixedData;
            }
            return selected;
        }

        /// <summary>
        /// A fixed, non-random spot entry that avoids the shop's characters always takes
        /// precedence, even over a saved same-week pick. Otherwise the saved pick is kept if it is
        /// still listed and does not overlap the shop; failing that, a random non-conflicting entry
        /// is drawn, or default when none exists.
        /// </summary>
        private SubEventData RestoreOrSelectSpotData(List<SubEventData> allList, List<SubEventData> spotList, string savedId, System.Func<SubEventData, string> getIconKeys, string reservedIconKeys, bool shouldReselect)
        {
            SubEventData fixedData = SelectFixedSubEventDataAvoidingIcon(spotList, getIconKeys, reservedIconKeys);
            if (!string.IsNullOrEmpty(fixedData.Id))
            {
                return fixedData;
            }
            if (!shouldReselect && !string.IsNullOrEmpty(savedId))
            {
                SubEventData saved = FindSubEventDataById(allList, savedId);
                if (!string.IsNullOrEmpty(saved.Id) && !HasSameChara(getIconKeys(saved), reservedIconKeys))
                {
                    return saved;
                }
            }
            return SelectSubEventDataAvoidingIcon(spotList, getIconKeys, reservedIconKeys, false);
        }

        /// <summary>
        /// Returns current unchanged when it is empty, when nothing is reserved, or when there is
        /// no overlap; only an overlapping pick is replaced by a fresh draw that avoids the
        /// reserved keys.
        /// </summary>
        private SubEventData RemoveSpotConflictWithReservedIcon(SubEventData current, List<SubEventData> spotList, System.Func<SubEventData, string> getIconKeys, string reservedIconKeys)
        {
            if (string.IsNullOrEmpty(current.Id)) return current;
            if (string.IsNullOrEmpty(reservedIconKeys)) return current;
            string icons = getIconKeys(current);
            if (!HasSameChara(icons, reservedIconKeys)) return current;
            return SelectSubEventDataAvoidingIcon(spotList, getIconKeys, reservedIconKeys, false);
        }

        /// <summary>
        /// Selector delegates let the shared selection helpers read the icon column that belongs to
        /// each slot.
        /// </summary>
        private string GetSpot1IconKeys(SubEventData data)
        {
            return data.Spot1;
        }

        private string GetSpot2IconKeys(SubEventData data)
        {
            return data.Spot2;
        }

        /// <summary>
        /// Linear search returning the first match; default, with a null Id, means not found, and
        /// callers test for it with IsNullOrEmpty.
        /// </summary>
        private SubEventData FindSubEventDataById(List<SubEventData> list, string id)
        {
            if (list == null || string.IsNullOrEmpty(id)) return default;
            foreach (SubEventData e in list)
                if (e.Id == id) return e;
            return default;
        }

        /// <summary>
        /// Returns an empty string when the engine is unavailable, which SetupMapData reads as
        /// nothing saved.
        /// </summary>
        internal string GetAdvString(string paramName)
        {
            if (adv == null || adv.Engine == null) return "";
            return adv.Engine.Param.GetParameterString(paramName);
        }

        private bool GetAdvBool(string paramName)
        {
            if (adv == null || adv.Engine == null) return false;
            return adv.Engine.Param.GetParameterBoolean(paramName);
        }

        /// <summary>
        /// Null is stored as an empty string, so the ids of default SubEventData values persist as
        /// empty.
        /// </summary>
        internal void SetAdvString(string paramName, string value)
        {
            if (adv == null || adv.Engine == null) return;
            adv.Engine.Param.SetParameter(paramName, value ?? "");
        }

        private void SetAdvBool(string paramName, bool value)
        {
            if (adv == null || adv.Engine == null) return;
            adv.Engine.Param.SetParameter(paramName, value);
        }

        /// <summary>
        /// A slot shows icons only when it has both an id and keys in its own column. Spot buttons
        /// are enabled by id alone; the shop button's interactable state is not changed here.
        /// </summary>
        private void ApplyMapIcons()
        {
            if (!string.IsNullOrEmpty(spot1Data.Id) && !string.IsNullOrEmpty(spot1Data.Spot1))
                currentSpot1IconKeys = spot1Data.Spot1;
            else
                currentSpot1IconKeys = null;

            if (!string.IsNullOrEmpty(spot2Data.Id) && !string.IsNullOrEmpty(spot2Data.Spot2))
                currentSpot2IconKeys = spot2Data.Spot2;
            else
                currentSpot2IconKeys = null;

            if (!string.IsNullOrEmpty(shopData.Id) && !string.IsNullOrEmpty(shopData.SpotShop))
                currentShopIconKeys = shopData.SpotShop;
            else
                currentShopIconKeys = null;

            // Focus flags reset to false to match the index-0 sprites applied below; if a button
            // is already selected, the next UpdateSpotIconFocus detects the change and switches
            // that slot to index 1.
            wasSpot1Focused = false;
            wasSpot2Focused = false;
            wasShopFocused = false;

            ApplySpotIcons(currentSpot1IconKeys, spot1IconImage, 0);
            ApplySpotIcons(currentSpot2IconKeys, spot2IconImage, 0);
            ApplySpotIcons(currentShopIconKeys, shopIconImage, 0);

            SetIconRootActive(spot1Chara, currentSpot1IconKeys);
            SetIconRootActive(spot2Chara, currentSpot2IconKeys);
            SetIconRootActive(shopChara, currentShopIconKeys);

            if (buttonSpot2 != null) buttonSpot2.interactable = !string.IsNullOrEmpty(spot2Data.Id);
            if (buttonSpot1 != null) buttonSpot1.interactable = !string.IsNullOrEmpty(spot1Data.Id);
        }

        private void SetIconRootActive(GameObject root, string iconKeys)
        {
            if (root == null) return;
            root.SetActive(!string.IsNullOrEmpty(iconKeys));
        }

        /// <summary>
        /// Runs when Close deactivates the view. A pending Back reopens the previous view here,
        /// after this view is inactive; any other disable just clears the back state so a later
        /// close cannot reopen an old view.
        /// </summary>
        private void OnDisable()
        {
            UnsubscribeUiStatusEvent();

            if (isBacking && pendingReturnView != null)
            {
                UguiView origin = pendingReturnView;
                pendingReturnView = null;
                isBacking = false;
                origin.Open();
            }
            else
            {
                isBacking = false;
                pendingReturnView = null;
            }
        }

        /// <summary>
        /// Hides every icon and icon root before selection, so a slot left without data stays
        /// hidden.
        /// </summary>
        private void ResetSpotIcons()
        {
            ResetIconList(spot1IconImage);
            ResetIconList(spot2IconImage);
            ResetIconList(shopIconImage);
            if (spot1Chara != null) spot1Chara.SetActive(false);
            if (spot2Chara != null) spot2Chara.SetActive(false);
            if (shopChara != null) shopChara.SetActive(false);
        }

        private void ResetIconList(List<Image> images)
        {
            if (images == null) return;
            foreach (Image image in images)
            {
                if (image == null) continue;
                image.sprite = transparent;
                image.enabled = false;
                image.gameObject.SetActive(false);
            }
        }

        private void SubscribeUiStatusEvent()
        {
            if (slg == null) return;
            slg.SubscribeUiStatusEvent(OnUiStatusChanged);
        }

        private void UnsubscribeUiStatusEvent()
        {
            if (slg == null) return;
            slg.UnsubscribeUiStatusEvent(OnUiStatusChanged);
        }

        /// <summary>
        /// When the backlog opens, close input is ignored through a frame at least one ahead; with
        /// the default of 2 and frameCount 100, input is ignored through frame 102.
        /// </summary>
        private void OnUiStatusChanged()
        {
            AdvUguiManager uguiManager = UguiManager;
            if (uguiManager == null) return;
            if (uguiManager.Status == AdvUiManager.UiStatus.Backlog)
            {
                suppressGuiCloseUntilFrame = Time.frameCount + Mathf.Max(1, ignoreCloseInputFramesAfterBacklog);
            }
        }



        /// <summary>
        /// Frames to ignore close input after the backlog opens; values below 1 are raised to 1.
        /// </summary>
        [Header("Backlog Close Debounce")]
        [SerializeField] private int ignoreCloseInputFramesAfterBacklog = 2;
        /// <summary>
        /// -1 lets input through from the first frame.
        /// </summary>
        private int suppressGuiCloseUntilFrame = -1;

        /// <summary>
        /// Close input is ignored while the message window is hidden, during the post-backlog
        /// window, or when back input was already consumed elsewhere; these early returns also skip
        /// the icon focus update for that frame.
        /// </summary>
        protected virtual void Update()
        {
            AdvUguiManager uguiManager = UguiManager;
            if (uguiManager != null && uguiManager.Status == AdvUiManager.UiStatus.HideMessageWindow)
            {
                return;
            }

            if (Time.frameCount <= suppressGuiCloseUntilFrame)
            {
                return;
            }

            if (CommonLib.View.BackInputConsumeGuard.IsConsumed())
            {
                return;
            }

            if (InputUtil.IsInputGuiClose())
            {
                Back();
            }

            UpdateSpotIconFocus();
        }

        /// <summary>
        /// Compares numerically when both ids parse as int, then by the number from the first digit
        /// onward when both have one, otherwise ordinally. For example, "e9" against "e10" compares
        /// 9 with 10, so e9 sorts first, unlike plain ordinal order.
        /// </summary>
        private int CompareId(string a, string b)
        {
            if (int.TryParse(a, out int numA) && int.TryParse(b, out int numB))
            {
                return numA.CompareTo(numB);
            }

            if (TryExtractTrailingNumber(a, out int trailA) && TryExtractTrailingNumber(b, out int trailB))
            {
                return trailA.CompareTo(trailB);
            }

            return string.Compare(a, b, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Takes everything from the first digit to the end, so "e12" gives 12, while "e1x" fails
        /// to parse and returns false.
        /// </summary>
        private static bool TryExtractTrailingNumber(string id, out int number)
        {
            number = 0;
            if (string.IsNullOrEmpty(id)) return false;
            int i = 0;
            while (i < id.Length && !char.IsDigit(id[i])) i++;
            if (i >= id.Length) return false;
            return int.TryParse(id.Substring(i), out number);
        }

        /// <summary>
        /// When spot1 and spot2 share a character, keeps one and redraws the other from candidates
        /// that avoid both the kept spot and the shop. The kept side is the Top-group member, else
        /// the one with more icon characters, else the smaller id, with spot1 winning ties. If no
        /// candidate remains, the losing slot is cleared and the method returns.
        /// </summary>
        private void ResolveDuplicateByIdOrder(
            List<SubEventData> spot1List, List<SubEventData> spot2List, string reservedIconKeys,
            ref SubEventData spot1Data, ref SubEventData spot2Data)
        {
            // 再抽選は最大10回に制限する。
            const int maxAttempts = 10;
            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                // An empty id or an empty icon column leaves nothing to compare, so the current
                // picks stand.
                if (string.IsNullOrEmpty(spot1Data.Id)) return;
                if (string.IsNullOrEmpty(spot2Data.Id)) return;
                if (string.IsNullOrEmpty(spot1Data.Spot1)) return;
                if (string.IsNullOrEmpty(spot2Data.Spot2)) return;
                if (!HasSameChara(spot1Data.Spot1, spot2Data.Spot2)) return;

                bool s1Top = TopPrioritySpotEventIds.Contains(spot1Data.Id);
                bool s2Top = TopPrioritySpotEventIds.Contains(spot2Data.Id);
                bool pickSpot1;
                if (s1Top != s2Top)
                {
                    pickSpot1 = s1Top;
                }
                else
                {
                    // CountIconChars takes the largest item count across all three icon columns,
                    // not just the slot's own column.
                    int i1 = CountIconChars(spot1Data);
                    int i2 = CountIconChars(spot2Data);
                    if (i1 != i2)
                    {
                        pickSpot1 = i1 > i2;
                    }
                    else
                    {
                        // 同数ならイベントIDが小さい方を優先
                        pickSpot1 = CompareId(spot1Data.Id, spot2Data.Id) <= 0;
                    }
                }

                if (pickSpot1)
                {
                    string preferred = spot1Data.Spot1;
                    var otherCandidates = new List<SubEventData>();
                    foreach (var e in spot2List)
                    {
                        if (string.IsNullOrEmpty(e.Spot2)) continue;
                        if (HasSameChara(e.Spot2, reservedIconKeys)) continue;
                        if (HasSameChara(preferred, e.Spot2)) continue;
                        otherCandidates.Add(e);
                    }
                    if (otherCandidates.Count <= 0)
                    {
                        spot2Data = default;
                        return;
                    }
                    spot2Data = SelectSubEventData(otherCandidates);
                }
                else
                {
                    string preferred = spot2Data.Spot2;
                    var otherCandidates = new List<SubEventData>();
                    foreach (var e in spot1List)
                    {
                        if (string.IsNullOrEmpty(e.Spot1)) continue;
                        if (HasSameChara(e.Spot1, reservedIconKeys)) continue;
                        if (HasSameChara(e.Spot1, preferred)) continue;
                        otherCandidates.Add(e);
                    }
                    if (otherCandidates.Count <= 0)
                    {
                        spot1Data = default;
                        return;
                    }
                    spot1Data = SelectSubEventData(otherCandidates);
                }
            }
        }

        /// <summary>
        /// True when the two comma lists share any trimmed key; "A,B" and "B ,C" share B. Either
        /// side empty gives false, so an empty reserved set accepts every candidate.
        /// </summary>
        private bool HasSameChara(string a, string b)
        {
            if (string.IsNullOrEmpty(a)) return false;
            if (string.IsNullOrEmpty(b)) return false;

            var charaSetA = new HashSet<string>();
            foreach (string id in a.Split(','))
            {
                string trimmed = id.Trim();
                if (!string.IsNullOrEmpty(trimmed)) charaSetA.Add(trimmed);
            }
            foreach (string id in b.Split(','))
            {
                string trimmed = id.Trim();
                if (!string.IsNullOrEmpty(trimmed) && charaSetA.Contains(trimmed)) return true;
            }
            return false;
        }

        /// <summary>
        /// Polls the EventSystem selection each frame and switches a slot's icons between sprite
        /// index 0 and 1 only on a focus change, so sprites are not rewritten every frame.
        /// </summary>
        private void UpdateSpotIconFocus()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            bool spot1Focused = buttonSpot1 != null && selected == buttonSpot1.gameObject;
            bool spot2Focused = buttonSpot2 != null && selected == buttonSpot2.gameObject;
            bool shopFocused = buttonShop != null && selected == buttonShop.gameObject;

            if (spot1Focused != wasSpot1Focused)
            {
                wasSpot1Focused = spot1Focused;
                ApplySpotIcons(currentSpot1IconKeys, spot1IconImage, spot1Focused ? 1 : 0);
            }

            if (spot2Focused != wasSpot2Focused)
            {
                wasSpot2Focused = spot2Focused;
                ApplySpotIcons(currentSpot2IconKeys, spot2IconImage, spot2Focused ? 1 : 0);
            }

            if (shopFocused != wasShopFocused)
            {
                wasShopFocused = shopFocused;
                ApplySpotIcons(currentShopIconKeys, shopIconImage, shopFocused ? 1 : 0);
            }
        }

        /// <summary>
        /// Maps key i to image i. Images beyond the key count are hidden, a key with no sprite
        /// (unknown key or empty list) hides its image, and keys beyond the image count are not
        /// shown.
        /// </summary>
        private void ApplySpotIcons(string iconKeys, List<Image> iconImages, int spriteIndex)
        {
            if (iconImages == null) return;

            string[] keys = string.IsNullOrEmpty(iconKeys) ? new string[0] : iconKeys.Split(',');
            for (int i = 0; i < iconImages.Count; i++)
            {
                Image image = iconImages[i];
                if (image == null) continue;

                if (i >= keys.Length)
                {
                    image.sprite = transparent;
                    image.enabled = false;
                    image.gameObject.SetActive(false);
                    continue;
                }

                string key = keys[i].Trim();
                Sprite sprite = GetCharaSprite(key, spriteIndex);
                image.sprite = sprite != null ? sprite : transparent;
                image.enabled = sprite != null;
                image.gameObject.SetActive(sprite != null);
            }
        }

        /// <summary>
        /// Only keys A, B, C and E have sprites; any other key hides its icon.
        /// </summary>
        private Sprite GetCharaSprite(string key, int spriteIndex)
        {
            switch (key)
            {
                case "A": return GetSprite(charaA, spriteIndex);
                case "B": return GetSprite(charaB, spriteIndex);
                case "C": return GetSprite(charaC, spriteIndex);
                case "E": return GetSprite(charaE, spriteIndex);
                default: return null;
            }
        }

        /// <summary>
        /// An out-of-range index falls back to the first sprite, so a list with one sprite shows
        /// the same icon whether or not the button is focused.
        /// </summary>
        private Sprite GetSprite(List<Sprite> sprites, int spriteIndex)
        {
            if (sprites == null || sprites.Count == 0) return null;
            if (spriteIndex >= 0 && spriteIndex < sprites.Count) return sprites[spriteIndex];
            return sprites[0];
        }

        /// <summary>
        /// Draw order: a non-random entry with the lowest id is returned outright. Otherwise
        /// deprioritized repeats are set aside unless they are all that remains, the pool narrows
        /// to entries with at least two icon characters when any exist, and one is picked
        /// uniformly, since Random.Range excludes its int upper bound.
        /// </summary>
        private SubEventData SelectSubEventData(List<SubEventData> list)
        {
            if (list == null || list.Count == 0) return default;

            SubEventData fixedData = SelectFixedSubEventData(list);
            if (!string.IsNullOrEmpty(fixedData.Id))
                return fixedData;

            List<SubEventData> notDeprioritized = list.FindAll(e => !IsDeprioritizedRepeat(e));
            List<SubEventData> candidates = notDeprioritized.Count > 0 ? notDeprioritized : list;

            List<SubEventData> filtered = candidates.FindAll(e => CountIconChars(e) >= 2);
            if (filtered.Count > 0) candidates = filtered;
            int index = UnityEngine.Random.Range(0, candidates.Count);
            return candidates[index];
        }

        /// <summary>
        /// Counts the non-empty items in each icon column and returns the largest; Spot1 "A,B" with
        /// SpotShop "C" gives 2.
        /// </summary>
        private static int CountIconChars(SubEventData data)
        {
            int spot1 = CountCsvItems(data.Spot1);
            int spot2 = CountCsvItems(data.Spot2);
            int shop = CountCsvItems(data.SpotShop);
            return System.Math.Max(System.Math.Max(System.Math.Max(0, spot1), spot2), shop);
        }

        private static int CountCsvItems(string csv)
        {
            if (string.IsNullOrEmpty(csv)) return 0;
            int n = 0;
            foreach (string part in csv.Split(','))
            {
                if (!string.IsNullOrEmpty(part.Trim())) n++;
            }
            return n;
        }

        /// <summary>
        /// An entry is a deprioritized repeat when it has already run at least once and its
        /// CountCond parses to 0; a missing or non-numeric CountCond never deprioritizes it.
        /// </summary>
        private static bool IsDeprioritizedRepeat(SubEventData data)
        {
            if (data.Count < 1) return false;
            int cond;
            return int.TryParse(data.CountCond, out cond) && cond == 0;
        }

        /// <summary>
        /// Entries with Random false are fixed picks; the one with the smallest id by CompareId
        /// wins.
        /// </summary>
        private SubEventData SelectFixedSubEventData(List<SubEventData> list)
        {
            if (list == null || list.Count == 0) return default;
            List<SubEventData> fixedCandidates = list.FindAll(e => !e.Random);
            if (fixedCandidates.Count <= 0) return default;

            // IDの小さいイベントから順番に固定選択する
            fixedCandidates.Sort((a, b) => CompareId(a.Id, b.Id));
            return fixedCandidates[0];
        }

        /// <summary>
        /// With no keys to avoid, this is a plain SelectSubEventData. Otherwise entries with an
        /// empty column or a shared character are dropped; if none survive, the result is default
        /// unless allowFallbackToConflict allows drawing from the whole list.
        /// </summary>
        private SubEventData SelectSubEventDataAvoidingIcon(List<SubEventData> list, System.Func<SubEventData, string> getIconKeys, string avoidIconKeys, bool allowFallbackToConflict)
        {
            if (list == null || list.Count == 0) return default;
            if (string.IsNullOrEmpty(avoidIconKeys)) return SelectSubEventData(list);

            var filtered = new List<SubEventData>();
            foreach (SubEventData e in list)
            {
                string keys = getIconKeys(e);
                if (string.IsNullOrEmpty(keys)) continue;
                if (HasSameChara(keys, avoidIconKeys)) continue;
                filtered.Add(e);
            }
            if (filtered.Count > 0) return SelectSubEventData(filtered);
            return allowFallbackToConflict ? SelectSubEventData(list) : default;
        }

        /// <summary>
        /// 固定指名バージョン（avoidIconKeysと同じ人物を含む固定候補を除き、Top群を優先して最小IDを返す）
        /// </summary>
        private SubEventData SelectFixedSubEventDataAvoidingIcon(List<SubEventData> list, System.Func<SubEventData, string> getIconKeys, string avoidIconKeys)
        {
            // Random entries, entries with no keys in this slot's column, and entries overlapping
            // the avoid keys never become fixed picks.
            if (list == null || list.Count == 0) return default;
            var fixedCandidates = new List<SubEventData>();
            foreach (SubEventData e in list)
            {
                if (e.Random) continue;
                string keys = getIconKeys(e);
                if (string.IsNullOrEmpty(keys)) continue;
                if (HasSameChara(keys, avoidIconKeys)) continue;
                fixedCandidates.Add(e);
            }
            if (fixedCandidates.Count <= 0) return default;
            fixedCandidates.Sort((a, b) =>
            {
                // 強本命(Top群)は必ず先に選ぶ。
                bool topA = TopPrioritySpotEventIds.Contains(a.Id);
                bool topB = TopPrioritySpotEventIds.Contains(b.Id);
                if (topA != topB) return topA ? -1 : 1;
                // 本命が無い場合は従来通りIDの小さいイベントから順番に固定選択する。
                return CompareId(a.Id, b.Id);
            });
            return fixedCandidates[0];
        }

        /// <summary>
        /// Hides the shared sub-UI before closing, passing a null layout where Open passes the
        /// layout applier.
        /// </summary>
        public override void Close()
        {
            if (slg != null)
            {
                slg.SubUiSetActive(false, this, null, true);
            }
            base.Close();
        }

        /// <summary>
        /// Only the first call takes effect until OnDisable clears isBacking, so repeated close
        /// input during a close reopens prevView just once.
        /// </summary>
        public override void Back()
        {
            if (CommonLib.View.BackInputConsumeGuard.IsConsumed()) return;
            if (isBacking) return;
            isBacking = true;
            pendingReturnView = prevView;
            Close();
        }

        public override void OnTapBack()
        {
            if (CommonLib.View.BackInputConsumeGuard.IsConsumed()) return;
            Back();
        }

        /// <summary>
        /// Closes the map and hands this view to the shop as the view it was opened from.
        /// </summary>
        public void OnTapShop()
        {
            if (slg == null || slg.shop == null) return;
            Close();
            slg.shop.OpenFromMap(this);
        }

        private void ClearShopSelectedDataCache()
        {
            SetAdvString(ParamMapShopId, "");
            shopData = default;
            target = default;
            currentShopIconKeys = null;
            wasShopFocused = false;
        }

        public void OnTapJob()
        {
            Close();
            if (slg != null && slg.job != null)
            {
                slg.job.Open(this);
            }
        }

        /// <summary>
        /// Order matters: the view closes, one action is spent, the slot counter and the event's
        /// run count rise, the id is marked used for the week, result expressions run, and the
        /// love-point message and deltas are captured before the jump. The selection cache is
        /// cleared last, after target has been read.
        /// </summary>
        public void OnTapSpot1()
        {
            if (string.IsNullOrEmpty(spot1Data.Id)) return;
            target = spot1Data;
            Close();
            param.status.Action -= 1;
            param.slg.MapSpot1Count++;
            param.tbl.SetSubEventCount(target.Id, target.Count + 1);
            MarkUsedToday(target.Id);
            slg.ExecuteResultExpression(target.ResultParam);
            slg.ExecuteResultExpression(target.ResultItem);
            pendingLovePointMessage = BuildLovePointMessage(target);
            CapturePendingLovePointDeltas(target);
            slg.JumpScenario(target.Id, this, ReturnTagSpotNext);
            ClearSpotSelectedDataCache();
        }

        /// <summary>
        /// Same sequence as OnTapSpot1 for the second slot, counted in MapSpot2Count.
        /// </summary>
        public void OnTapSpot2()
        {
            if (string.IsNullOrEmpty(spot2Data.Id)) return;
            target = spot2Data;
            Close();
            param.status.Action -= 1;
            param.slg.MapSpot2Count++;
            param.tbl.SetSubEventCount(target.Id, target.Count + 1);
            MarkUsedToday(target.Id);
            slg.ExecuteResultExpression(target.ResultParam);
            slg.ExecuteResultExpression(target.ResultItem);
            pendingLovePointMessage = BuildLovePointMessage(target);
            CapturePendingLovePointDeltas(target);
            slg.JumpScenario(target.Id, this, ReturnTagSpotNext);
            ClearSpotSelectedDataCache();
        }

        /// <summary>
        /// Clearing both saved ids makes the next SetupMapData reselect spots even within the same
        /// week; the used list still keeps the tapped event out.
        /// </summary>
        private void ClearSpotSelectedDataCache()
        {
            SetAdvString(ParamMapSpot1Id, "");
            SetAdvString(ParamMapSpot2Id, "");
            spot1Data = default;
            spot2Data = default;
            target = default;
            currentSpot1IconKeys = null;
            currentSpot2IconKeys = null;
            wasSpot1Focused = false;
            wasSpot2Focused = false;
        }

        private void StopBgm()
        {
            CommonLib.Manager.Sound s = GetSound();
            if (s == null || s.bgm == null) return;
            s.bgm.Stop();
        }

        /// <summary>
        /// Stops first so the map track restarts from the beginning.
        /// </summary>
        private void PlayMapBgm()
        {
            CommonLib.Manager.Sound s = GetSound();
            if (s == null || s.bgm == null) return;
            s.bgm.Stop();
            s.bgm.Play(MapBgmKey);
        }

        /// <summary>
        /// Dispatches on the tag given to JumpScenario. A spot return shows the love-point result
        /// and then replays the map label with AfterSlgMapLabel, whose return restores the map BGM
        /// only while actions remain and lets slg decide whether to reopen the map. The shop-event
        /// path also plays the map label, then reopens slg.map. Unknown tags are ignored.
        /// </summary>
        public void OnScenarioReturn(string returnTag)
        {
            if (slg == null) return;

            switch (returnTag)
            {
                case ReturnTagOpenShop:
                    StopBgm();
                    if (slg.shop != null)
                    {
                        slg.shop.Open();
                    }
                    break;
                case ReturnTagSpotNext:
                    ShowLovePointDialogThen(ProceedAfterSpotScenario);
                    break;
                case ReturnTagAfterSlgMapLabel:
                    if (param != null && param.status != null && param.status.Action > 0)
                    {
                        PlayMapBgm();
                    }
                    slg.NextCheckOpenMapIfNoNextWeek();
                    break;
                case ReturnTagShopMapEvent:
                    StopBgm();
                    slg.JumpScenario(SlgMapScenarioLabel, this, ReturnTagAfterShopMapLabel);
                    break;
                case ReturnTagAfterShopMapLabel:
                    PlayMapBgm();
                    if (slg.map != null)
                    {
                        slg.map.Open();
                    }
                    break;
            }
        }

        /// <summary>
        /// Stops the current track before the map label scenario runs.
        /// </summary>
        private void ProceedAfterSpotScenario()
        {
            StopBgm();
            slg.JumpScenario(SlgMapScenarioLabel, this, ReturnTagAfterSlgMapLabel);
        }

        /// <summary>
        /// Deltas are applied even when no dialog is shown, so love points change in skip mode or
        /// with no dialog assigned; the message is consumed so it cannot appear twice. When a
        /// dialog is shown, onOk is passed to its Alert instead of being invoked here.
        /// </summary>
        private void ShowLovePointDialogThen(UnityAction onOk)
        {
            ApplyPendingLovePointDeltas();
            string message = pendingLovePointMessage;
            pendingLovePointMessage = null;
            if (string.IsNullOrEmpty(message) || dialogLovePoint == null || IsAdvSkip())
            {
                if (onOk != null) onOk.Invoke();
                return;
            }

            CommonLib.Manager.Sound s = GetSound();
            if (s != null && s.se != null)
            {
                s.se.PlayByKey("Dialog");
            }
            dialogLovePoint.Alert(message, onOk);
        }

        private bool IsAdvSkip()
        {
            return adv != null && adv.Engine != null && adv.Engine.Config != null && adv.Engine.Config.IsSkip;
        }

        /// <summary>
        /// Empty or non-numeric values give 0, so only numeric results change love points.
        /// </summary>
        private void CapturePendingLovePointDeltas(SubEventData data)
        {
            pendingLovePointDeltaA = ParseLovePointDelta(data.ResultParamA);
            pendingLovePointDeltaB = ParseLovePointDelta(data.ResultParamB);
            pendingLovePointDeltaC = ParseLovePointDelta(data.ResultParamC);
        }

        private void ApplyPendingLovePointDeltas()
        {
            int deltaA = pendingLovePointDeltaA;
            int deltaB = pendingLovePointDeltaB;
            int deltaC = pendingLovePointDeltaC;
            pendingLovePointDeltaA = 0;
            pendingLovePointDeltaB = 0;
            pendingLovePointDeltaC = 0;
            if (slg == null) return;
            slg.AddHeroineLovePoint(HeroineIdA, deltaA);
            slg.AddHeroineLovePoint(HeroineIdB, deltaB);
            slg.AddHeroineLovePoint(HeroineIdC, deltaC);
        }

        /// <summary>
        /// Trims the value and parses it as int; anything unparseable, including values that
        /// overflow int, yields 0.
        /// </summary>
        internal static int ParseLovePointDelta(string rawValue)
        {
            if (string.IsNullOrEmpty(rawValue)) return 0;
            string trimmed = rawValue.Trim();
            if (string.IsNullOrEmpty(trimmed)) return 0;
            int value;
            if (!int.TryParse(trimmed, out value)) return 0;
            return value;
        }

        /// <summary>
        /// Lines appear in A, B, C order and the trailing newline is trimmed; with no lines the
        /// result is empty, which skips the dialog.
        /// </summary>
        private string BuildLovePointMessage(SubEventData data)
        {
            var sb = new StringBuilder();
            AppendLovePointLine(sb, LovePointNameA, data.ResultParamA);
            AppendLovePointLine(sb, LovePointNameB, data.ResultParamB);
            AppendLovePointLine(sb, LovePointNameC, data.ResultParamC);
            string message = sb.ToString().TrimEnd('\n');
            if (string.IsNullOrEmpty(message)) return string.Empty;
            return message;
        }

        /// <summary>
        /// Numeric values are shown in steps of five, with integer division truncating toward zero:
        /// 12 gives level 2, shown as full-width ＋２; 4 or -4 give level 0 and no line; -7 gives -1,
        /// shown as －１. Non-numeric text is shown unchanged after the name.
        /// </summary>
        private void AppendLovePointLine(StringBuilder sb, string name, string rawValue)
        {
            if (string.IsNullOrEmpty(rawValue)) return;
            string trimmed = rawValue.Trim();
            if (string.IsNullOrEmpty(trimmed)) return;

            int value;
            if (int.TryParse(trimmed, out value))
            {
                int level = value / 5;
                if (level == 0) return;
                string sign = level > 0 ? "＋" : "－";
                sb.Append(name).Append('\u3000')
                    .Append(LanguageManagerBase.Instance.LocalizeText("DialogMapLovePointUp"))
                    .Append(sign)
                    .Append(ToFullWidthDigits(Mathf.Abs(level)))
                    .Append('\n');
                return;
            }

            sb.Append(name).Append('\u3000').Append(trimmed).Append('\n');
        }

        /// <summary>
        /// Replaces ASCII digits with full-width forms by offset from '０', so 12 becomes １２;
        /// callers pass Abs(level), so no sign arrives here.
        /// </summary>
        private static string ToFullWidthDigits(int number)
        {
            string text = number.ToString(CultureInfo.InvariantCulture);
            var sb = new StringBuilder(text.Length);
            foreach (char ch in text)
            {
                sb.Append(ch >= '0' && ch <= '9' ? (char)(ch - '0' + '０') : ch);
            }
            return sb.ToString();
        }
    }
}
