/*
 * Tests Lua-scripted frames kept by the M5UI2DParent registry, started through the glue scene.
 * Glue sets the glue screen, checks that it reads back, and loads GlueScene with three addons that
 * share frame.lua. Each addon prints its OnLoad and every event it hears, and only glue registers
 * for events. The tests check which frame a glue screen opens, how strata, level, depth, z and
 * fade time change, how frames are found, destroyed and cleared, and which frames CallOnEvent
 * reaches.
 */
using UnityEngine;
using Xunit;
using static PrivedexTests;

// Lua-scripted frames, their registry (M5UI2DParent) and the glue screen, from the start.
public class FrameTests
{
    // The addons of the frames (glue, jigsaw, avatar) print their OnLoad and OnEvent; the glue
    // screen's also asks for events.
    const string Modules = "{\"t\": {\"files\": [\"lua/t\"]}, \"glue\": {\"files\": [\"lua/glue\", \"lua/frame\"]}, \"jigsaw\": {\"files\": [\"lua/jigsaw\", \"lua/frame\"]}, \"avatar\": {\"files\": [\"lua/avatar\", \"lua/frame\"]}}";

    /// <summary>
    /// NAME comes from each addon's own file, which module.json lists before frame.lua.
    /// </summary>
    const string FrameLua = """
        function OnLoad(self)
            print("OnLoad " .. NAME)
            if NAME == "glue" then
                self.component:RegisterEvent("SCENE_ACCOUNT_LOGIN")
                self.component:RegisterEvent("IAP_RST_OK")
            end
        end
        function OnEvent(self, event, ...)
            print(NAME .. " hears " .. table.concat({event, ...}, " "))
        end
        """;

    /// <summary>
    /// The Two prefab is a panel of depth 1 with an inner panel of depth 4, and its frame runs the
    /// avatar addon.
    /// </summary>
    static GameRun Glue(int screen)
    {
        return Run($"Privedex.Game_SetGlueScreen({screen}) assert(Privedex.Game_GetGlueScreen() == {screen}) Privedex.LoadScene('GlueScene', true)",
            ("Resources/lua/src/module.json", Modules), ("Resources/lua/frame.lua", FrameLua), ("Resources/lua/glue.lua", "NAME = 'glue'"),
            ("Resources/lua/jigsaw.lua", "NAME = 'jigsaw'"), ("Resources/lua/avatar.lua", "NAME = 'avatar'"),
            ("Resources/ui/Two.prefab", "{\"name\": \"Two\", \"components\": [{\"type\": \"UIPanel\", \"depth\": 1}, {\"type\": \"LuaCSFrame\", \"luaModule\": \"avatar\"}], \"children\": [{\"name\": \"Inner\", \"components\": [{\"type\": \"UIPanel\", \"depth\": 4}]}]}"));
    }

    [Fact]
    public void GlueScreenOpensTheScreenItIsSetTo()
    {
        // Glue screen 5 opens Backstage.jigsaw under UI Root as a DIALOG frame, while no glue
        // frame is created.
        using (var run = Glue(5))
        {
            Assert.True(run.RunUntil(() => GameObject.Find("Backstage.jigsaw") != null), string.Join("\n", run.Log));
            var frame = M5UI2DParent.GetLuaCSFrame("Backstage.jigsaw");
            Assert.Same(GameObject.Find("UI Root"), frame.transform.parent.gameObject);
            Assert.Equal(UI_FRAME_STRATA.DIALOG, frame.GetFrameStrata());
            Assert.Equal(1 + 500, frame.GetComponent<UIPanel>().depth);
            Assert.Equal(0f, frame.transform.localPosition.z);
            Assert.False(frame.BACKGROUND);
            Assert.True(run.Logged("OnLoad jigsaw"));
            Assert.Null(GameObject.Find("Backstage.glue"));
        }
    }

