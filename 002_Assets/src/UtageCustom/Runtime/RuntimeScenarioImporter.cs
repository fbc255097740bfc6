/*
 * Hands an already read StringGridDictionary to the AdvEngine and boots the engine from that data;
 * when no engine is assigned, one is found in the scene. An empty dictionary, a missing engine or
 * any exception while booting gives false after logging.
 */
using System;
using UnityEngine;
using Utage;
using UtageExtensions;

/// <summary>
/// 読み込んだ台本（StringGridDictionary）を ADV エンジンへ渡して起動する。
/// </summary>
[AddComponentMenu("UtageCustom/Runtime/RuntimeScenarioImporter")]
public class RuntimeScenarioImporter : MonoBehaviour
{
    // 未指定ならシーン内の AdvEngine を自動検索
    [Tooltip("未指定ならシーン内の AdvEngine を自動検索")]
    [SerializeField] private AdvEngine engine;

    public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

    /// <summary>
    /// 台本をエンジンに取り込む。失敗したら false。
    /// </summary>
    public bool TryImportAndLoadScenario(StringGridDictionary dict)
    {
        if (dict == null || dict.Count == 0)
        {
            Debug.LogError("[RuntimeScenarioImporter] 台本が空です");
            return false;
        }

        AdvEngine advEngine = Engine;
        if (advEngine == null)
        {
            Debug.LogError("[RuntimeScenarioImporter] AdvEngine がありません");
            return false;
        }

        try
        {
            // The exception is caught so that a bad scenario returns false to the caller instead
            // of escaping. Both the message and the full exception are logged.
            advEngine.BootFromStringGridDictionary(dict);
        }
        catch (Exception e)
        {
            Debug.LogError("[RuntimeScenarioImporter] 取り込み失敗: " + e.Message);
            Debug.LogException(e);
            return false;
        }
        return true;
    }
}
