/*
 * Watches every Live2D Cubism model in the scene each frame and logs when its angle parameters
 * stop changing while its Animator keeps advancing. Boot creates one persistent probe after the
 * first scene loads, Awake resolves the model type by reflection, and Update then reads
 * ParamAngleX/Y/Z and layer-0 normalizedTime for each model into a Track keyed by instance ID.
 * Once a model has been still for freezeFrames frames and normalizedTime has risen by at least
 * animAdvanceMin since the stillness began, one report goes to the shared Log and DumpModel
 * records Animator, fade-controller and singleton state. All Cubism and Utage access goes through
 * reflection by name, and Update does nothing if the model type cannot be found.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace GirlsClub.DebugTools
{
    /// <summary>
    /// シーン上のLive2Dモデルを監視し、
    /// 「しばらくモデルのパラメータが完全に静止したまま」を検知したら原因を刻む。
    ///  - 固定対象のパラメータ値
    ///  - Animator の再生進行(normalizedTime)
    ///  - CubismFadeController の状態
    ///  - メッセージ送り系シングルトン(UtageSendMessage)
    /// 設計本意として「アニメを見せてメッセージ送りで確定」時に棒立ちになる事象を特定する。
    /// </summary>
    public class Live2DFreezeProbe : MonoBehaviour
    {
        // 静止判定: この連続フレーム数パラメータが全く変わらなければ停止とみなす
        public int freezeFrames = 30;       // 約0.5秒相当(120fpsならもっと連続)
        // 動作中だったのではないかを測る: normalizedTimeがこの程度あがっていればアニメ
        public float animAdvanceMin = 0.2f;

        /// <summary>
        /// Log is static, so it is shared by every probe and kept across scenes. L trims it: adding
        /// the 2001st entry removes the oldest 500, leaving 1501.
        /// </summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>
        /// Boot reads this flag only once, so setting it to false has effect only if done before
        /// the AfterSceneLoad callback runs.
        /// </summary>
        public static bool AutoSpawn = true;

        private Type _tModel;
        /// <summary>
        /// This holds per-model state keyed by GetInstanceID. Update creates an entry when it first
        /// sees a model and removes it once that model is no longer found.
        /// </summary>
        private readonly Dictionary<int, Track> _tracks = new Dictionary<int, Track>();

        /// <summary>
        /// lastX starts as NaN, so the first frame never counts as unchanged. stuck counts
        /// consecutive unchanged frames, stuckStartNorm is normalizedTime at the first of them, and
        /// reported blocks repeat logs until the angles move again.
        /// </summary>
        private class Track
        {
            public UnityEngine.Object model;
            public float lastX, lastY, lastZ;
            public float lastNorm;
            public int stuck;
            public float stuckStartNorm;
            public bool reported;
        }

        static void L(string s)
        {
            Log.Add(s);
            if (Log.Count > 2000) Log.RemoveRange(0, 500);
            Debug.Log("[L2DProbe] " + s);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (!AutoSpawn) return;
            var go = new GameObject("__L2DFreezeProbe");
            go.AddComponent<Live2DFreezeProbe>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        /// <summary>
        /// If the Cubism model type cannot be found, _tModel stays null and Update returns at once
        /// on every frame.
        /// </summary>
        void Awake() { _tModel = FindType("Live2D.Cubism.Core.CubismModel"); L("probe boot. scene monitor start. (アニメ中にメッセージ送りで固まらせてください)"); }

        void Update()
        {
            if (_tModel == null) return;
            UnityEngine.Object[] models;
            // Any failure in the type-based search skips this frame without touching the tracking
            // state.
            try { models = UnityEngine.Object.FindObjectsByType(_tModel, FindObjectsSortMode.None); }
            catch { return; }

            // This collects the IDs seen this frame, so the cleanup below can drop the tracks of
            // models that vanished.
            var seen = new HashSet<int>();
            foreach (var m in models)
            {
                int id = m.GetInstanceID(); seen.Add(id);
                Track t;
                if (!_tracks.TryGetValue(id, out t))
                {
                    t = new Track { model = m, lastX = float.NaN, lastNorm = float.NaN };
                    _tracks[id] = t;
                }

                // A missing parameter yields NaN, and because Near treats NaN as changed, such a
                // model resets stuck on every frame and is never reported.
                float ax = GetParam(m, "ParamAngleX");
                float ay = GetParam(m, "ParamAngleY");
                float az = GetParam(m, "ParamAngleZ");
                float norm = GetAnimNorm(m);

                bool unchangedAll = Near(ax, t.lastX) && Near(ay, t.lastY) && Near(az, t.lastZ);
                if (unchangedAll)
                {
                    // The baseline is taken on the first still frame only, so advancement is
                    // measured across the whole run of stillness.
                    if (t.stuck == 0) t.stuckStartNorm = norm;
                    t.stuck++;
                }
                else { t.stuck = 0; t.reported = false; }

                if (t.stuck >= freezeFrames && !t.reported)
                {
                    // With no Animator, norm is NaN and advanced becomes 0, so there is no report.
                    // Example: stillness begins at norm 1.30 and, 30 frames later, norm is 1.55,
                    // so advanced is 0.25, which is at least 0.2, and a report fires. At 1.40 it
                    // would not fire, but the check repeats on each further still frame against
                    // the same baseline.
                    float advanced = (float.IsNaN(norm) || float.IsNaN(t.stuckStartNorm)) ? 0f : (norm - t.stuckStartNorm);
                    if (advanced >= animAdvanceMin)
                    {
                        t.reported = true;
                        var go = ((UnityEngine.Component)m).gameObject;
                        L("=== FREEZE DETECTED === " + go.name +
                          "  Angle[X=" + ax.ToString("F3") + " Y=" + ay.ToString("F3") + " Z=" + az.ToString("F3") + "]" +
                          "  animAdvanced=" + advanced.ToString("F2") + " over " + t.stuck + "f" );
                        DumpModel(m);
                    }
                }

                // These values are stored after the checks, so each frame is compared with the one
                // before it.
                t.lastX = ax; t.lastY = ay; t.lastZ = az; t.lastNorm = norm;
            }
            // 喪失したモデルを掃除
            if (_tracks.Count > models.Length)
            {
                var drop = new List<int>();
                foreach (var kv in _tracks) if (!seen.Contains(kv.Key)) drop.Add(kv.Key);
                foreach (var k in drop) _tracks.Remove(k);
            }
        }

        // -------- ダンプ --------
        private void DumpModel(UnityEngine.Object m)
        {
            try
            {
                var go = ((UnityEngine.Component)m).gameObject;
                // Searching from the transform root means the Animator and controllers may sit
                // anywhere under the model's root, inactive ones included, and the first match
                // found is used.
                var root = go.transform.root.gameObject;

                // Animator 状態
                var animator = root.GetComponentInChildren<Animator>(true);
                if (animator != null)
                {
                    var st = animator.GetCurrentAnimatorStateInfo(0);
                    L("  Animator enabled=" + animator.enabled + " speed=" + animator.speed + " norm=" + st.normalizedTime.ToString("F2") +
                      " hash=" + st.fullPathHash);
                }

                // CubismFadeController の再生状況
                var fade = FindComponentInChildren(root, "CubismFadeController");
                L("  " + FadeStr(fade));

                var store = FindComponentInChildren(root, "CubismParameterStore");
                var exp = FindComponentInChildren(root, "CubismExpressionController");
                L("  hasParameterStore=" + (store != null) + " hasExpressionController=" + (exp != null));

                // メッセージ送り側のシングルトン
                var tSendMsg = FindType("CommonLib.GameSystem.UtageSendMessage");
                // Instance is read as a static property through a null target. The flag is true
                // only when the type, the property and a non-null value all exist.
                bool sm = tSendMsg != null && tSendMsg.GetProperty("Instance") != null && tSendMsg.GetProperty("Instance").GetValue(null) != null;
                L("  UtageSendMessage.active=" + sm);
            }
            catch (Exception e) { L("  dumpErr:" + e.Message); }
        }

        /// <summary>
        /// The tolerance is an absolute 0.0005, and NaN on either side counts as changed. For
        /// example, 10.0002 against 10.0 is near, while 10.001 is not.
        /// </summary>
        static bool Near(float a, float b) { if (float.IsNaN(a) || float.IsNaN(b)) return false; return Mathf.Abs(a - b) < 0.0005f; }

        // CubismModel.Parameters の各パラメータの Value から読む
        float GetParam(UnityEngine.Object m, string id)
        {
            try
            {
                // Each call repeats the reflection lookups and scans the Parameters array
                // linearly, three times per model per frame. The first element whose Id string, or
                // Component name when that is absent, equals id wins, and a Value field is
                // preferred over a Value property.
                var parametersProp = m.GetType().GetProperty("Parameters");
                var arr = parametersProp != null ? parametersProp.GetValue(m) as System.Array : null;
                if (arr == null) return float.NaN;
                for (int i = 0; i < arr.Length; i++)
                {
                    var p = arr.GetValue(i);
                    if (p == null) continue;
                    var pid = p.GetType().GetProperty("Id");
                    string pidv = pid != null ? pid.GetValue(p) as string : null;
                    if (pidv == null)
                    {
                        var c = p as UnityEngine.Component;
                        if (c != null) pidv = c.name;
                    }
                    if (pidv != id) continue;
                    var fv = p.GetType().GetField("Value");
                    if (fv != null) return Convert.ToSingle(fv.GetValue(p));
                    var pv = p.GetType().GetProperty("Value");
                    if (pv != null) return Convert.ToSingle(pv.GetValue(p));
                }
            }
            catch { }
            // NaN is returned when the array is missing, no element matches, the match has no
            // Value, or any step throws.
            return float.NaN;
        }

        float GetAnimNorm(UnityEngine.Object m)
        {
            try
            {
                // This uses the same root-wide Animator lookup as DumpModel, inactive objects
                // included, and reads layer 0. A missing controller gives NaN instead of a state
                // read.
                var animator = ((UnityEngine.Component)m).gameObject.transform.root.GetComponentInChildren<Animator>(true);
                if (animator == null || animator.runtimeAnimatorController == null) return float.NaN;
                return animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            }
            catch { return float.NaN; }
        }

        // CubismFadeController の各 _fadeStates について、再生中モーションの件数と経過時間を見る
        string FadeStr(object fade)
        {
            try
            {
                if (fade == null) return "fade=null";
                var t = fade.GetType();
                // _fadeStates and _isFading are private instance fields read by name, so a renamed
                // field gives the no-_fadeStates message or fading=false on every layer.
                var fadeStatesField = t.GetField("_fadeStates", BindingFlags.NonPublic|BindingFlags.Instance);
                var isFadingField = t.GetField("_isFading", BindingFlags.NonPublic|BindingFlags.Instance);
                var states = fadeStatesField != null ? fadeStatesField.GetValue(fade) as System.Array : null;
                var fading = isFadingField != null ? isFadingField.GetValue(fade) as System.Array : null;
                if (states == null) return "fade(no _fadeStates)";
                var sb = new StringBuilder("fade[");
                for (int i = 0; i < states.Length; i++)
                {
                    var st = states.GetValue(i);
                    // GetPlayingMotions の件数を数える
                    int cnt = -1;
                    float fadeInStartTime = float.NaN, et = float.NaN;
                    try
                    {
                        var m = st.GetType().GetMethod("GetPlayingMotions");
                        var list = m != null ? m.Invoke(st, null) as System.Collections.IList : null;
                        if (list != null)
                        {
                            cnt = list.Count;
                            if (cnt > 0)
                            {
                                // Only the last playing motion is reported for each layer.
                                var last = list[cnt-1];
                                var tm = last.GetType();
                                var fis = tm.GetField("FadeInStartTime"); if (fis != null) fadeInStartTime = Convert.ToSingle(fis.GetValue(last));
                                var efs = tm.GetField("EndTime"); if (efs != null) et = Convert.ToSingle(efs.GetValue(last));
                            }
                        }
                    } catch { }
                    bool f = false;
                    // The (bool) unboxing throws if an element is not a bool, and the outer catch
                    // then turns the whole result into fadeErr.
                    if (fading != null && i < fading.Length) f = (bool)fading.GetValue(i);
                    // Example: Time.time 12.50 and FadeInStartTime 10.00 give elapsed 2.50.
                    // EndTime is printed as stored, not relative to now.
                    float elapsed = float.IsNaN(fadeInStartTime) ? float.NaN : Time.time - fadeInStartTime;
                    sb.Append("L" + i + ":cnt=" + cnt + ",fading=" + f + ",elapsed=" + (float.IsNaN(elapsed)?"?":elapsed.ToString("F2")) + ",end=" + (float.IsNaN(et)?"?":et.ToString("F2")) + "; ");
                }
                sb.Append("]");
                return sb.ToString();
            }
            catch (Exception e) { return "fadeErr:" + e.Message; }
        }

        static Type FindType(string full)
        {
            // Type.GetType with a name lacking an assembly looks only in the calling assembly and
            // mscorlib, so the loop over loaded assemblies finds types elsewhere. Errors from any
            // single assembly are skipped.
            var t = Type.GetType(full); if (t != null) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                try { t = asm.GetType(full); if (t != null) return t; } catch { }
            return null;
        }

        static object FindComponentInChildren(GameObject root, string typeName)
        {
            // The search includes inactive children and the root itself, and null entries are
            // skipped. Matching uses the short type name only, so a type in any namespace matches
            // and the first hit in traversal order wins.
            foreach (var c in root.GetComponentsInChildren<UnityEngine.Component>(true))
            {
                if (c == null) continue;
                if (c.GetType().Name == typeName) return c;
            }
            return null;
        }
    }
}
