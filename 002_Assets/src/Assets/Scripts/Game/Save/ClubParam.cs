/*
 * Exposes the state of a club visit as typed properties: flags, counters, selections, card-game
 * and gauge-game values, food bonuses, and tuning thresholds. The values are named parameters on
 * the Utage ADV engine's Param. No value is kept in the component: every getter and setter goes
 * through the private Get/Set helpers at the end, which reach the engine through the Engine
 * property. When no engine is found, those helpers return 0, false, 0f or an empty string on reads
 * and do nothing on writes. A few members add logic on top. GetSelectHeroine turns the stored
 * heroine text into HeroineParam.Heroine. The club-time helpers add, consume, reset and measure
 * Time against TIME_MAX. Any other code that reads or writes the same parameter names sees and
 * changes the same values.
 */
using Utage;
using UtageExtensions;
using UnityEngine;


namespace UserScripts
{
    /// <summary>
    /// DisallowMultipleComponent lets Unity attach only one ClubParam to a GameObject, and
    /// AddComponentMenu lists it under the UtageCustom menu.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("UtageCustom/ClubParam")]
    public class ClubParam : MonoBehaviour
    {
        #region --- Defines ---

        /// <summary>
        /// Parameter names passed to the engine's Param. Each property is bound to exactly one of
        /// these strings, so renaming or mistyping a value points that property at a different
        /// parameter. Lower-case names hold per-visit state; upper-case names hold prices, lines,
        /// limits and the initial time.
        /// </summary>
        private static class Keys
        {
            public const string In = "club_in";
            public const string ClubInit = "club_init";
            public const string ClubSkip = "club_skip";
            public const string ClubEntry = "club_entry";
            public const string ClubVip = "club_vip";
            public const string ClubVipPrice = "CLUB_VIP_PRICE";

            public const string ClubExtend = "club_extend";
            public const string ClubExtendCount = "club_extend_count";
            public const string ClubExtendDrink = "club_extend_drink";
            public const string ClubExtendPrice = "CLUB_EXTEND_PRICE";
            public const string ClubResultMoney = "club_result_money";
            public const string ClubResultLovePoint = "club_result_lovepoint";
            public const string ClubResultAfter = "club_result_after";

            public const string ClubSelectHeroine = "club_select_heroine";
            public const string ClubSelectDrink = "club_select_drink";
            public const string ClubSelectFood = "club_select_food";
            public const string ClubSelectPresent = "club_select_present";
            public const string ClubCount = "club_count";
            public const string ClubDrinkCount = "club_drink_count";
            public const string ClubSake = "club_sake";
            public const string ClubTalkComb = "club_talk_comb";
            public const string ClubTalkFood = "club_talk_food";

            public const string ClubGameType = "club_game_type";

            /// <summary>
            /// Card-game keys share the club_gameA_ prefix and the gauge-game keys below use
            /// club_gameB_, so values of the two games are stored apart.
            /// </summary>
            public const string ClubGameA_CardPlayerTurnCount = "club_gameA_card_player_turn_count";
            public const string ClubGameA_CardPlayer = "club_gameA_card_player";
            public const string ClubGameA_CardHeroine = "club_gameA_card_heroine";
            public const string ClubGameA_ClubHintNo = "club_gameA_club_hint_no";
            public const string ClubGameA_ClubHintDir = "club_gameA_club_hint_dir";
            public const string ClubGameA_ClubHintTruth = "club_gameA_club_hint_truth";
            public const string ClubGameA_ClubRound = "club_gameA_club_round";
            public const string ClubGameA_ClubPlayerCard = "club_gameA_club_player_card";
            public const string ClubGameA_ClubHeroineCard = "club_gameA_club_heroine_card";
            public const string ClubGameA_ClubHintHeroineNo = "club_gameA_club_hint_heroine_no";
            public const string ClubGameA_ClubHintHeroineTruth = "club_gameA_club_hint_heroine_truth";
            public const string ClubGameA_ClubHintHeroineStyle = "club_gameA_club_hint_heroine_style";
            public const string ClubGameA_ClubHintHeroineLieLevel = "club_gameA_club_hint_heroine_lie_level";
            public const string ClubGameA_ClubHintHeroineFaceShow = "club_gameA_club_hint_heroine_face_show";
            public const string ClubGameA_ClubHintHeroineFaceId = "club_gameA_club_hint_heroine_face_id";
            public const string ClubGameA_HintCaller = "club_gameA_hint_caller";

            public const string ClubGameB_Affection = "club_gameB_affection";
            public const string ClubGameB_SelectText = "club_gameB_select_text";
            public const string ClubGameB_PlayerGauge = "club_gameB_player_gauge";
            public const string ClubGameB_HeroineGauge = "club_gameB_heroine_gauge";
            public const string ClubGameB_LastDamage = "club_gameB_last_damage";
            public const string ClubGameB_LastConsume = "club_gameB_last_consume";
            public const string ClubGameB_Result = "club_gameB_result";
            public const string ClubGameB_Phase = "club_gameB_phase";

