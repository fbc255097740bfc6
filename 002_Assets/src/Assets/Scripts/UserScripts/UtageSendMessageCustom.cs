/*
 * Handles UTAGE SendMessage commands for the game. OnDoCommand matches the trimmed command name
 * and passes the arguments to handlers that open dialogs, toggle UI, start club games, request
 * selection shuffles or set macro parameters in Engine.Param. Live2D parameter commands parse
 * "key=value" text from Arg3 to Arg6 and store it in Live2DParamPreloadStore. They then either
 * apply it right away to every CubismModel in the scene or queue it, so that LateUpdate applies
 * the merged values once per frame. Dialog handlers play the "Dialog" sound, then either show a
 * dialog whose callback jumps to a scenario label or, in skip mode, jump through slg directly.
 */
using UnityEngine;
using Live2D.Cubism.Core;
using System.Globalization;
using System;
using Utage;
using CommonLib.Manager;
using UnityEngine.Events;
using CommonLib.Live2D;
using CommonLib.View;

namespace UserScripts
{
    [AddComponentMenu("UtageCustom/Lib/UtageSendMessageCustom")]
    public class UtageSendMessageCustom : UtageCustom.UtageSendMessage
    {
        /// <summary>
        /// Scene references assigned in the Inspector, which the command handlers below forward
        /// their work to.
        /// </summary>
        [SerializeField]
        public UtageUguiMainGame mainGame;
        [SerializeField]
        public Adv adv;
        [SerializeField]
        public Slg slg;
        [SerializeField]
        public Club club;
        [SerializeField]
        public Param param;
        [SerializeField]
        public Sound sound;
        [SerializeField]
        public Dialog dialog;
        [SerializeField]
        public DialogItemScenario dialogScenario;

        [SerializeField]
        public Dialog dialogClub;
        [SerializeField]
        public Dialog dialogLovePoint;

        [SerializeField]
        public GameObject tutorial;

        /// <summary>
        /// When true, Live2DParam commands are queued and applied in LateUpdate instead of inside
        /// the command call itself.
        /// </summary>
        [Header("Live2D Apply Timing")]
        [SerializeField]
        private bool applyLive2DParamDeferred = true;

