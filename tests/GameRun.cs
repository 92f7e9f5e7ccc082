using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program the way the host does, on a content folder of the test's own: the shipped
/// content with the test's update script (and other files) laid over it.
/// </summary>
public sealed class GameRun : IDisposable
{
    public static readonly string Repo = FindRepo();
    public readonly string Content;
    public readonly string Persistent;
    public readonly List<string> Log = new List<string>();

    static string FindRepo()
    {
        var d = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(d, "content", "bundles"))) d = Path.GetDirectoryName(d);
        return d;
    }

    public GameRun(string updateScript, params (string path, string text)[] files)
    {
        var root = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Content = Path.Combine(root, "content");
        Persistent = Path.Combine(root, "persistent");
        CopyDir(Path.Combine(Repo, "content", "Resources"), Path.Combine(Content, "Resources"));
        CopyDir(Path.Combine(Repo, "content", "Scenes"), Path.Combine(Content, "Scenes"));
        var bundle = Path.Combine(root, "bundle");
        Directory.CreateDirectory(bundle);
        File.Copy(Path.Combine(Repo, "content", "bundles", "gameupdater", "GameUpdater.prefab"), Path.Combine(bundle, "GameUpdater.prefab"));
        File.WriteAllText(Path.Combine(bundle, "updateScript.lua"), updateScript);
        Directory.CreateDirectory(Path.Combine(Content, "StreamingAssets"));
        ZipFile.CreateFromDirectory(bundle, Path.Combine(Content, "StreamingAssets", "gameupdater.ab"));
        foreach (var f in files) Write(f.path, f.text);
        Application.logMessageReceived += OnLog;
    }

    public void Write(string path, string text)
    {
        var full = Path.Combine(Content, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllText(full, text);
    }

    public void Write(string path, byte[] bytes)
    {
        var full = Path.Combine(Content, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllBytes(full, bytes);
    }

    void OnLog(string msg, string stack, LogType type) { lock (Log) Log.Add(msg); }

    public bool Logged(string part) { lock (Log) return Log.Exists(l => l.Contains(part)); }

    static void CopyDir(string from, string to)
    {
        foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var dst = Path.Combine(to, Path.GetRelativePath(from, f));
            Directory.CreateDirectory(Path.GetDirectoryName(dst));
            File.Copy(f, dst);
        }
    }

    // What the host does: a fresh engine, the GameApp object, then frames.
    public GameRun Start()
    {
        GameGlobal.IsAppStarted = false;
        // The addon watcher is made once per process; each run here is a new start of the program.
        Type.GetType("LuaToLoadAddon, Game").GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        EngineLoop.Setup(Content, Persistent);
        new GameObject("GameApp").AddComponent<GameApp>();
        return this;
    }

    public bool RunUntil(Func<bool> condition, int maxFrames = 2000)
    {
        return EngineLoop.RunUntil(condition, maxFrames);
    }

    // Calls fn of the addon's module table with args, as the game's own C# callers of Lua do.
    public void CallAddon(string addon, string fn, params object[] args)
    {
        var L = LuaToAddonMgr.m_L;
        LuaScriptMgr.PushTraceBack(L);
        LuaInterface.LuaDLL.lua_rawgeti(L, LuaInterface.LuaIndexes.LUA_REGISTRYINDEX, LuaToAddonMgr.mAddons[addon].m_Ref_Module);
        LuaInterface.LuaDLL.lua_getfield(L, -1, fn);
        LuaInterface.LuaDLL.lua_remove(L, -2);
        foreach (var a in args) LuaRgsHelper.PutVarObject(a);
        LuaToAddonMgr.CallFunction(args.Length, 0);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        EngineLoop.Setup(Content, Persistent);
        try { Directory.Delete(Path.GetDirectoryName(Content), true); } catch (IOException) { }
    }
}
