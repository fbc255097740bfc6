/*
 * Ends the trial. Enabling it turns off skip and auto-page and stops the BGM. The Next tap closes
 * the view, marks the game ended, hides all UI, opens the main game and ends the scenario.
 */
namespace UserScripts
{
    using CommonLib.EventSystem;
    using CommonLib.Manager;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Utage;
    using UtageExtensions;

    [AddComponentMenu("UserScript/TemplateUI/Trial")]
    public class Trial : UguiView
    {
        [Header("Ref")]
        [SerializeField] protected AdvEngine engine;
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;
        [SerializeField] public Param param;


        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);
        private bool ended = false;

        public void OnEnable()
        {
            ended = false;
            Engine.Config.IsSkip = false;
            Engine.Config.IsAutoBrPage = false;
            Engine.SoundManager?.StopBgm();
        }

        public void OnTapNext()
        {
            // ended makes OnTapNext act once per enabling; OnEnable clears it.
            if (ended)
            {
                return;
            }
            // If Engine is null, nothing happens and ended stays false, so a later tap tries
            // again.
            if (Engine != null)
            {
                ended = true;
                Close();
                param.system.GameEnd = true;
                slg.HideUiAll();
                slg.mainGame.Open();
                Engine.EndScenario();
            }
        }
    }
}
