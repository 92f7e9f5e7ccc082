/*
 * These xUnit tests start a GameRun with the given files and check how Lua addons are run. Nested
 * module lists run their addons in list order, and a Lua error in one addon is logged while later
 * addons still run. A downloaded copy of an addon replaces the shipped one and reloads after its
 * file changes. A loading script drives asset requests through a ticker. Each test polls RunUntil
 * until an expected log line appears and then inspects the log or game state.
 */
using System;
using System.IO;
using Xunit;

public class AddonTests
{
    /// <summary>
    /// This Lua text is passed as the first argument to every GameRun built here; its
    /// onDownloadFinished returns 0.
    /// </summary>
    const string Exit0 = "function onDownloadFinished() return 0 end";

    static GameRun Game(params (string, string)[] files)
    {
        return new GameRun(Exit0, files);
    }

    [Fact]
    public void ModuleListRunsAddonsInOrder()
    {
        // module.json lists two modules. core names addon alpha, while more is itself a list
        // leading to deep, which names beta with two files. Beta's b.lua calls the hello defined
        // in a.lua, so it only prints if a ran first; the index check then needs alpha's line
        // ahead of beta's.
        using (var run = Game(
            ("Resources/lua/src/module.json", "[\"lua/src/core\", \"lua/src/more\"]"),
            ("Resources/lua/src/core.json", "{\"alpha\": {\"files\": [\"lua/alpha/main\"], \"visible\": true}}"),
            ("Resources/lua/src/more.json", "[\"lua/src/deep\"]"),
            ("Resources/lua/src/deep.json", "{\"beta\": {\"files\": [\"lua/beta/a\", \"lua/beta/b\"]}}"),
            ("Resources/lua/alpha/main.lua", "print('addon alpha')"),
            ("Resources/lua/beta/a.lua", "function hello() return 'beta' end"),
            ("Resources/lua/beta/b.lua", "print('addon ' .. hello())")).Start())
        {
            Assert.True(run.RunUntil(() => run.Logged("addon beta")));
            Assert.True(run.Log.IndexOf("addon alpha") < run.Log.IndexOf("addon beta"));
        }
    }

    [Fact]
    public void LuaErrorInAnAddonIsLoggedAndTheGameGoesOn()
    {
        // Here module.json is the addon map itself rather than a list of modules; bad raises a Lua
        // error before good runs.
        using (var run = Game(
            ("Resources/lua/src/module.json", "{\"bad\": {\"files\": [\"lua/bad\"]}, \"good\": {\"files\": [\"lua/good\"]}}"),
            ("Resources/lua/bad.lua", "error('broken addon')"),
            ("Resources/lua/good.lua", "print('good addon')")).Start())
        {
            Assert.True(run.RunUntil(() => run.Logged("good addon")));
            Assert.True(run.Logged("broken addon"));
        }
    }

    [Fact]
    public void ChangedDownloadedAddonReloads()
    {
        // The run is not started yet, so the downloaded copy can be in place before the game first
        // loads addons.
        using (var run = Game(
            ("Resources/lua/src/module.json", "{\"hot\": {\"files\": [\"lua/hot\"]}}"),
            ("Resources/lua/hot.lua", "print('shipped hot')")))
        {
            // The downloaded copy lives under the persistent folder as res/lua/hot.bytes; the
            // shipped hot.lua must not run once it exists.
            var local = Path.Combine(run.Persistent, "res", "lua", "hot.bytes");
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllText(local, "print('downloaded hot 1')");
            run.Start();
            Assert.True(run.RunUntil(() => run.Logged("downloaded hot 1")));
            Assert.False(run.Logged("shipped hot"));
            File.WriteAllText(local, "print('downloaded hot 2')");
            // The write time is pushed a second ahead so it differs from the first version's even
            // where file timestamps are coarse.
            File.SetLastWriteTime(local, DateTime.Now.AddSeconds(1));
            var changed = DateTime.Now;
            Assert.True(run.RunUntil(() => { System.Threading.Thread.Sleep(10); return run.Logged("downloaded hot 2"); }, 1000));
            var waited = (DateTime.Now - changed).TotalSeconds;
            // The reload must come no sooner than 1.5 s and no later than 4 s after the rewrite.
            Assert.InRange(waited, 1.5, 4);
        }
    }

    [Fact]
    public void LoadingPostsAssetLoadsAndTicksUntilTheyAreDone()
    {
        // The script posts one existing and one missing request and records the pending count (2).
        // Its ticker counts calls and clears itself once nothing is pending.
        using (var run = Game(
            ("Resources/lua/src/module.json", "{\"load\": {\"files\": [\"lua/load\"]}}"),
            ("Resources/menu/a.txt", "asset"),
            ("Resources/lua/load.lua", @"
local P = Privedex
local app = P.AppLoad_GetInstance()
P.PoolManager_LoadData()
P.AppLoad_PostRequest('menu/a')
P.AppLoad_PostRequest('menu/missing')
local posted, ticks = P.AppLoad_WaitRequest(), 0
P.AppLoad_SetTicker(function()
    ticks = ticks + 1
    if P.AppLoad_WaitRequest() == 0 then
        P.AppLoad_SetTicker(nil)
        P.AppLoad_SetStarted()
        print('loaded ' .. posted .. ' in ' .. ticks .. ' ticks, loader ' .. (app.GO_parent and 'is a GameObject' or '?'))
    end
end)")).Start())
        {
            Assert.True(run.RunUntil(() => run.Logged("[GameAppLoad]StartLoad")));
            Assert.False(GameGlobal.IsAppStarted);
            Assert.True(run.RunUntil(() => run.Logged("loaded 2 in 1 ticks, loader is a GameObject")), string.Join("\n", run.Log));
            Assert.True(GameGlobal.IsAppStarted);
            // The run continues a few more steps so that a ticker which had not stopped would
            // print a second "loaded" line.
            run.RunUntil(() => false, 5);
            Assert.Single(run.Log.FindAll(l => l.StartsWith("loaded")));
            // The ticker stopped itself: no error, and the Lua stack is back where it was.
            Assert.False(run.Logged("Exception"), string.Join("\n", run.Log));
            Assert.Equal(0, LuaInterface.LuaDLL.lua_gettop(LuaToAddonMgr.m_L));
        }
    }
}
