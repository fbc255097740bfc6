/*
 * Keeps the Auto and Skip toggles and Engine.Config in step both ways. Config changes reach the
 * toggles by polling in Update, which writes only when the values differ from the last ones seen,
 * or when forced, and uses SetIsOnWithoutNotify inside isSyncing so the write does not feed back.
 * Toggle changes reach the config through listeners added in OnEnable and removed in OnDisable.
 * Each frame, skip is switched off first when the current page does not allow it, so the toggles
 * show the corrected value in that same frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Utage;
using UtageExtensions;

namespace UserScripts
{
	/// <summary>
	/// メニュー画面の Auto / Skip トグル同期スクリプト
	///
	/// Engine.Config と Toggle の双方向同期を行う。
	/// </summary>
	public class MenuButtons : MonoBehaviour
	{
		[SerializeField] protected AdvEngine engine;

		//! Toggle（AutoButton / SkipButton）
		[HeaderAttribute("Toggle")]
		[SerializeField] private Toggle toggleAuto;
		[SerializeField] private Toggle toggleSkip;

		//! Config から Toggle へ反映中かどうか
		private bool isSyncing;
		/// <summary>
		/// Last config values written to or read from the toggles; Update compares against these to
		/// skip redundant writes.
		/// </summary>
		private bool lastAuto;
		private bool lastSkip;
		private bool initialized;

		public virtual AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref this.engine);

		void OnEnable()
		{
			if (toggleAuto != null)
			{
				toggleAuto.onValueChanged.AddListener(OnChangedAuto);
			}
			if (toggleSkip != null)
			{
				toggleSkip.onValueChanged.AddListener(OnChangedSkip);
			}
			//! 有効化時は Engine.Config から強制で同期する
			initialized = false;
			SyncFromConfig(true);
		}

		void OnDisable()
		{
			if (toggleAuto != null)
			{
				toggleAuto.onValueChanged.RemoveListener(OnChangedAuto);
			}
			if (toggleSkip != null)
			{
				toggleSkip.onValueChanged.RemoveListener(OnChangedSkip);
			}
		}

		void Update()
		{
			//! スキップできないページではスキップを OFF にする
			SyncSkipByPageState();
			// Runs after the skip correction so the toggle reflects a skip that was just turned
			// off.
			SyncFromConfig(false);
		}

		/// <summary>
		/// スキップできないページではスキップを解除する
		/// </summary>
		private void SyncSkipByPageState()
		{
			if (Engine == null || Engine.Config == null || Engine.Page == null)
			{
				return;
			}
			if (Engine.Config.IsSkip && !Engine.Page.EnableSkip())
			{
				Engine.Config.IsSkip = false;
			}
		}

		/// <summary>
		/// Engine.Config の状態を Toggle の表示へ反映する
		/// </summary>
		private void SyncFromConfig(bool force)
		{
			if (Engine == null || Engine.Config == null)
			{
				return;
			}

			bool auto = Engine.Config.IsAutoBrPage;
			bool skip = Engine.Config.IsSkip;
			// Nothing changed since the last sync, so the toggles are left alone.
			if (!force && initialized && auto == lastAuto && skip == lastSkip)
			{
				return;
			}

			// Also guards the listeners in case a toggle write raises its change event.
			isSyncing = true;
			if (toggleAuto != null)
			{
				toggleAuto.SetIsOnWithoutNotify(auto);
			}
			if (toggleSkip != null)
			{
				toggleSkip.SetIsOnWithoutNotify(skip);
			}
			isSyncing = false;

			lastAuto = auto;
			lastSkip = skip;
			initialized = true;
		}

		/// <summary>
		/// 自動ボタン（Toggle）の変更を Engine.Config へ反映
		/// </summary>
		private void OnChangedAuto(bool isOn)
		{
			if (isSyncing)
			{
				return;
			}
			if (Engine == null || Engine.Config == null)
			{
				return;
			}
			Engine.Config.IsAutoBrPage = isOn;
			// Recording the value stops the next Update from treating this change as new and
			// rewriting the toggle.
			lastAuto = isOn;
		}

		/// <summary>
		/// スキップボタン（Toggle）の変更を Engine.Config へ反映
		/// </summary>
		private void OnChangedSkip(bool isOn)
		{
			if (isSyncing)
			{
				return;
			}
			if (Engine == null || Engine.Config == null)
			{
				return;
			}
			// Setting skip can meet the page check in the next Update, which may turn skip off
			// again and then resync the toggle.
			Engine.Config.IsSkip = isOn;
			lastSkip = isOn;
			//! Toggle の表示を Engine.Config に合わせ直す
			SyncFromConfig(true);
		}
	}
}
