/*
 * On Start, the component waits for the AdvEngine to finish loading, reads a scenario folder
 * beside the Assets folder through RuntimeScenarioFileReader, and passes the sheet dictionary to
 * RuntimeScenarioImporter. Awake resolves both required sibling components and, if none is
 * assigned, the engine; Reload needs all three. Each Reload records its outcome in Loaded,
 * LoadedSheetCount and LastStatus, and logs failures as warnings.
 */
using System.IO;
using UnityEngine;
using Utage;

// 起動時にディスク上の台本フォルダを読み込んで反映する。
[RequireComponent(typeof(RuntimeScenarioFileReader))]
[RequireComponent(typeof(RuntimeScenarioImporter))]
public class AdvDynamicScenarioLoader : MonoBehaviour
{
    // Application.dataPath の一つ上からの相対フォルダ名
    [Tooltip("Application.dataPath の一つ上からの相対フォルダ名")]
    [SerializeField] private string directoryName = "DynamicScenario";

    [SerializeField] private bool loadOnStart = true;

    // 未指定ならシーン内の AdvEngine を自動検索
    [Tooltip("未指定ならシーン内の AdvEngine を自動検索")]
    [SerializeField] private AdvEngine engine;

    private RuntimeScenarioFileReader reader;
    private RuntimeScenarioImporter importer;

    public bool Loaded { get; private set; }
    public int LoadedSheetCount { get; private set; }

    // 実体は Application.dataPath の一つ上の <directoryName>
    public string DirectoryPath
    {
        // For example, with dataPath "/proj/Assets" and the default name, GetFullPath resolves the
        // ".." and gives "/proj/DynamicScenario".
        get { return Path.GetFullPath(Path.Combine(Application.dataPath, "..", directoryName)); }
    }

    public string LastStatus { get; private set; } = "(未実行)";

    private void Awake()
    {
        reader = GetComponent<RuntimeScenarioFileReader>();
        importer = GetComponent<RuntimeScenarioImporter>();
        if (engine == null)
        {
            engine = FindFirstObjectByType<AdvEngine>();
        }
    }

    private System.Collections.IEnumerator Start()
    {
        if (!loadOnStart)
        {
            yield break;
        }
        // エンジンの読み込みが終わるまで待つ(最大30秒)
        float waited = 0f;
        // With no engine the wait is skipped. After 30 seconds of unscaled time, Reload runs even
        // if the engine is still loading.
        while (engine != null && engine.IsLoading && waited < 30f)
        {
            waited += Time.unscaledDeltaTime;
            yield return null;
        }
        // さらに1フレーム待ってから反映する
        yield return null;
        Reload();
    }

    // 台本ディレクトリを読み込んで反映する
    public bool Reload()
    {
        // Both values are reset first, so a failed reload never leaves an earlier success visible.
        Loaded = false;
        LoadedSheetCount = 0;
        if (engine == null || reader == null || importer == null)
        {
            LastStatus = "参照未設定";
            return Fail();
        }
        string path = DirectoryPath;
        if (!Directory.Exists(path))
        {
            LastStatus = string.Format("フォルダがありません: {0}", path);
            return Fail();
        }
        if (!reader.TryReadScenario(path, out StringGridDictionary dict))
        {
            LastStatus = "読み込み失敗 (Console のログを確認)";
            return Fail();
        }
        // The count is set before the import, so it can stay nonzero when the import fails while
        // Loaded stays false.
        LoadedSheetCount = CountSheets(dict);
        if (!importer.TryImportAndLoadScenario(dict))
        {
            LastStatus = "インポート失敗";
            return Fail();
        }
        Loaded = true;
        LastStatus = string.Format("OK: {0} シート読み込み ({1})", LoadedSheetCount, path);
        Debug.Log(string.Format("[DynamicScenario] {0}", LastStatus));
        return true;
    }

    private bool Fail()
    {
        Debug.LogWarning(string.Format("[DynamicScenario] {0}", LastStatus));
        return false;
    }

    private static int CountSheets(StringGridDictionary dict)
    {
        // Keys プロパティをリフレクションで取得し、その要素数を数える
        if (dict == null)
        {
            return 0;
        }
        // If the dictionary type has no Keys property, or its value is not enumerable, the
        // null-conditional and the as-cast give null and the count is 0.
        System.Collections.IEnumerable keys = dict.GetType().GetProperty("Keys")?.GetValue(dict) as System.Collections.IEnumerable;
        if (keys == null)
        {
            return 0;
        }
        int count = 0;
        foreach (object k in keys)
        {
            count++;
        }
        return count;
    }
}
