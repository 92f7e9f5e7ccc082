/*
 * Tests the m6aux functions that update scripts call. Each test builds a Lua update script, runs a
 * GameRun until the game starts or a line is logged, and checks the "LUA: " lines, files or the
 * GameUpdater UI. onDownloadFinished drives the flow: returning a function runs it as the next
 * step, and returning 0 hands over to the game. Local HTTP, UDP and tar helpers provide servers
 * and packages for the download, ping and patch functions.
 */
using System;
using System.Formats.Tar;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The m6aux table of the updater, called by update scripts run from the start.
public class UpdaterApiTests
{
    /// <summary>
    /// Appended to scripts that download nothing so the updater moves on to the game at once.
    /// </summary>
    const string StartGame = "\nfunction onDownloadFinished() return 0 end";

    // Frames with a little wall time each, for work on other threads (HTTP callbacks).
    static bool Wait(GameRun run, Func<bool> condition)
    {
        // Sleeping 1 per frame gives callbacks on other threads time to run; 5000 bounds the wait.
        return run.RunUntil(() => { Thread.Sleep(1); return condition(); }, 5000);
    }

    static string[] Lua(GameRun run, string tag)
    {
        // Locked because other threads add to the log; an empty tag returns every Lua print.
        lock (run.Log) return run.Log.Where(l => l.StartsWith("LUA: " + tag)).ToArray();
    }

    static GameUpdater Updater() { return GameObject.Find("GameUpdater").GetComponent<GameUpdater>(); }

    static HttpListener Serve(Action<HttpListenerContext> handle, out string url)
    {
        // Binding port 0 and reading it back finds a free port, which is released again for
        // HttpListener to use.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://" + probe.LocalEndpoint + "/";
        probe.Stop();
        var http = new HttpListener();
        http.Prefixes.Add(url);
        http.Start();
        // Requests are handled one after another on the thread pool for as long as the listener
        // serves.
        Task.Run(async () => { while (true) handle(await http.GetContextAsync()); });
        return http;
    }

    [Fact]
    public void DownloadsResumeReportProgressAndErrors()
    {
        var body = Encoding.ASCII.GetBytes("hello world");
        var gate = new ManualResetEventSlim();
        using (Serve(c =>
        {
            var res = c.Response;
            // A header of "bytes=N-" gives N after the six-character prefix is dropped and the
            // dash trimmed. The file already holds "hello " (6 bytes), so the first request asks
            // from 6.
            int from = int.Parse(c.Request.Headers["Range"].Substring(6).TrimEnd('-'));
            // Any path but /f gets 404, and a start at or past the 11-byte body gets 416.
            res.StatusCode = c.Request.Url.AbsolutePath != "/f" ? 404 : from >= body.Length ? 416 : 206;
            if (res.StatusCode == 206)
            {
                res.ContentLength64 = body.Length - from;
                res.OutputStream.Write(body, from, 3);
                res.OutputStream.Flush();
                // The gate holds back the rest of the body until the test has seen the partial
                // progress.
                gate.Wait(5000);
                res.OutputStream.Write(body, from + 3, body.Length - from - 3);
            }
            res.Close();
        }, out var url))
        {
            var f = Path.Combine(Directory.CreateTempSubdirectory("dl").FullName, "f");
            File.WriteAllText(f, "hello ");
            // The first call resumes from the 6 bytes already on disk. Each finish runs the next
            // step and 0 follows the last, so five finishes are logged: three without error, one
            // naming the 404 and one for the invalid URL.
            var script = @"
local url, f = '" + url + "', '" + f + @"'
local steps = {
    function() m6aux.StartDownloadFile(url .. 'f', f, 11) end,
    function() m6aux.StartDownloadFile(url .. 'f', f, 20) end,
    function() m6aux.StartDownloadFile(url .. 'missing', f .. '2') end,
    function() m6aux.StartDownloadFile('no url', f .. '3') end,
}
local n = 0
function onProgress(bytes) print('progress', bytes) end
function onDownloadFinished(hasError, errstr)
    print('done', hasError, errstr)
    n = n + 1
    return steps[n] or 0
end
m6aux.StartDownloadFile(url .. 'f', f, 11)";
            using (var run = new GameRun(script).Start())
            {
                // 9 is the 6 bytes on disk plus the 3 sent before the gate.
                Assert.True(Wait(run, () => run.Logged("LUA: progress\t9")));
                gate.Set();
                Assert.True(Wait(run, () => GameGlobal.IsAppStarted));
                Assert.Equal("hello world", File.ReadAllText(f));
                var done = Lua(run, "done");
                // The first two finishes pass an empty errstr and the third passes nil, which is
                // why the expected lines differ.
                Assert.Equal(new[] { "LUA: done\tfalse\t", "LUA: done\tfalse\t", "LUA: done\tfalse\tnil" }, done.Take(3));
                Assert.Contains("(404) Not Found", done[3]);
                Assert.StartsWith("LUA: done\ttrue\tInvalid URI", done[4]);
                Assert.True(run.Logged("download got exception: (System.UriFormatException)"));
            }
        }
    }

