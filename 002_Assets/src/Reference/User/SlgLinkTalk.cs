/*
 * Shows a chat-style conversation for one link entry: talk rows appear one at a time, then a
 * sliding panel of up to three choices, and after a choice the matching answer rows and any
 * follow-up rows are played. Every open path goes through InternalStartBuildForOpenId, which
 * clears the view, loads and sorts the rows for the id, and starts BuildRoutine_OpenId. That
 * routine stops at the first S1 row and builds the choice buttons. A button click or OnTapSend
 * reaches ExecuteSendAfterChoice, which writes the result into engine parameters, adds love points
 * at most once per open, and starts BuildRoutine_AfterChoice. The build coroutines share the
 * cached rows, the selected-choice fields and a ticket counter pair that batches layout rebuilds
 * so each new bubble is revealed only after its layout is final. Close marks the entry read and
 * may jump to a scenario label, and EndClose then returns to the main screen or the link list.
 */
using CommonLib.EventSystem;
using CommonLib.Manager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using UserScripts;
using Utage;
using UtageExtensions;

namespace UserScripts
{
	public class SlgLinkTalk : Utage.UguiView
	{
		/// <summary>
		/// Applied to the select panel's sizeDelta.y while it is shown or sliding;
		/// selectHeightHidden is used once it is fully hidden.
		/// </summary>
		[Header("Select Panel Height")]
		[SerializeField] private float selectHeightVisible = 300f;


		[Header("Select Panel Slide Animation")]
		[SerializeField] private bool animateSelectPanel = true;
		/// <summary>
		/// Slide duration in seconds; SlideAnchoredPos raises anything below 0.001 to that value,
		/// so zero still takes one frame.
		/// </summary>
		[SerializeField] private float selectSlideSeconds = 0.18f;
		/// <summary>
		/// Offset added to the resting position to get the off-screen position the panel slides
		/// from and back to.
		/// </summary>
		[SerializeField] private float selectHiddenOffsetY = -360f;
		/// <summary>
		/// Maps slide progress 0..1 to a lerp factor; the lerp is unclamped, so curve values
		/// outside 0..1 overshoot the target.
		/// </summary>
		[SerializeField] private AnimationCurve selectSlideCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		[Header("逐次追加の演出（WaitTime未指定時のフォールバック）")]
		[SerializeField] private float addIntervalSeconds = 0.08f;
		/// <summary>
		/// When true, every wait, follow and slide uses real time, so they keep running while
		/// Time.timeScale is 0.
		/// </summary>
		[SerializeField] private bool useUnscaledTime = true;

		[Header("選択肢表示前の遅延（S1到達→select表示の直前に待つ秒数）")]
		[SerializeField] private float afterChoiceDelaySeconds = 1.0f;

		[Header("Layout Freeze Targets（カクつき対策）")]
		[SerializeField] private System.Collections.Generic.List<UnityEngine.Behaviour> layoutBehaviours = new System.Collections.Generic.List<UnityEngine.Behaviour>();
		/// <summary>
		/// When false, neither RevealAfterLayout nor FollowToBottomOnce moves the scroll position.
		/// </summary>
		[SerializeField] private bool followLastMessage = true;
		[SerializeField] private bool smoothFollow = true;
		[SerializeField] private float smoothFollowSeconds = 0.10f;


		[Header("Select Click Behavior")]
		[SerializeField] private bool autoSendOnChoiceClick = true;


		/// <summary>
		/// Normalized choice command such as S1; an empty value means nothing is selected, and
		/// ExecuteSendAfterChoice then does nothing.
		/// </summary>
		string selectedChoiceCommand = "";
		string selectedChoiceMessage = "";

		[Header("Select Layout Stabilize")]
		[SerializeField] private bool freezeSelectLayoutDuringAnim = true;

		/// <summary>
		/// Toggled by SetSelectLayoutEnabled during the slide, and only when
		/// freezeSelectLayoutDuringAnim is true.
		/// </summary>
		[SerializeField] private List<Behaviour> selectLayoutBehaviours = new List<Behaviour>(); 

		/// <summary>
		/// Passes the engine field by reference, so the lookup helper can store what it finds
		/// there.
		/// </summary>
		public Utage.AdvEngine Engine
		{
			get { return this.GetAdvEngineCacheFindIfMissing(ref engine); }
		}

		[Header("Ref")]
		[SerializeField] protected Utage.AdvEngine engine;
		[SerializeField] public Adv adv;
		[SerializeField] public Slg slg;
		[SerializeField] public Sound sound;

		[SerializeField] public Param param;

		[Header("UI")]
		[SerializeField] private Button buttonBack;
		[SerializeField] private TextMeshProUGUI screenName;
		[SerializeField] public GameObject hotkeyContent;
		[SerializeField] public InputActionManager inputActionManager;

		[Header("Message Root（SlgLinkTalk.Content）")]
		[SerializeField] public GameObject content;

		[Header("Select")]
		[SerializeField] public GameObject select;
		[SerializeField] public GameObject selectButtons;
		
		[SerializeField] public VerticalLayoutGroup verticalLayoutGroup;

		[SerializeField] private float selectHeightHidden;
		/// <summary>
		/// Running slide coroutine; SetSelectVisible always stops it before starting a new slide or
		/// switching the panel directly.
		/// </summary>
		private Coroutine selectAnimCoroutine;
		/// <summary>
		/// Resting anchored position of the panel, captured in Awake; both the shown and hidden
		/// slide positions are derived from it.
		/// </summary>
		private Vector2 selectShownAnchoredPos;

		[Header("トーク用プレハブ")]
		[SerializeField] public GameObject prefubTalkLeft;
		[SerializeField] public GameObject prefubTalkRight;
		[SerializeField] public GameObject prefubTalkSelect;

		[Header("Auto Scroll（最後に追従）")]
		[SerializeField] private ScrollRect messageScrollRect;

		/// <summary>
		/// Loaded from LinkData on open and set after a send; while true, love points are not added
		/// again.
		/// </summary>
		bool resCompFlg;
		/// <summary>
		/// Mirrors the back button's visibility and gates the close input polled in Update.
		/// </summary>
		bool canBackClose;
		/// <summary>
		/// Set on the first love-point attempt of an open and cleared by OpenInternal and
		/// OnDisable, so points are added at most once per open.
		/// </summary>
		private bool choicePointAppliedThisOpen = false;

		/// <summary>
		/// One of A, B or C after normalization; it selects the talk table, the love point
		/// parameter and the left bubble's setup.
		/// </summary>
		private string currentHeroine;
		private Coroutine buildCoroutine;
		private Coroutine followCoroutine;

		private CanvasGroup contentCanvasGroup;

		/// <summary>
		/// Ticket counters: each reveal takes the next request number and waits until the completed
		/// count reaches it.
		/// </summary>
		private int layoutRebuildRequested;
		private int layoutRebuildCompleted;
		private Coroutine layoutRebuildCoroutine;

		private Button selectedChoiceButton;


		/// <summary>
		/// Current entry; its Id forms the Link[...] parameter names written on send and on close.
		/// </summary>
		private LinkData linkData;
		/// <summary>
		/// Rows for the open id, sorted; ExecuteSendAfterChoice copies them so the after-choice
		/// build works on its own list.
		/// </summary>
		private List<LinkCommandData> cachedIdRows = null;
		/// <summary>
		/// Scenario label jumped to on Close; it is cleared before the jump, so it is used at most
		/// once.
		/// </summary>
		private string backLabel = "";

		/// <summary>
		/// When set, EndClose returns without reopening the main screen or the link list.
		/// </summary>
		private bool skipOpenMainOnEndClose = false;

		/// <summary>
		/// True while the choice panel waits for input; SetBackVisible refuses to show the back
		/// button during that time.
		/// </summary>
		private bool isWaitingSelect = false;

		RectTransform ContentRect => content ? content.transform as RectTransform : null;
		RectTransform SelectButtonsRect => selectButtons ? selectButtons.transform as RectTransform : null;


		/// <summary>
		/// Chooses which screen EndClose reopens after the view closes.
		/// </summary>
		private enum CloseReturnMode
		{
			Main,
			LinkList,
		}
		private CloseReturnMode closeReturnMode = CloseReturnMode.Main;


