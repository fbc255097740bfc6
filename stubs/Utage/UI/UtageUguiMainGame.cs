// Stand-in for Utage's UtageUguiMainGame: the ADV main-game view; on open it runs CoWaitOpen, which boots the engine by its BootType.
using System.Collections;
using UnityEngine;
using UtageExtensions;

namespace Utage
{
    public class UtageUguiMainGame : UguiView
    {
        public enum BootType
        {
            Title,
            Scenario,
            LoadGame,
            SceneGallery,
            Manual,
        }

        [SerializeField]
        protected AdvEngine engine;

        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        [SerializeField]
        public UtageUguiTitle title;

        [SerializeField]
        public UtageUguiGallery gallery;

        protected BootType bootType = BootType.Title;
        protected AdvSaveData loadData;
        protected string scenarioLabel = "";
        protected bool isInit;

        public override void Open(UguiView prevView)
        {
            isInit = false;
            base.Open(prevView);
            StartCoroutine(CoWaitOpen());
        }

        // New game: CoWaitOpen takes the Scenario path.
        public virtual void OpenStartGame()
        {
            ClearBootData();
            bootType = BootType.Scenario;
            Open();
        }

        public virtual void OpenLoadGame(AdvSaveData loadData)
        {
            ClearBootData();
            bootType = BootType.LoadGame;
            this.loadData = loadData;
            Open();
        }

        // Scene gallery: CoWaitOpen takes the SceneGallery path and replays the label.
        public virtual void OpenSceneGallery(string scenarioLabel)
        {
            ClearBootData();
            bootType = BootType.SceneGallery;
            this.scenarioLabel = scenarioLabel;
            Open();
        }

        protected virtual void ClearBootData()
        {
            bootType = BootType.Title;
            isInit = false;
            loadData = null;
            scenarioLabel = "";
        }

        // The boot by BootType and the routing at the scenario's end are the game's (UtageUguiMainGameCustom overrides both).
        protected virtual IEnumerator CoWaitOpen()
        {
            yield break;
        }

        protected virtual void Update()
        {
        }
    }
}
