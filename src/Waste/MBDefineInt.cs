using System;
using System.Collections.Generic;
using System.Globalization;

namespace Waste
{
    /// <summary>
    /// The rows of a data table keyed by an int. T's table is "mb/" + T's name (a Waste.Excel.Table):
    /// its first column is the key, and every other column fills T's field of the same name
    /// (an array field from comma-separated values).
    /// </summary>
    public class MBDefineInt<T> where T : MBDefineInt<T>, new()
    {
        static Dictionary<int, T> mRows;

        public static T Find(int key)
        {
            if (mRows == null)
            {
                Load();
            }
            return mRows.TryGetValue(key);
        }

        static void Load()
        {
            mRows = new Dictionary<int, T>();
            var table = new Excel.Table();
            if (!table.LoadText("mb/" + typeof(T).Name))
            {
                FWDebugUtil.LogError("data table not found: mb/{0}", typeof(T).Name);
                return;
            }
            for (int i = 0; i < table.rowCount; i++)
            {
                var row = new T();
                for (int c = 1; c < table.columns.Length; c++)
                {
                    var f = typeof(T).GetField(table.columns[c]);
                    if (f != null)
                    {
                        f.SetValue(row, Parse(table.Get(i, c), f.FieldType));
                    }
                }
                mRows[int.Parse(table.Get(i, 0), CultureInfo.InvariantCulture)] = row;
            }
        }

        static object Parse(string cell, Type type)
        {
            if (!type.IsArray)
            {
                return Convert.ChangeType(cell, type, CultureInfo.InvariantCulture);
            }
            string[] parts = cell.Length == 0 ? new string[0] : cell.Split(',');
            var arr = Array.CreateInstance(type.GetElementType(), parts.Length);
            for (int i = 0; i < parts.Length; i++)
            {
                arr.SetValue(Parse(parts[i].Trim(), type.GetElementType()), i);
            }
            return arr;
        }
    }
}
