/*
 * Writes warnings, errors, assertions and exceptions from Unity's log to a UTF-8 text file. The
 * file goes in a Log folder inside the parent of Application.dataPath. Create runs before the
 * first scene loads and adds a persistent GameObject carrying this component. Awake keeps a single
 * instance, opens a timestamped file with a header, and only then subscribes to the threaded log
 * event. Every write takes one static lock because that event can arrive from any thread.
 * OnDestroy unsubscribes before closing the writer under the same lock.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace UserScripts
{
    public class ExeLogFileWriter : MonoBehaviour
    {
        /// <summary>
        /// Shared by header writes, log callbacks and shutdown so one entry's lines are not
        /// interleaved with another thread's or with closing.
        /// </summary>
        private static readonly object LockObject = new object();
        private static ExeLogFileWriter instance;

        private StreamWriter writer;
        private string logFilePath;

        /// <summary>
        /// ゲーム開始時に自動生成
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Create()
        {
            if (instance != null)
            {
                return;
            }

            GameObject go = new GameObject(nameof(ExeLogFileWriter));
            // AddComponent runs Awake immediately, so Awake sees instance still null and claims it
            // itself before this assignment.
            instance = go.AddComponent<ExeLogFileWriter>();
            DontDestroyOnLoad(go);
        }

        private void Awake()
        {
            // Any other copy, such as one placed in a scene, destroys its whole GameObject.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            // The file is opened before subscribing so the first message finds a writer; if
            // opening throws, the subscription is never made.
            InitLogFile();

            Application.logMessageReceivedThreaded += OnLogMessageReceived;
        }

        private void OnDestroy()
        {
            // Unsubscribing first stops new callbacks; one already inside the lock finishes before
            // the writer closes, and a later arrival sees null and returns.
            Application.logMessageReceivedThreaded -= OnLogMessageReceived;

            lock (LockObject)
            {
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                    writer.Dispose();
                    writer = null;
                }
            }

            if (instance == this)
            {
                instance = null;
            }
        }

        private void InitLogFile()
        {
            string exeFolder = GetExeFolderPath();
            string logFolder = Path.Combine(exeFolder, "Log");

            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

            // The name has second precision; a second start within the same second gets the same
            // path and, with append false, replaces that file's content.
            string fileName = $"Log_{DateTime.Now:yyyyMMdd_HHmmss}.txt";

            logFilePath = Path.Combine(logFolder, fileName);
            writer = new StreamWriter(logFilePath, false, Encoding.UTF8);
            // Each WriteLine is flushed to disk at once, so entries written before an abrupt exit
            // stay in the file.
            writer.AutoFlush = true;

            WriteHeader();
        }

        private static string GetExeFolderPath()
        {
            // Falls back to dataPath itself when it has no parent directory.
            return Directory.GetParent(Application.dataPath)?.FullName ?? Application.dataPath;
        }

        private void WriteHeader()
        {
            lock (LockObject)
            {
                if (writer == null)
                {
                    return;
                }

                writer.WriteLine("========================================");
                writer.WriteLine("Unity Runtime Log");
                writer.WriteLine($"StartTime : {DateTime.Now:yyyy/MM/dd HH:mm:ss}");
                writer.WriteLine($"Product   : {Application.productName}");
                writer.WriteLine($"Version   : {Application.version}");
                writer.WriteLine($"Unity     : {Application.unityVersion}");
                writer.WriteLine($"Platform  : {Application.platform}");
                writer.WriteLine($"LogPath   : {logFilePath}");
                writer.WriteLine("========================================");
                writer.WriteLine();
            }
        }

        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            // The type filter runs before locking, so ordinary Log messages never take the lock.
            if (!ShouldWrite(type))
            {
                return;
            }

            lock (LockObject)
            {
                if (writer == null)
                {
                    return;
                }

                writer.WriteLine("--------------------------------------------------");
                writer.WriteLine($"Time : {DateTime.Now:yyyy/MM/dd HH:mm:ss.fff}");
                writer.WriteLine($"Type : {type}");
                writer.WriteLine();
                writer.WriteLine("Message:");
                writer.WriteLine(condition);

                // The stack trace section is written only when the trace is non-empty.
                if (!string.IsNullOrEmpty(stackTrace))
                {
                    writer.WriteLine();
                    writer.WriteLine("StackTrace:");
                    writer.WriteLine(stackTrace);
                }

                writer.WriteLine("--------------------------------------------------");
                writer.WriteLine();
            }
        }

        private static bool ShouldWrite(LogType type)
        {
            // LogType.Log is the only type left out.
            return type == LogType.Error
                || type == LogType.Exception
                || type == LogType.Warning
                || type == LogType.Assert;
        }
    }
}