		/// <summary>
		/// The resting position is captured before SetSelectVisible, because a slide started there
		/// would move the panel away from it. Listeners are removed first so the back handler is
		/// registered only once.
		/// </summary>
		protected virtual void Awake()
		{
			if (messageScrollRect == null)
			{
				messageScrollRect = FindScrollRectFromContent();
			}

			if (content != null)
			{
				contentCanvasGroup = content.GetComponent<CanvasGroup>();
				if (contentCanvasGroup == null)
				{
					contentCanvasGroup = content.AddComponent<CanvasGroup>();
				}
				contentCanvasGroup.alpha = 1f;
			}

			if (select != null)
			{
				RectTransform rt = select.transform as RectTransform;
				if (rt != null)
				{
					selectShownAnchoredPos = rt.anchoredPosition;
				}
			}

			if (select != null)
			{
				SetSelectVisible(select.activeSelf);
			}

			SetBackVisible(false);

			if (buttonBack != null)
			{
				buttonBack.onClick.RemoveAllListeners();
				buttonBack.onClick.AddListener(OnTapBack);
			}
		}

		/// <summary>
		/// Re-syncs the panel to its active state and keeps the back button hidden until a build
		/// finishes.
		/// </summary>
		protected virtual void OnEnable()
		{
			if (messageScrollRect == null)
			{
				messageScrollRect = FindScrollRectFromContent();
			}

			if (select != null)
			{
				SetSelectVisible(select.activeSelf);
			}

			SetBackVisible(false);
		}

		/// <summary>
		/// Close input is polled only while canBackClose is true, that is, after a build finished
		/// with no choice pending.
		/// </summary>
		protected virtual void Update()
		{

			if (!canBackClose) return;

			if (InputUtil.IsInputGuiClose())
			{
				Close();
				return;
			}
		}

		public override void OnTapBack()
		{
			Close();
		}

		/// <summary>
		/// Stops all coroutines and empties the view, so the next open starts blank. Resetting
		/// linkData empties its Id, which makes Refresh a no-op and stops IsDuplicateOpen from
		/// matching.
		/// </summary>
		void OnDisable()
		{
			StopBuildRoutine();
			StopFollowRoutine();

			StopLayoutRebuildRoutine();

			ClearContent();
			ClearSelectButtons();
			SetSelectVisible(false);

			selectedChoiceCommand = "";
			selectedChoiceMessage = "";
			selectedChoiceButton = null;

			cachedIdRows = null;
			linkData = default;
			choicePointAppliedThisOpen = false;


			SetBackVisible(false);
		}


		/// <summary>
		/// Resolves the heroine from engine parameters and looks up the entry in the table. When no
		/// entry is found, only linkData.Id is replaced, so the screen name and resCompFlg keep
		/// their previous values before the build starts.
		/// </summary>
		public void Open(string id, string backLabel = "")
		{
			closeReturnMode = CloseReturnMode.Main;

			this.backLabel = backLabel;

			// ① 表示したい行IDはここで決める
			string targetId = NormalizeId(id);

			// For example, a stored value "b" becomes "B", and a missing or unrecognised value
			// becomes "A".
			currentHeroine = NormalizeHeroineKey(SafeGetHeroineKeyFromParam(targetId));
			LinkData? ld = param.tbl.FindLinkDataByIdAndHeroine(id, currentHeroine);
			if (ld != null)
			{
				OpenInternal(ld.Value);
				return;
			}
			else
			{
				linkData.Id = targetId;
				base.Open(prevView);
				InternalStartBuildForOpenId(linkData.Id);
			}


		}

		/// <summary>
		/// Opening directly returns to the main screen and never jumps to a scenario label on
		/// close.
		/// </summary>
		public virtual void Open(LinkData data)
		{
			closeReturnMode = CloseReturnMode.Main;

			backLabel = "";
			OpenInternal(data);
		}

		/// <summary>
		/// Hides the link, link list and link list talk objects; the LinkList return mode makes
		/// EndClose call ReopenLinkList instead of opening the main screen.
		/// </summary>
		public void OpenFromLinkList(LinkData data)
		{
			closeReturnMode = CloseReturnMode.LinkList;
			backLabel = "";

			SetSlgLinkVisible(false);

			if (slg != null && slg.linkList != null)
			{
				slg.linkList.gameObject.SetActive(false);
			}

			if (slg != null && slg.linkListTalk != null)
			{
				slg.linkListTalk.gameObject.SetActive(false);
			}

			OpenInternal(data);
		}

		/// <summary>
		/// Ignores a repeat open of the id already being built. An empty heroine counts as "A". The
		/// per-open point flag is cleared before the base view opens and the rows are built.
		/// </summary>
		private void OpenInternal(LinkData data)
		{
			if (IsDuplicateOpen(data.Id))
			{
				return;
			}

			currentHeroine = NormalizeHeroineKey(
				string.IsNullOrEmpty(data.Heroine) ? "A" : data.Heroine
			);
			linkData = data;
			resCompFlg = data.ResCompFlg;
			choicePointAppliedThisOpen = false;

			if (screenName != null)
			{
				screenName.text = linkData.ScreenName;
			}

			base.Open(prevView);
			InternalStartBuildForOpenId(linkData.Id);
		}

		/// <summary>
		/// Returns true only while the view is active, not closing, and either opening or still
		/// building, and both ids are non-empty and equal after NormalizeId. For example, "L01 "
		/// and "L01" both become "L01", so the second open is ignored.
		/// </summary>
		private bool IsDuplicateOpen(string newId)
		{
			if (!gameObject.activeSelf) return false;
			if (status == Utage.UguiView.Status.Closing) return false;
			if (status != Utage.UguiView.Status.Opening && buildCoroutine == null) return false;

			string current = NormalizeId(linkData.Id);
			string incoming = NormalizeId(newId);

			if (string.IsNullOrEmpty(current) || string.IsNullOrEmpty(incoming)) return false;

			return string.Equals(current, incoming, StringComparison.Ordinal);
		}

        /// <summary>
        /// Setting the flag makes any later EndClose skip reopening other screens.
        /// </summary>
        protected override void CancelClosing()
        {
            skipOpenMainOnEndClose = true;
            base.CancelClosing();
        }

        /// <summary>
        /// Marks the entry read and refreshes the link icon before closing. With a back label set,
        /// the scenario jump takes over the flow, so skipOpenMainOnEndClose stops EndClose from
        /// also opening the main screen.
        /// </summary>
        public override void Close()
		{
			if (!string.IsNullOrEmpty(linkData.Id))
			{
				Engine.Param.SetParameterBoolean("Link[" + linkData.Id + "].ReadFlg", true);
			}

			if (slg != null && slg.main != null)
			{
				slg.main.RefreshLinkIcon();
			}

			bool playBackLabel = !string.IsNullOrEmpty(backLabel);
			skipOpenMainOnEndClose = playBackLabel;

			if (playBackLabel)
			{
				string label = backLabel;
				backLabel = "";
				Engine.JumpScenario(label);
			}

			base.Close();
		}

		/// <summary>
		/// The return mode is read before base.EndClose, and every path resets it to Main. The
		/// "Link" sound plays only when CheckLinkNew reports a non-empty id.
		/// </summary>
		protected override void EndClose()
		{
			CloseReturnMode returnMode = closeReturnMode;

			base.EndClose();

			if (skipOpenMainOnEndClose)
			{
				skipOpenMainOnEndClose = false;
				closeReturnMode = CloseReturnMode.Main;
				return;
			}

			if (returnMode == CloseReturnMode.LinkList)
			{
				closeReturnMode = CloseReturnMode.Main;
				ReopenLinkList();
				return;
			}

			closeReturnMode = CloseReturnMode.Main;

			if (slg != null && slg.main != null)
			{
				slg.main.Open();
			}

			if (slg != null && slg.link != null && !string.IsNullOrEmpty(slg.link.CheckLinkNew().Id) && sound != null)
			{
				sound.se.PlayByKey("Link");
			}
		}

		/// <summary>
		/// Restores the link screen hidden by OpenFromLinkList; if there is no link list, it falls
		/// back to opening the main screen.
		/// </summary>
		private void ReopenLinkList()
		{
			if (slg == null)
			{
				return;
			}

			SetSlgLinkVisible(true);

			if (slg.main != null)
			{
				slg.main.RefreshLinkIcon();
			}

			if (slg.linkListTalk != null)
			{
				slg.linkListTalk.gameObject.SetActive(false);
			}

			if (slg.linkList != null)
			{
				slg.linkList.Open();
			}
			else if (slg.main != null)
			{
				slg.main.Open();
			}
		}

