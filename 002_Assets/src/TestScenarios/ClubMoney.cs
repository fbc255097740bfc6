/*
 * Writes param.manage.Money to the money label with group separators and no decimals on enable or
 * Refresh, and does nothing while any reference is missing.
 */
using TMPro;
using UnityEngine;
using Utage;

namespace UserScripts
{
	public class ClubMoney : UguiView
	{
		[SerializeField]
		public Slg slg;

		[SerializeField]
		public Param param;

		[SerializeField]
		public TextMeshProUGUI money;

		private void OnEnable()
		{
			Refresh();
		}

		public void Refresh()
		{
			if (money == null || param == null || param.manage == null)
			{
				return;
			}

			money.text = param.manage.Money.ToString("N0");
		}
	}
}
