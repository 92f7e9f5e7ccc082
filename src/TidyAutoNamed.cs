/// <summary>
/// Random player names from the name table that mb_autoname_sp loads: a column "boy" and a
/// column "girl" of names.
/// </summary>
public static class TidyAutoNamed
{
    // A random name of the column; "" when there is none.
    public static string GetRandomName(bool isGirl)
    {
        if (mb_autoname_sp.m_na == null)
        {
            mb_autoname_sp.init();
        }
        var table = mb_autoname_sp.m_na;
        if (table == null)
        {
            return string.Empty;
        }
        int column = table.ColumnIndex(isGirl ? "girl" : "boy");
        var names = new System.Collections.Generic.List<string>();
        for (int i = 0; i < table.rowCount; i++)
        {
            string name = table.Get(i, column);
            if (name.Length > 0)
            {
                names.Add(name);
            }
        }
        return names.Count > 0 ? names[UnityEngine.Random.Range(0, names.Count)] : string.Empty;
    }
}
