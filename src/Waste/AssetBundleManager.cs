using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Waste.PkgTools;

namespace Waste
{
    /// <summary>
    /// Loads assets from the xpq3 packages, the bundles and Resources.
    /// </summary>
    public static class AssetBundleManager
    {
        // The AssetBundle that holds the updater's prefab and script.
        public static string updateGameBundleName = "gameupdater.ab";

        public class PackageInfo
        {
            public IntPtr handle { get; set; }
        }

        public class Xpq3AssetInfo
        {
            // The index of the package in the caller's package list.
            public int sourceData;
            // The file's index inside the package.
            public int fileData;
        }

        // The text of the asset uri (ext is its extension in a package), or null.
        public static string ABLoadText(string uri, string ext)
        {
            var asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(uri);
            return asset != null ? asset.text : null;
        }

        public static PackageInfo OpenPkg(string filePath)
        {
            int offset;
            IntPtr h = PkgFunctions.openPkg(filePath, out offset);
            return h == IntPtr.Zero ? null : new PackageInfo { handle = h };
        }

        public static PackageInfo OpenPkgInAssets(string name)
        {
            int offset;
            IntPtr h = PkgFunctions.openPkgInAssets(name, out offset);
            return h == IntPtr.Zero ? null : new PackageInfo { handle = h };
        }

        /// <summary>
        /// Adds the package's files to map, keyed by asset path without extension. A key already
        /// there is kept, so a package loaded earlier wins.
        /// </summary>
        public static void LoadPkg(Dictionary<string, Xpq3AssetInfo> map, PackageInfo pkg, int sourceIndex)
        {
            string index = Marshal.PtrToStringUTF8(PkgFunctions.getAllFileInfo(pkg.handle));
            if (index == null)
            {
                return;
            }
            var lines = index.Split('\n');
            for (int i = 0; i < lines.Length; ++i)
            {
                int tab = lines[i].IndexOf('\t');
                if (tab < 0)
                {
                    continue;
                }
                string name = lines[i].Substring(0, tab);
                int dot = name.LastIndexOf('.');
                if (dot > name.LastIndexOf('/'))
                {
                    name = name.Substring(0, dot);
                }
                if (!map.ContainsKey(name))
                {
                    map.Add(name, new Xpq3AssetInfo { sourceData = sourceIndex, fileData = i });
                }
            }
        }
    }
}
