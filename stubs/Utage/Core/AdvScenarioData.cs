// Stand-in for Utage's scenario data (AdvDataManager, AdvSettingDataManager, AdvScenarioData, AdvScenarioLabelData, AdvCommandSendMessage,
// the gallery's CG and scene rows): the sheets of the book, split into labels of command rows.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
    // One row of a scenario sheet.
    public class AdvScenarioRow
    {
        public string SheetName { get; set; }
        public int RowIndex { get; set; }
        public string Command { get; set; } = "";
        public string Arg1 { get; set; } = "";
        public string Arg2 { get; set; } = "";
        public string Arg3 { get; set; } = "";
        public string Arg4 { get; set; } = "";
        public string Arg5 { get; set; } = "";
        public string Arg6 { get; set; } = "";
        public string Text { get; set; } = "";

        public bool IsText { get { return string.IsNullOrEmpty(Command) && !string.IsNullOrEmpty(Text); } }

        public bool IsCommand(string name)
        {
            return string.Equals(Command, name, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return string.Format("{0}:{1} {2} {3} {4}", SheetName, RowIndex, Command, Arg1, Text);
        }
    }

    // A label: its rows up to the next label or the sheet end.
    public class AdvScenarioLabelData
    {
        public string ScenarioLabel { get; private set; }
        public AdvScenarioData ScenarioData { get; private set; }
        public List<AdvScenarioRow> Rows { get; } = new List<AdvScenarioRow>();

        public AdvScenarioLabelData(string label, AdvScenarioData data)
        {
            ScenarioLabel = label;
            ScenarioData = data;
        }
    }

    // A scenario sheet.
    public class AdvScenarioData
    {
        public string Name { get; private set; }
        public Dictionary<string, AdvScenarioLabelData> ScenarioLabels { get; } = new Dictionary<string, AdvScenarioLabelData>();

        public AdvScenarioData(string name)
        {
            Name = name;
        }

        // Builds the labels of a sheet with header `Command Arg1..Arg6 Text`. Rows before the first label
        // belong to a label named after the sheet.
        public static AdvScenarioData FromGrid(StringGrid grid)
        {
            AdvScenarioData data = new AdvScenarioData(grid.Name);
            if (grid.Rows.Count == 0)
            {
                return data;
            }
            StringGridRow header = grid.Rows[0];
            Dictionary<string, int> cols = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < header.Length; i++)
            {
                string h = header.GetCell(i).Trim();
                if (h.Length > 0 && !cols.ContainsKey(h))
                {
                    cols[h] = i;
                }
            }
            Func<StringGridRow, string, int, string> cell = (row, name, fallback) =>
            {
                int index;
                if (!cols.TryGetValue(name, out index))
                {
                    index = fallback;
                }
                return row.GetCell(index).Trim();
            };

            AdvScenarioLabelData current = null;
            for (int r = 1; r < grid.Rows.Count; r++)
            {
                StringGridRow row = grid.Rows[r];
                if (row.IsCommentOut || row.IsEmpty)
                {
                    continue;
                }
                string command = cell(row, "Command", 0);
                if (command.StartsWith("*"))
                {
                    string label = AdvScenarioPlayer.NormalizeLabel(command);
                    current = new AdvScenarioLabelData(label, data);
                    if (data.ScenarioLabels.ContainsKey(label))
                    {
                        Debug.LogError(string.Format("[Utage] label *{0} defined twice in sheet {1}", label, grid.Name));
                    }
                    data.ScenarioLabels[label] = current;
                    continue;
                }
                if (command.StartsWith("//"))
                {
                    continue;
                }
                if (current == null)
                {
                    current = new AdvScenarioLabelData(grid.Name, data);
                    data.ScenarioLabels[grid.Name] = current;
                }
                AdvScenarioRow sr = new AdvScenarioRow
                {
                    SheetName = grid.Name,
                    RowIndex = r,
                    Command = command,
                    Arg1 = cell(row, "Arg1", 1),
                    Arg2 = cell(row, "Arg2", 2),
                    Arg3 = cell(row, "Arg3", 3),
                    Arg4 = cell(row, "Arg4", 4),
                    Arg5 = cell(row, "Arg5", 5),
                    Arg6 = cell(row, "Arg6", 6),
                    Text = UnescapeText(cell(row, "Text", 7)),
                };
                current.Rows.Add(sr);
            }
            return data;
        }

        // `\n` and `<br>` in a text cell are line breaks.
        static string UnescapeText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            return text.Replace("\\n", "\n").Replace("<br>", "\n");
        }
    }

    // Data from the setting sheets.
    public class AdvSettingDataManager
    {
        // The params as the Param sheet and the struct sheets define them.
        public AdvParamManager DefaultParam { get; } = new AdvParamManager();

        public AdvSoundSetting SoundSetting { get; } = new AdvSoundSetting();

        // The CG rows of the book (sheet `CgGallery`), in sheet order.
        public List<AdvCgGallerySettingData> CgGallerySetting { get; } = new List<AdvCgGallerySettingData>();

        // The scene rows of the book (sheet `SceneGallery`), in sheet order.
        public List<AdvSceneGallerySettingData> SceneGallerySetting { get; } = new List<AdvSceneGallerySettingData>();
    }

    // A CG of the book: its label (what the scenario's BgEvent shows), its file and its gallery category.
    public class AdvCgGallerySettingData
    {
        Texture texture;

        public string Key { get; set; } = "";
        public string FileName { get; set; } = "";
        public string Category { get; set; } = "";

        // The CG's picture. No art is loaded headless: a blank texture named after the file.
        public Texture Texture
        {
            get
            {
                if (texture == null)
                {
                    texture = new Texture2D(4, 4) { name = FileName };
                }
                return texture;
            }
        }
    }

    // A scene of the book: the scenario label it replays, its title and its gallery category.
    public class AdvSceneGallerySettingData
    {
        public string ScenarioLabel { get; set; } = "";
        public string Title { get; set; } = "";
        public string Category { get; set; } = "";
    }

    // The scenario and setting data of the engine.
    public class AdvDataManager
    {
        public AdvSettingDataManager SettingDataManager { get; } = new AdvSettingDataManager();

        // Scenario sheets by sheet name.
        public Dictionary<string, AdvScenarioData> ScenarioDataTbl { get; } = new Dictionary<string, AdvScenarioData>();

        public bool IsReadySettings { get; internal set; }

        // The sheet that holds the label (with or without the leading '*'), or null.
        public AdvScenarioData FindScenarioData(string label)
        {
            AdvScenarioLabelData data = FindScenarioLabelData(label);
            return data != null ? data.ScenarioData : null;
        }

        public AdvScenarioLabelData FindScenarioLabelData(string label)
        {
            string key = AdvScenarioPlayer.NormalizeLabel(label);
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            foreach (AdvScenarioData data in ScenarioDataTbl.Values)
            {
                AdvScenarioLabelData labelData;
                if (data.ScenarioLabels.TryGetValue(key, out labelData))
                {
                    return labelData;
                }
            }
            return null;
        }

        // The first label of the first sheet (the start when no label is given).
        public string FirstLabel()
        {
            foreach (AdvScenarioData data in ScenarioDataTbl.Values)
            {
                foreach (string label in data.ScenarioLabels.Keys)
                {
                    return label;
                }
            }
            return null;
        }
    }

    // The SendMessage command as the receiver's OnDoCommand gets it.
    public class AdvCommandSendMessage
    {
        public string Name { get; set; } = "";
        public string Arg2 { get; set; } = "";
        public string Arg3 { get; set; } = "";
        public string Arg4 { get; set; } = "";
        public string Arg5 { get; set; } = "";
        public string Arg6 { get; set; } = "";
        public string Text { get; set; } = "";

        public AdvCommandSendMessage()
        {
        }

        public AdvCommandSendMessage(AdvScenarioRow row)
        {
            Name = row.Arg1;
            Arg2 = row.Arg2;
            Arg3 = row.Arg3;
            Arg4 = row.Arg4;
            Arg5 = row.Arg5;
            Arg6 = row.Arg6;
            Text = row.Text;
        }
    }

    // Jump bookkeeping of Utage (only the debug switch is used).
    public static class AdvJumpManager
    {
        public static bool SuppressTerminateSubroutineError { get; set; }
    }
}
