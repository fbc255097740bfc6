/*
 * Base for HUD views that redraw themselves both when opened and when their GameObject becomes
 * active. They move themselves per view name using every SlgUiPositionTarget component on the same
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using Utage;
using UtageCustom;

namespace UserScripts
{
    /// <summary>
    /// SLG の HUD（日付・ステータス）の基底：開いた時と有効化時に表示を更新する
    /// 表示位置は View 名ごとに自身の SlgUiPositionTarget で切り替える
    /// </summary>
    public abstract class SlgHud : UguiView
    {
        [Header("Ref")]
        [SerializeField] public Slg slg;
        [SerializeField] public Param param;

        public override void Open(UguiView prevView)
        {
            // Refresh runs before base.Open so the view shows current values as soon as it
            // appears.
            Refresh();
            base.Open(prevView);
        }

        private void OnEnable()
        {
            Refresh();
        }

        public abstract void Refresh();

        public void ApplyPosition(string viewName)
        {
            // slg must be assigned because it is not checked.
            slg.ApplyUiPositions(viewName, new List<SlgUiPositionTarget>(GetComponents<SlgUiPositionTarget>()));
        }
    }
}