            /// <summary>
            /// Upper-case like the other thresholds although it sits among the gameB keys; it backs
            /// DEISUI_LINE.
            /// </summary>
            public const string ClubDeisuiLine = "CLUB_DEISUI_LINE";

            public const string ClubYoi = "club_yoi";
            public const string ClubTokimeki = "club_tokimeki";
            public const string ClubHeroineYoi = "club_heroine_yoi";
            public const string ClubHeroineLoveCount = "club_heroine_lovecount";
            public const string ClubTime = "club_time";
            public const string ClubPresent = "club_present";
            public const string ClubFood = "club_food";
            public const string ClubPresentCount = "club_present_count";
            public const string ClubFoodCount = "club_food_count";

            public const string ClubYoiFlg = "club_yoi_flg";
            public const string ClubDeisuiFlg = "club_deisui_flg";
            public const string ClubTokimekiFlg = "club_tokimeki_flg";
            public const string ClubHeroineYoiFlg = "club_heroine_yoi_flg";

            /// <summary>
            /// Limits and lines read by the properties of the same names. Of these, only TIME_MAX
            /// is used by logic in this class, in the club-time helpers.
            /// </summary>
            public const string ClubYoiMax = "CLUB_YOI_MAX";
            public const string ClubYoiLine = "CLUB_YOI_LINE";
            public const string ClubYoi2Line = "CLUB_YOI2_LINE";
            public const string ClubTokimekiLine = "CLUB_TOKIMEKI_LINE";
            public const string ClubTokimekiLine0 = "CLUB_TOKIMEKI_LINE0";
            public const string ClubTokimekiLine1 = "CLUB_TOKIMEKI_LINE1";
            public const string ClubTokimekiLine2 = "CLUB_TOKIMEKI_LINE2";
            public const string ClubTokimekiLine3 = "CLUB_TOKIMEKI_LINE3";
            public const string ClubTokimekiLine4 = "CLUB_TOKIMEKI_LINE4";
            public const string ClubTokimekiLine5 = "CLUB_TOKIMEKI_LINE5";
            public const string ClubHeroineYoiLine = "CLUB_HEROINE_YOI_LINE";
            public const string ClubHeroineLoveCountMax = "CLUB_HEROINE_LOVECOUNT_MAX";
            public const string ClubTimeMax = "CLUB_TIME_MAX";
            public const string ClubTimeInit = "CLUB_TIME_INIT";
            public const string ClubTokimekiAfter1 = "CLUB_TOKIMEKI_AFTER1";
            public const string ClubTokimekiAfter2 = "CLUB_TOKIMEKI_AFTER2";
            public const string ClubTokimekiAfter3 = "CLUB_TOKIMEKI_AFTER3";
            public const string ClubTokimekiAfter4 = "CLUB_TOKIMEKI_AFTER4";
            public const string ClubTokimekiAfter5 = "CLUB_TOKIMEKI_AFTER5";

            /// <summary>
            /// Item-use flags are plain booleans that stay as last written until something sets
            /// them again.
            /// </summary>
            public const string ClubItemWakaru = "club_item_wakaru";
            public const string ClubItemWakarukamo = "club_item_wakarukamo";
            public const string ClubItemKousui = "club_item_kousui";
            public const string ClubItemUkon = "club_item_ukon";

            /// <summary>
            /// Food bonus keys are read and written as floats, unlike the int counters above.
            /// </summary>
            public const string ClubFoodTalk1LovePoint = "club_food_talk1_lovepoint";
            public const string ClubFoodTalk1Tokimeki = "club_food_talk1_tokimeki";
            public const string ClubFoodTalk3LovePoint = "club_food_talk3_lovepoint";
            public const string ClubFoodTalk3Tokimeki = "club_food_talk3_tokimeki";
            public const string ClubFoodSkinshipLovePoint = "club_food_skinship_lovepoint";
            public const string ClubFoodSkinshipTokimeki = "club_food_skinship_tokimeki";
            public const string ClubFoodHeroineYoi = "club_food_heroine_yoi";
            public const string ClubFoodYoi = "club_food_yoi";
        }

        #endregion

        /// <summary>
        /// ADVエンジン
        /// 登録がなければFindで探す
        /// </summary>
        [SerializeField]
        protected AdvEngine engine;
        /// <summary>
        /// Every accessor goes through this property, which passes the serialized engine field by
        /// reference to the UtageExtensions helper. A null result turns reads into defaults and
        /// writes into no-ops.
        /// </summary>
        public AdvEngine Engine
        {
            get { return this.GetAdvEngineCacheFindIfMissing(ref engine); }
        }

