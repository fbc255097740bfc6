/*
 * Shows the result panel for a club visit with the selected heroine: money spent, two achievement
 * flags and the love-point change. It then decides whether an "after" scene follows. OnEnable
 * fills the texts and runs EvaluateResultAfter to set param.club.ResultAfter. It then starts a
 * timed coroutine chain that reveals the after panel when it applies, and then the OK button.
 * OnTapOk hands off to the tutorial or jumps to the ClubResultAfter, ClubByeDeisui or ClubBye
 * scenario, passing this object as the return receiver. OnScenarioReturn continues from the
 * returned tag: it plays the cut-in before ClubAfter, and after the final scenarios it clears club
 * flags and calls NextCheck.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.Video;
using UnityEngine.UI;

namespace UserScripts
{
    public class ClubResult : Utage.UguiView, IScenarioReturnReceiver
    {
        [Header("Ref")]
        [SerializeField] public UtageCustom.AdvUguiManagerCustom uguiManager;
        [SerializeField] public Adv adv;
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;
        [SerializeField] public Param param;
        [SerializeField] public CommonLib.Manager.Sound sound;
        /// <summary>
        /// アフター(ClubAfter)再生直前に再生する、ヒロイン別のカットイン演出。
        /// 未設定の場合は演出なしで従来どおり ClubAfter を開始する（フェイルセーフ）。
        /// </summary>
        [SerializeField] public ClubResultCutIn afterCutIn;

        [Header("UI")]
        [SerializeField] public TextMeshProUGUI heroine;
        [SerializeField] public TextMeshProUGUI useMoney;
        [SerializeField] public TextMeshProUGUI tokimeki;
        [SerializeField] public TextMeshProUGUI yoi;
        [SerializeField] public TextMeshProUGUI lovePoint;
        [SerializeField] public Button ok;
        [SerializeField] public GameObject after;
        /// <summary>
        /// アフター時のみ表示する背景アニメーション。
        /// </summary>
        [SerializeField] public GameObject afterBgEffect;
        [SerializeField] public VideoPlayer afterVideo;

        /// <summary>
        /// Looked up from the selected heroine on each activation; EvaluateResultAfter reads it,
        /// and OnTapOk increments its AfterCount and writes it back through param.tbl.
        /// </summary>
        private HeroineData heroineData;

        /// <summary> OnEnable の二重初期化を防ぐ。 </summary>
        private bool initialized;

        /// <summary> ClubResultAfter から戻ったときのカットイン用。 </summary>
        private HeroineParam.Heroine pendingAfterHeroine;
        /// <summary>
        /// Set in OnTapOk right after AfterCount is incremented, so it is the 1-based number of the
        /// after being entered (count 0 becomes 1); the cut-in subtracts one to pick its sprite.
        /// </summary>
        private int pendingAfterNo;

        /// <summary>
        /// Scenario started after the cut-in, or directly when no cut-in is assigned; it returns
        /// with the tag ClubAfterNext.
        /// </summary>
        private const string AfterScenarioLabel = "ClubAfter";

        public void OnEnable()
        {
            // Both flags are cleared only in OnDisable, so setup runs once per activation and not
            // at all while a close is in progress.
            if (isClosing || initialized) return;
            initialized = true;

            club.status.Hide();
            ClubHelpButton.Apply(this, param, slg);
            if (club != null && club.main != null)
            {
                club.main.HideYoiFrame();
            }
            heroineData = param.tbl.GetHeroineData(param.club.SelectHeroine);

            //ヒロイン情報を更新する
            slg.RefreshHeroineData();

            this.heroine.text = heroineData.DisplayFullName;

            //妖精郷で使用した金額
            string useMoneyStr = param.system.Tutorial ? "0" : param.club.ResultMoney.ToString("N0");

            this.useMoney.text = $"{useMoneyStr}{Utage.LanguageManagerBase.Instance.LocalizeText("MoneyUnit")}";
            //胸キュン度
            this.tokimeki.text = param.club.TokimekiFlg ? Utage.LanguageManagerBase.Instance.LocalizeText("ResultAchievement") : Utage.LanguageManagerBase.Instance.LocalizeText("ResultUndershoot");
            //ようフラグ
            this.yoi.text = param.club.HeroineYoiFlg ? Utage.LanguageManagerBase.Instance.LocalizeText("ResultAchievement") : Utage.LanguageManagerBase.Instance.LocalizeText("ResultUndershoot");
            //ラブポイント
            lovePoint.text = $"{club.main.BeforeLove}" + " → " + $"{heroineData.Love}";
            if(heroineData.LovePoint <= 0){
                lovePoint.text = $"{0}";
            }
            //リザルト後処理があるかどうかを判定
            EvaluateResultAfter();
            //アフター背景アニメは既定 OFF。アフター有無は ShouldGoAfter でのみ評価する。
            if (afterBgEffect != null)
            {
                afterBgEffect.SetActive(false);
            }
            //決定ボタンは初期状態では出さない
            if (ok != null)
            {
                ok.gameObject.SetActive(false);
                ok.interactable = true;
            }
            if (after != null)
            {
                after.SetActive(false);
            }
            // Stops any leftover flow before starting a new one, so two timers cannot both reveal
            // the OK button.
            if (showCoroutine != null)
            {
                StopCoroutine(showCoroutine);
                showCoroutine = null;
            }
            // result sound  
            sound.se.PlayByKey("Result");
            showCoroutine = StartCoroutine(ShowResultFlow());
            if (slg != null && slg.manual != null)
            {
                // Runs in its own coroutine that showCoroutine does not track, so OnTapOk does not
                // stop it.
                StartCoroutine(CoShowManualDeferred());
            }
        }

        // マニュアル表示は 1 フレーム後に行う
        private IEnumerator CoShowManualDeferred()
        {
            yield return null;

            // These checks come after the one-frame wait because OnTapOk or a disable may have
            // happened in between.
            if (isClosing) yield break;
            if (slg == null || slg.manual == null) yield break;
            // 次フレームまでに他処理でクラブ結果を閉じた場合はサポート UI を開かない
            if (!gameObject.activeInHierarchy) yield break;

            slg.manual.Show(this, null);
        }

        /// <summary>
        /// On the normal path OK appears after this delay; on the after path two more one-second
        /// waits follow, so OK appears about 3 seconds after enabling.
        /// </summary>
        float resultWaitSeconds = 1;

        /// <summary>
        /// Returns every flag and widget to the state OnEnable expects, so the next activation runs
        /// its full setup and the video and background effect do not carry over.
        /// </summary>
        void OnDisable()
        {
            if (showCoroutine != null)
            {
                StopCoroutine(showCoroutine);
                showCoroutine = null;
            }
            isClosing = false;
            initialized = false;

            if (ok != null)
            {
                ok.interactable = true;
                ok.gameObject.SetActive(false);
            }

            if (after != null)
            {
                after.SetActive(false);
            }

            if (afterVideo != null)
            {
                afterVideo.Stop();
            }

            if (afterBgEffect != null)
            {
                afterBgEffect.SetActive(false);
            }
        }


        /// <summary> リザルト後にアフターへ進めるかを判定する</summary>
        private void EvaluateResultAfter()
        {
            // Each tier needs an exact AfterCount and a minimum LovePoint. Count 0 needs 50, even
            // in trial. Counts 1 to 5 need 125, 200, 300, 400 and 500 and are refused in trial.
            // Count 6 or more never qualifies here. Example: count 1 with LovePoint 130 outside
            // trial passes, but 120 does not.
            bool isResultAfter = false;
            //回数が0の場合で好感度50以上。アフターに行けるように
            if (heroineData.AfterCount == 0 && heroineData.LovePoint >= 50)
            {
                isResultAfter = true;
            }
            //以下、今回アフター回数がスタートで次のアフター回数に移行できる好感度になっている場合
            //回数が1の場合で好感度125以上
            if (heroineData.AfterCount == 1 && heroineData.LovePoint >= 125 && param.system.Trial == false)
            {
                isResultAfter = true;
            }
            //回数が2の場合で好感度200以上
            if (heroineData.AfterCount == 2 && heroineData.LovePoint >= 200 && param.system.Trial == false)
            {
                isResultAfter = true;
            }
            //回数が3の場合で好感度300以上
            if (heroineData.AfterCount == 3 && heroineData.LovePoint >= 300 && param.system.Trial == false)
            {
                isResultAfter = true;
            }
            //回数が4の場合で好感度400以上
            if (heroineData.AfterCount == 4 && heroineData.LovePoint >= 400 && param.system.Trial == false)
            {
                isResultAfter = true;
            }
            //回数が5の場合で好感度500以上
            if (heroineData.AfterCount == 5 && heroineData.LovePoint >= 500 && param.system.Trial == false)
            {
                isResultAfter = true;
            }

            // The tier result only counts when both HeroineYoiFlg and TokimekiFlg are set; if
            // either is false, ResultAfter is false whatever the love points.
            param.club.ResultAfter = (param.club.HeroineYoiFlg && param.club.TokimekiFlg) & (isResultAfter);
            //インターバルの場合は上記で行けてもダメ
            if (heroineData.AfterInterval)
            {
                param.club.ResultAfter = false;
                heroineData.AfterInterval = false;
                param.tbl.SetHeroineAfterInterval(heroineData.Id, false);
            }

        }

        /// <summary>
        /// アフターへ進むかどうか（出禁時は進まない）。
        /// </summary>
        private bool ShouldGoAfter => param.club.ResultAfter && !param.club.DeisuiFlg;

        /// <summary> resultWaitSeconds 待ってから、アフター時は Result/After の演出へ、通常時は決定を出す。 </summary>
        private System.Collections.IEnumerator ShowResultFlow()
        {
            yield return new WaitForSeconds(resultWaitSeconds);
            if (ShouldGoAfter)
            {
                // アフター演出だけ 1 秒遅延してから Result/After を出す
                showCoroutine = StartCoroutine(ShowResultAfterDelay());
            }
            else
            {
                if (ok != null)
                {
                    ok.gameObject.SetActive(true);
                }
                showCoroutine = null;
            }
        }

        private System.Collections.IEnumerator ShowResultAfterDelay()
        {
            yield return new WaitForSeconds(1f);
            // Checked again after the wait; if it no longer holds, the after panel and its sound
            // are skipped and only OK appears.
            if (ShouldGoAfter)
            {
                if (after != null)
                {
                    after.SetActive(true);
                    sound.se.PlayByKey("ResultAfter");
                }
                yield return new WaitForSeconds(1f);
            }
            if (ok != null)
            {
                ok.gameObject.SetActive(true);
            }
            showCoroutine = null;
        }

        /// <summary>
        /// Holds the currently running stage of the result flow, or null once OK is shown or the
        /// flow is stopped.
        /// </summary>
        private Coroutine showCoroutine;

        /// <summary> 決定確認中の二重タップ防止 </summary>
        private bool isClosing;

        public void OnTapOk()
        {
            if (uguiManager != null)
            {
                // This runs before the isClosing guard, so even repeated taps restore the
                // mouse-wheel backlog.
                uguiManager.DisableMouseWheelBackLog = false;
            }

            if (isClosing) return;
            isClosing = true;
            // Disabling the button as well as setting isClosing keeps a second tap from starting
            // another scenario jump.
            if (ok != null) ok.interactable = false;

            if (showCoroutine != null)
            {
                StopCoroutine(showCoroutine);
                showCoroutine = null;
            }

            // チュートリアル中はクラブを閉じてチュートリアル側へ戻す
            if (adv != null && adv.mainGame != null && adv.mainGame.IsTutorialFlowActive)
            {
                // The tutorial path skips the after and bye scenarios entirely and hands control
                // back through OnTutorialClubFinished.
                CloseWithoutOpeningPrevView();
                if (slg != null) slg.HideUiAll();
                param.club.In = false;
                ResetParam();
                adv.mainGame.OnTutorialClubFinished();
                return;
            }

            // アフター回数を加算し、カットイン用のヒロインと回数を保持する
            if (ShouldGoAfter)
            {
                // Incrementing AfterCount and setting AfterInterval before saving makes the next
                // evaluation use the higher tier and refuse the very next after.
                heroineData.AfterCount++;
                heroineData.AfterInterval = true;
                param.tbl.SetHeroineData(heroineData);
                pendingAfterNo = heroineData.AfterCount;
                pendingAfterHeroine = param.club.GetSelectHeroine();

                CloseWithoutOpeningPrevView();
                if (slg != null)
                {
                    slg.HideUiAll();
                    // Comes back through OnScenarioReturn with ClubResultAfterNext, which plays
                    // the cut-in and then starts ClubAfter.
                    slg.JumpScenario("ClubResultAfter", this, "ClubResultAfterNext");
                }
                // ResetParam runs after the jump is requested. It clears the tokimeki and item
                // flags but leaves HeroineYoiFlg and ResultAfter: FinishAfterThenNextCheck clears
                // the first, and the next evaluation overwrites the second.
                ResetParam();
                return;
            }

            // アフター無しの通常決定
            CloseWithoutOpeningPrevView();
            if (slg != null)
            {
                slg.HideUiAll();
            }
            if (param.club.DeisuiFlg)
            {
                // 出禁時は出禁シナリオへ
                slg.JumpScenario("ClubByeDeisui", this, "ClubByeDeisuiNext");
            }
            else
            {
                // ClubBye 完了後に触れ合いへ。
                slg.JumpScenario("ClubBye", this, "ClubByeNext");
            }
            ResetParam();
        }

        /// <summary>
        /// 閉じた後に prevView が開き直されるのを防ぐ。
        /// アフター／通常決定で「元のメインメニュー」へ抜ける前に呼び出す。
        /// </summary>
        private void CloseWithoutOpeningPrevView()
        {
            prevView = null;
            Close();
            if (club != null && club.status != null)
            {
                club.status.Hide();
            }
        }

        /// <summary>
        /// Clears per-visit club state: the In flag, the used-item locks in the table, the two item
        /// flags, and the tokimeki count and flag.
        /// </summary>
        public void ResetParam()
        {
            param.club.In = false;
            param.tbl.ResetAllSlgItemLockUsed();
            param.club.ItemKousui = false;
            param.club.ItemUkon = false;
            param.club.Tokimeki = 0;
            param.club.TokimekiFlg = false;
        }

        /// <summary>
        /// Tags other than the four checked below are ignored.
        /// </summary>
        public void OnScenarioReturn(string returnTag)
        {
            if (slg == null) return;

            if (returnTag == "ClubResultAfterNext")
            {
                if (club != null && club.main != null)
                {
                    club.main.HideYoiFrame();
                    club.main.ClearHeroineYoiVisual();
                }

                if (afterCutIn != null)
                {
                    afterCutIn.Play(
                        pendingAfterHeroine,
                        pendingAfterNo,
                        onDimmed: () =>
                        {
                            // 暗転完了時に BGM を停止する
                            if (sound != null && sound.bgm != null) sound.bgm.Stop();
                        },
                        onComplete: () =>
                        {
                            // カットイン内容が消えた後に ClubAfter を開始する
                            if (slg != null) slg.JumpScenario(AfterScenarioLabel, this, "ClubAfterNext");
                        });
                }
                else
                {
                    // フェイルセーフ：演出未設定でも従来どおり ClubAfter へ入る
                    slg.JumpScenario(AfterScenarioLabel, this, "ClubAfterNext");
                }
                return;
            }

            // All three end tags converge here, so every non-tutorial path through the result ends
            // in NextCheck.
            if (returnTag == "ClubByeDeisuiNext" || returnTag == "ClubByeNext" || returnTag == "ClubAfterNext")
            {
                FinishAfterThenNextCheck();
            }
        }

        /// <summary>
        /// Clears the in-club and yoi flags before NextCheck, so the next step sees the club as
        /// left.
        /// </summary>
        private void FinishAfterThenNextCheck()
        {
            if (param != null && param.club != null)
            {
                param.club.In = false;
                param.club.HeroineYoiFlg = false;
            }
            // UI を閉じて NextCheck で次の処理へ進める
            if (slg != null)
            {
                slg.HideUiAll();
                slg.NextCheck();
            }
        }
    }
}