		private void SetSlgLinkVisible(bool visible)
		{
			if (slg == null)
			{
				return;
			}

			if (slg.link == null)
			{
				return;
			}

			slg.link.gameObject.SetActive(visible);
		}

		/// <summary>
		/// Rebuilds the conversation from scratch for the current id; it does nothing when no entry
		/// is open.
		/// </summary>
		public void Refresh()
		{
			if (string.IsNullOrEmpty(linkData.Id)) return;
			InternalStartBuildForOpenId(linkData.Id);
		}

		/// <summary>
		/// When no choice panel is shown, send acts as close. Otherwise, if nothing is selected
		/// yet, it uses the focused button under selectButtons, or else the first interactable one.
		/// With no buttons at all the command stays empty and ExecuteSendAfterChoice returns at
		/// once.
		/// </summary>
		public void OnTapSend()
		{
			if (select == null || !select.activeInHierarchy)
			{
				Close();
				return;
			}

			if (string.IsNullOrEmpty(selectedChoiceCommand))
			{
				GameObject selectedGO =
					EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;

				UnityEngine.UI.Button btn = GetSelectButtonFromSelectedGO(selectedGO);

				if (btn != null)
				{
					string cmd = btn.gameObject != null ? btn.gameObject.name : "";
					string msg = ExtractChoiceMessageFrom(btn.gameObject);

					OnSelectChoice(cmd, msg, btn, true);
				}
				else
				{
					UnityEngine.UI.Button firstBtn = GetFirstInteractableSelectButton();
					if (firstBtn != null)
					{
						string cmd = firstBtn.gameObject != null ? firstBtn.gameObject.name : "";
						string msg = ExtractChoiceMessageFrom(firstBtn.gameObject);

						OnSelectChoice(cmd, msg, firstBtn, true);
					}
				}
			}

			ExecuteSendAfterChoice();
		}

		/// <summary>
		/// Turns the listed behaviours on or off, skipping null entries; it does nothing when
		/// freezing is switched off.
		/// </summary>
		private void SetSelectLayoutEnabled(bool enabled)
		{
			if (!freezeSelectLayoutDuringAnim) return;
			if (selectLayoutBehaviours == null) return;

			for (int i = 0; i < selectLayoutBehaviours.Count; i++)
			{
				Behaviour b = selectLayoutBehaviours[i];
				if (b == null) continue;
				b.enabled = enabled;
			}
		}

		/// <summary>
		/// Scans slg.link's instance fields, then its readable non-indexed properties, for a
		/// LinkData or a collection of them. Only the normalized Id is compared, the first match
		/// wins, and a member that throws is skipped.
		/// </summary>
		private LinkData? FindLinkDataByIdAndHeroine(string id)
		{
			if (string.IsNullOrEmpty(id)) return null;
			if (slg.link == null) return null;

			string nid = NormalizeId(id);
			object linkObj = slg.link;
			System.Type t = linkObj.GetType();

			System.Reflection.FieldInfo[] fields =
				t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

			for (int i = 0; i < fields.Length; i++)
			{
				System.Reflection.FieldInfo f = fields[i];
				try
				{
					object v = f.GetValue(linkObj);
					LinkData? ld = FindInMaybeEnumerableLinkData(v, nid);
					if (ld != null) return ld.Value;
				}
				catch
				{
				}
			}

			PropertyInfo[] props =
				t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

			for (int i = 0; i < props.Length; i++)
			{
				PropertyInfo p = props[i];
				if (!p.CanRead) continue;
				// Indexers are skipped because reading them without index arguments would throw.
				if (p.GetIndexParameters() != null && p.GetIndexParameters().Length > 0) continue;

				try
				{
					object v = p.GetValue(linkObj, null);
					LinkData? ld = FindInMaybeEnumerableLinkData(v, nid);
					if (ld != null) return ld.Value;
				}
				catch
				{
				}
			}

			return null;
		}

		private LinkData? FindInMaybeEnumerableLinkData(object value, string nid)
		{
			if (value == null) return null;

			if (value is LinkData)
			{
				LinkData d = (LinkData)value;
				if (IsMatchLinkData(d, nid))
				{
					return d;
				}
				return null;
			}

			// A string is an IEnumerable of chars, so strings are excluded before the elements are
			// scanned.
			System.Collections.IEnumerable en = value as System.Collections.IEnumerable;
			if (en != null && !(value is string))
			{
				foreach (object o in en)
				{
					if (o is LinkData)
					{
						LinkData d = (LinkData)o;
						if (IsMatchLinkData(d, nid))
						{
							return d;
						}
					}
				}
			}

			return null;
		}

		private bool IsMatchLinkData(LinkData data, string nid)
		{
			string id = ExtractIdSafe(data);
			if (!string.Equals(NormalizeId(id), nid, StringComparison.Ordinal)) return false;
			return true;
		}

		/// <summary>
		/// Tears down any running build, follow and layout routines, and clears bubbles, buttons
		/// and the selection before loading rows. The heroine is looked up only if still empty, so
		/// the key chosen by Open is kept.
		/// </summary>
		private void InternalStartBuildForOpenId(string id)
		{
			StopBuildRoutine();
			StopFollowRoutine();

			StopLayoutRebuildRoutine();

			ClearContent();
			ClearSelectButtons();
			SetSelectVisible(false);
			SetBackVisible(false);

			selectedChoiceCommand = "";
			selectedChoiceMessage = "";
			selectedChoiceButton = null;


			if (string.IsNullOrEmpty(currentHeroine))
			{
				currentHeroine = NormalizeHeroineKey(SafeGetHeroineKeyFromParam(id));
			}
			cachedIdRows = GetRowsByIdFromHeroineTable(id);

			SortRowsBySortOrderThenTime(cachedIdRows);
			buildCoroutine = StartCoroutine(BuildRoutine_OpenId(cachedIdRows));
		}

		/// <summary>
		/// Waits one frame before starting. Rows are shown in order until the first row whose
		/// command is exactly S1, and rows after it are not shown here. The buttons are built from
		/// S1, S2 and S3 rows anywhere in the list; for example, rows L, R, S1, S2, S1A show L and
		/// R, then buttons S1 and S2.
		/// </summary>
		private IEnumerator BuildRoutine_OpenId(List<LinkCommandData> rows)
		{
			yield return null;

			// Empty or missing rows finish at once with the back button shown, so the view can
			// still be closed.
			if (rows == null)
			{
				Debug.Log("rows is null");
				OnBuildFinished(false);
				buildCoroutine = null;
				yield break;
			}

			if (rows.Count == 0)
			{
				Debug.Log("★ rows.Count == 0");
				OnBuildFinished(false);
				buildCoroutine = null;
				yield break;
			}


			SetBackVisible(false);
			// Layout stays frozen while bubbles are added; each reveal re-enables it only briefly
			// through the batched rebuild.
			SetLayoutEnabled(false);

			for (int index = 0; index < rows.Count; index++)
			{
				LinkCommandData cmdData = rows[index];

				if (IsExactS1(cmdData.Command))
				{
					if (BuildSelectButtonsFromRows(rows))
					{
						float delay = Mathf.Max(0f, afterChoiceDelaySeconds);
						if (delay > 0f)
						{
							if (useUnscaledTime)
							{
								yield return new WaitForSecondsRealtime(delay);
							}
							else
							{
								yield return new WaitForSeconds(delay);
							}
						}

						isWaitingSelect = true;
						SetSelectVisible(true);
						SetBackVisible(false);

						// 選択肢が見えた直後に、会話欄の最下部へ追従
						yield return FollowToBottomOnce();

						OnBuildFinished(true);
					}
					else
					{
						// S1相当データが無い場合も、同様に最下部へ追従
						yield return FollowToBottomOnce();
						OnBuildFinished(false);
					}

					buildCoroutine = null;
					yield break;
				}


				// The wait comes before the bubble is created, so each row's delay is the pause
				// before it appears.
				yield return WaitByCommand(cmdData);

				GameObject created = CreateTalkItemByCommand(cmdData);
				if (created != null)
				{
					yield return RevealAfterLayout(created);
				}
			}

			// 全行を生成し終わった直後（会話行の追加）
			yield return FollowToBottomOnce();

			OnBuildFinished(false);
			buildCoroutine = null;
		}

