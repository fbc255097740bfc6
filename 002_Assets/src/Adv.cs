/*
 * Holds scene references to the Utage engine and to the title, trial, main game and finish-count
 * UI, and lets scenarios or other scripts hide its UI. The engine field is resolved lazily through
 * Engine.
 */
namespace UserScripts
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using DG.Tweening;
    using Utage;
    using UtageCustom;
    using UtageExtensions;

    public class Adv : MonoBehaviour
    {
        [SerializeField] protected AdvEngine engine;

        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);


        [SerializeField] public UtageUguiTitle title;
        [SerializeField] public Trial trialWeek;
        [SerializeField] public Trial trialAfter;
        [SerializeField] public UtageUguiMainGameCustom mainGame;
        [SerializeField] public FinishCount finishCount;




        /// <summary>
        /// 外部スクリプトやシナリオからUIを非表示にしたい時に呼ぶ
        /// </summary>
        public void HideUi()
        {
            // Only direct children are deactivated; this object itself stays active.
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        }
    }
}
