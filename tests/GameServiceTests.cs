/*
 * Runs the whole program with a Lua script and checks the services that script reaches: scene
 * loading, the screen fade, sound and music, HTTP requests and their queue, ads, purchases and
 * saving images to the gallery. Each script checks its own steps with assert and prints lines that
 * the C# side looks for through run.Logged. Work spread over frames goes into a ticker function
 * given to AppLoad_SetTicker, whose counters pick the frame for each step. Serve gives two tests a
 * loopback HTTP server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using static PrivedexTests;

// Scenes, fade, sound, HTTP, ads, purchases and the gallery from Lua, through the start.
public class GameServiceTests
{
    [Fact]
    public void ScenesLoadInPlaceOrAddedAndPreloadAssets()
    {
        // The unknown scene "Nope" never starts loading and leaves the error line checked at the
        // end. Loading "Level" in place starts at progress 0, and the preload adds one pending
        // request. By ticker step 3 the load is over: progress is 1, it read 0.9 on some frame in
        // between, no requests remain and more assets have been loaded. The preloaded blob then
        // reaches its callback as userdata, while after PreloadClear a second LoadAsset never
        // calls back. "Extra" is added rather than loaded in place.
        using (var run = Run("""
            local P = Privedex
            P.LoadScene("Nope", true)
            assert(not P.SceneLoad_IsLoading())
            P.LoadScene("Level", true)
            assert(P.SceneLoad_IsLoading() and P.SceneLoad_GetProgress() == 0)
            P.SceneLoad_Preload("data/blob")
            local loads, step, between = P.GetAssetLoadCount(), 0, false
            assert(P.GetRequestCount() == 1)
            P.AppLoad_SetTicker(function()
                step = step + 1
                between = between or math.abs(P.SceneLoad_GetProgress() - 0.9) < 1e-6
                if step == 3 then
                    assert(not P.SceneLoad_IsLoading() and P.SceneLoad_GetProgress() == 1 and between)
                    assert(P.GetRequestCount() == 0 and P.GetAssetLoadCount() > loads)
                    P.LoadAsset("data/blob", function(asset) print("preloaded " .. type(asset)) end)
                    P.SceneLoad_PreloadClear()
                    P.LoadAsset("data/blob", function() print("cleared but called") end)
                    P.LoadScene("Extra", false)
                elseif step == 6 then
                    print("done")
                end
            end)
            """,
            ("Scenes/Level.prefab", "{\"name\": \"Level\", \"children\": [{\"name\": \"Ground\"}]}"),
            ("Scenes/Extra.prefab", "{\"name\": \"Extra\"}"),
            ("Resources/data/blob.txt", "blob")))
        {
            Assert.True(run.RunUntil(() => GameObject.Find("GameAppLoad") != null));
            // Made once GameAppLoad exists. Its absence afterwards shows that the in-place load
            // removed what was already in the scene, while the checks after it show that
            // GameAppLoad, PrefabManager and AssetPoolManager survive and that Extra sits beside
            // Level.
            new GameObject("OldSceneObject");
            Done(run);
            Assert.Null(GameObject.Find("OldSceneObject"));
            Assert.NotNull(GameObject.Find("Level/Ground"));
            Assert.NotNull(GameObject.Find("Extra"));
            Assert.NotNull(GameObject.Find("GameAppLoad"));
            Assert.NotNull(GameObject.Find("PrefabManager"));
            Assert.NotNull(GameObject.Find("AssetPoolManager"));
            Assert.True(run.Logged("preloaded userdata"));
            Assert.False(run.Logged("cleared but called"));
            Assert.True(run.Logged("Scene 'Nope' couldn't be loaded"));
        }
    }

    [Fact]
    public void ScreenFadesWithTheFrames()
    {
        using (var run = Run("""
            Privedex.CameraFade_StartAlphaFade(1, 0.2, function() print("faded") end)
            print("done")
            """))
        {
            Done(run);
            var fade = GameObject.Find("CameraFade").GetComponent<CameraFade>();
            // Right after the script prints "done" the fade is still close to full alpha; 0.2 is
            // where it ends, as the last check shows.
            Assert.InRange(fade.alpha, 0.95f, 1f);
            int frames = 0;
            // frames counts every check of the condition, including the one that finds "faded", so
            // the fade needs 18 to 20 more frames from here.
            Assert.True(run.RunUntil(() => { frames++; return run.Logged("faded"); }));
            Assert.InRange(frames, 18, 20);
            Assert.Equal(0.2f, fade.alpha, 4);
        }
    }

    [Fact]
    public void SoundAndMusic()
    {
        // Ids are positive and distinct, and 0 is the answer for an unknown sound, music number
        // 99, any sound while sounds are off and music while the music switch is 0. The music id
        // is printed so the C# side can fetch its source. By ticker frame 10 the click has ended;
        // a new click plays until Game_StopSound, and with music disabled Game_PlayMusic also
        // returns 0.
        using (var run = Run("""
            local P = Privedex
            local click = P.Game_PlaySound("sound/click")
            local music = P.Game_PlayMusic(1, true)
            assert(click > 0 and music > 0 and click ~= music and P.Game_IsSoundPlaying(click))
            assert(P.Game_PlaySound("sound/none") == 0 and P.Game_PlayMusic(99) == 0 and P.Game_PlaySound(2) > 0)
            P.Game_SetMuteMusic(music)
            print("music " .. music)
            P.Game_SetSoundEnable(false)
            assert(not P.Game_GetSoundEnable() and P.Game_PlaySound("sound/click") == 0)
            P.Game_SetSoundEnable(true)
            P.CONST.SetSwitchMusic(0)
            assert(P.Game_PlayMusic("sound/music") == 0)
            P.CONST.SetSwitchMusic(1)
            local frames = 0
            P.AppLoad_SetTicker(function()
                frames = frames + 1
                if frames == 10 then
                    assert(not P.Game_IsSoundPlaying(click))
                    local again = P.Game_PlaySound("sound/click")
                    assert(again > 0 and P.Game_IsSoundPlaying(again))
                    P.Game_StopSound(again)
                    assert(not P.Game_IsSoundPlaying(again))
                    P.Game_SetMusicEnable(false)
                    assert(not P.Game_GetMusicEnable() and P.Game_PlayMusic("sound/music") == 0)
                    print("done")
                end
            end)
            """))
        {
            Assert.True(run.RunUntil(() => run.Logged("music ")));
            // Substring(6) drops "music " and leaves the id the script printed.
            uint music = uint.Parse(run.Log.Find(l => l.StartsWith("music ")).Substring(6));
            var source = AudioSourceMgr.GetMusic(music);
            Assert.True(source.mute && source.isPlaying && source.loop);
            Assert.Equal(0.5f, source.clip.length, 3);
            Done(run);
            // After Game_SetMusicEnable(false) the music keeps playing, muted; enabling music from
            // C# clears the mute, even though the script had also muted this id with
            // Game_SetMuteMusic.
            Assert.True(source.isPlaying && source.mute);
            GameGlobal.SetMusicEnable(true);
            Assert.False(source.mute);
            // Stopping ends playback, and the manager no longer knows the id.
            AudioSourceMgr.StopMusic(music);
            Assert.False(source.isPlaying);
            Assert.Null(AudioSourceMgr.GetMusic(music));
        }
    }

    // A local HTTP server: /slow answers after 0.3 s, /echo sends the body back, others 404.
    static HttpListener Serve(out string url)
    {
        // Port 0 lets the system pick a free port; the probe is closed again so that HttpListener,
        // which needs an explicit port in its prefix, can take it.
        int port;
        using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; }
        url = "http://127.0.0.1:" + port + "/";
        var http = new HttpListener();
        http.Prefixes.Add(url);
        http.Start();
        // One thread answers the requests one after another, so a request to /slow also holds back
        // any request sent behind it for 0.3 s.
        new Thread(() =>
        {
            while (http.IsListening)
            {
                HttpListenerContext c;
                // GetContext throws once the listener is stopped when the test disposes of it, and
                // that ends the thread.
                try { c = http.GetContext(); } catch (Exception) { return; }
                string path = c.Request.Url.AbsolutePath, body = new StreamReader(c.Request.InputStream).ReadToEnd();
                if (path == "/slow") Thread.Sleep(300);
                c.Response.StatusCode = path == "/slow" || path == "/echo" ? 200 : 404;
                var b = Encoding.UTF8.GetBytes(path == "/echo" ? "echo " + body : path);
                c.Response.OutputStream.Write(b);
                c.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return http;
    }

    [Fact]
    public void HttpRequestsFromLuaAndStoppingTheOneInFlight()
    {
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        using (var http = Serve(out string url))
        {
            int udpPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            // UDP echo for NetGetPing: each datagram goes back to its sender until disposal makes
            // Receive throw.
            new Thread(() => { try { while (true) { IPEndPoint from = null; var d = udp.Receive(ref from); udp.Send(d, d.Length, from); } } catch (Exception) { } }) { IsBackground = true }.Start();
            // The slow request is stopped on frame 2 while it is in flight, and the queued echo is
            // stopped before it is sent; neither callback may run. The echo gets its posted body
            // back with 200, the missing path reports false and 404, and a string that is not a
            // URL raises an error. The missing path's callback starts the phases: one more slow
            // request is stopped a frame later, and then a last echo ends the test. Lua's print
            // joins its arguments with tabs.
            using (var run = Run($$"""
                local P = Privedex
                local base = "{{url}}"
                assert(P.NetGetPing("127.0.0.1:{{udpPort}}", 2000) > 0)
                local slow = P.NetWWWRequest(base .. "slow", nil, function() print("stopped slow called") end)
                P.NetWWWRequest(base .. "echo", "posted", function(ok, text, code) print("echo", ok, text, code) end)
                local phase, last = 0
                P.NetWWWRequest(base .. "missing", nil, function(ok, text, code) print("missing", ok, code) phase = 1 end)
                local queued = P.NetWWWRequest(base .. "echo", "x", function() print("stopped queued called") end)
                P.NetStopWWWRequest(queued)
                assert(not pcall(P.NetWWWRequest, "no url", nil, print))
                local frames = 0
                P.AppLoad_SetTicker(function()
                    frames = frames + 1
                    if frames == 2 then
                        P.NetStopWWWRequest(slow)
                    elseif phase == 1 then
                        phase = 2
                        last = P.NetWWWRequest(base .. "slow", nil, function() print("stopped last called") end)
                    elseif phase == 2 then
                        phase = 3
                        P.NetStopWWWRequest(last)
                        P.NetWWWRequest(base .. "echo", "after", function(ok, text) print("then", text) print("done") end)
                    end
                end)
                """))
            {
                // Sleeping 5 ms per frame gives the server thread time to answer; if the wait
                // fails, the whole log is the message.
                Assert.True(run.RunUntil(() => { Thread.Sleep(5); return run.Logged("done"); }), string.Join("\n", run.Log));
                Assert.True(run.Logged("echo\ttrue\techo posted\t200"));
                Assert.True(run.Logged("missing\tfalse\t404"));
                Assert.True(run.Logged("then\techo after"));
                Assert.False(run.Logged("stopped"));
            }
        }
    }

    [Fact]
    public void HttpQueueRetriesAndKeepsGoingWhenTheRequestInFlightIsStoppedOrTheQueueDestroyed()
    {
        using (var http = Serve(out string url))
        using (var run = Run("print('done')"))
        {
            Done(run);
            string closed;
            // Takes a free port and releases it, so nothing listens there and the request is
            // refused.
            using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); closed = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/"; }
            var finished = new System.Collections.Generic.List<string>();
            Waste.HTTPWrapMgr.OnHTTPFunc done = (req, data) => finished.Add(data + " " + req.State);
            Waste.HTTPWrapMgr.CreateHTTPRequest(closed, null, "refused", null, done);
            Assert.True(run.RunUntil(() => { Thread.Sleep(5); return finished.Count == 1; }));
            Assert.Equal("refused Error", finished[0]);
            // The refused request is sent again three times, not a fourth, before its callback
            // sees the Error state.
            Assert.True(run.Logged("HTTPRequest.Send retry 3"));
            Assert.False(run.Logged("HTTPRequest.Send retry 4"));
            // After two frames the slow request is in flight. Stopping it does not drop it: its
            // callback still reports Finished, and the echo queued behind it follows in that
            // order.
            int slow = Waste.HTTPWrapMgr.CreateHTTPRequest(url + "slow", null, "slow", null, done);
            Waste.HTTPWrapMgr.CreateHTTPRequest(url + "echo", Encoding.UTF8.GetBytes("b"), "echo", null, done);
            run.RunUntil(() => false, 2);
            Waste.HTTPWrapMgr.StopHTTPRequest(slow);
            Assert.True(run.RunUntil(() => { Thread.Sleep(5); return finished.Count == 3; }));
            Assert.Equal(new[] { "refused Error", "slow Finished", "echo Finished" }, finished);
            // A request stopped straight after it is created never calls back, so the fourth entry
            // is "last".
            Waste.HTTPWrapMgr.StopHTTPRequest(Waste.HTTPWrapMgr.CreateHTTPRequest(url + "echo", null, "stopped", null, done));
            Waste.HTTPWrapMgr.CreateHTTPRequest(url + "echo", null, "last", null, done);
            Assert.True(run.RunUntil(() => { Thread.Sleep(5); return finished.Count == 4; }));
            Assert.Equal("last Finished", finished[3]);
            // Destroyed with a request in flight, then created again: the new queue is served once.
            Waste.WWWWrapMgr.OnWWWFunc wwwDone = (req, data) => finished.Add("www " + data + " " + req.State);
            // Both managers are destroyed while a /slow request is in flight, then made again.
            // Each request sent to the new managers must be answered once, and the requests from
            // before the destruction must not be answered at all.
            Waste.HTTPWrapMgr.CreateHTTPRequest(url + "slow", null, "destroyed", null, done);
            Waste.WWWWrapMgr.CreateHTTPRequest(url + "slow", null, "destroyed", null, wwwDone);
            run.RunUntil(() => false, 2);
            Waste.HTTPWrapMgr.Destroy();
            Waste.WWWWrapMgr.Destroy();
            Waste.HTTPWrapMgr.Create();
            Waste.WWWWrapMgr.Create();
            foreach (var name in new[] { "again", "twice" })
            {
                Waste.HTTPWrapMgr.CreateHTTPRequest(url + "echo", null, name, null, done);
                Waste.WWWWrapMgr.CreateHTTPRequest(url + "echo", null, name, null, wwwDone);
            }
            Assert.True(run.RunUntil(() => { Thread.Sleep(5); return finished.Count == 8; }, 200), string.Join("\n", finished));
            // Sixty more frames give a late or repeated callback time to show up. The sort puts
            // the HTTP and WWW results, which can finish in either order, into a fixed order.
            run.RunUntil(() => { Thread.Sleep(5); return false; }, 60);
            Assert.Equal(new[] { "again Finished", "twice Finished", "www again Finished", "www twice Finished" }, finished.Skip(4).OrderBy(f => f));
            Assert.False(run.Logged("Exception"));
        }
    }

    [Fact]
    public void AdsServeNothingAndKeepToTheSettings()
    {
        // Before AdMobInstall there is no instance and requests fail. With the levels, status 1
        // and TestADS set, each request is accepted, but its listener gets a "No fill" failure and
        // showing returns false. NoADS then refuses requests without any event, and AdMobReset
        // removes the instance again.
        using (var run = Run("""
            local P = Privedex
            assert(P.AdMobGetInstance() == nil and not P.AdMobRequestRewardBasedVideo())
            local events = {}
            P.AdMobInstall("app", "reward-unit", "interstitial-unit", function(ev, msg) events[#events + 1] = ev .. ":" .. tostring(msg) end)
            assert(P.AdMobGetInstance() ~= nil)
            P.Stat_SetLvlDoodle(3) P.Stat_SetLvlJigsaw(4) P.Stat_SetLvlTangram(5) P.Stat_SetLvlPuzzle(6)
            P.AdMobSetStatus(1)
            P.CONST.SetTestADS(1)
            assert(P.AdMobRequestRewardBasedVideo() and events[1] == "reward_failed:No fill" and not P.AdMobShowRewardBasedVideo())
            assert(P.AdMobRequestInterstitial() and events[2] == "interstitial_failed:No fill" and not P.AdMobShowInterstitial())
            P.CONST.SetNoADS(1)
            assert(not P.AdMobRequestInterstitial() and not P.AdMobShowInterstitial() and #events == 2)
            P.AdMobReset()
            assert(P.AdMobGetInstance() == nil and not P.AdMobRequestRewardBasedVideo() and #events == 2)
            print("done")
            """))
        {
            Done(run);
            // NoADS and TestADS are statics on GameGlobal and outlive this run, so they are
            // cleared for later tests.
            GameGlobal.NoADS = GameGlobal.TestADS = 0;
        }
    }

    [Fact]
    public void PurchasesAreAnsweredUnpaidAndBillsKept()
    {
        // The module list maps the "glue" addon to lua/glue. Its OnLoad listens for both purchase
        // events, buys "coins" and asks for a restore. When receipt-2 arrives, its bill is
        // deleted, and CheckBill sends the stored bills again before "done".
        using (var run = Run("""
            local P = Privedex
            assert(P.IsIOS() == 0)
            P.Game_SetGlueScreen(2)
            P.LoadScene("GlueScene", true)
            """,
            ("Resources/lua/src/module.json", "{\"t\": {\"files\": [\"lua/t\"]}, \"glue\": {\"files\": [\"lua/glue\"]}}"),
            ("Resources/lua/glue.lua", """
                function OnLoad(self)
                    self.component:RegisterEvent("IAP_RST_ERR")
                    self.component:RegisterEvent("IAP_RST_OK")
                    Privedex.BuyItem("coins")
                    Privedex.Restore()
                end
                function OnEvent(self, event, a, b)
                    print(event .. " " .. a .. " " .. tostring(b))
                    if event == "IAP_RST_OK" and b == "receipt-2" then
                        Privedex.DeleteBill(a)
                        Privedex.CheckBill()
                        print("done")
                    end
                end
                """)))
        {
            // A purchase the plugin has not answered comes back as IAP_RST_ERR with a nil receipt.
            Assert.True(run.RunUntil(() => run.Logged("IAP_RST_ERR coins nil")), string.Join("\n", run.Log));
            Assert.False(Directory.Exists(Path.Combine(run.Persistent, "bills")));
            Assert.Equal(xd_gameware.DeviceIdForAdmob, iap.device_id);
            // Feeds the purchase result for receipt-1 through the plugin callback.
            iap.instance.CallbackFromPlugin("buy_rst receipt-1");
            // AddBill on a receipt that is already stored returns that bill's name without making
            // a second file or event, and the counts at the end rely on this.
            string bill = xd_gameware.AddBill("receipt-1");
            Assert.True(run.Logged("IAP_RST_OK " + bill + " receipt-1"));
            Assert.True(File.Exists(Path.Combine(run.Persistent, "bills", bill)));
            iap.instance.CallbackFromPlugin("buy_rst receipt-2");
            Assert.True(run.Logged("done"));
            // The receipt-1 event came once from the callback and once more from CheckBill. The
            // single file left is receipt-1's, because receipt-2's bill was deleted.
            Assert.Equal(2, run.Log.FindAll(l => l == "IAP_RST_OK " + bill + " receipt-1").Count);
            Assert.Single(Directory.GetFiles(Path.Combine(run.Persistent, "bills")));
        }
    }

    [Fact]
    public void ImageGoesToTheGallery()
    {
        // The image is first written as text into the data path; saving a file that does not exist
        // fails.
        using (var run = Run("""
            local P = Privedex
            assert(P.SaveDataText("shot.png", "png bytes"))
            assert(P.Game_iOSSaveImg2Photo(P.CONST.dataPath .. "shot.png") and not P.Game_iOSSaveImg2Photo(P.CONST.dataPath .. "none.png"))
            print("done")
            """))
        {
            Done(run);
            // The copy keeps its name and bytes under Gallery in the persistent folder.
            Assert.Equal("png bytes", File.ReadAllText(Path.Combine(run.Persistent, "Gallery", "shot.png")));
        }
    }
}