		/// <summary>
		/// Points are applied before resCompFlg is set to true, because
		/// TryApplyChoicePointToHeroineLovePoint refuses once that flag is true. The rows are
		/// copied before the panel and the routines are torn down, and the after-choice build then
		/// starts from that copy.
		/// </summary>
		private void ExecuteSendAfterChoice()
		{
			if (string.IsNullOrEmpty(selectedChoiceCommand)) return;

			string res = NormalizeChoiceCommand(selectedChoiceCommand);

			string choiceMsg = selectedChoiceMessage ?? "";

			List<LinkCommandData> rows =
				(cachedIdRows != null)
				? new List<LinkCommandData>(cachedIdRows)
				: null;

			TryApplyChoicePointToHeroineLovePoint(rows, res, currentHeroine);

			if (Engine != null && Engine.Param != null)
			{
				Engine.Param.SetParameterString("Link[" + linkData.Id + "].ResSelect", res);
				Engine.Param.SetParameterBoolean("Link[" + linkData.Id + "].ResCompFlg", true);
			}

			resCompFlg = true;
			isWaitingSelect = false;

			SetSelectVisible(false);
			ClearSelectButtons();
			SetBackVisible(false);

			
			TryInvokeChoiceCallbackToSlgLink(res, choiceMsg);

			StopBuildRoutine();
			StopFollowRoutine();


			StopLayoutRebuildRoutine();

			buildCoroutine = StartCoroutine(BuildRoutine_AfterChoice(rows, res));
		}

		/// <summary>
		/// Shows the chosen row again as a right bubble, then that choice's answer rows, then the
		/// rows after the last answer row of any choice, up to the next S1, S2 or S3 row. For
		/// example, with rows L, S1, S2, S1A, S2A, S2AR, L, R and choice S2: right bubble S2, left
		/// S2A, right S2AR, then L and R.
		/// </summary>
		IEnumerator BuildRoutine_AfterChoice(List<LinkCommandData> rows, string choiceCmd)
		{
			yield return null;

			SetBackVisible(false);

			if (rows == null || rows.Count == 0)
			{
				OnBuildFinished(false);
				buildCoroutine = null;
				yield break;
			}

			SetLayoutEnabled(false);

			LinkCommandData? clickedRow = FindFirstByCommand(rows, choiceCmd);
			if (clickedRow != null)
			{
				LinkCommandData rightRow = CloneWithCommand(clickedRow.Value, "R");

				yield return WaitByCommand(rightRow);

				GameObject r = CreateTalkItemByForceSide(rightRow, "R");
				if (r != null)
				{
					yield return RevealAfterLayout(r);
				}
			}

			List<LinkCommandData> answerRows = FindAllAnswerRowsForChoice(rows, choiceCmd);
			if (answerRows != null && answerRows.Count > 0)
			{
				for (int i = 0; i < answerRows.Count; i++)
				{
					// An answer whose command ends in R, such as S2AR, is drawn on the right;
					// every other answer is drawn on the left.
					bool isRight = NormalizeCommandForCompare(answerRows[i].Command).EndsWith("R", StringComparison.OrdinalIgnoreCase);
					string side = isRight ? "R" : "L";

					LinkCommandData answerRow = CloneWithCommand(answerRows[i], side);

					yield return WaitByCommand(answerRow);

					GameObject a = CreateTalkItemByForceSide(answerRow, side);
					if (a != null)
					{
						yield return RevealAfterLayout(a);
					}
				}
			}

			int answerMessageIndex = FindLastAnswerIndex(rows);

			if (answerMessageIndex >= 0)
			{
				for (int i = answerMessageIndex + 1; i < rows.Count; i++)
				{
					LinkCommandData row = rows[i];

					if (IsSelectCommand(row.Command))
					{
						break;
					}

					yield return WaitByCommand(row);

					GameObject go = CreateTalkItemByCommand(row);
					if (go != null)
					{
						yield return RevealAfterLayout(go);
					}
				}
			}

			yield return FollowToBottomOnce();

			OnBuildFinished(false);

			buildCoroutine = null;
		}

