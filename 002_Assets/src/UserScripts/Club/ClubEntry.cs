/*
 * Runs the club entrance as a chain of scenario jumps. Open resets the club's per-visit values and
 * jumps to an entry scenario, and each scenario comes back through OnScenarioReturn with a tag
 * that picks the next step. The steps are Select (entry buttons and manual), then heroine choice
 * to ClubVip, Vip to ClubSheet, Sheet to a sub event or the heroine's select scenario, and Drink
 * to the drink view. Sub events come from the param tables in list order and may run result
 * expressions before their scenario starts.
 */
using CommonLib.Manager;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

using UnityEngine.UI;

using Utage;
using UtageCustom;
using UtageExtensions;

namespace UserScripts
{
    /// <summary>
    /// クラブ入口
    /// </summary>
    public class ClubEntry : UguiView, IScenarioReturnReceiver
    {
        // Ref.         
        [Header("Ref")]
        [SerializeField] protected AdvEngine engine;
        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);
        [SerializeField] public AdvUguiManagerCustom uguiManager;
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;
        [SerializeField] public Param param;

        // ナビゲーション対象のボタン.
        [Header("UI")]
        [SerializeField] public Button buttonA;
        [SerializeField] public Button buttonB;
        [SerializeField] public Button buttonC;

        private void OnEnable()
        {
            ClubHelpButton.Apply(this, param, slg);

            // チュートリアル中は操作バーを非表示にする。
            ClubHelpButton.SetHotkeyBarActive(transform, !ClubHelpButton.IsTutorial(param, slg));
        }

        // 表示（ナレーション・指定)
        public override void Open()
        {
            uguiManager.DisableMouseWheelBackLog = true;
            // The entry buttons stay hidden until the Select return tag shows them again.
            club.entry.gameObject.SetActive(false);

            // Per-visit reset: Init is set to false, ResultMoney to 0, and both TIME_MAX and Time
            // to TIME_INIT, so they start equal on every visit.
            param.club.Init = false;
            param.club.ResultMoney = 0;
            param.club.TIME_MAX = param.club.TIME_INIT;
            param.club.Time = param.club.TIME_INIT;

            // Tutorial path: it prefers ClubEntryPrologue but falls back to ClubEntry when the
            // engine, its data manager or that scenario is missing. Sub events are not considered
            // here.
            if (slg != null && slg.adv != null && slg.adv.mainGame != null && slg.adv.mainGame.IsTutorialFlowActive)
            {
                string entryLabel = "ClubEntryPrologue";
                if (Engine == null || Engine.DataManager == null || Engine.DataManager.FindScenarioData(entryLabel) == null)
                {
                    entryLabel = "ClubEntry";
                }
                slg.JumpScenario(entryLabel, this, "Select");
                return;
            }

            // Outside the tutorial, a playable ClubIn sub event replaces the ClubEntry scenario.
            // Both paths return with the tag Select.
            if (TryPlaySubEvent("ClubIn", "Select"))
            {
                return;
            }
            
            slg.JumpScenario("ClubEntry", this, "Select");
        }

        /// <summary>
        /// ヒロイン（選択）
        /// </summary>
        public void OnTapSelectHeroine(string heroine)
        {
            // Marks the visit as entered, increments the heroine's SelectCount and writes the
            // record back. It also stores the id that later builds the ClubEntrySelect scenario
            // label.
            param.club.In = true;
            HeroineData target = param.tbl.GetHeroineData(heroine);
            target.SelectCount++;
            param.tbl.SetHeroineData(target);

            param.club.SelectHeroine = heroine;

            club.entry.gameObject.SetActive(false);
            slg.JumpScenario("ClubVip", this, "Vip");
        }

        // シナリオ戻り
        public void OnScenarioReturn(string returnTag)
        {
            // Tags not listed here do nothing. Example: with SelectHeroine set to A and no
            // playable ClubEntry sub event, Sheet jumps to ClubEntrySelectA, and its Drink return
            // then opens club.drink.
            switch (returnTag)
            {
                case "Select":
                    club.entry.gameObject.SetActive(true);
                    // The buttons are reset before the manual is shown, so the tutorial rule is
                    // applied each time the entry screen reappears.
                    ApplyEntryButtonsForTutorial();
                    slg.manual.Show(this, null);
                    break;

                case "Vip":
                    slg.JumpScenario("ClubSheet", this, "Sheet");
                    break;

                case "Sheet":
                    if (TryPlaySubEvent("ClubEntry", "Drink"))
                    {
                        break;
                    }
                    slg.JumpScenario("ClubEntrySelect" + param.club.SelectHeroine, this, "Drink");
                    break;
                case "Drink":
                    club.drink.Open();
                    break;
            }
        }

        private void ApplyEntryButtonsForTutorial()
        {
            // Tutorial state is read from mainGame.IsTutorialFlowActive here, while OnEnable uses
            // ClubHelpButton.IsTutorial. All three buttons are activated, and only B and C depend
            // on the tutorial.
            bool isTutorial = slg != null && slg.adv != null && slg.adv.mainGame != null && slg.adv.mainGame.IsTutorialFlowActive;

            if (buttonA != null)
            {
                buttonA.gameObject.SetActive(true);
                SetButtonInteractable(buttonA, true);
            }

            if (isTutorial)
            {
                if (buttonB != null)
                {
                    buttonB.gameObject.SetActive(true);
                    SetButtonInteractable(buttonB, false);
                }
                if (buttonC != null)
                {
                    buttonC.gameObject.SetActive(true);
                    SetButtonInteractable(buttonC, false);
                }
            }
            else
            {
                if (buttonB != null)
                {
                    buttonB.gameObject.SetActive(true);
                    SetButtonInteractable(buttonB, true);
                }
                if (buttonC != null)
                {
                    buttonC.gameObject.SetActive(true);
                    SetButtonInteractable(buttonC, true);
                }
            }
        }

