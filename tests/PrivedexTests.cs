/*
 * Each test writes a Lua addon and any extra resources into a new GameRun, starts it, and waits
 * until the script prints "done". C# then checks the log, files on disk or globals the script
 * changed. Tests that need more modules pass their own module.json after the default one. Scripts
 * fail through assert, so a failing check shows in the log that Done prints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

// The Privedex library from Lua: each test runs an addon "t" of its own through the start; the addon
// checks with assert and prints "done" when all held.
public class PrivedexTests
{
    /// <summary>
    /// The update script's onDownloadFinished returns 0, which hands over to the game without an
    /// update step, so the addon runs straight after start.
    /// </summary>
    internal static GameRun Run(string lua, params (string, string)[] files)
    {
        var all = new List<(string, string)> { ("Resources/lua/src/module.json", "{\"t\": {\"files\": [\"lua/t\"]}}"), ("Resources/lua/t.lua", lua) };
        all.AddRange(files);
        return new GameRun("function onDownloadFinished() return 0 end", all.ToArray()).Start();
    }

    internal static void Done(GameRun run, Func<bool> also = null)
    {
        // On timeout the whole log is joined into the assertion message, so a failed Lua assert
        // shows up there.
        Assert.True(run.RunUntil(() => run.Logged("done") && (also == null || also())), string.Join("\n", run.Log));
    }

    [Fact]
    public void ModulesAndProtectedCalls()
    {
        // LoadModule and AddonLoadRetry succeed only for modules listed in module.json. The retry
        // reports its name to the callback, and reloads reaches 2 because later.lua runs once per
        // call. Check fails only for 0, nil and false. PCallLuaFile runs the chunk in the env
        // given, so fromChunk lands in env and not in the globals.
        using (var run = Run("""
            local P = Privedex
            assert(P.LoadModule("later") and not P.LoadModule("nope"))
            local loaded = {}
            P.AddonLoadCallback(function(name) loaded[#loaded + 1] = name end)
            assert(P.AddonLoadRetry("later") and not P.AddonLoadRetry("nope"))
            assert(loaded[1] == "later" and reloads == 2)
            P.AddonLoadCallback(nil)
            local ok, a, b = P.PCall(function(x, y) return x + y, x * y end, 3, 4)
            assert(ok and a == 7 and b == 12)
            local bad, err = P.PCall(function() error("boom") end)
            assert(not bad and err:find("boom"))
            assert(not P.Check(0) and P.Check(2) and not P.Check(nil) and not P.Check(false) and P.Check(true) and P.Check("") and P.Check({}))
            local env = setmetatable({}, {__index = _G})
            local r1, r2 = P.PCallLuaFile("lua/chunk", nil, env)
            assert(r1 == "one" and r2 == 2 and env.fromChunk == 9 and fromChunk == nil)
            assert(P.PCallLuaFile("lua/missing") == nil)
            print("done")
            """,
            ("Resources/lua/src/module.json", "{\"later\": {\"files\": [\"lua/later\"]}, \"t\": {\"files\": [\"lua/t\"]}}"),
            ("Resources/lua/later.lua", "_G.reloads = (_G.reloads or 0) + 1"),
            ("Resources/lua/chunk.lua", "fromChunk = 9 return 'one', 2")))
        {
            Done(run);
        }
    }

    [Fact]
    public void ClocksTimersAndTheLuaGC()
    {
        // LuaGcSet reports back values that differ from the ones passed for trigger and step, and
        // gives nil for a nil option. The second "slow" timer takes the place of the first, so the
        // erroring callback never runs. After 10 fast ticks at 20 the 200 timer has fired at most
        // twice.
        using (var run = Run("""
            local P = Privedex
            local t0, u0, p0 = P.GetTickCount(), P.GetUpdateTickCount(), P.GetPerfTick()
            assert(t0 > 0 and u0 > 0 and p0 > 0 and math.abs(t0 - u0) < 1000)
            assert(P.LuaGcSet("trigger", 5) == 100 and P.LuaGcSet("step", 9000) == 4096 and P.LuaGcSet("log", 1) == 1)
            assert(P.LuaGcSet(nil) == nil)
            local obj = P.AppLoad_GetInstance()
            local q = P._Internal_GetTimerQueue(obj)
            assert(type(q) == "table" and rawequal(q, P._Internal_GetTimerQueue(obj)))
            local fast, slow = 0, 0
            P._Internal_CreateTimer(function() error("replaced") end, "slow", 10)
            P._Internal_CreateTimer(function() slow = slow + 1 end, "slow", 200)
            P._Internal_CreateTimer(function()
                fast = fast + 1
                if fast == 10 then
                    assert(slow <= 2 and P.GetPerfTick() > p0 and P.GetUpdateTickCount() >= u0 + 200)
                    print("done")
                end
            end, "fast", 20)
            """))
        {
            // Sleeping 5 per frame gives the timers wall time to come due; the wait also needs the
            // GC log line carrying the step size of 4096.
            Assert.True(run.RunUntil(() => { System.Threading.Thread.Sleep(5); return run.Logged("done") && run.Logged("[LuaGC] step 4096 KB"); }), string.Join("\n", run.Log));
            // Shows that the first "slow" timer was replaced before it fired.
            Assert.False(run.Logged("replaced"));
        }
    }

    [Fact]
    public void FilesUnderThePersistentFolder()
    {
        // Text round-trips in both the encrypted and the plain form; an absolute path works when
        // the second argument is true, and missing files give false. DeleteFileByType matches the
        // extension without regard to case, so 2.LOG goes and 3.txt stays. A second DeleteFile
        // returns false. The loop checks over 3000 runs that the encoded form is one byte longer
        // than the input and never starts with byte 0.
        using (var run = Run("""
            local P = Privedex
            local text = "héllo 你好, ünïcode"
            assert(P.SaveEncryptDataText("save/s.dat", text) and P.LoadEncryptDataText("save/s.dat") == text)
            assert(P.SaveDataText("save/plain.txt", text) and P.LoadDataText("save/plain.txt") == text)
            assert(P.LoadDataText(P.CONST.dataPath .. "save/plain.txt", true) == text)
            assert(P.LoadDataText("save/none.txt") == false and P.LoadEncryptDataText("save/none.dat") == false)
            assert(P.IsFileExists("save/s.dat") and P.IsDir("save") and not P.IsDir("save/s.dat"))
            assert(P.VerifyFileDir(P.CONST.dataPath .. "a/b/c.txt") and P.IsDir("a/b"))
            assert(P.VerifyDir(P.CONST.dataPath .. "logs") and P.SaveDataText("logs/1.log", "x") and P.SaveDataText("logs/2.LOG", "y") and P.SaveDataText("logs/3.txt", "z"))
            assert(P.DeleteFileByType("logs", ".log"))
            assert(not P.IsFileExists("logs/1.log") and not P.IsFileExists("logs/2.LOG") and P.IsFileExists("logs/3.txt"))
            assert(P.DeleteFile("save/s.dat") and not P.IsFileExists("save/s.dat") and P.DeleteFile("save/s.dat") == false)
            for i = 1, 3000 do
                local e = P.Game_EncryptString("ab")
                assert(#e == 3 and e:byte(1) ~= 0, "key 0")
                assert(P.SaveEncryptDataText("save/k.dat", "ab") and P.LoadEncryptDataText("save/k.dat") == "ab")
            end
            print("done")
            """))
        {
            Done(run);
            // Relative paths from the script resolve under run.Persistent.
            Assert.True(File.Exists(Path.Combine(run.Persistent, "save", "plain.txt")));
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void IdentityAndNames(bool packaged)
    {
        mb_autoname_sp.m_na = null;
        // The GetPwdMD5 digest matches the one GetFileMD5 gives in UpdaterApiTests for a file
        // holding "abc". Each of 20 draws must fall in the fixed boys or girls set.
        using (var run = Run("""
            local P = Privedex
            assert(P.GetPwdMD5("abc") == "900150983cd24fb0d6963f7d28e17f72")
            assert(#P.GetDeviceID() > 0 and P.GetDeviceID() == P.GetDeviceID())
            local boys, girls = {Tom = 1, Jack = 1, Sam = 1}, {Anna = 1, Lily = 1, Mia = 1}
            for i = 1, 20 do
                assert(boys[P.GetRandomName(true)] and girls[P.GetRandomName(false)])
            end
            print("done")
            """))
        {
            if (packaged)
            {
                // The name table from the package res.xpq3 instead of Resources.
                var table = Path.Combine(run.Content, "Resources", "en", "player_name.txt");
                // The table is packed under the same entry path and the Resources copy is deleted,
                // so this case can only read names from the package.
                run.Write("StreamingAssets/res.xpq3", AssetTests.Tar(("en/player_name.txt", File.ReadAllBytes(table))));
                File.Delete(table);
            }
            Done(run);
        }
    }

    [Fact]
    public void LanguageFiles()
    {
        // Addon t prints its language file but never "done"; the switch addon sets en_us once and
        // prints "done". The expected log shows t running again after the switch, and the switched
        // global keeps switch from setting the language a second time.
        using (var run = Run("""
            local P = Privedex
            assert(P.GetLang() == "zh_cn" and P.IsCN())
            local uri = P.MakeLangAssetUri("text/game")
            print(uri .. ": " .. P.LoadLangFile(uri).hello)
            assert(P.LoadLangFile("l10n/none/text/game") == nil)
            """,
            ("Resources/lua/src/module.json", "{\"t\": {\"files\": [\"lua/t\"]}, \"switch\": {\"files\": [\"lua/switch\"]}}"),
            ("Resources/lua/switch.lua", "if not switched then switched = true Privedex.CONST.SetL10nName('en_us') print('done') end"),
            ("Resources/l10n/zh_cn/text/game.lua", "return { hello = '你好' }"),
            ("Resources/l10n/en_us/text/game.lua", "return { hello = 'hello' }")))
        {
            Done(run);
            // Order matters: the zh_cn line must come before the en_us one.
            Assert.Equal(new[] { "l10n/zh_cn/text/game: 你好", "l10n/en_us/text/game: hello" }, run.Log.FindAll(l => l.StartsWith("l10n/")));
        }
    }

    [Fact]
    public void Logging()
    {
        // The messages use {0}-style placeholders: true prints as True, nil as (nil), and {0:F2}
        // formats 2.5 as 2.50. A message with no arguments keeps its braces as written.
        using (var run = Run("""
            local P = Privedex
            P.Log("log {0} and {1}", 1, "two")
            P.LogNote("note {0}", true)
            P.LogWarning("warn {0}", nil)
            P.LogError("error {0:F2}", 2.5)
            P.Log("raw {braces}")
            P.LogPerf("timed", function() print("inside perf") end)
            print("done")
            """))
        {
            Done(run);
            // Only the prefix of the perf line is checked, since whatever follows it is not fixed.
            foreach (var s in new[] { "[LUA]log 1 and two", "[LUA]note True", "[LUA]warn (nil)", "[LUA]error 2.50", "[LUA]raw {braces}", "inside perf", "Perf [timed] : " })
                Assert.True(run.Logged(s), s);
        }
    }

    [Fact]
    public void HeaderConstantsIntoATable()
    {
        // LoadXCode reads #define and enum lines into the table, dropping comments, evaluating
        // expressions and number suffixes. Worked values: B = A + 2 = 5; enum members count from 0
        // and go on after an explicit value, so C = 0, D = 10, E = 11; F2 = 4 | 2 = 6; F3 = 64 >>
        // 2 = 16; 0x10u = 16. A missing file or a nil table gives false.
        using (var run = Run("""
            local P = Privedex
            local t = {}
            assert(P.LoadXCode(t, "xc/codes"))
            assert(t.A == 3 and t.B == 5 and t.C == 0 and t.D == 10 and t.E == 11 and t.enumCount == 7 and t.LAST == 5)
            assert(t.F1 == 4 and t.F2 == 6 and t.F3 == 16 and t.SIZE == 16 and t.MASK == 16)
            assert(P.LoadXCode(t, "xc/none") == false and P.LoadXCode(nil, "xc/codes") == false)
            print("done")
            """,
            ("Resources/xc/codes.txt", "// codes\n#define A 3\n#define B A + 2 /* sum */\nenum Tag { C, D = 10, E };\n#define enumCount 7\n#define LAST B\n"
                + "enum { F1 = 1 << 2, F2 = F1 | 1 << 1, F3 = 64 >> 2 };\n#define SIZE 16UL\n#define MASK 0x10u")))
        {
            Done(run);
        }
    }

    [Fact]
    public void NumberedEventsReachTheirLuaHandler()
    {
        using (var run = Run("""
            Privedex._Internal_InsertEvent(7, function(a, b) print("event 7: " .. a .. " " .. b) end)
            print("done")
            """))
        {
            Done(run);
            // Fire returns true when a handler is registered for the number and passes its
            // arguments on; number 8 has no handler.
            Assert.True(LuaRgsEvent.Fire(7, "x", 5));
            Assert.False(LuaRgsEvent.Fire(8));
            Assert.True(run.Logged("event 7: x 5"));
        }
    }

    [Fact]
    public void SeededRandomRepeats()
    {
        // Reseeding with the same value repeats all four draws; a non-number argument to
        // rand_float raises an error.
        using (var run = Run("""
            local P = Privedex
            local function draw() return { P.rand_int(1, 100), P.rand_float(0, 1), P.rand_float0(5), P.rand_float_range(2) } end
            P.srand(42)
            local a = draw()
            P.srand(42)
            local b = draw()
            for i = 1, 4 do assert(a[i] == b[i]) end
            assert(a[2] >= 0 and a[2] <= 1)
            assert(not pcall(P.rand_float, "x", 1))
            print("done")
            """))
        {
            Done(run);
        }
    }

    [Fact]
    public void GMToolTalksToItsServer()
    {
        // Port 0 lets the system pick a free port; it is read back and put into the script through
        // {{port}} interpolation.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        int port = ((IPEndPoint)server.LocalEndpoint).Port;
        try
        {
            // StrIsIP accepts IPv4 and IPv6 literals but not host names, and GMReconnect with a
            // non-IP stays unconnected. Once connected, print lines reach the server as "Log\t"
            // plus the text. The handler for event 3 disconnects and only then prints "done".
            using (var run = Run($$"""
                local P = Privedex
                assert(P.StrIsIP("127.0.0.1") and P.StrIsIP("::1") and not P.StrIsIP("host"))
                P.SetGMConfig("port", "{{port}}")
                assert(P.GetGMConfig("port") == "{{port}}" and not P.GetGMConnected())
                P.GMReconnect(false, "not an ip")
                assert(not P.GetGMConnected())
                P.GMReconnect(false, "127.0.0.1")
                assert(P.GetGMConnected() and P.GetGMConfig("ip") == "127.0.0.1")
                P._Internal_InsertEvent(3, function(text)
                    print("gm says " .. text)
                    P.GMReconnect(true)
                    assert(not P.GetGMConnected())
                    print("done")
                end)
                print("hello gm")
                """))
            {
                Assert.True(run.RunUntil(() => server.Pending()));
                using (var client = server.AcceptTcpClient())
                {
                    client.ReceiveTimeout = 5000;
                    var reader = new StreamReader(client.GetStream());
                    string line;
                    // Earlier log lines may arrive first, so lines are skipped until the script's
                    // greeting.
                    while ((line = reader.ReadLine()) != null && !line.EndsWith("hello gm")) { }
                    Assert.Equal("Log\thello gm", line);
                    // While the server is silent the frames go on.
                    var late = System.Threading.Tasks.Task.Delay(1000).ContinueWith(_ => client.GetStream().Write(Encoding.UTF8.GetBytes("3 reload all\n")));
                    var clock = System.Diagnostics.Stopwatch.StartNew();
                    run.RunUntil(() => false, 30);
                    Assert.True(clock.ElapsedMilliseconds < 500, "frames waited " + clock.ElapsedMilliseconds + " ms for the GM server");
                    late.Wait();
                    Done(run);
                    // ReadToEnd returns once the game closes the connection; "done" is printed
                    // after the disconnect and so never reaches the server.
                    string rest = reader.ReadToEnd();
                    Assert.Contains("Log\tgm says reload all", rest);
                    Assert.DoesNotContain("done", rest);
                }
            }
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void ConstantsAndSettings()
    {
        // Reading an unknown CONST name gives nil, and writing one is logged as a bad property
        // name without storing it in the table. The setters reach the C# globals checked below.
        using (var run = Run("""
            local C = Privedex.CONST
            assert(C.platform == "linuxplayer" and C.appSign == "Noname" and C.ScreenWidth == 1280 and C.ScreenHeight == 720)
            assert(C.dataPath:sub(-1) == "/" and C.ProcessorCount > 0 and #C.DeviceId > 0 and type(C.GLMultiThreaded) == "boolean")
            C.SetNoADS(1) C.SetTestADS(2) C.SetFPS(30) C.SetOptIP("127.0.0.1") C.SetSwitchMusic(0)
            assert(C.GetNoADS() == 1 and C.GetTestADS() == 2 and C.GetFPS() == 30 and C.GetOptIP() == "127.0.0.1" and C.GetSwitchMusic() == 0)
            assert(C.nothing == nil)
            C.nothing = 1
            assert(rawget(C, "nothing") == nil)
            print("done")
            """))
        {
            Done(run);
            Assert.True(run.Logged("bad Privedex property name : nothing"));
            Assert.Equal(30, UnityEngine.Application.targetFrameRate);
            Assert.Equal(1, GameGlobal.NoADS);
            // Puts back the globals the script changed so other tests start from their defaults.
            UnityEngine.Application.targetFrameRate = -1;
            GameGlobal.NoADS = GameGlobal.TestADS = 0;
            GameGlobal.SwitchMusic = 1;
            GameGlobal.OptIP = null;
        }
    }
}
