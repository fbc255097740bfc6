/*
 * Shows the club's choice between ordering another drink and leaving, and keeps the club status
 * panel as the only other club UI on screen while the choice is open. OnEnable wires and labels
 * the two buttons, focuses one of them, and starts a cleanup that closes the other club views and
 * re-shows the status panel. It does this at once, on the next frame and again at the end of that
 * frame. Either tap first stops that cleanup and closes this view. It then stores the choice in
 * param.club.ExtendDrink and hands control either to the drink view or to the main club flow.
 */
using CommonLib.EventSystem;
using CommonLib.Manager;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    public class ClubExtendDrink : Utage.UguiView
    {
        [Header("Ref")]
        [SerializeField] protected Utage.AdvEngine engine;
        [SerializeField] public UtageCustom.AdvUguiManagerCustom uguiManager;
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;
        [SerializeField] public Param param;

        [Header("UI")]
        [SerializeField] public Button buttonExtendDrink;
        [SerializeField] public TextMeshProUGUI buttonExtendDrinkText;
        [SerializeField] public Button buttonExit;
        [SerializeField] public TextMeshProUGUI buttonExitText;

        /// <summary>
        /// Handle to the running CoEnsureClubStatusVisible, or null when none runs; kept so a
        /// re-enable, a tap or OnDisable can stop it.
        /// </summary>
        private Coroutine ensureStatusRoutine;

        public void OnEnable()
        {
            ClubHelpButton.Apply(this, param, slg);

            bool tutorial = param != null && param.system != null && param.system.Tutorial;

            if (buttonExtendDrink != null)
            {
                // Removing before adding leaves one listener per button, since OnEnable runs on
                // every activation and would otherwise stack handlers.
                buttonExtendDrink.onClick.RemoveListener(OnTapExtendDrink);
                buttonExtendDrink.onClick.AddListener(OnTapExtendDrink);
                // In the tutorial the extend option is disabled, so exit is the only path forward.
                buttonExtendDrink.interactable = !tutorial;
            }

            if (buttonExit != null)
            {
                buttonExit.onClick.RemoveListener(OnTapExit);
                buttonExit.onClick.AddListener(OnTapExit);
                buttonExit.interactable = true;
            }

            if (buttonExtendDrinkText != null)
            {
                buttonExtendDrinkText.text = Utage.LanguageManagerBase.Instance.LocalizeText("ClubExtendDrinkSelectExtend");
            }

            if (buttonExitText != null)
            {
                buttonExitText.text = Utage.LanguageManagerBase.Instance.LocalizeText("ClubExtendDrinkSelectExit");
            }

            // Focus goes to a button the player can actually press: exit in the tutorial, because
            // extend is not interactable there.
            Button selected = tutorial ? buttonExit : buttonExtendDrink;

            if (selected != null)
            {
                // An InputActionManager on this object takes precedence; the EventSystem selection
                // is only the fallback.
                var input = GetComponent<CommonLib.EventSystem.InputActionManager>();
                if (input != null)
                {
                    input.FocusGameObject(selected.gameObject);
                }
                else if (UnityEngine.EventSystems.EventSystem.current != null)
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(selected.gameObject);
                }
            }

            UiHoverBlocker.SuppressForSeconds(0.2f);

            EnsureClubStatusVisible();
        }

        public void OnTapExtendDrink()
        {
            // Must run before club.drink.Open below: a still-running cleanup step would call
            // HideOtherClubUi and close the drink view again.
            StopExclusiveUiRoutine();

            Close();

            if (param != null && param.club != null)
            {
                param.club.ExtendDrink = true;
            }

            if (club != null && club.main != null)
            {
                // The tutorial step is advanced before the status panel is hidden and the drink
                // view opens.
                club.main.AdvanceTutorialToDrinkAfterReorder();
            }

            if (club != null && club.status != null)
            {
                club.status.Hide();
            }

            if (club != null && club.drink != null)
            {
                club.drink.Open();
            }
        }

        public void OnTapExit()
        {
            // Same reason as in OnTapExtendDrink: a pending cleanup step would close club.main
            // right after it starts its sequence.
            StopExclusiveUiRoutine();

            Close();

            if (param != null && param.club != null)
            {
                param.club.ExtendDrink = false;
            }

            bool tutorial = param != null && param.system != null && param.system.Tutorial;

            if (club != null && club.main != null)
            {
                if (tutorial)
                {
                    club.main.PlayTutorialExitThenResult();
                }
                else
                {
                    club.main.PlayByeDrinkThenResult();
                }
            }
        }

        /// <summary>
        /// Clears the handle when the object is disabled, so later checks never see a coroutine
        /// that stopped with the object.
        /// </summary>
        private void OnDisable()
        {
            StopExclusiveUiRoutine();
        }

        /// <summary>
        /// Runs the cleanup once right away, then restarts the delayed repeat; a previous run is
        /// stopped first so only one is active, and it is started only while active and enabled,
        /// where StartCoroutine is allowed.
        /// </summary>
        private void EnsureClubStatusVisible()
        {
            HideOtherClubUi();
            ShowClubStatusNow();

            if (ensureStatusRoutine != null)
            {
                StopCoroutine(ensureStatusRoutine);
                ensureStatusRoutine = null;
            }

            if (isActiveAndEnabled)
            {
                ensureStatusRoutine = StartCoroutine(CoEnsureClubStatusVisible());
            }
        }

        private void ShowClubStatusNow()
        {
            if (club != null && club.status != null)
            {
                // Moves the status panel to top 0; the money display is visible only outside the
                // tutorial and refreshed only when visible.
                club.status.SetTop(0f);
                club.status.Show();

                if (club.status.money != null)
                {
                    bool tutorial = param != null && param.system != null && param.system.Tutorial;
                    club.status.money.gameObject.SetActive(!tutorial);

                    if (!tutorial)
                    {
                        club.status.money.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Closes each of the eleven club sub-views that are assigned, skipping nulls; status and
        /// this view stay open.
        /// </summary>
        private void HideOtherClubUi()
        {
            if (club == null)
            {
                return;
            }

            if (club.main != null) club.main.Close();
            if (club.entry != null) club.entry.Close();
            if (club.drink != null) club.drink.Close();
            if (club.food != null) club.food.Close();
            if (club.present != null) club.present.Close();
            if (club.result != null) club.result.Close();
            if (club.talk != null) club.talk.Close();
            if (club.game != null) club.game.Close();
            if (club.skinship != null) club.skinship.Close();
            if (club.gameA != null) club.gameA.Close();
            if (club.gameB != null) club.gameB.Close();
        }

        private void StopExclusiveUiRoutine()
        {
            if (ensureStatusRoutine != null)
            {
                StopCoroutine(ensureStatusRoutine);
                ensureStatusRoutine = null;
            }
        }

        /// <summary>
        /// Repeats the hide-and-show after one frame and again at the end of that frame, so a club
        /// view opened in between is closed again; the handle is cleared when it finishes.
        /// </summary>
        private IEnumerator CoEnsureClubStatusVisible()
        {
            yield return null;

            HideOtherClubUi();
            ShowClubStatusNow();

            yield return new WaitForEndOfFrame();

            HideOtherClubUi();
            ShowClubStatusNow();

            ensureStatusRoutine = null;
        }
    }
}
