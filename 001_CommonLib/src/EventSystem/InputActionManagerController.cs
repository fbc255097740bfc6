/*
 * Each frame, finds every InputActionManager among this object's children, including inactive
 * ones, and enables only the one whose parent Canvas has the highest sortingOrder. All other
 * candidates are disabled, and each manager's CanvasGroup interactable and blocksRaycasts flags
 * are kept in step with its enabled state. Two static switches, shared by every instance, override
 * this: ForceDisableAll shuts every manager off, and a suspension counter freezes the current
 * states. lastEnabledStates remembers the last state applied to each manager, so real transitions
 * run only once, and it is pruned after every pass.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CommonLib.EventSystem
{
    using EventSystem = UnityEngine.EventSystems.EventSystem;

    public class InputActionManagerController : MonoBehaviour
    {

        public static bool ForceDisableAll { get; private set; }
        public static bool IsAutoSwitchSuspended => suspendAutoSwitchCount > 0;

        /// <summary>
        /// This is a counter rather than a flag so nested Begin/End pairs work; automatic switching
        /// resumes only once every Begin has been matched by an End.
        /// </summary>
        private static int suspendAutoSwitchCount;

        /// <summary>
        /// Clearing the selection leaves nothing focused while input is off. When the flag is
        /// turned back off, the next Update re-enables the top manager through its normal enable
        /// path.
        /// </summary>
        public static void SetAllDisabled(bool disabled)
        {
            ForceDisableAll = disabled;

            if (disabled && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public static void BeginSuspendAutoSwitch()
        {
            suspendAutoSwitchCount++;

            // The count can only go negative by wrapping past int.MaxValue, and in that case it
            // restarts at zero.
            if (suspendAutoSwitchCount < 0)
            {
                suspendAutoSwitchCount = 0;
            }
        }

        public static void EndSuspendAutoSwitch()
        {
            suspendAutoSwitchCount--;

            // An unmatched End leaves the count at zero, so a later single Begin still suspends
            // switching.
            if (suspendAutoSwitchCount < 0)
            {
                suspendAutoSwitchCount = 0;
            }
        }

        private readonly Dictionary<InputActionManager, bool> lastEnabledStates = new Dictionary<InputActionManager, bool>();

        void Update()
        {
            // Passing true also finds managers on inactive objects, so DisableAllManagers reaches
            // them and their cache entries are not pruned.
            var managers = GetComponentsInChildren<InputActionManager>(true);

            // 全体強制 disable
            if (ForceDisableAll)
            {
                DisableAllManagers(managers);
                CleanupStateCache(managers);
                return;
            }

            // 自動切り替えだけ止めたい時
            if (IsAutoSwitchSuspended)
            {
                // While suspended, no manager changes state, but entries for removed managers are
                // still dropped.
                CleanupStateCache(managers);
                return;
            }

            RefreshManagers(managers);
            CleanupStateCache(managers);
        }

        /// <summary>
        /// Applies the same selection as Update immediately, without waiting for the next frame,
        /// and honours the same two overrides.
        /// </summary>
        public void RefreshNow()
        {
            if (ForceDisableAll)
            {
                return;
            }
            if (IsAutoSwitchSuspended)
            {
                return;
            }
            var managers = GetComponentsInChildren<InputActionManager>(true);
            RefreshManagers(managers);
            CleanupStateCache(managers);
        }
        private void RefreshManagers(InputActionManager[] managers)
        {
            // Managers that are inactive or have no Canvas parent are left untouched here, keeping
            // whatever state they last had.
            var activeManagers = managers
                .Where(m => m != null)
                .Where(m => m.gameObject.activeInHierarchy)
                .Where(m => m.GetComponentInParent<Canvas>() != null)
                .ToList();

            // For example, with sortingOrder values 0 and 10, the manager under 10 wins. On a tie,
            // the stable sort keeps the one found first by GetComponentsInChildren.
            InputActionManager topManager = activeManagers
                .OrderByDescending(m => m.GetComponentInParent<Canvas>().sortingOrder)
                .FirstOrDefault();
            foreach (var m in activeManagers)
            {
                bool shouldEnable = m == topManager;

                ApplyManagerState(m, shouldEnable);
            }
        }

        private void ApplyManagerState(InputActionManager manager, bool shouldEnable)
        {
            if (manager == null) return;

            // With no cached entry, the component's current enabled flag stands in for the
            // previous state.
            bool wasEnabled =
                lastEnabledStates.TryGetValue(manager, out var last)
                    ? last
                    : manager.enabled;

            // A CanvasGroup is added on demand, so every manager handled here ends up with one.
            var cg = manager.gameObject.GetComponent<CanvasGroup>();
            if (cg == null)
                cg = manager.gameObject.AddComponent<CanvasGroup>();

            // 状態が変わらない場合は切り替え処理をしない（重要：毎フレーム破壊を防ぐ）
            if (wasEnabled == shouldEnable && manager.enabled == shouldEnable)
            {
                // If either the cached state or the real enabled flag differs from the target, for
                // example because something else toggled the component, this branch is skipped and
                // the full transition runs.
                cg.interactable = shouldEnable;
                cg.blocksRaycasts = shouldEnable;
                lastEnabledStates[manager] = shouldEnable;
                return;
            }

            // 有効化（復帰）
            if (shouldEnable)
            {
                cg.interactable = true;
                cg.blocksRaycasts = true;

                if (!manager.enabled)
                    manager.enabled = true;

                // ForceReselect runs only on an actual transition to enabled, never on frames
                // where the state is unchanged.
                manager.ForceReselect();
            }
            // 無効化
            else
            {
                // 無効化直前なら必ず記憶してからdisableにする
                if (manager.enabled)
                    manager.RememberCurrentFocus();

                // 無関係Managerに選択が残っている場合だけ解除
                if (EventSystem.current != null &&
                    EventSystem.current.currentSelectedGameObject != null &&
                    EventSystem.current.currentSelectedGameObject.transform.IsChildOf(manager.transform))
                {
                    // The selection is cleared only when it lies inside this manager's hierarchy.
                    // Focus is remembered before this happens, so the remembered target is still
                    // the selected object.
                    EventSystem.current.SetSelectedGameObject(null);
                }

                if (manager.enabled)
                    manager.enabled = false;

                cg.interactable = false;
                cg.blocksRaycasts = false;
            }


            lastEnabledStates[manager] = shouldEnable;
        }

        private void DisableAllManagers(InputActionManager[] managers)
        {
            foreach (var m in managers)
            {
                if (m == null) continue;
                var cg = m.gameObject.GetComponent<CanvasGroup>();
                if (cg == null)
                    cg = m.gameObject.AddComponent<CanvasGroup>();
                if (m.enabled)
                {
                    m.RememberCurrentFocus();
                    m.enabled = false;
                }

                cg.interactable = false;
                cg.blocksRaycasts = false;

                // The cache records false even for managers that were already disabled, so the
                // enable transition runs once the force flag is lifted.
                lastEnabledStates[m] = false;
            }
        }

        // Managerが消えた時だけキャッシュを掃除する。enabled=falseを掃除対象にしない。
        private void CleanupStateCache(InputActionManager[] currentManagers)
        {
            var alive = new HashSet<InputActionManager>(
                currentManagers.Where(m => m != null));

            // ToList snapshots the keys so that removing entries does not alter the dictionary
            // while it is being enumerated. The null test catches destroyed Unity objects.
            foreach (var key in lastEnabledStates.Keys
                         .Where(k => k == null || !alive.Contains(k))
                         .ToList())
            {
                lastEnabledStates.Remove(key);
            }
        }
    }
}