		/// <summary>
		/// For choice S2 this collects every row whose command is S2A or S2AR, ignoring case, and
		/// keeps their order.
		/// </summary>
		private static List<LinkCommandData> FindAllAnswerRowsForChoice(List<LinkCommandData> rows, string choiceCmd)
		{
			List<LinkCommandData> result = new List<LinkCommandData>();
			if (rows == null || rows.Count == 0) return result;

			string answerCmd = BuildAnswerCommand(choiceCmd);
			if (string.IsNullOrEmpty(answerCmd)) return result;

			string answerCmdR = answerCmd + "R";

			for (int i = 0; i < rows.Count; i++)
			{
				string normalized = NormalizeCommandForCompare(rows[i].Command);

				if (string.Equals(normalized, answerCmd, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(normalized, answerCmdR, StringComparison.OrdinalIgnoreCase))
				{
					result.Add(rows[i]);
				}
			}

			return result;
		}

		/// <summary>
		/// Searches from the end, so the index belongs to the answer row of any choice that comes
		/// last in sorted order; -1 means there is none.
		/// </summary>
		private static int FindLastAnswerIndex(List<LinkCommandData> rows)
		{
			if (rows == null || rows.Count == 0) return -1;

			for (int i = rows.Count - 1; i >= 0; i--)
			{
				if (IsAnswerCommand(rows[i].Command))
				{
					return i;
				}
			}

			return -1;
		}

		private static bool IsAnswerCommand(string command)
		{
			if (string.IsNullOrEmpty(command)) return false;

			string c = NormalizeCommandForCompare(command);

			// The comparison is ordinal and case-sensitive after width normalization.
			return c == "S1A" || c == "S2A" || c == "S3A"
				|| c == "S1AR" || c == "S2AR" || c == "S3AR";
		}

		/// <summary>
		/// Creates one button for each of S1, S2 and S3 that has a row, using the first such row.
		/// Each button object is named after its command, because OnTapSend reads the command back
		/// from the name. Returns false when no button was made, and the build then finishes
		/// without a choice panel.
		/// </summary>
		private bool BuildSelectButtonsFromRows(List<LinkCommandData> rows)
		{
			if (rows == null || rows.Count == 0) return false;
			if (selectButtons == null || prefubTalkSelect == null) return false;

			ClearSelectButtons();

			List<Button> buttons = new List<Button>();

			string[] wanted = new string[] { "S1", "S2", "S3" };

			for (int w = 0; w < wanted.Length; w++)
			{
				string want = wanted[w];

				LinkCommandData? found = FindFirstByCommand(rows, want);
				if (found == null) continue;

				GameObject go = Instantiate(prefubTalkSelect, selectButtons.transform, false);
				go.name = want;

				LinkTalkSelect item = go.GetComponentInChildren<LinkTalkSelect>(true);
				if (item != null)
				{
					item.SetItem(found.Value);
				}

				Button btn = go.GetComponentInChildren<Button>(true);
				if (btn != null)
				{
					btn.gameObject.name = want;

					// Locals declared inside the loop give each click handler its own command,
					// object and button.
					string capturedCmd = want;
					GameObject capturedGo = go;

					Button capturedBtn = btn;

					btn.onClick.RemoveAllListeners();
					btn.onClick.AddListener(() =>
					{
						string msg = ExtractChoiceMessageFrom(capturedGo);

						OnSelectChoice(capturedCmd, msg, capturedBtn, true);

						if (autoSendOnChoiceClick)
						{
							ExecuteSendAfterChoice();
						}
					});

					buttons.Add(btn);
				}
			}

			ApplyExplicitNavigation(buttons);

			return buttons.Count > 0;
		}

		/// <summary>
		/// Links the buttons in a vertical chain with no wraparound: with three buttons, the first
		/// has nothing above it and the last has nothing below it.
		/// </summary>
		private void ApplyExplicitNavigation(List<Button> buttons)
		{
			if (buttons == null || buttons.Count == 0) return;

			for (int i = 0; i < buttons.Count; i++)
			{
				Button b = buttons[i];
				if (b == null) continue;

				Navigation nav = new Navigation();
				nav.mode = Navigation.Mode.Explicit;
				nav.selectOnLeft = null;
				nav.selectOnRight = null;
				nav.selectOnUp = (i > 0) ? buttons[i - 1] : null;
				nav.selectOnDown = (i < buttons.Count - 1) ? buttons[i + 1] : null;

				b.navigation = nav;
			}
		}

		/// <summary>
		/// With lockInteractable, the previously selected button is re-enabled and the new one is
		/// disabled so it stays in its pressed look; ClearSelectButtons later resets the selection.
		/// </summary>
		private void OnSelectChoice(string cmd, string msg, Button btn, bool lockInteractable)
		{
			selectedChoiceCommand = NormalizeChoiceCommand(cmd);
			selectedChoiceMessage = msg ?? "";

			if (selectedChoiceButton != null && selectedChoiceButton != btn)
			{
				if (lockInteractable)
				{
					selectedChoiceButton.interactable = true;
				}
			}

			selectedChoiceButton = btn;

			if (selectedChoiceButton != null)
			{
				if (lockInteractable)
				{
					selectedChoiceButton.interactable = false; // 押した状態で固定
				}
				else
				{
					selectedChoiceButton.interactable = true;  // キー移動中は常に有効
				}
			}
		}

		/// <summary>
		/// Contains is ordinal and case-sensitive here, and S1 is checked first, so "S1A" and
		/// "PLAYERS1" both give "S1". A string containing none of the three is returned normalized
		/// but otherwise unchanged.
		/// </summary>
		private static string NormalizeChoiceCommand(string raw)
		{
			if (string.IsNullOrEmpty(raw)) return "";

			string s = NormalizeCommandForCompare(raw); // "s1" でも "S1" でも "PLAYERS1" でもOK

			if (s.Contains("S1")) return "S1";
			if (s.Contains("S2")) return "S2";
			if (s.Contains("S3")) return "S3";

			return s;
		}

		/// <summary>
		/// For example, "S3" gives "S3A"; an empty choice gives an empty result, so no answer rows
		/// match.
		/// </summary>
		private static string BuildAnswerCommand(string choiceCmd)
		{
			string c = NormalizeChoiceCommand(choiceCmd);
			if (string.IsNullOrEmpty(c)) return "";
			return c + "A";
		}


		/// <summary>
		/// Uses the first TextMeshPro text under the choice, including inactive ones; without one,
		/// the message is empty.
		/// </summary>
		private static string ExtractChoiceMessageFrom(GameObject choiceGo)
		{
			if (choiceGo == null) return "";

			TextMeshProUGUI tmp = choiceGo.GetComponentInChildren<TextMeshProUGUI>(true);
			if (tmp != null)
			{
				return tmp.text;
			}

			return "";
		}

		/// <summary>
		/// Proceeds only if the result is not yet complete and no points were applied this open.
		/// The row searched for is the choice row itself, for example S2, and its Point is used.
		/// The flag is set even when the point is 0, so a zero-point choice still uses up this
		/// open's attempt.
		/// </summary>
		private bool TryApplyChoicePointToHeroineLovePoint(List<LinkCommandData> rows, string choiceCmd, string heroineKey)
		{
			if (rows == null || rows.Count == 0) return false;
			if (Engine == null || Engine.Param == null) return false;

			if (resCompFlg) return false;

			if (choicePointAppliedThisOpen) return false;

			string answerCmd = NormalizeChoiceCommand(choiceCmd);
			if (string.IsNullOrEmpty(answerCmd)) return false;

			LinkCommandData? found = FindFirstByCommand(rows, answerCmd);
			if (found == null) return false;
			
			int point = GetPointFromRow(found.Value);

			choicePointAppliedThisOpen = true;

			if (point == 0)
			{
				return true;
			}

			string heroine = NormalizeHeroineKey(heroineKey);
			return AddHeroineLovePoint(heroine, point);
		}

		/// <summary>
		/// Reads the current value, clamps the sum, writes it back and refreshes heroine data. Any
		/// exception from the parameter calls returns false, and the value is then left unwritten.
		/// </summary>
		private bool AddHeroineLovePoint(string heroineKey, int addPoint)
		{
			if (addPoint == 0) return true;
			if (Engine == null || Engine.Param == null) return false;

			string heroine = NormalizeHeroineKey(heroineKey);
			int max = ResolveLovePointMax();
			string paramName = GetHeroineLovePointParamName(heroine);

			try
			{
				int current = Engine.Param.GetParameterInt(paramName);
				int next = ClampLovePoint(current, addPoint, max);
				Engine.Param.SetParameterInt(paramName, next);
				TryInvokeParamHeroineRefresh();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static string GetHeroineLovePointParamName(string heroineKey)
		{
			string h = NormalizeHeroineKey(heroineKey);
			// Any key other than B or C maps to heroine A's parameter.
			if (h == "B") return "Heroine[B].LovePoint";
			if (h == "C") return "Heroine[C].LovePoint";
			return "Heroine[A].LovePoint";
		}

		/// <summary>
		/// The sum is done in long so large additions cannot wrap around. For example, 95 + 10 with
		/// max 100 gives 100, and 3 - 5 gives 0. A negative max means no cap.
		/// </summary>
		private static int ClampLovePoint(int current, int addPoint, int max)
		{
			long total = (long)current + (long)addPoint;
			if (total < 0L) total = 0L;
			if (max >= 0 && total > max) total = max;
			if (total > int.MaxValue) total = int.MaxValue;
			return (int)total;
		}

		/// <summary>
		/// Reads the cap from the heroine member of param under three spellings, in order; if none
		/// can be read it returns int.MaxValue, which leaves the value uncapped.
		/// </summary>
		private int ResolveLovePointMax()
		{
			if (param == null) return int.MaxValue;

			try
			{
				object heroineObj = GetMemberValue(param, "heroine");
				if (heroineObj == null) return int.MaxValue;

				int value;
				if (TryReadIntMember(heroineObj, "LOVEPOINT_MAX", out value)) return value;
				if (TryReadIntMember(heroineObj, "LovePointMax", out value)) return value;
				if (TryReadIntMember(heroineObj, "lovePointMax", out value)) return value;
			}
			catch
			{
			}

			return int.MaxValue;
		}

		/// <summary>
		/// With slg set, only slg.RefreshHeroineData is called. Otherwise the first parameterless
		/// method found on param among the three names is invoked; if it throws, the loop moves on
		/// to the next name.
		/// </summary>
		private void TryInvokeParamHeroineRefresh()
		{
			if (slg != null) { slg.RefreshHeroineData(); return; }
			if (param == null) return;

			string[] names = new string[] { "RefreshHeroineData", "RefreshHeroineLove", "RefreshHeroine" };
			Type pt = param.GetType();

			for (int i = 0; i < names.Length; i++)
			{
				try
				{
					MethodInfo mi = pt.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
					if (mi == null) continue;
					mi.Invoke(param, null);
					break;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Tries a non-indexed property first, then a field of the same name; a member that cannot
		/// be read gives null.
		/// </summary>
		private static object GetMemberValue(object target, string memberName)
		{
			if (target == null || string.IsNullOrEmpty(memberName)) return null;

			Type t = target.GetType();
			PropertyInfo pi = t.GetProperty(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (pi != null && pi.GetIndexParameters().Length == 0)
			{
				try
				{
					return pi.GetValue(target, null);
				}
				catch
				{
				}
			}

			FieldInfo fi = t.GetField(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (fi != null)
			{
				try
				{
					return fi.GetValue(target);
				}
				catch
				{
				}
			}

			return null;
		}

		/// <summary>
		/// Accepts int directly, rounds float and double, and otherwise parses the ToString text;
		/// for example, 99.6f becomes 100 and "120" becomes 120.
		/// </summary>
		private static bool TryReadIntMember(object target, string memberName, out int value)
		{
			value = 0;
			object raw = GetMemberValue(target, memberName);
			if (raw == null) return false;

			try
			{
				if (raw is int) { value = (int)raw; return true; }
				if (raw is float) { value = Mathf.RoundToInt((float)raw); return true; }
				if (raw is double) { value = Mathf.RoundToInt((float)(double)raw); return true; }

				int parsed;
				if (int.TryParse(raw.ToString(), out parsed)) { value = parsed; return true; }
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Reads Point directly and falls back to reflection only if that throws; anything
		/// unreadable counts as 0 points.
		/// </summary>
		private static int GetPointFromRow(LinkCommandData row)
		{
			try
			{
				return row.Point;
			}
			catch
			{
				try
				{
					Type t = row.GetType();
					PropertyInfo pi = t.GetProperty("Point", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (pi != null)
					{
						object v = pi.GetValue(row, null);
						if (v is int) return (int)v;
						if (v is float) return Mathf.RoundToInt((float)v);
					}

					FieldInfo fi = t.GetField("Point", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (fi != null)
					{
						object v = fi.GetValue(row);
						if (v is int) return (int)v;
						if (v is float) return Mathf.RoundToInt((float)v);
					}
				}
				catch
				{
				}

				return 0;
			}
		}


		/// <summary>
		/// Only a command that is exactly "R" after normalization goes on the right; every other
		/// command, including answers such as S1AR, goes on the left here.
		/// </summary>
		private GameObject CreateTalkItemByCommand(LinkCommandData cmdData)
		{
			string normalized = NormalizeCommandForCompare(cmdData.Command);
			string side = (normalized == "R") ? "R" : "L";
			return CreateTalkItemByForceSide(cmdData, side);
		}

		/// <summary>
		/// If the prefab for the requested side is missing, the other side's prefab is used. The
		/// item is still set up by the requested side's component, so a fallback prefab without
		/// that component is returned without SetItem. Left bubbles also receive the heroine key.
		/// </summary>
		private GameObject CreateTalkItemByForceSide(LinkCommandData cmdData, string forceSide)
		{
			if (content == null) return null;

			string side = string.IsNullOrEmpty(forceSide) ? "L" : forceSide;
			GameObject prefab = null;

			if (side == "R")
			{
				prefab = (prefubTalkRight != null) ? prefubTalkRight : prefubTalkLeft;
			}
			else
			{
				prefab = (prefubTalkLeft != null) ? prefubTalkLeft : prefubTalkRight;
			}

			if (prefab == null) return null;

			GameObject go = Instantiate(prefab, content.transform, false);
			if (go == null) return null;

			if (side == "R")
			{
				LinkTalkRightItem rightItem = go.GetComponent<LinkTalkRightItem>();
				if (rightItem != null)
				{
					rightItem.SetItem(cmdData);
				}
			}
			else
			{
				LinkTalkLeftItem leftItem = go.GetComponent<LinkTalkLeftItem>();
				if (leftItem != null)
				{
					leftItem.SetItem(cmdData, currentHeroine);
				}
			}

			return go;
		}
		/// <summary>
		/// Chooses the talk table from the heroine and keeps the rows whose normalized Id equals
		/// the normalized id; every failure returns an empty list, never null.
		/// </summary>
		private List<LinkCommandData> GetRowsByIdFromHeroineTable(string id)
		{
			List<LinkCommandData> empty = new List<LinkCommandData>();
			if (string.IsNullOrEmpty(id)) return empty;

			if (slg == null || param.tbl == null) return empty;

			LinkTalkTable table = HeroineKeyToTalkTable(NormalizeHeroineKey(
				string.IsNullOrEmpty(currentHeroine) ? SafeGetHeroineKeyFromParam(id) : currentHeroine
			));
			List<LinkCommandData> src = param.tbl.GetLinkTalkData(table);

			if (src == null || src.Count == 0) return empty;

			string nid = NormalizeId(id);
			List<LinkCommandData> result = new List<LinkCommandData>();

			for (int i = 0; i < src.Count; i++)
			{
				LinkCommandData row = src[i];
				if (NormalizeId(row.Id) == nid)
				{
					result.Add(row);
				}
			}

			return result;
		}

		private static LinkTalkTable HeroineKeyToTalkTable(string heroineKey)
		{
			switch (NormalizeHeroineKey(heroineKey))
			{
				case "B": return LinkTalkTable.B;
				case "C": return LinkTalkTable.C;
				default: return LinkTalkTable.A;
			}
		}

		/// <summary>
		/// Orders rows by SortOrder, then by time key, then by command text. List.Sort is not
		/// stable, so rows equal on all three keys can come out in any order.
		/// </summary>
		private static void SortRowsBySortOrderThenTime(List<LinkCommandData> list)
		{
			if (list == null || list.Count <= 1) return;

			list.Sort((a, b) =>
			{
				int c = a.SortOrder.CompareTo(b.SortOrder);
				if (c != 0) return c;

				int ta = ParseTimeToKey(a.Time);
				int tb = ParseTimeToKey(b.Time);
				c = ta.CompareTo(tb);
				if (c != 0) return c;

				return string.Compare(a.Command ?? "", b.Command ?? "", StringComparison.Ordinal);
			});
		}

		/// <summary>
		/// An empty time sorts last (int.MaxValue). A TimeSpan text such as "9:05" gives 905.
		/// Otherwise, three or more digits are read as HHMM, so "21h30" gives 2130, capped at 2359.
		/// Anything else gives int.MaxValue - 1, just before empty times.
		/// </summary>
		private static int ParseTimeToKey(string time)
		{
			if (string.IsNullOrEmpty(time)) return int.MaxValue;

			string t = time.Trim();

			TimeSpan ts;
			if (TimeSpan.TryParse(t, out ts))
			{
				int h = Mathf.Clamp(ts.Hours, 0, 23);
				int m = Mathf.Clamp(ts.Minutes, 0, 59);
				return (h * 100) + m;
			}

			string digits = new string(t.Where(char.IsDigit).ToArray());
			if (digits.Length >= 3)
			{
				int hhmm;
				if (int.TryParse(digits, out hhmm))
				{
					return Mathf.Clamp(hhmm, 0, 2359);
				}
			}

			return int.MaxValue - 1;
		}


		/// <summary>
		/// Copies the listed members and replaces only the command, which decides the side the
		/// bubble is drawn on.
		/// </summary>
		private static LinkCommandData CloneWithCommand(LinkCommandData src, string command)
		{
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

		/// <summary>
		/// Matching ignores case after NormalizeCommandForCompare; returns null when no row
		/// matches.
		/// </summary>
		private static LinkCommandData? FindFirstByCommand(List<LinkCommandData> rows, string command)
		{
			if (rows == null || rows.Count == 0) return null;

			string target = NormalizeCommandForCompare(command);

			for (int i = 0; i < rows.Count; i++)
			{
				string c = NormalizeCommandForCompare(rows[i].Command);
				if (string.Equals(c, target, StringComparison.OrdinalIgnoreCase))
				{
					return rows[i];
				}
			}

			return null;
		}

		/// <summary>
		/// FormKC folds full-width characters, so "Ｓ１" becomes "S1"; spaces, tabs and ideographic
		/// spaces are then removed.
		/// </summary>
		private static string NormalizeCommandForCompare(string s)
		{
			if (string.IsNullOrEmpty(s)) return "";
			return s.Normalize(NormalizationForm.FormKC).Trim().Replace(" ", "").Replace("\t", "").Replace("　", "");
		}

		/// <summary>
		/// No wait is made when the resolved time is zero.
		/// </summary>
		private IEnumerator WaitByCommand(LinkCommandData cmdData)
		{

			float sec = ParseSecondsOrFallback(cmdData.WaitTime, addIntervalSeconds);

			if (sec <= 0f) yield break;

			if (useUnscaledTime)
			{
				yield return new WaitForSecondsRealtime(sec);
			}
			else
			{
				yield return new WaitForSeconds(sec);
			}
		}

		/// <summary>
		/// For example, -1 falls back to addIntervalSeconds, while 0 is kept and means no wait.
		/// </summary>
		private static float ParseSecondsOrFallback(float waitSeconds, float fallback)
		{
			if (float.IsNaN(waitSeconds) || float.IsInfinity(waitSeconds)) return Mathf.Max(0f, fallback);
			if (waitSeconds < 0f) return Mathf.Max(0f, fallback); // 0はOK、未設定/不正だけfallback
			return waitSeconds;
		}

		private void StopBuildRoutine()
		{
			if (buildCoroutine != null)
			{
				StopCoroutine(buildCoroutine);
				buildCoroutine = null;
			}
		}

		/// <summary>
		/// Returns the new request number as a ticket. The batch routine is started only if none is
		/// running and the object is active, because a coroutine cannot start on an inactive
		/// object.
		/// </summary>
		private int RequestLayoutRebuild()
		{
			layoutRebuildRequested++;

			if (layoutRebuildCoroutine == null && isActiveAndEnabled && gameObject.activeInHierarchy)
			{
				layoutRebuildCoroutine = StartCoroutine(LayoutRebuildBatchRoutine());
			}

			return layoutRebuildRequested;
		}

		/// <summary>
		/// Resets both counters so ticket numbers start again from 1; in the shown code it is
		/// always called together with StopBuildRoutine, which stops the reveals that wait on
		/// tickets.
		/// </summary>
		private void StopLayoutRebuildRoutine()
		{
			if (layoutRebuildCoroutine != null)
			{
				StopCoroutine(layoutRebuildCoroutine);
				layoutRebuildCoroutine = null;
			}

			layoutRebuildRequested = 0;
			layoutRebuildCompleted = 0;
		}

		/// <summary>
		/// Each pass records the current request count, waits a frame, then briefly enables layout
		/// to rebuild before freezing it again. Requests made after that count was recorded keep
		/// the loop running for another pass.
		/// </summary>
		private IEnumerator LayoutRebuildBatchRoutine()
		{
			while (layoutRebuildCompleted < layoutRebuildRequested)
			{
				int target = layoutRebuildRequested;

				// 1フレ待つことで、この時点までに追加されたものが一緒にビルドされる
				yield return null;

				SetLayoutEnabled(true);
				ForceRebuildLayoutsImmediate();
				SetLayoutEnabled(false);

				layoutRebuildCompleted = target;
			}

			layoutRebuildCoroutine = null;
		}

		/// <summary>
		/// Plays the send sound and keeps the bubble transparent until its ticket's rebuild is
		/// done, so it never shows in a half-laid-out state. For example, ticket 2 waits until the
		/// completed count reaches 2.
		/// </summary>
		private IEnumerator RevealAfterLayout(GameObject go)
		{
			if (go == null) yield break;

			if (sound != null)
			{
				sound.se.PlayByKey("LinkSend");
			}

			CanvasGroup cg = EnsureCanvasGroup(go);
			cg.alpha = 0f;

			// 1個追加ごとにリビルド要求し、その処理が終わるまで待つ
			int ticket = RequestLayoutRebuild();
			while (layoutRebuildCompleted < ticket)
			{
				yield return null;
			}

			cg.alpha = 1f;

			if (followLastMessage)
			{
				if (smoothFollow)
				{
					StartFollowRoutine();
				}
				else
				{
					SnapToBottom();
				}
			}
		}

		/// <summary>
		/// A new follow replaces any running one; it is not started while the object is inactive.
		/// </summary>
		private void StartFollowRoutine()
		{
			if (messageScrollRect == null)
			{
				messageScrollRect = FindScrollRectFromContent();
			}

			if (messageScrollRect == null) return;

			StopFollowRoutine();

			// ★非アクティブならStartCoroutineしない
			if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
			{
				return;
			}

			followCoroutine = StartCoroutine(FollowToBottomSmooth());
		}

		private void StopFollowRoutine()
		{
			if (followCoroutine != null)
			{
				StopCoroutine(followCoroutine);
				followCoroutine = null;
			}
		}

		/// <summary>
		/// Snaps once now and again after one frame, so layout changes applied during that frame
		/// are also covered.
		/// </summary>
		private IEnumerator FollowToBottomOnce()
		{
			if (!followLastMessage) yield break;

			if (messageScrollRect == null)
			{
				messageScrollRect = FindScrollRectFromContent();
			}

			if (messageScrollRect == null) yield break;

			Canvas.ForceUpdateCanvases();
			SnapToBottom();

			yield return null;

			Canvas.ForceUpdateCanvases();
			SnapToBottom();
		}


		private void SnapToBottom()
		{
			if (messageScrollRect == null) return;

			messageScrollRect.StopMovement();
			messageScrollRect.velocity = Vector2.zero;
			// A vertical normalized position of 0 is the bottom of a ScrollRect.
			messageScrollRect.verticalNormalizedPosition = 0f;
			Canvas.ForceUpdateCanvases();
		}

		/// <summary>
		/// Eases from the current position to the bottom over smoothFollowSeconds, at least 0.001
		/// seconds, then snaps so growth during the ease is covered.
		/// </summary>
		private IEnumerator FollowToBottomSmooth()
		{
			if (messageScrollRect == null) yield break;

			float t = 0f;
			float dur = Mathf.Max(0.001f, smoothFollowSeconds);
			float start = messageScrollRect.verticalNormalizedPosition;

			while (t < dur)
			{
				float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
				t += dt;

				float u = Mathf.Clamp01(t / dur);
				messageScrollRect.verticalNormalizedPosition = Mathf.Lerp(start, 0f, u);

				Canvas.ForceUpdateCanvases();

				yield return null;
			}

			SnapToBottom();

			followCoroutine = null;
		}

		private ScrollRect FindScrollRectFromContent()
		{
			if (content == null) return null;
			// Searches upward from content, including inactive parents.
			return content.GetComponentInParent<ScrollRect>(true);
		}

		/// <summary>
		/// Without animation, or while inactive, the panel's height and active state change at
		/// once; focus is restored only when showing while active.
		/// </summary>
		private void SetSelectVisible(bool visible)
		{
			if (select == null) return;

			// 進行中のアニメは必ず止める
			StopSelectAnimRoutine();

			bool canAnim = animateSelectPanel && isActiveAndEnabled && gameObject.activeInHierarchy;

			// ★非アニメ or 非アクティブなら即切替（コルーチンを一切触らない）
			if (!canAnim)
			{
				ApplySelectHeight(visible);

				select.SetActive(visible);

				// 非アクティブにされた直後にコルーチンを起動すると死ぬので、OnEnableに任せる
				// ただし「表示にする」場合は、表示中だけ選択状態を整える
				if (isActiveAndEnabled && visible)
				{
					if (inputActionManager != null && selectButtons != null)
					{
						inputActionManager.ForceReselect();
					}
				}
				return;
			}

			// ★アニメ（表示・非表示どちらも）
			selectAnimCoroutine = StartCoroutine(AnimateSelectVisibleRoutine(visible));
		}

		private void StopSelectAnimRoutine()
		{
			if (selectAnimCoroutine != null)
			{
				StopCoroutine(selectAnimCoroutine);
				selectAnimCoroutine = null;
			}
		}

		/// <summary>
		/// Showing: layout is frozen, the panel is placed at the hidden offset, slid to its resting
		/// position, then layout is re-enabled and focus restored. Hiding: the visible height is
		/// kept during the slide, and the panel is collapsed and deactivated afterwards.
		/// </summary>
		private IEnumerator AnimateSelectVisibleRoutine(bool visible)
		{
			RectTransform rt = select.transform as RectTransform;
			if (rt == null) yield break;

			if (visible)
			{
				SetSelectLayoutEnabled(false);

				ApplySelectHeight(true);
				select.SetActive(true);

				Vector2 from = selectShownAnchoredPos + new Vector2(0f, selectHiddenOffsetY);
				Vector2 to = selectShownAnchoredPos;

				rt.anchoredPosition = from;

				Canvas.ForceUpdateCanvases();
				LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
				Canvas.ForceUpdateCanvases();

				yield return SlideAnchoredPos(rt, from, to, selectSlideSeconds);

				SetSelectLayoutEnabled(true);

				Canvas.ForceUpdateCanvases();
				LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
				Canvas.ForceUpdateCanvases();

				if (inputActionManager != null && selectButtons != null)
				{
					inputActionManager.ForceReselect();
				}
			}
			else
			{
				SetSelectLayoutEnabled(false);

				ApplySelectHeight(true);

				Vector2 from = rt.anchoredPosition;
				Vector2 to = selectShownAnchoredPos + new Vector2(0f, selectHiddenOffsetY);

				Canvas.ForceUpdateCanvases();
				LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
				Canvas.ForceUpdateCanvases();

				yield return SlideAnchoredPos(rt, from, to, selectSlideSeconds);

				// 非表示確定（高さ固定なのでOK）
				ApplySelectHeight(false);

				select.SetActive(false);

				SetSelectLayoutEnabled(true);

				if (inputActionManager != null)
				{
					inputActionManager.ForceReselect();
				}
			}

			selectAnimCoroutine = null;
		}

		/// <summary>
		/// The loop ends once the elapsed time reaches the duration, and the final assignment lands
		/// exactly on the target whatever the curve's last value.
		/// </summary>
		private IEnumerator SlideAnchoredPos(RectTransform rt, Vector2 from, Vector2 to, float seconds)
		{
			float dur = Mathf.Max(0.001f, seconds);
			float t = 0f;

			while (t < dur)
			{
				float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
				t += dt;

				float u = Mathf.Clamp01(t / dur);
				float v = (selectSlideCurve != null) ? selectSlideCurve.Evaluate(u) : u;

				rt.anchoredPosition = Vector2.LerpUnclamped(from, to, v);
				yield return null;
			}

			rt.anchoredPosition = to;
		}

		/// <summary>
		/// Only the height of the panel is changed; its width stays as it is.
		/// </summary>
		private void ApplySelectHeight(bool visible)
		{
			RectTransform rt = select.transform as RectTransform;
			if (rt != null)
			{
				Vector2 size = rt.sizeDelta;
				size.y = visible ? selectHeightVisible : selectHeightHidden;
				rt.sizeDelta = size;
			}
		}




		/// <summary>
		/// A pending choice always wins, so the back button and the hotkeys stay hidden until the
		/// choice is sent.
		/// </summary>
		private void SetBackVisible(bool visible)
		{
			if (visible && isWaitingSelect)
			{
				visible = false;
			}

			canBackClose = visible;

			if (buttonBack != null)
			{
				buttonBack.gameObject.SetActive(visible);
			}

			if (hotkeyContent != null)
			{
				hotkeyContent.SetActive(visible);
			}
		}

		/// <summary>
		/// Leaves the layout behaviours enabled and rebuilds once; the back button is shown only
		/// when no choice is awaited.
		/// </summary>
		private void OnBuildFinished(bool waitingForSelect)
		{
			SetLayoutEnabled(true);
			ForceRebuildLayoutsImmediate();

			isWaitingSelect = waitingForSelect;

			if (waitingForSelect)
			{
				SetBackVisible(false);
				return;
			}

			SetBackVisible(true);
		}

		private void ClearContent()
		{
			if (content == null) return;
			ClearChildren(content.transform);
		}

		/// <summary>
		/// Also clears the selected choice, so a later send without a new choice does nothing.
		/// </summary>
		private void ClearSelectButtons()
		{
			if (selectButtons == null) return;

			ClearChildren(selectButtons.transform);

			selectedChoiceCommand = "";
			selectedChoiceMessage = "";
			selectedChoiceButton = null;
		}

		/// <summary>
		/// Goes from the last child to the first; in play mode Destroy takes effect at the end of
		/// the frame, and outside play mode objects are destroyed at once.
		/// </summary>
		private void ClearChildren(Transform parent)
		{
			if (parent == null) return;

			for (int i = parent.childCount - 1; i >= 0; i--)
			{
				Transform t = parent.GetChild(i);
				if (Application.isPlaying)
				{
					Destroy(t.gameObject);
				}
				else
				{
					DestroyImmediate(t.gameObject);
				}
			}
		}

		private bool IsSelectCommand(string command)
		{
			if (string.IsNullOrEmpty(command)) return false;

			string c = NormalizeCommandForCompare(command);
			return c == "S1" || c == "S2" || c == "S3";
		}

		private bool IsExactS1(string command)
		{
			if (string.IsNullOrEmpty(command)) return false;
			return NormalizeCommandForCompare(command) == "S1";
		}

		/// <summary>
		/// The same folding as for commands, so ids differing only in width or spacing compare
		/// equal.
		/// </summary>
		private static string NormalizeId(string id)
		{
			if (string.IsNullOrEmpty(id)) return string.Empty;

			return id
				.Normalize(NormalizationForm.FormKC)
				.Trim()
				.Replace("　", "")
				.Replace(" ", "")
				.Replace("\t", "");
		}


		/// <summary>
		/// Uses the first character, upper-cased; for example, "c" gives "C", and "X" or an empty
		/// value gives "A".
		/// </summary>
		private static string NormalizeHeroineKey(string heroine)
		{
			if (string.IsNullOrEmpty(heroine)) return "A";

			char c = char.ToUpperInvariant(heroine.Trim()[0]);
			if (c == 'A' || c == 'B' || c == 'C')
			{
				return c.ToString();
			}

			return "A";
		}


		private void SetLayoutEnabled(bool enabled)
		{
			for (int i = 0; i < layoutBehaviours.Count; i++)
			{
				if (layoutBehaviours[i] == null) continue;
				layoutBehaviours[i].enabled = enabled;
			}
		}

		/// <summary>
		/// Rebuilds both the message list and the choice buttons, with a canvas update before and
		/// after so sizes are current.
		/// </summary>
		private void ForceRebuildLayoutsImmediate()
		{
			Canvas.ForceUpdateCanvases();

			RectTransform contentRect = ContentRect;
			if (contentRect != null)
			{
				LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
			}

			RectTransform selectRect = SelectButtonsRect;
			if (selectRect != null)
			{
				LayoutRebuilder.ForceRebuildLayoutImmediate(selectRect);
			}

			Canvas.ForceUpdateCanvases();
		}

		private static CanvasGroup EnsureCanvasGroup(GameObject go)
		{
			if (go == null) return null;

			CanvasGroup cg = go.GetComponent<CanvasGroup>();
			if (cg == null)
			{
				cg = go.AddComponent<CanvasGroup>();
			}

			return cg;
		}

		/// <summary>
		/// Reads Id as a string property, then as a string field; anything else gives "".
		/// </summary>
		private static string ExtractIdSafe(LinkData data)
		{
			try
			{
				PropertyInfo pi = typeof(LinkData).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (pi != null && pi.PropertyType == typeof(string))
				{
					return pi.GetValue(data) as string ?? "";
				}
			}
			catch
			{
			}

			try
			{
				FieldInfo fi = typeof(LinkData).GetField("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (fi != null && fi.FieldType == typeof(string))
				{
					return fi.GetValue(data) as string ?? "";
				}
			}
			catch
			{
			}

			return "";
		}

		/// <summary>
		/// Tries the names in order, preferring a one-string overload over a two-string one for
		/// each name. The first method found is invoked and ends the search even if it throws.
		/// </summary>
		private void TryInvokeChoiceCallbackToSlgLink(string cmd, string msg)
		{
			if (slg.link == null) return;

			Type t = slg.link.GetType();

			string[] candidates = new string[]
			{
		"OnSelectedChoice",
		"OnChoiceSelected",
		"OnSelectChoice",
		"NotifyChoice",
		"OnTapChoice",
			};

			for (int i = 0; i < candidates.Length; i++)
			{
				MethodInfo mi = t.GetMethod(candidates[i], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
				if (mi != null)
				{
					try
					{
						mi.Invoke(slg.link, new object[] { cmd ?? "" });
					}
					catch
					{
					}
					return;
				}

				MethodInfo mi2 = t.GetMethod(candidates[i], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(string) }, null);
				if (mi2 != null)
				{
					try
					{
						mi2.Invoke(slg.link, new object[] { cmd ?? "", msg ?? "" });
					}
					catch
					{
					}
					return;
				}
			}
		}

		/// <summary>
		/// Returns the first active, interactable button in hierarchy order; a button already
		/// locked by OnSelectChoice is skipped.
		/// </summary>
		private UnityEngine.UI.Button GetFirstInteractableSelectButton()
		{
			if (selectButtons == null) return null;

			UnityEngine.UI.Button[] btns = selectButtons.GetComponentsInChildren<UnityEngine.UI.Button>(true);
			if (btns == null || btns.Length == 0) return null;

			for (int i = 0; i < btns.Length; i++)
			{
				UnityEngine.UI.Button b = btns[i];
				if (b == null) continue;

				if (!b.gameObject.activeInHierarchy) continue;
				if (!b.interactable) continue;

				return b; // 生成順で最初（= S1想定）
			}

			return null;
		}

		/// <summary>
		/// Walks up from the focused object to a Button and accepts it only if it sits under
		/// selectButtons.
		/// </summary>
		private UnityEngine.UI.Button GetSelectButtonFromSelectedGO(GameObject selectedGO)
		{
			if (selectedGO == null) return null;
			if (selectButtons == null) return null;

			UnityEngine.UI.Button btn = selectedGO.GetComponentInParent<UnityEngine.UI.Button>();
			if (btn == null) return null;

			if (!btn.transform.IsChildOf(selectButtons.transform)) return null;

			return btn;
		}

		/// <summary>
		/// Returns the first non-empty value among the four keys, skipping keys that throw, and "A"
		/// when none is set; the caller normalizes the result.
		/// </summary>
		private string SafeGetHeroineKeyFromParam(string id)
		{
			if (Engine == null || Engine.Param == null) return "A";
			if (string.IsNullOrEmpty(id)) return "A";

			string[] keys = new string[]
			{
		"Link[" + id + "].Heroine",
		"Link[" + id + "].HeroineKey",
		"Link[" + id + "].Chara",
		"Link[" + id + "].TalkTable",
			};

			for (int i = 0; i < keys.Length; i++)
			{
				try
				{
					string v = Engine.Param.GetParameterString(keys[i]);
					if (!string.IsNullOrEmpty(v))
					{
						return v;
					}
				}
				catch
				{
				}
			}

			return "A";
		}
	}
}
