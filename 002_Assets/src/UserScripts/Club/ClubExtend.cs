/*
 * Shows the extend-or-leave choice in the club. On enable it wires both buttons, focuses the
 * extend button (or cancel when extend is absent), closes the other club views and shows the
 * status panel. A coroutine repeats that close-and-show step on the next frame and again at the
 * end of that frame. Choosing either button stops the coroutine, closes this view, stores the
 * choice in param.club.Extend and passes it to club.main.PlayExtendReaction.
 */
using UnityEngine;

using UnityEngine.UI;

using Utage;
using UtageCustom;
using CommonLib.Manager;

namespace UserScripts
{
    /// <summary>
    /// クラブ延長・続行の選択
    /// </summary>
    public class ClubExtend : UguiView
    {
        [Header("Ref")]
        [SerializeField] protected AdvEngine engine;
        [SerializeField] public AdvUguiManagerCustom uguiManager;
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;
        [SerializeField] public Param param;

        [Header("UI")]
        [SerializeField] public Button buttonExtend;
        [SerializeField] public Button buttonExtendCancel;

        /// <summary>
        /// Handle of the pending CoEnsureClubStatusVisible run. It is cleared when the run finishes
        /// or is stopped, so a non-null value means a run is still pending.
        /// </summary>
        private Coroutine ensureStatusRoutine;

        public void OnEnable()
        {
            ClubHelpButton.Apply(this, param, slg);

            if (buttonExtend != null)
            {
                // Removing before adding keeps one listener per button, because AddListener would
                // otherwise add a duplicate on every enable.
                buttonExtend.onClick.RemoveListener(OnTapExtend);
                buttonExtend.onClick.AddListener(OnTapExtend);
                buttonExtend.interactable = true;
            }

            if (buttonExtendCancel != null)
            {
                buttonExtendCancel.onClick.RemoveListener(OnTapExtendCancel);
                buttonExtendCancel.onClick.AddListener(OnTapExtendCancel);
                buttonExtendCancel.interactable = true;
            }

            // Focus goes through InputActionManager when this object has one, otherwise straight
            // to the EventSystem. Nothing is focused when both buttons are null.
            Button defaultButton = this.buttonExtend != null ? this.buttonExtend : this.buttonExtendCancel;
            if (defaultButton != null)
            {
                var inputActionManager = GetComponent<CommonLib.EventSystem.InputActionManager>();
                if (inputActionManager != null)
                {
                    inputActionManager.FocusGameObject(defaultButton.gameObject);
                }
                else if (UnityEngine.EventSystems.EventSystem.current != null)
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(defaultButton.gameObject);
                }
            }

            // フォーカス直後のホバー処理を一時的にブロックする
            UiHoverBlocker.SuppressForSeconds(0.2f);
            this.EnsureClubStatusVisible();
        }

        /// <summary>『必要』ボタン（buttonExtend）押下.</summary>
        public void OnTapExtend()
        {
            this.SelectExtend(true);
        }

        /// <summary>『不要』ボタン（buttonExtendCancel）押下.</summary>
        public void OnTapExtendCancel()
        {
            this.SelectExtend(false);
        }

        private void SelectExtend(bool extend)
        {
            // Stopping the routine first keeps a pending frame from closing club.main or reshowing
            // the status after the choice is made.
            this.StopExclusiveUiRoutine();
            Close();

            if (this.param != null && this.param.club != null)
            {
                // Extend is stored before PlayExtendReaction is called, so the reaction sees the
                // new value if it reads param.club.Extend.
                this.param.club.Extend = extend;
            }

            if (this.club != null && this.club.main != null)
            {
                this.club.main.PlayExtendReaction(extend);
            }
        }

        private void OnDisable()
        {
            this.StopExclusiveUiRoutine();
        }

        private void EnsureClubStatusVisible()
        {
            this.HideOtherClubUi();
            this.ShowClubStatusNow();

            // Any earlier run is stopped so only one is pending. StartCoroutine is skipped when
            // this behaviour is not active and enabled.
            if (this.ensureStatusRoutine != null)
            {
                StopCoroutine(this.ensureStatusRoutine);
                this.ensureStatusRoutine = null;
            }

            if (isActiveAndEnabled)
            {
                this.ensureStatusRoutine = StartCoroutine(this.CoEnsureClubStatusVisible());
            }
        }

        private void ShowClubStatusNow()
        {
            if (this.club == null || this.club.status == null)
            {
                return;
            }

            this.club.status.SetTop(0f);
            this.club.status.Show();

            if (this.club.status.money != null)
            {
                // チュートリアル中の ClubStatus は所持金表示を隠す
                bool isTutorial = this.param != null && this.param.system != null && this.param.system.Tutorial;
                this.club.status.money.gameObject.SetActive(!isTutorial);
                if (!isTutorial)
                {
                    this.club.status.money.Refresh();
                }
            }
        }

        /// <summary>
        /// Closes every listed club view except status and this one, each guarded against null. It
        /// runs immediately and twice more from the coroutine.
        /// </summary>
        private void HideOtherClubUi()
        {
            if (this.club == null)
            {
                return;
            }

            if (this.club.main != null)
            {
                this.club.main.Close();
            }
            if (this.club.entry != null)
            {
                this.club.entry.Close();
            }
            if (this.club.extendDrink != null)
            {
                this.club.extendDrink.Close();
            }
            if (this.club.drink != null)
            {
                this.club.drink.Close();
            }
            if (this.club.food != null)
            {
                this.club.food.Close();
            }
            if (this.club.present != null)
            {
                this.club.present.Close();
            }
            if (this.club.result != null)
            {
                this.club.result.Close();
            }
            if (this.club.talk != null)
            {
                this.club.talk.Close();
            }
            if (this.club.game != null)
            {
                this.club.game.Close();
            }
            if (this.club.skinship != null)
            {
                this.club.skinship.Close();
            }
            if (this.club.gameA != null)
            {
                this.club.gameA.Close();
            }
            if (this.club.gameB != null)
            {
                this.club.gameB.Close();
            }
        }

        private void StopExclusiveUiRoutine()
        {
            if (this.ensureStatusRoutine != null)
            {
                StopCoroutine(this.ensureStatusRoutine);
                this.ensureStatusRoutine = null;
            }
        }

        private System.Collections.IEnumerator CoEnsureClubStatusVisible()
        {
            // The first repeat runs after one frame and the second after that frame has rendered.
            // The handle is then cleared so a later EnsureClubStatusVisible starts fresh.
            yield return null;
            this.HideOtherClubUi();
            this.ShowClubStatusNow();

            yield return new WaitForEndOfFrame();
            this.HideOtherClubUi();
            this.ShowClubStatusNow();
            this.ensureStatusRoutine = null;
        }
    }
}
