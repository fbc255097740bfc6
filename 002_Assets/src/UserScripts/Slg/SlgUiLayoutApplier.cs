/*
 * Chooses a layout key and passes it, with the listed position targets, to the assigned Slg, which
 * moves them; with no Slg set, nothing happens.
 */
using System.Collections.Generic;
using UnityEngine;
using UserScripts;
using Utage;

namespace UtageCustom
{
    /// <summary>
    /// View ごとの HUD レイアウトを適用する
    /// layoutKey 未指定時は所属する View の名前（"SlgMap" など）をキーにする
    /// </summary>
    public class SlgUiLayoutApplier : MonoBehaviour
    {
        [SerializeField]
        private Slg slg;

        [SerializeField]
        private string layoutKey = "";

        [SerializeField]
        private List<SlgUiPositionTarget> targets = new List<SlgUiPositionTarget>();

        public void ApplyLayout()
        {
            if (slg == null)
            {
                return;
            }

            slg.ApplyUiPositions(GetLayoutKey(), targets);
        }

        private string GetLayoutKey()
        {
            if (!string.IsNullOrEmpty(layoutKey))
            {
                return layoutKey;
            }

            // With no key set, the nearest UguiView above, active or not, names the layout (e.g.
            // "SlgMap"); with no such view, this object's own name is used.
            UguiView view = GetComponentInParent<UguiView>(true);
            return view != null ? view.name : gameObject.name;
        }
    }
}
