/*
 * Switches config tabs by leaving only the panel at the chosen index active. Each panel also gets
 * a CanvasGroup, added if missing, whose alpha, interactivity and raycast blocking follow the
 * panel's state. An out-of-range index logs an error and changes nothing.
 */
using CommonLib.Manager;
using UnityEngine;
using UnityEngine.Events;
using Utage;

namespace UtageCustom
{
	/// <summary>
	/// コンフィグ → システム設定部分
	/// AdvUguiManager.OnChangeSystemSettingをOnにすると出てくるルートのタブ
	/// </summary>
	[AddComponentMenu("Utage/TemplateUI/UtageUguiConfigTabPanelsCustom")]
	public class UtageUguiConfigTabPanelsCustom : UtageUguiConfigTabPanels
	{
		public override void OnChangedTabIndex(int index)
		{
			if (index < 0 || index >= tabPanels.Count)
			{
				Debug.LogError($"Tab index {index} is out of range");
				return;
			}

			for (int i = 0; i < tabPanels.Count; i++)
			{
				GameObject panel = tabPanels[i];
				if (panel == null) continue;

				CanvasGroup cg = panel.GetComponent<CanvasGroup>();
				if (cg == null)
					cg = panel.AddComponent<CanvasGroup>();

				// Null panels are skipped, so the other panels are still updated.
				bool isActive = (i == index);

				panel.SetActive(isActive);
				cg.alpha = isActive ? 1f : 0f;
				cg.interactable = isActive;
				cg.blocksRaycasts = isActive;
			}
		}
	}
}
