/*
 * Cycles through the Profile rows from param.tbl, showing one heroine's profile fields, picture
 * and affection gauge at a time. Open reloads the rows and keeps the current index if it is still
 * valid. Refresh then draws that row and looks up its heroine's Love value and max flag in the
 * heroine table. The left and right taps move the index with wrap-around and redraw.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utage;

namespace UserScripts
{
    /// <summary>
    /// ヒロインの好感度・プロフィール画面
    /// Profile{} のプロフィールと Heroine{} の好感度（Love 0-100）をヒロインごとに表示し、左右で切り替える
    /// </summary>
    public class SlgLove : SlgBackView
    {
        [SerializeField] public Param param;

        [Header("UI")]
        [SerializeField] public Image heroineImage;
        [SerializeField] public TextMeshProUGUI nameText;
        [SerializeField] public TextMeshProUGUI profileText;
        [SerializeField] public TextMeshProUGUI birthdayText;
        [SerializeField] public TextMeshProUGUI seizaText;
        [SerializeField] public TextMeshProUGUI bloodText;
        [SerializeField] public TextMeshProUGUI heightText;
        [SerializeField] public TextMeshProUGUI weightText;
        [SerializeField] public TextMeshProUGUI secret1Text;
        [SerializeField] public TextMeshProUGUI secret2Text;
        [SerializeField] public TextMeshProUGUI secret3Text;

        [Header("Love")]
        [SerializeField] public Slider loveGauge;
        [SerializeField] public TextMeshProUGUI loveText;
        [SerializeField] public GameObject iconLoveMax;

        [SerializeField] public GameObject hotkey;

        // 画像の置き場（Resources/GirlsClub/<folder>/<Profile.Image>）
        private const string ImageFolder = "Profile";
        /// <summary>
        /// Upper bound for both the clamp on Love and the gauge's maxValue.
        /// </summary>
        private const int LoveMax = 100;

        private readonly List<ProfileData> profiles = new List<ProfileData>();
        /// <summary>
        /// Kept across openings, so reopening shows the same heroine as long as the row count still
        /// covers the index.
        /// </summary>
        private int currentIndex;

        public override void Open(UguiView prevView)
        {
            base.Open(prevView);
            LoadProfiles();
            Refresh();

            if (slg != null && slg.manual != null)
            {
                slg.manual.Show(this, hotkey);
            }
        }

        public void OnTapShiftLeft()
        {
            Shift(-1);
        }

        public void OnTapShiftRight()
        {
            Shift(1);
        }

        private void Shift(int delta)
        {
            if (profiles.Count == 0)
            {
                return;
            }

            // Adding Count before the modulo keeps the result non-negative. With 3 profiles, index
            // 0 and delta -1 give (0 - 1 + 3) % 3 = 2, and index 2 with delta 1 gives 0.
            currentIndex = (currentIndex + delta + profiles.Count) % profiles.Count;
            Refresh();
        }

        private void LoadProfiles()
        {
            profiles.Clear();
            if (param != null && param.tbl != null)
            {
                profiles.AddRange(param.tbl.GetProfileData());
            }

            // An index left over from a longer list, or from an empty list, resets to 0; Refresh
            // then returns early on an empty list.
            if (currentIndex < 0 || currentIndex >= profiles.Count)
            {
                currentIndex = 0;
            }
        }

        /// <summary>
        /// 表示中ヒロインの内容を更新
        /// </summary>
        public void Refresh()
        {
            if (profiles.Count == 0)
            {
                return;
            }

            ProfileData p = profiles[currentIndex];
            SetText(nameText, p.NameText);
            SetText(profileText, p.Profile);
            SetText(birthdayText, p.Barthday);
            SetText(seizaText, p.Seiza);
            SetText(bloodText, p.Blood);
            SetText(heightText, p.Height);
            SetText(weightText, p.Weight);
            SetText(secret1Text, p.Secret1);
            SetText(secret2Text, p.Secret2);
            SetText(secret3Text, p.Secret3);

            // When Image is empty or no sprite loads, the previous heroine's image stays on
            // screen.
            if (heroineImage != null && slg != null && !string.IsNullOrEmpty(p.Image))
            {
                Sprite sprite = slg.LoadSpriteSafe(p.Image, ImageFolder);
                if (sprite != null)
                {
                    heroineImage.sprite = sprite;
                }
            }

            RefreshLove(p.Heroine);
        }

        private void RefreshLove(string heroine)
        {
            // Defaults used when the heroine has no table entry: an empty gauge showing 0 and no
            // max icon.
            int love = 0;
            bool loveMax = false;

            HeroineData data;
            if (param != null && param.tbl != null && param.tbl.TryGetHeroineData(heroine, out data))
            {
                // Example: a stored Love of 130 shows as 100, and -5 shows as 0. The max icon
                // follows LoveMaxFlg, not whether the value reached 100.
                love = Mathf.Clamp(data.Love, 0, LoveMax);
                loveMax = data.LoveMaxFlg;
            }

            if (loveGauge != null)
            {
                loveGauge.minValue = 0f;
                loveGauge.maxValue = LoveMax;
                loveGauge.value = love;
            }

            SetText(loveText, love.ToString());

            if (iconLoveMax != null)
            {
                iconLoveMax.SetActive(loveMax);
            }
        }

        /// <summary>
        /// Skips unassigned fields and shows null values as empty text.
        /// </summary>
        private static void SetText(TextMeshProUGUI text, string value)
        {
            if (text != null)
            {
                text.text = value ?? "";
            }
        }
    }
}
