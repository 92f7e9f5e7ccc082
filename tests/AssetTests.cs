/*
 * These tests build a game's assets in memory and check how AssetBundleManager resolves names. A
 * shipped tar package holds PNGs, texts and a nested zip bundle; a separate zip bundle and a
 * Resources file sit alongside it. A downloaded package in the persistent update folder replaces
 * only data/info. Game starts the run and waits for the asset managers. The test then checks
 * synchronous loads and their caching, the raw byte reads, and async requests that finish after
 * one step.
 */
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Waste;
using Xunit;

public class AssetTests
{
    const string Ball = "{\"name\": \"Ball\", \"scale\": [2, 2, 2], \"components\": [{\"type\": \"BoxCollider\", \"size\": [10, 10, 1]}], \"children\": [{\"name\": \"Shine\"}]}";

    public static byte[] Png(int w, int h, Color c)
    {
        var t = new Texture2D(w, h);
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) t.SetPixel(x, y, c);
        return t.EncodeToPNG();
    }

    public static byte[] Tar(params (string name, byte[] data)[] files)
    {
        var ms = new MemoryStream();
        // Disposing the writer appends the tar end-of-archive records; leaveOpen keeps the
        // MemoryStream usable for ToArray after that.
        using (var tw = new TarWriter(ms, TarEntryFormat.Ustar, true))
            foreach (var f in files)
                tw.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, f.name) { DataStream = new MemoryStream(f.data) });
        return ms.ToArray();
    }

    public static byte[] Zip(params (string name, string text)[] files)
    {
        var ms = new MemoryStream();
        // The zip's central directory is written when the archive is disposed, so ToArray must
        // come after the using block.
        using (var z = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var f in files)
                using (var w = new StreamWriter(z.CreateEntry(f.name).Open())) w.Write(f.text);
        return ms.ToArray();
    }

    static byte[] T(string s) { return Encoding.UTF8.GetBytes(s); }

    // The shipped package and bundles, a downloaded package and a Resources file.
    public static GameRun Game()
    {
        var run = new GameRun("function onDownloadFinished() return 0 end");
        run.Write("StreamingAssets/res.xpq3", Tar(("pics/red.png", Png(4, 2, Color.red)), ("pics/blue.png", Png(2, 2, Color.blue)),
            ("data/info.txt", T("shipped")), ("data/only.txt", T("only shipped")), ("ui.ab", Zip(("button.prefab", "{\"name\": \"Button\"}")))));
        run.Write("StreamingAssets/menu.ab", Zip(("dialog.prefab", "{\"name\": \"Dialog\"}"), ("items/ball.prefab", Ball)));
        run.Write("Resources/cfg/plain.txt", "from resources");
        var update = Path.Combine(run.Persistent, "update");
        Directory.CreateDirectory(update);
        // The downloaded package carries only data/info.txt, so data/only.txt still has to come
        // from the shipped package.
        File.WriteAllBytes(Path.Combine(update, "res.xpq3"), Tar(("data/info.txt", T("downloaded"))));
        // Not the first run of this version, so the updater keeps the downloaded files.
        File.WriteAllText(Path.Combine(run.Persistent, "PlayerPrefs.json"), "{\"m6syAppVer\": \"s:" + Application.version + "\"}");
        run.Start();
        // Loads below need both managers set up, and they only appear after some steps of the run.
        Assert.True(run.RunUntil(() => AssetPoolManager.mInstance != null && PrefabManager.objectsPool != null));
        return run;
    }

    [Fact]
    public void LoaderReadsPackagesBundlesAndResources()
    {
        using (var run = Game())
        {
            // loadCount is read first so that later checks measure only the loads made by this
            // test.
            int count = AssetBundleManager.loadCount;
            var red = AssetBundleManager.Load<Texture2D>("pics/red");
            Assert.Equal((4, 2), (red.width, red.height));
            Assert.Equal(Color.red, red.GetPixel(3, 1));
            var info = AssetBundleManager.GetAssetInfo("pics/red");
            Assert.Equal((2, 2), (info.sourceType, info.fileType));
            // Asking again for pics/red, with the base type Texture, returns the cached object and
            // adds no count.
            Assert.Same(red, AssetBundleManager.Load("pics/red", typeof(Texture)));
            Assert.Equal(count + 1, AssetBundleManager.loadCount);

            Assert.Equal("downloaded", AssetBundleManager.Load<TextAsset>("data/info").text);
            Assert.Equal("only shipped", AssetBundleManager.ABLoadText("data/only", ".txt"));
            Assert.Equal("from resources", AssetBundleManager.Load<TextAsset>("cfg/plain").text);
            Assert.Equal(0, AssetBundleManager.GetAssetInfo("cfg/plain").sourceType);
            // The asserted names are the lowercase file names, not the "Button" and "Dialog"
            // inside the prefab text.
            Assert.Equal("button", AssetBundleManager.Load<GameObject>("ui/button").name);
            Assert.Equal("dialog", AssetBundleManager.Load<GameObject>("menu/dialog").name);
            Assert.Equal(1, AssetBundleManager.GetAssetInfo("menu/dialog").sourceType);
            Assert.Null(AssetBundleManager.Load<GameObject>("menu/none"));
            // pics/red exists but is a texture, so asking for it as a TextAsset gives null.
            Assert.Null(AssetBundleManager.Load<TextAsset>("pics/red"));
            // The seven calls above add four more to loadCount.
            Assert.Equal(count + 5, AssetBundleManager.loadCount);

            using (var raw = AssetBundleManager.ABLoadRaw("pics/blue", ".png"))
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, raw.bytes[..4]);
            // A missing raw asset gives a negative byteCount rather than null.
            Assert.True(AssetBundleManager.ABLoadRaw("pics/none", ".png").byteCount < 0);

            // pics/blue has not been loaded yet, so nothing is cached for it before the async
            // request.
            Assert.Null(AssetBundleManager.GetAsset("pics/blue"));
            var found = AssetBundleManager.LoadAsync<Texture2D>("pics/blue");
            var missing = AssetBundleManager.LoadAsync("pics/none", typeof(Texture));
            Assert.False(found.isDone);
            Assert.True(AssetBundleManager.CheckAsyncRequest("pics/blue"));
            Assert.Equal(2, AssetBundleManager.requestCount);
            // One step completes both requests, including the missing one, which finishes with a
            // null asset.
            run.RunUntil(() => false, 1);
            Assert.True(found.isDone && missing.isDone);
            Assert.Same(found.asset, AssetBundleManager.GetAsset<Texture>("pics/blue"));
            Assert.Null(missing.asset);
            Assert.Equal(0, AssetBundleManager.requestCount);
            Assert.False(AssetBundleManager.CheckAsyncRequest("pics/blue"));
            Assert.IsType<TextAsset>(AssetBundleManager.Cache("data/only"));
        }
    }
}
