// Stand-in for the Unity engine: assets, Resources (files under <dataPath>/Resources), AssetBundle (zip archives).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public TextAsset(ReadOnlySpan<byte> bytes) { m_Bytes = bytes.ToArray(); }

        public byte[] bytes { get { return m_Bytes; } }

        public string text
        {
            get
            {
                int bom = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, bom, m_Bytes.Length - bom);
            }
        }

        public override string ToString() { return text; }
    }

    internal static class AssetFactory
    {
        static bool IsImage(string name)
        {
            string ext = Path.GetExtension(name).ToLowerInvariant();
            return ext == ".png" || ext == ".jpg" || ext == ".jpeg";
        }

        // Makes the asset of the wanted type from a file's bytes: a prefab, a texture from an image, else a TextAsset.
        public static Object Make(string name, byte[] bytes, Type type)
        {
            Object o;
            bool prefab = name.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(GameObject) || (type == typeof(Object) && prefab))
                o = Prefab.Build(Encoding.UTF8.GetString(bytes));
            else if (IsImage(name) && (type == typeof(Object) || type.IsAssignableFrom(typeof(Texture2D))))
            {
                var tex = new Texture2D(2, 2);
                if (!tex.LoadImage(bytes)) return null;
                o = tex;
            }
            else if (type.IsAssignableFrom(typeof(TextAsset)))
                o = new TextAsset(bytes);
            else if (type == typeof(AudioClip))
                o = AudioClip.FromWav(bytes);
            else
                return null;
            if (o == null) return null;
            o.name = Path.GetFileNameWithoutExtension(name);
            return o;
        }

        public static bool Fits(string file, Type type)
        {
            bool prefab = file.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(GameObject)) return prefab;
            if (type == typeof(Object)) return true;
            if (typeof(Texture).IsAssignableFrom(type)) return IsImage(file);
            return !prefab;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        internal static void Reset() { s_Cache.Clear(); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if (s_Cache.TryGetValue(key, out var cached) && cached) return cached;
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
            {
                if (!AssetFactory.Fits(f, type)) continue;
                var o = AssetFactory.Make(f, File.ReadAllBytes(f), type);
                if (o == null) continue;
                s_Cache[key] = o;
                return o;
            }
            return null;
        }

        /// <summary>
        /// This only drops the asset from this stub's cache, so the object itself lives on and the
        /// next Load makes a new one. Unity frees the asset's memory instead.
        /// </summary>
        public static void UnloadAsset(Object asset)
        {
            foreach (var kv in new List<KeyValuePair<string, Object>>(s_Cache))
                if (ReferenceEquals(kv.Value, asset)) s_Cache.Remove(kv.Key);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get; internal set; }
    }

    public class AssetBundle : Object
    {
        ZipArchive m_Zip;
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        // A bundle inside the app package is addressed as "<dataPath>!assets/<name>"; here that is the StreamingAssets folder.
        public static AssetBundle LoadFromFile(string path)
        {
            string apk = Application.dataPath + "!assets/";
            if (path.StartsWith(apk)) path = Path.Combine(Application.streamingAssetsPath, path.Substring(apk.Length));
            if (!File.Exists(path)) return null;
            try
            {
                return new AssetBundle { m_Zip = ZipFile.OpenRead(path), name = Path.GetFileName(path) };
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                return binary == null ? null : new AssetBundle { m_Zip = new ZipArchive(new MemoryStream(binary)) };
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        ZipArchiveEntry Find(string name, Type type)
        {
            foreach (var e in m_Zip.Entries)
                if (e.Name.Length > 0 && AssetFactory.Fits(e.Name, type) && (string.Equals(e.FullName, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.ChangeExtension(e.FullName, null), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(e.Name), name, StringComparison.OrdinalIgnoreCase)))
                    return e;
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public Object LoadAsset(string name, Type type)
        {
            if (m_Zip == null) return null;
            string key = type.FullName + ":" + name;
            if (m_Loaded.TryGetValue(key, out var o)) return o;
            var e = Find(name, type);
            if (e == null) return null;
            using (var s = e.Open())
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                o = AssetFactory.Make(e.Name, ms.ToArray(), type);
            }
            if (o != null) m_Loaded[key] = o;
            return o;
        }

        /// <summary>
        /// Everything is loaded before this returns, and only GameObjects and TextAssets are made,
        /// so images and WAV files come back as TextAssets. Unity loads over later frames and gives
        /// each asset its own type.
        /// </summary>
        public AssetBundleRequest LoadAllAssetsAsync()
        {
            var all = new List<Object>();
            foreach (var e in m_Zip.Entries)
                if (e.Name.Length > 0)
                {
                    var o = LoadAsset(e.FullName, e.Name.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase) ? typeof(GameObject) : typeof(TextAsset));
                    if (o != null) all.Add(o);
                }
            return new AssetBundleRequest { isDone = true, progress = 1f, allAssets = all.ToArray(), asset = all.Count > 0 ? all[0] : null };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var o in m_Loaded.Values) EngineLoop.DestroyNow(o);
            m_Loaded.Clear();
            m_Zip?.Dispose();
            m_Zip = null;
        }
    }
}