        /// <summary>
        /// When disabling, this clears the EventSystem selection if it is on this button, so focus
        /// does not stay on an unusable button. Toggling an enabled ButtonManager off and on makes
        /// Unity run its disable and enable callbacks again. SetAllDirty asks the target graphic to
        /// rebuild.
        /// </summary>
        private void SetButtonInteractable(Button button, bool interactable)
        {
            if (button == null)
            {
                return;
            }

            button.interactable = interactable;
            if (!interactable &&
                EventSystem.current != null &&
                EventSystem.current.currentSelectedGameObject == button.gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            var buttonManager = button.GetComponent<CommonLib.Manager.ButtonManager>();
            if (buttonManager != null && buttonManager.enabled)
            {
                buttonManager.enabled = false;
                buttonManager.enabled = true;
            }

            if (button.targetGraphic != null)
            {
                button.targetGraphic.SetAllDirty();
            }

            this.ApplyLabelColor(button, !interactable);
        }

        /// <summary>
        /// Original label colours, keyed by Graphic. An entry is added the first time a label is
        /// seen and never removed, so the colour restored is the one seen on that first pass.
        /// </summary>
        private readonly Dictionary<Graphic, Color> originalLabelColors = new Dictionary<Graphic, Color>();

        /// <summary>
        /// 非 interactable 時は Text/TMP の color を #7F7F7F に変更し、
        /// 元の色を保持して再 interactable 復帰時に戻す
        /// </summary>
        private void ApplyLabelColor(Button button, bool grayed)
        {
            if (button == null)
            {
                return;
            }

            // includeInactive also reaches labels on inactive children. Only TMP_Text and Text
            // graphics are changed; other graphics such as images are skipped.
            Graphic[] graphics = button.GetComponentsInChildren<Graphic>(includeInactive: true);
            foreach (Graphic g in graphics)
            {
                if (g is TMPro.TMP_Text || g is Text)
                {
                    if (!this.originalLabelColors.TryGetValue(g, out Color orig))
                    {
                        orig = g.color;
                        this.originalLabelColors[g] = orig;
                    }

                    if (grayed)
                    {
                        // The grey keeps the label's current alpha, so a faded label stays faded.
                        g.color = new Color(
                            GrayedLabelColor.r,
                            GrayedLabelColor.g,
                            GrayedLabelColor.b,
                            g.color.a);
                    }
                    else
                    {
                        g.color = orig;
                    }
                }
            }
        }

        /// <summary>
        /// 0x7F / 255 is about 0.498 per channel.
        /// </summary>
        private static readonly Color GrayedLabelColor = new Color(
            0x7F / 255f,
            0x7F / 255f,
            0x7F / 255f,
            1f);

        /// <summary>
        /// Returns false with no side effects when nothing is playable. Otherwise it sets the event
        /// count to Count + 1, runs ResultParam and then ResultItem as expressions when they are
        /// non-empty, and jumps to the scenario named by the event Id with the given return tag.
        /// </summary>
        private bool TryPlaySubEvent(string viewName, string returnTag)
        {
            if (!TryGetPlayableSubEvent(viewName, out SubEventData target))
            {
                return false;
            }

            param.tbl.SetSubEventCount(target.Id, target.Count + 1);

            if (!string.IsNullOrEmpty(target.ResultParam))
            {
                slg.ExecuteResultExpression(target.ResultParam);
            }

            if (!string.IsNullOrEmpty(target.ResultItem))
            {
                slg.ExecuteResultExpression(target.ResultItem);
            }

            slg.JumpScenario(target.Id, this, returnTag);
            return true;
        }

        private bool TryGetPlayableSubEvent(string viewName, out SubEventData target)
        {
            // Takes the first event in list order that passes CheckSubEvent and the e32 rule, so
            // list order sets priority. A null table or an empty list gives false.
            target = default;

            if (param == null || param.tbl == null)
            {
                return false;
            }

            List<SubEventData> eventList = param.tbl.GetSubEventData(viewName);
            if (eventList == null || eventList.Count <= 0)
            {
                return false;
            }

            foreach (SubEventData orderData in eventList)
            {
                // 条件を満たさないサブイベントは飛ばして後続イベントを確認する。
                if (!param.tbl.CheckSubEvent(orderData))
                {
                    continue;
                }

                // 「☆イベントキャストへの感謝」は条件（ClubMain 側の e33-e35 いずれか）を満たさない限り再生しない。
                if (orderData.Id == "e32" && !this.IsHeroineThanksCondMet())
                {
                    continue;
                }

                target = orderData;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 「☆イベントキャストへの感謝」(e32)の発生条件を判定する。
        /// 条件は ClubMain 側の感謝イベント e33/e34/e35 のいずれか1つでも満たされた場合に真となる。
        /// それ以外の場合は false を返す。
        /// </summary>
        private bool IsHeroineThanksCondMet()
        {
            // Returns true as soon as one of e33, e34 or e35 in the ClubMain list has a non-empty
            // Cond that evaluates to true. Events with an empty Cond never count.
            List<SubEventData> mainEvents = param.tbl.GetSubEventData("ClubMain");
            foreach (SubEventData orderData in mainEvents)
            {
                if (orderData.Id != "e33" && orderData.Id != "e34" && orderData.Id != "e35")
                {
                    continue;
                }

                if (string.IsNullOrEmpty(orderData.Cond))
                {
                    continue;
                }

                if (Engine.Param.CalcExpressionBoolean(orderData.Cond))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
