using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using Waste.PkgTools;
using Object = UnityEngine.Object;

namespace Waste
{
    /// <summary>
    /// An async load: done in a frame after the one it was asked in.
    /// </summary>
    public class Request
    {
        internal readonly string uri;
        readonly Type type;
        readonly int frame = Time.frameCount;
        bool done;
        Object loaded;

        internal Request(string uri, Type type)
        {
            this.uri = uri;
            this.type = type;
        }

        public bool isDone
        {
            get
            {
                if (!done && Time.frameCount > frame)
                {
                    done = true;
                    loaded = AssetBundleManager.Load(uri, type);
                }
                return done;
            }
        }

        public Object asset
        {
            get { return isDone ? loaded : null; }
        }
    }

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
            // Where the asset came from; 2 and 2: made at run time, to be destroyed.
            public int sourceType;
            public int fileType;
        }

        static readonly Dictionary<string, WeakReference<Object>> mLoaded = new Dictionary<string, WeakReference<Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> mCached = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Xpq3AssetInfo> mInfos = new Dictionary<string, Xpq3AssetInfo>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<Request> mRequests = new List<Request>();

        // Changes whenever something is loaded.
        public static int loadCount { get; private set; }

        // Async loads not finished yet.
        public static int requestCount
        {
            get
            {
                mRequests.RemoveAll(r => r.isDone);
                return mRequests.Count;
            }
        }

        public static T Load<T>(string uri) where T : Object
        {
            return Load(uri, typeof(T)) as T;
        }

        public static Object Load(string uri, Type type)
        {
            Object asset = GetAsset(uri);
            if (asset != null && type.IsInstanceOfType(asset))
            {
                return asset;
            }
            asset = Resources.Load(uri, type);
            if (asset == null)
            {
                return null;
            }
            ++loadCount;
            mLoaded[uri] = new WeakReference<Object>(asset);
            if (!mInfos.ContainsKey(uri))
            {
                mInfos[uri] = new Xpq3AssetInfo();
            }
            return asset;
        }

        // Starts a load that is done in a later frame; a missing asset ends with a null asset.
        public static Request LoadAsync<T>(string uri) where T : Object
        {
            return LoadAsync(uri, typeof(T));
        }

        public static Request LoadAsync(string uri, Type type)
        {
            var r = new Request(uri, type);
            mRequests.Add(r);
            return r;
        }

        public static bool CheckAsyncRequest(string uri)
        {
            return mRequests.Exists(r => !r.isDone && string.Equals(r.uri, uri, StringComparison.OrdinalIgnoreCase));
        }

        // The asset if it is loaded and alive; never loads.
        public static T GetAsset<T>(string uri) where T : Object
        {
            return GetAsset(uri) as T;
        }

        public static Object GetAsset(string uri)
        {
            WeakReference<Object> w;
            Object o;
            return mLoaded.TryGetValue(uri, out w) && w.TryGetTarget(out o) && o ? o : null;
        }

        public static Xpq3AssetInfo GetAssetInfo(string uri)
        {
            return mInfos.TryGetValue(uri);
        }

        // Loads the asset and keeps it.
        public static object Cache(string uri)
        {
            Object o = Load(uri, typeof(Object));
            if (o != null)
            {
                mCached[uri] = o;
            }
            return o;
        }

        internal static RawData ABLoadRaw(string uri, string ext)
        {
            var asset = Resources.Load<TextAsset>(uri);
            if (asset == null)
            {
                return new RawData { byteCount = -1 };
            }
            return new RawData { data = asset.bytes, byteCount = asset.bytes.Length };
        }

        // The text of the asset uri (ext is its extension in a package), or null.
        public static string ABLoadText(string uri, string ext)
        {
            var asset = Resources.Load<TextAsset>(uri);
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
