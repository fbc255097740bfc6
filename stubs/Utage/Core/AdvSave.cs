// Stand-in for Utage's save system (AdvSaveManager, AdvSaveData, AdvSystemSaveData with the gallery's unlock record): save slots and the
// system save as JSON files in a directory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Utage
{
    // The file form of a param store.
    [Serializable]
    public class AdvParamSaveFile
    {
        public List<Entry> Params { get; set; } = new List<Entry>();
        public List<Entry> Structs { get; set; } = new List<Entry>();

        [Serializable]
        public class Entry
        {
            public string Key { get; set; } = "";
            public string Table { get; set; } = "";
            public string Row { get; set; } = "";
            public string Type { get; set; } = "";
            public string FileType { get; set; } = "";
            public string Value { get; set; } = "";
        }

        // Writes the params and struct cells (all, or only one file type).
        public static AdvParamSaveFile From(AdvParamManager param, AdvParamData.FileType? fileType)
        {
            AdvParamSaveFile f = new AdvParamSaveFile();
            foreach (KeyValuePair<string, AdvParamData> kv in param.Tbl)
            {
                if (fileType.HasValue && kv.Value.SaveFileType != fileType.Value)
                {
                    continue;
                }
                f.Params.Add(new Entry
                {
                    Key = kv.Key,
                    Type = kv.Value.Type.ToString(),
                    FileType = kv.Value.SaveFileType.ToString(),
                    Value = AdvParamData.ValueToString(kv.Value.Value),
                });
            }
            foreach (KeyValuePair<string, AdvParamStructTbl> tbl in param.StructTbl)
            {
                foreach (KeyValuePair<string, AdvParamStruct> row in tbl.Value.Tbl)
                {
                    foreach (KeyValuePair<string, AdvParamData> cell in row.Value.Tbl)
                    {
                        if (fileType.HasValue && cell.Value.SaveFileType != fileType.Value)
                        {
                            continue;
                        }
                        f.Structs.Add(new Entry
                        {
                            Table = tbl.Key,
                            Row = row.Key,
                            Key = cell.Key,
                            Type = cell.Value.Type.ToString(),
                            FileType = cell.Value.SaveFileType.ToString(),
                            Value = AdvParamData.ValueToString(cell.Value.Value),
                        });
                    }
                }
            }
            return f;
        }

        // Builds a param store holding exactly what the file holds.
        public AdvParamManager ToParamManager()
        {
            AdvParamManager p = new AdvParamManager();
            foreach (Entry e in Params)
            {
                AdvParamData.ParamType type;
                AdvParamData.TryParseType(e.Type, out type);
                AdvParamData.FileType fileType;
                if (!Enum.TryParse(e.FileType, out fileType))
                {
                    fileType = AdvParamData.FileType.Default;
                }
                p.AddParam(new AdvParamData(e.Key, type, e.Value, fileType));
            }
            foreach (Entry e in Structs)
            {
                AdvParamStructTbl tbl;
                if (!p.StructTbl.TryGetValue(e.Table, out tbl))
                {
                    tbl = new AdvParamStructTbl { Name = e.Table };
                    p.AddStructTbl(e.Table, tbl);
                }
                AdvParamStruct row;
                if (!tbl.Tbl.TryGetValue(e.Row, out row))
                {
                    row = new AdvParamStruct();
                    tbl.Tbl.Add(e.Row, row);
                }
                AdvParamData.ParamType type;
                AdvParamData.TryParseType(e.Type, out type);
                AdvParamData.FileType fileType;
                Enum.TryParse(e.FileType, out fileType);
                row.Tbl[e.Key] = new AdvParamData(e.Key, type, e.Value, fileType);
            }
            p.IsInit = true;
            return p;
        }
    }

    // One save slot.
    public class AdvSaveData
    {
        public enum SaveDataType
        {
            Default,
            Auto,
        }

        [Serializable]
        public class SaveFile
        {
            public string Type { get; set; } = "";
            public string Title { get; set; } = "";
            public string Date { get; set; } = "";
            public string ScenarioLabel { get; set; } = "";
            public AdvParamSaveFile Param { get; set; } = new AdvParamSaveFile();
        }

        public SaveDataType Type { get; private set; }

        // Full path of the slot file.
        public string Path { get; internal set; }

        // Slot number among the normal slots (0-based; -1 for auto/quick).
        public int SlotIndex { get; private set; }

        public bool IsSaved { get; private set; }
        public string Title { get; private set; } = "";
        public DateTime Date { get; private set; }

        // Screenshot; none is taken headless.
        public Texture Texture { get; set; }

        // Label the game resumes at on load ("" = no scenario was playing).
        public string ScenarioLabel { get; private set; } = "";

        AdvParamManager savedParams;

        public AdvSaveData(SaveDataType type, string path, int slotIndex = -1)
        {
            Type = type;
            Path = path;
            SlotIndex = slotIndex;
        }

        // The params of the slot, laid over the engine's defaults (null if the slot is empty).
        public AdvParamManager ReadParam(AdvEngine engine)
        {
            if (!IsSaved || savedParams == null)
            {
                return null;
            }
            AdvParamManager p = new AdvParamManager();
            if (engine != null)
            {
                p.CopyFrom(engine.DataManager.SettingDataManager.DefaultParam);
                p.ReadValuesFrom(savedParams, null);
            }
            else
            {
                p.CopyFrom(savedParams);
            }
            return p;
        }

        // The raw params stored in the slot.
        public AdvParamManager SavedParams { get { return savedParams; } }

        internal void Set(AdvParamManager param, string label, string title, DateTime date)
        {
            savedParams = param.Clone();
            ScenarioLabel = label ?? "";
            Title = title ?? "";
            Date = date;
            IsSaved = true;
        }

        public void Clear()
        {
            savedParams = null;
            ScenarioLabel = "";
            Title = "";
            Date = default(DateTime);
            Texture = null;
            IsSaved = false;
        }

        // Writes the slot file.
        public void Write()
        {
            if (!IsSaved)
            {
                return;
            }
            SaveFile f = new SaveFile
            {
                Type = Type.ToString(),
                Title = Title,
                Date = Date.ToString("o", CultureInfo.InvariantCulture),
                ScenarioLabel = ScenarioLabel,
                Param = AdvParamSaveFile.From(savedParams, null),
            };
            string dir = System.IO.Path.GetDirectoryName(Path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(Path, JsonSerializer.Serialize(f, AdvSaveManager.JsonOptions));
        }

        // Reads the slot file (an absent or broken file leaves the slot empty).
        public bool Read()
        {
            Clear();
            if (string.IsNullOrEmpty(Path) || !File.Exists(Path))
            {
                return false;
            }
            try
            {
                SaveFile f = JsonSerializer.Deserialize<SaveFile>(File.ReadAllText(Path), AdvSaveManager.JsonOptions);
                if (f == null)
                {
                    return false;
                }
                DateTime date;
                DateTime.TryParse(f.Date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date);
                savedParams = (f.Param ?? new AdvParamSaveFile()).ToParamManager();
                ScenarioLabel = f.ScenarioLabel ?? "";
                Title = f.Title ?? "";
                Date = date;
                IsSaved = true;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("[Utage] broken save file " + Path + "\n" + e.Message);
                Clear();
                return false;
            }
        }
    }

    // The save slots: an auto slot, a quick slot and SaveSlotNum normal slots, as files in DirectoryName.
    public class AdvSaveManager : MonoBehaviour
    {
        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };

        [SerializeField]
        int saveSlotNum = 30;

        [SerializeField]
        bool isAutoSave = true;

        string directoryName;
        AdvSaveData autoSaveData;
        readonly List<AdvSaveData> saveDataList = new List<AdvSaveData>();

        // Folder of the slot files (default: <persistentDataPath>/Save). Setting it re-reads the slots.
        public string DirectoryName
        {
            get
            {
                if (string.IsNullOrEmpty(directoryName))
                {
                    directoryName = System.IO.Path.Combine(Application.persistentDataPath, "Save");
                }
                return directoryName;
            }
            set
            {
                directoryName = value;
                saveDataList.Clear();
                autoSaveData = null;
            }
        }

        public bool IsAutoSave
        {
            get { return isAutoSave; }
            set { isAutoSave = value; }
        }

        public AdvSaveData AutoSaveData
        {
            get
            {
                EnsureSlots();
                return autoSaveData;
            }
        }

        // The auto slot (when IsAutoSave) followed by the normal slots.
        public List<AdvSaveData> GetSaveDataList()
        {
            EnsureSlots();
            List<AdvSaveData> list = new List<AdvSaveData>();
            if (isAutoSave)
            {
                list.Add(autoSaveData);
            }
            list.AddRange(saveDataList);
            return list;
        }

        public string SlotPath(string fileName)
        {
            return System.IO.Path.Combine(DirectoryName, fileName);
        }

        void EnsureSlots()
        {
            if (saveDataList.Count == saveSlotNum && autoSaveData != null)
            {
                return;
            }
            ReadAllSaveData();
        }

        // (Re)reads every slot file.
        public void ReadAllSaveData()
        {
            autoSaveData = new AdvSaveData(AdvSaveData.SaveDataType.Auto, SlotPath("save_auto.json"));
            autoSaveData.Read();
            saveDataList.Clear();
            for (int i = 0; i < saveSlotNum; i++)
            {
                AdvSaveData d = new AdvSaveData(AdvSaveData.SaveDataType.Default, SlotPath(string.Format("save_{0:D2}.json", i + 1)), i);
                d.Read();
                saveDataList.Add(d);
            }
        }

        // Fills the slot from the engine's current save point and writes its file.
        public void WriteSaveData(AdvEngine engine, AdvSaveData data)
        {
            if (engine == null || data == null)
            {
                return;
            }
            AdvParamManager param;
            string label;
            string title;
            engine.GetSavePoint(out param, out label, out title);
            data.Set(param, label, title, DateTime.Now);
            try
            {
                data.Write();
            }
            catch (Exception e)
            {
                Debug.LogError("[Utage] save failed: " + data.Path + "\n" + e.Message);
            }
        }
    }

    // The gallery's unlock record: the CGs the scenario has shown and the scene labels it has played.
    public class AdvGalleryData
    {
        internal readonly List<string> cgLabels = new List<string>();
        internal readonly List<string> sceneLabels = new List<string>();

        public bool CheckCgLabel(string label)
        {
            return cgLabels.Contains(label);
        }

        public bool CheckSceneLabel(string label)
        {
            return sceneLabels.Contains(label);
        }

        internal void AddCgLabel(string label)
        {
            if (!cgLabels.Contains(label))
            {
                cgLabels.Add(label);
            }
        }

        internal void AddSceneLabel(string label)
        {
            if (!sceneLabels.Contains(label))
            {
                sceneLabels.Add(label);
            }
        }
    }

    // The system save: config, system params, read texts and the gallery record, in <DirectoryName>/system.json.
    public class AdvSystemSaveData
    {
        [Serializable]
        public class SystemSaveFile
        {
            public AdvConfig.ConfigSaveData Config { get; set; }
            public AdvParamSaveFile Param { get; set; } = new AdvParamSaveFile();
            public List<string> ReadTexts { get; set; } = new List<string>();
            public List<string> GalleryCg { get; set; } = new List<string>();
            public List<string> GalleryScene { get; set; } = new List<string>();
        }

        public AdvGalleryData GalleryData { get; } = new AdvGalleryData();

        string directoryName;

        public string DirectoryName
        {
            get
            {
                if (string.IsNullOrEmpty(directoryName))
                {
                    directoryName = Path.Combine(Application.persistentDataPath, "Save");
                }
                return directoryName;
            }
            set { directoryName = value; }
        }

        public string FileName { get; set; } = "system.json";

        public string FilePath { get { return Path.Combine(DirectoryName, FileName); } }

        public bool DontSave { get; set; }

        // Writes config, system params, read texts and the gallery record of the engine.
        public void Write(AdvEngine engine)
        {
            if (DontSave || engine == null)
            {
                return;
            }
            try
            {
                SystemSaveFile f = new SystemSaveFile
                {
                    Config = engine.Config.ToSaveData(),
                    Param = AdvParamSaveFile.From(engine.Param, AdvParamData.FileType.System),
                    ReadTexts = new List<string>(engine.ReadTexts),
                    GalleryCg = new List<string>(GalleryData.cgLabels),
                    GalleryScene = new List<string>(GalleryData.sceneLabels),
                };
                Directory.CreateDirectory(DirectoryName);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(f, AdvSaveManager.JsonOptions));
            }
            catch (Exception e)
            {
                Debug.LogError("[Utage] system save failed: " + FilePath + "\n" + e.Message);
            }
        }

        // Reads the file into the engine (config, system params, read texts, gallery record). False when there is none.
        public bool Read(AdvEngine engine)
        {
            if (engine == null || !File.Exists(FilePath))
            {
                return false;
            }
            try
            {
                SystemSaveFile f = JsonSerializer.Deserialize<SystemSaveFile>(File.ReadAllText(FilePath), AdvSaveManager.JsonOptions);
                if (f == null)
                {
                    return false;
                }
                if (f.Config != null)
                {
                    engine.Config.ReadSaveData(f.Config);
                }
                if (f.Param != null)
                {
                    engine.Param.ReadValuesFrom(f.Param.ToParamManager(), AdvParamData.FileType.System);
                }
                if (f.ReadTexts != null)
                {
                    foreach (string s in f.ReadTexts)
                    {
                        engine.ReadTexts.Add(s);
                    }
                }
                foreach (string s in f.GalleryCg ?? new List<string>())
                {
                    GalleryData.AddCgLabel(s);
                }
                foreach (string s in f.GalleryScene ?? new List<string>())
                {
                    GalleryData.AddSceneLabel(s);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("[Utage] broken system save " + FilePath + "\n" + e.Message);
                return false;
            }
        }
    }
}