        /// <summary>
        /// 入店したかフラグ
        /// </summary>
        public bool In
        {
            // Like every property below, the getter reads and the setter writes the engine
            // parameter at once, with no local copy, so a value written elsewhere shows up on the
            // next read.
            get { return GetBool(Keys.In); }
            set { SetBool(Keys.In, value); }
        }

        /// <summary>
        /// 初期化するかのフラグ
        /// </summary>
        public bool Init
        {
            get { return GetBool(Keys.ClubInit); }
            set { SetBool(Keys.ClubInit, value); }
        }

        /// <summary>
        /// スキップフラグ
        /// </summary>
        public bool Skip
        {
            get { return GetBool(Keys.ClubSkip); }
            set { SetBool(Keys.ClubSkip, value); }
        }

        /// <summary>
        /// 新規エントリーかフラグ
        /// </summary>
        public bool Entry
        {
            get { return GetBool(Keys.ClubEntry); }
            set { SetBool(Keys.ClubEntry, value); }
        }

        /// <summary>
        /// VIPコースかフラグ
        /// </summary>
        public bool Vip
        {
            get { return GetBool(Keys.ClubVip); }
            set { SetBool(Keys.ClubVip, value); }
        }

        /// <summary>
        /// VIPコース料金
        /// </summary>
        public int VIP_PRICE
        {
            // Stored under an upper-case key, apart from the Vip flag; the class only stores this
            // price and deducts it from nothing.
            get { return GetInt(Keys.ClubVipPrice); }
            set { SetInt(Keys.ClubVipPrice, value); }
        }

        /// <summary>
        /// 延長料金かフラグ
        /// </summary>
        public bool Extend
        {
            // Independent of ExtendCount and ExtendPrice; setting the flag changes neither number.
            get { return GetBool(Keys.ClubExtend); }
            set { SetBool(Keys.ClubExtend, value); }
        }

        /// <summary>
        /// 延長回数
        /// </summary>
        public int ExtendCount
        {
            get { return GetInt(Keys.ClubExtendCount); }
            set { SetInt(Keys.ClubExtendCount, value); }
        }

        /// <summary>
        /// A separate boolean from Extend; writing one leaves the other unchanged.
        /// </summary>
        public bool ExtendDrink
        {
            get { return GetBool(Keys.ClubExtendDrink); }
            set { SetBool(Keys.ClubExtendDrink, value); }
        }

        /// <summary>
        /// 延長料金
        /// </summary>
        public int ExtendPrice
        {
            get { return GetInt(Keys.ClubExtendPrice); }
            set { SetInt(Keys.ClubExtendPrice, value); }
        }

        /// <summary>
        /// 売上
        /// </summary>
        public int ResultMoney
        {
            get { return GetInt(Keys.ClubResultMoney); }
            set { SetInt(Keys.ClubResultMoney, value); }
        }

        /// <summary>
        /// 同伴売上
        /// </summary>
        public int ResultLovePoint
        {
            get { return GetInt(Keys.ClubResultLovePoint); }
            set { SetInt(Keys.ClubResultLovePoint, value); }
        }

        /// <summary>
        /// アフター成功かフラグ
        /// </summary>
        public bool ResultAfter
        {
            get { return GetBool(Keys.ClubResultAfter); }
            set { SetBool(Keys.ClubResultAfter, value); }
        }

        /// <summary>
        /// Raw text as stored. GetSelectHeroine gives the enum form and tolerates blanks and letter
        /// case.
        /// </summary>
        public string SelectHeroine
        {
            get { return GetStr(Keys.ClubSelectHeroine); }
            set { SetStr(Keys.ClubSelectHeroine, value); }
        }
        public string SelectDrink
        {
            get { return GetStr(Keys.ClubSelectDrink); }
            set { SetStr(Keys.ClubSelectDrink, value); }
        }
        public string SelectFood
        {
            get { return GetStr(Keys.ClubSelectFood); }
            set { SetStr(Keys.ClubSelectFood, value); }
        }
        public string SelectPresent
        {
            get { return GetStr(Keys.ClubSelectPresent); }
            set { SetStr(Keys.ClubSelectPresent, value); }
        }

        /// <summary>
        /// Maps the stored heroine text onto HeroineParam.Heroine, falling back to A. Callers
        /// cannot tell a real A from a fallback.
        /// </summary>
        public HeroineParam.Heroine GetSelectHeroine()
        {
            string raw = SelectHeroine;
            // A null, empty or whitespace-only value, which is also what a missing engine yields,
            // gives A.
            if (string.IsNullOrWhiteSpace(raw)) return HeroineParam.Heroine.A;

            HeroineParam.Heroine parsed;
            // Trimmed and parsed case-insensitively against the enum names, so " b " becomes "b"
            // and then Heroine.B. Enum.TryParse also accepts numeric text, so "1" parses to B as
            // well.
            if (System.Enum.TryParse(raw.Trim(), true, out parsed)) return parsed;

            // Text matching no enum name, such as "D", also gives A.
            return HeroineParam.Heroine.A;
        }

