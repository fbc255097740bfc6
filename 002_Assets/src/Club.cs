/*
 * Routes view names to the club's sub-panels. ShowUi opens the panel matching a name and, for most
 * views, also shows the shared status bar at a per-view top offset. HideUi closes every panel.
 * Names are compared exactly, each in its own if, so an unknown name opens nothing.
 */
namespace UserScripts
{
    using System.Security.Permissions;
    using CommonLib.EventSystem;
    using CommonLib.Manager;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Rendering;
    using UnityEngine.UI;
    using Utage;
    using UtageExtensions;

    public class Club : MonoBehaviour
    {
        [SerializeField] public ClubEntry entry;
        [SerializeField] public ClubMain main;
        [SerializeField] public ClubExtend extend;
        [SerializeField] public ClubExtendDrink extendDrink;
        [SerializeField] public ClubDrink drink;
        [SerializeField] public ClubFood food;
        [SerializeField] public ClubPresent present;
        [SerializeField] public ClubResult result;
        [SerializeField] public ClubGameA gameA;
        [SerializeField] public ClubGameB gameB;
        [SerializeField] public ClubSkinship skinship;
        [SerializeField] public ClubTalkItemSelect talkItemSelect;
        [SerializeField] public ClubStatus status;
        [SerializeField] public ClubTalk talk;
        [SerializeField] public ClubGame game;

        /// <summary>
        /// ClubDrink, ClubMain and ClubTalk pass 0 to status.SetTop, while ClubFood and ClubPresent
        /// pass 120. ClubEntry and ClubGame leave the status bar untouched.
        /// </summary>
        public void ShowUi(string viewName)
        {
            if (viewName == "ClubEntry")
            {
                entry.Open();
            }
            if (viewName == "ClubDrink")
            {
                drink.Open();
                status.SetTop(0f);
                status.Show();
            }
            if (viewName == "ClubFood")
            {
                food.Open();
                status.SetTop(120.0f);
                status.Show();
            }
            if (viewName == "ClubPresent")
            {
                present.Open();
                status.SetTop(120.0f);
                status.Show();
            }
            if (viewName == "ClubMain")
            {
                main.Open();
                status.SetTop(0f);
                status.Show();
            }
            if (viewName == "ClubTalk")
            {
                talk.Open();
                status.SetTop(0f);
                status.Show();
            }
            if (viewName == "ClubGame")
            {
                game.Open();
            }
        }

        /// <summary>
        /// viewName is never read, so every panel is closed on each call; the status bar is not
        /// among them.
        /// </summary>
        public void HideUi(string viewName = "")
        {
            main.Close();
            entry.Close();

            // extend and extendDrink are the only panels checked for null before closing; the
            // others must be assigned or the call throws.
            if (extend != null)
            {
                extend.Close();
            }
            if (extendDrink != null)
            {
                extendDrink.Close();
            }

            drink.Close();
            food.Close();
            present.Close();
            result.Close();
            talk.Close();
            game.Close();
            skinship.Close();
            gameA.Close();
            gameB.Close();
        }
    }
}
