/*
 * Runs the simulation-game layer on top of the Utage AdvEngine. It covers week progression, trial
 * and game end checks, opening and closing the game's UI panels, copying heroine love values into
 * engine parameters, and running small script strings through the engine's expression evaluator.
 * NextCheck and NextCheckOpenMapIfNoNextWeek both go through NextCheckInternal. That method either
 * puts the week into a weekend state when actions run out, or advances it via NextWeek, plays the
 * next-week animation and reopens the main view, or ends play through a trial panel or a scenario
 * jump. The shared state is the week and action counters in param and the resolved Engine.
 * JumpScenario registers a return receiver before jumping, so OnScenarioReturn can reopen the main
 * view when the "Next" tag comes back.
 */
using CommonLib.Animator;
using CommonLib.Manager;
using CommonLib.View;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using System.Threading.Tasks;
using Utage;
using UtageCustom;
using UtageExtensions;

namespace UserScripts
{
	public class Slg : MonoBehaviour, IScenarioReturnReceiver
	{
		/// <summary>
		/// Read through the Engine property rather than directly, because the property resolves
		/// this field when it is unset.
		/// </summary>
		[SerializeField] protected AdvEngine engine = null;
		[SerializeField] public Adv adv = null;
		[SerializeField] public Club club = null;
		[SerializeField] public Param param = null;

		[SerializeField] public Sound sound = null;
		[SerializeField] public ScreenTransition transition = null;

		[SerializeField] public SlgMainBg bg = null;
		[SerializeField] public ScenarioReturnRouter scenarioReturnRouter = null;

		[SerializeField] public Utage.UtageUguiMainGame mainGame = null;

		// UI群.
		[SerializeField] public SlgSchedule schedule = null;
		[SerializeField] public SlgMission mission = null;
		[SerializeField] public SlgItem item = null;
		[SerializeField] public SlgMain main = null;
		[SerializeField] public SlgMap map = null;
		[SerializeField] public SlgMenu menu = null;
		[SerializeField] public SlgJob job = null;
		[SerializeField] public SlgShop shop = null;
		[SerializeField] public SlgShopBuySell shopBuySell = null;
		[SerializeField] public SlgZ z = null;
		[SerializeField] public SlgLink link = null;
		[SerializeField] public SlgLinkList linkList = null;
		[SerializeField] public SlgLinkListTalk linkListTalk = null;
		[SerializeField] public SlgLinkTalk linkTalk = null;
		[SerializeField] public SlgLove love = null;
		[SerializeField] public SlgDate date = null;
		[SerializeField] public SlgStatus status = null;
		[SerializeField] public SlgNext next = null;
		[SerializeField] public SlgItemSelect slgItemSelect = null;

		// Global.
		[SerializeField] public Manual manual = null;

		// SGL.
		public AdvEngine Engine
		{
			get
			{
				// The field is passed by ref so the helper can fill it in when it is unset.
				return AdvEngineExtensions.GetAdvEngineCacheFindIfMissing(this, ref engine);
			}
		}

		/// <summary>
		/// Holds only a non-null manager; the UguiManager getter fills it on its first successful
		/// lookup.
		/// </summary>
		private AdvUguiManager cachedUguiManager;
		/// <summary>
		/// Both week limits are compared with a strict greater-than, so the trial ends once
		/// WeekCount reaches 21 and the game once it reaches 49.
		/// </summary>
		private const int TrialEndWeekCount = 20;
		private const int GameEndWeekCount = 48;

		/// <summary>
		/// Returns false outside trial mode and when param is null. In trial mode it returns true
		/// as soon as any heroine has an after count, or once the week limit is passed.
		/// </summary>
		public bool IsTrialEnd()
		{
			if (param == null || !param.system.Trial) return false;

			if (IsAnyHeroineAfterSeen()) return true;
			return param.manage.WeekCount > TrialEndWeekCount;
		}

