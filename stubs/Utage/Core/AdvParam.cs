// Stand-in for Utage's parameter store (AdvParamManager, AdvParamData, AdvParamStruct, AdvParamStructTbl): typed values and struct tables addressed `Name[row].Col`.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Utage
{
    // One typed value.
    [Serializable]
    public class AdvParamData
    {
        public enum ParamType
        {
            Bool,
            Float,
            Int,
            String,
        }

        public enum FileType
        {
            Default,
            System,
            Const,
        }

        public string Key { get; private set; }
        public ParamType Type { get; private set; }
        public FileType SaveFileType { get; private set; }
        public object Value { get; private set; }

        public AdvParamData(string key, ParamType type, object value, FileType fileType = FileType.Default)
        {
            Key = key;
            Type = type;
            SaveFileType = fileType;
            object v;
            if (!TryConvert(type, value, out v))
            {
                v = DefaultOf(type);
            }
            Value = v;
        }

        public AdvParamData Clone()
        {
            return new AdvParamData(Key, Type, Value, SaveFileType);
        }

        // Sets the value if it fits the type (int fits float; text is parsed). False otherwise.
        public bool TrySetValue(object value)
        {
            if (SaveFileType == FileType.Const)
            {
                return false;
            }
            object v;
            if (!TryConvert(Type, value, out v))
            {
                return false;
            }
            Value = v;
            return true;
        }

        public override string ToString()
        {
            return ValueToString(Value);
        }

        public static object DefaultOf(ParamType type)
        {
            switch (type)
            {
                case ParamType.Bool: return false;
                case ParamType.Float: return 0f;
                case ParamType.Int: return 0;
                default: return "";
            }
        }

        public static bool TryParseType(string text, out ParamType type)
        {
            type = ParamType.String;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            switch (text.Trim().ToLowerInvariant())
            {
                case "bool":
                case "boolean":
                    type = ParamType.Bool;
                    return true;
                case "float":
                    type = ParamType.Float;
                    return true;
                case "int":
                    type = ParamType.Int;
                    return true;
                case "string":
                    type = ParamType.String;
                    return true;
                default:
                    return false;
            }
        }

        public static string ValueToString(object value)
        {
            if (value == null) return "";
            if (value is bool b) return b ? "true" : "false";
            if (value is float f) return f.ToString("R", CultureInfo.InvariantCulture);
            if (value is int i) return i.ToString(CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // Converts a value to the type: exact types, int/long/double -> float, integral float/double -> int, text parsed.
        public static bool TryConvert(ParamType type, object value, out object result)
        {
            result = null;
            if (value == null)
            {
                if (type == ParamType.String)
                {
                    result = "";
                    return true;
                }
                return false;
            }
            switch (type)
            {
                case ParamType.Bool:
                    if (value is bool)
                    {
                        result = value;
                        return true;
                    }
                    if (value is string sb)
                    {
                        string t = sb.Trim();
                        if (string.Equals(t, "true", StringComparison.OrdinalIgnoreCase)) { result = true; return true; }
                        if (string.Equals(t, "false", StringComparison.OrdinalIgnoreCase)) { result = false; return true; }
                        if (t.Length == 0) { result = false; return true; }
                    }
                    return false;
                case ParamType.Int:
                    if (value is int)
                    {
                        result = value;
                        return true;
                    }
                    if (value is long l && l >= int.MinValue && l <= int.MaxValue)
                    {
                        result = (int)l;
                        return true;
                    }
                    if (value is string si)
                    {
                        string t = si.Trim();
                        if (t.Length == 0) { result = 0; return true; }
                        int parsed;
                        if (int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                        {
                            result = parsed;
                            return true;
                        }
                    }
                    return false;
                case ParamType.Float:
                    if (value is float)
                    {
                        result = value;
                        return true;
                    }
                    if (value is int vi) { result = (float)vi; return true; }
                    if (value is long vl) { result = (float)vl; return true; }
                    if (value is double vd) { result = (float)vd; return true; }
                    if (value is string sf)
                    {
                        string t = sf.Trim();
                        if (t.EndsWith("f") || t.EndsWith("F")) t = t.Substring(0, t.Length - 1);
                        if (t.Length == 0) { result = 0f; return true; }
                        float parsed;
                        if (float.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                        {
                            result = parsed;
                            return true;
                        }
                    }
                    return false;
                default:
                    if (value is string)
                    {
                        result = value;
                        return true;
                    }
                    return false;
            }
        }
    }

    // One row of a struct table: column -> cell.
    [Serializable]
    public class AdvParamStruct
    {
        public Dictionary<string, AdvParamData> Tbl { get; } = new Dictionary<string, AdvParamData>();

        public AdvParamStruct Clone()
        {
            AdvParamStruct s = new AdvParamStruct();
            foreach (KeyValuePair<string, AdvParamData> kv in Tbl)
            {
                s.Tbl.Add(kv.Key, kv.Value.Clone());
            }
            return s;
        }
    }

    // A struct table (`Name{}`): row key -> row.
    [Serializable]
    public class AdvParamStructTbl
    {
        public string Name { get; set; }
        public Dictionary<string, AdvParamStruct> Tbl { get; } = new Dictionary<string, AdvParamStruct>();

        public AdvParamStructTbl Clone()
        {
            AdvParamStructTbl t = new AdvParamStructTbl { Name = Name };
            foreach (KeyValuePair<string, AdvParamStruct> kv in Tbl)
            {
                t.Tbl.Add(kv.Key, kv.Value.Clone());
            }
            return t;
        }
    }

    // The parameter store.
    [Serializable]
    public class AdvParamManager
    {
        readonly Dictionary<string, AdvParamData> defaultTbl = new Dictionary<string, AdvParamData>();
        readonly Dictionary<string, AdvParamStructTbl> structTbl = new Dictionary<string, AdvParamStructTbl>();

        // Plain params by key (in sheet order).
        public Dictionary<string, AdvParamData> Tbl { get { return defaultTbl; } }

        // Struct tables, keyed "Name{}".
        public Dictionary<string, AdvParamStructTbl> StructTbl { get { return structTbl; } }

        public bool IsInit { get; set; }

        // ---- building ----

        public void AddParam(AdvParamData data)
        {
            defaultTbl[data.Key] = data;
        }

        public void AddStructTbl(string keyWithBraces, AdvParamStructTbl tbl)
        {
            structTbl[keyWithBraces] = tbl;
        }

        public void Clear()
        {
            defaultTbl.Clear();
            structTbl.Clear();
            IsInit = false;
        }

        // Copies everything from src (deep).
        public void CopyFrom(AdvParamManager src)
        {
            Clear();
            foreach (KeyValuePair<string, AdvParamData> kv in src.defaultTbl)
            {
                defaultTbl.Add(kv.Key, kv.Value.Clone());
            }
            foreach (KeyValuePair<string, AdvParamStructTbl> kv in src.structTbl)
            {
                structTbl.Add(kv.Key, kv.Value.Clone());
            }
            IsInit = true;
        }

        public AdvParamManager Clone()
        {
            AdvParamManager p = new AdvParamManager();
            p.CopyFrom(this);
            return p;
        }

        // Resets every param to the defaults.
        public void InitDefaultAll(AdvParamManager defaults)
        {
            CopyFrom(defaults);
        }

        // Resets the normal (non-system) params and struct cells to the defaults; system params and cells keep their values.
        public void InitDefaultNormal(AdvParamManager defaults)
        {
            if (defaults == null)
            {
                return;
            }
            AdvParamManager keep = Clone();
            CopyFrom(defaults);
            ReadValuesFrom(keep, AdvParamData.FileType.System);
        }

        // Adds params and tables that exist in defaults but not here (after a re-import).
        public void MergeMissingFrom(AdvParamManager defaults)
        {
            foreach (KeyValuePair<string, AdvParamData> kv in defaults.defaultTbl)
            {
                if (!defaultTbl.ContainsKey(kv.Key))
                {
                    defaultTbl.Add(kv.Key, kv.Value.Clone());
                }
            }
            foreach (KeyValuePair<string, AdvParamStructTbl> kv in defaults.structTbl)
            {
                AdvParamStructTbl mine;
                if (!structTbl.TryGetValue(kv.Key, out mine))
                {
                    structTbl.Add(kv.Key, kv.Value.Clone());
                    continue;
                }
                foreach (KeyValuePair<string, AdvParamStruct> row in kv.Value.Tbl)
                {
                    AdvParamStruct myRow;
                    if (!mine.Tbl.TryGetValue(row.Key, out myRow))
                    {
                        mine.Tbl.Add(row.Key, row.Value.Clone());
                        continue;
                    }
                    foreach (KeyValuePair<string, AdvParamData> cell in row.Value.Tbl)
                    {
                        if (!myRow.Tbl.ContainsKey(cell.Key))
                        {
                            myRow.Tbl.Add(cell.Key, cell.Value.Clone());
                        }
                    }
                }
            }
            IsInit = true;
        }

        // Writes the values of src into the params of the same key and type here (keys missing here are ignored).
        // fileType null = all; otherwise only params and struct cells of that file type.
        public void ReadValuesFrom(AdvParamManager src, AdvParamData.FileType? fileType)
        {
            foreach (KeyValuePair<string, AdvParamData> kv in src.defaultTbl)
            {
                AdvParamData mine;
                if (!defaultTbl.TryGetValue(kv.Key, out mine))
                {
                    continue;
                }
                if (fileType.HasValue && mine.SaveFileType != fileType.Value)
                {
                    continue;
                }
                mine.TrySetValue(kv.Value.Value);
            }
            foreach (KeyValuePair<string, AdvParamStructTbl> kv in src.structTbl)
            {
                AdvParamStructTbl mine;
                if (!structTbl.TryGetValue(kv.Key, out mine))
                {
                    continue;
                }
                foreach (KeyValuePair<string, AdvParamStruct> row in kv.Value.Tbl)
                {
                    AdvParamStruct myRow;
                    if (!mine.Tbl.TryGetValue(row.Key, out myRow))
                    {
                        continue;
                    }
                    foreach (KeyValuePair<string, AdvParamData> cell in row.Value.Tbl)
                    {
                        AdvParamData myCell;
                        if (myRow.Tbl.TryGetValue(cell.Key, out myCell) && (!fileType.HasValue || myCell.SaveFileType == fileType.Value))
                        {
                            myCell.TrySetValue(cell.Value.Value);
                        }
                    }
                }
            }
        }

        // ---- lookup ----

        // Finds the cell of a key: `name` or `Name[row].Col` (the bracket content is literal text).
        public bool TryGetParamData(string key, out AdvParamData data)
        {
            data = null;
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            key = key.Trim();
            if (defaultTbl.TryGetValue(key, out data))
            {
                return true;
            }
            string tblName, row, col;
            if (!TrySplitStructKey(key, out tblName, out row, out col))
            {
                return false;
            }
            AdvParamStructTbl tbl;
            if (!structTbl.TryGetValue(tblName + "{}", out tbl) || tbl == null)
            {
                return false;
            }
            AdvParamStruct st;
            if (!tbl.Tbl.TryGetValue(row, out st) || st == null)
            {
                return false;
            }
            return st.Tbl.TryGetValue(col, out data) && data != null;
        }

        // Splits `Name[row].Col`.
        public static bool TrySplitStructKey(string key, out string tblName, out string row, out string col)
        {
            tblName = row = col = null;
            int lb = key.IndexOf('[');
            if (lb <= 0)
            {
                return false;
            }
            int rb = key.IndexOf(']', lb + 1);
            if (rb < 0 || rb + 1 >= key.Length || key[rb + 1] != '.')
            {
                return false;
            }
            tblName = key.Substring(0, lb).Trim();
            row = key.Substring(lb + 1, rb - lb - 1).Trim();
            col = key.Substring(rb + 2).Trim();
            return tblName.Length > 0 && col.Length > 0;
        }

        public bool ContainsParameter(string key)
        {
            AdvParamData d;
            return TryGetParamData(key, out d);
        }

        public bool TryGetParameter(string key, out object value)
        {
            AdvParamData d;
            if (TryGetParamData(key, out d))
            {
                value = d.Value;
                return true;
            }
            value = null;
            return false;
        }

        // Raw value; throws KeyNotFoundException when missing.
        public object GetParameter(string key)
        {
            AdvParamData d;
            if (!TryGetParamData(key, out d))
            {
                throw new KeyNotFoundException("Parameter not found: " + key);
            }
            return d.Value;
        }

        public int GetParameterInt(string key)
        {
            object v = GetParameter(key);
            if (v is int i)
            {
                return i;
            }
            throw new InvalidCastException(string.Format("Parameter {0} is not Int ({1})", key, v == null ? "null" : v.GetType().Name));
        }

        public float GetParameterFloat(string key)
        {
            object v = GetParameter(key);
            if (v is float f)
            {
                return f;
            }
            if (v is int i)
            {
                return i;
            }
            throw new InvalidCastException(string.Format("Parameter {0} is not Float ({1})", key, v == null ? "null" : v.GetType().Name));
        }

        public bool GetParameterBoolean(string key)
        {
            object v = GetParameter(key);
            if (v is bool b)
            {
                return b;
            }
            throw new InvalidCastException(string.Format("Parameter {0} is not Bool ({1})", key, v == null ? "null" : v.GetType().Name));
        }

        public string GetParameterString(string key)
        {
            object v = GetParameter(key);
            if (v is string s)
            {
                return s;
            }
            throw new InvalidCastException(string.Format("Parameter {0} is not String ({1})", key, v == null ? "null" : v.GetType().Name));
        }

        // False on an unknown key or a value that does not fit the type.
        public bool TrySetParameter(string key, object value)
        {
            AdvParamData d;
            if (!TryGetParamData(key, out d))
            {
                return false;
            }
            return d.TrySetValue(value);
        }

        // Stores the value; logs an error on an unknown key or a type mismatch.
        public void SetParameter(string key, object value)
        {
            AdvParamData d;
            if (!TryGetParamData(key, out d))
            {
                Debug.LogError("Parameter not found: " + key);
                return;
            }
            if (!d.TrySetValue(value))
            {
                Debug.LogError(string.Format("Parameter {0} ({1}) can not be set to {2}", key, d.Type, value == null ? "null" : value.GetType().Name + " " + value));
            }
        }

        public void SetParameterInt(string key, int value) { SetParameter(key, value); }
        public void SetParameterFloat(string key, float value) { SetParameter(key, value); }
        public void SetParameterBoolean(string key, bool value) { SetParameter(key, value); }
        public void SetParameterString(string key, string value) { SetParameter(key, value); }

        // ---- expressions ----

        // Parses an expression (several statements may be joined by ';'). Errors go to ErrorMsg.
        public ExpressionParser CreateExpression(string exp)
        {
            return new ExpressionParser(exp, this);
        }

        public ExpressionParser CreateExpressionBoolean(string exp)
        {
            return new ExpressionParser(exp, this);
        }

        // Evaluates (assignments are applied). On error: Debug.LogError, ErrorMsg set, returns null.
        public object CalcExpression(ExpressionParser exp)
        {
            if (exp == null)
            {
                return null;
            }
            object result = exp.Calc(this);
            if (!string.IsNullOrEmpty(exp.ErrorMsg))
            {
                Debug.LogError(exp.ErrorMsg);
                return null;
            }
            return result;
        }

        // Evaluates a condition. On error or a non-bool result: Debug.LogError and false.
        public bool CalcExpressionBoolean(ExpressionParser exp)
        {
            if (exp == null)
            {
                return false;
            }
            object result = exp.Calc(this);
            if (!string.IsNullOrEmpty(exp.ErrorMsg))
            {
                Debug.LogError(exp.ErrorMsg);
                return false;
            }
            if (result is bool b)
            {
                return b;
            }
            Debug.LogError(string.Format("Expression is not boolean: {0} (= {1})", exp.Exp, AdvParamData.ValueToString(result)));
            return false;
        }

        public bool CalcExpressionBoolean(string exp)
        {
            return CalcExpressionBoolean(CreateExpressionBoolean(exp));
        }
    }
}
