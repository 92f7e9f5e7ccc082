using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
using Waste;

class LuaToLoadAddon
{
    // 每次Load进来并不全部同时调用Reload，而是平摊到每次Tick中
    const int tickLoadSplit = 4;

    static LuaToLoadAddon instance = null;
    int mInfoIndex = 0;
    int mTickstep = 0;

    AddonTOC[] mInfos;

    /// <summary>
    /// MinValue means no change is pending; otherwise it holds the wall-clock time the latest
    /// change was seen, which starts the 2-second wait.
    /// </summary>
    DateTime mLastCheckTime = DateTime.MinValue;

	/// <summary>
	/// Tick count of the last scan, set at construction, so the first scan waits a full 400 units.
	/// </summary>
	int tick = LuaToAddonMgr.GetTickCount();

    private LuaToLoadAddon()
    {
        int count = LuaToAddonMgr.mAddons.Count;
        int i = 0;

        // Entries follow dictionary enumeration order, not m_Index; both reload paths sort by
        // m_Index before loading.
        mInfos = new AddonTOC[count];

        // One buffer is reused for every file; ToArray gives each slot its own array.
        List<string> tmp = new List<string>(2);
        foreach (var kv in LuaToAddonMgr.mAddons)
        {
            LuaToAddonMgr.AddonStruct add = kv.Value;
            AddonTOC toc = new AddonTOC();
            toc.addon = add;

            int filecnt = add.m_Files.Length;
            string[][] files = new string[filecnt][];
            for (int j = 0; j < filecnt; j++)
            {
                tmp.Clear();

                //downloaded assets
                if (AssetBundleUri.m_exists_res)
                {
                    // Only the downloaded copy is watched; files[j] is empty when none exists.
                    var local_res_uri = AssetBundleUri.m_dir_res + add.m_Files[j] + ".bytes";
                    tmp.Add(local_res_uri);
                }

                files[j] = tmp.ToArray();
            }

            toc.files = files;

            mInfos[i] = toc;
            ++i;
        }

        // Ceiling of count/4. For example, 10 addons give a step of 3.
        mTickstep = (count + tickLoadSplit - 1) / tickLoadSplit;
    }

    public static void Init()
	{
        // Only the first call builds the snapshot; later calls keep it.
        if (instance != null)
            return;

		instance = new LuaToLoadAddon();
    }

    public static void LoadManual()
    {
        // Does nothing until Init has run.
        if (instance == null)
            return;

        instance.LoadAll();
    }

	public static void Tick()
	{
		if(instance == null)
			return;

		instance.Update();
	}

	private void Update()
	{
		int tickend = LuaToAddonMgr.GetTickCount();
		if (tickend - tick < 400)
			return;

		tick = tickend;

        // The range end advances by mTickstep per scan, but the start is then reset to 0, so each
        // scan rechecks from the first entry. With 10 entries and step 3, scans cover 0–3, 0–6,
        // 0–9, 0–10, then 0–3 again.
        int b = mInfoIndex;
        int e = b + mTickstep;
        if (e >= mInfos.Length)
        {
            e = mInfos.Length;
            mInfoIndex = 0;
        }
        else
            mInfoIndex = e;

        b = 0;
		for (; b < e; ++b)
		{
            AddonTOC toc = mInfos[b];
            LuaToAddonMgr.AddonStruct addon = toc.addon;

            // Addons still in NONE state are skipped; only addons already loaded are reloaded.
            if (addon.m_LoadState == E_ADDON.NONE)
                continue;

            DateTime newestTime = GetAddonTime(toc);

            // A file newer than the pending stamp restarts the wait. An already-noted change,
            // older than the stamp, does not push it back.
            if (newestTime > addon.m_Time && newestTime > mLastCheckTime)
            {
                mLastCheckTime = DateTime.Now;
                FWDebugUtil.LogNote("Addon [{0}] is modified. wait 2 seconds.", addon.m_Name);
            }
		}

        // Load runs only after 2000 ms have passed since the last detected write, so a burst of
        // saves causes one reload.
        if (mLastCheckTime > DateTime.MinValue)
        {
            if ((DateTime.Now - mLastCheckTime).TotalMilliseconds > 2000)
            {
                Load();
            }
        }
	}

