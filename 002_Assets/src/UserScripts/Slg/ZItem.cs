/*
 * Fills one post row in the Z list from a ZData row: the heroine icon, the screen name, the "@"
 * account and the body text with inline emoji sprites. It also shows an optional post image loaded
 * from Resources. After setting the content, SetItem forces the text meshes, the canvases and the
 * wrap layout to update in that order. Only then does it ask ZItemAutoResize to resize the whole
 * item from the wrap's new height.
 */
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    public class ZItem : MonoBehaviour
    {
        [Header("アイコン候補（Sprite.name と Heroine が一致するものを優先）")]
        [SerializeField]
        public List<Sprite> iconImage;

        [Header("UI 参照")]
        [SerializeField]
        public Image icon;

        [SerializeField]
        public TextMeshProUGUI itemName;

        [SerializeField]
        public TextMeshProUGUI itemAccount;

        [SerializeField]
        public TextMeshProUGUI itemText;

        [SerializeField]
        public Image itemImage;

        [Header("Name / Account をまとめている親（VerticalLayoutGroup + ContentSizeFitter が付いている Wrap）")]
        [SerializeField]
        private RectTransform wrapRect;

        [Header("ZItem 全体の高さを自動調整したい場合（任意）")]
        [SerializeField]
        private ZItemAutoResize autoResize;

        [Header("本文中の {emojiX} を表示する SpriteAsset（TextMeshPro Sprite Asset）")]
        [SerializeField]
        private TMP_SpriteAsset emojiSpriteAsset;

        /// <summary>
        /// Matches only digits after "emoji" inside braces, so "{emoji12}" is replaced and
        /// "{emojiA}" stays as literal text.
        /// </summary>
        private static readonly Regex EmojiTokenRegex = new Regex(@"\{emoji(\d+)\}", RegexOptions.Compiled);

        public void SetItem(ZData data)
        {
            // アイコン（Heroine で差し替え）
            if (icon != null && iconImage != null && iconImage.Count >= 4)
            {
                // Chooses by list position, not by sprite name: A→0, B→1, C→2, D→3. Any other
                // value, or a list with fewer than four sprites, keeps the prefab's current
                // sprite.
                switch (data.Heroine)
                {
                    case "A":
                        icon.sprite = iconImage[0];
                        break;
                    case "B":
                        icon.sprite = iconImage[1];
                        break;
                    case "C":
                        icon.sprite = iconImage[2];
                        break;
                    case "D":
                        icon.sprite = iconImage[3];
                        break;
                }
            }

            // ===== Name / Account（本文と同じ扱い）=====
            if (itemName != null)
            {
                itemName.text = data.ScreenName;
            }

            if (itemAccount != null)
            {
                // The "@" is always added, so an empty Account shows just "@".
                itemAccount.text = "@" + data.Account;
            }

            // ===== 本文 =====
            if (itemText != null)
            {
                // rich text と SpriteAsset を有効化してから差し込む（{emojiX} を絵文字に置換）
                itemText.richText = true;

                // Without an assigned asset, TMP falls back to its default sprite asset for the
                // sprite tags.
                if (emojiSpriteAsset != null)
                {
                    itemText.spriteAsset = emojiSpriteAsset;
                }

                string body;

                // An empty Post falls back to the Cond text, and a null Cond gives an empty body.
                if (!string.IsNullOrEmpty(data.Post))
                {
                    body = data.Post;
                }
                else
                {
                    body = data.Cond ?? string.Empty;
                }

                // {emojiX} を sprite タグへ置換してから入れる
                body = ReplaceEmojiTokensToTmpSpriteTags(body);

                itemText.text = body;

                // TMP's ForceMeshUpdate(true, true) rebuilds the mesh even when the object is
                // inactive and reparses the text, so the sprite tags are laid out now.
                itemText.ForceMeshUpdate(true, true);
            }

            // PostImage の差し込み
            if (itemImage != null)
            {
                // An empty PostImage or the value "None" hides the image slot.
                if (!string.IsNullOrEmpty(data.PostImage)
                    && data.PostImage != "None")
                {
                    // Resources/01/Z/ から PostImage 名の Sprite を読み込んで、見つかったら差し込む
                    Sprite sprite = Resources.Load<Sprite>("01/Z/" + data.PostImage);

                    // A failed Resources.Load returns null; the slot is hidden and a warning is
                    // logged instead of keeping an old sprite.
                    if (sprite != null)
                    {
                        itemImage.sprite = sprite;
                        itemImage.gameObject.SetActive(true);
                    }
                    else
                    {
                        Debug.LogWarning("ZItem: Resources/01/Z/" + data.PostImage + " が見つかりません");
                        itemImage.gameObject.SetActive(false);
                    }
                }
                else
                {
                    itemImage.gameObject.SetActive(false);
                }
            }

            // ==========================
            // 親（Wrap）側の整列を「再計算」
            // ==========================
            // LayoutGroup が付いていないときでもテキスト幅を取り直す
            if (itemName != null)
            {
                // Updates the name and account too, so their widths are current before the wrap is
                // rebuilt.
                itemName.ForceMeshUpdate();
            }

            if (itemAccount != null)
            {
                itemAccount.ForceMeshUpdate();
            }

            if (itemText != null)
            {
                itemText.ForceMeshUpdate();
            }

            // 全 Canvas のレイアウトを強制更新
            Canvas.ForceUpdateCanvases();

            // wrapRect（Name-Account-Text をまとめている親）を再計算
            if (wrapRect != null)
            {
                // Rebuilds the wrap after ForceUpdateCanvases so its height reflects the new text.
                LayoutRebuilder.ForceRebuildLayoutImmediate(wrapRect);
            }

            // ZItem 自体のサイズ変更を反映（postWrap 高さが確定した後）
            if (autoResize != null)
            {
                // Must come last: RefreshNow reads the wrap height that the lines above just
                // settled.
                autoResize.RefreshNow();
            }
        }

        /// <summary>
        /// 本文中の {emojiX} を Sprite 名 emojiX の TMP 埋め込みへ置換する
        /// </summary>
        private string ReplaceEmojiTokensToTmpSpriteTags(string src)
        {
            // Returns null or empty input unchanged.
            if (string.IsNullOrEmpty(src))
            {
                return src;
            }

            // "Hi {emoji3}!" becomes "Hi <sprite name=\"emoji3\">!", which shows the sprite named
            // emoji3.
            return EmojiTokenRegex.Replace(src, m => "<sprite name=\"emoji" + m.Groups[1].Value + "\">");
        }
    }
}
