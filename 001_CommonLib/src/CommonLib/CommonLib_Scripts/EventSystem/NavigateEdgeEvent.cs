using System;
using UnityEngine.Events;

namespace CommonLib.EventSystem
{
    /// <summary>
    /// 左右ナビゲーションが端に達したときのイベント（引数: -1 = 左, +1 = 右）
    /// </summary>
    [Serializable]
    public class NavigateEdgeEvent : UnityEvent<int> { }
}
