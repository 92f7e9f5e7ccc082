/*
 * Prepares the client before updating and holds the update configuration. When the app version
 * changes, CheckFirstRun wipes cached update files and resets the stored version keys, and
 * StartUpdate then hands off to GameUpdater. LoadConfig fills mAllCfg and mRouteCfg through
 * LoadConfigPkg, which also loads the localized update texts into mVersTexts. PingByUDPAddr reads
 * both config fields, so it only does useful work after a successful LoadConfig. It rewrites
 * relative route entries to point at the fastest responding ping host. PlayerPrefs keys record the
 * app version, the client version and whether base resources were downloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

/// <summary>
/// Client app updater: first-run cleanup, update config loading and update resources.
/// </summary>
internal static class GameAppVers
{

    #region  Main Config data


    /// <summary>
    /// Whole parsed clicfg JSON; null until LoadConfig parses it, and PingByUDPAddr returns false
    /// while it is null.
    /// </summary>
    public static JsonData mAllCfg = null;
    /// <summary>
    /// "Ping" section of mAllCfg; each value is a "host:port" text probed by PingByUDPAddr.
    /// </summary>
    public static JsonData mPingCfg = null;
    /// <summary>
    /// Section of mAllCfg picked by app sign; entries without an http or https scheme are rewritten
    /// in place by PingByUDPAddr.
    /// </summary>
    public static JsonData mRouteCfg = null;

    /// <summary>
    /// PlayerPrefs key names; CheckFirstRun deletes the client-version and base-resource keys
    /// whenever the app version changes.
    /// </summary>
    public static string mPrefsClientVer = "m6syClientVer";
    public static string mPrefsAppVer = "m6syAppVer";
    public static string mPrefsBaseRes = "m6syBaseRes";

    #endregion
    #region L10n Ver & Language

    /// <summary>
    /// Locale folder for the second text load in LoadConfigPkg; LoadConfig sets it before calling
    /// LoadConfigPkg, and it stays zh_cn for unknown locales.
    /// </summary>
    static string mVersl10nName = "zh_cn";

    static MBLocalization.TextInfo[] mVersTexts = null;

    static System.StringComparison HttpUrlCmpInt = System.StringComparison.OrdinalIgnoreCase;
    #endregion
    #region Function

    #region MainFunctions

    public static void StartUpdate()
    {
        // Cleanup runs before GameUpdater.Init, so stale update files from an older app version
        // are already gone when the updater starts.
        CheckFirstRun();

        GameUpdater.Init();
    }

    public static void CheckFirstRun()
    {
        FWDebugUtil.LogNote("[GameAppVers]checkFirstRun");
        string appVer = Waste.AssetBundleUri.appVersion;

        // A missing key reads as an empty string, so a first install is treated like a version
        // change.
        if (UnityEngine.PlayerPrefs.GetString(mPrefsAppVer, String.Empty) != appVer)
        {
            FWDebugUtil.LogNote("[GameAppVers]checkFirstRun Delete All Files");
            // The new version is stored only if deletion succeeded; if it threw, the old value
            // stays and the cleanup is retried on the next launch.
            if (deleteUpdateFiles(true))
            {
                UnityEngine.PlayerPrefs.SetString(mPrefsAppVer, appVer);
                UnityEngine.PlayerPrefs.DeleteKey(mPrefsClientVer);
                // With this key gone, CheckNeedDownloadBase can report that base resources are
                // needed again.
                UnityEngine.PlayerPrefs.DeleteKey(mPrefsBaseRes);
            }
        }
    }

    /// <summary>
    /// 加载Config文件信息
    /// </summary>
    static bool LoadConfig()
    {
        // IsCN result 1 selects zh_cn and 2 selects en_us; any other value keeps the current name.
        var l10n = GameUpdater.IsCN();
        if (l10n == 1)
        {
            mVersl10nName = "zh_cn";
        }
        else if (l10n == 2)
        {
            mVersl10nName = "en_us";
        }

        string content = null;
        // Besides the config text, this call loads the localized texts using the mVersl10nName
        // chosen above.
        LoadConfigPkg(out content);

        if (content == null)
        {
            FWDebugUtil.LogError("load update config failed.");
            return false;
        }

        mAllCfg = JsonMapper.ToObject(content);
        if (null == mAllCfg)
        {
            FWDebugUtil.LogError("包内clicfg.txt解析json失败 !!!");
            return false;
        }

        var signName = Waste.AssetBundleUri.m_app_sign;
        // The sign "Noname" maps to the "Dev" section; any other sign selects the section named
        // after it.
        if (signName == "Noname")
        {
            mRouteCfg = mAllCfg["Dev"];
        }
        else
        {
            mRouteCfg = mAllCfg[signName];
        }
        if (mRouteCfg == null)
        {
            FWDebugUtil.LogError("RouteCfg == null   SignName:{0}", signName);
            return false;
        }
        return true;
    }
    /// <summary>
    /// Probes every Ping entry with a 3000 timeout and keeps the smallest positive result. For
    /// example, a:1 → 120, b:2 → 0 and c:3 → 80 gives c:3, because b failed. The host part goes to
    /// GameGlobal.OptIP and becomes the prefix for relative route entries.
    /// </summary>
    public static bool PingByUDPAddr()
    {
        if (mAllCfg == null)
        {
            return false;
        }
        mPingCfg = mAllCfg["Ping"];
        String epByPing = String.Empty;
        Int32 epMsByPing = 0;
        {
            IDictionary sl = mPingCfg;
            foreach (string key in sl.Keys)
            {
                string ip2port = String.Format("{0}", sl[key]);
                int ms = xd_gameware.MyPingByUDP(
                    ip2port,
                    3000);

                GameUpdater.DbgLog("{0},{1}", ip2port, ms);
                if (ms > 0)
                {
                    // Zero means nothing has been chosen yet; the strict comparison keeps the
                    // first entry on ties.
                    if (epMsByPing == 0 || epMsByPing > ms)
                    {
                        epMsByPing = ms;
                        epByPing = ip2port;
                    }
                }
            }
        }
        //sl 遍历没有结果时 不需要请求 config 数据
        if (String.IsNullOrEmpty(epByPing))
        {
            return false;
        }

        var ss = epByPing.Split(new char[] { ':' }, 2);
        GameGlobal.OptIP = ss[0];

        {
            IDictionary sl = mRouteCfg;
            foreach (string key in sl.Keys)
            {
                var val = mRouteCfg[key].AsString;
                if (val.StartsWith("http://", HttpUrlCmpInt)
                    || val.StartsWith("https://", HttpUrlCmpInt))
                {
                    continue;
                }
                mRouteCfg[key] = "http://" + ss[0] + mRouteCfg[key].AsString;
            }
        }
        return true;
    }

    public static void PreloadUpdateBundle()
    {
        // GameUpdater.PreloadUpdateBundle runs only once the config parsed and a route section was
        // found.
        if (!LoadConfig())
        {
            return;
        }

        GameUpdater.PreloadUpdateBundle();
    }

    /// <summary>
    /// Opens up to two packages: the update-directory copy if its file exists, then the built-in
    /// one. Both are indexed into one case-insensitive name map, together with their list position.
    /// LoadText later uses that position to reach the right package. Every package is closed and
    /// the package system is released before returning. updateCfg stays null when neither the
    /// packages nor Resources hold update/clicfg.
    /// </summary>
    public static void LoadConfigPkg(out string updateCfg)
    {
        updateCfg = null;
        const string strVerLibPackage = "vers-config.xpq3";

        List<Waste.AssetBundleManager.PackageInfo> packageInfos
            = new List<Waste.AssetBundleManager.PackageInfo>(2);

        StringComparer cpr = StringComparer.OrdinalIgnoreCase;
        Dictionary<string, Waste.AssetBundleManager.Xpq3AssetInfo> assetInfos = new Dictionary<string, Waste.AssetBundleManager.Xpq3AssetInfo>(10, cpr);
        Waste.PkgTools.PkgFunctions.initPkgSystem(xd_gameware.dataPath);

        string updatePath = Waste.AssetBundleUri.m_dir_update + strVerLibPackage;
        // update configs
        if (System.IO.File.Exists(updatePath))
        {
            Waste.AssetBundleManager.PackageInfo updatePackageInfo = Waste.AssetBundleManager.OpenPkg(updatePath);
            if (updatePackageInfo != null)
            {
                packageInfos.Add(updatePackageInfo);
            }
        }

        // package configs
        string pkgPath = strVerLibPackage;
        Waste.AssetBundleManager.PackageInfo pkgPackageInfo = Waste.AssetBundleManager.OpenPkgInAssets(pkgPath);
        if (pkgPackageInfo != null)
        {
            packageInfos.Add(pkgPackageInfo);
        }

        // load info from assets into maem
        for (int i = 0; i < packageInfos.Count; ++i)
        {
            Waste.AssetBundleManager.PackageInfo pkgInfo = packageInfos[i];
            Waste.AssetBundleManager.LoadPkg(assetInfos, pkgInfo, i);
        }

        updateCfg = LoadText("update/clicfg", assetInfos, packageInfos);
		string now_l10n = mVersl10nName;
        // zh_cn texts are always loaded as the base set; a second set is loaded only for another
        // locale and passed alongside them.
        string l10nCfg = LoadText("update/l10n/" + "zh_cn" + "/text/update", assetInfos, packageInfos);
        string l10nCustomCfg = null;
        if ("zh_cn" != now_l10n)
        {
            l10nCustomCfg = LoadText("update/l10n/" + now_l10n + "/text/update", assetInfos, packageInfos);
        }
        mVersTexts = MBLocalization.LoadTexts(l10nCfg, l10nCustomCfg);

        // clean up
        for (int i = 0; i < packageInfos.Count; ++i)
        {
            Waste.AssetBundleManager.PackageInfo pkgInfo = packageInfos[i];
            ClosePkg(pkgInfo);
        }

        Waste.PkgTools.PkgFunctions.releaseAllPkg();
    }

    private static void ClosePkg(Waste.AssetBundleManager.PackageInfo pkg)
    {
        if (pkg == null)
        {
            return;
        }
        IntPtr handle = pkg.handle;
        if (handle == IntPtr.Zero)
        {
            return;
        }
        // The handle is cleared before closing, so a second ClosePkg on the same info returns
        // early.
        pkg.handle = IntPtr.Zero;
        Waste.PkgTools.PkgFunctions.closePkg(handle);
    }

    /// <summary>
    /// A name missing from the package map falls back to a Resources TextAsset of the same name, or
    /// null. A found entry reads raw bytes from the package at index sourceData. A negative length
    /// gives null; otherwise the bytes are decoded as UTF-8.
    /// </summary>
    static string LoadText(string name,
        Dictionary<string, Waste.AssetBundleManager.Xpq3AssetInfo> assetInfos,
        List<Waste.AssetBundleManager.PackageInfo> packageInfos)
    {
        Waste.AssetBundleManager.Xpq3AssetInfo assetInfo = null;
        if (assetInfo == null)
        {
            if (!assetInfos.TryGetValue(name, out assetInfo))
            {
                UnityEngine.TextAsset res = null;
                res = UnityEngine.Resources.Load<UnityEngine.TextAsset>(name);
                if (res)
                {
                    return res.text;
                }
                return null;
            }
        }

        IntPtr data = System.IntPtr.Zero;
        Waste.AssetBundleManager.PackageInfo packageInfo = packageInfos[assetInfo.sourceData];
        int dataLength = Waste.PkgTools.PkgFunctions.getFileContent(packageInfo.handle, assetInfo.fileData, out data);
        if (dataLength < 0)
        {
            return null;
        }

        string text = Waste.UTF8.GetString(data, dataLength);
        // The native buffer from getFileContent is released once the managed string exists.
        Waste.PkgTools.PkgFunctions.destroyBuffer(data);
        return text;
    }
    public static string getLocaleText(string l10nId)
    {
        // mVersTexts is only filled by LoadConfigPkg, so lookups before config loading search a
        // null table.
        return MBLocalization.Find(mVersTexts, l10nId);
    }

    public static bool CheckNeedDownloadBase()
    {
        // True only while the base-resource key is unset and xpq3_idx exists with at most three
        // '\n'-separated parts. For example, "a\nb\nc" gives 3 → true, and "a\nb\n" also gives 3
        // because of the empty last part.
        if (UnityEngine.PlayerPrefs.GetString(mPrefsBaseRes, String.Empty) == string.Empty)
        {
            FWDebugUtil.LogNote("[GameUpdater]CheckNeedDownloadBase");
            var indexAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>("xpq3_idx");
            if (indexAsset == null)
            {
                return false;
            }
            if (indexAsset.text.Split(new char[] { '\n' }).Length <= 3)
            {
                return true;
            }
        }

        return false;
    }
    public static void SetFinishedDownloadBase()
    {
        // Any non-empty value makes CheckNeedDownloadBase return false until CheckFirstRun deletes
        // the key.
        UnityEngine.PlayerPrefs.SetString(mPrefsBaseRes, "Okay");
    }

    /// <summary>
    /// Only top-level files are deleted, because GetFiles does not recurse and subfolders are left
    /// in place. An exception in the first two loops or in the version-folder loop aborts with
    /// false. In the "*.*" loop, each failed delete is logged and the loop continues.
    /// </summary>
    public static bool deleteUpdateFiles(bool deleteVerDir = true)
    {
        try
        {
            string cachePath = Waste.AssetBundleUri.m_dir_update;
            string verPath = Waste.AssetBundleUri.m_dir_vers;

            if (!System.IO.Directory.Exists(cachePath))
            {
                System.IO.Directory.CreateDirectory(cachePath);
            }
            if (!System.IO.Directory.Exists(verPath))
            {
                System.IO.Directory.CreateDirectory(verPath);
            }

            var dataFiles = System.IO.Directory.GetFiles(cachePath, "*.bytes");
            foreach (string file in dataFiles)
            {
                FWDebugUtil.Log("[GameAppVers]delete file path, {0}", file);
                System.IO.File.Delete(file);
            }
            var pkgFiles = System.IO.Directory.GetFiles(cachePath, "*.xpq3");
            foreach (string file in pkgFiles)
            {
                FWDebugUtil.Log("[GameAppVers]delete file path, {0}", file);
                System.IO.File.Delete(file);
            }

            // This pass catches whatever files the two typed passes left.
            var allFiles = System.IO.Directory.GetFiles(cachePath, "*.*");
            foreach (string file in allFiles)
            {
                try
                {
                    FWDebugUtil.Log("[GameAppVers]delete file path, {0}", file);
                    System.IO.File.Delete(file);
                }
                catch (System.Exception eDelOne)
                {
                    FWDebugUtil.LogError("[GameAppVers] delete file error, {0}", file);
                    FWDebugUtil.Exception(eDelOne);
                }
            }
            if (deleteVerDir)
            {
                var verFiles = System.IO.Directory.GetFiles(verPath, "*.*");
                foreach (string file in verFiles)
                {
                    FWDebugUtil.LogNote("[GameAppVers]delete file path, {0}", file);
                    System.IO.File.Delete(file);
                }
            }
            return true;
        }
        catch (System.Exception eDelFile)
        {
            FWDebugUtil.LogError("[GameAppVers]delete file error！！！");
            FWDebugUtil.Exception(eDelFile);
            return false;
        }
    }

    public static System.Collections.IEnumerator UnloadAll()
    {
        // The flag is cleared right away; the coroutine then waits one frame and ends.
        GameGlobal.IsAppStarted = false;

        yield return null;
    }
    #endregion
    #region HelperFunctions

    /// <summary>
    /// Compares two dotted version strings.
    /// </summary>
    /// <param name="a">The string a.</param>
    /// <param name="b">The string b.</param>
    public static int checkVersionCompare(string a, string b)
    {
        // Returns 2 when a is higher, -1 when lower and 0 when equal. Different segment counts
        // decide by count alone: "1.0.0" vs "2.0" gives 2.
        string[] arrA = a.Split(new char[] { '.' });
        string[] arrB = b.Split(new char[] { '.' });

        if (arrA.Length != arrB.Length)
        {
            return arrA.Length > arrB.Length ? 2 : -1;
        }
        int aVal = 0;
        int bVal = 0;
        int j = arrA.Length;
        for (int i = 0; i < j; i++)
        {
            // A segment that fails to parse becomes 0, so "1.x" compares equal to "1.0".
            int.TryParse(arrA[i], out aVal);
            int.TryParse(arrB[i], out bVal);
            if (aVal != bVal)
            {
                return aVal > bVal ? 2 : -1;
            }
        }
        return 0;
    }

    #endregion

    #endregion
}