    [Fact]
    public void FramesKeepTheirStrataPlaceAndLifetime()
    {
        using (var run = Glue(0))
        {
            Assert.True(run.RunUntil(() => GameObject.Find("UI Root") != null));
            var prefab = Waste.AssetBundleManager.Load<GameObject>("ui/Two");

            var f = M5UI2DParent.GetOrCreateFrame("F", prefab);
            Assert.True(f.BeCreate && f.BACKGROUND);
            // A new frame starts in the background at z = 720 * 1001 * 0.5 = 360360.
            Assert.Equal(720 * 1001 * 0.5f, f.transform.localPosition.z);
            Assert.Equal(xd_gameware.GetCurTime(), f.GetFadeTime());
            Assert.True(run.Logged("OnLoad avatar"));
            // Strata 200 plus level 3 is added to each panel's own depth, giving 204 and 207.
            // Setting the level twice still adds 203, not 206.
            f.SetFrameStrata(200);
            f.SetFrameLevel(3);
            f.SetFrameLevel(3);
            var panels = f.GetComponentsInChildren<UIPanel>(true);
            Assert.Equal(new[] { 1 + 203, 4 + 203 }, System.Array.ConvertAll(panels, p => p.depth));
            f.BringToFront();
            Assert.True(f.transform.localPosition.z == 0 && !f.BACKGROUND && f.GetFadeTime() == int.MaxValue);
            // A second request for "F" returns the same frame and clears BeCreate.
            Assert.Same(f, M5UI2DParent.GetOrCreateFrame("F", prefab));
            Assert.False(f.BeCreate);
            Assert.Same(f, M5UI2DParent.GetLuaCSFrame("F"));
            // The frame leaves the registry at once, but the object only reads as destroyed after
            // the next frame.
            M5UI2DParent.DestroyCSFrame("F");
            Assert.Null(M5UI2DParent.GetLuaCSFrame("F"));
            run.RunUntil(() => false, 1);
            Assert.False(f);

            var old = M5UI2DParent.GetOrCreateFrame("Old", prefab);
            var front = M5UI2DParent.GetOrCreateFrame("Front", prefab);
            front.BringToFront();
            int frames = 0;
            // The background frame Old is removed after 15 to 17 seconds, counting 60 frames a
            // second, while Front, which was brought to the front, survives.
            Assert.True(run.RunUntil(() => { frames++; return !old; }, 1200));
            Assert.InRange(frames / 60f, 15f, 17f);
            Assert.True(front);
            Assert.Null(M5UI2DParent.GetLuaCSFrame("Old"));
            // Clear empties the registry but leaves the Front object alive.
            M5UI2DParent.Clear();
            Assert.Null(M5UI2DParent.GetLuaCSFrame("Front"));
            Assert.True(front);
        }
    }

    [Fact]
    public void EventsReachTheFramesThatAskForThem()
    {
        // Screen 11000 still creates the glue frame that registers for events.
        using (var run = Glue(11000))
        {
            Assert.True(run.RunUntil(() => run.Logged("glue hears SCENE_ACCOUNT_LOGIN")), string.Join("\n", run.Log));
            var other = M5UI2DParent.GetOrCreateFrame("Other", Waste.AssetBundleManager.Load<GameObject>("addons/avatar/AvatarScreen"));
            // The glue frame registered only IAP_RST_OK, so IAP_RST_ERR reaches no frame, and the
            // avatar frame, which registers nothing, hears neither.
            M5UI2DParent.CallOnEvent("IAP_RST_OK", "bill-1", "receipt-1");
            M5UI2DParent.CallOnEvent("IAP_RST_ERR", "coins");
            Assert.True(run.Logged("glue hears IAP_RST_OK bill-1 receipt-1"));
            Assert.False(run.Logged("glue hears IAP_RST_ERR"));
            Assert.False(run.Logged("avatar hears"));
            Assert.True(other && run.Logged("OnLoad avatar"));
        }
    }
}
