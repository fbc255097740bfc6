/*
 * Hides the help button of a club view and holds back the view's TriggerRight hotkey while a
 * tutorial is running. It also shows or hides hotkey bars depending on whether they have any wired
 * key. Apply reads the tutorial state once through IsTutorial, toggles the direct child named
 * Help, and passes the same state to SetHotkeyHelpActive for the InputDeviceHotkey components
 * under the view. The class keeps no state, so calling Apply again after the tutorial ends brings
 * the button and the hotkey back.
 */
using CommonLib.EventSystem;
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// クラブ画面の「ヘルプボタン」の共通制御。
    ///
    /// 方針:
    ///  - 通常時は表示。チュートリアル(Tutorial)中は非表示。
    ///  - ビュー配下の InputDeviceHotkey の TriggerRight もチュートリアル中は抑制する。
    ///
    /// ヘルプ対象のビュー(詳細 / 店舗 / サブイベント)から共通で呼ぶ。
    /// </summary>
    public static class ClubHelpButton
    {
        /// <summary>
        /// InputDeviceHotkey 側で抑制するホットキー名。
        /// </summary>
        private const string TriggerRightObjectName = "TriggerRight";

        /// <summary>ヘルプボタン本体のオブジェクト名</summary>
        private const string HelpObjectName = "Help";

        /// <summary>
        /// チュートリアル状態に応じて ヘルプボタン本体 /
        /// ビュー配下の TriggerRight の表示・抑制を切り替える。
        /// </summary>
        /// <param name="view">ステージ上のビュー(DetailView / ShopView / EventView)</param>
        /// <param name="param">セーブ情報(tutorial 判定)</param>
        /// <param name="slg">指揮(任意。tutorial 判定の予備入力)</param>
        public static void Apply(Component view, Param param, Slg slg)
        {
            // A null view is ignored and nothing changes.
            if (view == null)
            {
                return;
            }

            // The state is read once and used for both steps, so the button and the hotkey cannot
            // disagree within one call.
            bool tutorial = IsTutorial(param, slg);

            // 1) ヘルプボタン本体の表示切替
            Transform help = view.transform.Find(HelpObjectName);
            // Find without a path only checks direct children, so a Help object nested deeper is
            // not toggled. A missing one is skipped and the hotkey step still runs.
            if (help != null)
            {
                help.gameObject.SetActive(!tutorial);
            }

            // 2) ビュー配下の TriggerRight をチュートリアル中だけ抑制する
            SetHotkeyHelpActive(view.transform, !tutorial);
        }

        /// <summary>
        /// 配下の InputDeviceHotkey の TriggerRight の抑制をON/OFF。
        /// active=false で抑制する。
        /// </summary>
        public static void SetHotkeyHelpActive(Transform root, bool active)
        {
            if (root == null)
            {
                return;
            }

            // Passing true includes inactive objects, so hotkeys under hidden panels also get the
            // state and keep it when they are shown later.
            InputDeviceHotkey[] hotkeys = root.GetComponentsInChildren<InputDeviceHotkey>(true);
            for (int i = 0; i < hotkeys.Length; i++)
            {
                if (hotkeys[i] == null)
                {
                    continue;
                }

                // Only the TriggerRight entry is targeted. active=false passes true as the
                // suppression flag.
                hotkeys[i].SetHotkeySuppressed(TriggerRightObjectName, !active);
            }
        }

        /// <summary>
        /// 配下のホットキーバーを「表示/非表示」する。
        /// 「押せるキーが1つも無い」バーは非表示にする。
        /// ・active=true で、配線済みキーが1つも無い → 非表示
        /// ・active=false は無条件に非表示。
        /// ・active=true で配線済みキーがある → 表示
        /// </summary>
        public static void SetHotkeyBarActive(Transform root, bool active)
        {
            if (root == null)
            {
                return;
            }

            InputDeviceHotkey[] hotkeys = root.GetComponentsInChildren<InputDeviceHotkey>(true);
            for (int i = 0; i < hotkeys.Length; i++)
            {
                if (hotkeys[i] == null)
                {
                    continue;
                }

                // With active=true, a bar with no wired key is hidden instead of shown. With
                // active=false this branch is skipped and the toggle below hides the bar.
                if (active && !hotkeys[i].HasAnyWiredHotkey())
                {
                    // 押せるキーが1つも無い→操作の役に立たないので丸ごと非表示
                    if (hotkeys[i].gameObject.activeSelf)
                    {
                        hotkeys[i].gameObject.SetActive(false);
                    }
                    continue;
                }

                if (hotkeys[i].gameObject.activeSelf != active)
                {
                    hotkeys[i].gameObject.SetActive(active);
                }
            }
        }

        /// <summary>セーブ情報か指揮のメインゲームからチュートリアル中かを判定する</summary>
        public static bool IsTutorial(Param param, Slg slg)
        {
            // Either source is enough. A null anywhere in a chain makes that source count as not
            // in a tutorial.
            if (param != null && param.system != null && param.system.Tutorial)
            {
                return true;
            }

            if (slg != null && slg.adv != null && slg.adv.mainGame != null && slg.adv.mainGame.IsTutorialFlowActive)
            {
                return true;
            }

            return false;
        }

    }
}
