using System;
using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// Localised texts. A text file holds one "id=text" entry per line; empty lines and lines
/// starting with '#' are skipped. The game's language files are Lua files under
/// l10n/<language>/ that return the language's table of texts.
/// </summary>
public class MBLocalization
{
    // Made by the game's start.
    public static MBLocalization instance;

    // The language of the game's texts, as its folder under l10n/ is named ("zh_cn", "en_us").
    public string langName = xd_gameware.GetCurLang();

    static bool mReloading;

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

    // The uri of a language file of the current language.
    public static string MakeLangAssetUri(string file)
    {
        return "l10n/" + (instance != null ? instance.langName : xd_gameware.GetCurLang()) + "/" + file;
    }

    // Runs the language file and leaves what it returns (the language table) on the main Lua stack.
    public static bool LoadLuaTextFile(string uri)
    {
        IntPtr L = LuaToAddonMgr.m_L;
        int top = LuaDLL.lua_gettop(L);
        if (!LuaToAddonMgr.LoadRawFile(uri))
        {
            return false;
        }
        LuaScriptMgr.PushTraceBack(L);
        LuaDLL.lua_insert(L, -2);
        LuaToAddonMgr.CallFunction(0, 1);
        return LuaDLL.lua_gettop(L) > top;
    }

    // Switches the language and runs the loaded addons again, so that they load their texts in it.
    public void RetryLoad(string name)
    {
        langName = name;
        if (mReloading)
        {
            return;
        }
        mReloading = true;
        foreach (var addon in new List<LuaToAddonMgr.AddonStruct>(LuaToAddonMgr.mAddons.Values))
        {
            if (addon.m_LoadState != E_ADDON.NONE)
            {
                LuaToAddonMgr.LoadModuleScript(addon);
            }
        }
        mReloading = false;
    }
}
