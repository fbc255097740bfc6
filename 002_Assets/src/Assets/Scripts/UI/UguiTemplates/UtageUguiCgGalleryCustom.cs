/*
 * Fills gallery grid items from the CG gallery setting rows. Thumbnails and buttons are enabled
 * only for CGs recorded in the system save's gallery data. Tapping an open item puts its texture
 * in a full-screen RawImage. The viewer closes on a tap or on the GUI close input, and it is also
 * closed whenever the gallery opens or closes. While the viewer is showing, Update keeps input
 * away from the base gallery.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utage;

namespace UtageCustom
{
    /// <summary>
    /// CGギャラリー。台本のCGをカテゴリ別に並べ、シナリオで表示済みのCGだけ選べる。
    /// 選んだCGは全画面で表示し、タップか閉じるキーで一覧へ戻る。
    /// </summary>
    [AddComponentMenu("UtageCustom/TemplateUI/UtageUguiCgGalleryCustom")]
    public class UtageUguiCgGalleryCustom : UtageUguiRowGalleryCustom<AdvCgGallerySettingData>
    {
        [Header("Viewer")]
        [SerializeField, Tooltip("全画面表示用 RawImage（タップで閉じる Button を同じオブジェクトに置く）")]
        protected RawImage viewer;

        /// <summary>
        /// 全画面表示中か
        /// </summary>
        public bool IsViewing => viewer != null && viewer.gameObject.activeSelf;

        protected virtual void Awake()
        {
            // The viewer's own Button, if present, closes it on tap; without one, only the close
            // input or OnOpen/OnClose can hide it.
            var button = viewer != null ? viewer.GetComponent<Button>() : null;
            if (button != null)
            {
                button.onClick.AddListener(CloseViewer);
            }
        }

        protected override IEnumerable<AdvCgGallerySettingData> Rows => Engine.DataManager.SettingDataManager.CgGallerySetting;

        protected override string CategoryOf(AdvCgGallerySettingData row) => row.Category;

        /// <summary>
        /// 未表示のCGはサムネイルを隠してボタンを無効に（GalleryManager が DISABLE 表示にする）
        /// </summary>
        protected override void CreateItemForPanel(GameObject go, int index)
        {
            var data = items[index];
            bool isOpen = Engine.SystemSaveData.GalleryData.CheckCgLabel(data.Key);
            go.name = data.Key;

            var item = go.GetComponent<UtageUguiCgGalleryItem>();
            if (item != null && item.texture != null)
            {
                // The texture is cleared for locked CGs, so a locked image is never placed in the
                // grid.
                item.texture.texture = isOpen ? data.Texture : null;
                item.texture.gameObject.SetActive(isOpen);
            }

            var button = go.GetComponent<Button>();
            if (button != null)
            {
                button.interactable = isOpen;
                // The listener captures this row's data, and OpenViewer checks the unlock state
                // again when the click happens.
                button.onClick.AddListener(() => OpenViewer(data));
            }
        }

        /// <summary>
        /// CGを全画面で表示
        /// </summary>
        protected virtual void OpenViewer(AdvCgGallerySettingData data)
        {
            if (viewer == null || !Engine.SystemSaveData.GalleryData.CheckCgLabel(data.Key))
            {
                return;
            }
            viewer.texture = data.Texture;
            viewer.gameObject.SetActive(true);
        }

        /// <summary>
        /// 全画面表示を閉じて一覧へ
        /// </summary>
        public virtual void CloseViewer()
        {
            if (viewer == null)
            {
                return;
            }
            viewer.gameObject.SetActive(false);
            // Clearing the texture drops the reference to the last CG shown.
            viewer.texture = null;
        }

        protected override void OnOpen()
        {
            CloseViewer();
            base.OnOpen();
        }

        protected override void OnClose()
        {
            CloseViewer();
            base.OnClose();
        }

        protected override void Update()
        {
            // 全画面表示中は閉じるキーで一覧へ戻る（ギャラリーは閉じない）
            if (IsViewing)
            {
                // Returning here even when no close input came keeps base.Update from running for
                // as long as the viewer is up.
                if (InputUtil.IsInputGuiClose())
                {
                    CloseViewer();
                }
                return;
            }
            base.Update();
        }
    }
}
