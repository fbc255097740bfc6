/*
 * Tab toggle group that adds sounds and focus handling on top of UguiToggleGroupIndexed. A bound
 * toggle turning on plays the click clip through Utage's SoundManager, except while
 * isSuppressingSe is set: briefly after enable, and during ShiftLeft, ShiftRight and
 * SetCurrentIndexWithoutSe. The two shifts then play once themselves, and only if the index moved.
 * The CurrentIndex setter forces every toggle's isOn to match and raises OnValueChanged only on a
 * real change. That change starts a coroutine which, two frames later, selects the first usable
 * Selectable under content and scrolls to the top. OnEnable applies initialIndex without starting
 * that coroutine.
 */
using CommonLib.Manager;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;

namespace UtageCustom
{
    /// <summary>
    /// カテゴリ切り替えなどを行う上下左右対応のトグルグループ
    /// </summary>
    [AddComponentMenu("UtageCustom/Lib/UI/UguiToggleGroupIndexedCustom")]
    public class UguiToggleGroupIndexedCustom : UguiToggleGroupIndexed
    {
        [SerializeField] AudioClip clickSe;
        /// <summary>
        /// When set, toggle sounds stay silent for 0.05 seconds after enable, covering the isOn
        /// changes made while restoring initialIndex.
        /// </summary>
        [SerializeField] private bool suppressSeOnEnable = true;

        [Header("Tab Focus")]
        [SerializeField] private bool focusTopItemOnTabChanged = true;
        /// <summary>
        /// Clamped to the toggle range on enable.
        /// </summary>
        [SerializeField] private int initialIndex = 0;
        /// <summary>
        /// Root searched for the first Selectable to focus after a tab change; when it is null,
        /// focus does not move.
        /// </summary>
        [SerializeField] private RectTransform content;

        [SerializeField] private CommonLib.Manager.ScrollRectFocusManager scrollRectFocusManager;

        /// <summary>
        /// While this is true, OnAnyToggleValueChanged stays silent. The shift methods and
        /// SetCurrentIndexWithoutSe save and restore it rather than clearing it, so an active
        /// enable window is not cut short.
        /// </summary>
        bool isSuppressingSe = false;

        /// <summary>
        /// Holds the toggles that actually carry the listener, so unbinding still works if the
        /// toggles list has changed since binding.
        /// </summary>
        readonly List<Toggle> boundToggles = new List<Toggle>();

        /// <summary>
        /// Set around the initial index assignment so OnToggleGroupIndexChanged does not move focus
        /// on enable.
        /// </summary>
        bool isInitializing;
        Coroutine focusTopCoroutine;

        public List<Toggle> Toggles => toggles;

        protected virtual void OnEnable()
        {
            BindToggleEvents();
            // Removing before adding keeps one subscription across repeated enables.
            OnValueChanged.RemoveListener(OnToggleGroupIndexChanged);
            OnValueChanged.AddListener(OnToggleGroupIndexChanged);

            if (suppressSeOnEnable)
            {
                isSuppressingSe = true;
                // Restarts the release timer if one is already pending.
                CancelInvoke(nameof(ReleaseSeSuppression));
                Invoke(nameof(ReleaseSeSuppression), 0.05f);
            }
            else
            {
                isSuppressingSe = false;
            }
            isInitializing = true;
            // With no toggles the setter returns at once, whatever value the clamp produces.
            CurrentIndex = Mathf.Clamp(initialIndex, 0, toggles.Count - 1);
            isInitializing = false;
        }

        protected virtual void OnDisable()
        {
            OnValueChanged.RemoveListener(OnToggleGroupIndexChanged);
            UnbindToggleEvents();

            if (focusTopCoroutine != null)
            {
                StopCoroutine(focusTopCoroutine);
                focusTopCoroutine = null;
            }
        }

        void ReleaseSeSuppression()
        {
            isSuppressingSe = false;
        }

        void BindToggleEvents()
        {
            // Unbinding first makes rebinding safe to repeat when OnEnable runs again.
            UnbindToggleEvents();

            if (toggles == null)
            {
                return;
            }

            for (int i = 0; i < toggles.Count; i++)
            {
                Toggle toggle = toggles[i];

                if (toggle == null)
                {
                    continue;
                }

                toggle.onValueChanged.RemoveListener(OnAnyToggleValueChanged);
                toggle.onValueChanged.AddListener(OnAnyToggleValueChanged);

                boundToggles.Add(toggle);
            }
        }

        void UnbindToggleEvents()
        {
            for (int i = 0; i < boundToggles.Count; i++)
            {
                if (boundToggles[i] == null)
                {
                    continue;
                }

                boundToggles[i].onValueChanged.RemoveListener(OnAnyToggleValueChanged);
            }

            boundToggles.Clear();
        }

        void OnAnyToggleValueChanged(bool isOn)
        {
            // Only the toggle turning on plays, so a switch that turns one toggle off and another
            // on makes one sound.
            if (!isOn)
            {
                return;
            }

            if (isSuppressingSe)
            {
                return;
            }

            PlayClickSe();
        }

