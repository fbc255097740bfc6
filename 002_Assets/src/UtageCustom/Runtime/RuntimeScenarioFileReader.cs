/*
 * Turns a folder of tab-separated text files into a StringGridDictionary keyed by file name
 * without extension, one StringGrid per file. TryReadScenario lists only the matching files in the
 * top folder, sorts them and parses each with ReadSheet. Any error in reading the folder, reading
 * a file or parsing aborts the whole load and leaves dict null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Utage;

/// <summary>
/// 台本フォルダの *.tsv をすべて読み、シート名（拡張子なしのファイル名）→ シートの StringGridDictionary にする。
/// 形式: UTF-8、タブ区切り、1行目がヘッダー。1セル目が "//" で始まる行はコメントとして読み飛ばす。
/// </summary>
[AddComponentMenu("UtageCustom/Runtime/RuntimeScenarioFileReader")]
public class RuntimeScenarioFileReader : MonoBehaviour
{
    [Tooltip("読み込むファイルのパターン")]
    [SerializeField] private string searchPattern = "*.tsv";

    /// <summary>
    /// フォルダ内の台本ファイルを読み込む。1枚も読めなければ false。
    /// </summary>
    public bool TryReadScenario(string directoryPath, out StringGridDictionary dict)
    {
        dict = null;
        if (string.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath))
        {
            Debug.LogError(string.Format("[RuntimeScenarioFileReader] フォルダがありません: {0}", directoryPath));
            return false;
        }

        string[] files;
        try
        {
            files = Directory.GetFiles(directoryPath, searchPattern, SearchOption.TopDirectoryOnly);
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("[RuntimeScenarioFileReader] フォルダを読めません: {0} ({1})", directoryPath, e.Message));
            return false;
        }
        // Ordinal sorting reads the files in the same order on every machine and culture.
        Array.Sort(files, StringComparer.Ordinal);

        var result = new StringGridDictionary();
        foreach (string file in files)
        {
            string sheetName = Path.GetFileNameWithoutExtension(file);
            if (string.IsNullOrEmpty(sheetName))
            {
                continue;
            }
            if (result.ContainsKey(sheetName))
            {
                Debug.LogWarning(string.Format("[RuntimeScenarioFileReader] 同名シートを上書きします: {0}", sheetName));
            }

            try
            {
                result.Add(sheetName, ReadSheet(sheetName, File.ReadAllText(file, Encoding.UTF8)));
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("[RuntimeScenarioFileReader] 読み込み失敗: {0} ({1})", file, e.Message));
                // A single unreadable file fails the whole load, so a partly loaded scenario is
                // never returned.
                return false;
            }
        }

        // An empty result also fails, e.g. a folder with no matching files or with only files
        // whose names are empty.
        if (result.Count == 0)
        {
            Debug.LogError(string.Format("[RuntimeScenarioFileReader] {0} がありません: {1}", searchPattern, directoryPath));
            return false;
        }

        dict = result;
        return true;
    }

    /// <summary>
    /// TSV テキストを1シートにする（空行とコメント行は除く）
    /// </summary>
    public static StringGrid ReadSheet(string sheetName, string text)
    {
        var grid = new StringGrid(sheetName);
        if (string.IsNullOrEmpty(text))
        {
            return grid;
        }

        // BOM を除く
        if (text[0] == '\uFEFF')
        {
            text = text.Substring(1);
        }

        // Splitting on '\n' and trimming a trailing '\r' from each line accepts both LF and CRLF
        // endings. A tab always starts a new cell, with no quoting or trimming of cells.
        string[] lines = text.Split('\n');
        foreach (string rawLine in lines)
        {
            string line = rawLine.TrimEnd('\r');
            // Lines holding only whitespace are dropped, so blank lines never become empty rows.
            if (line.Trim().Length == 0)
            {
                continue;
            }

            string[] cells = line.Split('\t');
            // Only the first cell decides, and leading spaces before // are allowed; e.g. "
            // //note<TAB>x" is skipped, but "a<TAB>//x" is kept.
            if (cells[0].TrimStart().StartsWith("//", StringComparison.Ordinal))
            {
                continue;
            }
            grid.AddRow(cells);
        }
        return grid;
    }
}