        /// <summary>
        /// クラブでの滞在回数
        /// </summary>
        public int Count
        {
            // Stay count and the per-stay counters below are plain ints; nothing in this class
            // increments them.
            get { return GetInt(Keys.ClubCount); }
            set { SetInt(Keys.ClubCount, value); }
        }

        /// <summary>
        /// 飲んだ回数
        /// </summary>
        public int DrinkCount
        {
            get { return GetInt(Keys.ClubDrinkCount); }
            set { SetInt(Keys.ClubDrinkCount, value); }
        }

        /// <summary>
        /// 知ってた度
        /// </summary>
        public int Sake
        {
            get { return GetInt(Keys.ClubSake); }
            set { SetInt(Keys.ClubSake, value); }
        }

        /// <summary>
        /// 会話コンボ数
        /// </summary>
        public int TalkComb
        {
            get { return GetInt(Keys.ClubTalkComb); }
            set { SetInt(Keys.ClubTalkComb, value); }
        }

        /// <summary>
        /// 食事会話回数
        /// </summary>
        public int TalkFood
        {
            get { return GetInt(Keys.ClubTalkFood); }
            set { SetInt(Keys.ClubTalkFood, value); }
        }

        /// <summary>
        /// ゲーム種別
        /// </summary>
        public int GameType
        {
            // An int selector kept apart from the gameA and gameB values; the class attaches no
            // meaning to its numbers.
            get { return GetInt(Keys.ClubGameType); }
            set { SetInt(Keys.ClubGameType, value); }
        }

        /// <summary>
        /// ゲームA（カード）: カードを出した回数
        /// </summary>
        public int GameA_CardPlayerTurnCount
        {
            // Card-game turn counter; like every setter here, it accepts any int, including
            // negatives.
            get { return GetInt(Keys.ClubGameA_CardPlayerTurnCount); }
            set { SetInt(Keys.ClubGameA_CardPlayerTurnCount, value); }
        }

        public int GameA_CardPlayer
        {
            get { return GetInt(Keys.ClubGameA_CardPlayer); }
            set { SetInt(Keys.ClubGameA_CardPlayer, value); }
        }

        public int GameA_CardHeroine
        {
            get { return GetInt(Keys.ClubGameA_CardHeroine); }
            set { SetInt(Keys.ClubGameA_CardHeroine, value); }
        }

        public int GameA_ClubHintNo
        {
            get { return GetInt(Keys.ClubGameA_ClubHintNo); }
            set { SetInt(Keys.ClubGameA_ClubHintNo, value); }
        }

        public int GameA_ClubHintDir
        {
            get { return GetInt(Keys.ClubGameA_ClubHintDir); }
            set { SetInt(Keys.ClubGameA_ClubHintDir, value); }
        }

        /// <summary>
        /// The truth flag is a separate boolean parameter from the hint number and direction, so
        /// writing a new hint number keeps the previous truth value.
        /// </summary>
        public bool GameA_ClubHintTruth
        {
            get { return GetBool(Keys.ClubGameA_ClubHintTruth); }
            set { SetBool(Keys.ClubGameA_ClubHintTruth, value); }
        }

        public int GameA_ClubRound
        {
            get { return GetInt(Keys.ClubGameA_ClubRound); }
            set { SetInt(Keys.ClubGameA_ClubRound, value); }
        }

        public int GameA_ClubPlayerCard
        {
            get { return GetInt(Keys.ClubGameA_ClubPlayerCard); }
            set { SetInt(Keys.ClubGameA_ClubPlayerCard, value); }
        }

        public int GameA_ClubHeroineCard
        {
            get { return GetInt(Keys.ClubGameA_ClubHeroineCard); }
            set { SetInt(Keys.ClubGameA_ClubHeroineCard, value); }
        }

        public int GameA_ClubHintHeroineNo
        {
            get { return GetInt(Keys.ClubGameA_ClubHintHeroineNo); }
            set { SetInt(Keys.ClubGameA_ClubHintHeroineNo, value); }
        }

        /// <summary>
        /// The heroine-side hint fields mirror the player-side ones, with style, lie level and face
        /// values added; each is its own parameter.
        /// </summary>
        public bool GameA_ClubHintHeroineTruth
        {
            get { return GetBool(Keys.ClubGameA_ClubHintHeroineTruth); }
            set { SetBool(Keys.ClubGameA_ClubHintHeroineTruth, value); }
        }

        public int GameA_ClubHintHeroineStyle
        {
            get { return GetInt(Keys.ClubGameA_ClubHintHeroineStyle); }
            set { SetInt(Keys.ClubGameA_ClubHintHeroineStyle, value); }
        }

        public int GameA_ClubHintHeroineLieLevel
        {
            get { return GetInt(Keys.ClubGameA_ClubHintHeroineLieLevel); }
            set { SetInt(Keys.ClubGameA_ClubHintHeroineLieLevel, value); }
        }

