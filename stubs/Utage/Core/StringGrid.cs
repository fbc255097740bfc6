// Stand-in for Utage's StringGrid / StringGridRow / StringGridDictionary: a sheet of string cells, and a book of named sheets.
using System;
using System.Collections.Generic;

namespace Utage
{
    // One row of a sheet: its cells as strings.
    [Serializable]
    public class StringGridRow
    {
        public string[] Strings { get; set; }
        public int RowIndex { get; set; }

        public StringGridRow(string[] strings, int rowIndex = 0)
        {
            Strings = strings ?? new string[0];
            RowIndex = rowIndex;
        }

        public int Length { get { return Strings.Length; } }

        // Cell at index, or "" past the end.
        public string GetCell(int index)
        {
            if (index < 0 || index >= Strings.Length)
            {
                return "";
            }
            return Strings[index] ?? "";
        }

        public bool IsEmpty
        {
            get
            {
                foreach (string s in Strings)
                {
                    if (!string.IsNullOrEmpty(s) && s.Trim().Length > 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool IsCommentOut
        {
            get { return Strings.Length > 0 && Strings[0] != null && Strings[0].TrimStart().StartsWith("//"); }
        }
    }

    // One sheet. Rows[0] is the header row.
    [Serializable]
    public class StringGrid
    {
        public string Name { get; set; }
        public List<StringGridRow> Rows { get; } = new List<StringGridRow>();

        public StringGrid(string name)
        {
            Name = name;
        }

        public StringGridRow AddRow(params string[] cells)
        {
            StringGridRow row = new StringGridRow(cells, Rows.Count);
            Rows.Add(row);
            return row;
        }
    }

    // The book: sheet name -> sheet.
    [Serializable]
    public class StringGridDictionary
    {
        readonly Dictionary<string, StringGrid> sheets = new Dictionary<string, StringGrid>();
        readonly List<string> order = new List<string>();

        public IEnumerable<string> Keys { get { return order; } }
        public int Count { get { return sheets.Count; } }

        public void Add(string name, StringGrid grid)
        {
            if (grid == null)
            {
                throw new ArgumentNullException(nameof(grid));
            }
            if (!sheets.ContainsKey(name))
            {
                order.Add(name);
            }
            sheets[name] = grid;
        }

        public bool ContainsKey(string name)
        {
            return sheets.ContainsKey(name);
        }

        public StringGrid this[string name]
        {
            get { return sheets[name]; }
        }
    }
}