        void OnToggleGroupIndexChanged(int index)
        {
            if (isInitializing)
            {
                return;
            }

            if (!focusTopItemOnTabChanged)
            {
                return;
            }

            if (focusTopCoroutine != null)
            {
                StopCoroutine(focusTopCoroutine);
            }

            // Stopping a pending focus pass means rapid tab switches only move focus for the last
            // one.
            focusTopCoroutine = StartCoroutine(CoFocusTopItemInContent());
        }

        IEnumerator CoFocusTopItemInContent()
        {
            // タブ切り替え直後は一瞬だけ遅らせた方が
            // layout / active 判定が安定しやすい
            yield return null;
            yield return null;

            if (content == null)
            {
                yield break;
            }

            // The canvas update and layout rebuild give newly shown content its positions before
            // the search and scroll below.
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);

            Selectable firstSelectable = FindFirstSelectableInContent();
            if (firstSelectable == null)
            {
                yield break;
            }

            // まず EventSystem の現在選択対象も移しておく
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(firstSelectable.gameObject);
            }

            // Selectable 自体も選択状態へ
            firstSelectable.Select();

            if (scrollRectFocusManager != null)
            {
                // 自動スクロル中なら止める
                scrollRectFocusManager.StopCurrentSmoothScroll();

                // 最上部へ即時移動
                scrollRectFocusManager.ScrollToTopImmediate();

                // 最後に触ったオブジェクトも先頭要素に合わせて保存しておく
                scrollRectFocusManager.SetLastFocusedObject(firstSelectable.gameObject);
            }

            focusTopCoroutine = null;
        }

        Selectable FindFirstSelectableInContent()
        {
            if (content == null)
            {
                return null;
            }

            // Passing false excludes inactive objects, and the results follow hierarchy order, so
            // "first" means the first usable child in transform order.
            Selectable[] selectables = content.GetComponentsInChildren<Selectable>(false);

            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable target = selectables[i];

                if (target == null)
                {
                    continue;
                }

                if (!target.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (!target.interactable)
                {
                    continue;
                }

                if (!target.IsInteractable())
                {
                    continue;
                }

                return target;
            }

            return null;
        }

        public override void ShiftLeft()
        {
            int before = CurrentIndex;
            // The base shift flips toggles, and each flip would otherwise play through
            // OnAnyToggleValueChanged. Muting here and playing once below gives one sound per
            // move, and none when the base call leaves the index where it was.
            bool wasSuppressing = isSuppressingSe;
            isSuppressingSe = true;
            base.ShiftLeft();
            isSuppressingSe = wasSuppressing;

            if (CurrentIndex != before)
            {
                PlayClickSe();
            }
        }

        public override void ShiftRight()
        {
            Debug.Log("ShiftRight called");
            int before = CurrentIndex;
            bool wasSuppressing = isSuppressingSe;
            isSuppressingSe = true;
            base.ShiftRight();
            isSuppressingSe = wasSuppressing;

            if (CurrentIndex != before)
            {
                PlayClickSe();
            }
        }

        private void PlayClickSe()
        {
            if (clickSe == null)
            {
                return;
            }

            // The clip is played through Utage's SoundManager instance; if there is no instance,
            // only a warning is logged.
            var manager = Utage.SoundManager.GetInstance();

            if (manager != null)
            {
                manager.PlaySe(clickSe);
            }
            else
            {
                Debug.LogWarning("[UguiToggleGroupIndexedCustom] SoundManager.GetInstance() is null");
            }
        }

        public void SetCurrentIndexWithoutSe(int index)
        {
            bool wasSuppressing = isSuppressingSe;
            isSuppressingSe = true;

            // OnValueChanged is still raised when the index changes, so tab focus handling runs as
            // usual.
            CurrentIndex = index;

            isSuppressingSe = wasSuppressing;
        }

        public override int CurrentIndex
        {
            get
            {
                return currentIndex;
            }

            set
            {
                if (toggles == null || toggles.Count == 0)
                {
                    return;
                }

                // Out-of-range values are ignored rather than clamped, leaving both the index and
                // the toggles as they were.
                if (value < 0 || value >= toggles.Count)
                {
                    return;
                }

                // ---- toggle を強制同期 ----
                for (int i = 0; i < toggles.Count; i++)
                {
                    // With 3 toggles and value 1, they are set off, on, off. This runs even when
                    // value already equals currentIndex, so toggles changed elsewhere are brought
                    // back in line.
                    bool isOn = (i == value);

                    if (toggles[i] != null)
                    {
                        toggles[i].isOn = isOn;
                    }
                }

                // ----- index更新 ----
                if (currentIndex != value)
                {
                    // The event fires only on a real change, so assigning the current index again
                    // neither raises listeners nor starts focus handling.
                    currentIndex = value;

                    // ゲーム側ロジック用イベント
                    OnValueChanged.Invoke(value);
                }
            }
        }

        protected virtual void Update()
        {
            if (shiftLeftButton == null && shiftRightButton == null)
            {
                return;
            }
        }
    }
}
