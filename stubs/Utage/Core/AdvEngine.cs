// Stand-in for Utage's AdvEngine: boots from the scenario book, owns params, config, scenario player, page, selections, backlog, sound and saves, and drives them each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Utage
{
    public class AdvEngine : MonoBehaviour
    {
        // Label StartGame("") starts at, when the book has it (else the first label of the first sheet).
        [SerializeField]
        public string StartScenarioLabel = "Start";

        // When true the engine itself advances the waiting text: Enter/Space/pad South when no ADV UI manager is
        // active, pad South when one is active in Default status (it handles Enter/Space and clicks itself).
        [SerializeField]
        public bool HandleAdvanceInput = true;

        readonly AdvDataManager dataManager = new AdvDataManager();
        readonly AdvParamManager param = new AdvParamManager();
        readonly AdvGraphicManager graphicManager = new AdvGraphicManager();
        readonly AdvSystemSaveData systemSaveData = new AdvSystemSaveData();
        readonly AdvScreenResolution screenResolution = new AdvScreenResolution();
        readonly HashSet<string> readTexts = new HashSet<string>();

        AdvConfig config;
        AdvScenarioPlayer scenarioPlayer;
        AdvPage page;
        AdvSelectionManager selectionManager;
        AdvBacklogManager backlogManager;
        AdvSaveManager saveManager;
        SoundManager soundManager;
        AdvUiManager uiManager;

        bool isBooted;
        bool isLoadingSave;
        AdvParamManager savePointParam;
        string savePointLabel = "";

        // ---- parts ----

        public AdvDataManager DataManager { get { return dataManager; } }
        public AdvParamManager Param { get { return param; } }
        public AdvGraphicManager GraphicManager { get { return graphicManager; } }
        public AdvSystemSaveData SystemSaveData { get { return systemSaveData; } }
        public AdvScreenResolution ScreenResolution { get { return screenResolution; } }

        public AdvConfig Config { get { return GetPart(ref config); } }
        public AdvScenarioPlayer ScenarioPlayer { get { return GetPart(ref scenarioPlayer); } }
        public AdvPage Page { get { return GetPart(ref page); } }
        public AdvSelectionManager SelectionManager { get { return GetPart(ref selectionManager); } }
        public AdvBacklogManager BacklogManager { get { return GetPart(ref backlogManager); } }
        public AdvSaveManager SaveManager { get { return GetPart(ref saveManager); } }

        // The scene's SoundManager, else one added to the engine's GameObject.
        public SoundManager SoundManager
        {
            get
            {
                if (soundManager == null)
                {
                    soundManager = SoundManager.GetInstance();
                }
                if (soundManager == null)
                {
                    soundManager = GetPart(ref soundManager);
                }
                return soundManager;
            }
        }

        // The scene's ADV UI manager (found on the scene, inactive included), or null.
        public AdvUiManager UiManager
        {
            get
            {
                if (uiManager == null)
                {
                    uiManager = GetComponentInChildren<AdvUiManager>(true);
                }
                if (uiManager == null)
                {
                    uiManager = FindFirstObjectByType<AdvUiManager>(FindObjectsInactive.Include);
                }
                return uiManager;
            }
        }

        // A part: on the engine's GameObject or its children, else anywhere in the scene (a scene may hold it
        // elsewhere, e.g. linked by a serialized field), else added to the engine's GameObject.
        T GetPart<T>(ref T part) where T : Component
        {
            if (part == null)
            {
                part = GetComponentInChildren<T>(true);
                if (part == null)
                {
                    part = FindFirstObjectByType<T>(FindObjectsInactive.Include);
                }
                if (part == null)
                {
                    part = gameObject.AddComponent<T>();
                }
            }
            return part;
        }

        // ---- state ----

        // True until the book is booted (BootFromStringGridDictionary).
        public bool IsWaitBootLoading { get { return !isBooted; } }

        // True while the engine itself loads something: only a save being loaded (OpenLoadGame, one frame).
        // The stand-in has no built-in project, so this is false at boot: AdvDynamicScenarioLoader.Start waits on it
        // (up to 30 s) before it imports the book, as it waits for Utage's own boot. Wait on IsWaitBootLoading for the book.
        public bool IsLoading { get { return isLoadingSave; } }

        // True while no scenario plays (also before boot); false while a save loads, as Utage clears the end when a load starts.
        public bool IsEndScenario { get { return ScenarioPlayer.IsEndScenario && !isLoadingSave; } }

        // The scenario was started by StartSceneGallery (stays true after its end until another start).
        public bool IsSceneGallery { get; private set; }

        // Texts already read ("sheet:row").
        public HashSet<string> ReadTexts { get { return readTexts; } }

        protected virtual void Awake()
        {
            // Create the parts on the engine's GameObject so scene links can find them.
            Config.enabled = true;
            ScenarioPlayer.Engine = this;
            Page.Engine = this;
            SelectionManager.enabled = true;
            BacklogManager.enabled = true;
            SaveManager.enabled = true;
            // Utage scenes always hold a SoundManager (SoundManager.GetInstance() is used unchecked).
            SoundManager.enabled = true;
            Application.quitting += OnQuitting;
        }

        protected virtual void OnDestroy()
        {
            Application.quitting -= OnQuitting;
        }

        void OnQuitting()
        {
            if (isBooted)
            {
                WriteSystemData();
            }
        }

        // ---- boot ----

        // Boots from the book: sheet `Param` (Label Type Value [FileType]), struct sheets `Name{}` (row 1 column
        // names, row 2 column types [":FileType"], then rows; key = first cell), `Localize` (Key Text), optional `Sound`
        // (Label Type FileName), `CgGallery` (Label FileName Category) and `SceneGallery` (Label Title Category),
        // every other sheet = scenario (Command Arg1..Arg6 Text).
        // Params are reset to the sheet defaults on the first boot (then the system save is read);
        // a later boot keeps the current values and adds new keys.
        public void BootFromStringGridDictionary(StringGridDictionary dict)
        {
            if (dict == null)
            {
                throw new ArgumentNullException(nameof(dict));
            }
            AdvParamManager defaults = dataManager.SettingDataManager.DefaultParam;
            defaults.Clear();
            dataManager.ScenarioDataTbl.Clear();
            dataManager.SettingDataManager.SoundSetting.Clear();
            dataManager.SettingDataManager.CgGallerySetting.Clear();
            dataManager.SettingDataManager.SceneGallerySetting.Clear();
            foreach (string name in dict.Keys)
            {
                StringGrid grid = dict[name];
                if (name == "Param")
                {
                    BookReader.ReadParamSheet(grid, defaults);
                }
                else if (name.EndsWith("{}"))
                {
                    BookReader.ReadStructSheet(grid, defaults);
                }
                else if (name == "Localize")
                {
                    BookReader.ReadLocalizeSheet(grid, LanguageManager.Instance);
                }
                else if (name == "Sound")
                {
                    BookReader.ReadSoundSheet(grid, dataManager.SettingDataManager.SoundSetting);
                }
                else if (name == "CgGallery")
                {
                    BookReader.ReadCgGallerySheet(grid, dataManager.SettingDataManager.CgGallerySetting);
                }
                else if (name == "SceneGallery")
                {
                    BookReader.ReadSceneGallerySheet(grid, dataManager.SettingDataManager.SceneGallerySetting);
                }
                else
                {
                    dataManager.ScenarioDataTbl[name] = AdvScenarioData.FromGrid(grid);
                }
            }
            defaults.IsInit = true;
            dataManager.IsReadySettings = true;
            if (!isBooted || !param.IsInit)
            {
                param.InitDefaultAll(defaults);
                systemSaveData.Read(this);
            }
            else
            {
                param.MergeMissingFrom(defaults);
            }
            isBooted = true;
        }

        // ---- scenario control ----

        // Leaves the current scenario (if any) and plays the label.
        public void JumpScenario(string label)
        {
            IsSceneGallery = false;
            ScenarioPlayer.StartLabel(label);
        }

        /// <summary>
        /// This stub ignores the page argument and always plays the label from its start, whereas
        /// Utage starts at the given page within the label.
        /// </summary>
        public void StartScenario(string label, int page)
        {
            IsSceneGallery = false;
            ScenarioPlayer.StartLabel(label);
        }

        // New game: normal params back to the defaults, backlog cleared, then the label
        // (empty = StartScenarioLabel, else the first label of the book).
        public void StartGame(string label)
        {
            IsSceneGallery = false;
            param.InitDefaultNormal(dataManager.SettingDataManager.DefaultParam);
            BacklogManager.Clear();
            ScenarioPlayer.StartLabel(ResolveStartLabel(label));
        }

        public void StartGame()
        {
            StartGame("");
        }

        public void StartSceneGallery(string label)
        {
            BacklogManager.Clear();
            ScenarioPlayer.StartLabel(label);
            IsSceneGallery = true;
        }

        // Ends the scenario (OnEndScenario is raised if one was playing).
        public void EndScenario()
        {
            ScenarioPlayer.EndScenario();
        }

        string ResolveStartLabel(string label)
        {
            if (!string.IsNullOrEmpty(label))
            {
                return label;
            }
            if (!string.IsNullOrEmpty(StartScenarioLabel) && dataManager.FindScenarioLabelData(StartScenarioLabel) != null)
            {
                return StartScenarioLabel;
            }
            return dataManager.FirstLabel() ?? "";
        }

        // ---- save / load ----

        // Called by the player at every label start: the label start is the save point (as Utage's autosave).
        internal void OnLabelStarted(string label)
        {
            if (dataManager.SettingDataManager.SceneGallerySetting.Exists(x => x.ScenarioLabel == label))
            {
                systemSaveData.GalleryData.AddSceneLabel(label);
            }
            savePointParam = param.Clone();
            savePointLabel = label;
            if (SaveManager.IsAutoSave && isBooted)
            {
                AdvSaveData auto = SaveManager.AutoSaveData;
                auto.Set(savePointParam, label, MakeTitle(label), DateTime.Now);
                try
                {
                    auto.Write();
                }
                catch (Exception e)
                {
                    Debug.LogError("[Utage] autosave failed: " + auto.Path + "\n" + e.Message);
                }
            }
            if (isBooted)
            {
                WriteSystemData();
            }
        }

        // What a save holds now: while a scenario plays (not paused), the params and label of its last
        // label start; otherwise the current params and no label.
        internal void GetSavePoint(out AdvParamManager saveParam, out string label, out string title)
        {
            if (!ScenarioPlayer.IsEndScenario && !ScenarioPlayer.IsPausing && savePointParam != null)
            {
                saveParam = savePointParam;
                label = savePointLabel;
            }
            else
            {
                saveParam = param;
                label = "";
            }
            title = MakeTitle(label);
        }

        string MakeTitle(string label)
        {
            string text = Page.IsShowingText ? Page.TextNoneMeta : "";
            if (string.IsNullOrEmpty(text))
            {
                List<AdvBacklog> logs = BacklogManager.Backlogs;
                text = logs.Count > 0 ? new TextData(logs[logs.Count - 1].Text).NoneMetaString : "";
            }
            if (string.IsNullOrEmpty(text))
            {
                text = label ?? "";
            }
            text = text.Replace("\n", " ");
            return text.Length > 40 ? text.Substring(0, 40) : text;
        }

        // Saves into the slot (file written at once), and writes the system save.
        public void WriteSaveData(AdvSaveData data)
        {
            SaveManager.WriteSaveData(this, data);
            WriteSystemData();
        }

        // Loads the slot over a frame, as Utage loads it in a coroutine (IsLoading meanwhile): normal params and struct
        // tables from the slot (system params stay), backlog cleared; plays the saved label from its start, or stays
        // without a scenario when the save had none.
        public void OpenLoadGame(AdvSaveData data)
        {
            if (data == null || !data.IsSaved)
            {
                Debug.LogError("[Utage] OpenLoadGame: empty save data");
                return;
            }
            isLoadingSave = true;
            StartCoroutine(CoLoadGame(data));
        }

        System.Collections.IEnumerator CoLoadGame(AdvSaveData data)
        {
            yield return null;
            isLoadingSave = false;
            IsSceneGallery = false;
            param.InitDefaultNormal(dataManager.SettingDataManager.DefaultParam);
            param.ReadValuesFrom(data.SavedParams, AdvParamData.FileType.Default);
            BacklogManager.Clear();
            if (!string.IsNullOrEmpty(data.ScenarioLabel))
            {
                ScenarioPlayer.StartLabel(data.ScenarioLabel);
            }
            else
            {
                ScenarioPlayer.StopSilently();
            }
        }

        // Writes config, system params and read texts.
        public void WriteSystemData()
        {
            systemSaveData.Write(this);
        }

        // The scenario's BgEvent showed the CG: the gallery unlocks it (kept in the system save).
        internal void OnCgShown(string label)
        {
            if (!dataManager.SettingDataManager.CgGallerySetting.Exists(x => x.Key == label))
            {
                Debug.LogError("[Utage] BgEvent: no CG " + label + " in the book");
                return;
            }
            systemSaveData.GalleryData.AddCgLabel(label);
        }

        internal bool IsRead(string key)
        {
            return key != null && readTexts.Contains(key);
        }

        internal void MarkRead(string key)
        {
            if (key != null)
            {
                readTexts.Add(key);
            }
        }

        // ---- frame ----

        protected virtual void Update()
        {
            if (!isBooted)
            {
                return;
            }
            if (HandleAdvanceInput && ScenarioPlayer.IsWaitInput && IsAdvanceInput())
            {
                ScenarioPlayer.Advance();
            }
            ScenarioPlayer.UpdateScenario();
        }

        // Enter/Space/pad South while no ADV UI is active; with an active UI in Default status only pad South
        // (the UI manager handles the keys and the clicks itself).
        bool IsAdvanceInput()
        {
            if (!InputUtil.EnableInput)
            {
                return false;
            }
            AdvUiManager ui = UiManager;
            bool uiActive = ui != null && ui.isActiveAndEnabled;
            if (!uiActive)
            {
                return InputUtil.IsInputAdvance();
            }
            if (ui.Status != AdvUiManager.UiStatus.Default)
            {
                return false;
            }
            UnityEngine.InputSystem.Gamepad pad = UnityEngine.InputSystem.Gamepad.current;
            return pad != null && pad.buttonSouth.wasPressedThisFrame;
        }

    }

    // Reads the setting sheets of the book.
    internal static class BookReader
    {
        public static void ReadParamSheet(StringGrid grid, AdvParamManager defaults)
        {
            if (grid.Rows.Count == 0)
            {
                return;
            }
            Dictionary<string, int> cols = HeaderColumns(grid.Rows[0]);
            int cLabel = Col(cols, "Label", 0);
            int cType = Col(cols, "Type", 1);
            int cValue = Col(cols, "Value", 2);
            int cFile = Col(cols, "FileType", 3);
            for (int r = 1; r < grid.Rows.Count; r++)
            {
                StringGridRow row = grid.Rows[r];
                if (row.IsEmpty || row.IsCommentOut)
                {
                    continue;
                }
                string key = row.GetCell(cLabel).Trim();
                if (key.Length == 0)
                {
                    continue;
                }
                AdvParamData.ParamType type;
                if (!AdvParamData.TryParseType(row.GetCell(cType), out type))
                {
                    Debug.LogError(string.Format("[Utage] Param {0}: unknown type \"{1}\"", key, row.GetCell(cType)));
                    continue;
                }
                string valueText = row.GetCell(cValue).Trim();
                AdvParamData.FileType fileType = ParseFileType(row.GetCell(cFile), key);
                object value;
                if (!AdvParamData.TryConvert(type, valueText, out value))
                {
                    Debug.LogError(string.Format("[Utage] Param {0}: \"{1}\" is not {2}", key, valueText, type));
                    value = AdvParamData.DefaultOf(type);
                }
                defaults.AddParam(new AdvParamData(key, type, value, fileType));
            }
        }

        // FileType column (Default|System|Const); without it, keys starting with "system_" are System.
        static AdvParamData.FileType ParseFileType(string text, string key)
        {
            AdvParamData.FileType fileType;
            if (!string.IsNullOrEmpty(text) && Enum.TryParse(text.Trim(), true, out fileType))
            {
                return fileType;
            }
            return key.StartsWith("system_", StringComparison.OrdinalIgnoreCase) ? AdvParamData.FileType.System : AdvParamData.FileType.Default;
        }

        public static void ReadStructSheet(StringGrid grid, AdvParamManager defaults)
        {
            string name = grid.Name;
            if (grid.Rows.Count < 2)
            {
                Debug.LogError("[Utage] struct sheet " + name + " needs a column row and a type row");
                return;
            }
            StringGridRow names = grid.Rows[0];
            StringGridRow types = grid.Rows[1];
            int count = names.Length;
            AdvParamData.ParamType[] colTypes = new AdvParamData.ParamType[count];
            AdvParamData.FileType[] colFiles = new AdvParamData.FileType[count];
            string[] colNames = new string[count];
            for (int c = 0; c < count; c++)
            {
                colNames[c] = names.GetCell(c).Trim();
                if (colNames[c].Length == 0)
                {
                    continue;
                }
                // A type cell may name the column's file type after a colon ("Bool:System"), as the Param sheet's FileType column does.
                string[] typeCell = types.GetCell(c).Split(':');
                if (typeCell.Length > 1 && !Enum.TryParse(typeCell[1].Trim(), true, out colFiles[c]))
                {
                    Debug.LogError(string.Format("[Utage] {0}.{1}: unknown file type \"{2}\"", name, colNames[c], typeCell[1]));
                }
                if (!AdvParamData.TryParseType(typeCell[0], out colTypes[c]))
                {
                    Debug.LogError(string.Format("[Utage] {0}.{1}: unknown type \"{2}\" (String used)", name, colNames[c], types.GetCell(c)));
                    colTypes[c] = AdvParamData.ParamType.String;
                }
            }
            AdvParamStructTbl tbl = new AdvParamStructTbl { Name = name };
            for (int r = 2; r < grid.Rows.Count; r++)
            {
                StringGridRow row = grid.Rows[r];
                if (row.IsEmpty || row.IsCommentOut)
                {
                    continue;
                }
                string rowKey = row.GetCell(0).Trim();
                if (rowKey.Length == 0)
                {
                    continue;
                }
                AdvParamStruct st = new AdvParamStruct();
                for (int c = 0; c < count; c++)
                {
                    if (colNames[c].Length == 0)
                    {
                        continue;
                    }
                    string text = row.GetCell(c);
                    if (colTypes[c] != AdvParamData.ParamType.String)
                    {
                        text = text.Trim();
                    }
                    object value;
                    if (!AdvParamData.TryConvert(colTypes[c], text, out value))
                    {
                        Debug.LogError(string.Format("[Utage] {0}[{1}].{2}: \"{3}\" is not {4}", name, rowKey, colNames[c], text, colTypes[c]));
                        value = AdvParamData.DefaultOf(colTypes[c]);
                    }
                    st.Tbl[colNames[c]] = new AdvParamData(colNames[c], colTypes[c], value, colFiles[c]);
                }
                if (tbl.Tbl.ContainsKey(rowKey))
                {
                    Debug.LogError(string.Format("[Utage] {0}: row key {1} twice", name, rowKey));
                }
                tbl.Tbl[rowKey] = st;
            }
            defaults.AddStructTbl(name, tbl);
        }

        public static void ReadLocalizeSheet(StringGrid grid, LanguageManagerBase language)
        {
            if (grid.Rows.Count == 0)
            {
                return;
            }
            Dictionary<string, int> cols = HeaderColumns(grid.Rows[0]);
            int cKey = Col(cols, "Key", 0);
            int cText = Col(cols, "Text", 1);
            for (int r = 1; r < grid.Rows.Count; r++)
            {
                StringGridRow row = grid.Rows[r];
                string key = row.GetCell(cKey).Trim();
                if (key.Length == 0 || row.IsCommentOut)
                {
                    continue;
                }
                language.SetText(key, row.GetCell(cText).Replace("\\n", "\n"));
            }
        }

        public static void ReadCgGallerySheet(StringGrid grid, List<AdvCgGallerySettingData> list)
        {
            foreach (string[] c in LabelRows(grid, "Label", "FileName", "Category"))
            {
                list.Add(new AdvCgGallerySettingData { Key = c[0], FileName = c[1], Category = c[2] });
            }
        }

        public static void ReadSceneGallerySheet(StringGrid grid, List<AdvSceneGallerySettingData> list)
        {
            foreach (string[] c in LabelRows(grid, "Label", "Title", "Category"))
            {
                string label = AdvScenarioPlayer.NormalizeLabel(c[0]);
                if (label.Length > 0)
                {
                    list.Add(new AdvSceneGallerySettingData { ScenarioLabel = label, Title = c[1], Category = c[2] });
                }
            }
        }

        public static void ReadSoundSheet(StringGrid grid, AdvSoundSetting setting)
        {
            foreach (string[] c in LabelRows(grid, "Label", "Type", "FileName"))
            {
                SoundType type;
                if (!Enum.TryParse(c[1], true, out type))
                {
                    type = SoundType.Bgm;
                }
                setting.Add(new AdvSoundSettingData { Key = c[0], Type = type, FileName = c[2] });
            }
        }

        // The rows of a label sheet (header row, then one row a label; comment rows and rows without a label skipped):
        // the trimmed cells of the named columns, each found by its header or else by its place in the list.
        static IEnumerable<string[]> LabelRows(StringGrid grid, params string[] columns)
        {
            if (grid.Rows.Count == 0)
            {
                yield break;
            }
            Dictionary<string, int> cols = HeaderColumns(grid.Rows[0]);
            int[] index = columns.Select((name, i) => Col(cols, name, i)).ToArray();
            for (int r = 1; r < grid.Rows.Count; r++)
            {
                StringGridRow row = grid.Rows[r];
                string[] cells = index.Select(i => row.GetCell(i).Trim()).ToArray();
                if (cells[0].Length > 0 && !row.IsCommentOut)
                {
                    yield return cells;
                }
            }
        }

        static Dictionary<string, int> HeaderColumns(StringGridRow header)
        {
            Dictionary<string, int> cols = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < header.Length; i++)
            {
                string h = header.GetCell(i).Trim();
                if (h.Length > 0 && !cols.ContainsKey(h))
                {
                    cols[h] = i;
                }
            }
            return cols;
        }

        static int Col(Dictionary<string, int> cols, string name, int fallback)
        {
            int i;
            return cols.TryGetValue(name, out i) ? i : fallback;
        }
    }
}