        /// <summary>
        /// Requests queued within a frame, keyed case-insensitively so "ParamAngleX" and
        /// "paramanglex" collapse into one entry; a later request overwrites an earlier value for
        /// the same key.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, float> pendingLive2DParams =
            new System.Collections.Generic.Dictionary<string, float>(System.StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set by EnqueueDeferredApply and cleared by LateUpdate, so the scene-wide model search
        /// runs at most once per frame however many commands arrive.
        /// </summary>
        private bool hasPendingApply;

        [Header("Live2D Param Debug")]
        [SerializeField] private bool debugLive2DParam;
        /// <summary>
        /// Logs the matched-parameter count after each scene-wide apply.
        /// </summary>
        [SerializeField] private bool debugApplyToModel;

        // 恋愛ポイント1（LovePoint）加算時に内部点数へ足す掛け率。
        private const int LovePointPerLove = 5;

        protected override void Awake()
        {
            base.Awake();
        }

        private void LateUpdate()
        {
            // Nothing to do unless deferral is on and something was queued since the last apply.
            if (!applyLive2DParamDeferred || !hasPendingApply) return;
            hasPendingApply = false;

            // A copy is passed because the shared dictionary is emptied on the next line; handing
            // over the original would apply nothing.
            var map = new System.Collections.Generic.Dictionary<string, float>(
                pendingLive2DParams, System.StringComparer.OrdinalIgnoreCase);
            pendingLive2DParams.Clear();

            ApplyOnceToAllCubismModels(map);
        }

        void OnDoCommand(AdvCommandSendMessage command)
        {
            // Matching is exact and case-sensitive on the trimmed name; a null Name falls through
            // to the default branch and is logged as unknown.
            switch (command.Name?.Trim())
            {
                case "DebugLog":
                    DebugLog(command);
                    break;

                case "FinishCountShow":
                    FinishCountShow(command);
                    break;

                case "FinishCountHide":
                    FinishCountHide();
                    break;

                case "DialogShow":
                    DialogShow(command);
                    break;

                case "DialogItemShow":
                    DialogItemShow(command);
                    break;

                case "DialogLovePoint":
                    DialogLovePointShow(command);
                    break;

                case "ShowUi":
                    ShowUi(command);
                    break;

                case "ClubShowUi":
                    ClubShowUi(command);
                    break;

                case "HideUi":
                    HideUi(command);
                    break;

                case "MainGameOpen":
                    MainGameOpen();
                    break;

                case "NextWeek":
                    NextWeek();
                    break;

                case "LinkTalk":
                    LinkTalk(command);
                    break;

                case "CharacterMacroParamCheck":
                    CharacterMacroParamCheck(command);
                    break;

                // All three names share one handler, which checks the name itself to choose
                // between store-only and store-and-apply.
                case "PreloadLive2DParam":
                case "Live2dParam":
                case "Live2DParam":
                    HandleLive2DParam(command);
                    break;

                case "ClubGameAOnReturnFromScenario":
                    ClubGameAOnReturnFromScenario(command);
                    break;

                case "ClubGameAOnReturnFromScenarioGameEnd":
                    ClubGameAOnReturnFromScenarioGameEnd(command);
                    break;

                case "ClubGameBOnReturnFromScenario":
                    ClubGameBOnReturnFromScenario(command);
                    break;

                case "ClubGameStart":
                    ClubGameStart();
                    break;

                case "SelectionShuffle":
                    SelectionShuffle(command);
                    break;

                case "SelectionShuffleSeed":
                    SelectionShuffleSeed(command);
                    break;

                case "OpeningClubEntry":
                    TutorialClubEntry();
                    break;

                case "ReturnScript":
                    ReturnScript();
                    break;

                case "ShowItemSelect":
                    ShowItemSelect();
                    break;
                default:
                    // マッチしなかったメッセージ
                    Debug.LogError("Unknown Message: " + command.Name);
                    break;
            }
        }

        private void ShowItemSelect()
        {
            // Warns and stops when slg or its item-select reference is missing.
            if (slg == null || slg.slgItemSelect == null)
            {
                Debug.LogWarning("[UtageSendMessage] ShowItemSelect: slg.slgItemSelect が未設定です。");
                return;
            }

            var itemSelect = slg.slgItemSelect;
            // Remembers whether the object was already active before forcing it on.
            var wasActive = itemSelect.gameObject.activeSelf;
            itemSelect.gameObject.SetActive(true);

            // activeInHierarchy stays false while any parent is inactive, so activating the object
            // alone does not make it visible.
            if (!itemSelect.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("[UtageSendMessage] ShowItemSelect: SlgItemSelect の親オブジェクトが非表示のため表示できません。");
                return;
            }

            // Show is called only when the object was already active; when it was just activated,
            // turning it on is the only step taken here.
            if (wasActive)
            {
                itemSelect.Show();
            }
        }

        private void ReturnScript()
        {
            // The scenario is paused before the router lookup, so it stays paused even when no
            // ScenarioReturnRouter instance exists.
            Engine.ScenarioPlayer.Pause();

            var router = ScenarioReturnRouter.Instance;
            if (router == null)
            {
                return;
            }
            router.ReturnNow();
        }
        private void TutorialClubEntry()
        {
            // Guards both the adv reference and its mainGame before starting the tutorial club
            // flow.
            if (adv == null || adv.mainGame == null)
            {
                Debug.LogWarning("[UtageSendMessage] TutorialClubEntry: adv.mainGame が未設定です。");
                return;
            }

            adv.mainGame.BeginTutorialClub();
        }

        /// <summary>
        /// Splits Arg2 on "_" into macro parameters. "club_smile" gives type 0 and face "smile".
        /// "card_a_b" keeps the whole string as face with type 0. "smile_02" gives type 1 and face
        /// "smile", and a single token such as "smile" gives type 1 and that token. Prefix checks
        /// ignore case, and an empty Arg2 warns and sets nothing.
        /// </summary>
        void CharacterMacroParamCheck(AdvCommandSendMessage command)
        {
            var raw = command.Arg2;
            if (string.IsNullOrEmpty(raw))
            {
                Debug.LogWarning("[CharacterMacroParamCheck] Arg2 is empty.");
                return;
            }

            // Arg2で受け取った値を"_"で分割します
            string[] strs = raw.Split('_');
            // Defaults to type 1, which only the club and card prefixes change to 0.
            int type = 1;
            string face = "";

            if (strs.Length >= 2)
            {
                // クラブなら上段部分をないものとして扱います
                if (strs[0].Equals("club", System.StringComparison.OrdinalIgnoreCase))
                {
                    type = 0;
                    face = strs[1];
                }
                else if (strs[0].Equals("card", System.StringComparison.OrdinalIgnoreCase))
                {
                    // パス区切りとしてアンダースコアを残す場合は、rawをそのまま使う
                    face = raw;
                    type = 0;
                }
                else
                {
                    // fas接頭辞は不要とします
                    face = strs[0];
                }
            }
            else
            {
                // fas接頭辞は不要とします
                face = strs[0];
            }

            // Written as 0 for the club and card prefixes and as 1 for everything else.
            Engine.Param.SetParameterInt("macro_character_fas_club", type);
            // macro_character_faceはfas時の表情IDとなります
            Engine.Param.SetParameterString("macro_character_face", face);

            // Yoi指定（Arg3）がある場合はそれを優先し、無い場合は従来どおりHeroineYoiFlgにフォールバックする。
            // on/off系に加え、yoi/none も受け付ける。
            int yoiFlg = ResolveForceYoi(command.Arg3, param.club.HeroineYoiFlg) ? 1 : 0;
            // Writes 1 or 0 from the Arg3 result, or from HeroineYoiFlg in param.club when Arg3 is
            // blank or unrecognised; that flag is read on every call, even when Arg3 is given.
            Engine.Param.SetParameterInt("macro_character_cheek", yoiFlg);
        }

        /// <summary>
        /// CharacterMacroParamCheck(SendMessage)のArg3（Yoi引数）値をboolへ解釈する。
        /// 未入力/空白はfallbackを返し、認識できない値はWarningを出してfallbackを返す（no-op）。
        /// </summary>
        static bool ResolveForceYoi(string yoiArg, bool fallback)
        {
            if (string.IsNullOrWhiteSpace(yoiArg)) return fallback;

            // Matching is case-insensitive after trimming, so " ON " and "Yoi" are both accepted.
            switch (yoiArg.Trim().ToLowerInvariant())
            {
                case "1":
                case "on":
                case "true":
                case "yes":
                case "yoi":
                    return true;   // よい（赤面）
                case "0":
                case "off":
                case "false":
                case "no":
                case "none":
                    return false;  // なし
                default:
                    Debug.LogWarning($"[CharacterMacroParamCheck] Yoi の値 '{yoiArg}' は未対応です。HeroineYoiFlg({fallback})にフォールバックします。");
                    return fallback;
            }
        }

        /// <summary>
        /// Stores the parsed pairs under the Arg2 character key. It then stops for
        /// PreloadLive2DParam, or applies the pairs now or in LateUpdate depending on
        /// applyLive2DParamDeferred. An empty key, missing text or no parsable pairs ends with a
        /// warning before anything is stored. The preload name check ignores case, while the
        /// dispatch in OnDoCommand matched it exactly.
        /// </summary>
        protected override void HandleLive2DParam(AdvCommandSendMessage command)
        {
            // Arg2 is character key (A/B/C...) for store
            var characterKey = command.Arg2;
            if (string.IsNullOrEmpty(characterKey))
            {
                Debug.LogWarning("[SendMessage] Live2DParam: Arg2(characterKey) is empty.");
                return;
            }

            // parameter text can be split into Arg3..Arg6 by comma
            var raw = ArgsContainingEquals(command.Arg3, command.Arg4, command.Arg5, command.Arg6);
            if (string.IsNullOrEmpty(raw))
            {
                Debug.LogWarning("[SendMessage] Live2DParam: paramText not found.");
                return;
            }

            var map = ParseParamPairs(raw);
            if (map.Count == 0)
            {
                Debug.LogWarning("[SendMessage] Live2DParam: no pairs parsed.");
                return;
            }

            if (debugLive2DParam)
            {
                foreach (var kv in map)
                    Debug.Log($"[Live2DParam] {characterKey}: {kv.Key}={kv.Value.ToString(CultureInfo.InvariantCulture)}");
            }

            // Set to Store for later application (e.g. applying in EffectBustModel coroutine)
            Live2DParamPreloadStore.Set(characterKey, map);

            // PreloadLive2DParam: Store に保存するだけ
            // Live2DParam / Live2dParam: 保存しつつ全Cubismモデルへ反映
            if (string.Equals(command.Name, "PreloadLive2DParam", System.StringComparison.OrdinalIgnoreCase))
            {
                // ここでは何もしない（次の立ち絵生成時に Store から消費されて適用される）
                return;
            }

            // By this point the values are already in the store, so deferring only delays the
            // scene-wide apply.
            if (applyLive2DParamDeferred)
            {
                // 即時適用しない → あとでLateUpdateで1回だけ適用
                EnqueueDeferredApply(map);
                return;
            }
            // Store には入れてあるので「次の立ち絵生成」でも反映できる
            // さらに同一コマンド内でも即時反映したいならここで適用
            ApplyOnceToAllCubismModels(map);
        }

        /// <summary>
        /// Merges into the pending set; e.g. queuing {A=1,B=2} and then {A=0.5} in one frame makes
        /// LateUpdate apply A=0.5 and B=2.
        /// </summary>
        private void EnqueueDeferredApply(System.Collections.Generic.Dictionary<string, float> map)
        {
            // 同じフレーム・連続呼び出しは「最後の値を採用」方針（簡易）
            foreach (var kv in map) pendingLive2DParams[kv.Key] = kv.Value;
            hasPendingApply = true;
        }

        /// <summary>
        /// 現在シーンにいる全 CubismModel に対して、CubismParameter名(Id)からマッチする値を即時反映する。
        /// （非アクティブなGameObject配下のCubismModelも拾える）
        /// </summary>
        internal void ApplyOnceToAllCubismModels(System.Collections.Generic.Dictionary<string, float> map)
        {
            // Includes models under inactive objects, and the order is unspecified, which is
            // harmless since each parameter is written on its own.
            var models = UnityEngine.Object.FindObjectsByType<CubismModel>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            if (models == null || models.Length == 0)
            {
                Debug.LogWarning("[Live2DParam] Apply: CubismModel not found in scene.");
                return;
            }

            int applied = 0;

            foreach (var m in models)
            {
                if (m == null) continue;

                var ps = m.Parameters;
                if (ps == null) continue;

                for (int i = 0; i < ps.Length; i++)
                {
                    var p = ps[i];
                    if (p == null) continue;

                    // CubismParameterの識別子
                    // Id.ToString() を使って名前でマッチする方針
                    string key = (p.Id != null) ? p.Id.ToString() : p.name;
                    if (string.IsNullOrEmpty(key)) continue;

                    // Keys without a matching parameter are simply not applied; applied counts
                    // matches across all models, so one key counts several times when several
                    // models share that parameter.
                    if (map.TryGetValue(key, out var v))
                    {
                        p.Value = v;
                        applied++;
                    }
                }
            }

            if (debugApplyToModel)
            {
                Debug.Log($"[Live2DParam] ApplyOnceToAllCubismModels: applied={applied}, keys={map.Count}");
            }
        }

        /// <summary>
        /// "key1=val1,key2=val2" を辞書に。値は TryParse 失敗時は Warning を出し、その項目はスキップ。
        /// </summary>
        private System.Collections.Generic.Dictionary<string, float> ParseParamPairs(string text)
        {
            // Case-insensitive keys, so a later pair differing only in case overwrites an earlier
            // one.
            var map = new System.Collections.Generic.Dictionary<string, float>(System.StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(text)) return map;

            // ① ペアで分割：カンマ / 改行 / セミコロン を区切りにする（Inspectorで改行入りでもOK）
            var pairs = text.Split(new[] { ',', ';', '\n', '\r', '\t' },
                                StringSplitOptions.RemoveEmptyEntries);

            // Pairs come from splitting on comma, semicolon, newline, carriage return and tab;
            // e.g. "A=1;B=2\nC=3" yields three pairs, and empty pieces between separators are
            // dropped.
            foreach (var rawPair in pairs)
            {
                var pair = rawPair.Trim();
                if (string.IsNullOrEmpty(pair)) continue;

                // ② スペース区切りで複数の "key=val" が並んでいても拾う
                var parts = pair.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Splitting on spaces means a value cannot contain one: "A=1 B=2" gives two
                // entries, while "A = 1" gives "A", "=" and "1", all skipped for lacking a usable
                // "=".
                foreach (var part in parts)
                {
                    var kv = part.Trim();
                    if (string.IsNullOrEmpty(kv)) continue;

                    var idx = kv.IndexOf('=');
                    // Skips pieces with no "=", or with it first as in "=5" or last as in "A=";
                    // only the first "=" splits, so "A=B=1" gives key "A" and value "B=1", which
                    // then fails to parse.
                    if (idx <= 0 || idx >= kv.Length - 1) continue;

                    var kRaw = kv.Substring(0, idx).Trim();
                    var vRaw = kv.Substring(idx + 1).Trim();
                    if (string.IsNullOrEmpty(kRaw)) continue;

                    // ③ 値（と必要なら key）に & を含む UTAGE 式が来た場合だけ、必要部分だけ置換して解釈
                    var key = ResolveUtageConcatExpression(kRaw);
                    // Keys and values go through the same substitution, so a value "&LEVEL%"
                    // becomes the current value of LEVEL before parsing.
                    var valText = ResolveUtageConcatExpression(vRaw);

                    if (string.IsNullOrEmpty(key)) continue;

                    // TryParse できない値は Warning を出してスキップ
                    if (TryParseFloatFlexible(valText, out float v))
                    {
                        // A repeated key keeps the last parsed value.
                        map[key] = v;
                    }
                    else
                    {
                        Debug.LogWarning($"[SendMessage] Live2DParam: value parse failed. raw='{kv}', resolved='{key}={valText}'");
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// UTAGE 置換の "&name%"（= "&" と "%" で囲まれた変数名）を含む式が来ても必要部分だけ置換する。
        /// 例: "&PAGE%"
        /// </summary>
        private string ResolveUtageConcatExpression(string expr)
        {
            // Null or empty input gives an empty string, which the caller treats as a missing key
            // or an unparsable value.
            if (string.IsNullOrEmpty(expr)) return "";

            // Text without "&" is returned trimmed and otherwise unchanged, so plain numbers and
            // names pass straight through.
            string trimmed = expr.Trim();

            // 連結式でなければそのまま返す
            if (!trimmed.Contains("&"))
                return trimmed;

            // "&" で分割して、各要素をパラメータ名として解決を試みる
            // 例: "A&PAGE%"  -> ["A", "PAGE%"]
            //     "&PAGE%"   -> ["PAGE%"]
            var parts = trimmed.Split(new[] { '&' }, System.StringSplitOptions.RemoveEmptyEntries);

            // Text made only of "&" characters yields no parts and resolves to an empty string.
            if (parts.Length == 0) return "";

            var sb = new System.Text.StringBuilder();
            foreach (var p in parts)
            {
                // Only trailing "%" is stripped, and every part is looked up as a parameter name,
                // so in "A&PAGE%" the literal "A" is tried as a name too.
                var name = p.Trim().TrimEnd('%').Trim();
                if (string.IsNullOrEmpty(name)) continue;

                // With PAGE holding 3 and no parameter named A, "A&PAGE%" resolves to "A3".
                if (TryGetEngineParam(name, out var v))
                {
                    sb.Append(ConvertParamObjectToString(v));
                }
                else
                {
                    // 見つからない場合は、そのまま名前を残す（UTAGE側の未置換に近い挙動）
                    sb.Append(name);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Engine.Param から文字列/数値を問わずパラメータを取る。
        /// </summary>
        private bool TryGetEngineParam(string paramName, out object value)
        {
            // Returns false instead of throwing when the engine or its parameters are missing, the
            // name is empty, the lookup throws or it returns null; value is null in every false
            // case.
            value = null;

            if (Engine == null || Engine.Param == null) return false;
            if (string.IsNullOrEmpty(paramName)) return false;

            try
            {
                // ★ここが一番安全：型を確定させず object で受ける
                value = Engine.Param.GetParameter(paramName);
                return value != null;
            }
            catch
            {
                // 見つからない例外などは握りつぶして置換を諦める（名前をそのまま残す）
                value = null;
                return false;
            }
        }

        /// <summary>
        /// float等の値を、ロケールに依存しない文字列に変換（12,3 みたいな第三国問題を避ける）
        /// </summary>
        private string ConvertParamObjectToString(object obj)
        {
            // Null gives an empty string, which later fails float parsing.
            if (obj == null) return "";

            // Numbers use the invariant culture, so the text always has a "." decimal point and
            // parses back in TryParseFloatFlexible; e.g. 0.5f becomes "0.5" even under a
            // comma-decimal locale.
            if (obj is float f) return f.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (obj is double d) return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (obj is int i) return i.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (obj is long l) return l.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Booleans become "1" or "0", which then parse as the floats 1 and 0.
            if (obj is bool b) return b ? "1" : "0";

            return obj.ToString(); // 文字列なら元の表現を尊重
        }


        /// <summary>
        /// "0.25" / "0,25" / "true" などを受けて float にする柔軟変換
        /// </summary>
        private bool TryParseFloatFlexible(string s, out float v)
        {
            // v is 0 whenever the method returns false; "true" and "false" in any case map to 1
            // and 0 before any numeric parse.
            v = 0f;
            if (string.IsNullOrEmpty(s)) return false;

            string t = s.Trim();

            // 1) booleanは 1/0 扱い
            if (t.Equals("true", System.StringComparison.OrdinalIgnoreCase)) { v = 1f; return true; }
            if (t.Equals("false", System.StringComparison.OrdinalIgnoreCase)) { v = 0f; return true; }

            // 2) 数値（まず Invariant、ダメなら Current）
            if (float.TryParse(t, System.Globalization.NumberStyles.Float,
                               CultureInfo.InvariantCulture, out v))
                return true;

            // The invariant try above accepts a sign, a "." decimal point and an exponent, so
            // "-1.5e-1" gives -0.15; it rejects thousands separators, so "0,25" reaches this
            // current-culture try and succeeds only where comma is the decimal separator.
            if (float.TryParse(t, System.Globalization.NumberStyles.Float,
                               CultureInfo.CurrentCulture, out v))
                return true;

            return false;
        }

        /// <summary>
        /// "=" を含む引数をカンマでつないで返す（カンマで割れた場合でも拾う）
        /// </summary>
        private string ArgsContainingEquals(params string[] xs)
        {
            // FindAll keeps the Arg3 to Arg6 order; when none qualify the join is an empty string,
            // which the caller reports as missing text.
            return string.Join(",", System.Array.FindAll(xs, x => !string.IsNullOrEmpty(x) && x.Contains("=")));
        }

        void DebugLog(AdvCommandSendMessage command)
        {
            // Writes Arg2 to the Unity console as is.
            Debug.Log(command.Arg2);
        }

        void FinishCountShow(AdvCommandSendMessage command)
        {
            // Arg2 is passed through unchanged to the finish-count display.
            adv.finishCount.FinishCountShow(command.Arg2);
        }

        void FinishCountHide()
        {
            adv.finishCount.FinishCountHide();
        }

        void DialogShow(AdvCommandSendMessage command)
        {
            DialogAlert(command.Arg2, command.Arg3);
        }

        /// <summary>
        /// Plays the dialog sound in both modes. Outside skip mode, the club dialog is chosen when
        /// system_ui_club is true, and the jump to label sits in the callback handed to Alert. In
        /// skip mode no dialog is shown and the jump goes through slg instead of Engine.
        /// </summary>
        void DialogAlert(string message, string label)
        {
            sound.se.PlayByKey("Dialog");
            if (!Engine.Config.IsSkip)
            {
                if (Engine.Param.GetParameterBoolean("system_ui_club"))
                {
                    dialogClub.Alert(message, () =>
                    {
                        Engine.JumpScenario(label);
                    });
                    // Returning here keeps the regular dialog from opening as well.
                    return;
                }
                dialog.Alert(message, () =>
                {
                    Engine.JumpScenario(label);
                });
            }
            else
            {
                slg.JumpScenario(label);
            }
        }

        void DialogItemShow(AdvCommandSendMessage command)
        {
            DialogItemAlert(command.Arg2, command.Arg3);
        }

        /// <summary>
        /// Same flow as DialogAlert but with the item dialog, which takes the item id and the text
        /// localized under DialogMessageItemGet, and has no club variant.
        /// </summary>
        void DialogItemAlert(string id, string label)
        {
            sound.se.PlayByKey("Dialog");
            if (!Engine.Config.IsSkip)
            {
                dialogScenario.Alert(id, LanguageManager.Instance.LocalizeText("DialogMessageItemGet"), () =>
                {
                    Engine.JumpScenario(label);
                });
            }
            else
            {
                slg.JumpScenario(label);
            }
        }

        void DialogLovePointShow(AdvCommandSendMessage command)
        {
            DialogLovePointAlert(command.Arg2, command.Arg3, command.Arg4);
        }

        /// <summary>
        /// The love delta is added before any dialog decision, so skip mode still changes points;
        /// e.g. amount "2" passes 2 × 5 = 10 to AddHeroineLovePoint, "-1" passes -5, and "abc"
        /// parses to 0 and adds nothing.
        /// </summary>
        void DialogLovePointAlert(string heroineId, string amount, string label)
        {
            int loveDelta = ParseLoveDelta(amount);

            // 恋愛ポイント1（LovePoint）を内部点数へ反映する。
            // スキップ中かどうかに関わらず一律で加算する。
            if (slg != null && loveDelta != 0)
            {
                slg.AddHeroineLovePoint(heroineId, loveDelta * LovePointPerLove);
            }

            sound.se.PlayByKey("Dialog");
            // In skip mode, or without a dialogLovePoint reference, no dialog is shown and the
            // scenario jumps straight through slg.
            if (!Engine.Config.IsSkip && dialogLovePoint != null)
            {
                string message = BuildLovePointMessage(heroineId, loveDelta);
                dialogLovePoint.Alert(message, () =>
                {
                    Engine.JumpScenario(label);
                });
            }
            else
            {
                slg.JumpScenario(label);
            }
        }

        /// <summary>amount 文字列を整数に解釈する。未解釈時は 0。</summary>
        private static int ParseLoveDelta(string amount)
        {
            // Null becomes empty and fails parsing, returning 0; a leading sign is allowed, but
            // decimals such as "1.5" and values beyond int range also give 0.
            if (int.TryParse((amount ?? string.Empty).Trim(), System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                return n;
            return 0;
        }

        /// <summary>ダイアログ本文を組み立てる。「なまえ（全角スペース）＋記号＋数値（全角）」形式。</summary>
        private string BuildLovePointMessage(string heroineId, int loveDelta)
        {
            string name = ResolveHeroineName(heroineId);
            // A zero delta shows only the name, with no sign or number.
            if (loveDelta == 0) return name;
            string sign = loveDelta > 0 ? "＋" : "－";
            // E.g. heroine "B" with delta -3 gives the resolved name, a full-width space, "－" and
            // "３"; Mathf.Abs drops the sign because the symbol already carries it.
            return name + "\u3000" + sign + ToFullWidthDigits(Mathf.Abs(loveDelta));
        }

        /// <summary>キャラ記号から表示名を解決する。無ければ記号そのものを返す。</summary>
        private static string ResolveHeroineName(string heroineId)
        {
            // The id is trimmed before matching, so " A " matches; unknown ids, including empty
            // ones, return the original argument untrimmed, and null returns an empty string.
            switch ((heroineId ?? string.Empty).Trim())
            {
                case "A": return "のの";
                case "B": return "みく";
                case "C": return "ゆい";
                default: return heroineId ?? string.Empty;
            }
        }

        /// <summary>整数を全角数字に変換する（負号は呼び出し側で＋/－を別途付けるため入れない）。</summary>
        private static string ToFullWidthDigits(int number)
        {
            string src = number.ToString(CultureInfo.InvariantCulture);
            var sb = new System.Text.StringBuilder(src.Length);
            foreach (char c in src)
            {
                // Shifts each ASCII digit by the offset of full-width zero, so 12 becomes "１２";
                // any other character is copied as is.
                sb.Append(c >= '0' && c <= '9' ? (char)(c - '0' + '０') : c);
            }
            return sb.ToString();
        }

        void ShowUi(AdvCommandSendMessage command)
        {
            // Arg2 is handed to slg unchanged to pick the UI to show.
            slg.ShowUi(command.Arg2);
        }
        void ClubShowUi(AdvCommandSendMessage command)
        {
            club.ShowUi(command.Arg2);
        }

        void HideUi(AdvCommandSendMessage command)
        {
            slg.HideUi(command.Arg2);
        }

        void MainGameOpen()
        {
            mainGame.Open();
        }

        void NextWeek()
        {
            slg.NextCheck();
        }

        void LinkTalk(AdvCommandSendMessage command)
        {
            // Arg2 and Arg3 are passed to the link talk view unchanged.
            slg.linkTalk.Open(command.Arg2, command.Arg3);
        }
        void ClubGameAOnReturnFromScenarioGameEnd(AdvCommandSendMessage command)
        {
            // The club game return handlers do nothing when club or that game is unassigned, and
            // none of them read the command arguments.
            if (club == null || club.gameA == null)
                return;

            club.gameA.ClubGameAOnReturnFromScenarioGameEnd();
        }
        void ClubGameAOnReturnFromScenario(AdvCommandSendMessage command)
        {
            if (club == null || club.gameA == null)
                return;
            
            club.gameA.OnReturnFromScenario();
        }
        
        void ClubGameBOnReturnFromScenario(AdvCommandSendMessage command)
        {
            if (club == null || club.gameB == null)
                return;
            
            club.gameB.OnReturnFromScenario();
        }
        static bool TryInvokeInstanceMethodNoArgs(object target, string methodName)
        {
            if (target == null || string.IsNullOrEmpty(methodName)) return false;

            try
            {
                var mi = target.GetType().GetMethod(
                    methodName,
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
                );
                if (mi == null) return false;

                var ps = mi.GetParameters();
                if (ps != null && ps.Length != 0) return false;

                mi.Invoke(target, null);
                return true;
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[SendMessage] Invoke '" + methodName + "' failed: " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Reads club_game_type from Engine.Param: 1 opens game A, 2 opens game B, and any other
        /// value logs a warning and opens the club main screen.
        /// </summary>
        public void ClubGameStart()
        {
            int gameType = Engine.Param.GetParameterInt("club_game_type");

            switch (gameType)
            {
                case 1:
                    club.gameA.Open();
                    break;
                case 2:
                    club.gameB.Open();
                    break;
                default:
                    Debug.LogWarning($"ClubGameStart: invalid club_game_type={gameType}");
                    club.main.Open();
                    break;
            }
        }

        void SelectionShuffle(AdvCommandSendMessage command)
        {
            // Uses the static instance when it is set, otherwise searches the scene, including
            // inactive objects.
            var hook = AdvSelectionShuffleHook.Instance != null
                ? AdvSelectionShuffleHook.Instance
                : UnityEngine.Object.FindAnyObjectByType<AdvSelectionShuffleHook>(FindObjectsInactive.Include);

            if (hook == null)
            {
                Debug.LogWarning("[UtageSendMessage] SelectionShuffle: AdvSelectionShuffleHook not found in scene.");
                return;
            }

            // Only requests a shuffle for the next selection; the command arguments are ignored.
            hook.RequestShuffleNext();
        }

        void SelectionShuffleSeed(AdvCommandSendMessage command)
        {
            var hook = AdvSelectionShuffleHook.Instance != null
                ? AdvSelectionShuffleHook.Instance
                : UnityEngine.Object.FindAnyObjectByType<AdvSelectionShuffleHook>(FindObjectsInactive.Include);

            if (hook == null)
            {
                Debug.LogWarning("[UtageSendMessage] SelectionShuffleSeed: AdvSelectionShuffleHook not found in scene.");
                return;
            }

            // int.TryParse here uses the current culture; a missing or non-integer Arg2 such as
            // "12.5" warns and requests nothing.
            if (!int.TryParse(command.Arg2, out int seed))
            {
                Debug.LogWarning("[UtageSendMessage] SelectionShuffleSeed: Arg2 is not int. Arg2='" + command.Arg2 + "'");
                return;
            }

            hook.RequestShuffleNextSeed(seed);
        }


    }
}
