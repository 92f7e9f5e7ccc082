/*
 * Reads addon descriptions from JSON text assets and flattens them into an ordered list of name,
 * file list and visibility records. LoadModules starts at one root path, and LoadModule parses
 * each text it finds. A JSON array is read as a list of further paths, loaded depth-first in
 * order. A JSON object maps addon names to their details. One dictionary is shared across the
 * recursion so repeated names can be reported, and loading stops at the first path whose text is
 * missing or cannot be parsed, though the list keeps whatever was added before that.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using Waste;

public class LuaToAddon
{
	public class AddonMetaData
    {
        public string m_Name;
        public string[] m_Files;
        public bool m_IsVisible;
    }

    /// <summary>
    /// Match Lua's reserved reference values; LUA_NOREF is used as the starting module reference of
    /// newly registered addons.
    /// </summary>
    public const int LUA_REFNIL = -1;
    public const int LUA_NOREF = -2;

    public static List<AddonMetaData> LoadModules()
    {
        //执行文件列表
        List<AddonMetaData> modules = new List<AddonMetaData>(100);
        LoadModule(modules, new Dictionary<string, AddonMetaData>(), "lua/src/module");

        return modules;
    }

    static string getstr(string filePath)
    {
        return AssetBundleManager.ABLoadText(filePath, ".json");
    }

    static bool LoadModule(List<AddonMetaData> modules, Dictionary<string, AddonMetaData> dict, string path)
    {
        string text = getstr(path);
        if (text == null)
            return false;

        JSONNode node = null;
        try
        {
            node = JSON.Parse(text);
        }
        catch (Exception ex)
        {
        	FWDebugUtil.LogError("bad addon json file {0} : {1}", path, ex.ToString());
        }

        if (node == null)
            return false;
        
        // Array form: each element is another path, loaded before the next one, so its addons are
        // appended first.
        if (node.AsArray != null)
        {
        	for (int i = 0, cnt = node.Count; i < cnt; ++i)
        	{
        		string dependenceName = node[i].Value;
        		// A failure in any nested path aborts the remaining siblings and propagates false
        		// up the chain.
        		if (!LoadModule(modules, dict, dependenceName))
        			return false;
        	}
        }
        else
        {
	        foreach (var kv in node.AsObject)
	        {
                // A repeated name is only logged; it is still appended to the list again and
                // replaces the earlier dictionary entry.
                if (dict != null && dict.ContainsKey(kv.Key))
                    Debugger.LogError("Duplicated addon name {0}", kv.Key);

	            JSONNode detail = kv.Value;
	            JSONNode files = detail["files"];
                bool visible = detail["visible"].AsBool;

                string[] lst = new string[files.Count];

	            for (int i = 0; i < files.Count; ++i)
	                lst[i] = files[i].Value;

                AddonMetaData ad = new AddonMetaData
                {
                    m_Name = kv.Key,
                    m_Files = lst,
                    m_IsVisible = visible};

                if (dict != null)
                    dict[kv.Key] = ad;

                modules.Add(ad);
            }
        }

        return true;
    }
}
