/*
 * Changes where the Utage AdvEngine writes save files and system save data to a folder beside the
 * Unity data folder. On Awake it builds the path, creates the folder if absent, then finds the
 * first AdvEngine in the scene and sets both DirectoryName values. DefaultExecutionOrder(-200)
 * makes this Awake run before scripts at the default order of zero.
 */
using System.IO;
using Utage;
using UnityEngine;

namespace CommonLib.GameSystem
{
    /// <summary>
    /// AdvEngine の SaveManager / SystemSaveData の保存先を、
    /// Application.dataPath の一つ上のフォルダに変更する
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class CustomSavePath : MonoBehaviour
    {
        [Header("セーブフォルダ名")]
        [SerializeField] private string saveFolderName = "SaveData";

        private void Awake()
        {
            string savePath = BuildSavePath();

            // フォルダが存在しなければ作成
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
                Debug.Log($"[CustomSavePath] フォルダを作成しました: {savePath}");
            }

            ApplyToAdvEngine(savePath);
        }

        private string BuildSavePath()
        {
            // dataPath の一つ上 = プロジェクトルートまたはゲーム実行ファイルと同階層
            string dataPathParent = Path.GetDirectoryName(Application.dataPath);
            return Path.Combine(dataPathParent, saveFolderName);
        }

        private void ApplyToAdvEngine(string savePath)
        {
            AdvEngine engine = FindFirstObjectByType<AdvEngine>();
            // With no engine, the folder that was just created stays, but no save path is changed.
            if (engine == null)
            {
                Debug.LogError("[CustomSavePath] AdvEngine が見つかりません。スクリプトをアタッチしたオブジェクトを確認してください。");
                return;
            }

            // SaveManager の保存先を上書き
            engine.SaveManager.DirectoryName = savePath;

            // SystemSaveData の保存先を上書き
            engine.SystemSaveData.DirectoryName = savePath;

            Debug.Log($"[CustomSavePath] セーブパスを設定しました: {savePath}");
        }
    }
}
