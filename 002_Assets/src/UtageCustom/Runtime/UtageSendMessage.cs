using UnityEngine;
using Utage;
using UtageExtensions;

namespace UtageCustom
{
    /// <summary>
    /// シナリオの SendMessage コマンドの受け手（基底）。
    /// AdvScenarioPlayer.SendMessageTarget にこの GameObject を登録し、
    /// 派生クラスの OnDoCommand(AdvCommandSendMessage) が GameObject.SendMessage で呼ばれる。
    /// </summary>
    [AddComponentMenu("UtageCustom/Lib/UtageSendMessage")]
    public class UtageSendMessage : MonoBehaviour
    {
        /// <summary>
        /// ADVエンジン（未設定なら Find で探す）
        /// </summary>
        [SerializeField]
        protected AdvEngine engine;
        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        protected virtual void Awake()
        {
            RegisterSendMessageTarget();
        }

        protected virtual void Start()
        {
            // Awake 時にエンジンが未準備だった場合に備えてもう一度
            RegisterSendMessageTarget();
        }

        /// <summary>
        /// シナリオの SendMessage の送り先に自分を登録する（Inspector で別の送り先が設定済みなら触らない）
        /// </summary>
        protected void RegisterSendMessageTarget()
        {
            AdvEngine advEngine = Engine;
            if (advEngine == null || advEngine.ScenarioPlayer == null)
            {
                return;
            }
            if (advEngine.ScenarioPlayer.SendMessageTarget == null)
            {
                advEngine.ScenarioPlayer.SendMessageTarget = gameObject;
            }
        }

        /// <summary>
        /// Live2D パラメータ系コマンド（PreloadLive2DParam / Live2DParam）。派生クラスで処理する。
        /// </summary>
        protected virtual void HandleLive2DParam(AdvCommandSendMessage command)
        {
            Debug.LogWarning("[UtageSendMessage] HandleLive2DParam is not implemented: " + (command != null ? command.Name : ""));
        }
    }
}