        public bool GameA_ClubHintHeroineFaceShow
        {
            get { return GetBool(Keys.ClubGameA_ClubHintHeroineFaceShow); }
            set { SetBool(Keys.ClubGameA_ClubHintHeroineFaceShow, value); }
        }

        public int GameA_ClubHintHeroineFaceId
        {
            get { return GetInt(Keys.ClubGameA_ClubHintHeroineFaceId); }
            set { SetInt(Keys.ClubGameA_ClubHintHeroineFaceId, value); }
        }

        public int GameA_HintCaller
        {
            get { return GetInt(Keys.ClubGameA_HintCaller); }
            set { SetInt(Keys.ClubGameA_HintCaller, value); }
        }

        public int GameB_Affection
        {
            get { return GetInt(Keys.ClubGameB_Affection); }
            set { SetInt(Keys.ClubGameB_Affection, value); }
        }

        /// <summary>
        /// Select text, result and phase of the gauge game are strings; with no engine they read as
        /// an empty string.
        /// </summary>
        public string GameB_SelectText
        {
            get { return GetStr(Keys.ClubGameB_SelectText); }
            set { SetStr(Keys.ClubGameB_SelectText, value); }
        }

        /// <summary>
        /// The gauges, last damage and last consume are independent ints; this class does not
        /// subtract damage from a gauge.
        /// </summary>
        public int GameB_PlayerGauge
        {
            get { return GetInt(Keys.ClubGameB_PlayerGauge); }
            set { SetInt(Keys.ClubGameB_PlayerGauge, value); }
        }

        public int GameB_HeroineGauge
        {
            get { return GetInt(Keys.ClubGameB_HeroineGauge); }
            set { SetInt(Keys.ClubGameB_HeroineGauge, value); }
        }

        public int GameB_LastDamage
        {
            get { return GetInt(Keys.ClubGameB_LastDamage); }
            set { SetInt(Keys.ClubGameB_LastDamage, value); }
        }

        public int GameB_LastConsume
        {
            get { return GetInt(Keys.ClubGameB_LastConsume); }
            set { SetInt(Keys.ClubGameB_LastConsume, value); }
        }

        public string GameB_Result
        {
            get { return GetStr(Keys.ClubGameB_Result); }
            set { SetStr(Keys.ClubGameB_Result, value); }
        }

        public string GameB_Phase
        {
            get { return GetStr(Keys.ClubGameB_Phase); }
            set { SetStr(Keys.ClubGameB_Phase, value); }
        }

        /// <summary>
        /// Food bonuses are floats. A missing engine reads them as 0f, so a multiplier taken from
        /// here becomes zero rather than one.
        /// </summary>
        public float FoodTalk1LovePoint
        {
            get { return GetFloat(Keys.ClubFoodTalk1LovePoint); }
            set { SetFloat(Keys.ClubFoodTalk1LovePoint, value); }
        }

        public float FoodTalk1Tokimeki
        {
            get { return GetFloat(Keys.ClubFoodTalk1Tokimeki); }
            set { SetFloat(Keys.ClubFoodTalk1Tokimeki, value); }
        }

        public float FoodTalk3LovePoint
        {
            get { return GetFloat(Keys.ClubFoodTalk3LovePoint); }
            set { SetFloat(Keys.ClubFoodTalk3LovePoint, value); }
        }

        public float FoodTalk3Tokimeki
        {
            get { return GetFloat(Keys.ClubFoodTalk3Tokimeki); }
            set { SetFloat(Keys.ClubFoodTalk3Tokimeki, value); }
        }

        public float FoodSkinshipLovePoint
        {
            get { return GetFloat(Keys.ClubFoodSkinshipLovePoint); }
            set { SetFloat(Keys.ClubFoodSkinshipLovePoint, value); }
        }

        public float FoodSkinshipTokimeki
        {
            get { return GetFloat(Keys.ClubFoodSkinshipTokimeki); }
            set { SetFloat(Keys.ClubFoodSkinshipTokimeki, value); }
        }

        public float FoodHeroineYoi
        {
            get { return GetFloat(Keys.ClubFoodHeroineYoi); }
            set { SetFloat(Keys.ClubFoodHeroineYoi, value); }
        }

        public float FoodYoi
        {
            get { return GetFloat(Keys.ClubFoodYoi); }
            set { SetFloat(Keys.ClubFoodYoi, value); }
        }

        /// <summary>
        /// 酔い数値
        /// </summary>
        public int Yoi
        {
            // The setter stores any int. Nothing here clamps Yoi to YOI_MAX or sets YoiFlg and
            // DeisuiFlg from the lines, so code that changes Yoi decides those flags itself.
            get { return GetInt(Keys.ClubYoi); }
            set { SetInt(Keys.ClubYoi, value); }
        }

        /// <summary>
        /// ときめき数値
        /// </summary>
        public int Tokimeki
        {
            get { return GetInt(Keys.ClubTokimeki); }
            set { SetInt(Keys.ClubTokimeki, value); }
        }