    [Fact]
    public void FileFunctionsWorkOnFiles()
    {
        var d = Directory.CreateTempSubdirectory("files").FullName + "/";
        File.WriteAllText(d + "a.txt", "abc");
        File.WriteAllText(d + "b.txt", "old");
        // CopyFile overwrites b.txt with a's text, and MoveFile then renames it to c.txt. Missing
        // files give nil for GetFileMD5 and false for CopyFile and MoveFile. ReadFile of the
        // moved-away b.txt adds nothing to the move line.
        var script = "local d = '" + d + @"'
local list = m6aux.GetFileList(d)
table.sort(list)
print('list', #list, list[1], list[2])
print('md5', m6aux.GetFileMD5(d .. 'a.txt'), m6aux.GetFileMD5(d .. 'none'))
print('copy', m6aux.CopyFile(d .. 'a.txt', d .. 'b.txt'), m6aux.ReadFile(d .. 'b.txt'), m6aux.CopyFile(d .. 'none', d .. 'x'))
print('move', m6aux.MoveFile(d .. 'b.txt', d .. 'c.txt'), m6aux.MoveFile(d .. 'none', d .. 'x'), m6aux.ReadFile(d .. 'b.txt'))
m6aux.DeleteFile(d .. 'a.txt')" + StartGame;
        using (var run = new GameRun(script).Start())
        {
            Assert.True(run.RunUntil(() => GameGlobal.IsAppStarted));
            Assert.Equal(new[]
            {
                "LUA: list\t2\t" + d + "a.txt\t" + d + "b.txt",
                "LUA: md5\t900150983cd24fb0d6963f7d28e17f72\tnil",
                "LUA: move\ttrue\tfalse",
            }, Lua(run, "list").Concat(Lua(run, "md5")).Concat(Lua(run, "move")));
            Assert.Equal("LUA: copy\ttrue\tabc\tfalse", Lua(run, "copy").Single());
            Assert.True(run.Logged("copyFile failed") && run.Logged("moveFile failed"));
            // After a.txt is deleted, only the moved file remains.
            Assert.Equal(new[] { d + "c.txt" }, Directory.GetFiles(d));
            Assert.Equal("abc", File.ReadAllText(d + "c.txt"));
        }
    }

    static void Tar(string path, params (string name, string text)[] entries)
    {
        // Writes Ustar archives, the format these tests use for .xpq3 packages.
        using (var w = new TarWriter(File.Create(path), TarEntryFormat.Ustar, false))
            foreach (var e in entries)
                w.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, e.name) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(e.text)) });
    }

    [Fact]
    public void ApplyPatchReplacesAndAddsEntries()
    {
        var d = Directory.CreateTempSubdirectory("patch").FullName + "/";
        Tar(d + "pkg.xpq3", ("a.txt", "old"), ("b.txt", "keep"));
        Tar(d + "patch.xpq3", ("a.txt", "new"), ("c.txt", "add"));
        File.WriteAllText(d + "bad.xpq3", "not a tar");
        // A patch entry replaces the package entry of the same name and new entries are added at
        // the end. A patch that is not a tar, a missing patch and a missing package each give
        // false.
        var script = "local d = '" + d + @"'
print('patch', m6aux.ApplyPatch(d .. 'patch.xpq3', d .. 'pkg.xpq3'), m6aux.ApplyPatch(d .. 'bad.xpq3', d .. 'pkg.xpq3'),
    m6aux.ApplyPatch(d .. 'none.xpq3', d .. 'pkg.xpq3'), m6aux.ApplyPatch(d .. 'patch.xpq3', d .. 'none.xpq3'))" + StartGame;
        using (var run = new GameRun(script).Start())
        {
            Assert.True(run.RunUntil(() => GameGlobal.IsAppStarted));
            Assert.Equal("LUA: patch\ttrue\tfalse\tfalse\tfalse", Lua(run, "patch").Single());
            Assert.True(run.Logged("applyPatch failed"));
            var entries = new StringBuilder();
            using (var r = new TarReader(File.OpenRead(d + "pkg.xpq3")))
                for (TarEntry e; (e = r.GetNextEntry()) != null;)
                    entries.Append(e.Name + "=" + new StreamReader(e.DataStream).ReadToEnd() + ";");
            Assert.Equal("a.txt=new;b.txt=keep;c.txt=add;", entries.ToString());
        }
    }

    [Fact]
    public void DialogClicksReachTheScriptAndTasksHoldTheUpdate()
    {
        // onDialogUpdate runs while the dialog is up; the open flag prints only once. "Now" closes
        // the dialog and the update goes on without error. Step one shows a dialog with only Later
        // and creates a task whose error, set by the Later click, finishes with hasError true and
        // "later". Step two finishes its task at once.
        const string script = @"
local n = 0
function onDialogUpdate() if not open then open = true print('dialog open') end end
function onDialogButtonClick(func)
    print('click', func)
    if func == 'now' then m6aux.CloseDialog() else m6aux.SetAsyncTaskError(func) end
end
function onDownloadFinished(hasError, errstr)
    print('finished', hasError, errstr)
    n = n + 1
    if n == 1 then return function() m6aux.ShowDialog('Again?', { text = 'Later', func = 'later' }) m6aux.CreateCommonAsyncTask() end end
    if n == 2 then return function() m6aux.CreateCommonAsyncTask() m6aux.SetAsyncTaskFinished() end end
    return 0
end
m6aux.ShowDialog('Update now?', { text = 'Later', func = 'later' }, { text = 'Now', func = 'now' })";
        using (var run = new GameRun(script).Start())
        {
            Assert.True(run.RunUntil(() => run.Logged("LUA: dialog open")));
            var u = Updater();
            Assert.True(u.m_Dialog.activeSelf);
            Assert.Equal("Update now?", u.m_DialogText.text);
            var buttons = u.m_DialogButtons.GetComponentsInChildren<Button>();
            Assert.Equal(new[] { "Later", "Now" }, buttons.Select(b => b.transform.Find("Text").GetComponent<Text>().text));
            // Laid out side by side: Later at (550, 300), Now at (730, 300). A press on Later released on Now clicks neither.
            UiRun.Play(run, "1 down 0 550 300\n 2 up 0 730 300\n 3 down mouse 730 300\n 4 up mouse 730 300", 5);
            // Only the mouse press and release both on Now count, so the first finish comes from
            // the "now" click.
            Assert.True(run.RunUntil(() => run.Logged("LUA: finished")));
            // Gives step one time to show its dialog before the next input is played.
            run.RunUntil(() => false, 100);
            UiRun.Play(run, "1 down 0 550 300\n 2 up 0 550 300", 3);
            Assert.True(run.RunUntil(() => GameGlobal.IsAppStarted));
            Assert.Equal(new[] { "LUA: dialog open", "LUA: click\tnow", "LUA: finished\tfalse\tnil", "LUA: click\tlater",
                "LUA: finished\ttrue\tlater", "LUA: finished\tfalse\tnil" }, Lua(run, ""));
        }
    }

    [Fact]
    public void VersionsConfigTextsAndLabels()
    {
        // SetVersion takes effect on the next start: SetVerInfo in the same run still reads 1.0.0,
        // and the restart reports 1.0.7. FireProgress with -1 changes only the title, so the bar
        // keeps 0.5 from the call before.
        const string script = @"
print('start', m6aux.appVer, m6aux.currentVer, m6aux.updateDir, m6aux.versDir, m6aux.platform, m6aux.appSign)
print('text', m6aux.GetLocaleText('update_check'), m6aux.GetLocaleText('only_zh'))
print('config', m6aux.GetConfig('version'), m6aux.GetConfig('none'),
    m6aux.GetVersionCompare('1.2.0', '1.9'), m6aux.GetVersionCompare('1.2', '1.10'), m6aux.GetVersionCompare('1.2', '1.2'))
m6aux.SetVersion('1.0.7')
m6aux.SetVerInfo('v' .. m6aux.currentVer)
m6aux.FireProgress('Downloading', 0.5)
m6aux.FireProgress('Checking', -1)
print('ready')" + StartGame;
        using (var run = new GameRun(script, ("Resources/update/l10n/zh_cn/text/update.txt", "update_check=正在检查更新\nonly_zh=只有中文")).Start())
        {
            try
            {
                Assert.True(run.RunUntil(() => run.Logged("LUA: ready")));
                var p = Application.persistentDataPath;
                Assert.Equal(new[] { "LUA: start\t1.0.0\t1.0.0\t" + p + "/update/\t" + p + "/vers/\tlinuxplayer\tNoname",
                    "LUA: text\t正在检查更新\t只有中文", "LUA: config\t/vers/version.txt\t\t2\t-1\t0" }, Lua(run, "").Take(3));
                var u = Updater();
                Assert.Equal("v1.0.0", u.m_VersionLabel.text);
                Assert.Equal("Checking", u.m_PromptTitle.text);
                Assert.Equal(0.5f, u.m_ProgressBar.value);
                Assert.Equal(0.5f.ToString("P0"), u.m_ProgressText.text);
                Assert.True(run.RunUntil(() => GameGlobal.IsAppStarted));

                // On restart with English, update_check comes from the English texts while only_zh
                // falls back to the Chinese file.
                Application.systemLanguage = SystemLanguage.English;
                run.Log.Clear();
                run.Start();
                Assert.True(run.RunUntil(() => run.Logged("LUA: ready")));
                Assert.StartsWith("LUA: start\t1.0.0\t1.0.7\t", Lua(run, "start").Single());
                Assert.Equal("LUA: text\tChecking for updates\t只有中文", Lua(run, "text").Single());
            }
            finally
            {
                // Puts the language back so later tests see Chinese again.
                Application.systemLanguage = SystemLanguage.ChineseSimplified;
            }
        }
    }

    static UdpClient Echo(int delayMs)
    {
        // Each datagram goes back to its sender after delayMs, so two instances give a slow and a
        // fast ping target.
        var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        Task.Run(async () =>
        {
            while (true)
            {
                var r = await udp.ReceiveAsync();
                await Task.Delay(delayMs);
                await udp.SendAsync(r.Buffer, r.Buffer.Length, r.RemoteEndPoint);
            }
        });
        return udp;
    }

    [Fact]
    public void PingPicksTheFastestServerAndRewritesTheRoute()
    {
        // PingByUDPAddr returns whether any Ping server answered. The winner's host goes into
        // GameGlobal.OptIP and into the relative version path, while the absolute cdn URL stays as
        // it is.
        const string script = @"
print('ping', m6aux.PingByUDPAddr(), m6aux.GetConfig('version'), m6aux.GetConfig('cdn'), m6aux.GetNetworkType())
m6aux.OpenUrl('https://example.test/help')" + StartGame;
        using (var slow = Echo(100))
        using (var fast = Echo(0))
        using (var run = new GameRun(script))
        {
            var lo = IPAddress.Loopback + ":";
            int port(UdpClient u) => ((IPEndPoint)u.Client.LocalEndPoint).Port;
            int dead;
            // Nothing listens on the port of the closed socket, so a ping there never gets an
            // answer.
            using (var closed = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) dead = port(closed);
            Func<string, string> config = ping => "{\"Dev\": {\"version\": \"/vers/version.txt\", \"cdn\": \"https://cdn.test/res/\"}, \"Ping\": {" + ping + "}}";
            run.Write("Resources/update/clicfg.txt", config("\"d\": \"" + lo + dead + "\""));
            // Cleared so the later null check reflects this start only.
            GameGlobal.OptIP = null;
            run.Start();
            Assert.True(run.RunUntil(() => GameGlobal.IsAppStarted));
            // With only the dead server, the ping fails and both config values and OptIP stay
            // unchanged.
            Assert.Equal("LUA: ping\tfalse\t/vers/version.txt\thttps://cdn.test/res/\tReachableViaLocalAreaNetwork", Lua(run, "ping").Single());
            Assert.Null(GameGlobal.OptIP);
            Assert.True(run.Logged("Application.OpenURL: https://example.test/help"));

            // slow, fast, slow again: the fastest wins wherever it stands
            run.Write("Resources/update/clicfg.txt", config("\"a\": \"" + lo + port(slow) + "\", \"b\": \"localhost:" + port(fast)
                + "\", \"c\": \"" + lo + port(slow) + "\", \"d\": \"" + lo + dead + "\""));
            run.Log.Clear();
            run.Start();
            Assert.True(run.RunUntil(() => GameGlobal.IsAppStarted));
            Assert.Equal("LUA: ping\ttrue\thttp://localhost/vers/version.txt\thttps://cdn.test/res/\tReachableViaLocalAreaNetwork", Lua(run, "ping").Single());
            Assert.Equal("localhost", GameGlobal.OptIP);
            // The unanswered server is still logged, as its address followed by ",0".
            Assert.True(run.Logged(lo + dead + ",0"));
        }
    }

    [Fact]
    public void AnErrorInOnDownloadFinishedIsLoggedWithItsTraceback()
    {
        // The first call passes no hasError, so the error is raised. It is logged with its
        // traceback, the updater reports a wrong exit type, and the game never starts. The JSON
        // print shows that raw output keeps the "LUA: " prefix.
        const string script = @"
print('{""state"": ""check""}')
function onDownloadFinished(hasError)
    if hasError == nil then error('boom') end
    return 0
end";
        using (var run = new GameRun(script).Start())
        {
            Assert.True(run.RunUntil(() => run.Logged("got wrong exit type"), 300));
            Assert.True(run.Logged("boom\nstack traceback:"));
            Assert.True(run.Logged("LUA: {\"state\": \"check\"}"));
            Assert.False(GameGlobal.IsAppStarted);
        }
    }
}
