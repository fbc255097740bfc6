/*
 * Each frame, mirrors the glyph object's active state onto an optional image, hides both page-end
 * icons while the engine is skipping or auto-paging, and shows them otherwise.
 */
using UnityEngine;
using Utage;
using UtageExtensions;

namespace CommonLib.Manager
{
    public class GlyphManager : MonoBehaviour
    {
        [SerializeField]
        protected AdvEngine engine;

        [SerializeField]
        public GameObject glyph;

        [SerializeField]
        public GameObject glyphImage;

        [SerializeField]
        public GameObject IconBrPage;

        [SerializeField]
        public GameObject IconNext;

        public virtual AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        // Update is called once per frame
        public void Update()
        {
            // glyphImage may be left unassigned, but glyph has no such check and must be set.
            if (glyphImage != null)
                glyphImage.SetActive(glyph.activeSelf);

            // Skip and auto-page modes both hide the icons and return early, so the icons are
            // shown only when neither mode is on.
            if (Engine.Config.IsSkip)
            {
                IconBrPage.SetActive(false);
                IconNext.SetActive(false);
                return;
            }

            if (Engine.Config.IsAutoBrPage)
            {
                IconBrPage.SetActive(false);
                IconNext.SetActive(false);
                return;
            }

            IconBrPage.SetActive(true);
            IconNext.SetActive(true);
        }
    }
}
