using System;
using System.Collections.Generic;
using System.Text;

namespace Waste.Excel
{
    /// <summary>
    /// A data table exported as text: the first line names the columns, each further line is a
    /// row; cells are separated by tabs. Empty lines are skipped.
    /// </summary>
    public class Table
    {
        string[] mColumns = new string[0];
        readonly List<string[]> mRows = new List<string[]>();

        public int rowCount
        {
            get { return mRows.Count; }
        }

        public string[] columns
        {
            get { return mColumns; }
        }

        // Loads the table asset uri (a .txt); false when there is none.
        public bool LoadText(string uri)
        {
            string text = AssetBundleManager.ABLoadText(uri, ".txt");
            if (text == null)
            {
                return false;
            }
            Parse(text);
            return true;
        }

        public unsafe void LoadBytes(byte* p, int count)
        {
            Parse(Encoding.UTF8.GetString(p, count).TrimStart('\uFEFF'));
        }

        void Parse(string text)
        {
            mRows.Clear();
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.TrimEnd('\r');
                if (line.Length == 0)
                {
                    continue;
                }
                if (mColumns.Length == 0)
                {
                    mColumns = line.Split('\t');
                }
                else
                {
                    mRows.Add(line.Split('\t'));
                }
            }
        }

        public int ColumnIndex(string name)
        {
            return Array.IndexOf(mColumns, name);
        }

        // The cell; "" when the row is shorter.
        public string Get(int row, int column)
        {
            string[] r = mRows[row];
            return column >= 0 && column < r.Length ? r[column] : "";
        }
    }
}

namespace Waste.VFS
{
}
