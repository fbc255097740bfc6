/*
 * Holds at most one pending return target and tag, overwrites them on each RequestReturn, and
 * delivers them once through ReturnNow. ReturnNow clears the pending state before calling the
 * receiver. A receiver that registers a new return from inside OnScenarioReturn therefore keeps
 * that new registration. The static Instance is found lazily in the scene, inactive objects
 * included, and is cleared when that instance is destroyed.
 */
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// シナリオから戻る先（受け手とタグ）を1件だけ保持し、
    /// SendMessage「ReturnScript」で受け手の OnScenarioReturn(tag) を呼び出す。
    /// Slg.JumpScenario(label, receiver, tag) が RequestReturn で登録する。
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("UtageCustom/ScenarioReturnRouter")]
    public class ScenarioReturnRouter : MonoBehaviour
    {
        /// <summary>
        /// Shared through Instance. Awake keeps whichever instance registered first.
        /// </summary>
        private static ScenarioReturnRouter instance;

        /// <summary>
        /// シーン内の唯一のインスタンス（Awake 前でもシーンから探す）
        /// </summary>
        public static ScenarioReturnRouter Instance
        {
            get
            {
                if (instance == null)
                {
                    // The lazy search lets callers reach the router before its Awake has run.
                    instance = FindFirstObjectByType<ScenarioReturnRouter>(FindObjectsInactive.Include);
                }
                return instance;
            }
        }

        // 戻り待ちの受け手とタグ
        private IScenarioReturnReceiver pendingReceiver;
        private string pendingTag = "";
        private bool hasPending;

        private void Awake()
        {
            // A second instance only logs a warning and stays unregistered, so Instance never
            // returns it.
            if (instance != null && instance != this)
            {
                Debug.LogWarning("[ScenarioReturnRouter] 2つ目のインスタンスです。先のものを使います: " + name);
                return;
            }
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// シナリオ終了時（ReturnScript）の戻り先を登録する。受け手が null なら戻り待ちを消す。
        /// </summary>
        public void RequestReturn(IScenarioReturnReceiver receiver, string returnTag)
        {
            if (receiver == null)
            {
                ClearPending();
                return;
            }
            pendingReceiver = receiver;
            // A null tag is stored as an empty string, so the receiver never gets null.
            pendingTag = returnTag ?? "";
            hasPending = true;
        }

        /// <summary>
        /// 戻り待ちを消してから受け手に通知する。戻り待ちが無ければ何もしない。
        /// </summary>
        public void ReturnNow()
        {
            if (!hasPending)
            {
                return;
            }

            IScenarioReturnReceiver receiver = pendingReceiver;
            string tag = pendingTag;
            ClearPending();

            // 破棄済みの受け手には通知しない
            Object unityObject = receiver as Object;
            // The Unity Object cast catches destroyed components: the C# reference is non-null,
            // but Unity's overloaded == reports null. Receivers that are not Unity objects give a
            // null unityObject and are judged by receiver == null alone.
            if (receiver == null || (!ReferenceEquals(unityObject, null) && unityObject == null))
            {
                return;
            }

            try
            {
                // Exceptions are logged, not rethrown, so the caller of ReturnNow continues. The
                // pending state is already cleared by this point.
                receiver.OnScenarioReturn(tag);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// 戻り待ちを消す
        /// </summary>
        public void ClearPending()
        {
            pendingReceiver = null;
            pendingTag = "";
            hasPending = false;
        }
    }
}
