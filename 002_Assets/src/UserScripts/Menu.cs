/*
 * Handles the story screen's menu buttons by switching skip and auto mode on the engine config,
 * opening the backlog or the menu group, and hiding the message window. Hiding is refused while a
 * sub view of the menu group is open, or inside a short window started by
 * SuppressInputAfterUiClose, which sets both a frame limit and an unscaled time limit.
 */
using CommonLib;
using CommonLib.Manager;
using UtageExtensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utage;
using GirlsClub;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.MouthMovement;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Video;
using CommonLib.EventSystem;

namespace UserScripts {
	/// <summary>
	/// メニュー関連
	/// </summary>
	public class Menu : UguiView
	{
		[UnityEngine.SerializeField] protected AdvEngine engine;
		[UnityEngine.SerializeField] public AdvBacklogManager backlog;
		[UnityEngine.SerializeField] public MenuGroup menuGroup;

		public virtual AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing( ref this.engine );

		//本文送りを抑止する最終フレーム
		private int suppressInputUntilFrame = -1;
		//本文送りを抑止する時刻（実時間）
		private float suppressInputUntilTime = -1f;

		/// <summary>
		/// 設定画面・履歴画面を閉じた直後に本文送りを一時的に抑止
		/// </summary>
		public void SuppressInputAfterUiClose()
		{
			//同じ入力フレームで転送が走る可能性を潰したいので、2フレーム先まで抑止する
			suppressInputUntilFrame = Time.frameCount + 2;
			//実時間でも一定時間は転送させない
			suppressInputUntilTime = Time.unscaledTime + 0.15f;
		}

		/// <summary>
		/// 入力抑止中か
		/// </summary>
		private bool IsSuppressingInput()
		{
			// Either limit keeps suppression on: a call at frame 100 and time 10.0 s suppresses
			// through frame 102 and until 10.15 s, whichever ends later. The initial -1 values
			// mean nothing is suppressed before the first call.
			return Time.frameCount <= suppressInputUntilFrame
			       || Time.unscaledTime <= suppressInputUntilTime;
		}

		/// <summary>
		/// 他UI操作中で本文送りを禁止すべきか
		/// </summary>
		private bool IsMenuBlockingInput()
		{
			//menuGroupが設定されていない場合はブロックしない
			if (menuGroup == null)
			{
				return false;
			}

			//サブ画面が表示中は本文送り禁止
			if (menuGroup.IsSubViewOpen())
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// スキップボタンをタップした時
		/// </summary>
		public void OnTapSkip()
		{
			// Skip and auto never stay on together: any skip tap turns auto off, even when it
			// turns skip off.
			Engine.Config.IsSkip = !Engine.Config.IsSkip;
			Engine.Config.IsAutoBrPage = false;
		}

		/// <summary>
		/// 自動ボタンをタップした時
		/// </summary>
		public void OnTapAuto()
		{
			// Any auto tap turns skip off and flips auto.
			Engine.Config.IsSkip = false;
			Engine.Config.IsAutoBrPage = !Engine.Config.IsAutoBrPage;
		}

		/// <summary>
		/// ログボタンをタップしたとき
		/// </summary>
		public void OnTapBacklog()
		{
			// Opening the backlog works by switching the UI manager status.
			Engine.UiManager.Status = AdvUiManager.UiStatus.Backlog;
		}
		
		/// <summary>
		/// メニューボタンをタップしたとき
		/// </summary>
		public void OnTapMenu( InputDeviceHotkey inputDeviceHotkey = null)
		{
			menuGroup.Open( inputDeviceHotkey );
		}

		/// <summary>
		/// メッセージウィンドウ非表示ボタンをタップしたとき
		/// </summary>
		public void OnTapHideMessageWindow()
		{
			//直前にUIを閉じていたら何もしない
			if (IsSuppressingInput())
			{
				return;
			}
			//サブ画面表示中は何もしない
			if (IsMenuBlockingInput())
			{
				return;
			}

			// メッセージウィンドウを非表示にする
			Engine.UiManager.Status = AdvUiManager.UiStatus.HideMessageWindow;
		}
	}
}
