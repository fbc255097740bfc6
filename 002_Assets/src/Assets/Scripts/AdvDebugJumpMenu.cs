/*
 * Debug jump menu for the scenario engine. It collects every scenario file name and in-file label
 * from the engine's data table, hides internal ones, sorts them naturally and groups them into
 * prefix tabs for an IMGUI window. A click only records the label, and Update performs the jump on
 * a later frame. The jump runs a chain of setup scenarios one at a time through Slg.JumpScenario,
 * each calling back OnScenarioReturn with a tag, then plays the target and finally the DebugEnd
 * scenario. Heroine talk labels go to ClubTalkDebug.PlayTalk instead when it is present, and
 * fields such as pendingSetupChain, pendingSetupTarget and endTargetLabel carry state between
 * these callbacks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using Utage;
using UserScripts;

/// <summary>
/// デバッグ用ジャンプメニュー。
/// シナリオデータからジャンプ先ラベルの一覧を作り、選んだラベルへ
/// セットアップ用シナリオを経由してジャンプし、終了後に DebugEnd を実行します。
/// </summary>
public class AdvDebugJumpMenu : MonoBehaviour, IScenarioReturnReceiver
{
	// ------------------------------------------------------------------
	// 本隊の参照
	// ------------------------------------------------------------------
	[Tooltip("未指定ならシーン内の AdvEngine を自動検索します")]
	[SerializeField]
	private AdvEngine engine;

	[Tooltip("未指定ならシーン内の Club を自動検索します")]
	[SerializeField]
	private UserScripts.Club club;

	[Tooltip("未指定ならシーン内の Param を自動検索します")]
	[SerializeField]
	private UserScripts.Param param;

	[Tooltip("未指定ならシーン内の Slg を自動検索します")]
	[SerializeField]
	private UserScripts.Slg slg;

	[Tooltip("未指定ならシーン内の ClubTalkDebug を自動検索します")]
	[SerializeField]
	private UserScripts.ClubTalkDebug clubTalkDebug;

	private bool show = true;
	private string filter = "";
	private Vector2 scroll;
	/// <summary>
	/// Visible jump targets built by BuildLabelList: each unique, filtered by IsHiddenLabel and
	/// sorted with NaturalCompare.
	/// </summary>
	private readonly List<string> labels = new List<string>();
	private Rect windowRect = new Rect(10, 46, 340, 520);
	/// <summary>
	/// True only after a build that found at least one label; while false the window shows the
	/// loading text and no label buttons.
	/// </summary>
	private bool built;
	/// <summary>
	/// Setup scenario labels still to run before the target; one is dequeued each time
	/// OnScenarioReturn arrives with SetupReturnTag.
	/// </summary>
	private readonly Queue<string> pendingSetupChain = new Queue<string>();

	// ゲーム内テキスト用（StandaloneInputModule は使わないので独自GUI）
	private Font cjkFont;
	private GUIStyle buttonStyle;
	private GUIStyle labelStyle;
	private GUIStyle textFieldStyle;
	private GUIStyle boxStyle;
	private bool stylesReady;
	private GUIStyle windowStyle;
	/// <summary>
	/// Distinct LeadingAlphaPrefix values of the labels, ordered by TalkTabRank and then
	/// case-insensitively; each gets one tab button.
	/// </summary>
	private readonly List<string> prefixes = new List<string>();
	/// <summary>
	/// Return tags passed to Slg.JumpScenario so OnScenarioReturn can tell a finished setup step
	/// from a finished target.
	/// </summary>
	private const string SetupReturnTag = "AdvDebugSetupReturn";
	private const string EndReturnTag = "AdvDebugEndReturn";
	private const string DebugEndLabel = "DebugEnd";
	/// <summary>
	/// Label clicked in the window; it is set while drawing GUI and consumed by Update, so the jump
	/// runs outside the GUI event.
	/// </summary>
	private string pendingJumpLabel;
	private string pendingSetupTarget;
	/// <summary>
	/// Target currently being played with DebugEnd to follow, or null when no debug run is waiting
	/// to finish.
	/// </summary>
	private string endTargetLabel;
	/// <summary>
	/// Set once Update sees the engine page on endTargetLabel; until then OnAnyScenarioEnd ignores
	/// end events, such as those of setup scenarios.
	/// </summary>
	private bool endTargetStarted;
	/// <summary>
	/// Guards EnsureEndHook so OnAnyScenarioEnd is added to OnEndScenario only once.
	/// </summary>
	private bool debugEndHooked;
	/// <summary>
	/// Selected prefix tab, or null to list labels of every prefix.
	/// </summary>
	private string activeTab;

	/// <summary>
	/// Exact labels that GetSetupLabelFor maps to the DebugClub setup scenario.
	/// </summary>
	private static readonly HashSet<string> DebugClubExact = new HashSet<string>(StringComparer.Ordinal)
	{
		"f1", "f2", "f3",
	};


	/// <summary>
	/// Exact labels mapped to DebugClubTalk; checked after all prefix rules, so it only decides
	/// labels no prefix rule caught.
	/// </summary>
	private static readonly HashSet<string> DebugClubTalkExact = new HashSet<string>(StringComparer.Ordinal)
	{
		"e5", "e6", "e7", "e8",
		"e13", "e14", "e15", "e16",
		"e21", "e22", "e23", "e24",
		"e33", "e34", "e35",
		"e37", "e39", "e41",
		"e89", "e91", "e93", "e94", "e95", "e97",
		"f4", "f5", "f6",
		"f18", "f19", "f20",
		"f21", "f22", "f23", "f24", "f25", "f26",
		"f49", "f50", "f51",
	};

	/// <summary>
	/// Exact labels mapped to DebugMain, which is also the fallback for any label no rule matches.
	/// </summary>
	private static readonly HashSet<string> DebugMainExact = new HashSet<string>(StringComparer.Ordinal)
	{
		"e2", "e3", "e4",
		"e10", "e11", "e12",
		"e18", "e19", "e20",
		"e25", "e26", "e27", "e28", "e29", "e30", "e31", "e32",
		"e36", "e38", "e40", "e42", "e43", "e44",
		"e47",
		"e51", "e52", "e53", "e54", "e55", "e56", "e57", "e58", "e59",
		"e60", "e61", "e62", "e63", "e64", "e65", "e66", "e67", "e68",
		"e69", "e70", "e71", "e72", "e73", "e74", "e75", "e76", "e77",
		"e78", "e79", "e80", "e81", "e82", "e83", "e84", "e85", "e86",
		"e87", "e88",
		"e90", "e92", "e96", "e98",
		"e99", "e100", "e101", "e102", "e103", "e104", "e105", "e106",
		"e107", "e108", "e109", "e110", "e111", "e112", "e113", "e114", "e115",
		"f27", "f28", "f29", "f30", "f31", "f32", "f33", "f34", "f35", "f36",
		"f37", "f38", "f39", "f40", "f41", "f42", "f43", "f44", "f45", "f46",
		"f47", "f48",
	};

	// ------------------------------------------------------------------
	// ジャンプ先ラベルの除外ルール
	// ------------------------------------------------------------------
	//
	// ScenarioLabels に登録されているラベル名のうち、直接ジャンプ
	// 用に意味をなさないものを除外する。
	//
	// 除外ルール:
	//   - 空文字
	//   - '*' を含む
	//   - 'GameReturn' / 'GameAReturn' / 'Tutorial' / 'Shop' / 'ClubBye' / 'ClubDrink' /
	//     'ClubEntrySelect' / 'ClubEntryPrologue' / 'Sample' / 'ClubGame' / 'ClubHeroineYoi' /
	//     'ClubSheet' / 'Debug' / 'SlgJob' / 'f27Return' で始まる
	//   - "M" / "MH"
	//   - 下記の完全一致リストに含まれる
	private static readonly HashSet<string> HiddenExact = new HashSet<string>(StringComparer.Ordinal)
	{
		"Club",
		"ClubAfter",
		"ClubByeDeisui",
		"ClubDeisui",
		"ClubEntry",
		"ClubEntrySelect",
		"ClubExtend",
		"ClubExtendDrink",
		"ClubFood",
		"ClubGameSelect",
		"ClubMain",
		"ClubPresent",
		"ClubSelect",
		"ClubSkinship",
		"ClubSkinshipResult",
		"ClubTalk",
		"ClubVip",
		"ClubYoi",
		"DebugClub",
		"DebugClubTalk",
		"DebugMain",
		"DebugClubMain",
		"DebugVip",
		"DebugEnd",
		"HideShopBuySell",
		"Start",
		"SlgShop",
		"SlgMap",
		"SlgMain",
		"Prologue",
		"ipf-lie-M",
		"ipf-lie-N",
		"ipf-lie-Y",
		"ipf-truth-M",
		"ipf-truth-N",
		"ipf-truth-Y"
	};

	// ------------------------------------------------------------------

	private void Reset()
	{
		// Fills the four scene references when the component is reset in the editor; clubTalkDebug
		// is looked up later, in JumpFromMenu.
		engine = FindEngine();
		club = FindClub();
		param = FindParam();
		slg = FindSlg();
	}

	private void Awake()
	{
		// Serialized references win; only missing ones are searched for in the scene, taking the
		// first object of the type found.
		if (engine == null)
		{
			engine = FindEngine();
		}
		if (club == null)
		{
			club = FindClub();
		}
		if (param == null)
		{
			param = FindParam();
		}
		if (slg == null)
		{
			slg = FindSlg();
		}
		// Sets a static switch on AdvJumpManager, so it applies process-wide and not only to jumps
		// from this menu; this class never sets it back.
		AdvJumpManager.SuppressTerminateSubroutineError = true;
	}

	private static AdvEngine FindEngine()
	{
		return FindFirstObjectByType<AdvEngine>();
	}

	private static UserScripts.Club FindClub()
	{
		return FindFirstObjectByType<UserScripts.Club>();
	}

	private static UserScripts.Param FindParam()
	{
		return FindFirstObjectByType<UserScripts.Param>();
	}

	private static UserScripts.Slg FindSlg()
	{
		return FindFirstObjectByType<UserScripts.Slg>();
	}

	/// <summary>
	/// AdvDataManager.ScenarioDataTbl から全シナリオを引いてラベル一覧を作る。
	/// シナリオファイル名 ＋ 各ファイル内のラベルを全部拾う。
	/// </summary>
	private void BuildLabelList()
	{
		// Returns without touching labels or built when the engine, data manager or table is
		// missing or empty, so a rebuild clicked too early leaves the window in its loading state.
		if (engine == null)
		{
			return;
		}

		AdvDataManager dataManager = engine.DataManager;
		if (dataManager == null)
		{
			return;
		}

		Dictionary<string, AdvScenarioData> tbl = dataManager.ScenarioDataTbl;
		if (tbl == null || tbl.Count == 0)
		{
			return;
		}

		labels.Clear();
		// Shared by file names and in-file labels and case-sensitive, so a label equal to a file
		// name appears once while "E1" and "e1" both stay.
		HashSet<string> seen = new HashSet<string>();

		foreach (KeyValuePair<string, AdvScenarioData> kvp in tbl)
		{
			AdvScenarioData scenarioData = kvp.Value;
			if (scenarioData == null)
			{
				continue;
			}

			// (a) ファイル名（拡張子なしの File 名）
			string fileLabel = kvp.Key;
			// A file name is a jump target of its own because ScenarioExists also accepts table
			// keys.
			if (!string.IsNullOrEmpty(fileLabel) && !IsHiddenLabel(fileLabel))
			{
				if (seen.Add(fileLabel))
				{
					labels.Add(fileLabel);
				}
			}

			// (b) ファイル内の ScenarioLabels
			Dictionary<string, AdvScenarioLabelData> scenarioLabels = scenarioData.ScenarioLabels;
			if (scenarioLabels != null)
			{
				foreach (string lbl in scenarioLabels.Keys)
				{
					if (string.IsNullOrEmpty(lbl))
					{
						continue;
					}
					if (IsHiddenLabel(lbl))
					{
						continue;
					}
					if (seen.Add(lbl))
					{
						labels.Add(lbl);
					}
				}
			}
		}

		// 数字を含む ID は自然順に並べる（e1 < e2 … e10、M-2 < M-10）
		labels.Sort(NaturalCompare);

		// Tabs are rebuilt from scratch on each build; labels e1, e10, M-2 and N1A1-1 give
		// prefixes e, M- and N, which sort to N, M-, e because N ranks 0, M- ranks 1 and e gets
		// the default 100.
		prefixes.Clear();
		HashSet<string> prefixSet = new HashSet<string>(StringComparer.Ordinal);
		for (int i = 0; i < labels.Count; i++)
		{
			prefixSet.Add(LeadingAlphaPrefix(labels[i]));
		}
		prefixes.AddRange(prefixSet);
		prefixes.Sort((a, b) =>
		{
			int ra = TalkTabRank(a);
			int rb = TalkTabRank(b);
			if (ra != rb)
			{
				return ra.CompareTo(rb);
			}
			return StringComparer.OrdinalIgnoreCase.Compare(a, b);
		});
		built = labels.Count > 0;
	}

	private static bool IsHiddenLabel(string name)
	{
		// Every check here is case-sensitive: "DebugStart" is hidden by the Debug prefix while
		// "debugStart" stays, and "MH001" stays because only the exact names M and MH are hidden.
		if (string.IsNullOrEmpty(name))
		{
			return true;
		}
		if (name.IndexOf('*') >= 0)
		{
			return true;
		}

		// ----- プレフィックスによる除外 -----
		if (name.StartsWith("GameReturn", StringComparison.Ordinal)) return true;
		if (name.StartsWith("GameAReturn", StringComparison.Ordinal)) return true;
		if (name.StartsWith("Tutorial", StringComparison.Ordinal)) return true;
		if (name.StartsWith("Shop", StringComparison.Ordinal)) return true;
		if (name.StartsWith("ClubBye", StringComparison.Ordinal)) return true;
		if (name.StartsWith("ClubDrink", StringComparison.Ordinal)) return true;
		if (name.StartsWith("ClubEntrySelect", StringComparison.Ordinal)) return true;
		if (name.StartsWith("ClubEntryPrologue", StringComparison.Ordinal)) return true;
		if (name.StartsWith("Sample", StringComparison.Ordinal)) return true;
		if (name.StartsWith("ClubGame", StringComparison.Ordinal)) return true;
		if (name.StartsWith("ClubHeroineYoi", StringComparison.Ordinal)) return true;
		if (name.StartsWith("ClubSheet", StringComparison.Ordinal)) return true;
		if (name.StartsWith("Debug", StringComparison.Ordinal)) return true;
		if (name.StartsWith("SlgJob", StringComparison.Ordinal)) return true;
		if (name.StartsWith("f27Return", StringComparison.Ordinal)) return true;
		if (name == "M" || name == "MH")
		{
			return true;
		}

		// ----- 完全一致による除外 -----
		if (HiddenExact.Contains(name))
		{
			return true;
		}

		return false;
	}

	private void EnsureStyles()
	{
		// Styles are built once; the method reads GUI.skin, which Unity only allows during OnGUI,
		// so it must be called from GUI code.
		if (stylesReady)
		{
			return;
		}

		// If font creation throws, cjkFont stays null and the styles keep the skin's default font;
		// stylesReady is still set, so no retry happens.
		if (cjkFont == null)
		{
			try
			{
				cjkFont = Font.CreateDynamicFontFromOSFont(new string[] {
					"Yu Gothic UI", "Yu Gothic", "Meiryo",
					"MS Gothic", "Hiragino Sans",
					"Hiragino Kaku Gothic ProN",
					"Noto Sans CJK JP", "Arial"
				}, 14);
			}
			catch
			{
				cjkFont = null;
			}
		}

		buttonStyle = new GUIStyle(GUI.skin.button)
		{
			alignment = TextAnchor.MiddleLeft,
			fontSize = 13
		};
		labelStyle = new GUIStyle(GUI.skin.label)
		{
			fontSize = 13
		};
		textFieldStyle = new GUIStyle(GUI.skin.textField)
		{
			fontSize = 13
		};
		boxStyle = new GUIStyle(GUI.skin.box);
		windowStyle = new GUIStyle(GUI.skin.window)
		{
			fontSize = 13
		};

		if (cjkFont != null)
		{
			buttonStyle.font = cjkFont;
			labelStyle.font = cjkFont;
			textFieldStyle.font = cjkFont;
			windowStyle.font = cjkFont;
		}

		stylesReady = true;
	}

	private void OnGUI()
	{
	}

	/// <summary>
	/// Draws the window body: a count, a text filter, a rebuild button, prefix tabs and a scrolling
	/// list of label buttons.
	/// </summary>
	private void DrawWindow(int id)
	{
		GUILayout.Space(2);
		GUILayout.Label(built ? "ジャンプ先ラベル: " + labels.Count + " 件" : "シナリオを読み込み中...", labelStyle);
		GUILayout.BeginHorizontal();
		GUILayout.Label("絞り込み", labelStyle, GUILayout.Width(56));
		filter = GUILayout.TextField(filter ?? "", textFieldStyle);
		if (GUILayout.Button("x", GUILayout.Width(26)))
		{
			filter = "";
		}
		GUILayout.EndHorizontal();

		if (GUILayout.Button("一覧を再取得", buttonStyle, GUILayout.Height(24)))
		{
			// Clearing built first keeps the loading text showing if the rebuild returns early.
			built = false;
			BuildLabelList();
		}

		GUILayout.Space(6);
		GUILayout.Label("ID プレフィックスで絞り込み", labelStyle);
		DrawPrefixTabs();

		GUILayout.Space(4);
		scroll = GUILayout.BeginScrollView(scroll, GUILayout.ExpandHeight(true));
		if (built)
		{
			// A label is listed only when its LeadingAlphaPrefix equals the active tab and it
			// contains the trimmed filter, ignoring case; filter " e1 " on tab e shows e1, e10 and
			// e11 but not f1.
			string f = (filter ?? "").Trim();
			for (int i = 0; i < labels.Count; i++)
			{
				string lbl = labels[i];
				if (activeTab != null && LeadingAlphaPrefix(lbl) != activeTab)
				{
					continue;
				}
				if (f.Length > 0 && lbl.IndexOf(f, StringComparison.OrdinalIgnoreCase) < 0)
				{
					continue;
				}
				if (GUILayout.Button(lbl, buttonStyle))
				{
					// Only the label is recorded here; Update makes the jump on the next frame.
					pendingJumpLabel = lbl;
					show = false;
				}
			}
		}
		GUILayout.EndScrollView();

		// Only the top 22-pixel strip drags the window, so clicks lower down reach the controls.
		GUI.DragWindow(new Rect(0, 0, windowRect.width, 22));
	}

	private void Update()
	{
		// Marks the pending target as started once the engine page shows it, which arms
		// OnAnyScenarioEnd.
		if (endTargetLabel != null && !endTargetStarted && engine != null && engine.Page != null && engine.Page.ScenarioLabel == endTargetLabel)
		{
			endTargetStarted = true;
		}

		if (pendingJumpLabel == null)
		{
			return;
		}

		string label = pendingJumpLabel;
		// Clearing before the call means a jump that throws is not retried every frame.
		pendingJumpLabel = null;
		JumpFromMenu(label);
	}

	/// <summary>
	/// Chooses how to reach the label: heroine talk labels go straight to ClubTalkDebug.PlayTalk
	/// when it exists, otherwise they run DebugStart and their setup label, and every other label
	/// runs the chain from GetSetupChainFor. Any open ClubTalkDebug choices are hidden first.
	/// </summary>
	private void JumpFromMenu(string label)
	{
		if (engine == null || string.IsNullOrEmpty(label))
		{
			return;
		}
		if (slg == null)
		{
			slg = FindSlg();
		}
		if (clubTalkDebug == null)
		{
			clubTalkDebug = FindFirstObjectByType<ClubTalkDebug>();
		}
		if (clubTalkDebug != null)
		{
			clubTalkDebug.HideChoices();
		}
		// 一部のラベルはジャンプ前にヒロイン（club_select_heroine）を固定する。
		{
			// For example e13 sets club_select_heroine to B before any setup scenario runs; a
			// failure is only logged and the jump goes on.
			string forcedHeroine = GetForcedHeroineFor(label);
			if (forcedHeroine != null)
			{
				try
				{
					engine.Param.SetParameterString("club_select_heroine", forcedHeroine);
				}
				catch (Exception ex)
				{
					Debug.LogWarning("[AdvDebugJumpMenu] club_select_heroine の設定に失敗: " + ex.Message);
				}
			}
		}

		// セットアップ用ラベル
		string setupLabel = GetSetupLabelFor(label);
		// Example: N3A2-1 matches the talk pattern, its first letter N gives heroine code A, and
		// GetSetupLabelFor gives DebugClubTalk.
		if (IsHeroineTalkLabel(label))
		{
			string heroineCode = GetHeroineCodeFromLabel(label);
			if (clubTalkDebug == null)
			{
				clubTalkDebug = FindFirstObjectByType<ClubTalkDebug>();
			}
			if (clubTalkDebug != null && heroineCode != null)
			{
				clubTalkDebug.PlayTalk(heroineCode, label);
				return;
			}
			if (heroineCode != null)
			{
				try
				{
					// Without ClubTalkDebug the heroine code is written to the parameter before
					// the fallback chain starts.
					engine.Param.SetParameterString("club_select_heroine", heroineCode);
				}
				catch (Exception ex)
				{
					Debug.LogWarning("[AdvDebugJumpMenu] club_select_heroine の設定に失敗: " + ex.Message);
				}
			}
			// ClubTalkDebug が無い場合のフォールバック
			List<string> heroineChain = new List<string> { "DebugStart", setupLabel };
			StartSetupChainThenJump(heroineChain, label);
			return;
		}

		StartSetupChainThenJump(GetSetupChainFor(label), label);
	}

	private void StartSetupThenJump(string setupLabel, string targetLabel)
	{
		List<string> chain = new List<string>();
		chain.Add(setupLabel);
		StartSetupChainThenJump(chain, targetLabel);
	}

	/// <summary>
	/// Turns off skip and auto page, stores the target and queues each non-empty setup label, but
	/// only when slg is set and ScenarioExists finds it; labels that do not exist are logged and
	/// dropped. An empty queue goes straight to the target.
	/// </summary>
	private void StartSetupChainThenJump(List<string> setupLabels, string targetLabel)
	{
		if (engine.Config != null)
		{
			engine.Config.IsSkip = false;
			engine.Config.IsAutoBrPage = false;
		}

		pendingSetupTarget = targetLabel;
		// Clearing drops any chain left from an earlier click, so a new jump replaces it rather
		// than extending it.
		pendingSetupChain.Clear();

		if (setupLabels != null)
		{
			foreach (string setupLabel in setupLabels)
			{
				if (string.IsNullOrEmpty(setupLabel))
				{
					continue;
				}
				if (slg != null && ScenarioExists(setupLabel))
				{
					pendingSetupChain.Enqueue(setupLabel);
				}
				else if (!ScenarioExists(setupLabel))
				{
					UnityEngine.Debug.LogWarning("[AdvDebugJumpMenu] セットアップラベル '" + setupLabel + "' が見つからないためスキップします。");
				}
			}
		}

		RunNextSetupOrJump();
	}

	/// <summary>
	/// Advances one step. A queued setup label is started with this object as receiver, and
	/// OnScenarioReturn calls back here when it ends. With the queue empty the stored target is
	/// taken, cleared so it is used once, and played by JumpTargetThenEnd. For e2 the chain
	/// DebugStart, DebugMain takes three calls: DebugStart, DebugMain, then e2.
	/// </summary>
	private void RunNextSetupOrJump()
	{
		// セットアップ系ラベルは Slg.JumpScenario 経由で順に実行する。
		if (slg != null && pendingSetupChain.Count > 0)
		{
			string nextLabel = pendingSetupChain.Dequeue();
			slg.JumpScenario(nextLabel, this, SetupReturnTag);
			return;
		}

		string target = pendingSetupTarget;
		pendingSetupTarget = null;
		if (string.IsNullOrEmpty(target))
		{
			return;
		}

		JumpTargetThenEnd(target);
	}

	/// <summary>
	/// Receiver callback from Slg.JumpScenario; the tag picks the next setup step or the end step,
	/// and any other tag is ignored.
	/// </summary>
	public void OnScenarioReturn(string returnTag)
	{
		if (returnTag == SetupReturnTag)
		{
			RunNextSetupOrJump();
			return;
		}

		if (returnTag == EndReturnTag)
		{
			RunDebugEnd();
			return;
		}
	}

	/// <summary>
	/// ヒロイン会話ラベル（先頭が N/M/Y の英字）からヒロインコード A/B/C を返す。
	/// </summary>
	private static string GetHeroineCodeFromLabel(string label)
	{
		if (string.IsNullOrEmpty(label))
		{
			return null;
		}

		// The first letter decides, ignoring case: "m2b1-1" gives B, and any other first letter
		// gives null.
		switch (char.ToUpperInvariant(label[0]))
		{
			case 'N':
				return "A";
			case 'M':
				return "B";
			case 'Y':
				return "C";
			default:
				return null;
		}
	}

	/// <summary>
	/// True when label is a file name key in the table or a label the data manager finds inside
	/// some file; false when the engine, data manager or table is missing.
	/// </summary>
	private bool ScenarioExists(string label)
	{
		if (engine == null || engine.DataManager == null || string.IsNullOrEmpty(label))
		{
			return false;
		}

		Dictionary<string, AdvScenarioData> tbl = engine.DataManager.ScenarioDataTbl;
		return tbl != null && (tbl.ContainsKey(label) || engine.DataManager.FindScenarioLabelData(label) != null);
	}

	// ------------------------------------------------------------------
	// ジャンプ
	// ------------------------------------------------------------------
	private void Jump(string label)
	{
		// Fallback used by JumpTargetThenEnd when there is no slg: starts the scenario directly at
		// index 0 and logs any exception instead of passing it on.
		if (engine == null || string.IsNullOrEmpty(label))
		{
			return;
		}

		if (engine.Config != null)
		{
			// スキップとオートを解除する
			engine.Config.IsSkip = false;
			engine.Config.IsAutoBrPage = false;
		}

		try
		{
			engine.StartScenario(label, 0);
		}
		catch (Exception e)
		{
			Debug.LogError("[AdvDebugJumpMenu] ジャンプに失敗: " + label + "\n" + e);
		}
	}

	// ------------------------------------------------------------------
	// 補助
	// ------------------------------------------------------------------

	private void DrawPrefixTabs()
	{
		if (GUILayout.Button(activeTab == null ? "● すべて" : "すべて", buttonStyle, GUILayout.Height(24)))
		{
			activeTab = null;
		}

		// Prefix buttons go four per row: a row opens at indexes 0, 4, 8 and closes at 3, 7 or at
		// the last prefix, so six prefixes give rows of four and two, and each Begin has its End.
		for (int i = 0; i < prefixes.Count; i++)
		{
			if (i % 4 == 0)
			{
				GUILayout.BeginHorizontal();
			}

			string prefix = prefixes[i];
			bool sel = activeTab == prefix;
			string text = (sel ? "● " : "") + TabDisplayName(prefix);
			if (GUILayout.Button(text, buttonStyle, GUILayout.Height(24)))
			{
				// Clicking the tab that is already selected turns it off and lists every label
				// again.
				activeTab = sel ? null : prefix;
			}

			if (i % 4 == 3 || i == prefixes.Count - 1)
			{
				GUILayout.EndHorizontal();
			}
		}
	}

	private static bool IsHeroineTalkLabel(string label)
	{
		if (string.IsNullOrEmpty(label))
		{
			return false;
		}
		// Needs N, M or Y, digits, A or B, digits, a dash and digits, in either case: "N12A3-4"
		// matches, while "M-1" and "N12C3-4" do not.
		return Regex.IsMatch(label, "^[NMYnmy][0-9]+[ABab][0-9]+-[0-9]+$");
	}

	/// <summary>
	/// Returns the first rule that fits, in order: club prefixes and DebugClubExact, VIP prefixes,
	/// talk prefixes and DebugClubTalkExact, then DebugMain. "SHxx" gives DebugVip before any talk
	/// rule is checked, and "MH1" gives DebugClubTalk here because it starts with M, although
	/// GetSetupChainFor sends MH labels to DebugMain first. Checks are case-sensitive, so "sf1" is
	/// VIP and "SFR1" is talk.
	/// </summary>
	private static string GetSetupLabelFor(string label)
	{
		if (string.IsNullOrEmpty(label))
		{
			return "DebugMain";
		}

		if (label.StartsWith("bye", StringComparison.Ordinal))
		{
			return "DebugClub";
		}
		if (label.StartsWith("w", StringComparison.Ordinal))
		{
			return "DebugClub";
		}
		if (label.StartsWith("Sample", StringComparison.Ordinal))
		{
			return "DebugClub";
		}
		if (DebugClubExact.Contains(label))
		{
			return "DebugClub";
		}

		// VIP
		if (label.StartsWith("SH", StringComparison.Ordinal))
		{
			return "DebugVip";
		}
		if (label.StartsWith("sf", StringComparison.Ordinal))
		{
			return "DebugVip";
		}

		// クラブトーク
		if (label.StartsWith("N", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("M", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("Y", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("DT", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("hello", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("ig", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("SRF", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("SFR", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("PT", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("RT", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("ipf", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("love", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (label.StartsWith("mgf", StringComparison.Ordinal))
		{
			return "DebugClubTalk";
		}
		if (DebugClubTalkExact.Contains(label))
		{
			return "DebugClubTalk";
		}

		if (DebugMainExact.Contains(label))
		{
			return "DebugMain";
		}

		return "DebugMain";
	}

	/// <summary>
	/// 指定ラベルへジャンプする前に固定するヒロイン（club_select_heroine）を返す。
	/// 該当しなければ null。
	/// </summary>
	private static string GetForcedHeroineFor(string label)
	{
		// Any label not listed returns null, and JumpFromMenu then leaves club_select_heroine
		// unchanged.
		switch (label)
		{
			case "e13":
			case "e14":
			case "e39":
				return "B"; // みく
			case "e21":
			case "e22":
			case "e41":
				return "C"; // ゆい
			default:
				return null;
		}
	}

	private static List<string> GetSetupChainFor(string label)
	{
		// Every chain starts with DebugStart and has exactly one second step: "M001" gives
		// DebugStart, DebugMain, and "w3" gives DebugStart, DebugClub.
		List<string> chain = new List<string>();
		chain.Add("DebugStart");

		if (IsMainScenarioLabel(label))
		{
			chain.Add("DebugMain");
		}
		else
		{
			chain.Add(GetSetupLabelFor(label));
		}

		return chain;
	}

	/// <summary>
	/// True for labels starting with MH and for labels whose LeadingAlphaPrefix is exactly M,
	/// meaning M followed by a non-letter with no dash anywhere: "M001" is main, while "M-1" and
	/// "Mx1" are not.
	/// </summary>
	private static bool IsMainScenarioLabel(string label)
	{
		if (string.IsNullOrEmpty(label))
		{
			return false;
		}
		if (label.StartsWith("MH", StringComparison.Ordinal))
		{
			return true;
		}
		return LeadingAlphaPrefix(label) == "M";
	}

	/// <summary>
	/// Plays the target with DebugEnd to follow. Characters left by setup are cleared, and the end
	/// hook and endTargetLabel are in place before the jump, so both the OnEndScenario path and the
	/// EndReturnTag callback can see the target; whichever comes first runs RunDebugEnd, and the
	/// other then finds nothing to do.
	/// </summary>
	private void JumpTargetThenEnd(string target)
	{
		if (engine.Config != null)
		{
			engine.Config.IsSkip = false;
			engine.Config.IsAutoBrPage = false;
		}

		ClearSetupCharacters();
		EnsureEndHook();
		endTargetLabel = target;
		endTargetStarted = false;

		// 終了処理は Slg.JumpScenario 経由で戻す（AdvJumpManager サブルーチン衝突回避）。
		if (slg != null)
		{
			slg.JumpScenario(target, this, EndReturnTag);
			return;
		}
		Jump(target);
	}

	/// <summary>
	/// Calls FadeOutAll and then a parameterless SkipFade on the character group by reflection,
	/// including non-public methods; a method that is not found is skipped.
	/// </summary>
	private void ClearSetupCharacters()
	{
		if (engine == null || engine.GraphicManager == null)
		{
			return;
		}

		AdvGraphicGroup characters = engine.GraphicManager.CharacterManager;
		if (characters == null)
		{
			return;
		}

		System.Type t = characters.GetType();
		try
		{
			MethodInfo fadeOutAll = t.GetMethod("FadeOutAll", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (fadeOutAll != null)
			{
				ParameterInfo[] ps = fadeOutAll.GetParameters();
				// The first argument is 0f and each later parameter gets its type's default,
				// zero-like for value types and null otherwise; a type mismatch throws and lands
				// in the catch below, which only logs.
				object[] args = new object[ps.Length];
				if (ps.Length > 0)
				{
					args[0] = 0f;
				}
				for (int i = 1; i < ps.Length; i++)
				{
					args[i] = ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
				}
				fadeOutAll.Invoke(characters, args);
			}

			MethodInfo skipFade = t.GetMethod("SkipFade", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
			if (skipFade != null)
			{
				skipFade.Invoke(characters, null);
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("[AdvDebugJumpMenu] 立ち絵クリアに失敗: " + e.Message);
		}
	}

	/// <summary>
	/// 先頭の英字部分のプレフィックスを抜き出す。
	/// "e1" → "e" / "M-2" → "M-" / "MH001" → "MH" / "ClubE001" → "ClubE"
	/// </summary>
	private static string LeadingAlphaPrefix(string label)
	{
		if (string.IsNullOrEmpty(label))
		{
			return "";
		}
		int i = 0;
		while (i < label.Length && IsAsciiLetter(label[i]))
		{
			i++;
		}
		// Only ASCII letters count; when the label starts with anything else, the first character
		// alone is the prefix, so "1abc" gives "1".
		string p = i > 0 ? label.Substring(0, i) : label.Substring(0, 1);

		// M系プロット記号（M001）とトーク記号（M-1）を分離する。
		// M プロット記号 = ダッシュなし、M トーク記号 = ダッシュあり
		if (p == "M")
		{
			// The dash may be anywhere in the label, not just after the M, so "M001-2" also gives
			// "M-".
			return label.IndexOf('-') < 0 ? "M" : "M-";
		}
		return p;
	}

	private static bool IsAsciiLetter(char c)
	{
		return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
	}

	/// <summary>
	/// ラベルを自然順で比較する。
	/// 数字部分を整数として比較するので "e1" &lt; "e2" &lt; "e10"、"M-2" &lt; "M-10" と並ぶ。
	/// </summary>
	private static int NaturalCompare(string a, string b)
	{
		// Null sorts before any string, and two nulls are equal.
		if (a == null)
		{
			return b == null ? 0 : -1;
		}
		if (b == null)
		{
			return 1;
		}

		int i = 0, j = 0;
		while (i < a.Length && j < b.Length)
		{
			char ca = a[i];
			char cb = b[j];
			bool da = ca >= '0' && ca <= '9';
			bool db = cb >= '0' && cb <= '9';

			if (da && db)
			{
				// 連続した数字をまとめて取得し、整数として比較する
				int sa = i;
				while (i < a.Length && a[i] >= '0' && a[i] <= '9')
				{
					i++;
				}
				int sb = j;
				while (j < b.Length && b[j] >= '0' && b[j] <= '9')
				{
					j++;
				}

				// Leading zeros are dropped, then a longer digit run is the larger number and
				// equal lengths compare digit by digit, so no parse can overflow: "e2" against
				// "e10" compares "2" with "10" and is negative, and "e07" equals "e7".
				string numA = a.Substring(sa, i - sa).TrimStart('0');
				string numB = b.Substring(sb, j - sb).TrimStart('0');

				if (numA.Length != numB.Length)
				{
					return numA.Length - numB.Length;
				}
				int cmp = string.CompareOrdinal(numA, numB);
				if (cmp != 0)
				{
					return cmp;
				}
				continue;
			}

			// 数字 vs 文字の場合は文字列比較
			char la = char.ToLowerInvariant(ca);
			char lb = char.ToLowerInvariant(cb);
			if (la != lb)
			{
				return la - lb;
			}
			i++;
			j++;
		}

		// When one string runs out, the one with more characters left is larger, so "e1" sorts
		// before "e1a"; equal remainders give 0.
		return (a.Length - i) - (b.Length - j);
	}

	/// <summary>
	/// シナリオ終了を受けて終了シナリオを続けるハンドラを登録する。
	/// ジャンプ先シナリオ → 終了シナリオの順に再生するため、シナリオ終了ごとに
	/// 呼ばれる OnEndScenario を購読する。
	/// </summary>
	private void EnsureEndHook()
	{
		if (debugEndHooked || engine == null)
		{
			return;
		}
		AdvScenarioPlayer sp = engine.ScenarioPlayer;
		// Without a scenario player no flag is set, so a later call tries again.
		if (sp == null)
		{
			return;
		}
		sp.OnEndScenario.AddListener(OnAnyScenarioEnd);
		debugEndHooked = true;
	}

	/// <summary>
	/// Fires for every scenario that ends while hooked; it acts only when a target is pending and
	/// Update has seen it on the page.
	/// </summary>
	private void OnAnyScenarioEnd(AdvScenarioPlayer sp)
	{
		if (endTargetLabel == null || !endTargetStarted)
		{
			return;
		}

		RunDebugEnd();
	}

	/// <summary>
	/// Clears the end-target state first, so a second trigger returns at the top. It then resets
	/// skip and auto, clears the router's pending entries and starts DebugEnd with no receiver, so
	/// nothing calls back afterwards. If DebugEnd does not exist, only a warning is written.
	/// </summary>
	private void RunDebugEnd()
	{
		if (endTargetLabel == null)
		{
			return;
		}

		endTargetLabel = null;
		endTargetStarted = false;

		if (engine.Config != null)
		{
			engine.Config.IsSkip = false;
			engine.Config.IsAutoBrPage = false;
		}

		ScenarioReturnRouter router = ScenarioReturnRouter.Instance;
		if (router != null)
		{
			router.ClearPending();
		}

		if (slg != null && ScenarioExists(DebugEndLabel))
		{
			slg.JumpScenario(DebugEndLabel, null, "");
			return;
		}

		if (!ScenarioExists(DebugEndLabel))
		{
			Debug.LogWarning("[AdvDebugJumpMenu] " + DebugEndLabel + " が見つからないため終了処理をスキップします。");
		}
	}

	private static string TabDisplayName(string prefix)
	{
		// The three talk prefixes get readable tab names; any other prefix is shown as it stands.
		switch (prefix)
		{
			case "M-":
				return "トーク（みく）";
			case "N":
				return "トーク（のの）";
			case "Y":
				return "トーク（ゆい）";
			default:
				return prefix;
		}
	}

	private static int TalkTabRank(string prefix)
	{
		// Tab sort key: talk tabs N, M- and Y first, then M and MH, every other prefix at 100 and
		// Sample last at 200; equal ranks fall back to case-insensitive order.
		switch (prefix)
		{
			case "N":
				return 0;
			case "M-":
				return 1;
			case "Y":
				return 2;
			case "M":
				return 3;
			case "MH":
				return 4;
			case "Sample":
				return 200;
			default:
				return 100;
		}
	}
}
