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
    /// Loads assets from the xpq3 packages, the bundles and Resources, in that order. The packages
    /// (resPackageName) are the downloaded copy in the update folder, whose files win, and the
    /// shipped one in the app's assets; an entry "a/b.png" is the asset "a/b". A bundle "x.ab" holds the assets
    /// "x/..."; it is the downloaded file, else an entry of the package, else the shipped file.
    /// </summary>
    public static class AssetBundleManager
    {
        // The AssetBundle that holds the updater's prefab and script.
        public static string updateGameBundleName = "gameupdater.ab";
        // The package of the game's assets.
        public static string resPackageName = "res.xpq3";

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
            // Where the asset came from: 0 Resources, 1 a bundle, 2 the package.
            public int sourceType;
            // What it is: 0 data, 1 a bundle file, 2 an image; 2 and 2: made at run time, to be destroyed.
            public int fileType;
        }

        static readonly Dictionary<string, WeakReference<Object>> mLoaded = new Dictionary<string, WeakReference<Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> mCached = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Xpq3AssetInfo> mInfos = new Dictionary<string, Xpq3AssetInfo>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Xpq3AssetInfo> mPkgFiles = new Dictionary<string, Xpq3AssetInfo>(StringComparer.OrdinalIgnoreCase);
        static readonly List<PackageInfo> mPackages = new List<PackageInfo>();
        static readonly Dictionary<string, AssetBundle> mBundles = new Dictionary<string, AssetBundle>(StringComparer.OrdinalIgnoreCase);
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

        // Opens the package anew (after the update) and forgets what was loaded.
        public static void Init()
        {
            foreach (var old in mPackages)
            {
                PkgFunctions.closePkg(old.handle);
            }
            foreach (var ab in mBundles.Values)
            {
                if (ab != null)
                {
                    ab.Unload(false);
                }
            }
            mPackages.Clear();
            mPkgFiles.Clear();
            mBundles.Clear();
            mLoaded.Clear();
            mCached.Clear();
            mInfos.Clear();
            mRequests.Clear();
            PkgFunctions.initPkgSystem(Application.dataPath);
            // The downloaded copy comes first, so its files win over the shipped ones.
            string update = AssetBundleUri.m_dir_update + resPackageName;
            PackageInfo pkg = System.IO.File.Exists(update) ? OpenPkg(update) : null;
            if (pkg != null)
            {
                mPackages.Add(pkg);
            }
            pkg = OpenPkgInAssets(resPackageName);
            if (pkg != null)
            {
                mPackages.Add(pkg);
            }
            for (int i = 0; i < mPackages.Count; ++i)
            {
                LoadPkg(mPkgFiles, mPackages[i], i);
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
            var info = new Xpq3AssetInfo();
            asset = LoadFromPackage(uri, type, info) ?? LoadFromBundle(uri, type, info) ?? Resources.Load(uri, type);
            if (asset == null)
            {
                return null;
            }
            ++loadCount;
            mLoaded[uri] = new WeakReference<Object>(asset);
            mInfos[uri] = info;
            return asset;
        }

        // The bytes of a package entry, or null.
        static byte[] ReadPkgFile(Xpq3AssetInfo file)
        {
            IntPtr data;
            int n = PkgFunctions.getFileContent(mPackages[file.sourceData].handle, file.fileData, out data);
            if (n < 0)
            {
                return null;
            }
            var bytes = new byte[n];
            Marshal.Copy(data, bytes, 0, n);
            PkgFunctions.destroyBuffer(data);
            return bytes;
        }

        // An image becomes a texture made here; other data a TextAsset.
        static Object LoadFromPackage(string uri, Type type, Xpq3AssetInfo info)
        {
            Xpq3AssetInfo file;
            if (!mPkgFiles.TryGetValue(uri, out file) || file.fileType == 1)
            {
                return null;
            }
            bool image = file.fileType == 2;
            if (image ? !type.IsAssignableFrom(typeof(Texture2D)) : !type.IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            byte[] bytes = ReadPkgFile(file);
            if (bytes == null)
            {
                return null;
            }
            Object asset;
            if (image)
            {
                var tex = new Texture2D(2, 2);
                if (!tex.LoadImage(bytes))
                {
                    return null;
                }
                asset = tex;
            }
            else
            {
                asset = new TextAsset(bytes);
            }
            asset.name = System.IO.Path.GetFileName(uri);
            info.sourceType = 2;
            info.fileType = file.fileType;
            info.fileData = file.fileData;
            return asset;
        }

        static Object LoadFromBundle(string uri, Type type, Xpq3AssetInfo info)
        {
            int slash = uri.IndexOf('/');
            if (slash <= 0)
            {
                return null;
            }
            AssetBundle ab = GetBundle(uri.Substring(0, slash) + ".ab");
            Object asset = ab != null ? ab.LoadAsset(uri.Substring(slash + 1), type) : null;
            if (asset != null)
            {
                info.sourceType = 1;
            }
            return asset;
        }

        // The bundle file: downloaded, else in the package, else shipped; null when there is none.
        static AssetBundle GetBundle(string name)
        {
            AssetBundle ab;
            if (mBundles.TryGetValue(name, out ab))
            {
                return ab;
            }
            string update = AssetBundleUri.m_dir_update + name;
            Xpq3AssetInfo file;
            if (System.IO.File.Exists(update))
            {
                ab = AssetBundle.LoadFromFile(update);
            }
            else if (mPkgFiles.TryGetValue(System.IO.Path.ChangeExtension(name, null), out file) && file.fileType == 1)
            {
                ab = AssetBundle.LoadFromMemory(ReadPkgFile(file));
            }
            else
            {
                ab = AssetBundle.LoadFromFile(Application.dataPath + "!assets/" + name);
            }
            mBundles[name] = ab;
            return ab;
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

        // The bytes of the file uri (ext is its extension in Resources' place): from the package, else
        // from Resources; byteCount is negative when there is none.
        internal static RawData ABLoadRaw(string uri, string ext)
        {
            Xpq3AssetInfo file;
            if (mPkgFiles.TryGetValue(uri, out file))
            {
                IntPtr data;
                int n = PkgFunctions.getFileContent(mPackages[file.sourceData].handle, file.fileData, out data);
                return new RawData { raw = data, byteCount = n };
            }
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
            Xpq3AssetInfo file;
            if (mPkgFiles.TryGetValue(uri, out file))
            {
                byte[] bytes = ReadPkgFile(file);
                return bytes != null ? new TextAsset(bytes).text : null;
            }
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
                    string ext = lines[i].Substring(name.Length, tab - name.Length).ToLowerInvariant();
                    int type = ext == ".ab" ? 1 : (ext == ".png" || ext == ".jpg" ? 2 : 0);
                    map.Add(name, new Xpq3AssetInfo { sourceData = sourceIndex, fileData = i, sourceType = 2, fileType = type });
                }
            }
        }
    }
}