        /// <summary>
        /// ヒロインの酔い数値
        /// </summary>
        public int HeroineYoi
        {
            get { return GetInt(Keys.ClubHeroineYoi); }
            set { SetInt(Keys.ClubHeroineYoi, value); }
        }

        /// <summary>
        /// ヒロインの好感度（数値）
        /// </summary>
        public int HeroineLoveCount
        {
            // Not limited to HEROINE_LOVECOUNT_MAX by this setter; the limit is a separate
            // parameter.
            get { return GetInt(Keys.ClubHeroineLoveCount); }
            set { SetInt(Keys.ClubHeroineLoveCount, value); }
        }

        /// <summary>
        /// クラブでの滞在時間
        /// </summary>
        public int Time
        {
            // Writing Time directly skips the clamping done in AddClubTime, so a direct write can
            // leave it below zero or above TIME_MAX.
            get { return GetInt(Keys.ClubTime); }
            set { SetInt(Keys.ClubTime, value); }
        }

        /// <summary>
        /// プレゼント済みかフラグ
        /// </summary>
        public bool Present
        {
            // Present and Food are done-flags kept apart from PresentCount and FoodCount; setting
            // a flag does not change the count.
            get { return GetBool(Keys.ClubPresent); }
            set { SetBool(Keys.ClubPresent, value); }
        }

        /// <summary>
        /// 食事済みかフラグ
        /// </summary>
        public bool Food
        {
            get { return GetBool(Keys.ClubFood); }
            set { SetBool(Keys.ClubFood, value); }
        }

        /// <summary>
        /// プレゼントを開けた回数
        /// </summary>
        public int PresentCount
        {
            get { return GetInt(Keys.ClubPresentCount); }
            set { SetInt(Keys.ClubPresentCount, value); }
        }

        /// <summary>
        /// 食事した回数
        /// </summary>
        public int FoodCount
        {
            get { return GetInt(Keys.ClubFoodCount); }
            set { SetInt(Keys.ClubFoodCount, value); }
        }

        /// <summary>
        /// 酔い状態フラグ
        /// </summary>
        public bool YoiFlg
        {
            // The four state flags are stored booleans, not values computed from Yoi, Tokimeki or
            // HeroineYoi against their lines.
            get { return GetBool(Keys.ClubYoiFlg); }
            set { SetBool(Keys.ClubYoiFlg, value); }
        }

        /// <summary>
        /// 泥酔状態フラグ
        /// </summary>
        public bool DeisuiFlg
        {
            get { return GetBool(Keys.ClubDeisuiFlg); }
            set { SetBool(Keys.ClubDeisuiFlg, value); }
        }

        /// <summary>
        /// ときめき状態フラグ
        /// </summary>
        public bool TokimekiFlg
        {
            get { return GetBool(Keys.ClubTokimekiFlg); }
            set { SetBool(Keys.ClubTokimekiFlg, value); }
        }

        /// <summary>
        /// ヒロインの酔い状態フラグ
        /// </summary>
        public bool HeroineYoiFlg
        {
            get { return GetBool(Keys.ClubHeroineYoiFlg); }
            set { SetBool(Keys.ClubHeroineYoiFlg, value); }
        }

        /// <summary>
        /// アイテム「わかる」使用
        /// </summary>
        public bool ItemWakaru
        {
            get { return GetBool(Keys.ClubItemWakaru); }
            set { SetBool(Keys.ClubItemWakaru, value); }
        }
        /// <summary>
        /// アイテム「わかるかも(杯数に+1)」使用
        /// </summary>
        public bool ItemWakarukamo
        {
            get { return GetBool(Keys.ClubItemWakarukamo); }
            set { SetBool(Keys.ClubItemWakarukamo, value); }
        }
        /// <summary>
        /// アイテム「強酒」使用
        /// </summary>
        public bool ItemKousui
        {
            get { return GetBool(Keys.ClubItemKousui); }
            set { SetBool(Keys.ClubItemKousui, value); }
        }
        /// <summary>
        /// アイテム「ウコン」使用
        /// </summary>
        public bool ItemUkon
        {
            get { return GetBool(Keys.ClubItemUkon); }
            set { SetBool(Keys.ClubItemUkon, value); }
        }

        /// <summary>
        /// 酔い度MAX
        /// </summary>
        public int YOI_MAX
        {
            // Stored limit only; no setter in this class compares against it.
            get { return GetInt(Keys.ClubYoiMax); }
            set { SetInt(Keys.ClubYoiMax, value); }
        }

        /// <summary>
        /// 酔いライン
        /// </summary>
        public int YOI_LINE
        {
            get { return GetInt(Keys.ClubYoiLine); }
            set { SetInt(Keys.ClubYoiLine, value); }
        }

