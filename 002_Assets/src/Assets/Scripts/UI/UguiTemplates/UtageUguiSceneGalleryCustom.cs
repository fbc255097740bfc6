/*
 * Fills gallery items from the scene gallery setting rows. The thumbnail and the button are
 * enabled only for scenario labels that the system save marks as played. Tapping an open item
 * closes the gallery, through the parent Gallery when one is set, and then asks the main game to
 * replay that label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utage;

namespace UtageCustom
{
    /// <summary>
    /// シーンギャラリー。台本のシーンをカテゴリ別に並べ、再生済みのシーンだけ選べる。
    /// 選んだシーンはメインゲームのシーン回想で再生し、終わるとギャラリーへ戻る（UtageUguiMainGameCustom.Update）。
    /// </summary>
    [AddComponentMenu("UtageCustom/TemplateUI/UtageUguiSceneGalleryCustom")]
    public class UtageUguiSceneGalleryCustom : UtageUguiRowGalleryCustom<AdvSceneGallerySettingData>
    {
        [SerializeField]
        protected UtageUguiMainGame mainGame;

        protected override IEnumerable<AdvSceneGallerySettingData> Rows => Engine.DataManager.SettingDataManager.SceneGallerySetting;

        protected override string CategoryOf(AdvSceneGallerySettingData row) => row.Category;

        /// <summary>
        /// 未再生のシーンはサムネイルを隠してボタンを無効に（GalleryManager が DISABLE 表示にする）
        /// </summary>
        protected override void CreateItemForPanel(GameObject go, int index)
        {
            var data = items[index];
            bool isOpen = Engine.SystemSaveData.GalleryData.CheckSceneLabel(data.ScenarioLabel);
            go.name = data.ScenarioLabel;

            var item = go.GetComponent<UtageUguiSceneGalleryItem>();
            if (item != null && item.texture != null)
            {
                // Unlike the CG gallery, the thumbnail texture is left in place and only hidden
                // for unplayed scenes.
                item.texture.gameObject.SetActive(isOpen);
            }

            // The first TextMeshProUGUI found in the item, inactive ones included, receives the
            // title.
            var title = go.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
            if (title != null)
            {
                title.text = data.Title;
            }

            var button = go.GetComponent<Button>();
            if (button != null)
            {
                button.interactable = isOpen;
                button.onClick.AddListener(() => PlayScene(data));
            }
        }

        /// <summary>
        /// ギャラリーを閉じてシーンを再生
        /// </summary>
        protected virtual void PlayScene(AdvSceneGallerySettingData data)
        {
            // The played check is repeated at click time, and nothing happens without a main game
            // reference.
            if (mainGame == null || !Engine.SystemSaveData.GalleryData.CheckSceneLabel(data.ScenarioLabel))
            {
                return;
            }
            // When a parent Gallery is set, it is closed instead of this view alone, before the
            // replay is requested.
            if (Gallery != null)
            {
                Gallery.Close();
            }
            else
            {
                Close();
            }
            mainGame.OpenSceneGallery(data.ScenarioLabel);
        }
    }
}
