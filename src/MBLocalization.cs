using System.Collections.Generic;

/// <summary>
/// Localised texts. A text file holds one "id=text" entry per line; empty lines and lines
/// starting with '#' are skipped.
/// </summary>
public class MBLocalization
{
    public class TextInfo
    {
        public string id;
        public string text;
    }

    static void Parse(string content, List<TextInfo> into)
    {
        if (content == null)
        {
            return;
        }
        foreach (var raw in content.Split('\n'))
        {
            var line = raw.TrimEnd('\r');
            int eq = line.IndexOf('=');
            if (line.Length == 0 || line[0] == '#' || eq <= 0)
            {
                continue;
            }
            var info = new TextInfo { id = line.Substring(0, eq).Trim(), text = line.Substring(eq + 1) };
            int old = into.FindIndex(t => t.id == info.id);
            if (old >= 0)
            {
                into[old] = info;
            }
            else
            {
                into.Add(info);
            }
        }
    }

    // The base texts, with the entries of the override laid over them.
    public static TextInfo[] LoadTexts(string baseText, string overrideText)
    {
        var list = new List<TextInfo>();
        Parse(baseText, list);
        Parse(overrideText, list);
        return list.ToArray();
    }

    // The text of id, or null when there is none.
    public static string Find(TextInfo[] texts, string id)
    {
        if (texts != null)
        {
            foreach (var t in texts)
            {
                if (t.id == id)
                {
                    return t.text;
                }
            }
        }
        return null;
    }
}