        /// <summary>
        /// 酔いライン（二段階目）
        /// </summary>
        public int YOI2_LINE
        {
            get { return GetInt(Keys.ClubYoi2Line); }
            set { SetInt(Keys.ClubYoi2Line, value); }
        }
        
        /// <summary>
        /// 泥酔ライン
        /// </summary>
        public int DEISUI_LINE
        {
            get { return GetInt(Keys.ClubDeisuiLine); }
            set { SetInt(Keys.ClubDeisuiLine, value); }
        }

        /// <summary>
        /// ときめきライン
        /// </summary>
        public int TOKIMEKI_LINE
        {
            get { return GetInt(Keys.ClubTokimekiLine); }
            set { SetInt(Keys.ClubTokimekiLine, value); }
        }

        /// <summary>
        /// The six numbered lines are separate parameters from TOKIMEKI_LINE. Nothing in this class
        /// reads them or orders them, so any rising order among them is up to whoever sets them.
        /// </summary>
        public int TOKIMEKI_LINE0
        {
            get { return GetInt(Keys.ClubTokimekiLine0); }
            set { SetInt(Keys.ClubTokimekiLine0, value); }
        }
        public int TOKIMEKI_LINE1
        {
            get { return GetInt(Keys.ClubTokimekiLine1); }
            set { SetInt(Keys.ClubTokimekiLine1, value); }
        }
        public int TOKIMEKI_LINE2
        {
            get { return GetInt(Keys.ClubTokimekiLine2); }
            set { SetInt(Keys.ClubTokimekiLine2, value); }
        }
        public int TOKIMEKI_LINE3
        {
            get { return GetInt(Keys.ClubTokimekiLine3); }
            set { SetInt(Keys.ClubTokimekiLine3, value); }
        }
        public int TOKIMEKI_LINE4
        {
            get { return GetInt(Keys.ClubTokimekiLine4); }
            set { SetInt(Keys.ClubTokimekiLine4, value); }
        }
        public int TOKIMEKI_LINE5
        {
            get { return GetInt(Keys.ClubTokimekiLine5); }
            set { SetInt(Keys.ClubTokimekiLine5, value); }
        }

        /// <summary>
        /// ヒロインの酔いライン
        /// </summary>
        public int HEROINE_YOI_LINE
        {
            // Stored line for HeroineYoi; HeroineYoiFlg is not derived from it here.
            get { return GetInt(Keys.ClubHeroineYoiLine); }
            set { SetInt(Keys.ClubHeroineYoiLine, value); }
        }

        /// <summary>
        /// 好感度(数値)の上限
        /// </summary>
        public int HEROINE_LOVECOUNT_MAX
        {
            get { return GetInt(Keys.ClubHeroineLoveCountMax); }
            set { SetInt(Keys.ClubHeroineLoveCountMax, value); }
        }

        /// <summary>
        /// クラブ滞在時間の上限
        /// </summary>
        public int TIME_MAX
        {
            // The club-time helpers read this limit; a value of zero or less means they treat the
            // time as having no upper bound.
            get { return GetInt(Keys.ClubTimeMax); }
            set { SetInt(Keys.ClubTimeMax, value); }
        }

        /// <summary>
        /// クラブ滞在時間の初期値
        /// </summary>
        public int TIME_INIT
        {
            // Stored initial value only; ResetClubTimeToMax uses TIME_MAX, not this.
            get { return GetInt(Keys.ClubTimeInit); }
            set { SetInt(Keys.ClubTimeInit, value); }
        }

        /// <summary>
        /// Five numbered values read by nothing in this class; they are only stored and returned.
        /// </summary>
        public int TOKIMEKI_AFTER1
        {
            get { return GetInt(Keys.ClubTokimekiAfter1); }
            set { SetInt(Keys.ClubTokimekiAfter1, value); }
        }
        public int TOKIMEKI_AFTER2
        {
            get { return GetInt(Keys.ClubTokimekiAfter2); }
            set { SetInt(Keys.ClubTokimekiAfter2, value); }
        }
        public int TOKIMEKI_AFTER3
        {
            get { return GetInt(Keys.ClubTokimekiAfter3); }
            set { SetInt(Keys.ClubTokimekiAfter3, value); }
        }
        public int TOKIMEKI_AFTER4
        {
            get { return GetInt(Keys.ClubTokimekiAfter4); }
            set { SetInt(Keys.ClubTokimekiAfter4, value); }
        }
        public int TOKIMEKI_AFTER5
        {
            get { return GetInt(Keys.ClubTokimekiAfter5); }
            set { SetInt(Keys.ClubTokimekiAfter5, value); }
        }