		/// <summary>
		/// Treats a null param, table or list as "none seen" and stops at the first heroine with
		/// AfterCount above zero.
		/// </summary>
		public bool IsAnyHeroineAfterSeen()
		{
			if (param == null || param.tbl == null) return false;

			List<HeroineData> list = param.tbl.GetHeroineData();
			if (list == null) return false;

			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].AfterCount > 0) return true;
			}
			return false;
		}

		/// <summary>
		/// Opens the after panel when a heroine's after scene was reached, and otherwise the week
		/// panel, since the trial then ended by week count.
		/// </summary>
		private void OpenTrialEnd()
		{
			if (IsAnyHeroineAfterSeen())
			{
				adv.trialAfter.Open();
				return;
			}
			adv.trialWeek.Open();
		}

		/// <summary>
		/// Unlike IsTrialEnd, this ignores the trial flag and checks only the week count.
		/// </summary>
		public bool IsGameEnd()
		{
			return
				param != null &&
				param.manage.WeekCount > GameEndWeekCount;
		}

		/// <summary>
		/// NextWeek calls this after incrementing WeekCount, so the check sees the new week.
		/// </summary>
		public bool IsWeekLimitEnd()
		{
			return IsTrialEnd() || IsGameEnd();
		}

		// UI操作.

		public void Close()
		{
			main.Close();
			schedule.Close();
		}

		/// <summary>
		/// Only the three listed view names open anything; any other name is ignored.
		/// </summary>
		public void ShowUi(string viewName)
		{
			if (viewName == "SlgMain")
			{
				main.Open();
			}
			if (viewName == "SlgMap")
			{
				map.Open();
			}
			if (viewName == "SlgShop")
			{
				shop.Open();
			}
		}

		/// <summary>
		/// Closes the primary panels, each guarded against an unassigned reference.
		/// </summary>
		public void HideUi(string viewName = "")
		{
			if (main != null) main.Close();
			if (item != null) item.Close();
			if (mission != null) mission.Close();
			if (map != null) map.Close();
			if (shop != null) shop.Close();
		}

		/// <summary>
		/// Closes every panel, then calls SubUiSetActive with main's layout to hide the menu, date
		/// and status bars as well.
		/// </summary>
		public void HideUiAll()
		{
			HideUi();
			if (club != null) club.HideUi();
			if (job != null) job.Close();
			if (shopBuySell != null) shopBuySell.Close();
			if (schedule != null) schedule.Close();
			if (z != null) z.Close();
			if (link != null) link.Close();
			if (linkListTalk != null) linkListTalk.Close();
			if (linkList != null) linkList.Close();
			if (linkTalk != null) linkTalk.Close();
			if (love != null) love.Close();
			if (next != null) next.Close();
			if (slgItemSelect != null) slgItemSelect.gameObject.SetActive(false);
			SubUiSetActive(false, main);
		}

		/// <summary>
		/// Chooses the date and status animation from the view name, with ScaleXY_Out as the
		/// default and ScaleX_In_Out for SlgMap and SlgJob. It applies the optional layout first,
		/// then positions, and then opens or closes the bars. For example, view "SlgJob" with
		/// visible true sets both animators to ScaleX_In_Out and opens them. Passing menuVisible
		/// false leaves the menu in its current state.
		/// </summary>
		public void SubUiSetActive(bool visible, Utage.UguiView view, SlgUiLayoutApplier uiLayoutApplier = null, bool menuVisible = true)
		{
			var animationType = DoTweenAnimator.AnimationType.ScaleXY_Out;
			if (view != null)
			{
				if (view.name == "SlgMain")
				{
					animationType = DoTweenAnimator.AnimationType.ScaleXY_Out;
				}
				else if (view.name == "SlgMap" || view.name == "SlgJob")
				{
					animationType = DoTweenAnimator.AnimationType.ScaleX_In_Out;
				}
			}

			if (uiLayoutApplier != null)
			{
				uiLayoutApplier.ApplyLayout();
			}

			if (date != null)
			{
				date.ApplyPosition(view.name);
				// The true argument includes inactive children, so the animator is found even
				// while the bar is hidden.
				date.GetComponentInChildren<DoTweenAnimator>(true).SetAnimationType(animationType);
			}

			if (status != null)
			{
				status.ApplyPosition(view.name);
				status.GetComponentInChildren<DoTweenAnimator>(true).SetAnimationType(animationType);
			}

			if (menuVisible && menu != null)
			{
				if (visible)
				{
					menu.Show(view);
				}
				else
				{
					menu.Close();
				}
			}
			if (date != null)
			{
				if (visible)
				{
					date.Open();
				}
				else
				{
					date.Close();
				}
			}
			if (status != null)
			{
				if (visible)
				{
					status.Open();
				}
				else
				{
					status.Close();
				}
			}
		}

		// 週送り.
		public bool IsSlgContinue { get { return param.status.Action > 0; } }

		/// <summary>
		/// Saves the previous week and month, clears the club and weekend flags, then increments
		/// Week and WeekCount. It returns false before the month rollover when a limit is hit. A
		/// month has four weeks, so Week 4, Month 12 becomes Week 1, Month 1.
		/// </summary>
		public bool NextWeek()
		{
			param.manage.WeekPrev = param.manage.Week;
			param.manage.MonthPrev = param.manage.Month;
			// 強制退部時の対策.
			param.club.In = false;

			// Weekend フラグ関連
			param.manage.Weekend = false;
			if (main != null) main.WeekendDialog = false;


			// The increment comes before the limit check, so in trial mode WeekCount 20 becomes 21
			// and the method returns false.
			param.manage.Week++;
			param.manage.WeekCount++;

			if (IsWeekLimitEnd())
			{
				return false;
			}
			if (param.manage.Week > 4)
			{
				param.manage.Week = 1;
				param.manage.Month++;
				if (param.manage.Month > 12)
				{
					param.manage.Month = 1;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns null when mainGame is not the custom subtype; callers then skip the auto-open
		/// suppression.
		/// </summary>
		private UtageUguiMainGameCustom GetCustomMainGame()
		{
			return mainGame as UtageUguiMainGameCustom;
		}

		/// <summary>
		/// Polls IsAnimating and yields between checks so the game loop keeps running. It returns
		/// at once when there is no next panel or animator.
		/// </summary>
		private async Task WaitForNextAnimation()
		{
			if (next == null)
			{
				return;
			}

			NextAnimator animator = next.GetComponent<NextAnimator>();
			if (animator == null)
			{
				return;
			}

			while (animator.IsAnimating)
			{
				await Task.Yield();
			}
		}

		public void NextCheck()
		{
			NextCheckInternal(false);
		}

		public void NextCheckOpenMapIfNoNextWeek()
		{
			NextCheckInternal(true);
		}

		/// <summary>
		/// This is async void, so callers cannot await it. Auto SLG opening stays suppressed across
		/// every await and is restored in finally, even on an early return or an exception. There
		/// are three paths: out of actions enters the weekend, remaining actions reopen main or
		/// map, and an existing weekend advances the week.
		/// </summary>
		private async void NextCheckInternal(bool openMapIfNoNextWeek)
		{
			UtageUguiMainGameCustom customMainGame = GetCustomMainGame();
			if (customMainGame != null)
			{
				customMainGame.SetSuppressAutoSlgOpen(true);
			}

			try
			{
				if (!param.manage.Weekend)
				{
					if (!IsSlgContinue)
					{
						// Leaving the weekday phase turns any new links into weekend-read ones
						// before the UI is hidden.
						if (link != null) link.ConvertAllNewLinksToWeekendRead();
						if (sound != null && sound.bgm != null) sound.bgm.Stop();
						HideUiAll();
						param.manage.Weekend = true;

						// Set before the 600 ms delay and Open, so the main view opens with the
						// weekend dialog flag already on.
						main.WeekendDialog = true;

						await Task.Delay(600);
						main.Open();
						return;
					}
					OpenAfterNoNextWeek(openMapIfNoNextWeek);
					return;
				}

				// Reached only when Weekend is already set, meaning the player confirmed the
				// weekend and the week can advance.
				HideUiAll();

				if (NextWeek())
				{
					// A new week refills actions, resets per-day job flags and picks W21Result in
					// 0..3, because the integer Random.Range excludes its maximum.
					param.status.Action = param.status.ActionMax;
					param.tbl.ResetJobSameDayDone();
					param.slg.JobInit = false;
					param.slg.W21Result = UnityEngine.Random.Range(0, 4);
					if (sound != null && sound.bgm != null) sound.bgm.Stop();
					next.Open();
					await WaitForNextAnimation();
					next.Close();

					// When set, the scenario jump replaces opening main here; the "Next" return
					// tag makes OnScenarioReturn open main after the scenario.
					if (param.club.DeisuiFlg)
					{
						JumpScenario("f27", this, "Next");
						return;
					}

					main.Open();
				}
				else if (IsTrialEnd())
				{
					await Task.Delay(600);
					OpenTrialEnd();
				}
				else
				{
					JumpScenario("M39");
				}
			}
			finally
			{
				if (customMainGame != null)
				{
					customMainGame.SetSuppressAutoSlgOpen(false);
				}
			}
		}

		/// <summary>
		/// Chooses the view to reopen while actions remain in the week.
		/// </summary>
		private void OpenAfterNoNextWeek(bool openMapIfNoNextWeek)
		{
			if (openMapIfNoNextWeek)
			{
				map.Open();
				return;
			}

			main.Open();
		}

		/// <summary>
		/// Shares the end checks and the new-week reset with NextCheckInternal but never calls
		/// NextWeek, so the week counters stay as they are. It also skips the DeisuiFlg jump and
		/// the auto-open suppression.
		/// </summary>
		public async void NextJobBlack()
		{
			if (IsWeekLimitEnd())
			{
				HideUiAll();
				if (sound != null && sound.bgm != null) sound.bgm.Stop();
				if (IsTrialEnd())
				{
					await Task.Delay(600);
					OpenTrialEnd();
				}
				else
				{
					JumpScenario("M39");
				}
				return;
			}
			param.status.Action = param.status.ActionMax;
			param.tbl.ResetJobSameDayDone();
			param.slg.JobInit = false;
			param.slg.W21Result = UnityEngine.Random.Range(0, 4);
			if (sound != null && sound.bgm != null) sound.bgm.Stop();
			next.Open();
			await WaitForNextAnimation();
			next.Close();
			main.Open();
		}

		/// <summary>
		/// Only the "Next" tag, registered by the DeisuiFlg jump, triggers a response.
		/// </summary>
		public void OnScenarioReturn(string returnTag)
		{
			if (returnTag == "Next") main.Open();
		}

		/// <summary>
		/// Advances the week and plays the animation without refilling actions or resetting job
		/// flags. At a week limit it does nothing further.
		/// </summary>
		public async void ForceNextWeek()
		{
			if (NextWeek())
			{
				next.Open();
				await WaitForNextAnimation();
				next.Close();
				main.Open();
			}
		}

		/// <summary>
		/// Does nothing for an empty key or a null list, and skips null entries.
		/// </summary>
		public void ApplyUiPositions(string layoutKey, List<SlgUiPositionTarget> targets)
		{
			if (string.IsNullOrEmpty(layoutKey) || targets == null)
			{
				return;
			}

			for (int i = 0; i < targets.Count; i++)
			{
				SlgUiPositionTarget target = targets[i];
				if (target == null)
				{
					continue;
				}

				target.ApplyPosition(layoutKey);
			}
		}

		public AdvUguiManager GetUguiManager()
		{
			return UguiManager;
		}

		/// <summary>
		/// Only a non-null result is cached, so the lookup is retried while the engine is missing
		/// or its UiManager is not an AdvUguiManager.
		/// </summary>
		private AdvUguiManager UguiManager
		{
			get
			{
				if (cachedUguiManager != null)
				{
					return cachedUguiManager;
				}

				if (Engine != null)
				{
					cachedUguiManager = Engine.UiManager as AdvUguiManager;
				}

				return cachedUguiManager;
			}
		}

		public void SubscribeUiStatusEvent(UnityEngine.Events.UnityAction onChanged)
		{
			AdvUguiManager uiMgr = UguiManager;
			if (uiMgr == null)
			{
				return;
			}

			if (onChanged == null)
			{
				return;
			}

			// 二重登録防止のため一度解除してから追加する.
			uiMgr.OnChangeStatus.RemoveListener(onChanged);
			uiMgr.OnChangeStatus.AddListener(onChanged);
		}

		public void UnsubscribeUiStatusEvent(UnityEngine.Events.UnityAction onChanged)
		{
			AdvUguiManager uiMgr = UguiManager;
			if (uiMgr == null)
			{
				return;
			}

			if (onChanged == null)
			{
				return;
			}

			uiMgr.OnChangeStatus.RemoveListener(onChanged);
		}

		// AdvEngine の Param に heroine の現在値を登録する.
		public void RefreshHeroineData()
		{
			// For each heroine with an Id, clamps LovePoint to 0..LOVEPOINT_MAX. It writes Love as
			// the point divided by 5, capped at 100, and sets LoveMaxFlg at the cap. For example,
			// 499 gives Love 99 and false, while 503 gives 100 and true.
			if (param == null || param.tbl == null)
			{
				Debug.LogWarning("[Slg] param / param.tbl is null");
				return;
			}

			if (Engine == null || Engine.Param == null)
			{
				Debug.LogWarning("[Slg] Engine / Engine.Param is null");
				return;
			}

			List<HeroineData> heroineDataList = param.tbl.GetHeroineData();
			for (int i = 0; i < heroineDataList.Count; i++)
			{
				HeroineData data = heroineDataList[i];
				if (string.IsNullOrEmpty(data.Id))
				{
					Debug.LogWarning("[Slg] RefreshHeroineData skipped. heroine Id is empty.");
					continue;
				}

				int clampedLovePoint = Mathf.Clamp(data.LovePoint, 0, param.heroine.LOVEPOINT_MAX);
				string key = "Heroine[" + data.Id + "]";
				// LovePoint is written back only when clamping changed it.
				if (clampedLovePoint != data.LovePoint)
				{
					Engine.Param.SetParameterInt(key + ".LovePoint", clampedLovePoint);
				}

				// Integer division, so 4 points still show as 0.
				int visibleLove = clampedLovePoint / 5;
				bool loveMax = false;
				if (visibleLove >= 100)
				{
					visibleLove = 100;
					loveMax = true;
				}

				Engine.Param.SetParameterInt(key + ".Love", visibleLove);
				Engine.Param.SetParameterBoolean(key + ".LoveMaxFlg", loveMax);
			}
		}

		/// <summary>
		/// Adds delta to the table's current value and clamps it. Unlike RefreshHeroineData, it
		/// always writes LovePoint. For example, 490 + 20 with a max of at least 510 gives 510, so
		/// Love 102 is capped to 100 and LoveMaxFlg is set.
		/// </summary>
		public void AddHeroineLovePoint(string heroineId, int delta)
		{
			if (delta == 0)
			{
				return;
			}

			if (string.IsNullOrEmpty(heroineId))
			{
				return;
			}

			if (param == null || param.tbl == null || param.heroine == null)
			{
				Debug.LogWarning("[Slg] AddHeroineLovePoint skipped. param / tbl / heroine is null.");
				return;
			}

			if (Engine == null || Engine.Param == null)
			{
				Debug.LogWarning("[Slg] AddHeroineLovePoint skipped. Engine / Engine.Param is null.");
				return;
			}

			HeroineData targetHeroine;
			if (!param.tbl.TryGetHeroineData(heroineId, out targetHeroine))
			{
				Debug.LogWarning("[Slg] AddHeroineLovePoint skipped. heroine \"" + heroineId + "\" not found.");
				return;
			}

			int clampedLovePoint = Mathf.Clamp(targetHeroine.LovePoint + delta, 0, param.heroine.LOVEPOINT_MAX);
			string key = "Heroine[" + heroineId + "]";
			Engine.Param.SetParameterInt(key + ".LovePoint", clampedLovePoint);

			int visibleLove = clampedLovePoint / 5;
			bool loveMax = false;
			if (visibleLove >= 100)
			{
				visibleLove = 100;
				loveMax = true;
			}

			Engine.Param.SetParameterInt(key + ".Love", visibleLove);
			Engine.Param.SetParameterBoolean(key + ".LoveMaxFlg", loveMax);
		}

		/// <summary>
		/// Skip and auto page are turned off, and the return receiver is registered, before the
		/// jump, so the target scenario starts with both off.
		/// </summary>
		public void JumpScenario(string label, IScenarioReturnReceiver receiver = null, string returnTag = "")
		{
			Engine.Config.IsSkip = false;
			Engine.Config.IsAutoBrPage = false;

			if (receiver != null)
			{
				scenarioReturnRouter.RequestReturn(receiver, returnTag);
			}

			Engine.JumpScenario(label);
		}

		public Sprite LoadSpriteSafe(string resourcePath, string folder)
		{
			// For example, folder "Bg" and path "a" load "GirlsClub/Bg/a" from Resources; a
			// missing sprite logs a warning and returns null.
			string fullPath = "GirlsClub/" + folder + "/" + resourcePath;
			Sprite sprite = Resources.Load<Sprite>(fullPath);

			if (sprite == null)
			{
				Debug.LogWarning("Sprite not found: " + fullPath);
			}

			return sprite;
		}

		//////////////////////////////////////////////////////
		// Reflection helpers
		//////////////////////////////////////////////////////
		public static object GetMemberValue<T>(T data, string name)
		{
			// Uses the static type T, not the runtime type, and checks public fields before
			// properties. It returns null both when no member matches and when the value is null.
			System.Type t = typeof(T);
			FieldInfo fi = t.GetField(name);
			if (fi != null) return fi.GetValue(data);
			PropertyInfo pi = t.GetProperty(name);
			if (pi != null) return pi.GetValue(data);
			return null;
		}

		public static string GetStringMember<T>(T data, string name)
		{
			// Yields null when the member is missing or not a string.
			return GetMemberValue(data, name) as string;
		}

		/// <summary>
		/// Returns the earliest ordinal match among seps, with ties going to the earlier separator
		/// in the array. For example, "a then b : c" gives 1 and " then ". With no match it returns
		/// -1 and usedSep is null.
		/// </summary>
		public static int IndexOfAny(string s, string[] seps, out string usedSep)
		{
			int best = -1;
			usedSep = null;

			for (int i = 0; i < seps.Length; i++)
			{
				int idx = s.IndexOf(seps[i], System.StringComparison.Ordinal);
				if (idx >= 0)
				{
					if (best < 0 || idx < best)
					{
						best = idx;
						usedSep = seps[i];
					}
				}
			}

			return best;
		}

		/// <summary>
		/// Handles lines like Item[a1].Name = "Pen" by taking the id between the first brackets,
		/// the field after the first dot and the text inside the quotes, here a1, Name and Pen. It
		/// returns false for any other shape so the caller can evaluate the line as an expression
		/// instead.
		/// </summary>
		private bool TryExecItemStringAssignment(string line)
		{
			if (!line.StartsWith("Item["))
			{
				return false;
			}

			int eqIndex = line.IndexOf('=');
			if (eqIndex < 0)
			{
				return false;
			}

			string leftPart = line.Substring(0, eqIndex).Trim();
			string rightPart = line.Substring(eqIndex + 1).Trim();

			// Two characters are the minimum for a pair of quotes; '' yields an empty value.
			if (rightPart.Length < 2)
			{
				return false;
			}

			bool singleQuoted = rightPart.StartsWith("'") && rightPart.EndsWith("'");
			bool doubleQuoted = rightPart.StartsWith("\"") && rightPart.EndsWith("\"");
			if (!singleQuoted && !doubleQuoted)
			{
				return false;
			}

			string value = rightPart.Substring(1, rightPart.Length - 2);

			int lb = leftPart.IndexOf('[');
			int rb = leftPart.IndexOf(']');
			int dot = leftPart.IndexOf('.');

			if (lb < 0 || rb < 0 || dot < 0)
			{
				return false;
			}

			string itemId = leftPart.Substring(lb + 1, rb - lb - 1);
			string fieldName = leftPart.Substring(dot + 1);
			return param.tbl.SetItemData(itemId, fieldName, value);
		}

		/// <summary>
		/// Splits raw into lines, and splits non-if lines further on ';'. An if line stays whole so
		/// its then-part can hold several statements. Each statement's errors are caught and logged
		/// with its index and idForLog, so the remaining statements still run.
		/// </summary>
		public void ExecResult(string raw, string idForLog, string logPrefix = "Result")
		{
			if (string.IsNullOrWhiteSpace(raw))
			{
				return;
			}

			List<string> lineList = new List<string>();
			foreach (string rawLine in raw.Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries))
			{
				string trimmedLine = rawLine.Trim();
				if (trimmedLine.StartsWith("if ", System.StringComparison.OrdinalIgnoreCase)) lineList.Add(trimmedLine);
				else lineList.AddRange(trimmedLine.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));
			}
			string[] lines = lineList.ToArray();

			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (string.IsNullOrEmpty(line))
				{
					continue;
				}

				// Curly quotes become ASCII quotes so the item string assignment check recognises
				// the quoted value.
				line = line
					.Replace('’', '\'')
					.Replace('‘', '\'')
					.Replace('“', '"')
					.Replace('”', '"');

				// Item[...]='' 形式を優先して処理.
				if (TryExecItemStringAssignment(line))
				{
					continue;
				}

				try
				{
					Debug.Log(string.Format("[{0}] ExecResult[{1}] {2} (Id={3})", logPrefix, i, line, idForLog));

					// if 行の処理.
					if (line.StartsWith("if ", System.StringComparison.OrdinalIgnoreCase))
					{
						string rest = line.Substring(3).Trim();

						// if <cond> then|=>|: <exp>
						string actualSep;
						// Separators need spaces on both sides. For example, "if A > 1 then B = 2;
						// C = 3" gives the condition "A > 1" and two then-statements.
						int sepIndex = IndexOfAny(rest, new string[] { " then ", " => ", " : " }, out actualSep);

						if (sepIndex < 0)
						{
							throw new System.Exception("if 行は then / => / : 区切りが必要です。");
						}

						string condText = rest.Substring(0, sepIndex).Trim();
						string thenText = rest.Substring(sepIndex + actualSep.Length).Trim();

						bool condValue = Engine.Param.CalcExpressionBoolean(condText);

						Debug.Log(string.Format("[{0}] Cond = {1} => {2}", logPrefix, condText, condValue));

						// A false condition skips the whole then-part.
						if (!condValue)
						{
							continue;
						}

						foreach (string thenPart in thenText.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
						{
							string thenLine = thenPart.Trim();
							if (string.IsNullOrEmpty(thenLine) || TryExecItemStringAssignment(thenLine))
							{
								continue;
							}

							// A parse error throws into the catch below; then-statements already
							// run on this line stay applied.
							ExpressionParser thenExp = Engine.Param.CreateExpression(thenLine);
							if (!string.IsNullOrEmpty(thenExp.ErrorMsg))
							{
								throw new System.Exception(thenExp.ErrorMsg);
							}

							Engine.Param.CalcExpression(thenExp);
						}
						continue;
					}

					ExpressionParser exp = Engine.Param.CreateExpression(line);

					if (!string.IsNullOrEmpty(exp.ErrorMsg))
					{
						throw new System.Exception(exp.ErrorMsg);
					}

					Engine.Param.CalcExpression(exp);
				}
				catch (System.Exception e)
				{
					Debug.LogWarning(string.Format("[{0}] Result Exp Error: '{1}' (Id={2})\n{3}",
						logPrefix, line, idForLog, e));
				}
			}
		}

		/// <summary>
		/// Reads the named member from row: a bool is used directly and a non-blank string is
		/// evaluated by the engine. A null value, a blank string or any other type returns
		/// defaultIfMissing.
		/// </summary>
		public bool EvalCond<T>(T row, string condMemberName = "Cond", bool defaultIfMissing = true)
		{
			object v = GetMemberValue(row, condMemberName);
			if (v == null) return defaultIfMissing;

			if (v is bool) return (bool)v;

			string condText = v as string;
			if (condText != null)
			{
				if (string.IsNullOrWhiteSpace(condText)) return defaultIfMissing;
				return Engine.Param.CalcExpressionBoolean(condText);
			}

			return defaultIfMissing;
		}

		/// <summary>
		/// A simpler variant of ExecResult. It matches a case-sensitive "if ", handles no item
		/// string assignments, does not check parse errors and catches nothing. For example, "if X
		/// then Y = 1" gives the condition "X" and runs "Y = 1" as one expression. If lines without
		/// "then" are ignored.
		/// </summary>
		public void ExecuteResultExpression(string exp)
		{
			if (string.IsNullOrEmpty(exp))
			{
				return;
			}

			string[] lines = exp.Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);

			foreach (string line in lines)
			{
				string cmd = line.Trim();
				if (string.IsNullOrEmpty(cmd))
				{
					continue;
				}

				if (cmd.StartsWith("if "))
				{
					int thenIndex = cmd.IndexOf("then");

					if (thenIndex > 0)
					{
						string condPart = cmd.Substring(2, thenIndex - 2).Trim();
						string thenPart = cmd.Substring(thenIndex + 4).Trim();

						if (Engine.Param.CalcExpressionBoolean(condPart))
						{
							ExpressionParser thenExp = Engine.Param.CreateExpression(thenPart);
							Engine.Param.CalcExpression(thenExp);
						}
					}
				}
				else
				{
					// `;` で連結された代入を 1 行で実行（呼び出し元はセミコロン区切りの Result を期待する）.
					string[] parts = cmd.Split(';');
					foreach (string part in parts)
					{
						string trimmed = part.Trim();
						if (string.IsNullOrEmpty(trimmed))
						{
							continue;
						}

						ExpressionParser partExp = Engine.Param.CreateExpression(trimmed);
						Engine.Param.CalcExpression(partExp);
					}
				}
			}
		}
	}
}
