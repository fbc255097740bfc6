// Stand-in for Utage's UtageUguiMainGame: the ADV main-game view; on open it boots the engine by its BootType.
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

        public virtual void OpenStartLabel(string label)
        {
            ClearBootData();
            bootType = BootType.Manual;
            scenarioLabel = label;
            Open();
        }

        public virtual void OpenLoadGame(AdvSaveData loadData)
        {
            ClearBootData();
            bootType = BootType.LoadGame;
            this.loadData = loadData;
            Open();
        }

        public virtual void OpenSceneGallery(string label)
        {
            ClearBootData();
            bootType = BootType.SceneGallery;
            scenarioLabel = label;
            Open();
        }

        protected virtual void ClearBootData()
        {
            bootType = BootType.Title;
            isInit = false;
            loadData = null;
            scenarioLabel = "";
        }

        protected virtual IEnumerator CoWaitOpen()
        {
            while (Engine.IsWaitBootLoading)
            {
                yield return null;
            }
            switch (bootType)
            {
                case BootType.Title:
                    if (Engine.UiManager != null)
                    {
                        Engine.UiManager.Open();
                    }
                    break;
                case BootType.Scenario:
                    Engine.StartGame(scenarioLabel);
                    break;
                case BootType.LoadGame:
                    Engine.OpenLoadGame(loadData);
                    break;
                case BootType.SceneGallery:
                    Engine.StartSceneGallery(scenarioLabel);
                    break;
                case BootType.Manual:
                    Engine.StartGame(scenarioLabel);
                    break;
            }
            ClearBootData();
            isInit = true;
        }

        // When the scenario ends, go back to the title (or the gallery after a scene replay).
        protected virtual void Update()
        {
            if (!isInit || Engine == null)
            {
                return;
            }
            if (!Engine.IsEndScenario)
            {
                return;
            }
            Close();
            if (Engine.IsSceneGallery && gallery != null)
            {
                gallery.Open();
            }
            else if (title != null)
            {
                title.Open(this);
            }
        }
    }
}