    DateTime GetAddonTime(AddonTOC info)
    {
        var newestTime = DateTime.MinValue;

        // Each file slot uses its first existing path; the result is the newest time across slots.
        // It is MinValue when no file exists, which never exceeds m_Time.
        for (int i = 0; i < info.files.Length; ++i)
        {
            string[] files = info.files[i];
            foreach (string file in files)
            {
                if (System.IO.File.Exists(file))
                {
                    var time = System.IO.File.GetLastWriteTime(file);
                    if (time > newestTime)
                        newestTime = time;

                    break;
                }
            }
        }

        return newestTime;
    }

    void Load()
    {
        // Clearing the pending stamp first lets Update detect writes made during this reload.
        mLastCheckTime = DateTime.MinValue;

        var cnt = LuaToAddonMgr.mAddons.Count;
        List<LuaToAddonMgr.AddonStruct> changedList = new List<LuaToAddonMgr.AddonStruct>(cnt);

        for (int i = 0; i < mInfos.Length; ++i)
        {
            AddonTOC toc = mInfos[i];
            LuaToAddonMgr.AddonStruct addon = toc.addon;

            if (addon.m_LoadState == E_ADDON.NONE)
                continue;

            var newestTime = GetAddonTime(toc);

            if (newestTime > addon.m_Time)
            {
                changedList.Add(addon);
            }
        }

        // List.Sort is not stable, so addons with equal m_Index may load in either order.
        changedList.Sort((x, y) =>
        {
            if (x.m_Index < y.m_Index)
                return -1;
            if (x.m_Index > y.m_Index)
                return 1;

            return 0;
        });

        for (int j = 0; j < changedList.Count; ++j)
        {
            LuaToAddonMgr.AddonStruct addon = changedList[j];
            LuaToAddonMgr.LoadModuleScript(addon);

            FWDebugUtil.LogNote("addon [{0}] reloaded, {1}", addon.m_Name, addon.m_Time.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    void LoadAll()
    {
        var dict = LuaToAddonMgr.mAddons;
        var list = LuaToAddon.LoadModules();

        for (int i = 0; i < list.Count; ++i)
        {
            LuaToAddon.AddonMetaData modu = list[i];
            // The extension returns null for a missing name, so only new names are added and
            // existing entries keep their state.
            if (dict.TryGetValue(modu.m_Name) == null)
            {
                LuaToAddonMgr.AddonStruct addon = new LuaToAddonMgr.AddonStruct
                {
                    m_Name = modu.m_Name,
                    m_Files = modu.m_Files,
					m_Ref_Module = LuaToAddon.LUA_NOREF,
                };

                LuaToAddonMgr.mAddons[modu.m_Name] = addon;
            }
        }

        List<LuaToAddonMgr.AddonStruct> changedList = new List<LuaToAddonMgr.AddonStruct>(dict.Count);

        // Reloads every loaded watched addon, whatever its file times.
        for (int i = 0; i < mInfos.Length; ++i)
        {
            AddonTOC toc = mInfos[i];
            LuaToAddonMgr.AddonStruct addon = toc.addon;

            if (addon.m_LoadState == E_ADDON.NONE)
                continue;

            changedList.Add(addon);
        }

        changedList.Sort((x, y) =>
        {
            if (x.m_Index < y.m_Index)
                return -1;
            if (x.m_Index > y.m_Index)
                return 1;

            return 0;
        });

        for (int j = 0; j < changedList.Count; ++j)
        {
            LuaToAddonMgr.AddonStruct addon = changedList[j];
            LuaToAddonMgr.LoadModuleScript(addon);

            FWDebugUtil.LogNote("module [{0}] reloaded, {1}", addon.m_Name, addon.m_Time.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    class AddonTOC
    {
        public LuaToAddonMgr.AddonStruct addon;
        public string[][] files;
    }
}
