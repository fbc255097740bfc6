/*
 * Club screen where the player picks one of two games with the selected heroine. OnEnable raises
 * and shows the status panel and gates the buttons by the heroine's AfterCount. It also wires the
 * listeners, hides Back during the tutorial and fills the labels from the language table. Choosing
 * a game disables both buttons, calls UpdateTime(1) on the tokimeki counter, closes the view,
 * clears any pending return on ScenarioReturnRouter and jumps to that game's scenario. The Back
 * button, Esc and right click all go through BackToMain, which also clears the pending return,
 * closes the view and opens the club main view.
 */
using UnityEngine;
using Utage;
using TMPro;
using UtageCustom;
using UnityEngine.UI;

namespace UserScripts
{
	public class ClubGame : UguiView, IScenarioReturnReceiver
	{
		[Header("Ref")]
		[SerializeField] protected AdvEngine			engine;
		[SerializeField] public AdvUguiManagerCustom	uguiManager;
		[SerializeField] public Slg						slg;
		[SerializeField] public Club					club;
		[SerializeField] public Param					param;
		
        [Header("UI")]
        [SerializeField] public Button buttonGameA;        // ゲームA（ふわとろレアチーズ）
        [SerializeField] public TextMeshProUGUI textGameA;  // ボタンラベル（言語テーブル差し込み: ClubGameSelectA）

        [SerializeField] public Button buttonGameB;        // ゲームB（三色丼ロワイヤル）
        [SerializeField] public TextMeshProUGUI textGameB;  // ボタンラベル（言語テーブル差し込み: ClubGameSelectB）
        
		[SerializeField] public Button buttonBack;

		public void OnEnable()
		{
            ClubHelpButton.Apply(this, param, slg);
            // y座標調整
            if (club != null && club.status != null)
            {
                // SetTop(120f) is applied before Show, so the panel appears already moved to this
                // screen's height.
                club.status.SetTop(120f);
                club.status.Show();
            }

            // ボタン状態・表示設定：AfterCount 1 以上でゲームA有効。3 以上でゲームB有効
            int afterCount = param.tbl.GetHeroineData(param.club.SelectHeroine).AfterCount;
            bool enableGameA = afterCount >= 1;
            bool enableGameB = afterCount >= 3;
            if (buttonGameA != null)
            {
                // Removing before adding keeps one listener even though OnEnable runs each time
                // the view opens, so a single tap never jumps twice.
                buttonGameA.onClick.RemoveListener(OnTapGameA);
                buttonGameA.onClick.AddListener(OnTapGameA);
                buttonGameA.interactable = enableGameA;
            }
            if (buttonGameB != null)
            {
                buttonGameB.onClick.RemoveListener(OnTapGameB);
                buttonGameB.onClick.AddListener(OnTapGameB);
                // Game B is hidden outright when locked, whereas game A stays visible but greyed.
                buttonGameB.gameObject.SetActive(enableGameB);
                buttonGameB.interactable = enableGameB;
            }
			
			if (buttonBack) {
				buttonBack.onClick.RemoveListener (this.OnTapBack);
				buttonBack.onClick.AddListener (this.OnTapBack);
                // Hidden during the tutorial, and HandleBackInput also ignores Esc and right click
                // then, so the player cannot leave this screen.
                buttonBack.gameObject.SetActive(!IsTutorial());
            }

            // 言語テーブルでラベルを差し込み
            if (textGameA != null)
            {
                textGameA.text = Utage.LanguageManagerBase.Instance.LocalizeText("ClubGameSelectA");
            }
            if (textGameB != null)
            {
                textGameB.text = Utage.LanguageManagerBase.Instance.LocalizeText("ClubGameSelectB");
            }
		}
		
		void Update()
		{
			HandleBackInput();
		}
		
		// ESC と右クリック押下の監視
		void HandleBackInput()
		{
			if(!isActiveAndEnabled) return;
            if (IsTutorial()) return;
			CanvasGroup cg = CanvasGroup;
			// Input is ignored while the canvas group is not interactable, for example while the
			// view is fading.
			if(cg && !cg.interactable) return;
			
			// Esc、右クリック押下は戻る扱い
			if(InputUtil.IsInputGuiClose()) {
				BackToMain();
				return;
			}
		}
		
        // ゲームAボタン
        public void OnTapGameA()
        {
            // 二重タップ防止
            if (buttonGameA != null) buttonGameA.interactable = false;
            // Both buttons are locked, so neither game can start while this jump is under way.
            if (buttonGameB != null) buttonGameB.interactable = false;
            
            // 回数アップ
            if (club != null && club.status != null && club.status.tokimeki != null)
            {
                club.status.tokimeki.UpdateTime(1);
            }
            // The view closes before the jump, so the selection screen is not left open under the
            // scenario.
            Close();
            
			if (ScenarioReturnRouter.Instance != null)
			{
				ScenarioReturnRouter.Instance.ClearPending();
			}

			// ゲームAのシナリオへジャンプ
            slg.JumpScenario("ClubGame*GameA", null, "" );
		}

        // ゲームBボタン
        public void OnTapGameB()
        {
            // 二重タップ防止
            if (buttonGameA != null) buttonGameA.interactable = false;
            if (buttonGameB != null) buttonGameB.interactable = false;
            
            // 回数アップ
            if (club != null && club.status != null && club.status.tokimeki != null)
            {
                club.status.tokimeki.UpdateTime(1);
            }
            Close();
            
            if (ScenarioReturnRouter.Instance != null)
            {
                ScenarioReturnRouter.Instance.ClearPending();
            }

			// ゲームBのシナリオへジャンプ
            slg.JumpScenario("ClubGame*GameB", null, "" );
        }

		// メイン画面へ戻る
		public void BackToMain()
		{
            if (ScenarioReturnRouter.Instance != null)
            {
                ScenarioReturnRouter.Instance.ClearPending();
            }
			Close();
			// Without a main view, Back only closes this screen.
			if (club != null && club.main != null)
			{
				// メインへ戻す
				club.main.Open();
			}
		}

		/// <summary>
		/// 戻るボタン
		/// </summary>
		override public void OnTapBack()
		{
			// The button and the Esc/right-click input share one exit path.
			BackToMain();
		}
		
		bool IsTutorial()
        {
			// Any missing reference counts as not being in the tutorial, which leaves Back
			// available.
			return param != null && param.system != null && param.system.Tutorial;
        }
		
		// ====== IScenarioReturnReceiver ======
		public void OnScenarioReturn(string returnTag)
		{
			// ここでは戻るボタン押下を待ち受ける仕様のため、特別な処理は不要
		}
	}
}