        /// <summary>
        /// クラブ滞在時間を加算/減算（クランプあり）
        /// </summary>
        /// <param name="delta">増減する分数</param>
        /// <returns>補正後の滞在時間</returns>
        public int AddClubTime(int delta, bool clamp = true)
        {
            // The sum is taken in long so that Time + delta cannot wrap; for example, int.MaxValue
            // + 1 stays positive here.
            long next = (long)Time + delta;
            // Without clamping, only the int range limits the result, so the time can go negative
            // or past TIME_MAX.
            if (!clamp)
            {
                // Saturates instead of wrapping: a sum above int.MaxValue is stored as
                // int.MaxValue, and one below int.MinValue as int.MinValue.
                int unclamped = next > int.MaxValue ? int.MaxValue : next < int.MinValue ? int.MinValue : (int)next;
                Time = unclamped;
                return Time;
            }

            // Clamped range is 0 to TIME_MAX. When TIME_MAX is zero or negative it is treated as
            // unset and the upper bound becomes int.MaxValue.
            int max = TIME_MAX;
            int lower = 0;
            int upper = max > 0 ? max : int.MaxValue;
            // The long converts to float for Mathf.Clamp and is cast back to int. With Time 50 and
            // TIME_MAX 60, a delta of 20 gives 70, clamped to 60; a delta of -80 gives -30,
            // clamped to 0.
            int clamped = (int)Mathf.Clamp(next, lower, upper);
            Time = clamped;
            // Returns Time read back from the engine rather than the local value, so with no
            // engine it returns 0.
            return Time;
        }

        /// <summary>
        /// クラブ滞在時間を消費する（0未満にはしない）
        /// </summary>
        /// <param name="cost">消費する分数（正の値）</param>
        public bool TryConsumeClubTime(int cost)
        {
            // A zero or negative cost succeeds without touching Time, so this method can never add
            // time.
            if (cost <= 0)
                return true;
            // Not enough time: returns false and leaves Time unchanged. With Time 30, a cost of 40
            // fails; with no engine Time reads 0, so any positive cost fails.
            if (Time < cost)
                return false;
            // After the check above, Time - cost is at least 0; Mathf.Max keeps the stored value
            // non-negative. With Time 30 and a cost of 10, Time becomes 20.
            Time = Mathf.Max(0, Time - cost);
            return true;
        }

        /// <summary>
        /// クラブ滞在時間を上限までリセット
        /// </summary>
        public void ResetClubTimeToMax()
        {
            // Sets Time to TIME_MAX only when that limit is positive; otherwise Time keeps its
            // current value.
            int max = TIME_MAX;
            if (max > 0)
                Time = max;
        }

        /// <summary>
        /// クラブ滞在時間の割合（0〜1）
        /// </summary>
        public float ClubTimeRatio
        {
            get
            {
                // Returns 0 when TIME_MAX is not positive, which also avoids dividing by zero.
                int max = TIME_MAX;
                if (max <= 0) return 0f;
                // Float division then clamped to 0..1: Time 45 of 60 gives 0.75, a direct write of
                // 90 still gives 1, and a negative Time gives 0.
                return Mathf.Clamp01((float)Time / max);
            }
        }

        /// <summary>
        /// True at zero or below, and also whenever no engine is found, because Time then reads 0.
        /// </summary>
        public bool IsClubTimeEmpty => Time <= 0;
        public bool IsClubTimeFull
        {
            get
            {
                // False whenever TIME_MAX is not positive, even though AddClubTime then allows
                // time to grow without a bound.
                int max = TIME_MAX;
                return max > 0 && Time >= max;
            }
        }


        #region --- アクセサ ---
        /// <summary>
        /// Shared by all int properties. A missing engine gives 0 instead of an exception, so
        /// callers cannot tell an unset engine from a stored zero.
        /// </summary>
        private int GetInt(string key)
        {
            if (this.Engine == null) return 0;
            return this.Engine.Param.GetParameterInt(key);
        }
        private void SetInt(string key, int value)
        {
            // Writes are dropped silently when no engine is found; the following read returns the
            // default, not the value just written.
            if (this.Engine == null) return;
            this.Engine.Param.SetParameterInt(key, value);
        }
        private bool GetBool(string key)
        {
            if (this.Engine == null) return false;
            return this.Engine.Param.GetParameterBoolean(key);
        }
        private void SetBool(string key, bool value)
        {
            if (this.Engine == null) return;
            this.Engine.Param.SetParameterBoolean(key, value);
        }
        private string GetStr(string key)
        {
            // An empty string, not null, comes back without an engine, which GetSelectHeroine
            // treats as blank.
            if (this.Engine == null) return string.Empty;
            return this.Engine.Param.GetParameterString(key);
        }
        private void SetStr(string key, string value)
        {
            if (this.Engine == null) return;
            this.Engine.Param.SetParameterString(key, value);
        }
        private float GetFloat(string key)
        {
            // The float accessors follow the same null-engine rule and return 0f.
            if (this.Engine == null) return 0f;
            return this.Engine.Param.GetParameterFloat(key);
        }
        private void SetFloat(string key, float value)
        {
            if (this.Engine == null) return;
            this.Engine.Param.SetParameterFloat(key, value);
        }
        #endregion
    }
}
