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
    public class UtageUguiSceneGalleryCustom : UtageUguiCategoryGalleryBase
    {
        [SerializeField]
        protected UtageUguiMainGame mainGame;

        /// <summary>
        /// 現在カテゴリのシーン
        /// </summary>
        protected readonly List<AdvSceneGallerySettingData> items = new List<AdvSceneGallerySettingData>();

        protected override string[] CreateCategoryList()
        {
            var list = new List<string>();
            foreach (var data in Engine.DataManager.SettingDataManager.SceneGallerySetting)
            {
                if (!list.Contains(data.Category))
                {
                    list.Add(data.Category);
                }
            }
            return list.ToArray();
        }

        protected override void RefreshItemData(string category)
        {
            items.Clear();
            foreach (var data in Engine.DataManager.SettingDataManager.SceneGallerySetting)
            {
                if (data.Category == category)
                {
                    items.Add(data);
                }
            }
        }

        protected override void ClearItemData()
        {
            items.Clear();
        }

        protected override int GetItemCount()
        {
            return items.Count;
        }

        protected override void CreateItemForGridPage(GameObject go, int index)
        {
            CreateItemForPanel(go, index);
        }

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
                item.texture.gameObject.SetActive(isOpen);
            }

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
            if (mainGame == null || !Engine.SystemSaveData.GalleryData.CheckSceneLabel(data.ScenarioLabel))
            {
                return;
            }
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
