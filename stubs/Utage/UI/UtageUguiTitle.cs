// Stand-in for Utage's UtageUguiTitle: the title view; its buttons start a new game or open load/config/gallery.
using UnityEngine;

namespace Utage
{
    public class UtageUguiTitle : UguiView
    {
        [SerializeField]
        public UtageUguiMainGame mainGame;

        [SerializeField]
        public UtageUguiSaveLoad saveLoad;

        [SerializeField]
        public UtageUguiConfig config;

        [SerializeField]
        public UtageUguiGallery gallery;

        public override void Open()
        {
            base.Open();
        }

        public override void Open(UguiView prevView)
        {
            base.Open(prevView);
        }

        // "Start": close the title and boot a new game.
        public virtual void OnTapStart()
        {
            Close();
            if (mainGame != null)
            {
                mainGame.OpenStartGame();
            }
        }

        public virtual void OnTapLoad()
        {
            if (saveLoad == null)
            {
                return;
            }
            Close();
            saveLoad.OpenLoad(this);
        }

        public virtual void OnTapConfig()
        {
            if (config == null)
            {
                return;
            }
            Close();
            config.Open(this);
        }

        public virtual void OnTapGallery()
        {
            if (gallery == null)
            {
                return;
            }
            Close();
            gallery.Open(this);
        }
    }
}
